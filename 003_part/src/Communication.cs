/*
 * Holds the one session object that lasts across scenes and that every scene reaches through the
 * static InfoControl. Awake keeps the first instance and destroys later copies. It then gathers
 * the helper components under itself with Keep, reads the saved record with Load, and starts
 * following scene loads. Save turns a chosen subset of fields into a CR_Data record, stored as
 * JSON under one PlayerPrefs key. Owned paid strat parts live in a static dictionary, and Save and
 * Load turn it into nine named counts and back. Reset clears the account and progress and then
 * saves at once, so the sign-out lasts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

/// <summary>
/// The session every scene reaches through InfoControl: account, progress, settings and the
/// helpers the scenes share. One instance lives for the whole run; Save keeps its lasting part in
/// PlayerPrefs as a CR_Data record, which Awake reads back.
/// </summary>
public class Communication : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; a copy that wakes later finds it set and destroys itself.
    /// </summary>
    public static Communication InfoControl;
    /// <summary>
    /// A missing key means a count of zero. Because the dictionary is static, a duplicate instance
    /// that destroys itself leaves it untouched; only Load and Reset clear it.
    /// </summary>
    public static Dictionary<StratPiece_Paid, int> MyStratpartsPaid = new Dictionary<StratPiece_Paid, int>();

    /// <summary>
    /// Game states sent to the server as numbers; 3 is the state after the time trial.
    /// </summary>
    public enum GameStatus
    {
        GameInProgress = 2,
        GameCompleted = 4
    }

    public class API_Params
    {
    }

    /// <summary>
    /// Save writes and Load reads under this key; if it changes, Load finds nothing and existing
    /// players start again from the field defaults.
    /// </summary>
    private const string RecordKey = "CR_Data";

    [Header("Account")]
    public string UserID = "";
    public string UserName = "";
    public string UserEmail = "";
    public string UserPass = "";
    public string UserToken = "";
    /// <summary>
    /// Not in the record; Load sets it to true whenever the saved token is non-empty.
    /// </summary>
    public bool IsSignedIn;
    public bool IsAgreed;
    /// <summary>
    /// Not saved, so every run starts from this default; in this class it is read only by
    /// User_Analytics.
    /// </summary>
    public string CountryCode = "DK";
    public int SignUp_Year;
    public int SignUp_DayOfYear;
    public Sprite playerAvatar;
    public int Games_Played;
    public int Games_Won;
    public int teamShare;
    public int bootCampPurchasePoint;
    public bool IsLatestVersion;
    public bool Version_RemindLater;
    public bool isInternet;
    public bool isTesting;
    /// <summary>
    /// Build index of the last scene loaded in Single mode; ServicesHandler treats 0 as the scene
    /// where sign-in results reload the scene or reach MainMenu_Controller.
    /// </summary>
    public int sceneIndex;
    public string UI_Screen_Name = "SS";
    public int eventID;
    public string Heat_Name = "";
    public int GoalId;
    public bool IsSpectatorAllowed;

    public string buildVersion
    {
        get { return "1.0.0"; }
    }

    [Header("Levels")]
    public int DS_LVL;
    public int DS_Lap = 1;
    public int DS_SUB_LVL = 1;
    public int maxLaps = 3;
    public int ShowDSLVL;
    /// <summary>
    /// Reset restores these defaults: 1 for the first lock and 0 for the others.
    /// </summary>
    public int DS_L1_Lock = 1;
    public int DS_L2_Lock;
    public int DS_L3_Lock;
    public int DS_L4_Lock;
    public int DS_L5_Lock;
    public int DS_L6_Lock;
    public int DS_L7_Lock;
    public int DS_L8_Lock;
    public int GPE_SUB_LVL = 1;
    public int GPE_TournamentID;
    public int GPE_RoomID;
    public int GPE_formateID;
    public int GPE_lastHeatPos;
    /// <summary>
    /// Save stores copies of these two lists, so editing them after a Save leaves the stored record
    /// unchanged.
    /// </summary>
    public List<int> GPE_tID = new List<int>();
    public List<int> GPE_subLvl = new List<int>();
    public int GPE_1st_Prize;
    public int GPE_2nd_Prize;
    public int GPE_3rd_Prize;
    public bool canJoinNext_GP_Level;
    public string Win_Date_Time = "";
    public int PlayerTimeTrialPosition;
    public int trackID;
    public int sectorNumber;

    [Header("Currency")]
    public float ChaseCredits;
    public float Race_Licence_Price;
    public bool Has_Race_Licence;
    public List<string> CouponCodes = new List<string>();
    public bool reward_gpTicket;

    [Header("Race")]
    public Color HumanPlayerCarColor = new Color(1f, 0, 0, 0.5f);
    public Color My_Color = Color.blue;
    public int Color_No;
    public int Team_No;
    public string[] aiNames = { "Viktor", "Astrid", "Magnus", "Freja", "Oskar", "Ingrid" };
    public Material lanePiece_material;
    /// <summary>
    /// NonSerialized keeps Unity from serializing this texture with the object, and Save does not
    /// store it either.
    /// </summary>
    [NonSerialized] public Texture2D OpenX_Ad;

    [Header("Settings")]
    public bool IsEnglish = true;
    public float MasterVolume = 0.5f;
    public int qualityLevel;
    public Font mainFont;
    public bool IsNotificationOn = true;
    public bool AreTipsActive = true;
    public bool DeactiveTipsForToday;
    public bool MainMenu_Setting;
    public bool MainMenu_Garage;
    public bool isPreloadAdShown;

    [Header("Helpers")]
    public GameStats gameStats = new GameStats();
    public GameSequenceRecorder gameSequence = new GameSequenceRecorder();
    public GameTester_Datapoints gameTesterDP;
    public InfoSpeeches infoSP;
    public Purchaser purchaserSrc;
    public AppsFlyer_EventRecorder AFEvents;
    public Videos_DS_Tutorial videos_DS_Tutorial;
    public Videos_DrivingSchool videos_DrivingSchool;
    public Videos_MainMenu videos_MainMenu;
    public TeamSponsors teamSponsors;
    public ServicesHandler webAPIServives;

    /// <summary>
    /// The winner of a Grand-Prix heat has this long after the race to join the next round.
    /// </summary>
    private static readonly TimeSpan NextRoundWindow = TimeSpan.FromMinutes(3);

    void Awake()
    {
        // A later scene may bring its own Communication; that newcomer is destroyed and the first
        // one, with its loaded state, stays. The return also stops the newcomer from subscribing
        // to sceneLoaded.
        if (InfoControl != null && InfoControl != this)
        {
            Destroy(gameObject);
            return;
        }
        InfoControl = this;
        DontDestroyOnLoad(gameObject);

        // Keep runs before Load and before the sceneLoaded subscription, so every helper field is
        // non-null from here on; OnSceneLoaded relies on this for gameTesterDP.
        webAPIServives = Keep(webAPIServives);
        gameTesterDP = Keep(gameTesterDP);
        // Adds an AudioSource only when InfoSpeeches is about to be created here and this object
        // has none, so the InfoSpeeches added on the next line always sits next to one.
        if (infoSP == null && GetComponent<AudioSource>() == null)
        {
            gameObject.AddComponent<AudioSource>();
        }
        infoSP = Keep(infoSP);
        purchaserSrc = Keep(purchaserSrc);
        AFEvents = Keep(AFEvents);
        videos_DS_Tutorial = Keep(videos_DS_Tutorial);
        videos_DrivingSchool = Keep(videos_DrivingSchool);
        videos_MainMenu = Keep(videos_MainMenu);
        teamSponsors = Keep(teamSponsors);

        // Must come before SetQualityLevel, because qualityLevel is only restored from the record
        // here.
        Load();
        // Checked once per run; nothing in this class updates it later.
        isInternet = Application.internetReachability != NetworkReachability.NotReachable;
        QualitySettings.SetQualityLevel(qualityLevel);
        sceneIndex = SceneManager.GetActiveScene().buildIndex;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        if (InfoControl == this)
        {
            // Only the surviving instance subscribed, so only it unsubscribes; a destroyed
            // duplicate leaves the survivor's handler in place.
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    /// <summary>
    /// A helper wired to another object is moved under this one so it lasts as long as the
    /// session; a missing one is added here.
    /// </summary>
    T Keep<T>(T part) where T : Component
    {
        // A missing helper is added to this object, so the result is never null.
        if (part == null)
        {
            return gameObject.AddComponent<T>();
        }
        if (part.gameObject != gameObject)
        {
            // Moves the helper's whole object, with any other components on it, under this
            // persistent object, so it survives scene loads with it.
            part.transform.SetParent(transform);
        }
        return part;
    }

    /// <summary>
    /// Overlay scenes loaded on top (shop, podium) keep the index of the scene under them.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Additive loads leave sceneIndex pointing at the scene underneath.
        if (mode == LoadSceneMode.Single)
        {
            sceneIndex = scene.buildIndex;
        }
        // FindObjectOfType searches all loaded scenes, so a Canvas in any open scene is enough to
        // trigger SceneSwitch.
        if (gameTesterDP.GTPrefab != null && FindObjectOfType<Canvas>() != null)
        {
            gameTesterDP.SceneSwitch();
        }
    }

    public void Save()
    {
        // Only the fields copied below survive a restart; for example Games_Played, DS_LVL and
        // GPE_TournamentID go back to their defaults on the next run.
        CR_Data data = new CR_Data();

        data.DS_L1_Lock_SR = DS_L1_Lock;
        data.DS_L2_Lock_SR = DS_L2_Lock;
        data.DS_L3_Lock_SR = DS_L3_Lock;
        data.DS_L4_Lock_SR = DS_L4_Lock;
        data.DS_L5_Lock_SR = DS_L5_Lock;
        data.DS_L6_Lock_SR = DS_L6_Lock;
        data.DS_L7_Lock_SR = DS_L7_Lock;
        data.DS_L8_Lock_SR = DS_L8_Lock;
        data.MasterVolume_SR = MasterVolume;
        data.GoalId_SR = GoalId;
        data.teamShare_SR = teamShare;
        data.ChaseCredits_SR = ChaseCredits;

        data.UserToken_SR = UserToken;
        data.UserID_SR = UserID;
        data.UserName_SR = UserName;
        data.UserPass_SR = UserPass;
        data.UserEmail_SR = UserEmail;
        data.SignUp_Year_SR = SignUp_Year;
        data.SignUp_DayOfYear_SR = SignUp_DayOfYear;

        data.AreTipsActive_SR = AreTipsActive;
        data.qualityLevel_SR = qualityLevel;
        data.GPE_SUB_LVL_SR = GPE_SUB_LVL;
        data.GPE_tID_SR = new List<int>(GPE_tID);
        data.GPE_subLvl_SR = new List<int>(GPE_subLvl);
        data.CouponCodes_SR = new List<string>(CouponCodes);

        data.IsEnglish_SR = IsEnglish;
        data.IsNotificationOn_SR = IsNotificationOn;
        data.Has_Race_Licence_SR = Has_Race_Licence;
        data.reward_gpTicket_SR = reward_gpTicket;

        // Owned gives 0 for a piece with no entry, so the record always holds all nine counts.
        data.WEATHER = Owned(StratPiece_Paid.WEATHER);
        data.DOUBLE_TURN = Owned(StratPiece_Paid.DOUBLE_TURN);
        data.EXTRA_FUEL = Owned(StratPiece_Paid.EXTRA_FUEL);
        data.REMOVE_CURB = Owned(StratPiece_Paid.REMOVE_CURB);
        data.EXTRA_TURN = Owned(StratPiece_Paid.EXTRA_TURN);
        data.REPAIR_MOTOR = Owned(StratPiece_Paid.REPAIR_MOTOR);
        data.TURBO_BRAKE = Owned(StratPiece_Paid.TURBO_BRAKE);
        data.TURBO_GEAR = Owned(StratPiece_Paid.TURBO_GEAR);
        data.TURBO_SPEED = Owned(StratPiece_Paid.TURBO_SPEED);

        PlayerPrefs.SetString(RecordKey, JsonUtility.ToJson(data));
        // Writes the prefs to storage now, rather than waiting for Unity to write them at quit.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Nothing is read before the first Save, so a new player starts from the field defaults.
    /// </summary>
    void Load()
    {
        // Gives an empty string when the key has never been written, which is the first-run case
        // handled next.
        string json = PlayerPrefs.GetString(RecordKey);
        if (string.IsNullOrEmpty(json))
        {
            return;
        }
        // JsonUtility leaves any field missing from the JSON at its CR_Data default.
        CR_Data data = JsonUtility.FromJson<CR_Data>(json);

        DS_L1_Lock = data.DS_L1_Lock_SR;
        DS_L2_Lock = data.DS_L2_Lock_SR;
        DS_L3_Lock = data.DS_L3_Lock_SR;
        DS_L4_Lock = data.DS_L4_Lock_SR;
        DS_L5_Lock = data.DS_L5_Lock_SR;
        DS_L6_Lock = data.DS_L6_Lock_SR;
        DS_L7_Lock = data.DS_L7_Lock_SR;
        DS_L8_Lock = data.DS_L8_Lock_SR;
        MasterVolume = data.MasterVolume_SR;
        GoalId = data.GoalId_SR;
        teamShare = data.teamShare_SR;
        ChaseCredits = data.ChaseCredits_SR;

        // The ?? fallbacks keep these strings non-null, so the token comparison below and later
        // form fields never see null.
        UserToken = data.UserToken_SR ?? "";
        UserID = data.UserID_SR ?? "";
        UserName = data.UserName_SR ?? "";
        UserPass = data.UserPass_SR ?? "";
        UserEmail = data.UserEmail_SR ?? "";
        IsSignedIn = UserToken != "";
        SignUp_Year = data.SignUp_Year_SR;
        SignUp_DayOfYear = data.SignUp_DayOfYear_SR;

        AreTipsActive = data.AreTipsActive_SR;
        qualityLevel = data.qualityLevel_SR;
        GPE_SUB_LVL = data.GPE_SUB_LVL_SR;
        // The lists from the record replace the existing list objects instead of being copied into
        // them.
        GPE_tID = data.GPE_tID_SR ?? new List<int>();
        GPE_subLvl = data.GPE_subLvl_SR ?? new List<int>();
        CouponCodes = data.CouponCodes_SR ?? new List<string>();

        IsEnglish = data.IsEnglish_SR;
        IsNotificationOn = data.IsNotificationOn_SR;
        Has_Race_Licence = data.Has_Race_Licence_SR;
        reward_gpTicket = data.reward_gpTicket_SR;

        // Cleared first, so a piece saved with a count of 0 ends up with no entry at all.
        MyStratpartsPaid.Clear();
        Own(StratPiece_Paid.WEATHER, data.WEATHER);
        Own(StratPiece_Paid.DOUBLE_TURN, data.DOUBLE_TURN);
        Own(StratPiece_Paid.EXTRA_FUEL, data.EXTRA_FUEL);
        Own(StratPiece_Paid.REMOVE_CURB, data.REMOVE_CURB);
        Own(StratPiece_Paid.EXTRA_TURN, data.EXTRA_TURN);
        Own(StratPiece_Paid.REPAIR_MOTOR, data.REPAIR_MOTOR);
        Own(StratPiece_Paid.TURBO_BRAKE, data.TURBO_BRAKE);
        Own(StratPiece_Paid.TURBO_GEAR, data.TURBO_GEAR);
        Own(StratPiece_Paid.TURBO_SPEED, data.TURBO_SPEED);
    }

    int Owned(StratPiece_Paid piece)
    {
        int count;
        // TryGetValue sets count to 0 when the piece is absent, and that 0 is returned.
        MyStratpartsPaid.TryGetValue(piece, out count);
        return count;
    }

    void Own(StratPiece_Paid piece, int count)
    {
        // Zero or negative counts are not stored, so Load never creates a non-positive entry.
        if (count > 0)
        {
            MyStratpartsPaid[piece] = count;
        }
    }

    /// <summary>
    /// Signs the player out: the account, its progress and purchases are cleared and saved, the
    /// device settings (volume, language, quality, notifications, tips) stay.
    /// </summary>
    public void Reset()
    {
        UserID = "";
        UserName = "";
        UserEmail = "";
        UserPass = "";
        UserToken = "";
        IsSignedIn = false;
        IsAgreed = false;
        SignUp_Year = 0;
        SignUp_DayOfYear = 0;
        Games_Played = 0;
        Games_Won = 0;
        teamShare = 0;
        bootCampPurchasePoint = 0;
        GoalId = 0;

        DS_LVL = 0;
        DS_SUB_LVL = 1;
        DS_L1_Lock = 1;
        DS_L2_Lock = 0;
        DS_L3_Lock = 0;
        DS_L4_Lock = 0;
        DS_L5_Lock = 0;
        DS_L6_Lock = 0;
        DS_L7_Lock = 0;
        DS_L8_Lock = 0;
        GPE_SUB_LVL = 1;
        GPE_TournamentID = 0;
        GPE_RoomID = 0;
        GPE_lastHeatPos = 0;
        GPE_tID.Clear();
        GPE_subLvl.Clear();
        canJoinNext_GP_Level = false;
        Win_Date_Time = "";
        trackID = 0;

        ChaseCredits = 0;
        Has_Race_Licence = false;
        CouponCodes.Clear();
        reward_gpTicket = false;
        MyStratpartsPaid.Clear();

        // New objects replace the old ones. Anything still holding the old ones, such as
        // ServicesHandler.prevStats, keeps the old data.
        gameStats = new GameStats();
        gameSequence = new GameSequenceRecorder();
        // Saving here overwrites the record, so the cleared account also holds after a restart.
        Save();
    }

    /// <summary>
    /// Thousands separators and no decimals in the player's language, e.g. 200000 gives "200,000"
    /// in English and "200.000" in Danish.
    /// </summary>
    public string FormatLargeNumber(float num)
    {
        // Example: 1234.7 gives "1,235" when IsEnglish is true and "1.235" otherwise; N0 rounds
        // away the decimals.
        CultureInfo culture = new CultureInfo(IsEnglish ? "en-US" : "da-DK");
        return num.ToString("N0", culture);
    }

    /// <summary>
    /// Starts the video lists the menus play: the menu and news videos from the server, the
    /// driving-school tutorials, and the driving-school lessons once per run.
    /// </summary>
    public void DownloadVideos()
    {
        videos_MainMenu.CheckMainMenuVideos();
        videos_DS_Tutorial.CheckDSVideos();
        // The lessons download is repeated on each call until dsVideos holds at least one entry.
        if (videos_DrivingSchool.dsVideos.Count == 0)
        {
            videos_DrivingSchool.CheckDrivingSchoolVideos();
        }
    }

    public void User_Analytics()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "User ID", UserID },
            { "User Name", UserName },
            { "Country", CountryCode },
            { "Games Played", Games_Played },
            { "Games Won", Games_Won },
            { "ChaseCredits", ChaseCredits },
            { "Race Licence", Has_Race_Licence },
            { "Team Shares", teamShare },
            { "Version", buildVersion }
        };
        Analytics.CustomEvent(UserEmail + "_login", parameters);
    }

    /// <summary>
    /// A heat winner may join the next round only within NextRoundWindow of Win_Date_Time.
    /// </summary>
    public void CheckExpiry()
    {
        DateTime winTime;
        // An empty or unparsable Win_Date_Time gives false. The parsed time is compared with
        // UtcNow, so it only measures correctly when the stored text is a UTC time.
        canJoinNext_GP_Level = DateTime.TryParse(Win_Date_Time, out winTime)
            && DateTime.UtcNow - winTime <= NextRoundWindow;
    }

    public Sprite TextureToSpriteConversion(Texture2D texture)
    {
        if (texture == null)
        {
            return null;
        }
        // Uses the whole texture, with the pivot at its centre.
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}
