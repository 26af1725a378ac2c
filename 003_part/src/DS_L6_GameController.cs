/*
 * Runs the race screen's UI and flow. It reads and writes the shared session state in
 * Communication.InfoControl, passes player button presses to the DS_L6_CarController singleton,
 * and shows car and race state in the HUD, pit, weather, gearbox, podium and stats panels. Start
 * finds scene objects by tag or name, and the billboard, weather and balance updates that use
 * those lookups depend on it having run. Weather is kept as three counters that ChangeWeather
 * shifts and WeatherUI draws, and its codes 1 rain, 2 cloud and 3 sun match the pit-stop tyre
 * buttons. ShowWinner and the crash flow change Time.timeScale, and the scene-loading paths set it
 * back to 1 and clear or destroy the object named Track before leaving.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;
using SimpleJSON;
using static Communication;
using System.Collections.Generic;


public class DS_L6_GameController : MonoBehaviour
{

    /// <summary>
    /// Singleton set in Awake. Only the first instance to wake is stored, so a later duplicate
    /// never replaces it.
    /// </summary>
    public static DS_L6_GameController ins;

    /// <summary>
    /// Start overwrites these four arrays with tag and name lookups, so any values set in the
    /// inspector are replaced at runtime.
    /// </summary>
    [Header("Pit Check Points")]
    public GameObject[] pit_front;
    public GameObject[] wp_pit_front;
    public GameObject[] pit_Rear;
    public GameObject[] wp_pit_Rear;

    [Header("TopView Button")]
    public GameObject TV_Cockpit_Btn;
    /// <summary>
    /// Local positions for the cockpit button. Check_TopViewBtn_Pos picks one from the screen's
    /// height-to-width ratio.
    /// </summary>
    public Vector3 TV_iPhone_Pos;
    public Vector3 TV_ipad_Pos;

    [Space(10f)]
    public GameObject End_Panel;
    public GameObject Winner_Popup;
    public GameObject dsvPanel;
    public GameObject Lisence_Purchase_Dialog, License_Buy_Popup;
    public GameObject Shop_Message_Panel;
    public GameObject VictoryPodio_Popup;
    public GameObject RewardPanel;
    public GameObject loadingPanel;

    [Header("Stats")]
    public Transform StatsPanel;
    public Transform AllStats, statsLaps;
    /// <summary>
    /// Filled by UpdatePlayerStats when the player finishes inside the podium places.
    /// </summary>
    public Text statsPos, statsCCEarned, statsCCBalance, statsCrashes, statsStratparts;

    [Header("Top View Controller")]
    public GameObject TopView_Pannel;
    public Button L1_Button, L2_Button, R1_Button, R2_Button, F1_Button, F2_Button, ActivateControl_Btn;
    public bool isShowControls;
    public Text HUD_Speedometer_text;
    [SerializeField] Text HUD_Gear_Txt, Fuel_Indicator_Text;
    [SerializeField] TMP_Text tvGearText, tvFuelText;

    public RawImage OpenX_Ads_Img;

    public bool IsPlayerWin;

    [Header("GearBox")]
    public GameObject Gear_Box;

    [Space(10f)]
    public GameObject Crash_Panel;
    public Text Crash_Massage_Txt;

    [Header("AI Script")]
    public AIController AI;
    public BotController Bot;

    [Header("Chase Credits")]
    public Text ChaseCredits_Txt;
    public Text LapNo_Txt;
    public Text Test_Txt;
    /// <summary>
    /// Weather code read by WeatherUI and set by ChangeWeather: 0 none, 1 rain, 2 cloud, 3 sun.
    /// </summary>
    public int WeatherNo;
    /// <summary>
    /// Per-weather strength counters. ChangeWeather moves points between them and caps growth at 5,
    /// and WeatherUI shows the active one.
    /// </summary>
    public int sunnyWeather = 0;
    public int cloudyWeather = 0;
    public int rainyWeather = 0;

    public Image WeatherIndicator_IMG;
    public Sprite Rain_SP;
    public Sprite Cloud_SP;
    public Sprite Sun_SP;
    public GameObject rainWeatherVFX;


    public GameObject PitStopUI;
    public GameObject GarageTyer;
    public GameObject Garage_Color;
    public AudioClip ChangeTyer_SFX, Fuel_SFX, Engine_SFX, Drive_SFX;
    AudioSource aud;

    public GameObject[] BillBoards;
    public GameObject[] Sector_BillBoards;
    public L6_Billboards BillBoard_Manager;
    public Transform HumanPlayer_Pos;
    public GameObject[] PlayerTimeText;
    public GameObject[] SectorRecordText;
    public Text PAB_Txt;

    public Text L8_Player_1_Txt;
    public Text L8_Player_2_Txt;
    public Text L8_Player_3_Txt;
    /// <summary>
    /// Finishing position passed to L8_Update_Rewards. NextHeat_Btn_Active reads it to decide
    /// whether the next heat is open.
    /// </summary>
    public int MyHeatPosition;

    public Text NextLevel_Btn_Txt;
    /// <summary>
    /// Start at float.MaxValue so that any real time measured later is smaller than the initial
    /// record.
    /// </summary>
    public float sector1Record = float.MaxValue;
    public float sector2Record = float.MaxValue;
    public float sector3Record = float.MaxValue;
    public float trackRecord = float.MaxValue;

    public List<GameObject> reachOrder = new List<GameObject>();
    /// <summary>
    /// Pool of AI names that botName draws from without repeats. L8_Update_Rewards refills it on
    /// each call.
    /// </summary>
    List<string> bNameList;

    void Awake()
    {
        // Does not overwrite an existing instance, so the first controller to wake stays the one
        // other code reaches through ins.
        if (ins == null)
        {
            ins = this;
        }
    }
    void Start()
    {
        aud = GetComponent<AudioSource>();

        // Pit blockers are found by tag and pit waypoints by exact name. Both must be set before
        // the Lock_Pit calls below use them.
        pit_front = GameObject.FindGameObjectsWithTag("pit_f");
        wp_pit_front = FindGameObjectsWithName("wp_pit_f");
        pit_Rear = GameObject.FindGameObjectsWithTag("pit_r");
        wp_pit_Rear = FindGameObjectsWithName("wp_pit_r");
        // The front pit opens (blockers hidden, waypoints shown) and the rear pit closes (blockers
        // shown, waypoints hidden).
        Lock_Pit(0, false);
        Lock_Pit(1, true);
        End_Panel.SetActive(false);
        // Reads the car controller singleton, so DS_L6_CarController.ins must already be assigned
        // when this Start runs.
        HUD_Gear_Txt.text = DS_L6_CarController.ins.Gear_Multiplyer.ToString();
        GearBox_UI(0);
        Garage_Color.GetComponent<SpriteRenderer>().color = InfoControl.HumanPlayerCarColor;

        ChaseCredits_Txt.text = "Chase Credits : " + InfoControl.ChaseCredits;
        if (Communication.InfoControl.DS_Lap == 0)
        {
            LapNo_Txt.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            LapNo_Txt.transform.parent.gameObject.SetActive(true);
        }
        // The denominator is one less than maxLaps. For example, DS_Lap 2 with maxLaps 4 shows
        // "2/3".
        LapNo_Txt.text = Communication.InfoControl.DS_Lap.ToString() + "/" + (Communication.InfoControl.maxLaps - 1).ToString();

        HumanPlayer_Pos = GameObject.FindWithTag("Player").transform;

        // On level 5, BillBoards is resized to the manager's billboard count and filled with each
        // billboard's first child. These are the objects LookatBilboards turns toward the player.
        if (Communication.InfoControl.DS_LVL == 5)
        {
            BillBoard_Manager.Update_BillBoard_Text(1);
            NextLevel_Btn_Txt.text = " Track \n Building";
            Array.Resize(ref BillBoards, BillBoard_Manager.billboards.Length);
            for (int i = 0; i < BillBoard_Manager.billboards.Length; i++)
            {
                BillBoards[i] = BillBoard_Manager.billboards[i].transform.GetChild(0).gameObject;
            }
        }

        if (InfoControl.DS_LVL >= 5)
        {
            Sector_BillBoards = GameObject.FindGameObjectsWithTag("bigbill");
        }

        // Needs HumanPlayer_Pos and both billboard arrays to be set above. It runs once here, so
        // billboards do not follow the player afterwards.
        LookatBilboards();
        WeatherUI();

        PlayerTimeText = GameObject.FindGameObjectsWithTag("player_time_txt");
        SectorRecordText = GameObject.FindGameObjectsWithTag("sector_rec_txt");

        // From the second lap onward on levels up to 6, the robo-tagged BotController is taken
        // from the scene and the AI is marked as having all bots done.
        if (InfoControl.DS_Lap > 0 && InfoControl.DS_LVL <= 6)
        {
            Bot = GameObject.FindWithTag("robo").GetComponent<BotController>();
            AI.allBotsDone = true;
        }

        if (InfoControl.DS_LVL == 7)
        {
            VictoryPodio_Popup.SetActive(false);
        }

        // The balance label is the last child of the winner popup. It must be resolved before
        // UpdateChaseCredits_UI writes to it.
        PAB_Txt = Winner_Popup.transform.GetChild(Winner_Popup.transform.childCount - 1).GetComponent<Text>();
        UpdateChaseCredits_UI();

        if (InfoControl.DS_LVL == 6)
        {
            Lisence_Purchase_Dialog.SetActive(false);
            NextLevel_Btn_Txt.text = " Grand \n Prix";
        }

        Check_TopViewBtn_Pos();

        if (InfoControl.DS_LVL > 5)
        {
            loadingPanel.SetActive(false);
        }


    }

    void Check_TopViewBtn_Pos()
    {
        // The ratio is height over width, rounded to two decimals. For example, 1536x2048 gives
        // 0.75 and takes the wider 55 degree field of view, while 1170x2532 gives 0.46 and takes
        // 45.
        float screen_rotio = (float)Screen.height / (float)Screen.width;
        screen_rotio = (float)Math.Round(screen_rotio, 2);
        //0.74,0.70 Ipad , 0.64 iPhone
        //iPad  702 1280
        //iPhone 586 920
        if (screen_rotio >= 0.74f)
        {
            // The camera changed is the first child of the MainCamera-tagged object, not that
            // object itself.
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 55;
            Debug.Log("<color=lime>iPad Aspect Ratio: " + screen_rotio + "</color>");
            TV_Cockpit_Btn.transform.localPosition = TV_ipad_Pos;
        }
        else
        {
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 45;
            Debug.Log("<color=lime>iPhone Aspect Ratio: " + screen_rotio + "</color>");
            TV_Cockpit_Btn.transform.localPosition = TV_iPhone_Pos;
        }
    }

    public void DestroyTrack()
    {
        // Looks the track up by its object name. Exceptions from Destroy are logged and otherwise
        // ignored.
        GameObject track = GameObject.Find("Track");
        try
        {
            Destroy(track);
        }
        catch (Exception) { Debug.Log("Unable to destroy track!"); }
    }

    /// <summary>
    /// Both buttons load scene 9 at DS_LVL 7. The grand prix button also resets DS_SUB_LVL to 1,
    /// while the next-heat button keeps the current sub-level.
    /// </summary>
    public void Button_GrandPrix()
    {
        Communication.InfoControl.DS_LVL = 7;
        Communication.InfoControl.DS_SUB_LVL = 1;
        DestroyTrack();
        Load_Level(9);
    }
    public void Button_NextHeat()
    {
        Communication.InfoControl.DS_LVL = 7;
        DestroyTrack();
        Load_Level(9);
    }

    //Game Tester Test UI
    public void Update_Test_UI()
    {
        Test_Txt.text = "DS Level : " + Communication.InfoControl.DS_LVL + ", DS Lap : " + Communication.InfoControl.DS_Lap + ", DS Sub Lap : " + Communication.InfoControl.DS_SUB_LVL + ", Max Laps : " + Communication.InfoControl.maxLaps + ", MyLap : " + DS_L6_CarController.ins.MyCurrentLap;
    }

    public void UpdateChaseCredits_UI()
    {
        // "F0" drops the fraction, so a balance of 1234.6 shows as "1235 CC".
        PAB_Txt.text = "Player Account Balance: " + (Communication.InfoControl.ChaseCredits.ToString("F0") + " CC");
    }

    /// <summary>
    /// Takes a random name from bNameList and removes it, so names do not repeat within one podium.
    /// It returns an empty string once the list is used up. bNameList must already have been filled
    /// by L8_Update_Rewards.
    /// </summary>
    string botName()
    {
        if (bNameList.Count > 0)
        {
            int rand = UnityEngine.Random.Range(0, bNameList.Count);
            string bName = bNameList[rand];
            bNameList.RemoveAt(rand);
            return bName;
        }

        return "";
    }

    /// <summary>
    /// Fills the three podium slots with their prizes for the current DS_SUB_LVL. The slot matching
    /// pos gets the user's name and a stats update, and the other slots get random AI names. With
    /// pos outside 1..3, such as the default 0, all three slots get AI names and no stats are
    /// written.
    /// </summary>
    public void L8_Update_Rewards(int pos = 0)
    {
        MyHeatPosition = pos;
        bNameList = new List<string>(InfoControl.aiNames);
        float l1 = InitialSettingsForLevel.GrandPrixPrizeForLevel(InfoControl.DS_SUB_LVL, 1);
        float l2 = InitialSettingsForLevel.GrandPrixPrizeForLevel(InfoControl.DS_SUB_LVL, 2);
        float l3 = InitialSettingsForLevel.GrandPrixPrizeForLevel(InfoControl.DS_SUB_LVL, 3);

        // Any exception inside the slot filling is only logged, so the podium popup below still
        // opens.
        try
        {
            if (pos == 1)
            {
                L8_Player_1_Txt.text = InfoControl.UserName + "\n" + l1 + " CC";
                UpdatePlayerStats(pos, l1);
            }
            else
            {
                L8_Player_1_Txt.text = botName() + "\n" + l1 + " CC";
            }

            if (pos == 2)
            {
                L8_Player_2_Txt.text = InfoControl.UserName + "\n" + l2 + " CC";
                UpdatePlayerStats(pos, l2);
            }
            else
            {
                L8_Player_2_Txt.text = botName() + "\n" + l2 + " CC";
            }

            if (pos == 3)

            {
                L8_Player_3_Txt.text = InfoControl.UserName + "\n" + l3 + " CC";
                UpdatePlayerStats(pos, l3);
            }
            else
            {
                L8_Player_3_Txt.text = botName() + "\n" + l3 + " CC";
            }
        }
        catch (Exception e) { Debug.Log(e); }

        VictoryPodio_Popup.SetActive(true);

        // Ad Reward
        if (InfoControl.DS_LVL == 7)
        {
            // The ad scene is queued only at level 7.
            StartCoroutine(ShowSponserRewardAds());
        }

        // Must run after MyHeatPosition is set at the top of this method, because the button rule
        // reads it.
        NextHeat_Btn_Active();
    }

    private IEnumerator ShowSponserRewardAds()
    {
        // Realtime wait, so it still completes while ShowWinner has slowed Time.timeScale to
        // 0.0001.
        yield return new WaitForSecondsRealtime(3f);
        Debug.Log("Showing sponser reward ad popup");
        // Additive load of build index 24, so the race scene stays loaded underneath.
        SceneManager.LoadSceneAsync(24, LoadSceneMode.Additive);
    }

    void UpdatePlayerStats(int pos, float ccEarned = 0f)
    {
        statsPos.text = "#" + pos;
        statsCCEarned.text = "This race: " + InfoControl.FormatLargeNumber(ccEarned) + " CC";
        statsCCBalance.text = "Total Balance: " + InfoControl.FormatLargeNumber(InfoControl.ChaseCredits) + "CC";

        // Total race time is the sum of GetLaneTime for indices 0 to 3.
        float raceTime = 0;
        for (int l = 0; l < 4; l++)
        {
            raceTime += InfoControl.webAPIServives.prevStats.GetLaneTime(l);
        }
        float moveCount = InfoControl.webAPIServives.prevStats.TotalMoves();

        int botC = 0;
        // Runs bots.Length + 1 times, one row per racer. Row i shows position i + 1. The player
        // fills the row for pos, and bots fill the remaining rows in array order. For example,
        // with 3 bots and pos 2, rows show bot0, the player, bot1 and bot2. AllStats child 2 needs
        // at least that many children.
        for (int i = 0; i <= AIController.self.bots.Length; i++)
        {
            Transform childPlayerStats = AllStats.GetChild(2).GetChild(i);
            // botC advances only on bot rows, so skipping the player's row does not skip a bot.
            if (pos == i + 1)
            {
                childPlayerStats.GetChild(0).GetComponent<Text>().text = InfoControl.UserName;
                childPlayerStats.GetChild(1).GetComponent<Text>().text = pos.ToString();
                childPlayerStats.GetChild(2).GetComponent<Text>().text = raceTime.ToString("F2");
                childPlayerStats.GetChild(3).GetComponent<Text>().text = moveCount.ToString("F0");

                AllStats.GetChild(3).GetComponent<Text>().text = "#" + pos;
                AllStats.GetChild(5).GetComponent<Text>().text = InfoControl.FormatLargeNumber(ccEarned) + " CC\nEarned in this Race";
            }
            else
            {
                BotController bc = AIController.self.bots[botC].GetComponent<BotController>();
                childPlayerStats.GetChild(0).GetComponent<Text>().text = bc.botName;
                childPlayerStats.GetChild(1).GetComponent<Text>().text = (i + 1).ToString();
                childPlayerStats.GetChild(2).GetComponent<Text>().text = bc.totalRaceTime.ToString("F2");
                childPlayerStats.GetChild(3).GetComponent<Text>().text = bc.totalMoveCount.ToString("F0");
                botC++;
            }
            AllStats.GetChild(2).GetChild(i).gameObject.SetActive(true);
        }

        int loopCounter = 0;
        // Shows one stats row per lapInfo entry, in the dictionary's enumeration order. statsLaps
        // must have at least as many children as there are entries.
        foreach (KeyValuePair<int, Dictionary<string, string>> item in InfoControl.webAPIServives.prevStats.lapInfo)
        {
            int lapNo = item.Key;
            float laneTime = InfoControl.webAPIServives.prevStats.GetLaneTime(item.Key);
            // Despite the variable name, this value is the lap's move count from GetMovesPerLap.
            int avgTime = InfoControl.webAPIServives.prevStats.GetMovesPerLap(item.Key);

            statsLaps.GetChild(loopCounter).gameObject.SetActive(true);
            statsLaps.GetChild(loopCounter).GetChild(0).GetComponent<Text>().text = lapNo.ToString();
            statsLaps.GetChild(loopCounter).GetChild(1).GetComponent<Text>().text = laneTime.ToString("F2");
            statsLaps.GetChild(loopCounter).GetChild(2).GetComponent<Text>().text = avgTime.ToString();
            loopCounter++;

            Debug.Log($"LapNo: {lapNo}, LaneTime: {laneTime}, MovesPerLap: {avgTime}");
        }

        int crashCount = InfoControl.webAPIServives.prevStats.GetTotalCrashes();
        int stratpartsCount = InfoControl.webAPIServives.prevStats.GetTotalStratpartsUsed();
        statsCrashes.text = crashCount + " times";
        statsStratparts.text = stratpartsCount + " times";

        Debug.Log($"<color=orange>Lap Stats</color> Crashes: {crashCount}, Stratparts: {stratpartsCount}");
    }

    public void NextHeat_Btn_Active()
    {
        Button nextHeatBtn = VictoryPodio_Popup.transform.GetChild(1).GetComponent<Button>();

        // The required finish gets tighter each sub-level. Sub-level 1 needs position 4 or better,
        // 2 needs 3, 3 needs 2 and 4 needs a win. Sub-level 5 hides the button, and any other
        // sub-level leaves it unchanged. For example, position 3 opens the button in sub-level 2
        // but not in sub-level 3.
        switch (InfoControl.DS_SUB_LVL)
        {
            case 1:
                nextHeatBtn.interactable = (MyHeatPosition <= 4) ? true : false;
                break;
            case 2:
                nextHeatBtn.interactable = (MyHeatPosition <= 3) ? true : false;
                break;
            case 3:
                nextHeatBtn.interactable = (MyHeatPosition <= 2) ? true : false;
                break;
            case 4:
                nextHeatBtn.interactable = (MyHeatPosition <= 1) ? true : false;
                break;
            case 5:
                nextHeatBtn.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Opens the license popup and writes price and balance into its popup/desc text. The balance
    /// is tinted one color when it covers the price and another when it falls short.
    /// </summary>
    public void GetLicense()
    {
        License_Buy_Popup.SetActive(true);
        try
        {
            string ccColor = "#000000";

            if (Communication.InfoControl.ChaseCredits >= Communication.InfoControl.Race_Licence_Price)
            {
                ccColor = "#009922";
            }
            else if (Communication.InfoControl.ChaseCredits < Communication.InfoControl.Race_Licence_Price)
            {
                ccColor = "#ff0000";
            }

            License_Buy_Popup.transform.Find("popup/desc").GetComponent<Text>().text = "Get your driving license:\n\n" +
                    "License Price: \t\t\t\t" + Communication.InfoControl.Race_Licence_Price + "\n" +
                    "Available Balance: \t\t<color=" + ccColor + ">" +
                    Communication.InfoControl.ChaseCredits + "</color>";
        }
        catch (Exception e) { Debug.Log(e); }

    }

    //Show Instications
    public void Shop_Message_UI(bool activate, string title, string message)
    {
        // Every message shown here also clears the loading panel that the purchase buttons turn
        // on.
        loadingPanel.SetActive(false);
        Shop_Message_Panel.SetActive(activate);
        Shop_Message_Panel.transform.GetChild(0).GetComponent<Text>().text = title;
        Shop_Message_Panel.transform.GetChild(1).GetComponent<Text>().text = message;
    }

    //Shop Race License
    public void Shop_RaceLicense_Btn()
    {
        // A purchase starts only when the user is signed in, has no license flag and has no stored
        // race license receipt. Every other case shows a message instead.
        if (InfoControl.IsSignedIn)
        {
            if (!Communication.InfoControl.Has_Race_Licence)
            {
                Purchaser purchaser = Communication.InfoControl.purchaserSrc;
                if (!purchaser.hasRaceLicenseReceipt())
                {
                    // The loading panel stays up until something calls Shop_Message_UI or hides it
                    // directly.
                    loadingPanel.SetActive(true);
                    purchaser.BuyConsumable_IAP("rl", 0);
                }
                else
                {
                    Shop_Message_UI(true, "Buy Race License", "You already have Race License");
                }
            }
            else
            {
                Shop_Message_UI(true, "Buy Race License", "You already have Race License");
            }
        }
        else
        {
            Shop_Message_UI(true, "Buy Race License", "Please SignIn to your account first. . .");
        }
    }

    //Get ChaseCredits
    public void Shop_ChaseCredits_Btn()
    {
        // While signed in, this starts purchaserSrc.BuyConsumable_IAP with the same arguments as
        // the license button. Signed out, it shows the same sign-in message.
        if (InfoControl.IsSignedIn)
        {
            loadingPanel.SetActive(true);
            Communication.InfoControl.purchaserSrc.BuyConsumable_IAP("rl", 0);
        }
        else
        {
            loadingPanel.SetActive(false);
            Shop_Message_UI(true, "Buy Race License", "Please SignIn to your account first. . .");
        }
    }

    //Purchase Race Licence
    public void PurchaseLicense()
    {
        // Response handling is split between the two delegates below.
        Communication.InfoControl.webAPIServives.PurchaseLicense(true, new ServicesHandler.ResponseFunction(PurchaseSuccess), new ServicesHandler.ResponseFunction(PurchaseFail));
    }

    void PurchaseSuccess(string response)
    {
        Debug.Log("PurchaseSuccess :" + response);
        JSONNode reader = JSON.Parse(response);
        string status = reader["status"].Value;

        // Compares against the exact string "True", so any other status value, including "true",
        // takes the error branch.
        if (status == "True")
        {
            // Parsed with the invariant culture, so a decimal point is read the same on every
            // device locale. A missing or non-numeric value makes float.Parse throw before the
            // license flag is set.
            float TotalBalance = float.Parse(reader["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);
            Communication.InfoControl.Has_Race_Licence = true;
            Lisence_Purchase_Dialog.SetActive(false);
            License_Buy_Popup.SetActive(false);
        }
        else
        {
            // Rebuilds the popup text with the same balance coloring as GetLicense and appends the
            // server's error message.
            String errorMessage = reader["error"].Value;
            string ccColor = "#000000";
            if (Communication.InfoControl.ChaseCredits >= Communication.InfoControl.Race_Licence_Price)
            {
                ccColor = "#009922";
            }
            else if (Communication.InfoControl.ChaseCredits < Communication.InfoControl.Race_Licence_Price)
            {
                ccColor = "#ff0000";
            }

            License_Buy_Popup.transform.Find("popup/desc").GetComponent<Text>().text = "Get your driving license:\n\n" +
                    "License Price: \t\t\t\t" + Communication.InfoControl.Race_Licence_Price + "\n" +
                    "Available Balance: \t\t<color=" + ccColor + ">" +
                    (Communication.InfoControl.ChaseCredits) + "</color>\n<color=#ff0000>" + errorMessage + "</color>";
        }
    }

    void PurchaseFail(string response)
    {
        Debug.LogError(response);
    }

    public void Loading_Level(int level)
    {
        LoadingScreenManager.LoadScene(level);
    }

    /// <summary>
    /// Starts the load first and then sets DS_LVL to 7 whatever the target scene is.
    /// </summary>
    public void Load_Level(int level)
    {
        Loading_Level(level);
        Communication.InfoControl.DS_LVL = 7;

        try
        {
            // Empties the track of its children and resets its scale instead of destroying it. If
            // no Track object exists, the failed lookup is swallowed by the empty catch.
            GameObject track = GameObject.Find("Track");
            foreach (Transform item in track.transform)
            {
                Destroy(item.gameObject);
            }
            track.transform.localScale = new Vector3(1, 1, 1);
        }
        catch (Exception)
        {

        }

        // Puts time back to normal, because ShowWinner and the crash flow may have left it slowed.
        if (Time.timeScale != 1)
        {
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Collects every object whose name matches exactly, into an array sized to the match count.
    /// FindObjectsOfType returns only active objects, so inactive ones with the name are not
    /// included.
    /// </summary>
    GameObject[] FindGameObjectsWithName(string name)
    {
        int goCount = FindObjectsOfType<GameObject>().Length;
        GameObject[] gos = new GameObject[goCount];
        int index = 0;
        for (int i = 0; i < goCount; i++)
        {
            if (FindObjectsOfType<GameObject>()[i].name == name)
            {
                gos[index] = FindObjectsOfType<GameObject>()[i];
                index++;
            }
        }
        // Trims the array to the number of matches, so no null entries remain.
        Array.Resize(ref gos, index);

        return gos;
    }

    public void LookatBilboards()
    {
        for (int i = 0; i < BillBoards.Length; i++)
        {
            // Turns each billboard, or each sector billboard's first child, so its forward axis
            // faces the player's transform.
            BillBoards[i].transform.LookAt(HumanPlayer_Pos);
        }
        for (int i = 0; i < Sector_BillBoards.Length; i++)
        {
            Sector_BillBoards[i].transform.GetChild(0).LookAt(HumanPlayer_Pos);
        }
    }

    /// <summary>
    /// Writes each record text from the sector its track piece belongs to. The "00.00" format shows
    /// 5.3 as "05.30". Texts that resolve to sector 0 are left alone.
    /// </summary>
    public void UpdateSectorRecords()
    {
        for (int i = 0; i < SectorRecordText.Length; i++)
        {
            int SectorNo = GetSectorNumber(SectorRecordText[i]);
            if (SectorNo == 1)
            {
                SectorRecordText[i].GetComponent<TextMesh>().text = sector1Record.ToString("00.00");
            }
            else if (SectorNo == 2)
            {
                SectorRecordText[i].GetComponent<TextMesh>().text = sector2Record.ToString("00.00");
            }
            else if (SectorNo == 3)
            {
                SectorRecordText[i].GetComponent<TextMesh>().text = sector3Record.ToString("00.00");
            }
        }
    }

    /// <summary>
    /// Walks up from obj through at most ten parents to the first transform that has a
    /// TrackPieceSettings. Piece 7 maps to sector 1, pieces 12 or 13 to sector 2, pieces 0 or 1 to
    /// sector 3, and any other piece number to 0. The search stops at that first piece whatever its
    /// number.
    /// </summary>
    public int GetSectorNumber(GameObject obj)
    {
        Transform whichPiece = obj.transform;
        int sector = 0;

        for (int i = 0; i < 10; i++)
        {
            bool pieceFound;
            try
            {
                // When the component is missing, reading pieceNumber throws. The catch treats that
                // as "not found here" and the loop moves to the parent.
                TrackPieceSettings pieceNum = whichPiece.GetComponent<TrackPieceSettings>();
                if (pieceNum.pieceNumber == 7)
                {
                    sector = 1;
                    break;
                }
                else if (pieceNum.pieceNumber == 12 || pieceNum.pieceNumber == 13)
                {
                    sector = 2;
                    break;
                }
                else if (pieceNum.pieceNumber == 0 || pieceNum.pieceNumber == 1)
                {
                    sector = 3;
                }
                pieceFound = true;
            }
            catch (Exception)
            {
                pieceFound = false;
            }
            if (pieceFound)
                break;

            bool hasParent = true;
            try
            {
                // Above the root, parent is null, so the next pass throws inside both try blocks
                // and the loop ends with sector still 0.
                whichPiece = whichPiece.parent;
            }
            catch (Exception)
            {
                hasParent = false;
            }
            if (!hasParent)
                break;
        }

        return sector;
    }

    public void PitStop_Btn(string BtnName)
    {
        // Tyre buttons pass the same codes WeatherNo uses: rain 1, cloud 2, sun 3. Each refreshes
        // the weather UI and records the change against the car's ActualLap.
        if (BtnName == "rain")
        {
            DS_L6_CarController.ins.Change_Tyers(1);
            WeatherUI();
            Communication.InfoControl.gameStats.AddChangingTires(DS_L6_CarController.ins.ActualLap);

            aud.clip = ChangeTyer_SFX;
            aud.Play();
        }
        else if (BtnName == "cloud")
        {
            DS_L6_CarController.ins.Change_Tyers(2);
            WeatherUI();
            Communication.InfoControl.gameStats.AddChangingTires(DS_L6_CarController.ins.ActualLap);
            aud.clip = ChangeTyer_SFX;
            aud.Play();
        }
        else if (BtnName == "sun")
        {
            DS_L6_CarController.ins.Change_Tyers(3);
            WeatherUI();
            Communication.InfoControl.gameStats.AddChangingTires(DS_L6_CarController.ins.ActualLap);
            aud.clip = ChangeTyer_SFX;
            aud.Play();
        }
        else if (BtnName == "fuel")
        {
            DS_L6_CarController.ins.Refill_Fuel();
            Communication.InfoControl.gameStats.AddRefueling(DS_L6_CarController.ins.ActualLap);
            aud.clip = Fuel_SFX;
            aud.Play();
        }
        else if (BtnName == "engine")
        {
            // A motor repair clears the crash count, and GearBox_UI(0) then hides all three
            // gearbox damage markers.
            DS_L6_CarController.ins.CrashCount = 0;
            GearBox_UI(DS_L6_CarController.ins.CrashCount);
            Communication.InfoControl.gameStats.AddRepairingMotor(DS_L6_CarController.ins.ActualLap);
            aud.clip = Engine_SFX;
            aud.Play();
        }
        else if (BtnName == "drive")
        {
            aud.clip = Drive_SFX;
            aud.Play();
            // Leaving the pit plays its sound and then sends the "R1" steering command. Any other
            // button name does nothing.
            DS_L6_CarController.ins.Steering_Btn_Call("R1");
        }

    }

    public void WeatherUI()
    {
        Text WeatherNo_Txt = WeatherIndicator_IMG.gameObject.transform.GetChild(0).GetComponent<Text>();

        // Code 0 hides the indicator. Codes 1 to 3 show that weather's sprite and its own counter.
        // Any other value leaves the image as it was, but the lines after the switch still run.
        switch (WeatherNo)
        {
            case 0:
                WeatherIndicator_IMG.gameObject.SetActive(false);
                WeatherNo_Txt.text = "N";
                WeatherNo_Txt.color = Color.yellow;
                break;
            case 1:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                WeatherIndicator_IMG.sprite = Rain_SP;
                WeatherNo_Txt.text = rainyWeather.ToString();
                WeatherNo_Txt.color = Color.red;
                break;
            case 2:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                WeatherIndicator_IMG.sprite = Cloud_SP;
                WeatherNo_Txt.text = cloudyWeather.ToString();
                WeatherNo_Txt.color = Color.red;
                break;
            case 3:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                WeatherIndicator_IMG.sprite = Sun_SP;
                WeatherNo_Txt.text = sunnyWeather.ToString();
                WeatherNo_Txt.color = Color.red;
                break;
        }

        WeatherIndicator_IMG.SetNativeSize();
        // The weather effect object is told the same code every time the UI refreshes.
        rainWeatherVFX.GetComponent<ThunderFlash>().ChangeWeatherFX(WeatherNo);
    }

    /// <summary>
    /// Locked means blockers active and waypoints inactive, unlocked is the reverse. no 0 is the
    /// front pit and 1 the rear, and other values are ignored.
    /// </summary>
    public void Lock_Pit(int no, bool IsLocked)
    {
        switch (no)
        {
            case 0:
                if (IsLocked == true)
                {
                    for (int i = 0; i < pit_front.Length; i++)
                    {
                        pit_front[i].SetActive(true);
                    }
                    for (int i = 0; i < wp_pit_front.Length; i++)
                    {
                        wp_pit_front[i].SetActive(false);
                    }
                }
                else
                {
                    for (int i = 0; i < pit_front.Length; i++)
                    {
                        pit_front[i].SetActive(false);
                    }
                    for (int i = 0; i < wp_pit_front.Length; i++)
                    {
                        wp_pit_front[i].SetActive(true);
                    }
                }
                break;
            case 1:
                if (IsLocked == true)
                {
                    for (int i = 0; i < pit_Rear.Length; i++)
                    {
                        pit_Rear[i].SetActive(true);
                    }
                    for (int i = 0; i < wp_pit_Rear.Length; i++)
                    {
                        wp_pit_Rear[i].SetActive(false);
                    }
                }
                else
                {
                    for (int i = 0; i < pit_Rear.Length; i++)
                    {
                        pit_Rear[i].SetActive(false);
                    }
                    for (int i = 0; i < wp_pit_Rear.Length; i++)
                    {
                        wp_pit_Rear[i].SetActive(true);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Shows the first CC of the gearbox's three children. For example, 2 shows children 0 and 1
    /// and hides 2. Values outside 0..3 change nothing.
    /// </summary>
    public void GearBox_UI(int CC)
    {
        switch (CC)
        {
            case 0:
                Gear_Box.transform.GetChild(0).gameObject.SetActive(false);
                Gear_Box.transform.GetChild(1).gameObject.SetActive(false);
                Gear_Box.transform.GetChild(2).gameObject.SetActive(false);
                break;

            case 1:
                Gear_Box.transform.GetChild(0).gameObject.SetActive(true);
                Gear_Box.transform.GetChild(1).gameObject.SetActive(false);
                Gear_Box.transform.GetChild(2).gameObject.SetActive(false);
                break;

            case 2:
                Gear_Box.transform.GetChild(0).gameObject.SetActive(true);
                Gear_Box.transform.GetChild(1).gameObject.SetActive(true);
                Gear_Box.transform.GetChild(2).gameObject.SetActive(false);
                break;

            case 3:
                Gear_Box.transform.GetChild(0).gameObject.SetActive(true);
                Gear_Box.transform.GetChild(1).gameObject.SetActive(true);
                Gear_Box.transform.GetChild(2).gameObject.SetActive(true);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Toggles the top-view instrument panel and flips isShowControls. The button's color, text
    /// color and label are updated to offer the opposite action, and datapoint 54 is sent only when
    /// showing.
    /// </summary>
    void ShowHide()
    {
        if (isShowControls)
        {
            ActivateControl_Btn.image.color = Color.gray;
            ActivateControl_Btn.transform.GetChild(0).GetComponent<TMP_Text>().color = Color.white;
            ActivateControl_Btn.transform.GetChild(0).GetComponent<TMP_Text>().text = "SHOW \n Instruments";

            TopView_Pannel.SetActive(false);
            isShowControls = false;
        }
        else
        {
            ActivateControl_Btn.image.color = Color.white;
            ActivateControl_Btn.transform.GetChild(0).GetComponent<TMP_Text>().color = Color.black;
            ActivateControl_Btn.transform.GetChild(0).GetComponent<TMP_Text>().text = "HIDE \n Instruments";

            TopView_Pannel.SetActive(true);
            isShowControls = true;

            GameTester_DP(54);
        }
        // Always re-enables the toggle button, because Show_Tv(false) hides it.
        ActivateControl_Btn.gameObject.SetActive(true);
    }

    public void TopView_Control_Btn(string Button_Name)
    {
        if (Button_Name == "show")
        {
            ShowHide();
        }
        else
        {
            // Every name other than "show" goes to the car controller as a steering command. "SP"
            // also logs datapoint 93.
            DS_L6_CarController.ins.Steering_Btn_Call(Button_Name);

            if (Button_Name == "SP")
            {
                Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(93);
            }
        }
    }

    /// <summary>
    /// "l" and "r" turn both car angles by 60 degrees and "b" by 180 before repositioning, while
    /// "f" only repositions. For example, Rotate_Angle 90 with "r" becomes 150. Any input, even an
    /// unknown one, then resets the gear text to 1, closes the crash panel and restores time.
    /// </summary>
    public void Rotate_After_Crash(string s)
    {
        switch (s)
        {
            case "l":
                DS_L6_CarController.ins.RotationAngle_WP -= 60;
                DS_L6_CarController.ins.Rotate_Angle -= 60;
                DS_L6_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "r":
                DS_L6_CarController.ins.RotationAngle_WP += 60;
                DS_L6_CarController.ins.Rotate_Angle += 60;
                DS_L6_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "b":
                DS_L6_CarController.ins.RotationAngle_WP -= 180;
                DS_L6_CarController.ins.Rotate_Angle -= 180;
                DS_L6_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "f":
                DS_L6_CarController.ins.Reset_Position_AfterCrash();
                break;
        }
        HUD_Gear_Txt.text = "1";
        tvGearText.text = "1";
        Activate_Crash_Panel(false);
        Time.timeScale = 1;
    }

    public void Activate_Crash_Panel(bool Show)
    {
        Crash_Panel.SetActive(Show);
        // Keeps the car controller's flag in step with the panel's visibility.
        DS_L6_CarController.ins.IsCrashPanelActive = Show;
    }

    public void PlaySound(AudioClip SFX, bool IsLooped)
    {
        aud.clip = SFX;
        aud.loop = IsLooped;
        aud.Play();
    }
    public void StopSound()
    {
        // Fetches the AudioSource again, so stopping works even if Start has not yet assigned aud.
        aud = GetComponent<AudioSource>();

        aud.clip = null;
        aud.loop = false;
        aud.Stop();
    }
    public void Main_Menu_Btn()
    {
        Time.timeScale = 1;
        // The track object is destroyed only from level 6 upward before returning to scene 0.
        if (Communication.InfoControl.DS_LVL >= 6)
        {
            Destroy(GameObject.Find("Track"));
        }
        Loading_Level(0);
        
    }

    /// <summary>
    /// levelno n sets the next level's lock field to 1. For example, 0 sets DS_L1_Lock and 7 sets
    /// DS_L8_Lock. The state is saved even for values outside 0..7.
    /// </summary>
    public void Check_Winner(int levelno)
    {
        switch (levelno)
        {
            case 0:
                InfoControl.DS_L1_Lock = 1;
                break;
            case 1:
                InfoControl.DS_L2_Lock = 1;
                break;
            case 2:
                InfoControl.DS_L3_Lock = 1;
                break;
            case 3:
                InfoControl.DS_L4_Lock = 1;
                break;
            case 4:
                InfoControl.DS_L5_Lock = 1;
                break;
            case 5:
                InfoControl.DS_L6_Lock = 1;
                break;
            case 6:
                InfoControl.DS_L7_Lock = 1;
                break;
            case 7:
                InfoControl.DS_L8_Lock = 1;
                break;
        }
        InfoControl.Save();
    }

    public void ShowWinner(bool IsWinner)
    {
        if (IsWinner)
        {
            // Time is slowed almost to a stop rather than set to 0. The load paths and
            // Rotate_After_Crash set it back to 1.
            Time.timeScale = 0.0001f;
        }
        Winner_Popup.SetActive(IsWinner);
        dsvPanel.SetActive(IsWinner);
        UpdateChaseCredits_UI();
    }

    public void FuelText(string fNo)
    {
        // Both setters write the same value to the HUD label and the top-view label, keeping the
        // two views in step.
        Fuel_Indicator_Text.text = fNo;
        tvFuelText.text = fNo;
    }
    public void Gear_txt(string g_no)
    {
        HUD_Gear_Txt.text = g_no;
        tvGearText.text = g_no;
    }

    public void EndGame_UI(string EndMassage)
    {
        End_Panel.transform.GetChild(0).GetComponent<Text>().text = EndMassage;
        End_Panel.SetActive(true);

        // Only at level 7 or above with an "Out of Race" message, the end panel's second-child
        // button is rewired to destroy the track and load scene 0. RemoveAllListeners clears
        // listeners added at runtime, not ones set in the inspector.
        if (Communication.InfoControl.DS_LVL >= 7 && End_Panel.transform.GetChild(0).GetComponent<Text>().text.Contains("Out of Race"))
        {
            End_Panel.transform.GetChild(1).GetComponent<Button>().onClick.RemoveAllListeners();
            End_Panel.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
            {
                Destroy(GameObject.Find("Track"));
                LoadingScreenManager.LoadScene(0);
            });
        }
    }

    public void Repeat_Btn(int Level)
    {
        // Resets the lap counter to 1 so the repeated race starts from the first lap.
        InfoControl.DS_Lap = 1;
        if (InfoControl.DS_LVL == 7)
        {
            //Disable current pit block
            InitialSettingsForLevel.self.UpdatePitBlock();
        }

        Loading_Level(Level);
    }

    public void Winner_Next_Level_Btn(int i)
    {
        // Restores normal time that ShowWinner slowed, and restarts the lap count before loading
        // the next level.
        Time.timeScale = 1;
        InfoControl.DS_Lap = 1;

        if (InfoControl.DS_LVL >= 6)
        {
            Destroy(GameObject.Find("Track"));
        }
        Loading_Level(i);
    }

    public void Back_Btn()
    {
        Mathf.Round(DS_L6_CarController.ins.Rotate_Angle);
        try
        {
            // Destroy errors are logged, and the datapoint and scene-0 load still run afterwards.
            Destroy(GameObject.Find("Track"));
        }
        catch (Exception e) { Debug.Log(e.StackTrace); }
        Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(87);
        Loading_Level(0);
    }

    public void BtnShowStats()
    {
        Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(55);
        StatsPanel.gameObject.SetActive(true);
    }


    /// <summary>
    /// Showing is delayed through _wait. Hiding turns off the panel, its toggle button and the
    /// cockpit button at once.
    /// </summary>
    public void Show_Tv(bool Show)
    {
        if (Show)
        {
            StartCoroutine(_wait());
        }
        else
        {
            TopView_Pannel.SetActive(false);
            ActivateControl_Btn.gameObject.SetActive(false);
            TV_Cockpit_Btn.SetActive(false);
        }
    }
    /// <summary>
    /// Flips isShowControls before calling ShowHide, which flips it back, so the panel is redrawn
    /// in its current state without changing it. If it was hidden, it stays hidden with "SHOW"; if
    /// shown, it stays shown and datapoint 54 is sent. These waits use scaled time, so a slowed
    /// timeScale stretches them.
    /// </summary>
    IEnumerator _wait()
    {
        yield return new WaitForSeconds(0.2f);
        isShowControls = !isShowControls;
        ShowHide();
        yield return new WaitForSeconds(0.5f);
        TV_Cockpit_Btn.SetActive(true);
        GameTester_DP(53);

    }

    public void GameTester_DP(int dp)
    {
        Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(dp);
    }

    /// <summary>
    /// Moving toward newWeather first drains gear points from another positive counter, checked in
    /// a fixed order per case, and any overflow goes to the target. For example, rain with cloudy 2
    /// and gear 3 leaves cloudy 0 and adds 1 to rainy. Only when no other counter is positive does
    /// the target grow by gear, capped at 5.
    /// </summary>
    public void ChangeWeather(int gear, int newWeather)
    {
        switch (newWeather)
        {
            case 1:
                if (cloudyWeather > 0)
                {
                    cloudyWeather -= gear;
                    if (cloudyWeather < 0)
                    {
                        rainyWeather += -cloudyWeather;
                        cloudyWeather = 0;
                    }
                    else
                    {
                        rainyWeather += 0;
                    }
                }
                else if (sunnyWeather > 0)
                {
                    sunnyWeather -= gear;
                    if (sunnyWeather < 0)
                    {
                        rainyWeather += -sunnyWeather;
                        sunnyWeather = 0;
                    }
                    else
                    {
                        rainyWeather -= 0;
                    }
                }

                else if (rainyWeather >= 0)
                {
                    rainyWeather += gear;
                    if (rainyWeather > 5)
                    {
                        rainyWeather = 5;
                    }
                }
                break;
            case 2:
                if (sunnyWeather > 0)
                {
                    sunnyWeather -= gear;
                    if (sunnyWeather < 0)
                    {
                        cloudyWeather += -sunnyWeather;
                        sunnyWeather = 0;
                    }
                    else
                    {
                        cloudyWeather += 0;
                    }
                }
                else if (rainyWeather > 0)
                {
                    rainyWeather -= gear;
                    if (rainyWeather < 0)
                    {
                        cloudyWeather += -rainyWeather;
                        rainyWeather = 0;
                    }
                    else
                    {
                        cloudyWeather += 0;
                    }
                }

                else if (cloudyWeather >= 0)
                {
                    cloudyWeather += gear;
                    if (cloudyWeather > 5)
                    {
                        cloudyWeather = 5;
                    }
                }
                break;
            case 3:
                if (cloudyWeather > 0)
                {
                    cloudyWeather -= gear;
                    if (cloudyWeather < 0)
                    {
                        sunnyWeather += -cloudyWeather;
                        cloudyWeather = 0;
                    }
                    else
                    {
                        sunnyWeather += 0;
                    }
                }
                else if (rainyWeather > 0)
                {
                    rainyWeather -= gear;
                    if (rainyWeather < 0)
                    {
                        sunnyWeather += -rainyWeather;
                        rainyWeather = 0;
                    }
                    else
                    {
                        sunnyWeather += 0;
                    }
                }

                else if (sunnyWeather >= 0)
                {
                    sunnyWeather += gear;
                    if (sunnyWeather > 5)
                    {
                        sunnyWeather = 5;
                    }
                }
                break;
            default:
                break;
        }

        // Resolves the shown weather with cloud first, then sun, then rain, and falls back to 0
        // when every counter is zero. For example, all zero then sun with gear 2 gives sunny 2 and
        // WeatherNo 3.
        if (cloudyWeather > 0)
        {
            WeatherNo = 2;
        }
        else if (sunnyWeather > 0)
        {
            WeatherNo = 3;
        }
        else if (rainyWeather > 0)
        {
            WeatherNo = 1;
        }
        else
        {
            WeatherNo = 0;
        }

        // Each weather change is logged to the game sequence with zero positions, identity
        // rotations and the new code.
        Communication.InfoControl.gameSequence.AddGameSequence("", Vector3.zero, Vector3.zero, Quaternion.identity, Quaternion.identity, "weather", WeatherNo);
        WeatherUI();
    }
}
