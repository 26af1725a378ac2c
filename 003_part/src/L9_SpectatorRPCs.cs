/*
 * Runs the spectator's view of a networked race. PUN RPCs from racing clients create and move
 * opponent car objects, which are kept in gamePlayers under their actor number. Update then drives
 * one of seven camera modes, 0 to 6, picked through Mode_Dropdown. Start shows a loading screen,
 * and after one to two seconds Init looks up the tribune and sector camera points and switches to
 * mode 1. Update stays idle until the static isRead flag is true. Time-trial results, the timed
 * choose-winner bet, race results, sector records and cancellation all run from RPC handlers that
 * read per-player custom properties such as color, team, tt_pos and type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Communication;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using Photon.Realtime;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Needs a PhotonView on the same object: Start fetches it, and CancelGameRequest sends
/// GameCancelled through it.
/// </summary>
public class L9_SpectatorRPCs : MonoBehaviour
{
    /// <summary>
    /// Top-down camera used only in mode 0. Modes_Btn frames it around the combined renderer bounds
    /// of the object named Track, and fullTrackPadding scales the framed size.
    /// </summary>
    [SerializeField]
    private Camera fullTrackCamera;
    [SerializeField]
    private float fullTrackPadding = 1.0f;

    [SerializeField]
    private GameObject viewCamera;
    
    /// <summary>
    /// Static gate checked at the top of Update. This class never sets it true, so no per-frame
    /// camera work happens until it is true.
    /// </summary>
    public static bool isRead = false;
    /// <summary>
    /// Starts true and is cleared by StartRace. In mode 2 it chooses between following one car and
    /// framing the three leaders. PlaceBetOnPlayer closes the time-trial dialog after a successful
    /// bet only when it is false.
    /// </summary>
    public static bool isTimeTrial = true;
    
    public PhotonView photonView;
    
    public GameObject opponentModel;
    public GameObject oppInfoBox;
    public GameObject InfoHex;

    /// <summary>
    /// Maps actor number to that driver's car object. selectedPlayer is a position in this
    /// dictionary's enumeration order (used with ElementAt), not an actor number.
    /// </summary>
    private Dictionary<int, GameObject> gamePlayers = new Dictionary<int, GameObject>();
    /// <summary>
    /// Actor number to a reason text such as "Disconnected". PositionUpdate ignores senders listed
    /// here, and UpdateRaceResults prints the reason in place of a finish time.
    /// </summary>
    public Dictionary<int, string> outOfRace = new Dictionary<int, string>();
    /// <summary>
    /// Keeps the nickname of each driver who left, so race results can still name them after
    /// PlayerWithID stops finding them.
    /// </summary>
    public Dictionary<int, string> disconnectedPlayers = new Dictionary<int, string>();
    /// <summary>
    /// camOffset and mousePos hold the right-button drag state for ControlCamera. camOffset is
    /// added both to the camera position and to its look target.
    /// </summary>
    private Vector3 camOffset = new Vector3(0, 0, 0);
    private Vector3 mousePos = new Vector3(0, 0, 0);
    public float smoothTime = 0.1F;
    public float distance = 0.2F;
    /// <summary>
    /// Two-slot drag anchor for touch and mouse panning. Slot 1 is always reset to null, so the
    /// test "slot 0 is null or slot 1 is not null" means no anchor has been taken yet.
    /// </summary>
    private Vector2?[] oldTouchPositions = { null, null };
    /// <summary>
    /// SmoothDamp velocity shared by CameraPerspectiveFollow and cameraZoomPan, so switching
    /// between them carries momentum over.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Index into gamePlayers' enumeration order. BtnNext and BtnPrev change it, and the camera
    /// methods bring it back into range before use.
    /// </summary>
    private int selectedPlayer = 0;
    private float yVelocity;

    /// <summary>
    /// Actor numbers in pit order, filled by UpdatePlayerIDs. An actor's index in this list picks
    /// the pit named "Pit_" plus that index.
    /// </summary>
    public List<int> playerIDs = new List<int>();

    /// <summary>
    /// Pit textures indexed by a player's color ID, after negative IDs are raised to 0.
    /// </summary>
    public Texture[] carColors;
    public Texture[] Team_Textures;

    [Header("UI Panels")]
    public GameObject timeTrialPanel;
    public GameObject timeTrialDialog;
    public Text timeTrialResultText;
    public Transform ttRowsContainer;    
    public GameObject ttRow;
    [SerializeField]
    private GameObject betLoading_Panel;
    public Text msgTxt;
    /// <summary>
    /// Seconds left to choose a winner. BetTimerRoutine draws it as a fill of betCurrentTime / 60
    /// and counts it down once per second.
    /// </summary>
    [SerializeField]
    private float betCurrentTime = 60;
    [SerializeField]
    private GameObject loadingTimerIMG;
    /// <summary>
    /// Becomes true after the server accepts a bet or when the bet timer runs out. Once true,
    /// results rows get no click listeners and other drivers' buttons are disabled.
    /// </summary>
    [SerializeField]
    private bool betPlaced;
    /// <summary>
    /// Actor's p_id that the bet went on. It stays -1 until the server confirms, so before that
    /// every button is non-interactable when betPlaced is already true.
    /// </summary>
    private int betPlacedPlayerID = -1;
    [Space(10)]
    public GameObject raceResultPanel;
    public GameObject raceResultDialog;
    public Text raceResultText;
    [Header("Selected Player")]
    public GameObject selectedPlayerGO;
    /// <summary>
    /// Copy of Mode_Dropdown.value. 0 is full track, 1 follow, 2 three leaders (or follow during
    /// time trial), 3 cockpit, 4 tribune, 5 sector 1 and 6 sector 2.
    /// </summary>
    [SerializeField]
    private int curruntViewMode;

    [Header("Camera Controls")]
    public float cameraRotOffset = 0.0f;
    #region Gear Box UI
    [Header("Car Inner View")]
    public GameObject innerView;
    public GameObject Gear_Box;
    public GameObject steeringWheel;
    public Text GearText;
    public Text SpeedText;
    public Text FuelText;
    public GameObject leftTyre;
    public GameObject rightTyre;
    #endregion

    [Header("Stratparts")]
    public GameObject innerStratpart;
    public Sprite[] stratParts;

    #region Sectors Records UI   
    [Header("Sector Records")]
    [SerializeField]
    private GameObject sectorRecordUI;
    [SerializeField]
    private TMP_Text s1_playerTime_Text;
    [SerializeField]
    private TMP_Text s1_sectorRecord_Text;
    [SerializeField]
    private TMP_Text s2_playerTime_Text;
    [SerializeField]
    private TMP_Text s2_sectorRecord_Text;

    public GameObject[] SectorRecordText;
    public GameObject[] PlayerTimeText;
    /// <summary>
    /// Best time per sector, seeded with float.MaxValue so the first reported time always becomes
    /// the record. SectorRecordUpdate treats MaxValue as having no record and shows 00.00.
    /// </summary>
    private float sector1Record = float.MaxValue;
    private float sector2Record = float.MaxValue;
    private float sector3Record = float.MaxValue;
    #endregion

    [Header("Modes")]
    public Dropdown Mode_Dropdown;
    public GameObject Next_Btn, Previous_Btn;

    [Header("Weather")]
    public int weatherID = 0;
    public Image weatherIndicator_IMG;
    public Sprite[] weatherIcons;
    
    [Space(10)]
    public L9_PlayerPos_UI pp_ui_scr;

    #region camera point
    [SerializeField]
    private GameObject tribuneCameraPoint;
    [SerializeField]
    private GameObject sector1CameraPoint = null;
    [SerializeField]
    private GameObject sector2CameraPoint = null;
    /// <summary>
    /// One-shot flags for modes 4 to 6. Each is set once the camera has been parented to its point,
    /// so Update does not snap it again. Modes_Btn clears the matching flag when the mode is
    /// picked.
    /// </summary>
    [SerializeField]
    private bool isTribune = false;
    [SerializeField]
    private bool isSector1 = false;
    [SerializeField]
    private bool isSector2 = false;
    #endregion

    [SerializeField]
    private GameObject loadingScreenUI;//task# 19
    /// <summary>
    /// Rebuilt every frame by ControlCameraThreeLeader from the cars whose Pos_3 is 1, 2 or 3.
    /// </summary>
    public List<GameObject> FirstThreeGamePlayers = new List<GameObject>(); //task# 19

    //Camera Zoom & Pan
    [Header("Camera Zoom & Pan")]
    public bool isZooming; //task#21
    public float zoomFOV = 60f;//task#21
    public float minZoom;
    public float maxZoom;
    public float panSmoothTime = 0.1f;
    /// <summary>
    /// For each pan range, x is the lower bound and y the upper bound passed to Mathf.Clamp.
    /// </summary>
    public Vector2 xPan, zPan;
    public Vector3 panPosition;
    private Vector3 hit_position = Vector3.zero;
    private Vector3 current_position = Vector3.zero;
    private Vector3 camera_position = Vector3.zero;

    /// <summary>
    /// Alpha given to every color from UI_ColorAt.
    /// </summary>
    private float cAlpha = 0.6f;

    #region FlaskTool

    /// <summary>
    /// Cockpit rig yaw from the previous RotateTyres call, used to detect turning.
    /// </summary>
    private float lastRot = 0;

    #endregion

    #region UnityMethodCallRegion
    /// <summary>
    /// Picks mode 0 first, so the full-track camera frames the circuit behind the loading screen.
    /// Init later switches to mode 1 once the camera points are found. SwitchWeather runs with the
    /// inspector's weatherID.
    /// </summary>
    private void Start()
    {
        photonView = GetComponent<PhotonView>();

        loadingScreenUI.SetActive(true);
        Mode_Dropdown.value = 0;
        Modes_Btn();
        SwitchWeather();

        Debug.Log("Initializing SpectatorRPCs. . .");
        // Random.Range with floats gives a delay between 1 and 2 seconds. Both ends are possible.
        StartCoroutine(Init(UnityEngine.Random.Range(1f,2f)));
    }

    /// <summary>
    /// Runs after the delay so the tagged tribune point and TrackManager's sector points can be
    /// looked up. TrackManager.ins.sectorCameraPoints needs at least two entries. A point that is
    /// still null is fetched again by the matching CameraPositionCall method.
    /// </summary>
    IEnumerator Init(float _time)
    {
        yield return new WaitForSeconds(_time);
        Debug.Log(_time.ToString()+" Initialized Success SpectatorRPCs.");
        loadingScreenUI.SetActive(false);
        tribuneCameraPoint = GameObject.FindGameObjectWithTag("tribuneCam");
        sector1CameraPoint = TrackManager.ins.sectorCameraPoints[0];
        sector2CameraPoint = TrackManager.ins.sectorCameraPoints[1];
        Mode_Dropdown.value = 1;
        Modes_Btn();
    }

    /// <summary>
    /// Weather IDs 1, 2 and 3 show weatherIcons 0, 1 and 2 at their native size; for example,
    /// weatherID 2 shows weatherIcons[1]. Any other ID keeps the current sprite and still turns the
    /// indicator on. UseWeatherStratPart calls this each time the weather changes.
    /// </summary>
    void SwitchWeather()
    {
        if (weatherID == 1)
        {
            weatherIndicator_IMG.sprite = weatherIcons[0];
            weatherIndicator_IMG.SetNativeSize();
            weatherIndicator_IMG.gameObject.SetActive(true);
        }
        else if (weatherID == 2)
        {
            weatherIndicator_IMG.sprite = weatherIcons[1];
            weatherIndicator_IMG.SetNativeSize();
            weatherIndicator_IMG.gameObject.SetActive(true);
        }
        else if (weatherID == 3)
        {
            weatherIndicator_IMG.sprite = weatherIcons[2];
            weatherIndicator_IMG.SetNativeSize();
            weatherIndicator_IMG.gameObject.SetActive(true);
        }
        else
            weatherIndicator_IMG.gameObject.SetActive(true);
    }
    /// <summary>
    /// Re-applies the active mode every frame. Modes 1 to 3 track their car each frame. Modes 4 to
    /// 6 do work only on the first frame after selection, because of their one-shot flags. Mode 0
    /// needs no per-frame work.
    /// </summary>
    private void Update()
    {
        if (isRead == false)
            return;
        if (curruntViewMode == 1)
        {
            // Unparents the camera, undoing parenting to the cockpit rig or to a tribune or sector
            // point. Otherwise the follow camera would move with that old parent.
            viewCamera.transform.parent = null;
            innerStratpart.SetActive(false);
            CameraPerspectiveFollow();
        }
        if (curruntViewMode == 2)
        {
            if (isTimeTrial == true)
            {
                CameraPerspectiveFollow();
            }
            else
            {
                ControlCameraThreeLeader();
            }
        }
        if (curruntViewMode == 3)
        {
            // Parents the camera to the cockpit rig. CameraInnerView then sets its world pose from
            // the rig's third child.
            viewCamera.transform.parent = innerView.transform;
            CameraInnerView();
        }
        if (curruntViewMode == 4)
        {
            TribuneCameraPositionCall();
        }
        if (curruntViewMode == 5)
        {
            Sector1CameraPositionCall();
        }
        if (curruntViewMode == 6)
        {
            Sector2CameraPositionCall();
        }

    }

    /// <summary>
    /// On first entry to mode 5, snaps and parents the view camera to the sector 1 point so it
    /// keeps that pose. If the point is still missing, it is fetched and the method returns, so
    /// placement happens on the next frame.
    /// </summary>
    void Sector1CameraPositionCall()
    {
        if (!isSector1)
        {
            if (sector1CameraPoint == null)
            {
                Debug.Log("sector1 View Not available");
                sector1CameraPoint = TrackManager.ins.sectorCameraPoints[0];
                return;
            }
                
            Debug.Log("sector 1 View Activated");
            viewCamera.transform.parent = sector1CameraPoint.transform;
            viewCamera.transform.position = sector1CameraPoint.transform.position;
            viewCamera.transform.rotation = sector1CameraPoint.transform.rotation;
            isSector1 = true;                
        }
    }

    /// <summary>
    /// Same one-shot placement as Sector1CameraPositionCall, using the second TrackManager sector
    /// point and the isSector2 flag.
    /// </summary>
    void Sector2CameraPositionCall()
    {
        if (!isSector2)
        {
            if (sector2CameraPoint == null)
            {
                Debug.Log("sector 2 View Not available");
                sector2CameraPoint = TrackManager.ins.sectorCameraPoints[1];
                return;
            }
                
            Debug.Log("sector 2 View Activated");
            viewCamera.transform.parent = sector2CameraPoint.transform;
            viewCamera.transform.position = sector2CameraPoint.transform.position;
            viewCamera.transform.rotation = sector2CameraPoint.transform.rotation;
            isSector2 = true;
        }
    }

    /// <summary>
    /// Same one-shot placement for mode 4, using the object tagged tribuneCam, which is looked up
    /// again while it is null.
    /// </summary>
    void TribuneCameraPositionCall()
    {
        if (!isTribune)
        {
            if (tribuneCameraPoint == null)
            {
                Debug.Log("Tribune View Not available");
                tribuneCameraPoint = GameObject.FindGameObjectWithTag("tribuneCam").gameObject;
                return;
            }
                
            Debug.Log("Tribune View Activated");
            viewCamera.transform.parent = tribuneCameraPoint.transform;
            viewCamera.transform.position = tribuneCameraPoint.transform.position;
            viewCamera.transform.rotation = tribuneCameraPoint.transform.rotation;
            isTribune = true;
        }
    }
    #endregion

    #region Button Region
    /// <summary>
    /// Applies the dropdown's mode. It first puts the shared state back to a default: view camera
    /// on, full-track camera off, next and previous buttons hidden, sector panel hidden. Then each
    /// case turns on only what its mode needs. Start and Init call it directly.
    /// </summary>
    public void Modes_Btn()
    {
        curruntViewMode = Mode_Dropdown.value;        

        viewCamera.SetActive(true);
        fullTrackCamera.gameObject.SetActive(false);
        Next_Btn.SetActive(false);
        Previous_Btn.SetActive(false);
        sectorRecordUI.SetActive(false);

        // Keeps the first car found, so selectedPlayerGO is filled once cars exist. BtnNext and
        // BtnPrev update it afterwards.
        if (selectedPlayerGO == null)
        {
            selectedPlayerGO = GetSelectedPlayer();
        }

        // Moves the camera toward the selected car once, so a mode starts from near that car
        // before its own per-frame logic runs.
        CameraPerspectiveFollow();

        // Parks the cockpit rig 100 units down, out of sight. In mode 3, CameraInnerView moves it
        // onto the car every frame.
        innerView.transform.localPosition = new Vector3(0, -100.0f, 0);

        switch (curruntViewMode)
        {
            #region Full Track Mode
            case 0:
                viewCamera.SetActive(false);
                fullTrackCamera.gameObject.SetActive(true);
                // Starts a zero-size box at the Track's position and grows it to cover every child
                // renderer. The object named Track must exist.
                var b1 = new Bounds(GameObject.Find("Track").transform.position, Vector3.zero);
                foreach (var r in GameObject.Find("Track").transform.GetComponentsInChildren<Renderer>())
                {
                    b1.Encapsulate(r.bounds);
                }

                // Worked example: a 200-unit footprint, padding 1 and a 60 degree field of view
                // give distance = 200 / (2 × tan 30°) ≈ 200 / 1.155 ≈ 173. The camera sits about
                // 173 units above the bounds center.
                var objectSize = Mathf.Max(b1.size.x, b1.size.z) * fullTrackPadding;
                var distance = objectSize / (2.0f * Mathf.Tan(fullTrackCamera.fieldOfView * 0.5f * Mathf.Deg2Rad));
                fullTrackCamera.transform.position = new Vector3(b1.center.x, b1.center.y + distance, b1.center.z);
                // A pitch of 90 degrees looks straight down, and the 30 degree yaw turns the track
                // within the frame.
                fullTrackCamera.transform.rotation = Quaternion.Euler(90.0f, 30.0f, 0.0f);
                Debug.Log($"bounds: {b1.size.ToString()}");
                Debug.Log($"bounds Center: {b1.center.ToString()}");
                Debug.Log($"objectSize: {objectSize.ToString()}");
                Debug.Log($"distance: {distance.ToString()}");
                Debug.Log("<color=lightblue>Full Track Mode</color>");
                break;
            #endregion
            #region Top View Mode
            case 1:
                // Next and previous buttons appear only in the modes that show a single chosen
                // car: follow (1) and cockpit (3).
                Next_Btn.SetActive(true);
                Previous_Btn.SetActive(true);
                viewCamera.GetComponent<Camera>().fieldOfView = 60.0f;
                Debug.Log("<color=lightblue>Top View Mode</color>");
                break;
            #endregion
            #region Three Leader Mode
            case 2:
                viewCamera.GetComponent<Camera>().fieldOfView = 60.0f;
                Debug.Log("<color=lightblue>Three Leader Mode</color>");
                break;
            #endregion
            #region Cockpit View Mode
            case 3:
                Next_Btn.SetActive(true);
                Previous_Btn.SetActive(true);
                innerView.SetActive(true);
                viewCamera.GetComponent<Camera>().fieldOfView = 60.0f;
                Debug.Log("<color=lightblue>Cockpit View Mode</color>");
                break;
            #endregion
            #region Tribune mode
            case 4:
                // Clearing the flag makes the next Update re-parent the camera to the tribune
                // point, even if tribune was the previous mode.
                isTribune = false;
                viewCamera.GetComponent<Camera>().fieldOfView = 70.0f;
                Debug.Log("<color=lightblue>Tribune View Mode</color>");
                break;
            #endregion
            #region Sector 1 View
            case 5:
                isSector1 = false;
                Debug.Log("<color=lightblue>Sector 1 View Mode</color>");
                // The sector panel's child 0 belongs to sector 1 and child 1 to sector 2. Only the
                // one for the chosen sector is shown.
                sectorRecordUI.SetActive(true);
                sectorRecordUI.transform.GetChild(0).gameObject.SetActive(true);
                sectorRecordUI.transform.GetChild(1).gameObject.SetActive(false);
                break;

            #endregion
            #region Sector 2 Mode
            case 6:
                isSector2 = false;
                Debug.Log("<color=lightblue>Sector 2 View Mode</color>");
                sectorRecordUI.SetActive(true);
                sectorRecordUI.transform.GetChild(0).gameObject.SetActive(false);
                sectorRecordUI.transform.GetChild(1).gameObject.SetActive(true);
                break;
                #endregion
        }
        Debug.Log($"Modes Button: curruntViewMode:" +
                  $" {curruntViewMode.ToString()}");
    }
    /// <summary>
    /// Frames the current top three from above. It takes the XZ bounding box of the leaders' active
    /// cars, aims at a point 0.3 + diameter above the box center, and eases toward it. Example:
    /// leaders spread over x 0..10 and z 0..4 give a diameter of 10, a midpoint of (5, 2) and a
    /// target of (5, 10.3, 2).
    /// </summary>
    private void ControlCameraThreeLeader() //task# 19
    {

        FirstThreeGamePlayers.Clear();
        //collecting the required players
        foreach (KeyValuePair<int, GameObject> g in gamePlayers)
        {
            if (g.Value.GetComponent<MultiplayerOpponent>().Pos_3 == 1)
            {
                FirstThreeGamePlayers.Add(g.Value.gameObject);
            }
            if (g.Value.GetComponent<MultiplayerOpponent>().Pos_3 == 2)
            {
                FirstThreeGamePlayers.Add(g.Value.gameObject);
            }
            if (g.Value.GetComponent<MultiplayerOpponent>().Pos_3 == 3)
            {
                FirstThreeGamePlayers.Add(g.Value.gameObject);
            }
        }

        // If none of the three leaders is active, the extremes keep their seeds. The midpoint
        // works out to 0 and the diameter falls to the 3.5 floor, so the camera heads for (0, 3.8,
        // 0).
        float maxX = float.MinValue, maxY = float.MinValue;
        float minX = float.MaxValue, minY = float.MaxValue;

        foreach (GameObject player in FirstThreeGamePlayers)
        {
            if (player.activeSelf)
            {
                if (player.transform.position.x > maxX)
                {
                    maxX = player.transform.position.x;
                }
                if (player.transform.position.z > maxY)
                {
                    maxY = player.transform.position.z;
                }
                if (player.transform.position.x < minX)
                {
                    minX = player.transform.position.x;
                }
                if (player.transform.position.z < minY)
                {
                    minY = player.transform.position.z;
                }
            }
        }

        float deltaX = maxX - minX;
        float deltaY = maxY - minY;
        float middleX = (minX + maxX) / 2;
        float middleY = (minY + maxY) / 2;
        float diameter = deltaX > deltaY ? deltaX : deltaY;
        // The floor of 3.5 keeps the camera from diving onto cars that are bunched together or
        // alone.
        if (diameter < 3.5f)
        {
            diameter = 3.5f;
        }

        Vector3 middlePosition = new Vector3(middleX, 0, middleY);

        // Each frame moves deltaTime × 2 of the remaining gap. At 60 fps that is about 3.3 percent
        // per frame, so the camera settles smoothly instead of jumping.
        Vector3 desiredPos = Vector3.Lerp(viewCamera.transform.position, middlePosition + new Vector3(0, 0.3f + diameter, 0), Time.deltaTime * 2.0f);
        viewCamera.transform.position = desiredPos;

        // Aims at a point one unit straight below the camera, so the view is always top-down.
        viewCamera.transform.LookAt(desiredPos - new Vector3(0, 1, 0));
    }

    /// <summary>
    /// Returns defaultVal when the player is null or lacks the key. Otherwise it parses the
    /// property's string form, so a non-numeric value makes int.Parse throw.
    /// </summary>
    public static int GetPlayerParamInt(Player p, string key, int defaultVal = 0) //task# 19
    {
        if (p == null)
        {
            return defaultVal;
        }
        if (p.CustomProperties.ContainsKey(key))
        {
            return int.Parse(p.CustomProperties[key].ToString());
        }
        return defaultVal;
    }
    /// <summary>
    /// Mode 3. Puts the cockpit rig on the selected car's pose. The camera takes the position of
    /// the rig's third child and eases its rotation toward that child's rotation, plus
    /// cameraRotOffset of yaw, at a rate of deltaTime × 10. It then refreshes the gauges, and spins
    /// and steers the tyres only while the car has not reached its destination.
    /// </summary>
    private void CameraInnerView()
    {
        var player = GetSelectedPlayer();
        if (player == null)
        {
            return;
        }

        foreach (KeyValuePair<int, GameObject> pg in gamePlayers)
        {
            if (!pg.Key.Equals(player))
            {
                pg.Value.GetComponent<MultiplayerOpponent>().isInnerView = false;
            }
        }

        player.GetComponent<MultiplayerOpponent>().isInnerView = true;
        innerView.transform.position = player.transform.position;
        innerView.transform.rotation = player.transform.rotation;
        viewCamera.transform.position = innerView.transform.GetChild(2).position;
        viewCamera.transform.rotation = Quaternion.Lerp(viewCamera.transform.rotation,
            Quaternion.Euler(innerView.transform.GetChild(2).eulerAngles.x,
                innerView.transform.GetChild(2).eulerAngles.y + cameraRotOffset,
                innerView.transform.GetChild(2).eulerAngles.z), Time.deltaTime * 10);

        UpdateInnerView(player);

        if (!player.GetComponent<MultiplayerOpponent>().IsOnDestination())
        {
            RotateTyres();
        }
    }

    /// <summary>
    /// Finds the car's actor number by searching gamePlayers for this object, then tints the
    /// cockpit and fills its gauges from that player's custom properties. It returns early after
    /// the tint when the player has left.
    /// </summary>
    private void UpdateInnerView(GameObject refObj)
    {
        var playerID = gamePlayers.FirstOrDefault(x => x.Value == refObj).Key;
        ChangeColor(playerID);
        Player player = PlayerWithID(playerID);
        if (player == null)
        {
            return;
        }
        int gear = MultiplayerGamePlay.GetPlayerParamInt(player, "gear", 1);
        int fuel = MultiplayerGamePlay.GetPlayerParamInt(player, "fuel", 0);
        int speed = MultiplayerGamePlay.GetPlayerParamInt(player, "speed", 0);
        int motorTyreDamages = MultiplayerGamePlay.GetPlayerParamInt(player, "motor", 0);
        // A gear of 0 or below shows "R". For example, 3 shows "3" and 0 or -1 shows "R".
        GearText.text =
            gear > 0 ? gear.ToString() :
            "R";
        FuelText.text = fuel.ToString();
        SpeedText.text = speed.ToString();
        GearBox_UI(motorTyreDamages);
        var playerScript = refObj.GetComponent<MultiplayerOpponent>();
        // Shows the car's current strat part icon in the cockpit for as long as its stratPartTime
        // is under 2.
        if (playerScript.stratPartImg != null && playerScript.stratPartTime < 2.0f)
        {
            innerStratpart.SetActive(true);
            innerStratpart.transform.GetChild(0).GetComponent<Image>().sprite = playerScript.stratPartImg;
        }
        else
        {
            innerStratpart.SetActive(false);
        }
    }

    /// <summary>
    /// Lights the first CC of Gear_Box's three indicators. For example, 2 lights children 0 and 1.
    /// Values other than 0 to 3 leave the indicators unchanged.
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
    /// Rolls both tyre meshes (child 1) by ±10 degrees per call, a rate tied to the frame rate. It
    /// also steers the tyres and steering wheel from how much the rig's yaw changed since the last
    /// call.
    /// </summary>
    private void RotateTyres()
    {
        leftTyre.transform.GetChild(1).transform.Rotate(10, 0, 0);
        rightTyre.transform.GetChild(1).transform.Rotate(-10, 0, 0);

        float rot = 0.0f;

        float rotationY = innerView.transform.eulerAngles.y % 360.0f;

        if (rotationY < 0) rotationY += 360.0f;

        // Previous minus current yaw. For example, going from 100 to 101 gives -1, which is below
        // -0.25, so rot becomes 15. The wheels then ease toward a yaw of 15 and the steering wheel
        // toward a roll of -22.5. Changes within ±0.25 degrees count as straight.
        float additional = lastRot - rotationY;

        if (additional < -0.25f)
        {
            rot = 15.0f;
        }
        else if (additional > 0.25f)
        {
            rot = -15.0f;
        }

        lastRot = rotationY;

        if (rot != 0.0f)
        {
            leftTyre.transform.localRotation =
                Quaternion.Slerp(leftTyre.transform.localRotation, Quaternion.Euler(0, rot, 0), Time.deltaTime * 5);
            rightTyre.transform.localRotation =
                Quaternion.Slerp(rightTyre.transform.localRotation, Quaternion.Euler(0, rot, 0), Time.deltaTime * 5);
            steeringWheel.transform.localRotation = Quaternion.Slerp(steeringWheel.transform.localRotation,
                Quaternion.Euler(22, 0, -rot * 1.5f), Time.deltaTime * 5);
        }
        else
        {
            // With no turn detected, the left tyre and the steering wheel snap straight back to
            // rest instead of easing.
            leftTyre.transform.localRotation =
                Quaternion.Euler(0,0,0);
            steeringWheel.transform.localRotation = Quaternion.Euler(22,0,0);
        }

    }

    /// <summary>
    /// While isZooming is set, right-drag pans the view camera against the mouse axes within xPan
    /// and zPan. The scroll wheel changes the camera's height, clamped to minZoom..maxZoom; for
    /// example, a height of 20 with one scroll notch up gives 19. zoomFOV holds that height, not a
    /// field of view.
    /// </summary>
    private void cameraZoomPan() //task# 21
    {
        if (isZooming)
        {
            if (Input.GetMouseButton(1))
            {
                float panX, panZ;
                panX = viewCamera.transform.position.x - Input.GetAxis("Mouse X");
                panX = Mathf.Clamp(panX, xPan.x, xPan.y);
                panZ = viewCamera.transform.position.z - Input.GetAxis("Mouse Y");
                panZ = Mathf.Clamp(panZ, zPan.x, zPan.y);
                panPosition =
                    Vector3.SmoothDamp(viewCamera.transform.position, new Vector3(panX, viewCamera.transform.position.y, panZ),ref velocity, panSmoothTime);
                viewCamera.transform.position = panPosition;
            }
            zoomFOV = viewCamera.transform.position.y - Input.mouseScrollDelta.y;
            zoomFOV = Mathf.Clamp(zoomFOV, minZoom, maxZoom);
            viewCamera.transform.position = new Vector3(viewCamera.transform.position.x, zoomFOV, viewCamera.transform.position.z);
        }
    }

    /// <summary>
    /// Task#19
    /// </summary>
    private void CameraPerspectiveFollow()
    {
        // Follow mode. With no cars there is nothing to follow. Otherwise it clears every car's
        // cockpit flag, then either glides after the selected car's camera mount or lets a touch
        // or right-mouse drag pan the camera.
        if (gamePlayers.Count == 0)
        {
            return;
        }

        int visCount = 0;
        foreach (GameObject p in gamePlayers.Values)
        {
            if (p.GetComponent<MultiplayerOpponent>().isVisible)
                visCount++;
            p.GetComponent<MultiplayerOpponent>().isInnerView = false;
        }

        // Wraps selectedPlayer around: past the end goes back to 0, and below 0 goes to the last
        // car. GetSelectedPlayer clamps instead.
        if (selectedPlayer >= gamePlayers.Count)
        {
            selectedPlayer = 0;
        }
        else if (selectedPlayer < 0)
        {
            selectedPlayer = gamePlayers.Count - 1;
        }

        // Mouse button 1 is the right button. Holding it switches from following to manual
        // panning.
        int screenID = 1;
        KeyValuePair<int, GameObject> g = gamePlayers.ElementAt(selectedPlayer);
        {
            GameObject c = g.Value;
            // With no touch and no right button held, the drag anchors are cleared. The camera
            // then follows the car's second child as its mount, using SmoothDamp for position and
            // Slerp at deltaTime × 10 for rotation.
            if (Input.touchCount == 0 && !Input.GetMouseButton(screenID))
            {
                oldTouchPositions[0] = null;
                oldTouchPositions[1] = null;

                GameObject cam = c.transform.GetChild(1).gameObject;

                viewCamera.transform.position = Vector3.SmoothDamp(viewCamera.transform.position, cam.transform.position,
                    ref velocity, smoothTime);
                viewCamera.transform.rotation =
                    Quaternion.Slerp(viewCamera.transform.rotation, cam.transform.rotation, Time.deltaTime * 10.0f);
            }
            else
            {
                float horzAngle;

                #region Touch Input Method
                // With two or more touches, the first frame only stores the anchor. Later frames
                // move the camera along its own axes by the anchor-to-finger delta ×
                // orthographicSize / pixelHeight × 10. Example: 50 px, size 5 and height 1000 give
                // 2.5 units. Pitch eases toward 60 degrees, and yaw locks to the car's
                // targetAngle.
                if (Input.touchCount > 1)
                {
                    if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                    {
                        oldTouchPositions[0] = Input.GetTouch(0).position;
                        oldTouchPositions[1] = null;
                    }
                    else
                    {
                        Touch newTouch = Input.GetTouch(0);
                        Vector2 newTouchPosition = newTouch.position;
                        viewCamera.transform.position += viewCamera.transform.TransformDirection(
                            ((Vector2)oldTouchPositions[0] - newTouchPosition) *
                            Camera.main.orthographicSize /
                            Camera.main.pixelHeight *
                            10f
                        );

                        oldTouchPositions[0] = newTouchPosition;
                    }
                    horzAngle = Mathf.SmoothDamp(viewCamera.transform.eulerAngles.x, 60, ref yVelocity,
                        smoothTime);
                    viewCamera.transform.rotation = Quaternion.Euler(horzAngle,
                        c.GetComponent<MultiplayerOpponent>().targetAngle, 0);
                }
                #endregion
                #region Mouse Input Method
                // Same drag panning as touch, driven by the mouse position while the right button
                // is held.
                if (Input.GetMouseButton(screenID))
                {
                    if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                    {
                        oldTouchPositions[0] = Input.mousePosition;
                        oldTouchPositions[1] = null;
                    }
                    else
                    {
                        Vector2 newTouchPosition = Input.mousePosition;
                        viewCamera.transform.position += viewCamera.transform.TransformDirection(
                            ((Vector2)oldTouchPositions[0] - newTouchPosition) * Camera.main.orthographicSize /
                            Camera.main.pixelHeight * 10f);

                        oldTouchPositions[0] = newTouchPosition;
                    }
                    horzAngle = Mathf.SmoothDamp(viewCamera.transform.eulerAngles.x, 60, ref yVelocity,
                        smoothTime);
                    viewCamera.transform.rotation = Quaternion.Euler(horzAngle,
                        c.GetComponent<MultiplayerOpponent>().targetAngle, 0);
                }
                #endregion
            }
        }
    }

    /// <summary>
    /// Returns the car at selectedPlayer, or null when there are none. An out-of-range index is
    /// clamped to the nearest end rather than wrapped, and the clamped value is stored back.
    /// </summary>
    public GameObject GetSelectedPlayer()
    {
        if (gamePlayers.Count == 0)
        {
            return null;
        }

        int visCount = 0;
        foreach (GameObject p in gamePlayers.Values)
        {
            if (p.GetComponent<MultiplayerOpponent>().isVisible)
                visCount++;
        }

        if (selectedPlayer >= gamePlayers.Count)
        {
            selectedPlayer = gamePlayers.Count - 1;
        }
        else if (selectedPlayer < 0)
        {
            selectedPlayer = 0;
        }

        KeyValuePair<int, GameObject> g = gamePlayers.ElementAt(selectedPlayer);
        return g.Value;
    }

    //change color of character info box UI
    public void ChangeColor(int playerIndex)
    {
        // Tints the first material of three cockpit meshes (children 0, 5 and 7 of the rig's first
        // child) with the player's color and removes their textures, so the flat color shows. The
        // color property must exist and hold an int for the cast to succeed.
        Player player = PlayerWithID(playerIndex);
        if (player == null)
        {
            return;
        }
        int cID = (int) player.CustomProperties["color"];
        if (cID < 0) cID = 0;

        innerView.transform.GetChild(0).GetChild(0).GetComponent<MeshRenderer>().materials[0].color =
            ColorAt(cID);
        innerView.transform.GetChild(0).GetChild(0).GetComponent<MeshRenderer>().materials[0].mainTexture = null;
        innerView.transform.GetChild(0).GetChild(5).GetComponent<MeshRenderer>().materials[0].color =
            ColorAt(cID);
        innerView.transform.GetChild(0).GetChild(5).GetComponent<MeshRenderer>().materials[0].mainTexture = null;
        innerView.transform.GetChild(0).GetChild(7).GetComponent<MeshRenderer>().materials[0].color =
            ColorAt(cID);
        innerView.transform.GetChild(0).GetChild(7).GetComponent<MeshRenderer>().materials[0].mainTexture = null;
    }

    /// <summary>
    /// Semi-transparent version of the ColorAt palette using cAlpha. Only case 2 differs in tone,
    /// using an explicit 0.2 grey. IDs outside 0 to 11 give opaque white. Every call writes a log
    /// line.
    /// </summary>
    private Color UI_ColorAt(int ColorNo) //task# 20
    {
        Debug.Log($"<color=red>{gameObject.name} color at: </color>{ColorNo.ToString()}");  //task# 22
        Color _color = Color.white;
        switch (ColorNo)
        {
            case 0:
                _color = new Color(0, 0, 1, cAlpha);
                break;
            case 1:
                _color = new Color(0.078f, 0.92f, 0.078f, cAlpha);
                break;
            case 2:
                _color = new Color(0.2f, 0.2f, 0.2f, cAlpha);
                break;
            case 3:
                _color = new Color(1, 0.5f, 0, cAlpha);
                break;
            case 4:
                _color = new Color(1, 0, 0, cAlpha);
                break;
            case 5:
                _color = new Color(1, 1, 1, cAlpha);
                break;
            case 6:
                _color = new Color(1, 0, 0, cAlpha);
                break;
            case 7:
                _color = new Color(0, 0, 0, cAlpha);
                break;
            case 8:
                _color = new Color(1, 1, 1, cAlpha);
                break;
            case 9:
                _color = new Color(0, 0, 1, cAlpha);
                break;
            case 10:
                _color = new Color(1, 0.5f, 0, cAlpha);
                break;
            case 11:
                _color = new Color(0, 0, 1, cAlpha);
                break;
        }

        return _color;
    }
    /// <summary>
    /// Opaque car palette indexed by color ID. Several IDs share a color; for example, 3 and 10 are
    /// both orange (1, 0.5, 0). Unknown IDs give white.
    /// </summary>
    private Color ColorAt(int ColorNo)
    {
        Color _color = Color.white;
        switch (ColorNo)
        {
            case 0:
                _color = Color.blue;
                break;
            case 1:
                _color = Color.green;
                break;
            case 2:
                _color = Color.gray;
                break;
            case 3:
                _color = new Color(1.0f, 0.5f, 0);
                break;
            case 4:
                _color = Color.red;
                break;
            case 5:
                _color = Color.white;
                break;
            case 6:
                _color = Color.red;
                break;
            case 7:
                _color = Color.black;
                break;
            case 8:
                _color = Color.white;
                break;
            case 9:
                _color = Color.blue;
                break;
            case 10:
                _color = new Color(1.0f, 0.5f, 0);
                break;
            case 11:
                _color = Color.blue;
                break;
        }

        return _color;
    }

    /// <summary>
    /// The time-trial and race dialogs are exclusive: opening one hides the other.
    /// </summary>
    public void BtnToggleTimeTrialPanel()
    {
        raceResultDialog.SetActive(false);
        timeTrialDialog.SetActive(!timeTrialDialog.activeSelf);
    }

    public void BtnToggleRacePanel()
    {
        timeTrialDialog.SetActive(false);
        raceResultDialog.SetActive(!raceResultDialog.activeSelf);
    }

    /// <summary>
    /// The mirror buttons set a fixed yaw offset that CameraInnerView eases the cockpit camera
    /// toward.
    /// </summary>
    public void BtnMirrorLeft()
    {
        cameraRotOffset = -30;
    }

    public void BtnMirrorRight()
    {
        cameraRotOffset = 30;
    }

    public void BtnMirrorRest()
    {
        cameraRotOffset = 0;
    }

    /// <summary>
    /// Maps the strat part name sent in PositionUpdate to an icon. stratParts must hold at least
    /// nine sprites. Unknown or empty names return null, and then no icon is shown.
    /// </summary>
    private Sprite StratPartImage(string sp)
    {
        Sprite img = null;

        switch (sp)
        {
            case "REMOVE_CURB":
                img = stratParts[0];
                break;
            case "EXTRA_FUEL":
                img = stratParts[1];
                break;
            case "EXTRA_TURN":
                img = stratParts[2];
                break;
            case "DOUBLE_TURN":
                img = stratParts[3];
                break;
            case "REPAIR_MOTOR":
                img = stratParts[4];
                break;
            case "TURBO_BRAKE":
                img = stratParts[5];
                break;
            case "TURBO_GEAR":
                img = stratParts[6];
                break;
            case "TURBO_SPEED":
                img = stratParts[7];
                break;
            case "WEATHER":
                img = stratParts[8];
                break;
        }

        return img;
    }

    /// <summary>
    /// Returns the car whose pos property equals pos, defaulting to the first car. Positions past
    /// the highest pos seen go to out-of-race drivers in dictionary order. Example: pos values 1 to
    /// 4 and two out-of-race drivers map 5 and 6 to those drivers. First() needs at least one car.
    /// </summary>
    private GameObject PlayerAtPosition(int pos)
    {
        var d = gamePlayers.First().Value;
        int maxPos = 0;
        foreach (var pID in gamePlayers)
        {
            var player = PlayerWithID(pID.Key);
            if (player == null)
            {
                continue;
            }
            int playerPos = MultiplayerGamePlay.GetPlayerParamInt(player, "pos", 1);
            if (playerPos > maxPos)
            {
                maxPos = playerPos;
            }
            if (playerPos == pos)
            {
                d = pID.Value;
            }
        }

        foreach (var pID in outOfRace)
        {
            maxPos++;
            if (pos == maxPos && gamePlayers.ContainsKey(pID.Key))
            {
                d = gamePlayers[pID.Key];
                break;
            }
        }

        return d;
    }

    /// <summary>
    /// Chase view: aims for a point 4 units above and 2 behind the selected car. Because velocity
    /// is a new zero vector on every call, SmoothDamp acts as a plain step. Holding right and
    /// clicking left takes a world anchor, and dragging then shifts the camera and its look target
    /// on XZ. Releasing the right button clears the offset.
    /// </summary>
    private void ControlCamera()
    {
        if (gamePlayers.Count == 0)
        {
            return;
        }

        Vector3 newPos = gamePlayers.ElementAt(selectedPlayer).Value.transform.position;
        newPos += new Vector3(0, 4.0f, 0);
        newPos -= gamePlayers.ElementAt(selectedPlayer).Value.transform.forward * 2;

        Vector3 velocity = new Vector3(0, 0, 0);
        viewCamera.transform.position = Vector3.SmoothDamp(viewCamera.transform.position + camOffset, newPos, ref velocity,
            Time.deltaTime * 10);
        viewCamera.transform.LookAt(gamePlayers.ElementAt(selectedPlayer).Value.transform.position + camOffset);

        if (Input.GetMouseButton(1))
        {
            if (Input.GetMouseButtonDown(0))
            {
                mousePos = viewCamera.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
            }
            else
            {
                camOffset =
                    mousePos - viewCamera.GetComponent<Camera>()
                                             .ScreenToWorldPoint(Input.mousePosition);
                camOffset = new Vector3(camOffset.x, 0, camOffset.z);
            }
        }
        else
        {
            camOffset = new Vector3(0, 0, 0);
        }
    }

    /// <summary>
    /// Steps back through gamePlayers, wrapping from 0 to the last car, and caches the new
    /// selection for Modes_Btn.
    /// </summary>
    public void BtnNext()
    {
        selectedPlayer--;
        if (selectedPlayer < 0)
        {
            selectedPlayer = gamePlayers.Count - 1;
        }

        Debug.Log($"{gamePlayers.Count.ToString()} Next Btn Call : {selectedPlayer.ToString()}");
        var player = GetSelectedPlayer();
        if (player != null)
        {
            selectedPlayerGO = player;
        }
    }

    /// <summary>
    /// Steps forward, wrapping from the last car to 0.
    /// </summary>
    public void BtnPrev()
    {
        selectedPlayer++;
        if (selectedPlayer >= gamePlayers.Count)
        {
            selectedPlayer = 0;
        }

        Debug.Log($"{gamePlayers.Count.ToString()} Previous Btn Call" +
                  $"{selectedPlayer.ToString()}");
        
        var player = GetSelectedPlayer();
        if (player != null)
        {
            selectedPlayerGO = player;
        }
    }
    /// <summary>
    /// Same top-down framing as ControlCameraThreeLeader, but over every active car, at a height of
    /// 0.2 + diameter. It also clears their cockpit flags.
    /// </summary>
    private void ControlCameraTop()
    {
        float maxX = Single.MinValue, maxY = Single.MinValue;
        float minX = Single.MaxValue, minY = Single.MaxValue;

        foreach (var playerObj in gamePlayers)
        {
            var pObj = playerObj.Value;
            if (pObj.activeSelf)
            {
                if (pObj.transform.position.x > maxX)
                {
                    maxX = pObj.transform.position.x;
                }

                if (pObj.transform.position.z > maxY)
                {
                    maxY = pObj.transform.position.z;
                }

                if (pObj.transform.position.x < minX)
                {
                    minX = pObj.transform.position.x;
                }

                if (pObj.transform.position.z < minY)
                {
                    minY = pObj.transform.position.z;
                }

                pObj.GetComponent<MultiplayerOpponent>().isInnerView = false;
            }
        }

        float deltaX = maxX - minX;
        float deltaY = maxY - minY;
        float middleX = (minX + maxX) / 2;
        float middleY = (minY + maxY) / 2;
        float diameter = deltaX > deltaY ? deltaX : deltaY;
        if (diameter < 3.5f)
        {
            diameter = 3.5f;
        }

        Vector3 middlePosition = new Vector3(middleX, 0, middleY);

        Vector3 desiredPos = Vector3.Lerp(viewCamera.transform.position, middlePosition +
                                                                         new Vector3(0, 0.2f + diameter, 0),
            Time.deltaTime * 2.0f);
        viewCamera.transform.position = desiredPos;

        viewCamera.transform.LookAt(desiredPos - new Vector3(0, 1, 0));
    }

    /// <summary>
    /// Returns the pit-tagged object whose great-grandparent is named "Pit_" plus num. If several
    /// match, the last one wins. Objects without three ancestor levels throw inside the try and are
    /// skipped. An index of -1 looks for "Pit_-1".
    /// </summary>
    private GameObject PitAt(int num)
    {
        GameObject p = null;
        foreach (var g in GameObject.FindGameObjectsWithTag("pit"))
        {
            try
            {
                if ((g.transform.parent.parent.parent).name == "Pit_" + num)
                {
                    p = g;
                }
            }
            catch (Exception)
            {
            }
        }
        return p;
    }

    /// <summary>
    /// Moves obj onto the wp-tagged waypoint whose name parses to pos. If none matches, obj stays
    /// where it is.
    /// </summary>
    private void PlaceAtPosition(int pos, GameObject obj)
    {
        foreach (var g in GameObject.FindGameObjectsWithTag("wp"))
        {
            int wpNum = 0;
            if (int.TryParse(g.name, out wpNum) && wpNum == pos)
            {
                obj.transform.position = g.transform.position;
                return;
            }
        }
    }

    #endregion

    #region Photon Call Region

    /// <summary>
    /// For a new actor still in the room: creates the car, swaps its BotController for a
    /// MultiplayerOpponent (keeping the brake light), places it, and paints it and its pit from the
    /// color and team properties. For a known actor it only repaints the pit and returns null, so
    /// callers must check for null.
    /// </summary>
    public GameObject CreatePlayer(int senderID, Vector3 fromPos, float fromAngle = 0.0f)
    {
        GameObject newPlayer = null;
        if (!gamePlayers.ContainsKey(senderID))
        {
            Player player = PlayerWithID(senderID);
            if (player == null)
            {
                return newPlayer;
            }

            newPlayer = Instantiate(opponentModel);
            newPlayer.AddComponent<MultiplayerOpponent>();
            // The pit follows the actor's index in playerIDs. An actor not yet in that list gives
            // -1, and then usually no pit is found.
            GameObject p = PitAt(playerIDs.IndexOf(senderID));
            // A fromPos of Vector3.zero means no position was given, so the car starts at its pit
            // when one exists.
            if (fromPos == Vector3.zero && p != null)
            {
                fromPos = p.transform.position;
            }
            MultiplayerOpponent _mpo = newPlayer.GetComponent<MultiplayerOpponent>();
            // The brake light is taken from BotController before that component is destroyed. If
            // the model has no BotController, the exception is only logged and creation goes on.
            try
            {
                _mpo.brakeLight = newPlayer.GetComponent<BotController>().brakeLight;
                Destroy(newPlayer.GetComponent<BotController>());
            }
            catch (Exception e)
            {
                Debug.Log($"Error: {e.StackTrace}");
            }
            _mpo.isTimeTrial = true;
            _mpo.UpdatePositionImmediate(fromPos);
            _mpo.UpdateRotationImmediate(fromAngle);
            _mpo.infoObjRef = oppInfoBox;
            _mpo.infoHexObj_Ref = InfoHex;
            _mpo.index = senderID;
            _mpo.InitSettings();

            // The direct casts need color and team properties stored as ints. Negative IDs are
            // raised to 0 before indexing carColors and the sponsors.
            int cID = (int) player.CustomProperties["color"];
            if (cID < 0) cID = 0;
            int tID = (int) player.CustomProperties["team"];
            if (tID < 0) tID = 0;

            // The team sponsor's car map, when present, replaces the texture on the body and back
            // wing. Material 1 of the body then carries the player color.
            var texture = InfoControl.teamSponsors.GetSponsorWithID(tID).carMap;
            if (texture != null)
            {
                newPlayer.transform.Find("CarBody").GetComponent<MeshRenderer>().materials[0].mainTexture =
                    texture;
                newPlayer.transform.Find("BackWing").GetComponent<MeshRenderer>().materials[0].mainTexture =
                    texture;
            }

            newPlayer.transform.Find("CarBody").GetComponent<MeshRenderer>().materials[1].color = ColorAt(cID);
            _mpo.Player_Color = UI_ColorAt(cID);//task# 20

            if (p != null)
            {
                p.transform.parent.parent.GetComponent<MeshRenderer>().material.mainTexture =
                    carColors[cID];
            }


            gamePlayers.Add(senderID, newPlayer);
        }
        else
        {
            Player player = PlayerWithID(senderID);
            if (player == null)
            {
                return newPlayer;
            }

            GameObject p = PitAt(playerIDs.IndexOf(senderID));
            if (p == null)
            {
                return newPlayer;
            }

            //Colors
            int cID = (int) player.CustomProperties["color"];
            if (cID < 0) cID = 0;

            p.transform.parent.parent.GetComponent<MeshRenderer>().material.mainTexture =
                carColors[cID];
        }

        return newPlayer;
    }

    /// <summary>
    /// Runs one second after a time-trial time arrives. It rebuilds the results table from the
    /// other players' properties, ordered by tt_pos, and then opens the dialog and restarts the
    /// 60-second choose-winner timer.
    /// </summary>
    private IEnumerator UpdateTimeTrialResults()
    {
        yield return new WaitForSeconds(1.0f);

        timeTrialPanel.SetActive(true);

        var ordered = from first in new List<Player>(PhotonNetwork.PlayerListOthers)
                      orderby first.CustomProperties["tt_pos"]
                      select first;

        // Keeps the container's first child, hidden, and destroys the rest. Destroy is deferred to
        // the end of the frame, so removing children while iterating over them works.
        bool first_time = true;
        foreach (Transform t in ttRowsContainer)
        {
            if (first_time)
            {
                t.gameObject.SetActive(false);
                first_time = false;
            }
            else
            {
                Destroy(t.gameObject);
            }
        }

        int totalGames = 0;
        float wonPercent = 0.0f;
        int count = 0;

        foreach (Player p in ordered)
        {
            Debug.Log("Orderd Players Count: " + ordered.Count());

            // Players are skipped if they lack a type or a tt_time property, or if they are
            // spectators, so only timed drivers get rows.
            if (!p.CustomProperties.ContainsKey("type"))
            {
                Debug.Log("player does not have Custom Property of \"type\" ");
                continue;
            }            
            int playerType = (int)p.CustomProperties["type"];

            Debug.Log("Player Type: " + playerType);

            if (playerType != 2)  //PlayerType 1 = player and PlayerType 2 = spectator
            {
                if (!p.CustomProperties.ContainsKey("tt_time"))
                {
                    Debug.Log("player does not have Custom Property of \"tt_time\" ");
                    continue;
                }
                string ttTime = MultiplayerGamePlay.GetPlayerParamStr(p, "tt_time");
                Debug.Log("Player time trial: " + ttTime);
                int ttPosition = (int)p.CustomProperties["tt_pos"];
                // A tt_pos of int.MaxValue shows "-" instead of a number.
                string position = ttPosition != Int32.MaxValue ?
                    ttPosition.ToString() : "-";

                // Row children in order: 0 position, 1 nickname, 2 time, 3 team sponsor name, 4
                // speed in km/h, 5 choose-winner button with a color swatch and a label.
                GameObject row = Instantiate(ttRow, ttRowsContainer);
                row.transform.localScale = new Vector3(1, 1, 1);
                row.SetActive(true);
                row.transform.GetChild(0).GetComponent<Text>().text = position;
                row.transform.GetChild(1).GetComponent<Text>().text = p.NickName;
                row.transform.GetChild(2).GetComponent<Text>().text = MultiplayerGamePlay.GetPlayerParamStr(p, "tt_time");

                int tID = (int)p.CustomProperties["team"];

                row.transform.GetChild(3).GetComponent<Text>().text = InfoControl.teamSponsors.GetSponsorWithID(tID).name;
                row.transform.GetChild(4).GetComponent<Text>().text = MultiplayerGamePlay.GetPlayerParamInt(p, "speed").ToString() + " km/h";

                var chooseWinner_button = row.transform.GetChild(5).GetComponent<Button>();

                int cID = (int)p.CustomProperties["color"];
                chooseWinner_button.transform.GetChild(0).GetComponent<Image>().color = ColorAt(cID);
                chooseWinner_button.transform.GetChild(1).GetComponent<Text>().text = "Choose\nWinner";

                string pass = "";
                if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C6"))
                {
                    pass = PhotonNetwork.CurrentRoom.CustomProperties["C6"].ToString();
                    Debug.Log("Pass: " + pass);
                }

                // The choose-winner button is wired only when the room has a C6 value that is not
                // blank.
                if (pass != "" && DriversInRace() >= 0)
                { 
                    // A separate copy is captured by the click lambda, so the later ttPosition++
                    // does not change the position that gets sent.
                    int ttPosition2 = ttPosition;

                    string key = "p_id";
                    string s = p.CustomProperties[key].ToString();

                    int betPlayerID = 0;
                    int.TryParse(s, out betPlayerID);

                    // Once a bet is placed, buttons for every other driver are disabled. Before
                    // that, a click places a bet on this row's p_id.
                    if (betPlaced)
                    {
                        if (betPlayerID != betPlacedPlayerID)
                        {
                            chooseWinner_button.interactable = false;
                        }
                    }
                    else
                    {
                        chooseWinner_button.onClick.AddListener(() =>
                        {
                            PlaceBetOnPlayer(betPlayerID, ttPosition2, chooseWinner_button);
                            InfoControl.gameTesterDP.GT_Datapoint_Call(100);
                        });
                    }
                }
                else
                {
                    var remainingDrivers = DriversInRace();
                    loadingTimerIMG.SetActive(false);
                }
                if (p.CustomProperties.ContainsKey("type") && (int)p.CustomProperties["type"] != 2)
                {
                    int totalGamesC = (int)p.CustomProperties["totalGames"];
                    int totalGamesWonC = (int)p.CustomProperties["gamesWon"];

                    if (totalGamesC > 0)
                    {
                        wonPercent += (float)totalGamesWonC / totalGamesC;
                    }


                    ttPosition++;

                    count++;
                    totalGames += count;
                }
            }
        }
        float _win_Ratio = wonPercent * 100;
        if (count != 0)
            _win_Ratio = _win_Ratio / count;
        else
            _win_Ratio = 0;

        // After the rows are built: the dialog opens, the timer restarts at 60, and sector texts
        // are reset to yellow until SectorRecordUpdate recolors them.
        timeTrialDialog.SetActive(true);
        loadingTimerIMG.SetActive(true);
        betCurrentTime = 60;
        StartCoroutine(BetTimerRoutine());

        Color updatedColor = Color.yellow;

        s1_playerTime_Text.color = updatedColor;
        s1_sectorRecord_Text.color = updatedColor;

        s2_playerTime_Text.color = updatedColor;
        s2_sectorRecord_Text.color = updatedColor;

        for (int i = 0; i < PlayerTimeText.Length; i++)
        {
            PlayerTimeText[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = updatedColor;//yellow
        }
        for (int i = 0; i < SectorRecordText.Length; i++)
        {
            SectorRecordText[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = updatedColor;//yellow
        }
    }

    /// <summary>
    /// Charges 100000 Chase Credits and saves before the server call. It records a stat and an
    /// analytics event named from the user's email plus "_choose_winner", then sends the bet with
    /// the room's C7 value and the chosen driver's p_id and position. With fewer credits it returns
    /// without doing anything.
    /// </summary>
    public void PlaceBetOnPlayer(int betPlayerID, int ttPos, Button buttonObject)
    {
        if (InfoControl.ChaseCredits < 100000)
        {
            Debug.Log("<color=red> spectator has not enough CC to choose a winner </color>");
            return;
        }

        InfoControl.ChaseCredits -= 100000;
        InfoControl.Save();
        InfoControl.gameStats.AddInfo(1, "Bet_Placed", $"Spectator pay 100000 CC to choose a winner");

        string userEmail = $"{InfoControl.UserEmail}_choose_winner";

        Dictionary<string, object> eventDictionary =
                                   new Dictionary<string, object>();
        eventDictionary.Add("Spectator ID", InfoControl.UserID);
        eventDictionary.Add("Bet Player ID", betPlayerID);
        eventDictionary.Add("Bet Player Position", ttPos);
        eventDictionary.Add("choose winner", "Spectator pay 100000 CC to choose a winner");
        Analytics.CustomEvent(userEmail, eventDictionary);

        loadingTimerIMG.SetActive(false);
        // Setting the time to 0 ends the countdown: within a second BetTimerRoutine drops it below
        // zero, marks betPlaced, and hides the timer and dialog.
        betCurrentTime = 0;

        buttonObject.transform.GetChild(1).GetComponent<Text>().text = "Your" + "\n" + "Choice";
        buttonObject.interactable = false;
        betLoading_Panel.SetActive(true);
        InfoControl.webAPIServives.BetOnPlayer((int)PhotonNetwork.CurrentRoom.CustomProperties["C7"],
            betPlayerID, ttPos, (string successResponse) =>
            {
                // On success, the bet is recorded and every other row's button is hidden, leaving
                // only the chosen one labelled Your Choice.
                betPlaced = true;
                betPlacedPlayerID = betPlayerID;
                Debug.Log($"is Bet Placed: {betPlaced.ToString()}");
                foreach (Transform t in ttRowsContainer)
                {
                    if (!t.GetChild(5).gameObject.Equals(buttonObject.gameObject))
                    {
                        t.GetChild(5).gameObject.SetActive(false);
                    }
                }

                loadingTimerIMG.SetActive(false);
                betLoading_Panel.SetActive(false);
                if (!isTimeTrial)
                {
                    timeTrialDialog.SetActive(false);
                }
            }, (string errorResponse) =>
            {
                // On error, the message is only logged and the loading panel closed. The button
                // stays disabled.
                Debug.Log(errorResponse);
                betLoading_Panel.SetActive(false);
            });
    }

    /// <summary>
    /// Rebuilds the race results text from scratch one second after a finish or retirement. Drivers
    /// with a non-empty r_time come first, ordered by r_pos. Out-of-race drivers not already listed
    /// follow, with "-" as position and the reason in place of a time. Each line has the form
    /// position, tab, colon, name, colon, tab, time.
    /// </summary>
    private IEnumerator UpdateRaceResults()
    {
        yield return new WaitForSeconds(1.0f);

        raceResultPanel.SetActive(true);

        raceResultText.text = "";


        var ordered = from first in new List<Player>(PhotonNetwork.PlayerListOthers) orderby first.CustomProperties["r_pos"] select first;

        List<int> ordered_players_ids = new List<int>();

        foreach (Player p in ordered)
        {
            if (p.CustomProperties.ContainsKey("type") && (int)p.CustomProperties["type"] != 2 && p.CustomProperties.ContainsKey("r_time"))
            {
                if (MultiplayerGamePlay.GetPlayerParamStr(p, "r_time") != "")
                {

                    int racePosition = (int)p.CustomProperties["r_pos"];
                    string position = racePosition != Int32.MaxValue ? racePosition.ToString() : "-";
                    raceResultText.text += position + "\t: " + p.NickName + "\t:\t";
                    raceResultText.text += MultiplayerGamePlay.GetPlayerParamStr(p, "r_time") + "\n";

                    ordered_players_ids.Add(p.ActorNumber);
                    racePosition++;
                }
            }
        }

        foreach (KeyValuePair<int, string> o in outOfRace)
        {
            if (ordered_players_ids.Contains(o.Key) == false)
            {
                int playerID = o.Key;
                string reason = o.Value;
                Player player = PlayerWithID(playerID);
                // A departed driver's name comes from disconnectedPlayers. If neither source knows
                // the actor, the line has no name.
                string playerName = "";
                if (player != null)
                {
                    playerName = player.NickName;
                }
                else if (disconnectedPlayers.ContainsKey(playerID))
                {
                    playerName = disconnectedPlayers[playerID];
                }
                raceResultText.text += "-\t: " + playerName + "\t:\t";
                raceResultText.text += reason + "\n";
            }
        }

        raceResultDialog.SetActive(true);
    }

    //Sector No Function
    public int GetSectorNumber(GameObject obj)
    {
        // Walks up at most ten ancestors looking for a name starting with sectorPiece, and returns
        // 0 if none is found. It then counts the Track's sectorPiece children in order until one
        // has the same pieceNumber. Example: children sectorPiece A, a straight, sectorPiece B,
        // with obj under B, give 2. If nothing matches, it returns the total count.
        int sectorNumber = 0;
        var nextTrackPiece = obj.transform;
        GameObject sectorTrackObject = null;
        for (int i = 0; i < 10; i++)//looking for sector object in the hierarchy
        {
            bool isTransformRefrecne = true;
            if (nextTrackPiece == null)
            { break; }
            if (nextTrackPiece.gameObject.name.StartsWith("sectorPiece"))
            {
                sectorTrackObject = nextTrackPiece.gameObject;
                break;
            }
            try
            {
                nextTrackPiece = nextTrackPiece.parent;
            }
            catch (Exception)
            {
                isTransformRefrecne = false;
            }
            if (!isTransformRefrecne)
            {
                break;
            }
        }

        if (sectorTrackObject == null)
        {
            return sectorNumber;
        }
        GameObject refObj = GameObject.Find("Track");
        Debug.Log($"track : {refObj.transform.childCount}");
        foreach (Transform sector in refObj.transform)
        {
            if (sector.name.StartsWith("sectorPiece"))//looking for sector track from Track.
            {
                sectorNumber++;
                if (sector.GetComponent<TrackPieceSettings>().pieceNumber ==
                    sectorTrackObject.GetComponent<TrackPieceSettings>().pieceNumber)
                { break; }
            }
        }

        return sectorNumber;
    }

    /// <summary>
    /// Pushes one row per driver (type 1) into pp_ui_scr: color, team name, nickname, position,
    /// lap, speed, gear, fuel and the current weatherID. Every PositionUpdate calls it.
    /// </summary>
    public void Update_PP_UI() //task#22
    {
        Debug.Log("<color=lime> Updating Player Information UI </color>");
        
        int i = 1;

        const int playerType = 1;

        foreach (var p in PhotonNetwork.PlayerList)
        {
            if (p.CustomProperties.ContainsKey("type"))
            {
                int _type = (int)p.CustomProperties["type"];
                if (_type == playerType)
                {
                    int colorID = (int)p.CustomProperties["color"];

                    Color c = ColorAt(colorID);//change back to color from UI color

                    string t = InfoControl.teamSponsors.GetSponsorWithID((int)p.CustomProperties["team"]).name;

                    string nick = p.NickName;
                    int pos = MultiplayerGamePlay.GetPlayerParamInt(p, "pos");
                    // The stored lap is shown one higher; for example, a lap property of 0 is
                    // displayed as lap 1.
                    int lap = MultiplayerGamePlay.GetPlayerParamInt(p, "lap") + 1;
                    float speed = MultiplayerGamePlay.GetPlayerParamInt(p, "speed");
                    int gear = MultiplayerGamePlay.GetPlayerParamInt(p, "gear", 1);
                    int fuel = MultiplayerGamePlay.GetPlayerParamInt(p, "fuel", 0);

                    pp_ui_scr.UpdatePlayer_Data(c, t, nick, pos, lap, speed, gear, fuel, weatherID);

                    i++;
                }
            }
        }
    }

    /// <summary>
    /// One tick per call: it draws the fill and the rounded-up seconds, waits one second,
    /// decrements, and starts itself again while time remains. From 60 this takes about 60 ticks.
    /// When it reaches zero, betPlaced becomes true so no new bet can start, and the timer and
    /// dialog close.
    /// </summary>
    IEnumerator BetTimerRoutine()
    {
        loadingTimerIMG.GetComponent<Image>().fillAmount = betCurrentTime / 60f;
        loadingTimerIMG.transform.GetChild(0).GetComponent<Text>().text = Mathf.CeilToInt(betCurrentTime).ToString();

        yield return new WaitForSeconds(1f);

        betCurrentTime -= 1;
        Debug.Log($"Current Time: {betCurrentTime.ToString()}");

        if (betCurrentTime > 0)
        {
            StartCoroutine(BetTimerRoutine());
        }
        else
        {
            betCurrentTime = 0;
            betPlaced = true;
            loadingTimerIMG.SetActive(false);
            timeTrialDialog.SetActive(false);
        }
    }

    /// <summary>
    /// Retired drivers are ignored. A known car is shown, snapped to the from pose, given the to
    /// pose as its target, and shown its strat part icon when the name is known. An unknown sender
    /// gets a car created at the from pose.
    /// </summary>
    [PunRPC]
    public void PositionUpdate(int senderID, Vector3 fromPos, float fromAngle, Vector3 toPos, float toAngle, string sp)
    {
        if (outOfRace.ContainsKey(senderID))
        {
            return;
        }

        int senderNo = senderID;
        Debug.Log($"{senderNo}");


        Update_PP_UI();

        if (gamePlayers.ContainsKey(senderNo))
        {
            gamePlayers[senderNo].SetActive(true);
            MultiplayerOpponent opp = gamePlayers[senderNo].GetComponent<MultiplayerOpponent>();
            opp.UpdatePositionImmediate(fromPos);
            opp.UpdateRotationImmediate(fromAngle);
            opp.targetPos = toPos;
            opp.targetAngle = toAngle;

            Sprite sImg = StratPartImage(sp);
            if (sImg != null)
            {
                opp.ShowStratPart(sImg);
            }
        }
        else
        {
            GameObject newPlayer = CreatePlayer(senderID, fromPos, fromAngle);
            if (newPlayer != null)
            {
                newPlayer.GetComponent<MultiplayerOpponent>().targetPos = toPos;
                newPlayer.GetComponent<MultiplayerOpponent>().targetAngle = toAngle;
            }
        }
    }

    /// <summary>
    /// Keeps the lowest time for sectors 1 to 3. Only sectors 1 and 2 have on-screen panels, which
    /// show the new record in the sender's color. The "00.00" format turns 7.456 into "07.46".
    /// </summary>
    [PunRPC]
    public void SectorRecordUpdate(int senderID, float sectorRecord, int sectorNumber, int senderColorID = 0)
    {
        Debug.Log($"<color=yellow>SpectatorRPC</color>, SectorNumber: {sectorNumber.ToString()}"
                  + $", SectorRecord: {sectorRecord.ToString()}, Color: {senderColorID.ToString()}");

        Color playerColor = GetColorByID(senderColorID);

        if (sectorNumber == 1)
        {
            if (sectorRecord < sector1Record)
            {
                sector1Record = sectorRecord;

                s1_playerTime_Text.text = sectorRecord.ToString("00.00");
                s1_playerTime_Text.color = playerColor;

                s1_sectorRecord_Text.text = sectorRecord.ToString("00.00");
                s1_sectorRecord_Text.color = playerColor;
            }
        }
        else if (sectorNumber == 2)
        {
            if (sectorRecord < sector2Record)
            {
                sector2Record = sectorRecord;

                s2_playerTime_Text.text = sectorRecord.ToString("00.00");
                s2_playerTime_Text.color = playerColor;

                s2_sectorRecord_Text.text = sectorRecord.ToString("00.00");
                s2_sectorRecord_Text.color = playerColor;
            }
        }
        else if (sectorNumber == 3)
        {
            if (sectorRecord < sector3Record)
            {
                sector3Record = sectorRecord;
            }
        }


        // World-space player-time labels inside the reported sector always show this time, whether
        // or not it is a record. GetSectorNumber finds which sector each label sits in.
        for (int i = 0; i < PlayerTimeText.Length; i++)
        {
            if (GetSectorNumber(PlayerTimeText[i]) == sectorNumber)
            {
                PlayerTimeText[i].GetComponent<TextMesh>().text = sectorRecord.ToString("00.00");
                PlayerTimeText[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = playerColor;
            }
        }

        // Record labels show their sector's best time, or 00.00 while none exists. They take the
        // sender's color whenever a record is shown.
        for (int i = 0; i < SectorRecordText.Length; i++)
        {
            int SectorNumber = GetSectorNumber(SectorRecordText[i]);
            if (SectorNumber == 1)
            {
                if (sector1Record == Single.MaxValue)
                {
                    SectorRecordText[i].GetComponent<TextMesh>().text = "00.00";
                }
                else
                {
                    SectorRecordText[i].GetComponent<TextMesh>().text = sector1Record.ToString("00.00");
                    SectorRecordText[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = playerColor;
                }
            }
            else if (SectorNumber == 2)
            {
                if (sector2Record == Single.MaxValue)
                {
                    SectorRecordText[i].GetComponent<TextMesh>().text = "00.00";
                }
                else
                {
                    SectorRecordText[i].GetComponent<TextMesh>().text = sector2Record.ToString("00.00");
                    SectorRecordText[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = playerColor;
                }
            }
            else if (SectorNumber == 3)
            {
                if (sector3Record == Single.MaxValue)
                {
                    SectorRecordText[i].GetComponent<TextMesh>().text = "00.00";
                }
                else
                {
                    SectorRecordText[i].GetComponent<TextMesh>().text = sector3Record.ToString("00.00");
                    SectorRecordText[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = playerColor;
                }
            }
        }
    }

    /// <summary>
    /// Same palette as ColorAt except ID 2, which is black here instead of grey. Unknown IDs give
    /// white.
    /// </summary>
    private Color GetColorByID(int cID)
    {
        Color _color = Color.white;
        switch (cID)
        {
            case 0:
                _color = Color.blue;
                break;
            case 1:
                _color = Color.green;
                break;
            case 2:
                _color = Color.black;
                break;
            case 3:
                _color = new Color(1.0f, 0.5f, 0);
                break;
            case 4:
                _color = Color.red;
                break;
            case 5:
                _color = Color.white;
                break;
            case 6:
                _color = Color.red;
                break;
            case 7:
                _color = Color.black;
                break;
            case 8:
                _color = Color.white;
                break;
            case 9:
                _color = Color.blue;
                break;
            case 10:
                _color = new Color(1.0f, 0.5f, 0);
                break;
            case 11:
                _color = Color.blue;
                break;
        }

        return _color;
    }

    /// <summary>
    /// The sender must already have a car, because the dictionary indexer throws for unknown
    /// actors.
    /// </summary>
    [PunRPC]
    public void UseBrakes(int senderID)
    {
        Debug.Log($"UseBrakes: {senderID.ToString()}");
        gamePlayers[senderID].GetComponent<MultiplayerOpponent>().UseBrakeLight();
    }

    /// <summary>
    /// Ends the time trial. Each known driver with a tt_pos is placed on the waypoint named by that
    /// position, held there and shown. If a bet was placed, the dialog closes.
    /// </summary>
    [PunRPC]
    public void StartRace()
    {
        isTimeTrial = false;
        foreach (var p in PhotonNetwork.PlayerListOthers)
        {
            if (gamePlayers.ContainsKey(p.ActorNumber))
            {
                int pos = 6;
                if (p.CustomProperties.ContainsKey("tt_pos"))
                {
                    pos = (int)p.CustomProperties["tt_pos"];
                    PlaceAtPosition(pos, gamePlayers[p.ActorNumber]);
                    gamePlayers[p.ActorNumber].GetComponent<MultiplayerOpponent>().StayAtPosition();
                    gamePlayers[p.ActorNumber].GetComponent<MultiplayerOpponent>().Show();
                }
            }
        }

        if (betPlaced)
        {
            timeTrialDialog.SetActive(false);
        }

    }

    /// <summary>
    /// Only spectators (type 2) react, and a local player without a type property does nothing. The
    /// message button gets a listener that disconnects and loads scene 0.
    /// </summary>
    [PunRPC]
    public void GameCancelled(int senderID)
    {

        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type"))
        {
            int playerType = (int)PhotonNetwork.LocalPlayer.CustomProperties["type"];
            if (playerType != 2)//PlayerType 1 = player and PlayerType 2 = spectator
            {
                return;
            }

            msgTxt.text = "<b><color=#ff7700>Game Cancelled!</color></b>" +
                            "\n\nUnfortunately, all the players whether disconnected or run out of fuel.";
            msgTxt.transform.parent.gameObject.SetActive(true);
            msgTxt.transform.parent.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() =>
            {
                PhotonNetwork.Disconnect();
                PhotonNetwork.LoadLevel(0);
            });
        }
    }

    /// <summary>
    /// Non-spectators return, while a local player without a type property goes on. It asks the
    /// server for the reward using the room's C7 value as game ID and the local p_id. A success
    /// status shows the reward amount, and any other status shows the loss message. Errors are
    /// ignored.
    /// </summary>
    [PunRPC]
    public void GameEnded(int senderID)
    {
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("type"))
        {
            int playerType = (int)PhotonNetwork.LocalPlayer.CustomProperties["type"];
            if (playerType != 2)//PlayerType 1 = player and PlayerType 2 = spectator
            {
                return;
            }
        }

        int gameID = (int)PhotonNetwork.CurrentRoom.CustomProperties["C7"];
        int playerID = int.Parse(PhotonNetwork.LocalPlayer.CustomProperties["p_id"].ToString());
        InfoControl.webAPIServives.GetReward(gameID, playerID, response =>
        {
            Debug.Log(response);
            JSONNode data = JSON.Parse(response);
            if (data["status"].Value == "success")
            {
                msgTxt.text = "<b><color=#ff7700>Congratulations!</color></b>" +
                                    "\n\nYou won " + data["reward"].ToString() + " CC in race on winning player.";
                msgTxt.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                msgTxt.text = "Unfortunately your player lost the race. Better luck next time.";
                msgTxt.transform.parent.gameObject.SetActive(true);
            }
        }, response => { });
    }

    /// <summary>
    /// time is not used. The sender's car must exist; it is only made visible.
    /// </summary>
    [PunRPC]
    public void StartRaceAtTime(int senderID, float time)
    {
        gamePlayers[senderID].GetComponent<MultiplayerOpponent>().Show();
    }

    /// <summary>
    /// Empty handler, so this RPC finds a matching method on the spectator and does nothing.
    /// </summary>
    [PunRPC]
    public void UpdateTurn(int senderID)
    {
    }

    /// <summary>
    /// Empty handler for lap completions, kept as an RPC target only.
    /// </summary>
    [PunRPC]
    public void LapComplete(int senderID, float time, int lapNum)
    {
    }

    /// <summary>
    /// Switches the sender's car outer display, when the car exists, then rebuilds the time-trial
    /// results.
    /// </summary>
    [PunRPC]
    public void TimetrialTime(int senderID, float t)
    {
        if (gamePlayers.ContainsKey(senderID))
        {
            gamePlayers[senderID].GetComponent<MultiplayerOpponent>().ShowHide_CarOuter(2);
        }
        StartCoroutine(UpdateTimeTrialResults());
    }

    /// <summary>
    /// Rebuilds results and switches the finisher's car display. The sender must have a car.
    /// </summary>
    [PunRPC]
    public void RaceComplete(int senderID)
    {
        StartCoroutine(UpdateRaceResults());

        gamePlayers[senderID].GetComponent<MultiplayerOpponent>().ShowHide_CarOuter(2);
    }

    /// <summary>
    /// The first report records the reason and parks the car at its pit facing 0. Repeat reports
    /// still rerun the cancel check and refresh the results.
    /// </summary>
    [PunRPC]
    public void OutOfRace(int senderID, string reason)
    {
        if (!outOfRace.ContainsKey(senderID))
        {
            outOfRace.Add(senderID, reason);
            GameObject p = PitAt(playerIDs.IndexOf(senderID));
            MultiplayerOpponent opp = gamePlayers[senderID].GetComponent<MultiplayerOpponent>();
            opp.UpdatePositionImmediate(p.transform.position);
            opp.UpdateRotationImmediate(0);
            opp.targetPos = p.transform.position;
            opp.targetAngle = 0;
        }

        // Drivers still listed plus those who left, minus everyone out. Example: three drivers,
        // one disconnects (counted in both disconnectedPlayers and outOfRace), then two retire: 2
        // + 1 - 3 = 0, so the game is cancelled.
        if (DriversInRace() + disconnectedPlayers.Count - outOfRace.Count <= 0)
        {
            CancelGameRequest();
        }

        StartCoroutine(UpdateRaceResults());
    }

    /// <summary>
    /// Only the master client asks the server to cancel, using the room's C7 value. On success it
    /// broadcasts GameCancelled to everyone, itself included. On failure it shows an error whose
    /// button disconnects and loads scene 0.
    /// </summary>
    private void CancelGameRequest()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            int gamePlayID = (int)PhotonNetwork.CurrentRoom.CustomProperties["C7"];
            InfoControl.webAPIServives.CancelGame(gamePlayID, delegate (string responseSuccess)
                {

                    photonView.RPC("GameCancelled", RpcTarget.All, PhotonNetwork.LocalPlayer.ActorNumber);
                },
                delegate (string responseFail)
                {
                    msgTxt.text = "<b><color=#ff7700>Game Error!</color></b>" +
                                    "\n\nSomething is wrong. Please try again later.";
                    msgTxt.transform.parent.gameObject.SetActive(true);
                    msgTxt.transform.parent.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() =>
                    {
                        PhotonNetwork.Disconnect();
                        PhotonNetwork.LoadLevel(0);
                    });
                });
        }
    }

    /// <summary>
    /// Counts players of type 1 in the full PlayerList, the local player included. The type is
    /// parsed from its string form, so it works whatever numeric type is stored.
    /// </summary>
    private int DriversInRace()
    {
        int d = 0;
        foreach (var p in PhotonNetwork.PlayerList)
        {
            if (p.CustomProperties.ContainsKey("type") && int.Parse(p.CustomProperties["type"].ToString()) == 1)
            {
                d++;
            }
        }

        return d;
    }

    /// <summary>
    /// Only the weather value is used, and the indicator is refreshed. The sender and gear are
    /// ignored.
    /// </summary>
    [PunRPC]
    public void UseWeatherStratPart(int senderID, int gear, int weather)
    {
        weatherID = weather;
        SwitchWeather();
    }

    /// <summary>
    /// Replaces the pit order. The ID at index i owns Pit_i; a missing pit is skipped but still
    /// uses up its index. Each present player's pit gets the color texture and nickname, and a car
    /// is created there. Cars that already exist are not moved, since CreatePlayer returns null for
    /// them.
    /// </summary>
    [PunRPC]
    public void UpdatePlayerIDs(int[] IDs)
    {
        playerIDs = new List<int>(IDs);
        int pitIndex = 0;
        foreach (var ID in playerIDs)
        {
            var playerPit = PitAt(pitIndex);
            pitIndex++;
            if (playerPit == null)
            {
                continue;
            }

            Player player = PlayerWithID(ID);
            if (player != null)
            {
                int cID = (int)player.CustomProperties["color"];
                if (cID < 0) cID = 0;
                playerPit.transform.parent.parent.GetComponent<MeshRenderer>().material.mainTexture =
                    carColors[cID];

                //Nick
                playerPit.transform.GetChild(0).GetChild(0).GetComponent<TextMesh>().text = player.NickName;

                GameObject newPlayer = CreatePlayer(ID, playerPit.transform.position);
                if (newPlayer != null)
                {
                    newPlayer.GetComponent<MultiplayerOpponent>().targetPos = playerPit.transform.position;
                }
            }
        }
    }

    /// <summary>
    /// Linear search of the room's PlayerList. It returns null once the actor has left.
    /// </summary>
    public Player PlayerWithID(int id)
    {
        foreach (Player p in PhotonNetwork.PlayerList)
        {
            if (p.ActorNumber == id)
            {
                return p;
            }
        }

        return null;
    }    

    /// <summary>
    /// Spectators leaving are ignored. Dictionary.Add throws if the same actor is reported twice.
    /// The cancel check runs before the leaver is added to outOfRace. Their car, which must exist,
    /// is then parked at its pit.
    /// </summary>
    private void OnPhotonPlayerDisconnected(Player otherPlayer)
    {
        if (otherPlayer.CustomProperties.ContainsKey("type"))
        {
            int playerType = (int)otherPlayer.CustomProperties["type"];
            if (playerType == 2)//PlayerType 1 = player and PlayerType 2 = spectator
            {
                return;
            }
        }

        disconnectedPlayers.Add(otherPlayer.ActorNumber, otherPlayer.NickName);

        if (DriversInRace() + disconnectedPlayers.Count - outOfRace.Count <= 0)
        {
            CancelGameRequest();
        }

        if (outOfRace.ContainsKey(otherPlayer.ActorNumber) == false)
        {
            outOfRace.Add(otherPlayer.ActorNumber, "Disconnected");
            GameObject p = PitAt(playerIDs.IndexOf(otherPlayer.ActorNumber));
            MultiplayerOpponent opp = gamePlayers[otherPlayer.ActorNumber].GetComponent<MultiplayerOpponent>();
            opp.UpdatePositionImmediate(p.transform.position);
            opp.UpdateRotationImmediate(0);
            opp.targetPos = p.transform.position;
            opp.targetAngle = 0;
        }
    }
    #endregion
}
