using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Communication;

/// <summary>
/// Level screen controller of the first driving-school track: gear, fuel and speed readouts, the
/// tutorial's button glows, the top-view panel, billboards, sector record, end and winner popups.
/// </summary>
public class DS_L1_GameController : MonoBehaviour
{
    public static DS_L1_GameController ins;

    [Header("Top View Controller")]
    public GameObject TV_Btn;
    public GameObject TopView_Pannel;
    public Button L1_Button;
    public Button L2_Button;
    public Button R1_Button;
    public Button R2_Button;

    public Text HUD_Speedometer_text;
    [SerializeField] private Text HUD_Gear_Txt;
    [SerializeField] private Text Fuel_Indicator_Text;
    [SerializeField] private TMP_Text tvGearText;
    [SerializeField] private TMP_Text tvFuelText;

    [Header("Level 1 Tutorial Sequences")]
    public int Sequence_no;
    public bool IsTutorial;
    public GameObject massage_seq_29;

    [Header("Glow")]
    [SerializeField] private GameObject Glow_S;
    [SerializeField] private GameObject Glow_B, Glow_F, Glow_L1, Glow_L2, Glow_R1, Glow_R2, Glow_TV, Glow_Cockpit;

    [Header("Billboards")]
    public GameObject Lap1BannerAds;
    public GameObject Lap2BannerAds;
    private List<GameObject> bannerAds = new List<GameObject>();

    [Space(10)]
    [SerializeField] private GameObject End_Panel;
    [SerializeField] private GameObject Winner_Popup;
    [SerializeField] private Text PAB_Txt;
    [SerializeField] private Text RaceTime_Txt;

    public float TrackRecord = 89.92f;
    public GameObject YourRecord;
    [SerializeField] private GameObject SectorRecord;

    /// <summary>
    /// The button each tutorial step expects, indexed by Sequence_no. Step 36 is skipped (step 35
    /// moves on by two) and step 41 asks to leave the top view through the cockpit.
    /// </summary>
    private static readonly string[] stepButtons =
    {
        "", "F", "S", "L1", "L2", "B", "R1", "F", "F", "R2",
        "R2", "F", "S", "R1", "F", "R2", "F", "R2", "F", "F",
        "F", "L2", "S", "F", "S", "R1", "R2", "R2", "B", "F",
        "R1", "R1", "R2", "R2", "S", "R1", "", "R1", "B", "F",
        "TV", "Cockpit"
    };

    private void Awake()
    {
        if (ins == null)
        {
            ins = this;
        }

        // Only lap 1 of level 0 runs the tutorial; everywhere else play starts past its last step.
        Sequence_no = (InfoControl.DS_LVL == 0 && InfoControl.DS_Lap == 1) ? 1 : 42;

        // Each child of a banner group holds its banner as its first child.
        foreach (GameObject group in new[] { Lap1BannerAds, Lap2BannerAds })
        {
            for (int i = 0; i < group.transform.childCount; i++)
            {
                bannerAds.Add(group.transform.GetChild(i).GetChild(0).gameObject);
            }
        }
    }

    void Start()
    {
        IsTutorial = true;
        End_Panel.SetActive(false);
        massage_seq_29.SetActive(false);
        Lap1BannerAds.SetActive(true);
        Lap2BannerAds.SetActive(Sequence_no > 40);
        Gear_txt(DS_L1_CarController.ins.Gear_Multiplyer.ToString());
        checkGlow();
    }

    public void LookAtBillBoards()
    {
        foreach (GameObject banner in bannerAds)
        {
            banner.transform.LookAt(DS_L1_CarController.ins.transform);
        }
    }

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
    }

    /// <summary>
    /// Leaves only the glow of the button the current step expects; past the tutorial none is lit.
    /// </summary>
    public void checkGlow()
    {
        Glow_Idle();
        if (Sequence_no > 0 && Sequence_no < stepButtons.Length)
        {
            GameObject glow = GlowFor(stepButtons[Sequence_no]);
            if (glow != null)
            {
                glow.SetActive(true);
            }
        }
    }

    private GameObject GlowFor(string button)
    {
        switch (button)
        {
            case "S": return Glow_S;
            case "B": return Glow_B;
            case "F": return Glow_F;
            case "L1": return Glow_L1;
            case "L2": return Glow_L2;
            case "R1": return Glow_R1;
            case "R2": return Glow_R2;
            case "TV": return Glow_TV;
            case "Cockpit": return Glow_Cockpit;
            default: return null;
        }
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

    public void Show_Tv(bool Show)
    {
        if (Show)
        {
            StartCoroutine(_wait());
        }
        else
        {
            TopView_Pannel.SetActive(false);
            TV_Btn.SetActive(false);
        }
    }

    /// <summary>
    /// The panel comes up once the view has switched and the top-view button half a second later,
    /// with the glow refreshed for the step reached meanwhile.
    /// </summary>
    IEnumerator _wait()
    {
        yield return new WaitForSeconds(0.2f);
        TopView_Pannel.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        checkGlow();
        TV_Btn.SetActive(true);
    }

    public void EndGame_UI(string EndMassage)
    {
        End_Panel.transform.GetChild(0).GetComponent<Text>().text = EndMassage;
        End_Panel.SetActive(true);
    }

    /// <summary>
    /// Winning level n sets lock flag n+1; levels outside 0 to 7 set nothing.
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
    }

    public void UpdateChaseCredits_UI()
    {
        PAB_Txt.text = "Player Account Balance: " + InfoControl.ChaseCredits.ToString("F0") + " CC";
    }

    /// <summary>
    /// A near-zero time scale all but freezes play behind the popup.
    /// </summary>
    public void ShowWinner(bool IsWinner, string raceTime)
    {
        if (IsWinner)
        {
            RaceTime_Txt.text = raceTime;
            Time.timeScale = 0.0001f;
        }
        Winner_Popup.SetActive(IsWinner);
    }

    /// <summary>
    /// Retries the lesson on its own scene.
    /// </summary>
    public void Repeat_Btn()
    {
        LoadingScreenManager.LoadScene(15);
    }

    public void Winner_Next_Level_Btn(int i)
    {
        Time.timeScale = 1;
        InfoControl.DS_Lap = 1;
        InfoControl.DS_LVL = 1;
        LoadingScreenManager.LoadScene(i);
    }

    public void Back_Btn()
    {
        InfoControl.gameTesterDP.GT_Datapoint_Call(87);
        LoadingScreenManager.LoadScene(0);
    }

    public void Main_Menu_Btn()
    {
        Time.timeScale = 1;
        LoadingScreenManager.LoadScene(0);
    }

    public void UpdateSectorRecords()
    {
        SectorRecord.GetComponent<TextMesh>().text = TrackRecord.ToString("00.00");
    }
}
