/*
 * Photon RPC handlers that keep a multiplayer track-building match in step, all acting through the
 * shared trackBuildingController and MultiplayerController.self. A client asks the master for the
 * game status, and the master answers with GameStatusResponse. That reply either leaves the track
 * as a prefab index in room property "C4" or carries a custom track as JSON, and the receiver
 * rebuilds its "Track" object to match. StartGame either swaps in a prefab track for private games
 * or begins building. Later RPCs move, fix and undo pieces, pass turns, and finish building.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class L10_Bet_MultiplayerRPCs : MonoBehaviour
{
    public L10_Bet_MultiplayerTrackBuildingController trackBuildingController;
    // Start is called before the first frame update
    void Start()
    {
       
    }
    
   [PunRPC]
    public void RequestGameStatus(int senderID)
    {
        // Only the master client answers, so a request sent to every client still gets one reply.
        if (!PhotonNetwork.LocalPlayer.IsMasterClient)
            return;
        int currentTrack = (int) PhotonNetwork.CurrentRoom.CustomProperties["C4"];
        Player sender = MultiplayerController.self.PlayerWithID(senderID);
        string trackInfoString = "";
        // A negative "C4" marks a custom-built track, so only then is it serialized. For a prefab
        // track the reply carries an empty string, and the receiver loads the track by index
        // instead.
        if (currentTrack < 0)
         trackInfoString = JsonUtility.ToJson(trackBuildingController.gameObject.GetComponent<TrackManager>().MakeTrackInfo());

        // The reply goes only to the requesting player, looked up by actor ID.
        MultiplayerController.self.photonView.RPC("GameStatusResponse",sender, 1, trackInfoString);
    }


    [PunRPC]
    public void GameStatusResponse(int gameMode, string trackInfo)
    {
        trackBuildingController.gpUI.SetActive(false);
        int currentTrack = (int)PhotonNetwork.CurrentRoom.CustomProperties["C4"];

        if (currentTrack >= 0)
        {
            trackBuildingController.isReady = true;
            // Prefab names count from 1, so "C4" = 0 loads "tracks/Track1". The new instance takes
            // the old track's position and the name "Track", so later GameObject.Find("Track")
            // calls resolve to it.
            GameObject loadedTrack = Instantiate(Resources.Load("tracks/Track" + (currentTrack + 1), typeof(GameObject)) as GameObject);
            GameObject oldTrack = GameObject.Find("Track");
            loadedTrack.transform.position = oldTrack.transform.position;
            loadedTrack.name = "Track";
            Destroy(oldTrack);
            trackBuildingController.trackObj = loadedTrack;
            trackBuildingController.isReady = true;
        }
        else
        {

            // For a custom track, existing pieces are cleared before TrackManager rebuilds from
            // the JSON. A new lane piece is then spawned so building can continue.
            foreach (Transform child in GameObject.Find("Track").transform)
            {
                Destroy(child.gameObject);
            }
            TrackInfo trackInfoObj = JsonUtility.FromJson<TrackInfo>(trackInfo);
            trackBuildingController.gameObject.GetComponent<TrackManager>().LoadTrack(trackInfoObj);
            trackBuildingController.isReady = true;
            trackBuildingController.NewLanePiece();
        }
    }


    [PunRPC]
    public void StartGame(int[] playerIDs)
    {
        // A private game with a prefab track skips building entirely: the track is marked
        // completed, saving is turned off, and the method returns early.
        if (MultiplayerController.self.isPrivateGame)
        {
            int currentTrack = (int) PhotonNetwork.CurrentRoom.CustomProperties["C4"];
            Debug.Log("Track: " + currentTrack);
            if (currentTrack >= 0)
            {
            trackBuildingController.isReady = true;
            GameObject loadedTrack = Instantiate(Resources.Load("tracks/Track" + (currentTrack + 1), typeof(GameObject)) as GameObject);
            GameObject oldTrack = GameObject.Find("Track");
            loadedTrack.transform.position = oldTrack.transform.position;
            loadedTrack.name = "Track";
            Destroy(oldTrack);
            trackBuildingController.trackObj = loadedTrack;
                trackBuildingController.gpUI.SetActive(false);
                MultiplayerController.self.playerIDs = new List<int>(playerIDs);
                MultiplayerController.self.trackBuildingStarted = true;
                MP_Nodes.isTrackCompleted = true;
                trackBuildingController.gameObject.GetComponent<TrackManager>().shouldSave = false;
                return;
            }
        }

        trackBuildingController.gpUI.SetActive(false);
        trackBuildingController.ReadyTrackBuilding();
        MultiplayerController.self.playerIDs = new List<int>(playerIDs);
        MultiplayerController.self.trackBuildingStarted = true;

        // "C5" is read back through its string form. The boundary child at that index under
        // boudaryParent is switched on.
        int bound = int.Parse(PhotonNetwork.CurrentRoom.CustomProperties["C5"].ToString());
        Debug.Log("Bound: " + bound);

        MultiplayerController.self.boudaryParent.GetChild(bound).gameObject.SetActive(true);
    }

    [PunRPC]
    public void FixPieceRequest(float x, float z, float angle)
    {
        trackBuildingController.FixPiece(x, z, angle);
    }

    [PunRPC]
    public void PositionTrackPiece(float x, float z, float angle)
    {
        // Only the first object tagged "Moveable" is moved. Its height is kept, so only its x/z
        // position and yaw are synced.
        GameObject piece = GameObject.FindGameObjectWithTag("Moveable");
        if (piece != null)
        {
            piece.transform.position = new Vector3(x, piece.transform.position.y, z);
            piece.transform.eulerAngles = new Vector3(0, angle, 0);
        }
    }
    [PunRPC]
    public void LoadGameAfterTrackbuilding()
    {

        // Spectators only show the loading screen rather than starting play.
        if (L9_Interface.isSpectatorMode)
        {
            MultiplayerController.self.loadingScreen.SetActive(true);
            return;
        }

        trackBuildingController.playGame(false);
    }

    [PunRPC]
    public void UpdatePlayerIDs(int[] IDs)
    {
        if (L9_Interface.isSpectatorMode)
        {
            // Spectators load the scene with build index 17; other players take no action here.
            LoadingScreenManager.LoadScene(17);
            return;
        }

    }


    [PunRPC]
    public void KickPlayer()
    {
        PhotonNetwork.LeaveRoom();
    }

    [PunRPC]
    public void PassTurn()
    {
        // Unplaced pieces are removed before the turn passes. A fresh lane piece is then spawned
        // for the next turn.
        MultiplayerTrackBuildingController.RemoveUnFixedPieces();
        MultiplayerTrackBuildingController.PassTurn();
        trackBuildingController.NewLanePiece();
    }

    [PunRPC]
    public void UndoRequest(int num)
    {
        // Undo also removes unplaced pieces and passes the turn, but it spawns no new lane piece
        // itself.
        trackBuildingController.UndoAt(num);
        MultiplayerTrackBuildingController.RemoveUnFixedPieces();
        MultiplayerTrackBuildingController.PassTurn();
    }
}
