/*
 * Runs the race scene's UI and level bookkeeping as a static singleton that the car controller and
 * UI buttons call into. Awake registers the first instance and caches objects under Lap1BannerAds.
 * Start resets the time scale, locks both pit sections, fills the gear and credit displays and
 * places the top-view button by screen aspect. The remaining methods toggle the top-view
 * instrument panel, turn the car after a crash, show the winner and end panels, play sounds, mark
 * levels unlocked in InfoControl and load scenes through LoadingScreenManager.
 */
using static Communication;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using UnityEngine.SocialPlatforms;
using Unity.Services.Analytics;
using Unity.Services.Core;
using Unity.Services.PushNotifications;
using TMPro;

public class DS_L2_GameController : MonoBehaviour
{

    /// <summary>
    /// Set by the first instance in Awake; later instances leave it unchanged, and other scripts
    /// reach this controller through it.
    /// </summary>
    public static DS_L2_GameController ins;

    [Header("Pit Check Points")]
    public GameObject[] pit_front;
    public GameObject[] wp_pit_front;
    public GameObject[] pit_Rear;
    public GameObject[] wp_pit_Rear;

    [Header("TopView Button")]
    public GameObject TV_Btn;
    public Vector3 TV_iPhone_Pos;
    public Vector3 TV_ipad_Pos;

    [Space(10)]
    public GameObject End_Panel;
    public GameObject Winner_Popup;
    public GameObject DSV_Panel;

    [Header("Top View Controller")]
    public GameObject TopView_Pannel;
    public Button L1_Button;
    public Button L2_Button;
    public Button R1_Button;
    public Button R2_Button;
    public Button ActivateControl_Btn;
    private bool isShowControls = false;

    public Text HUD_Speedometer_text;
    [SerializeField]
    private Text HUD_Gear_Txt;
    [SerializeField]
    private Text Fuel_Indicator_Text;

    [SerializeField] private TMP_Text tvGearText;
    [SerializeField] private TMP_Text tvFuelText;

    public RawImage OpenX_Ads_Img;
    public GameObject Lap1BannerAds;
    private List<GameObject> bannerAds = new List<GameObject>();

    public bool IsPlayerWin = false;

    [Header("GearBox")]
    public GameObject Gear_Box;

    [Space(10)]
    public GameObject Crash_Panel;
    public Text Crash_Massage_Txt;
    public float TrackRecord = 89.92f;
    public bool IsCrashed = false;

    private AudioSource aud;

    public Text PAB_Txt;
    public GameObject YourRecord;
    public GameObject SectorRecord;

    private void Awake()
    {
        if (ins == null)
        {
            ins = this;
        }

        bannerAds.Clear();
        // Takes the first child of each direct child of Lap1BannerAds, so every such child needs a
        // child of its own or GetChild(0) throws.
        for (int i = 0; i < Lap1BannerAds.transform.childCount; i++)
        {
            bannerAds.Add(Lap1BannerAds.transform.GetChild(i).GetChild(0).gameObject);
        }
    }

    public void LookTowardsPlayer(Transform playerPos)
    {
        // Turns every cached banner object to face the given transform; the list is filled once in
        // Awake.
        for (int i = 0; i < bannerAds.Count; i++)
        {
            bannerAds[i].transform.LookAt(playerPos);
        }
    }

    void Start()
    {
        // Time.timeScale carries across scene loads, so it is reset here after ShowWinner has set
        // it near zero.
        Time.timeScale = 1.0f;

        if (InfoControl.OpenX_Ad != null)
        {
            OpenX_Ads_Img.texture = InfoControl.OpenX_Ad;
        }

        Lap1BannerAds.SetActive(true);

        aud = GetComponent<AudioSource>();

        End_Panel.SetActive(false);
        Gear_txt(DS_L2_CarController.ins.Gear_Multiplyer.ToString());
        GearBox_UI(0);
        // Both pit sections start locked: the pit_front and pit_Rear objects are shown and their
        // waypoint objects hidden.
        Lock_Pit(0, true);
        Lock_Pit(1, true);
        // Reads the Text on Winner_Popup's last child, which must carry a Text component for
        // UpdateChaseCredits_UI to work.
        PAB_Txt = Winner_Popup.transform.GetChild(Winner_Popup.transform.childCount - 1).GetComponent<Text>();
        UpdateChaseCredits_UI();
        Check_TopViewBtn_Pos();
    }
    void Check_TopViewBtn_Pos()
    {
        // Height over width, rounded to two places: a 2048x1536 landscape screen gives 0.75 and
        // takes the first branch, while 2532x1170 gives 0.46 and takes the second.
        float AspectRatio = (float)Screen.height / (float)Screen.width;
        AspectRatio = (float)Math.Round(AspectRatio, 2);
        if (AspectRatio >= 0.74)
        {
            // Sets the field of view on the first child camera of the MainCamera-tagged object: 55
            // for the taller ratios, 45 otherwise.
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 55;
            Debug.Log("<color=lime>iPad Aspect Ratio: " + AspectRatio + "</color>");
            TV_Btn.transform.localPosition = TV_ipad_Pos;
        }
        else
        {
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 45;
            Debug.Log("<color=lime>iPhone Aspect Ratio: " + AspectRatio + "</color>");
            TV_Btn.transform.localPosition = TV_iPhone_Pos;
        }
    }
    public void UpdateChaseCredits_UI()
    {
        // F0 rounds the balance to a whole number, so 1234.6 shows as 1235.
        PAB_Txt.text = "Player Account Balance: " + InfoControl.ChaseCredits.ToString("F0") + " CC";
    }
    public void UpdateSectorRecords()
    {
        // The 00.00 format pads and keeps two decimals: 89.92 stays 89.92 and 5.5 shows as 05.50.
        SectorRecord.GetComponent<TextMesh>().text = TrackRecord.ToString("00.00");
    }

    /// <summary>
    /// no 0 selects the front pit and 1 the rear; other values do nothing. Locking shows the pit
    /// objects and hides the matching waypoint objects, and unlocking does the reverse.
    /// </summary>
    public void Lock_Pit(int no, bool IsLocked)
    {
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
    /// <summary>
    /// Turns on the first CC of Gear_Box's three children and hides the rest, so 2 shows children 0
    /// and 1; values outside 0 to 3 leave all three as they are.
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
        }
    }

    /// <summary>
    /// isShowControls holds the state the next call switches to: true shows the panel and clears
    /// the flag, false hides the panel and sets the flag.
    /// </summary>
    private void ShowHide()
    {
        

        if (isShowControls)
        {
            ActivateControl_Btn.image.color = Color.white;
            ActivateControl_Btn.transform.GetChild(0).GetComponent<TMP_Text>().color=Color.black;
            ActivateControl_Btn.transform.GetChild(0).GetComponent<TMP_Text>().text= "HIDE \n Instruments" ;
            TopView_Pannel.SetActive(true);
            isShowControls = false;
        }
        else
        {
            ActivateControl_Btn.image.color= Color.gray;
            ActivateControl_Btn.transform.GetChild(0).GetComponent<TMP_Text>().color=Color.white;
            ActivateControl_Btn.transform.GetChild(0).GetComponent<TMP_Text>().text= "SHOW \n Instruments" ;
            TopView_Pannel.SetActive(false);
            isShowControls = true;
        }
        // The toggle button stays visible in both states, even after Show_Tv has hidden it.
        ActivateControl_Btn.gameObject.SetActive(true);
    }
    public void TopView_Control_Btn(string Button_Name)
    {
        // The string show toggles the instrument panel; any other string is passed on to the car
        // controller as a steering command.
        if (Button_Name == "show")
        {
            ShowHide();
            return;
        }
        DS_L2_CarController.ins.Steering_Btn_Call(Button_Name);
    }
    public void Rotate_After_Crash(string s)
    {
        // l and r turn both car angles by 60 degrees, b by 180, and f keeps them; each of these
        // then resets the car's position. An unknown string skips the reset but still runs the
        // lines below.
        switch (s)
        {
            case "l":
                DS_L2_CarController.ins.RotationAngle_WP = DS_L2_CarController.ins.RotationAngle_WP - 60;
                DS_L2_CarController.ins.Rotate_Angle = DS_L2_CarController.ins.Rotate_Angle - 60;
                DS_L2_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "r":
                DS_L2_CarController.ins.RotationAngle_WP = DS_L2_CarController.ins.RotationAngle_WP + 60;
                DS_L2_CarController.ins.Rotate_Angle = DS_L2_CarController.ins.Rotate_Angle + 60;
                DS_L2_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "b":
                DS_L2_CarController.ins.RotationAngle_WP = DS_L2_CarController.ins.RotationAngle_WP - 180;
                DS_L2_CarController.ins.Rotate_Angle = DS_L2_CarController.ins.Rotate_Angle - 180;
                DS_L2_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "f":
                DS_L2_CarController.ins.Reset_Position_AfterCrash();
                break;
        }
        // Whatever the choice, recovery restarts in gear 1 and clears both the crash panel and the
        // crash flag.
        DS_L2_CarController.ins.Gear_Multiplyer = 1;
        HUD_Gear_Txt.text ="1";
        tvGearText.text ="1";
        Crash_Panel.SetActive(false);
        IsCrashed = false;
    }

    public void PlaySound(AudioClip SFX, bool IsLooped)
    {
        aud.clip = SFX;
        aud.loop = IsLooped;
        aud.Play();
    }

    public void StopSound()
    {
        // Fetches the AudioSource again, so stopping works even when called before Start has
        // cached it.
        aud = GetComponent<AudioSource>();
        aud.clip = null;
        aud.loop = false;
        aud.Stop();
    }

    public void Main_Menu_Btn()
    {
        Time.timeScale = 1.0f;
        LoadingScreenManager.LoadScene(0);
    }

    public void Check_Winner(int levelno)
    {
        // Level numbers 0 to 7 set DS_L1_Lock through DS_L8_Lock to 1; any other number changes
        // nothing, but the save still runs.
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
            UpdateChaseCredits_UI();
            // A near-zero scale all but freezes the game behind the popup without stopping it;
            // Start, Main_Menu_Btn and Winner_Next_Level_Btn set it back to 1.
            Time.timeScale = 0.0001f;
        }
        Winner_Popup.SetActive(IsWinner);
        DSV_Panel.SetActive(IsWinner);
        // Credits are refreshed on both paths, so hiding the popup also updates the balance text.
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
        // The message goes into the Text on End_Panel's first child.
        End_Panel.transform.GetChild(0).GetComponent<Text>().text = EndMassage;
        End_Panel.SetActive(true);
    }
    public void Repeat_Btn(int LapNo)
    {
        // Stores the lap to repeat, then loads build index 3.
        InfoControl.DS_Lap = LapNo;
        LoadingScreenManager.LoadScene(3);
    }
    public void Winner_Next_Level_Btn(int i)
    {
        Time.timeScale = 1.0f;
        // Resets the lap to 1 and sets level 2 with a three-lap maximum before loading scene i.
        InfoControl.DS_Lap = 1;
        InfoControl.DS_LVL = 2;
        InfoControl.maxLaps = 3;
        LoadingScreenManager.LoadScene(i);
    }

    public void Back_Btn()
    {
        var Rotate_from_Steering_Btn = Mathf.Round(DS_L2_CarController.ins.Rotate_Angle);
        // Reports datapoint 87 through InfoControl.gameTesterDP before returning to scene 0.
        InfoControl.gameTesterDP.GT_Datapoint_Call(87);
        LoadingScreenManager.LoadScene(0);

    }

    public void Show_Tv(bool Show)
    {
        if (Show)
        {
            // WaitForSeconds counts scaled time, so while ShowWinner's 0.0001 scale is active
            // these waits take far longer.
            StartCoroutine(_wait());
        }
        else
        {
            TopView_Pannel.SetActive(false);
            // Hides the panel, its toggle button and the top-view button together, and leaves
            // isShowControls as it was.
            ActivateControl_Btn.gameObject.SetActive(false);
            TV_Btn.SetActive(false);
        }
    }

    IEnumerator _wait()
    {
        yield return new WaitForSeconds(0.2f);
        // Inverting first means ShowHide's own inversion restores the flag, so this call only
        // reapplies the panel state. With the flag false, it becomes true, the panel is shown and
        // the flag ends false again.
        isShowControls = !isShowControls;
        ShowHide();
        yield return new WaitForSeconds(0.5f);
        TV_Btn.SetActive(true);
    }
}
