/*
 * Runs the lobby for a Photon tournament flow. It fetches tournaments and then the rooms of one
 * tournament from a web service, draws list rows for them, and asks for a ticket code or email
 * before handing the join to GPE_MultiplayerController. Room data sit in parallel lists filled in
 * one order, so every row reads its room by a shared index. Photon lobby callbacks keep roomInfos
 * current, and UpdateRoomList turns it into join rows. OnJoinRoom registers the match on the
 * server, checks the code again and opens team then colour selection, while LateUpdate keeps
 * pushing the turn processor's details to the track UI.
 */
using static Communication;
using Photon.Pun;
using Photon.Realtime;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#region InterfaceClass

/// <summary>
/// As a MonoBehaviourPunCallbacks, Photon calls the overrides below directly; the other public
/// methods, such as InLobby and OnJoinRoom, are not Photon overrides and run only when something
/// calls them.
/// </summary>
public class GPE_Interface : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Start reads the TrackBuilding_UI component from this object into the static trackUI_Src, so
    /// the object must carry that component before the scene starts.
    /// </summary>
    [Header("Panels")]
    [SerializeField] private GameObject TrackBuildingUI;
    public GameObject mainButtons;
    public GameObject tournamentsPanel;
    public GameObject roomsPanel;
    public GameObject GPE_Check_Btn;
    public GameObject tournamentListPanel;
    public GameObject roomsListPanel;
    /// <summary>
    /// OnJoinRoom looks up a child named btnPlay under this panel and shows it only while
    /// InfoControl.isTesting is set.
    /// </summary>
    public GameObject playersInHeat;
    public GameObject colorSelectionPanel;
    /// <summary>
    /// ShowTeamSelectionPanel treats grandchild (0,0) of this panel as the container for team rows
    /// and clears its active children each time it opens.
    /// </summary>
    public GameObject Team_Selection_Panel;
    /// <summary>
    /// Template cloned once per eligible team; it needs an Image for the logo and a Button whose
    /// listener passes the team id.
    /// </summary>
    public GameObject SingleTeam;

    [Header("Room Creation")]
    public InputField roomNameField;
    public InputField roomPasswordField;
    public GameObject noRoomText; //GPEvent UI only

    [Header("GP Event")]
    public GameObject GPE_TimmerPanel;
    public GameObject Check_GPE_Panel;
    public GameObject GPE_RoomObj;    
    /// <summary>
    /// Shared description area: every Info button overwrites it, and gp_resp_success resets it to a
    /// hint after each room fetch.
    /// </summary>
    public Text GPE_RoomDescription_Txt;
    /// <summary>
    /// Prefab cloned for each tournament entry; it must have a GPE_Tournament_Obj component, which
    /// gpet_success fills and then tells to refresh.
    /// </summary>
    public GameObject Tournament_CreateObj;
    [Header("Room List Objects")]
    public GameObject listRoomJoinObj;
    /// <summary>
    /// Rows made from this template are removed by the clone name "roomCreate_Obj_new(Clone)" and
    /// are read by child index: 0 name, 1 time, 2 Info button, 3 player count, 4 Join button.
    /// </summary>
    public GameObject listRoomCreateObj;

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
    /// Indexed directly by track id, both from BtnSelectTrack and from room property C4, so every
    /// id in use must be a valid index here.
    /// </summary>
    public Sprite[] spriteTrack;

    [Header("Auth Dialog")]
    public GameObject authPanel_password;
    public GameObject authPanel_email;
    public InputField authPasswordField;
    public InputField authPasswordField_email;
    public Text authDescription;
    public Text authDescription_email;
    public Text authError;
    public Text authError_email;
    public GameObject spectatorTicketDialog;
    /// <summary>
    /// Set by BtnAuthJoinRoom, which clears it at the start of each attempt and sets it only after
    /// a matching code or email.
    /// </summary>
    public bool authenticated;
    /// <summary>
    /// Works as a 0/1 flag, so the spectator poll opens the buy-ticket dialog at most once for the
    /// life of this component.
    /// </summary>
    int hasShowBuyTicket = 0;
    [Space(10f)] public GameObject trackBtns;
    public GameObject SpectatorRoomWait_Panel;
    /// <summary>
    /// Being static, it outlives a scene reload; Start reads it to decide whether to go straight
    /// into spectating.
    /// </summary>
    public static bool isSpectatorMode = false;
    /// <summary>
    /// Holds the last dot-separated part of the build version, for example "c" from "a.b.c";
    /// UpdateRoomList appends it to event names to match Photon room names.
    /// </summary>
    string buildNo;
    /// <summary>
    /// Handle of the running spectator poll; null means no poll runs, and the join listener checks
    /// this so that only one poll is started at a time.
    /// </summary>
    Coroutine spectatorWait;

    public Toggle L9_Data_Toggle;

    /// <summary>
    /// All eleven GPE_ lists are filled together in gp_resp_success, one entry per room in response
    /// order, so index i means the same room in each list and the row closures capture only that
    /// index.
    /// </summary>
    public List<int> GPE_Room_ID = new List<int>();
    public List<int> GPE_LevelNo = new List<int>();
    public List<string> GPE_Room_Name = new List<string>();
    public List<string> GPE_Code = new List<string>();
    public List<string> GPE_Room_Description = new List<string>();
    public List<int> GPE_1st_Prize = new List<int>();
    public List<int> GPE_2nd_Prize = new List<int>();
    public List<int> GPE_3rd_Prize = new List<int>();
    public List<int> GPE_LiveStatus = new List<int>();
    public List<string> GPE_Time = new List<string>();
    public List<string> GPE_Date = new List<string>();

    /// <summary>
    /// Number of spectator tickets as last reported by the server; above zero lets a spectator join
    /// directly instead of seeing the buy-ticket dialog.
    /// </summary>
    int availableTicketsSpectator = 0;

    [Header("Spectator_response")]
    public string room_name;
    /// <summary>
    /// Filled from the spectator poll response; while it is below 2 a spectator join click may
    /// start a new poll.
    /// </summary>
    public int player_index;
    public int allow_spectator;
    public int isSpectatorTicket;

    //spectator related fields
    [Space(10f)] [SerializeField] private Texture2D defaultTeam;
    public static TrackBuilding_UI trackUI_Src;
    /// <summary>
    /// Copied once in Start from InfoControl, so the win rate shown in LateUpdate does not follow
    /// changes made later in the session.
    /// </summary>
    private int gamesWon;
    private int totalGames;
    /// <summary>
    /// Comma-separated list of accepted codes; a join succeeds when the trimmed input equals any
    /// one entry.
    /// </summary>
    public string expectedPasswords = "";
    /// <summary>
    /// Holds "myroom" until a row's Join button or BtnCreateRoom sets a real room name.
    /// </summary>
    private string roomToJoin = "myroom";
    private string roomPassword = "";
    /// <summary>
    /// Kept as raw strings from the server, together with roomStartDate, and passed unchanged to
    /// GPE_Timmer.Init when the join is confirmed.
    /// </summary>
    private string roomStartTime = "";
    private string roomStartDate = "";
    /// <summary>
    /// Caches the track UI and build suffix, enters spectating at once if the static flag is set,
    /// and otherwise shows the main buttons with the event panels hidden.
    /// </summary>
    void Start()
    {
        trackUI_Src = TrackBuildingUI.GetComponent<TrackBuilding_UI>();
        buildNo = InfoControl.buildVersion.Split('.').Last();
        Debug.Log("Spectator Mode: " + isSpectatorMode);
        if (isSpectatorMode)
        {
            // BtnSpectate loads another scene, so in spectator mode the rest of Start only sets
            // panels on a scene that is about to be replaced.
            BtnSpectate();
        }
        Team_Selection_Panel.SetActive(false);
        mainButtons.SetActive(true);
        GPE_TimmerPanel.SetActive(false);
        trackBtns.SetActive(false);
        gamesWon = InfoControl.Games_Won;
        totalGames = InfoControl.Games_Played;
    }

    /// <summary>
    /// Forwards the clip number to the shared speech player in InfoControl; Btn_Stop_InfoSpeech is
    /// called before every scene change in this script.
    /// </summary>
    public void Btn_Play_InfoSpeech(int clipNo)
    {
        InfoControl.infoSP.Play_InfoSpeech(clipNo);
    }

    public void Btn_Stop_InfoSpeech()
    {
        InfoControl.infoSP.Stop_InfoSpeech();
    }


    /// <summary>
    /// Shows the loading screen before the request; gpet_success and gpet_fail both hide it again.
    /// </summary>
    void checkTournaments()
    {
        GPE_MultiplayerController.self.loadingScreen.SetActive(true);
        InfoControl.webAPIServives.GPE_Tournament_Call(gpet_success, gpet_fail);
    }

    /// <summary>
    /// Rebuilds the tournament rows from the response, then drops stored progress for tournaments
    /// the server no longer lists. If a non-numeric tournament_id or format_id makes int.Parse
    /// throw, the rest of the method, including hiding the loading screen, does not run.
    /// </summary>
    void gpet_success(string resp)
    {
        // Destroy only takes effect at the end of the frame, so childCount stays the same during
        // this loop and every old row is removed.
        if (tournamentListPanel.transform.childCount > 0)
        {
            for (int i = 0; i < tournamentListPanel.transform.childCount; i++)
            {
                Destroy(tournamentListPanel.transform.GetChild(i).gameObject);
            }
        }

        // Collects the ids present in this response, for the expiry pass below.
        List<int> tempTID = new List<int>();

        JSONNode rroot = JSON.Parse(resp);
        if (rroot["status"].Value == "success")
        {
            JSONNode.ValueEnumerator rroomData = rroot["data"].Values;

            foreach (JSONNode ii in rroomData)
            {
                GPE_Tournament_Obj tournamentObj = Instantiate(Tournament_CreateObj, tournamentListPanel.transform).GetComponent<GPE_Tournament_Obj>();
                tournamentObj.gpscript = this;
                tournamentObj.descriptionText = GPE_RoomDescription_Txt;
                int tid = int.Parse(ii["tournament_id"].Value);
                int formate_id = int.Parse(ii["format_id"].Value);
                tournamentObj.tID = tid;
                tournamentObj.formateID = formate_id;
                tournamentObj.tTitle = ii["tournament_title"].Value;
                tournamentObj.tFormate = ii["format"].Value;
                tournamentObj.tDescription = ii["tournament_description"].Value;
                tournamentObj.tStartDate = ii["start_date"].Value;
                tournamentObj.tStartTime = ii["start_time"].Value;
                tournamentObj.tEndDate = ii["end_date"].Value;

                // Prize columns depend on the format. Formats 1 and 2 add three entries per prize
                // row, 3 adds four and 4 adds five; any other format adds none. allPrizeInfo is
                // therefore flat and row-major: format 3 with two prize rows gives eight entries,
                // Qualification through Final for the first row and then for the second.
                if (formate_id == 1)
                {
                    foreach (JSONNode column1 in ii["prizes"].Values)
                    {
                        tournamentObj.allPrizeInfo.Add(column1["Qualification"].Value);
                        tournamentObj.allPrizeInfo.Add(column1["Semi"].Value);
                        tournamentObj.allPrizeInfo.Add(column1["Final"].Value);
                    }
                }
                else if (formate_id == 2)
                {
                    foreach (JSONNode column1 in ii["prizes"].Values)
                    {
                        tournamentObj.allPrizeInfo.Add(column1["Qualification"].Value);
                        tournamentObj.allPrizeInfo.Add(column1["Semi"].Value);
                        tournamentObj.allPrizeInfo.Add(column1["Final"].Value);
                    }
                }
                else if (formate_id == 3)
                {
                    foreach (JSONNode column1 in ii["prizes"].Values)
                    {
                        tournamentObj.allPrizeInfo.Add(column1["Qualification"].Value);
                        tournamentObj.allPrizeInfo.Add(column1["1/4 Final"].Value);
                        tournamentObj.allPrizeInfo.Add(column1["Semi Final"].Value);
                        tournamentObj.allPrizeInfo.Add(column1["Final"].Value);
                    }
                }
                else if (formate_id == 4)
                {
                    foreach (JSONNode column1 in ii["prizes"].Values)
                    {
                        tournamentObj.allPrizeInfo.Add(column1["Qualification"].Value);
                        tournamentObj.allPrizeInfo.Add(column1["1/8"].Value);
                        tournamentObj.allPrizeInfo.Add(column1["1/4 Final"].Value);
                        tournamentObj.allPrizeInfo.Add(column1["Semi Final"].Value);
                        tournamentObj.allPrizeInfo.Add(column1["Final"].Value);
                    }
                }

                // Runs after every field and prize entry is set, so the row draws complete data.
                tournamentObj.UpdateRowUI();
                tempTID.Add(tid);
            }


            // InfoControl.GPE_tID and GPE_subLvl are parallel lists, so each expired id is removed
            // from both at the same index to keep them aligned. Example: stored ids [5,7,9] with a
            // response of [7,9] removes id 5 and subLvl[0]; the index is looked up again for each
            // id because earlier removals shift positions.
            if (InfoControl.GPE_tID.Count > 0)
            {
                List<int> expiredTournaments = InfoControl.GPE_tID.Except(tempTID).ToList();
                if (expiredTournaments.Count > 0)
                {
                    foreach (int eTID in expiredTournaments)
                    {
                        int index = InfoControl.GPE_tID.IndexOf(eTID);
                        InfoControl.GPE_tID.RemoveAt(index);
                        InfoControl.GPE_subLvl.RemoveAt(index);
                        Debug.Log("Expired Event ID: "+eTID + " : Removing at: "+index);
                    }
                }
            }

            // Turns on the empty-list element, child 0 of tournamentsPanel's third child, when no
            // tournament rows exist.
            if (tournamentListPanel.transform.childCount == 0)
            {
                tournamentsPanel.transform.GetChild(2).transform.GetChild(0).gameObject.SetActive(true);
            }

        }
        else
        {
            Debug.Log("Status: " + rroot["status"].Value + " , Messages: " + rroot["messages"].Value);
        }
        GPE_MultiplayerController.self.loadingScreen.SetActive(false);
    }
    /// <summary>
    /// Hides the loading screen shown by checkTournaments, so a failed call does not leave the
    /// screen blocked.
    /// </summary>
    void gpet_fail(string resp)
    {
        GPE_MultiplayerController.self.loadingScreen.SetActive(false);
        Debug.Log("<color=red>GPE_Tournament_Call Fail " + resp + "</color>");
    }


    public void Btn_GPE_RoomCheck(bool isActive)
    {
        Check_GPE_Panel.SetActive(isActive);
    }

    /// <summary>
    /// An id of 0 is ignored. Otherwise it records the tournament and restores the saved sub-level
    /// for it, if one was stored; for a tournament not seen before, GPE_SUB_LVL keeps whatever
    /// value it already had, which then picks the level of rooms shown.
    /// </summary>
    public void checkRooms(int tID)
    {
        Debug.Log("Call GPE Rooms with Tournament ID: " + tID);
        if (tID != 0)
        {
            GPE_MultiplayerController.self.loadingScreen.SetActive(true);

            InfoControl.GPE_TournamentID = tID;

            if (InfoControl.GPE_tID.Contains(tID))
            {
                int index = InfoControl.GPE_tID.IndexOf(tID);
                int value = InfoControl.GPE_subLvl[index];
                Debug.Log(tID+": GPE_NextLvl :"+value);
                InfoControl.GPE_SUB_LVL = value;
            }
            InfoControl.webAPIServives.GPE_Room_Call(tID, gp_resp_success, gp_resp_fail);
        }

    }

    /// <summary>
    /// Clears every parallel list first, so indices from a previously viewed tournament never mix
    /// with the new one, then refills them and builds rows.
    /// </summary>
    void gp_resp_success(string resp)
    {
        GPE_Room_ID.Clear();
        GPE_LevelNo.Clear();
        GPE_Room_Name.Clear();
        GPE_Room_Description.Clear();
        GPE_Code.Clear();
        GPE_1st_Prize.Clear();
        GPE_2nd_Prize.Clear();
        GPE_3rd_Prize.Clear();
        GPE_LiveStatus.Clear();
        GPE_Time.Clear();
        GPE_Date.Clear();

        // Only active clones are removed, so an inactive template kept under the panel stays
        // available.
        foreach (Transform t in roomsListPanel.transform)
        {
            if (t.gameObject.name == "roomCreate_Obj_new(Clone)" && t.gameObject.activeSelf)
            {
                Destroy(t.gameObject);
            }
        }
        JSONNode root = JSON.Parse(resp);
        if (root["status"].Value == "success")
        {
            foreach (JSONNode ii in root["data"].Values)
            {
                // The Adds run in a fixed order, one entry per list. If an int.Parse throws
                // partway through a room, the lists before that field hold one more entry than the
                // lists after it, and the remaining rooms are skipped.
                GPE_Room_ID.Add(int.Parse(ii["id"].Value));
                GPE_LevelNo.Add(int.Parse(ii["level"].Value));
                GPE_Room_Name.Add(ii["title"].Value);
                GPE_Room_Description.Add(ii["message"].Value);
                // The tickets field is stored as the room's code string; a Join click later uses
                // it as the comma-separated list of accepted ticket codes.
                GPE_Code.Add(ii["tickets"].Value);
                GPE_1st_Prize.Add(int.Parse(ii["1st_prize"].Value));
                GPE_2nd_Prize.Add(int.Parse(ii["2nd_prize"].Value));
                GPE_3rd_Prize.Add(int.Parse(ii["3rd_prize"].Value));
                GPE_LiveStatus.Add(int.Parse(ii["live_status"].Value));
                GPE_Time.Add(ii["start_time"].Value);
                GPE_Date.Add(ii["start_date"].Value);
            }
            Create_RoomsUI_Rows();

        }
        else
        {
            Debug.Log("Status: " + root["status"].Value + " , Messages: " + root["messages"].Value);
        }
        GPE_RoomDescription_Txt.text = "Click \"INFO\" button for more.\nThanks";
    }

    /// <summary>
    /// Hides the loading screen that checkRooms turned on, because no rows will be built.
    /// </summary>
    void gp_resp_fail(string error)
    {
        Debug.Log("<color=red>GPEvent_Data_Call fail " + error + "</color>");
        GPE_MultiplayerController.self.loadingScreen.SetActive(false);
    }



    /// <summary>
    /// Picks the single level whose rooms apply to the player now, using tournament format, last
    /// heat position and sub-level, then creates a row for each fetched room of that level.
    /// </summary>
    void Create_RoomsUI_Rows()
    {
        // Reset Heats
        if (roomsListPanel.transform.childCount > 1)
        {
            // Starting at 1 keeps the panel's first child, while every later child is destroyed.
            for (int i = 1; i < roomsListPanel.transform.childCount; i++)
            {
                Destroy(roomsListPanel.transform.GetChild(i).gameObject);
            }
        }

        // Default level when the format is not 1 to 4, or is format 1 with GPE_lastHeatPos of 4 or
        // less.
        int currentLevel = InfoControl.GPE_SUB_LVL;

        // Format 1 uses level 1 when the last heat position is above 4, otherwise the sub-level.
        if (InfoControl.GPE_formateID == 1)// 18/12/6 Formate
        {
            Debug.Log("Tour Formate: 18/12/6");
            if (InfoControl.GPE_lastHeatPos > 4)
            {
                currentLevel = 1;
            }
        }
        // Format 2 example: a heat position of 3 gives level 4; a position of 1 with sub-level 2
        // gives 2 + 3 = 5.
        if (InfoControl.GPE_formateID == 2)// 36/12/6 Formate
        {
            Debug.Log("Tour Formate: 36/12/6");
            if (InfoControl.GPE_lastHeatPos > 2)
            {
                currentLevel = 4;
            }
            else
            {
                currentLevel = InfoControl.GPE_SUB_LVL + 3;
            }
        }

        // Format 3 example: a heat position of 4 or more gives level 15; a position of 2 with
        // sub-level 1 gives 1 + 14 = 15.
        if (InfoControl.GPE_formateID == 3)// 216/108/36/6 Formate
        {
            Debug.Log("Tour Formate: 216/108/36/6");
            if (InfoControl.GPE_lastHeatPos > 3)
            {
                currentLevel = 15;
            }
            else
            {
                currentLevel = InfoControl.GPE_SUB_LVL + 14;
            }
        }

        // Format 4 example: a heat position above 4 gives level 10; a position of 3 with sub-level
        // 2 gives 2 + 9 = 11.
        if (InfoControl.GPE_formateID == 4)// 324/216/108/36/6 Formate
        {
            Debug.Log("Tour Formate:  324/216/108/36/6");
            if (InfoControl.GPE_lastHeatPos > 4)
            {
                currentLevel = 10;
            }
            else
            {
                currentLevel = InfoControl.GPE_SUB_LVL + 9;
            }
        }

        for (int i = 0; i < GPE_LevelNo.Count; i++)
        {
            Debug.Log("Room Level No: " + GPE_LevelNo[i] + " : " + currentLevel);

            if (GPE_LevelNo[i] == currentLevel)
            {
                // A for-loop variable is shared by all iterations, so the listeners below capture
                // this per-iteration copy; with i they would all read the final count and index
                // past the lists.
                int roomIndex = i;
                Debug.Log("Room_Name: " + GPE_Room_Name[roomIndex]);
                Debug.Log("Time: " + GPE_Time[roomIndex]);
                Debug.Log("1st: " + GPE_1st_Prize[roomIndex]);
                Debug.Log("2nd: " + GPE_2nd_Prize[roomIndex]);
                Debug.Log("3rd: " + GPE_3rd_Prize[roomIndex]);

                GameObject resultRow = Instantiate(listRoomCreateObj, roomsListPanel.transform);
                resultRow.SetActive(true);
                resultRow.transform.GetChild(0).GetComponent<Text>().text = GPE_Room_Name[roomIndex];

                // The server's date and time become "dateTtime:00", for example time "14:30" gives
                // "14:30:00". The parsed value has no kind, so ConvertTimeFromUtc treats it as UTC
                // and shifts it to the device's zone.
                DateTime start_Date = Convert.ToDateTime(GPE_Date[roomIndex] + "T" + GPE_Time[roomIndex] + ":00");
                TimeZoneInfo localZone = TimeZoneInfo.Local;
                start_Date = TimeZoneInfo.ConvertTimeFromUtc(start_Date, localZone);

                // Appending the TimeZoneInfo object adds its display name, so the row shows which
                // zone the time is in.
                resultRow.transform.GetChild(1).GetComponent<Text>().text = start_Date.ToString("HH:mm") + " | " + localZone;

                //Info Button
                resultRow.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() =>
                {
                    string gprizes = "1st Prize: " + GPE_1st_Prize[roomIndex] + "\n2nd Prize: " + GPE_2nd_Prize[roomIndex] + "\n3rd Prize: " + GPE_3rd_Prize[roomIndex];
                    GPE_RoomDescription_Txt.text = GPE_Room_Description[roomIndex] + "\n\n" + gprizes;
                });

                //Players Count
                resultRow.transform.GetChild(3).GetComponent<Text>().text = "6";

                //Join Button
                resultRow.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(() =>
                {
                    // Join listener: it checks that the room is still open, copies the room's
                    // prizes and id into InfoControl, and then opens the ticket-code dialog or the
                    // email dialog.
                    roomToJoin = GPE_Room_Name[roomIndex];
                    roomPassword = GPE_Code[roomIndex];
                    roomStartTime = GPE_Time[roomIndex];
                    roomStartDate = GPE_Date[roomIndex];

                    // The start time is read as UTC and compared with DateTime.UtcNow, with two
                    // minutes of grace. A room starting at 14:30 still opens a dialog until 14:32;
                    // after that the click returns without any message.
                    string dateTimeString = roomStartDate + "T" + roomStartTime + ":00";
                    double limitTiming = 2;
                    DateTime roomStartingTime = Convert.ToDateTime(dateTimeString);
                    roomStartingTime = roomStartingTime.AddMinutes(limitTiming);
                    TimeSpan remainingRoomTime = roomStartingTime.Subtract(DateTime.UtcNow);
                    Debug.Log(roomStartingTime + ", Room Remaining Time: " + remainingRoomTime + ", Time Now: " + DateTime.UtcNow);
                    if (remainingRoomTime.TotalSeconds < 0)
                    {
                        return;
                    }
                    else
                    {
                        Check_GPE_Panel.SetActive(false);

                        // Prize amounts and room id go into InfoControl here, so they are already
                        // set when the join completes.
                        InfoControl.GPE_1st_Prize = GPE_1st_Prize[roomIndex];
                        InfoControl.GPE_2nd_Prize = GPE_2nd_Prize[roomIndex];
                        InfoControl.GPE_3rd_Prize = GPE_3rd_Prize[roomIndex];

                        InfoControl.GPE_RoomID = GPE_Room_ID[roomIndex];

                        // This room's tickets string becomes the accepted code list that
                        // BtnAuthJoinRoom checks.
                        expectedPasswords = roomPassword;
                        // Sub-level 1 asks for a ticket code. Later sub-levels call CheckExpiry
                        // and ask for the email on the profile, and this path opens the email
                        // dialog without checking canJoinNext_GP_Level.
                        if (InfoControl.GPE_SUB_LVL == 1)
                        {
                            authDescription.text = "Please enter Ticket Code to join \nRoom Name : <color=lime>" + roomToJoin + "</Color>";
                            authError.text = "";
                            authPasswordField.text = "";
                            authPanel_password.SetActive(true);
                        }
                        else
                        {
                            InfoControl.CheckExpiry();
                            authDescription_email.text = "Please enter your EMAIL ID to join \nRoom Name : <color=lime>" + roomToJoin + "</Color>\n you can find your provided email under <b>Player Profile</b> in Main Menu";
                            authError_email.text = "";
                            authPasswordField_email.text = "";
                            authPanel_email.SetActive(true);
                        }
                    }

                });
            }
            else
            {
                Debug.Log("<color=yellow>Not Qualification</color>");
            }
        }
        // Hides the loading screen that checkRooms turned on, once all rows exist.
        GPE_MultiplayerController.self.loadingScreen.SetActive(false);
        roomsPanel.SetActive(true);
    }
    
    /// <summary>
    /// Returns the win percentage clamped to the range 0 to 100, and 0 when either count is zero or
    /// negative. Example: 3 wins in 12 games gives 3 / 12 * 100 = 25.
    /// </summary>
    float WinRate(float gamesWon, float totalGames)
    {
        float WR = 0f;
        if (gamesWon > 0 && totalGames > 0)
        {
            WR = gamesWon / (float)totalGames * 100f > 100f ? 100f : gamesWon / (float)totalGames * 100f > 0 ? gamesWon / (float)totalGames * 100f : 0f;
        }
        return WR;
    }
    /// <summary>
    /// Frame counter for LateUpdate: the colour boxes refresh when it passes maxDelay.
    /// </summary>
    private int updateDelay = 0;
    private int maxDelay = 60;
   
    /// <summary>
    /// Outside spectator mode, refreshes the free colour options every 61st frame, because the
    /// counter must exceed 60 before it resets to 0. Then, if there is a turn processor, it sends
    /// that player's colour, team logo and sponsor name to the track UI.
    /// </summary>
    void LateUpdate()
    {
        if (!isSpectatorMode)
        {
            updateDelay++;
            if (updateDelay > maxDelay)
            {
                maxDelay = 60;
                UpdateColorBox();
                updateDelay = 0;
            }

        }

        // With no turn processor, the track UI is not updated this frame.
        Player turnProcessor = GPE_MultiplayerController.self.GetTurnProcessor();

        if (turnProcessor != null)
        {
            int TC = 0;
            // A missing "color" key unboxes null and throws; the catch logs it and TC stays 0,
            // which ColorAt turns into blue.
            try
            {
                TC = (int)turnProcessor.CustomProperties["color"];
            }
            catch (Exception e)
            {
                Debug.Log("<color=red>" + e + "</color>");
            }


            // A missing team key leaves team at 0, which makes TeamLogoAt return the default logo.
            int team = 0;
            try
            {
                team = (int)turnProcessor.CustomProperties["team"];
            }
            catch (Exception e)
            {
                Debug.Log("<color=red>" + e + "</color>");
            }


            string speedLbl = GPE_MultiplayerController.self.TurnProcessor();
            Color TurnProcessorColor = ColorAt(TC);
            Sprite playerAvtrSprite = InfoControl.playerAvatar;
            // Avatar, total games and win rate come from the local player's stored values, while
            // colour, team and label come from the turn processor.
            float WR = WinRate(gamesWon, totalGames);

            Texture2D tx = TeamLogoAt(team);
            Sprite TeamLogoSprite = InfoControl.TextureToSpriteConversion(tx);

            // "ChaseRace" stays as the label if the sponsor lookup throws for this team id.
            string bottomTxt = "ChaseRace";
            try
            {
                bottomTxt = InfoControl.teamSponsors.GetSponsorWithID(team).name;
            }
            catch (Exception e)
            {
                Debug.Log("<color=red>" + e + "</color>");
            }
            trackUI_Src.UI_Update(speedLbl, TurnProcessorColor, playerAvtrSprite, totalGames, WR, TeamLogoSprite, bottomTxt);
        }
    }

    /// <summary>
    /// Team ids of 0 or less use the editor-assigned default logo; any other id takes the logo from
    /// the sponsor list.
    /// </summary>
    private Texture2D TeamLogoAt(int tID)
    {
        Texture2D logo = defaultTeam; // which we define in the editor
        if (tID > 0)
        {
            logo = InfoControl.teamSponsors.GetSponsorWithID(tID).logo;
        }
        return logo;
    }

    /// <summary>
    /// Maps colour indices 0 to 11 to display colours, and several indices share a colour, for
    /// example 0, 9 and 11 are all blue. Any index outside 0 to 11 returns white.
    /// </summary>
    private Color ColorAt(int ColorNo)
    {
        Color r = Color.white;
        switch (ColorNo)
        {
            case 0:
                r = Color.blue;
                break;
            case 1:
                r = Color.green;
                break;
            case 2:
                r = Color.gray;
                break;
            case 3:
                r = new Color(1, 0.5f, 0);// Orange
                break;
            case 4:
                r = Color.red;
                break;
            case 5:
                r = Color.white;
                break;
            case 6:
                r = Color.red;
                break;
            case 7:
                r = Color.black;
                break;
            case 8:
                r = Color.white;
                break;
            case 9:
                r = Color.blue;
                break;
            case 10:
                r = new Color(1, 0.5f, 0);// Orange
                break;
            case 11:
                r = Color.blue;
                break;
        }
        return r;
    }

    

    /// <summary>
    /// Sets the main menu to open on the shop, then leaves through LoadLevel.
    /// </summary>
    public void ShopBtn()
    {
        InfoControl.UI_Screen_Name = "shop";
        LoadLevel(0);
    }

    /// <summary>
    /// Leaves the event scene: stops the speech, disconnects from Photon, destroys the persistent
    /// "Track" object if present, and loads the scene with the given number.
    /// </summary>
    public void LoadLevel(int LevelNo)
	{
        Btn_Stop_InfoSpeech();
        PhotonNetwork.Disconnect();
		GameObject t = GameObject.Find ("Track");
		if (t != null)
        {
            Destroy (t);
		}
        LoadingScreenManager.LoadScene(LevelNo);
    }

	/// <summary>
	/// Opens the colour panel and at once hides colours that other players already use, so the
	/// first view is correct before the periodic refresh runs.
	/// </summary>
	void ShowColorPanel()
	{
		colorSelectionPanel.SetActive (true);
        UpdateColorBox();
	}

	/// <summary>
	/// Panel children 1 to 6 stand for colour indices 0 to 5. All six are shown again, then each
	/// colour held by another player is hidden; for example, another player with colour 3 hides
	/// child 4.
	/// </summary>
	void UpdateColorBox()
	{
            //enabling all color options 
            colorSelectionPanel.transform.GetChild(1).gameObject.SetActive(true);
            colorSelectionPanel.transform.GetChild(2).gameObject.SetActive(true);
            colorSelectionPanel.transform.GetChild(3).gameObject.SetActive(true);
            colorSelectionPanel.transform.GetChild(4).gameObject.SetActive(true);
            colorSelectionPanel.transform.GetChild(5).gameObject.SetActive(true);
            colorSelectionPanel.transform.GetChild(6).gameObject.SetActive(true);

        // reading all colors of the avaiable player in room
        foreach (Player pls in PhotonNetwork.PlayerListOthers)
        {
            // Players who have not chosen a colour yet lack the key and block nothing.
            if (!pls.CustomProperties.ContainsKey("color"))
            {
                continue;
            }
            int colorSelected = (int)pls.CustomProperties["color"];
             if (colorSelected >= 0)
            {
                try
                {
                    // A colour above 5 gives a child index past the last option, and GetChild
                    // throws; the catch logs it so the remaining players are still processed.
                    colorSelectionPanel.transform.GetChild(colorSelected + 1).gameObject.SetActive(false);
                }
                catch (Exception e)
                {
                    Debug.Log("Color: " + e.StackTrace);
                }
            }
        }
    }

    /// <summary>
    /// Buys a spectator ticket. On success it joins roomToJoin as a spectator and stores the new
    /// ticket count and balance; on failure it only hides the loading screen.
    /// </summary>
    public void BuySpectatorTicket()
    {
        spectatorTicketDialog.SetActive(false);
        GPE_MultiplayerController.self.loadingScreen.SetActive(true);

        InfoControl.webAPIServives.BuyTicket(12, 2, (string response) => {
            Debug.Log(response);
            JSONNode root = JSON.Parse(response);
            if (root["status"].Value == "success")
            {
                Debug.Log("BuySpectatorTicket: "+roomToJoin);
                GPE_MultiplayerController.self.JoinRoomByName(roomToJoin, true);
                availableTicketsSpectator = int.Parse(root["tickets"].Value);
                // InvariantCulture parses the balance with "." as the decimal point whatever the
                // device's locale is.
                float remainBalance = float.Parse(root["remaining_balance"].Value, System.Globalization.CultureInfo.InvariantCulture);
                InfoControl.ChaseCredits = remainBalance;
            }
            else
            {
                GPE_MultiplayerController.self.loadingScreen.SetActive(false);
            }

        }, (string response) => {
            Debug.Log(response);
            GPE_MultiplayerController.self.loadingScreen.SetActive(false);
        });
    }

    #region AllCallBackMethods
    #region PhotonCallBacks

    /// <summary>
    /// Empties the cached room list on entering a lobby; it is rebuilt from the room list updates
    /// that follow.
    /// </summary>
    public override void OnJoinedLobby()
    {
        roomInfos.Clear();
    }

    /// <summary>
    /// Room list updates can be partial, so each entry replaces any cached room of the same name,
    /// and entries flagged RemovedFromList only delete it. Example: an update holding just room B
    /// leaves room A cached and swaps in B's new data.
    /// </summary>
    public override void OnRoomListUpdate(List<RoomInfo> roomList) //called on each update
	{
        foreach (RoomInfo room in roomList)
        {
            roomInfos.RemoveAll(r => r.Name == room.Name);
            if (!room.RemovedFromList)
            {
                roomInfos.Add(room);
            }
        }
    }

	/// <summary>
	/// Clears the room cache because cached listings are not kept current while disconnected.
	/// </summary>
	public override void OnDisconnected(DisconnectCause cause) //in case we disconnect
    {
        Debug.Log("Disconnected: "+ cause);
        roomInfos.Clear();
    }

	public override void OnLeftLobby()//do on left lobby
    {
        Debug.Log("Left from lobby");
        roomInfos.Clear();
    }
    

    #endregion PhotonCallBacks

    #region Buttons

    /// <summary>
    /// Starts the tournament fetch and shows the tournament list. It then writes the local player's
    /// properties: type 2 with a ticket-count fetch for spectators, or type 1 with game stats for
    /// players, plus p_id for both, and sends them in one SetCustomProperties call at the end.
    /// </summary>
    public void InLobby() //do on enter lobby
	{
        checkTournaments();
        tournamentsPanel.SetActive (true);
		roomsPanel.SetActive (false);
        GPE_MultiplayerController.self.loadingScreen.SetActive(false);


        if (isSpectatorMode)
        {
            // Only the local property table is edited in these branches; nothing is sent to the
            // room until the SetCustomProperties call at the end of the method.
            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type"))
            {
                PhotonNetwork.LocalPlayer.CustomProperties["type"] = 2;
            }
            else
            {
                PhotonNetwork.LocalPlayer.CustomProperties.Add("type", 2);
            }

            GPE_MultiplayerController.self.loadingScreen.SetActive(true);
            // The spectator ticket count is loaded here, so the join rows can decide between
            // joining directly and offering to buy a ticket.
            InfoControl.webAPIServives.LoadAvailableTickets((string responseSuccess) => {
                Debug.Log("<color=teal>LoadAvailableTickets :</color>" + responseSuccess);
                JSONNode root = JSON.Parse(responseSuccess);
                if (root["status"].Value == "success")
                {
                    availableTicketsSpectator = int.Parse(root["tickets"].Value);
                }
                GPE_MultiplayerController.self.loadingScreen.SetActive(false);
            }, (string responseError) =>
            {
                Debug.Log(responseError);
                GPE_MultiplayerController.self.loadingScreen.SetActive(false);
            }, 12);
        }
        else
        {
            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type"))
            {
                PhotonNetwork.LocalPlayer.CustomProperties["type"] = 1;
            }
            else
            {
                PhotonNetwork.LocalPlayer.CustomProperties.Add("type", 1);
            }
            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("totalGames"))
            {
                PhotonNetwork.LocalPlayer.CustomProperties["totalGames"] = InfoControl.Games_Played;
            }
            else
            {
                PhotonNetwork.LocalPlayer.CustomProperties.Add("totalGames", InfoControl.Games_Played);
            }
            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("gamesWon"))
            {
                PhotonNetwork.LocalPlayer.CustomProperties["gamesWon"] = InfoControl.Games_Won;
            }
            else
            {
                PhotonNetwork.LocalPlayer.CustomProperties.Add("gamesWon", InfoControl.Games_Won);
            }
        }

        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("p_id"))
        {
            PhotonNetwork.LocalPlayer.CustomProperties["p_id"] = InfoControl.UserID;
        }
        else
        {
            PhotonNetwork.LocalPlayer.CustomProperties.Add("p_id", InfoControl.UserID);
        }
        PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);

    }



    /// <summary>
    /// Runs after a room is joined. It hides the lobby panels, registers the match on the server,
    /// checks the ticket code at sub-level 1 and then opens team selection for players.
    /// </summary>
    public void OnJoinRoom()
    {
        tournamentsPanel.SetActive(false);

        mainButtons.SetActive(false);

        if (!isSpectatorMode)
        {
            playersInHeat.SetActive(true);

            GameObject btnPlay = playersInHeat.transform.Find("btnPlay").gameObject;
            if (btnPlay != null)
            {
                btnPlay.SetActive(InfoControl.isTesting);
            }
        }

        // Create a game record in our server database for this match
        if (PhotonNetwork.IsMasterClient)
        {
            // Only the master client creates the server game record. It stores the returned id in
            // room property C7, which the other clients read in the else branch, and then adds
            // itself as player type 1 or spectator type 2.
            InfoControl.webAPIServives.CreateGame(PhotonNetwork.CurrentRoom.Name, 9, 3, 1, (string respSuccess) => {
                Debug.Log("<color=teal>CreateGame :</color>" + respSuccess);
                JSONNode roomRoot = JSON.Parse(respSuccess);
                if (roomRoot["status"].Value == "success")
                {
                    int gameID = int.Parse(roomRoot["game_id"].Value);

                    if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C7"))
                    {
                        PhotonNetwork.CurrentRoom.CustomProperties["C7"] = gameID;
                    }
                    else
                    {
                        PhotonNetwork.CurrentRoom.CustomProperties.Add("C7", gameID);
                    }

                    // Sends the whole room property table, including the new C7, to the other
                    // clients.
                    PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);

                    if (gameID > 0)
                    {
                        int playerType = isSpectatorMode ? 2 : 1;
                        InfoControl.webAPIServives.AddPlayerInGame(gameID, playerType, (string response) => {
                            Debug.Log("<color=teal>AddPlayerInGame :</color>" + response);
                        });
                    }
                    else
                    {
                        Debug.Log("<color=red>Not Game ID Set</color>");
                    }
                }
            });
        }
        else
        {
            // Other clients take the game id from C7. If the master has not written it yet, they
            // are not added to the game, and if the add call fails they leave the room.
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C7"))
            {
                int GameID = (int)PhotonNetwork.CurrentRoom.CustomProperties["C7"];
                Debug.Log("<color=Lime>Game ID: </color>"+GameID);

                if (GameID > 0)
                {
                    int playerType = isSpectatorMode ? 2 : 1;
                    InfoControl.webAPIServives.AddPlayerInGame(GameID, playerType, (string response) => {
                        JSONNode root = JSON.Parse(response);
                    }, (string errorResponse) => {
                        PhotonNetwork.LeaveRoom();
                    });
                }
            }
            else
            {
                Debug.Log("<color=red>Not Game ID Set</color>");
            }
        }

        // At sub-level 1 the typed code is checked again against the room's own C6 list. With C6
        // "A1,B2", typing "B2" passes, and a code missing from the list makes the player leave the
        // room.
        if (InfoControl.GPE_SUB_LVL == 1)
        {
            string requiredPass_from_Host = "";
            string enteredPass = authPasswordField.text.Trim();

            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C6"))
            {
                requiredPass_from_Host = PhotonNetwork.CurrentRoom.CustomProperties["C6"].ToString();
            }

            // With no C6 property the list holds one empty entry, so only an empty typed code
            // would match.
            List<string> Room_Pass = requiredPass_from_Host.Split(',').ToList();

            if (Room_Pass.Contains(enteredPass))
            {
                if (!isSpectatorMode)
                {
                    ShowTeamSelectionPanel();
                }
                TrackButtonsVisibility();
            }
            else
            {
                Debug.Log("Room Pass Not Mached");
                PhotonNetwork.LeaveRoom();
            }
        }
        else
        {
            // Later sub-levels skip the code check, since the email was already checked before
            // joining.
            if (!isSpectatorMode) ShowTeamSelectionPanel();
            TrackButtonsVisibility();
        }
    }

    /// <summary>
    /// Clears the active team rows, keeping the inactive template, then adds a clickable logo for
    /// each team that has a car map and a team_event of 1. Teams are listed only while
    /// InfoControl.DS_LVL is 22, and clicking one calls Btn_Team_Selection with that team's id.
    /// </summary>
    private void ShowTeamSelectionPanel()
    {
        Team_Selection_Panel.SetActive(true);

        foreach (Transform team in Team_Selection_Panel.transform.GetChild(0).GetChild(0))
        {
            if (team.gameObject.activeSelf)
            {
                Destroy(team.gameObject);
            }
        }

        foreach (Team team in InfoControl.teamSponsors.teams)
        {
            if (InfoControl.DS_LVL == 22 && team.carMap != null && team.team_event == 1)
            {
                GameObject currentTeam = Instantiate(SingleTeam, Team_Selection_Panel.transform.GetChild(0).GetChild(0));
                // The sprite covers the whole logo texture with its pivot at the bottom-left
                // corner.
                currentTeam.GetComponent<Image>().sprite = Sprite.Create(team.logo, new Rect(0, 0, team.logo.width, team.logo.height), new Vector2(0f, 0f));
                currentTeam.SetActive(true);
                int teamID = team.id;
                currentTeam.GetComponent<Button>().onClick.AddListener(() => Btn_Team_Selection(teamID));
            }
        }
    }

    /// <summary>
    /// This parameterless overload is not the Photon callback, which takes a List&lt;RoomInfo&gt;;
    /// it only rebuilds the join rows from the cached list.
    /// </summary>
    public void OnRoomListUpdate() //called at each update
    {
        UpdateRoomList();
    }

    /// <summary>
    /// Rebuilds the join rows from roomInfos. Rooms that already hold the local user are skipped,
    /// and so are full or unavailable rooms for players and rooms with no matching loaded event.
    /// Each remaining row gets Info and Join listeners.
    /// </summary>
    public void UpdateRoomList()
    {
        foreach (Transform t in roomsListPanel.transform)
        {
            if (t.gameObject.name == "roomJoin_Obj_new(Clone)")
            {
                Destroy(t.gameObject);
            }
        }

        if (roomInfos.Count > 0)//| line of joinable rooms
        {
            int createdRoomsCount = 0;
            foreach (RoomInfo room in roomInfos)
            {

                int playerCount = 0;
                // C8 is a comma-separated list of user ids; "4,9,15" counts as 3 players, and a
                // room whose list holds the local user's id is left out.
                if (room.CustomProperties.ContainsKey("C8"))
                {
                    List<string> players = new List<string>(room.CustomProperties["C8"].ToString().Split(','));
                    playerCount = players.Count;
                    Debug.Log("Update Room List: "+playerCount);
                    if (players.Contains(InfoControl.UserID.ToString()))
                    {
                        continue;
                    }
                }

                Debug.Log("<color=lime>Continue Updating Room List: </color>"+isSpectatorMode + ", Players In Room: "+playerCount);
                // && binds tighter than ||, so spectators see every room, while players see only
                // rooms below maxPlayersInRoom with C2 equal to 0. A room without C2 makes the
                // cast throw for players.
                if (isSpectatorMode || !isSpectatorMode && playerCount < GPE_MultiplayerController.self.maxPlayersInRoom && (int)room.CustomProperties["C2"] == 0)
                {
                    // The row shows the times and prizes of the event room of that name; a room of no loaded event is not listed.
                    int _Index = GPE_Room_Name.FindIndex(n => (n.EndsWith(buildNo) ? n : n + buildNo) == room.Name);
                    if (_Index < 0)
                    {
                        continue;
                    }
                    GameObject resultRow = Instantiate(listRoomJoinObj, listRoomJoinObj.transform.position, listRoomJoinObj.transform.rotation, roomsListPanel.transform);
                    resultRow.transform.GetChild(0).GetComponent<Text>().text = room.Name;
                    DateTime start_Date = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(GPE_Date[_Index] + "T" + GPE_Time[_Index] + ":00"), TimeZoneInfo.Local);
                    resultRow.transform.GetChild(1).GetComponent<Text>().text = start_Date.ToString("HH:mm") + " | " + TimeZoneInfo.Local;


                    //Info Button
                    resultRow.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() =>
                    {
                        string gprizes = "1st Prize: " + GPE_1st_Prize[_Index] + "\n2nd Prize: " + GPE_2nd_Prize[_Index] + "\n3rd Prize: " + GPE_3rd_Prize[_Index];
                        GPE_RoomDescription_Txt.text = GPE_Room_Description[_Index] + "\n\n" + gprizes;
                        Debug.Log("Index: " + _Index);
                    });
                    if (!isSpectatorMode) {
                        // Shows seats left: with a maxPlayersInRoom of 6 and four ids in C8 the
                        // row reads 2. Spectators see "∞" instead.
                        resultRow.transform.GetChild(3).GetComponent<Text>().text = (GPE_MultiplayerController.self.maxPlayersInRoom - playerCount).ToString();
                    }
                    else
                    {
                        resultRow.transform.GetChild(3).GetComponent<Text>().text = "∞";
                    }

                    // Name and C6 code are copied per row, so each Join listener keeps its own
                    // room's values.
                    string roomName_ = room.Name;
                    string roomPass_ = "";
                    if (room.CustomProperties.ContainsKey("C6"))
                    {
                        roomPass_ = room.CustomProperties["C6"].ToString();
                    }

                    // Join listener. Spectators join directly when allowed and holding a ticket,
                    // are offered a ticket when they have none, or start the waiting poll when not
                    // allowed yet. Players copy the event data and open the code or email dialog.
                    resultRow.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(() =>
                    {
                        roomToJoin = room.Name;
                        Debug.Log("Spectator Join Btn :" + room.Name);
                        if (isSpectatorMode)
                        {
                            if (InfoControl.IsSpectatorAllowed)
                            {
                                if (availableTicketsSpectator > 0)
                                {
                                    GPE_MultiplayerController.self.loadingScreen.SetActive(true);
                                    GPE_MultiplayerController.self.JoinRoomByName(room.Name, true);
                                }
                                else
                                {
                                    spectatorTicketDialog.SetActive(true);
                                }
                            }
                            else
                            {
                                // player_index starts at 0, so the first click starts a poll; the
                                // null check stops a second poll running beside the first.
                                if (player_index < 2 && spectatorWait == null)
                                {                                    
                                    spectatorWait = StartCoroutine(CheckSpectatorWait(room.Name));
                                }

                            }
                        }
                        else
                        {
                            // Copies this room's name, codes, time and prizes into the fields
                            // BtnAuthJoinRoom and the timer read after a successful check.
                            roomToJoin = roomName_;
                            expectedPasswords = roomPass_;
                            roomStartTime = GPE_Time[_Index];
                            roomStartDate = GPE_Date[_Index];
                            InfoControl.GPE_1st_Prize = GPE_1st_Prize[_Index];
                            InfoControl.GPE_2nd_Prize = GPE_2nd_Prize[_Index];
                            InfoControl.GPE_3rd_Prize = GPE_3rd_Prize[_Index];
                            InfoControl.GPE_RoomID = GPE_Room_ID[_Index];
                            if (InfoControl.GPE_SUB_LVL == 1)
                            {
                                authDescription.text = "Please enter Ticket Code to join \nRoom \"" + roomToJoin;
                                authError.text = "";
                                authPasswordField.text = "";
                                authPanel_password.SetActive(true);
                            }
                            else
                            {
                                InfoControl.CheckExpiry();
                                // Past sub-level 1, the email dialog opens only when CheckExpiry
                                // left canJoinNext_GP_Level set, and otherwise the click does
                                // nothing visible.
                                if (InfoControl.canJoinNext_GP_Level)
                                {
                                    authDescription_email.text = "Please enter your EMAIL ID to join \nRoom \"" + roomToJoin;
                                    authError_email.text = "";
                                    authPasswordField_email.text = "";
                                    authPanel_email.SetActive(true);
                                }
                            }
                        }

                    });
                    createdRoomsCount++;
                }
            }
        }
        // The track buttons are checked again after each rebuild, since master status and testing
        // mode decide whether they show.
        TrackButtonsVisibility();
    }

    /// <summary>
    /// Polls the spectator status once a second: each pass waits one second, calls the server and
    /// then starts the next pass. Once the client is in a room the handle is cleared and the chain
    /// stops, so a later click can start a new poll.
    /// </summary>
    IEnumerator CheckSpectatorWait(string sp_RoomName)
    {        
        yield return new WaitForSeconds(1);
        InfoControl.webAPIServives.SpectaotorUpdate_Call(InfoControl.UserToken, sp_RoomName, SpectatorUpdate_ResponseSuccess, SpectatorUpdate_ResponseFail);
        spectatorWait = PhotonNetwork.InRoom ? null : StartCoroutine(CheckSpectatorWait(sp_RoomName));
    }

    /// <summary>
    /// Handles a poll reply. An "error" status is only logged; otherwise it stores the room name,
    /// player count, permission and ticket flag, joins the room when spectating is allowed and a
    /// ticket is held, and shows the waiting text, or offers a ticket once when none remain.
    /// </summary>
    private void SpectatorUpdate_ResponseSuccess(string response)
    {
        JSONNode root = JSON.Parse(response);      
        if (root["status"].Value == "error")
        {
            Debug.Log("SpectatorUpdate_Call ERROR: " + response);
            return;
        }
        Debug.Log("SpectaotorUpdate_Call Success: " + response);
        room_name = root["room_name"].Value;
        // TryParse writes 0 when a field is missing or not a number, so a bad reply reads as no
        // players and no permission.
        int.TryParse(root["player_index_no"].Value, out player_index);
        int.TryParse(root["allow_spectator"].Value, out allow_spectator);
        int.TryParse(root["ticket"].Value, out isSpectatorTicket);
        if (availableTicketsSpectator > 0)
        {
            if (allow_spectator == 1)
            {
                InfoControl.IsSpectatorAllowed = true;
                // Joining only when connected and outside a room stops repeated polls from sending
                // a second join.
                if (PhotonNetwork.IsConnected && !PhotonNetwork.InRoom)
                {
                    GPE_MultiplayerController.self.JoinRoomByName(room_name, true);
                }
            }
            else
            {
                if (!isSpectatorMode)
                {
                    InfoControl.IsSpectatorAllowed = false;
                }
            }
            SpectatorRoomWait_Panel.SetActive(true);
            // Waiting text: the player count, a caption, and the room name on its own line.
            string show = player_index + "\nPlayers Joined the ROOM: \n" + room_name;
            SpectatorRoomWait_Panel.transform.GetChild(0).GetComponent<Text>().text = (show);
        }
        else
        {
            if (hasShowBuyTicket == 0)
            {
                spectatorTicketDialog.SetActive(true);
                hasShowBuyTicket = 1;
            }
        }
    }

    /// <summary>
    /// Leaves the room, disconnects and loads scene 0, hiding the loading screen first so it does
    /// not stay over the scene change.
    /// </summary>
    public void Spectator_Ticket_Save()
    {
        Debug.Log("Spectator Ticket Save");
        GPE_MultiplayerController.self.loadingScreen.SetActive(false);
        PhotonNetwork.LeaveRoom();
        PhotonNetwork.Disconnect();
        LoadingScreenManager.LoadScene(0);
    }

    private void SpectatorUpdate_ResponseFail(string response)
    {
        Debug.Log("SpectatorUpdate_Call Fail: " + response);
    }

    /// <summary>
    /// The track choice buttons show only for the master client while in testing mode, and are
    /// hidden in all other cases.
    /// </summary>
    public void TrackButtonsVisibility()
    {
        trackBtns.SetActive(false);
        if (InfoControl.isTesting && PhotonNetwork.LocalPlayer.IsMasterClient)
        {
            trackBtns.SetActive(true);
        }               
    }

    /// <summary>
    /// Non-master clients copy the master's track choice from C4: an id of 0 or more shows that
    /// track sprite, and -1 shows the build-track sprite. The master is skipped because its own Btn
    /// handlers already set the image.
    /// </summary>
    void UpdateTrackImage()
    {
        if (PhotonNetwork.InRoom)
        {
            if (!PhotonNetwork.LocalPlayer.IsMasterClient)
            {
                if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C4"))
                {
                    int trackID = (int)PhotonNetwork.CurrentRoom.CustomProperties["C4"];

                    if (trackID >= 0)
                    {
                        trackImgArea.sprite = spriteTrack[trackID];
                    }
                    else
                    {
                        trackImgArea.sprite = spriteBuildTrack;
                        
                    }


                }
            }
        }
    }

   
    /// <summary>
    /// Any room property change redraws the track image, so a C4 change made by the master reaches
    /// the other clients.
    /// </summary>
    public override void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        UpdateTrackImage();
    }

    /// <summary>
    /// Sets L9_Interface.isSpectatorMode, not this class's flag, turns on the spectator chat and
    /// loads scene 16.
    /// </summary>
    public void BtnSpectate()
    {
        Btn_Stop_InfoSpeech();
        trackUI_Src.spectatorChat.SetActive(true);
        L9_Interface.isSpectatorMode = true;
        LoadingScreenManager.LoadScene(16);
    }

    /// <summary>
    /// Enters the player event flow with spectating off and a private game. When Photon is ready it
    /// shows the tournament UI, rebuilds the join rows and sets type 1; otherwise it starts a new
    /// multiplayer session.
    /// </summary>
    public void BtnRooms()//room button
    {
        Btn_Stop_InfoSpeech();
        isSpectatorMode = false;
        GPE_MultiplayerController.self.isPrivateGame = true;
        trackUI_Src.spectatorChat.SetActive(false);
        mainButtons.SetActive(false);
        if (PhotonNetwork.IsConnectedAndReady)
        {
            tournamentsPanel.SetActive(true);
            GPE_Check_Btn.SetActive(true);
            playersInHeat.SetActive(true);

            UpdateRoomList();

            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type"))
            {
                PhotonNetwork.LocalPlayer.CustomProperties["type"] = 1;
            }
            else
            {
                PhotonNetwork.LocalPlayer.CustomProperties.Add("type", 1);
            }
            PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
        }
        else//not connected to Photon, try to reconnect
        {

            GPE_MultiplayerController.self.StartMultiplayerSession();
        }
        // Runs on both branches, so playersInHeat ends up hidden even after the connected branch
        // turned it on.
        playersInHeat.SetActive(false);
    }

    /// <summary>
    /// The loading screen stays on until a later callback hides it.
    /// </summary>
    public void BtnLeaveRoom()
    {
        GPE_MultiplayerController.self.loadingScreen.SetActive(true);
        PhotonNetwork.LeaveRoom();
    }
    
    /// <summary>
    /// Leaves spectator mode and goes back to the main buttons with every event panel hidden.
    /// </summary>
    public void BtnBack()
    {
        isSpectatorMode = false;
        tournamentsPanel.SetActive(false);
        roomsPanel.SetActive(false);
        GPE_Check_Btn.SetActive(false);
        playersInHeat.SetActive(false);
        mainButtons.SetActive(true);
    }

    /// <summary>
    /// Uses the typed room name and trimmed password and calls the JoinRoomByName overload that
    /// takes a password string.
    /// </summary>
    public void BtnCreateRoom()
    {
        roomToJoin = roomNameField.text;
        roomPassword = roomPasswordField.text.Trim();
        GPE_MultiplayerController.self.loadingScreen.SetActive(true);
        GPE_MultiplayerController.self.JoinRoomByName(roomToJoin, roomPassword);
    }

    /// <summary>
    /// Team comes before colour: the chosen team is stored, and the colour panel opens with taken
    /// colours already hidden.
    /// </summary>
    public void Btn_Team_Selection(int TeamNo)
    {
        InfoControl.Team_No = TeamNo;
        Team_Selection_Panel.SetActive(false);
        ShowColorPanel();
    }

    /// <summary>
    /// Stores the colour index and its display colour, closes the panel and publishes both colour
    /// and team as player properties. Other clients read these in UpdateColorBox and LateUpdate.
    /// Index 2 gives black here, while ColorAt maps 2 to gray; an index outside 0 to 11 leaves
    /// My_Color unchanged.
    /// </summary>
    public void BtnColorSelection(int ColorNo)
    {
        InfoControl.Color_No = ColorNo;
        switch (ColorNo)
        {
            case 0:
                InfoControl.My_Color = Color.blue;
                break;
            case 1:
                InfoControl.My_Color = Color.green;
                break;
            case 2:
                InfoControl.My_Color = Color.black;
                break;
            case 3:
                InfoControl.My_Color = new Color(1, 0.5f, 0);// Orange
                break;
            case 4:
                InfoControl.My_Color = Color.red;
                break;
            case 5:
                InfoControl.My_Color = Color.white;
                break;
            case 6:
                InfoControl.My_Color = Color.red;
                break;
            case 7:
                InfoControl.My_Color = Color.black;
                break;
            case 8:
                InfoControl.My_Color = Color.white;
                break;
            case 9:
                InfoControl.My_Color = Color.blue;
                break;
            case 10:
                InfoControl.My_Color = new Color(1, 0.5f, 0);// Orange
                break;
            case 11:
                InfoControl.My_Color = Color.blue;
                break;
        }
        colorSelectionPanel.SetActive(false);

        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("color"))
        {
            PhotonNetwork.LocalPlayer.CustomProperties["color"] = InfoControl.Color_No;
        }
        else
        {
            PhotonNetwork.LocalPlayer.CustomProperties.Add("color", InfoControl.Color_No);
        }

        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("team"))
        {
            PhotonNetwork.LocalPlayer.CustomProperties["team"] = InfoControl.Team_No;
        }
        else
        {
            PhotonNetwork.LocalPlayer.CustomProperties.Add("team", InfoControl.Team_No);
        }

        PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
    }

    /// <summary>
    /// Writes -1 to C4 as the build-your-own-track choice, which UpdateTrackImage on other clients
    /// shows as spriteBuildTrack.
    /// </summary>
    public void BtnSelectTrackBuilding()
    {
        trackImgArea.sprite = spriteBuildTrack;
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C4"))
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
    /// Shows the chosen track locally and publishes its id in C4, so it must be a valid spriteTrack
    /// index on every client.
    /// </summary>
    public void BtnSelectTrack(int trackID)
    {
        trackImgArea.sprite = spriteTrack[trackID];

        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C4"))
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
    /// Checks the join dialog's input. At sub-level 1 the typed code must equal one entry of
    /// expectedPasswords; later sub-levels need the profile email exactly, after trimming. On
    /// success it hides the dialogs, starts the room timer and joins roomToJoin with the saved code
    /// list.
    /// </summary>
    public void BtnAuthJoinRoom()
    {
        Debug.Log("BtnAuthJoinRoom");
        authError.text = "";
        authenticated = false;

        if (InfoControl.GPE_SUB_LVL == 1)
        {
            List<string> Room_Pass = expectedPasswords.Split(',').ToList();

            foreach (string item in Room_Pass)
            {
                if (item == authPasswordField.text.Trim())
                {
                    authenticated = true;
                    // The whole accepted list, not only the typed code, is saved under
                    // gpe_room_pass and later passed to JoinRoomByName.
                    PlayerPrefs.SetString("gpe_room_pass", expectedPasswords);
                }
            }

            if (!authenticated)
            {
                authError.text = "Invalid password!";
                return;
            }
        }
        else
        {
            // The comparison is exact after trimming, so a difference only in letter case fails.
            if (authPasswordField_email.text.Trim() == InfoControl.UserEmail)
            {
                authenticated = true;
            }

            if (!authenticated)
            {
                authError_email.text = "Invalid Email ID!";
                return;
            }
        }

        // On the email path nothing is saved here, so this reads whatever an earlier ticket-code
        // join stored, or PlayerPrefs' default when none was saved.
        string roomPass = PlayerPrefs.GetString("gpe_room_pass");
        if (roomPass != null)
        {
            authPanel_password.SetActive(false);
            authPanel_email.SetActive(false);
            tournamentsPanel.SetActive(false);
            roomsPanel.SetActive(false);

            GPE_Check_Btn.SetActive(false);
            mainButtons.SetActive(false);

            GPE_TimmerPanel.SetActive(true);
            // ParentScr is set before Init, so the timer already has this script when it starts
            // counting down to roomStartDate and roomStartTime.
            GPE_TimmerPanel.GetComponent<GPE_Timmer>().ParentScr = this;
            GPE_TimmerPanel.GetComponent<GPE_Timmer>().Init(roomStartDate, roomStartTime);

            GPE_MultiplayerController.self.gpeTimmer = GPE_TimmerPanel.GetComponent<GPE_Timmer>();

            GPE_MultiplayerController.self.loadingScreen.SetActive(true);
            GPE_MultiplayerController.self.JoinRoomByName(roomToJoin, roomPass);
        }
    }


    #endregion
    #endregion
    #region DataMembers
    /// <summary>
    /// Cached Photon room listings, kept current by the lobby callbacks and read only by
    /// UpdateRoomList.
    /// </summary>
    List<RoomInfo> roomInfos = new List<RoomInfo>();
    #endregion
}
#endregion
