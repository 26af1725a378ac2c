/*
 * Runs the local client's side of a Photon turn-based multiplayer race. It publishes this player's
 * state to the room through Photon custom properties and RPCs on photonView, and keeps shared race
 * records (racing actor IDs, lap records, finished and dropped-out sets) that the room callbacks
 * and the handlers on multiplayerPRCs fill. Start sets the singleton, has the master share the
 * player list and puts the room in the time-trial phase. SendTimetrialTime moves the room to the
 * race phase and SendStartRaceSignal starts racing. During the race, Update runs a turn countdown
 * and an inactivity watchdog, SendMyMove turns each move into a progress counter and recomputes
 * standing, and at the end RaceWinners and ResultTexts rank finishers by summed lap time.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using static Communication;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using Photon.Realtime;

/// <summary>
/// Many members reach static instances of other classes (GalsaBex_CarController.ins,
/// GalsaBex_GameController.ins, GalsaBex_InitialSettingsForLevel.self, AIController.self), so those
/// must already be set before Start and Update run here.
/// </summary>
public class MultiplayerGamePlay : MonoBehaviourPunCallbacks
{
    public static bool isReady = false;
    public PhotonView photonView;
    public MultiplayerGamePlayRPCs multiplayerPRCs;
    /// <summary>
    /// Actor numbers taking part in the race, with the master first. UpdatePlayerList builds it on
    /// the master and the UpdatePlayerIDs RPC shares it. Its Count is the field size from which
    /// CalculatePosition starts counting.
    /// </summary>
    public List<int> playerIDs = new List<int>();
    /// <summary>
    /// Actors that have finished or dropped out. Once the local actor is listed, the inactivity
    /// watchdog in Update stops counting, and OnPlayerLeftRoom appends players who leave.
    /// </summary>
    public List<int> reachOrder = new List<int>();
    /// <summary>
    /// Lap records per actor number. StartRaceAt opens the first LapInfo, and both result methods
    /// sum the entries to rank players.
    /// </summary>
    public Dictionary<int, List<LapInfo>> playerLaps = new Dictionary<int, List<LapInfo>>();
    /// <summary>
    /// Actor number mapped to the reason shown in place of a race time; ResultTexts lists these
    /// players after the finishers with a "-" position.
    /// </summary>
    public Dictionary<int, string> outOfRace = new Dictionary<int, string>();
    /// <summary>
    /// Actors whose turn is already processed this round; OnPlayerLeftRoom compares its size with
    /// the players still racing to decide whether a new round can start.
    /// </summary>
    public List<int> playersProcessedTurn = new List<int>();
    /// <summary>
    /// Name, database ID and move count saved when a player leaves, because PlayerWithID can no
    /// longer find that player in the room.
    /// </summary>
    public Dictionary<int, OfflinePlayerInfo> disconnectedPlayers = new Dictionary<int, OfflinePlayerInfo>();
    /// <summary>
    /// Time-trial times by actor number. SendTimetrialTime uses Add, so each actor's time is
    /// recorded once, and MyStats_Btn reads the local entry for its first row.
    /// </summary>
    public Dictionary<int, float> timeTrialTimes = new Dictionary<int, float>();
    public int myIndex = 0;
    public static MultiplayerGamePlay self;

    [Header("PING")]
    public Text Ping_Txt;

    /// <summary>
    /// Seconds allowed per turn; timer counts down from this value and is reset to it whenever a
    /// turn restarts.
    /// </summary>
    public float maxTime = 2.4f;

    public bool IsMyTurn = false;
    public float timer = 0.0f;

    public Text testText;

    /// <summary>
    /// Seconds since the local player's last move; SendMyMove resets it to zero.
    /// </summary>
    float inactiveTime = 0f;
    /// <summary>
    /// After the player is removed for inactivity this is set to 0. Update then stops its turn and
    /// watchdog work, and OnDisconnected uses that 0 to choose the inactivity message.
    /// </summary>
    float maxAllowedInactiveTime = 30f;

    List<RoomInfo> roomInfos = new List<RoomInfo>();

    /// <summary>
    /// Local progress counter computed in SendMyMove as lap index times tiles per lap plus the
    /// current tile. For example, lap index 1 with 40 tiles per lap on tile 5 gives 45.
    /// CalculatePosition compares it against each opponent's NodeNum.
    /// </summary>
    public int NodeNum = 0;
    /// <summary>
    /// Database ID read from the "p_id" value of whoever ResultTexts places first.
    /// </summary>
    public int winnerID = 0;

    [Header("Top Bar")]
    public Text txtMyPosition, txtPositionSuffix;
    public Text txtLeadingPlayer;
    public Text lap1Time, lap2Time, lap3Time;

    // Indicator For Timetrial
    public bool IsTimetrial { get; set; }
    /// <summary>
    /// Local standing. CalculatePosition sets it during the race, ResultTexts sets it from final
    /// times, and it drives the reward and "#" texts.
    /// </summary>
    public int MyPositionInRace { get; set; }

    [Header("End Of Screen Stats")]
    public GameObject EndStatsPanel;
    public GameObject Player_BG_Panel, Stats_BG_Panel;
    public Text PlayerPositionText, RewardText;

    public GameObject[] PlayersInfo;

    [Header("End Of Screen My Stats")]
    public Text My_State_Position_Text;
    public Transform myStateLapInfo;
    public Text myStateNumCrashes, myStateNumStratparts;
    public Text myStateRaceIncome,myStateTotalBalance;

    /// <summary>
    /// Setup runs in this order: register the singleton, let the master share the player list, poll
    /// the ping every 5 seconds, then reset to the time-trial phase.
    /// </summary>
    void Start()
    {
        self = this;

        UpdatePlayerListWithMaster();

        InvokeRepeating("UpdatingPING", 5.0f, 5.0f); // check and update PING

        // Starting in time-trial mode makes Update keep the turn open and skip the countdown until
        // SendStartRaceSignal clears IsTimetrial.
        IsMyTurn = true;
        IsTimetrial = true;

        timer = maxTime;
        MyPositionInRace = 0;

        // Resetting
        playerLaps.Clear();
        // Only the master writes the room property; it sets "C3" to 1 here, and SendTimetrialTime
        // later sets it to 2.
        if (PhotonNetwork.LocalPlayer.IsMasterClient)
        {
            var customRoomData = PhotonNetwork.CurrentRoom.CustomProperties;
            customRoomData["C3"] = 1;               // room mode is time trial mode
            PhotonNetwork.CurrentRoom.SetCustomProperties(customRoomData);
        }
            // int.MaxValue marks an unranked position and an empty string marks no time, so
            // results from an earlier race do not carry over; ResultTexts writes the same
            // int.MaxValue for players out of the race.
            SetPlayerParam("tt_pos", int.MaxValue);
        SetPlayerParam("tt_time", "");
        SetPlayerParam("r_pos", int.MaxValue);
        SetPlayerParam("r_time", "");
        // Resetting
    }

    public void UpdateLapText()
    {

    }

    /// <summary>
    /// Computes the local position by starting at the number of racers and subtracting one for each
    /// shown opponent whose NodeNum is lower. For example, with 4 IDs and 2 opponents behind, the
    /// result is 2. Equal NodeNum values do not count as being ahead. It also picks the leader to
    /// show in the top bar and fills that leader's lap times.
    /// </summary>
    public void CalculatePosition() //Calculate My Position
    {
        if (PhotonNetwork.IsConnected == false)
        {
            Debug.Log("Disconnected!");
            return;
        }
        int maxPosition = playerIDs.Count;
        Player leadingPlayer = null;                    // the player/opponent
        // Only remote players that have an opponent object registered are counted, so players
        // without a car on track neither lower the position nor become leader.
        foreach (Player p in PhotonNetwork.PlayerListOthers)
        {
            if (GalsaBex_InitialSettingsForLevel.self.opponents.ContainsKey(p.ActorNumber) == false)
            {
                continue;
            }
            if (leadingPlayer == null)                  // first player and no leaders so far setting leadership to first player
            {
                leadingPlayer = p;                      // fetching first leading player
            }
            else if (GetPlayerParamInt(p, "pos", 7) < GetPlayerParamInt(leadingPlayer, "pos", 7))    // if server does not have pos return 7 which wont be matching while comparing
            {
                leadingPlayer = p;                      // fetching leading player
            }

            MultiplayerOpponent opp = GalsaBex_InitialSettingsForLevel.self.opponents[p.ActorNumber].GetComponent<MultiplayerOpponent>();
            if (NodeNum > opp.NodeNum)
            {
                maxPosition--;
            }
        }

        if (leadingPlayer == null)                          // if no leader till now setting it as SELF
        {
            leadingPlayer = PhotonNetwork.LocalPlayer;
        }
        else if (maxPosition < GetPlayerParamInt(leadingPlayer, "pos", 7))
        {
            leadingPlayer = PhotonNetwork.LocalPlayer;
        }

        // A position of 0 only occurs when playerIDs is empty, and it shows no suffix.
        txtMyPosition.text = "" + maxPosition;
        if (maxPosition == 1) txtPositionSuffix.text = "st";
        else if (maxPosition == 2) txtPositionSuffix.text = "nd";
        else if (maxPosition == 3) txtPositionSuffix.text = "rd";
        else if (maxPosition == 0) txtPositionSuffix.text = "";
        else txtPositionSuffix.text = "th";
        // Reading the leader's name and laps can fail while players are joining or leaving; the
        // catch only logs, so the position update below still runs.
        try
        {
            txtLeadingPlayer.text = leadingPlayer.NickName;
            if (playerLaps.ContainsKey(leadingPlayer.ActorNumber))
            {
                int _lapsCompleted = 0;
                // The index counts every record. A record with a non-positive LapTime still
                // advances the slot index, but the slot for that index keeps its earlier text and
                // visibility.
                foreach (LapInfo currentLapInfo in playerLaps[leadingPlayer.ActorNumber])
                {
                    float lapTime = currentLapInfo.LapTime;
                    if (lapTime <= 0)
                    {
                        _lapsCompleted++;
                        continue;
                    }
                    // For example, 75.25 seconds gives minutes 1, seconds 15 and milliseconds 250,
                    // shown as "Time: 01:15:250".
                    float seconds = Mathf.Floor(lapTime % 60);
                    float milliSeconds = Mathf.Floor((lapTime % 1) * 1000);
                    float minutes = Mathf.Floor(lapTime / 60);
                    string timeFormatStr = "Time: " + minutes.ToString("00") + ":" + seconds.ToString("00") + ":" + milliSeconds.ToString("000");
                    if (_lapsCompleted == 0)
                    {
                        lap1Time.text = timeFormatStr;
                        lap1Time.gameObject.SetActive(true);
                    }
                    else if (_lapsCompleted == 1)
                    {
                        lap2Time.text = timeFormatStr;
                        lap2Time.gameObject.SetActive(true);
                    }
                    else if (_lapsCompleted == 2)
                    {
                        lap3Time.text = timeFormatStr;
                        lap3Time.gameObject.SetActive(true);
                    }
                    _lapsCompleted++;
                }
                // Slots past the number of records are hidden. Two records hide only the third
                // slot; zero records hide all three.
                for(int lp = _lapsCompleted; lp < 3; lp++)
                {
                    if (lp == 0)
                    {
                        lap1Time.gameObject.SetActive(false);
                    }
                    else if (lp == 1)
                    {
                        lap2Time.gameObject.SetActive(false);
                    }
                    else if (lp == 2)
                    {
                        lap3Time.gameObject.SetActive(false);
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.Log("<color=red>No leading player found! : </color>" + e);
        }
        // The position is sent to the room only when it changes, which avoids a property update on
        // every move.
        if (maxPosition != MyPositionInRace)
        {
            MyPositionInRace = maxPosition;
            var _playerPos = PhotonNetwork.LocalPlayer.CustomProperties;
            if (_playerPos.ContainsKey("pos"))
                _playerPos["pos"] = MyPositionInRace;
            else
                _playerPos.Add("pos", MyPositionInRace);
            PhotonNetwork.LocalPlayer.SetCustomProperties(_playerPos);       // "Pos" = Position in race
        }
    }

    /// <summary>
    /// Builds two aligned columns for the results panel: element 0 holds positions and element 1
    /// holds names with times, one line per player. It also fills the stat rows, publishes the
    /// local "r_pos" and "r_time", and sets winnerID. A player is ranked only with at least maxLaps
    /// - 1 records and exactly maxLaps - 1 of them with a non-zero endTime. The LapTime values of
    /// those records are summed.
    /// </summary>
    public string[] ResultTexts()
    {
        string[] texts = { "", "" };
        Dictionary<int, float> endedRaces = new Dictionary<int, float>();

        foreach (KeyValuePair<int, List<LapInfo>> l in playerLaps)
        {
            if (l.Value.Count >= InfoControl.maxLaps - 1)                // all laps completed
            {
                int raceCompleted = 0;
                float raceTime = 0;
                foreach (LapInfo laps in l.Value)
                {
                    if (laps.endTime != 0)
                    {
                        raceTime += laps.LapTime;
                        raceCompleted++;
                    }
                }
                if (raceCompleted == InfoControl.maxLaps - 1)
                    endedRaces.Add(l.Key, raceTime);
            }
        }
        // Sorted from fastest to slowest, so the loop below gives out positions 1, 2, 3 in that
        // order. For example, totals of 90.5 and 88.2 seconds become positions 2 and 1.
        endedRaces = endedRaces.OrderBy(x => x.Value).ToDictionary(p => p.Key, p => p.Value);      // sorting by Time

        string playerNames = "";
        string positionList = "";
        int position = 1;
        int getTotalMoves = 0;
        foreach (KeyValuePair<int, float> p in endedRaces)
        {
            // A saved name for a player who left takes priority; otherwise the nickname comes from
            // the live player list.
            string playerName = DisconnectedPlayerWithID(p.Key);
            try{
            if (playerName == "")
                playerName = PlayerWithID(p.Key).NickName;
            }catch(System.Exception e){
                Debug.Log(e.StackTrace);
            }
            // For the local player, the final standing replaces MyPositionInRace and is published,
            // and the move count comes from local game stats rather than from a room property.
            if (p.Key == PhotonNetwork.LocalPlayer.ActorNumber)
            {
                SetPlayerParam("r_pos", position);
                SetPlayerParam("r_time", p.Value.ToString("F2") + " seconds)");
                MyPositionInRace = position;
                getTotalMoves = InfoControl.gameStats.TotalMoves();
            }
            else{
                try
                {
                // For a remote player, the move count comes from the data saved when they left, or
                // else from their published "total_moves".
                if(disconnectedPlayers.ContainsKey(p.Key)){
                    getTotalMoves = disconnectedPlayers[p.Key].Moves;
                }else{
                int.TryParse(PlayerWithID(p.Key).CustomProperties["total_moves"].ToString(),out getTotalMoves);
                }
                }catch(System.Exception e){
                    Debug.Log("Error Disconnected!: " + e.StackTrace);
                }
			}
            try{
            // Only first place sets winnerID, from the saved DB_ID or the published "p_id".
            if(position == 1){
                if(disconnectedPlayers.ContainsKey(p.Key))
                {
                    winnerID = disconnectedPlayers[p.Key].DB_ID;
                }
                else{
                int.TryParse(PlayerWithID(p.Key).CustomProperties["p_id"].ToString(), out winnerID);
                }
            }
            }catch(System.Exception e){
                Debug.Log("Pos setting: "+e.StackTrace);
            }

            // The position doubles as the row number, so the finisher ranked n fills PlayersInfo
            // row n.
            UpdatePlayersInfo(position, playerName, position, p.Value.ToString("F2"), getTotalMoves);

            positionList += position + "\n";
            playerNames += playerName + " ( " + p.Value.ToString("F2") + " seconds)\n";
            position++;
        }

        // Players out of the race are appended after the finishers with "-" as their position and
        // the reason in brackets. A local player here publishes the reason as "r_time" and
        // int.MaxValue as "r_pos".
        foreach (KeyValuePair<int, string> p in outOfRace)
        {
            string playerName = DisconnectedPlayerWithID(p.Key);
            if (playerName == "")
                playerName = PlayerWithID(p.Key).NickName;
            if (p.Key == PhotonNetwork.LocalPlayer.ActorNumber)
            {
                SetPlayerParam("r_pos", int.MaxValue);
                SetPlayerParam("r_time", p.Value);
            }
            positionList += " - \n";
            playerNames += playerName + "(" + p.Value + ")\n";
        }

        texts[0] = positionList;
        texts[1] = playerNames;
        return texts;
    }

    /// <summary>
    /// Applies the same completion filter and time sort as ResultTexts, but returns only the actor
    /// numbers from fastest to slowest and changes no state.
    /// </summary>
    public List<int> RaceWinners()
    {
        List<int> winningOrder = new List<int>();

        Dictionary<int, float> endedRaces = new Dictionary<int, float>();

        Debug.Log("Race Winners : Player Laps : " + playerLaps.Count);
        foreach (KeyValuePair<int, List<LapInfo>> l in playerLaps)
        {
            Debug.Log("Player Lap Records : " + l.Value.Count);
            if (l.Value.Count >= InfoControl.maxLaps - 1)                 // all laps completed
            {
                int raceCompleted = 0;
                float raceTime = 0;
                foreach (LapInfo laps in l.Value)
                {
                    if (laps.endTime != 0)
                    {
                        raceTime += laps.LapTime;
                        raceCompleted++;
                    }
                }
                if (raceCompleted == InfoControl.maxLaps - 1)
                    endedRaces.Add(l.Key, raceTime);
            }
        }

        endedRaces = endedRaces.OrderBy(x => x.Value).ToDictionary(p => p.Key, p => p.Value);      // sorting by Time

        int position = 1;
        foreach (KeyValuePair<int, float> p in endedRaces)
        {
            winningOrder.Add(p.Key);
            position++;
        }

        return winningOrder;
    }

    /// <summary>
    /// Looks in the live player list first and falls back to the saved name of a player who left;
    /// it returns "" when neither has the ID.
    /// </summary>
    public string GetPlayerName(int id)
    {
        Player playerInfo = PlayerWithID(id);
        if (playerInfo != null)
        {
            return playerInfo.NickName;
        }
        else
        {
            return DisconnectedPlayerWithID(id);
        }
    }

    /// <summary>
    /// Sums endTime - startTime for every record of the actor, counting a negative duration as 0.
    /// For example, a lap with start 10 and end 0 adds nothing. The ID must already have an entry
    /// in playerLaps.
    /// </summary>
    public float GetPlayerTime(int id)
    {
        float raceTime = 0;
        for (int lapNum = 0; lapNum < playerLaps[id].Count; lapNum++)
        {
            int getLapIndex = lapNum;                       // index to fetch each laps TIME
            LapInfo l = playerLaps[id][getLapIndex];        // ................. LAP INFO (TIME)
            float lapTime = l.endTime - l.startTime;        // time for each lap is before fetching (END TIME - START TIME)
            if (lapTime < 0)
                lapTime = 0;
            raceTime += lapTime;
            Debug.Log("Lap " + getLapIndex + ", Time : " + lapTime);
        }
        Debug.Log("Race Time : " + raceTime);
        return raceTime;
    }

    /// <summary>
    /// Shows or hides the end panel and always switches it back to the all-players view.
    /// </summary>
    public void PlayerStatsPanel_Btn(bool show)
    {
        EndStatsPanel.SetActive(show);
        Player_BG_Panel.SetActive(true);
        Stats_BG_Panel.SetActive(false);
    }
    /// <summary>
    /// With show true, it fills the local stats page. Row 0 is labelled "TT" and shows the
    /// time-trial time, and row n shows the duration of lap record n - 1. The local timeTrialTimes
    /// entry must exist, and myStateLapInfo needs a child row, with name, time and moves children,
    /// for each lap record.
    /// </summary>
    public void MyStats_Btn(bool show)
    {
        if (show)
        {
            EndStatsPanel.SetActive(true);
            Stats_BG_Panel.SetActive(true);
            Player_BG_Panel.SetActive(false);

            My_State_Position_Text.text = "#" + MyPositionInRace;
            myStateNumCrashes.text = InfoControl.webAPIServives.prevStats.GetTotalCrashes().ToString();
            myStateNumStratparts.text = InfoControl.webAPIServives.prevStats.GetTotalStratpartsUsed().ToString();
            myStateTotalBalance.text = "Total Balance: " + InfoControl.FormatLargeNumber(InfoControl.ChaseCredits);
            myStateRaceIncome.text = "This Race: " + GalsaBex_Rewards.TournamentPrizeForLevel(InfoControl.DS_LVL + 1, InfoControl.DS_SUB_LVL, MyPositionInRace);
            for (int lapNo = 0; lapNo < playerLaps[PhotonNetwork.LocalPlayer.ActorNumber].Count; lapNo++)
            {
                myStateLapInfo.GetChild(lapNo).gameObject.SetActive(true);
                myStateLapInfo.GetChild(lapNo).GetChild(0).GetComponent<Text>().text = lapNo == 0 ? "TT" : lapNo.ToString();
                float raceTime = 0;
                if (lapNo != 0)
                {
                    LapInfo l = playerLaps[PhotonNetwork.LocalPlayer.ActorNumber][lapNo - 1];
                    raceTime = l.endTime - l.startTime;
                    if (raceTime < 0)
                        raceTime = 0;
                    myStateLapInfo.GetChild(lapNo).GetChild(1).GetComponent<Text>().text = raceTime.ToString();
                }
                else
                {
                    myStateLapInfo.GetChild(lapNo).GetChild(1).GetComponent<Text>().text = timeTrialTimes[PhotonNetwork.LocalPlayer.ActorNumber].ToString("F2");
                }
                myStateLapInfo.GetChild(lapNo).GetChild(2).GetComponent<Text>().text = InfoControl.webAPIServives.prevStats.GetMovesPerLap(lapNo).ToString();
            }
        }
        else
        {
            // Hiding returns to the players view, so the next opening starts from it.
            Player_BG_Panel.SetActive(true);
            EndStatsPanel.SetActive(false);
            Stats_BG_Panel.SetActive(false);
        }
    }

    /// <summary>
    /// Fills row playerNo (1 to 6) of PlayersInfo; any other number changes only the header texts.
    /// Each row's children are, in order, name, position, time and moves. The header reward is
    /// recomputed from MyPositionInRace on every call.
    /// </summary>
    public void UpdatePlayersInfo(int playerNo, string playerName, int playerPosition, string playerTime, int moves = 0)
    {
        PlayerPositionText.text = "#" + MyPositionInRace;
        float gainedCC = GalsaBex_Rewards.TournamentPrizeForLevel(InfoControl.DS_LVL + 1, InfoControl.DS_SUB_LVL, MyPositionInRace);
        RewardText.text = gainedCC + " CC \n Earned in this Race";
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
    /// <summary>
    /// Per frame: in time-trial mode it only keeps the turn open. In a race it counts the turn down
    /// while the car is not moving and watches for inactivity. Unscaled time keeps both timers
    /// running whatever Time.timeScale is.
    /// </summary>
    void Update()
    {

        if (IsTimetrial || maxAllowedInactiveTime == 0f)
        {
            if (IsTimetrial)
            {
                IsMyTurn = true;
            }
            return;
        }

        // When the countdown reaches zero, UpdateTurn hands the turn on and the timer restarts at
        // maxTime.
        if (IsMyTurn && !GalsaBex_CarController.ins.IsMoving)
        {
            timer -= Time.unscaledDeltaTime;
            GalsaBex_CarController.ins.UpdateTimeIndicater(timer, maxTime);
            if (timer <= 0)
            {
                UpdateTurn();
                timer = maxTime;
            }
        }

        // The countdown above still runs while the results panel is open; only the inactivity
        // watchdog below stops.
        if (GalsaBex_GameController.ins.resultsPanel.activeSelf)
        { // Dont work when results panel is active
            return;
        }

        // Inactivity builds up only while the local player is neither finished nor out. After 30
        // seconds without a move the player is announced out and disconnected, and the flags are
        // set so this block cannot fire again.
        if (!reachOrder.Contains(PhotonNetwork.LocalPlayer.ActorNumber))
        {
            inactiveTime += Time.unscaledDeltaTime;
            if (inactiveTime > maxAllowedInactiveTime)
            {
                OutOfRace("Inactive");
                PhotonNetwork.Disconnect();
                inactiveTime = 0;
                IsTimetrial = true;
                maxAllowedInactiveTime = 0f;
            }
        }
    }

    /// <summary>
    /// Called every 5 seconds from the InvokeRepeating set up in Start.
    /// </summary>
    void UpdatingPING() // Updating PING
    {
        Ping_Txt.text = PhotonNetwork.GetPing().ToString();
    }

    void StartMultiplayerSession()
    {
        ConnectToServer();
    }

    #region UDGNPRJ
    /// <summary>
    /// If the client is already connected and ready, it calls OnConnectedToMaster directly so the
    /// lobby join happens without reconnecting.
    /// </summary>
    public void ConnectToServer()
    {
        if (PhotonNetwork.IsConnectedAndReady)
        {
            OnConnectedToMaster();
        }
        else
        {
            PhotonNetwork.ConnectUsingSettings();
            PhotonNetwork.GameVersion = InfoControl.buildVersion; // Build Version ---
        }
    }

    /// <summary>
    /// Restores normal time scale before loading scene 0. For DS_LVL of 6 or more, it also destroys
    /// the object named "Track".
    /// </summary>
    public void LeaveMultiplayer()
    {
        PhotonNetwork.Disconnect();
        Time.timeScale = 1.0f;
        if (InfoControl.DS_LVL >= 6)
        {
            Destroy(GameObject.Find("Track"));
        }
        PhotonNetwork.LoadLevel(0);
    }

    /// <summary>
    /// An empty name produces a random 8-letter room name. The limit of 6 players matches the six
    /// PlayersInfo rows that UpdatePlayersInfo can fill.
    /// </summary>
    public void JoinRoom(string roomName = "")
    {
        if (roomName == "")
            roomName = RandomString(8);
        RoomOptions options = new RoomOptions();
        options.IsVisible = true;
        options.MaxPlayers = (byte)6; // Check No. of Players ---
        options.IsOpen = true;
        PhotonNetwork.JoinOrCreateRoom(roomName, options, TypedLobby.Default);
    }

    /// <summary>
    /// Unity's integer Random.Range excludes its upper bound, so each of the 52 letters can be
    /// picked and the index never goes out of range.
    /// </summary>
    private string RandomString(int num)
    {
        string characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        string txt = "";
        for (int i = 0; i < num; i++)
        {
            txt += characters[Random.Range(0, characters.Length)];
        }
        return txt;
    }
    #endregion
    #region MasterRaceControls
    /// <summary>
    /// Only the master builds the list. The RPC goes to the others, and multiplayerPRCs applies the
    /// same list locally because RpcTarget.Others leaves out the sender.
    /// </summary>
    void UpdatePlayerListWithMaster()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            myIndex = 0;
            UpdatePlayerList();
            photonView.RPC("UpdatePlayerIDs", RpcTarget.Others, playerIDs.ToArray());
            multiplayerPRCs.UpdatePlayerIDs(playerIDs.ToArray());
        }
    }

    /// <summary>
    /// On the master, the list starts with itself, and its own entry is skipped in the loop, which
    /// avoids a duplicate. On other clients, the condition always holds, so every player is added
    /// in room order. Players whose "type" property equals 2 are never added.
    /// </summary>
    void UpdatePlayerList()
    {
        playerIDs.Clear();
        if (PhotonNetwork.IsMasterClient)
        {
            playerIDs.Add(PhotonNetwork.LocalPlayer.ActorNumber);
        }
        foreach (Player p in PhotonNetwork.PlayerList)
        {
            if (!p.IsMasterClient || p.ActorNumber != PhotonNetwork.LocalPlayer.ActorNumber || !PhotonNetwork.IsMasterClient)
            {
                if (p.CustomProperties.ContainsKey("type") && (int)p.CustomProperties["type"] == 2)
                {
                    continue;
                }
                playerIDs.Add(p.ActorNumber);
            }
        }
    }

    /// <summary>
    /// Returns true only when every ID in playerIDs has an outOfRace entry; an empty playerIDs also
    /// gives true.
    /// </summary>
    public bool AllOutOfRace()
    {
        bool allOutOfRace = true;
        foreach (int id in playerIDs)
        {
            if (!outOfRace.ContainsKey(id))
            {
                allOutOfRace = false;
                break;
            }
        }
        return allOutOfRace;
    }

    /// <summary>
    /// Linear search of the current room; it returns null for a player who has left, which
    /// GetPlayerName relies on.
    /// </summary>
    public Photon.Realtime.Player PlayerWithID(int id)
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
    /// Returns "" for unknown IDs; callers test for "" to fall back to the live player.
    /// </summary>
    public string DisconnectedPlayerWithID(int id)
    {
        if (disconnectedPlayers.ContainsKey(id))
        {
            return disconnectedPlayers[id].Name;
        }
        return "";
    }

    /// <summary>
    /// Writes into the local property table and then sends the whole table, so every key stored so
    /// far is sent again on each call.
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
            PhotonNetwork.LocalPlayer.CustomProperties[key] = val;
        else
            PhotonNetwork.LocalPlayer.CustomProperties.Add(key, val);
        PhotonNetwork.LocalPlayer.SetCustomProperties(PhotonNetwork.LocalPlayer.CustomProperties);
    }

    /// <summary>
    /// Casts the stored value straight to int, unlike the static overload, which parses the value's
    /// text.
    /// </summary>
    public int GetPlayerParamInt(string key, int defaultVal = 0)
    {
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(key))
            return (int)PhotonNetwork.LocalPlayer.CustomProperties[key];
        else
            return defaultVal;
    }

    public string GetPlayerParamStr(string key, string defaultVal = "")
    {
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(key))
            return (string)PhotonNetwork.LocalPlayer.CustomProperties[key];
        else
            return defaultVal;
    }

    /// <summary>
    /// Records the local time, refreshes the time-trial results and sends the time to the others.
    /// On the master it also switches room property "C3" from the value 1 set in Start to 2.
    /// </summary>
    public void SendTimetrialTime(float time)
    {
        timeTrialTimes.Add(PhotonNetwork.LocalPlayer.ActorNumber, time);
        GalsaBex_GameController.ins.UpdateTimetrialResults();
        photonView.RPC("TimetrialTime", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber, time);
        if (PhotonNetwork.IsMasterClient)
        {
            var customRoomData = PhotonNetwork.CurrentRoom.CustomProperties;
            customRoomData["C3"] = 2;               // updateing remote variable to room mode = RACE
            PhotonNetwork.CurrentRoom.SetCustomProperties(customRoomData);
        }
    }

    /// <summary>
    /// Sends a move to the others and updates progress. The lap index is MyCurrentLap - 1. The tile
    /// is the node found within 0.2 of the destination, and a tile number of 0 or less is replaced
    /// by the track's child count. If the lookup throws, NodeNum keeps its last value, but the lap,
    /// move count and position are still published.
    /// </summary>
    public void SendMyMove(Vector3 fromPos, float fromAngle, Vector3 toPos, float toAngle, string sp)
    {
        inactiveTime = 0f;
        photonView.RPC("PositionUpdate", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber, fromPos, fromAngle, toPos, toAngle, sp);
        int lapNumber = GalsaBex_CarController.ins.MyCurrentLap - 1;

        try
        {
            int getTIleNumber = AIController.self.findNodeWithPosition(toPos, 0.2f).Number;
            if (getTIleNumber <= 0)
                getTIleNumber = GalsaBex_InitialSettingsForLevel.self.track.transform.childCount;
            int MaxTileNumber = GalsaBex_GameController.ins.AI.maxTileNum;
            NodeNum = lapNumber * MaxTileNumber + getTIleNumber;
        }
        catch(System.Exception e)
        {
            Debug.Log(e.StackTrace);
        }

        SetPlayerParam("lap", lapNumber);
        SetPlayerParam("total_moves", InfoControl.gameStats.TotalMoves());
        CalculatePosition();
    }
    #endregion
    #region SegmentRecords
    /// <summary>
    /// Sends the sector time together with this player's colour number from InfoControl.
    /// </summary>
    public void SendSectorRecord(float sectorReocrd, int sectorNumber)
    {
        photonView.RPC("SectorRecordUpdate", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber, sectorReocrd, sectorNumber, InfoControl.Color_No);
    }
    #endregion
    #region ControlManagement
    /// <summary>
    /// Tells the others to start and starts locally. It leaves time-trial mode and opens the first
    /// lap at the current level time through StartRaceAt, which also broadcasts it. When room
    /// property "C7" holds a tour ID above 0, the master also reports status 3 and its own "tt_pos"
    /// to the web API; both callbacks only log.
    /// </summary>
    public void SendStartRaceSignal()
    {
        photonView.RPC("StartRace", RpcTarget.Others);
        GalsaBex_InitialSettingsForLevel.self.InitializeRace();
        IsTimetrial = false;
        IsMyTurn = true;

        playerLaps.Clear();
        StartRaceAt(PhotonNetwork.LocalPlayer.ActorNumber, Time.timeSinceLevelLoad);

        UpdateLapText();

        if ((PhotonNetwork.CurrentRoom.CustomProperties).ContainsKey("C7"))
        {
            int tourID = (int)(PhotonNetwork.CurrentRoom.CustomProperties["C7"]);
            if (PhotonNetwork.IsMasterClient && tourID > 0)
            {
                InfoControl.webAPIServives.ChangeGameStatus(tourID, 3);
                InfoControl.webAPIServives.UpdateTimeTrialPosition(tourID, int.Parse(InfoControl.UserID), (int)(PhotonNetwork.LocalPlayer.CustomProperties["tt_pos"]),response=>{
                    Debug.Log(response);
                }, response => {
                    Debug.Log(response);
                });
            }
        }
    }
    /// <summary>
    /// Adds a new LapInfo with LapNum 1 for the sender, creating that sender's list if needed. It
    /// resets the local "lap" property to 0 whatever the sender is. With sendRequest false, it
    /// records locally without sending the RPC.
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
            photonView.RPC("StartRaceAtTime", RpcTarget.Others, senderID, time);
        }
    }
    /// <summary>
    /// The same LapComplete handler runs remotely by RPC and locally through multiplayerPRCs, so
    /// every client updates lap records with the same code.
    /// </summary>
    public void LapComplete(float time, int lapNum)
    {
        photonView.RPC("LapComplete", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber, time, lapNum);
        multiplayerPRCs.LapComplete(PhotonNetwork.LocalPlayer.ActorNumber, time, lapNum);
        SetPlayerParam("lap", GalsaBex_CarController.ins.MyCurrentLap - 1);

    }
    /// <summary>
    /// Uses the same pattern as LapComplete: the RPC goes to the others and multiplayerPRCs applies
    /// the reason locally.
    /// </summary>
    public void OutOfRace(string reason)
    {
        photonView.RPC("OutOfRace", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber, reason);
        multiplayerPRCs.OutOfRace(PhotonNetwork.LocalPlayer.ActorNumber, reason);
    }

    /// <summary>
    /// Ignored in time trial. RpcTarget.All includes the sender, so the local turn-end handler runs
    /// through the same RPC path as everyone else's.
    /// </summary>
    public void UpdateTurn()
    {
        if (IsTimetrial)
            return;
        IsMyTurn = false;
        GalsaBex_CarController.ins.Move_Indicator_Deactivate();
        photonView.RPC("UpdateTurn", RpcTarget.All, PhotonNetwork.LocalPlayer.ActorNumber);
    }
    /// <summary>
    /// Uses the same pattern as LapComplete, with the local handler called directly through
    /// multiplayerPRCs.
    /// </summary>
    public void SendRaceComplete()
    {
        photonView.RPC("RaceComplete", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber);
        multiplayerPRCs.RaceComplete(PhotonNetwork.LocalPlayer.ActorNumber);
    }

    public void UseWeatherStratPart(int gear, int weather)
    {
        photonView.RPC("UseWeatherStratPart", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber, gear, weather);
    }
    public void UseBrakes()
    {
        photonView.RPC("UseBrakes", RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber);
    }
    #endregion
    #region PHOTON_VOID_UPDATES
    public override void OnConnected()
    {
        Debug.Log("Connected!");
    }
    public override void OnConnectedToMaster()
    {
        Debug.Log("Connected to master!");
        PhotonNetwork.JoinLobby(TypedLobby.Default);
    }
    /// <summary>
    /// maxAllowedInactiveTime is 0 only after the inactivity kick in Update, which picks the
    /// inactivity message over a plain disconnect.
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause)
    {
        Debug.Log("Disconnected : " + cause);
        if (maxAllowedInactiveTime == 0)
        {
            GalsaBex_GameController.ins.EndGame_UI("Out of race because of inactivity.");
        }
        else
        {
            GalsaBex_GameController.ins.EndGame_UI("Disconnected from server!");
        }
    }
    public override void OnJoinedLobby()
    {
        Debug.Log("In Lobby");
    }
    public void JoinBestRoom()
    {
        // Requests the room list with an empty SQL filter.
        PhotonNetwork.GetCustomRoomList(TypedLobby.Default, "");
    }
    public override void OnJoinedRoom()
    {
        Debug.Log("Room Joined: " + PhotonNetwork.CurrentRoom.Name);
    }
    public override void OnLeftLobby()
    {
        Debug.Log("Left from lobby");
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
    /// A failed join is retried with a new random room name.
    /// </summary>
    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.Log(returnCode + " : Error joining room! : " + message);
        JoinRoom("");
    }
    /// <summary>
    /// Only the master replies, and only to a newcomer whose "type" is 2, sending that player the
    /// current ID list.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        Debug.Log(newPlayer.ActorNumber + " joined!");
        if (PhotonNetwork.IsMasterClient)
        {
            if (newPlayer.CustomProperties.ContainsKey("type") && (int)newPlayer.CustomProperties["type"] == 2)
            {
                photonView.RPC("UpdatePlayerIDs", newPlayer, playerIDs.ToArray());
            }
        }
    }
    /// <summary>
    /// Players with "type" 2 are ignored. For others, their name, "p_id" and "total_moves" are
    /// saved so results can still show them, and their car is hidden if it was created.
    /// </summary>
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        Debug.Log(otherPlayer.ActorNumber + " disconnected!");
        if (otherPlayer.CustomProperties.ContainsKey("type") && (int)otherPlayer.CustomProperties["type"] == 2)
        {
            return;
        }
        OfflinePlayerInfo p = new OfflinePlayerInfo();
        p.ID = otherPlayer.ActorNumber;
        p.Name = otherPlayer.NickName;
        p.DB_ID = GetPlayerParamInt(otherPlayer,"p_id",0);
        p.Moves = GetPlayerParamInt(otherPlayer, "total_moves", 0);
        disconnectedPlayers.Add(otherPlayer.ActorNumber, p);
        // Unless already finished or out, a leaver is marked "Disconnected" and counted as
        // reached, so ResultTexts lists them after the finishers.
        if (!outOfRace.ContainsKey(otherPlayer.ActorNumber) && !reachOrder.Contains(otherPlayer.ActorNumber))
        {
            outOfRace.Add(otherPlayer.ActorNumber, "Disconnected");
            reachOrder.Add(otherPlayer.ActorNumber);
        }

        int id = otherPlayer.ActorNumber;
        if (GalsaBex_InitialSettingsForLevel.self.opponents.ContainsKey(id))
        {                     // check if player disconnected when he joined
            GalsaBex_InitialSettingsForLevel.self.opponents[id].SetActive(false);
        }

        // The number still expected to play is racers minus those reached. For example, 4 IDs with
        // 2 reached gives 2. When that many turns are processed, a new round starts and the local
        // turn reopens.
        int playerToHavePlayed = playerIDs.Count - reachOrder.Count;
        if (playersProcessedTurn.Count >= playerToHavePlayed)
        {
            playersProcessedTurn.Clear();
            IsMyTurn = true;
            timer = maxTime;
            GalsaBex_CarController.ins.Move_Indicator_Activate();
        }

        GalsaBex_CarController.ins.UpdateRaceCompleteDialog();
    }
    /// <summary>
    /// Joins the first listed room if there is one; otherwise JoinRoom makes a randomly named room.
    /// </summary>
    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        Debug.Log(roomList.ToStringFull());
        if (roomList.Count > 0)
        {
            foreach (RoomInfo r in roomList)
            {
                JoinRoom(r.Name);
                return;
            }
        }
        else
        {
            JoinRoom();
        }
    }
    #endregion
    /// <summary>
    /// A null player returns the default. Parsing the value's text accepts any stored type whose
    /// text is an integer; CalculatePosition passes 7 as its default.
    /// </summary>
    public static int GetPlayerParamInt(Player p, string key, int defaultVal = 0)
    {
        if (p == null)
            return defaultVal;
        if (p.CustomProperties.ContainsKey(key))
            return int.Parse((p.CustomProperties[key]).ToString());
        else
            return defaultVal;
    }
    /// <summary>
    /// A null player or a missing key returns the default; a stored value is cast to string.
    /// </summary>
    public static string GetPlayerParamStr(Player p, string key, string defaultVal = "")
    {
        if (p == null)
            return defaultVal;
        if (p.CustomProperties.ContainsKey(key))
            return (string)p.CustomProperties[key];
        else
            return defaultVal;
    }
}
