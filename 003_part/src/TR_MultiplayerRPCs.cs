/*
 * Applies the RPCs sent by TR_MultiplayerController to the scene's track-building controller. Room
 * property C4 chooses the path: 0 or more loads a prebuilt track prefab from Resources, and a
 * negative value means the track is built in turns, with pieces moved, fixed and undone and turns
 * passed through these handlers. Start must have found the TR_Trackbuilding instance before any
 * handler runs. The turn order arrives in StartGame and is written back into the controller's
 * shared playerIDs.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;

public class TR_MultiplayerRPCs : MonoBehaviour
{
	private TR_Trackbuilding trackBuildingController { get; set; }

	private void Start()
	{
		trackBuildingController = Object.FindObjectOfType<TR_Trackbuilding>();
	}

	[PunRPC]
	public void RequestGameStatus(int senderID)
	{
		// Only the master answers, and only to the requesting actor; gameMode is always sent as 1.
		if (!PhotonNetwork.LocalPlayer.IsMasterClient)
		{
			return;
		}
		int track = (int)PhotonNetwork.CurrentRoom.CustomProperties["C4"];
		Player player = TR_MultiplayerController.self.PlayerWithID(senderID);
		string json = "";
		// Track JSON is sent only for a track built in turns; for a prebuilt track the string
		// stays empty.
		if (track < 0)
		{
			json = JsonUtility.ToJson(trackBuildingController.gameObject.GetComponent<TrackManager>().MakeTrackInfo());
		}
		TR_MultiplayerController.self.photonView.RPC("GameStatusResponse", player, 1, json);
	}

	[PunRPC]
	public void GameStatusResponse(int gameMode, string trackInfo)
	{
		trackBuildingController.gpUI.SetActive(value: false);
		int track = (int)PhotonNetwork.CurrentRoom.CustomProperties["C4"];
		if (track >= 0)
		{
			trackBuildingController.isReady = true;
			// Index 0 loads "tracks/Track1"; the new object takes the old Track's position and
			// name, so later lookups of "Track" find it.
			GameObject loadTrackObj = Object.Instantiate(Resources.Load("tracks/Track" + (track + 1), typeof(GameObject)) as GameObject);
			GameObject moveableTrackObj = GameObject.Find("Track");
			loadTrackObj.transform.position = moveableTrackObj.transform.position;
			loadTrackObj.name = "Track";
			Object.Destroy(moveableTrackObj);
			trackBuildingController.trackObj = loadTrackObj;
			trackBuildingController.isReady = true;
		}
		else
		{
			// Clears the current track's children before rebuilding from the received JSON, then
			// spawns a lane piece for the next move.
			foreach (Transform item in GameObject.Find("Track").transform)
			{
				Object.Destroy(item.gameObject);
			}
			TrackInfo info = JsonUtility.FromJson<TrackInfo>(trackInfo);
			trackBuildingController.gameObject.GetComponent<TrackManager>().LoadTrack(info);
			trackBuildingController.isReady = true;
			trackBuildingController.NewLanePiece();
		}
	}

	[PunRPC]
	public void StartGame(int[] playerIDs)
	{
		// Player count and ticket are recorded for rewards before either track path runs.
		TR_Rewards.NumPlayers = PhotonNetwork.CurrentRoom.PlayerCount;
		int.TryParse(PhotonNetwork.CurrentRoom.CustomProperties["C0"].ToString(), out TR_Rewards.RoomTicket);
		int track = (int)PhotonNetwork.CurrentRoom.CustomProperties["C4"];
		Debug.Log("Track: " + track);
		if (track >= 0)
		{
			GameObject loadTrackObj = Object.Instantiate(Resources.Load("tracks/Track" + (track + 1), typeof(GameObject)) as GameObject);
			GameObject moveableTrackObj = GameObject.Find("Track");
			loadTrackObj.transform.position = moveableTrackObj.transform.position;
			loadTrackObj.name = "Track";
			Object.Destroy(moveableTrackObj);
			trackBuildingController.trackObj = loadTrackObj;
			trackBuildingController.gpUI.SetActive(value: false);
			TR_MultiplayerController.self.playerIDs = new List<int>(playerIDs);
			trackBuildingController.isReady = false;
			MP_Nodes.isTrackCompleted = true;
			trackBuildingController.gameObject.GetComponent<TrackManager>().shouldSave = false;
			trackBuildingController.btnPlay.SetActive(PhotonNetwork.IsMasterClient);
		}
		else
		{
			trackBuildingController.gpUI.SetActive(value: false);
			trackBuildingController.ReadyTrackBuilding();
			TR_MultiplayerController.self.playerIDs = new List<int>(playerIDs);
			// Enables the boundary child chosen randomly at room creation.
			int bound = int.Parse(PhotonNetwork.CurrentRoom.CustomProperties["C5"].ToString());
			Debug.Log("Bound: " + bound);
			TR_MultiplayerController.self.boudaryParent.GetChild(bound).gameObject.SetActive(value: true);
		}
	}

	[PunRPC]
	public void FixPieceRequest(float x, float z, float angle)
	{
		trackBuildingController.FixPiece(x, z, angle);
	}

	[PunRPC]
	public void PositionTrackPiece(float x, float z, float angle)
	{
		// Only the first object tagged Moveable is moved, and nothing happens if there is none.
		GameObject moveableObject = GameObject.FindGameObjectWithTag("Moveable");
		if (moveableObject != null)
		{
			moveableObject.transform.position = new Vector3(x, moveableObject.transform.position.y, z);
			moveableObject.transform.eulerAngles = new Vector3(0f, angle, 0f);
		}
	}

	[PunRPC]
	public void LoadGameAfterTrackbuilding()
	{
		trackBuildingController.playGame(false);
	}

	[PunRPC]
	public void UpdatePlayerIDs(int[] IDs)
	{
		// The IDs array is not used; only spectator mode triggers the scene 17 load.
		if (L9_Interface.isSpectatorMode)
		{
			LoadingScreenManager.LoadScene(17);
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
		trackBuildingController.RemoveUnFixedPieces();
		trackBuildingController.PassTurn();
		trackBuildingController.NewLanePiece();
	}

	[PunRPC]
	public void UndoRequest(int num)
	{
		// The undo runs before unfixed pieces are cleared and the turn passes.
		trackBuildingController.UndoAt(num);
		trackBuildingController.RemoveUnFixedPieces();
		trackBuildingController.PassTurn();
	}
}
