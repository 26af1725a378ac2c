/*
 * Runs the lobby and room side of a networked race on Photon: it connects, joins an SQL-typed
 * lobby, lists rooms, creates or joins a ticketed room, and keeps the in-room player list and UI
 * current. Photon callbacks move control from connect, to master, to lobby, to room, and each step
 * starts the next. The static self reference and the ordered playerIDs list are shared with the
 * RPC handler class, which replaces playerIDs at game start and reads PlayerWithID and
 * boudaryParent. During turn-based track building, playerIDs is indexed by TR_Trackbuilding.turn,
 * and each track change is applied locally before being sent to the other clients as an RPC.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TR_MultiplayerController : MonoBehaviourPunCallbacks
{
	public GameObject loadingScreen;

	public GameObject Message_Panel;

	[Header("PING")]
	public Text Ping_Txt;

	[Header("Objects")]
	public TR_Interface userInterface;

	public GameObject roomsListPanel;

	public GameObject listItem;

	public GameObject noRoomText;

	public GameObject[] Player_Names;

	public GameObject btnPlay;

	public TR_MultiplayerRPCs multiplayerPRCs;

	public PhotonView photonView;

	public bool IsTicketPurchased;

	[Space(10f)]
	public Transform boudaryParent;

	/// <summary>
	/// Assigned in Start, so other classes can only use it after this object's Start has run.
	/// </summary>
	public static TR_MultiplayerController self;

	/// <summary>
	/// Actor numbers in turn order; UpdatePlayerList puts the master client first, and the
	/// StartGame RPC overwrites this list on every client with the master's copy so all clients
	/// share one order.
	/// </summary>
	public List<int> playerIDs = new List<int>();

	/// <summary>
	/// The same name is used when joining the lobby and when creating rooms, so rooms created here
	/// appear only in this lobby's listing.
	/// </summary>
	private string lobbyName = "tickedRooms";

	/// <summary>
	/// Only used to show free slots in the room list; CreateRoom sets MaxPlayers to its own literal
	/// 6.
	/// </summary>
	private int maxPlayersInRoom = 6;

	/// <summary>
	/// Photon reports room list changes rather than the full list, so this cache is merged with
	/// each update and cleared on lobby join, lobby leave and disconnect.
	/// </summary>
	private List<RoomInfo> roomInfos = new List<RoomInfo>();

	private void Start()
	{
		self = this;
		photonView = GetComponent<PhotonView>();
		loadingScreen.SetActive(value: true);
		ConnectToServer();
	}

	public void ConnectToServer()
	{
		// When the client is already connected, the master callback is called directly, so the
		// lobby is joined without reconnecting.
		if (PhotonNetwork.IsConnectedAndReady)
		{
			OnConnectedToMaster();
		}
		else
		{
			PhotonNetwork.ConnectUsingSettings();
			PhotonNetwork.GameVersion = Communication.InfoControl.buildVersion;
		}
		// The ping label first refreshes after 5 seconds and then every 5 seconds.
		InvokeRepeating("UpdatingPING", 5f, 5f);
	}

	private void UpdatingPING()
	{
		Ping_Txt.text = PhotonNetwork.GetPing().ToString();
	}

	public void CreateRoom(InputField roomName)
	{
		loadingScreen.SetActive(value: true);
		// JoinRoom creates the room; an empty input gives a random 8-letter name.
		JoinRoom(roomName.text);
		userInterface.roomSettings.SetActive(value: false);
		roomName.text = "";
	}

	public void LeaveRoom()
	{
		loadingScreen.SetActive(value: true);
		PhotonNetwork.LeaveRoom();
		userInterface.inRoomMenu.SetActive(value: false);
	}

	public void JoinRoom(string roomName = "")
	{
		if (roomName == "")
		{
			roomName = RandomString(8);
		}
		Debug.Log("Room Name: " + roomName);
		// Random boundary index, stored as room property C5 so every client enables the same
		// boundary child at game start.
		int bound = UnityEngine.Random.Range(0, boudaryParent.childCount);
		Debug.Log("Bound: " + bound);
		// First() throws if no toggle in the group is on; the price label is read from child 0,
		// then child 1, of the toggle.
		Toggle ticketToggle = userInterface.raceTicket.ActiveToggles().First();
		// Example: a label of "100K\nCC" becomes "100", which parses to 100 and becomes 100000
		// after the multiply; that value is stored as RoomTicket and gives 1 boot camp point.
		string ticketText = ticketToggle.transform.GetChild(0).GetChild(1).GetComponent<Text>().text.Replace("K\nCC", "")
			.Trim();
		float ticketPrice = 0f;
		float.TryParse(ticketText, out ticketPrice);
		ticketPrice *= 1000f;
		int roomTicket = Mathf.RoundToInt(ticketPrice);
		TR_Rewards.RoomTicket = roomTicket;
		Debug.Log(ticketText + " : " + roomTicket);
		// The scaled price is compared with ChaseCredits; if the balance is short, the loading
		// screen is hidden and no room is created.
		if (ticketPrice > Communication.InfoControl.ChaseCredits)
		{
			loadingScreen.SetActive(value: false);
			userInterface.ShowErrorMessage("Balance Check", "You do not have enough CC to create " + roomTicket + " CC room.");
			return;
		}
		Toggle lapsToggle = userInterface.numLaps.ActiveToggles().First();
		string laps = lapsToggle.transform.GetChild(0).GetChild(1).GetComponent<Text>()
			.text;
		Debug.Log("Ticket Price: " + roomTicket + ", Laps: " + laps);
		int bootCampPoints = 0;
		// Only these four ticket amounts earn points; any other amount sets the points to 0.
		switch (roomTicket)
		{
		case 100000:
			bootCampPoints = 1;
			break;
		case 200000:
			bootCampPoints = 2;
			break;
		case 500000:
			bootCampPoints = 5;
			break;
		case 1000000:
			bootCampPoints = 10;
			break;
		}
		Communication.InfoControl.bootCampPurchasePoint = bootCampPoints;
		// Only keys listed here are visible to clients still in the lobby, which lets
		// UpdateRoomList read C0 and C1 before a player joins.
		RoomOptions roomOptions = new RoomOptions
		{
			CustomRoomPropertiesForLobby = new string[5] { "C0", "C1", "C4", "C5", "C8" }
		};
		Hashtable roomProperties = new Hashtable();
		roomProperties.Add("C0", ticketPrice);
		roomProperties.Add("C1", laps);
		// C4 starts at -1; the RPC handlers treat a negative value as a track built in turns, and
		// 0 or more as a prebuilt track.
		roomProperties.Add("C4", -1);
		roomProperties.Add("C5", bound);
		roomProperties.Add("C8", "");
		roomOptions.CustomRoomProperties = roomProperties;
		roomOptions.IsVisible = true;
		roomOptions.MaxPlayers = 6;
		roomOptions.IsOpen = true;
		TypedLobby typedLobby = new TypedLobby(lobbyName, LobbyType.SqlLobby);
		PhotonNetwork.CreateRoom(roomName, roomOptions, typedLobby);
	}

	private string RandomString(int length)
	{
		char[] letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
		string randomText = "";
		for (int i = 0; i < length; i++)
		{
			randomText += letters[UnityEngine.Random.Range(0, letters.Length)];
		}
		return randomText;
	}

	private void Message_UI(string text, bool Show)
	{
		Message_Panel.transform.GetChild(0).GetComponent<Text>().text = text;
		Message_Panel.SetActive(Show);
	}

	/// <summary>
	/// Indexes past the last name slot are ignored, so extra players get no label.
	/// </summary>
	public void PlayerName_UI(int Index, string Name, bool Show)
	{
		if (Index >= Player_Names.Length)
		{
			return;
		}
		Player_Names[Index].transform.GetChild(0).GetComponent<Text>().text = Name;
		Player_Names[Index].SetActive(Show);
	}

	/// <summary>
	/// All slots are hidden first so that slots of departed players are cleared, then slots are
	/// filled in PlayerList order.
	/// </summary>
	private void UpdateRoomPlayers()
	{
		for (int i = 0; i < Player_Names.Length; i++)
		{
			PlayerName_UI(i, "", Show: false);
		}
		int index = 0;
		foreach (Player player in PhotonNetwork.PlayerList)
		{
			PlayerName_UI(index, player.NickName, Show: true);
			index++;
		}
	}

	private void UpdateRoomList(List<RoomInfo> rInfos)
	{
		// Each incoming entry replaces any cached room of the same name; an entry flagged
		// RemovedFromList only removes it.
		foreach (RoomInfo room in rInfos)
		{
			roomInfos.RemoveAll(r => r.Name == room.Name);
			if (!room.RemovedFromList)
			{
				roomInfos.Add(room);
			}
		}
		foreach (Transform item in roomsListPanel.transform)
		{
			// Only active children are destroyed, so inactive children under the panel are left in
			// place; Destroy takes effect at the end of the frame.
			if (item.gameObject.activeSelf)
			{
				UnityEngine.Object.Destroy(item.gameObject);
			}
		}
		if (roomInfos.Count > 0)
		{
			noRoomText.SetActive(value: false);
			{
				foreach (RoomInfo room in roomInfos)
				{
					int playerCount = room.PlayerCount;
					int ticketPrice = 0;
					int numlaps = 0;
					if (room.CustomProperties.ContainsKey("C0"))
					{
						// C0 goes through ToString and then int.TryParse; if the text is not a
						// plain integer, the displayed price stays 0.
						int.TryParse(room.CustomProperties["C0"].ToString(), out ticketPrice);
					}
					if (room.CustomProperties.ContainsKey("C1"))
					{
						int.TryParse(room.CustomProperties["C1"].ToString(), out numlaps);
					}
					GameObject roomItem = UnityEngine.Object.Instantiate(Original: listItem, position: listItem.transform.position, rotation: listItem.transform.rotation, parent: roomsListPanel.transform);
					roomItem.SetActive(value: true);
					roomItem.transform.Find("name").GetComponent<Text>().text = room.Name;
					roomItem.transform.Find("ticket").GetComponent<Text>().text = ticketPrice + " CC";
					roomItem.transform.Find("laps").GetComponent<Text>().text = numlaps.ToString();
					// Shows free slots, for example 6 - 2 players = 4.
					roomItem.transform.Find("num").GetComponent<Text>().text = (maxPlayersInRoom - playerCount).ToString();
					roomItem.transform.Find("btnJoin").GetComponent<Button>().onClick.AddListener(delegate
					{
						ShowRoomInfoPanel(room.Name, ticketPrice, numlaps);
						GameTester_DP(99);
					});
				}
				return;
			}
		}
		noRoomText.SetActive(value: true);
	}

	public void GameTester_DP(int dp)
	{
		Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(dp);
	}

	public void StartMultiplayerGame()
	{
		// The master's order is sent to the others, and the same handler then runs locally, so
		// every client starts with identical playerIDs.
		photonView.RPC("StartGame", RpcTarget.Others, playerIDs.ToArray());
		if (PhotonNetwork.IsMasterClient)
		{
			// The master builds a comma-separated id list, its own UserID first and then each
			// other player's p_id property, which OnJoinedLobby published.
			string str = Communication.InfoControl.UserID.ToString();
			{
				foreach (Player playerListOther in PhotonNetwork.PlayerListOthers)
				{
					str += ",";
					str += playerListOther.CustomProperties["p_id"];
				}
				Communication.InfoControl.webAPIServives.TRGameBalanceDeduction(PhotonNetwork.CurrentRoom.CustomProperties["C0"].ToString(), str, delegate(string response)
				{
					// The response is only logged; the game starts whatever the result.
					Debug.Log("Balance Deduction: " + response);
				}, null);
			}
		}
		multiplayerPRCs.StartGame(playerIDs.ToArray());
	}

	public void StartGameAfterTrackbuilding()
	{
		photonView.RPC("LoadGameAfterTrackbuilding", RpcTarget.Others);
		if (PhotonNetwork.LocalPlayer.IsMasterClient)
		{
			// Others load through the RPC; locally only the master client loads directly.
			multiplayerPRCs.LoadGameAfterTrackbuilding();
		}
	}

	public void ShowRoomInfoPanel(string roomName, int price, int laps)
	{
		userInterface.roomInfoPanel.SetActive(value: true);
		Text infoText = userInterface.roomInfoPanel.transform.GetChild(2).GetChild(1).GetComponent<Text>();
		Text balanceText = userInterface.roomInfoPanel.transform.GetChild(3).GetChild(0).GetComponent<Text>();
		Button joinButton = userInterface.roomInfoPanel.transform.GetChild(3).GetChild(1).GetComponent<Button>();
		infoText.text = "Name\t\t:\t\t" + roomName + "\n";
		infoText.text = infoText.text + "Ticket\t\t:\t\t" + price + " CC\n";
		infoText.text = infoText.text + "Laps\t\t:\t\t" + laps;
		balanceText.text = "Balance: " + Communication.InfoControl.ChaseCredits.ToString("F0") + " CC";
		// Listeners are cleared first, so the Join button joins only the room shown most recently.
		joinButton.onClick.RemoveAllListeners();
		joinButton.onClick.AddListener(delegate
		{
			userInterface.roomInfoPanel.SetActive(value: false);
			loadingScreen.SetActive(value: true);
			PhotonNetwork.JoinRoom(roomName);
		});
	}

	public bool isMyTurn()
	{
		// IndexOf gives -1 when the local actor is not in playerIDs.
		int myIndex = playerIDs.IndexOf(PhotonNetwork.LocalPlayer.ActorNumber);
		return TR_Trackbuilding.turn == myIndex;
	}

	public string TurnProcessor()
	{
		if (playerIDs.Count > TR_Trackbuilding.turn)
		{
			Player player = PlayerWithID(playerIDs[TR_Trackbuilding.turn]);
			if (player != null)
			{
				return player.NickName;
			}
		}
		// Falls back to the turn number as text when the turn is out of range or that actor has
		// left.
		return TR_Trackbuilding.turn.ToString();
	}

	public void PassTurn()
	{
		TR_Trackbuilding.self.RemoveUnFixedPieces();
		TR_Trackbuilding.self.PassTurn();
		// Receivers run the same removal and pass, and then also spawn a new lane piece.
		photonView.RPC("PassTurn", RpcTarget.Others);
	}

	public void SendFixRequest(float x, float z, float angle)
	{
		photonView.RPC("FixPieceRequest", RpcTarget.Others, x, z, angle);
	}

	public void SendUndoRequest(int num)
	{
		TR_Trackbuilding.self.RemoveUnFixedPieces();
		TR_Trackbuilding.self.PassTurn();
		// The sender only clears unfixed pieces and passes the turn; receivers also call
		// UndoAt(num) before doing the same.
		photonView.RPC("UndoRequest", RpcTarget.Others, num);
	}

	public void SendTrackPiecePosition(float x, float z, float angle)
	{
		// The receiver keeps the piece's own height and rotates it only about the Y axis.
		photonView.RPC("PositionTrackPiece", RpcTarget.Others, x, z, angle);
	}

	public Player GetTurnProcessor()
	{
		Player result = null;
		if (playerIDs.Count > TR_Trackbuilding.turn)
		{
			result = PlayerWithID(playerIDs[TR_Trackbuilding.turn]);
		}
		return result;
	}

	public Player PlayerWithID(int id)
	{
		Player[] playerList = PhotonNetwork.PlayerList;
		foreach (Player player in playerList)
		{
			if (player.ActorNumber == id)
			{
				return player;
			}
		}
		return null;
	}

	/// <summary>
	/// Example: with the master as actor 3 and PlayerList [1,2,3], the master gets [3,1,2];
	/// non-master clients keep PlayerList order.
	/// </summary>
	private void UpdatePlayerList()
	{
		Debug.Log("Updating players list " + PhotonNetwork.IsMasterClient);
		playerIDs.Clear();
		if (PhotonNetwork.IsMasterClient)
		{
			playerIDs.Add(PhotonNetwork.LocalPlayer.ActorNumber);
		}
		foreach (Player player in PhotonNetwork.PlayerList)
		{
			if (player.ActorNumber != PhotonNetwork.LocalPlayer.ActorNumber || !PhotonNetwork.IsMasterClient)
			{
				playerIDs.Add(player.ActorNumber);
			}
		}
	}

	public override void OnConnected()
	{
		Debug.Log("Connected!");
	}

	public override void OnConnectedToMaster()
	{
		loadingScreen.SetActive(value: false);
		Debug.Log("Connected to master!");
		// The nickname and color property are set before the lobby join, so they are in place
		// before any room is joined.
		PhotonNetwork.LocalPlayer.NickName = Communication.InfoControl.UserName;
		PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { 
		{
			"color",
			Communication.InfoControl.Color_No
		} });
		PhotonNetwork.JoinLobby(new TypedLobby(lobbyName, LobbyType.SqlLobby));
	}

	public override void OnDisconnected(DisconnectCause cause)
	{
		roomInfos.Clear();
		Debug.Log("Disconnected! " + cause);
		loadingScreen.SetActive(value: false);
		// The message appears only when DS_LVL is below 9, but the button listener is added either
		// way; when clicked, it returns to scene 0 only if the client is still disconnected.
		if (Communication.InfoControl.DS_LVL < 9)
		{
			Message_UI("Disconnected from multiplayer server!", Show: true);
		}
		Message_Panel.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate
		{
			if (!PhotonNetwork.IsConnected)
			{
				try
				{
					UnityEngine.Object.Destroy(GameObject.Find("Track"));
				}
				catch (Exception ex)
				{
					Debug.Log("Track: " + ex.StackTrace);
				}
				LoadingScreenManager.LoadScene(0);
			}
		});
	}

	public override void OnJoinedLobby()
	{
		if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("p_id"))
		{
			PhotonNetwork.LocalPlayer.CustomProperties["p_id"] = Communication.InfoControl.UserID;
		}
		else
		{
			PhotonNetwork.LocalPlayer.CustomProperties.Add("p_id", Communication.InfoControl.UserID);
		}
		// The local table is edited first and then pushed with SetCustomProperties, so other
		// clients can read p_id at game start.
		PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
		roomInfos.Clear();
	}

	public override void OnJoinedRoom()
	{
		loadingScreen.SetActive(value: false);
		// Only the master client sees the Play button.
		btnPlay.SetActive(PhotonNetwork.IsMasterClient);
		UpdatePlayerList();
		userInterface.inRoomMenu.SetActive(value: true);
		userInterface.UpdateRoomHeading(PhotonNetwork.CurrentRoom.Name);
		userInterface.UpdateRoomInfo(PhotonNetwork.CurrentRoom.CustomProperties["C0"].ToString(), PhotonNetwork.CurrentRoom.CustomProperties["C1"].ToString());
		if (Communication.InfoControl.isTesting)
		{
			userInterface.trackButtons.SetActive(PhotonNetwork.IsMasterClient);
		}
		UpdateRoomPlayers();
		userInterface.ShowTeamSelectionPanel();
		// Sets the reward ticket from C0 for joiners too, not only the creator; a value that fails
		// to parse leaves 0.
		int.TryParse(PhotonNetwork.CurrentRoom.CustomProperties["C0"].ToString(), out TR_Rewards.RoomTicket);
		userInterface.UpdateExpectedRewards();
	}

	public override void OnRoomListUpdate(List<RoomInfo> roomList)
	{
		UpdateRoomList(roomList);
	}

	public override void OnLeftLobby()
	{
		roomInfos.Clear();
	}

	public override void OnPlayerEnteredRoom(Player newPlayer)
	{
		if (Communication.InfoControl.isTesting)
		{
			userInterface.trackButtons.SetActive(PhotonNetwork.IsMasterClient);
		}
		btnPlay.SetActive(PhotonNetwork.IsMasterClient);
		UpdatePlayerList();
		UpdateRoomPlayers();
		userInterface.UpdateExpectedRewards();
	}

	public override void OnPlayerLeftRoom(Player otherPlayer)
	{
		if (Communication.InfoControl.isTesting)
		{
			userInterface.trackButtons.SetActive(PhotonNetwork.IsMasterClient);
		}
		btnPlay.SetActive(PhotonNetwork.IsMasterClient);
		UpdateRoomPlayers();
		// PlayerList already excludes the leaver, and UpdatePlayerList clears and rebuilds
		// playerIDs anyway.
		playerIDs.Remove(otherPlayer.ActorNumber);
		UpdatePlayerList();
		userInterface.UpdateExpectedRewards();
	}

	public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
	{
		Debug.Log("Properties changed!");
		if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C4"))
		{
			// The direct cast requires C4 to hold an int, as the -1 set at creation does.
			int track = (int)PhotonNetwork.CurrentRoom.CustomProperties["C4"];
			userInterface.UpdateTrackImage(track);
		}
	}
}
