/*
 * Runs the level's HUD, menus and tutorial prompts, and relays player button presses to the
 * DS_16_CarController singleton. Awake publishes the first instance as the static ins, so other
 * scripts reach this controller through it. Start sets up the HUD, the camera field of view and
 * the top view button position, and it expects the car controller's ins to already exist. The top
 * view panel is opened and closed through one flag that ShowHide reads and inverts on each call.
 * Progress, language and lap data go to Communication.InfoControl, and scene changes go through
 * LoadingScreenManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;
using static GameTester;

public class DS_16_GameController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances leave it unchanged.
    /// </summary>
    public static DS_16_GameController ins;
    public GameObject Language_Panel;

    [Header("Pit Check Points")]
    public GameObject[] pit_front;
    public GameObject[] wp_pit_front;
    public GameObject[] pit_Rear;
    public GameObject[] wp_pit_Rear;

    [Header("TopView Button")]
    public GameObject TV_Btn;
    public Vector3 TV_iPhone_Pos, TV_ipad_Pos;

    public GameObject End_Panel;

    [Header("Win Panel")]
    public GameObject Winner_Popup;
    public Button SignUp_Btn;
    public InputField
        User_Email,
        User_Name,
        User_Password;

    public GameObject Message_Panel;
    public Text
        Message_Text,
        PAB_Txt;

    [Header("Top View Controller")]
    public GameObject TopView_Pannel;
    public Button
        L1_Button,
        L2_Button,
        R1_Button,
        R2_Button,
        ActivateControl_Btn;
    private bool
        isShowControls;

    public Text HUD_Speedometer_text;
    [SerializeField] private Text
        HUD_Gear_Txt,
        Fuel_Indicator_Text;

    public GameObject
        OpenX_BillBoards,
        Information_Billboards,
        massage_seq_29;

    public bool IsPlayerWin;

    [Header("Level 1 Tutorial Sequences")]
    public int Sequence_no;

    [Header("Glow")]
    public GameObject Glow_S;
    public GameObject Glow_B, Glow_F, Glow_L1, Glow_L2, Glow_R1, Glow_R2, Glow_TV, Glow_Cockpit;

    [Header("GearBox")]
    public GameObject Gear_Box_UI;

    public bool IsTutorial;

    [Space(10)]
    public GameObject Crash_Panel;
    public Text Crash_Massage_Txt;
    public bool IsCrashed;

    [Space(10)]
    public GameObject[] Billboards;
    public Transform HumanPlayer_Pos;

    public GameObject YourRecord, SectorRecord;

    //===========================================
    AudioSource aud;
    /// <summary>
    /// Assigns ins before any Start runs, so other scripts' Start methods can use it.
    /// </summary>
    private void Awake()
    {
        if (ins == null)
        {
            ins = this;
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        // Undoes any earlier near-freeze from ShowWinner when the scene loads.
        Time.timeScale = 1;

        aud = GetComponent<AudioSource>();


        Glow_Idle();
        IsTutorial = true;

        End_Panel.SetActive(false);

        // Depends on DS_16_CarController.ins, which must already be set.
        Gear_txt(DS_16_CarController.ins.Gear_Multiplyer.ToString());

        GearBox_UI(0);

        HumanPlayer_Pos = GameObject.FindWithTag("Player").transform;


        // The popup's last child is taken to be its Text label.
        int vCC = Winner_Popup.transform.childCount - 1;
        PAB_Txt = Winner_Popup.transform.GetChild(vCC).GetComponent<Text>();

        Language_Panel.SetActive(false);

        Check_TopViewBtn_Pos();

        // Calls the empty GDAd one second after start.
        Invoke("GDAd", 1f);
    }

    private void GDAd()
    {

    }

    //======TopView Closse Post Player put button outside

    private void Check_TopViewBtn_Pos()
    {
        // Height over width, rounded to two places: 1536x2048 gives 0.75 and picks the iPad
        // branch, while 1170x2532 gives 0.46 and picks the iPhone branch.
        float aspectRatio = (float)Screen.height / Screen.width;
        aspectRatio = (float)System.Math.Round(aspectRatio, 2);
        if (aspectRatio >= 0.74f)  // for iPad
        {
            // Changes the camera on the first child of the object tagged MainCamera, not on the
            // tagged object itself.
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 55f;
            Debug.Log("<color=lime>iPad Aspect Ratio: " + aspectRatio + "</color>");
            TV_Btn.transform.localPosition = TV_ipad_Pos;
        }
        else //for iPhone
        {
            GameObject.FindGameObjectWithTag("MainCamera").transform.GetChild(0).GetComponent<Camera>().fieldOfView = 45f;
            Debug.Log("<color=lime>iPhone Aspect Ratio: " + aspectRatio + "</color>");
            TV_Btn.transform.localPosition = TV_iPhone_Pos;
        }
    }

    //=========Language Btn========//

    public void language_btn(bool Language)
    {
        // Saved at once, so the choice persists.
        Communication.InfoControl.IsEnglish = Language;

        Communication.InfoControl.Save();
    }


    /// <summary>
    /// Resets the level and lap counters to 0 and 1 before loading the given scene index.
    /// </summary>
    public void Load_Lvl(int no)
    {
        Communication.InfoControl.DS_LVL = 0;
        Communication.InfoControl.DS_Lap = 1;
        LoadingScreenManager.LoadScene(no);
    }

    public void ForgetPasswor_Btn()
    {
        // Runs asynchronously. The callback parses the JSON reply and shows a message only when
        // status is "success" or "error". Any other status, and every error callback, shows
        // nothing to the player.
        Communication.InfoControl.webAPIServives.Forget_Password_Service(
                      User_Email.text,
                    (resp) =>
                    {
                        JSONNode promoItemsRes = JSON.Parse(resp);

                        if (promoItemsRes["status"].Value == "success")
                        {
                            Login_Message_Panel_UI("Password recovery information has been sent to your email.", true);
                        }
                        else if (promoItemsRes["status"].Value == "error")
                        {
                            Login_Message_Panel_UI("Player with this email does not exist", true);
                        }
                    }, (error) =>
                    {
                        Debug.Log(error);
                    });
        // Logs right after the request is sent, before any reply comes back.
        Debug.Log("Sending ForgetPasswor_Btn : " + User_Email.text);
    }

    public void Login_Message_Panel_UI(string Message, bool show)
    {
        Message_Text.text = Message;
        Message_Panel.SetActive(show);
    }

    public float TrackRecord = 89.92f;
    public void UpdateSectorRecords()
    {
        // Format "00.00" pads to two whole digits, so 5.5 shows as "05.50" and 89.92 stays
        // "89.92".
        SectorRecord.GetComponent<TextMesh>().text = TrackRecord.ToString("00.00");
    }

    /// <summary>
    /// no 0 is the front pit and 1 the rear. Locking turns the pit blockers on and their waypoints
    /// off, and unlocking does the reverse. Any other number does nothing.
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

    //======================================//

    public void GearBox_UI(int CC)
    {
        // Lights the first CC of the three gear segments, so 2 lights children 0 and 1. Values
        // outside 0 to 3 leave the display unchanged.
        switch (CC)
        {
            case 0:
                Gear_Box_UI.transform.GetChild(0).gameObject.SetActive(false);
                Gear_Box_UI.transform.GetChild(1).gameObject.SetActive(false);
                Gear_Box_UI.transform.GetChild(2).gameObject.SetActive(false);
                break;
            case 1:
                Gear_Box_UI.transform.GetChild(0).gameObject.SetActive(true);
                Gear_Box_UI.transform.GetChild(1).gameObject.SetActive(false);
                Gear_Box_UI.transform.GetChild(2).gameObject.SetActive(false);
                break;
            case 2:
                Gear_Box_UI.transform.GetChild(0).gameObject.SetActive(true);
                Gear_Box_UI.transform.GetChild(1).gameObject.SetActive(true);
                Gear_Box_UI.transform.GetChild(2).gameObject.SetActive(false);
                break;
            case 3:
                Gear_Box_UI.transform.GetChild(0).gameObject.SetActive(true);
                Gear_Box_UI.transform.GetChild(1).gameObject.SetActive(true);
                Gear_Box_UI.transform.GetChild(2).gameObject.SetActive(true);
                break;
        }

    }

    //=========Controller Button==========//
    private void ShowHide()
    {
        // The flag means "show on the next call". Each call does the opposite of the last one and
        // then inverts the flag. It starts false, so the first direct call hides the panel.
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
        // The toggle button stays visible in both states.
        ActivateControl_Btn.gameObject.SetActive(true);
    }

    /// <summary>
    /// "show" toggles the instrument panel. Every other name goes to the car controller as a
    /// steering command.
    /// </summary>
    public void TopView_Control_Btn(string Button_Name)
    {
        if (Button_Name == "show")
        {
            ShowHide();
        }
        else
        {
            DS_16_CarController.ins.Steering_Btn_Call(Button_Name);
        }
    }


    public void Rotate_After_Crash(string s)
    {

        // "l" and "r" turn both angles by 60 degrees, "b" turns them by 180, and "f" keeps the
        // heading. Each of these then resets the car's position. An unknown string skips the reset
        // but still drops the gear below.
        switch (s)
        {
            case "l":
                DS_16_CarController.ins.RotationAngle_WP -= 60;
                DS_16_CarController.ins.Rotate_Angle -= 60;
                DS_16_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "r":
                DS_16_CarController.ins.RotationAngle_WP += 60;
                DS_16_CarController.ins.Rotate_Angle += 60;
                DS_16_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "b":
                DS_16_CarController.ins.RotationAngle_WP -= 180;
                DS_16_CarController.ins.Rotate_Angle -= 180;
                DS_16_CarController.ins.Reset_Position_AfterCrash();
                break;
            case "f":
                DS_16_CarController.ins.Reset_Position_AfterCrash();
                break;
            default:
                break;
        }
        // Gear 1 makes DS_16_CarPathFollow.Move's next speed 2.
        DS_16_CarController.ins.Gear_Multiplyer = 1;

        HUD_Gear_Txt.text = "1";
        tvGearText.text = "1";
    }

    //Sound 
    public void PlaySound(AudioClip SFX, bool IsLooped)
    {
        aud.clip = SFX;
        aud.loop = IsLooped;
        aud.Play();
    }

    public void StopSound()
    {
        // Fetches the AudioSource again, so this works even before Start has set aud.
        aud = GetComponent<AudioSource>();
        aud.clip = null;
        aud.loop = false;
        aud.Stop();
    }

    //===========Tutorial============

    public void Glow_Idle()
    {
        Glow_S.SetActive(false);
        Glow_B.SetActive(false);
        Glow_F.SetActive(false);
        Glow_L1.SetActive(false);
        Glow_L2.SetActive(false);
        Glow_R1.SetActive(false);
        Glow_R2.SetActive(false);
        Glow_TV.SetActive(false);
        Glow_Cockpit.SetActive(false);
        DS_16_CarController.ins.GearGlow_21.SetActive(false);
    }

    public void Main_Menu_Btn()
    {
        Time.timeScale = 1f;
        LoadingScreenManager.LoadScene(0);
    }
    //=========
    public void Activate_Sequence(string Button_Name)
    {
        // Clears every glow first, so only the one chosen in wait stays lit.
        Glow_Idle();
        StartCoroutine(wait(Button_Name));
    }
    //=========Wait=========//
    IEnumerator wait(string ButtonName)
    {
        // The switch runs only when the coroutine resumes, not in the same call as
        // Activate_Sequence.
        yield return new WaitForSeconds(0f);

        switch (ButtonName)
        {
            case "B":
                Glow_B.SetActive(true);
                break;
            case "S":
                Glow_S.SetActive(true);
                break;
            case "F":
                Glow_F.SetActive(true);
                break;
            case "L1":
                Glow_L1.SetActive(true);
                break;
            case "L2":
                Glow_L2.SetActive(true);
                break;
            case "R1":
                Glow_R1.SetActive(true);
                break;
            case "R2":
                Glow_R2.SetActive(true);
                break;
            case "TV":
                Glow_TV.SetActive(true);
                break;
            case "Gear":
                DS_16_CarController.ins.GearGlow_21.SetActive(true);
                break;

            default:
                break;
        }
    }

    //===================================//

    public void Check_Winner(int levelno)
    {
        // Level numbers 0 to 7 set the lock flags L1 to L8 to 1. Other numbers change nothing, and
        // nothing is saved here.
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
    }

    public void AuthenticationWebRequest(string mode)
    {
        Communication.InfoControl.webAPIServives.Authenticate(User_Email.text, User_Name.text, User_Password.text, mode);
    }

    public void ShowWinner(bool Show)
    {

        // Child 1 is shown to signed-in players and child 2 to everyone else.
        if (Communication.InfoControl.IsSignedIn)
        {
            Winner_Popup.transform.GetChild(1).gameObject.SetActive(true);
            Winner_Popup.transform.GetChild(2).gameObject.SetActive(false);
        }
        else
        {
            Winner_Popup.transform.GetChild(1).gameObject.SetActive(false);
            Winner_Popup.transform.GetChild(2).gameObject.SetActive(true);
        }

        // The sign-up button appears only when no user id is stored.
        if (Communication.InfoControl.UserID == "")
        {
            SignUp_Btn.gameObject.SetActive(true);
        }
        else
        {
            SignUp_Btn.gameObject.SetActive(false);
        }

        if (Show)
        {
            // A near-zero time scale all but freezes the game behind the popup. Hiding the popup
            // leaves the scale as it is; Winner_Next_Level_Btn and Main_Menu_Btn restore it to 1.
            Time.timeScale = 0.0001f;
        }
        Winner_Popup.SetActive(Show);
    }

    /// <summary>
    /// The same value goes to both the cockpit HUD and the top view label.
    /// </summary>
    public void FuelText(string fNo)
    {
        Fuel_Indicator_Text.text = fNo; 
        tvFuelText.text = fNo;
    } 

    [SerializeField]private TMP_Text tvGearText;
    [SerializeField]private TMP_Text tvFuelText;
    public void Gear_txt(string g_no)
    {
        HUD_Gear_Txt.text = g_no; 
        tvGearText.text = g_no;
    }
    

    //====================================//
    public void EndGame_UI(string EndMassage)
    {
        // The end panel's first child must hold a Text component.
        End_Panel.transform.GetChild(0).GetComponent<Text>().text = EndMassage;
        End_Panel.SetActive(true);
    }

    public void Repeat_Btn()
    {
        // With no checkpoint recorded, the whole scene at index 2 is reloaded; otherwise play
        // resumes from the checkpoint.
        if (DS_16_CarController.ins.sequenceManager.checkPointPolygone == null)
        {
            LoadingScreenManager.LoadScene(2);

        }
        else
        {
            DS_16_CarController.ins.sequenceManager.LoadFromCheckpoint();

        }
    }
    //=======================================//
    public void Winner_Next_Level_Btn(int i)
    {
        Time.timeScale = 1;
        Communication.InfoControl.DS_Lap = 1;
        // Unlike Load_Lvl, this sets the level counter to 1.
        Communication.InfoControl.DS_LVL = 1;
        LoadingScreenManager.LoadScene(i);
    }

    public void Back_Btn()
    {
        float Game_Button_Rotation = Mathf.Round(DS_16_CarController.ins.Rotate_Angle);
        // Sends a tester data point before going back to the main menu.
        Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(87);
        LoadingScreenManager.LoadScene(0);
    }

    //IENumerator
    public void Show_Tv(bool Show)
    {
        // Showing is delayed through _wait. Hiding takes effect at once and also removes both
        // buttons.
        if (Show)
            StartCoroutine(_wait());
        else
        {
            TopView_Pannel.SetActive(false);
            ActivateControl_Btn.gameObject.SetActive(false);
            TV_Btn.SetActive(false);
        }
    }

    IEnumerator _wait()
    {
        yield return new WaitForSeconds(0.2f);
        // Inverting the flag before ShowHide restores the panel's last state instead of toggling
        // it: if the last ShowHide showed the panel, the flag is false, becomes true here, and
        // ShowHide shows it again.
        isShowControls = !isShowControls;

        ShowHide();

        yield return new WaitForSeconds(0.5f);

        // At tutorial step 41 the cockpit glow is also lit.
        if (Sequence_no == 41)
        {
            Glow_Cockpit.SetActive(true);
        }

        TV_Btn.SetActive(true);
    }
}
