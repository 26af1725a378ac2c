/*
 * Runs the race scene's HUD, pit stop, weather, crash recovery and result screens, and relays
 * button presses to TR_CarController.ins. Start finds the pit blockers, pit waypoints and
 * billboards in the scene, then sets up the HUD from the shared state in
 * Communication.InfoControl, which holds level, lap, credits and unlock flags and is read and
 * written throughout. Weather is kept as three counters: ChangeWeather shifts them and picks
 * WeatherNo, and WeatherUI draws the result. The Photon player list is used to rank time-trial
 * entries and fill the podium. Start expects TR_CarController.ins and TR_MultiplayerGameplay.self
 * to exist already.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.SceneManagement;

public class TR_GameController : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake that finds it empty, so a second controller in the scene does not
    /// replace it.
    /// </summary>
    public static TR_GameController ins;
    /// <summary>
    /// Start fills these four arrays from the scene by tag and by name, so any values set in the
    /// inspector are replaced.
    /// </summary>
    [Header("Pit Check Points")]
    public GameObject[] pit_front;
    public GameObject[] wp_pit_front;
    public GameObject[] pit_Rear;
    public GameObject[] wp_pit_Rear;

    [Header("TopView Button")]
    public GameObject TV_Cockpit_Btn;
    /// <summary>
    /// Local positions for the top-view cockpit button, chosen in Check_TopViewBtn_Pos from the
    /// screen aspect ratio.
    /// </summary>
    public Vector3 TV_iPhone_Pos;
    public Vector3 TV_ipad_Pos;

    [Space(10)]
    public GameObject TimetrailPanel;
    public GameObject End_Panel;
    public GameObject Winner_Popup;
    public GameObject Lisence_Purchase_Dialog;
    public GameObject License_Buy_Popup;
    public GameObject VictoryPodio_Popup;
    public GameObject RewardPanel;

    [Header("Top View Controller")]
    public GameObject TopView_Pannel;
    public Button L1_Button;
    public Button L2_Button;
    public Button R1_Button;
    public Button R2_Button;
    public Button F1_Button;
    public Button F2_Button;
    public Button S_Button;
    public Button B_Button;
    public Button ActivateControl_Btn;
    /// <summary>
    /// True means the instruments panel is hidden and the next ShowHide call will show it.
    /// </summary>
    bool isShowControls = false;
    public Text HUD_Speedometer_text;
    [SerializeField] Text HUD_Gear_Txt;
    [SerializeField] Text Fuel_Indicator_Text;
    [SerializeField] TMP_Text tvGearText;
    [SerializeField] TMP_Text tvFuelText;
    public RawImage OpenX_Ads_Img;
    public bool IsPlayerWin = false;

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
    /// Weather code 0 means none, 1 rain, 2 cloud and 3 sun. The same codes are passed to
    /// Change_Tyers and compared with Tyer_Type. The three counters below are capped at 5 when
    /// ChangeWeather adds to them directly.
    /// </summary>
    public int WeatherNo = 0;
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
    public AudioClip ChangeTyer_SFX;
    public AudioClip Fuel_SFX;
    public AudioClip Engine_SFX;
    public AudioClip Drive_SFX;
    AudioSource aud;

    public GameObject[] BillBoards;
    public GameObject[] Sector_BillBoards;
    public L6_Billboards BillBoard_Manager;
    public Transform HumanPlayer_Pos;

    public GameObject[] PlayerTimeText;
    public GameObject[] SectorRecordText;
    /// <summary>
    /// Each record starts at float.MaxValue and UpdateSectorRecords prints it as it stands until
    /// something lowers it.
    /// </summary>
    public float sector1Record = float.MaxValue;
    public float sector2Record = float.MaxValue;
    public float sector3Record = float.MaxValue;
    public float trackRecord = float.MaxValue;

    public List<GameObject> reachOrder = new List<GameObject>();
    public Text PAB_Txt;

    [Header("Victory Podio")]
    public Text[] txtPosReward;
    public Text[] txtPosName;
    /// <summary>
    /// Lower is better. NextHeat_Btn_Active compares it with a limit for each heat, and the default
    /// 0 passes every limit.
    /// </summary>
    public int MyHeatPosition = 0;
    public Text NextLevel_Btn_Txt;

    [Header("Heat Result")]
    public GameObject resultsPanel;
    public Text txtResultPositions;
    public Text txtResultNames;

    void Awake()
    {
        if(ins == null)
        {
            ins = this;
        }
    }
    void Start()
    {
        aud = GetComponent<AudioSource>();

        // FindGameObjectsWithTag and FindObjectsOfType return only active objects, so the pit
        // objects must be active when the scene loads. That is why the searches run before
        // Lock_Pit switches any of them off.
        pit_front = GameObject.FindGameObjectsWithTag("pit_f");     //  Pit Shop
        wp_pit_front = FindGameObjectsWithName("wp_pit_f");     //  Pit Shop Check Point
        pit_Rear = GameObject.FindGameObjectsWithTag("pit_r");
        wp_pit_Rear = FindGameObjectsWithName("wp_pit_r");
        // Opens the front pit (blockers off, waypoints on) and locks the rear pit.
        Lock_Pit(0, false);
        Lock_Pit(1, true);
        End_Panel.SetActive(false);

        // Reads the car controller, so TR_CarController.ins must have been set up before this
        // Start runs. The gear box is then cleared and an undamaged motor (0) is published to the
        // other players.
        HUD_Gear_Txt.text = TR_CarController.ins.Gear_Multiplyer.ToString();
        GearBox_UI(0);
        TR_MultiplayerGameplay.self.SetPlayerParam("motor" , 0);

        Garage_Color.GetComponent<SpriteRenderer>().color = Communication.InfoControl.HumanPlayerCarColor;
        ChaseCredits_Txt.text = "Chase Credits : " + Communication.InfoControl.ChaseCredits;
        // A lap of 0 hides the lap counter's parent panel, but its text is still written below.
        if (Communication.InfoControl.DS_Lap == 0)
        {
            LapNo_Txt.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            LapNo_Txt.transform.parent.gameObject.SetActive(true);
        }
        LapNo_Txt.text = Communication.InfoControl.DS_Lap + "/" + Communication.InfoControl.maxLaps;
        // An object tagged Player must exist. The billboards are turned to face it right away.
        HumanPlayer_Pos = GameObject.FindWithTag("Player").transform;
        LookatBilboards();
        if (Communication.InfoControl.DS_LVL == 5)
        {
            BillBoard_Manager.Update_BillBoard_Text(1);
            NextLevel_Btn_Txt.text = " Track \n Building";
        }
        WeatherUI();
        // Only from level 6 up are the sector billboards found by tag. Lower levels keep the
        // inspector array.
        if (Communication.InfoControl.DS_LVL >= 6)
        {
            Sector_BillBoards = GameObject.FindGameObjectsWithTag("bigbill");
        }
        PlayerTimeText = GameObject.FindGameObjectsWithTag("player_time_txt");
        SectorRecordText = GameObject.FindGameObjectsWithTag("sector_rec_txt");
        // The bot is only looked up when a lap is running and the level is 6 or lower. An object
        // tagged robo must then exist.
        if (Communication.InfoControl.DS_Lap > 0 && Communication.InfoControl.DS_LVL <= 6)
        {
            Bot = GameObject.FindWithTag("robo").GetComponent<BotController>();
            Bot.ButtonCall();
        }
        UpdateChaseCredits_UI();
        // Runs after the level 5 check, so level 6 sets its own button label and hides the licence
        // dialog.
        if (Communication.InfoControl.DS_LVL == 6)
        {
            Lisence_Purchase_Dialog.SetActive(false);
            NextLevel_Btn_Txt.text = " Grand \n Prix";
        }
        Check_TopViewBtn_Pos();
    }

    private void Check_TopViewBtn_Pos()
    {
        // Uses height divided by width, rounded to two places. Example: 1536/2048 = 0.75, which
        // gives the iPad layout and a field of view of 55. 1170/2532 ≈ 0.46 gives the iPhone
        // layout and 45. A raw 0.7399 rounds up to 0.74 and counts as iPad. The field of view is
        // set on the main camera's first child.
        float aspect_ratio = (float)Screen.height / (float)Screen.width;
        aspect_ratio = (float)Math.Round(aspect_ratio, 2);

        if(aspect_ratio >= 0.74f)
        {
            // iPad
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 55;
            Debug.Log("<color=lime>iPad Aspect Ratio: "+ aspect_ratio +"</color>");
            TV_Cockpit_Btn.transform.localPosition = TV_ipad_Pos;
        }
        else
        {
            // iPhone
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 45;
            Debug.Log("<color=lime>iPhone Aspect Ratio: " + aspect_ratio + "</color>");
            TV_Cockpit_Btn.transform.localPosition = TV_iPhone_Pos;
        }
       
    }

    // =========================
    public void DestroyTrack() {
        // Looks up the root object named Track and destroys it together with its children.
        GameObject Track = GameObject.Find("Track");
        try {
			Destroy(Track);
        }catch(Exception e) {
            Debug.Log("Unable to destroy track!");
        }
    }

    // =========================

    public void Update_Test_UI()
    {
        // Debug readout of the shared level and lap counters next to the car's current lap.
        Test_Txt.text = "DS Level : " + Communication.InfoControl.DS_LVL + ", DS Lap : " + Communication.InfoControl.DS_Lap + ", DS Sub Lap : " + Communication.InfoControl.DS_SUB_LVL + ", Max Laps : "+ Communication.InfoControl.maxLaps + ", MyLap : "+ TR_CarController.ins.MyCurrentLap; 
    }

    // =========================
    public void UpdateChaseCredits_UI()
    {
        // The balance is shown through InfoControl.FormatLargeNumber with a CC suffix.
        PAB_Txt.text = "Player Account Balance: " + Communication.InfoControl.FormatLargeNumber(Communication.InfoControl.ChaseCredits) + " CC";
    }

    // =========================

    public void NextHeat_Btn_Active()
    {
        // Child 1 of the podium popup is the next-heat button. Heat 1 lets the top 4 go on, heat 2
        // the top 3, heat 3 the top 2 and heat 4 only the winner. Example: position 3 enables it
        // in heat 2 but not in heat 3. Heat 5 hides the button. Any other sub-level leaves it as
        // it is.
        switch(Communication.InfoControl.DS_SUB_LVL)
        {
            case 1:
                if(MyHeatPosition <= 4)
                {
                    VictoryPodio_Popup.transform.GetChild(1).GetComponent<Button>().interactable = true;
                }
                else 
                {
                VictoryPodio_Popup.transform.GetChild(1).GetComponent<Button>().interactable = false;
                }
                break;

            case 2:
                if(MyHeatPosition <= 3)
                {
                    VictoryPodio_Popup.transform.GetChild(1).GetComponent<Button>().interactable = true;
                }
                else 
                {
                VictoryPodio_Popup.transform.GetChild(1).GetComponent<Button>().interactable = false;
                }
                break;

            case 3:
                if(MyHeatPosition <= 2)
                {
                    VictoryPodio_Popup.transform.GetChild(1).GetComponent<Button>().interactable = true;
                }
                else 
                {
                VictoryPodio_Popup.transform.GetChild(1).GetComponent<Button>().interactable = false;
                }
                break;

            case 4:
                if(MyHeatPosition <= 1)
                {
                    VictoryPodio_Popup.transform.GetChild(1).GetComponent<Button>().interactable = true;
                }
                else 
                {
                VictoryPodio_Popup.transform.GetChild(1).GetComponent<Button>().interactable = false;
                }
                break;

            case 5:
                VictoryPodio_Popup.transform.GetChild(1).gameObject.SetActive(false);
                break;
        }
    }

    // ====================================

    public void GetLicense()
    {
        // The popup is opened first, so it stays open even if the lookup of popup/desc throws.
        // That error is caught and ignored.
        License_Buy_Popup.SetActive(true);
        try
        {
            string Color = "#000000";
            // The balance is shown in green when it covers the licence price and in red when it
            // does not.
            if (Communication.InfoControl.ChaseCredits >= Communication.InfoControl.Race_Licence_Price)
            {
                Color = "#009922";
            }
            else if(Communication.InfoControl.ChaseCredits < Communication.InfoControl.Race_Licence_Price)
            {
                Color = "#ff0000";
            }
            License_Buy_Popup.transform.Find("popup/desc").GetComponent<Text>().text = "Get your driving license:\n\nLicense Price: \t\t\t\t" + Communication.InfoControl.Race_Licence_Price.ToString() + "\nAvailable Balance: \t\t<color=" + Color+">" + Communication.InfoControl.ChaseCredits.ToString() + "</color>";
        }
        catch(Exception e)
        {
            
        }
    }

    public void PurchaseLicense()
    {
        // Returns at once. The server reply comes back through PurchaseSuccess or PurchaseFail.
        Communication.InfoControl.webAPIServives.PurchaseLicense(true, PurchaseSuccess, PurchaseFail);
    }
    void PurchaseSuccess(string response)
    {
        Debug.Log("PurchaseSuccess :" + response);
        var json = SimpleJSON.JSON.Parse(response);
        // Only the exact string "True" counts as success. Any other status redraws the popup with
        // the server's error added in red.
        if (json["status"].Value == "True")
        {
            // Parsed with the invariant culture so the decimal point is read the same in every
            // locale. A value that is not a number throws here, before the licence flag is set.
            var TotalBalance = float.Parse(json["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);
            // Marks the licence as owned locally and closes both licence dialogs.
            Communication.InfoControl.Has_Race_Licence = true;
            Lisence_Purchase_Dialog.SetActive(false);
            License_Buy_Popup.SetActive(false);
        }
        else
        {
            var error = json["error"].Value;
            string Color = "#000000";
            if (Communication.InfoControl.ChaseCredits >= Communication.InfoControl.Race_Licence_Price)
            {
                Color = "#009922";
            }
            else if (Communication.InfoControl.ChaseCredits < Communication.InfoControl.Race_Licence_Price)
            {
                Color = "#ff0000";
            }
            // Same text as in GetLicense, built from the local ChaseCredits and not from the
            // server's balance.
            License_Buy_Popup.transform.Find("popup/desc").GetComponent<Text>().text = "Get your driving license:\n\nLicense Price: \t\t\t\t" + Communication.InfoControl.Race_Licence_Price.ToString() + "\nAvailable Balance: \t\t<color=" + Color + ">" + Communication.InfoControl.ChaseCredits.ToString() + "</color>\n<color=#ff0000>" + error + "</color>";
        }
    }

    void PurchaseFail(string response)
    {
        // A failed request is only logged. The popup stays open with its current text.
        Debug.LogError(response);
        
    }

    // ====================================

    public void Loading_Level(int level)
    {
        // Every scene change in this class goes through here, using a build index.
        LoadingScreenManager.LoadScene(level);
    }

    // ==============2 update =============
    public void Load_Level(int level)
    {
        // Starts loading the new scene, sets the level to 7, then destroys only the children of
        // Track and resets its scale to 1. The Track root itself is kept. If there is no Track
        // object, the exception is caught and the children step is skipped.
        Loading_Level(level);

        Communication.InfoControl.DS_LVL = 7;

        try
        {
            GameObject Track = GameObject.Find("Track");
            foreach (Transform track_data in Track.transform)
            {
                Destroy(track_data.gameObject);
            }
            Track.transform.localScale = new Vector3(1, 1, 1);
        }
        catch (Exception e)
        {

        }
        
    }

    // =============================================================

    GameObject[] FindGameObjectsWithName(string name)
    {
        // Makes an array as large as the number of active objects, copies in the matches in order,
        // then trims it to the number found. Example: 500 active objects with 3 named wp_pit_f
        // gives an array of length 3. Inactive objects are never found.
        int count = FindObjectsOfType<GameObject>().Length;
        GameObject[] objects = new GameObject[count];
        int j = 0;

        for (int i = 0; i < count; i++)
        {
            if (FindObjectsOfType<GameObject>()[i].name == name)
            {
                objects[j] = FindObjectsOfType<GameObject>()[i];
                j++;
            }
        }

        Array.Resize(ref objects, j);
        return objects;
    }

    // Look at Board
    public void LookatBilboards()
    {
        try
        {
            // Turns each billboard to face the player, and only the first child of each sector
            // billboard. An exception, such as an unassigned array, stops the loops at that point
            // and is logged.
            for (int i = 0; i < BillBoards.Length; i++)
            {
                BillBoards[i].transform.LookAt(HumanPlayer_Pos);
            }
            for (int i=0; i<Sector_BillBoards.Length; i++)
            {
                Sector_BillBoards[i].transform.GetChild(0).LookAt(HumanPlayer_Pos);
            }
        }
        catch(Exception e)
        {
            Debug.Log("Error LookatBilboards(): " + e);
        }
    }

    // ==============

    public void UpdateSectorRecords()
    {
        // Each record text is matched to a sector by its track piece. Texts that map to sector 0
        // are left unchanged. The "00.00" format turns 7.5 into "07.50".
        for(int i = 0; i < SectorRecordText.Length;i++)
        {
            int sec_no = GetSectorNumber(SectorRecordText[i]);
            if(sec_no == 1)
            {
                SectorRecordText[i].GetComponent<TextMesh>().text = sector1Record.ToString("00.00");
            }
            else if (sec_no == 2)
            {
                SectorRecordText[i].GetComponent<TextMesh>().text = sector2Record.ToString("00.00");
            }
            else if (sec_no == 3)
            {
                SectorRecordText[i].GetComponent<TextMesh>().text = sector3Record.ToString("00.00");
            }
        }
    }

    // =============

    public int GetSectorNumber(GameObject obj)
    {
        // Walks up to 10 levels, starting with obj itself, until it finds a TrackPieceSettings
        // component. If that level has none, reading pieceNumber throws, the error is caught, and
        // the walk moves to the parent. Above the root the parent is null, reading its parent
        // throws, IsFind becomes false and 0 is returned. Piece 7 gives sector 1, 12 or 13 give 2,
        // 0 or 1 give 3.
        Transform parntPiece = obj.transform;
        int Sector = 0;
        for (int i = 0; i < 10; i++)
        {
            bool IsFind = true;
            try
            {
                if (parntPiece.GetComponent<TrackPieceSettings>().pieceNumber == 7)
                {
                    Sector = 1;
                    break;
                }
                else
                {
                    if (parntPiece.GetComponent<TrackPieceSettings>().pieceNumber == 12 || parntPiece.GetComponent<TrackPieceSettings>().pieceNumber == 13)
                    {
                        Sector = 2;
                        break;
                    }
                    else
                    {
                        if (parntPiece.GetComponent<TrackPieceSettings>().pieceNumber == 0 || parntPiece.GetComponent<TrackPieceSettings>().pieceNumber == 1)
                        {
                            Sector = 3;
                        }
                    }
                }
                // Stops at the nearest object that has the component, even when its piece number
                // is none of the listed ones, so 0 is returned in that case.
                break;
            }
            catch (System.Exception e)
            {
                
            }

            try
            {
                parntPiece = parntPiece.parent;
            }
            catch (System.Exception e)
            {
                IsFind = false;
            }
            if (!IsFind)
            {
                break;
            }
        }
        return Sector;
    }

    // =============================================================

    public void PitStop_Btn(string BtnName)
    {
        // The tyre buttons map rain, cloud and sun to codes 1, 2 and 3, the same codes WeatherUI
        // uses. Every action here is logged in gameStats against ActualLap. The clip is set
        // directly, so it cuts off any sound playing, unlike PlaySound.
        switch(BtnName)
        {
            case "rain":
                TR_CarController.ins.Change_Tyers(1);
                WeatherUI();
                Communication.InfoControl.gameStats.AddChangingTires(TR_CarController.ins.ActualLap);
                aud.clip = ChangeTyer_SFX;
                aud.Play();
                break;

            case "cloud":
                TR_CarController.ins.Change_Tyers(2);
                WeatherUI();
                Communication.InfoControl.gameStats.AddChangingTires(TR_CarController.ins.ActualLap);
                aud.clip = ChangeTyer_SFX;
                aud.Play();
                break;

            case "sun":
                TR_CarController.ins.Change_Tyers(3);
                WeatherUI();
                Communication.InfoControl.gameStats.AddChangingTires(TR_CarController.ins.ActualLap);
                aud.clip = ChangeTyer_SFX;
                aud.Play();
                break;

            case "fuel":
                TR_CarController.ins.Refill_Fuel();
                Communication.InfoControl.gameStats.AddRefueling(TR_CarController.ins.ActualLap);
                aud.clip = Fuel_SFX;
                aud.Play();
                break;

            case "engine":
                // A motor repair resets the crash count, which clears all gear box damage lights
                // and publishes motor 0 to the other players.
                TR_CarController.ins.CrashCount = 0;
                GearBox_UI(TR_CarController.ins.CrashCount);
                TR_MultiplayerGameplay.self.SetPlayerParam("motor", TR_CarController.ins.CrashCount);
                Communication.InfoControl.gameStats.AddRepairingMotor(TR_CarController.ins.ActualLap);
                aud.clip = Engine_SFX;
                aud.Play();
                break;

            case "drive":
                aud.clip = Drive_SFX;
                aud.Play();
                // The exit direction depends on the player's slot: even indexes such as 2 steer
                // "R1", odd ones steer "L1".
                if(TR_MultiplayerGameplay.self.myIndex % 2 == 0)
                {
                    TR_CarController.ins.Steering_Btn_Call("R1");
                }
                else
                {
                    TR_CarController.ins.Steering_Btn_Call("L1");
                }
                break;
        }
    }

    // =============================================================

    public void WeatherUI()
    {
        // Code 0 hides the indicator and sets its label to a yellow "N". Codes 1 to 3 show the
        // matching sprite with that weather's counter in red. SetNativeSize runs after the sprite
        // changes. Any code, even one outside 0 to 3, is still passed to ThunderFlash.
        Text CC_Text = WeatherIndicator_IMG.gameObject.transform.GetChild(0).GetComponent<Text>();
        switch (WeatherNo)
        {
            case 0:
                WeatherIndicator_IMG.gameObject.SetActive(false);
                CC_Text.text = "N";
                CC_Text.color = Color.yellow;
                break;
            case 1:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                CC_Text.text = rainyWeather.ToString();
                CC_Text.color = Color.red;
                WeatherIndicator_IMG.sprite = Rain_SP;
                break;
            case 2:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                WeatherIndicator_IMG.sprite = Cloud_SP;
                CC_Text.text = cloudyWeather.ToString();
                CC_Text.color = Color.red;
                break;
            case 3:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                WeatherIndicator_IMG.sprite = Sun_SP;
                CC_Text.text = sunnyWeather.ToString();
                CC_Text.color = Color.red;
                break;
        }
        WeatherIndicator_IMG.SetNativeSize();

        rainWeatherVFX.GetComponent<ThunderFlash>().ChangeWeatherFX(WeatherNo);
    }

    // =============================================================

    public void Lock_Pit(int no,bool IsLocked)
    {
        // A locked pit turns its blockers on and its waypoints off, and an unlocked pit does the
        // reverse. 0 means the front pit and 1 the rear. Any other number does nothing.
        switch(no)
        {
            case 0:
                if(IsLocked)
                {
                    for(int i = 0; i < pit_front.Length;i++)
                    {
                        pit_front[i].SetActive(true);
                    }
                    for(int i = 0; i < wp_pit_front.Length;i++)
                    {
                        wp_pit_front[i].SetActive(false);
                    }
                }
                else
                {
                    for(int i = 0; i < pit_front.Length;i++)
                    {
                        pit_front[i].SetActive(false);
                    }
                    for(int i = 0; i < wp_pit_front.Length;i++)
                    {
                        wp_pit_front[i].SetActive(true);
                    }
                }
                break;

            case 1:
                if(IsLocked)
                {
                    for(int i = 0; i < pit_Rear.Length;i++)
                    {
                        pit_Rear[i].SetActive(true);
                    }
                    for(int i = 0; i < wp_pit_Rear.Length;i++)
                    {
                        wp_pit_Rear[i].SetActive(false);
                    }
                }
                else
                {
                    for(int i = 0; i < pit_Rear.Length;i++)
                    {
                        pit_Rear[i].SetActive(false);
                    }
                    for(int i = 0; i < wp_pit_Rear.Length;i++)
                    {
                        wp_pit_Rear[i].SetActive(true);
                    }
                }
                break;
        }
    }

    // =============================================================

    public void GearBox_UI(int CC)
    {
        // Lights as many of the first three indicator children as CC, the crash count. Example: 2
        // turns on children 0 and 1. Negative values or values above 3 change nothing.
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
        }
    }

    // =============================================================

    void ShowHide()
    {
        // Toggles the panel and flips the flag each time. The toggle button's colors and label
        // always describe the next action, and the button itself is always left active.
        if (isShowControls)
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

    // =============================================================

    public void TopView_Control_Btn(string Button_Name)
    {
        // "show" toggles the instruments. Any other name, such as "L1", goes to the car as a
        // steering command.
        switch (Button_Name)
        {
            case "show":
                ShowHide();
                break;

            default:
                TR_CarController.ins.Steering_Btn_Call(Button_Name);
                break;
        }
    }

    public void Rotate_After_Crash(string s)
    {
        // Left and right turn the car by 60 degrees and back turns it by 180. Both angle fields
        // change by the same amount before the reset. "f" resets the car without turning it. After
        // any value, even an unknown one, the gear labels read 1, the crash panel closes and
        // normal time returns.
        switch (s)
        {
            case "l":
                TR_CarController.ins.RotationAngle_WP -= 60;
                TR_CarController.ins.Rotate_Angle -= 60;
                TR_CarController.ins.Reset_Position_AfterCrash();
                break;

            case "r":
                TR_CarController.ins.RotationAngle_WP += 60;
                TR_CarController.ins.Rotate_Angle += 60;
                TR_CarController.ins.Reset_Position_AfterCrash();
                break;

            case "b":
                TR_CarController.ins.RotationAngle_WP -= 180;
                TR_CarController.ins.Rotate_Angle -= 180;
                TR_CarController.ins.Reset_Position_AfterCrash();
                break;

            case "f":
                TR_CarController.ins.Reset_Position_AfterCrash();
                break;
        }

        HUD_Gear_Txt.text = "1";
        tvGearText.text = "1";
        Activate_Crash_Panel(false);
        Time.timeScale = 1;
    }

    // =============================================================

    public void Activate_Crash_Panel(bool Show)
    {
        // The car controller is given the same flag, so it knows when the crash panel is showing.
        Crash_Panel.SetActive(Show);
        TR_CarController.ins.IsCrashPanelActive = Show;
    }

    // =============================================================

    public void PlaySound(AudioClip SFX, bool IsLooped)
    {
        // A new clip is dropped, not queued, while another one is playing.
        if (aud.isPlaying)
        {
            return;
        }
        aud.clip = SFX;
        aud.loop = IsLooped;
        aud.Play();
    }

    // =============================================================

    public void StopSound()
    {
        // Gets the AudioSource again, so this works even if it runs before Start has set aud.
        aud = GetComponent<AudioSource>();
        aud.clip = null;
        aud.loop = false;
        aud.Stop();
    }

    // =============================================================

    public void Main_Menu_Btn()
    {
        // Normal time comes back first because ShowWinner may have slowed it. The track is
        // destroyed from level 6 up before scene 0 loads.
        Time.timeScale = 1;
        PhotonNetwork.Disconnect();

        if (Communication.InfoControl.DS_LVL >= 6)
        {
            Destroy(GameObject.Find("Track"));
        }
        Loading_Level(0);
    }

    // =============================================================

    public void Check_Winner(int levelno)
    {
        // levelno 0 to 7 sets the unlock flag of the next level. Example: 2 sets DS_L3_Lock. Other
        // values change nothing, but Save still runs.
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

    // =============================================================

    public void ShowWinner(bool IsWinner)
    {
        if (IsWinner == true)
        {
            // Winning slows time to 0.0001, close to a freeze. Hiding the popup does not restore
            // it. Rotate_After_Crash, Main_Menu_Btn and Winner_Next_Level_Btn set it back to 1.
            Time.timeScale = 0.0001f;
        }
        Winner_Popup.SetActive(IsWinner);
        UpdateChaseCredits_UI();
    }

    // ====================================

    public void FuelText(string fNo)
    {
        // Writes the same value to the cockpit HUD and the top-view HUD, as Gear_txt does below.
        Fuel_Indicator_Text.text = fNo;
        tvFuelText.text = fNo;
    }

    // ====================================

    public void Gear_txt(string g_no)
    {
        HUD_Gear_Txt.text = g_no;
        tvGearText.text = g_no;
    }

    // =============================================================

    public void EndGame_UI(string EndMassage)
    {
        // The message goes into the Text on the end panel's first child.
        End_Panel.transform.GetChild(0).GetComponent<Text>().text = EndMassage;
        End_Panel.SetActive(true);
    }

    // =============================================================

    public void Repeat_Btn(int Level)
    {
        // The lap is reset to 1 before the scene loads. At level 7 the pit block is updated first.
        Communication.InfoControl.DS_Lap = 1;
        if (Communication.InfoControl.DS_LVL == 7)
        {
            InitialSettingsForLevel.self.UpdatePitBlock();
        }

        Loading_Level(Level);
    }

    // =============================================================

    public void Winner_Next_Level_Btn(int i)
    {
        // Normal time returns, the lap is reset to 1, and from level 6 up the track is destroyed
        // before the next scene loads.
        Time.timeScale = 1;
        Communication.InfoControl.DS_Lap = 1;
        if (Communication.InfoControl.DS_LVL >= 6)
        {
            Destroy(GameObject.Find("Track"));
        }

        Loading_Level(i);
    }

    // =============================================================

    public void Back_Btn()
    {
        Mathf.Round(TR_CarController.ins.Rotate_Angle);
        // Records tester datapoint 87, then returns to scene 0.
        Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(87);
        Loading_Level(0);
    }

    // =============================================================

    //  Activate TV View Button
    public void Show_Tv(bool Show)
    {
        // Showing is delayed through a coroutine. Hiding switches off the panel, its toggle button
        // and the cockpit button at once.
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
    /// Flipping the flag before ShowHide, which flips it back, reapplies the last show or hide
    /// choice without changing it. Example: panel shown, flag false, flip to true, ShowHide shows
    /// the panel and sets the flag to false. WaitForSeconds runs on scaled time, so these delays
    /// stretch while time is slowed.
    /// </summary>
    IEnumerator _wait()
    {
        yield return new WaitForSeconds(0.2f);
        isShowControls = !isShowControls;
        ShowHide();

        yield return new WaitForSeconds(0.5f);
        TV_Cockpit_Btn.SetActive(true);
    }

    // Changing Weather
    public void ChangeWeather(int gear,int newWeather)
    {
        // Other weathers are used up first: cloud, then sun when moving to rain; sun, then rain
        // for cloud; cloud, then rain for sun. Any amount below zero carries into the new weather.
        // Example: cloudy 2, gear 3, rain gives cloudy -1, so rainy goes up by 1 and cloudy
        // becomes 0. Only a direct increase is capped at 5.
        if (newWeather == 1)
        {
            if (cloudyWeather > 0)
            {
                cloudyWeather -= gear;
                if (cloudyWeather < 0)
                {
                    rainyWeather -= cloudyWeather;
                    cloudyWeather = 0;
                }
            }
            else if (sunnyWeather > 0)
            {
                sunnyWeather -= gear;
                if (sunnyWeather < 0)
                {
                    rainyWeather -= sunnyWeather;
                    sunnyWeather = 0;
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
        }
        else if (newWeather == 2)
        {
            if (sunnyWeather > 0)
            {
                sunnyWeather -= gear;
                if (sunnyWeather < 0)
                {
                    cloudyWeather -= sunnyWeather;
                    sunnyWeather = 0;
                }
            }
            else if (rainyWeather > 0)
            {
                rainyWeather -= gear;
                if (rainyWeather < 0)
                {
                    cloudyWeather -= rainyWeather;
                    rainyWeather = 0;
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
        }
        else if (newWeather == 3)
        {
            if (cloudyWeather > 0)
            {
                cloudyWeather -= gear;
                if (cloudyWeather < 0)
                {
                    sunnyWeather -= cloudyWeather;
                    cloudyWeather = 0;
                }
            }
            else if (rainyWeather > 0)
            {
                rainyWeather -= gear;
                if (rainyWeather < 0)
                {
                    sunnyWeather -= rainyWeather;
                    rainyWeather = 0;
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
        }
        // The displayed weather is picked with cloud first, then sun, then rain, and 0 when all
        // three counters are zero.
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

        // check for new Tyer vs Current Gear
        if(TR_CarController.ins.Tyer_Type != WeatherNo && WeatherNo != 0 && TR_CarController.ins.Gear_Multiplyer >= 3 )
        {
            // On tyres that don't match a non-zero weather, a gear multiplier of 3 or more is
            // limited to 3. Example: sun tyres (3) in rain (1) with gear 5 gives gear 3.
            TR_CarController.ins.Gear_Multiplyer = 3;
            Gear_txt(TR_CarController.ins.Gear_Multiplyer.ToString());
        }

        // Records the new weather code in the game sequence, then redraws the indicator.
        Communication.InfoControl.gameSequence.AddGameSequence("", Vector3.zero, Vector3.zero, Quaternion.identity, Quaternion.identity, "weather", WeatherNo);
        WeatherUI();
    }
    public void UpdateTimetrialResults()
    {
        // Lists times in ascending order as rank, nickname and time. Example: 63.456 shows as
        // "63.46 seconds". Entries whose actor is no longer in the room are skipped and take no
        // rank. A time of float.MaxValue shows "(time over)". The local player's rank and time are
        // stored and published.
        Text result = TimetrailPanel.transform.Find("result").GetComponent<Text>();
        result.text = "";

        var sortedTimes = TR_MultiplayerGameplay.self.timeTrialTimes.OrderBy(x => x.Value);
        int position = 1;
        foreach (KeyValuePair<int, float> kvp in sortedTimes)
        {
            string time = "";
            Player p = PlayerWithID(kvp.Key);
            if (p != null)
            {
             
                result.text += position + "\t: " + p.NickName + "\t:\t";
                if (kvp.Value == float.MaxValue)
                {
                    time += " (time over)";
                }
                else if (kvp.Value == float.MaxValue)
                {
                    time += " (Run Dry)";
                }
                else
                {
                    time += kvp.Value.ToString("F2") + " seconds";
                }

                if (kvp.Key == PhotonNetwork.LocalPlayer.ActorNumber)
                {
                    Communication.InfoControl.PlayerTimeTrialPosition = position;
                    TR_MultiplayerGameplay.self.SetPlayerParam("tt_pos", position);
                    TR_MultiplayerGameplay.self.SetPlayerParam("pos", position);
                    TR_MultiplayerGameplay.self.SetPlayerParam("tt_time", time);
                }
                position++; 

                result.text += time + "\n";
            }
        }

        // Bots are players whose "type" property is the int 2. The master client gets the race
        // button once every non-bot player has a time. Example: 5 players with 2 bots needs 3
        // entries.
        int botCount = 0;
        foreach (Player player in PhotonNetwork.PlayerList)
        {
            if (player.CustomProperties.ContainsKey("type") && (int)player.CustomProperties["type"] == 2)
            {
                botCount++;
            }	
        }

        if (TR_MultiplayerGameplay.self.timeTrialTimes.Count == PhotonNetwork.CurrentRoom.PlayerCount - botCount)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                TimetrailPanel.transform.Find("btnRace").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns null when no player in the current room has that actor number.
    /// </summary>
    public Player PlayerWithID(int id)
    {
        foreach (var player in PhotonNetwork.PlayerList)
        {
            if (player.ActorNumber == id)
            {
                return player;
            }
        }
        return null;
    }

    // ====================================================
    public void ShowVictoryPodio()
    {
        // Fills at most the first three podium places, in the order RaceWinners returns them, with
        // rewards from GetReward for places 1 to 3. With fewer winners, the remaining texts keep
        // their old values.
        var playerList = TR_MultiplayerGameplay.self.RaceWinners();
        var i = 0;
        foreach(var item in playerList)
        {
            var Name = TR_MultiplayerGameplay.self.GetPlayerName(item);
            float reward = TR_Rewards.GetReward(i+1);
            txtPosName[i].text = Name;
            txtPosReward[i].text = reward.ToString("F0")+" CC";
            i += 1;
            if(i >= 3)
            {
                break;
            }
        }
        VictoryPodio_Popup.SetActive(true);
        // The ad scene waits three seconds of real time, so it still appears while ShowWinner has
        // slowed time. Scene 24 is then loaded additively on top of the race.
        StartCoroutine(ShowSponserAds());
    }

    IEnumerator ShowSponserAds()
    {
        yield return new WaitForSecondsRealtime(3f);

        Debug.Log("Showing sponser reward ad popup");
        SceneManager.LoadSceneAsync(24, LoadSceneMode.Additive);
    }

}
