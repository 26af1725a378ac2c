/*
 * Runs the lobby and room flow for a ticketed multiplayer tournament built on Photon PUN. A ticket
 * check gates the connection. The master-server callback sets the local nickname and color and
 * joins a SQL lobby. Joining that lobby either matchmakes into a filtered random room or hands off
 * to L9_Interface for private games. A failed join falls back to creating a new room whose
 * lobby-visible properties carry the heat, cup type, a random bound id and the ids of players
 * already inside. Room callbacks keep the ordered playerIDs list, the name slots and the C8/C9
 * room properties in step, and that order is the turn order indexed by
 * MultiplayerTrackBuildingController.turn.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Photon.Pun;
using Photon.Chat;
using Random = UnityEngine.Random;

public class L10_Bet_MultiplayerController : MonoBehaviourPunCallbacks {
    public GameObject loadingScreen;
    public PhotonView photonView;
    public MultiplayerRPCs multiplayerPRCs;
    public Text roomPlayersText;
    public bool isPrivateGame;

    [Header("MAX Players In Room")]
    public int maxPlayersInRoom;
    /// <summary>
    /// Assigned in Start, so it is null for any script that reads it before this component's first
    /// frame; the last instance to start wins.
    /// </summary>
    public static L10_Bet_MultiplayerController self;
    /// <summary>
    /// Set to true only when a ticketed session begins connecting, whether or not the connection
    /// later succeeds; nothing here resets it.
    /// </summary>
    public static bool IsMultiplayerEnabled;

    [Header("PING")]
    public Text Ping_Txt;

    [Header("Player Names")]
    public GameObject[] Player_Names;
    public GameObject btnPlay;

    /// <summary>
    /// Actor numbers in turn order: the value of MultiplayerTrackBuildingController.turn is an
    /// index into this list, so its order must match on every client.
    /// </summary>
    public List<int> playerIDs = new List<int>();
    public string cupType = "team";
    /// <summary>
    /// Every TypedLobby here uses this name with LobbyType.SqlLobby; the creating and the
    /// matchmaking side must agree, or the SQL filter never sees the rooms.
    /// </summary>
    public string lobbyName = "Tournaments";
    /// <summary>
    /// Local cache of lobby rooms, built up from incremental updates in OnRoomListUpdate and
    /// cleared on disconnect or on leaving the lobby.
    /// </summary>
    List<RoomInfo> roomInfos = new List<RoomInfo>();

    public bool trackBuildingStarted;
    /// <summary>
    /// Copied from DS_SUB_LVL only when that is positive, otherwise it keeps its last value (0 at
    /// first); it is published as C0 and matched by the random-join filter.
    /// </summary>
    int heat;
    
    [Header("Race Tickets")]
    public bool IsTicketPurchased;
    public GameObject BuyTicketPanel;
    public GameObject PlayerInHeat_Panel;
    public GameObject Message_Panel;

    [Space(10)]
    public Transform boudaryParent;

    void Start() { // Start is called before the first frame update
        self = this;
        trackBuildingStarted = false;
        // The first ping refresh comes after 5 seconds and then every 5 seconds; it is bound by
        // method name, so renaming UpdatingPING stops it without an error.
        InvokeRepeating("UpdatingPING", 5, 5.0f);
    }

    public void Allow_Spectator(bool status) {
        // RpcTarget.All includes the sender, so allowspectator also runs on this client.
        photonView.RPC("allowspectator", RpcTarget.All, status);
    }

    void UpdatingPING() {
        Ping_Txt.text = PhotonNetwork.GetPing().ToString();
    }

    public void Load_Level(int levelNo) {
        LoadingScreenManager.LoadScene(levelNo);
    }

    public void StartMultiplayerSession() // Calling to buy a Ticket if not purchased
    {
        // Check if user has purchased ticket or not
        if (IsTicketPurchased) {
            PlayerInHeat_Panel.SetActive(true);
            loadingScreen.SetActive(true);
            ConnectToServer();
            IsMultiplayerEnabled = true;
        } else {
            BuyTicketPanel.SetActive(true);
        }
    }

    public void RestartTournament() {

        // Grants the ticket without charging credits and resets the sub level to 1, so the next
        // matchmaking call uses heat 1.
        IsTicketPurchased = true;
        Communication.InfoControl.DS_SUB_LVL = 1;
        StartMultiplayerSession();
    }

    public void BuyTicket_Btn() {
        // The price is deducted and saved before the message is built, so the message shows the
        // new balance; with a balance of 60000 the else branch reports that 40000 more is needed.
        if (Communication.InfoControl.ChaseCredits >= 100000) {
            Communication.InfoControl.ChaseCredits -= 100000;
            IsTicketPurchased = true;
            Communication.InfoControl.Save();
            Message_UI("Congratulations you have successfully Purchased Race Ticket \n Player Acount Balence is : " + Communication.InfoControl.ChaseCredits.ToString() + " CC", true);
        } else {
            Message_UI("Race Ticket Cost is 100.000 CC \n You Need " + (100000 - Communication.InfoControl.ChaseCredits).ToString() + " to purchase Race Ticket \n Player Acount Balence : " + Communication.InfoControl.ChaseCredits.ToString() + " CC", true);
        }
    }

    void Message_UI(string text, bool Show) {
        PlayerInHeat_Panel.SetActive(false);
        // If deactivating the ticket panel throws, the exception is only logged, so the message
        // below is still shown.
        try {
            BuyTicketPanel.SetActive(false);
        } catch (Exception ex) {
            Debug.Log("Msg: " + ex.StackTrace);
        }
        // Relies on the first child of Message_Panel carrying the Text component.
        Message_Panel.transform.GetChild(0).GetComponent<Text>().text = text;
        Message_Panel.SetActive(Show);
    }

    // Displaying Name faces
    public void PlayerName_UI(int Index, string Name, bool Show) {
        Debug.Log("Index :" + Index.ToString() + " Name : " + Name);
        // Indices past the configured slots are ignored; UpdateRoomText asks for slots 0 to 5, so
        // extra names are dropped when fewer slots exist.
        if (Index >= Player_Names.Length) return;
        Player_Names[Index].transform.GetChild(0).GetComponent<Text>().text = Name;
        Player_Names[Index].SetActive(Show);
    }

    private void Update() {
        bool isSpectator = L9_Interface.isSpectatorMode;
    }

    public void ConnectToServer() {
        // When a connection already exists, the callback is invoked directly, which re-applies the
        // nickname and color and joins the lobby again.
        if (PhotonNetwork.IsConnectedAndReady) {
            OnConnectedToMaster();
        } else {
            PhotonNetwork.ConnectUsingSettings();
            PhotonNetwork.GameVersion = Communication.InfoControl.buildVersion;
        }
    }

    public void JoinRoom(string roomName = "") {
        if(roomName != "") {
            PhotonNetwork.JoinRoom(roomName);
        } else {
            // A non-positive sub level leaves heat at its previous value.
            if(Communication.InfoControl.DS_SUB_LVL > 0) heat = Communication.InfoControl.DS_SUB_LVL;

            // Builds a random five-letter name; if the name is taken, CreateRoom fails and
            // OnCreateRoomFailed only logs it.
            roomName = RandomString(5);
            // The integer Range excludes its upper bound, so the bound id is 0 through 9.
            int boundId = UnityEngine.Random.Range(0, 10);
            Debug.Log("Bound: " + boundId.ToString());
            // Only C0, C1, C5 and C8 are exposed to the lobby, which is what the SQL filter in
            // JoinRandomRoom can query. C8 starts empty and is filled by the master in
            // UpdateRoomPlayerIDs.
            RoomOptions roomOptions = new RoomOptions {
                CustomRoomPropertiesForLobby = new string[] {
                    "C0",
                    "C1",
                    "C5",
                    "C8"
                },
                CustomRoomProperties = new ExitGames.Client.Photon.Hashtable {
                    {"C0", heat},
                    {"C1", cupType},
                    {"C5", boundId },
                    {"C8", "" }
                },
                IsVisible = true,
                MaxPlayers = (byte)maxPlayersInRoom,
                IsOpen = true
            };
            TypedLobby typedLobby = new TypedLobby(lobbyName, LobbyType.SqlLobby);
            PhotonNetwork.CreateRoom(roomName, roomOptions, typedLobby);
        }
    }

    /// <summary>
    /// Does nothing unless isSpectator is true.
    /// </summary>
    public void JoinRoomByName(string roomName, bool isSpectator = false) {
        if (isSpectator) {
            PhotonNetwork.JoinRoom(roomName);
        }
    }

    public void RequestStatus() {
        StartCoroutine(StatusRequest());
    }

    IEnumerator StatusRequest() {
        // Waits half a second, then asks the master client for the game status and passes this
        // client's actor number so the master can address the reply.
        yield return new WaitForSeconds(0.5f);
        photonView.RPC("RequestGameStatus", PhotonNetwork.MasterClient, PhotonNetwork.LocalPlayer.ActorNumber);
    }

    /// <summary>
    /// Returns false only when a cached room has this name and its C6 value differs from
    /// expectedPass; a name missing from the cache is allowed. Example: cached "AbCdE" with C6 "x",
    /// asked with "y", returns false.
    /// </summary>
    bool RoomAllowed(string rName, string expectedPass) {

        List<RoomInfo> roomInfos = this.roomInfos;
        if (roomInfos.Count > 0) {
            foreach (RoomInfo roomInfo in roomInfos) {
                string pass = roomInfo.CustomProperties["C6"].ToString();
                if (roomInfo.Name == rName && expectedPass != pass) return false;
            }
        }
        return true;
    }

    public void JoinRoomByName(string roomName, string roomPasswwrd = "") {

        // A blank or whitespace name is replaced by a random five-letter one.
        if (roomName.Trim() == "") { roomName = RandomString(5); }

        int boundId = UnityEngine.Random.Range(0, 10);
        Debug.Log("Bound: " + boundId.ToString());
        // Private rooms expose all of C0 to C8 to the lobby: C2, C3 and C7 start at 0, C4 at -1,
        // and C6 holds the password. Unlike JoinRoom, MaxPlayers is not set here.
        RoomOptions roomOptions = new RoomOptions {
            CustomRoomPropertiesForLobby = new string[] {
                "C0",
                "C1",
                "C2",
                "C3",
                "C4",
                "C5",
                "C6",
                "C7",
                "C8"
            },
            CustomRoomProperties = new ExitGames.Client.Photon.Hashtable {
                {"C0", heat},
                {"C1", cupType},
                {"C2", 0 },
                {"C3", 0 },
                {"C4", -1 },
                {"C5", boundId },
                {"C6", roomPasswwrd },
                {"C7", 0 },
                {"C8", "" }
            },
            IsVisible = true,
            IsOpen = true
        };
        TypedLobby typedLobby = new TypedLobby(lobbyName, LobbyType.SqlLobby);
        // These options apply only if the room is created; joining an existing room keeps that
        // room's properties.
        PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, typedLobby);
    }

    public void JoinRandomRoom() {

        if(Communication.InfoControl.DS_SUB_LVL > 0) heat = Communication.InfoControl.DS_SUB_LVL;

        var typedLobby = new TypedLobby(lobbyName, LobbyType.SqlLobby);
        // Doubling the quote characters keeps the values inside their literals. With heat 2, cup
        // "team" and user id 17, the filter is C0=2 AND C1="team" AND C8 NOT LIKE '%17%', which
        // skips rooms already listing this user.
        string safeCupType = (cupType ?? "").Replace("\"", "\"\"");
        string safeUserID = (Communication.InfoControl.UserID?.ToString() ?? "").Replace("'", "''");
        string sqlLobbyFilter = "C0=" + heat + " AND C1=\"" + safeCupType + "\" AND C8 NOT LIKE '%"+ safeUserID + "%'";
        Debug.Log(sqlLobbyFilter);
        // Expected max players 0 accepts any room size, and FillRoom prefers the fullest match. A
        // miss lands in OnJoinRandomFailed, which creates a room.
        PhotonNetwork.JoinRandomRoom(null, (byte)0, MatchmakingMode.FillRoom, typedLobby, sqlLobbyFilter);
    }

    string RandomString(int num) {
        var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
        string txt = "";
        for (var i = 0; i < num; i++) {
            txt += chars[UnityEngine.Random.Range(0, chars.Length)];
        }
        return txt;
    }

    public void LeaveMultiplayer() {
        // Disconnecting also raises OnDisconnected; the Track object is removed before scene 0
        // loads, and a failure to find or destroy it is only logged.
        PhotonNetwork.Disconnect();
        try {
            Destroy(GameObject.Find("Track"));
        } catch (Exception ex) {
            Debug.Log(ex.StackTrace);
        }
        LoadingScreenManager.LoadScene(0);
    }

    public void LeaveRoom() {
        PhotonNetwork.LeaveRoom();
    }

    /// <summary>
    /// Rebuilds the header as room name plus " : " plus heat (C0), and fills the name slots in
    /// PlayerList order. In private games type 2 players get no slot, and the cast assumes every
    /// player has a "type" entry.
    /// </summary>
    private void UpdateRoomText() {
        roomPlayersText.text = "";

        // Reaching six players is only logged; nothing is blocked.
        if (PhotonNetwork.CurrentRoom.PlayerCount >= 6) {
            Debug.Log("Room full!");
        }

        roomPlayersText.text += PhotonNetwork.CurrentRoom.Name;
        int count = 0;
        foreach (Player player in PhotonNetwork.PlayerList) {
            if (!isPrivateGame || (int)player.CustomProperties["type"] != 2) {
                PlayerName_UI(count, player.NickName, true);
                count++;
            }
        }

        // Hides the slots left unused, up to six.
        for (int i = count; i < 6; i++) {
            PlayerName_UI(i, "", false);
        }

        roomPlayersText.text += " : " + PhotonNetwork.CurrentRoom.CustomProperties["C0"].ToString();
    }

    public void StartMultiplayerGame() {
        // Sends the turn order to the other clients; this client applies the same array through
        // multiplayerPRCs at the end, so every client starts from one list.
        photonView.RPC("StartGame", RpcTarget.Others, playerIDs.ToArray());
        if (!isPrivateGame) {
            // Closing and hiding a public room stops matchmaking from placing more players into a
            // started game.
            PhotonNetwork.CurrentRoom.IsOpen = false;
            PhotonNetwork.CurrentRoom.IsVisible = false;
        } else {
            if (PhotonNetwork.IsMasterClient && isPrivateGame) {
                // In a private game only the master registers the game with the web API, keyed by
                // room name. A response that does not parse as an int leaves gameId at 0.
                Communication.InfoControl.webAPIServives.CreateGame(PhotonNetwork.CurrentRoom.Name, 9, 3, 1, (string respSuccess) => {
                    Debug.Log(respSuccess);
                    int gameId = 0;
                    int.TryParse(respSuccess, out gameId);
                }, (string respError) => {
                    Debug.Log(respError);
                });
            }
		}
		multiplayerPRCs.StartGame(playerIDs.ToArray());
    }

    public void StartGameAfterTrackbuilding() {
        // The other clients are told to load; the local load runs only on the master.
        photonView.RPC("LoadGameAfterTrackbuilding", RpcTarget.Others);
        if (PhotonNetwork.LocalPlayer.IsMasterClient) {
            multiplayerPRCs.LoadGameAfterTrackbuilding();
        }
    }

    public void SendFixRequest(float x, float z, float angle) {
        photonView.RPC("FixPieceRequest", RpcTarget.Others, x, z, angle);
    }

    public void PassTurn() {
        // The turn is advanced locally before the other clients are told, matching what they do on
        // the PassTurn RPC.
        MultiplayerTrackBuildingController.RemoveUnFixedPieces();
        MultiplayerTrackBuildingController.PassTurn();
        photonView.RPC("PassTurn", RpcTarget.Others);
    }

    public void SendTrackPiecePosition(float x, float z, float angle) {
        photonView.RPC("PositionTrackPiece", RpcTarget.Others, x, z, angle);
    }

    public void SendUndoRequest(int num) {
        MultiplayerTrackBuildingController.RemoveUnFixedPieces();
        MultiplayerTrackBuildingController.PassTurn();
        photonView.RPC("UndoRequest", RpcTarget.Others, num);
    }

    public string TurnProcessor() {
        // The bounds check avoids indexing past the list; if no player matches, the turn number
        // itself is returned as text.
        if (playerIDs.Count > MultiplayerTrackBuildingController.turn) {
            Player p = PlayerWithID(playerIDs[MultiplayerTrackBuildingController.turn]);
            if (p != null) {
                return p.NickName;
            }
        }

        return MultiplayerTrackBuildingController.turn.ToString();
    }

    public Player GetTurnProcessor() {
        Player p = null;
        if (playerIDs.Count > MultiplayerTrackBuildingController.turn) {
            p = PlayerWithID(playerIDs[MultiplayerTrackBuildingController.turn]);
        }

        return p;
    }

    /// <summary>
    /// A linear search of the current room; it returns null when that actor is no longer present.
    /// </summary>
    public Player PlayerWithID(int id) {
        foreach (Player p in PhotonNetwork.PlayerList) {
            if (p.ActorNumber == id)
                return p;
        }

        return null;
    }

    public bool isMyTurn() {
        // Spectators in private games never hold a turn.
        if (L9_Interface.isSpectatorMode && self.isPrivateGame) return false;

        // A player's position in playerIDs is their turn number; a player not in the list gets -1.
        int myID = playerIDs.IndexOf(PhotonNetwork.LocalPlayer.ActorNumber);

        if (MultiplayerTrackBuildingController.turn == myID)
            return true;

        return false;
    }

    public override void OnConnected() {
        Debug.Log("Connected!");
    }

    public override void OnConnectedToMaster() {
        Debug.Log("Connected to master!");
        // The nickname and color are set before joining the lobby, so they are already on the
        // player when a room is joined.
        PhotonNetwork.LocalPlayer.NickName = Communication.InfoControl.UserName;
        PhotonNetwork.LocalPlayer.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "color", Communication.InfoControl.Color_No } });
        PhotonNetwork.JoinLobby(new TypedLobby(lobbyName, LobbyType.SqlLobby));
    }

    public override void OnDisconnected(DisconnectCause cause) {
        Debug.Log("Disconnected: " + cause.ToString());
        loadingScreen.SetActive(false);
        roomInfos.Clear();
        // The disconnect message is shown only while DS_LVL is below 9.
        if(Communication.InfoControl.DS_LVL < 9)
            Message_UI("Disconnected from multiplayer server!", true);

        // Adds a handler to the message panel's second child button. On click, if still
        // disconnected, it removes the Track object and returns to scene 0.
        Message_Panel.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => {
            if (!PhotonNetwork.IsConnected) {
                try {
                    Destroy(GameObject.Find("Track"));
                } catch (Exception ex) {
                    Debug.Log("Track: " + ex.StackTrace);
                }
                LoadingScreenManager.LoadScene(0);
            }
        });
    }

    public override void OnJoinedLobby() {
        Debug.Log("In Lobby: " + PhotonNetwork.CurrentLobby.Type);
        // Writes p_id into the local table and then publishes the whole table; UpdateRoomPlayerIDs
        // later reads p_id for every player.
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("p_id")) {
            PhotonNetwork.LocalPlayer.CustomProperties["p_id"] = Communication.InfoControl.UserID;
        } else {
            PhotonNetwork.LocalPlayer.CustomProperties.Add("p_id", Communication.InfoControl.UserID);
        }
        PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
        // Public games matchmake at once; private games wait for L9_Interface to pick a room.
        if (!isPrivateGame) {
            JoinBestRoom();
        } else {
            GetComponent<L9_Interface>().InLobby();
        }
    }

    public override void OnRoomListUpdate(List<RoomInfo> roomList) {
        foreach (RoomInfo room in roomList) {
            // Photon delivers changes, so the old entry is dropped and re-added unless the room
            // was removed, keeping one entry per name.
            roomInfos.RemoveAll(r => r.Name == room.Name);
            if (!room.RemovedFromList) roomInfos.Add(room);
        }
        if (isPrivateGame) GetComponent<L9_Interface>().OnRoomListUpdate();
    }

    public void JoinBestRoom() {
        JoinRandomRoom();
    }

    public void BtnStartGame() {
        if (PhotonNetwork.IsMasterClient) {

            var roomProps = PhotonNetwork.CurrentRoom.CustomProperties;
            // Only the master marks C2 as -1 and enables spectators on every client before the
            // game starts.
            roomProps["C2"] = -1;
            PhotonNetwork.CurrentRoom.SetCustomProperties(roomProps);
            Debug.Log("<color=magenta>Calling Allow_Spectator :</color>" + true.ToString());
            Allow_Spectator(true);
        }
        StartMultiplayerGame();
    }

    public override void OnJoinedRoom() {
        loadingScreen.SetActive(false);
        Debug.Log("Room Joined: " + PhotonNetwork.CurrentRoom.Name);
        // The turn list is rebuilt before the slots and the driver count are updated, so both
        // reflect the room as joined.
        UpdatePlayerList();
        UpdateRoomText();

        UpdateDriversCount();

        if (PhotonNetwork.IsMasterClient) {
            // A public room that this join filled starts at once; the master then republishes the
            // C8 id list.
            if (PhotonNetwork.CurrentRoom.PlayerCount == maxPlayersInRoom && !isPrivateGame) {
                StartMultiplayerGame();
            }

            UpdateRoomPlayerIDs();
        }

        if (isPrivateGame) {
            GetComponent<L9_Interface>().OnJoinRoom();
            // C3 chooses the mode: 1 turns time trial on, 2 turns it off, and any other value
            // leaves it unchanged. The cast expects an int.
            int playerIr = (int)PhotonNetwork.CurrentRoom.CustomProperties["C3"];
            if (playerIr == 2) {
                L9_SpectatorRPCs.isTimeTrial = false;
            } else if(playerIr == 1) {
                L9_SpectatorRPCs.isTimeTrial = true;
            }
        }
    }

    public override void OnLeftRoom() {
        Debug.Log("Left from room");
    }

    public override void OnCreateRoomFailed(short returnCode, string message) {
        Debug.Log(returnCode.ToString() + " : Unable to create Room! : " + message);
    }

    public override void OnJoinRoomFailed(short returnCode, string message) {
        Debug.Log(returnCode.ToString() + " : Error joining room! : " + message);
        // A failed join, including a join by name, falls back to creating a fresh room.
        JoinRoom("");
    }

    public override void OnJoinRandomFailed(short returnCode, string message) {
        Debug.Log(returnCode.ToString() + " : Error random joining room! : " + message);
        JoinRoom("");
    }

    public override void OnLeftLobby() {
        Debug.Log("Left from lobby");
        roomInfos.Clear();
    }

    public override void OnPlayerEnteredRoom(Player newPlayer) {
        Debug.Log(newPlayer.ActorNumber + " joined!");
        UpdateRoomText();
        // Spectators (type 2) only refresh the room text; turn order, ids and the start check stay
        // untouched.
        if (newPlayer.CustomProperties.ContainsKey("type") && (int)newPlayer.CustomProperties["type"] == 2) {
            return;
        } else {
            if (PhotonNetwork.IsMasterClient) {
                try {
                    // The play button shows only in a private room with more than one player; a
                    // failure to toggle it is only logged.
                    if (PhotonNetwork.CurrentRoom.PlayerCount > 1 && isPrivateGame) {
                        btnPlay.SetActive(true);
                    } else {
                        btnPlay.SetActive(false);
                    }
                } catch (Exception ex) {
                    Debug.Log("Play Button: " + ex.StackTrace);
                }

                UpdatePlayerList();
                UpdateRoomPlayerIDs();

                // A public room that has just filled starts automatically.
                if (PhotonNetwork.CurrentRoom.PlayerCount == maxPlayersInRoom && !isPrivateGame) {
                    StartMultiplayerGame();
                }
            }
        }
    }

    /// <summary>
    /// Builds the comma-separated p_id list, local player first, skipping type 2 players. A second
    /// player with an id already listed is sent KickPlayer instead of being added. The list is
    /// stored as C8, which the random-join filter uses to keep a user out of rooms they are already
    /// in.
    /// </summary>
    void UpdateRoomPlayerIDs() {
        List<string> IDs = new List<string>();

        // Assumes OnJoinedLobby has already set p_id on the local player.
        IDs.Add(PhotonNetwork.LocalPlayer.CustomProperties["p_id"].ToString());
        foreach (Player player in PhotonNetwork.PlayerListOthers) {
            if (!player.CustomProperties.ContainsKey("type") || (int)player.CustomProperties["type"] != 2) {
                if (player.CustomProperties.ContainsKey("p_id")) {
                    string id = player.CustomProperties["p_id"].ToString();
                    if (IDs.Contains(id)) {
                        //Login On another device and kick self.
                        photonView.RPC("KickPlayer", player);
                    } else {
                        IDs.Add(id);
                    }
                }
            }
        }
        string log = string.Join(",", IDs.ToArray());
        Debug.Log("IDs: " + log);
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C8")) {
            PhotonNetwork.CurrentRoom.CustomProperties["C8"] = log;
        } else {
            PhotonNetwork.CurrentRoom.CustomProperties.Add("C8", log);
        }
        PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);
    }

    /// <summary>
    /// Counts players whose type is 1 and publishes the count as C9; players without a type are not
    /// counted.
    /// </summary>
    public void UpdateDriversCount() {
        int playerCount = 0;
        foreach (Player player in PhotonNetwork.PlayerList) {
            if (player.CustomProperties.ContainsKey("type") && (int)player.CustomProperties["type"] == 1) {
                playerCount++;
            }
        }

        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C9")) {
            PhotonNetwork.CurrentRoom.CustomProperties["C9"] = playerCount;
        } else {
            PhotonNetwork.CurrentRoom.CustomProperties.Add("C9", playerCount);
        }
        PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);
    }

    public override void OnMasterClientSwitched(Player newMasterClient) {
        Debug.Log("MasterPlayer Switched to Username: " + newMasterClient.NickName);
    }

    public override void OnPlayerLeftRoom(Player otherPlayer) {
        Debug.Log(otherPlayer.ActorNumber + " disconnected!");

        // These run on every client, not only on the master.
        UpdateDriversCount();
        UpdateRoomPlayerIDs();

        if (otherPlayer.CustomProperties.ContainsKey("type") && (int)otherPlayer.CustomProperties["type"] == 2) {
            //Spectator
            return;
        } else {
            // If the leaving player held the turn during track building, their unfixed pieces are
            // discarded and the turn advances before they leave the list, so the index still
            // points at them.
            if (trackBuildingStarted && playerIDs.IndexOf(otherPlayer.ActorNumber) == MultiplayerTrackBuildingController.turn) {
                MultiplayerTrackBuildingController.RemoveUnFixedPieces();
                MultiplayerTrackBuildingController.PassTurn();
                MultiplayerTrackBuildingController.self.NewLanePiece();
            }

            playerIDs.Remove(otherPlayer.ActorNumber);

            // A spectator leaves once no players remain.
            if(L9_Interface.isSpectatorMode && playerIDs.Count == 0) {
                LeaveRoom();
                return;
            }

            // Pulls the turn back into range; with 3 players and turn 2, losing one leaves a count
            // of 2, so the turn becomes 1.
            while (MultiplayerTrackBuildingController.turn >= playerIDs.Count) {
                MultiplayerTrackBuildingController.turn--;
            }
        }

        UpdateRoomText();

        if (PhotonNetwork.IsMasterClient) {
            try {
                if (PhotonNetwork.CurrentRoom.PlayerCount > 1 && isPrivateGame) {
                    btnPlay.SetActive(true);
                } else {
                    btnPlay.SetActive(false);
                }
            } catch (Exception ex) {
                Debug.Log("Play Button: " + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// The master puts itself first and then the others in PlayerList order. Other clients add
    /// everyone, themselves included, in PlayerList order. In private games type 2 players are
    /// skipped, though the master is always added.
    /// </summary>
    void UpdatePlayerList() {
        playerIDs.Clear();
        if (PhotonNetwork.IsMasterClient)
            playerIDs.Add(PhotonNetwork.LocalPlayer.ActorNumber);
        foreach (Player player in PhotonNetwork.PlayerList) {
            if(player.ActorNumber != PhotonNetwork.LocalPlayer.ActorNumber || !PhotonNetwork.IsMasterClient) {
                if (!isPrivateGame || (int)player.CustomProperties["type"] != 2)
                    playerIDs.Add(player.ActorNumber);
            }
        }
    }

}
