/*
 * Drives the multiplayer lobby screen. It keeps a local cache of rooms from Photon lobby
 * callbacks, rebuilds the room list UI from that cache, and sends each join either straight to
 * MultiplayerController or through a password dialog or a spectator ticket purchase. The static
 * isSpectatorMode flag is set by BtnSpectate and cleared by BtnRooms or BtnBack, and it switches
 * most methods between player and spectator behaviour. After a room is joined, OnJoinRoom
 * registers the game with the web API: the master client creates it and publishes its id in room
 * property C7, while other clients use that id at once or wait for OnRoomPropertiesUpdate to
 * deliver it. Players then pick a team and a color, which go into their Photon custom properties,
 * and the master client picks a track, stored in room property C4.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using SimpleJSON;

public class L10_Bet_Interface : MonoBehaviourPunCallbacks
{
    [Header("Panels")]
    public GameObject mainButtons;
    public GameObject roomsPanel;
    public GameObject roomsListPanel;
    public GameObject roomCreatePanel;
    public GameObject roomSpecatorPanel;
    public GameObject playersInHeat;
    public GameObject colorSelectionPanel;
    public GameObject Team_Selection_Panel;
    public GameObject SingleTeam;
    public GameObject TrackBuildingPlayer;
    public GameObject TrackBuildingSpectator;

    [Header("Room Creation")]
    public InputField roomNameField;
    public InputField roomPasswordField;
    public GameObject noRoomText;

    [Header("Components")]
    public GameObject listItem;

    [Header("Colors")]
    public Texture Blue_Color;
    public Texture Green_Color;
    public Texture Grey_Color;
    public Texture Orange_Color;
    public Texture Red_Color;
    public Texture White_Color;

    [Header("Tracks")]
    public Image trackImgArea;
    public Sprite spriteBuildTrack;
    /// <summary>
    /// Indexed directly by the track id held in room property C4, so every id the master can select
    /// needs a sprite here.
    /// </summary>
    public Sprite[] spriteTrack;

    [Header("Auth Dialog")]
    public GameObject authPanel;
    public InputField authPasswordField;
    public Text authDescription;
    public Text authError;
    public GameObject spectatorTicketDialog;

    [Header("Spectator UI")]
    public Text txtPlayerName;
    public Text txtTotalGames;
    public Text txtGamesWon;
    public Text txtWinRatio;
    public Image playerColor;

    [Space(10)]
    public GameObject trackBtns;
    public GameObject SpectatorRoomWait_Panel;

    /// <summary>
    /// Static, so the value is shared by every instance and outlives this object; Start reads it to
    /// reopen the spectator view.
    /// </summary>
    public static bool isSpectatorMode = false;

    public Toggle L9_Data_Toggle;

    /// <summary>
    /// Password of the room last clicked in the list, copied from its C6 property; BtnAuthJoinRoom
    /// compares the typed password against it.
    /// </summary>
    string expectedPassword = "";
    /// <summary>
    /// Name of the room last picked or typed; BuySpectatorTicket joins this room once the purchase
    /// succeeds.
    /// </summary>
    string roomToJoin = "myroom";
    string roomPassword = "";
    /// <summary>
    /// Local copy of the lobby room list. Photon's room list callback carries only changes, so this
    /// list is the only full view and is cleared whenever the lobby connection ends.
    /// </summary>
    private List<RoomInfo> roomInfos = new List<RoomInfo>();
    /// <summary>
    /// Ticket count from the web API; a spectator may enter a password-protected room only while it
    /// is above zero.
    /// </summary>
    private int availableTicketsSpectator = 0;
    /// <summary>
    /// Set when a non-master client joins before the master has published the game id in C7, and
    /// cleared once that id arrives.
    /// </summary>
    private bool waitingForGameId = false;

    /// <summary>
    /// Frame counter for the non-spectator color refresh: it counts up to 61, then UpdateColorBox
    /// runs and the counter goes back to 0, so the refresh happens once every 61 LateUpdate calls.
    /// </summary>
    private int updateDelay = 0;
    private int maxDelay = 60;

    // Use this for initialization
    void Start()
    {
        // A spectator session still flagged from earlier reopens the spectator room list straight
        // away.
        if(isSpectatorMode)
        {
            BtnSpectate();
        }
        Team_Selection_Panel.SetActive(false);
        if(PhotonNetwork.IsConnected)
        {
            Debug.Log(">> Connected to PUN");
        }
    }

    private void LateUpdate()
    {
        // Spectators refresh the current turn player's name, color and stats every frame.
        if (isSpectatorMode == true)
        {
            Player p = MultiplayerController.self.GetTurnProcessor();

            if (p != null)
            {
                // Player Name
                txtPlayerName.text = MultiplayerController.self.TurnProcessor();

                //Set Color
                int ColNo = (int)p.CustomProperties["color"];

                // Str : Total Games Played
                int totalGames = (int)p.CustomProperties["totalGames"];
                // Str : Games Won
                int WinCount = (int)p.CustomProperties["gamesWon"];

                // Set Color
                playerColor.color = ColorAt(ColNo);

                // Set Total Games
                txtTotalGames.text = totalGames.ToString();
                // Set Games Won
                txtGamesWon.text = WinCount.ToString();
                // Set Win Ratio
                if (totalGames > 0)
                {
                    // Example: 3 games won of 8 played gives 37.5, shown as "37.50%". With 0 games
                    // played this step is skipped and the text keeps its previous value.
                    float WonRatioVar = ((float)WinCount / (float)totalGames) * 100;
                    string WonRatio = WonRatioVar.ToString("F2") + "%";
                    txtWinRatio.text = WonRatio;
                }
            }
        }
		else
        {
            // Other clients may take a color at any time, so the color buttons are re-checked
            // periodically rather than only when the panel opens.
            updateDelay += 1;
            if(updateDelay > maxDelay)
            {
                maxDelay = 60;
                UpdateColorBox();
                updateDelay = 0;
            }
        }
    }

    /// <summary>
    /// Turns a color number, the same one stored in the "color" player property, into a display
    /// Color. Any number outside 0 to 11 falls through to white.
    /// </summary>
    Color ColorAt(int ColorNo)
    {
        Color col = Color.white;

        switch (ColorNo)
        {
            case 0:
                col = Color.blue;
                break;
            case 1:
                col = Color.green;
                break;
            case 2:
                col = Color.gray;
                break;
            case 3:
                col = new Color(1f, 0.5f, 0f);
                break;
            case 4:
                col = Color.red;
                break;
            case 5:
                col = Color.white;
                break;
            case 6:
                col = Color.red;
                break;
            case 7:
                col = Color.black;
                break;
            case 8:
                col = Color.white;
                break;
            case 9:
                col = Color.blue;
                break;
            case 10:
                col = new Color(1f, 0.5f, 0f);
                break;

            case 11:
                col = Color.blue;
                break;
        }

        return col;
    }


    public void LoadLevel(int LevelNo)
    {
        LoadingScreenManager.LoadScene(LevelNo);
    }

    /// <summary>
    /// Opens the color panel already filtered, so taken colors are hidden from the first frame.
    /// </summary>
    void ShowColorPanel()
    {
        colorSelectionPanel.SetActive(true);
        UpdateColorBox();
    }

    /// <summary>
    /// Child index is color number plus one, so color 0 maps to child 1. Children 1 to 6 are first
    /// re-enabled, which brings back colors released by players who left, and then each color held
    /// by another player is hidden. Child 0 is never touched.
    /// </summary>
    void UpdateColorBox()
    {
        colorSelectionPanel.transform.GetChild(1).gameObject.SetActive(true);
        colorSelectionPanel.transform.GetChild(2).gameObject.SetActive(true);
        colorSelectionPanel.transform.GetChild(3).gameObject.SetActive(true);
        colorSelectionPanel.transform.GetChild(4).gameObject.SetActive(true);
        colorSelectionPanel.transform.GetChild(5).gameObject.SetActive(true);
        colorSelectionPanel.transform.GetChild(6).gameObject.SetActive(true);

        Player[] players = PhotonNetwork.PlayerListOthers;
        foreach (Player p in players)
        {
            // Set Color
            int ColNo = p.CustomProperties.ContainsKey("color") ? (int)p.CustomProperties["color"] : -1;
            // Hide Color from Color Panel

            if (ColNo >= 0)
            {
                // A color number with no matching child makes GetChild throw; the error is logged
                // so the remaining players are still processed.
                try
                {
                    colorSelectionPanel.transform.GetChild(ColNo + 1).gameObject.SetActive(false);
                }
                catch(System.Exception exp)
                {
                    Debug.Log("Color: " + exp.StackTrace);
                }
                
            }
        }
    }

    /// <summary>
    /// Buys a spectator ticket for the room stored in roomToJoin, then joins it as a spectator. On
    /// a success status the new ticket count and credit balance are stored. On a failure status or
    /// an error callback only the loading screen is hidden, and the player stays in the lobby.
    /// </summary>
    public void BuySpectatorTicket()
    {
        spectatorTicketDialog.SetActive(false);
        MultiplayerController.self.loadingScreen.SetActive(true); 
        Communication.InfoControl.webAPIServives.BuyTicket(2, 
            (string response) => {
                Debug.Log(response);
                JSONNode resp = JSON.Parse(response);
                if (resp["status"].Value == "success")
                {
                    availableTicketsSpectator = int.Parse(resp["tickets"].Value);

                    MultiplayerController.self.JoinRoomByName(roomToJoin, true);

                    // Parsed with the invariant culture so a value such as "12.50" reads the same
                    // on devices whose locale uses a decimal comma.
                    float remaining_balance = float.Parse(resp["remaining_balance"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    Communication.InfoControl.ChaseCredits = remaining_balance;
                }
                else
                {
                    MultiplayerController.self.loadingScreen.SetActive(false);
                }
                
            }, 
            (string response) =>
            {
                Debug.Log(response);
                MultiplayerController.self.loadingScreen.SetActive(false); 
            }
        );
    }

    /// <summary>
    /// Entering the lobby starts a fresh room list, so stale entries from an earlier session are
    /// dropped.
    /// </summary>
    public override void OnJoinedLobby()
    {
        roomInfos.Clear();
    }

    /// <summary>
    /// Each changed room replaces any cached entry with the same name, and rooms flagged
    /// RemovedFromList are only removed, not re-added. The UI is not touched here; UpdateRoomList
    /// has to run to show the change.
    /// </summary>
    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        foreach (RoomInfo info in roomList)
        {
            roomInfos.RemoveAll(r => r.Name == info.Name);
            if (!info.RemovedFromList) roomInfos.Add(info);
        }
    }

    /// <summary>
    /// A lost connection makes the cached list meaningless.
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause)
    {
        Debug.Log("Disconnected: " + cause.ToString());
        roomInfos.Clear();
    }

    public override void OnLeftLobby()
    {
        Debug.Log("Left from lobby");
        roomInfos.Clear();
    }

    /// <summary>
    /// Shows the room list and publishes this player's properties. The "type" property is 2 in
    /// spectator mode and 1 otherwise. Every property is edited in the local table first, and one
    /// SetCustomProperties call at the end sends them all in a single update.
    /// </summary>
    public void InLobby()
    {
        roomsPanel.SetActive(true);
        MultiplayerController.self.loadingScreen.SetActive(false);

        if (isSpectatorMode)
        {

            // Player Type
            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type") == true)
            {
                PhotonNetwork.LocalPlayer.CustomProperties["type"] = 2;
            }
            else
            {
                PhotonNetwork.LocalPlayer.CustomProperties.Add("type", 2);
            }

            roomCreatePanel.SetActive(false);
            roomSpecatorPanel.SetActive(true);

            // Shows the loading screen again, after it was hidden above, until the ticket count
            // has loaded; both callbacks hide it.
            MultiplayerController.self.loadingScreen.SetActive(true);
            
            Communication.InfoControl.webAPIServives.LoadAvailableTickets(
                (string responseSuccess) => {
                    Debug.Log("<color=teal>LoadAvailableTickets :</color>" + responseSuccess);
                    JSONNode resp = JSON.Parse(responseSuccess);
                    if (resp["status"].Value == "success")
                    {
                        availableTicketsSpectator = int.Parse(resp["tickets"].Value);
                    }
                    MultiplayerController.self.loadingScreen.SetActive(false);
                }, 
                (string responseError) =>
                {
                    Debug.Log(responseError);
                    MultiplayerController.self.loadingScreen.SetActive(false);
                }
            );
            
        } else
        {
            // Player Type
            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type") == true)
            {
                PhotonNetwork.LocalPlayer.CustomProperties["type"] = 1;
            }
            else
            {
                PhotonNetwork.LocalPlayer.CustomProperties.Add("type", 1);
            }


            //Player Total Games Played
            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("totalGames") == true)
            {
                PhotonNetwork.LocalPlayer.CustomProperties["totalGames"] = Communication.InfoControl.Games_Played;
            }
            else
            {
                PhotonNetwork.LocalPlayer.CustomProperties.Add("totalGames", Communication.InfoControl.Games_Played);
            }

            // Player Games Won
            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("gamesWon") == true)
            {
                PhotonNetwork.LocalPlayer.CustomProperties["gamesWon"] = Communication.InfoControl.Games_Won;
            }
            else
            {
                PhotonNetwork.LocalPlayer.CustomProperties.Add("gamesWon", Communication.InfoControl.Games_Won);
            }

            roomCreatePanel.SetActive(true);
            roomSpecatorPanel.SetActive(false);
        }

        // Custom Property - Player Identifier
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("p_id") == true)
        {
            PhotonNetwork.LocalPlayer.CustomProperties["p_id"] = Communication.InfoControl.UserID;
        }
        else
        {
            PhotonNetwork.LocalPlayer.CustomProperties.Add("p_id", Communication.InfoControl.UserID);
        }

        // Update The Properties And Save In Cloud Now 
        PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
    }

    /// <summary>
    /// Runs after a room is joined. It registers the game with the web API, checks the room
    /// password, and opens team selection for players or a status request for spectators. The
    /// master client creates the game and stores its id in C7. Other clients either add themselves
    /// at once using C7 or set waitingForGameId and let OnRoomPropertiesUpdate finish when C7
    /// arrives.
    /// </summary>
    public void OnJoinRoom()
    {
        waitingForGameId = false;
        roomsPanel.SetActive(false);
        mainButtons.SetActive(false);
        playersInHeat.SetActive(true);

        // Create Game If MasterClient
        if (PhotonNetwork.IsMasterClient)
        {
            Communication.InfoControl.webAPIServives.CreateGame(PhotonNetwork.CurrentRoom.Name, 9, 3, 1, 
                (string respSuccess) => {
                    Debug.Log("<color=teal>CreateGame :</color>" + respSuccess);

                    JSONNode resp = JSON.Parse(respSuccess);
                    if (resp["status"].Value == "success")
                    {
                        int gameId = int.Parse(resp["game_id"].Value);

                        // Publishing the id as a room property is what lets other clients,
                        // including those already waiting, register in the same game.
                        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C7") == true)
                        {
                            PhotonNetwork.CurrentRoom.CustomProperties["C7"] = gameId;
                        }
                        else
                        {
                            PhotonNetwork.CurrentRoom.CustomProperties.Add("C7", gameId);
                        }
                        PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);


                        Communication.InfoControl.webAPIServives.AddPlayerInGame(gameId, isSpectatorMode == true ? 2 : 1, 
                            (string response) =>
                            {
                                Debug.Log("<color=teal>AddPlayerInGame :</color>" + response);
                            },
                            null
                        );
                    }
                },
                null
            );
        }
        // Add Player In Game If not MasterClient
        else if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C7") == false)
        {
            waitingForGameId = true;
        }
        else
        {
            Communication.InfoControl.webAPIServives.AddPlayerInGame((int)PhotonNetwork.CurrentRoom.CustomProperties["C7"], isSpectatorMode == true ? 2 : 1,
                (string response) =>
                {
                    JSONNode resp = JSON.Parse(response);
                    if (resp["status"].Value == "success")
                    {

                    }
                },
                (string errorResponse) =>
                {
                    // If registration fails, this client leaves the room instead of staying in it
                    // without a game record.
                    PhotonNetwork.LeaveRoom();
                }
            );
        }

        if (isSpectatorMode)
        {
            TrackBuildingSpectator.SetActive(true);
            TrackBuildingPlayer.SetActive(false);
        } else
        {
            TrackBuildingSpectator.SetActive(false);
            TrackBuildingPlayer.SetActive(true);
        }

        // A room without C6 counts as having the password "". A player stays only if the trimmed
        // create-form password or the trimmed auth-dialog password equals it. Example: C6 is "abc"
        // and the player typed "abc" in the auth dialog, so the check passes. Spectators skip the
        // check entirely.
        string expectedRoomPassword = "";
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C6") == true)
        {
            expectedRoomPassword = PhotonNetwork.CurrentRoom.CustomProperties["C6"].ToString();
        }

        if (roomPasswordField.text.Trim() != expectedRoomPassword && authPasswordField.text.Trim() != expectedRoomPassword && !isSpectatorMode)
        {
            PhotonNetwork.LeaveRoom();
        } 
        else
        {
            if (isSpectatorMode)
            {
                // Reads C2 with a direct cast, so the room must carry it. A non-zero value makes
                // the spectator ask MultiplayerController for the current status.
                bool nogame = (int)PhotonNetwork.CurrentRoom.CustomProperties["C2"] == 0;
                if (!nogame) MultiplayerController.self.RequestStatus();
            }
            else ShowTeamSelectionPanel();
        }

        if (PhotonNetwork.IsMasterClient)
        {
            MultiplayerController.self.btnPlay.SetActive(true);
        }

        // Refreshes track buttons here because the master client can change once a room is joined.
        TrackButtonsVisibility();
    }

    /// <summary>
    /// Rebuilds one button per team that has a car map. Only active children are destroyed, so
    /// inactive children under the container are kept. Destroy takes effect at the end of the
    /// frame, which is why it can be called while iterating the children.
    /// </summary>
    private void ShowTeamSelectionPanel()
    {
        Team_Selection_Panel.SetActive(true);
        // Destroy All Teams
        foreach (Transform child in Team_Selection_Panel.transform.GetChild(1).transform)
        {
            if (child.gameObject.activeSelf == true)
            {
                Destroy(child.gameObject);
            }
        }

        foreach (Team team in Communication.InfoControl.teamSponsors.teams)
        {
            if (team.carMap != null)
            {
                GameObject go = (GameObject)Instantiate(SingleTeam, Team_Selection_Panel.transform.GetChild(1));
                // Builds a sprite covering the whole logo texture with a bottom-left pivot.
                go.GetComponent<Image>().sprite = Sprite.Create(team.logo, new Rect(0.0f, 0.0f, team.logo.width, team.logo.height), new Vector2(0f, 0f));
                go.SetActive(true);

                // The id is copied into a local so each button's listener reports its own team.
                int teamID = team.id;
                go.GetComponent<Button>().onClick.AddListener(()=> {
                    Btn_Team_Selection(teamID);
                });
            }
        }
    }

    /// <summary>
    /// Overload without parameters, separate from the Photon callback; it only redraws the UI from
    /// the cached list.
    /// </summary>
    public void OnRoomListUpdate()
    {
        UpdateRoomList();
    }

    /// <summary>
    /// Redraws the room list from roomInfos. Active rows are destroyed first, leaving inactive ones
    /// such as the listItem template. Rooms the local user already belongs to are left out, and
    /// players also skip full rooms and rooms whose C2 is not 0. noRoomText appears when nothing is
    /// listed.
    /// </summary>
    public void UpdateRoomList()
    {
        // Destroy All Rooms From RoomList
        foreach (Transform child in roomsListPanel.transform)
        {
            if (child.gameObject.activeSelf == true)
            {
                Destroy(child.gameObject);
            }
        }

        if (roomInfos.Count > 0)
        {
            noRoomText.SetActive(false);
            int AvailableRooms = 0;
            foreach (RoomInfo room in roomInfos)
            {
                int PlayersInside = 0;

                if (room.CustomProperties.ContainsKey("C8") == true)
                {
                    // Str : Assigned Members 
                    List<string> AssignedMembers = new List<string>(room.CustomProperties["C8"].ToString().Split(','));
                    PlayersInside = AssignedMembers.Count;

                    if (AssignedMembers.Contains(Communication.InfoControl.UserID.ToString()))
                    {
                        continue;
                    }
                }

                if(!isSpectatorMode)
                {
                    if (PlayersInside >= MultiplayerController.self.maxPlayersInRoom || (int)room.CustomProperties["C2"] != 0) {
                        continue;
                    }
                }

                // Each row is a copy of the template, placed at the template's position under the
                // list panel.
                GameObject item = (GameObject)Instantiate(listItem, listItem.transform.position, listItem.transform.rotation, roomsListPanel.transform);
                item.SetActive(true);

                // Room Name
                item.transform.Find("name").GetComponent<Text>().text = room.Name;

                if(!isSpectatorMode)
                {
                    // Free seats are maxPlayersInRoom minus the members counted from C8. Example:
                    // if maxPlayersInRoom is 6 and 4 are inside, the row shows "2". Spectators
                    // have no limit, so their rows show "∞".
                    item.transform.Find("num").GetComponent<Text>().text = (MultiplayerController.self.maxPlayersInRoom - PlayersInside).ToString();
                }
                else
                {
                    item.transform.Find("num").GetComponent<Text>().text = "∞";
                }

                // Join Room Button Listener
                Button btnJoin = item.transform.Find("btnJoin").GetComponent<Button>();

                // Locals captured by the click listener so each row joins its own room with its
                // own password.
                string roomName = room.Name;
                string roomPass = "";

                if (room.CustomProperties.ContainsKey("C6") == true)
                {
                    roomPass = room.CustomProperties["C6"].ToString();
                }

                if (roomPass != "")
                {
                    // Enable Lock Icon
                    item.transform.Find("lockIcon").gameObject.SetActive(true);
                }

                // Spectators join open rooms directly. For a locked room they need a ticket;
                // without one, the room is remembered and the ticket dialog opens so
                // BuySpectatorTicket can join it after payment. Players join open rooms with an
                // empty password. For a locked room they get a cleared auth dialog, with
                // expectedPassword set for BtnAuthJoinRoom.
                btnJoin.onClick.AddListener(() => {
                    if(isSpectatorMode)
                    {
                        if(roomPass == "")
                        {
                            MultiplayerController.self.loadingScreen.SetActive(true);
                            MultiplayerController.self.JoinRoomByName(room.Name, true);
                        } else
                        {
                            if (availableTicketsSpectator > 0)
                            {
                                MultiplayerController.self.loadingScreen.SetActive(true);
                                MultiplayerController.self.JoinRoomByName(room.Name, true);
                            }
                            else
                            {
                                roomToJoin = roomName;
                                spectatorTicketDialog.SetActive(true);
                            }
                        }
                    }
                    else
                    {

                          {
                        roomToJoin = roomName;
                        expectedPassword = roomPass;

                        if (expectedPassword == "")
                        {
                            MultiplayerController.self.loadingScreen.SetActive(true);
                            MultiplayerController.self.JoinRoomByName(roomToJoin, "");
                        }
                        else
                        {
                            authDescription.text = "Room \"" + roomToJoin + "\" requires password\nPlease enter password \nto join.";
                            authError.text = "";
                            authPasswordField.text = "";
                            authPanel.SetActive(true);
                        }
                    }

                    }
                });

                AvailableRooms += 1;
            }

            // Rooms exist but every one was filtered out, so the empty message is still shown.
            if (AvailableRooms <= 0)
            {
                noRoomText.SetActive(true);
            }
        }
        else
        {
            noRoomText.SetActive(true);
        }

        TrackButtonsVisibility();
    }

    /// <summary>
    /// Track selection is shown only to the master client, which is the only client that writes C4
    /// from the buttons.
    /// </summary>
    public void TrackButtonsVisibility()
    {
        if (PhotonNetwork.LocalPlayer.IsMasterClient)
        {
            trackBtns.SetActive(true);
        } else
        {
            trackBtns.SetActive(false);
        }
    }

    /// <summary>
    /// Only non-master clients copy the track from C4, because the master already set its own image
    /// when choosing. A value of -1, written by BtnSelectTrackBuilding, shows the track-building
    /// sprite; any other value indexes spriteTrack.
    /// </summary>
    void UpdateTrackImage()
    {
        if (!PhotonNetwork.InRoom)
            return;

        if (!PhotonNetwork.LocalPlayer.IsMasterClient && PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C4") == true)
        {
            int tid = (int)PhotonNetwork.CurrentRoom.CustomProperties["C4"];
            if (tid >= 0)
            {
                trackImgArea.sprite = spriteTrack[tid];
            }
            else
            {
                trackImgArea.sprite = spriteBuildTrack;
            }
        }
    }

    private void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        UpdateTrackImage();
    }

    /// <summary>
    /// Every room property change refreshes the track image. The first change that carries C7 while
    /// this client is waiting also registers it in the game. The flag is cleared before the
    /// request, so later updates that contain C7 do not register the client again.
    /// </summary>
    public override void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        OnPhotonCustomRoomPropertiesChanged(propertiesThatChanged);
        if (waitingForGameId && propertiesThatChanged.ContainsKey("C7"))
        {
            waitingForGameId = false;
            Communication.InfoControl.webAPIServives.AddPlayerInGame((int)propertiesThatChanged["C7"], isSpectatorMode == true ? 2 : 1,
                (string response) => { },
                (string errorResponse) => { PhotonNetwork.LeaveRoom(); }
            );
        }
    }

    /// <summary>
    /// Switches to spectator mode. When connected, it shows the list in spectator layout and
    /// publishes type 2 at once; otherwise it starts a session, and InLobby sets the type later.
    /// playersInHeat ends up inactive in both branches.
    /// </summary>
    public void BtnSpectate()
    {
        isSpectatorMode = true;
        MultiplayerController.self.isPrivateGame = true;
        if (PhotonNetwork.IsConnectedAndReady)
        {
            roomsPanel.SetActive(true);
            roomCreatePanel.SetActive(false);
            playersInHeat.SetActive(true);

            roomSpecatorPanel.SetActive(true);

            UpdateRoomList();

            // Player Type
            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type") == true)
            {
                PhotonNetwork.LocalPlayer.CustomProperties["type"] = 2;
            }
            else
            {
                PhotonNetwork.LocalPlayer.CustomProperties.Add("type", 2);
            }
            PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
        }
        else
        {
            MultiplayerController.self.StartMultiplayerSession();
        }

        playersInHeat.SetActive(false);
    }

    /// <summary>
    /// Same flow as BtnSpectate for players, publishing type 1 and showing the room creation form.
    /// </summary>
    public void BtnRooms()
    {
        isSpectatorMode = false;
        MultiplayerController.self.isPrivateGame = true;
        if (PhotonNetwork.IsConnectedAndReady)
        {
            roomsPanel.SetActive(true);
            roomCreatePanel.SetActive(true);
            playersInHeat.SetActive(true);

            roomSpecatorPanel.SetActive(false);

            UpdateRoomList();

            // Player Type
            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type") == true)
            {
                PhotonNetwork.LocalPlayer.CustomProperties["type"] = 1;
            }
            else
            {
                PhotonNetwork.LocalPlayer.CustomProperties.Add("type", 1);
            }
            PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
        }
        else
        {
            MultiplayerController.self.StartMultiplayerSession();
        }

        playersInHeat.SetActive(false);
    }

    /// <summary>
    /// The loading screen covers the wait until the leave completes.
    /// </summary>
    public void BtnLeaveRoom()
    {
        MultiplayerController.self.loadingScreen.SetActive(true);
        PhotonNetwork.LeaveRoom();
    }

    /// <summary>
    /// Clearing the static flag here keeps Start from reopening spectator mode on the next load.
    /// </summary>
    public void BtnBack()
    {
        isSpectatorMode = false;
        roomsPanel.SetActive(false);
        playersInHeat.SetActive(false);
        mainButtons.SetActive(true);
    }

    /// <summary>
    /// The password is trimmed and left in roomPasswordField, which OnJoinRoom later compares
    /// against the room's C6.
    /// </summary>
    public void BtnCreateRoom()
    {
        roomToJoin = roomNameField.text;
        roomPassword = roomPasswordField.text.Trim();
        MultiplayerController.self.loadingScreen.SetActive(true);
        MultiplayerController.self.JoinRoomByName(roomToJoin, roomPassword);
    }

    /// <summary>
    /// Team comes first: choosing a team stores it and only then opens the color panel;
    /// BtnColorSelection publishes both together.
    /// </summary>
    public void Btn_Team_Selection(int TeamNo)
    {
        Communication.InfoControl.Team_No = TeamNo;
        Team_Selection_Panel.SetActive(false);
        ShowColorPanel();
    }

    /// <summary>
    /// Stores the color number and a matching Color; numbers outside 0 to 11 leave My_Color
    /// unchanged. Color and team are then published in one property update, and other clients'
    /// UpdateColorBox hides this color.
    /// </summary>
    public void BtnColorSelection(int ColorNo)
    {
        Communication.InfoControl.Color_No = ColorNo;

        switch (ColorNo)
        {
            case 0:
                Communication.InfoControl.My_Color = Color.blue;
                break;
            case 1:
                Communication.InfoControl.My_Color = Color.green;
                break;
            case 2:
                Communication.InfoControl.My_Color = Color.black;
                break;
            case 3:
                Communication.InfoControl.My_Color = new Color(1f, 0.5f, 0f);
                break;
            case 4:
                Communication.InfoControl.My_Color = Color.red;
                break;
            case 5:
                Communication.InfoControl.My_Color = Color.white;
                break;
            case 6:
                Communication.InfoControl.My_Color = Color.red;
                break;
            case 7:
                Communication.InfoControl.My_Color = Color.black;
                break;
            case 8:
                Communication.InfoControl.My_Color = Color.white;
                break;
            case 9:
                Communication.InfoControl.My_Color = Color.blue;
                break;
            case 10:
                Communication.InfoControl.My_Color = new Color(1f, 0.5f, 0f);
                break;

            case 11:
                Communication.InfoControl.My_Color = Color.blue;
                break;
        }

        colorSelectionPanel.SetActive(false);
        // Update Color Property
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("color") == true)
        {
            PhotonNetwork.LocalPlayer.CustomProperties["color"] = Communication.InfoControl.Color_No;
        }
        else
        {
            PhotonNetwork.LocalPlayer.CustomProperties.Add("color", Communication.InfoControl.Color_No);
        }

        //  // Team Data to custom properties
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("team") == true)
        {
            PhotonNetwork.LocalPlayer.CustomProperties["team"] = Communication.InfoControl.Team_No;
        }
        else
        {
            PhotonNetwork.LocalPlayer.CustomProperties.Add("team", Communication.InfoControl.Team_No);
        }

        PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
    }

    /// <summary>
    /// Writes -1 to C4 so non-master clients show the track-building sprite. The master's own image
    /// is set here directly, because UpdateTrackImage skips the master.
    /// </summary>
    public void BtnSelectTrackBuilding()
    {
        trackImgArea.sprite = spriteBuildTrack;

        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C4") == true)
        {
            PhotonNetwork.CurrentRoom.CustomProperties["C4"] = -1;
        }
        else
        {
            PhotonNetwork.CurrentRoom.CustomProperties.Add("C4", -1);
        }
        PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);
    }

    /// <summary>
    /// trackID must be a valid index into spriteTrack, both here and on every client that reads C4.
    /// </summary>
    public void BtnSelectTrack(int trackID)
    {
        trackImgArea.sprite = spriteTrack[trackID];

        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C4") == true)
        {
            PhotonNetwork.CurrentRoom.CustomProperties["C4"] = trackID;
        }
        else
        {
            PhotonNetwork.CurrentRoom.CustomProperties.Add("C4", trackID);
        }
        PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);
    }

    /// <summary>
    /// The typed password is trimmed and must equal the room's password before the join starts. The
    /// join itself passes "", and the typed text stays in authPasswordField for the password check
    /// in OnJoinRoom.
    /// </summary>
    public void BtnAuthJoinRoom()
    {
        authError.text = "";
        if (expectedPassword != authPasswordField.text.Trim())
        {
            authError.text = "Invalid password!";
            return;
        }

        authPanel.SetActive(false);
        MultiplayerController.self.loadingScreen.SetActive(true);
        MultiplayerController.self.JoinRoomByName(roomToJoin, "");
    }
}
