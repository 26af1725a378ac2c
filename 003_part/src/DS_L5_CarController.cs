/*
 * Drives the player's car in a turn-based racing level on a track of waypoints. Keyboard keys and
 * the 3D and HUD buttons all pass through Steering_Btn_Call. It checks movement, crash state,
 * remaining moves and the bots' turn, then either shifts the gear or hands a named move and the
 * gear to the path detector, while updating speed, stats and chase credits. Update and LateUpdate
 * animate the turn, the tyres, the move-indicator lights and the camera. Trigger callbacks track
 * the current and previous waypoint, turn curb and bot collisions into CrashRules, and handle pit
 * and garage entry, sector times and lap counting. Shared state lives in this class's fields and
 * in the DS_L5_GameController and Communication.InfoControl singletons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class DS_L5_CarController : MonoBehaviour
{
    /// <summary>
    /// Static handle to this controller. Awake sets it only while it is still null, so the first
    /// instance to wake keeps it.
    /// </summary>
    public static DS_L5_CarController ins;
    /// <summary>
    /// Half-period of one brake-light flash in scaled seconds. BrakeLightCall waits this long once
    /// lit and once dark, so with 0.1 each flash takes 0.2 s.
    /// </summary>
    [SerializeField] float bl_delay = 0.1f;
    /// <summary>
    /// Number of flashes per accepted brake press. With the defaults, 5 × 0.2 s gives about one
    /// second of blinking.
    /// </summary>
    [SerializeField] int bl_freq = 5;

    [Header("Brake Light")]
    public GameObject brakeLight;
    [Header("Car Bodies")]
    public GameObject CarBodyInner;
    public GameObject CarBodyOuter;

    public GameObject CarCamera;
    public GameObject CrashCamera;

    public GameObject CP_Inner;
    public GameObject CP_Outer;
    public GameObject CP_Pit;

    [Header("Camera Controls")] public float smoothTime = 0.1f;
    public float distance = 0.2f;
    Vector3 hit_position = Vector3.zero;
    Vector3 current_position = Vector3.zero;
    Vector3 camera_position = Vector3.zero;
    /// <summary>
    /// SmoothDamp velocity shared by every camera position target (CP_Inner, CP_Pit, CP_Outer).
    /// Switching targets keeps the current velocity, so the camera eases across instead of
    /// restarting from rest.
    /// </summary>
    Vector3 velocity = Vector3.zero;
    /// <summary>
    /// When true, the outer body is shown and LateUpdate follows CP_Outer with drag panning. When
    /// false, the inner body is shown and the camera follows CP_Inner or CP_Pit. Start sets it true
    /// and then toggles it, so the race opens with the inner body.
    /// </summary>
    public bool IsInnerView = false;

    /// <summary>
    /// Drag state for camera panning. Slot 0 holds the pointer position from the previous panning
    /// frame and is nulled whenever panning stops. Slot 1 is kept null. A null slot 0 makes the
    /// next panning frame only record a start point instead of moving the camera.
    /// </summary>
    private Vector2?[] oldTouchPositions = {
        null,
        null
    };
    private Vector2 oldTouchVector;
    private float oldTouchDistance;
    /// <summary>
    /// True while the car is inside the garage trigger. It blocks all keyboard input in Update, and
    /// LateUpdate eases the camera to CP_Pit instead of CP_Inner.
    /// </summary>
    public bool PitStopView = false;
    /// <summary>
    /// When set, LateUpdate spins the first child of the outer body every frame.
    /// </summary>
    public bool StartRolling = false;
    public bool IsMirrorLook = false;
    public Vector3 CrashCamDistance;

    /// <summary>
    /// Shown by Move_Car for a valid move and hidden again in Reset_Path_Detector.
    /// </summary>
    [SerializeField] GameObject TyerSmoke;
    /// <summary>
    /// Track material whose _ScrollSpeed and _ScrollAngle fake motion. Start replaces the Inspector
    /// value with the material held by Communication.InfoControl.
    /// </summary>
    [SerializeField] Material lanePiece_material;

    public DS_L5_CarPathFollow CarMovement_SCR;

    public GameObject Path_Detector_GO;
    public DS_L5_PathDetector Path;

    [Header("3D Buttons")]
    public GameObject Brake_Btn_B;

    public GameObject Speed_Btn_S, Forward_Btn_F;
    public GameObject Switch_Lan_Left_Btn_L1, Turn_Left_Btn_L2;
    public GameObject Switch_Lan_Right_Btn_R1, Turn_Right_Btn_R2;
    public GameObject SP_Btn, TV_Btn;

    /// <summary>
    /// Read by Move_Car. True adds smoke, track scrolling and wheel spin to the move; false moves
    /// the car without those effects.
    /// </summary>
    public bool IsValidMove;

    [Header("Switching Materials For Buttons")]
    public Material Button_Mat;
    public Material Button_Mat_Pressed;
    public Texture RearGearButton_Texture;
    public Texture NormalGearButton_Texture;
    public bool IsRearGear = false;

    [Header("Car Controlls")]
    public int Gear_Multiplyer;
    /// <summary>
    /// CG is the committed gear, copied from Gear_Multiplyer only in UpdateGear. Check_Gear_Limit
    /// derives PG (the lowest gear the brake may reach) and NG (the highest the speeder may reach)
    /// from CG, one step either side of it.
    /// </summary>
    public int CG, NG, PG = 0;
    /// <summary>
    /// IsTurnAllowed and IsLaneShiftAllowed are set together with the visibility of the turn and
    /// lane-shift buttons in Deativate_Steering_Btn, and they gate keys A/D and Q/E. IsSpeeder and
    /// IsBreaker record the last gear press and are cleared by Reset_Position_AfterCrash.
    /// </summary>
    private bool IsSpeeder, IsBreaker, IsTurnAllowed, IsLaneShiftAllowed;
    /// <summary>
    /// Rotate_Angle is the yaw that Update slerps the body toward during a turn. Moves_Count and
    /// No_Of_Spaces_Moved are the running totals behind Calculate_Speed, and both start at 1.
    /// </summary>
    public float Rotate_Angle = 0, Moves_Count = 1, No_Of_Spaces_Moved = 1;
    private bool IsRotating = false;
    /// <summary>
    /// Start sets IsCrashed true, so Steering_Btn_Call ignores input until
    /// Reset_Position_AfterCrash clears it. CrashRules only acts while it is false.
    /// CheckSpeederAfterCrash limits speeder presses to reaching gear 1 until the next driving
    /// move.
    /// </summary>
    public bool IsCrashed, IsCrashPanelActive = false, CheckSpeederAfterCrash = false;

    public GameObject Tyer_L, Tyer_R, Steering_GO;
    /// <summary>
    /// Steering target for the front tyres. In this class it only ever holds 0, -30 or 30.
    /// </summary>
    private float Tyer_angle = 0;
    /// <summary>
    /// While true, LateUpdate spins the wheel meshes.
    /// </summary>
    private bool isTyerMove = false;

    /// <summary>
    /// Remaining moves, shown as fuel. From DS_Level 3, each driving button uses one and
    /// Refill_Fuel restores 55. At 0 or below, the next press that passes the movement and crash
    /// checks ends the race.
    /// </summary>
    public float Allowed_Move_Count = 55f;
    /// <summary>
    /// Lap number that per-lap stats are filed under. OnTriggerExit raises it to MyCurrentLap after
    /// storing the finished lap's figures.
    /// </summary>
    public int ActualLap = 1;
    private bool IsTyerTurning = false, IsLeftTyer;

    /// <summary>
    /// Text handed to EndGame_UI. Start sets the default and the run-dry branch replaces it.
    /// </summary>
    public string EndGame_Message;
    /// <summary>
    /// Set by EndGame. It makes Update creep the outer body forward and stops a second run-dry
    /// ending.
    /// </summary>
    public bool IsGameEnd;

    /// <summary>
    /// Crashes in this race. It picks the crash message, hides lane shifting after gear changes,
    /// and allows chase credits only while it is 0. EndGame resets it.
    /// </summary>
    public int CrashCount;

    /// <summary>
    /// Last waypoint entered through a wp, goline, pit_f or pit_r trigger. Reset_Path_Detector
    /// snaps the detector onto it.
    /// </summary>
    public Transform CurruntPolygon;
    /// <summary>
    /// Waypoint entered before CurruntPolygon. A collision with a stationary bot rolls the car back
    /// to it.
    /// </summary>
    public Transform PreviousPolygon;
    /// <summary>
    /// Yaw the path detector is set to after each move: the detector's yaw ±60, without rounding.
    /// LateUpdate also uses it as the camera yaw while panning.
    /// </summary>
    public float RotationAngle_WP;

    public string Next_Path_Name;

    private float z;

    [Header("Move Indicators light")]
    public GameObject MI_Btn_0;

    /// <summary>
    /// Countdown lights. Move_Indicator_Activate lights 0–5, and Update turns them off one by one
    /// before lighting 6.
    /// </summary>
    public GameObject MI_Btn_1, MI_Btn_2, MI_Btn_3, MI_Btn_4, MI_Btn_5, MI_Btn_6;
    /// <summary>
    /// Seconds since the last indicator step; reset to 0 at each step.
    /// </summary>
    private float MI_T = 0;
    /// <summary>
    /// Step of the ten-step indicator cycle, from 0 to 9.
    /// </summary>
    public int Currunt_MI = 0;
    private bool IsMIOn = false;
    public AudioClip MI_Warning_SFX;

    [Header("Speed Calculation")]
    public float Speed;

    [Header("Audio Sources")]
    public AudioSource Crash_SFX;

    [Header("Win Checks")]
    public int MyCurrentLap = 0;
    /// <summary>
    /// Armed when the car leaves an allowlap trigger and used up by the next upgradelap exit, so a
    /// lap only counts after allowlap has been passed.
    /// </summary>
    public bool IsLapUpgradAllowed;
    /// <summary>
    /// SmoothDamp velocity for the camera pitch while panning.
    /// </summary>
    float yVelocity;

    [Header("Successfull Moves")]
    public int SuucessMoveCount = 0;
    /// <summary>
    /// Node number of the player car on the track. It is compared with the bots' node Number for
    /// race position and chase credits.
    /// </summary>
    public int MyCarNodePosition;

    /// <summary>
    /// Driving moves made. While it is 0, speeder and brake presses are ignored, and a crash on the
    /// first move sets it back to 0.
    /// </summary>
    public int MoveCounter;
    /// <summary>
    /// Copied from Communication.InfoControl.DS_LVL in Start. From 3 up, moves use fuel, and one
    /// more than it is the level synced when the car runs dry.
    /// </summary>
    public int DS_Level = 0;

    [Space(10)]
    public int Tyer_Type;

    public MeshRenderer Left_Front_Tyer_Renderer, Left_Back_Tyer_Renderer, Left_Front_Tyer_Ad, Left_Back_Tyer_Ad, LF1_Tyer_Renderer, Garage_Tyer_Rend, Garage_Tyer_Ad, Right_Front_Tyer_Renderer, Right_Back_Tyer_Renderer, Right_Front_Tyer_Ad, Right_Back_Tyer_Ad, RF1_Tyer_Renderer;
    [Space(10)]
    public Material Rain_Tyer_Mat, Sun_Tyer_Mat, Cloud_Tyer_Mat;
    public GameObject wrong_tyer_txt;
    /// <summary>
    /// Shown at Start and on every upgradelap crossing; hidden on entering a pit_r trigger.
    /// </summary>
    public GameObject BlockPit_GO;

    /// <summary>
    /// Highest speed and gear reached in the current lap. Both are reported and reset to 0 when
    /// ActualLap advances.
    /// </summary>
    public int MaxSpeedInLap = 0, MaxGearUsedInLap = 0;

    /// <summary>
    /// Unity runs Awake before any Start in the loaded scene, so ins is set before Start methods
    /// read it.
    /// </summary>
    private void Awake()
    {
        if (ins == null)
        {
            ins = this;
        }
    }

    /// <summary>
    /// Prepares the car for a new race. Order matters: components are looked up before they are
    /// used, TopViewButton runs right after IsInnerView is set true, and lanePiece_material is
    /// replaced before RotateTrackEffect writes to it.
    /// </summary>
    void Start()
    {
        // Time.timeScale is global and survives loading a scene, while EndGame and CrashRules
        // leave it slowed.
        Time.timeScale = 1;
        DS_Level = Communication.InfoControl.DS_LVL;
        CarMovement_SCR = GetComponent<DS_L5_CarPathFollow>();

        Path = Path_Detector_GO.GetComponent<DS_L5_PathDetector>();

        Moves_Count = 1;
        No_Of_Spaces_Moved = 1;

        EndGame_Message = "Wrong Move Try Again";

        IsInnerView = true;
        PitStopView = false;

        CrashCamera.SetActive(false);
        CarCamera.SetActive(true);

        StartRolling = false;

        // IsInnerView was just set true, so this toggle shows the inner body, hides the TV and
        // leaves IsInnerView false.
        TopViewButton();

        // Copies the Inspector gear into CG, so Check_Gear_Limit starts from it.
        UpdateGear();

        // Locks Steering_Btn_Call until Reset_Position_AfterCrash clears the flag.
        IsCrashed = true;
        Crash_SFX.Stop();

        CarMovement_SCR.CheckCarMovement = false;

        // Both button materials start with the normal-gear texture. Braking to gear 0 swaps them
        // to the reverse texture.
        Button_Mat.mainTexture = NormalGearButton_Texture;
        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;

        MyCurrentLap = 0;
        IsLapUpgradAllowed = false;
        MoveCounter = 0;

        DS_L5_GameController.ins.FuelText(Allowed_Move_Count.ToString());

        // Races start on rain tyres (case 1).
        Change_Tyers(1);
        BlockPit_GO.SetActive(true);

        isTyerMove = false;

        lanePiece_material = Communication.InfoControl.lanePiece_material;
        // Aligns the scroll direction with the car's starting yaw. It has to follow the assignment
        // above because it writes to that material.
        RotateTrackEffect(transform.localEulerAngles.y);

        TyerSmoke.SetActive(false);
        // The track stands still until Move_Car sets the scroll speed to 0.3.
        lanePiece_material.SetFloat("_ScrollSpeed", 0f);
        brakeLight.SetActive(false);
    }

    /// <summary>
    /// WaitForSeconds runs on scaled time, so any slowed time scale stretches the blinking by the
    /// same factor.
    /// </summary>
    IEnumerator BrakeLightCall()
    {
        for (int i = 0; i < bl_freq; i++)
        {
            brakeLight.SetActive(true);
            yield return new WaitForSeconds(bl_delay);
            brakeLight.SetActive(false);
            yield return new WaitForSeconds(bl_delay);
        }
    }

    /// <summary>
    /// Converts the car yaw to a scroll angle as 90 − yaw. For example, yaw 0 gives 90, yaw 60
    /// gives 30 and yaw 240 gives −150.
    /// </summary>
    void RotateTrackEffect(float rotAngle)
    {
        float newAngle = -(rotAngle - 90);
        lanePiece_material.SetFloat("_ScrollAngle", newAngle);
    }

    /// <summary>
    /// Starts a self-repeating loop: MoveBot calls back here after its wait, so bot turns are
    /// handed out every 1.5 scaled seconds for as long as the object runs coroutines.
    /// </summary>
    public void StartBotMove()
    {
        float moveTimer = 1.5f;
        StartCoroutine(MoveBot(moveTimer));
    }

    /// <summary>
    /// Under the 0.001 time scale set by CrashRules, the 1.5 s wait lasts about 1500 real seconds,
    /// so bot turns effectively pause until time is restored.
    /// </summary>
    IEnumerator MoveBot(float timmer)
    {
        Debug.Log("Bot Next Move: " + timmer);
        yield return new WaitForSeconds(timmer);

        DS_L5_GameController.ins.AI.AssignTurnToBots();
        StartBotMove();
    }

    /// <summary>
    /// Restores 55 moves and refreshes the fuel display. The popups at 10 and 5 can then appear
    /// again as moves are used.
    /// </summary>
    public void Refill_Fuel()
    {
        Allowed_Move_Count = 55;
        DS_L5_GameController.ins.FuelText(Allowed_Move_Count.ToString());
    }

    /// <summary>
    /// Puts one compound on every tyre renderer, including the garage display, and tints the Ad
    /// renderers: 1 blue, 2 grey, 3 yellow. Any other value changes no material, but Tyer_Type
    /// still takes the value. Reading Renderer.material gives each renderer its own material
    /// instance, so each tint affects only that renderer.
    /// </summary>
    public void Change_Tyers(int Tyer)
    {
        switch (Tyer)
        {
            case (1):
                //Rain
                Left_Front_Tyer_Renderer.material = Rain_Tyer_Mat;
                Left_Back_Tyer_Renderer.material = Rain_Tyer_Mat;
                Right_Front_Tyer_Renderer.material = Rain_Tyer_Mat;
                Right_Back_Tyer_Renderer.material = Rain_Tyer_Mat;
                LF1_Tyer_Renderer.material = Rain_Tyer_Mat;
                RF1_Tyer_Renderer.material = Rain_Tyer_Mat;
                Garage_Tyer_Rend.material = Rain_Tyer_Mat;
                Garage_Tyer_Ad.material.color = new Color(0, 0.5f, 1);
                Left_Front_Tyer_Ad.material.color = new Color(0, 0.5f, 1);
                Left_Back_Tyer_Ad.material.color = new Color(0, 0.5f, 1);
                Right_Front_Tyer_Ad.material.color = new Color(0, 0.5f, 1);
                Right_Back_Tyer_Ad.material.color = new Color(0, 0.5f, 1);
                Tyer_Type = Tyer;
                break;
            case (2):
                // Cloud
                Left_Front_Tyer_Renderer.material = Cloud_Tyer_Mat;
                Left_Back_Tyer_Renderer.material = Cloud_Tyer_Mat;
                Right_Front_Tyer_Renderer.material = Cloud_Tyer_Mat;
                Right_Back_Tyer_Renderer.material = Cloud_Tyer_Mat;
                LF1_Tyer_Renderer.material = Cloud_Tyer_Mat;
                RF1_Tyer_Renderer.material = Cloud_Tyer_Mat;
                Garage_Tyer_Rend.material = Cloud_Tyer_Mat;
                Garage_Tyer_Ad.material.color = Color.grey;
                Left_Front_Tyer_Ad.material.color = Color.grey;
                Left_Back_Tyer_Ad.material.color = Color.grey;
                Right_Front_Tyer_Ad.material.color = Color.grey;
                Right_Back_Tyer_Ad.material.color = Color.grey;
                Tyer_Type = Tyer;
                break;
            case (3):
                // Sun
                Left_Front_Tyer_Renderer.material = Sun_Tyer_Mat;
                Left_Back_Tyer_Renderer.material = Sun_Tyer_Mat;
                Right_Front_Tyer_Renderer.material = Sun_Tyer_Mat;
                Right_Back_Tyer_Renderer.material = Sun_Tyer_Mat;
                LF1_Tyer_Renderer.material = Sun_Tyer_Mat;
                RF1_Tyer_Renderer.material = Sun_Tyer_Mat;
                Garage_Tyer_Rend.material = Sun_Tyer_Mat;
                Garage_Tyer_Ad.material.color = Color.yellow;
                Left_Front_Tyer_Ad.material.color = Color.yellow;
                Left_Back_Tyer_Ad.material.color = Color.yellow;
                Right_Front_Tyer_Ad.material.color = Color.yellow;
                Right_Back_Tyer_Ad.material.color = Color.yellow;
                Tyer_Type = Tyer;
                break;
        }
        Tyer_Type = Tyer;
    }

    public void WrongTyerTxt(bool Show)
    {
        wrong_tyer_txt.SetActive(Show);
    }

    /// <summary>
    /// Speed is the average number of spaces per move × 100. Trace from the start values of 1 space
    /// and 1 move: F at gear 2 gives 3/2 → 150. The indicator's idle step then adds a move with no
    /// spaces, giving 3/3 → 100. MaxSpeedInLap stores the value truncated to an int.
    /// </summary>
    void Calculate_Speed(int CurruntSpaces)
    {
        No_Of_Spaces_Moved += CurruntSpaces;
        Moves_Count++;
        Speed = ((No_Of_Spaces_Moved / Moves_Count) * 100);
        DS_L5_GameController.ins.HUD_Speedometer_text.text = Speed.ToString("F0");

        if (MaxSpeedInLap < Speed) MaxSpeedInLap = (int)Speed;
    }

    /// <summary>
    /// Restarts the countdown at step 0 with the warning sound stopped. Update then advances one
    /// step every 0.4 s.
    /// </summary>
    void Move_Indicator_Activate()
    {
        Currunt_MI = 0;
        IsMIOn = true;
        DS_L5_GameController.ins.StopSound();

        MI_Btn_0.SetActive(true);
        MI_Btn_1.SetActive(true);
        MI_Btn_2.SetActive(true);
        MI_Btn_3.SetActive(true);
        MI_Btn_4.SetActive(true);
        MI_Btn_5.SetActive(true);
        MI_Btn_6.SetActive(false);
    }

    /// <summary>
    /// Puts the car and the path detector back on Path.Last_Destination_WP, facing Rotate_Angle. It
    /// also returns to forward gear 1 and clears the crash flags so Steering_Btn_Call accepts input
    /// again. Moving the detector together with the car keeps the next move starting from the same
    /// spot.
    /// </summary>
    public void Reset_Position_AfterCrash()
    {
        // UpdateGear makes CG 1, so the next Check_Gear_Limit gives PG 0 and NG 2.
        Gear_Multiplyer = 1;
        UpdateGear();
        Path_Detector_GO.transform.position = Path.Last_Destination_WP.position;
        transform.transform.position = Path.Last_Destination_WP.position;
        Path_Detector_GO.transform.eulerAngles = new Vector3(0, Rotate_Angle, 0);
        transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
        IsSpeeder = false;
        IsBreaker = false;
        IsCrashed = false;
        CarMovement_SCR.CheckCarMovement = true;

        Path.Path_Nulled();

        if (IsRearGear)
        {
            Button_Mat.mainTexture = NormalGearButton_Texture;
            Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
            IsRearGear = false;
        }

        // Undoes the 0.001 time scale that CrashRules set.
        Time.timeScale = 1;


        RotateTrackEffect(Rotate_Angle);

        isTyerMove = true;
    }

    /// <summary>
    /// Commits the working gear as CG and tracks the lap's highest gear. The PG/NG limits only move
    /// when this runs.
    /// </summary>
    public void UpdateGear()
    {
        CG = Gear_Multiplyer;

        if (MaxGearUsedInLap < Gear_Multiplyer) MaxGearUsedInLap = Gear_Multiplyer;
    }

    void Update()
    {
        #region Car_Rotation

        // While Rotate_Wait holds IsRotating for 0.5 s, the body closes a deltaTime × 6 fraction
        // of the remaining angle each frame. At 60 fps that covers about 96% of the turn.
        if (IsRotating)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, Rotate_Angle, 0), Time.deltaTime * 6);
        }

        // Tyres and steering wheel follow Tyer_angle until Reset_Tyer_Rotation clears the flag at
        // the end of Rotate_Wait.
        if (IsTyerTurning)
        {
            Rotate_Tires(IsLeftTyer);
        }

        #endregion

        // After the race ends, the outer body moves forward one unit per scaled second. Once
        // wait_endgame sets the time scale to 0.01, that is about 0.01 units per real second.
        if (IsGameEnd)
        {
            CarBodyOuter.transform.Translate(Vector3.forward * Time.deltaTime);
        }

        #region Move_Indicators_Activation

        // Countdown cycle: steps 0–5 each switch one light off, step 6 lights the last one, steps
        // 7–8 are pauses and step 9 relights everything. A full cycle takes a little over 4 s and
        // repeats until the next move restarts it.
        if (IsMIOn)
        {
            MI_T += Time.deltaTime;

            // A step fires only after more than 0.4 s, and the Currunt_MI < 10 check keeps the
            // switch within steps 0–9.
            if (MI_T > 0.4f && Currunt_MI < 10)
            {
                switch (Currunt_MI)
                {
                    case (0):
                        {
                            MI_Btn_0.SetActive(false);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        }
                    case (1):
                        {
                            MI_Btn_1.SetActive(false);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        }
                    case (2):
                        {
                            MI_Btn_2.SetActive(false);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        }
                    case (3):
                        {
                            MI_Btn_3.SetActive(false);
                            // The warning sound starts here, halfway through the countdown, and
                            // step 6 stops it.
                            DS_L5_GameController.ins.PlaySound(MI_Warning_SFX, true);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        }
                    case (4):
                        {
                            MI_Btn_4.SetActive(false);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        }
                    case (5):
                        {
                            MI_Btn_5.SetActive(false);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        }
                    case (6):
                        {
                            MI_Btn_6.SetActive(true);
                            DS_L5_GameController.ins.StopSound();
                            // Counts an idle move with zero spaces, so waiting lowers the average
                            // speed. For example, 3 spaces over 2 moves (150) becomes 3 over 3
                            // (100) for each full cycle.
                            Calculate_Speed(0);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        }
                    //  Time Delay, start again from first

                    case (7):
                        {
                            // Steps 7 and 8 only pass time, about 0.4 s each.
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        }
                    case (8):
                        {
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        }
                    case (9):
                        {
                            // Step 9 starts the cycle over, the same way Move_Indicator_Activate
                            // does.
                            MI_T = 0;
                            Currunt_MI = 0;
                            IsMIOn = true;
                            DS_L5_GameController.ins.StopSound();

                            MI_Btn_0.SetActive(true);
                            MI_Btn_1.SetActive(true);
                            MI_Btn_2.SetActive(true);
                            MI_Btn_3.SetActive(true);
                            MI_Btn_4.SetActive(true);
                            MI_Btn_5.SetActive(true);
                            MI_Btn_6.SetActive(false);
                            break;
                        }
                }
            }
        }
        #endregion

        #region KeyBoard_Inputs
        // Keys act on release, except the mirror keys. Each key goes through Steering_Btn_Call
        // like the buttons, so the same checks apply. PitStopView blocks all of them.
        if (!PitStopView)
        {
            if (Input.GetKeyUp(KeyCode.W))
            {
                Steering_Btn_Call("F");
            }

            // Turn keys only work while the turn buttons are shown. The same applies to the
            // lane-shift keys below.
            if (IsTurnAllowed)
            {
                if (Input.GetKeyUp(KeyCode.A))
                {
                    Steering_Btn_Call("L2");
                }

                if (Input.GetKeyUp(KeyCode.D))
                {
                    Steering_Btn_Call("R2");
                }
            }

            if (IsLaneShiftAllowed)
            {
                if (Input.GetKeyUp(KeyCode.Q))
                {
                    Steering_Btn_Call("L1");
                }

                if (Input.GetKeyUp(KeyCode.E))
                {
                    Steering_Btn_Call("R1");
                }
            }

            if (Input.GetKeyUp(KeyCode.R))
            {
                Steering_Btn_Call("S");
            }

            if (Input.GetKeyUp(KeyCode.F))
            {
                Steering_Btn_Call("B");
            }

            if (Input.GetKeyUp(KeyCode.Space))
            {
                Steering_Btn_Call("TV");
            }

            // Mirror look is held: pressing Z or X looks to that side, and releasing either key
            // looks ahead again.
            if (Input.GetKeyDown(KeyCode.Z))
            {
                Steering_Btn_Call("LeftMirror");
            }

            if (Input.GetKeyDown(KeyCode.X))
            {
                Steering_Btn_Call("RightMirror");
            }

            if ((Input.GetKeyUp(KeyCode.Z)) || (Input.GetKeyUp(KeyCode.X)))
            {
                Steering_Btn_Call("ResetMirror");
            }

            if (Input.GetKeyUp(KeyCode.Tab))
            {
                Steering_Btn_Call("SP");
            }

            // Crash-panel arrows call the game controller directly instead of Steering_Btn_Call,
            // so they still work while IsCrashed blocks normal input.
            if (IsCrashPanelActive)
            {
                if (Input.GetKeyUp(KeyCode.LeftArrow))
                {
                    DS_L5_GameController.ins.Rotate_After_Crash("l");
                }

                if (Input.GetKeyUp(KeyCode.RightArrow))
                {
                    DS_L5_GameController.ins.Rotate_After_Crash("r");
                }

                if (Input.GetKeyUp(KeyCode.UpArrow))
                {
                    DS_L5_GameController.ins.Rotate_After_Crash("f");
                }
            }
        }
        #endregion
    }

    private void LateUpdate()
    {
        // Turns the second child of each front tyre 10° per frame, so the spin rate depends on
        // frame rate: 600°/s at 60 fps.
        if (isTyerMove)
        {
            Tyer_L.transform.GetChild(1).transform.Rotate(10, 0, 0);
            Tyer_R.transform.GetChild(1).transform.Rotate(-10, 0, 0);
        }

        if (StartRolling)
        {
            // The per-frame step is scaled by Time.time, so the roll speeds up the longer the
            // scene has been running.
            CarBodyOuter.transform.GetChild(0).transform.Rotate(Vector3.down * Time.time * 0.05f);
        }


        if (!IsInnerView)
        {
            if (!PitStopView)
            {
                // Clears the drag state so that the outer view's panning starts fresh next time.
                if (Input.touchCount == 0)
                {
                    oldTouchPositions[0] = null;
                    oldTouchPositions[1] = null;
                }

                CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Inner.transform.position, ref velocity, smoothTime);
                // While the car is turning, only the position follows CP_Inner. The rotation
                // resumes easing when Rotate_Wait ends.
                if (!IsRotating)
                    CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Inner.transform.rotation, Time.deltaTime * 10);
            }
            else
            {
                CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Pit.transform.position, ref velocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Pit.transform.rotation, Time.deltaTime * 5);
            }
        }
        else
        {
            // Mouse button 1 is the right button in Unity.
            int button = 1;

            // Without a two-finger touch or a right-drag, the camera eases back to CP_Outer and
            // the drag state is cleared.
            if (Input.touchCount < 2 && !Input.GetMouseButton(button))
            {
                oldTouchPositions[0] = null;
                oldTouchPositions[1] = null;
                CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Outer.transform.position, ref velocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Outer.transform.rotation, Time.deltaTime * 10);
            }
            else
            {
                if (Input.touchCount > 1)
                {
                    // Slot 1 stays null in this class, so this branch only records the first
                    // pointer position after panning starts.
                    if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                    {
                        oldTouchPositions[0] = Input.GetTouch(0).position;
                        oldTouchPositions[1] = null;
                    }
                    else
                    {
                        Vector2 newTouchPosition = Input.GetTouch(0).position;

                        // Turns the drag into a world offset: pixel delta × orthographicSize ÷
                        // pixelHeight × 10, along the camera's own axes. Old minus new moves the
                        // camera against the finger. For example, size 5, 1000 px tall and a 100
                        // px drag give 5 units. The figures come from Camera.main, not from
                        // CarCamera.
                        CarCamera.transform.position += CarCamera.transform.TransformDirection(((oldTouchPositions[0] - newTouchPosition) * Camera.main.orthographicSize / Camera.main.pixelHeight * 10).Value);

                        oldTouchPositions[0] = newTouchPosition;
                    }

                    // Pitch eases toward 60° while yaw is fixed to RotationAngle_WP, so panning
                    // looks down along the car's track direction.
                    float rotaX = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60, ref yVelocity, smoothTime);

                    CarCamera.transform.rotation = Quaternion.Euler(rotaX, RotationAngle_WP, 0);
                }

                // Right-drag pans the same way with the mouse. Touch and mouse can both act in the
                // same frame.
                if (Input.GetMouseButton(button))
                {
                    if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                    {
                        oldTouchPositions[0] = (Vector2)Input.mousePosition;
                        oldTouchPositions[1] = null;
                    }
                    else
                    {
                        Vector2 newTouchPosition = (Vector2)Input.mousePosition;

                        CarCamera.transform.position += CarCamera.transform.TransformDirection(((oldTouchPositions[0] - newTouchPosition) * Camera.main.orthographicSize / Camera.main.pixelHeight * 10).Value);

                        oldTouchPositions[0] = newTouchPosition;
                    }

                    float rotaX = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60, ref yVelocity, smoothTime);

                    CarCamera.transform.rotation = Quaternion.Euler(rotaX, RotationAngle_WP, 0);
                }
            }
        }
    }

    /// <summary>
    /// Swaps the body and TV state: IsInnerView true shows the outer body and sets the flag to
    /// false, and the other way round.
    /// </summary>
    public void TopViewButton()
    {
        if (IsInnerView)
        {
            CarBodyOuter.SetActive(false);
            CarBodyInner.SetActive(true);
            DS_L5_GameController.ins.Show_Tv(false);
            IsInnerView = false;
        }
        else
        {
            CarBodyInner.SetActive(false);
            CarBodyOuter.SetActive(true);
            DS_L5_GameController.ins.Show_Tv(true);
            IsInnerView = true;
        }
    }

    /// <summary>
    /// Sets the target to −30 for left or +30 for right. The checks only push the value outward, so
    /// an angle already beyond the limit stays. Update calls this every frame while turning, easing
    /// each part by deltaTime × 3. The steering wheel keeps its 22° tilt and rolls against the tyre
    /// angle.
    /// </summary>
    public void Rotate_Tires(bool IsLeft)
    {
        if (IsLeft)
        {
            if (Tyer_angle > -30)
            {
                Tyer_angle = -30;
            }
        }
        else
        {
            if (Tyer_angle < 30)
            {
                Tyer_angle = 30;
            }
        }


        Steering_GO.transform.localRotation = Quaternion.Slerp(Steering_GO.transform.localRotation, Quaternion.Euler(22, 0, -Tyer_angle), Time.deltaTime * 3);
        Tyer_L.transform.localRotation = Quaternion.Slerp(Tyer_L.transform.localRotation, Quaternion.Euler(0, Tyer_angle, 0), Time.deltaTime * 3);
        Tyer_R.transform.localRotation = Quaternion.Slerp(Tyer_R.transform.localRotation, Quaternion.Euler(0, Tyer_angle, 0), Time.deltaTime * 3);

    }

    /// <summary>
    /// Snaps the tyres and steering wheel straight. If the top-view panel is active, it shows that
    /// panel's children 1 and 6 again.
    /// </summary>
    void Reset_Tyer_Rotation()
    {
        IsTyerTurning = false;
        Tyer_angle = 0;
        Steering_GO.transform.localEulerAngles = new Vector3(22, 0, 0);
        Tyer_L.transform.localEulerAngles = Vector3.zero;
        Tyer_R.transform.localEulerAngles = Vector3.zero;

        if (DS_L5_GameController.ins.TopView_Pannel.activeSelf)
        {
            DS_L5_GameController.ins.TopView_Pannel.transform.GetChild(1).gameObject.SetActive(true);
            DS_L5_GameController.ins.TopView_Pannel.transform.GetChild(6).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Snaps a proposed yaw to a multiple of Round_Multiplyer (60 when called from Rotate_Car). The
    /// bands are open intervals that do not overlap, and CarRotation is not changed, so at most one
    /// band assigns Rotate_Angle. Values exactly on a boundary (0, 60, 120, …) or outside −60…420
    /// keep the Rotate_Angle the caller set.
    /// </summary>
    void RoundingRotation(float CarRotation, float Round_Multiplyer)
    {
        float A_Start = 0;
        float A_Mid = -30;
        float A_End = -60;

        // This band handles a left turn starting near 0. For example, −10 becomes 0 and −45
        // becomes 300, the same heading written as a positive angle.
        if (CarRotation > A_End && CarRotation < A_Start)
        {
            if (CarRotation > A_Mid)
            {
                Rotate_Angle = A_Start;
            }
            else
            {
                Rotate_Angle = 300;
            }
            Debug.Log("Rounding Rotation 0 : " + A_End.ToString() + " " + A_Mid.ToString() + " " + A_Start.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }

        // From here, each band spans one Round_Multiplyer and splits at its midpoint. With 60:
        // (0,60) splits at 30, (60,120) at 90, and so on up to (360,420) at 390. For example,
        // 178.7 lies in (120,180) above 150, so it becomes 180.
        float B_Start = 0;
        float B_Mid = Round_Multiplyer / 2;
        float B_End = Round_Multiplyer;

        if (CarRotation > B_Start && CarRotation < B_End)
        {
            if (CarRotation > B_Mid)
            {
                Rotate_Angle = B_End;
            }
            else
            {
                Rotate_Angle = B_Start;
            }
            Debug.Log("Rounding Rotation 1 : " + B_Start.ToString() + " " + B_Mid.ToString() + " " + B_End.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }

        float C_Start = B_End;
        float C_Mid = B_Mid + Round_Multiplyer;
        float C_End = B_End + Round_Multiplyer;

        if (CarRotation > C_Start && CarRotation < C_End)
        {
            if (CarRotation > C_Mid)
            {
                Rotate_Angle = C_End;
            }
            else
            {
                Rotate_Angle = C_Start;
            }
            Debug.Log("Rounding Rotation 2 : " + C_Start.ToString() + " " + C_Mid.ToString() + " " + C_End.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }

        float D_Start = C_End;
        float D_Mid = C_Mid + Round_Multiplyer;
        float D_End = C_End + Round_Multiplyer;

        if (CarRotation > D_Start && CarRotation < D_End)
        {
            if (CarRotation > D_Mid)
            {
                Rotate_Angle = D_End;
            }
            else
            {
                Rotate_Angle = D_Start;
            }
            Debug.Log("Rounding Rotation 3 : " + D_Start.ToString() + " " + D_Mid.ToString() + " " + D_End.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }

        float E_Start = D_End;
        float E_Mid = D_Mid + Round_Multiplyer;
        float E_End = D_End + Round_Multiplyer;

        if (CarRotation > E_Start && CarRotation < E_End)
        {
            if (CarRotation > E_Mid)
            {
                Rotate_Angle = E_End;
            }
            else
            {
                Rotate_Angle = E_Start;
            }
            Debug.Log("Rounding Rotation 4 : " + C_Start.ToString() + " " + C_Mid.ToString() + " " + C_End.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }

        float F_Start = E_End;
        float F_Mid = E_Mid + Round_Multiplyer;
        float F_End = E_End + Round_Multiplyer;

        if (CarRotation > F_Start && CarRotation < F_End)
        {
            if (CarRotation > F_Mid)
            {
                Rotate_Angle = F_End;
            }
            else
            {
                Rotate_Angle = F_Start;
            }
            Debug.Log("Rounding Rotation 5 : " + F_Start.ToString() + " " + F_Mid.ToString() + " " + F_End.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }

        float G_Start = F_End;
        float G_Mid = F_Mid + Round_Multiplyer;
        float G_End = F_End + Round_Multiplyer;

        if (CarRotation > G_Start && CarRotation < G_End)
        {
            if (CarRotation > G_Mid)
            {
                Rotate_Angle = G_End;
            }
            else
            {
                Rotate_Angle = G_Start;
            }
            Debug.Log("Rounding Rotation 6 : " + G_Start.ToString() + " " + G_Mid.ToString() + " " + G_End.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }


        float H_Start = G_End;
        float H_Mid = G_Mid + Round_Multiplyer;
        float H_End = G_End + Round_Multiplyer;

        // The last band catches right turns from just under 360. For example, 361 becomes 360 and
        // 395 becomes Round_Multiplyer (60), not 420.
        if (CarRotation > H_Start && CarRotation < H_End)
        {
            if (CarRotation > H_Mid)
            {
                Rotate_Angle = Round_Multiplyer;
            }
            else
            {
                Rotate_Angle = H_Start;
            }
            Debug.Log("Rounding Rotation 7 : " + H_Start.ToString() + " " + H_Mid.ToString() + " " + H_End.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }
    }

    /// <summary>
    /// Proposes the current eulerAngles.y (0–360) ±60 and rounds it. For example, yaw 118.7 turning
    /// right gives 178.7, which rounds to 180. Yaw exactly 120 turning left gives 60, which matches
    /// no band and is kept. RotationAngle_WP takes the detector's yaw ±60 unrounded.
    /// </summary>
    void Rotate_Car(bool IsLeft)
    {
        float CarRotation = transform.rotation.eulerAngles.y;
        float Allignment_rotation = Path_Detector_GO.transform.rotation.eulerAngles.y;


        if (IsLeft)
        {
            Rotate_Angle = CarRotation - 60;
            RotationAngle_WP = Allignment_rotation - 60;
        }
        else
        {
            Rotate_Angle = CarRotation + 60;
            RotationAngle_WP = Allignment_rotation + 60;
        }

        RoundingRotation(Rotate_Angle, 60);
        Debug.Log("Changing rotation angle : " + Rotate_Angle.ToString());
        // The track scroll follows the rounded heading.
        RotateTrackEffect(Rotate_Angle);

        // Opens the 0.5 s window in which Update slerps the body to Rotate_Angle.
        StartCoroutine(Rotate_Wait(IsLeft));
    }

    /// <summary>
    /// Holds IsRotating for 0.5 scaled seconds. During that window Update turns the body,
    /// LateUpdate holds the inner camera's rotation and Reset_Path_Detector does nothing.
    /// Afterwards the tyres snap straight.
    /// </summary>
    IEnumerator Rotate_Wait(bool IsLeft)
    {
        IsRotating = true;

        yield return new WaitForSeconds(0.5f);

        Reset_Tyer_Rotation();

        IsRotating = false;


    }

    /// <summary>
    /// Maps CG to (PG, NG): 0→(0,1), 1→(0,2), 2→(1,3), 3→(2,4), 4→(3,5), 5→(4,6), 6→(5,6). Any
    /// other CG leaves both values unchanged.
    /// </summary>
    void Check_Gear_Limit()
    {
        switch (CG)
        {
            case (6):
                {
                    PG = 5;
                    NG = 6;
                    break;
                }
            case (5):
                {
                    PG = 4;
                    NG = 6;
                    break;
                }
            case (4):
                {
                    PG = 3;
                    NG = 5;
                    break;
                }
            case (3):
                {
                    PG = 2;
                    NG = 4;
                    break;
                }
            case (2):
                {
                    PG = 1;
                    NG = 3;
                    break;
                }
            case (1):
                {
                    PG = 0;
                    NG = 2;
                    break;
                }
            case (0):
                {
                    PG = 0;
                    NG = 1;
                    break;
                }
        }
    }

    /// <summary>
    /// Button_No 0 shows or hides the turn buttons and sets IsTurnAllowed; 1 does the same for lane
    /// shifting. For the 3D buttons, the parent object is toggled. Other numbers do nothing.
    /// </summary>
    public void Deativate_Steering_Btn(int Button_No, bool show)
    {
        if (Button_No == 0)
        {
            Turn_Left_Btn_L2.transform.parent.gameObject.SetActive(show);
            Turn_Right_Btn_R2.transform.parent.gameObject.SetActive(show);

            DS_L5_GameController.ins.L2_Button.gameObject.SetActive(show);
            DS_L5_GameController.ins.R2_Button.gameObject.SetActive(show);
            IsTurnAllowed = show;
        }

        if (Button_No == 1)
        {
            Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive(show);
            Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive(show);

            DS_L5_GameController.ins.L1_Button.gameObject.SetActive(show);
            DS_L5_GameController.ins.R1_Button.gameObject.SetActive(show);
            IsLaneShiftAllowed = show;
        }
    }

    /// <summary>
    /// Handles every control in a fixed order. It ignores presses while the car moves, resets the
    /// button materials, stops if crashed, ends the race once when out of moves, and waits until
    /// the bots have finished. After the switch come the fuel popups, the chase-credit check and
    /// the billboards. Early returns inside S and B skip everything after the switch.
    /// </summary>
    public void Steering_Btn_Call(string ButtonName)
    {
        if (!CarMovement_SCR.IsMoving)
        {
            Steering_Btn_Normal_Mat();
            if (IsCrashed)
            {
                return;
            }
            else
            {
                // The IsGameEnd guard makes the run-dry ending, its stats and the sync happen only
                // once. Later presses just return.
                if (Allowed_Move_Count <= 0)
                {
                    if (IsGameEnd)
                    {
                        return;
                    }
                    EndGame_Message = "Out of Race \n You Run Dry";
                    EndGame();
                    Communication.InfoControl.gameStats.AddRunDry(ActualLap);
                    Communication.InfoControl.gameStats.lap_position = 2;
                    Communication.InfoControl.webAPIServives.sync(DS_Level+1);

                    DS_L5_GameController.ins.FuelText(Allowed_Move_Count.ToString());

                    return;
                }
                // Nothing is accepted while the AI still has bots to move, not even mirror or view
                // presses.
                if (DS_L5_GameController.ins.AI.allBotsDone == false)
                    return;

                Debug.Log("dslvl : " + DS_Level + " AMC : " + Allowed_Move_Count);

                switch (ButtonName)
                {
                    #region Mirror

                    case ("LeftMirror"):
                        {
                            // Turns the inner camera anchor 30° to the side. LateUpdate then eases
                            // the camera to it.
                            CP_Inner.transform.localRotation = Quaternion.Euler(18, -30, 0);
                            IsMirrorLook = true;
                            Communication.InfoControl.gameStats.AddMirrorsTouched(ActualLap);
                            break;
                        }

                    case ("RightMirror"):
                        {
                            CP_Inner.transform.localRotation = Quaternion.Euler(18, 30, 0);
                            IsMirrorLook = true;
                            Communication.InfoControl.gameStats.AddMirrorsTouched(ActualLap);
                            break;
                        }

                    case ("ResetMirror"):
                        {
                            CP_Inner.transform.localRotation = Quaternion.Euler(18, 0, 0);
                            IsMirrorLook = false;
                            break;
                        }
                    #endregion

                    #region Gears

                    case ("S"):
                        {
                            Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;

                            // Shifting is refused until the first move has been made. The button
                            // still shows as pressed.
                            if (MoveCounter == 0) return;

                            // The press is counted as a speed-up even if the tyre check then
                            // refuses it. From gear 3 in non-zero weather, Tyer_Type must equal
                            // WeatherNo.
                            Communication.InfoControl.gameStats.AddSpeedUp(ActualLap);

                            //Wrong Tyer Call
                            if ((Gear_Multiplyer >= 3) && (DS_L5_GameController.ins.WeatherNo != 0))
                            {
                                if (Tyer_Type != DS_L5_GameController.ins.WeatherNo)
                                {
                                    WrongTyerTxt(true);
                                    return;
                                }
                            }

                            IsSpeeder = true;
                            IsBreaker = false;

                            Check_Gear_Limit();

                            // While the gear still equals CG, nothing has been shifted yet, so the
                            // turn buttons (not in reverse) and the lane buttons (CrashCount ≤ 2)
                            // are offered.
                            if (Gear_Multiplyer == CG)
                            {
                                if (IsRearGear == false)
                                {
                                    Deativate_Steering_Btn(0, true);
                                }

                                if (CrashCount <= 2)
                                {
                                    Deativate_Steering_Btn(1, true);
                                }
                            }
                            // Raises the gear one step if it is below NG. After a crash or in the
                            // pit entry, it only goes up to 1, and 5 is the hard cap. Example: CG
                            // 2, gear 2 → 3 hides the turn buttons; a brake press back to 2 equals
                            // CG and shows them again.
                            if (Gear_Multiplyer < NG)
                            {
                                if (CheckSpeederAfterCrash)
                                {
                                    if (Gear_Multiplyer < 1)
                                    {
                                        Gear_Multiplyer++;
                                    }
                                }
                                else
                                {
                                    Gear_Multiplyer++;
                                }

                                if (Gear_Multiplyer > 5)
                                {
                                    Gear_Multiplyer = 5;
                                }

                                Button_Mat.mainTexture = NormalGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                DS_L5_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                                IsRearGear = false;

                                // Any shift away from CG hides the turn buttons. From the first
                                // crash on, it hides the lane buttons as well.
                                Deativate_Steering_Btn(0, false);
                                if (CrashCount >= 1)
                                {
                                    Deativate_Steering_Btn(1, false);
                                }


                                if (Gear_Multiplyer == CG)
                                {

                                    if (IsRearGear == false)
                                    {
                                        Deativate_Steering_Btn(0, true);
                                    }

                                    if (CrashCount <= 2)
                                    {
                                        Deativate_Steering_Btn(1, true);
                                    }
                                }
                            }

                            break;
                        }

                    case ("B"):
                        {
                            // Same checks as the speeder. Braking to 0 selects reverse, swaps the
                            // button textures and shows "R". After a crash count of 2, a downshift
                            // also hides lane shifting.
                            if (MoveCounter == 0) return;


                            Communication.InfoControl.gameStats.AddBrakeDown(ActualLap);
                            IsBreaker = true;
                            IsSpeeder = false;
                            Brake_Btn_B.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;

                            Check_Gear_Limit();

                            if (Gear_Multiplyer == CG)
                            {

                                if (IsRearGear == false)
                                {
                                    Deativate_Steering_Btn(0, true);
                                }

                                if (CrashCount <= 2)
                                {
                                    Deativate_Steering_Btn(1, true);
                                }
                            }

                            // Lowers the gear one step if it is above PG. For example, CG 1 gives
                            // PG 0, so gear 1 drops to 0 (reverse).
                            if (Gear_Multiplyer > PG)
                            {
                                Gear_Multiplyer--;

                                if (Gear_Multiplyer == 0)
                                {
                                    Button_Mat.mainTexture = RearGearButton_Texture;
                                    Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                    DS_L5_GameController.ins.Gear_txt("R");
                                    IsRearGear = true;
                                }
                                else
                                {
                                    Button_Mat.mainTexture = NormalGearButton_Texture;
                                    Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                    DS_L5_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                                    IsRearGear = false;
                                }

                                Deativate_Steering_Btn(0, false);
                                if (CrashCount >= 2)
                                {
                                    Deativate_Steering_Btn(1, false);
                                }

                                if (Gear_Multiplyer == CG)
                                {

                                    if (IsRearGear == false)
                                        Deativate_Steering_Btn(0, true);


                                    if (CrashCount <= 2)
                                    {
                                        Deativate_Steering_Btn(1, true);
                                    }
                                }
                            }

                            // The brake light flashes on every accepted brake press, even when the
                            // gear could not drop.
                            StartCoroutine(BrakeLightCall());
                            break;
                        }

                    case ("F"):
                        {
                            // Moves are only used up from DS_Level 3, and only while some remain.
                            if (DS_Level >= 3)
                            {
                                if (Allowed_Move_Count > 0)
                                {
                                    if (CurruntPolygon.name != "gEntry") //Actual Allowed Moves should not be deducted when car in on Entry  Point in pits
                                    {
                                        Allowed_Move_Count--;
                                    }
                                    DS_L5_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                                    //Wrong Tyer text
                                    WrongTyerTxt(false);
                                }
                            }

                            // Reverse is entered by braking to gear 0, so the reverse path gets
                            // length 0 and the speed average gains a move with no spaces. Only the
                            // forward branch starts the countdown lights.
                            if (IsRearGear)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("Rear_F", Gear_Multiplyer);
                                Calculate_Speed(-Gear_Multiplyer);
                                Communication.InfoControl.gameStats.AddRearPosition(ActualLap);
                            }
                            else
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                Move_Indicator_Activate();
                                Communication.InfoControl.gameStats.AddDrivingStraight(ActualLap);
                            }

                            // A non-zero MoveCounter unlocks speeder and brake. Clearing
                            // CheckSpeederAfterCrash restores full upshifting after the first move
                            // following a crash or the pit entry.
                            MoveCounter++;

                            CheckSpeederAfterCrash = false;

                            break;
                        }

                    // Lane shift left: "LF" going forward, "Rear_L" in reverse. Both start the
                    // countdown.
                    case ("L1"):
                        {
                            if (DS_Level >= 3)
                            {
                                if (Allowed_Move_Count > 0)
                                {
                                    if (CurruntPolygon.name != "gEntry") //Actual Allowed Moves should not be deducted when car in on Entry  Point in pits
                                    {
                                        Allowed_Move_Count--;
                                    }

                                    DS_L5_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                                    //Wrong Tyer text
                                    WrongTyerTxt(false);
                                }
                            }

                            if (IsRearGear)
                            {
                                Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("Rear_L", Gear_Multiplyer);
                                Calculate_Speed(-Gear_Multiplyer);
                            }
                            else
                            {
                                Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("LF", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                            }

                            Move_Indicator_Activate();
                            Communication.InfoControl.gameStats.AddLaneShifts(ActualLap);

                            MoveCounter++;

                            CheckSpeederAfterCrash = false;

                            break;
                        }

                    // Turn left. Going forward, the body rotates left. In reverse, the body
                    // rotates right while the tyres still steer left and the path is "Rear_L".
                    case ("L2"):
                        {
                            if (DS_Level >= 3)
                            {
                                if (Allowed_Move_Count > 0)
                                {
                                    if (CurruntPolygon.name != "gEntry") //Actual Allowed Moves should not be deducted when car in on Entry  Point in pits
                                    {
                                        Allowed_Move_Count--;
                                    }

                                    DS_L5_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                                    //Wrong Tyer text
                                    WrongTyerTxt(false);
                                }
                            }

                            if (IsRearGear)
                            {
                                Turn_Left_Btn_L2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(false);
                                IsLeftTyer = true;
                                IsTyerTurning = true;
                                Path.Assign_Path("Rear_L", Gear_Multiplyer);
                                Calculate_Speed(-Gear_Multiplyer);
                            }
                            else
                            {
                                Turn_Left_Btn_L2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(true);
                                IsLeftTyer = true;
                                IsTyerTurning = true;
                                Path.Assign_Path("L", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                            }

                            Move_Indicator_Activate();
                            Communication.InfoControl.gameStats.AddTurns(ActualLap);

                            MoveCounter++;

                            CheckSpeederAfterCrash = false;

                            break;
                        }

                    // Lane shift right: "RF" going forward, "Rear_R" in reverse. Only the forward
                    // branch starts the countdown.
                    case ("R1"):
                        {
                            if (DS_Level >= 3)
                            {
                                if (Allowed_Move_Count > 0)
                                {
                                    if (CurruntPolygon.name != "gEntry") //Actual Allowed Moves should not be deducted when car in on Entry  Point in pits
                                    {
                                        Allowed_Move_Count--;
                                    }

                                    DS_L5_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                                    //Wrong Tyer text
                                    WrongTyerTxt(false);
                                }
                            }

                            if (IsRearGear)
                            {
                                Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("Rear_R", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                            }
                            else
                            {
                                Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("RF", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                Move_Indicator_Activate();
                            }

                            Communication.InfoControl.gameStats.AddLaneShifts(ActualLap);

                            MoveCounter++;

                            CheckSpeederAfterCrash = false;

                            break;
                        }

                    // Turn right, mirroring L2: in reverse the body rotates left and the path is
                    // "Rear_R".
                    case ("R2"):
                        {
                            if (DS_Level >= 3)
                            {
                                if (Allowed_Move_Count > 0)
                                {
                                    if (CurruntPolygon.name != "gEntry") //Actual Allowed Moves should not be deducted when car in on Entry  Point in pits
                                    {
                                        Allowed_Move_Count--;
                                    }

                                    DS_L5_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                                    //Wrong Tyer text
                                    WrongTyerTxt(false);
                                }
                            }

                            if (IsRearGear)
                            {
                                Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(true);
                                IsLeftTyer = false;
                                IsTyerTurning = true;
                                Path.Assign_Path("Rear_R", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                            }
                            else
                            {
                                Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(false);
                                IsLeftTyer = false;
                                IsTyerTurning = true;
                                Path.Assign_Path("R", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                            }

                            Move_Indicator_Activate();
                            Communication.InfoControl.gameStats.AddTurns(ActualLap);

                            MoveCounter++;

                            CheckSpeederAfterCrash = false;

                            break;
                        }

                    case ("SP"):
                        {
                            // Only shows the button as pressed.
                            SP_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            break;
                        }

                    case ("TV"):
                        {
                            TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            // Toggles between inner and outer view and counts it as a top view.
                            TopViewButton();
                            Communication.InfoControl.gameStats.AddTopViews(ActualLap);
                            break;
                        }

                        #endregion

                }

                //Fuel Text Alert Message
                if (Allowed_Move_Count == 10)
                {
                    // The checks compare exact values, so the popup reappears on every accepted
                    // press, gear and mirror presses included, while the count stays at 10 (or 5
                    // below).
                    Information_PopUp.Instance.ShowMessage(Communication.InfoControl.UserName + " you are running dry. Go to Pitstop to Refuel.", true);
                }

                if (Allowed_Move_Count == 5)
                {
                    Information_PopUp.Instance.ShowMessage("Hurry up " + Communication.InfoControl.UserName + " you have only 5 Moves left. \n Go to Pitstop & refill the tank.", true);
                }



                CarMovement_SCR.CheckCarMovement = false;

                #region ChaseCredit

                // Chase credits need a crash-free race and MyCarNodePosition at or above every
                // bot's node Number; ties count as leading. Every press that gets here counts. The
                // one that finds the counter at 6 earns 600 and resets it, so there is one award
                // per seven qualifying presses. The total is saved at once.
                if (CrashCount == 0)
                {
                    bool IsPositionBestInRace = true;

                    for (int i = 0; i < DS_L5_GameController.ins.AI.carNodes.Count; i++)
                    {
                        if (MyCarNodePosition < DS_L5_GameController.ins.AI.carNodes[i].Number)
                        {
                            IsPositionBestInRace = false;
                            break;
                        }
                    }

                    if (IsPositionBestInRace)
                    {
                        if (SuucessMoveCount >= 6)
                        {
                            Communication.InfoControl.ChaseCredits += 600;
                            DS_L5_GameController.ins.ChaseCredits_Txt.text = "Chase Credits : " + Communication.InfoControl.ChaseCredits.ToString("");
                            SuucessMoveCount = 0;
                            Communication.InfoControl.gameStats.AddSuccessMoveCredit(600);
                            Communication.InfoControl.Save();
                        }
                        else
                        {
                            SuucessMoveCount++;
                        }
                    }
                }

                #endregion

                DS_L5_GameController.ins.LookatBilboards();
            }
        }
    }

    /// <summary>
    /// Returns all nine buttons to the unpressed material. It runs at the start of each accepted
    /// press, so only the latest button shows as pressed.
    /// </summary>
    public void Steering_Btn_Normal_Mat()
    {
        Brake_Btn_B.GetComponent<MeshRenderer>().material = Button_Mat;
        Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer>().material = Button_Mat;
        Turn_Left_Btn_L2.GetComponent<MeshRenderer>().material = Button_Mat;
        Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat;
        Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat;
        Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat;
        Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat;
        SP_Btn.GetComponent<MeshRenderer>().material = Button_Mat;
        TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat;
    }

    /// <summary>
    /// Both branches start the move. A valid move also turns on smoke, track scrolling at 0.3 and
    /// wheel spin.
    /// </summary>
    public void Move_Car()
    {
        if (IsValidMove)
        {
            CarMovement_SCR.Move();
            TyerSmoke.SetActive(true);
            lanePiece_material.SetFloat("_ScrollSpeed", 0.3f);
            isTyerMove = true;
        }
        else
        {
            CarMovement_SCR.Move();
        }
    }

    /// <summary>
    /// Finishes a move; it does nothing while the car is still turning. If the car was still
    /// moving, it looks at colliders within 0.2 of the car. A waypoint-type collider means the car
    /// stopped on a valid spot. A stationary bot means a collision, and it wins over any waypoint
    /// because the loop stops there. No matching collider also counts as a crash.
    /// </summary>
    public void Reset_Path_Detector()
    {
        if (!IsRotating)
        {
            // Returns the detector's index and direction to 0 before the next Assign_Path.
            Path.index = 0;
            Path.direction = 0;


            if (CarMovement_SCR.IsMoving)
            {
                bool CrashTest = true;

                Collider[] checkCollider = Physics.OverlapSphere(transform.position, 0.2f);
                foreach (Collider thisCollider in checkCollider)
                {
                    if (thisCollider.gameObject.tag == "wp" || thisCollider.gameObject.tag == "goline" || thisCollider.gameObject.tag == "pit_f" || thisCollider.gameObject.tag == "pit_r")
                    {
                        CrashTest = false;
                    }
                    else if (thisCollider.gameObject.tag == "robo")
                    {
                        if (!thisCollider.gameObject.GetComponent<BotController>().IsMoving)
                        {
                            CrashTest = true;
                            break;
                        }
                    }
                }

                if (CrashTest)
                {
                    Debug.Log("Should Crash Error log");
                    // Passing true stops CrashRules from calling back into this method.
                    CrashRules(true);
                }
            }

            CarMovement_SCR.IsMoving = false;

            // CurruntPolygon can still be unassigned before the first waypoint. The exception is
            // logged and the detector stays where it is.
            try
            {
                Path.transform.position = CurruntPolygon.position;
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }
            // Aligns the detector with the unrounded heading from the last turn.
            Path.transform.rotation = Quaternion.Euler(0, RotationAngle_WP, 0); //Fixing rotation error
            TyerSmoke.SetActive(false);
        }
    }

    /// <summary>
    /// Stops the wheels, clears CrashCount and switches to the outer body. It snaps the camera to
    /// CP_Outer and sets IsInnerView true so LateUpdate keeps following CP_Outer, then shows the
    /// end UI after 0.5 s.
    /// </summary>
    public void EndGame()
    {
        isTyerMove = false;
        CrashCount = 0;
        IsGameEnd = true;
        CarBodyInner.SetActive(false);
        CarBodyOuter.SetActive(true);
        CarCamera.transform.position = CP_Outer.transform.position;
        DS_L5_GameController.ins.Show_Tv(true);
        IsInnerView = true;
        StartCoroutine(wait_endgame());
    }

    /// <summary>
    /// The time scale is set before the UI call, so the slowdown to 1% holds even if EndGame_UI
    /// throws. Any exception is only logged with a fixed message.
    /// </summary>
    IEnumerator wait_endgame()
    {
        yield return new WaitForSeconds(0.5f);
        try
        {
            Time.timeScale = 0.01f;
            DS_L5_GameController.ins.EndGame_UI(EndGame_Message);
        }
        catch (Exception e)
        {
            Debug.Log(" >>>> Level 5 and 7");
        }
    }

    public void CrashRules(bool fromRestFunc = false)
    {
        // A crash on the very first move sets MoveCounter back to 0, which locks speeder and brake
        // again. Other counts are left as they are.
        if (MoveCounter == 1)
        {
            MoveCounter = 0;
        }

        if (!IsCrashed)
        {
            // Set before Reset_Path_Detector, so its nested CrashRules(true) stops at the guard.
            IsCrashed = true;

            if (fromRestFunc == false)
                Reset_Path_Detector();

            Crash_SFX.Play();
            isTyerMove = false;

            // Below level 2, any crash ends the race.
            if (Communication.InfoControl.DS_LVL < 2)
            {
                EndGame();
            }
            else
            {
                // Escalates by CrashCount: 0 and 1 show the same message and count up, 2 also
                // removes lane shifting and counts up, and from 3 on the count stays and only the
                // message changes.
                if (CrashCount == 0)
                {
                    DS_L5_GameController.ins.Crash_Massage_Txt.text = "You've lost the ability to Brake Down when using Lane Shift";
                    DS_L5_GameController.ins.Activate_Crash_Panel(true);
                    CrashCount++;
                }
                else if (CrashCount == 1)
                {
                    DS_L5_GameController.ins.Crash_Massage_Txt.text = "You've lost the ability to Brake Down when using Lane Shift";
                    DS_L5_GameController.ins.Activate_Crash_Panel(true);
                    CrashCount++;

                }
                else if (CrashCount == 2)
                {
                    Deativate_Steering_Btn(1, false);
                    DS_L5_GameController.ins.Crash_Massage_Txt.text = "You've completely lost the ability to Lane Shift. Please repair motor in Pit";
                    DS_L5_GameController.ins.Activate_Crash_Panel(true);
                    CrashCount++;
                }
                else
                {
                    DS_L5_GameController.ins.Crash_Massage_Txt.text = "Lane Shift is No more Available";
                    DS_L5_GameController.ins.Activate_Crash_Panel(true);
                }

                Button_Mat.mainTexture = NormalGearButton_Texture;
                Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;

                // Gear returns to 1. Check_Gear_Limit still works from CG, which changes only when
                // Reset_Position_AfterCrash calls UpdateGear.
                Gear_Multiplyer = 1;
                Check_Gear_Limit();

                DS_L5_GameController.ins.GearBox_UI(CrashCount);

                Debug.Log("CrashCount == " + CrashCount);

                CarMovement_SCR._currentPoint = null;

                // Almost freezes the game: scaled movement and coroutine waits run 1000 times
                // slower until Reset_Position_AfterCrash restores a time scale of 1.
                Time.timeScale = 0.001f;

                // The first speeder press after the crash can only reach gear 1.
                CheckSpeederAfterCrash = true;

                StartCoroutine(WaitForSFX());
            }
        }
    }

    /// <summary>
    /// Waits the clip length in scaled time and does nothing after. Under the 0.001 time scale,
    /// this lasts 1000 times the clip.
    /// </summary>
    IEnumerator WaitForSFX()
    {
        yield return new WaitForSeconds(Crash_SFX.clip.length);
    }

    /// <summary>
    /// While the last waypoint is gEntry, each physics step with an overlapping trigger caps the
    /// gear at 1. It also limits the speeder to gear 1 until the next driving move.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        if (CurruntPolygon.name == "gEntry")
        {
            if (Gear_Multiplyer > 1)
            {
                Gear_Multiplyer = 1;
                UpdateGear();
                CheckSpeederAfterCrash = true;
                DS_L5_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // The race position is refreshed on every trigger entry. The tag checks below are
        // independent, so one collider can match more than one of them; for example, pit_r is both
        // a waypoint and a pit rule.
        CalculateMyPosition();
        #region BoxCollider

        // Disables the sphere colliders of the current and every remaining path point, drops the
        // enumerator and stops the movement before crashing. The collider's name decides which
        // crash stat is counted.
        if (other.gameObject.tag == "boundry")
        {
            if (CarMovement_SCR._currentPoint.Current != null)
            {
                CarMovement_SCR._currentPoint.Current.GetComponent<SphereCollider>().enabled = false;
                while (CarMovement_SCR._currentPoint.MoveNext())
                {
                    CarMovement_SCR._currentPoint.Current.GetComponent<SphereCollider>().enabled = false;
                    Debug.Log("Moving to next");
                }
                CarMovement_SCR._currentPoint = null;
                CarMovement_SCR.IsMoving = false;
            }
            else
            {
                Debug.LogError("No moving");
            }
            Path.Path_Nulled();
            CrashRules();
            if (other.gameObject.name == "pit_collider")
            {
                Communication.InfoControl.gameStats.AddPitLaneCrashes(ActualLap);
            }
            else Communication.InfoControl.gameStats.AddCrashedIntoCurb(ActualLap);
        }

        #endregion

        #region CarCollider
        if (other.gameObject.tag == "robo")
        {

            Transform destination = null;

            // The destination is the last path point before the first null whose trackPieceObj has
            // a waypoint-type tag. Points without the detector component are skipped by the empty
            // catch.
            foreach (Transform item in Path.Points)
            {
                if (item == null) break;
                try
                {
                    var obj = item.GetComponent<DS_L5_WP_Detector>().trackPieceObj;

                    if (obj.tag == "wp" || obj.tag == "goline" || obj.tag == "pit_f" || obj.tag == "pit_r")
                    {
                        destination = item.GetComponent<DS_L5_WP_Detector>().trackPieceObj;
                    }
                }
                catch (Exception) { }
            }

            Node destinationNode = null;
            // Looks up the AI node within 0.2 of that destination.
            if (destination != null)
                destinationNode = DS_L5_GameController.ins.AI.findNodeWithPosition(destination.position, 0.2f);
                
            try
            {
                if (destinationNode != null)
                {
                    var bot = other.GetComponent<BotController>();

                    // It only counts as a crash when the player is moving into the node where a
                    // stationary bot sits. Rolling back to PreviousPolygon makes
                    // Reset_Position_AfterCrash return the car there.
                    if ((CarMovement_SCR.IsMoving) && (bot.IsMoving == false))
                    {
                        if (destinationNode.Equals(bot.currentNode))
                        {
                            Path.Last_Destination_WP = PreviousPolygon;
                            CurruntPolygon = PreviousPolygon;
                            CrashRules();
                            Communication.InfoControl.gameStats.AddCrashedIntoRobot(ActualLap);
                        }
                    }
                }
                else
                {
                    Debug.Log("Destination node not found!");
                }
            }
            catch (Exception r)
            {
                Debug.LogError(r.StackTrace);
            }
        }
        #endregion

        #region Waypoints
        // Moves the current waypoint to previous unless they are already the same, then records
        // the new one. For example, entering A then B gives Previous A, Current B and
        // Last_Destination_WP B.
        if (other.gameObject.tag == "wp" || other.gameObject.tag == "goline" || other.gameObject.tag == "pit_f" || other.gameObject.tag == "pit_r")
        {
            if (PreviousPolygon == null)
            {
                PreviousPolygon = CurruntPolygon;
            }
            else if (!CurruntPolygon.Equals(PreviousPolygon))
            {
                PreviousPolygon = CurruntPolygon;
            }

            CurruntPolygon = other.gameObject.transform;
            Path.Last_Destination_WP = CurruntPolygon;
        }
        #region Pit rules
        if (other.gameObject.tag == "pit_r")
        {
            // Opens the pit block. Every upgradelap crossing closes it again.
            BlockPit_GO.SetActive(false);
        }
        #endregion

        #region Garage_Rule
        // Switches to pit view with the outer body and the pit UI, and puts the car in forward
        // gear 1. After 0.5 s, rotateinpit turns the car and the detector to a fixed yaw of 240.
        if (other.gameObject.tag == "garage")
        {
            IsInnerView = false;
            PitStopView = true;
            CarBodyInner.SetActive(false);
            CarBodyOuter.SetActive(true);
            DS_L5_GameController.ins.Show_Tv(false);
            DS_L5_GameController.ins.PitStopUI.SetActive(true);
            DS_L5_GameController.ins.Garage_3d_Models.SetActive(true);
            Gear_Multiplyer = 1;

            Button_Mat.mainTexture = NormalGearButton_Texture;
            Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
            DS_L5_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
            IsRearGear = false;
            StartCoroutine(rotateinpit());
        }


        #endregion
        #endregion
        #region Sector_Rule
        if (other.name == "sectorTrigger")
        {
            int sectorNumber = DS_L5_GameController.ins.GetSectorNumber(other.gameObject);
            // Sector time is pieces × 250 ÷ Speed, with 6 pieces for sector 1, 5 for sector 2 and
            // 25 for any other. For example, sector 1 at speed 150 gives 1500/150 = 10.00. A Speed
            // of 0 gives Infinity, which beats no record.
            int numberOfTrackPiece = 25;

            if(sectorNumber == 1) numberOfTrackPiece = 6;
            else if (sectorNumber == 2) numberOfTrackPiece = 5;

            int totalDistance = numberOfTrackPiece * 250;

            float currentSpeed = Speed;

            float sectorTime = totalDistance / currentSpeed;

            Debug.Log("My Sector Time: "+sectorTime);

            // A record only changes when the new time is lower.
            if(sectorNumber==1 && sectorTime < DS_L5_GameController.ins.sector1Record)
            {
                DS_L5_GameController.ins.sector1Record = sectorTime;
            }
            else if(sectorNumber==2 && sectorTime < DS_L5_GameController.ins.sector2Record)
            {
                DS_L5_GameController.ins.sector2Record = sectorTime;
            }
            else if(sectorNumber==3 && sectorTime < DS_L5_GameController.ins.sector3Record)
            {
                DS_L5_GameController.ins.sector3Record = sectorTime;
            }

            // Writes the time into each player text whose sector matches.
            GameObject[] sectorTextList = DS_L5_GameController.ins.PlayerTimeText;
            foreach (var item in sectorTextList)
            {
                if (DS_L5_GameController.ins.GetSectorNumber(item) == sectorNumber)
                {
                    item.GetComponent<TextMesh>().text = sectorTime.ToString("00.00");
                }
            }
            DS_L5_GameController.ins.UpdateSectorRecords();

            if (sectorNumber == 1) Communication.InfoControl.gameStats.AddSector1Record(ActualLap, sectorTime);
            else if (sectorNumber == 2) Communication.InfoControl.gameStats.AddSector2Record(ActualLap, sectorTime);
            else if(sectorNumber == 3)
            {
                try
                {
                    // Sector 3 is stored as the sector time minus the lap's stored sector 1 and 2
                    // values, for example 30 − 10 − 8 = 12. Single.Parse uses the current culture.
                    // A missing key or an unparsable value silently skips this record, but the
                    // lane record below is still stored with the full time.
                    float sector1time = Single.Parse(Communication.InfoControl.gameStats.lapInfo[ActualLap]["sector_1_records_set"]);
                    float sector2time = Single.Parse(Communication.InfoControl.gameStats.lapInfo[ActualLap]["sector_2_records_set"]);

                    float sector3time = sectorTime - sector1time - sector2time;
                    Communication.InfoControl.gameStats.AddSector3Record(ActualLap, sector3time);
                }catch(Exception ex) { }
                
                Communication.InfoControl.gameStats.AddLaneRecord(ActualLap, sectorTime);
            }
        }
        #endregion
    }
    

    /// <summary>
    /// Waits 0.5 scaled seconds after entering the garage, then sets both the car and the detector
    /// to yaw 240. RotationAngle_WP matches it so later moves line up.
    /// </summary>
    IEnumerator rotateinpit()
    {
        yield return new WaitForSeconds(0.5f);
        Rotate_Angle = 240;
        RotationAngle_WP = 240;
        Path_Detector_GO.transform.eulerAngles = new Vector3(0, Rotate_Angle, 0);
        transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
    }

    /// <summary>
    /// Kept as a field so that OnTriggerExit can read the result after calling CalculateMyPosition.
    /// </summary>
    int myPos;
    public void CalculateMyPosition()
    {
        // Starts at last place (bots + 1) and moves up one for each bot behind: a bot on an
        // earlier lap, or on the same lap with a lower current node Number. A same-lap bot with no
        // current node counts as ahead. Example with 3 bots: one a lap behind, one behind on the
        // same lap, one ahead → 4 − 2 = 2, shown as "2nd".
        myPos = AIController.self.bots.Length + 1;
        foreach (var bot in AIController.self.bots)
        {
            if (MyCurrentLap > bot.GetComponent<BotController>().MyCurrentLap)
            {
                myPos--;
            }
            else if((MyCurrentLap >= bot.GetComponent<BotController>().MyCurrentLap) && (bot.GetComponent<BotController>().currentNode != null) && (MyCarNodePosition > bot.GetComponent<BotController>().currentNode.Number))
            {
                myPos--;
            }
        }

        // myPos cannot drop below 1, because there is at most one decrement per bot.
        string postfix = "";
        if (myPos == 1) postfix = "st";
        else if (myPos == 2) postfix = "nd";
        else if (myPos == 3) postfix = "rd";
        else if (myPos > 3) postfix = "th";

        try
        {
            // Under New_UI, child 1 shows the number, child 2 the suffix and child 4 the leader's
            // name. Any failure, such as a missing object or child, is swallowed.
            Transform UIobj = GameObject.Find("New_UI").transform;
            if (UIobj != null){
                UIobj.GetChild(1).GetComponent<Text>().text = myPos.ToString();
                UIobj.GetChild(2).GetComponent<Text>().text = postfix;

                if (myPos == 1){
                    UIobj.GetChild(4).GetComponent<Text>().text = Communication.InfoControl.UserName;
                }
                else{
                    UIobj.GetChild(4).GetComponent<Text>().text = "Bot";
                }   
            }
            
        }
        catch (Exception e){ }
    }


    void OnTriggerExit(Collider other)
    {
        // Leaving the garage ends pit view and hides the pit UI and models. IsInnerView false
        // keeps the camera on CP_Inner with the inner body shown.
        if (other.gameObject.tag == "garage")
        {
            IsInnerView = false;
            PitStopView = false;
            CarBodyInner.SetActive(true);
            CarBodyOuter.SetActive(false);
            DS_L5_GameController.ins.PitStopUI.SetActive(false);
            DS_L5_GameController.ins.Garage_3d_Models.SetActive(false);
        }

        if (other.gameObject.tag == "allowlap")
        {
            // Arms lap counting for the next upgradelap exit.
            if (!IsLapUpgradAllowed)
            {
                IsLapUpgradAllowed = true;
            }
        }

        if (other.gameObject.tag == "pit_f")
            DS_L5_GameController.ins.Lock_Pit(0, true);

        if (other.gameObject.tag == "upgradelap")
        {
            // An armed crossing adds a lap. An unarmed one takes a lap away, so crossing the line
            // without passing allowlap lowers the count.
            if (IsLapUpgradAllowed)
            {
                MyCurrentLap++;
                IsLapUpgradAllowed = false;
                DS_L5_GameController.ins.SwitchBillBoards(MyCurrentLap);
            }
            else
            {
                MyCurrentLap--;
                DS_L5_GameController.ins.SwitchBillBoards(MyCurrentLap);
            }

            // The winner check runs when the lap count equals maxLaps exactly and unlocks the level
            // after this one (level 3 is promoted to 4 first).
            if (MyCurrentLap == Communication.InfoControl.maxLaps)
            {
                if (Communication.InfoControl.DS_LVL == 3)
                    Communication.InfoControl.DS_LVL = 4;

                DS_L5_GameController.ins.Check_Winner(Communication.InfoControl.DS_LVL + 1);
                DS_L5_GameController.ins.ShowWinner(true);

                Communication.InfoControl.gameStats.lap_position = 1;

                // Slows time to 1% once the winner UI is shown.
                Time.timeScale = 0.01f;
            }

            // Read after the level-3 promotion above, so finishing level 3 syncs level 5.
            int tmpLvl = Communication.InfoControl.DS_LVL + 1;
            // Only a net gain past ActualLap gets here. The finished lap's stats are filed under
            // the old ActualLap before it advances and the lap maxima reset. A decrement never
            // reaches this block.
            if (ActualLap < MyCurrentLap)
            {
                Communication.InfoControl.gameStats.AddHighestAverageSpeedInRace(ActualLap, MaxSpeedInLap);
                Communication.InfoControl.gameStats.AddHighestGearInRace(ActualLap, MaxGearUsedInLap);


                CalculateMyPosition();
                Debug.Log("<color=yellow> GameStates>> Level: "+tmpLvl +", Position: "+ myPos+" , Moves: "+Moves_Count +"</color>");

                // The moves-per-lap stat is only recorded when the player leads.
                if (myPos == 1)  Communication.InfoControl.gameStats.AddMovePerLap(ActualLap);

                Communication.InfoControl.webAPIServives.sync(tmpLvl);

                ActualLap = MyCurrentLap;
                MaxSpeedInLap = 0;
                MaxGearUsedInLap = 0;
                
                Information_PopUp.Instance.ShowMessage(Communication.InfoControl.UserName + "'s Lap No : " + ActualLap.ToString(), true);
            }

            // Closes the pit block on every crossing of the lap line.
            BlockPit_GO.SetActive(true);
        }
    }
}
