/*
 * Photon RPC handlers that keep a multiplayer track-building session in step across clients. The
 * room property "C4" picks the path: a value of zero or more loads a prebuilt track prefab, and a
 * negative value means the track is built piece by piece. A joining client calls RequestGameStatus
 * on the master, which answers only that player with GameStatusResponse. The other handlers
 * forward timer, piece placement, undo, turn and scene changes to the shared
 * trackBuildingController and the GPE_MultiplayerController singleton.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnityEngine.SceneManagement;
using Photon.Realtime;


public class GPE_MultiplayerRPCs : MonoBehaviour
{
    public GPE_MultiplayerTrackBuildingController trackBuildingController;

    [PunRPC]
    public void RoomTimmerSync(float timeCounter){
        if(PhotonNetwork.LocalPlayer.IsMasterClient){
            return;
        }
        Debug.Log("Room Time Sync Recived: " + timeCounter);
        GetComponent<GPE_Interface>().GPE_TimmerPanel.GetComponent<GPE_Timmer>().timeCounter = timeCounter;
    }

    [PunRPC]
    public void RequestGameStatus(int senderID){
        // Only the master answers, and senderID is turned into a Player so the reply goes to that
        // one client.
        if(!PhotonNetwork.LocalPlayer.IsMasterClient) return;

        int track = (int) PhotonNetwork.CurrentRoom.CustomProperties["C4"];
        Photon.Realtime.Player senderPlayer = GPE_MultiplayerController.self.PlayerWithID(senderID);
        
        string trackInfo = "";

        // if the track is being built, send its current pieces to the player
        if(track < 0) {
            // The track is serialized only when C4 is negative; otherwise trackInfo stays empty
            // and the receiver loads the prefab instead.
            trackInfo = JsonUtility.ToJson(this.trackBuildingController.gameObject.GetComponent<TrackManager>().MakeTrackInfo());
        }
        
        // The game mode sent is always 1, and GameStatusResponse does not read it.
        GPE_MultiplayerController.self.photonView.RPC("GameStatusResponse",senderPlayer, 1, trackInfo);
    }

    [PunRPC]
    public void GameStatusResponse(int gameMode, string trackInfo){

        trackBuildingController.gpUI.SetActive(false);

        int track = (int) PhotonNetwork.CurrentRoom.CustomProperties["C4"];
        
        if(track >= 0){
            trackBuildingController.isReady = true;
            // For example, C4 = 0 loads "tracks/GPE_Track1". The new object takes the old Track's
            // position and name, so later GameObject.Find("Track") calls find it once the old one
            // is destroyed.
            GameObject loadTrackObj = Instantiate(Resources.Load("tracks/GPE_Track" + (track + 1), typeof(GameObject)) as GameObject);
            GameObject moveableTrackObj = GameObject.Find("Track");
            loadTrackObj.transform.position = moveableTrackObj.transform.position;
            loadTrackObj.name = "Track";
            Destroy(moveableTrackObj);
            trackBuildingController.trackObj = loadTrackObj;
            trackBuildingController.isReady = true;
            return;
        }

        Transform tracks = GameObject.Find("Track").transform;
        // Local pieces are cleared before the master's serialized pieces are loaded into the same
        // Track parent.
        foreach(Transform t in tracks) Destroy(t.gameObject);
        TrackInfo ti = JsonUtility.FromJson<TrackInfo>(trackInfo);

        this.trackBuildingController.gameObject.GetComponent<TrackManager>().LoadTrack(ti);
        trackBuildingController.isReady = true;
        // After the sync, a new lane piece is spawned so building can go on.
        trackBuildingController.NewLanePiece();
    }

    [PunRPC]
    public void StartGame(int[] playerIDs){
        // In a private game with a prefab track, building is skipped: the track is marked
        // complete, saving is turned off, and the method returns before any boundary is enabled.
        if(GPE_MultiplayerController.self.isPrivateGame){
            int track = (int) PhotonNetwork.CurrentRoom.CustomProperties["C4"];
            Debug.Log("Track: " + track);
            if(track >= 0){
                trackBuildingController.isReady = true;
                GameObject loadTrackObj = Instantiate(Resources.Load("tracks/GPE_Track" + (track + 1), typeof(GameObject)) as GameObject);
                GameObject moveableTrackObj = GameObject.Find("Track");
                loadTrackObj.transform.position = moveableTrackObj.transform.position;
                loadTrackObj.name = "Track";
                Destroy(moveableTrackObj);
                trackBuildingController.trackObj = loadTrackObj;
                trackBuildingController.gpUI.SetActive(false);
                GPE_MultiplayerController.self.playerIDs = new List<int>(playerIDs);
		        GPE_MultiplayerController.self.trackBuildingStarted = true;
                GPE_Nodes.isTrackCompleted = true;
                this.trackBuildingController.gameObject.GetComponent<TrackManager>().shouldSave = false;
                return;
            }   
        }


        trackBuildingController.gpUI.SetActive(false);
        trackBuildingController.ReadyTrackBuilding();
        GPE_MultiplayerController.self.playerIDs = new List<int>(playerIDs);
		GPE_MultiplayerController.self.trackBuildingStarted = true;

        // "C5" is read through ToString, so an int or a string value both parse. It is the index
        // of the boundary child to enable, and an index out of range throws.
        int num = int.Parse(PhotonNetwork.CurrentRoom.CustomProperties["C5"].ToString());
        Debug.Log("Bound: " + num);
        GPE_MultiplayerController.self.boudaryParent.GetChild(num).gameObject.SetActive(true);
    }

    [PunRPC]
    public void FixPieceRequest(float x, float z, float angle){
		trackBuildingController.FixPiece(x, z, angle);
    }

    [PunRPC]
    public void PositionTrackPiece(float x, float z, float angle){
        // Only the first object tagged "Moveable" moves, and its height is kept, so only the x/z
        // position and yaw are copied.
        GameObject trackPiece = GameObject.FindGameObjectWithTag("Moveable");
        if(trackPiece != null){
            trackPiece.transform.position = new Vector3(x, trackPiece.transform.position.y, z);
            trackPiece.transform.eulerAngles = new Vector3(0, angle, 0);
        }
    }

    [PunRPC]
    public void LoadGameAfterTrackbuilding(){
        // Spectators only see the loading screen, while players start the game without the flag.
        if(GPE_Interface.isSpectatorMode){
            GPE_MultiplayerController.self.loadingScreen.SetActive(true);
        } else{
            trackBuildingController.playGame(false);
        }
    }

    [PunRPC]
    public void UpdatePlayerIDs(int[] IDs){
        // The IDs argument is not used; only spectators react, by loading scene 17.
        if(GPE_Interface.isSpectatorMode){
            LoadingScreenManager.LoadScene(17);
        }
    }

    [PunRPC]
    public void KickPlayer(){
        PhotonNetwork.LeaveRoom(true);
    }

    [PunRPC]
    public void PassTurn() {
        // Unfixed pieces are removed before the turn passes, and then a new lane piece is spawned.
        GPE_MultiplayerTrackBuildingController.RemoveUnFixedPieces();
        GPE_MultiplayerTrackBuildingController.PassTurn();
        trackBuildingController.NewLanePiece();
    }

    [PunRPC]
    public void UndoRequest(int num){
        // After undoing at num, the same cleanup and turn pass run as in PassTurn, but no new lane
        // piece is spawned here.
        trackBuildingController.UndoAt(num);
        GPE_MultiplayerTrackBuildingController.RemoveUnFixedPieces();
        GPE_MultiplayerTrackBuildingController.PassTurn();
    }
}
