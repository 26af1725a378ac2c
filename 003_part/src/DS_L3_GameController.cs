/*
 * Runs the race scene's user interface and flow: HUD texts, billboards, pit lanes, the gearbox
 * display, the top view panel, crash recovery, sounds, winning and scene changes. Other scripts
 * reach it through the static ins field, and it calls the car controller singleton in turn.
 * Because Start() reads that controller's current lap, the car controller must exist before Start
 * runs. Progress such as level, lap, unlock flags and credits lives in Communication.InfoControl
 * and is saved or changed here before scenes load.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class DS_L3_GameController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake only when still null, so the first controller to wake keeps the slot.
    /// </summary>
    public static  DS_L3_GameController ins;

    /// <summary>
    /// Best sector and track times start at infinity, so any real time is lower.
    /// </summary>
    public float sector1Record = Mathf.Infinity;
    public float sector2Record = Mathf.Infinity;
    public float sector3Record = Mathf.Infinity;
    public float trackRecord = Mathf.Infinity;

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
    /// <summary>
    /// Reads inverted: true means the next ShowHide call will show the panel. ShowHide flips it on
    /// every call.
    /// </summary>
    private bool isShowControls = false;

    public Text HUD_Speedometer_text;
    [SerializeField] private Text HUD_Gear_Txt;
    [SerializeField] private Text Fuel_Indicator_Text;
    [SerializeField] private TMP_Text tvGearText;
    [SerializeField] private TMP_Text tvFuelText;


    public RawImage OpenX_Ads_Img;

    public GameObject Billboards_L1, Billboards_L2;
    public bool IsPlayerWin = false;


    [Header("GearBox")]
    public GameObject Gear_Box;
    [Space(10)]
    public GameObject Crash_Panel;
    public Text Crash_Massage_Txt;
    [Header("AI Script")]
    public AIController AI;
    public Text LapNo_Txt;
    public GameObject[] BillBoards;
    public GameObject[] Billboards2;
    public Transform HumanPlayer_Pos;

    private AudioSource aud;
    public GameObject[] PlayerTimeText;
    public GameObject[] SectorRecordText;

    public Text PAB_Txt; //Player Acount Balence

    private void Awake()
    {
        if (ins == null)
        {
            ins = this;
        }
    }
    private void Start()
    {
        aud = GetComponent<AudioSource>();
        End_Panel.SetActive(false);
        HUD_Gear_Txt.text = "1";
        tvGearText.text = "1";
        GearBox_UI(0);
        Lock_Pit(0, false);
        Lock_Pit(1, false);
        // Depends on DS_L3_CarController.ins already being assigned.
        SwitchBillBoards(DS_L3_CarController.ins.MyCurrentLap);
        if (Communication.InfoControl.DS_Lap == 0)
        {
            LapNo_Txt.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            LapNo_Txt.transform.parent.gameObject.SetActive(true);
        }
        LapNo_Txt.text = Communication.InfoControl.DS_Lap.ToString() + "/2";

        HumanPlayer_Pos = GameObject.FindWithTag("Player").transform;

        if (Communication.InfoControl.DS_LVL == 5)
        {
            LookatBilboards();
        }
        PlayerTimeText = GameObject.FindGameObjectsWithTag("player_time_txt");
        SectorRecordText = GameObject.FindGameObjectsWithTag("sector_rec_txt");

        Invoke("waitingforad", 5);

        // The balance label is taken to be the last child of the winner popup.
        PAB_Txt = Winner_Popup.transform.GetChild(Winner_Popup.transform.childCount - 1).GetComponent<Text>();
        UpdateChaseCredits_UI();
        Check_TopViewBtn_Pos();
    }
    
    private  void Check_TopViewBtn_Pos()
    {
        float ratio = (float)Screen.height / (float)Screen.width;
        // Rounded to two decimals before comparing. A 2048x1536 screen gives 0.75 and takes the
        // wider 55 field of view. A 2532x1170 screen gives 0.46 and takes 45.
        ratio = (float)Math.Round(ratio, 2);
        if (ratio >= 0.74f)
        {
            // Sets the field of view on the first child of the object tagged MainCamera.
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 55;
            Debug.Log("<color=lime>iPad Aspect Ratio: " + ratio+"</color>");
            TV_Cockpit_Btn.transform.localPosition = TV_ipad_Pos;
        }
        else
        {
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 45;
            Debug.Log("<color=lime>iPhone Aspect Ratio: " + ratio + "</color>");
            TV_Cockpit_Btn.transform.localPosition = TV_iPhone_Pos;
        }
    }

    public void UpdateChaseCredits_UI()
    {
        
        PAB_Txt.text = "Player Account Balance: " + Communication.InfoControl.ChaseCredits.ToString("F0") + " CC";
    }
    private void waitingforad()
    {
    }

    public void SwitchBillBoards(int lap)
    {
        // Lap values other than 1 or 2 leave both billboard sets as they are but still update the
        // lap label.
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
        LapNo_Txt.text = lap.ToString() + "/2";
    }

    public void LookatBilboards()
    {
        foreach (var Billboard in BillBoards)
        {
            Billboard.transform.LookAt(HumanPlayer_Pos);
        }
        foreach (var Billboard in Billboards2)
        {
            Billboard.transform.LookAt(HumanPlayer_Pos);
        }
    }

    public void UpdateSectorRecords()
    {
        
        // Each tagged record text finds its sector by searching its own parents. A text whose
        // sector resolves to 0 is left unchanged.
        for (int i = 0; i < SectorRecordText.Length; i++)
        {
            int sector_number = GetSectorNumber(SectorRecordText[i]);
            if (sector_number == 1)
            {
                SectorRecordText[i].GetComponent<TextMesh>().text = sector1Record.ToString("00.00");
                continue;
            }
            if (sector_number == 2)
            {
                SectorRecordText[i].GetComponent<TextMesh>().text = sector2Record.ToString("00.00");
                continue;
            }
            else if (sector_number == 3)
            {
                SectorRecordText[i].GetComponent<TextMesh>().text = sector3Record.ToString("00.00");
                continue;
            }
        }
    }

    public int GetSectorNumber(GameObject obj)
    {
        Transform tRans = obj.transform;
        int sector_number = 0;
        // Walks up at most 10 levels, from the object through its parents. The first level whose
        // TrackPieceSettings is read without error ends the walk. Piece 7 maps to sector 1, piece
        // 13 to sector 2 and piece 0 to sector 3. Any other piece number returns 0.
        for (int i = 0; i < 10; i++)
        {
            bool IsDone = true;
            try
            {
                var tps = tRans.GetComponent<TrackPieceSettings>();
                {
                    if (tps.pieceNumber == 7)
                    {
                        sector_number = 1;
                    }
                    else if (tps.pieceNumber == 13)
                    {
                        sector_number = 2;
                    }
                    else if (tps.pieceNumber == 0)
                    {
                        sector_number = 3;
                    }
                }
                // Stops at the first settings found, even when its piece number matches no sector.
                break;
            }
            catch (Exception)
            {

            }
            try
            {
                // Past the root, parent is null. The next GetComponent then throws and is caught,
                // and reading parent on null throws here, which ends the loop.
                tRans = tRans.parent;
            }
            catch (Exception)
            {
                IsDone = false;
            }

            if (!IsDone)
                break;
        }

        return sector_number;
    }

    public void Lock_Pit(int no, bool IsLocked)
    {
        // 0 selects the front pit and 1 the rear pit. Locking activates the blocking objects and
        // deactivates the pit waypoints, and unlocking does the reverse. Other numbers change
        // nothing.
        switch (no)
        {
            case 0:
                if (IsLocked)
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
    public void GearBox_UI(int CC)
    {
        // The value is how many of the three gearbox children are lit: 2 turns on the first two
        // and hides the third. Values outside 0 to 3 leave the display unchanged.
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
    private void  ShowHide()
    {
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
    /// <summary>
    /// Only the string "show" toggles the instrument panel. Every other name goes to the car
    /// controller as a steering command.
    /// </summary>
    public void TopView_Control_Btn(string Button_Name)
    {
        if (Button_Name == "show")
        {
            ShowHide();
        }
        else
        {
            DS_L3_CarController.ins.Steering_Btn_Call(Button_Name);
        }
    }

    public void Rotate_After_Crash(string s)
    {
        
        // "l" and "r" turn by 60 degrees each way, "b" turns back by 180, and "f" keeps the
        // heading. The first three adjust the waypoint angle and the car angle together, and the
        // first four reset the car's position. Any other string skips rotation and reset, but the
        // gear labels, crash panel and time scale below are still restored.
        switch (s)
        {
            case "l":
                DS_L3_CarController.ins.RotationAngle_WP -= 60;
                DS_L3_CarController.ins.Rotate_Angle -= 60;
                DS_L3_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "r":
                DS_L3_CarController.ins.RotationAngle_WP += 60;
                DS_L3_CarController.ins.Rotate_Angle += 60;
                DS_L3_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "b":
                DS_L3_CarController.ins.RotationAngle_WP -= 180;
                DS_L3_CarController.ins.Rotate_Angle -= 180;
                DS_L3_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "f":
                DS_L3_CarController.ins.Reset_Position_AfterCrash();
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
        // Mirrors the panel state into the car controller so it knows when the crash panel is up.
        DS_L3_CarController.ins.IsCrashPanelActive = Show;
    }

    public void PlaySound(AudioClip SFX, bool IsLooped)
    {
        aud.clip = SFX;
        aud.loop = IsLooped;
        aud.Play();
    }

    public void StopSound()
    {
        // Fetches the AudioSource again, so stopping works even if Start has not yet cached it.
        aud = GetComponent<AudioSource>();
        aud.clip = null;
        aud.loop = false;
        aud.Stop();
    }

    public void Main_Menu_Btn()
    {
        Time.timeScale = 1;
        LoadingScreenManager.LoadScene(0);
    }

    public void Check_Winner(int levelno)
    {
        // Level 0 unlocks the DS_L1 flag, and each level up to 7 sets the flag one number higher.
        // Save runs even when the level number matches no case.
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
            // Time is slowed almost to a stop. Hiding the popup does not restore it;
            // Winner_Next_Level_Btn and Main_Menu_Btn set it back to 1.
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

    public void Repeat_Btn(int Level_No)
    {
        Communication.InfoControl.DS_Lap = 1;
        LoadingScreenManager.LoadScene(Level_No);
    }

    public void Winner_Next_Level_Btn(int LevelNo)
    {
        Time.timeScale = 1;
        // Only levels 2 and 3 move the stored level forward and reset the lap to 1. Other levels
        // load the given scene with progress unchanged.
        if (Communication.InfoControl.DS_LVL == 2)
        {
            Communication.InfoControl.DS_Lap = 1;
            Communication.InfoControl.DS_LVL = 3;
        }
        else if (Communication.InfoControl.DS_LVL == 3)
        {
            Communication.InfoControl.DS_Lap = 1;
            Communication.InfoControl.DS_LVL = 4;
        }
        // Resets the player's car color to red at half alpha before the next scene loads.
        Communication.InfoControl.HumanPlayerCarColor = new Color(1f, 0, 0, 0.5f);
        LoadingScreenManager.LoadScene(LevelNo);
    }

    public void Back_Btn()
    {
        Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(87);
        LoadingScreenManager.LoadScene(0);
    }
    public void Show_Tv(bool Show)
    {
        // Showing is delayed through a coroutine, while hiding turns off the panel, its toggle
        // button and the cockpit button at once.
        if(Show)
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
    IEnumerator _wait()
    {
        yield return new WaitForSeconds(0.2f);
        // The flag is flipped before ShowHide flips it again. Starting from false, as set at load,
        // this shows the panel and leaves the flag false. Starting from true, the panel is hidden
        // instead.
        isShowControls=!isShowControls;
        ShowHide();
        yield return new WaitForSeconds(0.5f);
        // The cockpit button appears half a second after the panel changes.
        TV_Cockpit_Btn.SetActive(true);
    }
}
