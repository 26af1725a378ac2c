/*
 * Runs the local client's side of a Photon-networked, turn-based race with a time trial phase
 * followed by the race itself. The local player's moves, laps, turn passing and leaving are sent
 * to the other clients as RPCs. Laps, leaving and finishing are also applied locally through the
 * multiplayerPRCs component, because those RPCs target only the others. Per-player values such as
 * place, lap, move count and result are written to Photon player custom properties for other
 * clients to read. Shared collections (playerIDs, playerLaps, reachOrder, outOfRace,
 * disconnectedPlayers) feed position tracking during the race and the result tables at the end.
 * Update drives the turn countdown and the inactivity timeout once SendStartRaceSignal ends the
 * time trial.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using System.Linq;
using UnityEngine.Networking;
using static Communication;
using System;

public class TR_MultiplayerGameplay : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Set in Start to the running instance, so other code can reach it statically.
    /// </summary>
    public static TR_MultiplayerGameplay self;
    public static bool isReady = false;
    // ROOM PARAMS
    public PhotonView photonView;
    /// <summary>
    /// Used to apply the local player's own events here, since the matching RPCs are sent with
    /// RpcTarget.Others and do not reach this client.
    /// </summary>
    public TR_MultiplayerGameplayRPCs multiplayerPRCs;
    //Gameplay Session Properties
    public List<int> playerIDs = new List<int>();
    /// <summary>
    /// Actors no longer waiting for turns. OnPlayerLeftRoom appends leavers, and Update stops
    /// counting inactivity once the local actor is here.
    /// </summary>
    public List<int> reachOrder = new List<int>();
    /// <summary>
    /// Per actor, one LapInfo per lap, with the first entry made by StartRaceAt. Results count only
    /// entries whose endTime is nonzero.
    /// </summary>
    public Dictionary<int, List<LapInfo>> playerLaps = new Dictionary<int, List<LapInfo>>();
    /// <summary>
    /// Actor number mapped to the reason shown in the results in place of a time, for example
    /// "Disconnected".
    /// </summary>
    public Dictionary<int, string> outOfRace = new Dictionary<int, string>();
    /// <summary>
    /// Actors that have taken the current turn. OnPlayerLeftRoom compares its size with the pending
    /// count and clears it to start a new round.
    /// </summary>
    public List<int> playersProcessedTurn = new List<int>();
    /// <summary>
    /// Name, database id and move count copied when a player leaves, so result rows can still show
    /// them after Photon no longer lists that Player.
    /// </summary>
    public Dictionary<int, OfflinePlayerInfo> disconnectedPlayers = new Dictionary<int, OfflinePlayerInfo>();
    /// <summary>
    /// Time trial time per actor. Only one entry is allowed per actor, because SendTimetrialTime
    /// uses Dictionary.Add.
    /// </summary>
    public Dictionary<int, float> timeTrialTimes = new Dictionary<int, float>();
    public int myIndex;
    /// <summary>
    /// Length of one turn; timer is reset to this value whenever a new turn starts.
    /// </summary>
    public float maxTime = 2.4f; // seconds
    /// <summary>
    /// Seconds without a move before the local player is put out of the race. It is set to 0 after
    /// that happens, which Update and OnDisconnected read as the end of gameplay.
    /// </summary>
    private float maxAllowedInactiveTime = 30f; // seconds
    // Print PING
    [Header("PING")]public Text Ping_Txt; // PING
    /// <summary>
    /// Lobby rooms kept current by OnRoomListUpdate; cleared on disconnect and on leaving the
    /// lobby.
    /// </summary>
    private List<RoomInfo> roomInfos = new List<RoomInfo>();
    /// <summary>
    /// While true, Update skips both the turn timer and the inactivity check. SendStartRaceSignal
    /// sets it to false.
    /// </summary>
    public bool IsTimetrial { get; set; }
    public bool IsMyTurn;
    /// <summary>
    /// Seconds left in the local turn, counted down in Update while the car is still.
    /// </summary>
    public float timer;
    public Text testText;
    /// <summary>
    /// Reset to 0 by SendMyMove and grown in Update.
    /// </summary>
    float inactiveTime = 0;
    /// <summary>
    /// Local race progress, computed as completed laps times the tiles per lap plus the current
    /// tile. CalculatePosition compares it with each opponent's NodeNum.
    /// </summary>
    public int NodeNum;
    /// <summary>
    /// 0 until a place is computed; CalculatePosition mirrors it to the "pos" property.
    /// </summary>
    public int MyPositionInRace { get; set; }
    /// <summary>
    /// Database id of the first-place finisher, filled by ResultTexts from the "p_id" property or
    /// from the disconnect cache.
    /// </summary>
    public int winnerID = 0;
    // UI TOP BAR
    [Header("Top Bar")]
    public Text txtMyPosition;
    /// <summary>
    /// The three lap texts below show the current leader's lap times and are hidden when that lap
    /// has no entry.
    /// </summary>
    public Text txtPositionSuffix;
    public Text txtLeadingPlayer;
    public Text lap1Time;
    public Text lap2Time;
    public Text lap3Time;
    // END OF PANEL
    [Header("End Of Screen Stats")]
    public GameObject EndStatsPanel;
    public GameObject Player_BG_Panel;
    public GameObject Stats_BG_Panel;
    public Text PlayerPositionText;
    public Text RewardText;
    /// <summary>
    /// Result rows, where index n holds place n+1. Each row's children 0 to 3 hold name, place,
    /// time and moves.
    /// </summary>
    public GameObject[] PlayersInfo;
    [Header("End Of Screen My Stats")]
    public Text My_State_Position_Text;
    /// <summary>
    /// One child per row, each with three Text children: label, time and moves.
    /// </summary>
    public Transform myStateLapInfo;
    public Text myStateNumCrashes;
    public Text myStateNumStratparts;
    public Text myStateRaceIncome;
    public Text myStateTotalBalance;
    // MONO
    void Start()
    {
        self = this;
        // On the master this builds and broadcasts the player order before anything else reads
        // playerIDs.
        UpdatePlayerListWithMaster();
        // Invoked by method name, so renaming UpdatingPING silently stops the ping display.
        InvokeRepeating("UpdatingPING", 5f, 5f);
        IsMyTurn = true;
        IsTimetrial = true;
        timer = maxTime;
        MyPositionInRace = 0;
        playerLaps.Clear();
        if (PhotonNetwork.LocalPlayer.IsMasterClient)
        {
            var props = PhotonNetwork.CurrentRoom.CustomProperties;
            // The master sets room property C3 to 1 here; SendTimetrialTime later sets it to 2.
            props["C3"] = 1;
            PhotonNetwork.CurrentRoom.SetCustomProperties(props);
        }
        // int.MaxValue stands for "no ranked place", the same value ResultTexts writes for a
        // player who is out of the race.
        SetPlayerParam("tt_pos", int.MaxValue);
        SetPlayerParam("tt_time", "");
        SetPlayerParam("r_pos", int.MaxValue);
        SetPlayerParam("r_time", "");
    }
    public void UpdateLapText()
    {
    }
    /// <summary>
    /// Counts the local place from progress: it starts at last place and moves up one for each
    /// opponent with a strictly smaller NodeNum. For example, with 4 players, local NodeNum 25 and
    /// opponents at 20, 30 and 18, the place is 4 - 2 = 2. The leader is the opponent with the
    /// lowest published "pos", replaced by the local player when its own place is lower. Then the
    /// leader's lap times are shown and the local place is published if it changed.
    /// </summary>
    public void CalculatePosition()
    {
        if (!PhotonNetwork.IsConnected)
        {
            Debug.Log("Disconnected!");
            return;
        }
        // Starts at last place, the number of racers in playerIDs.
        int position = playerIDs.Count;
        
        Player leadingPlayer = null;
        foreach (Player p in PhotonNetwork.PlayerListOthers)
        {
            // Only players that have an opponent object count; others affect neither the place nor
            // the leader.
            if(TR_InitialSettingsForLevel.self.opponents.ContainsKey(p.ActorNumber))
            {
                if (leadingPlayer==null)
                {
                    leadingPlayer = p;
                }
                else
                {
                    // A missing "pos" reads as 7, which is above any place in a room capped at six
                    // players by JoinRoom.
                    var playerPos = TR_MultiplayerGameplay.GetPlayerParamInt(p, "pos", 7);
                    var oldPos = TR_MultiplayerGameplay.GetPlayerParamInt(leadingPlayer, "pos", 7);
                    if (playerPos < oldPos)
                    {
                        leadingPlayer = p;
                    }
                }
                // The comparison is strict, so an opponent at exactly the same progress keeps the
                // local player behind it.
                if (NodeNum > TR_InitialSettingsForLevel.self.opponents[p.ActorNumber].GetComponent<TR_MultiplayerOpponent>().NodeNum)
                {
                    position -= 1;
                }
            }
        }
        if (leadingPlayer == null)
        {
            leadingPlayer = PhotonNetwork.LocalPlayer;
        }
        else
        {
            int leadingPos = GetPlayerParamInt(leadingPlayer, "pos", 7);
            // The leader's "pos" is that player's own last published value, so it can lag behind
            // its current progress.
            if (position < leadingPos)
                leadingPlayer = PhotonNetwork.LocalPlayer;
        }
        txtMyPosition.text = position.ToString();
        // A place of 0 is shown with no suffix.
        if (position == 1)
            txtPositionSuffix.text = "st";
        else if (position == 2)
            txtPositionSuffix.text = "nd";
        else if (position == 3)
            txtPositionSuffix.text = "rd";
        else if (position == 0)
            txtPositionSuffix.text = "";
        else
            txtPositionSuffix.text = "th";
        // Errors while filling the leader's texts are logged, and the place update below still
        // runs.
        try
        {
            txtLeadingPlayer.text = leadingPlayer.NickName;
            if (playerLaps.ContainsKey(leadingPlayer.ActorNumber))
            {
                // lp advances for skipped laps as well, so lap slot n always matches list entry n.
                int lp = 0;
                foreach (LapInfo info in playerLaps[leadingPlayer.ActorNumber])
                {
                    float t = info.LapTime;
                    // A lap with a time of zero or less is not yet timed; its slot is left as it
                    // was.
                    if (t <= 0)
                    {
                        lp++;
                        continue;
                    }
                    // Example: t = 75.432 gives sec 15, min 1 and the fraction 432, shown as
                    // "Time: 01:15:432".
                    float sec = Mathf.Floor(t % 60);
                    float min = Mathf.Floor(t / 60);
                    t = Mathf.Floor((t % 1) * 1000);

                    string recordStr = "Time: " + min.ToString("00") + ":" + sec.ToString("00") + ":" + t.ToString("000");
                    if (lp == 0)
                    {
                        lap1Time.text = recordStr;
                        lap1Time.gameObject.SetActive(true);
                    }
                    else if (lp == 1)
                    {
                        lap2Time.text = recordStr;
                        lap2Time.gameObject.SetActive(true);
                    }
                    else if (lp == 2)
                    {
                        lap3Time.text = recordStr;
                        lap3Time.gameObject.SetActive(true);
                    }
                    lp++;
                }
                // Hides the slots for laps the leader has no entry for yet.
                for (int i = lp; i < 3; i++)
                {
                    if (i == 0)
                    {
                        lap1Time.gameObject.SetActive(false);
                    }
                    else if (i == 1)
                    {
                        lap2Time.gameObject.SetActive(false);
                    }
                    else if (i == 2)
                    {
                        lap3Time.gameObject.SetActive(false);
                    }
                }
            }
        }
        catch (Exception)
        {
            Debug.Log("No leading player found!");
        }
        // The property is sent only when the place changes, not on every call.
        if (position != MyPositionInRace)
        {
            MyPositionInRace = position;
            var props = PhotonNetwork.LocalPlayer.CustomProperties;
            if (props.ContainsKey("pos"))
                props["pos"] = MyPositionInRace;
            else
                props.Add("pos", MyPositionInRace);
            PhotonNetwork.LocalPlayer.SetCustomProperties(props);
        }
    }
    /// <summary>
    /// Builds two column strings: [0] holds the place numbers and [1] holds "name ( time seconds)".
    /// A player qualifies with exactly maxLaps-1 laps that have a nonzero endTime, and qualifiers
    /// are ranked by their summed lap time, lowest first. For example, with maxLaps 4, laps of
    /// 30.5, 29 and 31 give 90.50. Out-of-race players follow with a dash for their place. Side
    /// effects: it writes the local r_pos and r_time properties, MyPositionInRace and winnerID, and
    /// fills the result rows.
    /// </summary>
    public string[] ResultTexts()
    {
        string[] res = new string[2] { "", "" };
        Dictionary<int, float> playerRecords = new Dictionary<int, float>();
        foreach (KeyValuePair<int, List<LapInfo>> kp in playerLaps)
        {
            if(kp.Value.Count >= InfoControl.maxLaps-1)
            {
                int lapsDone = 0;
                float recordTotalForPlayer = 0;
                foreach (LapInfo li in kp.Value)
                {
                    if (li.endTime != 0)
                    {
                        recordTotalForPlayer += li.LapTime;
                        lapsDone++;
                    }
                }
                if (lapsDone == InfoControl.maxLaps - 1)
                {
                    playerRecords.Add(kp.Key, recordTotalForPlayer);
                }
            }
        }
        // Sorted ascending, so the smallest total becomes place 1.
        playerRecords = playerRecords.OrderBy(x => x.Value).ToDictionary(p => p.Key, p => p.Value);
        string pepNames = "";
        string result = "";
        int playerPos = 1;
        int moves = 0;
        foreach (KeyValuePair<int, float> kp in playerRecords)
        {
            // The disconnect cache is checked first. If the player is also absent from the live
            // list, PlayerWithID returns null, the NickName access throws, the error is logged and
            // the name stays empty.
            string playerName = DisconnectedPlayerWithID(kp.Key);
            try
            {
                if (playerName == "")
                {
                    playerName = PlayerWithID(kp.Key).NickName;
                }
            }
            catch (Exception z)
            {
                Debug.Log(z.StackTrace);
            }
            // Only the local player's own row writes its result properties and place.
            if (kp.Key == PhotonNetwork.LocalPlayer.ActorNumber)
            {
                SetPlayerParam("r_pos", playerPos);
                SetPlayerParam("r_time", kp.Value.ToString("F2")+ " seconds)");
                MyPositionInRace = playerPos;
                moves = InfoControl.gameStats.TotalMoves();
                
            }
            else
            {
                try
                {
                    // A player who left uses the move count captured on leaving; a player still
                    // present uses the "total_moves" property it published.
                    if (disconnectedPlayers.ContainsKey(kp.Key))
                    {
                        moves = disconnectedPlayers[kp.Key].Moves;
                    }
                    else
                    {
                        int.TryParse(PlayerWithID(kp.Key).CustomProperties["total_moves"].ToString(), out moves);
                    }
                }
                catch(Exception x)
                {
                    Debug.Log("Error Disconnected!: " + x.StackTrace);
                }
            }
            try
            {
                // Place 1 also fixes winnerID.
                if (playerPos == 1)
                {
                    if (disconnectedPlayers.ContainsKey(kp.Key))
                    {
                        winnerID = disconnectedPlayers[kp.Key].DB_ID;
                    }
                    else
                    {
                        int.TryParse(PlayerWithID(kp.Key).CustomProperties["p_id"].ToString(), out winnerID);
                    }
                }
            }
            catch (Exception p)
            {
                Debug.Log("Pos setting: " + p.StackTrace);
            }
            // Place doubles as the row number, so the fastest finisher fills PlayersInfo[0].
            UpdatePlayersInfo(playerPos, playerName, playerPos, kp.Value.ToString("F2"), moves);

            pepNames += playerPos + "\n";
            result = result + playerName + " ( " + kp.Value.ToString("F2") + " seconds)" + "\n";
            playerPos++; 
        }
        // Out-of-race entries are listed after the finishers, with the reason in place of a time.
        foreach (KeyValuePair<int, string> kp in outOfRace)
        {
            string playerName = DisconnectedPlayerWithID(kp.Key);
            if (playerName == "")
            {
                playerName = PlayerWithID(kp.Key).NickName;
            }
            // A local player out of the race gets no ranked place, and its reason is stored as its
            // result time.
            if (kp.Key == PhotonNetwork.LocalPlayer.ActorNumber)
            {
                SetPlayerParam("r_pos", int.MaxValue);
                SetPlayerParam("r_time", kp.Value);
            }
            pepNames += " - \n";
            result = result + playerName + "(" + kp.Value + ")" + "\n";
        }
        res[0] = pepNames;
        res[1] = result;
        return res;
    }
    /// <summary>
    /// Uses the same qualification and ordering as ResultTexts but has no side effects, returning
    /// actor numbers fastest first.
    /// </summary>
    public List<int> RaceWinners()
    {
        List<int> winners = new List<int>();
        Dictionary<int, float> playerRecords = new Dictionary<int, float>();
        foreach (KeyValuePair<int, List<LapInfo>> kp in playerLaps)
        {
            if (kp.Value.Count >= InfoControl.maxLaps - 1)
            {
                int lapsDone = 0;
                float recordTotalForPlayer = 0;
                foreach (LapInfo li in kp.Value)
                {
                    if (li.endTime != 0)
                    {
                        recordTotalForPlayer += li.LapTime;
                        lapsDone++;
                    }
                }
                if (lapsDone == InfoControl.maxLaps - 1)
                {
                    playerRecords.Add(kp.Key, recordTotalForPlayer);
                }
            }
        }
        playerRecords = playerRecords.OrderBy(x => x.Value).ToDictionary(p => p.Key, p => p.Value);
        int playerPos = 1;
        foreach (KeyValuePair<int, float> kp in playerRecords)
        {
            winners.Add(kp.Key);
            playerPos++;
        }
        return winners;
    }
    /// <summary>
    /// Looks in the live player list first, then the disconnect cache, and returns "" if the actor
    /// is in neither.
    /// </summary>
    public string GetPlayerName(int id)
    {
        Player p = PlayerWithID(id);
        if(p != null)
        {
            return p.NickName;
        }
        return DisconnectedPlayerWithID(id);
    }
    /// <summary>
    /// Opens or closes the result panel, always on the player list side.
    /// </summary>
    public void PlayerStatsPanel_Btn(bool show)
    {
        EndStatsPanel.SetActive( show );
        Player_BG_Panel.SetActive(true );
        Stats_BG_Panel.SetActive(false );
    }
    /// <summary>
    /// Showing fills the local summary. Row 0 is labelled TT and shows the time trial time; row i
    /// shows lap entry i-1 as endTime minus startTime. This needs the local actor in both
    /// playerLaps and timeTrialTimes, and as many children under myStateLapInfo as there are lap
    /// entries.
    /// </summary>
    public void MyStats_Btn(bool show)
    {
        if (show)
        {
            EndStatsPanel.SetActive( show );
            Stats_BG_Panel.SetActive( show );
            Player_BG_Panel.SetActive (false );
            My_State_Position_Text.text = "#" +MyPositionInRace.ToString();
            myStateNumCrashes.text = InfoControl.webAPIServives.prevStats.GetTotalCrashes().ToString();
            myStateNumStratparts.text = InfoControl.webAPIServives.prevStats.GetTotalStratpartsUsed().ToString();
            myStateTotalBalance.text = "Total Balance: " + InfoControl.ChaseCredits.ToString();
            myStateRaceIncome.text = "This Race: " + TR_Rewards.GetReward(MyPositionInRace).ToString();
            for (int i = 0; i < playerLaps[PhotonNetwork.LocalPlayer.ActorNumber].Count; i++)
            {
                myStateLapInfo.GetChild(i).gameObject.SetActive( true );
                string lapStr = i == 0 ? "TT" : i.ToString();
                myStateLapInfo.GetChild(i).GetChild(0).GetComponent<Text>().text = lapStr;
                float lapTime = 0;
                if (i != 0)
                {
                    LapInfo li = (playerLaps[PhotonNetwork.LocalPlayer.ActorNumber][i - 1]);
                    lapTime = li.endTime - li.startTime;
                    // An unfinished lap has an endTime of 0, which makes the difference negative;
                    // it is shown as 0.
                    if (lapTime < 0)
                        lapTime = 0;
                    myStateLapInfo.GetChild(i).GetChild(1).GetComponent<Text>().text = lapTime.ToString();
                }
                else
                {
                    myStateLapInfo.GetChild(i).GetChild(1).GetComponent<Text>().text = timeTrialTimes[PhotonNetwork.LocalPlayer.ActorNumber].ToString("F2");
                }
                // Moves are looked up by row index, so row 0 asks for index 0.
                myStateLapInfo.GetChild(i).GetChild(2).GetComponent<Text>().text = InfoControl.webAPIServives.prevStats.GetMovesPerLap(i).ToString();
            }
        }
        else
        {
            Player_BG_Panel.SetActive(true);
            EndStatsPanel.SetActive(false);
            Stats_BG_Panel.SetActive(false);
        }
    }
    /// <summary>
    /// Rewrites the header (own place and reward from MyPositionInRace) on every call, then fills
    /// row playerNo-1. A playerNo outside 1 to 6 changes only the header.
    /// </summary>
    public void UpdatePlayersInfo(int playerNo, string playerName, int playerPosition,  string playerTime, int moves = 0)
    {
        PlayerPositionText.text = "#" + MyPositionInRace.ToString();
        float reward = TR_Rewards.GetReward(MyPositionInRace);
        RewardText.text = reward.ToString() + " CC \n Earned in this Race";
        switch (playerNo)
        {
            case 1:
                PlayersInfo[0].transform.GetChild(0).GetComponent<Text>().text = playerName;
                PlayersInfo[0].transform.GetChild(1).GetComponent<Text>().text = playerPosition.ToString();
                PlayersInfo[0].transform.GetChild(2).GetComponent<Text>().text = playerTime;
                PlayersInfo[0].transform.GetChild(3).GetComponent<Text>().text = moves.ToString();
                PlayersInfo[0].SetActive(true);
                break;
            case 2:
                PlayersInfo[1].transform.GetChild(0).GetComponent<Text>().text = playerName;
                PlayersInfo[1].transform.GetChild(1).GetComponent<Text>().text = playerPosition.ToString();
                PlayersInfo[1].transform.GetChild(2).GetComponent<Text>().text = playerTime;
                PlayersInfo[1].transform.GetChild(3).GetComponent<Text>().text = moves.ToString();
                PlayersInfo[1].SetActive(true);
                break;
            case 3:
                PlayersInfo[2].transform.GetChild(0).GetComponent<Text>().text = playerName;
                PlayersInfo[2].transform.GetChild(1).GetComponent<Text>().text = playerPosition.ToString();
                PlayersInfo[2].transform.GetChild(2).GetComponent<Text>().text = playerTime;
                PlayersInfo[2].transform.GetChild(3).GetComponent<Text>().text = moves.ToString();
                PlayersInfo[2].SetActive(true);
                break;
            case 4:
                PlayersInfo[3].transform.GetChild(0).GetComponent<Text>().text = playerName;
                PlayersInfo[3].transform.GetChild(1).GetComponent<Text>().text = playerPosition.ToString();
                PlayersInfo[3].transform.GetChild(2).GetComponent<Text>().text = playerTime;
                PlayersInfo[3].transform.GetChild(3).GetComponent<Text>().text = moves.ToString();
                PlayersInfo[3].SetActive(true);
                break;
            case 5:
                PlayersInfo[4].transform.GetChild(0).GetComponent<Text>().text = playerName;
                PlayersInfo[4].transform.GetChild(1).GetComponent<Text>().text = playerPosition.ToString();
                PlayersInfo[4].transform.GetChild(2).GetComponent<Text>().text = playerTime;
                PlayersInfo[4].transform.GetChild(3).GetComponent<Text>().text = moves.ToString();
                PlayersInfo[4].SetActive(true);
                break;
            case 6:
                PlayersInfo[5].transform.GetChild(0).GetComponent<Text>().text = playerName;
                PlayersInfo[5].transform.GetChild(1).GetComponent<Text>().text = playerPosition.ToString();
                PlayersInfo[5].transform.GetChild(2).GetComponent<Text>().text = playerTime;
                PlayersInfo[5].transform.GetChild(3).GetComponent<Text>().text = moves.ToString();
                PlayersInfo[5].SetActive(true);
                break;
        }
    }
    void Update()
    {
        // In the time trial the player may always move. A limit of 0 means the player was removed
        // for inactivity, so nothing below runs.
        if (IsTimetrial || maxAllowedInactiveTime == 0)
        {
            if(IsTimetrial)  IsMyTurn = true;
            return;
        }

        // The turn clock runs only while the car is stopped and uses unscaled time, so
        // Time.timeScale does not affect it. With maxTime 2.4, the turn passes after 2.4 s idle.
        if (IsMyTurn && !TR_CarController.ins.IsMoving)
        {
            timer -= Time.unscaledDeltaTime;
            TR_CarController.ins.UpdateTimeIndicater(timer, maxTime);
            if (timer <= 0)
            {
                UpdateTurn();
                timer = maxTime;
            }
        }
        // An open results panel stops the inactivity count.
        if (TR_GameController.ins.resultsPanel.activeSelf)
            return;
        // Counts inactivity until the local actor is in reachOrder. SendMyMove resets it.
        if (!reachOrder.Contains(PhotonNetwork.LocalPlayer.ActorNumber))
        {
            inactiveTime += Time.unscaledDeltaTime;
            if (inactiveTime > maxAllowedInactiveTime)
            {
                // The player is announced as out, then disconnected. The flags set next stop
                // Update, and OnDisconnected uses the zero limit to pick the inactivity message.
                OutOfRace("Inactive");
                PhotonNetwork.Disconnect();
                inactiveTime = 0;
                IsTimetrial = true;
                maxAllowedInactiveTime = 0; // No more gameplay
            }
        }
    }
    private void UpdatingPING() { Ping_Txt.text = PhotonNetwork.GetPing() + ""; }//UPDATE PING
    private void StartMultiplayerSession()
    {
        ConnectToServer();
    }
    /// <summary>
    /// If already connected and ready, goes straight to the lobby step instead of reconnecting.
    /// </summary>
    public void ConnectToServer()
    {
        if (PhotonNetwork.IsConnectedAndReady)
        {
            OnConnectedToMaster();
            return;
        }
        PhotonNetwork.ConnectUsingSettings();
        PhotonNetwork.GameVersion = InfoControl.buildVersion;
    }
    /// <summary>
    /// Restores normal time scale before loading scene 0, and removes the object named Track when
    /// DS_LVL is 6 or more.
    /// </summary>
    public void LeaveMultiplayer()
    {
        PhotonNetwork.Disconnect();
        Time.timeScale = 1;
        if (InfoControl.DS_LVL >= 6)
            Destroy(GameObject.Find("Track"));
        PhotonNetwork.LoadLevel(0);
    }
    /// <summary>
    /// An empty name gets 8 random letters, which joins an existing room of that name or creates a
    /// new visible, open room for up to 6 players.
    /// </summary>
    public void JoinRoom(string roomName = "")
    {
        if (roomName == "")
            roomName = RandomString(8);// Randomized room name here.
        RoomOptions roomOptions = new RoomOptions();
        roomOptions.IsVisible = true;
        roomOptions.MaxPlayers = 6;
        roomOptions.IsOpen = true;
        PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, TypedLobby.Default, null);
    }
    /// <summary>
    /// Range with int arguments excludes the maximum, so every index falls within the 52-letter
    /// array.
    /// </summary>
    private string RandomString(int num)
    {
        char[] chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
        string res = "";
        for (int i = 0; i < num; i++)
        {
            res += chars[UnityEngine.Random.Range(0, chars.Length)];
        }
        return res;
    }
    /// <summary>
    /// Only the master builds the order. It sends the order to the others by RPC and applies it
    /// locally through multiplayerPRCs, so every client holds the same list.
    /// </summary>
    private void UpdatePlayerListWithMaster()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            myIndex = 0;
            UpdatePlayerList();
            photonView.RPC("UpdatePlayerIDs", RpcTarget.Others, new object[] { playerIDs.ToArray() });
            multiplayerPRCs.UpdatePlayerIDs(playerIDs.ToArray());
        }
    }
    /// <summary>
    /// The master puts itself first, then adds every other player whose "type" is not 2; a
    /// non-master adds everyone passing the same check. Example: master 1 with players 1, 2 (type
    /// 2) and 3 gives [1, 3]. A "type" value must be stored as an int for the cast.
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
            if (p.ActorNumber != PhotonNetwork.LocalPlayer.ActorNumber || !PhotonNetwork.IsMasterClient)
            {
                if (!p.CustomProperties.ContainsKey("type") || (int)p.CustomProperties["type"] != 2)
                {
                    playerIDs.Add(p.ActorNumber);
                }
            }
        }
    }
    /// <summary>
    /// True when every actor in playerIDs has an out-of-race reason, and also true for an empty
    /// list.
    /// </summary>
    public bool AllOutOfRace()
    {
        bool state = true;
        foreach (int id in playerIDs)
        {
            if (!outOfRace.ContainsKey(id))
            {
                state = false;
                break;
            }
        }
        return state;
    }
    /// <summary>
    /// Linear search of the current room; returns null for an actor that has left.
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
    public string DisconnectedPlayerWithID(int id)
    {
        if (disconnectedPlayers.ContainsKey(id))
        {
            return disconnectedPlayers[id].Name;
        }
        return "";
    }
    /// <summary>
    /// Updates the locally cached table and then sends the whole table, so every local key is
    /// resent on each call.
    /// </summary>
    public void SetPlayerParam(string key, int val)
    {
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(key))
        {
            PhotonNetwork.LocalPlayer.CustomProperties[key] = val;
        }
        else
        {
            PhotonNetwork.LocalPlayer.CustomProperties.Add(key, val);
        }
        PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
    }
    public void SetPlayerParam(string key, string val)
    {
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(key))
        {
            PhotonNetwork.LocalPlayer.CustomProperties[key] = val;
        }
        else
        {
            PhotonNetwork.LocalPlayer.CustomProperties.Add(key, val);
        }
        PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
    }
    /// <summary>
    /// Direct cast, so the stored value must already be an int.
    /// </summary>
    public int GetPlayerParamInt(string key, int defaultVal = 0)
    {
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(key))
        {
            return (int)PhotonNetwork.LocalPlayer.CustomProperties[key];
        }
        return defaultVal;
    }
    public string GetPlayerParamStr(string key, string defaultVal = "")
    {
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(key))
        {
            return (string)PhotonNetwork.LocalPlayer.CustomProperties[key];
        }
        return defaultVal;
    }
    /// <summary>
    /// A null player gives the default. The value is parsed from its text, so an int or a numeric
    /// string both work; non-numeric text throws FormatException.
    /// </summary>
    public static int GetPlayerParamInt(Player p, string key, int defaultVal = 0)
    {
        if(p == null)
        {
            return defaultVal;
        }
        if (p.CustomProperties.ContainsKey(key))
        {
            return int.Parse(p.CustomProperties[key].ToString());
        }
        return defaultVal;
    }
    public static string GetPlayerParamStr(Player p, string key, string defaultVal = "")
    {
        if (p == null)
        {
            return defaultVal;
        }
        if (p.CustomProperties.ContainsKey(key))
        {
            return (string)p.CustomProperties[key];
        }
        return defaultVal;
    }
    /// <summary>
    /// Records locally, refreshes the time trial results and broadcasts the time. The master also
    /// moves C3 to 2.
    /// </summary>
    public void SendTimetrialTime(float time)
    {
        timeTrialTimes.Add(PhotonNetwork.LocalPlayer.ActorNumber, time);
        TR_GameController.ins.UpdateTimetrialResults();
        photonView.RPC("TimetrialTime", RpcTarget.Others, new object[] { PhotonNetwork.LocalPlayer.ActorNumber, time });
        if (PhotonNetwork.IsMasterClient)
        {
            var props = PhotonNetwork.CurrentRoom.CustomProperties;
            props["C3"] = 2;
            PhotonNetwork.CurrentRoom.SetCustomProperties(props);
        }
    }
    /// <summary>
    /// Resets inactivity, broadcasts the move and recomputes NodeNum. Example: MyCurrentLap 2,
    /// maxTileNum 40 and tile 12 give 1*40+12 = 52. A tile number of 0 or less is read as the last
    /// tile of the lap, using the track's child count. If the node lookup throws, NodeNum keeps its
    /// old value.
    /// </summary>
    public void SendMyMove(Vector3 fromPos, float fromAngle, Vector3 toPos, float toAngle, string sp)
    {
        inactiveTime = 0;
        photonView.RPC("PositionUpdate", RpcTarget.Others, new object[] { PhotonNetwork.LocalPlayer.ActorNumber, fromPos, fromAngle, toPos, toAngle, sp }); // Photon Calls
        int currentLap = TR_CarController.ins.MyCurrentLap -1; 
        try
        {
            int maxLoops;
            int tileNum = AIController.self.findNodeWithPosition(toPos, 0.2f).Number;
            if (tileNum <= 0)
            {
                tileNum = TR_InitialSettingsForLevel.self.track.transform.childCount;
            }
            maxLoops = TR_GameController.ins.AI.maxTileNum;
            NodeNum = currentLap * maxLoops + tileNum;
        }
        catch (Exception e)
        {
            Debug.Log(e.StackTrace);
        }
        
        // Lap and move count are published before the place is recomputed, so other clients read
        // current values.
        SetPlayerParam("lap", currentLap);
        SetPlayerParam("total_moves", InfoControl.gameStats.TotalMoves());
        CalculatePosition();
 
    }
    /// <summary>
    /// Only broadcast; nothing is recorded locally.
    /// </summary>
    public void SendSectorRecord(float sectorReocrd, int sectorNumber)
    {
        photonView.RPC("SectorRecordUpdate", RpcTarget.Others, new object[] { PhotonNetwork.LocalPlayer.ActorNumber, sectorReocrd, sectorNumber }); // Photon Calls
    }
    /// <summary>
    /// Starts the race on all clients: it leaves time trial mode, resets lap data and records and
    /// broadcasts the local start time. When the room has a positive C7 id, the master also reports
    /// the game status and its time trial place to the web API.
    /// </summary>
    public void SendStartRaceSignal()
    {
        photonView.RPC("StartRace", RpcTarget.Others);
        TR_InitialSettingsForLevel.self.InitializeRace();
        IsTimetrial = false;
        IsMyTurn = true;
        // Cleared first, so the local list holds just the new first lap.
        playerLaps.Clear();
        StartRaceAt(PhotonNetwork.LocalPlayer.ActorNumber, Time.timeSinceLevelLoad, true);
        UpdateLapText();

        // Update Server
        if(PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C7"))
        {
            int serverGameId = (int)PhotonNetwork.CurrentRoom.CustomProperties["C7"];
            if (PhotonNetwork.IsMasterClient && serverGameId  > 0)
            {
                InfoControl.webAPIServives.ChangeGameStatus(serverGameId, 3, null, null);
                // "tt_pos" must hold an int; Start set it to int.MaxValue.
                InfoControl.webAPIServives.UpdateTimeTrialPosition(serverGameId, int.Parse(InfoControl.UserID), (int)PhotonNetwork.LocalPlayer.CustomProperties["tt_pos"], 
                    (response) =>
                    {
                        Debug.Log(response);
                    }, (response) =>
                    {
                        Debug.Log(response);
                    });
            }
        }
    }
    /// <summary>
    /// Appends a new lap 1 entry for the given actor. With sendRequest false, a start received from
    /// another client is recorded without being sent out again.
    /// </summary>
    public void StartRaceAt(int senderID, float time, bool sendRequest = true)
    {
        if (!playerLaps.ContainsKey(senderID))
        {
            playerLaps.Add(senderID, new List<LapInfo>());
        }
        playerLaps[senderID].Add(new LapInfo(time));
        playerLaps[senderID].Last().LapNum = 1;
        SetPlayerParam("lap", 0);
        if (sendRequest)
        {
            photonView.RPC("StartRaceAtTime", RpcTarget.Others, new object[] { senderID, time });
        }
        Debug.Log("LapInfo: "+playerLaps.Count);
    }
    /// <summary>
    /// The RPC reaches only the others, so the same handler is called directly for the local actor.
    /// </summary>
    public void LapComplete(float time, int lapNum)
    {
        photonView.RPC("LapComplete", RpcTarget.Others, new object[] { PhotonNetwork.LocalPlayer.ActorNumber, time, lapNum }); // Photon Calls
        multiplayerPRCs.LapComplete(PhotonNetwork.LocalPlayer.ActorNumber, time, lapNum);
        SetPlayerParam("lap", TR_CarController.ins.MyCurrentLap- 1);
    }
    public void OutOfRace(string reason)
    {
        photonView.RPC("OutOfRace", RpcTarget.Others, new object[] { PhotonNetwork.LocalPlayer.ActorNumber, reason }); // Photon Calls
        multiplayerPRCs.OutOfRace(PhotonNetwork.LocalPlayer.ActorNumber, reason);
    }
    /// <summary>
    /// Ends the local turn. RpcTarget.All also runs the handler on this client.
    /// </summary>
    public void UpdateTurn()
    {
        if (IsTimetrial)
        {
            return;
        }
        IsMyTurn = false;
        TR_CarController.ins.Move_Indicator_Deactivate();
        photonView.RPC("UpdateTurn", RpcTarget.All, new object[] { PhotonNetwork.LocalPlayer.ActorNumber }); // Photon Calls
    }
    public void SendRaceComplete()
    {
        photonView.RPC("RaceComplete", RpcTarget.Others, new object[] { PhotonNetwork.LocalPlayer.ActorNumber }); // Photon Calls
        multiplayerPRCs.RaceComplete(PhotonNetwork.LocalPlayer.ActorNumber);
    }
    public void UseWeatherStratPart(int gear, int weather)
    {
        photonView.RPC("UseWeatherStratPart", RpcTarget.Others, new object[] { PhotonNetwork.LocalPlayer.ActorNumber, gear, weather }); // Photon Calls
    }
    void OnConnectedToPhoton()
    {
        Debug.Log("Connected!");
    }
    /// <summary>
    /// Connecting leads to joining the default lobby; the room list then arrives through
    /// OnRoomListUpdate.
    /// </summary>
    public override void OnConnectedToMaster()
    {
        Debug.Log("Connected to master!");
        PhotonNetwork.JoinLobby(TypedLobby.Default);
    }
    void OnConnectionFail(DisconnectCause cause)
    {
        Debug.Log("Connnection failed: " + cause.ToString());
    }
    public override void OnJoinedLobby()
    {
        Debug.Log("In Lobby");
    }
    /// <summary>
    /// The message depends on whether the inactivity timeout caused the disconnect.
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause)
    {
        roomInfos.Clear();
        Debug.Log("Disconnected! " + cause.ToString());
        if(maxAllowedInactiveTime == 0)
        {
            TR_GameController.ins.EndGame_UI("Out of race because of inactivity.");
        }
        else
        {
            TR_GameController.ins.EndGame_UI("Disconnected from server!");
        }
    }
    /// <summary>
    /// Updates arrive as changes. Each entry replaces any cached room with the same name and is
    /// dropped if marked removed; afterwards a join is attempted.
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
        OnReceivedRoomListUpdate();
    }
    public override void OnLeftLobby()
    {
        roomInfos.Clear();
        Debug.Log("Left from lobby");
    }
    public void JoinBestRoom()
    {
        PhotonNetwork.GetCustomRoomList(TypedLobby.Default, "");
    }
    new void OnJoinedRoom()
    {
        Debug.Log("Room Joined: " + PhotonNetwork.CurrentRoom.Name);
    }
    new void OnLeftRoom()
    {
        Debug.Log("Left from room");
    }
    void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        Debug.Log("Unable to create Room!");
    }
    /// <summary>
    /// Retries with a fresh random room name.
    /// </summary>
    void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        Debug.Log("Error joining room!");
        JoinRoom();
    }
    /// <summary>
    /// The master sends the current order directly to a joining "type" 2 player, who is not part of
    /// that list.
    /// </summary>
    void OnPhotonPlayerConnected(Player otherPlayer) // Someone connected log.
    {
        Debug.Log(otherPlayer.ActorNumber.ToString() + " joined!");
        if (PhotonNetwork.IsMasterClient)
        {
            if (otherPlayer.CustomProperties.ContainsKey("type") && (int)otherPlayer.CustomProperties["type"] == 2)
            {
                photonView.RPC("UpdatePlayerIDs", otherPlayer, new object[] { playerIDs.ToArray() });
            }
        }
    }
    /// <summary>
    /// Players of "type" 2 are ignored. Others are cached for the results and, unless already
    /// finished or out, marked "Disconnected" and added to reachOrder. Their car is then hidden.
    /// </summary>
    public override void OnPlayerLeftRoom(Player otherPlayer) // Someone disconnected. log.
    {
        Debug.Log(otherPlayer.ActorNumber.ToString() + " disconnected!");
        if (otherPlayer.CustomProperties.ContainsKey("type") && (int)otherPlayer.CustomProperties["type"] == 2)
        {
            return;
        }
        OfflinePlayerInfo dInfo = new OfflinePlayerInfo();
        dInfo.ID = otherPlayer.ActorNumber;
        dInfo.Name = otherPlayer.NickName;
        dInfo.DB_ID = GetPlayerParamInt(otherPlayer, "p_id");
        dInfo.Moves = GetPlayerParamInt(otherPlayer, "total_moves");
        disconnectedPlayers.Add(otherPlayer.ActorNumber, dInfo);
        if (!outOfRace.ContainsKey(otherPlayer.ActorNumber) && !reachOrder.Contains(otherPlayer.ActorNumber))
        {
            outOfRace.Add(otherPlayer.ActorNumber, "Disconnected");
            reachOrder.Add(otherPlayer.ActorNumber);
        }
        int id = otherPlayer.ActorNumber;
        if (TR_InitialSettingsForLevel.self.opponents.ContainsKey(id))
        {
            TR_InitialSettingsForLevel.self.opponents[id].SetActive(false);
        }
        // If the players who took this turn already cover everyone still pending, a new turn
        // starts. Example: with 4 ids and 1 in reachOrder, pending is 3, so 3 processed players
        // start the next turn.
        int pendingTurns = playerIDs.Count - reachOrder.Count;
        if (playersProcessedTurn.Count >= pendingTurns)
        {
            playersProcessedTurn.Clear();
            IsMyTurn = true;
            timer = maxTime;
            TR_CarController.ins.Move_Indicator_Activate();
        }
        TR_CarController.ins.UpdateRaceCompleteDialog();
    }
    /// <summary>
    /// Joins the first cached room, or creates a randomly named one when none exist.
    /// </summary>
    void OnReceivedRoomListUpdate()
    {
        Debug.Log(roomInfos.ToStringFull());
        if (roomInfos.Count > 0)
        {
            foreach (RoomInfo room in roomInfos)
            {
                JoinRoom(room.Name);
                break;
            }
        }
        else
        {
            JoinRoom();
        }
    }
}
