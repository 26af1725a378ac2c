/*
 * Central race-scene controller reached through the static ins. It sets up HUD, billboards,
 * weather, lap text and pit gates in Start, and routes UI button handlers (pit stop, top-view
 * steering, crash recovery, navigation) to DS_L5_CarController.ins. It keeps several shared
 * globals in step: Time.timeScale, which ShowWinner drops and the navigation handlers restore, the
 * controller's CrashCount mirrored in the gearbox icons, and InfoControl lap, level and lock
 * values read at start and written before scene loads. Start depends on DS_L5_CarController.ins
 * already being assigned.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using static Communication;
using TMPro;

public class DS_L5_GameController : MonoBehaviour
{

    /// <summary>
    /// Set only by the first instance to wake; any later instance leaves it unchanged.
    /// </summary>
    public static DS_L5_GameController ins;

    [Header("Pit Check Points")]
    public GameObject[] pit_front;
    public GameObject[] wp_pit_front;

    public GameObject[] pit_Rear;
    public GameObject[] wp_pit_Rear;


    [Header("TopView Button")]
    public GameObject TV_Cockpit_Btn;


    public Vector3 TV_iPhone_Pos;
    public Vector3 TV_ipad_Pos;

    public GameObject End_Panel;
    public GameObject Winner_Popup;
    public GameObject dsvPanel;


    [Header("Top View Controller")]
    public GameObject TopView_Pannel;
    public Button L1_Button;
    public Button L2_Button;
    public Button R1_Button;
    public Button R2_Button;
    public Button ActivateControl_Btn;
    private bool isShowControls = false;

    public Text HUD_Speedometer_text;
    [SerializeField] private Text HUD_Gear_Txt;
    [SerializeField] private Text Fuel_Indicator_Text;

    [SerializeField] private TMP_Text tvGearText;
    [SerializeField] private TMP_Text tvFuelText;

    public RawImage OpenX_Ads_Img;

    public bool IsPlayerWin;

    [Space(10)]
    public GameObject Crash_Panel;
    public Text Crash_Massage_Txt;

    [Header("GearBox")]
    public GameObject Gear_Box;

    [Header("AI Script")]
    public AIController AI;
    public BotController Bot;

    [Header("Chase Credits")]
    public Text ChaseCredits_Txt;
    public Text LapNo_Txt;

    public GameObject[] BillBoards;
    public GameObject[] BillBoards2;

    public Transform HumanPlayer_Pos;
    
    /// <summary>
    /// Begins at float.MaxValue so that any real time recorded against it counts as a new record.
    /// </summary>
    public float sector1Record = float.MaxValue;
    public float sector2Record = float.MaxValue;
    public float sector3Record = float.MaxValue;

    public float trackRecord = float.MaxValue;

    public GameObject Billboards_L1;
    public GameObject Billboards_L2;


    public int WeatherNo;
    public Image WeatherIndicator_IMG;
    public Sprite Rain_SP;
    public Sprite Cloud_SP;
    public Sprite Sun_SP;

    public GameObject PitStopUI;
    public GameObject Garage_3d_Models;
    public GameObject Garage_Color;


    public AudioClip ChangeTyer_SFX;
    public AudioClip Fuel_SFX;
    public AudioClip Engine_SFX;
    public AudioClip Drive_SFX;

    AudioSource aud;


    public GameObject[] PlayerTimeText;
    public GameObject[] SectorRecordText;
    public Text PAB_Txt;


    private void Awake()
    {
        if (ins == null)
            ins = this;
    }

    // Use this for initialization
    void Start()
    {
        aud = GetComponent<AudioSource>();

        // Needs an object tagged "robo" that carries a BotController.
        Bot = GameObject.FindWithTag("robo").GetComponent<BotController>();

        End_Panel.SetActive(false);
        HUD_Gear_Txt.text = DS_L5_CarController.ins.Gear_Multiplyer.ToString();

        // Start assumes a repaired car: the gearbox icons are cleared and both pits are open.
        GearBox_UI(0);

        Lock_Pit(0, false);
        Lock_Pit(1, false);


        SwitchBillBoards(DS_L5_CarController.ins.MyCurrentLap);



        Garage_Color.GetComponent<SpriteRenderer>().color = InfoControl.HumanPlayerCarColor;



        ChaseCredits_Txt.text = "Chase Credits : " + InfoControl.ChaseCredits.ToString();


        // A lap value of 0 hides the whole lap counter by disabling its parent.
        if (InfoControl.DS_Lap == 0)
            LapNo_Txt.transform.parent.gameObject.SetActive(false);
        else
            LapNo_Txt.transform.parent.gameObject.SetActive(true);

        // On level 4 the shown total is one less than maxLaps; maxLaps 3 on lap 1 reads "1/2".
        if (InfoControl.DS_LVL == 4)
            LapNo_Txt.text = InfoControl.DS_Lap.ToString() + "/" + (InfoControl.maxLaps - 1).ToString();
        else
            LapNo_Txt.text = InfoControl.DS_Lap.ToString() + "/" + InfoControl.maxLaps.ToString();




        HumanPlayer_Pos = GameObject.FindWithTag("Player").transform;
        LookatBilboards();
        WeatherUI();

        PlayerTimeText = GameObject.FindGameObjectsWithTag("player_time_txt");
        SectorRecordText = GameObject.FindGameObjectsWithTag("sector_rec_txt");

        // The balance text must be the last child of the winner popup and carry a Text component.
        PAB_Txt = Winner_Popup.transform.GetChild(Winner_Popup.transform.childCount - 1).GetComponent<Text>();

        UpdateChaseCredits_UI();
        Check_TopViewBtn_Pos();
    }


    void Check_TopViewBtn_Pos()
    {
        // The ratio is height over width rounded to two places: 1536x2048 gives 0.75 and takes the
        // wider view, while 1080x1920 gives 0.56 and takes the narrower one.
        float aspectRatio = (float)Screen.height / Screen.width;
        aspectRatio = (float)System.Math.Round(aspectRatio, 2);

        if (aspectRatio >= 0.74f)
        {
            // The field of view is set on the first child of the camera tagged MainCamera, not on
            // the main camera itself.
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 55f;
            //For iPad or 4:3 Aspect Ratio.
            Debug.Log("<color=lime>iPad Aspect Ratio: " + aspectRatio + "</color>");
            TV_Cockpit_Btn.transform.localPosition = TV_ipad_Pos;
        }
        else
        {
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 45f;
            //For iPhone
            Debug.Log("<color=lime>iPhone Aspect Ratio: " + aspectRatio + "</color>");
            TV_Cockpit_Btn.transform.localPosition = TV_iPhone_Pos;
        }



    }


    public void UpdateChaseCredits_UI()
    {
        // F0 rounds the credit balance to a whole number, so 1234.6 shows as "1235 CC".
        PAB_Txt.text = "Player Account Balance: " + InfoControl.ChaseCredits.ToString("F0") + " CC";
    }


    IEnumerator RobotCall()
    {
        // With whole-number arguments Random.Range excludes the upper bound, so the wait is 3, 4
        // or 5 seconds.
        float randomV = Random.Range(3, 6);


        yield return new WaitForSeconds(randomV);

        Bot.ButtonCall();


        // Each run starts a fresh copy of itself, so once started the robot is called again and
        // again until the coroutine is stopped or the object is disabled.
        StartCoroutine(RobotCall());
    }


    public void SwitchBillBoards(int lap)
    {

        // Only laps 1 and 2 switch billboard sets; any other lap leaves the current set active.
        if (lap == 1)
        {
            Billboards_L2.SetActive(false);
            Billboards_L1.SetActive(true);
        }

        if (lap == 2)
        {
            Billboards_L1.SetActive(false);
            Billboards_L2.SetActive(true);
        }

        if (InfoControl.DS_LVL == 4)
            LapNo_Txt.text = lap.ToString() + "/" + (InfoControl.maxLaps - 1).ToString();
        else
            LapNo_Txt.text = InfoControl.DS_Lap.ToString() + "/" + InfoControl.maxLaps.ToString();   

    }

    public void WeatherUI()
    {
        //Set WEATHER
        switch (WeatherNo)
        {
            case 0:
                WeatherIndicator_IMG.gameObject.SetActive(false);
                break;

            case 1:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                WeatherIndicator_IMG.sprite = Rain_SP;
                break;

            case 2:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                WeatherIndicator_IMG.sprite = Cloud_SP;
                break;

            case 3:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                WeatherIndicator_IMG.sprite = Sun_SP;
                break;
        }

        WeatherIndicator_IMG.SetNativeSize();
    }

    public void GameTester_DP(int dp)
    {
        InfoControl.gameTesterDP.GT_Datapoint_Call(dp);
    }

    public void PitStop_Btn(string BtnName)
    {



        // Tyre choices pass 1, 2 and 3, the same numbering WeatherUI uses for rain, cloud and sun.
        // WeatherUI redraws from WeatherNo, which this method does not change. An unknown button
        // name does nothing.
        switch (BtnName)
        {
            case "rain":
                DS_L5_CarController.ins.Change_Tyers(1);
                WeatherUI();
                aud.clip = ChangeTyer_SFX;
                aud.Play();
                GameTester_DP(40);
                break;

            case "cloud":
                DS_L5_CarController.ins.Change_Tyers(2);
                WeatherUI();
                aud.clip = ChangeTyer_SFX;
                aud.Play();
                break;

            case "sun":
                DS_L5_CarController.ins.Change_Tyers(3);
                WeatherUI();
                aud.clip = ChangeTyer_SFX;
                aud.Play();
                GameTester_DP(39);
                break;

            case "fuel":
                DS_L5_CarController.ins.Refill_Fuel();
                aud.clip = Fuel_SFX;
                aud.Play();
                GameTester_DP(41);
                break;

            case "engine":
                // Clearing CrashCount and then drawing the gearbox from it brings the icons back
                // to the undamaged state, case 0.
                DS_L5_CarController.ins.CrashCount = 0;//Fix the engine
                GearBox_UI(DS_L5_CarController.ins.CrashCount);
                aud.clip = Engine_SFX;
                aud.Play();
                GameTester_DP(38);
                break;

            case "drive":
                aud.clip = Drive_SFX;
                aud.Play();
                // Leaving the pit is sent through the same steering path as the top-view R1
                // button.
                DS_L5_CarController.ins.Steering_Btn_Call("R1");
                GameTester_DP(42);
                break;




        }
    }

    /// <summary>
    /// Billboards are turned toward the player only when this is called; they do not track the
    /// player afterwards.
    /// </summary>
    public void LookatBilboards()
    {
        for (int i = 0; i < BillBoards.Length; i++)
        {
            BillBoards[i].transform.LookAt(HumanPlayer_Pos);
        }

        for (int i = 0; i < BillBoards2.Length; i++)
        {
            BillBoards2[i].transform.LookAt(HumanPlayer_Pos);
        }
    }



    /// <summary>
    /// Each record text gets the time of the sector found above it, formatted so that 7.5 reads
    /// "07.50"; texts whose sector is 0 are left untouched.
    /// </summary>
    public void UpdateSectorRecords()
    {
        for (int i = 0; i < SectorRecordText.Length; i++)
        {
            int sectorNo = GetSectorNumber(SectorRecordText[i]);

            if (sectorNo == 1)
                SectorRecordText[i].GetComponent<TextMesh>().text = sector1Record.ToString("00.00");
            else if (sectorNo == 2)
                SectorRecordText[i].GetComponent<TextMesh>().text = sector2Record.ToString("00.00");
            else if (sectorNo == 3)
                SectorRecordText[i].GetComponent<TextMesh>().text = sector3Record.ToString("00.00");
        }
    }

    public int GetSectorNumber(GameObject obj)
    {
        // Walks up from obj through at most ten levels of ancestors. The first transform that has
        // TrackPieceSettings decides the result: piece 7 gives sector 1, 13 gives 2, 0 gives 3,
        // and any other piece ends the search with 0.
        Transform parentTrans = obj.transform;
        int sectorNo = 0;

        for (int i = 0; i < 10; i++)
        {
            bool parentEnable = true;

            try
            {
                // With no TrackPieceSettings here, reading pieceNumber throws; the catch below
                // moves the search on to the parent.
                TrackPieceSettings parentTrackSetting = parentTrans.GetComponent<TrackPieceSettings>();

                if (parentTrackSetting.pieceNumber == 7)
                {
                    sectorNo = 1;
                    break;
                }

                if (parentTrackSetting.pieceNumber == 13)
                {
                    sectorNo = 2;
                    break;
                }

                if (parentTrackSetting.pieceNumber == 0)
                {
                    sectorNo = 3;
                    break;
                }

                break;
            }
            catch (System.Exception)
            {
            }


            try
            {
                // Past the root parentTrans is null, so reading its parent throws and the walk
                // stops, still returning 0.
                parentTrans = parentTrans.parent;
            }
            catch (System.Exception)
            {
                parentEnable = false;
            }

            if (parentEnable == false)
                break;

        }

        return sectorNo;
    }



    public void Lock_Pit(int no, bool IsLocked)
    {
        // Pit 0 is the front set and 1 the rear; any other number changes nothing. Locking shows
        // the pit objects and hides their waypoints, and unlocking does the reverse, so exactly
        // one group of each pair is active.
        switch (no)
        {
            case 0:

                if (IsLocked == true)
                {
                    ////pit activeted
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
                    //wp actived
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
                    ////pit activeted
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
                    //wp actived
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

    #region SUB FUNCTOINS
    public void GearBox_UI(int CC)
    {

        // The number of icons shown follows the crash count: 2 shows the frame and L, 3 adds R.
        // Values outside 0 to 3 leave the icons as they were.
        switch (CC)
        {
            case 0://Normal

                Gear_Box.transform.GetChild(0).gameObject.SetActive(false);//Frame
                Gear_Box.transform.GetChild(1).gameObject.SetActive(false);//L
                Gear_Box.transform.GetChild(2).gameObject.SetActive(false);//R

                break;

            case 1://Crashed once and fixed the gear.

                Gear_Box.transform.GetChild(0).gameObject.SetActive(true);//Frame
                Gear_Box.transform.GetChild(1).gameObject.SetActive(false);//L
                Gear_Box.transform.GetChild(2).gameObject.SetActive(false);//R

                break;

            case 2://Crashed Twice.

                Gear_Box.transform.GetChild(0).gameObject.SetActive(true);//Frame
                Gear_Box.transform.GetChild(1).gameObject.SetActive(true);//L
                Gear_Box.transform.GetChild(2).gameObject.SetActive(false);//R

                break;

            case 3:

                Gear_Box.transform.GetChild(0).gameObject.SetActive(true);//Frame
                Gear_Box.transform.GetChild(1).gameObject.SetActive(true);//L
                Gear_Box.transform.GetChild(2).gameObject.SetActive(true);//R

                break;

                #endregion
        }// switch

    }

    private void ShowHide()
    {
        // isShowControls works inverted: true means the panel is hidden now and this call will
        // show it, and each call flips it.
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


    public void TopView_Control_Btn(string Button_Name)
    {
        // "show" toggles the instrument panel; every other name is passed on as a steering
        // command.
        if (Button_Name == "show")
        {
            ShowHide();
            return;
        }


        DS_L5_CarController.ins.Steering_Btn_Call(Button_Name);
    }


    public void Rotate_After_Crash(string s)
    {

        // l and r turn both angles by 60 degrees, b by 180, and f keeps the heading; each case
        // then resets the car's position.
        switch (s)
        {
            case "l":
                DS_L5_CarController.ins.RotationAngle_WP -= 60;
                DS_L5_CarController.ins.Rotate_Angle -= 60;
                DS_L5_CarController.ins.Reset_Position_AfterCrash();
                break;


            case "r":
                DS_L5_CarController.ins.RotationAngle_WP += 60;
                DS_L5_CarController.ins.Rotate_Angle += 60;
                DS_L5_CarController.ins.Reset_Position_AfterCrash();
                break;


            case "b":
                DS_L5_CarController.ins.RotationAngle_WP -= 180;
                DS_L5_CarController.ins.Rotate_Angle -= 180;
                DS_L5_CarController.ins.Reset_Position_AfterCrash();
                break;

            case "f":
                DS_L5_CarController.ins.Reset_Position_AfterCrash();
                break;
        }

        // The steps below run for any argument, even one that matches no case and so does not
        // reset the position: the gear text returns to 1, the crash panel closes and time resumes
        // at normal speed.
        HUD_Gear_Txt.text = "1";
        tvGearText.text = "1";
        Activate_Crash_Panel(false);
        Time.timeScale = 1;
        GameTester_DP(43);
    }



    public void Activate_Crash_Panel(bool Show)
    {
        Crash_Panel.SetActive(Show);
        // Keeps the car controller's flag in step with the panel's visibility.
        DS_L5_CarController.ins.IsCrashPanelActive = Show;

    }




    public void PlaySound(AudioClip SFX, bool IsLooped)
    {
        aud.clip = SFX;
        aud.loop = IsLooped;

        aud.Play();
    }


    public void StopSound()
    {
        // Fetches the AudioSource again here, so the call does not depend on Start having run.
        aud = GetComponent<AudioSource>();

        aud.clip = null;
        aud.loop = false;

        aud.Stop();

    }


    public void Main_Menu_Btn()
    {
        // Restores normal time first, because the crash and winner flows may have left timeScale
        // altered.
        Time.timeScale = 1.0f;
        LoadingScreenManager.LoadScene(0);
    }

    public void Check_Winner(int levelno)
    {
        // Levels 0 to 7 each set their own lock flag to 1; any other number sets nothing, but the
        // data is still saved.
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
        if (IsWinner == true)
        {
            UpdateChaseCredits_UI();
            // Slows the game almost to a standstill; the value is above zero, so time still moves
            // very slowly.
            Time.timeScale = 0.0001f;
        }

        Winner_Popup.SetActive(IsWinner);
        dsvPanel.SetActive(IsWinner);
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

    public void Repeat_Btn(int LapNo)
    {

        // The argument is used as the scene index to load, and the lap counter restarts at 1.
        InfoControl.DS_Lap = 1;     //come back to first lap
        LoadingScreenManager.LoadScene(LapNo);

    }


    public void Winner_Next_Level_Btn(int LevelNo)
    {

        // Undoes the near-freeze that ShowWinner applies before the next scene loads.
        Time.timeScale = 1;

        InfoControl.DS_Lap = 1;     //come back to first lap
        InfoControl.DS_LVL = 5;     //set level to new level

        LoadingScreenManager.LoadScene(LevelNo);

    }



    public void Back_Btn()
    {
        InfoControl.gameTesterDP.GT_Datapoint_Call(87);
        LoadingScreenManager.LoadScene(0);
    }


    public void Show_Tv(bool Show)
    {
        if (Show == true)
        {
            // Showing is delayed by the coroutine below; hiding happens at once and leaves
            // isShowControls as it is.
            StartCoroutine(_wait());
        }

        else
        {
            TopView_Pannel.SetActive(false);
            ActivateControl_Btn.gameObject.SetActive(false);
            TV_Cockpit_Btn.SetActive(false);
        }


    }

    IEnumerator _wait()
    {
        yield return new WaitForSeconds(0.2f);

        // Flipping the flag before ShowHide flips it again brings back the panel state that held
        // before it was hidden. If the panel was showing (flag false), the flag becomes true and
        // ShowHide shows it and resets the flag to false.
        isShowControls = !isShowControls;
        ShowHide();

        yield return new WaitForSeconds(0.5f);
        TV_Cockpit_Btn.SetActive(true);
    }

}
