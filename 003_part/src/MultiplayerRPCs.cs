/*
 * Photon RPC handlers that pass chat to MultiplayerController and drive the shared track-building
 * session through trackBuildingController. A joining client asks the master with
 * RequestGameStatus, and the master answers with GameStatusResponse. Room property "C4" picks the
 * track: zero or more loads the prefab tracks/Track(C4+1) in place of the scene object named
 * "Track", while a negative value means a custom track, sent as JSON from TrackManager and rebuilt
 * under the existing Track object. Turn passing, piece placement and undo are forwarded to the
 * controller so every client applies them.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class MultiplayerRPCs : MonoBehaviour
{
    /// <summary>
    /// Must be assigned; every track RPC reads its gpUI, TrackManager or turn methods.
    /// </summary>
    public MultiplayerTrackBuildingController trackBuildingController;

    [PunRPC]
    public void ChatSync(bool isPlayer, string message)
    {
        MultiplayerController.self.RPC_ChatSync(isPlayer, message);
    }

    [PunRPC]
    public void ChatCall(bool isPlayer, string username, string message)
    {
        MultiplayerController.self.RPC_ReciveChat(isPlayer, username, message);
    }

    [PunRPC]
    public void RequestGameStatus(int senderID)
    {
        // Only the master client answers, so a request sent to all players gets one reply.
        if (PhotonNetwork.LocalPlayer.IsMasterClient)
        {
            // The cast expects C4 to be stored as an int; any other stored type throws here.
            int mode = ((int)PhotonNetwork.CurrentRoom.CustomProperties["C4"]);
            Player thisPlayer = MultiplayerController.self.PlayerWithID(senderID);
            string trackInfo = "";

            // JSON is built only for custom tracks; for a prefab track trackInfo stays empty and
            // the receiver rebuilds from C4.
            if (mode < 0)
            {
                trackInfo = JsonUtility.ToJson(trackBuildingController.gameObject.GetComponent<TrackManager>().MakeTrackInfo());
            }

            // The reply goes only to the requesting player; the first argument is always 1, and
            // the receiver reads C4 itself.
            MultiplayerController.self.photonView.RPC("GameStatusResponse", thisPlayer, 1, trackInfo);
        }
    }

    [PunRPC]
    public void GameStatusResponse(int gameMode, string trackInfo)
    {
        trackBuildingController.gpUI.SetActive(false);

        int mode = ((int)PhotonNetwork.CurrentRoom.CustomProperties["C4"]);
        if (mode >= 0)
        {
            trackBuildingController.isReady = true;
            // Example: C4 = 2 loads the resource "tracks/Track3".
            GameObject prefab = (GameObject)Instantiate(Resources.Load("tracks/Track" + (mode + 1).ToString(), typeof(GameObject)));
            // The replacement takes the old Track's position and name before the old one is
            // destroyed, so name lookups in later frames find the new object.
            GameObject track = GameObject.Find("Track");
            prefab.transform.position = track.transform.position;
            prefab.name = "Track";
            Destroy(track);

            trackBuildingController.trackObj = prefab;
            trackBuildingController.isReady = true;
        }
        else
        {
            // Custom track: existing pieces under Track are cleared, TrackManager rebuilds from
            // the received JSON, and NewLanePiece resumes building.
            foreach (Transform child in GameObject.Find("Track").transform)
            {
                Destroy(child.gameObject);
            }

            TrackInfo tempInfo = JsonUtility.FromJson<TrackInfo>(trackInfo);
            trackBuildingController.gameObject.GetComponent<TrackManager>().LoadTrack(tempInfo);
            trackBuildingController.isReady = true;
            trackBuildingController.NewLanePiece();
        }
    }

    [PunRPC]
    public void StartGame(int[] playerIDs)
    {
        // Private games with a prefab track skip track building: the prefab is swapped in,
        // building is marked complete, saving is turned off, and the method returns early.
        if (MultiplayerController.self.isPrivateGame)
        {
            int mode = ((int)PhotonNetwork.CurrentRoom.CustomProperties["C4"]);
            Debug.Log("Track: " + mode.ToString());
            if (mode >= 0)
            {
                trackBuildingController.isReady = true;
                GameObject prefab = (GameObject)Instantiate(Resources.Load("tracks/Track" + (mode + 1).ToString(), typeof(GameObject)));
                GameObject track = GameObject.Find("Track");
                prefab.transform.position = track.transform.position;
                prefab.name = "Track";
                Destroy(track);

                trackBuildingController.trackObj = prefab;
                trackBuildingController.gpUI.SetActive(false);
                MultiplayerController.self.playerIDs = new List<int>(playerIDs);
                MultiplayerController.self.trackBuildingStarted = true;
                MP_Nodes.isTrackCompleted = true;
                trackBuildingController.gameObject.GetComponent<TrackManager>().shouldSave = false;

                return;
            }
        }

        // Otherwise track building starts, and the boundary child whose index is parsed from room
        // property C5 is shown; a non-numeric or out-of-range C5 throws.
        trackBuildingController.gpUI.SetActive(false);
        trackBuildingController.ReadyTrackBuilding();

        MultiplayerController.self.playerIDs = new List<int>(playerIDs);
        MultiplayerController.self.trackBuildingStarted = true;
        int boundNum = int.Parse((PhotonNetwork.CurrentRoom.CustomProperties["C5"]).ToString());
        Debug.Log("Bound: " + boundNum.ToString());
        MultiplayerController.self.boudaryParent.GetChild(boundNum).gameObject.SetActive(true);
    }

    [PunRPC]
    public void FixPieceRequest(float x, float z, float angle)
    {
        trackBuildingController.FixPiece(x, z, angle);
    }

    [PunRPC]
    public void PositionTrackPiece(float x, float z, float angle)
    {
        // Moves the first object tagged Moveable, keeping its height; nothing happens if there is
        // none.
        GameObject trackPiece = GameObject.FindGameObjectWithTag("Moveable");
        if (trackPiece != null)
        {
            trackPiece.transform.position = new Vector3(x, trackPiece.transform.position.y, z);
            trackPiece.transform.eulerAngles = new Vector3(0, angle, 0);
        }
    }

    [PunRPC]
    public void LoadGameAfterTrackbuilding()
    {
        // Spectators only show the loading screen; players start the game.
        if (L9_Interface.isSpectatorMode)
        {
            MultiplayerController.self.loadingScreen.SetActive(true);
        }
        else
        {
            trackBuildingController.playGame(false);
        }
    }

    [PunRPC]
    public void UpdatePlayerIDs(int[] IDs)
    {
        // Only spectators react, loading scene 17 through LoadingScreenManager.
        if (L9_Interface.isSpectatorMode)
        {
            LoadingScreenManager.LoadScene(17);
        }
    }

    [PunRPC]
    public void KickPlayer()
    {
        PhotonNetwork.LeaveRoom(true);
    }

    [PunRPC]
    public void PassTurn()
    {
        // Unfixed pieces are removed before the turn passes, then a new lane piece is made for the
        // next turn.
        MultiplayerTrackBuildingController.RemoveUnFixedPieces();
        MultiplayerTrackBuildingController.PassTurn();
        trackBuildingController.NewLanePiece();
    }

    [PunRPC]
    public void UndoRequest(int num)
    {
        // Undo also clears unfixed pieces and ends the turn, but unlike PassTurn it makes no new
        // lane piece here.
        trackBuildingController.UndoAt(num);
        MultiplayerTrackBuildingController.RemoveUnFixedPieces();
        MultiplayerTrackBuildingController.PassTurn();
    }
}
