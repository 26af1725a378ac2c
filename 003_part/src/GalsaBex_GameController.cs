/*
 * Runs the in-race UI and race flow for one scene: pit barriers, HUD gear and fuel text, weather,
 * billboards, crash recovery, license purchase, the victory podium and time-trial results. Awake
 * publishes one instance through the static ins. Start then gathers tagged scene objects, opens
 * the front pit and closes the rear one, sets up the HUD, and asks a web service for upcoming room
 * start times. Most state is read from and written to Communication.InfoControl,
 * GalsaBex_CarController.ins and MultiplayerGamePlay.self. GPE_Race_Complete advances the
 * tournament sub-level and then calls ActivateNextHeatButton, which reads the room times that
 * Start collected. ChangeWeather moves the weather counters and WeatherUI draws them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using SimpleJSON;
using Photon.Pun;
using ExitGames.Client.Photon;
using Photon.Realtime;

/// <summary>
/// Needs an AudioSource on the same GameObject, because Start and StopSound fetch it with
/// GetComponent and every sound call uses it.
/// </summary>
public class GalsaBex_GameController : MonoBehaviour {

    /// <summary>
    /// Awake sets this only while it is null, so the first instance wins. Any later instance keeps
    /// running but cannot be reached through ins.
    /// </summary>
    public static GalsaBex_GameController ins;

    [Header("Pit Check Points")]
    public GameObject[] pit_front;
    public GameObject[] wp_pit_front;
    public GameObject[] pit_Rear;
    public GameObject[] wp_pit_Rear;

    [Header("TopView Button")]
    public GameObject TV_Cockpit_Btn;
    public Vector3 TV_iPhone_Pos;
    public Vector3 TV_ipad_Pos;

    [Space(10)]
    public GameObject End_Panel;
    public GameObject Winner_Popup;
    public GameObject Lisence_Purchase_Dialog;
    public GameObject License_Buy_Popup;
    public GameObject VictoryPodio_Popup;
    public GameObject RewardPanel;
    public GameObject TimetrailPanel;
    /// <summary>
    /// Each record starts at float.MaxValue, so any real sector time is smaller.
    /// UpdateSectorRecords prints these fields with the "00.00" format.
    /// </summary>
    public float sector1Record = float.MaxValue;
    public float sector2Record = float.MaxValue;
    public float sector3Record = float.MaxValue;
    public float trackRecord = float.MaxValue;
    public Text vp_RaceComplete_Text;

    [Header("Top View Controller")]
    public GameObject TopView_Pannel;
    public Button L1_Button, L2_Button, R1_Button, R2_Button, F1_Button, F2_Button, S_Button, B_Button,ActivateControl_Btn;
    /// <summary>
    /// Read by ShowHide as "show the panel on this call". Each call flips it, and _wait flips it
    /// once more before calling ShowHide.
    /// </summary>
    bool isShowControls;
    public Text HUD_Speedometer_text;
    [SerializeField]
    private Text HUD_Gear_Txt, Fuel_Indicator_Text;

    [SerializeField]
    private TMP_Text tvGearText, tvFuelText;
    public RawImage OpenX_Ads_Img;
    public bool IsPlayerWin;

    [Header("GearBox")]
    public GameObject Gear_Box;

    [Space(10)]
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
    /// WeatherNo uses 0 for none, 1 for rain, 2 for cloud and 3 for sun, the same codes PitStop_Btn
    /// passes to Change_Tyers. Each counter is capped at 5 when ChangeWeather grows it.
    /// </summary>
    public int WeatherNo,sunnyWeather,cloudyWeather,rainyWeather;
    public Image WeatherIndicator_IMG;
    public Sprite Rain_SP, Cloud_SP, Sun_SP;
    /// <summary>
    /// rainWeatherVFX must carry a ThunderFlash component, which WeatherUI calls. Garage_Color must
    /// carry a SpriteRenderer, which Start tints with the player's car color.
    /// </summary>
    public GameObject rainWeatherVFX, PitStopUI,GarageTyer,Garage_Color;
    public AudioClip ChangeTyer_SFX, Fuel_SFX,Engine_SFX,Drive_SFX;
    AudioSource aud;

    //Function for BillBoards
    public GameObject[] BillBoards,Sector_BillBoards;
    public L6_Billboards BillBoard_Manager;
    public Transform HumanPlayer_Pos;
    public GameObject[] PlayerTimeText, SectorRecordText;
    public Text PAB_Txt;

    public List<GameObject> reachOrder = new List<GameObject>();


    [Header("Victory Podio")]
    public Text[] txtPosReward;
    public Text[] txtPosName;
    /// <summary>
    /// Start clears this, and GPE_Race_Complete sets it after the first coupon request. This limits
    /// the scene to one coupon request per controller instance.
    /// </summary>
    bool isCouponSent;

    public GameObject couponCode_messagePanel;

    /// <summary>
    /// Filled by GPE_couponWinner_Success. If the response holds several nodes, the last node's
    /// values are the ones kept.
    /// </summary>
    string gpe_positionInRace;
    string gpe_tournamentTitle;
    string gpe_roomName;
    string gpe_couponCode;

    /// <summary>
    /// GPE_Race_Complete copies GPE_lastHeatPos into this before calling ActivateNextHeatButton,
    /// whose switch compares it with the place limit for each sub-level.
    /// </summary>
    public int MyHeatPosition = 0;
    string gpe_postionText;
    /// <summary>
    /// roomSubLvl and roomDateTime are parallel lists: the entries at index i come from the same
    /// JSON node. They stay empty until the Start web request succeeds, and in that case
    /// ActivateNextHeatButton finds no start time.
    /// </summary>
    public List<int> roomSubLvl = new List<int>();
    public List<string> roomDateTime=new List<string>();

    [Header("Heat Result")]
    public GameObject resultsPanel;
    public Text txtResultPositions;
    public Text txtResultNames;
    public AudioClip VictoryPodioAudio;
    /// <summary>
    /// Only claims the static slot. Everything that depends on other objects waits for Start.
    /// </summary>
    private void Awake()
    {
        if (ins == null)
        {
            ins = this;
        }
    }

    void Start()
    {
        aud = GetComponent<AudioSource>();
        // Sound volume follows the global master volume. Btn_Play_VictoryPodio does the same for
        // the podium's own AudioSource.
        aud.volume = Communication.InfoControl.MasterVolume;

        pit_front = GameObject.FindGameObjectsWithTag("pit_f");
        wp_pit_front = FindGameObjectsWithName("wp_pit_f");
        pit_Rear = GameObject.FindGameObjectsWithTag("pit_r");
        wp_pit_Rear = FindGameObjectsWithName("wp_pit_r");
        // Opening pit 0 hides its barriers and shows its waypoints. Locking pit 1 does the
        // reverse, so only the front pit is usable at the start.
        Lock_Pit(0, false);
        Lock_Pit(1, true);

        End_Panel.SetActive(false);

        // The HUD gear label starts from the car's current Gear_Multiplyer, but the top-view label
        // is forced to "1". GearBox_UI(0) then switches off all three damage indicators.
        HUD_Gear_Txt.text = GalsaBex_CarController.ins.Gear_Multiplyer.ToString();
        tvGearText.text = "1";
        GearBox_UI(0);

        // Shares an engine damage value of 0 with the other players. The "engine" pit action sends
        // the same parameter after a repair.
        MultiplayerGamePlay.self.SetPlayerParam("motor", 0);
        Garage_Color.GetComponent<SpriteRenderer>().color = Communication.InfoControl.HumanPlayerCarColor;
        ChaseCredits_Txt.text = "Chase Credits : " + Communication.InfoControl.ChaseCredits;

        // The lap counter panel is shown only when DS_Lap is nonzero. The text is written either
        // way, for example "2/5" for lap 2 of 5.
        if (Communication.InfoControl.DS_Lap == 0)
        {
            LapNo_Txt.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            LapNo_Txt.transform.parent.gameObject.SetActive(true);
        }

        LapNo_Txt.text = Communication.InfoControl.DS_Lap + "/" + Communication.InfoControl.maxLaps;

        // Requires an object tagged "Player" in the scene, because LookatBilboards turns every
        // billboard toward this transform straight away.
        HumanPlayer_Pos = GameObject.FindWithTag("Player").transform;
        LookatBilboards();
        WeatherUI();

        //get all the billboards if game is multiplayer
        if (Communication.InfoControl.DS_LVL >= 6)
        {
            Sector_BillBoards = GameObject.FindGameObjectsWithTag("bigbill");
        }


        PlayerTimeText = GameObject.FindGameObjectsWithTag("player_time_txt");
        SectorRecordText = GameObject.FindGameObjectsWithTag("sector_rec_txt");

        // Must run after the two FindGameObjectsWithTag calls above, since it walks the arrays
        // they return.
        ResetSectorRecords();

        // A bot is looked up and started only on a counted lap at level 6 or below. The scene must
        // then contain an object tagged "robo" with a BotController.
        if (Communication.InfoControl.DS_Lap > 0 && Communication.InfoControl.DS_LVL <= 6)
        {
            Bot = GameObject.FindWithTag("robo").GetComponent<BotController>();
            Bot.ButtonCall();
        }

        UpdateChaseCredits_UI();
        Check_TopViewBtn_Pos();
        isCouponSent = false;
        // Asynchronous request. On "success", each node under data adds its "level", read with
        // int.Parse, to roomSubLvl and its "start_date" string to roomDateTime. Error responses
        // are only logged.
        Communication.InfoControl.webAPIServives.GPE_NextRoomTime_Call(Communication.InfoControl.GPE_TournamentID, (string resp) =>
        {
            JSONNode obj = JSON.Parse(resp);

            if (obj["status"].Value == "success")
            {
                var data = obj["data"];

                foreach (JSONNode node in data .Values)
                {
                    roomSubLvl.Add(int.Parse(node["level"].Value));
                    roomDateTime.Add(node["start_date"].Value);
                }
            }
        }, (string response) =>
        {
            Debug.Log(response);
        });
    }

    /// <summary>
    /// Tints the first child of every time and record text yellow. Reading .material gives each
    /// renderer its own material instance, so the tint does not spread to other objects sharing the
    /// asset.
    /// </summary>
    public void ResetSectorRecords()
    {
        for (int i = 0; i < PlayerTimeText.Length; i++)
        {
            PlayerTimeText[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = Color.yellow;
        }

        for (int i = 0; i < SectorRecordText.Length; i++)
        {
            SectorRecordText[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = Color.yellow;
        }
    }

	/// <summary>
	/// Plays VictoryPodioAudio on the podium popup's own AudioSource, at the master volume. The
	/// controller's own audio is left alone.
	/// </summary>
	public void  Btn_Play_VictoryPodio()
	{
        AudioSource VP_Source = VictoryPodio_Popup.GetComponent<AudioSource>();
        VP_Source.volume = Communication.InfoControl.MasterVolume;
        VP_Source.clip = VictoryPodioAudio;
        VP_Source.Play();
    }


    void Check_TopViewBtn_Pos()
    {
        // Uses height divided by width, rounded to two decimals. For example, 1536/2048 = 0.75
        // takes the wide branch with a field of view of 55, while 1170/2532 ≈ 0.46 takes the
        // narrow branch with 45.
        float aspect_Ratio = (float)Screen.height / (float)Screen.width;
        aspect_Ratio = (float)Math.Round(aspect_Ratio, 2);
        if (aspect_Ratio >= 0.74f)
        {
            // The camera that gets the new field of view is the first child of the object tagged
            // MainCamera, not that object itself.
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 55;
            Debug.Log("<color=lime>iPad Aspect Ratio: " + aspect_Ratio + "</color>");
            TV_Cockpit_Btn.transform.localPosition = TV_ipad_Pos;
        }
        else
        {
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 45;
            Debug.Log("<color=lime>iPhone Aspect Ratio: " + aspect_Ratio + "</color>");
            TV_Cockpit_Btn.transform.localPosition = TV_iPhone_Pos;
        }
    }

    public void GPE_Race_Complete()
    {
        // The sub-level is raised before anything else reads it. Finishing sub-level 0 therefore
        // makes every check below, and ActivateNextHeatButton, see 1.
        Communication.InfoControl.GPE_SUB_LVL++;
        Debug.Log("GPE_Race_Complete: Saving tournamet ID: " + Communication.InfoControl.GPE_TournamentID);
        // Stores the tournament ID under "gpe_tID" in PlayerPrefs, so it outlives the scene.
        PlayerPrefs.SetInt("gpe_tID", Communication.InfoControl.GPE_TournamentID);

        Communication.InfoControl.GPE_lastHeatPos = MultiplayerGamePlay.self.MyPositionInRace;
        Communication.InfoControl.Win_Date_Time =  DateTime.UtcNow.ToString();

        // The completion request goes out only when the podium text exists. Its callback appends
        // the server's status on a new line under the time message.
        if (vp_RaceComplete_Text != null)
        {
            vp_RaceComplete_Text.text = "Race Complete Time (UTC)\n" + Communication.InfoControl.Win_Date_Time + "\nYou have 3 minutes to get Join Next Round\nUse your Email as Code & Get Ready !!!";
            Communication.InfoControl.webAPIServives.GPE_Race_Complete_Call((string respSuccess) =>
            {
                Debug.Log(respSuccess);
                JSONNode obj = JSON.Parse(respSuccess);
                vp_RaceComplete_Text.text = vp_RaceComplete_Text.text + "\n" + obj["status"].Value;
            },
             (string respError) =>
            {
                Debug.Log(respError);
            });
        }

        
        //only send mail for heat, semi, final
        if(Communication.InfoControl.GPE_SUB_LVL<=2)
        {
            int playerPos = Communication.InfoControl.GPE_lastHeatPos;
            if (playerPos > 0 && playerPos < 4)
            {
                Debug.Log(playerPos + " <color=lime>GPE Race Complete Time: </color>" + Communication.InfoControl.Win_Date_Time);

                if (playerPos == 1) gpe_postionText = "40%";
                if (playerPos == 2) gpe_postionText = "30%";
                if (playerPos == 3) gpe_postionText = "20%";

                if (!isCouponSent && Communication.InfoControl.DS_LVL == 22)
                {
                    Communication.InfoControl.webAPIServives.GPE_CouponWinner_Call(
                  playerPos,
                  Communication.InfoControl.GPE_TournamentID,
                  Communication.InfoControl.GPE_RoomID,
                  GPE_couponWinner_Success, GPE_couponWinner_fail);
                    isCouponSent = true;
                }
            }
        }

        Debug.Log("GPE End of Race: " + Communication.InfoControl.GPE_SUB_LVL);
        // GPE_tID and GPE_subLvl are parallel lists. A known tournament has its sub-level
        // overwritten at the same index, and a new one appends one entry to each list so the
        // indexes stay aligned.
        if (Communication.InfoControl.GPE_tID.Contains(Communication.InfoControl.GPE_TournamentID))
        {
            int id = Communication.InfoControl.GPE_tID.IndexOf(Communication.InfoControl.GPE_TournamentID);
            Communication.InfoControl.GPE_subLvl[id] = Communication.InfoControl.GPE_SUB_LVL;
            Debug.Log(id + ": GPE tID.Contains: " + Communication.InfoControl.GPE_subLvl[id]);
        }
        else
        {
            Communication.InfoControl.GPE_tID.Add(Communication.InfoControl.GPE_TournamentID);
            Communication.InfoControl.GPE_subLvl.Add(Communication.InfoControl.GPE_SUB_LVL);
            Debug.Log("GPE No tID");
        }

		// Order matters here: the heat position is set first, then the button logic runs, and
		// InfoControl is saved last, so the saved state includes the new sub-level.
		MyHeatPosition = Communication.InfoControl.GPE_lastHeatPos;
		ActivateNextHeatButton ();
        Communication.InfoControl.Save();
    }

    /// <summary>
    /// Builds a rich-text message from the last data node and writes it into the Text on child 1 of
    /// the coupon panel. A status other than "success" shows nothing.
    /// </summary>
    private void GPE_couponWinner_Success(string response)
    {
        Debug.Log("GPE_couponWinner_Success: " + response);

        JSONNode resultData = JSON.Parse(response);
        if (resultData["status"].Value == "success")
        {
            var data = resultData["data"];
            foreach (JSONNode node in data.Values)
            {
                gpe_positionInRace = node["position"].Value;
                gpe_tournamentTitle = node["tournamnet"].Value;
                gpe_roomName = node["room_title"].Value;
                gpe_couponCode = node["coupon_position"].Value;
            }

            string messageTxt = "\n<color=lime>"+ Communication.InfoControl.UserName+"</color> you got "+ gpe_postionText+" Coupon Code\n" +
                "\nPosition: <color=orange>" + gpe_positionInRace + "</color>" +
                "\nTournament Title: <color=orange>" + gpe_tournamentTitle + "</color>" +
                "\nRoom Name: <color=orange>" + gpe_roomName + "</color>" +
                "\nCoupon Code: <color=orange>" + gpe_couponCode + "</color>" +
                "\n\n<color=yellow><i><size=10>kindly check your email for further details*</size></i></color>";

            //activate the message panel
            couponCode_messagePanel.SetActive(true);
            couponCode_messagePanel.transform.GetChild(1).GetComponent<Text>().text = messageTxt;
        }
    }

    private void GPE_couponWinner_fail(string response)
    {
        Debug.Log("GPE_couponWinner_fail: " + response);
    }
    /// <summary>
    /// Looks up the object named "Track" and destroys it. If Destroy throws, the exception is
    /// logged and swallowed.
    /// </summary>
    public void DestroyTrack()
    {
        GameObject track1 = GameObject.Find("Track");
        try
        {
            Destroy(track1);
        }
        catch (Exception)
        {
            Debug.Log("Unable to destroy track!");
        }
    }

    public void Update_Test_UI()
    {
        // At level 22 the debug line shows the tournament sub-level. At any other level it shows
        // DS_SUB_LVL.
        int SL = Communication.InfoControl.DS_SUB_LVL;
        if (Communication.InfoControl.DS_LVL == 22)
        {
            SL = Communication.InfoControl.GPE_SUB_LVL;
        }

        Test_Txt.text = "DS Level : " + Communication.InfoControl.DS_LVL + ", DS Lap : " + Communication.InfoControl.DS_Lap + ", DS Sub Lap : " + SL + ", Max Laps : " + Communication.InfoControl.maxLaps + ", MyLap : "+GalsaBex_CarController.ins.MyCurrentLap;
    }


    public void UpdateChaseCredits_UI()
    {
        // "F0" rounds the balance to a whole number, so 1234.6 is shown as "1235 CC".
        PAB_Txt.text = "Player Account Balance: " + Communication.InfoControl.ChaseCredits.ToString("F0") + " CC";
    }

    void ActivateNextHeatButton()
    {
        Debug.Log("ActivateNextHeatButton : " + Communication.InfoControl.GPE_SUB_LVL);
        // The next-heat button must be child 1 of the victory podium popup, and the popup must
        // carry a GPE_NextHeatTimmer.
        GameObject obj = VictoryPodio_Popup.transform.GetChild(1).gameObject;
        GPE_NextHeatTimmer gpeTimer = VictoryPodio_Popup.GetComponent<GPE_NextHeatTimmer>();
        Button but = obj.GetComponent<Button>();
        if (obj == null) return;

        int GPE_SUB_LVL = Communication.InfoControl.DS_SUB_LVL;
        if (Communication.InfoControl.DS_LVL == 22)
        {
            GPE_SUB_LVL = Communication.InfoControl.GPE_SUB_LVL;
            if (GPE_SUB_LVL > 3)
            {
                obj.SetActive(false);
                gpeTimer.TimmerText.gameObject.SetActive(false);
                gpeTimer.JoinText.gameObject.SetActive(false);
            }
            else if (GPE_SUB_LVL>0 && GPE_SUB_LVL <= 3)
            {
                //next room start time
                int foundIndex = roomSubLvl.IndexOf(GPE_SUB_LVL);
                Debug.Log(GPE_SUB_LVL+" IndexOf : "+foundIndex);
                if (foundIndex >= 0 && foundIndex < roomDateTime.Count)
                {
                    string dateTime = roomDateTime[foundIndex];
                    gpeTimer.Init(dateTime);
                }
            }
        }
        else
        {
            // Outside level 22 the button is disabled first, so it ends up enabled only if a
            // switch case below qualifies. At level 22 it keeps whatever interactable state it
            // already had unless a case enables it.
            but.interactable = false;
        }

        // The sub-level reached sets how deep a heat position still qualifies: 1 needs top 4, 2
        // top 3, 3 top 2, 4 only first. Returning early leaves the button enabled.
        switch(GPE_SUB_LVL)
        {
            case 0:

                break;
            case 1:
                if (MyHeatPosition <= 4)
                {
                    but.interactable = true;
                    return;
                }
                break;
            case 2:
                if (MyHeatPosition <= 3)
                {
                    but.interactable = true;
                    return;
                }
                break;
            case 3:
                if (MyHeatPosition <= 2)
                {
                    but.interactable = true;
                    return;
                }
                break;
            case 4:
                if (MyHeatPosition <= 1)
                {
                    but.interactable = true;
                    return;
                }
                break;
            case 5:
            case 6:
            case 7:
                // Sub-levels 5 to 7 hide the button completely, whatever the position.
                obj.SetActive(false);
                break;
        }
    }

    public void GetLicense()
    {
        // The popup is shown before its text is built, so if the "popup/desc" lookup throws, the
        // popup still opens with its old text.
        License_Buy_Popup.SetActive(true);
        try
        {
            string color = "#000000";
            // The balance is colored green when credits cover the price and red when they do not.
            if (Communication.InfoControl.ChaseCredits >= Communication.InfoControl.Race_Licence_Price) color = "#009922";
            else if (Communication.InfoControl.ChaseCredits < Communication.InfoControl.Race_Licence_Price) color = "#ff0000";

            License_Buy_Popup.transform.Find("popup/desc").GetComponent<Text>().text = "Get your driving license:\n\nLicense Price: \t\t\t\t" + Communication.InfoControl.Race_Licence_Price + "\nAvailable Balance: \t\t<color=" + color + ">" + Communication.InfoControl.ChaseCredits + "</color>";
        }
        catch (Exception)
        {

        }
    }

    public void PurchaseLicense()
    {
        // The response is routed to PurchaseSuccess or PurchaseFail below.
        Communication.InfoControl.webAPIServives.PurchaseLicense(true, PurchaseSuccess, PurchaseFail);
    }

    void PurchaseSuccess(string response)
    {
        Debug.Log("PurchaseSuccess :" + response);
        JSONNode respData = JSON.Parse(response);
        // Success is the literal string "True". If TotalBalance is missing or not numeric,
        // float.Parse throws before Has_Race_Licence is set and before the dialogs close.
        if (respData["status"].Value == "True")
        {
            float fTotalBalance = float.Parse(respData["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);
            Communication.InfoControl.Has_Race_Licence = true;
            Lisence_Purchase_Dialog.SetActive(false);
            License_Buy_Popup.SetActive(false);
        }
        else
        {
            // On refusal the same price and balance text is rebuilt, with the server's error
            // appended in red.
            string err = respData["error"].Value;

            string color = "#000000";
            if (Communication.InfoControl.ChaseCredits >= Communication.InfoControl.Race_Licence_Price) color = "#009922";
            else if (Communication.InfoControl.ChaseCredits < Communication.InfoControl.Race_Licence_Price) color = "#ff0000";

            License_Buy_Popup.transform.Find("popup/desc").GetComponent<Text>().text = "Get your driving license:\n\nLicense Price: \t\t\t\t" + Communication.InfoControl.Race_Licence_Price + "\nAvailable Balance: \t\t<color=" + color + ">" + Communication.InfoControl.ChaseCredits + "</color>"+"\n<color=#ff0000>"+err+"</color>";
        }
    }

    void PurchaseFail(string response)
    {
        Debug.LogError(response);
    }

    public void Loading_Level(int level)
    {
        // Every scene change in this class goes through this call to the loading screen.
        LoadingScreenManager.LoadScene(level);
    }

    public void Load_Level(int level)
    {
        Loading_Level(level);
        // Sets DS_LVL to 7 right after the load starts. It then empties the "Track" object and
        // resets its scale to 1. If no Track exists, the resulting exception is swallowed.
        Communication.InfoControl.DS_LVL = 7;
        try
        {
            GameObject track1 = GameObject.Find("Track");

            foreach (Transform child in track1.transform)
            {
                // Destroy is deferred by Unity until after the current frame's update, so removing
                // children while iterating the transform does not break the loop.
                Destroy(child.gameObject);
            }

            track1.transform.localScale = new Vector3(1, 1, 1);
        }
        catch (Exception)
        {

        }
    }

    GameObject[] FindGameObjectsWithName(string name)
    {
        // Matches exact, case-sensitive names among the objects that FindObjectsOfType returns,
        // which leaves out inactive ones. The array is sized for all objects, then shrunk to the
        // number of matches. For example, 3 matches among 500 objects gives a length of 3.
        int structCount = GameObject.FindObjectsOfType<GameObject>().Length;
        GameObject[] GameObjectInfo = new GameObject[structCount];
        int numberOfObjs = 0;

        for (int i = 0; i < structCount; i++)
        {
            if (GameObject.FindObjectsOfType<GameObject>()[i].name == name)
            {
                GameObjectInfo[numberOfObjs] = GameObject.FindObjectsOfType<GameObject>()[i];
                numberOfObjs++;
            }
        }
        System.Array.Resize(ref GameObjectInfo, numberOfObjs);
        return GameObjectInfo;
    }

    /// <summary>
    /// Plain billboards turn as a whole. Sector billboards turn only their first child. Start calls
    /// this once, after HumanPlayer_Pos is set.
    /// </summary>
    public void LookatBilboards()
    {
        for (int i = 0; i < BillBoards.Length; i++)
        {
            BillBoards[i].transform.LookAt(HumanPlayer_Pos);
        }

        for (int i = 0; i < Sector_BillBoards.Length; i++)
        {
            Sector_BillBoards[i].transform.GetChild(0).LookAt(HumanPlayer_Pos);
        }
    }

	public void UpdateSectorRecords()
	{
        // Record boards are tinted with the player's car color from GetColorByID.
        Color myColor = GetColorByID(Communication.InfoControl.Color_No);

        int i = 0;
        foreach (GameObject obj in SectorRecordText)
        {
            GameObject _obj = obj;

            // The index i runs alongside the foreach, so SectorRecordText[i] is the same object as
            // obj. Sector 0 shows sector3Record, 1 shows sector1Record and 2 shows sector2Record.
            // Any other number leaves the board unchanged.
            int SectorNo = GetSectorNumber(SectorRecordText[i]);
            Debug.Log("Sector No: " + SectorNo);
            switch (SectorNo)
            {
                case 0:
                    
                    SectorRecordText[i].GetComponent<TextMesh>().text = sector3Record.ToString("00.00");
                    SectorRecordText[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = myColor;
                    break;
                case 1:
                    
                    SectorRecordText[i].GetComponent<TextMesh>().text = sector1Record.ToString("00.00");
                    SectorRecordText[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = myColor;
                    break;
                case 2:
                   
                    SectorRecordText[i].GetComponent<TextMesh>().text = sector2Record.ToString("00.00");
                    SectorRecordText[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = myColor;
                    break;
            }

            i++;
        }
	}

    /// <summary>
    /// Climbs at most ten levels up the hierarchy looking for a TrackPieceSettings. A missing
    /// component makes .sectorNumber throw, which is caught, and the search moves to the parent.
    /// Example: a piece with sectorNumber 2 two levels up returns 2 on the third pass.
    /// </summary>
    public int GetSectorNumber(GameObject obj)
    {
        Transform trans = obj.transform;

        int sector = 0;

        for (int i = 0; i < 10; i++)
        {
            bool flag = true;
            try
            {
                sector = trans.GetComponent<TrackPieceSettings>().sectorNumber;
                break;
            }
            catch (Exception)
            {

            }

            // Past the root, trans is null. The next pass's GetComponent throws and is caught,
            // then .parent throws, which clears flag and ends the loop. If nothing is found, the
            // result is 0.
            try
            {
                trans = trans.parent;
            }
            catch (Exception)
            {
                flag = false;
            }

            if (!flag)
            {
                break;
            }

        }

        return sector;
    }

	public void PitStop_Btn(string BtnName)
	{
		switch (BtnName)
		{
            // Tyre codes 1, 2 and 3 match the WeatherNo values for rain, cloud and sun. Each
            // change redraws the weather UI and is logged against the current lap in gameStats.
            case "rain":
                GalsaBex_CarController.ins.Change_Tyers(1);
                WeatherUI();
                Communication.InfoControl.gameStats.AddChangingTires(GalsaBex_CarController.ins.ActualLap);
                aud.clip = ChangeTyer_SFX;
                aud.Play();
                break;
            case "cloud":
                GalsaBex_CarController.ins.Change_Tyers(2);
                WeatherUI();
                Communication.InfoControl.gameStats.AddChangingTires(GalsaBex_CarController.ins.ActualLap);
                aud.clip = ChangeTyer_SFX;
                aud.Play();

                break;
            case "sun":
                GalsaBex_CarController.ins.Change_Tyers(3);
                WeatherUI();
                Communication.InfoControl.gameStats.AddChangingTires(GalsaBex_CarController.ins.ActualLap);
                aud.clip = ChangeTyer_SFX;
                aud.Play();
                break;
            case "fuel":
                GalsaBex_CarController.ins.Refill_Fuel();
                Communication.InfoControl.gameStats.AddRefueling(GalsaBex_CarController.ins.ActualLap);
                aud.clip = Fuel_SFX;
                aud.Play();
                break;
            case "engine":
                // A motor repair sets CrashCount to 0, clears the three damage indicators, and
                // shares the value 0 as "motor" with the other players.
                GalsaBex_CarController.ins.CrashCount = 0;
                GearBox_UI(GalsaBex_CarController.ins.CrashCount);
                MultiplayerGamePlay.self.SetPlayerParam("motor", GalsaBex_CarController.ins.CrashCount);
                Communication.InfoControl.gameStats.AddRepairingMotor(GalsaBex_CarController.ins.ActualLap);
                aud.clip = Engine_SFX;
                aud.Play();
                break;
            case "drive":
                aud.clip = Drive_SFX;
                aud.Play();
                // The pit exit steers right for even player indexes and left for odd ones.
                if (MultiplayerGamePlay.self.myIndex % 2 == 0)
                {
                    GalsaBex_CarController.ins.Steering_Btn_Call("R1");
                }else GalsaBex_CarController.ins.Steering_Btn_Call("L1");
                break;
        }
	}

    public void WeatherUI()
    {
        // The counter label must be child 0 of the indicator image. Weather 0 hides the image and
        // shows "N". The other codes show that weather's counter in red with the matching sprite.
        Text weatherIndicatorText = WeatherIndicator_IMG.gameObject.transform.GetChild(0).GetComponent<Text>();
        switch (WeatherNo)
        {
            case 0:
                WeatherIndicator_IMG.gameObject.SetActive(false);
                
                weatherIndicatorText.text ="N";
                weatherIndicatorText.color = Color.yellow;
                break;

            case 1:
                WeatherIndicator_IMG.gameObject.SetActive(true);
               
                weatherIndicatorText.text = rainyWeather.ToString();
                weatherIndicatorText.color = Color.red;
                WeatherIndicator_IMG.sprite = Rain_SP;
                break;

            case 2:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                WeatherIndicator_IMG.sprite = Cloud_SP;
                weatherIndicatorText.text = cloudyWeather.ToString();
                weatherIndicatorText.color = Color.red;
                break;

            case 3:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                WeatherIndicator_IMG.sprite = Sun_SP;
                weatherIndicatorText.text = sunnyWeather.ToString();
                weatherIndicatorText.color = Color.red;
                break;

        }
        // The image is resized to the chosen sprite, and the weather effect receives the code even
        // when it is outside 0 to 3.
        WeatherIndicator_IMG.SetNativeSize();
        rainWeatherVFX.GetComponent<ThunderFlash>().ChangeWeatherFX(WeatherNo);
    }
    /// <summary>
    /// no 0 selects the front pit and no 1 the rear. Locking shows the barrier objects and hides
    /// the waypoints, and unlocking does the reverse. Any other number does nothing.
    /// </summary>
    public void Lock_Pit(int no,bool IsLocked)
    {
        switch(no)
        {
            case 0:
                if (IsLocked)
                {
                    for (int i = 0; i < pit_front.Length;i++)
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
                if (IsLocked)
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
    /// CC is the number of damage indicators to light, from left to right: 2 lights children 0 and
    /// 1. Values outside 0 to 3 leave the indicators as they are.
    /// </summary>
    public void GearBox_UI(int CC)
    {
        switch(CC)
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
        }
    }

    /// <summary>
    /// A true flag shows the panel with a white button labelled "HIDE". A false flag hides it with
    /// a gray button labelled "SHOW". The flag is then inverted, and the toggle button is made
    /// visible in both cases.
    /// </summary>
    void ShowHide()
    {
        if (isShowControls == true)
        {
            ActivateControl_Btn.image.color = Color.white;
            ActivateControl_Btn.transform.GetChild(0).GetComponent<TMP_Text>().color = Color.black;
            ActivateControl_Btn.transform.GetChild(0).GetComponent<TMP_Text>().text = "HIDE \n Instruments";
            TopView_Pannel.SetActive(true);
            isShowControls = false;
        }
        else
        {
            ActivateControl_Btn.image.color = Color.gray;
            ActivateControl_Btn.transform.GetChild(0).GetComponent<TMP_Text>().color = Color.white;
            ActivateControl_Btn.transform.GetChild(0).GetComponent<TMP_Text>().text = "SHOW \n Instruments";
            TopView_Pannel.SetActive(false);
            isShowControls = true;
        }
        ActivateControl_Btn.gameObject.SetActive(true);
    }
    /// <summary>
    /// "show" toggles the instrument panel. Any other name is passed to the car as a steering
    /// command, for example "L1" or "R2".
    /// </summary>
    public void TopView_Control_Btn(string Button_Name)
    {
        if (Button_Name == "show")
        {
            ShowHide();
        }
        else
        {
            GalsaBex_CarController.ins.Steering_Btn_Call(Button_Name);
        }
    }

    public void Rotate_After_Crash(string s)
    {
        // "l" and "r" turn both angles by 60 degrees, "b" turns back by 180, and "f" keeps the
        // heading. Every case then resets the car's position. Any other string skips the reset but
        // still runs the lines below.
        switch (s)
        {
            case "l":
                GalsaBex_CarController.ins.RotationAngle_WP -= 60f;
                GalsaBex_CarController.ins.Rotate_Angle -= 60f;
                GalsaBex_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "r":
                GalsaBex_CarController.ins.RotationAngle_WP += 60f;
                GalsaBex_CarController.ins.Rotate_Angle += 60f;
                GalsaBex_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "b":
                GalsaBex_CarController.ins.RotationAngle_WP -= 180f;
                GalsaBex_CarController.ins.Rotate_Angle -= 180f;
                GalsaBex_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "f":
                GalsaBex_CarController.ins.Reset_Position_AfterCrash();
                break;
        }
        // After a crash the gear labels read "1", the crash panel closes, and normal time scale is
        // restored.
        HUD_Gear_Txt.text = "1";
        tvGearText.text = "1";
        Activate_Crash_Panel(false);
        Time.timeScale = 1;
    }

    public void Activate_Crash_Panel(bool Show)
    {
        Crash_Panel.SetActive(Show);
        // Keeps the car's flag in step with the panel, so the car can tell that the crash panel is
        // open.
        GalsaBex_CarController.ins.IsCrashPanelActive = Show;
    }

    public void PlaySound(AudioClip SFX, bool IsLooped)
    {
        // A sound that is already playing is never interrupted, so a request made during playback
        // is dropped rather than queued.
        if (aud.isPlaying) return;

        aud.clip = SFX;
        aud.loop = IsLooped;
        aud.Play();
    }

    public void StopSound()
    {
        // Fetches the AudioSource again, so this call does not depend on Start having run.
        aud = GetComponent<AudioSource>();
        aud.clip = null;
        aud.loop = false;
        aud.Stop();
    }
    public void Main_Menu_Btn(int lvl)
    {
        // Restores time scale before leaving, because ShowWinner may have slowed it to almost
        // zero.
        Time.timeScale = 1;
        PhotonNetwork.Disconnect();
        if (Communication.InfoControl.DS_LVL >= 6)
        {
            // From level 6 up, the Track object is destroyed before the menu loads.
            Destroy(GameObject.Find("Track"));
        }
        Loading_Level(lvl);
    }

    /// <summary>
    /// Level n unlocks the next level's flag: 0 sets DS_L1_Lock and 7 sets DS_L8_Lock. Other values
    /// change nothing, but InfoControl is still saved.
    /// </summary>
    public void Check_Winner(int levelno)
    {
        switch (levelno)
        {
            case 0:
                Communication.InfoControl.DS_L1_Lock = 1;
                break;
            case 1:
                Communication.InfoControl.DS_L2_Lock = 1;
                break;
            case 2:
                Communication.InfoControl.DS_L3_Lock = 1;
                break;
            case 3:
                Communication.InfoControl.DS_L4_Lock = 1;
                break;
            case 4:
                Communication.InfoControl.DS_L5_Lock = 1;
                break;
            case 5:
                Communication.InfoControl.DS_L6_Lock = 1;
                break;
            case 6:
                Communication.InfoControl.DS_L7_Lock = 1;
                break;
            case 7:
                Communication.InfoControl.DS_L8_Lock = 1;
                break;
        }
        Communication.InfoControl.Save();
    }

    public void ShowWinner(bool IsWinner)
    {
        if (IsWinner)
        {
            // A time scale of 0.0001 nearly freezes the race while the popup is open. Hiding the
            // popup does not undo it. Winner_Next_Level_Btn and Main_Menu_Btn restore it.
            Time.timeScale = 0.0001f;
        }
        Winner_Popup.SetActive(IsWinner);
        UpdateChaseCredits_UI();
    }

    public void FuelText(string fNo)
    {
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
    }

    public void Repeat_Btn(int Level)
     {
         // A retry restarts at lap 1. On level 7 the pit block is updated before the scene
         // reloads.
         Communication.InfoControl.DS_Lap = 1;
         if (Communication.InfoControl.DS_LVL == 7)
         {
            InitialSettingsForLevel.self.UpdatePitBlock();
         }

         Loading_Level(Level);
     }

	public void Winner_Next_Level_Btn(int i)
	{
        Time.timeScale = 1;
        // Both the time scale and the lap counter are reset before moving on. From level 6 up, the
        // Track object is also destroyed.
        Communication.InfoControl.DS_Lap = 1;

        if (Communication.InfoControl.DS_LVL >= 6)
		{
			Destroy (GameObject.Find ("Track"));
		}
 
		Loading_Level (i);
	}

	/// <summary>
	/// Always returns to build index 0 through the loading screen.
	/// </summary>
	public void Back_Btn()
	{		
		Loading_Level (0);
	}

    public void Show_Tv(bool Show)
    {
        if (Show)
        {
            StartCoroutine(_wait());
        }
        else
        {
            // Hiding removes the panel, its toggle button and the cockpit button at once. Showing
            // goes through _wait.
            TopView_Pannel.SetActive(false);
            ActivateControl_Btn.gameObject.SetActive(false);
            TV_Cockpit_Btn.SetActive(false);
        }
    }
    IEnumerator _wait()
    {
        yield return new WaitForSeconds(.2f);
        // The flag is inverted before ShowHide inverts it back, so the panel returns to its last
        // state instead of toggling. From the start state it opens. WaitForSeconds uses scaled
        // time, so a very small time scale stretches both waits.
        isShowControls = !isShowControls;
        ShowHide();
        yield return new WaitForSeconds(.5f);
        TV_Cockpit_Btn.SetActive(true);
    } 
    
    /// <summary>
    /// gear is the size of the change and newWeather the target code. Another weather's positive
    /// counter is drained first, and any overflow moves to the target. If no other counter is
    /// positive, the target's own counter grows, capped at 5.
    /// </summary>
    public void ChangeWeather(int gear,int newWeather)
    {
        switch(newWeather)
        {
            case 1:
                // Example for rain with cloudyWeather 2 and gear 3: cloudy drops to -1, so rain
                // gains 1 and cloud is set to 0.
                if (cloudyWeather > 0)
                {
                    cloudyWeather -=gear;
                    if(cloudyWeather<0)
                    {
                        rainyWeather +=-cloudyWeather;
                        cloudyWeather = 0;
                    }
                }
                else if (sunnyWeather > 0)
                {
                    sunnyWeather-=gear;
                    if (sunnyWeather < 0)
                    {
                        rainyWeather += -sunnyWeather;
                        sunnyWeather = 0; ;
                    }
                }
                else if(rainyWeather>=0)
                {
                    rainyWeather += gear;
                    if (rainyWeather >= 5)
                        rainyWeather = 5;

                }
                break;

            case 2:
                if (sunnyWeather > 0)
                {
                    sunnyWeather-=gear;
                    if (sunnyWeather < 0)
                    {
                        cloudyWeather  += -sunnyWeather;
                        sunnyWeather = 0;
                    }

                }
                else if (rainyWeather > 0)
                {
                    rainyWeather -=gear;
                    if (rainyWeather < 0)
                    {
                        cloudyWeather += -rainyWeather;
                        rainyWeather = 0;
                    }
                }
                else if (cloudyWeather >= 0)
                {
                    cloudyWeather += gear;
                    if (cloudyWeather >= 5)
                        cloudyWeather = 5;
                }
                break;

            case 3:
                if (cloudyWeather > 0)
                {
                    // Example for sun with cloudy 0, rainy 0, sunny 4 and gear 2: sunny becomes 6
                    // and is capped at 5.
                    cloudyWeather -=gear;
                    if (cloudyWeather < 0)
                    {
                        sunnyWeather += -cloudyWeather;
                        cloudyWeather = 0;
                    }

                }
                else if (rainyWeather > 0)
                {
                    rainyWeather-=gear;
                    if (rainyWeather < 0)
                    {
                        sunnyWeather += -rainyWeather;
                        rainyWeather = 0;
                    }
                }
                else if (sunnyWeather >= 0)
                {
                    sunnyWeather += gear;
                    if (sunnyWeather >= 5)
                        sunnyWeather = 5;
                }
                break;
        }
        // When more than one counter is positive, cloud has priority over sun, and sun over rain.
        // All counters at zero gives weather 0.
        if (cloudyWeather > 0)
            WeatherNo = 2;
        else if (sunnyWeather > 0)
            WeatherNo = 3;
        else if (rainyWeather > 0)
            WeatherNo = 1;
        else
            WeatherNo = 0;

        //if changed weather condition needs a different kind of tyers then change the previous gear
        if (GalsaBex_CarController.ins.Tyer_Type != WeatherNo && WeatherNo!=0 && GalsaBex_CarController.ins.Gear_Multiplyer>=3)
        {
            GalsaBex_CarController.ins.Gear_Multiplyer = 3;
            Gear_txt(GalsaBex_CarController.ins.Gear_Multiplyer.ToString());
        }

        // The new weather code is appended to the game sequence with empty position and rotation
        // values.
        Communication.InfoControl.gameSequence.AddGameSequence("", Vector3.zero, Vector3.zero, Quaternion.identity, Quaternion.identity, "weather", WeatherNo);

        WeatherUI();
    }

    public void UpdateTimetrialResults()
    {
        Debug.Log("Updating Timetrial Results. . .");
        Text tvRes = TimetrailPanel.transform.Find("result").GetComponent<Text>();
        tvRes.text = "";

        
        // Times are sorted ascending, so the fastest is listed first. Players who are no longer in
        // the room are skipped without using up a position number.
        var order = from entry in MultiplayerGamePlay.self.timeTrialTimes orderby entry.Value ascending select entry;
        int pos = 1;
        foreach (KeyValuePair<int, float> entry in order)
        {
            Player player = PlayerWithID(entry.Key);
            if (player == null)
            {
                Debug.Log("No player in order");
                continue;
            }

            tvRes.text += pos.ToString() + "\t: " + player.NickName + "\t:\t";

            var s = "";
            // A time of float.MaxValue is shown as "(time over)". Any other time gets two
            // decimals, so 63.456 is shown as "63.46 sec".
            if (entry.Value == float.MaxValue)
                s += " (time over)"; else
            if (entry.Value == float.MaxValue)
                s += " (Run Dry)"; else
                s += entry.Value.ToString("F2") + " sec";


            Debug.Log("Position: " + pos);
            Debug.Log("PlayerTime: " + s);
            // For the local player, the position is stored in InfoControl and shared as tt_pos and
            // pos, and the time string as tt_time.
            if (entry.Key == PhotonNetwork.LocalPlayer.ActorNumber)
            {
                Communication.InfoControl.PlayerTimeTrialPosition = pos;
                MultiplayerGamePlay.self.SetPlayerParam("tt_pos", pos);
                MultiplayerGamePlay.self.SetPlayerParam("pos", pos);
                MultiplayerGamePlay.self.SetPlayerParam("tt_time", s);
            }
            pos++;

            tvRes.text += s + "\n";
        }

        // Players whose "type" property is 2 are not expected to post a time. With 5 players and
        // one of type 2, the master client gets the race button once 4 times are in.
        int playersCount = 0;
        foreach (Player player in PhotonNetwork.PlayerList)
        {
            if (player.CustomProperties.ContainsKey("type"))
            {
                int type = (int)player.CustomProperties["type"];

                if (type == 2)
                {
                    playersCount++;
                }
            }

        }

        if(MultiplayerGamePlay.self.timeTrialTimes.Count == PhotonNetwork.CurrentRoom.PlayerCount - playersCount)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                TimetrailPanel.transform.Find("btnRace").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Linear search by ActorNumber. It returns null for an ID that is not in the current player
    /// list.
    /// </summary>
    public Player PlayerWithID(int id)
    {
        foreach (Player player in PhotonNetwork.PlayerList)
        {
            if (player.ActorNumber == id)
                return player;
        }

        return null;
    }

    public void ShowVictoryPodio()
    {
        Debug.Log("Showing Victory Podio");
        // Slot 0 is filled with the local user's name and no reward first, and the first listed
        // winner overwrites it. With no winners, slot 0 reads "NO WINNER".
        txtPosName[0].text = Communication.InfoControl.UserName;
        txtPosReward[0].text = "";
        List<int> winners = MultiplayerGamePlay.self.RaceWinners();
        Debug.Log("Winners: "+ winners.Count);
        if (winners.Count > 0)
        {
            int index = 0;
            foreach (int id in winners)
            {
                string name = MultiplayerGamePlay.self.GetPlayerName(id);
                int GPE_SUB_LVL = Communication.InfoControl.DS_SUB_LVL;
                if (Communication.InfoControl.DS_LVL == 22)
                {
                    GPE_SUB_LVL = Communication.InfoControl.GPE_SUB_LVL;
                }

                // The prize is looked up with the next level number, the sub-level (the tournament
                // one at level 22), and the 1-based place. A prize of 0 or less shows an empty
                // reward. At most three places are filled.
                float winningPrize = GalsaBex_Rewards.TournamentPrizeForLevel(Communication.InfoControl.DS_LVL + 1,
                    GPE_SUB_LVL, index + 1);

                txtPosName[index].text = name;
                if (winningPrize > 0)
                {
                    txtPosReward[index].text = winningPrize.ToString("F0") + " CC";
                }
                else
                {
                    txtPosReward[index].text = "";
                }

                index++;

                if (index >= 3)
                    break;
            }
        }
        else
        {
            txtPosName[0].text = "NO WINNER";
        }



        Communication.InfoControl.Save();
        VictoryPodio_Popup.SetActive(true);

        //Sponser Reward Popup
        if (Communication.InfoControl.DS_LVL == 8 || Communication.InfoControl.DS_LVL == 22)
        {
            StartCoroutine(ShowSponserAds());
        }
    }

    IEnumerator ShowSponserAds()
    {
        // Waits in real time, so a time scale slowed by ShowWinner does not delay it. It then
        // loads build index 24 additively on top of the race scene.
        yield return new WaitForSecondsRealtime(3);
        Debug.Log("Showing sponser reward ad popup");
        SceneManager.LoadSceneAsync(24, LoadSceneMode.Additive);
    }
    /// <summary>
    /// Maps a car color ID from 0 to 11 to a display color. Several IDs share a color, for example
    /// 3 and 10 are both orange (1, 0.5, 0). Unknown IDs give white.
    /// </summary>
    Color GetColorByID(int cID)
    {
        Color myColor = Color.white;
        switch (cID)
        {
            case 0:
                myColor = Color.blue;
                break;
            case 1:
                myColor = Color.green;
                break;
            case 2:
                myColor = Color.black;
                break;
            case 3:
                myColor = new Color(1f, 0.5f, 0f, 1f);
                break;
            case 4:
                myColor = Color.red;
                break;
            case 5:
                myColor = Color.white;
                break;
            case 6:
                myColor = Color.red;
                break;
            case 7:
                myColor = Color.black;
                break;
            case 8:
                myColor = Color.white;
                break;
            case 9:
                myColor = Color.blue;
                break;
            case 10:
                myColor = new Color(1f, 0.5f, 0f, 1f);
                break;
            case 11:
                myColor = Color.blue;
                break;


        }

        return myColor;
    }
}
