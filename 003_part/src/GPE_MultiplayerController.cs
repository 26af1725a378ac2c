/*
 * Runs the online track-building race over Photon PUN. A purchased ticket lets
 * StartMultiplayerSession connect, OnConnectedToMaster joins a SQL-typed lobby, and OnJoinedLobby
 * either joins a random room filtered by heat and cup type or hands control to GPE_Interface for
 * private games. Failed joins fall back to creating a room. Inside a room the master client keeps
 * the ordered playerIDs list and the room's C8 id string current, and starts the game when the
 * player count reaches maxPlayersInRoom. Building turns are indices into playerIDs compared with
 * GPE_MultiplayerTrackBuildingController.turn, and piece, turn and undo actions are mirrored to
 * other clients by RPCs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
    
/// <summary>
/// Derives from MonoBehaviourPunCallbacks, so PUN invokes the On... overrides below while this
/// component is enabled.
/// </summary>
public class GPE_MultiplayerController : MonoBehaviourPunCallbacks
{
    //UI Main Elements
    public GameObject loadingScreen;
    /// <summary>
    /// Every RPC sent from this class goes through this assigned view, so the named handler methods
    /// are looked up on the copies of this view on the other clients.
    /// </summary>
    public PhotonView photonView;

    /// <summary>
    /// Not serialized, so it has to be assigned in code at runtime; while it is null, SyncRoomTime
    /// does nothing.
    /// </summary>
    [System.NonSerialized]
    public GPE_Timmer gpeTimmer;
    //UI Texts
    public Text roomPlayersText;

    //Lists
    public List<int> playerIDs = new List<int>();
    
    //Settings
    public bool isPrivateGame= false;
    /// <summary>
    /// Written into room property C1 and matched exactly by the random-join filter, so players only
    /// meet rooms created with the same cup type.
    /// </summary>
    public string cupType = "team";
    [Header("MAX Players In Room")]
    public int maxPlayersInRoom;
    /// <summary>
    /// Re-read from the room's PlayerCount just before each use rather than counted up and down
    /// here, and that count includes spectators.
    /// </summary>
    public int totalPlayersInRoom;
    /// <summary>
    /// Lobby joins, room creation and random joins all use a SQL lobby with this name, so rooms are
    /// only found by clients that use the same name.
    /// </summary>
    public string lobbyName = "Tournaments";
    /// <summary>
    /// Set in Start, so when several instances start, the last one to run Start is the one
    /// reachable here.
    /// </summary>
    public static GPE_MultiplayerController self;
    /// <summary>
    /// Only set to true in this class, when a session with a ticket starts connecting.
    /// </summary>
    public static bool IsMultiplayerEnabled;
    /// <summary>
    /// Rooms seen in the lobby, kept by OnRoomListUpdate with at most one entry per room name and
    /// emptied on disconnect or on leaving the lobby.
    /// </summary>
    List<RoomInfo> roomInfos  = new List<RoomInfo>();

    //PING 
    [Header("PING")]
    public Text Ping_Txt;
    [Header("Player Names")]
    public GameObject[] Player_Names;

    /// <summary>
    /// Last dot-separated segment of the build version, for example "1.4.27" gives "27"; named
    /// joins append it to room names, so the same name typed on different builds points to
    /// different rooms.
    /// </summary>
    private string buildNo;

    void Start()
    {
        self = this;
        // Cleared on start so the timer sync loop keeps repeating until track building sets this
        // flag.
        trackBuildingStarted = false;
        string[] VersionArray = Communication.InfoControl.buildVersion.Split('.');
        buildNo = VersionArray[VersionArray.Length - 1];
        // The ping label first updates five seconds after Start and then every five seconds.
        InvokeRepeating("UpdatingPING", 5.0f, 5.0f);
    }
    public bool trackBuildingStarted;
    Coroutine timeSync;
    void UpdatingPING()
    {
        Ping_Txt.text = PhotonNetwork.GetPing().ToString();
    }

    /// <summary>
    /// Stops any pending sync before starting a new one, so repeated calls keep a single loop
    /// running.
    /// </summary>
    public void SyncRoomTime()
    {
        if (gpeTimmer == null) {
            return;
        }
        if (timeSync != null)
        {
            StopCoroutine(timeSync);
        }
        timeSync = StartCoroutine(tSync());
    }

    /// <summary>
    /// Waits five seconds, sends the local timer value to every other client through
    /// RoomTimmerSync, then schedules itself again through SyncRoomTime until trackBuildingStarted
    /// is true. This gives one send every five seconds.
    /// </summary>
    IEnumerator tSync()
    {
        yield return new WaitForSeconds(5.0f);        
        photonView.RPC("RoomTimmerSync", RpcTarget.Others, gpeTimmer.timeCounter);
        if (!trackBuildingStarted) {
            SyncRoomTime();
        }
    }
    public void Load_Level(int levelNo) {
        LoadingScreenManager.LoadScene(levelNo);
    }
    #region UI SCREENS ELEMENTS
    /// <summary>
    /// Heat number stored in room property C0 and used by the random-join filter. It is taken from
    /// DS_SUB_LVL, or from GPE_SUB_LVL when DS_LVL is 22, and keeps its previous value when the
    /// chosen level is zero or less.
    /// </summary>
    private int heat;

    [Header("Race Tickets")]
    public bool IsTicketPurchased = false;
    public GameObject BuyTicketPanel;
    /// <summary>
    /// Without a ticket only the purchase panel opens. With a ticket the waiting panels appear and
    /// the connect path starts, which runs through OnConnectedToMaster and OnJoinedLobby into a
    /// room.
    /// </summary>
    public void StartMultiplayerSession()
    {
        if (IsTicketPurchased)
        {
            PlayerInHeat_Panel.SetActive(true);
            loadingScreen.SetActive(true);
            ConnectToServer();
            IsMultiplayerEnabled = true;            
        }
        else
        {
            BuyTicketPanel.SetActive(true);
        }
    }
    /// <summary>
    /// Resets both sub-levels to 1, so the next heat computed by JoinRoom or JoinRandomRoom is 1.
    /// It then marks the ticket as bought, so the session starts without a purchase.
    /// </summary>
    public void RestartTournament()
    {
        IsTicketPurchased = true;
        Communication.InfoControl.DS_SUB_LVL = 1;
        Communication.InfoControl.GPE_SUB_LVL = 1;
        StartMultiplayerSession();
    }
    /// <summary>
    /// Ticket purchase function
    /// </summary>
    public void BuyTicket_Btn()
    {
        // The ticket costs 100000 credits. A balance of exactly 100000 is enough and leaves 0. The
        // new balance is saved before the confirmation is shown.
        if (Communication.InfoControl.ChaseCredits >= 100000)
        {
            Communication.InfoControl.ChaseCredits -= 100000;
            IsTicketPurchased = true;
            Communication.InfoControl.Save();
            Message_UI("Congratulations you have successfully Purchased Race Ticket \n Player Acount Balence is : " + Communication.InfoControl.ChaseCredits.ToString() + " CC", true);
        }
        else
        {
            // The shortfall is the cost minus the balance; for example, a balance of 40000 shows
            // 60000 still needed.
            Message_UI("Race Ticket Cost is 100.000 CC \n You Need " + (100000 - Communication.InfoControl.ChaseCredits).ToString() + " to purchase Race Ticket \n Player Acount Balence : " + Communication.InfoControl.ChaseCredits.ToString() + " CC", true);
        }
    }
    public GameObject PlayerInHeat_Panel;
    public GameObject Message_Panel;
    /// <summary>
    /// Hides the heat and ticket panels, writes text into the Text on the message panel's first
    /// child, and shows or hides the panel according to Show.
    /// </summary>
    void Message_UI(string text, bool Show) {

        PlayerInHeat_Panel.SetActive(false);
        // An exception here is only logged, so the message is still written and shown.
        try {
            BuyTicketPanel.SetActive(false);
        }
        catch (System.Exception ex)
        {
            Debug.Log("Msg: " + ex.StackTrace);
        }
            
        Message_Panel.transform.GetChild(0).GetComponent<Text>().text = text;
        Message_Panel.SetActive(Show);
    }
    [Space(10f)]
    //UI Texts
    public Transform boudaryParent;
    /// <summary>
    /// Shows or hides name slot Index with Name. Before that, when neither spectator flag is set
    /// and this client is master, it reports the room name and current player count to the web API.
    /// UpdateRoomText calls this once per slot, so a refresh sends that report once for each of the
    /// six slots.
    /// </summary>
    public void PlayerName_UI(int Index, string Name, bool Show)
    {
        Debug.Log("Index :" + Index.ToString() + " Name : " + Name);
        if (!GPE_Interface.isSpectatorMode && !Communication.InfoControl.IsSpectatorAllowed)
        {
            //MasterPlayerServer_Call
            if (PhotonNetwork.IsMasterClient)
            {
                totalPlayersInRoom = PhotonNetwork.CurrentRoom.PlayerCount;
                Debug.Log("MasterPlayerServer_Call : " + PhotonNetwork.CurrentRoom.Name + " " + totalPlayersInRoom.ToString());
                Communication.InfoControl.webAPIServives.MasterPlayerServer_Call(PhotonNetwork.CurrentRoom.Name, totalPlayersInRoom, 0, 1,
                    respSuccess =>
                    {
                        Debug.Log("MasterPlayerServer_Call Success: " + respSuccess);
                    },
                    respError =>
                    {
                        Debug.Log("MasterPlayerServer_Call Failed: " + respError);
                    });
            }

        }
      
        // Indices past the last slot object are ignored, so callers can ask for slots up to 5 even
        // when fewer name objects are assigned.
        if (Index >= Player_Names.Length)
        {
            return;
        }
        // Each name object must have its Text on its first child.
        Player_Names[Index].transform.GetChild(0).GetComponent<Text>().text = Name;
        Player_Names[Index].SetActive(Show);
    }
    #endregion

    #region MAIN METHODS

    /// <summary>
    /// When already connected and ready, the master-connection step runs directly so that the lobby
    /// join still happens. Otherwise it connects with the project's PUN settings and sets
    /// GameVersion to the full build version.
    /// </summary>
    public void ConnectToServer()
    {
        if (PhotonNetwork.IsConnectedAndReady)
            OnConnectedToMaster();
        else
        {
            PhotonNetwork.ConnectUsingSettings();
            //Builed Version 
            PhotonNetwork.GameVersion = Communication.InfoControl.buildVersion;
        }
    }
    
    //Gets called from button on main menu
    public void JoinRoom(string roomName="")
    {
        // A non-empty name joins that existing room. An empty name creates a fresh room with a
        // random five-letter name and no build suffix.
        if (roomName != "")
        {
            PhotonNetwork.JoinRoom(roomName);
        }
        else
        {
            if (Communication.InfoControl.DS_SUB_LVL > 0)
            {
                heat = Communication.InfoControl.DS_SUB_LVL;
            }
            if (Communication.InfoControl.DS_LVL == 22)
            {
                if (Communication.InfoControl.GPE_SUB_LVL > 0)
                {
                    heat = Communication.InfoControl.GPE_SUB_LVL;
                }
            }
            roomName = RandomString(5);
            // Integer Random.Range excludes its upper bound, so this value is 0 through 9.
            int randomBerth = Random.Range(0, 10);
            Debug.Log("Bound: " + randomBerth);
            // C0, C1, C5 and C8 are the only properties exposed to the lobby, so they are the only
            // ones the SQL filter in JoinRandomRoom can match on. C8 starts empty until the master
            // fills it with player ids.
            RoomOptions roomOptions = new RoomOptions() {
                CustomRoomPropertiesForLobby = new string[] { "C0", "C1", "C5", "C8" },
                CustomRoomProperties = new Hashtable() { { "C0", heat }, { "C1", cupType }, { "C5", randomBerth }, { "C8", "" } },
            };
            roomOptions.IsVisible = true;
            // Cast to byte, so maxPlayersInRoom must fit 0 to 255; in Photon, 0 means no player
            // limit.
            roomOptions.MaxPlayers = (byte)maxPlayersInRoom;
            roomOptions.IsOpen = true;

            // The room is created inside the named SQL lobby, so random joins from that lobby can
            // find it.
            TypedLobby typedLobby = new TypedLobby(lobbyName, LobbyType.SqlLobby);
            PhotonNetwork.CreateRoom(roomName, roomOptions, typedLobby, null);
        }
    }
    //Gets called from Racing portal
    public void JoinRoomByName(string roomName, bool isSpectator=false)
    {
        // Adds the build suffix unless the name already ends with it; for example, "AbCdE" with
        // build "27" becomes "AbCdE27". Only the spectator case joins; otherwise the call does
        // nothing further.
        if (!roomName.EndsWith(buildNo))
            roomName = roomName + buildNo;
        if (isSpectator)
        {
            PhotonNetwork.JoinRoom(roomName);
        }
    }
    /// <summary>
    /// To Join a Room by its unique Name
    /// Used For Leaderboard is_DS_Evnt or is_GPE_Evnt Event
    /// </summary>
    /// <param name="roomName"></param>
    public void JoinRoomByName(string roomName,string roomPasswwrd="")
    {
        Debug.Log("Join Or Create Room: " + roomName);
        // A blank or whitespace-only name is replaced with a random five-letter name, and the
        // build suffix is added below.
        if (roomName.Trim() == "")
        {
            roomName = RandomString(5);
        }

        // These defaults only apply if the room is created by this call; joining an existing room
        // keeps that room's properties. The password goes into C6 exactly as given, and all nine
        // keys are visible in the lobby.
        int randomBerth = Random.Range(0, 10);
        Debug.Log("Bound: " + randomBerth);
        //default room options
        RoomOptions roomOptions = new RoomOptions() {
            CustomRoomPropertiesForLobby = new string[] { "C0", "C1", "C2", "C3", "C4", "C5", "C6", "C7", "C8" },
            CustomRoomProperties = new Hashtable()
            {
                { "C0", heat },
                { "C1", cupType },
                { "C2", 0 },//0 - waiting for driver, 1-playing/full, 2-result, 3-finished, -1- initial or playing
                { "C3", 0 },//0 - multiplayer, 1-time trial, 2- spectator
                { "C4", -1 },//Spectator to chaseIndex
                { "C5", randomBerth },
                { "C6", roomPasswwrd },
                { "C7", 0 },
                { "C8", "" }//Actor IDs
            },
            IsVisible = true, IsOpen = true
        };

        TypedLobby typedLobby = new TypedLobby(lobbyName, LobbyType.SqlLobby);
        // The build suffix is added unless already present, so the same name joins only rooms made
        // by clients on the same build.
        PhotonNetwork.JoinOrCreateRoom(roomName.EndsWith(buildNo) ? roomName : roomName + buildNo, roomOptions, typedLobby);
        // The loading screen is hidden as soon as the request is sent, before the join result
        // arrives.
        loadingScreen.SetActive(false);
        // Starts the five-second timer sync right away; it only runs if gpeTimmer has been
        // assigned by then.
        SyncRoomTime();
    }
    #endregion

    #region PRC METHODS
    /// <summary>
    /// Purpose For Room Miss match
    /// </summary>
    public void RequestStatus()
    {
        StartCoroutine(StatusRequest());
    }
    /// <summary>
    /// Waits half a second, then sends RequestGameStatus only to the master client, passing this
    /// client's actor number.
    /// </summary>
    IEnumerator StatusRequest()
    {
        yield return new WaitForSeconds(0.5f);
        photonView.RPC("RequestGameStatus", PhotonNetwork.MasterClient, PhotonNetwork.LocalPlayer.ActorNumber);
    }
    /// <summary>
    /// Returns false only when a cached room has the same name and a different C6 value. Unknown
    /// names and an empty cache both allow the join.
    /// </summary>
    private bool RoomAllowed(string rName, string expectedPass)
    {
        if (roomInfos.Count > 0)
        {
            foreach (RoomInfo room in roomInfos)
            {
                string serverPass = room.CustomProperties["C6"].ToString();
                if(room.Name == rName && expectedPass !=  serverPass)
                {
                    return false;
                }
            }
        }

        return true;
    }

    public void JoinRandomRoom()
    {
        if (Communication.InfoControl.DS_SUB_LVL > 0)
        {
            heat = Communication.InfoControl.DS_SUB_LVL;
        }
        if (Communication.InfoControl.DS_LVL == 22)
        {
            if (Communication.InfoControl.GPE_SUB_LVL > 0)
            {
                heat = Communication.InfoControl.GPE_SUB_LVL;
            }
        }
        TypedLobby typedLobby = new TypedLobby(lobbyName, LobbyType.SqlLobby);
        // For example, with heat 2, cup "team" and user 57, the filter is C0=2 AND C1="team" AND
        // C8 NOT LIKE '%57%'. It leaves out rooms whose id list already contains this user, and
        // any single quote in the id is doubled. Because it is a substring match, an id of 157 in
        // C8 also excludes the room.
        string sqlLobbyFilter = "C0=" + heat.ToString() + " AND C1=\"" + cupType + "\" AND C8 NOT LIKE '%" + (Communication.InfoControl.UserID + "").Replace("'", "''") + "%'";
        Debug.Log(sqlLobbyFilter);
        // FillRoom prefers the fullest matching room. If the join fails, OnJoinRandomFailed
        // creates a new room.
        PhotonNetwork.JoinRandomRoom(null, 0, MatchmakingMode.FillRoom, typedLobby, sqlLobbyFilter);
    }

    /// <summary>
    /// Picks num letters from the 52 upper- and lower-case letters. Integer Random.Range excludes
    /// the upper bound, so every index stays inside the array.
    /// </summary>
    string RandomString(int num)
    {
        string text = "";
        char[] chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
        for (int i = 0; i < num; i++)
        {
            text += chars[Random.Range(0, chars.Length)];
        }
        return text;
    }

    /// <summary>
    /// Disconnects, removes the object named Track, stops speech and returns to scene 0.
    /// OnDisconnected also fires as a result of the disconnect.
    /// </summary>
    public void LeaveMultiplayer()
    {
        Debug.Log("Leave Multiplayer");
        PhotonNetwork.Disconnect();

        try
        {
            // An exception while destroying is only logged, so the scene still loads.
            Destroy(GameObject.Find("Track"));
        }catch(System.Exception ex)
        {
            Debug.Log(ex.StackTrace);
        }
        Communication.InfoControl.infoSP.Stop_InfoSpeech();
        LoadingScreenManager.LoadScene(0);
    }

    public void LeaveRoom()
    {
        // Passing true leaves as inactive, so the player can rejoin while the room's player
        // time-to-live allows.
        PhotonNetwork.LeaveRoom(true);
    }
    #endregion

    #region SYNC METHODS

    /// <summary>
    /// Sets the room label to the room name, " : " and the heat from C0, and fills the name slots
    /// in player-list order. In private games, players whose type is 2 are skipped and use no slot.
    /// Every slot from the next free index up to 5 is then hidden, so the layout assumes six slots.
    /// </summary>
    void UpdateRoomText()
    {
        roomPlayersText.text = "";
        totalPlayersInRoom = PhotonNetwork.CurrentRoom.PlayerCount;
        // Only logs; this fixed six is separate from maxPlayersInRoom.
        if (totalPlayersInRoom >= 6)
        {
            Debug.Log("Room full!");
        }
        roomPlayersText.text += PhotonNetwork.CurrentRoom.Name;
        int index = 0;
        foreach (var item in PhotonNetwork.PlayerList)
        {
            if (isPrivateGame)
            {
                // This cast requires every player in a private game to carry an int "type"
                // property.
                if((int)item.CustomProperties["type"] == 2)
                {
                    continue;
                }
            }
            PlayerName_UI(index, item.NickName, true);
            index++;
        }
        for (int i = index; i < 6; i++)
        {
            PlayerName_UI(i, "", false);
        }
        roomPlayersText.text += " : " + PhotonNetwork.CurrentRoom.CustomProperties["C0"].ToString();
    }

    /// <summary>
    /// Sends StartGame with the turn order to the other clients, then runs the same call locally
    /// through multiplayerPRCs, so all clients start from the same array. Public rooms are closed
    /// and hidden so nobody else joins. Private rooms stay open, and the master registers the game
    /// with the web API.
    /// </summary>
    public void StartMultiplayerGame()
    {
        photonView.RPC("StartGame", RpcTarget.Others, playerIDs.ToArray());
        if (!this.isPrivateGame)
        {
            PhotonNetwork.CurrentRoom.IsOpen = false;
            PhotonNetwork.CurrentRoom.IsVisible = false;
        }
        else
        {
            if (PhotonNetwork.IsMasterClient && isPrivateGame)
            {
                Communication.InfoControl.webAPIServives.CreateGame(PhotonNetwork.CurrentRoom.Name, 9,
                    3, 1, respSuccess =>
                {
                    Debug.Log(respSuccess);
                    int GPE_RoomID = 0;
                    int.TryParse(respSuccess, out GPE_RoomID);
                }, respError => {

                    Debug.Log(respError);
                });
            }

        }
        multiplayerPRCs.StartGame(playerIDs.ToArray());
    }

    //Once the track is built, call this to start the game
    public GPE_MultiplayerRPCs multiplayerPRCs;
    public void StartGameAfterTrackbuilding()
    {
        StartCoroutine(_StartGameWithDelay());
    }

    /// <summary>
    /// Shows loading for a random 1.5 to 3 seconds, reports the room and player count to the web
    /// API with status 1, and tells the other clients to load the game. On the master it also loads
    /// locally and changes the stored room's status to 1.
    /// </summary>
    IEnumerator _StartGameWithDelay()
    {
        loadingScreen.SetActive(true);
        float delay = Random.Range(1.50f, 3.0f);
        yield return new WaitForSeconds(delay);
        loadingScreen.SetActive(false);
        totalPlayersInRoom = PhotonNetwork.CurrentRoom.PlayerCount;
        Debug.Log("MasterPlayerServer_Call : " + PhotonNetwork.CurrentRoom.Name + " " + totalPlayersInRoom.ToString());
        Communication.InfoControl.webAPIServives.MasterPlayerServer_Call(PhotonNetwork.CurrentRoom.Name, totalPlayersInRoom, 1, 1,
            respSuccess =>
            {
                Debug.Log("MasterPlayerServer_Call Success: " + respSuccess);
            },
            respError =>
            {
                Debug.Log("MasterPlayerServer_Call Failed: " + respError);
            });

        photonView.RPC("LoadGameAfterTrackbuilding", RpcTarget.Others);
        if (PhotonNetwork.LocalPlayer.IsMasterClient)
        {
            multiplayerPRCs.LoadGameAfterTrackbuilding();
            Communication.InfoControl.webAPIServives.GPE_Change_Room_Status_Call(Communication.InfoControl.GPE_RoomID, 1,
                respSuccess =>
                    {
                        Debug.Log("GPE_Change_Room_Status_Call Success: " + respSuccess);
                    },
                    respError =>
                    {
                        Debug.Log("GPE_Change_Room_Status_Call Failed: " + respError);
                    });
        }
    }

    public void SendFixRequest(float x, float z, float angle)
    {
        photonView.RPC("FixPieceRequest", RpcTarget.Others, x, z, angle);
    }

    /// <summary>
    /// Removes unfixed pieces and advances the turn locally first, then tells the other clients to
    /// do the same, so every client steps the shared turn index once.
    /// </summary>
    public void PassTurn()
    {
        GPE_MultiplayerTrackBuildingController.RemoveUnFixedPieces();
        GPE_MultiplayerTrackBuildingController.PassTurn();
        photonView.RPC("PassTurn", RpcTarget.Others);
    }


    public void SendTrackPiecePosition(float x, float z, float angle)
    {
        photonView.RPC("PositionTrackPiece", RpcTarget.Others, x, z, angle);
    }


    /// <summary>
    /// An undo also removes unfixed pieces and passes the turn locally before sending num to the
    /// other clients.
    /// </summary>
    public void SendUndoRequest(int num)
    {
        GPE_MultiplayerTrackBuildingController.RemoveUnFixedPieces();
        GPE_MultiplayerTrackBuildingController.PassTurn();
        photonView.RPC("UndoRequest", RpcTarget.Others, num);
    }

    /// <summary>
    /// Strat index 0zero
    /// End index Count-1
    /// </summary>
    /// <returns></returns>
    public string TurnProcessor()
    {
        // Maps the turn index to the nickname of the player at that position in playerIDs. If the
        // index is past the list or that actor is no longer in the room, the index itself is
        // returned as text; for example, turn 3 with two ids returns "3".
        int gameTurn = GPE_MultiplayerTrackBuildingController.turn;
        if (playerIDs.Count > gameTurn)
        {
            Player p = PlayerWithID(playerIDs[gameTurn]);
            if (p != null)
            {
                return p.NickName;
            }
        }
        return gameTurn.ToString();
    }

    public Player GetTurnProcessor()
    {
        // Same lookup, but it returns the Player itself, or null when the index is past the list
        // or the actor is gone.
        int gameTurn = GPE_MultiplayerTrackBuildingController.turn;
        if (playerIDs.Count > gameTurn)
        {
            Player p = PlayerWithID(playerIDs[gameTurn]);
            return p;
        }
        return null;
    }

    /// <summary>
    /// Linear search of the current room's players by actor number; returns null when no player
    /// matches.
    /// </summary>
    public Player PlayerWithID(int id)
    {
        foreach (Player p in PhotonNetwork.PlayerList)
        {
            if (p.ActorNumber == id)
            {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Turn == Room Player Index
    /// </summary>
    /// <returns></returns>
    public bool isMyTurn()
    {
        // A spectator in a private game never has the turn. Otherwise the local position in
        // playerIDs is compared with turn; a client missing from the list gets -1 and so only
        // matches a turn of -1.
        if (GPE_Interface.isSpectatorMode)
        {
            if (self.isPrivateGame)
            {
                return false;
            }
        }
        int myTurn = playerIDs.IndexOf(PhotonNetwork.LocalPlayer.ActorNumber);
        return GPE_MultiplayerTrackBuildingController.turn == myTurn;
    }
    #endregion

    #region PUN CALLBACKS
    public override void OnConnected()
    {
        Debug.Log("Connected!");
    }

    /// <summary>
    /// Sets the nickname and the "color" property, then joins the SQL lobby; OnJoinedLobby
    /// continues from there.
    /// </summary>
    public override void OnConnectedToMaster()
    {
        Debug.Log("Connected to master!");
        PhotonNetwork.LocalPlayer.NickName = Communication.InfoControl.UserName;

        Player player = PhotonNetwork.LocalPlayer;
        player.SetCustomProperties(new Hashtable { { "color", Communication.InfoControl.Color_No } });
        TypedLobby typedLobby = new TypedLobby(lobbyName, LobbyType.SqlLobby);
        PhotonNetwork.JoinLobby(typedLobby);
    }

    /// <summary>
    /// The disconnect message is only shown while DS_LVL is below 9. A listener is added to the
    /// message panel's second child button, and it returns to scene 0 only if the client is still
    /// disconnected when clicked.
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause)
    {
        Debug.Log("Disconnected: " + cause.ToString());
        loadingScreen.SetActive(false);
        roomInfos.Clear();
        if (Communication.InfoControl.DS_LVL < 9)
        {

            Message_UI("Disconnected from multiplayer server!", true);
        }
            
        Message_Panel.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
        {
            if (!PhotonNetwork.IsConnected)
            {
                try
                {
                    Destroy(GameObject.Find("Track"));
                }
                catch (System.Exception ex)
                {
                    Debug.Log("Track: " + ex.StackTrace);
                }
                LoadingScreenManager.LoadScene(0);
            }
        });
    }

    /// <summary>
    /// Stores the user id under p_id and pushes the whole local property table, because
    /// UpdateRoomPlayerIDs reads p_id to build C8. Public games then join a random room; private
    /// games hand control to GPE_Interface.
    /// </summary>
    public override void OnJoinedLobby()
    {
        Debug.Log("In Lobby: " + PhotonNetwork.CurrentLobby.Type.ToString());
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("p_id"))
        {
            PhotonNetwork.LocalPlayer.CustomProperties["p_id"] = Communication.InfoControl.UserID;
        }
        else
        {
            PhotonNetwork.LocalPlayer.CustomProperties.Add("p_id", Communication.InfoControl.UserID);

        }
        PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
        if (!isPrivateGame)
        {
            JoinBestRoom();
        }
        else
        {
            GetComponent<GPE_Interface>().InLobby();
        }
    }

    /// <summary>
    /// Each update entry replaces any cached room of the same name. Entries flagged as removed are
    /// dropped without being added back, so the cache keeps one current entry per live room.
    /// </summary>
    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        foreach (RoomInfo room in roomList)
        {
            roomInfos.RemoveAll(r => r.Name == room.Name);
            if (!room.RemovedFromList)
            {
                roomInfos.Add(room);
            }
        }
        if (isPrivateGame)
        {
            GetComponent<GPE_Interface>().OnRoomListUpdate();
        }
    }

    public override void OnLeftLobby()
    {
        Debug.Log("Left from lobby");
        roomInfos.Clear();
    }

    public void JoinBestRoom() {
        JoinRandomRoom();
    }

    /// <summary>
    /// The master sets C2 to -1, which the property notes list as initial or playing, and reports
    /// the room with status 1. Any caller, master or not, then starts the game.
    /// </summary>
    public void BtnStartGame()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            Hashtable hash = PhotonNetwork.CurrentRoom.CustomProperties;
            hash["C2"] = -1;
            PhotonNetwork.CurrentRoom.SetCustomProperties(hash);
            totalPlayersInRoom = PhotonNetwork.CurrentRoom.PlayerCount;
            Communication.InfoControl.webAPIServives.MasterPlayerServer_Call(PhotonNetwork.CurrentRoom.Name, totalPlayersInRoom, 1, 1,
                respSuccess =>
                {
                    Debug.Log("MasterPlayerServer_Call Success: " + respSuccess);
                },
                respError =>
                {
                    Debug.Log("MasterPlayerServer_Call Failed: " + respError);
                });
        }
        StartMultiplayerGame();
    }

    /// <summary>
    /// Operates Page GPE_UI by Battle-OnLine
    /// </summary>
    public override void OnJoinedRoom()
    {
        // Builds the turn order, labels and driver count. The master then starts a public game
        // only when the count equals maxPlayersInRoom exactly, and publishes C8.
        loadingScreen.SetActive(false);
        Debug.Log("Room Joined: " + PhotonNetwork.CurrentRoom.Name);
        UpdatePlayerList();
        UpdateRoomText();
        UpdateDriversCount();

        if (PhotonNetwork.IsMasterClient)
        {
            totalPlayersInRoom = PhotonNetwork.CurrentRoom.PlayerCount;
            if(totalPlayersInRoom == maxPlayersInRoom && !isPrivateGame)
            {
                StartMultiplayerGame();
            }
            UpdateRoomPlayerIDs();
        }

        if (isPrivateGame)
        {
            GetComponent<GPE_Interface>().OnJoinRoom();
            // C3 must be present as an int in a private room. A value of 1 turns time-trial mode
            // on, 2 turns it off, and 0 leaves it as it was.
            int rType = (int)PhotonNetwork.CurrentRoom.CustomProperties["C3"];
            if (rType == 2)
            {
                L9_SpectatorRPCs.isTimeTrial = false;
            }
            else if (rType == 1)
            {
                L9_SpectatorRPCs.isTimeTrial = true;
            }
        }
    }

    public override void OnLeftRoom()
    {
        Debug.Log("Left from room");
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.Log(returnCode.ToString() + " : Unable to create Room! : " + message); 
    }

    /// <summary>
    /// Any failure to join falls back to creating a fresh room with JoinRoom(""), which uses the
    /// current heat and cup type.
    /// </summary>
    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.Log(returnCode.ToString() + " : Error joining room! : " + message);
        JoinRoom("");
    }

    /// <summary>
    /// An empty random match also ends up creating a new room with the current heat and cup type.
    /// </summary>
    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        Debug.Log(returnCode.ToString() + " : Error random joining room! : " + message);
        JoinRoom("");
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        Debug.Log(newPlayer.ActorNumber.ToString() + " joined!");
        // Every client refreshes the label, including for spectators (type 2). Only the master,
        // and only for non-spectators, rebuilds the turn order and C8 and starts once PlayerCount,
        // which includes spectators, reaches maxPlayersInRoom.
        UpdateRoomText();
        if (newPlayer.CustomProperties.ContainsKey("type") && (int)newPlayer.CustomProperties["type"] == 2)
        {
            return;
        }
        if (PhotonNetwork.IsMasterClient)
        {
            UpdatePlayerList();
            UpdateRoomPlayerIDs();
            totalPlayersInRoom = PhotonNetwork.CurrentRoom.PlayerCount;

            if (totalPlayersInRoom >= maxPlayersInRoom)
            {
                StartMultiplayerGame();
            }

        }
    }
    /// <summary>
    /// Builds a comma-separated list of p_id values, starting with the local one and skipping
    /// spectators. A later player whose p_id is already listed is sent KickPlayer and left out; for
    /// example, ids 5, 9, 5 give "5,9", and the second 5 is kicked. The local player must have p_id
    /// set.
    /// </summary>
    private void UpdateRoomPlayerIDs()
    {

        List<string> actorIDs = new List<string>();
        actorIDs.Add(PhotonNetwork.LocalPlayer.CustomProperties["p_id"].ToString());
        foreach (Player p in PhotonNetwork.PlayerListOthers)
        {
            if (p.CustomProperties.ContainsKey("type") && (int)p.CustomProperties["type"] == 2)
            {
                continue;
            }
            if (p.CustomProperties.ContainsKey("p_id"))
            {
                string idStr = p.CustomProperties["p_id"].ToString();
                if (actorIDs.Contains(idStr))
                {
                    photonView.RPC("KickPlayer", p);
                }
                else
                {
                    actorIDs.Add(idStr);
                }
            }
        }
        string playerIDs = string.Join(",", actorIDs.ToArray());
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C8"))
        {
            PhotonNetwork.CurrentRoom.CustomProperties["C8"] = playerIDs;
        }
        else
        {
            PhotonNetwork.CurrentRoom.CustomProperties.Add("C8", playerIDs);
        }
        // Changing the local table alone is not sent anywhere; SetCustomProperties pushes C8 to
        // the server and the other clients, where JoinRandomRoom's filter reads it.
        PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);
    }
    /// <summary>
    /// Counts players whose type is 1 and publishes the count as C9. Rooms created in this class do
    /// not list C9 among the lobby properties, so it is only visible inside the room.
    /// </summary>
    public void UpdateDriversCount()
    {
        int cnt = 0;
        foreach (var item in PhotonNetwork.PlayerList)
        {
            if (item.CustomProperties.ContainsKey("type")&& (int)item.CustomProperties["type"] == 1)
            {
                cnt ++;
            }
        }
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C9"))
        {
            PhotonNetwork.CurrentRoom.CustomProperties["C9"] = cnt;
        }
        else
        {
            PhotonNetwork.CurrentRoom.CustomProperties.Add("C9", cnt);
        }
        PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);
    }
    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        Debug.Log("MasterPlayer Switched to Username: "   + newMasterClient.NickName);
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        Debug.Log(otherPlayer.ActorNumber.ToString() + " disconnected!");
        UpdateDriversCount();
        UpdateRoomPlayerIDs();
        if (otherPlayer.CustomProperties.ContainsKey("type") && (int)otherPlayer.CustomProperties["type"] == 2)
        {
            return;
        }

        //Turn change lane checking
        if (trackBuildingStarted && playerIDs.IndexOf(otherPlayer.ActorNumber) == GPE_MultiplayerTrackBuildingController.turn) {
            GPE_MultiplayerTrackBuildingController.RemoveUnFixedPieces();
            GPE_MultiplayerTrackBuildingController.PassTurn();
            GPE_MultiplayerTrackBuildingController.self.NewLanePiece();
        }
        playerIDs.Remove(otherPlayer.ActorNumber);
        if (GPE_Interface.isSpectatorMode)
        {
            // A spectator whose room has no builders left leaves the room and skips the rest.
            if (playerIDs.Count == 0)
            {
                LeaveRoom();
                return;
            }
        }

        // Keeps the turn index in range after the removal; for example, turn 2 with two ids left
        // becomes 1. With no ids left it ends at -1.
        while (GPE_MultiplayerTrackBuildingController.turn >= playerIDs.Count)
        {
            GPE_MultiplayerTrackBuildingController.turn--;
        }

        UpdateRoomText();

        // When the master still sees a full room, it runs StartMultiplayerSession again.
        if (PhotonNetwork.IsMasterClient && PhotonNetwork.CurrentRoom.PlayerCount >= maxPlayersInRoom)
        {
            StartMultiplayerSession();
        }
    }

    /// <summary>
    /// The master puts itself first and then adds everyone else in PlayerList order. Other clients
    /// add all players in PlayerList order. Private games skip players whose type is 2.
    /// </summary>
    private void UpdatePlayerList()
    {
        playerIDs.Clear();
        if (PhotonNetwork.IsMasterClient)
        {
            playerIDs.Add(PhotonNetwork.LocalPlayer.ActorNumber);
        }

        foreach (Player p in PhotonNetwork.PlayerList)
        {
            // Adds everyone except the master's own entry, which was already placed first.
            if (p.ActorNumber != PhotonNetwork.LocalPlayer.ActorNumber || !PhotonNetwork.IsMasterClient)
            {
                if (isPrivateGame)
                {
                    if((int)p.CustomProperties["type"] == 2)
                    {
                        continue;
                    }
                }
                playerIDs.Add(p.ActorNumber);
            }
        }
    }
#endregion
}
