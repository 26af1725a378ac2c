/*
 * Runs the main menu: start-up wiring, panel switching, looping background and news videos, shop
 * and license purchases, hall-of-fame tables, the player profile, account actions, driving-school
 * level locks and tutorials, and team and colour choice before a race scene loads. Shared state
 * lives in Communication.InfoControl, which these methods read, change and persist with Save, so
 * values set here, such as DS_LVL or Heat_Name, are what later scenes see. Server calls go through
 * webAPIServives with success and failure callbacks that parse SimpleJSON replies, check "status"
 * and fill UI by child index. Loading_UI is usually shown before a request and hidden in its
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using TMPro;
using UnityEngine.Networking;
using SimpleJSON;
using System.Linq;
using Photon;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client;
using UnityEngine.Analytics;
using System;

public class MainMenu_Controller : MonoBehaviour
{
    /// <summary>
    /// Static handle to the menu controller. Start assigns it only while it is empty. Unity makes a
    /// destroyed component compare equal to null, so when the menu scene is loaded again, the new
    /// instance replaces the stale reference.
    /// </summary>
    public static MainMenu_Controller ins;
    #region Public Variables

    [Header("Videos MainMenu")]
    public VideoPlayer mainMenu_VP;

    /// <summary>
    /// Loading overlay for the background video. Start takes it from the player's first child, and
    /// PlayVideos hides it once the first clip starts.
    /// </summary>
    GameObject mm_videoLoading;
    AudioSource mainMenu_VP_aud;

    /// <summary>
    /// Playlist for the background video. MainMenuVideos points this field at the list held in
    /// InfoControl.videos_MainMenu instead of copying it, so the field and InfoControl share one
    /// list.
    /// </summary>
    List<string> mainMenuURLs = new List<string>();

    /// <summary>
    /// Index of the URL mmVideoEnded plays next. PlayVideos sets it to 1 because entry 0 is played
    /// first.
    /// </summary>
    int nextUrlId;

    [Header("News MainMenu")]
    public VideoPlayer news_VP;
    /// <summary>
    /// Loading overlay for the news video, taken from the news player's first child in Start.
    /// </summary>
    GameObject newsVideoLoading;
    /// <summary>
    /// News playlist. NewsVideos points it at InfoControl.videos_MainMenu.newsVideoURLs, so it
    /// shares that list in the same way mainMenuURLs does.
    /// </summary>
    List<string> newsVideosURLs = new List<string>();

    /// <summary>
    /// Index of the news URL newsVideoEnded plays next. It starts at 1 after the first clip and
    /// wraps to 0 at the end of the list.
    /// </summary>
    int nv_nextUrlId;

    [Header("Version Popup")]
    public string Download_URL;
    public GameObject VersionCheck_Popup;
    public Text VersionText;

    public GameObject Selection_Panel;

    [Header("LogIn Tab Buttons")]
    public GameObject Login_Tab_Button;
    public GameObject SignUp_Tab_Button;
    public GameObject ForgetPassword_Tab_Button;
    public GameObject Login_Sub_Button;
    public GameObject SignUp_Sub_Button;
    public GameObject ForgetPassword_Sub_Button;

    [Header("SignUp Menu Items")]
    public InputField SignUp_User_Name;
    public InputField SignUp_User_Email;
    public InputField SignUp_User_Password;
    public InputField SignUp_CityZip_Code;
    public Dropdown SignUp_Countries;

    [Header("LogIn Menu Items")]
    public GameObject LogIn_Panel;
    public GameObject Signup_Menu_Panel;
    public GameObject Login_Menu_Panel;
    public GameObject ForgetPassword_Button;

    public GameObject User_Password_Txt;
    public InputField User_Email;

    public InputField User_Name;
    public InputField User_Password;

    public TMP_InputField Invite_Name;
    public TMP_InputField Invite_Email;

    public Toggle AgrementCheck_Toggle;

    public GameObject Message_Panel;
    public Text Message_Text;

    public GameObject TermOfUse_Panel;
    public GameObject SignIN_TermOfUse_Panel;

    public GameObject LogIn_Button;
    public GameObject Logout__Button;

    public GameObject Invite_Panel;

    [Header("Delete Account Menu")]
    [SerializeField]
    private GameObject deleteAccount_button;
    [SerializeField]
    private GameObject deleteAccount_panel;
    [SerializeField]
    private GameObject da_password_panel;
    [SerializeField]
    private TMP_Text ds_password_message;
    [SerializeField]
    private TMP_InputField da_password_field;
    [SerializeField]
    private GameObject da_confirm_panel;
    [SerializeField]
    private GameObject da_message_panel;
    [SerializeField]
    private TMP_Text da_message_text;
    [SerializeField]
    private GameObject da_loading_panel;

    [Header("Sub Menu Panels")]
    [SerializeField]
    private GameObject Driving_School_Panel;
    [SerializeField]
    private GameObject eSport_Fan_Panel;
    [SerializeField]
    private GameObject Driver_ProDriver_Panel;
    [SerializeField]
    private GameObject GalsaBex_License_Panel;
    [SerializeField]
    private GameObject GalsaBex_License_Panel_GD;
    [SerializeField]
    private GameObject Team_Manager_Panel;
    [SerializeField]
    private GameObject Team_Coach_Panel;
    [SerializeField]
    private GameObject eSport_Comunity_Panel;
    [SerializeField]
    private GameObject gametesterLogin_Panel;
    [SerializeField]
    private GameObject quitPanel;
    [SerializeField]
    private GameObject Viewer_Panel;

    [Header("Shop Menu")]
    public GameObject Shop_Panel;
    public GameObject Shop_Panel_GD;
    public GameObject Shop_Messege_Panel;
    public GameObject Shop_CouponCode_Panel;
    public GameObject Reward_Panel;
    public GameObject Shop_Buy_GPET_Panel;
    public GameObject GPET_Row_Item;
    public GameObject Shop_BtnRewardAds;

    /// <summary>
    /// Records whether the ticket list was opened for payment with credits. The buy buttons built
    /// in GPEC_success read it when they are clicked, not when they are built, so the last call of
    /// Shop_Buy_GP_Event_Ticket decides the payment path.
    /// </summary>
    bool ShopFromCC;
    /// <summary>
    /// UpdateShopTxts writes shopTxts[i] from shopTxts_EN[i] or shopTxts_DK[i]. Both string arrays
    /// therefore need at least as many entries as this array of labels.
    /// </summary>
    public Text[] shopTxts;
    public string[] shopTxts_EN;
    public string[] shopTxts_DK;

    /*ESPort FAN CLUB VARIABLES*/
    [Header("eSport Fan Club")]
    public Image Visiting_Team_IMG;
    /// <summary>
    /// TeamsIMG and TeamLink are parallel arrays read at the team number minus one. Team 1 uses
    /// element 0, and FanClub_Visit_Btn reads TeamLink the same way.
    /// </summary>
    public Sprite[] TeamsIMG;
    public string[] TeamLink;

    /*ESPort Comunity*/
    [Header("eSport Comunity Panels")]
    public GameObject News_Panel;
    public GameObject Chase_Stock_Panel;
    public GameObject Player_Assets_Panel;
    public GameObject Yeild_Regulator_Panel;
    [Header("Hall Of Fame")]
    public GameObject HallOfFame_Panel;
    /*Hall Of Fame */
    public int HallOfFame_Level_No;
    public Sprite Tab_Btn_Front;
    public Sprite Tab_Btn_Back;
    public Image Stage_8;
    public Image Stage_9;
    public Image Stage_10;
    public Image Stage_11;
    public Image Stage_12;
    public Image Stage_13;
    public Image Stage_14;
    public Image Stage_15;

    public GameObject Stage_8_Panel;
    public GameObject Stage_9_Panel;
    public GameObject Stage_10_Panel;
    public GameObject Stage_11_Panel;
    public GameObject Stage_12_Panel;
    public GameObject Stage_13_Panel;
    public GameObject Stage_14_Panel;
    public GameObject Stage_15_Panel;
    /*Missions/Goals*/
    [Space(8)]
    public Text MissionNo_txt;
    public Text MissionDescription_txt;
    /// <summary>
    /// Each entry needs child 0 for the selected look, child 1 for the unselected look, and an
    /// Image for the tint. There must be an entry for every mission index passed to
    /// Missions_HallOfFame_Tab.
    /// </summary>
    public Transform[] missionsTabButton_List;
    public GameObject Missions_Level_1;
    public GameObject Missions_Level_2;
    public GameObject Missions_Level_3;
    public GameObject Missions_Level_4;
    public GameObject Missions_Level_5;
    public GameObject Missions_Level_6;
    public GameObject Missions_Level_7;
    public GameObject Missions_Level_8;
    [TextArea]
    public string[] Missions_Level_Descriptions;
    public GameObject HallOfFame_RewardPanel;
    [Space(8)]
    /*Mission Rewards*/
    [SerializeField]
    private Text hof_Mission_RewardInfo_Text;
    [SerializeField]
    private Text hof_Mission_Diamond_Text;
    [SerializeField]
    private Text hof_Mission_Platin_Text;
    [SerializeField]
    private Text hof_Mission_Gold_Text;
    [SerializeField]
    private Text hof_Mission_Silver_Text;
    [SerializeField]
    private Text hof_Mission_Bronze_Text;
    /// <summary>
    /// Read only for mission tabs 0 to 3, so Missions_HallOfFame_Tab needs at least four entries
    /// here.
    /// </summary>
    [SerializeField]
    private MissionRewardInfo[] rewardInfos;

    [Header("Hall of Fame Panels")]
    /*Hall of FAME Panels*/
    public GameObject hofItem;
    /// <summary>
    /// allContainer and sessionContainer are the current targets for hall-of-fame rows. Every tab
    /// method reassigns both before it sends a request. The request itself captures copies, so a
    /// later reassignment does not redirect a reply that is still pending.
    /// </summary>
    public GameObject allContainer;
    public GameObject sessionContainer;

    [Header("Goals")]
    public GameObject GoalsPanel;
    public Button hofMissionButton;

    [Header("Player Profile")]
    /*PLAYER PROFILE SECTION*/
    [SerializeField]
    private GameObject PlayerProfile_Panel;
    [SerializeField]
    private Text PPUserName_Txt;
    [SerializeField]
    private TMP_Text PPUserEmail_txt;
    [SerializeField]
    private Image Player_IMG;
    [SerializeField]
    private Image Asset_IMG;
    [SerializeField]
    private Image Financial_IMG;
    [SerializeField]
    private Image Setting_IMG;
    [SerializeField]
    private GameObject Player_Panel;
    [SerializeField]
    private GameObject Asset_Panel;
    [SerializeField]
    private GameObject Financial_Panel;
    [SerializeField]
    private GameObject Setting_Panel;
    [SerializeField]
    private GameObject username_email_panel;
    [SerializeField]
    private GameObject privacy_Terms_Panel;
    [SerializeField]
    private Scrollbar VolumeScroll;
    [SerializeField]
    private Dropdown qualityDropdown;
    [SerializeField]
    private InputField username_inputFeild;
    [SerializeField]
    private InputField email_inputFeild;

    [Header("OpenX Ads Panel Images")]
    /*OpenX Ads*/
    public RawImage DS_Ads_Img;
    public RawImage eSport_Fan_Ads_Img;
    public RawImage Driver_ProDriver_Ads_Img;
    public RawImage Team_Manager_Ads_Img;
    public RawImage Team_Coach_Ads_Img;
    public RawImage eSport_Comunity_Ads_Img;

    [Header("Driving School Text")]
    public Color Color_1;
    public Color Color_2;

    public Image Level_1_Txt;
    public Image Level_2_Txt;
    public Image Level_3_Txt;
    public Image Level_4_Txt;
    public Image Level_5_Txt;
    public Image Level_6_Txt;
    public Image Level_7_Txt;
    public Image Level_8_Txt;

    [Space(10)]
    public Text Version_Text;
    public Text UserName_Txt;

    public GameObject Loading_UI;
    public GameObject Race_License_IMG;

    /*Driver And Pro Driver ScreenVariables*/
    [Header("Driver & ProDriver SubMenu")]
    public GameObject Color_Selection_Panel;
    public Texture Blue_Color;
    public Texture Green_Color;
    public Texture Grey_Color;
    public Texture Orange_Color;
    public Texture Red_Color;
    public Texture White_Color;

    public GameObject Team_Selection_Panel;
    public GameObject SingleTeam;

    [Header("DS Sub Level Objects")]
    /*Driving School Sublevel Variables*/
    public GameObject DS_Sublevel_Panel;
    public GameObject DS_Sublevel_Skip_Button;
    public GameObject DS_Sublevel_Back_Button;
    public GameObject DS_Sublevel_Video;

    /// <summary>
    /// Set by DS_Level_Btn and read by DS_SubLevel_Button to pick the scene to load. For example,
    /// level 3 sets 4, which loads scene 4.
    /// </summary>
    public int SubLevelNo;
    /// <summary>
    /// Found in Start on the parent of DS_Sublevel_Panel. Its end-of-clip event calls VideoEnded,
    /// which shows the sublevel panel.
    /// </summary>
    VideoPlayer DS_SubLvl_Video_Player;

    /// <summary>
    /// Row containers for mission levels 1 to 8. Missions_HallOfFame_Tab copies the pair for the
    /// chosen tab into allContainer and sessionContainer.
    /// </summary>
    [Space(10)]
    public GameObject allContainerLvl_1;
    public GameObject sessionContainerLvl_1;

    public GameObject allContainerLvl_2;
    public GameObject sessionContainerLvl_2;

    public GameObject allContainerLvl_3;
    public GameObject sessionContainerLvl_3;

    public GameObject allContainerLvl_4;
    public GameObject sessionContainerLvl_4;

    public GameObject allContainerLvl_5;
    public GameObject sessionContainerLvl_5;

    public GameObject allContainerLvl_6;
    public GameObject sessionContainerLvl_6;

    public GameObject allContainerLvl_7;
    public GameObject sessionContainerLvl_7;

    public GameObject allContainerLvl_8;
    public GameObject sessionContainerLvl_8;

    [Space(10)]
    public GameObject allContainerLvl8;
    public GameObject sessionContainerLvl8;

    public GameObject allContainerLvl9;
    public GameObject sessionContainerLvl9;

    public GameObject allContainerLvl10;
    public GameObject sessionContainerLvl10;

    public GameObject allContainerLvl_11;
    public GameObject sessionContainerLvl_11;

    public GameObject allContainerLvl_12;
    public GameObject sessionContainerLvl_12;

    public GameObject allContainerLvl_13;
    public GameObject sessionContainerLvl_13;

    public GameObject allContainerLvl_14;
    public GameObject sessionContainerLvl_14;

    public GameObject allContainerLvl_15;
    public GameObject sessionContainerLvl_15;

    [Header("Player Profile")]
    public Text txtGamesPlayed;
    public Text Multi_txtGamesPlayed;
    public Text txtGamesWon;
    public Text multi_txtGamesWon;
    public Text txtWinRatio;
    public Text multi_txtWinRatio;
    public Text txtTotalEarning;
    public Text teamShareText;

    public Transform vouchersContainer;
    public Transform voucherRow;

    public Toggle English_Toggle;
    public Toggle Danish_Toggle;
    public Toggle PushNotification_Toggle;

    public GameObject raceLicenseObj;

    [Header("ERP")]
    public GameObject transactionsPanel;
    public GameObject btnTransMore;
    public GameObject transItemObj;
    public Text totalBalance;
    public Text balanceUSD;

    [Header("Assets")]
    public GameObject spRemoveCurb;
    public GameObject spExtraFuel;
    public GameObject spExtraTurn;
    public GameObject spWeather;
    public GameObject spDoubleTurn;
    public GameObject spRepairMotor;
    public GameObject spTurboBrake;
    public GameObject spTurboSpeed;
    public GameObject spGearTurn;
    [Space(10)]
    public GameObject muRemoveCurb;
    public GameObject muExtraFuel;
    public GameObject muExtraTurn;
    public GameObject muWeather;
    public GameObject muDoubleTurn;
    public GameObject muRepairMotor;
    public GameObject muTurboBrake;
    public GameObject muTurboSpeed;
    public GameObject muGearTurn;

    /*Tips Sections*/
    [Header("Tips Menus")]
    public GameObject Tips_Main_Panel;
    public GameObject Tips_1;
    public GameObject Tips_1_GPE;
    public GameObject Tips_2;
    public GameObject Tips_3;
    public GameObject Tips_4;
    public GameObject Tips_New;

    public GameObject Red_1;
    public GameObject Red_2;
    public GameObject Red_3;
    public GameObject Red_4;
    public GameObject Red_5;
    public GameObject Red_6;
    public GameObject Red_7;

    /*Menu Resolution Positions Fix*/
    [Header("Resolution Fixes")]
    public RectTransform LeftMenuPosition1;
    public RectTransform LeftMenuPosition2;
    public RectTransform LeftMenuPosition3;
    public RectTransform LeftMenuPosition4;
    public RectTransform LeftMenuPosition5;
    public RectTransform LeftMenuPosition6;
    public RectTransform LeftMenuPosition7;
    public RectTransform LeftMenuPosition8;

    [Header("Links")]
    public string Agreement_Link;
    public string PrivacyPolicy_Link;

    /*Teams Sponsor */
    public Transform teamsContainer;
    public Transform teamItem;

    /*GameDistribution Ad */
    public GameObject gdPopups;

    bool isPreloadAdShown = false;
    /// <summary>
    /// Scratch list rebuilt from the data values of each successful ticket purchase. Its first
    /// three entries fill the ticket summary.
    /// </summary>
    List<string> gpet_temp = new List<string>();

    /*Hall of Fame Volume Test Video */
    [TextArea]
    public string voutureStatusTestJson;

    /// <summary>
    /// Rebuilt by Update_Dropdown_Countries. The dropdown lists the keys in the dictionary's
    /// enumeration order, and SignUp_Countries_ValueChanged maps a dropdown index back to a code
    /// through the same order.
    /// </summary>
    public Dictionary<string, string> AllCountries = new Dictionary<string, string>();
    /// <summary>
    /// Next page to request from GetTransactions. It resets to 1 when the Financial tab opens and
    /// becomes current_page + 1 after each successful page, so BtnMoreTransactions continues from
    /// where the last page ended.
    /// </summary>
    int transactionPage = 1;
    #endregion
    /*Variables */
    int Selected_Team_No = 1;
    #region MonoBehaviour Methods
    /// <summary>
    /// Logs the file name of every scene in the build settings in build-index order, so the numeric
    /// scene indices used below can be matched with names in the log. It then applies layout branch
    /// 0 of UpdateScreenRes.
    /// </summary>
    void Awake()
    {
        int count = SceneManager.sceneCountInBuildSettings;
        string[] scenes = new string[count];
        for (int i = 0; i < count; i++)
        {
            // GetScenePathByBuildIndex returns an asset path. Stripping the folder and extension
            // leaves the bare scene name, so "Assets/Scenes/Menu.unity" would log as "Menu".
            scenes[i] = System.IO.Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i));
            Debug.LogWarning("Scene Name : " + scenes[i]);
        }

        UpdateScreenRes(0);
    }

    // Use this for initialization
    void Start()
    {
        // The spectator flags are static and outlive scene changes. Clearing them on every menu
        // load means a race scene entered from here starts in player mode, unless Btn_Audience or
        // BtnWatchMatch set them again first.
        L9_Interface.isSpectatorMode = false;
        GPE_Interface.isSpectatorMode = false;
        if (ins == null)
        {
            ins = this;
        }


        //Drive And Pro Drive Variables
        Communication.InfoControl.DS_L1_Lock = 1;
        // Level 1 of the driving school is always unlocked, and the selected level goes back to 0
        // on each menu load. DSLvlCheckSuccess and DS_Level raise the other locks later from
        // server data.
        Communication.InfoControl.DS_LVL = 0;

        // The version request is skipped once the player has pressed Remind Later. The flag lives
        // in InfoControl, so it still holds on later returns to the menu during the same run.
        if (!Communication.InfoControl.Version_RemindLater)
        {
            Communication.InfoControl.webAPIServives.Check_Game_Version(GameVersion_Success,GameVersion_Error);
        }

        Invite_Panel.SetActive(false);

        // Hides the message panel with empty text. The call also switches Loading_UI off, so the
        // next line repeats that.
        Login_Message_Panel_UI("", false);

        Loading_UI.SetActive(false);

        // An empty token means nobody is signed in. With a token, the Logout button is shown and
        // player statistics are fetched straight away through LoadPlayerInfo.
        if (Communication.InfoControl.UserToken == "")
        {
            LogIn_Button.SetActive(true);
            Logout__Button.SetActive(false);
        }
        else
        {
            Logout__Button.SetActive(true);
            LogIn_Button.SetActive(false);

            StartCoroutine(LoadPlayerInfo());
        }

        //Driving School Text Colors
        Check_DS_Txt_Color();
        // buildVersion is also the value GameVersion_Success compares with the server's version.
        Version_Text.text = "v" + Communication.InfoControl.buildVersion;
        updateNameEmailUI();

        // Restores normal time. The WaitForSeconds delays used by this menu (CheckMainMenuVideos,
        // LoadPlayerInfo and the LoadScene coroutine) run on scaled time and would never finish at
        // a scale of 0.
        Time.timeScale = 1.0f;

        //Stratigies Parts and Hall of Fame
        HallOfFame_Tab(0);
        // Start sends two hall-of-fame requests, first for stage level 9 and then for mission
        // level 1. Because this call runs last, allContainer and sessionContainer afterwards point
        // at the level 1 containers.
        Missions_HallOfFame_Tab(0);
        HallOfFame_RewardPanel.SetActive(false);

        PlayerProfile_UI(0);

        // The slider takes the saved volume. Volume_Bg_Update then applies it to every AudioSource
        // and saves again.
        VolumeScroll.value = Communication.InfoControl.MasterVolume;
        Volume_Bg_Update();

        Communication.InfoControl.eventID = 0;

        // Tips run only when they have not been dismissed today and are still active.
        // CheckDaysForTips can switch AreTipsActive off for accounts older than ten days, but in
        // that same call it still schedules the repeating tip.
        if (!Communication.InfoControl.DeactiveTipsForToday && Communication.InfoControl.AreTipsActive)
        {
            CheckDaysForTips();
        }

        English_Toggle.isOn = Communication.InfoControl.IsEnglish;
        Danish_Toggle.isOn = !Communication.InfoControl.IsEnglish;
        // Rebuilding the country list also sets InfoControl.CountryCode to "DK" on every menu
        // load, so any earlier choice is replaced until the dropdown changes again.
        Update_Dropdown_Countries();

        Communication.InfoControl.IsSpectatorAllowed = false;

        PushNotification_Toggle.isOn = Communication.InfoControl.IsNotificationOn;

        // Restores the screen named in InfoControl.UI_Screen_Name after half a second through
        // ui_wait, so the rest of Start runs first.
        ScreenCheck();

        // The flag sits in InfoControl, so GDAd is scheduled at most once per run, not once per
        // menu load.
        if (!Communication.InfoControl.isPreloadAdShown)
        {
            Invoke("GDAd", 1.0f);
            Communication.InfoControl.isPreloadAdShown = true;
        }

        qualityDropdown.value = Communication.InfoControl.qualityLevel;
        testCulture();

        // Another scene can ask for the profile settings tab to open on arrival. The flag is
        // cleared here, so the request is used once.
        if (Communication.InfoControl.MainMenu_Setting)
        {
            PlayerProfile_Panel.SetActive(true);
            PlayerProfile_UI(3);
            Communication.InfoControl.MainMenu_Setting = false;
        }

        deleteAccount_button.SetActive(false);
        DownloadURLCheck();

        // The tutorial player lives on the parent of the sublevel panel. Subscribing here makes
        // every tutorial clip that ends reveal that panel through VideoEnded.
        DS_SubLvl_Video_Player = DS_Sublevel_Panel.transform.parent.GetComponent<VideoPlayer>();
        DS_SubLvl_Video_Player.loopPointReached += VideoEnded;
        DS_Sublevel_Video.SetActive(false);

        // The first child of each video player is its loading overlay. The main one stays visible
        // until PlayVideos starts the first clip.
        mm_videoLoading = mainMenu_VP.transform.GetChild(0).gameObject;
        mainMenu_VP_aud = mainMenu_VP.GetComponent<AudioSource>();
        mm_videoLoading.SetActive(true);

        newsVideoLoading = news_VP.transform.GetChild(0).gameObject;
        news_VP.gameObject.SetActive(false);

        // Starts the video downloads, then polls once per second through CheckMainMenuVideos until
        // background URLs are available.
        Communication.InfoControl.DownloadVideos();
        StartCoroutine(CheckMainMenuVideos());
    }

    void GDAd()
    {
    }

    /// <summary>
    /// Polls InfoControl for news URLs every two seconds with Invoke until at least one exists,
    /// then starts playback. Clear acts on whatever list the field held before it is repointed at
    /// the shared list.
    /// </summary>
    void NewsVideos()
    {
        newsVideosURLs.Clear();
        newsVideosURLs = Communication.InfoControl.videos_MainMenu.newsVideoURLs;

        if (newsVideosURLs.Count > 0)
        {
            StartCoroutine(PlayNewsVideos());
        }
        else
        {
            Invoke(nameof(NewsVideos), 2f);
        }
    }

    IEnumerator PlayNewsVideos()
    {
        news_VP.source = VideoSource.Url;
        news_VP.Prepare();

        WaitForSeconds waitTime = new WaitForSeconds(1f);

        // The loop ends with break, so when the player is not yet prepared this waits one second
        // once and then carries on; when it is already prepared, the wait is skipped.
        while (!news_VP.isPrepared)
        {
            Debug.Log("News Video Preparing Video");
            yield return waitTime;
            break;
        }
        Debug.Log("News Video prepared to be played");
        newsVideoLoading.SetActive(false);

        // Playback starts at entry 0, so the next index becomes 1. The end-of-clip handler added
        // below walks through the rest of the list.
        news_VP.url = newsVideosURLs[0];
        news_VP.Play();
        nv_nextUrlId = 1;
        Debug.Log("Playing News Video: " + newsVideosURLs[0]);

        news_VP.loopPointReached += newsVideoEnded;
    }

    /// <summary>
    /// Round-robin through the news list. With three URLs: the first clip plays 0 and sets the
    /// index to 1; the next endings play 1 and then 2, leaving 3; at the ending after that, 3
    /// equals Count, so it wraps to 0 and plays entry 0 again.
    /// </summary>
    void newsVideoEnded(VideoPlayer vp)
    {
        if (nv_nextUrlId == newsVideosURLs.Count)
            nv_nextUrlId = 0;

        string url = newsVideosURLs[nv_nextUrlId];

        Debug.Log("Playing downloaded news Video: " + newsVideosURLs[nv_nextUrlId]);
        news_VP.url = url;
        news_VP.playbackSpeed = 1f;
        news_VP.Play();
        nv_nextUrlId++;
    }

    /// <summary>
    /// Waits one second, then either starts the background playlist or starts a fresh copy of
    /// itself. This gives a one-second poll until InfoControl has background URLs.
    /// </summary>
    IEnumerator CheckMainMenuVideos()
    {
        yield return new WaitForSeconds(1f);

        if (Communication.InfoControl.videos_MainMenu.videoURLs.Count > 0)
        {
            MainMenuVideos();
        }
        else
        {
            StartCoroutine(CheckMainMenuVideos());
        }
    }

    /// <summary>
    /// Points the playlist at the shared background list and starts playback. If the list is empty,
    /// it retries every two seconds with Invoke.
    /// </summary>
    void MainMenuVideos()
    {
        mainMenuURLs.Clear();
        mainMenuURLs = Communication.InfoControl.videos_MainMenu.videoURLs;

        if (mainMenuURLs.Count > 0)
        {
            StartCoroutine(PlayVideos());
        }
        else
        {
            Debug.Log("MainMenu Video Not Found");
            Invoke(nameof(MainMenuVideos), 2f);
        }
    }

    /// <summary>
    /// Same sequence as PlayNewsVideos for the background player. It sets the source to URL, asks
    /// for preparation, waits up to one second once, then hides the overlay, plays entry 0 and
    /// hooks mmVideoEnded to continue the loop.
    /// </summary>
    IEnumerator PlayVideos()
    {
        mainMenu_VP.source = VideoSource.Url;
        mainMenu_VP.Prepare();

        Debug.Log("MainMenu Video Found, preparing to play. . .");

        WaitForSeconds waitTime = new WaitForSeconds(1f);

        while (!mainMenu_VP.isPrepared)
        {
            Debug.Log("MM Video Preparing Video");
            yield return waitTime;
            break;
        }
        Debug.Log("MM Video prepared to be played");
        mm_videoLoading.SetActive(false);

        mainMenu_VP.url = mainMenuURLs[0];
        mainMenu_VP.Play();
        nextUrlId = 1;
        mainMenu_VP.loopPointReached += mmVideoEnded;
    }

    /// <summary>
    /// Plays the next background URL each time a clip ends. The index is checked before use, so
    /// with two URLs the order is 0, 1, 0, 1 and so on, and playback speed is reset to normal every
    /// time.
    /// </summary>
    void mmVideoEnded(VideoPlayer vp)
    {
        if (nextUrlId == mainMenuURLs.Count)
            nextUrlId = 0;

        string url = mainMenuURLs[nextUrlId];

        Debug.Log("Playing downloaded Video: " + mainMenuURLs[nextUrlId]);
        mainMenu_VP.url = url;
        mainMenu_VP.playbackSpeed = 1f;
        mainMenu_VP.Play();
        nextUrlId++;
    }

    /// <summary>
    /// Mutes only the background video's AudioSource. Opening a sub-screen calls this with true,
    /// and the "SS" case of ChangeScreenUI turns it back on.
    /// </summary>
    public void mmVideo_Mute(bool isMute)
    {
        mainMenu_VP_aud.mute = isMute;
    }

    /// <summary>
    /// Forwards the clip number to the shared speech player in InfoControl. Most tab and screen
    /// changes in this class call Btn_Stop_InfoSpeech so speech does not run on into the next view.
    /// </summary>
    public void Btn_Play_InfoSpeech(int clipNo)
    {
        Communication.InfoControl.infoSP.Play_InfoSpeech(clipNo);
    }

    public void Btn_Stop_InfoSpeech()
    {
        Communication.InfoControl.infoSP.Stop_InfoSpeech();
    }

    /// <summary>
    /// Replaces the goals panel with the hall of fame and fires the mission button's click
    /// listeners as if it had been pressed. It then selects mission tab num, so this tab choice
    /// overrides whatever those listeners selected.
    /// </summary>
    public void Btn_Goals(int num)
    {
            GoalsPanel.SetActive(false);
            HallOfFame_Panel.SetActive(true);
            hofMissionButton.onClick?.Invoke();
            Missions_HallOfFame_Tab(num);

    }

    /// <summary>
    /// Copies the stored name and email into the header and the profile. It runs at start, when the
    /// profile opens, and before the name/email edit panel is shown.
    /// </summary>
    public void updateNameEmailUI()
    {
        UserName_Txt.text = Communication.InfoControl.UserName;
        PPUserName_Txt.text = Communication.InfoControl.UserName;
        PPUserEmail_txt.text = Communication.InfoControl.UserEmail;
    }

    /// <summary>
    /// Passes a data point number to InfoControl.gameTesterDP. The numbers used across this class
    /// are passed on as they are and mean nothing to this code.
    /// </summary>
    public void GameTester_DP(int dp)
    {
        Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(dp);
    }

    /// <summary>
    /// Logs the current culture next to a float and its value rounded to three places (0.269 here).
    /// The printed decimal separator shows how the culture formats numbers. Several parses in this
    /// class depend on that, while others use InvariantCulture.
    /// </summary>
    void testCulture()
    {
        float unityFloat = 0.26880002f;
        float roundofUnityFloat = (float)Math.Round(unityFloat, 3);
        Debug.Log("Application Culture: " + System.Globalization.CultureInfo.CurrentCulture + ", Testing : " + unityFloat + " Round of : " + roundofUnityFloat);
    }

    /// <summary>
    /// Uses the dropdown index directly as the Unity quality level, applies it, and saves it so
    /// Start can restore the dropdown on the next menu load.
    /// </summary>
    public void ChangeQualitySetting()
    {
        Communication.InfoControl.qualityLevel = qualityDropdown.value;
        QualitySettings.SetQualityLevel(Communication.InfoControl.qualityLevel);
        Debug.Log("<color=lime>Changed Quality Settings to level : </color>" + Communication.InfoControl.qualityLevel);
        Communication.InfoControl.Save();
    }

    public void ScreenCheck()
    {
        Invoke("ui_wait", .5f);
    }

    /// <summary>
    /// The "shop" screen opens the shop and stores "SS" so the next restore shows the selection
    /// screen. Any other name goes to ChangeScreenUI, where an unknown name just hides every panel.
    /// </summary>
    void ui_wait()
    {
        if (Communication.InfoControl.UI_Screen_Name == "shop")
        {
            Shop_Menu_Btn("shop");
            Communication.InfoControl.UI_Screen_Name = "SS";
        }
        else
            ChangeScreenUI(Communication.InfoControl.UI_Screen_Name);
    }

    /// <summary>
    /// Matches the text of Camera.main.aspect against fixed strings. The six wide ratios from 16:9
    /// upward take layout branch 1, the narrower ones take branch 0, and any other text takes
    /// branch 0 and also sends an analytics event. Branch 1 is applied once before the switch in
    /// every case.
    /// </summary>
    void CheckScreen()
    {
        // fetching resolution
        UpdateScreenRes(1); // only for, iPad, iPhone and iPod

        // fetching aspect ratio
        string aspect = Camera.main.aspect.ToString();
        switch (aspect)
        {
            case "2.164251":
                Debug.Log("<== iPhone XS Max Resolution > \"1242x2688\" ==>");
                UpdateScreenRes(1); // only for, iPad, iPhone and iPod
                break;
            case "2.165333":
                Debug.Log("<== iPhone X Resolution > \"1125x2436\" ==>");
                UpdateScreenRes(1); // only for, iPad, iPhone and iPod
                break;
            case "2.166667":
                Debug.Log("<== Aspect 39:18 ==>");
                UpdateScreenRes(1); // only for, iPad, iPhone and iPod
                break;
            case "2.333333":
                Debug.Log("<== Aspect 21:9 ==>");
                UpdateScreenRes(1); // only for, iPad, iPhone and iPod
                break;
            case "1.777778":
                Debug.Log("<== Aspect 16:9 ==>");
                UpdateScreenRes(1); // only for, iPad, iPhone and iPod
                break;
            case "1.778667":
                Debug.Log("<== Aspect iPhone 6 ==>");
                UpdateScreenRes(1); // only for, iPad, iPhone and iPod
                break;
            case "1.6":
                Debug.Log("<== Aspect 16:10 ==>");
                UpdateScreenRes(0);
                break;
            case "1.5":
                Debug.Log("<== Aspect 3:2 ==>");
                UpdateScreenRes(0);
                break;
            case "1.666667":
                Debug.Log("<== Aspect 5:3 ==>");
                UpdateScreenRes(0);
                break;
            case "1.333333":
                Debug.Log("<== Aspect 4:3 ==>");
                UpdateScreenRes(0);
                break;
            default:
                Debug.Log("<== Unknown Aspect Ratio " + aspect + " ==>>"
                                                      + " , Device Resolution: " + Screen.currentResolution);
                string msgEvent = "Unknown Aspect Ratio";
                // The event records both the window size, for example "1920x1080", and the monitor
                // resolution, so unmatched ratios can be told apart later.
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                     { "Screen Size", (Screen.width.ToString() + "x" + Screen.height.ToString()).ToString() },
                     { "Screen resolution", (Screen.currentResolution)}
                };
                Analytics.CustomEvent(msgEvent, parameters);
                UpdateScreenRes(0);
                break;
        }
    }

    void UpdateScreenRes(int no)
    {
        if (no == 0) // for other resolutions
        {
        }
        else //for only iPad, iPhones and iPods
        {
        }
    }

    private void DownloadURLCheck()
    {
        Download_URL = "https://play.racegame.example/windows/GameClient.zip";
    }

    /// <summary>
    /// Compares versions with System.Version, which compares each dotted number as an integer, so a
    /// build of "1.10.0" counts as newer than a server version of "1.9.2", where plain string
    /// comparison would say the opposite. A version string that cannot be parsed throws. The update
    /// popup is shown only when the server's version is higher.
    /// </summary>
    void GameVersion_Success(string response)
    {
        var parsed = JSON.Parse(response);
        string playerVersion = parsed["version"].Value;

        if (new System.Version(Communication.InfoControl.buildVersion) >= new System.Version(playerVersion))
        {
            Debug.Log("<b>Latest Game Version </b> <color=white>" + playerVersion + "</color>");
            VersionText.text = "Latest Game Version " + playerVersion + " is installed.";
            VersionCheck_Popup.SetActive(false);
            Communication.InfoControl.IsLatestVersion = true;
        }
        else
        {
            Debug.Log("New Game Version <color=lime>" + playerVersion + "</color> is available to download");
            VersionText.text = "New Game Version " + playerVersion + " is available for Download.";
            VersionCheck_Popup.SetActive(true);
            Communication.InfoControl.IsLatestVersion = false;
        }
        // The loading overlay is hidden only when InfoControl.sceneIndex is 0. The same test
        // appears in many callbacks below, so a reply that arrives after another scene has loaded
        // does not touch the overlay.
        if (Communication.InfoControl.sceneIndex == 0)
            Loading_UI.SetActive(false);
    }

    /// <summary>
    /// Hides the popup and sets the flag that makes Start skip the version check for the rest of
    /// the run.
    /// </summary>
    public void RemindLater_Btn()
    {
        Communication.InfoControl.Version_RemindLater = true;
        VersionCheck_Popup.SetActive(false);
    }

    public void DownloadNewVersion_Btn()
    {
        Application.OpenURL(Download_URL);
    }

    private void GameVersion_Error(string msg)
    {
        Debug.Log("Game Version Service Error" + msg);
    }

    /// <summary>
    /// Shop Functions
    /// </summary>

    public void Shop_RewardCC_Btn()
    {
        // Build index 25 is loaded additively, so the menu stays loaded under it.
        SceneManager.LoadSceneAsync(25, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Signed-in players get all shop panels hidden and then either the shop (with the background
    /// video muted) or the reward panel shown. Any other name leaves everything hidden. Labels are
    /// refreshed in the current language either way, and signed-out players get the sign-in message
    /// instead.
    /// </summary>
    public void Shop_Menu_Btn(string name)
    {
        if (Communication.InfoControl.IsSignedIn)
        {

            Reward_Panel.SetActive(false);
            Shop_Panel.SetActive(false);
            Shop_Panel_GD.SetActive(false);
            Shop_Messege_Panel.SetActive(false);
            Shop_BtnRewardAds.SetActive(false);

            switch (name)
            {
                case "shop":
                    mmVideo_Mute(true);
                    Shop_Panel.SetActive(true);
                    break;

                case "reward":
                    Reward_Panel.SetActive(true);
                    break;

                default: break;
            }
            UpdateShopTxts();
        }
        else
        {
            Message_Text.text = "Please SignIn to your account first ";
            Message_Panel.SetActive(true);
        }
    }

    /// <summary>
    /// Matches labels to translated strings by position: label i gets English string i or Danish
    /// string i according to InfoControl.IsEnglish.
    /// </summary>
    void UpdateShopTxts()
    {
        int i = 0;
        foreach (Text txt in shopTxts)
        {
            if (Communication.InfoControl.IsEnglish)
            {
                txt.text = shopTxts_EN[i];
            }
            else
            {
                txt.text = shopTxts_DK[i];
            }
            i++;
        }
    }

    /// <summary>
    /// Shows the loading overlay and requests the coupon for discount number discNo. gpd_success
    /// reports the result and hides the overlay in the menu scene.
    /// </summary>
    public void Shop_BuyDiscCoupon_Btn(int discNo)
    {
        Loading_UI.SetActive(true);
        Communication.InfoControl.webAPIServives.GPEvent_Buy_DiscountCoupon_Call(discNo, gpd_success, gpd_fail);
    }

    /// <summary>
    /// The coupon message panel keeps its title TMP_Text at child 2 and its body at child 3.
    /// Shop_Message_UI writes to the same two children.
    /// </summary>
    void Shop_BuyDiscCoupon_MessegeUI(string title, string messege)
    {
        Shop_Messege_Panel.transform.GetChild(2).GetComponent<TMP_Text>().text = title;
        Shop_Messege_Panel.transform.GetChild(3).GetComponent<TMP_Text>().text = messege;
        Shop_Messege_Panel.SetActive(true);
    }

    /// <summary>
    /// On success, stores the new coupon code, replaces the local credit balance with the server
    /// total, and saves. The total is parsed with InvariantCulture, so "1234.5" reads as 1234.5
    /// even in a culture that uses a decimal comma.
    /// </summary>
    void gpd_success(string response)
    {
        var parsed = JSON.Parse(response);
        if (parsed["status"].Value == "success")
        {
            string messg = parsed["messages"].Value;
            string cc = parsed["coupon_code"].Value;
            string p_balance = parsed["total_balance"].Value;

            Shop_BuyDiscCoupon_MessegeUI("success", messg);

            Communication.InfoControl.CouponCodes.Add(cc);
            Communication.InfoControl.ChaseCredits = float.Parse(p_balance, System.Globalization.CultureInfo.InvariantCulture);
            Communication.InfoControl.Save();
        }
        else
        {
            string error = parsed["messages"].Value;
            Shop_BuyDiscCoupon_MessegeUI("Error", error);
        }
        if (Communication.InfoControl.sceneIndex == 0)
            Loading_UI.SetActive(false);
    }
    void gpd_fail(string response)
    {
        Debug.Log(response);
    }

    /// <summary>
    /// Where the message appears depends on Driver_ProDriver_Panel. While it is open, the text goes
    /// to child 1 of the license panel (child 0 is the title, child 1 the body) and isActive is
    /// ignored. Otherwise it goes to the shop message panel. The loading overlay is always hidden.
    /// </summary>
    public void Shop_Message_UI(bool isActive, string LicenseTitle, string LicenseMessage)
    {
        if (Driver_ProDriver_Panel.activeSelf)
        {
            GalsaBex_License_Panel.SetActive(true);
            GalsaBex_License_Panel.transform.GetChild(1).gameObject.SetActive(true);
            GalsaBex_License_Panel.transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text = LicenseTitle;
            GalsaBex_License_Panel.transform.GetChild(1).transform.GetChild(1).GetComponent<Text>().text = LicenseMessage;
        }
        else
        {
            Shop_Messege_Panel.transform.GetChild(2).GetComponent<TMP_Text>().text = LicenseTitle;
            Shop_Messege_Panel.transform.GetChild(3).GetComponent<TMP_Text>().text = LicenseMessage;
            Shop_Messege_Panel.SetActive(isActive);
        }
        Loading_UI.SetActive(false);
    }

    /// <summary>
    /// Checks sign-in first, then whether the license is already owned, then the payment path.
    /// Credit payment requires a balance strictly above the price, so with a price of 500 and a
    /// balance of exactly 500 the "Low Balance" message appears. The in-app path starts a store
    /// purchase unless a receipt for the license already exists.
    /// </summary>
    public void Shop_Buy_RL_Btn(bool isCC)
    {
        if (Communication.InfoControl.IsSignedIn)
        {
            if (!Communication.InfoControl.Has_Race_Licence)
            {
                if (isCC)
                {
                    if (Communication.InfoControl.ChaseCredits > Communication.InfoControl.Race_Licence_Price)
                    {
                        Communication.InfoControl.webAPIServives.PurchaseLicense(true, (string response) =>
                        {
                            var parsed = JSON.Parse(response);
                            // The server sends status as the text "True". Any other value,
                            // including "true", takes the error branch.
                            if (parsed["status"].Value == "True")
                            {
                                float totalBalance = float.Parse(parsed["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);

                                Communication.InfoControl.Has_Race_Licence = true;
                                Communication.InfoControl.ChaseCredits = totalBalance;
                                Communication.InfoControl.Save();
                                Shop_Message_UI(true, "Buy Race License Success", "Congratulations!\nYou have bought Race License.\nPlayer Account Balance: " + Communication.InfoControl.FormatLargeNumber(Communication.InfoControl.ChaseCredits) + " cc");
                            }
                            else
                            {
                                string error_msg = parsed["error"].Value;

                                string colorCode = "#000000"; // Black

                                // Green when the balance covers the price and red when it does
                                // not. Black is kept only if neither comparison holds, which for
                                // floats means a NaN value.
                                if (Communication.InfoControl.ChaseCredits >= Communication.InfoControl.Race_Licence_Price)
                                {
                                    colorCode = "#009922"; //Green
                                }
                                else if (Communication.InfoControl.ChaseCredits < Communication.InfoControl.Race_Licence_Price)
                                {
                                    colorCode = "#ff0000"; // Red
                                }

                                string message = "Get your driving license:\n\nLicense Price: \t\t\t\t" + Communication.InfoControl.Race_Licence_Price + "\nAvailable Balance: \t\t<color="+colorCode+">" + Communication.InfoControl.FormatLargeNumber(Communication.InfoControl.ChaseCredits) + " cc</color>\n<color=#ff0000>" + error_msg + "</color>";

                                Shop_Message_UI(true, "Buy Race License Error", message);
                            }
                        },
                        (string response) =>
                        {
                            Shop_Message_UI(true, "Buy Race License Error", "Try again latter, failed to comunicate with server at the moment.");
                        });
                    }
                    else
                    {
                        Shop_Message_UI(true, "Buy Race License Error", "<color=#ff0000>Low Balance!</color>\nLow balace to buy Race License.\nPlayer Account Balance: <color=orange>" + Communication.InfoControl.FormatLargeNumber(Communication.InfoControl.ChaseCredits) + " cc</color>");
                    }
                }
                else
                {
                    // Starts the store purchase with product key "rl" and room 0. Loading_UI stays
                    // on and this method never hides it again.
                    Purchaser iop = Communication.InfoControl.purchaserSrc;
                    if (!iop.hasRaceLicenseReceipt())
                    {
                        Loading_UI.SetActive(true);
                        iop.BuyConsumable_IAP("rl", 0);
                    }
                    else
                    {
                        Shop_Message_UI(true, "Buy Race License", "You already have Race License");
                    }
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

    /// <summary>
    /// Applies a successful license purchase reply: with status "True" it marks the license owned,
    /// saves, and shows the returned total balance. Otherwise it shows a generic retry message.
    /// </summary>
    void RL_PurchaseSuccess(string response)
    {
        Debug.Log("<color=teal>PurchaseSuccess : </color>" + response);
        var parsed = JSON.Parse(response);
        if (parsed["status"].Value == "True")
        {
            float totalBal = float.Parse(parsed["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);

            Communication.InfoControl.Has_Race_Licence = true;
            Communication.InfoControl.Save();
            Shop_Message_UI(true, "Buy Race License", "Congratulations, You have the RACE LICENSE now \n Total Balence : " + totalBal);
        }
        else
        {
            string error = parsed["error"].Value;
            Shop_Message_UI(true, "Buy Race License", "somthing went wrong. please try again");
        }
    }

    void RL_PurchaseFail(string response)
    {
        Debug.Log("Purchase Race License SHOP ERROR: " + response);
    }

    //Buy GrandPrix License
    public void Shop_Buy_GPL_Btn()
    {
    }

    void GP_PurchaseSuccess(string response)
    {
        Debug.Log("<color=teal>PurchaseSuccess : </color>" + response);
        var parsed = JSON.Parse(response);
        if (parsed["status"].Value == "True")
        {
            float totalBal = float.Parse(parsed["TotalBalance"].Value, System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            string error = parsed["error"].Value;
        }
    }
    void GP_PurchaseFail(string response)
    {
        Debug.Log("Purchase Race License SHOP ERROR: " + response);
    }

    /// <summary>
    /// Only the signed-out case is handled: it shows the sign-in prompt. A signed-in player gets no
    /// response from this button.
    /// </summary>
    public void Shop_Buy_CC_500k()
    {
        if (!Communication.InfoControl.IsSignedIn)
        {
            Shop_Message_UI(true, "Buy Chase Credits 500k", "Please SignIn to your account first. . .");
        }
    }

    public void Shop_Buy_CC_1M()
    {
        if (!Communication.InfoControl.IsSignedIn)
        {
            Shop_Message_UI(true, "Buy Chase Credits 1M", "Please SignIn to your account first. . .");
        }
    }

    /// <summary>
    /// Remembers the payment path and requests the ticket list, which GPEC_success turns into rows.
    /// Data point 97 is sent whenever credit payment was chosen, signed in or not.
    /// </summary>
    public void Shop_Buy_GP_Event_Ticket(bool isCC)
    {
        if (Communication.InfoControl.IsSignedIn)
        {
            Loading_UI.SetActive(true);
            ShopFromCC = isCC;
            Communication.InfoControl.webAPIServives.GPE_GetTickets_Call(GPEC_success, GPEC_fail);
        }
        else
        {
            Shop_Message_UI(true, "Buy GrandPrix Event Ticket", "Please SignIn to your account first. . .");
        }

        if (isCC)
        {
            GameTester_DP(97);
        }
    }

    /// <summary>
    /// Builds one row per room that still has tickets. Child 2 of the panel is shown while rows
    /// exist. The rows go under child 3's grandchild, where the first two children stay: child 0 is
    /// the note shown when no row exists.
    /// </summary>
    void GPEC_success(string response)
    {
        if (Communication.InfoControl.sceneIndex == 0)
            Loading_UI.SetActive(false);
        var parsed = JSON.Parse(response);
        if (parsed["status"].Value == "success")
        {
            Shop_Buy_GPET_Panel.transform.GetChild(2).gameObject.SetActive(true);

            Transform contentParent = Shop_Buy_GPET_Panel.transform.GetChild(3).GetChild(0).GetChild(0);
            Debug.Log("contentParent : " + contentParent.name);

            if (contentParent.childCount > 0)
            {
                // Clearing starts at index 2, so the two fixed children survive every refresh
                // while earlier rows are removed.
                for (int k = 2; k < contentParent.childCount; k++)
                {
                    Destroy(contentParent.GetChild(k).gameObject);
                }
            }
            contentParent.GetChild(0).gameObject.SetActive(false);

            foreach (var elem in parsed["data"].Values)
            {
                // Rooms whose total_tickets is 0 get no row. A missing or non-numeric count makes
                // int.Parse throw, which ends the loop.
                if (int.Parse(elem["total_tickets"].Value) > 0)
                {
                    GameObject GPET_item = Instantiate(GPET_Row_Item);
                    // Setting parent keeps the row's world position and scale, so localScale is
                    // reset to 1 to size the row like the layout's other children.
                    GPET_item.transform.parent = contentParent;
                    GPET_item.transform.localScale = new Vector3(1f, 1f, 1f);

                    GPET_item.transform.GetChild(0).GetComponent<Text>().text = elem["format_name"].Value;//event_name;
                    GPET_item.transform.GetChild(1).GetComponent<Text>().text = elem["room_title"].Value;//event_title;
                    GPET_item.transform.GetChild(2).GetComponent<Text>().text = elem["first_price"].Value;//first_prize;
                    GPET_item.transform.GetChild(3).GetComponent<Text>().text = elem["second_price"].Value;//event_second_position;
                    GPET_item.transform.GetChild(4).GetComponent<Text>().text = elem["third_price"].Value;//event_third_position;
                    GPET_item.transform.GetChild(5).GetComponent<Text>().text = elem["total_tickets"].Value;//ticket_count;
                    // Each row's buy button captures its own elem, because a C# foreach variable
                    // is fresh on each pass, so a click buys that row's room even after the list
                    // is rebuilt.
                    GPET_item.transform.GetChild(6).GetComponent<Button>().onClick.AddListener(() =>
                     {
                         Loading_UI.SetActive(true);
                         int r_ID = int.Parse(elem["room_id"].Value);

                         if (ShopFromCC)
                         {
                             Debug.Log("Buy Ticket Button Pressed");
                             // The ticket price of 3,000,000 credits is checked against the local
                             // balance. After a successful purchase the same amount is subtracted
                             // locally instead of reading a balance from the reply.
                             if (Communication.InfoControl.ChaseCredits >= 3000000)
                             {
                                 Communication.InfoControl.webAPIServives.AfterPayment_Buy_GPET(3000000, r_ID.ToString(), (string response_success) =>
                                  {
                                      Debug.Log(r_ID.ToString() + "<color=teal>" + response_success + "</color>");
                                      var parsedS = JSON.Parse(response_success);
                                      if (parsedS["status"].Value == "success")
                                      {
                                          string message = parsedS["messages"].Value;
                                          // The summary is filled by position: the first three
                                          // data values become ticket code, room title and event
                                          // format. If the reply has fewer than three values,
                                          // reading gpet_temp throws.
                                          gpet_temp.Clear();
                                          foreach (JSONNode data in parsedS["data"].Values)
                                          {
                                              gpet_temp.Add(data);
                                          }

                                          string ticketInfo = "Ticket Code: <b><color=lime>" + gpet_temp[0] + "</color></b>\nRoom Title: <b><color=lime>" + gpet_temp[1] + "</color></b>\nEvent Format: <b><color=lime>" + gpet_temp[2] + "</color></b>\nAlso check your email for Ticket Code";

                                          Shop_Message_UI(true, "GP Event Ticket Buy Success", message + "\n" + ticketInfo);
                                          Communication.InfoControl.ChaseCredits -= 3000000;
                                          Communication.InfoControl.Save();
                                      }
                                      if (Communication.InfoControl.sceneIndex == 0)
                                          Loading_UI.SetActive(false);
                                  },
                                  (string response_error) =>
                                  {
                                      if (Communication.InfoControl.sceneIndex == 0)
                                          Loading_UI.SetActive(false);
                                      Shop_Message_UI(true, "GP Event Ticket Buy Fail", "\n" + response_error);
                                      Debug.Log(response_error);
                                  });
                             }
                             else
                             {
                                 if (Communication.InfoControl.sceneIndex == 0)
                                     Loading_UI.SetActive(false);
                                 Shop_Message_UI(true, "GP Event Ticket Buy Fail", "\n" + "Not Enough Chase Credits to Buy GP Event Ticket");
                             }
                         }
                         else
                         {
                             // Store path: the room id is passed to the purchaser, which handles
                             // the rest of the purchase.
                             Communication.InfoControl.purchaserSrc.BuyConsumable_IAP("gpet", int.Parse(elem["room_id"].Value));
                         }
                     });

                    GPET_item.transform.GetChild(7).GetComponent<Text>().text = elem["end_date"].Value;//ticket_expiry;
                }
            }

            // When the container holds no more than its two fixed children, the empty-state note
            // is shown and the list's header, child 2 of the panel, is hidden.
            if (contentParent.childCount <= 2)
            {
                contentParent.GetChild(0).gameObject.SetActive(true);
                Shop_Buy_GPET_Panel.transform.GetChild(2).gameObject.SetActive(false);
            }

            Shop_Buy_GPET_Panel.SetActive(true);
        }
        else
        {
            Debug.Log("Get Tickets Error: " + parsed["messages"].Value);
        }
    }
    void GPEC_fail(string resp)
    {
        if (Communication.InfoControl.sceneIndex == 0)
            Loading_UI.SetActive(false);
        Debug.Log("Get Tickets Error: " + resp);
    }
    void GPET_success(string resp)
    {
        if (Communication.InfoControl.sceneIndex == 0)
            Loading_UI.SetActive(false);
    }
    void GPET_fail(string resp)
    {
        if (Communication.InfoControl.sceneIndex == 0)
            Loading_UI.SetActive(false);
    }

    /// <summary>
    /// Chooses a fixed title and body for the store purchase result by IsSuccess. The texts go into
    /// children 2 and 3 of Message_Panel.
    /// </summary>
    public void Shop_Purchase_Messege(bool IsSuccess, string messege)
    {
        if (IsSuccess)
        {
            Message_Panel.transform.GetChild(2).GetComponent<Text>().text = "CONGRATULATIONS";
            Message_Panel.transform.GetChild(3).GetComponent<Text>().text = "Congratulations 100,000 Chase Credits are successfully added to you account from Store Purchase.";
        }
        else
        {
            Message_Panel.transform.GetChild(2).GetComponent<Text>().text = "Error";
            Message_Panel.transform.GetChild(3).GetComponent<Text>().text = "Process Unsuccessful : cannot process your request at the moment. Please try Again!";
        }
        Shop_Messege_Panel.SetActive(true);
    }

    /// <summary>
    /// Rebuilds the country-name to two-letter-code map, fills the signup dropdown with the names
    /// in the map's enumeration order, and preselects Denmark. Keys must be unique or the
    /// initializer throws on the duplicate.
    /// </summary>
    void Update_Dropdown_Countries()
    {
        AllCountries = new Dictionary<string, string>
        {
            {"Afghanistan", "AF"},
            {"Åland Islands", "AX"},
            {"Albania", "AL"},
            {"Algeria", "DZ"},
            {"American Samoa", "AS"},
            {"AndorrA", "AD"},
            {"Angola", "AO"},
            {"Anguilla", "AI"},
            {"Antarctica", "AQ"},
            {"Antigua and Barbuda", "AG"},
            {"Argentina", "AR"},
            {"Armenia", "AM"},
            {"Aruba", "AW"},
            {"Australia", "AU"},
            {"Austria", "AT"},
            {"Azerbaijan", "AZ"},
            {"Bahamas", "BS"},
            {"Bahrain", "BH"},
            {"Bangladesh", "BD"},
            {"Barbados", "BB"},
            {"Belarus", "BY"},
            {"Belgium", "BE"},
            {"Belize", "BZ"},
            {"Benin", "BJ"},
            {"Bermuda", "BM"},
            {"Bhutan", "BT"},
            {"Bolivia", "BO"},
            {"Bosnia and Herzegovina", "BA"},
            {"Botswana", "BW"},
            {"Bouvet Island", "BV"},
            {"Brazil", "BR"},
            {"British Indian Ocean Territory", "IO"},
            {"Brunei Darussalam", "BN"},
            {"Bulgaria", "BG"},
            {"Burkina Faso", "BF"},
            {"Burundi", "BI"},
            {"Cambodia", "KH"},
            {"Cameroon", "CM"},
            {"Canada", "CA"},
            {"Cape Verde", "CV"},
            {"Cayman Islands", "KY"},
            {"Central African Republic", "CF"},
            {"Chad", "TD"},
            {"Chile", "CL"},
            {"China", "CN"},
            {"Christmas Island", "CX"},
            {"Cocos (Keeling) Islands", "CC"},
            {"Colombia", "CO"},
            {"Comoros", "KM"},
            {"Congo", "CG"},
            {"Congo, The Democratic Republic of the", "CD"},
            {"Cook Islands", "CK"},
            {"Costa Rica", "CR"},
            {"Cote D\"Ivoire", "CI"},
            {"Croatia", "HR"},
            {"Cuba", "CU"},
            {"Cyprus", "CY"},
            {"Czech Republic", "CZ"},
            {"Denmark", "DK"},
            {"Djibouti", "DJ"},
            {"Dominica", "DM"},
            {"Dominican Republic", "DO"},
            {"Ecuador", "EC"},
            {"Egypt", "EG"},
            {"El Salvador", "SV"},
            {"Equatorial Guinea", "GQ"},
            {"Eritrea", "ER"},
            {"Estonia", "EE"},
            {"Ethiopia", "ET"},
            {"Falkland Islands (Malvinas)", "FK"},
            {"Faroe Islands", "FO"},
            {"Fiji", "FJ"},
            {"Finland", "FI"},
            {"France", "FR"},
            {"French Guiana", "GF"},
            {"French Polynesia", "PF"},
            {"French Southern Territories", "TF"},
            {"Gabon", "GA"},
            {"Gambia", "GM"},
            {"Georgia", "GE"},
            {"Germany", "DE"},
            {"Ghana", "GH"},
            {"Gibraltar", "GI"},
            {"Greece", "GR"},
            {"Greenland", "GL"},
            {"Grenada", "GD"},
            {"Guadeloupe", "GP"},
            {"Guam", "GU"},
            {"Guatemala", "GT"},
            {"Guernsey", "GG"},
            {"Guinea", "GN"},
            {"Guinea-Bissau", "GW"},
            {"Guyana", "GY"},
            {"Haiti", "HT"},
            {"Heard Island and Mcdonald Islands", "HM"},
            {"Holy See (Vatican City State)", "VA"},
            {"Honduras", "HN"},
            {"Hong Kong", "HK"},
            {"Hungary", "HU"},
            {"Iceland", "IS"},
            {"India", "IN"},
            {"Indonesia", "ID"},
            {"Iran, Islamic Republic Of", "IR"},
            {"Iraq", "IQ"},
            {"Ireland", "IE"},
            {"Isle of Man", "IM"},
            {"Israel", "IL"},
            {"Italy", "IT"},
            {"Jamaica", "JM"},
            {"Japan", "JP"},
            {"Jersey", "JE"},
            {"Jordan", "JO"},
            {"Kazakhstan", "KZ"},
            {"Kenya", "KE"},
            {"Kiribati", "KI"},
            {"Korea, Democratic People\"S Republic of", "KP"},
            {"Korea, Republic of", "KR"},
            {"Kuwait", "KW"},
            {"Kyrgyzstan", "KG"},
            {"Lao People\"S Democratic Republic", "LA"},
            {"Latvia", "LV"},
            {"Lebanon", "LB"},
            {"Lesotho", "LS"},
            {"Liberia", "LR"},
            {"Libyan Arab Jamahiriya", "LY"},
            {"Liechtenstein", "LI"},
            {"Lithuania", "LT"},
            {"Luxembourg", "LU"},
            {"Macao", "MO"},
            {"Macedonia, The Former Yugoslav Republic of", "MK"},
            {"Madagascar", "MG"},
            {"Malawi", "MW"},
            {"Malaysia", "MY"},
            {"Maldives", "MV"},
            {"Mali", "ML"},
            {"Malta", "MT"},
            {"Marshall Islands", "MH"},
            {"Martinique", "MQ"},
            {"Mauritania", "MR"},
            {"Mauritius", "MU"},
            {"Mayotte", "YT"},
            {"Mexico", "MX"},
            {"Micronesia, Federated States of", "FM"},
            {"Moldova, Republic of", "MD"},
            {"Monaco", "MC"},
            {"Mongolia", "MN"},
            {"Montserrat", "MS"},
            {"Morocco", "MA"},
            {"Mozambique", "MZ"},
            {"Myanmar", "MM"},
            {"Namibia", "NA"},
            {"Nauru", "NR"},
            {"Nepal", "NP"},
            {"Netherlands", "NL"},
            {"Netherlands Antilles", "AN"},
            {"New Caledonia", "NC"},
            {"New Zealand", "NZ"},
            {"Nicaragua", "NI"},
            {"Niger", "NE"},
            {"Nigeria", "NG"},
            {"Niue", "NU"},
            {"Norfolk Island", "NF"},
            {"Northern Mariana Islands", "MP"},
            {"Norway", "NO"},
            {"Oman", "OM"},
            {"Pakistan", "PK"},
            {"Palau", "PW"},
            {"Palestinian Territory, Occupied", "PS"},
            {"Panama", "PA"},
            {"Papua New Guinea", "PG"},
            {"Paraguay", "PY"},
            {"Peru", "PE"},
            {"Philippines", "PH"},
            {"Pitcairn", "PN"},
            {"Poland", "PL"},
            {"Portugal", "PT"},
            {"Puerto Rico", "PR"},
            {"Qatar", "QA"},
            {"Reunion", "RE"},
            {"Romania", "RO"},
            {"Russian Federation", "RU"},
            {"RWANDA", "RW"},
            {"Saint Helena", "SH"},
            {"Saint Kitts and Nevis", "KN"},
            {"Saint Lucia", "LC"},
            {"Saint Pierre and Miquelon", "PM"},
            {"Saint Vincent and the Grenadines", "VC"},
            {"Samoa", "WS"},
            {"San Marino", "SM"},
            {"Sao Tome and Principe", "ST"},
            {"Saudi Arabia", "SA"},
            {"Senegal", "SN"},
            {"Serbia and Montenegro", "CS"},
            {"Seychelles", "SC"},
            {"Sierra Leone", "SL"},
            {"Singapore", "SG"},
            {"Slovakia", "SK"},
            {"Slovenia", "SI"},
            {"Solomon Islands", "SB"},
            {"Somalia", "SO"},
            {"South Africa", "ZA"},
            {"South Georgia and the South Sandwich Islands", "GS"},
            {"Spain", "ES"},
            {"Sri Lanka", "LK"},
            {"Sudan", "SD"},
            {"Suriname", "SR"},
            {"Svalbard and Jan Mayen", "SJ"},
            {"Swaziland", "SZ"},
            {"Sweden", "SE"},
            {"Switzerland", "CH"},
            {"Syrian Arab Republic", "SY"},
            {"Taiwan, Province of China", "TW"},
            {"Tajikistan", "TJ"},
            {"Tanzania, United Republic of", "TZ"},
            {"Thailand", "TH"},
            {"Timor-Leste", "TL"},
            {"Togo", "TG"},
            {"Tokelau", "TK"},
            {"Tonga", "TO"},
            {"Trinidad and Tobago", "TT"},
            {"Tunisia", "TN"},
            {"Turkey", "TR"},
            {"Turkmenistan", "TM"},
            {"Turks and Caicos Islands", "TC"},
            {"Tuvalu", "TV"},
            {"Uganda", "UG"},
            {"Ukraine", "UA"},
            {"United Arab Emirates", "AE"},
            {"United Kingdom", "GB"},
            {"United States", "US"},
            {"United States Minor Outlying Islands", "UM"},
            {"Uruguay", "UY"},
            {"Uzbekistan", "UZ"},
            {"Vanuatu", "VU"},
            {"Venezuela", "VE"},
            {"Viet Nam", "VN"},
            {"Virgin Islands, British", "VG"},
            {"Virgin Islands, U.S.", "VI"},
            {"Wallis and Futuna", "WF"},
            {"Western Sahara", "EH"},
            {"Yemen", "YE"},
            {"Zambia", "ZM"},
            {"Zimbabwe", "ZW"},
    };

        SignUp_Countries.ClearOptions();

        List<string> options = new List<string>(AllCountries.Keys);

        SignUp_Countries.AddOptions(options);
        // Index 58 is the 59th entry, Denmark, which matches the "DK" code set on the next line.
        // Adding or removing an entry before it would move the selection and leave the two out of
        // step.
        SignUp_Countries.value = 58;
        Communication.InfoControl.CountryCode = "DK";
    }

    /// <summary>
    /// ElementAt walks the map to the dropdown index, so index 0 gives "AF" and index 58 gives
    /// "DK". This works only while the dropdown options were built from this same map in the same
    /// order.
    /// </summary>
    public void SignUp_Countries_ValueChanged()
    {
        int selectedIndex = SignUp_Countries.value;
        Communication.InfoControl.CountryCode = AllCountries.ElementAt(selectedIndex).Value;

        Debug.Log(AllCountries.ElementAt(selectedIndex).Value);
    }

    /// <summary>
    /// The first time, it stamps today's year and day-of-year as the signup date. It then turns
    /// tips on only for the first ten days and schedules a tip after 10 seconds, repeated every 40
    /// seconds. Each year counts as 365 days: a signup on day 360 of last year checked on day 5
    /// gives 365 + 5 − 360 = 10, so tips stay on.
    /// </summary>
    void CheckDaysForTips()
    {
        if (Communication.InfoControl.SignUp_Year == 0)
        {
            Debug.Log("Saving default value for the year and day of new user");
            Communication.InfoControl.SignUp_Year = DateTime.Now.Year;
            Communication.InfoControl.SignUp_DayOfYear = DateTime.Now.DayOfYear;
            Communication.InfoControl.AreTipsActive = true;
            Communication.InfoControl.Save();
        }

        int YearsDiff = DateTime.Now.Year - Communication.InfoControl.SignUp_Year;
        int DaysDiff = (YearsDiff * 365) + DateTime.Now.DayOfYear - Communication.InfoControl.SignUp_DayOfYear;
        Debug.Log("Currunt Year : " + DateTime.Now.Year + " Currunt Day : " + DateTime.Now.DayOfYear);
        Debug.Log("Year Factor : " + YearsDiff + " Days Diff : " + DaysDiff);
        if (DaysDiff <= 10)
        {
            Communication.InfoControl.AreTipsActive = true;
        }
        else
        {
            Communication.InfoControl.AreTipsActive = false;
        }


        InvokeRepeating("tips", 10f, 40f);
    }

    /// <summary>
    /// Random.Range with int arguments gives 1 to 5, but that number is not passed on: each call
    /// runs Tip_Sequence(7), which shows Tips_New.
    /// </summary>
    void tips()
    {
        int TipNo = UnityEngine.Random.Range(1, 6);
        Tip_Sequence(7);
    }

    /// <summary>
    /// Hides the six tip panels, shows the one chosen by TipNo along with its red markers, and
    /// always opens the main tip panel. The red markers are switched on here and never off. Every
    /// call also sets DeactiveTipsForToday, so the next Start skips CheckDaysForTips.
    /// </summary>
    void Tip_Sequence(int TipNo)
    {
        Debug.Log("Tip_Sequence NO : " + TipNo);
        Tips_1.SetActive(false);
        Tips_2.SetActive(false);
        Tips_3.SetActive(false);
        Tips_4.SetActive(false);
        Tips_1_GPE.SetActive(false);
        Tips_New.SetActive(false);
        switch (TipNo)
        {
            case 1:
                Tip_1_ServiceCall();
                Red_1.SetActive(true);
                Red_2.SetActive(true);
                Tips_1.SetActive(true);
                break;

            case 2:
                Tips_2.SetActive(true);
                Red_3.SetActive(true);
                break;

            case 3:
                Tips_3.SetActive(true);
                Red_4.SetActive(true);
                break;

            case 4:
                Tips_4.SetActive(true);
                Red_5.SetActive(true);
                break;

            case 5:
                // Heat_Name is set to "GPE" before the request so FetchEvents formats the reply as
                // a grand prix list. The same field carries the heat code from GalsaBex_Btn.
                Communication.InfoControl.Heat_Name = "GPE";
                Tip_1_ServiceCall();
                Red_7.SetActive(true);
                Tips_1_GPE.SetActive(true);
                break;

            case 6:
                Tips_4.SetActive(true);
                Red_5.SetActive(true);
                break;

            case 7:
                Tips_New.SetActive(true);
                break;

            default: break;
        }
        Tips_Main_Panel.SetActive(true);

        Communication.InfoControl.DeactiveTipsForToday = true;
    }

    /// <summary>
    /// Fetches upcoming events for the tip panels. Only the success path reaches FetchEvents;
    /// errors are only logged.
    /// </summary>
    void Tip_1_ServiceCall()
    {
        Communication.InfoControl.webAPIServives.UpcomingEvents((string response) =>
        {
            Debug.Log(response);
            FetchEvents(response);
        },
        (string responseError) =>
        {
            Debug.Log(responseError);
        });
    }

    /// <summary>
    /// Appends one line per event to the tip text, which is not cleared first, so repeated calls
    /// add to what is already there. In grand prix mode, level 1, 2 or 3 becomes a round label and
    /// other numbers give an empty label. A non-numeric level makes int.Parse throw.
    /// </summary>
    void FetchEvents(string jsonString)
    {
        JSONNode resp = JSON.Parse(jsonString);
        Debug.Log("Event: " + resp);
        if (Communication.InfoControl.Heat_Name == "GPE")
        {
            Text tip1 = Tips_1_GPE.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>();
            foreach (var elem in resp.Values)
            {
                string eventTypeTile = "";
                /*
                 * 1 Qualification Round
                    2 Semi-Finale
                    3 Final
                 */
                switch (int.Parse(elem["level"].Value))
                {
                    case 1: eventTypeTile = "Qualification"; break;
                    case 2: eventTypeTile = "Semi-Final"; break;
                    case 3: eventTypeTile = "Final"; break;
                    default: break;
                }
                tip1.text += eventTypeTile + " | " + elem["title"].Value + " | " + elem["1st_prize"].Value + " | " + elem["2nd_prize"].Value + " | " + elem["3rd_prize"].Value + " | " + elem["end_date"].Value + "\n\n";
            }
        }
        else
        {
            Text tips1 = Tips_1.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>();
            foreach (var data in resp.Values)
            {
                tips1.text += data["start_date"].Value + "\t" + data["start_time"].Value + "\t" + data["title"].Value;
                string location = data["location"].Value;
                // A blank location adds nothing, so the line has no trailing separator.
                if (location != "")
                {
                    tips1.text += " | " + location;
                }
                tips1.text += "\n\n";
            }
        }
    }

    public void AlmeTor_News_Btn(bool isShow)
    {
        Application.OpenURL("http://www.racegame.example/news.html");
    }

    /// <summary>
    /// "en" and "dk" share one branch that reads both toggles. If both were on, the Danish check
    /// runs last and wins. "push" stores the notification toggle, saves, and sends data point 84.
    /// Unknown names only log.
    /// </summary>
    public void Toggle_Value(string tName)
    {
        switch (tName)
        {
            case "en":
            case "dk":
                if (English_Toggle.isOn)
                {
                    Communication.InfoControl.IsEnglish = true;
                    Communication.InfoControl.Save();
                }
                if (Danish_Toggle.isOn)
                {
                    Communication.InfoControl.IsEnglish = false;
                    Communication.InfoControl.Save();
                }
                break;
            case "push":
                Communication.InfoControl.IsNotificationOn = PushNotification_Toggle.isOn;

                if (Communication.InfoControl.IsNotificationOn)
                {
                    PushNotification_Toggle.Select();
                }
                Communication.InfoControl.Save();
                GameTester_DP(84);
                break;
            default: break;
        }
        Debug.Log("Toggle_Button Pressed :" + tName + " : " + Communication.InfoControl.IsNotificationOn);
    }

    /// <summary>
    /// Rebuilds the fan-club team buttons from InfoControl.teamSponsors. Only active children are
    /// destroyed, so the inactive template child survives. The first team is selected at once. With
    /// no teams yet, it asks teamSponsors to reload and builds nothing in this call.
    /// </summary>
    private void LoadTeams()
    {
        List<Team> teams = Communication.InfoControl.teamSponsors.teams;
        if (teams.Count > 0)
        {
            foreach (Transform child in teamsContainer)
            {
                if (child.gameObject.activeSelf)
                    Destroy(child.gameObject);
            }

            int i = 0;

            foreach (Team team in teams)
            {
                GameObject teamImg = Instantiate(teamItem.gameObject, teamsContainer);
                // The sprite covers the whole logo texture with its pivot at the bottom-left
                // corner.
                Sprite sprite = Sprite.Create(team.logo, new Rect(0, 0, team.logo.width, team.logo.height), new Vector2(0, 0));
                teamImg.GetComponent<Image>().sprite = sprite;
                teamImg.SetActive(true);
                teamImg.GetComponent<Button>().onClick.AddListener(() =>
                {
                    BtnTeam(teamImg, team.url);
                });

                if (i == 0)
                {
                    BtnTeam(teamImg, team.url);
                }
                i++;
            }
        }
        else
        {
            Debug.Log("No Teams Found yet, Re-Loading");
            Communication.InfoControl.teamSponsors.LoadTeamSponsers();
        }
    }

    /// <summary>
    /// Points the featured team image at this team's sprite and link. Listeners are removed before
    /// the new one is added, so a click opens only the most recently selected team's URL.
    /// </summary>
    public void BtnTeam(GameObject teamObject, string url)
    {
        Visiting_Team_IMG.transform.GetChild(1).gameObject.GetComponent<Text>().text = url;
        Visiting_Team_IMG.sprite = teamObject.GetComponent<Image>().sprite;
        Visiting_Team_IMG.GetComponent<Button>().onClick.RemoveAllListeners();
        Visiting_Team_IMG.GetComponent<Button>().onClick.AddListener(() =>
        {
            Communication.InfoControl.gameTesterDP.Unlock_GT_Test();
            Application.OpenURL(url);
        });
    }

    /// <summary>
    /// Downloads an image into imagePanel. The featured team slot is filled from it only while that
    /// slot has no sprite yet, so the first image to load becomes the default.
    /// </summary>
    IEnumerator LoadImg(string imgUrl, string url, GameObject imagePanel)
    {
        WWW www = new WWW(imgUrl);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            Sprite sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
            imagePanel.GetComponent<Image>().sprite = sprite;
            imagePanel.SetActive(true);

            if (Visiting_Team_IMG.sprite == null)
            {
                Visiting_Team_IMG.sprite = sprite;
                Visiting_Team_IMG.transform.GetChild(1).gameObject.GetComponent<Text>().text = url;
            }
        }
    }

    /// <summary>
    /// Clears the voucher rows and requests the player's orders. Each order becomes a row with its
    /// pin, its expiry and a button that opens the gift card link. An "error" status adds a red
    /// notice object created in code.
    /// </summary>
    void LoadMyVouchers()
    {
        if (Communication.InfoControl.sceneIndex == 0)
            Loading_UI.SetActive(true);
        foreach (Transform child in vouchersContainer)
        {
            if (child.gameObject.activeSelf)
                Destroy(child.gameObject);
        }
        if (vouchersContainer.childCount > 2)
        {
            for (int i = 1; i < vouchersContainer.childCount; i++)
            {
                Destroy(vouchersContainer.GetChild(i).gameObject);
            }
        }

        Communication.InfoControl.webAPIServives.LoadMyOrders((string response) =>
        {
            var parsed = JSON.Parse(response);
            if (parsed["status"].Value == "success")
            {
                foreach (JSONNode item in parsed["orders"].Values)
                {
                    string orderID = item["orderId"].Value;
                    string expiry = item["expiresAt"].Value;
                    string vURL = item["giftcardUri"].Value;
                    string pin = item["pin"].Value;

                    GameObject i = Instantiate(voucherRow.gameObject, vouchersContainer);
                    i.transform.GetChild(0).GetComponent<Text>().text = pin;
                    // Only the first ten characters of expiresAt are shown. A shorter string makes
                    // Substring throw ArgumentOutOfRangeException.
                    i.transform.GetChild(1).GetComponent<Text>().text = expiry.Substring(0, 10);
                    i.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() =>
                    {
                        Application.OpenURL(vURL);
                        GameTester_DP(83);
                    });
                    i.SetActive(true);
                }
            }
            else if (parsed["status"].Value == "error")
            {
                // The notice is created in code, so its font, fitting, alignment, size and scale
                // are all set here instead of coming from a template.
                GameObject note = new GameObject();
                note.name = "noGift";
                note.transform.parent = vouchersContainer;
                note.AddComponent<Text>();
                Text noGift = note.GetComponent<Text>();
                noGift.font = Communication.InfoControl.mainFont;
                noGift.resizeTextForBestFit = true;
                noGift.alignment = TextAnchor.MiddleCenter;
                noGift.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                noGift.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
                noGift.GetComponent<RectTransform>().localScale = Vector3.one;
                noGift.text = "<color=red>No Active Gift Cards found!</color>";
            }
            if (Communication.InfoControl.sceneIndex == 0)
                Loading_UI.SetActive(false);
        },
        null);
    }

    public void FetchPlayerInfo()
    {
        StartCoroutine(LoadPlayerInfo());
    }

    /// <summary>
    /// Shows the loading overlay, waits 0.2 seconds of game time, then requests player statistics.
    /// PlayerInfoSuccess or PlayerInfoFail hides the overlay.
    /// </summary>
    IEnumerator LoadPlayerInfo()
    {
        Loading_UI.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        Communication.InfoControl.webAPIServives.GetPlayerInfo(PlayerInfoSuccess, PlayerInfoFail);
    }

    /// <summary>
    /// Requests the ad image with Ad_No as the pID query value. On success the texture is stored in
    /// InfoControl.OpenX_Ad; on failure only the error is logged.
    /// </summary>
    IEnumerator OpenX_Ad(int Ad_No)
    {
        WWW www = new WWW("http://staging.racegame.example/webshop/loadadd.php?pID=" + Ad_No);

        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            Communication.InfoControl.OpenX_Ad = www.texture;
        }
        else
        {
            Debug.Log("There was error:" + www.error);
        }
    }

    /// <summary>
    /// Team numbers start at 1. Team 1 reads element 0 of TeamLink and TeamsIMG, and 0 or a number
    /// above the array length throws.
    /// </summary>
    public void FanClub_Team_Btn(int TeamNo)
    {
        Selected_Team_No = TeamNo;
        Visiting_Team_IMG.transform.GetChild(1).gameObject.GetComponent<Text>().text = TeamLink[Selected_Team_No - 1];
        Visiting_Team_IMG.sprite = TeamsIMG[Selected_Team_No - 1];
    }

    public void FanClub_Visit_Btn()
    {
        Application.OpenURL(TeamLink[Selected_Team_No - 1]);
    }

    /// <summary>
    /// true opens Agreement_Link and false opens PrivacyPolicy_Link.
    /// </summary>
    public void PrivacyPolicy_Btn(bool IsAgreement)
    {
        string Link = "";
        if (IsAgreement)
        {
            Link = Agreement_Link;
        }
        else
        {
            Link = PrivacyPolicy_Link;
        }
        Application.OpenURL(Link);
    }

    /// <summary>
    /// Stores the slider value as master volume, fills the slider image to the same fraction, and
    /// sets it on every AudioSource. Resources.FindObjectsOfTypeAll also returns inactive objects
    /// and loaded assets, not only active sources in the scene. The value is saved on every change.
    /// </summary>
    public void Volume_Bg_Update()
    {
        Communication.InfoControl.MasterVolume = VolumeScroll.value;
        VolumeScroll.GetComponent<Image>().fillAmount = VolumeScroll.value;
        AudioSource[] audioSources = Resources.FindObjectsOfTypeAll<AudioSource>();
        foreach (AudioSource src in audioSources)
        {
            src.volume = VolumeScroll.value;
        }
        Communication.InfoControl.Save();
    }

    public void Login_Agrement_check()
    {
    }

    public void Shop_Buy_Btn()
    {
        Application.OpenURL("http://www.racegame.example/");
    }

    /// <summary>
    /// 0 turns on spectator mode for the "SE" screen and 1 for the "GPE" screen. The flag is set
    /// before ChangeScreenUI so it is already on when the scene load starts. Other values do
    /// nothing.
    /// </summary>
    public void Btn_Audience(int lvl)
    {
        //Signle Player/Multi Player/ESports
        //Scene Build : L9_Interface,GP_Level_Dk/GPE

        switch (lvl)
        {
            case 0:
                L9_Interface.isSpectatorMode = true;
                ChangeScreenUI("SE");
                break;
            case 1:
                GPE_Interface.isSpectatorMode = true;
                ChangeScreenUI("GPE");
                break;
        }
    }

    public void BtnWatchMatch()
    {
        L9_Interface.isSpectatorMode = true;
        ChangeScreenUI("SE");
    }

    

    /// <summary>
    /// Fills the session and all-time tables for one level. Mission levels up to 7 show a single
    /// record, with a medal in the rank column for session levels 1 to 4. Higher levels show points
    /// and average. Replies that arrive outside the menu scene are dropped before they touch the
    /// UI.
    /// </summary>
    private void HallOfFameSuccess(string response, int HallOfFame_Level_No, GameObject sessionContainer, GameObject allContainer)
    {
        if (Communication.InfoControl.sceneIndex != 0)
            return;
        Loading_UI.SetActive(false);
        var parsed = JSON.Parse(response);

        if (parsed["status"].Value == "success")
        {
            //Session Records Panel
            var session = parsed["session"];

            int i = 1;

            foreach (Transform child in sessionContainer.transform)
            {
                if (child.gameObject.activeSelf)
                    Destroy(child.gameObject);
            }

            foreach (JSONNode entry in session.Values)
            {
                GameObject HOFItem = Instantiate(hofItem, sessionContainer.transform);

                HOFItem.transform.GetChild(0).GetComponent<Text>().text = i.ToString();
                HOFItem.transform.GetChild(1).GetComponent<Text>().text = entry["name"].Value.ToString();
                // Row children: 0 is rank or medal, 1 the name, 2 the value, 3 the average. For
                // levels up to 7, child 3 is blanked after the switch.
                if (HallOfFame_Level_No <= 7)
                {
                    switch (HallOfFame_Level_No)
                    {
                        case 1:
                            string personalLapRecord = entry["personal_lap_record"].Value;
                            if (personalLapRecord != "")
                            {
                                float r_value = float.Parse(personalLapRecord);

                                string medalName = "";

                                // Lap time tiers, where lower is better: 21.8 gives Diamond, 22.5
                                // gives Platin, 25.9 gives Bronze, and anything above 26 gives ".
                                // . .". The medal replaces the rank number.
                                if (r_value <= 22)
                                {
                                    medalName = "Diamond";
                                }
                                else if (r_value > 22 && r_value <= 23)
                                {
                                    medalName = "Platin";
                                }
                                else if (r_value > 23 && r_value <= 24)
                                {
                                    medalName = "Gold";
                                }
                                else if (r_value > 24 && r_value <= 25)
                                {
                                    medalName = "Silver";
                                }
                                else if (r_value > 25 && r_value <= 26)
                                {
                                    medalName = "Bronze";
                                }
                                else
                                {
                                    medalName = ". . .";
                                }
                                HOFItem.transform.GetChild(0).GetComponent<Text>().text = medalName;
                                HOFItem.transform.GetChild(2).GetComponent<Text>().text = r_value.ToString();
                            }
                            break;

                        case 2:
                            string highestAverageRecord = entry["highest_average_speed_race"].Value;
                            if (highestAverageRecord != "")
                            {
                                float r_value = float.Parse(highestAverageRecord);

                                string medalName = "";

                                // Average speed tiers, where higher is better: 265 gives Diamond,
                                // 245 Gold, 221 Bronze, and below 220 gives ". . .".
                                if (r_value >= 260)
                                {
                                    medalName = "Diamond";
                                }
                                else if (r_value >= 250 && r_value < 260)
                                {
                                    medalName = "Platin";
                                }
                                else if (r_value >= 240 && r_value < 250)
                                {
                                    medalName = "Gold";
                                }
                                else if (r_value >= 230 && r_value < 240)
                                {
                                    medalName = "Silver";
                                }
                                else if (r_value >= 220 && r_value < 230)
                                {
                                    medalName = "Bronze";
                                }
                                else
                                {
                                    medalName = ". . .";
                                }
                                HOFItem.transform.GetChild(0).GetComponent<Text>().text = medalName;
                                HOFItem.transform.GetChild(2).GetComponent<Text>().text = r_value.ToString();
                            }
                            break;

                        case 3:
                            string sectorOneRecord = entry["sector_1_records_set"].Value;
                            if (sectorOneRecord != "")
                            {
                                float r_value = float.Parse(sectorOneRecord);

                                string medalName = "";

                                // Sector 1 time tiers in steps of half a unit, where lower is
                                // better: 5.5 gives Diamond, 6.2 Gold, 7.4 Bronze, and above 7.5
                                // gives ". . .".
                                if (r_value <= 5.5f)
                                {
                                    medalName = "Diamond";
                                }
                                else if (r_value > 5.5f && r_value <= 6f)
                                {
                                    medalName = "Platin";
                                }
                                else if (r_value > 6f && r_value <= 6.5f)
                                {
                                    medalName = "Gold";
                                }
                                else if (r_value > 6.5f && r_value <= 7f)
                                {
                                    medalName = "Silver";
                                }
                                else if (r_value > 7f && r_value <= 7.5f)
                                {
                                    medalName = "Bronze";
                                }
                                else
                                {
                                    medalName = ". . .";
                                }
                                HOFItem.transform.GetChild(0).GetComponent<Text>().text = medalName;
                                HOFItem.transform.GetChild(2).GetComponent<Text>().text = r_value.ToString();
                            }
                            break;

                        case 4:
                            string fuelLeftRecord = entry["fuel_units_left"].Value;
                            if (fuelLeftRecord != "")
                            {
                                float r_value = float.Parse(fuelLeftRecord);

                                string medalName = "";

                                // Fuel left tiers, where higher is better: 25 or more gives
                                // Diamond, 20 gives Gold, and anything below 14 gives Bronze.
                                if (r_value >= 25)
                                {
                                    medalName = "Diamond";
                                }
                                else if (r_value >= 22 && r_value < 25)
                                {
                                    medalName = "Platin";
                                }
                                else if (r_value >= 18 && r_value < 22)
                                {
                                    medalName = "Gold";
                                }
                                else if (r_value >= 14 && r_value < 18)
                                {
                                    medalName = "Silver";
                                }
                                else if (r_value < 14)
                                {
                                    medalName = "Bronze";
                                }
                                else
                                {
                                    medalName = ". . .";
                                }
                                HOFItem.transform.GetChild(0).GetComponent<Text>().text = medalName;
                                HOFItem.transform.GetChild(2).GetComponent<Text>().text = r_value.ToString();
                            }
                            // The raw server string then replaces the parsed number in child 2, so
                            // an empty fuel value leaves the cell empty.
                            HOFItem.transform.GetChild(2).GetComponent<Text>().text = fuelLeftRecord;
                            break;

                        case 5:
                            HOFItem.transform.GetChild(2).GetComponent<Text>().text = entry["moves_per_lab"].Value.ToString();
                            break;
                        case 6:
                            HOFItem.transform.GetChild(2).GetComponent<Text>().text = entry["lane_records_set"].Value.ToString();
                            break;
                        case 7:
                            HOFItem.transform.GetChild(2).GetComponent<Text>().text = entry["on_complete_level_reward"].Value.ToString();
                            break;

                    }
                    HOFItem.transform.GetChild(3).GetComponent<Text>().text = "";
                }
                else
                {
                    // Levels above 7 show points in child 2 and the average in child 3.
                    HOFItem.transform.GetChild(2).GetComponent<Text>().text = entry["points"].Value.ToString();
                    HOFItem.transform.GetChild(3).GetComponent<Text>().text = entry["average"].Value.ToString();
                }
                HOFItem.SetActive(true);
                i++;
            }

            // With no rows, a single row spans the table to say there is no session data.
            // HorizontalWrapMode.Overflow lets the red notice run past the value column's width.
            if (sessionContainer.transform.childCount == 0)
            {
                GameObject HOFItem = Instantiate(hofItem, sessionContainer.transform);
                HOFItem.SetActive(true);
                HOFItem.transform.GetChild(0).GetComponent<Text>().text = "";
                HOFItem.transform.GetChild(1).GetComponent<Text>().text = "";
                HOFItem.transform.GetChild(2).GetComponent<Text>().text = "<color=red>No Session Data available</color>";
                HOFItem.transform.GetChild(2).GetComponent<Text>().horizontalOverflow = HorizontalWrapMode.Overflow;
                HOFItem.transform.GetChild(3).GetComponent<Text>().text = "";
            }

            //All time Records Panel
            foreach (Transform child in allContainer.transform)
            {
                if (child.gameObject.activeSelf)
                    Destroy(child.gameObject);
            }
            var all = parsed["all"];
            i = 1;
            // The all-time table shows raw values only, with no medals. Here level 7 shows
            // personal_lap_record, and level 8 shows on_complete_level_reward only through the
            // case 8 branch, which the ≤7 test excludes.
            foreach (JSONNode entry in all.Values)
            {
                GameObject HOFItem = Instantiate(hofItem, allContainer.transform);

                HOFItem.transform.GetChild(0).GetComponent<Text>().text = i.ToString();
                HOFItem.transform.GetChild(1).GetComponent<Text>().text = entry["name"].Value.ToString();
                if (HallOfFame_Level_No <= 7)
                {
                    switch (HallOfFame_Level_No)
                    {
                        case 1:
                            HOFItem.transform.GetChild(2).GetComponent<Text>().text = entry["personal_lap_record"].Value.ToString();
                            break;

                        case 2:
                            HOFItem.transform.GetChild(2).GetComponent<Text>().text = entry["highest_average_speed_race"].Value.ToString();
                            break;

                        case 3:
                            HOFItem.transform.GetChild(2).GetComponent<Text>().text = entry["sector_1_records_set"].Value.ToString();
                            break;

                        case 4:
                            HOFItem.transform.GetChild(2).GetComponent<Text>().text = entry["fuel_units_left"].Value.ToString();
                            break;

                        case 5:
                            HOFItem.transform.GetChild(2).GetComponent<Text>().text = entry["moves_per_lab"].Value.ToString();
                            break;
                        case 6:
                            HOFItem.transform.GetChild(2).GetComponent<Text>().text = entry["lane_records_set"].Value.ToString();
                            break;
                        case 7:
                            HOFItem.transform.GetChild(2).GetComponent<Text>().text = entry["personal_lap_record"].Value.ToString();
                            break;
                        case 8:
                            HOFItem.transform.GetChild(2).GetComponent<Text>().text = entry["on_complete_level_reward"].Value.ToString();
                            break;
                    }

                    HOFItem.transform.GetChild(3).GetComponent<Text>().text = "";
                }
                else
                {
                    HOFItem.transform.GetChild(2).GetComponent<Text>().text = entry["points"].Value.ToString();
                    HOFItem.transform.GetChild(3).GetComponent<Text>().text = entry["average"].Value.ToString();
                }
                HOFItem.SetActive(true);
                i++;
            }
            // The notice row is added when exactly one child remains after the rows are built.
            if (allContainer.transform.childCount == 1)
            {
                GameObject HOFItem = Instantiate(hofItem, allContainer.transform);
                HOFItem.SetActive(true);
                HOFItem.transform.GetChild(0).GetComponent<Text>().text = "";
                HOFItem.transform.GetChild(1).GetComponent<Text>().text = "";
                HOFItem.transform.GetChild(2).GetComponent<Text>().text = "<color=red>No Session Data available</color>";
                HOFItem.transform.GetChild(2).GetComponent<Text>().horizontalOverflow = HorizontalWrapMode.Overflow;
                HOFItem.transform.GetChild(3).GetComponent<Text>().text = "";
            }
        }
        else
        {
            Debug.Log("HOF: Response error");
        }
    }

    private void HallOfFameFail(string response)
    {
        if (Communication.InfoControl.sceneIndex == 0)
            Loading_UI.SetActive(false);
        Debug.Log("Hall Of Fame Error: " + response);
    }

    /// <summary>
    /// Mutes the background video, opens the profile, refreshes statistics and both strat-part
    /// lists, and shows the Player tab. GetPlayerInfo gets no failure callback here.
    /// </summary>
    public void BtnProfile()
    {
        mmVideo_Mute(true);
        PlayerProfile_Panel.SetActive(true);
        Communication.InfoControl.webAPIServives.GetPlayerInfo(PlayerInfoSuccess, null);
        UpdateMyStratParts();
        UpdateMostUsedStratParts();
        PlayerProfile_UI(0);
        updateNameEmailUI();
    }

    /// <summary>
    /// Hides all nine most-used icons, then shows those with a count above 0, highest count first.
    /// For example, weather 5, turbo_speed 3 and everything else 0 puts weather at sibling index 0
    /// and turbo speed at 1, while the rest stay hidden.
    /// </summary>
    void UpdateMostUsedStratParts()
    {
        muRemoveCurb.SetActive(false);
        muExtraFuel.SetActive(false);
        muExtraTurn.SetActive(false);
        muWeather.SetActive(false);
        muDoubleTurn.SetActive(false);
        muRepairMotor.SetActive(false);
        muTurboBrake.SetActive(false);
        muTurboSpeed.SetActive(false);
        muGearTurn.SetActive(false);

        Communication.InfoControl.webAPIServives.MostUsedStratparts((string response) =>
        {
            var parsed = JSON.Parse(response);
            if (parsed["status"].Value == "success")
            {
                var stratparts = parsed["stratparts"];
                // Server keys are mapped to short names that select an icon in the switch below;
                // spare_tank drives the extra fuel icon. A missing or non-numeric count makes
                // int.Parse throw and stops the update.
                Dictionary<string, int> keyValuePairs = new Dictionary<string, int>
                {
                    {"weather", int.Parse(stratparts["sp_weather"].Value) },
                    {"repair_motor", int.Parse(stratparts["sp_repair_motor"].Value) },
                    {"remove_curb", int.Parse(stratparts["sp_remove_curb"].Value) },
                    {"spare_tank", int.Parse(stratparts["sp_spare_tank"].Value) },
                    {"double_turn", int.Parse(stratparts["sp_double_turn"].Value) },
                    {"gear_turn", int.Parse(stratparts["sp_gear_turn"].Value) },
                    {"turbo_speed", int.Parse(stratparts["sp_turbo_speed"].Value) },
                    {"turbo_brake", int.Parse(stratparts["sp_turbo_brake"].Value) },
                    {"extra_turn", int.Parse(stratparts["sp_extra_turn"].Value) }
                };

                // OrderByDescending is a stable sort, so equal counts keep the order of the
                // dictionary above.
                var items = from pair in keyValuePairs
                            orderby pair.Value descending
                            select pair;

                    int i = 0;
                    foreach (KeyValuePair<string, int> item in items)
                    {
                        switch (item.Key)
                        {
                            case "weather":
                                if (item.Value > 0)
                                {
                                    muWeather.SetActive(true);
                                    muWeather.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = item.Value.ToString();
                                    // Moving each shown icon to the next free index orders the
                                    // visible icons by use. Hidden icons fall in behind them.
                                    muWeather.transform.SetSiblingIndex(i);
                                    i++;
                                }
                                break;
                            case "repair_motor":
                                if (item.Value > 0)
                                {
                                    muRepairMotor.SetActive(true);
                                    muRepairMotor.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = item.Value.ToString();
                                    muRepairMotor.transform.SetSiblingIndex(i);
                                    i++;
                                }
                                break;
                            case "remove_curb":
                                if (item.Value > 0)
                                {
                                    muRemoveCurb.SetActive(true);
                                    muRemoveCurb.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = item.Value.ToString();
                                    muRemoveCurb.transform.SetSiblingIndex(i);
                                    i++;
                                }
                                break;
                            case "spare_tank":
                                if (item.Value > 0)
                                {
                                    muExtraFuel.SetActive(true);
                                    muExtraFuel.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = item.Value.ToString();
                                    muExtraFuel.transform.SetSiblingIndex(i);
                                    i++;
                                }
                                break;
                            case "double_turn":
                                if (item.Value > 0)
                                {
                                    muDoubleTurn.SetActive(true);
                                    muDoubleTurn.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = item.Value.ToString();
                                    muDoubleTurn.transform.SetSiblingIndex(i);
                                    i++;
                                }
                                break;
                            case "gear_turn":
                                if (item.Value > 0)
                                {
                                    muGearTurn.SetActive(true);
                                    muGearTurn.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = item.Value.ToString();
                                    muGearTurn.transform.SetSiblingIndex(i);
                                    i++;
                                }
                                break;
                            case "turbo_speed":
                                if (item.Value > 0)
                                {
                                    muTurboSpeed.SetActive(true);
                                    muTurboSpeed.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = item.Value.ToString();
                                    muTurboSpeed.transform.SetSiblingIndex(i);
                                    i++;
                                }
                                break;
                            case "turbo_brake":
                                if (item.Value > 0)
                                {
                                    muTurboBrake.SetActive(true);
                                    muTurboBrake.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = item.Value.ToString();
                                    muTurboBrake.transform.SetSiblingIndex(i);
                                    i++;
                                }
                                break;
                            case "extra_turn":
                                if (item.Value > 0)
                                {
                                    muExtraTurn.SetActive(true);
                                    muExtraTurn.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = item.Value.ToString();
                                    muExtraTurn.transform.SetSiblingIndex(i);
                                    i++;
                                }
                                break;
                            default: break;
                        }
                    }
            }
        },
        (string responseFail) =>
        {
            Debug.LogError(responseFail);
        });
    }

    /// <summary>
    /// Applies player statistics in the menu scene only. It stores games and team share in
    /// InfoControl, shows single and multiplayer counts with win ratios, replaces the credit
    /// balance, sets the race license, reports the login, and then asks for the daily level 1
    /// record reward.
    /// </summary>
    public void PlayerInfoSuccess(string response)
    {
        if (Communication.InfoControl.sceneIndex != 0)
            return;
        Loading_UI.SetActive(false);

        var parsed = JSON.Parse(response);

        if (parsed["status"].Value == "success")
        {
            int gamesplayed = int.Parse(parsed["total_games"].Value);
            int gameswon = int.Parse(parsed["games_won"].Value);

            int gamesplayed_multi = int.Parse(parsed["total_games_multi"].Value);
            int gameswon_multi = int.Parse(parsed["games_won_multi"].Value);

            string winratio = parsed["win_rate"].Value;
            string totalearning = parsed["total_earning"].Value;
            string race_license = parsed["race_license"].Value;
            string gp_license = parsed["gp_license"].Value;

            string email = parsed["email"].Value;

            string team_share = parsed["team_share"].Value;

            Communication.InfoControl.Games_Played = gamesplayed;
            Communication.InfoControl.Games_Won = gameswon;
            // A blank team_share is stored as 0. Any other text goes through int.Parse, which
            // throws on a non-numeric value.
            if (team_share == "" || team_share == string.Empty)
            {
                Communication.InfoControl.teamShare = 0;
            }
            else
            {
                Communication.InfoControl.teamShare = int.Parse(team_share);
            }

            txtGamesPlayed.text = gamesplayed.ToString();
            Multi_txtGamesPlayed.text = gamesplayed_multi.ToString();
            txtGamesWon.text = gameswon.ToString();
            multi_txtGamesWon.text = gameswon_multi.ToString();
            if (gamesplayed > 0)
            {
                // The ratio is a percentage with one decimal: 7 wins in 20 games shows "35.0%".
                // With no games played, the text keeps its previous value, so there is no division
                // by zero.
                float WinRatio = (float)((float)gameswon / (float)gamesplayed) * 100.0f;
                txtWinRatio.text = WinRatio.ToString("F1") + "%";
            }
            if (gamesplayed_multi > 0)
            {
                float WinRatio_Multi = (float)((float)gameswon_multi / (float)gamesplayed_multi) * 100.0f;
                multi_txtWinRatio.text = WinRatio_Multi.ToString("F1") + "%";
            }

            if (Communication.InfoControl.teamShare > 0)
            {
                teamShareText.text = "Team Shares : <size=20>" + team_share + "</size>";
            }
            else
            {
                teamShareText.text = "";
            }

            // total_earning is parsed with the current culture, unlike the InvariantCulture parses
            // elsewhere. If it fails, the old balance is kept and only the error is logged.
            try
            {
                Communication.InfoControl.ChaseCredits = float.Parse(totalearning);
            }
            catch (Exception error)
            {
                Debug.Log("Error Saving ChaseCredits: " + error);
            }
            txtTotalEarning.text = Communication.InfoControl.FormatLargeNumber(Communication.InfoControl.ChaseCredits) + " cc";
            Communication.InfoControl.UserEmail = email;

            if (race_license == "yes")
            {
                Communication.InfoControl.Has_Race_Licence = true;
                raceLicenseObj.SetActive(true);
            }
            else
            {
                Communication.InfoControl.Has_Race_Licence = false;
                raceLicenseObj.SetActive(false);
            }

            // Analytics hooks in InfoControl receive the login, keyed by the stored email.
            Communication.InfoControl.User_Analytics();
            Communication.InfoControl.AFEvents.AFEvent_LoginSuccess(Communication.InfoControl.UserEmail); //AppsFlyer
            //Daily reward from level 1
            if (Communication.InfoControl.UserToken != "")
            {
                // Asks whether a level 1 record earned a reward. "Yes" shows a message with
                // amount, name and the current local balance; "No" only logs the server's message.
                Communication.InfoControl.webAPIServives.HallOfFame_DailyReward_Call(1, (string respSuccess) =>
               {
                   var parsedS = JSON.Parse(respSuccess);
                   if (parsedS["status"].Value == "success")
                   {
                       if (parsedS["rewarded"].Value == "Yes")
                       {
                           int rewardAmount = int.Parse(parsedS["reward_amount"].Value);
                           string rewardName = parsedS["reward_name"].Value;

                           string message = "You have been rewarded\n for setting record in <b>Level 1</b>\n\nReward: " + rewardName + "\nAmount: <color=lime>" + rewardAmount + "</color> cc\nTotal Balance: " + Communication.InfoControl.FormatLargeNumber(Communication.InfoControl.ChaseCredits) + " cc";
                           Debug.Log("Reward Amount: " + rewardAmount + ", Reward Name: " + rewardName);
                           DailyBonusReward_MessageUI("Congratulations", message);
                       }
                       if (parsedS["rewarded"].Value == "No")
                       {
                           Debug.Log(parsedS["message"].Value);
                       }
                   }
               },
               (string respFail) =>
               {
                   Debug.Log("Level 1 Hall of Fame Error: " + respFail);
               });
            }
        }
        else
        {
            Debug.Log("<color=red>Player Info error</color>");
        }
    }

    /// <summary>
    /// Hides all nine owned-part icons, then shows each one the server reports with a count above
    /// 0. The reply keys differ from the icon names: TURBO_GEAR drives the gear turn icon and
    /// EXTRA_FUEL the extra fuel icon. No failure callback is passed.
    /// </summary>
    public void UpdateMyStratParts()
    {
        spRemoveCurb.SetActive(false);
        spExtraFuel.SetActive(false);
        spExtraTurn.SetActive(false);
        spWeather.SetActive(false);
        spDoubleTurn.SetActive(false);
        spRepairMotor.SetActive(false);
        spTurboBrake.SetActive(false);
        spTurboSpeed.SetActive(false);
        spGearTurn.SetActive(false);

        Communication.InfoControl.webAPIServives.GetMyStratParts((string data) =>
        {
            var parsed = JSON.Parse(data);

            if (parsed["status"].Value == "success")
            {
                HandleStratPart(parsed, "WEATHER_PART", spWeather);
                HandleStratPart(parsed, "EXTRA_FUEL", spExtraFuel);
                HandleStratPart(parsed, "REPAIR_MOTOR", spRepairMotor);
                HandleStratPart(parsed, "REMOVE_CURB", spRemoveCurb);
                HandleStratPart(parsed, "DOUBLE_TURN", spDoubleTurn);
                HandleStratPart(parsed, "TURBO_GEAR", spGearTurn);
                HandleStratPart(parsed, "TURBO_SPEED", spTurboSpeed);
                HandleStratPart(parsed, "TURBO_BRAKE", spTurboBrake);
                HandleStratPart(parsed, "EXTRA_TURN", spExtraTurn);
                
            }
        });
    }

    /// <summary>
    /// TryParse leaves howmany at 0 when the key is missing or not a number, so the icon stays
    /// hidden instead of throwing.
    /// </summary>
    void HandleStratPart(JSONNode json, string key, GameObject spObject)
    {
        int howmany = 0;
        int.TryParse(json[key].Value, out howmany);
        if (howmany > 0)
        {
            spObject.SetActive(true);
            spObject.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = howmany.ToString();
        }
    }

    public void PlayerInfoFail(string response)
    {
        if (Communication.InfoControl.sceneIndex == 0)
            Loading_UI.SetActive(false);
    }

    /// <summary>
    /// Saves, sends data point 3 and shows the overlay before quitting. Random.Range with ints
    /// gives 3 or 4, which sets when HideLoading runs. Application.Quit is ignored in the editor,
    /// so there the overlay hides after that delay.
    /// </summary>
    public void Quit_Btn()
    {
        Communication.InfoControl.Save();
        GameTester_DP(3);
        Loading_UI.SetActive(true);
        Invoke("HideLoading", UnityEngine.Random.Range(3, 5));
        Application.Quit();
    }

    void HideLoading()
    {
        Loading_UI.SetActive(false);
    }

    /// <summary>
    /// Raised when a tutorial clip ends. It reveals the sublevel panel, whose buttons either start
    /// the level or replay the clip.
    /// </summary>
    void VideoEnded(VideoPlayer Tutorial_Video_Player)
    {
        DS_Sublevel_Panel.SetActive(true);
    }

    /// <summary>
    /// Picks the tutorial URL for LevelNo from the English or Danish list according to the language
    /// setting, then plays it at normal speed and the master volume. With no matching entry, the
    /// URL stays empty.
    /// </summary>
    public void DS_SubMenu_Video(int LevelNo)
    {
        string playlink = "";
        Debug.Log("Calling DS Tutorial Video for level : "+ LevelNo);
        DS_SubLvl_Video_Player.source = VideoSource.Url;

        Videos_DS_Tutorial video = Communication.InfoControl.videos_DS_Tutorial;
        if (Communication.InfoControl.IsEnglish)
        {
            if (video.englishVideos.Count > 0)
            {
                // The whole list is scanned, so when two entries share a level the later one is
                // used.
                foreach (DS_Tutorial_Video vid in video.englishVideos)
                {
                    if (LevelNo == vid.level)
                    {
                        if (video.isEnglishDownloaded)
                        {
                            playlink = vid.videoURL;
                        }
                        else
                        {
                            playlink = vid.videoURL;
                        }
                    }
                }
            }
        }
        else
        {
            if (video.danishVideos.Count > 0)
            {
                foreach (DS_Tutorial_Video vid in video.danishVideos)
                {
                    if (LevelNo == vid.level)
                    {
                        if (video.isDanishDownloaded)
                        {
                            playlink = vid.videoURL;
                        }
                        else
                        {
                            playlink = vid.videoURL;
                        }
                    }
                }
            }
        }
        Debug.Log(Communication.InfoControl.IsEnglish + " : Playing Tutorial URL: <color=teal>" + playlink + "</color> , On Level: " + LevelNo);

        DS_SubLvl_Video_Player.url = playlink;
        DS_SubLvl_Video_Player.playbackSpeed = 1;
        // SetDirectAudioVolume changes the volume only when the player's audio output mode is
        // Direct.
        DS_SubLvl_Video_Player.SetDirectAudioVolume(0, Communication.InfoControl.MasterVolume);
        DS_SubLvl_Video_Player.Play();
    }

    /// <summary>
    /// Resets all three tabs to grey, hides the panels and submit buttons, and shows the password
    /// field again. It then highlights one tab: 0 is login, 1 is sign-up, and 2 is password
    /// recovery, which reuses the login panel with the password field hidden. Other values leave
    /// everything hidden.
    /// </summary>
    public void LoginMenu_Tabs(int no)
    {
        Login_Tab_Button.GetComponent<Image>().color = Color.grey;
        SignUp_Tab_Button.GetComponent<Image>().color = Color.grey;
        ForgetPassword_Tab_Button.GetComponent<Image>().color = Color.grey;

        Login_Menu_Panel.SetActive(false);
        Signup_Menu_Panel.SetActive(false);
        ForgetPassword_Button.SetActive(false);

        User_Password_Txt.SetActive(true);
        User_Password.gameObject.SetActive(true);

        Login_Sub_Button.SetActive(false);
        SignUp_Sub_Button.SetActive(false);
        ForgetPassword_Sub_Button.SetActive(false);

        switch (no)
        {
            case 0:
                Login_Tab_Button.GetComponent<Image>().color = new Color(0, 0.5f, 0);
                Login_Menu_Panel.SetActive(true);
                Login_Sub_Button.SetActive(true);
                break;
            case 1:
                SignUp_Tab_Button.GetComponent<Image>().color = new Color(0, 0.5f, 0);
                Signup_Menu_Panel.SetActive(true);
                SignUp_Sub_Button.SetActive(true);
                break;
            case 2:
                ForgetPassword_Tab_Button.GetComponent<Image>().color = new Color(1, 0.5f, 0);
                User_Password_Txt.SetActive(false);
                User_Password.gameObject.SetActive(false);
                Login_Menu_Panel.SetActive(true);
                ForgetPassword_Button.SetActive(true);
                ForgetPassword_Sub_Button.SetActive(true);
                break;
            default: break;
        }
    }

    /// <summary>
    /// Stops any speech and sends the invite with the name and email typed in. Only a success
    /// callback is passed, and InviteResponse handles both outcomes.
    /// </summary>
    public void InviteFriend_Btn()
    {
        Btn_Stop_InfoSpeech();
        Communication.InfoControl.webAPIServives.InviteFriend(Invite_Name.text, Invite_Email.text, InviteResponse, null);
    }

    /// <summary>
    /// Closes the invite panel whatever the result and reports it through the login message panel.
    /// Success shows the server's message; anything else shows a fixed error.
    /// </summary>
    void InviteResponse(string responce)
    {
        Debug.Log("InviteFriend " + responce);
        var parsed = JSON.Parse(responce);
        if (parsed["status"].Value == "success")
        {
            Debug.Log("<color=lime>Invite friend Success</color>");
            Debug.Log("<color=lime>Invite friend Success</color>");
            Invite_Panel.SetActive(false);
            Login_Message_Panel_UI(parsed["message"].Value, true);
        }
        else
        {
            Debug.Log("<color=lime>Invite friend Unsuccessful</color>");
            Invite_Panel.SetActive(false);
            Login_Message_Panel_UI("Error : No email sent to your friend", true);
        }

    }

    /// <summary>
    /// Uses only the email field. Both callbacks hide the overlay. A status other than "success" or
    /// "error" hides the overlay without any message.
    /// </summary>
    public void ForgetPasswor_Btn()
    {
        Loading_UI.SetActive(true);
        Communication.InfoControl.webAPIServives.Forget_Password_Service(User_Email.text, (string resp) =>
        {
            var parsed = JSON.Parse(resp);
            if (parsed["status"].Value == "success")
            {
                Login_Message_Panel_UI("Password recovery information has been sent to your email.", true);
            }
            else if (parsed["status"].Value == "error")
            {
                Login_Message_Panel_UI("Player with this email does not exist", true);
            }
            Loading_UI.SetActive(false);
        }, (string resp) =>
        {
            Debug.Log(resp);
            Loading_UI.SetActive(false);
        });

        Debug.Log("Sending ForgetPasswor_Btn : " + User_Email.text);
    }

    /// <summary>
    /// Sets the driving-school locks from the server's highest level. The server's level is 1-based
    /// and DS_LVL is 0-based, and levels 1 to DS_LVL+1 are unlocked. For example, level 3 gives
    /// DS_LVL 2 with levels 1 to 3 unlocked and 4 to 8 locked. A DS_LVL outside 0 to 7 leaves the
    /// locks unchanged.
    /// </summary>
    public void DS_Level(string Response)
    {
        if (Communication.InfoControl.sceneIndex == 0)
            Loading_UI.SetActive(false);

        var parsed = JSON.Parse(Response);

        if (parsed["status"].Value == "success")
        {
            int l = int.Parse(parsed["level"].Value);
            Communication.InfoControl.DS_LVL = (l - 1);

            switch (Communication.InfoControl.DS_LVL)
            {
                case 0:
                    Communication.InfoControl.DS_L1_Lock = 1;
                    Communication.InfoControl.DS_L2_Lock = 0;
                    Communication.InfoControl.DS_L3_Lock = 0;
                    Communication.InfoControl.DS_L4_Lock = 0;
                    Communication.InfoControl.DS_L5_Lock = 0;
                    Communication.InfoControl.DS_L6_Lock = 0;
                    Communication.InfoControl.DS_L7_Lock = 0;
                    Communication.InfoControl.DS_L8_Lock = 0;
                    break;

                case 1:
                    Communication.InfoControl.DS_L1_Lock = 1;
                    Communication.InfoControl.DS_L2_Lock = 1;
                    Communication.InfoControl.DS_L3_Lock = 0;
                    Communication.InfoControl.DS_L4_Lock = 0;
                    Communication.InfoControl.DS_L5_Lock = 0;
                    Communication.InfoControl.DS_L6_Lock = 0;
                    Communication.InfoControl.DS_L7_Lock = 0;
                    Communication.InfoControl.DS_L8_Lock = 0;
                    break;

                case 2:
                    Communication.InfoControl.DS_L1_Lock = 1;
                    Communication.InfoControl.DS_L2_Lock = 1;
                    Communication.InfoControl.DS_L3_Lock = 1;
                    Communication.InfoControl.DS_L4_Lock = 0;
                    Communication.InfoControl.DS_L5_Lock = 0;
                    Communication.InfoControl.DS_L6_Lock = 0;
                    Communication.InfoControl.DS_L7_Lock = 0;
                    Communication.InfoControl.DS_L8_Lock = 0;
                    break;

                case 3:
                    Communication.InfoControl.DS_L1_Lock = 1;
                    Communication.InfoControl.DS_L2_Lock = 1;
                    Communication.InfoControl.DS_L3_Lock = 1;
                    Communication.InfoControl.DS_L4_Lock = 1;
                    Communication.InfoControl.DS_L5_Lock = 0;
                    Communication.InfoControl.DS_L6_Lock = 0;
                    Communication.InfoControl.DS_L7_Lock = 0;
                    Communication.InfoControl.DS_L8_Lock = 0;
                    break;

                case 4:
                    Communication.InfoControl.DS_L1_Lock = 1;
                    Communication.InfoControl.DS_L2_Lock = 1;
                    Communication.InfoControl.DS_L3_Lock = 1;
                    Communication.InfoControl.DS_L4_Lock = 1;
                    Communication.InfoControl.DS_L5_Lock = 1;
                    Communication.InfoControl.DS_L6_Lock = 0;
                    Communication.InfoControl.DS_L7_Lock = 0;
                    Communication.InfoControl.DS_L8_Lock = 0;
                    break;

                case 5:
                    Communication.InfoControl.DS_L1_Lock = 1;
                    Communication.InfoControl.DS_L2_Lock = 1;
                    Communication.InfoControl.DS_L3_Lock = 1;
                    Communication.InfoControl.DS_L4_Lock = 1;
                    Communication.InfoControl.DS_L5_Lock = 1;
                    Communication.InfoControl.DS_L6_Lock = 1;
                    Communication.InfoControl.DS_L7_Lock = 0;
                    Communication.InfoControl.DS_L8_Lock = 0;
                    break;

                case 6:
                    Communication.InfoControl.DS_L1_Lock = 1;
                    Communication.InfoControl.DS_L2_Lock = 1;
                    Communication.InfoControl.DS_L3_Lock = 1;
                    Communication.InfoControl.DS_L4_Lock = 1;
                    Communication.InfoControl.DS_L5_Lock = 1;
                    Communication.InfoControl.DS_L6_Lock = 1;
                    Communication.InfoControl.DS_L7_Lock = 1;
                    Communication.InfoControl.DS_L8_Lock = 0;
                    break;

                case 7:
                    Communication.InfoControl.DS_L1_Lock = 1;
                    Communication.InfoControl.DS_L2_Lock = 1;
                    Communication.InfoControl.DS_L3_Lock = 1;
                    Communication.InfoControl.DS_L4_Lock = 1;
                    Communication.InfoControl.DS_L5_Lock = 1;
                    Communication.InfoControl.DS_L6_Lock = 1;
                    Communication.InfoControl.DS_L7_Lock = 1;
                    Communication.InfoControl.DS_L8_Lock = 1;
                    break;
            }

            Check_DS_Txt_Color();
            // TryParse writes into the shared balance field directly. If total_balance is missing
            // or not a number, TryParse sets the balance to 0 before it is saved.
            float.TryParse(parsed["total_balance"].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Communication.InfoControl.ChaseCredits);
            Communication.InfoControl.Save();
        }
    }

    /// <summary>
    /// Raises the locks from per-level unlock flags, entry by entry in reply order. An entry
    /// changes the locks only if its level is currently locked and marked "yes". It then unlocks
    /// that level and everything below, and sets everything above back to 0. For example, with only
    /// level 1 open, an entry for level 3 marked "yes" opens levels 1 to 3.
    /// </summary>
    public void DSLvlCheckSuccess(string Response)
    {
        if (Communication.InfoControl.sceneIndex == 0)
            Loading_UI.SetActive(false);

        var parsed = JSON.Parse(Response);

        if (parsed["status"].Value == "success")
        {
            foreach (JSONNode data in parsed["data"].Values)
            {
                int lvl = int.Parse(data["level"].Value);
                string unlock_state = data["unlocked"].Value;

                switch (lvl)
                {
                    case 1:
                        if (Communication.InfoControl.DS_L1_Lock == 0 && unlock_state == "yes")
                        {
                            Communication.InfoControl.DS_L1_Lock = 1;
                            Communication.InfoControl.DS_L2_Lock = 0;
                            Communication.InfoControl.DS_L3_Lock = 0;
                            Communication.InfoControl.DS_L4_Lock = 0;
                            Communication.InfoControl.DS_L5_Lock = 0;
                            Communication.InfoControl.DS_L6_Lock = 0;
                            Communication.InfoControl.DS_L7_Lock = 0;
                            Communication.InfoControl.DS_L8_Lock = 0;
                        }
                        break;

                    case 2:
                        if (Communication.InfoControl.DS_L2_Lock == 0 && unlock_state == "yes")
                        {
                            Communication.InfoControl.DS_L1_Lock = 1;
                            Communication.InfoControl.DS_L2_Lock = 1;
                            Communication.InfoControl.DS_L3_Lock = 0;
                            Communication.InfoControl.DS_L4_Lock = 0;
                            Communication.InfoControl.DS_L5_Lock = 0;
                            Communication.InfoControl.DS_L6_Lock = 0;
                            Communication.InfoControl.DS_L7_Lock = 0;
                            Communication.InfoControl.DS_L8_Lock = 0;
                        }
                        break;

                    case 3:
                        if (Communication.InfoControl.DS_L3_Lock == 0 && unlock_state == "yes")
                        {
                            Communication.InfoControl.DS_L1_Lock = 1;
                            Communication.InfoControl.DS_L2_Lock = 1;
                            Communication.InfoControl.DS_L3_Lock = 1;
                            Communication.InfoControl.DS_L4_Lock = 0;
                            Communication.InfoControl.DS_L5_Lock = 0;
                            Communication.InfoControl.DS_L6_Lock = 0;
                            Communication.InfoControl.DS_L7_Lock = 0;
                            Communication.InfoControl.DS_L8_Lock = 0;
                        }
                        break;

                    case 4:
                        if (Communication.InfoControl.DS_L4_Lock == 0 && unlock_state == "yes")
                        {
                            Communication.InfoControl.DS_L1_Lock = 1;
                            Communication.InfoControl.DS_L2_Lock = 1;
                            Communication.InfoControl.DS_L3_Lock = 1;
                            Communication.InfoControl.DS_L4_Lock = 1;
                            Communication.InfoControl.DS_L5_Lock = 0;
                            Communication.InfoControl.DS_L6_Lock = 0;
                            Communication.InfoControl.DS_L7_Lock = 0;
                            Communication.InfoControl.DS_L8_Lock = 0;
                        }
                        break;

                    case 5:
                        if (Communication.InfoControl.DS_L5_Lock == 0 && unlock_state == "yes")
                        {
                            Communication.InfoControl.DS_L1_Lock = 1;
                            Communication.InfoControl.DS_L2_Lock = 1;
                            Communication.InfoControl.DS_L3_Lock = 1;
                            Communication.InfoControl.DS_L4_Lock = 1;
                            Communication.InfoControl.DS_L5_Lock = 1;
                            Communication.InfoControl.DS_L6_Lock = 0;
                            Communication.InfoControl.DS_L7_Lock = 0;
                            Communication.InfoControl.DS_L8_Lock = 0;
                        }
                        break;

                    case 6:
                        if (Communication.InfoControl.DS_L6_Lock == 0 && unlock_state == "yes")
                        {
                            Communication.InfoControl.DS_L1_Lock = 1;
                            Communication.InfoControl.DS_L2_Lock = 1;
                            Communication.InfoControl.DS_L3_Lock = 1;
                            Communication.InfoControl.DS_L4_Lock = 1;
                            Communication.InfoControl.DS_L5_Lock = 1;
                            Communication.InfoControl.DS_L6_Lock = 1;
                            Communication.InfoControl.DS_L7_Lock = 0;
                            Communication.InfoControl.DS_L8_Lock = 0;
                        }
                        break;

                    case 7:
                        if (Communication.InfoControl.DS_L7_Lock == 0 && unlock_state == "yes")
                        {
                            Communication.InfoControl.DS_L1_Lock = 1;
                            Communication.InfoControl.DS_L2_Lock = 1;
                            Communication.InfoControl.DS_L3_Lock = 1;
                            Communication.InfoControl.DS_L4_Lock = 1;
                            Communication.InfoControl.DS_L5_Lock = 1;
                            Communication.InfoControl.DS_L6_Lock = 1;
                            Communication.InfoControl.DS_L7_Lock = 1;
                            Communication.InfoControl.DS_L8_Lock = 0;
                        }
                        break;

                    case 8:
                        if (Communication.InfoControl.DS_L8_Lock == 0 && unlock_state == "yes")
                        {
                            Communication.InfoControl.DS_L1_Lock = 1;
                            Communication.InfoControl.DS_L2_Lock = 1;
                            Communication.InfoControl.DS_L3_Lock = 1;
                            Communication.InfoControl.DS_L4_Lock = 1;
                            Communication.InfoControl.DS_L5_Lock = 1;
                            Communication.InfoControl.DS_L6_Lock = 1;
                            Communication.InfoControl.DS_L7_Lock = 1;
                            Communication.InfoControl.DS_L8_Lock = 1;
                        }
                        break;
                }
            }
        }
        // Label colours and the save run even when the status is not "success".
        Check_DS_Txt_Color();
        Communication.InfoControl.Save();
    }

    /// <summary>
    /// Steps through account deletion. 1 asks for the username. 2 checks the typed text (sign-in
    /// required). 3 sends the delete request. 4 opens the privacy policy. All sub-panels are hidden
    /// first, so any other id just closes the flow.
    /// </summary>
    public void DeleteAccount_Button(int id)
    {
        deleteAccount_panel.SetActive(false);
        da_password_panel.SetActive(false);
        da_confirm_panel.SetActive(false);
        da_message_panel.SetActive(false);
        da_loading_panel.SetActive(false);

        switch (id)
        {
            case 1:
                deleteAccount_panel.SetActive(true);
                da_password_panel.SetActive(true);
                ds_password_message.text = "Confirm your username:\n" + Communication.InfoControl.UserName;
                break;

            case 2:
                string given = da_password_field.text;
                deleteAccount_panel.SetActive(true);
                if (Communication.InfoControl.IsSignedIn)
                {
                    // The typed text is accepted if it matches either the stored username or the
                    // stored password.
                    if ((given == Communication.InfoControl.UserName) || (given == Communication.InfoControl.UserPass))
                    {
                        //Proceed for account deletion
                        da_confirm_panel.SetActive(true);
                    }
                    else
                    {
                        //Fail password confirmation, enter correct password 
                        da_message_panel.SetActive(true);
                        da_message_text.text = "Password Confirmation Failed!\n\nKindly enter correct password or Username of your AlmeTor Account.\nThankyou";
                    }
                }
                else
                {
                    //User Not logged in, Try to logged in
                    da_message_panel.SetActive(true);
                    da_message_text.text = "User Not Logged In!\n\nKindly Signin first before exituting this operation.\nThankyou";
                }
                break;
            case 3:
                da_loading_panel.SetActive(true);

                Communication.InfoControl.webAPIServives.DeleteAccountCall((string response) =>
                {
                    var parsed = JSON.Parse(response);

                    if(parsed["status"].Value == "success")
                    {
                        deleteAccount_panel.SetActive(true);
                        da_message_panel.SetActive(true);
                        da_message_text.text = "Account Removal Request Complete!\n\nYour account is permanently deleted and closed from AlmeTor.\nIf you've any queries, email us at\nsupport@racegame.example";
                        Debug.Log("Account Delete Success:" + parsed["message"].Value);
                        // Both server answers log out after three seconds, so the message stays on
                        // screen until Logout_Btn resets the state and reloads scene 0.
                        Invoke(nameof(Logout_Btn), 3f);
                    }
                    else if(parsed["status"].Value == "error")
                    {
                        deleteAccount_panel.SetActive(true);
                        da_message_panel.SetActive(true);
                        da_message_text.text = "Account Removal Request!\n\n" + parsed["message"].Value+ "\nIf you've any questions, email us at\nsupport@racegame.example";
                        Debug.Log("Account Delete Error:" + parsed["message"].Value);
                        Invoke(nameof(Logout_Btn), 3f);
                    }
                }, (string response) =>
                {
                    Debug.Log("Account Delete Error:" + response);
                });
                break;
            case 4:
                Application.OpenURL(PrivacyPolicy_Link);                
                break;
        }

    }

    /// <summary>
    /// Clears InfoControl and loads build index 0. SceneManager.LoadScene completes in the next
    /// frame, so the data-point call after it still runs.
    /// </summary>
    public void Logout_Btn()
    {
        Communication.InfoControl.Reset();
        SceneManager.LoadScene(0);
        GameTester_DP(69);
    }

    /// <summary>
    /// Sends registration only when all five values are non-empty. The non-short-circuit |
    /// evaluates every comparison but gives the same result as ||. On empty input it shows a
    /// message and closes the terms panel.
    /// </summary>
    void SignUp_Button()
    {
        string User_properUserName = SignUp_User_Name.text;
        string User_properEmail = SignUp_User_Email.text;
        string User_properPassword = SignUp_User_Password.text;
        string Country_Code = Communication.InfoControl.CountryCode;
        string Zip_Code = SignUp_CityZip_Code.text;

        if (User_properUserName == "" | User_properEmail == "" | User_properPassword == "" | Country_Code == "" | Zip_Code == "")
        {
            Login_Message_Panel_UI("No feild should be empty or incorrect", true);
            TermOfUse_Panel.SetActive(false);
        }
        else
        {
            Communication.InfoControl.webAPIServives.Register(User_properUserName, User_properEmail, User_properPassword, Country_Code, Zip_Code, SignUp_Success, SignUp_Fail);
        }
    }

    void SignUp_Success(string s)
    {
    }

    void SignUp_Fail(string s)
    {
        string strg1 = "SignUp_Fail : " + s;
        Login_Message_Panel_UI(strg1, true);
    }

    /// <summary>
    /// Accepting shows the terms panel, records agreement, resets volume to 0.5 and starts
    /// registration. Declining records disagreement and shows a prompt. Loading_UI stays on after
    /// acceptance until a later message call hides it.
    /// </summary>
    public void SignUp_TermOfUseButton(bool Accept)
    {
        if (Accept)
        {
            TermOfUse_Panel.SetActive(true);
            Communication.InfoControl.IsAgreed = true;
            Loading_UI.SetActive(true);
            Communication.InfoControl.MasterVolume = 0.5f; ;
            VolumeScroll.value = Communication.InfoControl.MasterVolume;

            SignUp_Button();
        }
        else
        {
            TermOfUse_Panel.SetActive(false);
            Communication.InfoControl.IsAgreed = false;
            Login_Message_Panel_UI("Please accept the Terms Of Use to Sign Up.", true);
        }
    }

    /// <summary>
    /// Same as the sign-up version, but it starts authentication in "SignIn" mode instead of
    /// registration.
    /// </summary>
    public void SignIn_TermOfUseButton(bool Accept)
    {
        if (Accept)
        {
            Communication.InfoControl.IsAgreed = true;
            Loading_UI.SetActive(true);
            Communication.InfoControl.MasterVolume = 0.5f; ;
            VolumeScroll.value = Communication.InfoControl.MasterVolume;

            AuthenticationWebRequest("SignIn");
        }
        else
        {
            Communication.InfoControl.IsAgreed = false;
            Login_Message_Panel_UI("Please accept the Terms Of Use to Sign IN.", true);
        }
    }

    /// <summary>
    /// Needs both email and password and a recorded agreement. It then resets volume to 0.5, forces
    /// English, and calls Authenticate with email, username, password and mode. No callbacks are
    /// passed.
    /// </summary>
    public void AuthenticationWebRequest(string mode)
    {

        if (User_Email.text != "" && User_Password.text != "")
        {
            if (Communication.InfoControl.IsAgreed)
            {
                /*Volume setter on login/register*/
                Communication.InfoControl.MasterVolume = 0.5f;
                VolumeScroll.value = Communication.InfoControl.MasterVolume;
                Communication.InfoControl.IsEnglish = true;
                Communication.InfoControl.webAPIServives.Authenticate(User_Email.text, User_Name.text, User_Password.text, mode);
            }
            else
            {
                Login_Message_Panel_UI("Check Agrement toggle", true);
            }
        }
        else
        {
            Login_Message_Panel_UI("Incomplete email and password", true);
        }
    }

    /// <summary>
    /// The reward panel keeps its title three levels down (0/0/0) and its body at 0/1 under the
    /// first child.
    /// </summary>
    void DailyBonusReward_MessageUI(string title, string message)
    {
        HallOfFame_RewardPanel.SetActive(true);
        HallOfFame_RewardPanel.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = title;
        HallOfFame_RewardPanel.transform.GetChild(0).GetChild(1).GetComponent<Text>().text = message;
    }

    /// <summary>
    /// Same routing as Shop_Message_UI. While Driver_ProDriver_Panel is open, the text goes to the
    /// license panel under a fixed "Buy License" title and show is ignored. Otherwise it goes to
    /// Message_Panel. Loading_UI is always hidden, which many callers rely on to end their loading
    /// state.
    /// </summary>
    public void Login_Message_Panel_UI(string Message, bool show)
    {
        if (Driver_ProDriver_Panel.activeSelf)
        {
            GalsaBex_License_Panel.SetActive(true);
            GalsaBex_License_Panel.transform.GetChild(1).gameObject.SetActive(true);
            GalsaBex_License_Panel.transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text = "Buy License";
            GalsaBex_License_Panel.transform.GetChild(1).transform.GetChild(1).GetComponent<Text>().text = Message;
        }
        else
        {
            Message_Text.text = Message;
            Message_Panel.SetActive(show);
        }
        Loading_UI.SetActive(false);
    }

    /// <summary>
    /// Hides the community screen and its sub-panels, then shows one by code. "hof" opens the hall
    /// of fame and points the row containers at level 9 without sending a request. "back" shows the
    /// community panel and then returns to the selection screen.
    /// </summary>
    public void eSport_pannels(string name)
    {
        eSport_Comunity_Panel.SetActive(false);
        News_Panel.SetActive(false);
        Chase_Stock_Panel.SetActive(false);
        Player_Assets_Panel.SetActive(false);
        Yeild_Regulator_Panel.SetActive(false);
        HallOfFame_Panel.SetActive(false);
        switch (name)
        {
            case "news":
                News_Panel.SetActive(true);
                break;
            case "cs":
                Chase_Stock_Panel.SetActive(true);
                break;
            case "pa":
                Player_Assets_Panel.SetActive(true);
                break;
            case "yr":
                Yeild_Regulator_Panel.SetActive(true);
                break;
            case "hof":
                mmVideo_Mute(true);
                HallOfFame_Panel.SetActive(true);
                allContainer = allContainerLvl9;
                sessionContainer = sessionContainerLvl9;
                Debug.Log("Called from HOF");
                break;
            case "back":
                eSport_Comunity_Panel.SetActive(true);
                ChangeScreenUI("SS");
                break;
            default: break;
        }
    }

    /// <summary>
    /// Shows one profile tab and highlights its image; the others are cleared to transparent. 0
    /// shows statistics and balance, 1 assets and vouchers, 2 transactions from page 1, 3 settings
    /// with the language toggles synced, and 4 the name/email editor. Tabs 1 to 3 send data points.
    /// </summary>
    public void PlayerProfile_UI(int no)
    {
        Player_Panel.SetActive(false);
        Asset_Panel.SetActive(false);
        Financial_Panel.SetActive(false);
        Setting_Panel.SetActive(false);
        username_email_panel.SetActive(false);

        Player_IMG.color = new Color(0, 0, 0, 0);
        Asset_IMG.color = new Color(0, 0, 0, 0);
        Financial_IMG.color = new Color(0, 0, 0, 0);
        Setting_IMG.color = new Color(0, 0, 0, 0);
        switch (no)
        {
            case 0:
                Player_Panel.SetActive(true);
                Player_IMG.color = new Color(0.2f, 0.2f, 0.2f, 1);
                txtTotalEarning.text = Communication.InfoControl.FormatLargeNumber(Communication.InfoControl.ChaseCredits) + " cc";
                break;
            case 1:
                Asset_Panel.SetActive(true);
                Asset_IMG.color = new Color(0.2f, 0.2f, 0.2f, 1);
                LoadMyVouchers();
                // The team share line is shown only with a license and a share above 0; otherwise
                // it is blanked.
                if (Communication.InfoControl.Has_Race_Licence)
                {
                    raceLicenseObj.SetActive(true);
                    if (Communication.InfoControl.teamShare > 0)
                    {
                        teamShareText.text = "Team Shares : <size=20>" + Communication.InfoControl.teamShare + "</size>";
                    }
                    else
                    {
                        teamShareText.text = "";
                    }
                }
                else
                {
                    raceLicenseObj.SetActive(false);
                }
                GameTester_DP(68);
                break;
            case 2:
                Financial_Panel.SetActive(true);
                Financial_IMG.color = new Color(0.2f, 0.2f, 0.2f, 1);

                foreach (Transform child in transactionsPanel.transform)
                {
                    // The "more" child is kept so HandleTransactionsSuccess can move it below the
                    // new rows.
                    if (child.gameObject.activeSelf && child.name != "more")
                        Destroy(child.gameObject);
                }

                Loading_UI.SetActive(true);
                transactionPage = 1;
                Communication.InfoControl.webAPIServives.GetTransactions(transactionPage, HandleTransactionsSuccess, (string errorText) =>
                {
                    Debug.Log("Error: " + errorText);
                    if (Communication.InfoControl.sceneIndex == 0)
                        Loading_UI.SetActive(false);
                });
                GameTester_DP(66);
                break;
            case 3:
                Setting_Panel.SetActive(true);
                Setting_IMG.color = new Color(0.2f, 0.2f, 0.2f, 1);
                English_Toggle.isOn = Communication.InfoControl.IsEnglish;
                Danish_Toggle.isOn = !Communication.InfoControl.IsEnglish;
                GameTester_DP(67);
                break;
            case 4:
                updateNameEmailUI();
                username_email_panel.SetActive(true);
                break;
            default: break;
        }
    }

    /// <summary>
    /// Updates the email or the username on the server and changes the local copy only on a
    /// "success" reply. Input is trimmed, and usernames also lose inner spaces, so "  race car "
    /// becomes "racecar". An empty value or one equal to the current value returns without a
    /// request. The last child of the edit panel is the loading overlay.
    /// </summary>
    public void Button_UpdatePlayer_Name_Email(bool isEmail)
    {
        if (isEmail)
        {
            string newEmail = email_inputFeild.text.Trim();

            if (newEmail == Communication.InfoControl.UserEmail)
                return;

            if (newEmail == "")
                return;

            GameObject loading = username_email_panel.transform.GetChild(username_email_panel.transform.childCount - 1).gameObject;
            loading.SetActive(true);

            Communication.InfoControl.webAPIServives.UpdateEmailAddressCall(Communication.InfoControl.UserID, newEmail, (string res) =>
            {
                if (JSON.Parse(res)["status"].Value == "success")
                {
                    Communication.InfoControl.UserEmail = newEmail;
                    PPUserEmail_txt.text = newEmail;
                    Communication.InfoControl.Save();
                }

                email_inputFeild.text = "";
                loading.SetActive(false);
            }, (string res) => loading.SetActive(false));

        }
        else
        {
            string newUsername = username_inputFeild.text.Trim();
            newUsername = newUsername.Replace(" ", "");

            if (newUsername == Communication.InfoControl.UserName)
                return;

            if (newUsername == "")
                return;

            GameObject loading = username_email_panel.transform.GetChild(username_email_panel.transform.childCount - 1).gameObject;
            loading.SetActive(true);

            Communication.InfoControl.webAPIServives.UpdateUsernameCall(Communication.InfoControl.UserID, newUsername, (string res) =>
            {
                if (JSON.Parse(res)["status"].Value == "success")
                {
                    Communication.InfoControl.UserName = newUsername;
                    PPUserName_Txt.text = newUsername;
                    UserName_Txt.text = newUsername;
                    Communication.InfoControl.Save();
                }

                username_inputFeild.text = "";
                loading.SetActive(false);
            }, (string res) => loading.SetActive(false));
        }
    }

    /// <summary>
    /// Requests the page stored by the last successful load, which HandleTransactionsSuccess set to
    /// current_page + 1.
    /// </summary>
    public void BtnMoreTransactions()
    {
        Loading_UI.SetActive(true);

        Communication.InfoControl.webAPIServives.GetTransactions(transactionPage, HandleTransactionsSuccess, (string errorText) =>
        {
            Debug.Log("Error: " + errorText);
            Loading_UI.SetActive(false);
        });
    }

    /// <summary>
    /// Adds one row per transaction and moves the More button after them. It stores the server
    /// balance, saves it, and advances the page. Past the last page, no rows are added and the More
    /// button stays hidden. The USD line is always recomputed from the balance.
    /// </summary>
    public void HandleTransactionsSuccess(string result)
    {
        btnTransMore.SetActive(false);
        var parsed = JSON.Parse(result);
        if (parsed["status"].Value == "success")
        {
            int current_page = int.Parse(parsed["current_page"].Value);
            int total_pages = int.Parse(parsed["total_pages"].Value);

            if (current_page <= total_pages)
            {
                JSONNode data = parsed["transaction"];

                float tb = float.Parse(parsed["total_balance"].Value, System.Globalization.CultureInfo.InvariantCulture);

                foreach (JSONNode item in data["data"].Values)
                {
                    GameObject i = Instantiate(transItemObj, transactionsPanel.transform);
                    i.transform.GetChild(0).GetComponent<Text>().text = item["created_at"].Value;
                    i.transform.GetChild(1).GetComponent<Text>().text = item["description"].Value;
                    i.transform.GetChild(2).GetComponent<Text>().text = item["consume"].Value;
                    i.transform.GetChild(3).GetComponent<Text>().text = item["income"].Value;
                    i.SetActive(true);
                }

                // An index equal to childCount puts the button at the end, after the rows just
                // added.
                btnTransMore.transform.SetSiblingIndex(transactionsPanel.transform.childCount);
                transactionPage = current_page + 1;
                btnTransMore.SetActive(true);

                Communication.InfoControl.ChaseCredits = tb;
                totalBalance.text = Communication.InfoControl.FormatLargeNumber(tb) + " cc";
                Communication.InfoControl.Save();
            }
            else
            {
                Debug.Log("Not enough Transactions Yet!");
                Loading_UI.SetActive(false);
            }
        }
        else
        {
            Debug.Log("Something is wrong!");
        }

        if (Communication.InfoControl.sceneIndex == 0)
            Loading_UI.SetActive(false);

        // The balance is converted at 100,000 credits per dollar in float arithmetic: 250,000
        // credits show as 2.5 usd.
        float bal_usd = Communication.InfoControl.ChaseCredits / 100000;
        balanceUSD.text = Communication.InfoControl.FormatLargeNumber(bal_usd) + " usd";
    }

    /// <summary>
    /// Selects mission tab No, 0 to 7. It resets every tab button to the unselected look,
    /// highlights the chosen one, shows its description and, for tabs 0 to 3, its reward tiers. It
    /// switches the row containers and requests that level's table, where the level is No + 1.
    /// </summary>
    public void Missions_HallOfFame_Tab(int No)
    {
        Btn_Stop_InfoSpeech();
        Missions_Level_1.SetActive(false);
        Missions_Level_2.SetActive(false);
        Missions_Level_3.SetActive(false);
        Missions_Level_4.SetActive(false);
        Missions_Level_5.SetActive(false);
        Missions_Level_6.SetActive(false);
        Missions_Level_7.SetActive(false);
        Missions_Level_8.SetActive(false);

        for (int i = 0; i < missionsTabButton_List.Length; i++)
        {
            missionsTabButton_List[i].GetChild(0).gameObject.SetActive(false);
            missionsTabButton_List[i].GetChild(1).gameObject.SetActive(true);
            missionsTabButton_List[i].GetComponent<Image>().color = new Color(0.3f, 0.3f, 0.3f, 1f);
        }
        MissionNo_txt.text = "Mission " + (No + 1) + ": ";
        MissionDescription_txt.text = Missions_Level_Descriptions[No];
        missionsTabButton_List[No].GetChild(0).gameObject.SetActive(true);
        missionsTabButton_List[No].GetChild(1).gameObject.SetActive(false);
        missionsTabButton_List[No].GetComponent<Image>().color = new Color(0.6f, 0.6f, 0.6f, 1f);
        if (No <= 3)
        {
            hof_Mission_RewardInfo_Text.text = rewardInfos[No].info;
            hof_Mission_Diamond_Text.text = rewardInfos[No].diamond;
            hof_Mission_Platin_Text.text = rewardInfos[No].platin;
            hof_Mission_Gold_Text.text = rewardInfos[No].gold;
            hof_Mission_Silver_Text.text = rewardInfos[No].silver;
            hof_Mission_Bronze_Text.text = rewardInfos[No].bronze;
        }
        switch (No)
        {
            case 0:
                Missions_Level_1.SetActive(true);
                allContainer = allContainerLvl_1;
                sessionContainer = sessionContainerLvl_1;
                break;
            case 1:
                Missions_Level_2.SetActive(true);
                allContainer = allContainerLvl_2;
                sessionContainer = sessionContainerLvl_2;
                GameTester_DP(76);
                break;
            case 2:
                Missions_Level_3.SetActive(true);
                allContainer = allContainerLvl_3;
                sessionContainer = sessionContainerLvl_3;
                GameTester_DP(77);
                break;
            case 3:
                Missions_Level_4.SetActive(true);
                allContainer = allContainerLvl_4;
                sessionContainer = sessionContainerLvl_4;
                GameTester_DP(78);
                break;
            case 4:
                Missions_Level_5.SetActive(true);
                allContainer = allContainerLvl_5;
                sessionContainer = sessionContainerLvl_5;
                GameTester_DP(79);
                break;
            case 5:
                Missions_Level_6.SetActive(true);
                allContainer = allContainerLvl_6;
                sessionContainer = sessionContainerLvl_6;
                GameTester_DP(80);
                break;
            case 6:
                Missions_Level_7.SetActive(true);
                allContainer = allContainerLvl_7;
                sessionContainer = sessionContainerLvl_7;
                GameTester_DP(81);
                break;
            case 7:
                Missions_Level_8.SetActive(true);
                allContainer = allContainerLvl_8;
                sessionContainer = sessionContainerLvl_8;
                GameTester_DP(82);
                break;
            default: break;
        }

        HallOfFame_Level_No = No + 1;
        int level = HallOfFame_Level_No;
        // Copies the level and containers into locals for the callback, so a reply that arrives
        // after another tab was chosen still fills the tables of the tab that asked.
        GameObject session = sessionContainer, all = allContainer;
        Communication.InfoControl.webAPIServives.GetHallOfFame(level, response => HallOfFameSuccess(response, level, session, all), HallOfFameFail);
        Loading_UI.SetActive(true);
    }

    /// <summary>
    /// Closes the hall of fame and starts a level 1 run on lap 2 of 3 by loading build index 2
    /// after the one-second LoadScene delay.
    /// </summary>
    public void Btn_SetRecord_HOF()
    {
        HallOfFame_Panel.SetActive(false);

        SubLevelNo = 2;
        Communication.InfoControl.DS_Lap = 2;
        Communication.InfoControl.DS_LVL = 0;
        Communication.InfoControl.maxLaps = 3;
        StartCoroutine(LoadScene(2));
    }

    /// <summary>
    /// Maps stage tabs to levels: tab 0 is level 9, tab 1 is level 8, tab 2 is level 10, and tabs 3
    /// to 7 are levels 11 to 15. An unknown No leaves the previous level and containers in place
    /// and sends the request for them again.
    /// </summary>
    public void HallOfFame_Tab(int No)
    {
        Btn_Stop_InfoSpeech();
        Stage_8_Panel.SetActive(false);
        Stage_9_Panel.SetActive(false);
        Stage_10_Panel.SetActive(false);
        Stage_11_Panel.SetActive(false);
        Stage_12_Panel.SetActive(false);
        Stage_13_Panel.SetActive(false);
        Stage_14_Panel.SetActive(false);
        Stage_15_Panel.SetActive(false);

        Stage_8.sprite = Tab_Btn_Back;
        Stage_9.sprite = Tab_Btn_Back;
        Stage_10.sprite = Tab_Btn_Back;
        Stage_11.sprite = Tab_Btn_Back;
        Stage_12.sprite = Tab_Btn_Back;
        Stage_13.sprite = Tab_Btn_Back;
        Stage_14.sprite = Tab_Btn_Back;
        Stage_15.sprite = Tab_Btn_Back;

        switch (No)
        {
            case 0:
                Stage_9_Panel.SetActive(true);
                Stage_9.sprite = Tab_Btn_Front;
                HallOfFame_Level_No = 9;
                allContainer = allContainerLvl9;
                sessionContainer = sessionContainerLvl9;
                break;

            case 1:
                Stage_8_Panel.SetActive(true);
                Stage_8.sprite = Tab_Btn_Front;
                HallOfFame_Level_No = 8;
                allContainer = allContainerLvl8;
                sessionContainer = sessionContainerLvl8;
                GameTester_DP(74);
                break;

            case 2:
                Stage_10_Panel.SetActive(true);
                Stage_10.sprite = Tab_Btn_Front;
                HallOfFame_Level_No = 10;
                allContainer = allContainerLvl10;
                sessionContainer = sessionContainerLvl10;
                GameTester_DP(75);
                break;
            case 3:
                Stage_11_Panel.SetActive(true);
                Stage_11.sprite = Tab_Btn_Front;
                HallOfFame_Level_No = 11;
                allContainer = allContainerLvl_11;
                sessionContainer = sessionContainerLvl_11;
                break;

            case 4:
                Stage_12_Panel.SetActive(true);
                Stage_12.sprite = Tab_Btn_Front;
                HallOfFame_Level_No = 12;
                allContainer = allContainerLvl_12;
                sessionContainer = sessionContainerLvl_12;
                break;

            case 5:
                Stage_13_Panel.SetActive(true);
                Stage_13.sprite = Tab_Btn_Front;
                HallOfFame_Level_No = 13;
                allContainer = allContainerLvl_13;
                sessionContainer = sessionContainerLvl_13;
                break;

            case 6:
                Stage_14_Panel.SetActive(true);
                Stage_14.sprite = Tab_Btn_Front;
                HallOfFame_Level_No = 14;
                allContainer = allContainerLvl_14;
                sessionContainer = sessionContainerLvl_14;
                break;

            case 7:
                Stage_15_Panel.SetActive(true);
                Stage_15.sprite = Tab_Btn_Front;
                HallOfFame_Level_No = 15;
                allContainer = allContainerLvl_15;
                sessionContainer = sessionContainerLvl_15;
                break;
        }

        int level = HallOfFame_Level_No;
        GameObject session = sessionContainer, all = allContainer;
        Communication.InfoControl.webAPIServives.GetHallOfFame(level, response => HallOfFameSuccess(response, level, session, all), HallOfFameFail);
        Loading_UI.SetActive(true);
    }

    /// <summary>
    /// Hides every top-level panel, stops the tutorial video and hides the loading overlay. It
    /// syncs the login/logout buttons to the token, then shows the screen for name. Cases that need
    /// sign-in show a message and usually fall back to "SS". The "SS" path is the one that unmutes
    /// the background video.
    /// </summary>
    public void ChangeScreenUI(string name)
    {
        mmVideo_Mute(true);
        Selection_Panel.SetActive(false);
        Driving_School_Panel.SetActive(false);
        eSport_Fan_Panel.SetActive(false);
        Driver_ProDriver_Panel.SetActive(false);
        GalsaBex_License_Panel.SetActive(false);
        GalsaBex_License_Panel_GD.SetActive(false);
        Team_Manager_Panel.SetActive(false);
        Team_Coach_Panel.SetActive(false);
        eSport_Comunity_Panel.SetActive(false);
        gametesterLogin_Panel.SetActive(false);
        quitPanel.SetActive(false);
        Viewer_Panel.SetActive(false);
        DS_Sublevel_Panel.SetActive(false);
        Activate_DS_Tutorial(false);

        LogIn_Panel.SetActive(false);
        Loading_UI.SetActive(false);

        Color_Selection_Panel.SetActive(false);
        Team_Selection_Panel.SetActive(false);

        if (Communication.InfoControl.UserToken == "")
        {
            LogIn_Button.SetActive(true);
            Logout__Button.SetActive(false);
        }
        else
        {
            LogIn_Button.SetActive(false);
            Logout__Button.SetActive(true);
        }

        switch (name)
        {
            case "GT":
                gametesterLogin_Panel.SetActive(true);
                break;

            case "SS":
                Btn_Stop_InfoSpeech();
                mmVideo_Mute(false);
                Selection_Panel.SetActive(true);
                break;

            case "LP":
                LogIn_Panel.SetActive(true);
                LoginMenu_Tabs(1);
                break;

            case "DS":
                Driving_School_Panel.SetActive(true);

                //Drive dabase checkup for Lvl Lock
                if (Communication.InfoControl.IsSignedIn)
                {
                    // The overlay turned off above is shown again while the lock check runs.
                    // DSLvlCheckSuccess hides it in the menu scene.
                    Communication.InfoControl.webAPIServives.GetDSLvlLock(DSLvlCheckSuccess, null);
                    Loading_UI.SetActive(true);
                }
                Check_DS_Txt_Color();
                break;

            case "SF":
                if (Communication.InfoControl.IsSignedIn)
                {
                    mmVideo_Mute(true);
                    eSport_Fan_Panel.SetActive(true);
                    LoadTeams();
                }
                else
                {
                    Login_Message_Panel_UI("Please Login First", true);
                    ChangeScreenUI("SS");
                }
                break;

            case "SE":
                if (Communication.InfoControl.IsSignedIn)
                {
                    // Spectator flags set before this call are carried into the scene loaded here.
                    Communication.InfoControl.sectorNumber = 0;
                    Communication.InfoControl.DS_LVL = 8;
                    LoadingScreenManager.LoadScene(16);
                }
                else
                {
                    Login_Message_Panel_UI("Plaese Login before starting Multiplayer Game.", true);
                    mmVideo_Mute(false);
                    ChangeScreenUI("SS");
                }
                break;

            case "GPE":
                if (Communication.InfoControl.IsSignedIn)
                {
                    if (Communication.InfoControl.Has_Race_Licence)
                    {
                        Communication.InfoControl.DS_LVL = 22;
                        Communication.InfoControl.GPE_SUB_LVL = 1;
                        LoadingScreenManager.LoadScene(22);
                    }
                    else
                    {
                        // Without a license, the license panel opens instead of the event.
                        GalsaBex_License_Panel.SetActive(true);
                    }
                }
                else
                {
                    Login_Message_Panel_UI("Plaese Login before starting Events.", true);
                    mmVideo_Mute(false);
                    ChangeScreenUI("SS");
                }
                break;

            case "GalsaBex":
                if (Communication.InfoControl.IsSignedIn)
                {
                    Race_License_IMG.SetActive(false);

                    Loading_UI.SetActive(true);
                    // Checks the license with the server while opening the driver panel. Because
                    // that panel is now active, the Login_Message_Panel_UI calls in the reply go
                    // to the license panel.
                    Communication.InfoControl.webAPIServives.CheckLicense(Race_License_CheckResponse, Race_LoadInfoFail);

                    Driver_ProDriver_Panel.SetActive(true);
                    Debug.Log("GalsaBex Button Pressed");
                }
                else
                {
                    mmVideo_Mute(false);
                    Selection_Panel.SetActive(true);
                    Login_Message_Panel_UI("Plaese Login before starting Multiplayer.", true);
                }
                break;
            case "TM":
                Team_Manager_Panel.SetActive(true);
                break;

            case "TC":
                Team_Coach_Panel.SetActive(true);
                break;

            case "SC":
                eSport_Comunity_Panel.SetActive(true);
                break;

            case "TR":
                if (Communication.InfoControl.IsSignedIn)
                {
                    if (Communication.InfoControl.Has_Race_Licence)
                    {
                        Communication.InfoControl.bootCampPurchasePoint = 0;
                        LoadingScreenManager.LoadScene(18);
                    }
                    else
                    {
                        GalsaBex_License_Panel.SetActive(true);
                    }
                }
                else
                {
                    Login_Message_Panel_UI("Plaese Login before starting Multiplayer Game.", true);
                    mmVideo_Mute(false);
                    Selection_Panel.SetActive(true);
                }
                break;

            case "quit":
                quitPanel.SetActive(true);
                break;

            case "view":
                GameObject viewer = Viewer_Panel.transform.GetChild(0).gameObject;
                if (Communication.InfoControl.IsSignedIn)
                {
                    viewer.SetActive(false);
                }
                else
                {
                    // A listener is added every time this screen opens for a signed-out player.
                    viewer.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
                    {
                        Btn_Stop_InfoSpeech();
                        ChangeScreenUI("LP");
                    });
                    viewer.SetActive(true);
                }
                Viewer_Panel.SetActive(true);
                break;

            default: break;
        }
    }

    
    /// <summary>
    /// Maps colour numbers 0 to 5 to a car colour (3 is orange) and stores both, then opens team
    /// selection. Numbers outside 0 to 5 keep the previous colour but still store Color_No.
    /// </summary>
    public void OnlineTeamColor(int colorNo)
    {
        Communication.InfoControl.Color_No = colorNo;

        switch (colorNo)
        {
            case 0:
                Communication.InfoControl.My_Color = Color.blue;
                break;

            case 1:
                Communication.InfoControl.My_Color = Color.green;
                break;

            case 2:
                Communication.InfoControl.My_Color = Color.gray;
                break;

            case 3:
                Communication.InfoControl.My_Color = new Color(1f, 0.4f, 0);
                break;

            case 4:
                Communication.InfoControl.My_Color = Color.red;
                break;

            case 5:
                Communication.InfoControl.My_Color = Color.white;
                break;
        }
        Color_Selection_Panel.SetActive(false);
        ShowTeamSelectionPanel();
    }

    /// <summary>
    /// Writes the colour and team numbers into the local Photon player's custom properties. Keys
    /// that already exist are overwritten instead of added, and SetCustomProperties shares the
    /// table with the other players in the room.
    /// </summary>
    void SetPhotonParameters()
    {
        ExitGames.Client.Photon.Hashtable hash = PhotonNetwork.LocalPlayer.CustomProperties;

        if (hash.ContainsKey("color"))
        {
            hash["color"] = Communication.InfoControl.Color_No;
        }
        else
        {
            hash.Add("color", Communication.InfoControl.Color_No);
        }
        if (hash.ContainsKey("team"))
        {
            hash["team"] = Communication.InfoControl.Team_No;
        }
        else
        {
            hash.Add("team", Communication.InfoControl.Team_No);
        }

        PhotonNetwork.LocalPlayer.SetCustomProperties(hash);
    }

    /// <summary>
    /// Stores the team, publishes colour and team through Photon, then loads build index 12.
    /// </summary>
    public void Btn_Team_Selection(int TeamNo)
    {
        Communication.InfoControl.Team_No = TeamNo;
        Team_Selection_Panel.SetActive(false);
        SetPhotonParameters();
        LoadingScreenManager.LoadScene(12);
    }

    /// <summary>
    /// Maps heat codes to level numbers 9 to 14 and stores the code in Heat_Name, then opens the
    /// colour panel. An unknown code keeps the previous DS_LVL.
    /// </summary>
    public void GalsaBex_Btn(string Name)
    {
        Btn_Stop_InfoSpeech();
        switch (Name)
        {
            case "OQ":
                Communication.InfoControl.DS_LVL = 9;
                break;
            case "NC":
                Communication.InfoControl.DS_LVL = 10;
                break;
            case "EB":
                Communication.InfoControl.DS_LVL = 11;
                break;
            case "HRC":
                Communication.InfoControl.DS_LVL = 12;
                break;
            case "EC":
                Communication.InfoControl.DS_LVL = 13;
                break;
            case "WC":
                Communication.InfoControl.DS_LVL = 14;
                break;
        }

        Color_Selection_Panel.SetActive(true);
        Communication.InfoControl.Heat_Name = Name;
    }

    /// <summary>
    /// Maps colour numbers 0 to 11 to a car colour, several of them sharing the same colour, and
    /// closes both selection panels. Only the "OQ" heat loads a scene from here.
    /// </summary>
    public void SelectedColor_Btn(int ColorNo)
    {
        Communication.InfoControl.Color_No = ColorNo;

        switch (ColorNo)
        {
            case 0:
                Communication.InfoControl.My_Color = Color.blue;
                break;
            case 1:
                Communication.InfoControl.My_Color = Color.green;
                break;
            case 2:
                Communication.InfoControl.My_Color = Color.grey;
                break;
            case 3:
                Communication.InfoControl.My_Color = new Color(1f, 0.5f, 0);
                break;
            case 4:
                Communication.InfoControl.My_Color = Color.red;
                break;
            case 5:
                Communication.InfoControl.My_Color = Color.white;
                break;
            case 6:
                Communication.InfoControl.My_Color = Color.red;
                break;
            case 7:
                Communication.InfoControl.My_Color = Color.black;
                break;
            case 8:
                Communication.InfoControl.My_Color = Color.white;
                break;
            case 9:
                Communication.InfoControl.My_Color = Color.blue;
                break;
            case 10:
                Communication.InfoControl.My_Color = new Color(1f, 0.5f, 0);
                break;
            case 11:
                Communication.InfoControl.My_Color = Color.blue;
                break;
        }
        Color_Selection_Panel.SetActive(false);
        Team_Selection_Panel.SetActive(false);
        switch (Communication.InfoControl.Heat_Name)
        {
            case "OQ":
                LoadingScreenManager.LoadScene(12);
                break;
        }
    }

    /// <summary>
    /// Rebuilds the team list from the sponsor teams, removing only active children. Teams appear
    /// only for levels 9, 10, 12 and 14, and only when they have a car map and team_grandPrix is 1.
    /// Each button captures its own team id.
    /// </summary>
    void ShowTeamSelectionPanel()
    {
        Team_Selection_Panel.SetActive(true);
        foreach (Transform child in Team_Selection_Panel.transform.GetChild(1).GetChild(0))
        {
            if (child.gameObject.activeSelf)
                Destroy(child.gameObject);
        }

        foreach (Team team in Communication.InfoControl.teamSponsors.teams)
        {
            if (Communication.InfoControl.DS_LVL == 9 || Communication.InfoControl.DS_LVL == 10 || Communication.InfoControl.DS_LVL == 12 || Communication.InfoControl.DS_LVL == 14)
            {
                if (team.carMap != null && team.team_grandPrix == 1)
                {
                    GameObject teamImg = Instantiate(SingleTeam, Team_Selection_Panel.transform.GetChild(1).GetChild(0));
                    teamImg.GetComponent<Image>().sprite = Sprite.Create(team.logo, new Rect(0, 0, team.logo.width, team.logo.height), new Vector2(0, 0));
                    teamImg.SetActive(true);
                    int teamID = team.id;
                    teamImg.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        Btn_Team_Selection(teamID);
                    });
                }
            }
        }
    }

    /// <summary>
    /// An errorMessage clears the license, but the RaceLicence field is read afterwards in every
    /// case. "True" sets the license. Any other value parses LicensePrice with the current culture
    /// and shows the price needed.
    /// </summary>
    private void Race_License_CheckResponse(string response)
    {
        var parsed = JSON.Parse(response);
        try
        {
            if (parsed["errorMessage"].Value != "")
            {
                Race_License_IMG.SetActive(false);
                Communication.InfoControl.Has_Race_Licence = false;
            }
        }
        catch (Exception error)
        {
            Debug.Log(error);
        }
        if (parsed["RaceLicence"].Value == "True")
        {
            Race_License_IMG.SetActive(true);
            Communication.InfoControl.Has_Race_Licence = true;
        }
        else
        {
            Communication.InfoControl.Race_Licence_Price = float.Parse(parsed["LicensePrice"].Value);
            Login_Message_Panel_UI("To get your AlmeTor license you must accumulate winnings of " + Communication.InfoControl.Race_Licence_Price + " ChaseCredits.", true);
        }
        Loading_UI.SetActive(false);
    }

    /// <summary>
    /// A failed check is treated as having no license, so the license image is hidden and
    /// Has_Race_Licence is cleared.
    /// </summary>
    private void Race_LoadInfoFail(string msg)
    {
        Race_License_IMG.SetActive(false);
        Communication.InfoControl.Has_Race_Licence = false;
        if (Communication.InfoControl.sceneIndex == 0)
            Loading_UI.SetActive(false);
    }

    /// <summary>
    /// Colours each level label by its lock: Color_2 for unlocked (1) and Color_1 for locked. Level
    /// 1 always uses Color_2.
    /// </summary>
    private void Check_DS_Txt_Color()
    {
        Level_1_Txt.color = Color_2;

        if (Communication.InfoControl.DS_L2_Lock == 1)
        {
            Level_2_Txt.color = Color_2;
        }
        else
        {
            Level_2_Txt.color = Color_1;
        }

        if (Communication.InfoControl.DS_L3_Lock == 1)
        {
            Level_3_Txt.color = Color_2;
        }
        else
        {
            Level_3_Txt.color = Color_1;
        }

        if (Communication.InfoControl.DS_L4_Lock == 1)
        {
            Level_4_Txt.color = Color_2;
        }
        else
        {
            Level_4_Txt.color = Color_1;
        }

        if (Communication.InfoControl.DS_L5_Lock == 1)
        {
            Level_5_Txt.color = Color_2;
        }
        else
        {
            Level_5_Txt.color = Color_1;
        }

        if (Communication.InfoControl.DS_L6_Lock == 1)
        {
            Level_6_Txt.color = Color_2;
        }
        else
        {
            Level_6_Txt.color = Color_1;
        }

        if (Communication.InfoControl.DS_L7_Lock == 1)
        {
            Level_7_Txt.color = Color_2;
        }
        else
        {
            Level_7_Txt.color = Color_1;
        }

        if (Communication.InfoControl.DS_L8_Lock == 1)
        {
            Level_8_Txt.color = Color_2;
        }
        else
        {
            Level_8_Txt.color = Color_1;
        }
    }

    /// <summary>
    /// Shows or hides the tutorial controls and starts or stops the video. The target texture is
    /// cleared to black first, so the last frame of the previous clip does not show while the new
    /// one loads.
    /// </summary>
    void Activate_DS_Tutorial(bool isActive, int subLevel = 0)
    {
        DS_Sublevel_Skip_Button.SetActive(isActive);
        DS_Sublevel_Back_Button.SetActive(isActive);
        DS_Sublevel_Video.SetActive(isActive);

        if (isActive)
        {
            RenderTexture.active = DS_SubLvl_Video_Player.targetTexture;
            GL.Clear(true, true, Color.black);
            RenderTexture.active = null;

            DS_SubMenu_Video(subLevel);
            DS_SubLvl_Video_Player.Play();
        }
        else
        {
            DS_SubLvl_Video_Player.Stop();
        }
    }

    /// <summary>
    /// Sets up a driving-school level from its button number. It checks the lock and sign-in, sets
    /// the lap, level and lap-limit values, sets SubLevelNo and plays the tutorial. Level 1 needs
    /// neither unlock nor sign-in, and 15 loads scene 15 directly. An early return for a signed-out
    /// player skips the Btn_Stop_InfoSpeech at the end.
    /// </summary>
    public void DS_Level_Btn(int Level)
    {
        switch (Level)
        {
            case 15:
                Driving_School_Panel.SetActive(false);
                SubLevelNo = 2;
                Communication.InfoControl.DS_Lap = 1;
                Communication.InfoControl.DS_LVL = 0;
                Communication.InfoControl.maxLaps = 3;
                LoadLevelByID(15);
                break;

            case 1:
                Debug.Log("DS_L1_Lock : " + Communication.InfoControl.DS_L1_Lock);

                Driving_School_Panel.SetActive(false);
                SubLevelNo = 2;

                Activate_DS_Tutorial(true, 1);

                Communication.InfoControl.DS_Lap = 1;
                Communication.InfoControl.DS_LVL = 0;
                Communication.InfoControl.maxLaps = 3;
                break;

            case 2:
                Debug.Log("DS_L2_Lock : " + Communication.InfoControl.DS_L2_Lock);
                if (Communication.InfoControl.DS_L2_Lock == 1)
                {
                    if (!Communication.InfoControl.IsSignedIn)
                    {
                        Login_Message_Panel_UI("Please LogIn before going to Level 2", true);
                        return;
                    }
                    else
                    {
                        Driving_School_Panel.SetActive(false);
                        SubLevelNo = 3;

                        Activate_DS_Tutorial(true, 2);

                        DS_StartButton();

                        Communication.InfoControl.DS_Lap = 2;
                        Communication.InfoControl.DS_LVL = 1;
                        Communication.InfoControl.maxLaps = 2;
                    }
                }
                else
                {
                    Login_Message_Panel_UI("Drive Fast is Locked at the moment", true);
                }
                break;

            case 3:
                Debug.Log("DS_L3_Lock : " + Communication.InfoControl.DS_L3_Lock);
                if (Communication.InfoControl.DS_L3_Lock == 1)
                {
                    if (!Communication.InfoControl.IsSignedIn)
                    {
                        Login_Message_Panel_UI("Please LogIn before going to Level 3", true);
                        return;
                    }
                    else
                    {
                        Driving_School_Panel.SetActive(false);
                        SubLevelNo = 4;

                        Activate_DS_Tutorial(true, 3);

                        DS_StartButton();

                        Communication.InfoControl.DS_Lap = 1;
                        Communication.InfoControl.DS_LVL = 2;
                        Communication.InfoControl.maxLaps = 3;
                    }
                }
                else
                {
                    Login_Message_Panel_UI("Win The Race is Locked at the moment", true);
                }
                break;

            case 4:
                Debug.Log("DS_L4_Lock : " + Communication.InfoControl.DS_L4_Lock);
                if (Communication.InfoControl.DS_L4_Lock == 1)
                {
                    if (!Communication.InfoControl.IsSignedIn)
                    {
                        Login_Message_Panel_UI("Please LogIn before going to Level 4", true);
                        return;
                    }
                    else
                    {
                        Driving_School_Panel.SetActive(false);
                        SubLevelNo = 5;

                        Activate_DS_Tutorial(true, 4);

                        DS_StartButton();

                        Communication.InfoControl.DS_Lap = 1;
                        Communication.InfoControl.DS_LVL = 3;
                        Communication.InfoControl.maxLaps = 3;
                    }
                }
                else
                {
                    Login_Message_Panel_UI("Drive Far is Locked at the moment", true);
                }
                break;

            case 5:
                Debug.Log("DS_L5_Lock : " + Communication.InfoControl.DS_L5_Lock);
                if (Communication.InfoControl.DS_L5_Lock == 1)
                {
                    if (!Communication.InfoControl.IsSignedIn)
                    {
                        Login_Message_Panel_UI("Please LogIn before going to Level 5", true);
                        return;
                    }
                    else
                    {
                        Driving_School_Panel.SetActive(false);
                        SubLevelNo = 6;

                        Activate_DS_Tutorial(true, 5);

                        DS_StartButton();

                        Communication.InfoControl.DS_Lap = 1;
                        Communication.InfoControl.DS_LVL = 4;
                        Communication.InfoControl.maxLaps = 3;
                        Communication.InfoControl.HumanPlayerCarColor = new Color(1, 0, 0, .5f);
                    }
                }
                else
                {
                    Login_Message_Panel_UI("Pit Stop is Locked at the moment", true);
                }
                break;

            case 6:
                Debug.Log("DS_L6_Lock : " + Communication.InfoControl.DS_L6_Lock);
                if (Communication.InfoControl.DS_L6_Lock == 1)
                {
                    if (!Communication.InfoControl.IsSignedIn)
                    {
                        Login_Message_Panel_UI("Please LogIn before going to Level 6", true);
                        return;
                    }
                    else
                    {
                        Communication.InfoControl.DS_Lap = 1;
                        Communication.InfoControl.DS_LVL = 5;
                        Communication.InfoControl.maxLaps = 3;

                        Driving_School_Panel.SetActive(false);
                        SubLevelNo = 7;

                        Activate_DS_Tutorial(true, 6);

                        Communication.InfoControl.HumanPlayerCarColor = new Color(1, 0, 0, .5f);
                    }
                }
                else
                {
                    Login_Message_Panel_UI("Strat Parts is Locked at the moment", true);
                }
                break;

            case 7:
                Debug.Log("DS_L7_Lock : " + Communication.InfoControl.DS_L7_Lock);
                if (Communication.InfoControl.DS_L7_Lock == 1)
                {
                    if (!Communication.InfoControl.IsSignedIn)
                    {
                        Login_Message_Panel_UI("Please LogIn before going to Level 7", true);
                        return;
                    }
                    else
                    {
                        Communication.InfoControl.DS_Lap = 0;
                        Communication.InfoControl.DS_LVL = 6;
                        Communication.InfoControl.maxLaps = 4;

                        Driving_School_Panel.SetActive(false);
                        SubLevelNo = 8;

                        Activate_DS_Tutorial(true, 7);

                        Communication.InfoControl.HumanPlayerCarColor = new Color(1, 0, 0, .5f);
                    }
                }
                else
                {
                    Login_Message_Panel_UI("Time Trial is Locked at the moment", true);
                }
                break;

            case 8:
                Debug.Log("DS_L8_Lock : " + Communication.InfoControl.DS_L8_Lock);
                if (Communication.InfoControl.DS_L8_Lock == 1)
                {
                    if (!Communication.InfoControl.IsSignedIn)
                    {
                        Login_Message_Panel_UI("Please LogIn before going to Level 8", true);
                        return;
                    }
                    else
                    {
                        Communication.InfoControl.DS_Lap = 0;
                        Communication.InfoControl.DS_LVL = 7;
                        Communication.InfoControl.DS_SUB_LVL = 1;
                        Communication.InfoControl.maxLaps = 6;

                        Driving_School_Panel.SetActive(false);
                        SubLevelNo = 8;

                        Activate_DS_Tutorial(true, 8);

                        Communication.InfoControl.HumanPlayerCarColor = new Color(1, 0, 0, .5f);
                    }
                }
                else
                {
                    Login_Message_Panel_UI("Grand Prix is Locked at the moment", true);
                }
                break;
        }
        Btn_Stop_InfoSpeech();
    }

    public void DS_StartButton()
    {
        Driving_School_Panel.SetActive(false);
    }

    /// <summary>
    /// 0 and 2 both load the level scene from SubLevelNo: 7 loads scene 7, 8 and 9 load scene 9,
    /// and any other value loads the scene with that number, so level 3 (SubLevelNo 4) loads scene
    /// 4. 1 hides the panel and replays the tutorial.
    /// </summary>
    public void DS_SubLevel_Button(int no)
    {
        switch (no)
        {
            case 0:
                if (SubLevelNo == 7)
                {
                    LoadLevelByID(7);
                }
                else if (SubLevelNo == 8)
                {
                    LoadLevelByID(9);
                }
                else if (SubLevelNo == 9)
                {
                    LoadLevelByID(9);
                }
                else
                {
                    LoadLevelByID(SubLevelNo);
                }
                break;

            case 1:
                DS_Sublevel_Panel.SetActive(false);
                DS_SubLvl_Video_Player.Play();
                break;

            case 2:
                if (SubLevelNo == 7)
                {
                    LoadLevelByID(7);
                }
                else if (SubLevelNo == 8)
                {
                    LoadLevelByID(9);
                }
                else if (SubLevelNo == 9)
                {
                    LoadLevelByID(9);
                }
                else
                {
                    LoadLevelByID(SubLevelNo);
                }
                break;

            default: break;
        }
    }

    /// <summary>
    /// Flags that the garage was entered from the menu and loads build index 14 after the usual
    /// delay. Signed-out players get a message instead.
    /// </summary>
    public void Garage_Btn()
    {
        if (Communication.InfoControl.IsSignedIn)
        {
            Communication.InfoControl.MainMenu_Garage = true;
            LoadLevelByID(14);
        }
        else
        {
            Login_Message_Panel_UI("Please LogIn before going to Garage.", true);
        }
    }

    #endregion

    public void LoadLevelByID(int levelno)
    {
        StartCoroutine(LoadScene(levelno));
    }

    /// <summary>
    /// Waits one second of game time before handing over to LoadingScreenManager. It depends on
    /// Time.timeScale being above 0, which Start ensures.
    /// </summary>
    IEnumerator LoadScene(int sceneID)
    {
        yield return new WaitForSeconds(1f);
        LoadingScreenManager.LoadScene(sceneID);
    }
}
