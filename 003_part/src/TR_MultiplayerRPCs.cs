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
		if (!PhotonNetwork.LocalPlayer.IsMasterClient)
		{
			return;
		}
		Hashtable customProperties = PhotonNetwork.CurrentRoom.CustomProperties;
		int num = (int)customProperties["C4"];
		Player player = TR_MultiplayerController.self.PlayerWithID(senderID);
		string json = "";
		if (num < 0)
		{
			json = JsonUtility.ToJson(trackBuildingController.gameObject.GetComponent<TrackManager>().MakeTrackInfo());
		}
		TR_MultiplayerController.self.photonView.RPC("GameStatusResponse", player, 1, json);
	}

	[PunRPC]
	public void GameStatusResponse(int gameMode, string trackInfo)
	{
		trackBuildingController.gpUI.SetActive(value: false);
		Hashtable customProperties = PhotonNetwork.CurrentRoom.CustomProperties;
		int num = (int)customProperties["C4"];
		if (num >= 0)
		{
			trackBuildingController.isReady = true;
			GameObject gameObject = Object.Instantiate(Resources.Load("tracks/Track" + (num + 1), typeof(GameObject)) as GameObject);
			GameObject gameObject2 = GameObject.Find("Track");
			gameObject.transform.position = gameObject2.transform.position;
			gameObject.name = "Track";
			Object.Destroy(gameObject2);
			trackBuildingController.trackObj = gameObject;
			trackBuildingController.isReady = true;
		}
		else
		{
			foreach (Transform item in GameObject.Find("Track").transform)
			{
				Object.Destroy(item.gameObject);
			}
			TrackInfo trackInfo2 = JsonUtility.FromJson<TrackInfo>(trackInfo);
			trackBuildingController.gameObject.GetComponent<TrackManager>().LoadTrack(trackInfo2);
			trackBuildingController.isReady = true;
			trackBuildingController.NewLanePiece();
		}
	}

	[PunRPC]
	public void StartGame(int[] playerIDs)
	{
		TR_Rewards.NumPlayers = PhotonNetwork.CurrentRoom.PlayerCount;
		int.TryParse(PhotonNetwork.CurrentRoom.CustomProperties["C0"].ToString(), out TR_Rewards.RoomTicket);
		Hashtable customProperties = PhotonNetwork.CurrentRoom.CustomProperties;
		int num = (int)customProperties["C4"];
		Debug.Log("Track: " + num);
		if (num >= 0)
		{
			GameObject gameObject = Object.Instantiate(Resources.Load("tracks/Track" + (num + 1), typeof(GameObject)) as GameObject);
			GameObject gameObject2 = GameObject.Find("Track");
			gameObject.transform.position = gameObject2.transform.position;
			gameObject.name = "Track";
			Object.Destroy(gameObject2);
			trackBuildingController.trackObj = gameObject;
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
			int num2 = int.Parse(PhotonNetwork.CurrentRoom.CustomProperties["C5"].ToString());
			Debug.Log("Bound: " + num2);
			TR_MultiplayerController.self.boudaryParent.GetChild(num2).gameObject.SetActive(value: true);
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
		GameObject gameObject = GameObject.FindGameObjectWithTag("Moveable");
		if (gameObject != null)
		{
			gameObject.transform.position = new Vector3(x, gameObject.transform.position.y, z);
			gameObject.transform.eulerAngles = new Vector3(0f, angle, 0f);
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
		trackBuildingController.UndoAt(num);
		trackBuildingController.RemoveUnFixedPieces();
		trackBuildingController.PassTurn();
	}
}
