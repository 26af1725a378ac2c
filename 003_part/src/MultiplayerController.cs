/*
 * Runs the online side of a race tournament on Photon PUN: ticket purchase, connecting, lobby
 * matchmaking, room creation, chat, the turn order for shared track building, and the hand-off
 * into the race. StartMultiplayerSession connects, OnConnectedToMaster joins an SQL lobby, and
 * OnJoinedLobby either matchmakes straight away or hands over to the private-game interface. A
 * failed join always falls back to creating a fresh room. The room's lobby properties carry the
 * heat, the cup type and a comma-separated list of user IDs, and the random-join filter queries
 * these. Once in a room, playerIDs holds the actor numbers in turn order, and the turn counter
 * indexes into it.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System.Collections.Generic;

using System.Collections;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using static MultiplayerTrackBuildingController;
using TMPro;
using System.Text.RegularExpressions;

public class MultiplayerController : MonoBehaviourPunCallbacks
{
    public GameObject loadingScreen;

    public PhotonView photonView;
    public MultiplayerRPCs multiplayerPRCs;
    public L9_Interface UI_Interface;
    public Text roomPlayersText;

    public List<int> playerIDs = new List<int>();
    
    public bool isPrivateGame = false;
    [Header("MAX Players In Room")]
    public int maxPlayersInRoom;

    public string cupType = "team";
    public string lobbyName = "Tournaments";

    /// <summary>
    /// Last instance whose Start ran, so other scripts can reach this controller without a lookup.
    /// </summary>
    public static MultiplayerController self;
    /// <summary>
    /// Set once a ticketed session starts connecting; it is never cleared in this class.
    /// </summary>
    public static bool IsMultiplayerEnabled = false;

    [Header("PING")]
    public Text Ping_Txt;

    [Header("Player Names")]
    public GameObject[] Player_Names;

    public GameObject btnPlay;
    /// <summary>
    /// When true, OnPlayerLeftRoom advances a departing player's building turn.
    /// </summary>
    public bool trackBuildingStarted = false;
    /// <summary>
    /// Heat number written to room property C0 and used in the random-join filter; stays 0 unless
    /// DS_SUB_LVL was above zero when a join ran.
    /// </summary>
    int heat;

    [Header("Race Tickets")]
    public bool IsTicketPurchased = false;
    public GameObject BuyTicketPanel;
    public GameObject PlayerInHeat_Panel;
    public GameObject Message_Panel;

    [Space(10)]
    public Transform boudaryParent;

    [Header("Player's Chat")]
    public TMP_Text allChatText;
    public TMP_InputField chatInputField;

    [Header("Spectator's Chat")]
    public TMP_Text spAllChatText;
    public TMP_InputField spChatInputField;
    // Start is called before the first frame update
    void Start()
    {
        self = this;

        trackBuildingStarted = false;
        UI_Interface = GetComponent<L9_Interface>();

        // Refreshes the ping label every 5 seconds, starting 5 seconds after Start.
        InvokeRepeating(nameof(UpdatingPING), 5, 5);
    }

    public void GameTester_DP(int dp)
    {
        Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(dp);
    }

    void UpdatingPING()
    {
        Ping_Txt.text = PhotonNetwork.GetPing().ToString();
    }

    public void Button_SendChat(bool isPlayer)
    {
        // Reads from the player or spectator input field depending on the button, trimmed so a
        // whitespace-only message counts as empty.
        string msg = (isPlayer) ? chatInputField.text.Trim() : spChatInputField.text.Trim();

        if (msg != "")
        {
            // RpcTarget.All includes the sender, so the local log also gets the line through the
            // RPC rather than being written here.
            photonView.RPC("ChatCall", RpcTarget.All, isPlayer, Communication.InfoControl.UserName, msg);

            // Both fields are cleared whichever one was used.
            chatInputField.text = "";
            spChatInputField.text = "";
        }
    }

    /// <summary>
    /// Appends one line to the player or spectator log, with the name in orange; both name and text
    /// pass through EscapeRichText first.
    /// </summary>
    public void RPC_ReciveChat(bool isPlayer, string uName, string message)
    {
        string _message = "\n<color=orange>" + EscapeRichText(uName) + "</color>: " + EscapeRichText(message);
        if (isPlayer)
            allChatText.text += _message;
        else
            spAllChatText.text += _message;
    }
    /// <summary>
    /// Wraps every '&lt;' in a noparse block so the TextMeshPro label shows tags as plain text
    /// instead of applying them. For example, "a&lt;b&gt;c" becomes
    /// "a&lt;noparse&gt;&lt;&lt;/noparse&gt;b&gt;c". Null and empty input are returned unchanged.
    /// </summary>
    string EscapeRichText(string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;

        return input.Replace("<", "<noparse><</noparse>");
    }
    /// <summary>
    /// Replaces the whole log instead of appending to it. In OnPlayerEnteredRoom the master sends
    /// its full player chat text to a newcomer through a "ChatSync" RPC.
    /// </summary>
    public void RPC_ChatSync(bool isPlayer, string message)
    {
        if (isPlayer)
            allChatText.text = message;
        else
            spAllChatText.text = message;
    }
    /// <summary>
    /// Collapses a word repeated right after one whitespace character. Matches do not overlap, so
    /// "the the car" gives "the car", but "go go go" gives "go go".
    /// </summary>
    string MinimizeDuplicates(string input)
    {
        string pattern = @"(\b\w+\b)\s\1";
        string result = Regex.Replace(input, pattern, "$1");

        return result;
    }
    public void Load_Level(int levelNo)
    {
        LoadingScreenManager.LoadScene(levelNo);
    }

    public void StartMultiplayerSession()
    {
        // Without a ticket, the buy panel opens and no connection is made.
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

    public void RestartTournament()
    {
        IsTicketPurchased = true;
        // JoinRoom and JoinRandomRoom copy DS_SUB_LVL into heat whenever it is above zero, so a
        // restart matches into heat 1.
        Communication.InfoControl.DS_SUB_LVL = 1;

        StartMultiplayerSession();
    }

    public void BuyTicket_Btn()
    {
        // A ticket costs 100000 credits. The balance is reduced and saved before the ticket flag
        // is set.
        if (Communication.InfoControl.ChaseCredits >= 100000)
        {
            Communication.InfoControl.ChaseCredits -= 100000;

            IsTicketPurchased = true;
            Communication.InfoControl.Save();

            Message_UI("Congratulations you have successfully Purchased Race Ticket \n Player Acount Balence is : " + Communication.InfoControl.ChaseCredits.ToString() + " CC", true);
        }
        else
            Message_UI("Race Ticket Cost is 100000 CC \n You Need " + (100000 - Communication.InfoControl.ChaseCredits).ToString() + " to purchase Race Ticket \n Player Acount Balence : " + Communication.InfoControl.ChaseCredits.ToString() + " CC", true);
    }

    public void BuyTicket_RewardAd_Btn()
    {
        // Only a fully watched ad grants the ticket; a skipped or failed ad goes to the failure
        // path.
        Advertisement.Show("rewardedVideo", result =>
        {
            if (result == ShowResult.Finished)
                RewardTicket_Success();
            else
                RewardTicket_Fail();
        });
    }
    void RewardTicket_Success()
    {
        // Also adds to the interface's spectator ticket count, besides marking a race ticket as
        // bought.
        UI_Interface.availableTicketsSpectator += 1;
        IsTicketPurchased = true;
        Communication.InfoControl.Save();
        Message_UI("Congratulations you have successfully Rewarded Race Ticket.", true);
    }
    void RewardTicket_Fail()
    {
        IsTicketPurchased = false;
        Message_UI("No rewarded ads at the moment.\nTry again later or\nYou can buy the Race Ticket with ChaseCredits", true);
    }

    /// <summary>
    /// Hides the heat and buy panels, then shows or hides the message panel with the given text.
    /// The panel's first child must carry a Text component.
    /// </summary>
    void Message_UI(string text, bool Show)
    {
        PlayerInHeat_Panel.SetActive(false);
        // If hiding the buy panel throws, the exception is logged and the message is still shown.
        try
        {

            BuyTicketPanel.SetActive(false);

        }
        catch (System.Exception _e)
        {
            Debug.Log("Msg: " + _e.StackTrace);
        }
        Message_Panel.transform.GetChild(0).GetComponent<Text>().text = text;
        Message_Panel.SetActive(Show);
    }
    public void PlayerName_UI(int Index, string Name, bool Show)
    {
        Debug.Log("Index :" + Index.ToString() + " Name : " + Name );

        // Only the master of a non-spectator session, where spectators are not allowed, reports
        // the room name and player count to the web API with flags 0 and 0; both callbacks ignore
        // the result. The report runs on every call, so one UpdateRoomText pass sends one report
        // per name slot.
        if (!L9_Interface.isSpectatorMode && !Communication.InfoControl.IsSpectatorAllowed && PhotonNetwork.IsMasterClient)
        {
            Debug.Log("MasterPlayerServer_Call : " + PhotonNetwork.CurrentRoom.Name + " " + PhotonNetwork.CurrentRoom.PlayerCount.ToString());
            
            Communication.InfoControl.webAPIServives.MasterPlayerServer_Call(PhotonNetwork.CurrentRoom.Name, PhotonNetwork.CurrentRoom.PlayerCount, 0,0,
                (respSuccess) =>
                {
                },
                (respError) =>
                {
                });          
        }

        // Slots beyond the Player_Names array are skipped, but only after the report above has
        // been sent.
        if (Index >= Player_Names.Length)
        {
            return;
        }

        Player_Names[Index].transform.GetChild(0).GetComponent<Text>().text = Name;
        Player_Names[Index].SetActive(Show);
    }


    public void ConnectToServer()
    {
        // If already connected, the master-connected handler runs directly, which repeats the
        // lobby join without reconnecting.
        if (PhotonNetwork.IsConnectedAndReady)
        {
            OnConnectedToMaster();
        }
        else
        {
            PhotonNetwork.ConnectUsingSettings();
            PhotonNetwork.GameVersion = Communication.InfoControl.buildVersion;
    }
}

    public List<RoomInfo> roomInfos = new List<RoomInfo>();

    /// <summary>
    /// With a name, this joins that room. Without one, it creates a new room with a random
    /// five-letter name that other players can find through the SQL lobby filter.
    /// </summary>
    public void JoinRoom(string roomName = "")
    {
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

            roomName = RandomString(5);

            int bound = Random.Range(0, 10);
            Debug.Log("Bound: " + bound);

            // Only the keys listed for the lobby are visible to JoinRandomRoom's SQL filter. C8
            // starts empty and UpdateRoomPlayerIDs fills it later with the players' user IDs.
            RoomOptions roomOptions = new RoomOptions()
            {
                CustomRoomPropertiesForLobby = new[]
                {
                    "C0", "C1", "C5", "C8"
                },

                CustomRoomProperties = new Hashtable()
                {
                    { "C0", heat },//Heat Number
                    { "C1", cupType }, //cupType
                    { "C5", bound},
                    { "C8", "" }
                },
            };

            roomOptions.IsVisible = true;
            // The byte cast keeps only the low 8 bits of maxPlayersInRoom.
            roomOptions.MaxPlayers = (byte)maxPlayersInRoom;
            roomOptions.IsOpen = true;

            // The lobby must be an SqlLobby with the same name used in OnConnectedToMaster and
            // JoinRandomRoom, or the filter in JoinRandomRoom will not see this room.
            TypedLobby lobby = new TypedLobby(lobbyName, LobbyType.SqlLobby);
            PhotonNetwork.CreateRoom(roomName, roomOptions, lobby);
        }
    }

    /// <summary>
    /// Acts only for spectators, who join an existing room by name; a call with isSpectator false
    /// does nothing.
    /// </summary>
    public void JoinRoomByName(string roomName, bool isSpectator = false)
    {
        Debug.Log("JoinRoomByName: " + roomName + ", Spectator: " + isSpectator);

        if (isSpectator)
        {
            PhotonNetwork.JoinRoom(roomName);
        }
    }

    /// <summary>
    /// Joins the named room, creating it if absent, with all nine lobby keys exposed. C6 holds the
    /// password for RoomAllowed to compare, and C3 is read in OnJoinedRoom to choose the race mode.
    /// </summary>
    public void JoinRoomByName(string roomName, string roomPasswwrd = "")
    {
        // A blank or whitespace-only name gets a random five-letter name, so a new room is
        // created.
        if (roomName.Trim() == "")
        {
            roomName = RandomString(5);
        }

        int bound = Random.Range(0, 10);
        Debug.Log("Bound: " + bound);

        RoomOptions roomOptions = new RoomOptions()
        {
            CustomRoomPropertiesForLobby = new[]
            {
                "C0", "C1", "C2", "C3", "C4", "C5", "C6", "C7", "C8"
            },

            CustomRoomProperties = new Hashtable()
            {
                { "C0", heat }, //Heat
                { "C1", cupType }, //cupType
                { "C2", 0},
                { "C3", 0},
                { "C4", -1},
                { "C5", bound},
                { "C6", roomPasswwrd},
                { "C7", 0 },
                { "C8", "" }
            },
        };

        roomOptions.IsVisible = true;
        roomOptions.IsOpen = true;

        TypedLobby lobby = new TypedLobby(lobbyName, LobbyType.SqlLobby);

        Debug.Log("PunCall: JoinRoomByName() " + roomName);

        PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, lobby);

        // Datapoint 89 is sent only when a password was given.
        if(roomPasswwrd.Length > 0)
            GameTester_DP(89);
    }

    public void RequestStatus()
    {
        StartCoroutine(StatusRequest());
    }

    /// <summary>
    /// Waits half a second, then asks the master for the game status and passes the local actor
    /// number so the reply can be addressed.
    /// </summary>
    IEnumerator StatusRequest()
    {
        yield return new WaitForSeconds(0.5f);
        photonView.RPC("RequestGameStatus", PhotonNetwork.MasterClient, PhotonNetwork.LocalPlayer.ActorNumber);
    }

    /// <summary>
    /// Checks the password against the cached lobby list. The result is false only when a cached
    /// room has the given name and a different C6 value; it is true when no cached room matches the
    /// name. With room "abc" cached under C6 "123", ("abc","123") gives true, ("abc","") gives
    /// false, and ("xyz", anything) gives true.
    /// </summary>
    bool RoomAllowed(string rName, string expectedPass)
    {
        var roomInfo = roomInfos;

        if (roomInfo.Count > 0)
            foreach (RoomInfo info in roomInfo)
            {
                string randPassw = info.CustomProperties["C6"].ToString();

                if (info.Name == rName && expectedPass != randPassw)
                {
                    return false;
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

        TypedLobby lobby = new TypedLobby(lobbyName, LobbyType.SqlLobby);
        // Excludes rooms whose C8 list already contains this user's ID. Single quotes in the ID
        // are doubled so the string literal in the filter stays intact.
        string p_id = "C8 NOT LIKE '%" + (Communication.InfoControl.UserID + "").Replace("'", "''") + "%'";
        // With heat 2, cup "team" and user ID 57, the filter reads: C0=2 AND C1="team" AND C8 NOT
        // LIKE '%57%'.
        string sqlLobbyFilter = "C0=" + heat + " AND C1=\"" + cupType + "\" AND " + p_id;
        Debug.Log(sqlLobbyFilter);

        // FillRoom prefers the fullest matching room. If nothing matches, OnJoinRandomFailed
        // creates a new room through JoinRoom.
        PhotonNetwork.JoinRandomRoom(null, 0, MatchmakingMode.FillRoom, lobby, sqlLobbyFilter);

    }

    /// <summary>
    /// Builds num letters drawn from the 52 ASCII letters; the integer Random.Range excludes its
    /// upper bound, so every index is valid.
    /// </summary>
    string RandomString(int num)
    {
        string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        string str = "";
        for (int i = 0; i < num; i++)
        {
            str += chars[Random.Range(0, chars.Length)];
        }
        return str;
    }

    public void LeaveMultiplayer()
    {
        // Disconnects first. OnDisconnected may then show its message, while this method goes on
        // to load scene 0.
        PhotonNetwork.Disconnect();

        // Any exception while removing the track is logged, so the datapoint and scene load still
        // run.
        try
        {
            Destroy(GameObject.Find("Track"));
        }
        catch (System.Exception e)
        {
            Debug.Log(e.StackTrace);
        }

        GameTester_DP(95);

        LoadingScreenManager.LoadScene(0);
    }

    public void LeaveRoom()
    {
        PhotonNetwork.LeaveRoom();
    }

    /// <summary>
    /// Shows the room name and heat in the form "AbCdE : 3" and fills the name slots in PlayerList
    /// order. In private games, players whose "type" property is 2 get no slot.
    /// </summary>
    void UpdateRoomText()
    {
        roomPlayersText.text = "";
        if (PhotonNetwork.CurrentRoom.PlayerCount >= 6)
        {
            Debug.Log("Room full!");
        }
        roomPlayersText.text += PhotonNetwork.CurrentRoom.Name;

        int i = 0;
        foreach (Player photonPlayer in PhotonNetwork.PlayerList)
        {
            if (!isPrivateGame || (int)photonPlayer.CustomProperties["type"] != 2)
            {

                PlayerName_UI(i, photonPlayer.NickName, true);

                i++;
            }
        }
        // Hides the rest of the six slots so names of players who left are cleared.
        for (; i < 6; i++)
        {
            PlayerName_UI(i, "", false);
        }


        roomPlayersText.text += " : " + PhotonNetwork.CurrentRoom.CustomProperties["C0"].ToString();
        
    }

    /// <summary>
    /// Sends the turn order to the other clients and starts locally by a direct call, because
    /// RpcTarget.Others excludes the sender.
    /// </summary>
    public void StartMultiplayerGame()
    {
        photonView.RPC("StartGame", RpcTarget.Others, playerIDs.ToArray());

        // A public room is closed and hidden so matchmaking stops adding players once the game
        // starts.
        if (!isPrivateGame)
        {
            PhotonNetwork.CurrentRoom.IsOpen = false;
            PhotonNetwork.CurrentRoom.IsVisible = false;
        }
        else
        {
            if (PhotonNetwork.IsMasterClient && isPrivateGame)
            {
                // For private games, only the master registers the game with the web API; the
                // returned ID is parsed and logged.
                Communication.InfoControl.webAPIServives.CreateGame(PhotonNetwork.CurrentRoom.Name, 9, 3, 1,
                (respSuccess) =>
                {
                    Debug.Log(respSuccess);
                    int serverGameID = 0;
                    int.TryParse(respSuccess, out serverGameID);
                },
                (respError) =>
                {
                    Debug.Log(respError);
                });
            }
        }

        multiplayerPRCs.StartGame(playerIDs.ToArray());
    }

    public void StartGameAfterTrackbuilding()
    {
        StartCoroutine(_StartGameWithDelay());
    }

    /// <summary>
    /// Shows the loading screen for a random 1.5 to 3 seconds, then reports the room with status
    /// flag 1.
    /// </summary>
    IEnumerator _StartGameWithDelay()
    {
        loadingScreen.SetActive(true);

        float randTime = Random.Range(1.5f, 3);
        yield return new WaitForSeconds(randTime);

        loadingScreen.SetActive(false);

        Debug.Log("MasterPlayerServer_Call : " + PhotonNetwork.CurrentRoom.Name + " " + PhotonNetwork.CurrentRoom.PlayerCount.ToString());
        Communication.InfoControl.webAPIServives.MasterPlayerServer_Call(PhotonNetwork.CurrentRoom.Name, PhotonNetwork.CurrentRoom.PlayerCount, 1, 0,
            (respSuccess) =>
            {
                Debug.Log("MasterPlayerServer_Call Success: " + respSuccess);
            },
            (respError) =>
            {
                Debug.Log("MasterPlayerServer_Call Failed: " + respError);
            });

        // Others receive the load RPC. Only the master also loads by a direct call, so a
        // non-master caller relies on the RPC reaching everyone else.
        photonView.RPC("LoadGameAfterTrackbuilding", RpcTarget.Others);

        if (PhotonNetwork.LocalPlayer.IsMasterClient)
        {
            multiplayerPRCs.LoadGameAfterTrackbuilding();
        }

        GameTester_DP(88);
    }

    public void SendFixRequest(float x, float z, float angle)
    {
        photonView.RPC("FixPieceRequest", RpcTarget.Others, x, z, angle);
    }

    /// <summary>
    /// Clears unplaced pieces and advances the turn locally, then makes the same move on the other
    /// clients.
    /// </summary>
    public void PassTurn()
    {
        MultiplayerTrackBuildingController.RemoveUnFixedPieces();
        MultiplayerTrackBuildingController.PassTurn();
        photonView.RPC("PassTurn", RpcTarget.Others);
    }

    public void SendTrackPiecePosition(float x, float z, float angle)
    {
        photonView.RPC("PositionTrackPiece", RpcTarget.Others, x, z, angle);
    }

    /// <summary>
    /// Clears and advances the turn locally like PassTurn, then sends num with the undo request.
    /// </summary>
    public void SendUndoRequest(int num)
    {
        MultiplayerTrackBuildingController.RemoveUnFixedPieces();
        MultiplayerTrackBuildingController.PassTurn();
         photonView.RPC("UndoRequest", RpcTarget.Others, num);
    }

    /// <summary>
    /// turn comes from MultiplayerTrackBuildingController through the static import and indexes
    /// playerIDs. Returns the nickname of the player whose turn it is; if the index is out of range
    /// or that actor has left, it returns the turn number as text.
    /// </summary>
    public string TurnProcessor()
    {
        if(playerIDs.Count > turn)
        {
            Player player = PlayerWithID(playerIDs[turn]);
            if(player != null)
            {
                return player.NickName;
            }
        }

        return turn.ToString();
    }

    /// <summary>
    /// Same lookup as TurnProcessor, returning null instead of a number when there is no matching
    /// player.
    /// </summary>
    public Player GetTurnProcessor()
    {
        Player player = null;
        if (playerIDs.Count > turn)
        {
             player = PlayerWithID(playerIDs[turn]);
        }

        return player;
    }

    /// <summary>
    /// Linear search of the room's players by actor number; null if none matches.
    /// </summary>
    public Player PlayerWithID(int id)
    {
        foreach(Player player in PhotonNetwork.PlayerList)
        {
            if(player.ActorNumber == id)
            {
                return player;
            }
        }

        return null;
    }

    /// <summary>
    /// Spectators in private games never get a turn. A client missing from playerIDs gets index -1,
    /// which matches only when turn has dropped to -1.
    /// </summary>
    public bool isMyTurn()
    {
        if (L9_Interface.isSpectatorMode)
        {
            if (isPrivateGame)
            {
                return false;
            }
        }

        int index = playerIDs.IndexOf(PhotonNetwork.LocalPlayer.ActorNumber);
        return (turn == index);
    }

    
    public override void OnConnected()
    {
        Debug.Log("Connected!");
    }
    
    /// <summary>
    /// Sets the nickname and the "color" property, then enters the named SQL lobby that matchmaking
    /// queries.
    /// </summary>
    public override void OnConnectedToMaster()
    {
        Debug.Log("Connected to master!");
        PhotonNetwork.LocalPlayer.NickName = Communication.InfoControl.UserName;

        Player player = PhotonNetwork.LocalPlayer;
        player.SetCustomProperties(new Hashtable() { { "color", Communication.InfoControl.Color_No } });

        PhotonNetwork.JoinLobby(new TypedLobby(lobbyName, LobbyType.SqlLobby));
    }

    
    /// <summary>
    /// Clears the cached room list because it is only valid while in the lobby. The warning is
    /// shown only when DS_LVL is between 1 and 8.
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause)
    {
        Debug.Log("Disconnected: " + cause.ToString());

        loadingScreen.SetActive(false);
        roomInfos.Clear();

        if (Communication.InfoControl.DS_LVL > 0 && Communication.InfoControl.DS_LVL < 9)
        {
            Message_UI("Disconnected from multiplayer server!", true);
        }

        // The listener on the panel's second child returns to scene 0 only if the client is still
        // disconnected when the button is pressed.
        Message_Panel.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
        {
            if (!PhotonNetwork.IsConnected)
            {
                try
                {
                    Destroy(GameObject.Find("Track"));
                }
                catch (System.Exception e)
                {
                    Debug.Log("Track: " + e.StackTrace);
                }
                LoadingScreenManager.LoadScene(0);
            }
        });
    }
    
    public override void OnJoinedLobby()
    {
        roomInfos.Clear();

        Debug.Log("In Lobby: " + PhotonNetwork.CurrentLobby.Type);

        // Writes p_id into the local hashtable and then publishes it with SetCustomProperties.
        // UpdateRoomPlayerIDs reads p_id and relies on it being present for the local player.
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("p_id"))
        {
            PhotonNetwork.LocalPlayer.CustomProperties["p_id"] = Communication.InfoControl.UserID;
        }
        else
        {
            PhotonNetwork.LocalPlayer.CustomProperties.Add("p_id", Communication.InfoControl.UserID);
        }
        
        PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);

        // Public games matchmake right away; private games wait for the interface.
        if (!isPrivateGame)
        {
            JoinBestRoom();
        }
        else
        {
            UI_Interface.InLobby();
        }

        loadingScreen.SetActive(false);
    }
    
    public void JoinBestRoom()
    {
            JoinRandomRoom();
    }

    /// <summary>
    /// The master marks C2 as -1 in the room and reports status flag 1. Whoever presses the button
    /// then starts the game.
    /// </summary>
    public void BtnStartGame()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            ExitGames.Client.Photon.Hashtable customProperty = PhotonNetwork.CurrentRoom.CustomProperties;
            customProperty["C2"] = -1;
            PhotonNetwork.CurrentRoom.SetCustomProperties(customProperty);
            Debug.Log("MasterPlayerServer_Call : " + PhotonNetwork.CurrentRoom.Name + " " + PhotonNetwork.CurrentRoom.PlayerCount.ToString());
            Communication.InfoControl.webAPIServives.MasterPlayerServer_Call(PhotonNetwork.CurrentRoom.Name, PhotonNetwork.CurrentRoom.PlayerCount, 1, 0,
                (respSuccess) =>
                {
                },
                (respError) =>
                {
                });
        }

        StartMultiplayerGame();
    }

    public override void OnJoinedRoom()
    {
        loadingScreen.SetActive(false);
        Debug.Log("Room Joined: " + PhotonNetwork.CurrentRoom.Name);
        // Rebuilds the turn order before the name display and driver count refresh.
        UpdatePlayerList();

        UpdateRoomText();
        UpdateDriversCount();

        if (PhotonNetwork.IsMasterClient)
        {
            // A public room that is full when the master joins starts at once. The master then
            // publishes the C8 ID list.
            if (PhotonNetwork.CurrentRoom.PlayerCount == maxPlayersInRoom && !isPrivateGame)
            {
                StartMultiplayerGame();
            }
            UpdateRoomPlayerIDs();
        }

        if(isPrivateGame)
        {
            UI_Interface.OnJoinRoom();
            // C3 selects the race mode: 1 sets time trial, 2 clears it, and any other value leaves
            // the static flag as it was.
            int scrmd = (int)PhotonNetwork.CurrentRoom.CustomProperties["C3"];
            if (scrmd == 2)
            {
                L9_SpectatorRPCs.isTimeTrial = false;
            }
            else if (scrmd == 1)
            {
                L9_SpectatorRPCs.isTimeTrial = true;
            }
        }

        bool isplayer = true;
        string message = "Joined the room as Player";

        if (L9_Interface.isSpectatorMode)
        {
            isplayer = false;
            message = "Joined the room as Spectator";
        }

        // Announces the join in the player or spectator chat, depending on spectator mode.
        photonView.RPC("ChatCall", RpcTarget.All, isplayer, Communication.InfoControl.UserName, message);
    }
    
    /// <summary>
    /// Photon delivers only changed rooms. Each entry replaces any cached room with the same name,
    /// and rooms flagged as removed are dropped, so roomInfos holds one entry per name.
    /// </summary>
    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        Debug.Log("Pun2: OnRoomListUpdate: " + roomList.Count);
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
            UI_Interface.OnRoomListUpdate();
        }
    }
    
    public override void OnLeftLobby()
    {
        Debug.Log("Left from lobby");
        roomInfos.Clear();
    }
    
    public override void OnLeftRoom()
    {
        Debug.Log("Left from room");
    }
    
    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.Log(returnCode + " : Unable to create Room! : " + message);
    }
    
    /// <summary>
    /// A failed join, whether by name or random, falls back to creating a new room with a random
    /// name.
    /// </summary>
    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.Log(returnCode + " : Error joining room! : " + message);
        JoinRoom();
    }
    
    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        Debug.Log(returnCode + " : Error random joining room! : " + message);
        JoinRoom();
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        Debug.Log(newPlayer.ActorNumber + " joined!");

        UpdateRoomText();

        // Players whose "type" is 2 only trigger the name refresh; they do not change the chat
        // sync, the button, the turn order or the auto-start.
        if (newPlayer.CustomProperties.ContainsKey("type") && (int)newPlayer.CustomProperties["type"] == 2)
        {
            return;
        }
        if (PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("ChatSync", newPlayer, allChatText.text);

            try
            {
                // In private games, the play button appears once at least two players are present.
                if (PhotonNetwork.CurrentRoom.PlayerCount > 1 && isPrivateGame)
                {
                    btnPlay.SetActive(true);
                }
                else
                {
                    btnPlay.SetActive(false);
                }
            }
            catch (System.Exception e)
            {
                Debug.Log("Play Button: " + e.StackTrace);
            }
            UpdatePlayerList();
            UpdateRoomPlayerIDs();
            // A public room starts as soon as the count reaches maxPlayersInRoom.
            if (PhotonNetwork.CurrentRoom.PlayerCount == maxPlayersInRoom && !isPrivateGame)
            {
                StartMultiplayerGame();
            }
        }
    }

    /// <summary>
    /// Publishes the comma-joined user IDs, such as "12,57,9", into C8 so JoinRandomRoom's filter
    /// can skip rooms this account is already in. The local ID comes first. A later player with an
    /// ID already in the list gets a KickPlayer RPC and is left out. Players of type 2, or without
    /// a p_id, are skipped.
    /// </summary>
    void UpdateRoomPlayerIDs()
    {
        List<string> p_ids = new List<string>();

        p_ids.Add(PhotonNetwork.LocalPlayer.CustomProperties["p_id"].ToString());

        foreach (Player photonPlayer in PhotonNetwork.PlayerListOthers)
        {
            if (!photonPlayer.CustomProperties.ContainsKey("type") || (int)photonPlayer.CustomProperties["type"] != 2)
            {
                if (photonPlayer.CustomProperties.ContainsKey("p_id"))
                {
                    string _p_id = photonPlayer.CustomProperties["p_id"].ToString();
                    if (p_ids.Contains(_p_id))
                    {
                        photonView.RPC("KickPlayer", photonPlayer);
                    }
                    else
                    {
                        p_ids.Add(_p_id);
                    }
                }
            }
        }

        string pIds = string.Join(",", p_ids.ToArray());
        Debug.Log("IDs: " + pIds);

        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C8"))
        {
            PhotonNetwork.CurrentRoom.CustomProperties["C8"] = pIds;
        }
        else
        {
            PhotonNetwork.CurrentRoom.CustomProperties.Add("C8", pIds);
        }

        PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);
    }

    /// <summary>
    /// Counts players whose "type" is 1 and stores the count in room property C9.
    /// </summary>
    public void UpdateDriversCount()
    {
        int drivers = 0;
        foreach (Player photonPlayer in PhotonNetwork.PlayerList)
        {
            if (photonPlayer.CustomProperties.ContainsKey("type") && (int)photonPlayer.CustomProperties["type"] == 1)
            {
                drivers++;
            }
        }

        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C9"))
        {
            PhotonNetwork.CurrentRoom.CustomProperties["C9"] = drivers;
        }
        else
        {
            PhotonNetwork.CurrentRoom.CustomProperties.Add("C9", drivers);
        }

        PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);
    }

    /// <summary>
    /// Every client refreshes the driver count and C8 here, not only the master.
    /// </summary>
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        Debug.Log(otherPlayer.ActorNumber + " disconnected!");

        UpdateDriversCount();

        UpdateRoomPlayerIDs();

        if (otherPlayer.CustomProperties.ContainsKey("type") && (int)otherPlayer.CustomProperties["type"] == 2)
        {
            return;
        }


        // If the leaver held the building turn, their unplaced pieces are removed, the turn
        // passes, and a new piece is started, so building does not stall.
        if (trackBuildingStarted && playerIDs.IndexOf(otherPlayer.ActorNumber) == turn)
        {
            MultiplayerTrackBuildingController.RemoveUnFixedPieces();
            MultiplayerTrackBuildingController.PassTurn();
            MultiplayerTrackBuildingController.self.NewLanePiece();
        }

        playerIDs.Remove(otherPlayer.ActorNumber);

        // A spectator leaves the room once no players remain.
        if (L9_Interface.isSpectatorMode)
        {
            if (playerIDs.Count == 0)
            {
                LeaveRoom();
                return;
            }
        }

        // Clamps turn back into the list's range. For example, with 2 players left and turn 3,
        // turn becomes 1; an empty list leaves turn at -1.
        while(turn >= playerIDs.Count)
        {
            turn--;
        }

        UpdateRoomText();

        if (PhotonNetwork.IsMasterClient)
        {
            try
            {
                if (PhotonNetwork.CurrentRoom.PlayerCount > 1 && isPrivateGame)
                {
                    btnPlay.SetActive(true);
                }
                else
                {
                    btnPlay.SetActive(false);
                }
            }
            catch (System.Exception e)
            {
                Debug.Log("Play Button: " + e.StackTrace);
            }
        }
    }

    /// <summary>
    /// Rebuilds the turn order. The master always puts itself first and then adds the others in
    /// PlayerList order, while other clients use PlayerList order. In private games, other players
    /// of type 2 are left out.
    /// </summary>
    void UpdatePlayerList()
    {
        playerIDs.Clear();

        if (PhotonNetwork.IsMasterClient)
        {
            playerIDs.Add(PhotonNetwork.LocalPlayer.ActorNumber);
        }

        foreach (Player photonPlayer in PhotonNetwork.PlayerList)
        {
            if(photonPlayer.ActorNumber != PhotonNetwork.LocalPlayer.ActorNumber || !PhotonNetwork.IsMasterClient)
            {
                if (!isPrivateGame || (int)photonPlayer.CustomProperties["type"] != 2)
                {
                    playerIDs.Add(photonPlayer.ActorNumber);
                }
            }
        }
    }
}
