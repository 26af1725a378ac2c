/*
 * Controls the local player's car in a turn-based race shared over Photon: each keyboard key or 3D
 * button press goes through Steering_Btn_Call. That call checks whose turn it is, the fuel, the
 * crash state and the open panels. It then changes the gear value or the heading, gives a path
 * name and gear to the path detector, and reports the move to MultiplayerGamePlay. Move_Car starts
 * the path follower, and Reset_Path_Detector closes a finished move with a crash test, lap
 * counting and a snap of the detector back onto the current polygon. Trigger callbacks keep the
 * current and previous polygon and handle boundary, opponent, pit, lap and sector events, while
 * Update and LateUpdate animate the tyres, the heading and the camera. State is shared through the
 * static ins field and the static InfoControl, GalsaBex_GameController, GalsaBex_StratParts and
 * MultiplayerGamePlay objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using static Communication;
using System.Linq;
using Photon.Realtime;
using UnityEngine.Networking;

public class GalsaBex_CarController : MonoBehaviour
{
    /// <summary>
    /// Static handle to this controller, set in Awake by the first instance only; a later instance
    /// leaves it pointing at the first one.
    /// </summary>
    public static GalsaBex_CarController ins;
    /// <summary>
    /// Running totals that Calculate_Speed divides to get the average spaces per move; both start
    /// at 1 rather than 0, so the first division never divides by zero.
    /// </summary>
    public float No_Of_Spaces_Moved = 1;
    public float Moves_Count = 1;
    /// <summary>
    /// Fuel, counted in moves: each movement button at DS_Level 3 or above takes one off, except on
    /// the polygon named gEntry. At DS_Level 4 or above, reaching zero ends the time trial or the
    /// race. Refill_Fuel puts it back to 55.
    /// </summary>
    public float Allowed_Move_Count = 55;
    /// <summary>
    /// Lap used as the key for every gameStats entry; it only catches up with MyCurrentLap once a
    /// lap has been fully booked.
    /// </summary>
    public int ActualLap = 1;

    [Header("Brake Light")]
    public GameObject brakeLight;
    /// <summary>
    /// Each of the bl_freq blinks is on for bl_delay and off for bl_delay, so the defaults give 5 ×
    /// 0.2 = 1 second of blinking before the brakes are reported.
    /// </summary>
    [SerializeField] private float bl_delay = 0.1f;
    [SerializeField] private int bl_freq = 5;

    [Header("Car Bodies")]
    public GameObject CarBodyInner;
    public GameObject CarBodyOuter;

    public GameObject CarCamera;

    public GameObject CrashCamera;

    /// <summary>
    /// Camera anchor transforms that LateUpdate eases CarCamera toward: CP_Inner when IsInnerView
    /// is false, CP_Pit during a pit stop, and CP_Outer when IsInnerView is true and no drag is
    /// active.
    /// </summary>
    public GameObject CP_Inner, CP_Outer, CP_Pit;
    [Header("Camera Controls")]
    public float smoothTime = 0.1f;
    private Vector3 velocity = Vector3.zero;
    public float distance = 0.2f;
    /// <summary>
    /// When true, the outer car body is shown and LateUpdate uses CP_Outer with right-mouse or
    /// touch panning; when false, the inner body and the CP_Inner anchor are used. TopViewButton
    /// flips it.
    /// </summary>
    public bool IsInnerView;
    public bool PitStopView,StartRolling;
    public bool IsMirrorLook;
    /// <summary>
    /// hit_position, current_position and camera_position are only initialised here; no method in
    /// this class reads or writes them.
    /// </summary>
    private Vector3 hit_position = Vector3.zero;
    private Vector3 current_position = Vector3.zero;
    private Vector3 camera_position = Vector3.zero;
    public Vector3 CrashCamDistance;
    /// <summary>
    /// Holds the previous pointer position for camera panning: a non-null slot 0 means a drag is in
    /// progress, and the code only ever sets slot 1 to null.
    /// </summary>
    private Vector2?[] oldTouchPositions = new Vector2?[2];

    /// <summary>
    /// Subtracted from the car heading before RotateTrackEffect negates it, so that headings line
    /// up with the track effect's own rotation.
    /// </summary>
    [SerializeField] private float angleOffset = 150;
    [SerializeField] private GameObject TyerSmoke;

    // Path Controls
    GalsaBex_CarPathFollow CarMovement_SCR;
    public GameObject Path_Detector_GO;
    public GalsaBex_PathDetector Path;

    [Header("3D Buttons")]
    public GameObject Brake_Btn_B;
    public GameObject Speed_Btn_S;
    public GameObject Forward_Btn_F;
    public GameObject Switch_Lan_Left_Btn_L1;
    public GameObject Turn_Left_Btn_L2;
    public GameObject Switch_Lan_Right_Btn_R1;
    public GameObject Turn_Right_Btn_R2;
    public GameObject SP_Btn;
    public GameObject TV_Btn;
    public bool IsValidMove;

    [Header("Switching Materials For Buttons")]
    public Material Button_Mat;
    public Material Button_Mat_Pressed;
    public Texture RearGearButton_Texture;
    public Texture NormalGearButton_Texture;
    public bool IsRearGear;

    [Header("Car Controlls")]
    public int Gear_Multiplyer;
    /// <summary>
    /// CG is the baseline gear, copied from Gear_Multiplyer by UpdateGear; Check_Gear_Limit derives
    /// PG and NG from it as the lowest and highest gear the S and B buttons may reach.
    /// </summary>
    public int CG, NG, PG;
    /// <summary>
    /// IsTurnAllowed and IsLaneShiftAllowed decide whether the A/D and Q/E keys work in Update, and
    /// only cases 0 and 1 of Deativate_Steering_Btn set them.
    /// </summary>
    bool IsSpeeder, IsBreaker, IsTurnAllowed, IsLaneShiftAllowed;
    public float Rotate_Angle;
    /// <summary>
    /// Set for the 0.5 seconds of Rotate_Wait. While it is set, Update slerps the car toward
    /// Rotate_Angle, LateUpdate leaves the inner camera's rotation alone, and Reset_Path_Detector
    /// does nothing.
    /// </summary>
    bool IsRotating;
    public GameObject Tyer_L, Tyer_R, Steering_GO;
    float Tyer_angle;
    /// <summary>
    /// While true, LateUpdate spins both wheel meshes every frame; it is set when a move starts and
    /// cleared on a crash or at game end.
    /// </summary>
    bool isTyerMove;
    bool IsTyerTurning, IsLeftTyer;
    public string EndGame_Message;
    public MeshRenderer Left_Front_Tyer_Renderer;
    public MeshRenderer Left_Back_Tyer_Renderer;
    public MeshRenderer Left_Front_Tyer_Ad;
    public MeshRenderer Left_Back_Tyer_Ad;
    public MeshRenderer LF1_Tyer_Renderer;
    public MeshRenderer Garage_Tyer_Rend;
    public MeshRenderer Garage_Tyer_Ad;
    public MeshRenderer Right_Front_Tyer_Renderer;
    public MeshRenderer Right_Back_Tyer_Renderer;
    public MeshRenderer Right_Front_Tyer_Ad;
    public MeshRenderer Right_Back_Tyer_Ad;
    public MeshRenderer RF1_Tyer_Renderer;

    public bool IsGameEnd;
    public bool IsCrashed;
    public bool IsCrashPanelActive;

    public bool CheckSpeederAfterCrash;
    /// <summary>
    /// Crash severity from 0 to 3: each crash in CrashRules raises it by one until it reaches 3.
    /// Higher values hide lane-shift buttons and cancel the success-move credit counting.
    /// </summary>
    public int CrashCount;

    /// <summary>
    /// The last two track pieces (wp, goline, pit_f or pit_r triggers) the car entered. A collision
    /// with an opponent rolls CurruntPolygon back to PreviousPolygon.
    /// </summary>
    public Transform CurruntPolygon;
    public Transform PreviousPolygon;
    /// <summary>
    /// Heading for the path detector object, kept apart from the rounded Rotate_Angle; it also sets
    /// the camera yaw while the player pans the outer view.
    /// </summary>
    public float RotationAngle_WP;
    /// <summary>
    /// Lower-case crash flag, set on a boundary hit and cleared by Reset_Path_Detector; the public
    /// IsCrashed is the flag that blocks input.
    /// </summary>
    private bool isCrashed;
    public string Next_Path_Name;

    [Header("Move Indicators light")]
    public GameObject MI_Btn_0, MI_Btn_1, MI_Btn_2, MI_Btn_3, MI_Btn_4, MI_Btn_5, MI_Btn_6;
    float MI_T, z;
    public int Currunt_MI;
    public bool IsMIOn;
    public AudioClip MI_Warning_SFX;

    [Header("Speed Calculation")]
    public float Speed;

    [Header("Audio Sources")]
    public AudioSource Crash_SFX;

    [Header("Win Checks")]
    public int MyCurrentLap;
    public bool IsLapUpgradAllowed;
    float yVelocity = 0.0f;
    float oldTouchDistance;
    Vector2 oldTouchVector;

    [Header("Successfull Moves")]
    public int SuccessMoveCount;
    public int MyCarNodePosition;
    public int MoveCounter;

    public int DS_Level;

    [Space(10)]
    public int Tyer_Type;

    [Space(10)]
    public Material Rain_Tyer_Mat;
    public Material Sun_Tyer_Mat;
    public Material Cloud_Tyer_Mat;
    public GameObject wrong_tyer_txt;

    public GameObject BlockPit_GO;
    public bool IsTimeTrial;

    public BotController bot_src;
    public int MaxSpeedInLap;
    public int MaxGearUsedInLap;
    /// <summary>
    /// Frame counter that limits CalculatePosition to one call every 11 frames.
    /// </summary>
    private int posUpdateDelay = 0;

    /// <summary>
    /// Net number of track pieces advanced this lap, summed from ParentNumber differences in
    /// OnTriggerEnter. Once it reaches the Track child count, and the lap has more than 15 moves,
    /// Reset_Path_Detector counts a lap.
    /// </summary>
    private int tokenDisplacement = 0;
    [SerializeField]
    private TrackData tData;

    /// <summary>
    /// Reads the state from the path follower component, so it is only valid after Start has looked
    /// that component up.
    /// </summary>
    public bool IsMoving { get { return CarMovement_SCR.IsMoving; } }

    private void Awake()
    {
        if (ins == null)
        {
            ins = this;
        }
    }
    /// <summary>
    /// Looks up the components first, because TopViewButton, the fuel text and the track effect
    /// calls below depend on them. It then resets the move, speed and lap counters for a fresh
    /// race.
    /// </summary>
    void Start()
    {
        Time.timeScale = 1;

        DS_Level = InfoControl.DS_LVL;
        CarMovement_SCR = this.GetComponent<GalsaBex_CarPathFollow>();
        Path = Path_Detector_GO.GetComponent<GalsaBex_PathDetector>();
        tData = GameObject.Find("Track").GetComponent<TrackData>();
        // The bot is looked up only in race laps (DS_Lap above 0). If no object has the robo tag,
        // the exception is swallowed and bot_src stays unassigned.
        if (InfoControl.DS_Lap > 0)
        {
            try
            {
                bot_src = GameObject.FindWithTag("robo").GetComponent<BotController>();
            }
            catch (Exception e)
            {
            }
        }


        Moves_Count = 1;
        No_Of_Spaces_Moved = 1;
        EndGame_Message = "Wrong Move Try Again";
        // IsInnerView is set true just before TopViewButton, which flips it, so the race starts
        // with the inner body shown and IsInnerView false.
        IsInnerView = true;
        CrashCamera.SetActive(false);
        CarCamera.SetActive(true);
        StartRolling = false;
        TopViewButton();
        UpdateGear();
        Crash_SFX.Stop();
        CarMovement_SCR.CheckCarMovement = false;
        // The two button materials are shared assets, so swapping their texture changes every
        // button drawn with them; here both are put back to the forward-gear texture.
        Button_Mat.mainTexture = NormalGearButton_Texture;
        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;

        MyCurrentLap = 0;
        IsLapUpgradAllowed = false;
        MoveCounter = 0;

        GalsaBex_GameController.ins.FuelText(Allowed_Move_Count.ToString());
        // Every race starts on tyre type 1, and the S button later checks it against the weather.
        Change_Tyers(1);

        // On DS_Level 5 the pit entry starts blocked; crossing a pit_r trigger clears the block,
        // and an upgradelap exit sets it again.
        if (DS_Level == 5)
        {
            BlockPit_GO.SetActive(true);
        }

        if (InfoControl.DS_Lap == 0)
        {
            IsTimeTrial = true;
        }
        else
        {
            IsTimeTrial = false;
        }

        // The recorded sequence level is one above DS_LVL. Level 22 takes its sub-level from
        // GPE_SUB_LVL instead of DS_SUB_LVL.
        InfoControl.gameSequence.level = InfoControl.DS_LVL + 1;
        int DS_SUB_LVL = InfoControl.DS_SUB_LVL;
        if (InfoControl.DS_LVL == 22) DS_SUB_LVL = InfoControl.GPE_SUB_LVL;
        InfoControl.gameSequence.subLevel = DS_SUB_LVL;

        isTyerMove = false;
        TyerSmoke.SetActive(false);

        // Lines up the track effect with the car's starting heading and stops its scrolling until
        // the first valid move.
        RotateTrackEffect(transform.localEulerAngles.y);
        tData.UpadeTrackSpeed(0);
        brakeLight.SetActive(false);
    }

    /// <summary>
    /// Blinks the brake light bl_freq times and only then tells MultiplayerGamePlay that brakes
    /// were used. The waits use scaled time, so a crash slowdown stretches the blink.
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

        MultiplayerGamePlay.self.UseBrakes();
    }

    /// <summary>
    /// Maps a car heading to the track effect's rotation as -(heading - angleOffset); for example,
    /// heading 60 with offset 150 gives 90.
    /// </summary>
    private void RotateTrackEffect(float rotAngle)
    {
        float temp = -(rotAngle - angleOffset);
        tData.UpadeTrackRotation(temp);

    }

    /// <summary>
    /// Resets laps, counters and gear for a new race without redoing the component lookups in
    /// Start, and shows the turn and lane-shift buttons again.
    /// </summary>
    public void Initialize()
    {
        Moves_Count = 1;
        No_Of_Spaces_Moved = 1;
        MyCurrentLap = 0;
        ActualLap = 1;
        // Testing mode starts on lap 3 so that the end of the race can be reached quickly.
        if (InfoControl.isTesting)
        {
            MyCurrentLap = 3;
            ActualLap = 3;
        }
        IsLapUpgradAllowed = false;
        IsRearGear = false;
        MoveCounter = 0;
        Gear_Multiplyer = 1;
        // UpdateGear must run after Gear_Multiplyer is set to 1, so that CG, the baseline for the
        // S and B limits, also becomes 1.
        UpdateGear();
        GalsaBex_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
        Deativate_Steering_Btn(0, true);
        Deativate_Steering_Btn(1, true);
        Button_Mat.mainTexture = NormalGearButton_Texture;
        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
    }

    /// <summary>
    /// Adds a move's spaces to the running total and sets Speed to the average spaces per move ×
    /// 100. Starting from 1/1, a gear-3 move gives 4/2 → 200 and a following gear-2 move gives 6/3
    /// → 200. Reverse moves pass a negative count, which lowers the total. Nothing is counted on
    /// lap 0 of a time trial.
    /// </summary>
    void Calculate_Speed(int CurruntSpaces)
    {
        if (InfoControl.DS_Lap == 0 && MyCurrentLap == 0)
            return;

        No_Of_Spaces_Moved += CurruntSpaces;
        Moves_Count++;
        Speed = (No_Of_Spaces_Moved / Moves_Count) * 100;
        // Shares the speed with the other players as an int, cutting off the fraction, while the
        // HUD shows it rounded with no decimals.
        MultiplayerGamePlay.self.SetPlayerParam("speed", (int)Speed);
        GalsaBex_GameController.ins.HUD_Speedometer_text.text = Speed.ToString("F0");

        // Tracks the peak average speed for the lap; Reset_Path_Detector and the upgradelap exit
        // store it in the stats and reset it to 0.
        if(MaxSpeedInLap < Speed)
        {
            MaxSpeedInLap = (int)Speed;
        }
    }

    /// <summary>
    /// From DS_Level 1 up, turns on the six countdown lights 0–5, turns off light 6 and stops any
    /// warning sound. UpdateTimeIndicater then turns the lights off pair by pair.
    /// </summary>
    public void Move_Indicator_Activate()
    {
        if (DS_Level >= 1)
        {
            Currunt_MI = 0;
            IsMIOn = true;
            GalsaBex_GameController.ins.StopSound();
            MI_Btn_0.SetActive(true);
            MI_Btn_1.SetActive(true);
            MI_Btn_2.SetActive(true);
            MI_Btn_3.SetActive(true);
            MI_Btn_4.SetActive(true);
            MI_Btn_5.SetActive(true);
            MI_Btn_6.SetActive(false);
        }
    }

    /// <summary>
    /// From DS_Level 1 up, turns off lights 0–5 and turns on light 6, the reverse of
    /// Move_Indicator_Activate, and also stops the sound.
    /// </summary>
    public void Move_Indicator_Deactivate()
    {
        if (DS_Level >= 1)
        {
            Currunt_MI = 0;
            IsMIOn = true;
            GalsaBex_GameController.ins.StopSound();
            MI_Btn_0.SetActive(false);
            MI_Btn_1.SetActive(false);
            MI_Btn_2.SetActive(false);
            MI_Btn_3.SetActive(false);
            MI_Btn_4.SetActive(false);
            MI_Btn_5.SetActive(false);
            MI_Btn_6.SetActive(true);
        }
    }

    public void WrongTyerTxt(bool Show)
    {
        wrong_tyer_txt.SetActive(Show);
    }

    /// <summary>
    /// Puts the rain (1), cloud (2) or sun (3) tyre material on the six wheel renderers and the
    /// garage tyre, and tints the five logo renderers to match. Any other value changes no visuals
    /// but is still stored in Tyer_Type by the last line. The S button compares Tyer_Type with the
    /// weather number.
    /// </summary>
    public void Change_Tyers(int Tyer)
    {
        switch (Tyer)
        {
            case 1:
                Left_Front_Tyer_Renderer.material = Rain_Tyer_Mat;
                Left_Back_Tyer_Renderer.material = Rain_Tyer_Mat;
                Right_Front_Tyer_Renderer.material = Rain_Tyer_Mat;
                Right_Back_Tyer_Renderer.material = Rain_Tyer_Mat;
                LF1_Tyer_Renderer.material = Rain_Tyer_Mat;
                RF1_Tyer_Renderer.material = Rain_Tyer_Mat;
                Garage_Tyer_Rend.material = Rain_Tyer_Mat;
                // Reading .material on a renderer makes Unity give that renderer its own material
                // instance, so each tint affects only that one tyre.
                Garage_Tyer_Ad.material.color = new Color(0, 0.5f, 1);
                Left_Front_Tyer_Ad.material.color = new Color(0, 0.5f, 1);
                Left_Back_Tyer_Ad.material.color = new Color(0, 0.5f, 1);
                Right_Front_Tyer_Ad.material.color = new Color(0, 0.5f, 1);
                Right_Back_Tyer_Ad.material.color = new Color(0, 0.5f, 1);
                Tyer_Type = Tyer;
                break;
            case 2:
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
            case 3:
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

    public void Refill_Fuel()
    {
        Allowed_Move_Count = 55;
        GalsaBex_GameController.ins.FuelText(Allowed_Move_Count.ToString());
    }

    /// <summary>
    /// Records and sends the crash from the car's current position to CurruntPolygon before moving
    /// anything, so the logged move has its true start. It then snaps the car and the detector onto
    /// that polygon with the chosen heading and clears the detector's path points. The gear goes
    /// back to 1 through UpdateGear, and the slow motion from CrashRules is restored to normal
    /// time.
    /// </summary>
    public void Reset_Position_AfterCrash()
    {
        InfoControl.gameSequence.AddGameSequence("Player", this.transform.position, CurruntPolygon.position, this.transform.rotation, Quaternion.Euler(0, Rotate_Angle, 0), "Crash", Gear_Multiplyer);
        MultiplayerGamePlay.self.SendMyMove(this.transform.position, this.transform.eulerAngles.y, CurruntPolygon.position, Rotate_Angle, GalsaBex_StratParts.self.selectedStratPart.ToString());

        Path_Detector_GO.transform.position = CurruntPolygon.position;
        this.transform.transform.position = CurruntPolygon.position; ;
        Path_Detector_GO.transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
        this.transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
        IsSpeeder = false;
        IsBreaker = false;
        IsCrashed = false;
        // Allows the path follower to check for movement again, and isTyerMove restarts the wheel
        // spin once the car is placed.
        CarMovement_SCR.CheckCarMovement = true;
        Path.Path_Nulled();
        Path.Points = new Transform[0];
        Gear_Multiplyer = 1;
        UpdateGear();
        Time.timeScale = 1;
        RotateTrackEffect(Rotate_Angle);
        isTyerMove = true;
    }

    /// <summary>
    /// Copies the live gear into CG, the baseline that Check_Gear_Limit and Deativate_Steering_Btn
    /// case 2 use. It also raises the lap's peak gear, which the lap booking later stores.
    /// </summary>
    public void UpdateGear()
    {
        CG = Gear_Multiplyer;

        if(MaxGearUsedInLap < Gear_Multiplyer)
        {
            MaxGearUsedInLap = Gear_Multiplyer;
        }
    }
    void Update()
    {
        // Nothing runs, including the keyboard input, until the multiplayer layer reports that it
        // is ready.
        if (!MultiplayerGamePlay.isReady)
        {
            return;
        }

        if (IsRotating)
        {
            // Eases the car toward the target heading at rate 6 per second while Rotate_Wait keeps
            // IsRotating set.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, Rotate_Angle, 0), Time.deltaTime * 6);
        }

       

        if (IsTyerTurning)
        {
            Rotate_Tires(IsLeftTyer);
        }

        //Car Roll After Game End
        if (IsGameEnd)
        {
            CarBodyOuter.transform.Translate(Vector3.forward * Time.deltaTime);
        }

        // Counts frames and asks MultiplayerGamePlay to recalculate race positions once every 11
        // frames.
        posUpdateDelay++;
        if (posUpdateDelay > 10)
        {
            MultiplayerGamePlay.self.CalculatePosition();
            posUpdateDelay = 0;
        }

        // Keyboard bindings, active only outside the pit view: W forward, A/D turn (only while
        // turning is allowed), Q/E lane shift (only while lane shifting is allowed), R speed up, F
        // brake, Space view toggle, Tab strategy parts. All of them act on key release.
        if (!PitStopView)
        {
            if (Input.GetKeyUp(KeyCode.W))
            {
                Steering_Btn_Call("F");
            }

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

            // Z and X act on key press and any release of either key resets the mirror, so the
            // mirror view lasts only while a key is held.
            if (Input.GetKeyDown(KeyCode.Z))
            {
                Steering_Btn_Call("LeftMirror");
            }

            if (Input.GetKeyDown(KeyCode.X))
            {
                Steering_Btn_Call("RightMirror");
            }

            if (Input.GetKeyUp(KeyCode.Z) || Input.GetKeyUp(KeyCode.X))
            {
                Steering_Btn_Call("ResetMirror");
            }

            if (Input.GetKeyUp(KeyCode.Tab))
            {
                Steering_Btn_Call("SP");
            }

            // While the crash panel is open, the arrow keys pick the heading the car takes after
            // the crash.
            if (IsCrashPanelActive)
            {
                if (Input.GetKeyUp(KeyCode.LeftArrow))
                {
                    GalsaBex_GameController.ins.Rotate_After_Crash("l");
                }
                if (Input.GetKeyUp(KeyCode.RightArrow))
                {
                    GalsaBex_GameController.ins.Rotate_After_Crash("r");
                }
                if (Input.GetKeyUp(KeyCode.UpArrow))
                {
                    GalsaBex_GameController.ins.Rotate_After_Crash("f");
                }
            }
        }
    }

    /// <summary>
    /// Turns off the countdown lights as time passes. The case value is 9 - round(time × 9 /
    /// maxTime) - 1, and only even values act. For maxTime 9: time 8 gives 0 (lights 0–1 off), 6
    /// gives 2, 4 gives 4 (lights 4–5 off and warning sound), 2 gives 6 (light 6 on), and 0 gives 8
    /// (light 6 off and sound stopped). While the results or podium panel is open it only stops the
    /// sound.
    /// </summary>
    public void UpdateTimeIndicater(float time, float maxTime)
    {
        if (GalsaBex_GameController.ins.resultsPanel.activeSelf || GalsaBex_GameController.ins.VictoryPodio_Popup.activeSelf)
        {
            GalsaBex_GameController.ins.StopSound();
            return;
        }
        
        int totalLights = 9;
        float totalTime = maxTime;
        var timeInterval = totalLights / totalTime;
        var currentLight = time * timeInterval;

        switch (totalLights - Mathf.RoundToInt(currentLight) - 1)
        {
            case 0:
                MI_Btn_0.SetActive(false);
                MI_Btn_1.SetActive(false);
                break;
            case 2:
                MI_Btn_2.SetActive(false);
                MI_Btn_3.SetActive(false);
                break;
            case 4:
                MI_Btn_4.SetActive(false);
                MI_Btn_5.SetActive(false);
                GalsaBex_GameController.ins.PlaySound(MI_Warning_SFX, true);
                break;
            case 6:
                MI_Btn_6.SetActive(true);
                break;
            case 8:
                MI_Btn_6.SetActive(false);
                GalsaBex_GameController.ins.StopSound();
                break;
        }
    }

    void LateUpdate()
    {
        if (isTyerMove)
        {
            // Spins the first child of each front tyre 10 degrees per frame, in opposite signs,
            // because the two wheels face opposite ways.
            Tyer_L.transform.GetChild(1).transform.Rotate(10, 0, 0);
            Tyer_R.transform.GetChild(1).transform.Rotate(-10, 0, 0);
        }
        if (StartRolling)
        {
            // The turn per frame grows with Time.time, so the body spins faster the longer the
            // scene has run.
            CarBodyOuter.transform.GetChild(0).transform.Rotate(Vector3.down * Time.time * 0.05f);

        }
        // With IsInnerView false, the camera follows CP_Inner, or CP_Pit during a pit stop. The
        // inner rotation is not followed while the car is turning.
        if (!IsInnerView)
        {
            if (!PitStopView)
            {
                if (Input.touchCount == 0)
                {
                    oldTouchPositions[0] = null;
                    oldTouchPositions[1] = null;
                }
                CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Inner.transform.position, ref velocity, smoothTime);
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
            // Mouse button 1 is the right button. With no touches and no right button held, the
            // drag is forgotten and the camera eases back to CP_Outer.
            int touchCount = Input.touchCount;
            int buttonState = 1;
            if (touchCount == 0 && !Input.GetMouseButton(buttonState))
            {
                oldTouchPositions[0] = null;
                oldTouchPositions[1] = null;
                CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Outer.transform.position, ref velocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Outer.transform.rotation, Time.deltaTime * 10);
                return;
            }

            // With two or more fingers down, the first finger pans the camera. The first frame
            // only stores its position, and later frames move the camera by the delta ×
            // orthographicSize / pixelHeight × 10 along the camera's own axes.
            if (Input.touchCount > 1)
            {
                if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                {
                    oldTouchPositions[0] = Input.GetTouch(0).position;
                    oldTouchPositions[1] = null;
                }
                else
                {
                    Touch touch = Input.GetTouch(0);
                    Vector2 newTouchPosition = touch.position;
                    CarCamera.transform.position += CarCamera.transform.TransformDirection(((oldTouchPositions[0] - newTouchPosition) * Camera.main.orthographicSize / Camera.main.pixelHeight * 10f).Value);

                    oldTouchPositions[0] = newTouchPosition;
                }

                // During a pan the camera pitch eases toward 60 degrees and the yaw is set to
                // RotationAngle_WP, so the view looks down along the detector's heading.
                float y = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60, ref yVelocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Euler(y, RotationAngle_WP, 0);
            }


            // Right-mouse dragging pans the same way as the touch branch and shares the
            // oldTouchPositions cache with it.
            if (Input.GetMouseButton(buttonState))
            {
                if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                {
                    oldTouchPositions[0] = (Vector2)Input.mousePosition;
                    oldTouchPositions[1] = null;
                }
                else
                {
                    Vector2 newTouchPosition = Input.mousePosition;
                    CarCamera.transform.position += CarCamera.transform.TransformDirection(((oldTouchPositions[0] - newTouchPosition) * Camera.main.orthographicSize / Camera.main.pixelHeight * 10f).Value);

                    oldTouchPositions[0] = newTouchPosition;
                }

                float y = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60, ref yVelocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Euler(y, RotationAngle_WP, 0);
            }
        }
    }

    /// <summary>
    /// Toggles between showing the outer body with the TV and the inner body without it, and flips
    /// IsInnerView, which LateUpdate and Deativate_Steering_Btn both read.
    /// </summary>
    public void TopViewButton()
    {
        if (IsInnerView)
        {
            CarBodyOuter.SetActive(false);
            CarBodyInner.SetActive(true);

            GalsaBex_GameController.ins.Show_Tv(false);
            IsInnerView = false;
        }
        else
        {
            CarBodyInner.SetActive(false);
            CarBodyOuter.SetActive(true);
            GalsaBex_GameController.ins.Show_Tv(true);
            IsInnerView = true;
        }
    }

    /// <summary>
    /// Holds the steer angle at least 30 degrees toward the chosen side and eases the steering
    /// wheel (pitch 22, roll opposite to the steer angle) and both front tyres toward it at rate 3.
    /// Update calls this every frame while IsTyerTurning is set.
    /// </summary>
    public void Rotate_Tires(bool IsLeft)
    {
        if (IsLeft)
        {
            if (Tyer_angle > -30)
                Tyer_angle = -30;
        }
        else
        {
            if (Tyer_angle < 30)
                Tyer_angle = 30;
        }

        Steering_GO.transform.localRotation = Quaternion.Slerp(Steering_GO.transform.localRotation, Quaternion.Euler(22, 0, -Tyer_angle), Time.deltaTime * 3);
        Tyer_L.transform.localRotation = Quaternion.Slerp(Tyer_L.transform.localRotation, Quaternion.Euler(0, Tyer_angle, 0), Time.deltaTime * 3);
        Tyer_R.transform.localRotation = Quaternion.Slerp(Tyer_R.transform.localRotation, Quaternion.Euler(0, Tyer_angle, 0), Time.deltaTime * 3);
    }

    /// <summary>
    /// Snaps the steering wheel and tyres straight at once; Rotate_Wait calls this when the
    /// 0.5-second turn ends.
    /// </summary>
    private void Reset_Tyer_Rotation()
    {
        IsTyerTurning = false;
        Tyer_angle = 0;
        Steering_GO.transform.localEulerAngles = new Vector3(22, 0, 0);
        Tyer_L.transform.localEulerAngles = new Vector3(0, 0, 0);
        Tyer_R.transform.localEulerAngles = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Snaps a heading to a multiple of Round_Multiplyer by testing the open bands (-60,0), (0,60)
    /// and so on up to (360,420) with step 60. Within a band, values above the midpoint go up and
    /// the rest go down: 95 lies in (60,120) and is above 90, so it becomes 120. A value exactly on
    /// a multiple, or outside -60..420, matches no band and leaves Rotate_Angle as it was.
    /// </summary>
    void RoundingRotation(float CarRotation, float Round_Multiplyer)
    {
        float R0 = 0;
        float R01 = -30;
        float R02 = -60;
        // Band below zero: -20 is above -30, so it becomes 0; -45 becomes 300, the same direction
        // as -60.
        if (CarRotation > R02 && CarRotation < R0)
        {
            if (CarRotation > R01)
            {
                Rotate_Angle = R0;
            }
            else
            {
                Rotate_Angle = 300;
            }
            Debug.Log("Rounding Rotation 0 : " + R02.ToString() + " " + R01.ToString() + " " + R0.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }
        float R1 = Round_Multiplyer;
        float R11 = R1 / 2;
        float R12 = 0;
        if (CarRotation > R12 && CarRotation < R1)
        {
            if (CarRotation > R11)
            {
                Rotate_Angle = R1;
            }
            else
            {
                Rotate_Angle = R12;
            }
            Debug.Log("Rounding Rotation 1 : " + R12.ToString() + " " + R11.ToString() + " " + R1.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }

        float R2 = R1 + Round_Multiplyer;
        float R21 = R11 + Round_Multiplyer;
        float R22 = R1;
        if (CarRotation > R22 && CarRotation < R2)
        {
            if (CarRotation > R21)
            {
                Rotate_Angle = R2;
            }
            else
            {
                Rotate_Angle = R22;
            }
            Debug.Log("Rounding Rotation 2 : " + R22.ToString() + " " + R21.ToString() + " " + R2.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }

        float R3 = R2 + Round_Multiplyer;
        float R31 = R21 + Round_Multiplyer;
        float R32 = R2;
        if (CarRotation > R32 && CarRotation < R3)
        {
            if (CarRotation > R31)
            {
                Rotate_Angle = R3;
            }
            else
            {
                Rotate_Angle = R32;
            }
            Debug.Log("Rounding Rotation 3 : " + R32.ToString() + " " + R31.ToString() + " " + R3.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }

        float R4 = R3 + Round_Multiplyer;
        float R41 = R31 + Round_Multiplyer;
        float R42 = R3;
        if (CarRotation > R42 && CarRotation < R4)
        {
            if (CarRotation > R41)
            {
                Rotate_Angle = R4;
            }
            else
            {
                Rotate_Angle = R42;
            }
            Debug.Log("Rounding Rotation 4 : " + R22.ToString() + " " + R21.ToString() + " " + R2.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }

        float R5 = R4 + Round_Multiplyer;
        float R51 = R41 + Round_Multiplyer;
        float R52 = R4;
        if (CarRotation > R52 && CarRotation < R5)
        {
            if (CarRotation > R51)
            {
                Rotate_Angle = R5;
            }
            else
            {
                Rotate_Angle = R52;
            }
            Debug.Log("Rounding Rotation 5 : " + R52.ToString() + " " + R51.ToString() + " " + R5.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }

        float R6 = R5 + Round_Multiplyer;
        float R61 = R51 + Round_Multiplyer;
        float R62 = R5;
        if (CarRotation > R62 && CarRotation < R6)
        {
            if (CarRotation > R61)
            {
                Rotate_Angle = R6;
            }
            else
            {
                Rotate_Angle = R62;
            }
            Debug.Log("Rounding Rotation 6 : " + R62.ToString() + " " + R61.ToString() + " " + R6.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }

        float R7 = R6 + Round_Multiplyer;
        float R71 = R61 + Round_Multiplyer;
        float R72 = R6;
        // Top band: 400 is above 390 and becomes Round_Multiplyer, which is 420 wrapped by 360
        // when the step is 60; 370 becomes 360.
        if (CarRotation > R72 && CarRotation < R7)
        {
            if (CarRotation > R71)
            {
                Rotate_Angle = Round_Multiplyer;
            }
            else
            {
                Rotate_Angle = R72;
            }
            Debug.Log("Rounding Rotation 7 : " + R72.ToString() + " " + R71.ToString() + " " + R7.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }

    }

    /// <summary>
    /// Computes the turn target as the car's current heading ±60, or ±120 with the DOUBLE_TURN
    /// part. For example, 350 turned right is 410, which RoundingRotation snaps to 60. Only
    /// Rotate_Angle is rounded: RotationAngle_WP keeps the raw sum. Then the track effect is turned
    /// and the timed rotation starts.
    /// </summary>
    void Rotate_Car(bool IsLeft)
    {
        float z = this.transform.rotation.eulerAngles.y;
        float ppz = Path_Detector_GO.transform.rotation.eulerAngles.y;
        if (IsLeft)
        {
            Rotate_Angle = z - 60;
            RotationAngle_WP = ppz - 60;
            if(GalsaBex_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
            {
                Rotate_Angle = Rotate_Angle - 60;
                RotationAngle_WP = RotationAngle_WP - 60;
            }
        }
        else
        {
            Rotate_Angle = z + 60;
            RotationAngle_WP = ppz + 60;
            if (GalsaBex_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
            {
                Rotate_Angle = Rotate_Angle + 60;
                RotationAngle_WP = RotationAngle_WP + 60;
            }
        }
        RoundingRotation(Rotate_Angle, 60);
        Debug.Log("Changing rotation angle : " + Rotate_Angle.ToString());
        RotateTrackEffect(Rotate_Angle);
        StartCoroutine(Rotate_Wait());
    }

    /// <summary>
    /// Keeps IsRotating set for 0.5 seconds of scaled time, so Update can ease the heading, then
    /// straightens the wheels and clears the flag.
    /// </summary>
    IEnumerator Rotate_Wait()
    {
        IsRotating = true;
        yield return new WaitForSeconds(0.5f);
        Reset_Tyer_Rotation();
        IsRotating = false;
    }

    /// <summary>
    /// Sets the gear window around the baseline CG: PG is one below, clamped at 0, and NG is one
    /// above, clamped at 6. For example, CG 3 gives PG 2 and NG 4. A CG outside 0..6 leaves the
    /// previous PG and NG in place.
    /// </summary>
    void Check_Gear_Limit()
    {
        switch (CG)
        {
            case 0:
                PG = 0;
                NG = 1;
                break;
            case 1:
                PG = 0;
                NG = 2;
                break;
            case 2:
                PG = 1;
                NG = 3;
                break;
            case 3:
                PG = 2;
                NG = 4;
                break;
            case 4:
                PG = 3;
                NG = 5;
                break;
            case 5:
                PG = 4;
                NG = 6;
                break;
            case 6:
                PG = 5;
                NG = 6;
                break;
        }
    }

    /// <summary>
    /// Shows or hides one group of steering controls: 0 is the turn buttons (and IsTurnAllowed), 1
    /// is the lane-shift buttons (and IsLaneShiftAllowed), 2 restores the gear from CG and sets the
    /// movement buttons, and 3 is the speed and brake buttons. When IsInnerView is true it also
    /// switches the matching GalsaBex_GameController UI buttons.
    /// </summary>
    public void Deativate_Steering_Btn(int Button_No, bool show)
    {
        Debug.Log("Deativate_Steering_Btn: " + Button_No.ToString() + show.ToString());
        if (IsInnerView)
        {
            switch (Button_No)
            {
                case 0:
                    Turn_Left_Btn_L2.transform.parent.gameObject.SetActive(show);
                    Turn_Right_Btn_R2.transform.parent.gameObject.SetActive(show);
                    GalsaBex_GameController.ins.L2_Button.gameObject.SetActive(show);
                    GalsaBex_GameController.ins.R2_Button.gameObject.SetActive(show);
                    IsTurnAllowed = show;
                    break;
                case 1:
                    Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive(show);
                    Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive(show);
                    GalsaBex_GameController.ins.L1_Button.gameObject.SetActive(show);
                    GalsaBex_GameController.ins.R1_Button.gameObject.SetActive(show);
                    IsLaneShiftAllowed = show;
                    break;
                case 2:
                    // Case 2 first puts the live gear back to the baseline CG, so speed or brake
                    // presses not followed by a move are undone. The turn buttons are always
                    // shown, but IsTurnAllowed is not changed here.
                    if (CG != Gear_Multiplyer)
                    {
                        Gear_Multiplyer = CG;
                        GalsaBex_GameController.ins.Gear_txt(CG.ToString());
                    }
                    Turn_Left_Btn_L2.transform.parent.gameObject.SetActive(true);
                    Turn_Right_Btn_R2.transform.parent.gameObject.SetActive(true);
                    GalsaBex_GameController.ins.L2_Button.gameObject.SetActive(true);
                    GalsaBex_GameController.ins.R2_Button.gameObject.SetActive(true);
                    // Lane-shift buttons follow show only while CrashCount is at most 1; after
                    // more crashes this case leaves them as they are.
                    if (CrashCount <= 1)
                    {
                        Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive(show);
                        Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive(show);
                        GalsaBex_GameController.ins.L1_Button.gameObject.SetActive(show);
                        GalsaBex_GameController.ins.R1_Button.gameObject.SetActive(show);
                    }
                    GalsaBex_GameController.ins.F1_Button.gameObject.SetActive(show);
                    GalsaBex_GameController.ins.F2_Button.gameObject.SetActive(show);
                    Forward_Btn_F.transform.parent.gameObject.SetActive(show);
                    break;
                case 3:
                    // In this branch case 3 switches only the controller's S and B UI buttons; the
                    // other branch switches the 3D brake and speed buttons.
                    GalsaBex_GameController.ins.S_Button.gameObject.SetActive(show);
                    GalsaBex_GameController.ins.B_Button.gameObject.SetActive(show);
                    break;
            }
        }
        else
        {
            switch (Button_No)
            {
                case 0:
                    Turn_Left_Btn_L2.transform.parent.gameObject.SetActive(show);
                    Turn_Right_Btn_R2.transform.parent.gameObject.SetActive(show);
                    IsTurnAllowed = show;
                    break;
                case 1:
                    Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive(show);
                    Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive(show);
                    IsLaneShiftAllowed = show;
                    break;
                case 2:
                    if (CG != Gear_Multiplyer)
                    {
                        Gear_Multiplyer = CG;
                        GalsaBex_GameController.ins.Gear_txt(CG.ToString());
                    }
                    Turn_Left_Btn_L2.transform.parent.gameObject.SetActive(true);
                    Turn_Right_Btn_R2.transform.parent.gameObject.SetActive(true);
                    if (CrashCount <= 1)
                    {
                        Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive(show);
                        Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive(show);
                    }
                    Forward_Btn_F.transform.parent.gameObject.SetActive(show);
                    break;
                case 3:
                    Brake_Btn_B.transform.parent.gameObject.SetActive(show);
                    Speed_Btn_S.transform.parent.gameObject.SetActive(show);
                    break;
            }
        }
    }

    /// <summary>
    /// Single entry for every control, from keys or buttons. Movement needs the player's turn, and
    /// no input is taken while the car is moving, crashed, out of fuel or behind the time-trial or
    /// results panel. Each case then changes the gear, heading, view or path. Afterwards the press
    /// is logged, movement is sent to the network, the turn is passed and chase credits are
    /// counted.
    /// </summary>
    public void Steering_Btn_Call(string ButtonName)
    {
        // The five movement buttons: only these need the player's turn, and only these are sent to
        // the other players and end the turn.
        List<string> steeringButtons = new List<string>();
        steeringButtons.Add("F");
        steeringButtons.Add("L1");
        steeringButtons.Add("L2");
        steeringButtons.Add("R1");
        steeringButtons.Add("R2");

        if (!MultiplayerGamePlay.self.IsMyTurn && steeringButtons.Contains(ButtonName))
        {
            Debug.Log("Not my turn!");
            return;
        }
        if (GalsaBex_GameController.ins.TimetrailPanel.activeSelf)
            return;
        if (GalsaBex_GameController.ins.resultsPanel.activeSelf)
            return;

        Debug.Log("IsCrashed: " + IsCrashed.ToString());
        Debug.Log("DS_Level: " + DS_Level.ToString());
        Debug.Log("Allowed_Move_Count: " + Allowed_Move_Count.ToString());
        Debug.Log("IsMoving: " + CarMovement_SCR.IsMoving.ToString());

        // Testing mode tops the fuel up to 49 when it drops below 5 and wipes any crash damage
        // before each press.
        if (InfoControl.isTesting)
        {
            if (Allowed_Move_Count < 5)
            {
                Allowed_Move_Count = 49;
            }

            if (CrashCount > 0)
            {
                CrashCount = 0;
            }
        }

        // All buttons, even the view and mirror ones, are ignored while the car is moving. An
        // accepted press first puts every 3D button back to the unpressed material.
        if (!CarMovement_SCR.IsMoving)
        {
            Steering_Btn_Normal_Mat();

            if (IsCrashed)
                return;
            Debug.Log("<color=lime> Steering Button Call : </color>" + ButtonName);

            // Out of fuel at DS_Level 4 or above: in a time trial (DS_Lap 0) it sends
            // float.MaxValue as the trial time and moves on to race laps. In a race it ends the
            // game with a run-dry result, a lap_position of 7 and a server sync, then passes the
            // turn.
            if (DS_Level >= 4 && Allowed_Move_Count <= 0)
            {
                if (InfoControl.DS_Lap == 0)
                {
                    MultiplayerGamePlay.self.SendTimetrialTime(float.MaxValue);
                    GalsaBex_GameController.ins.TimetrailPanel.SetActive(true);
                    InfoControl.DS_Lap = 1;
                }
                else if (!IsGameEnd)
                {
                    EndGame_Message = "Out of Race \n You Run Dry";
                    EndGame();
                    InfoControl.gameStats.AddRunDry(ActualLap);
					MultiplayerGamePlay.self.OutOfRace("Run Dry");
                    InfoControl.gameStats.lap_position = 7;
                    InfoControl.webAPIServives.sync(InfoControl.DS_LVL + 1);
                    GalsaBex_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                    MultiplayerGamePlay.self.UpdateTurn();
                }
                Debug.Log("<color=red>here 1</color>");
                return;
            }

            // Read before the switch; SendMyMove below reports this value, not the one left after
            // the cases call UseStratPiece.
            var selectedStratPart = GalsaBex_StratParts.self.selectedStratPart;

            Debug.Log("dslvl : " + DS_Level.ToString() + " AMC : " + Allowed_Move_Count.ToString());
            switch (ButtonName)
            {
                case "LeftMirror":
                    CP_Inner.transform.localRotation = Quaternion.Euler(18, -30, 0);
                    IsMirrorLook = true;
                    InfoControl.gameStats.AddMirrorsTouched(ActualLap);
                    break;

                case "RightMirror":
                    CP_Inner.transform.localRotation = Quaternion.Euler(18, 30, 0);
                    IsMirrorLook = true;
                    InfoControl.gameStats.AddMirrorsTouched(ActualLap);
                    break;

                case "ResetMirror":
                    CP_Inner.transform.localRotation = Quaternion.Euler(18, 0, 0);
                    IsMirrorLook = false;
                    break;
                case "S":
                    // On the gEntry polygon a speed-up is refused while any forward gear is
                    // engaged; the trigger there resets the gear to 1.
                    if (CurruntPolygon!=null && CurruntPolygon.name == "gEntry" && Gear_Multiplyer > 0)
                    {
                        return;
                    }
                    
                    Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    // Manage start part behaviour here
                    if(GalsaBex_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
                    {
                        return;
                    }

                    if (MoveCounter == 0)
                    {
                        return;
                    }
                    InfoControl.gameStats.AddSpeedUp(ActualLap);
                    // Wrong tyres: at gear 3 or above, with a weather set (WeatherNo not 0) that
                    // differs from Tyer_Type, the warning is shown and the gear does not change.
                    if (Gear_Multiplyer >= 3 && GalsaBex_GameController.ins.WeatherNo != 0 && Tyer_Type != GalsaBex_GameController.ins.WeatherNo)
                    {
                        WrongTyerTxt(true);
                        return;
                    }

                    IsSpeeder = true;
                    IsBreaker = false;
                    // Refreshes PG and NG from the baseline CG, so speed-ups in one turn can reach
                    // at most one gear above the baseline. For example, with CG 2 a press takes
                    // gear 2 to 3 and a second press does nothing, unless TURBO_SPEED adds one
                    // more.
                    Check_Gear_Limit();
                    if (Gear_Multiplyer == CG)
                    {
                        Debug.Log("Same Gear in button S");
                        if (!IsRearGear)
                            Deativate_Steering_Btn(0, true);
                        if (CrashCount <= 2)
                            Deativate_Steering_Btn(1, true);
                    }
                    if (Gear_Multiplyer < NG)
                    {
                        // Right after a crash, speed-up can only lift the gear from 0 up to 1.
                        if (CheckSpeederAfterCrash)
                        {
                            if (Gear_Multiplyer < 1)
                                Gear_Multiplyer++;
                        }
                        else
                            Gear_Multiplyer++;
                        // TURBO_SPEED adds a second gear, capped at 5, and falls back to 3 if the
                        // tyres do not match the weather. For example, gear 2 with NG 3 becomes 4.
                        if (GalsaBex_StratParts.self.selectedStratPart == StratPiece.TURBO_SPEED)
                        {
                            Gear_Multiplyer++;
                            if (Gear_Multiplyer > 5)
                            {
                                Gear_Multiplyer = 5;
                            }
                            if (Gear_Multiplyer >= 3 && GalsaBex_GameController.ins.WeatherNo != 0 && Tyer_Type != GalsaBex_GameController.ins.WeatherNo)
                            {
                                WrongTyerTxt(true);
                                Gear_Multiplyer = 3;
                            }
                        }
                        if (Gear_Multiplyer > 5)
                        {
                            Gear_Multiplyer = 5;
                        }
                        Button_Mat.mainTexture = NormalGearButton_Texture;
                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                        GalsaBex_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                        IsRearGear = false;
                        // Once the gear differs from the baseline, turning is locked unless
                        // TURBO_GEAR is selected, and lane shifting is locked after any crash.
                        if (GalsaBex_StratParts.self.selectedStratPart != StratPiece.TURBO_GEAR)
                            Deativate_Steering_Btn(0, false);
                        if (CrashCount >= 1)
                            Deativate_Steering_Btn(1, false);
                        // If the press has come back to the baseline gear, turns come back (unless
                        // in reverse) and lane shifts come back while CrashCount is at most 2.
                        if (Gear_Multiplyer == CG)
                        {
                            Debug.Log("Same Gear in button S");
                            if (!IsRearGear)
                                Deativate_Steering_Btn(0, true);
                            if (CrashCount <= 2)
                                Deativate_Steering_Btn(1, true);
                        }
                    }
                    else if (Gear_Multiplyer == NG && GalsaBex_StratParts.self.selectedStratPart == StratPiece.TURBO_SPEED)
                    {
                        Gear_Multiplyer++;
                        if (Gear_Multiplyer > 5)
                        {
                            Gear_Multiplyer = 5;
                        }
                        if (Gear_Multiplyer >= 3 && GalsaBex_GameController.ins.WeatherNo != 0 && Tyer_Type != GalsaBex_GameController.ins.WeatherNo)
                        {
                            WrongTyerTxt(true);
                            Gear_Multiplyer = 3;
                        }
                        Button_Mat.mainTexture = NormalGearButton_Texture;
                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                        GalsaBex_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                        Deativate_Steering_Btn(0, false);
                    }
                    break;
                // Brake mirrors speed-up but moves down to PG. Gear 0 is reverse: the buttons
                // switch to the rear texture, the HUD shows R, and movement buttons then use the
                // Rear_ paths.
                case "B":
                    Brake_Btn_B.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;

                    // Manage start part behaviour here
                    if (GalsaBex_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
                    {
                        return;
                    }
                    if (MoveCounter == 0)
                    {
                        return;
                    }
                    InfoControl.gameStats.AddBrakeDown(ActualLap);
                    IsBreaker = true;
                    IsSpeeder = false;
                    Check_Gear_Limit();
                    if (Gear_Multiplyer == CG)
                    {
                        if (!IsRearGear)
                            Deativate_Steering_Btn(0, true);
                        if (CrashCount <= 2)
                            Deativate_Steering_Btn(1, true);
                    }
                    if (Gear_Multiplyer > PG)
                    {
                        Gear_Multiplyer--;
                        // The extra TURBO_BRAKE step inside this branch is clamped at 1, so from
                        // CG 2 a turbo brake goes from 2 to 1 rather than into reverse.
                        if (GalsaBex_StratParts.self.selectedStratPart == StratPiece.TURBO_BRAKE)
                        {
                            Gear_Multiplyer--;
                            if (Gear_Multiplyer < 1)
                            {
                                Gear_Multiplyer = 1;
                            }
                        }
                        if (Gear_Multiplyer == 0)
                        {
                            Button_Mat.mainTexture = RearGearButton_Texture;
                            Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                            GalsaBex_GameController.ins.Gear_txt("R");
                            IsRearGear = true;
                        }
                        else
                        {
                            Button_Mat.mainTexture = NormalGearButton_Texture;
                            Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                            GalsaBex_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                            IsRearGear = false;
                        }
                        if (GalsaBex_StratParts.self.selectedStratPart != StratPiece.TURBO_GEAR)
                            Deativate_Steering_Btn(0, false);
                        // Turning locks as for speed-up, but lane shifting is only locked from the
                        // second crash onward.
                        if (CrashCount >= 2)
                            Deativate_Steering_Btn(1, false);
                        if (Gear_Multiplyer == CG)
                        {
                            if (!IsRearGear)
                                Deativate_Steering_Btn(0, true);
                            if (CrashCount <= 2)
                                Deativate_Steering_Btn(1, true);
                        }
                    }
                    else if (Gear_Multiplyer == PG && GalsaBex_StratParts.self.selectedStratPart == StratPiece.TURBO_BRAKE)
                    {
                        Gear_Multiplyer--;
                        if (Gear_Multiplyer < 0)
                        {
                            Gear_Multiplyer = 0;
                        }
                        bool turboRear = Gear_Multiplyer == 0;
                        Button_Mat.mainTexture = turboRear ? RearGearButton_Texture : NormalGearButton_Texture;
                        Button_Mat_Pressed.mainTexture = turboRear ? RearGearButton_Texture : NormalGearButton_Texture;
                        GalsaBex_GameController.ins.Gear_txt(turboRear ? "R" : Gear_Multiplyer.ToString());
                        IsRearGear = turboRear;
                        Deativate_Steering_Btn(0, false);
                    }
                    // Reached for every brake press that passes the early returns, even when the
                    // gear could not change.
                    StartCoroutine(BrakeLightCall());
                    break;
                case "F":
                    Debug.Log("<color=red>F: here 2</color>");
                    // Fuel is taken only at DS_Level 3 or above and only while fuel remains; on
                    // gEntry the counter stays the same but the fuel text and tyre warning still
                    // update.
                    if (DS_Level >= 3 && Allowed_Move_Count > 0)
                    {
                        Debug.Log("<color=red>F: here 3</color>");

                        if (CurruntPolygon.name != "gEntry")
                        {
                            Allowed_Move_Count--;
                        }
                        GalsaBex_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                        WrongTyerTxt(false);
                    }

                    Debug.Log("<color=red>F: IsRearGear </color>" + IsRearGear.ToString());

                    // In reverse the detector gets the Rear_F path and the spaces count negative
                    // in the average speed.
                    if (IsRearGear)
                    {
                        Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Path.Assign_Path("Rear_F", Gear_Multiplyer);
                        Calculate_Speed(-Gear_Multiplyer);
                        InfoControl.gameStats.AddRearPosition(ActualLap);
                    }
                    else
                    {
                        Debug.Log("<color=red>F: here 4</color>");

                        Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Path.Assign_Path("F", Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                        InfoControl.gameStats.AddDrivingStraight(ActualLap);
                    }
                    // Each movement case uses up the selected strategy part and bumps MoveCounter,
                    // which unlocks S and B. It also clears the crash-only gear limit.
                    GalsaBex_StratParts.UseStratPiece();
                    MoveCounter++;
                    CheckSpeederAfterCrash = false;
                    break;
                case "L1":
                    if (DS_Level >= 3 && Allowed_Move_Count > 0)
                    {
                        if (CurruntPolygon.name != "gEntry")
                        {
                            Allowed_Move_Count--;
                        }
                        GalsaBex_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                        WrongTyerTxt(false);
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
                    InfoControl.gameStats.AddLaneShifts(ActualLap);
                    MoveCounter++;
                    CheckSpeederAfterCrash = false;
                    GalsaBex_StratParts.UseStratPiece();
                    break;
                case "L2":
                    if (DS_Level >= 3 && Allowed_Move_Count > 0)
                    {
                        if (CurruntPolygon.name != "gEntry")
                        {
                            Allowed_Move_Count--;
                        }
                        GalsaBex_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                        WrongTyerTxt(false);
                    }
                    if (IsRearGear)
                    {
                        Turn_Left_Btn_L2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        // In reverse a left turn rotates the car with Rotate_Car(false), the
                        // opposite of the forward case, while the tyres still steer left and the
                        // path is Rear_L.
                        Rotate_Car(false);
                        IsLeftTyer = true;
                        IsTyerTurning = true;
                        // With DOUBLE_TURN the path detector is rotated before the path is
                        // assigned, so the path is laid out along the doubled heading.
                        if (GalsaBex_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
                        {
                            Path.RotatePath(true);
                        }
                        Path.Assign_Path("Rear_L", Gear_Multiplyer);
                        Calculate_Speed(-Gear_Multiplyer);
                    }
                    else
                    {
                        Turn_Left_Btn_L2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Rotate_Car(true);
                        IsLeftTyer = true;
                        IsTyerTurning = true;
                        if (GalsaBex_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
                        {
                            Path.RotatePath(true);
                        }
                        Path.Assign_Path("L", Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                    }
                    InfoControl.gameStats.AddTurns(ActualLap);
                    MoveCounter++;
                    CheckSpeederAfterCrash = false;
                    GalsaBex_StratParts.UseStratPiece();
                    break;
                case "R1":
                    if (DS_Level >= 3 && Allowed_Move_Count > 0)
                    {
                        if (CurruntPolygon.name != "gEntry")
                        {
                            Allowed_Move_Count--;
                        }
                        GalsaBex_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                        WrongTyerTxt(false);
                    }
                    if (IsRearGear)
                    {
                        Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Path.Assign_Path("Rear_R", Gear_Multiplyer);
                        Calculate_Speed(-Gear_Multiplyer);
                    }
                    else
                    {
                        Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Path.Assign_Path("RF", Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                    }
                    InfoControl.gameStats.AddLaneShifts(ActualLap);
                    MoveCounter++;
                    CheckSpeederAfterCrash = false;
                    GalsaBex_StratParts.UseStratPiece();
                    break;
                case "R2":
                    if (DS_Level >= 3 && Allowed_Move_Count > 0)
                    {
                        if (CurruntPolygon.name != "gEntry")
                        {
                            Allowed_Move_Count--;
                        }
                        GalsaBex_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                        WrongTyerTxt(false);
                    }
                    if (IsRearGear)
                    {
                        Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        // In reverse a right turn rotates with Rotate_Car(true), the mirror of the
                        // forward R2 case, and uses the Rear_R path.
                        Rotate_Car(true);
                        IsLeftTyer = false;
                        IsTyerTurning = true;
                        if (GalsaBex_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
                        {
                            Path.RotatePath(false);
                        }
                        Path.Assign_Path("Rear_R", Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                    }
                    else
                    {
                        Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Rotate_Car(false);
                        IsLeftTyer = false;
                        IsTyerTurning = true;
                        if (GalsaBex_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
                        {
                            Path.RotatePath(false);
                        }
                        Path.Assign_Path("R", Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                    }
                    InfoControl.gameStats.AddTurns(ActualLap);
                    MoveCounter++;
                    CheckSpeederAfterCrash = false;
                    GalsaBex_StratParts.UseStratPiece();
                    break;
                case "SP":
                    SP_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    GalsaBex_StratParts.self.ShowStratpartButtons();
                    break;
                case "TV":
                    TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    TopViewButton();
                    InfoControl.gameStats.AddTopViews(ActualLap);
                    break;
            }

            // Get last destination
            var playerDestination = transform.position;
            foreach (var p in Path.Points)
            {
                if (p == null) break;
                playerDestination = p.position;

            }

            // Every accepted press, including mirrors and view toggles, is appended to the game
            // sequence along with the current heading and gear.
            InfoControl.gameSequence.AddGameSequence("Player", CurruntPolygon.position, playerDestination, this.transform.rotation, Quaternion.Euler(0, Rotate_Angle, 0), ButtonName, Gear_Multiplyer);
            if (steeringButtons.Contains(ButtonName))
            {
                MultiplayerGamePlay.self.SendMyMove(CurruntPolygon.position, this.transform.eulerAngles.y, playerDestination, Rotate_Angle, selectedStratPart.ToString());
                MultiplayerGamePlay.self.SetPlayerParam("gear", Gear_Multiplyer);
                MultiplayerGamePlay.self.SetPlayerParam("fuel", (int)Allowed_Move_Count);
                Debug.Log("StartPart: " + GalsaBex_StratParts.self.selectedStratPart.ToString());
                // EXTRA_TURN refills the turn timer instead of passing the turn, so the player
                // moves again.
                if(GalsaBex_StratParts.self.selectedStratPart == StratPiece.EXTRA_TURN)
                {
                    MultiplayerGamePlay.self.timer = MultiplayerGamePlay.self.maxTime;
                }
                else
                {
                    MultiplayerGamePlay.self.UpdateTurn();
                }
            }
            CarMovement_SCR.CheckCarMovement = false;
            // Chase credits are counted only with no crashes, below DS_Level 6, and while
            // MyCarNodePosition is not behind any AI node. The counter climbs from 0 to 6 on six
            // qualifying presses and the seventh pays 600 and saves. Any accepted button counts
            // here, not only movement.
            if (CrashCount == 0)
            {
                bool get = true;
                foreach (Node item in GalsaBex_GameController.ins.AI.carNodes)
                {
                    if (MyCarNodePosition < item.Number)
                        get = false;
                }

                if (get && DS_Level < 6)
                {
                    if (SuccessMoveCount >= 6)
                    {
                        InfoControl.ChaseCredits = InfoControl.ChaseCredits + 600;
                        GalsaBex_GameController.ins.ChaseCredits_Txt.text = "Chase Credits : " + InfoControl.ChaseCredits.ToString("");
                        SuccessMoveCount = 0;
                        InfoControl.gameStats.AddSuccessMoveCredit(600);
                        InfoControl.Save();
                    }
                    else
                    {
                        SuccessMoveCount++;
                    }
                }
            }
            GalsaBex_GameController.ins.LookatBilboards();
        }
    }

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
    /// Both branches start the path follower; only a valid move also turns on tyre smoke, scrolls
    /// the track effect at 0.3 and spins the wheels.
    /// </summary>
    public void Move_Car()
    {
        Debug.Log("<color=red>Move_Car: IsValidMove </color>" + IsValidMove.ToString());
        if (IsValidMove)
        {
            CarMovement_SCR.Move();
            TyerSmoke.SetActive(true);
            tData.UpadeTrackSpeed(0.3f);
            isTyerMove = true;
        }
        else
        {
            CarMovement_SCR.Move();
        }
    }

    /// <summary>
    /// Finishes a move: it is skipped while a turn animation runs, resets the detector's index and
    /// direction, and, when the car was moving, runs the crash test and lap counting. It then stops
    /// the follower and puts the detector on CurruntPolygon.
    /// </summary>
    public void Reset_Path_Detector()
    {
        if (!IsRotating)
        {
            isCrashed = false;
            Path.index = 0;
            Path.direction = 0;
            if (CarMovement_SCR.IsMoving)
            {
                if(GalsaBex_StratParts.self.selectedStratPart== StratPiece.EXTRA_TURN)
                {
                    MultiplayerGamePlay.self.timer = MultiplayerGamePlay.self.maxTime;
                }
                // Strategy parts are reset once per finished move, after the EXTRA_TURN timer
                // refill.
                GalsaBex_StratParts.self.ResetStratParts();

                // The move counts as a crash when no wp, goline, pit_f or pit_r collider lies
                // within 0.2 units of the car. It passes true so CrashRules does not call back
                // into this method.
                bool Should_Crash = true;
                Collider[] hitColliders = Physics.OverlapSphere(transform.position, 0.2f);
                foreach (var hitCollider in hitColliders)
                {
                    if (hitCollider.gameObject.tag == "wp" || hitCollider.gameObject.tag == "goline" || hitCollider.gameObject.tag == "pit_f" || hitCollider.gameObject.tag == "pit_r")
                    {
                        Should_Crash = false;
                    }
                }

                if (Should_Crash)
                {
                    Debug.Log("Should Crash Error log");
                    CrashRules(true);
                }

                GalsaBex_GameController.ins.AI.findNodeWithPosition(transform.position, 0.2f);
                int ch = GameObject.Find("Track").transform.childCount;

                // Lap by distance: needs tokenDisplacement to reach the Track child count and more
                // than 15 moves in this lap. The count is then carried over as the current piece's
                // ParentNumber, or 1 if that lookup fails; for example, with 40 pieces and the car
                // on piece 1, it restarts at 1.
                if (tokenDisplacement >= ch && InfoControl.gameStats.GetMovesPerLap(ActualLap) > 15)
                {
                    try
                    {
                        tokenDisplacement = CurruntPolygon.GetComponent<WP_Node>().ParentNumber;
                    }
                    catch (Exception e)
                    {
                        tokenDisplacement = 1;
                    }
                    int syncLevel = InfoControl.DS_LVL + 1;

                    if (MyCurrentLap == 1 && InfoControl.DS_Lap == 0)
                    {
                        TimeTrialCompleteAction();
                    }

                    MyCurrentLap++;
                    // The HUD shows maxLaps - 1 as the lap total, and the race completes when
                    // MyCurrentLap reaches maxLaps.
                    GalsaBex_GameController.ins.LapNo_Txt.text = MyCurrentLap + "/" + (InfoControl.maxLaps - 1);
                    IsLapUpgradAllowed = false;

                    if (MyCurrentLap == InfoControl.maxLaps)
                    {
                        RaceCompleteAction(syncLevel);
                    }

                    SendMoveOnDestination();

                    // Lap stats are stored under the lap just finished, before ActualLap moves
                    // forward, and the peaks are then reset for the next lap.
                    if (ActualLap < MyCurrentLap)
                    {
                        InfoControl.gameStats.AddHighestAverageSpeedInRace(ActualLap, MaxSpeedInLap);
                        InfoControl.gameStats.AddHighestGearInRace(ActualLap, MaxGearUsedInLap);
                        if (!GalsaBex_GameController.ins.TimetrailPanel.activeSelf)
                        {
                            MultiplayerGamePlay.self.LapComplete(Time.timeSinceLevelLoad, ActualLap);
                        }
                        ActualLap = MyCurrentLap;

                        InfoControl.gameSequence.AddGameSequence("Player", Vector3.zero, Vector3.zero, Quaternion.identity, Quaternion.identity, "lap_complete", ActualLap);
                        InfoControl.webAPIServives.sync(syncLevel);
                        
                        MaxSpeedInLap = 0;
                        MaxGearUsedInLap = 0;
                        GalsaBex_GameController.ins.ResetSectorRecords();
                    }
                }
            }

            // Always run, moving or not: stops the follower and drops its point enumerator so no
            // old path continues.
            CarMovement_SCR.IsMoving = false;
            CarMovement_SCR._currentPoint = null;
            // A null CurruntPolygon throws here; it is caught and logged, and the detector keeps
            // its old position.
            try
            {
                Path.transform.position = CurruntPolygon.position;
            }
            catch (Exception e)
            {
                Debug.Log("Error: " + e.StackTrace);
            }
            // The detector uses the unrounded RotationAngle_WP, while the car body uses the
            // rounded Rotate_Angle.
            Path.transform.rotation = Quaternion.Euler(0, RotationAngle_WP, 0);
            TyerSmoke.SetActive(false);
        }
    }

    /// <summary>
    /// Ends this car's race: clears crash damage, shows the outer body and camera, and sets
    /// IsGameEnd so Update rolls the body forward. The end UI comes after the coroutine's delay.
    /// </summary>
    public void EndGame()
    {
        isTyerMove = false;
        CrashCount = 0;
        IsGameEnd = true;
        CarBodyInner.SetActive(false);
        CarBodyOuter.SetActive(true);
        CarCamera.transform.position = CP_Outer.transform.position;
        GalsaBex_GameController.ins.Show_Tv(true);
        IsInnerView = true;
        StartCoroutine(wait_endgame());
    }

    /// <summary>
    /// The 0.5-second wait runs in scaled time at normal speed; afterwards time drops to 1% so the
    /// roll plays out slowly behind the end UI.
    /// </summary>
    IEnumerator wait_endgame()
    {
        yield return new WaitForSeconds(0.5f);
        Time.timeScale = 0.01f;
        GalsaBex_GameController.ins.EndGame_UI(EndGame_Message);
    }

    /// <summary>
    /// Applies one crash. A crash on the first move sets MoveCounter back to 0, so S and B stay
    /// locked. With the time-trial or results panel open, the car is only reset.
    /// </summary>
    public void CrashRules(bool fromRestFunc = false)
    {
        if (MoveCounter == 1)
        {
            MoveCounter = 0;
        }

        Debug.Log("Crash Called : " + IsCrashed.ToString() + " , " + CrashCount.ToString());

        if (GalsaBex_GameController.ins.TimetrailPanel.activeSelf || GalsaBex_GameController.ins.resultsPanel.activeSelf)
        {
            Reset_Position_AfterCrash();
            Time.timeScale = 1;
            IsCrashed = false;
            return;
        }

        // Guards against counting one crash twice. IsCrashed is set before Reset_Path_Detector
        // runs, so its nested CrashRules(true) call returns here.
        if (IsCrashed)
        {
            return;
        }

        IsCrashed = true;

        if (!fromRestFunc)
        {
            Reset_Path_Detector();
        }
        
        Crash_SFX.Play();
        isTyerMove = false;

        // Each crash raises CrashCount by one and shows a worse message; the third one also hides
        // the lane-shift buttons. From CrashCount 3 onward the count stays at 3.
        if (CrashCount == 0)
        {
            GalsaBex_GameController.ins.Crash_Massage_Txt.text = "You've lost the ability to Speed Up when using Lane Shift";
            GalsaBex_GameController.ins.Activate_Crash_Panel(true);
            CrashCount++;
        }
        else if (CrashCount == 1)
        {
            GalsaBex_GameController.ins.Crash_Massage_Txt.text = "You've lost the ability to Brake Down when using Lane Shift";
            GalsaBex_GameController.ins.Activate_Crash_Panel(true);
            CrashCount++;
        }
        else if (CrashCount == 2)
        {
            Deativate_Steering_Btn(1, false);
            GalsaBex_GameController.ins.Crash_Massage_Txt.text = "You've completely lost the ability to Lane Shift. Please repair motor in Pit";
            GalsaBex_GameController.ins.Activate_Crash_Panel(true);
            CrashCount++;
        }
        else
        {
            GalsaBex_GameController.ins.Crash_Massage_Txt.text = "Lane Shift is No more Available";
            GalsaBex_GameController.ins.Activate_Crash_Panel(true);
        }
        GalsaBex_GameController.ins.GearBox_UI(CrashCount);
        // The damage level is shared with the other players as the motor parameter.
        MultiplayerGamePlay.self.SetPlayerParam("motor", CrashCount);

        Debug.Log ("CrashCount == " + CrashCount.ToString());
        CarMovement_SCR._currentPoint = null;
        // Nearly freezes the game while the crash panel is open; Reset_Position_AfterCrash brings
        // time back to 1. Until the next move, CheckSpeederAfterCrash limits speed-up to gear 1.
        Time.timeScale = 0.001f;
        CheckSpeederAfterCrash = true;

        StartCoroutine(WaitForSFX()); 
    }

    /// <summary>
    /// Yields for the crash clip's length in scaled time; with timeScale at 0.001 this spans about
    /// a thousand times as long in real time.
    /// </summary>
    IEnumerator WaitForSFX()
    {
        yield return new WaitForSeconds(Crash_SFX.clip.length);
    }

    /// <summary>
    /// Handles each tag with its own if, so one collider can hit several branches: boundaries,
    /// opponents, track pieces, pit triggers, the garage and sector triggers.
    /// </summary>
    void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.tag == "boundry")
        {
            // A boundary removed by a strategy part is passed through. Otherwise the rest of the
            // path is used up, with each point's SphereCollider turned off so no further point
            // triggers, and the follower is stopped before the crash is applied.
            if (!GalsaBex_StratParts.self.removedBoundaries.Contains(collider.gameObject))
            {
                isCrashed = true;
                if (this.CarMovement_SCR.gameObject != null && CarMovement_SCR._currentPoint != null)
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
            }

			// Crash stats are recorded for every boundary contact, removed ones included; the pit
			// collider counts as a pit-lane crash and anything else as a curb crash.
			if(collider.gameObject.name == "pit_collider")
			{
				InfoControl.gameStats.AddPitLaneCrashes(ActualLap);
			}
			else
			{
				InfoControl.gameStats.AddCrashedIntoCurb(ActualLap);
			}
        }

        // Opponent contact outside gEntry: the last path point that sits on a track piece is taken
        // as the destination. If this car is moving and that opponent sits on the same node, the
        // move is cancelled back to PreviousPolygon and counted as a crash.
        if (collider.gameObject.tag == "robo" && CurruntPolygon.name != "gEntry")
        {
            Transform destination = null;
            foreach (var point in Path.Points)
            {
                if(point == null)
                {
                    break;
                }
                // Path points without a GalsaBex_WP_Detector throw here and are skipped.
                try
                {
                    var trackPiece = point.GetComponent<GalsaBex_WP_Detector>().trackPieceObj;
                    if (trackPiece.tag == "wp" || trackPiece.tag == "goline" || trackPiece.tag == "pit_f" || trackPiece.tag == "pit_r")
                    {
                        destination = point.GetComponent<GalsaBex_WP_Detector>().trackPieceObj;
                    }
                }
                catch(Exception e)
                {
                    
                }
            }

            Node destinationNode = null;
            if (destination != null)
            {
                destinationNode = GalsaBex_GameController.ins.AI.findNodeWithPosition(destination.position, 0.2f);
            }
            else
            {
                Debug.Log("No destination transform found!");
            }

            

            try
            {
                if (destinationNode != null)
                {
                    MultiplayerOpponent multOpp = collider.GetComponent<MultiplayerOpponent>();

                    if (this.CarMovement_SCR.IsMoving && multOpp.IsOnDestination(destinationNode.Position))
                    {
                        Path.Last_Destination_WP = PreviousPolygon;
                        CurruntPolygon = PreviousPolygon;
                        CrashRules();
                        InfoControl.gameStats.AddCrashedIntoRobot(ActualLap);
                    }
                }
                else
                {
                    Debug.Log("Destination node not found!");
                }
            }
            catch(Exception e)
            {
                Debug.LogError(e.StackTrace);
            }
        }

        // Entering a track piece moves the old current polygon into PreviousPolygon, if it
        // differs, and makes this piece current for the detector.
        if (collider.gameObject.tag == "wp" || collider.gameObject.tag == "goline" || collider.gameObject.tag == "pit_f" || collider.gameObject.tag == "pit_r")
        {
            if (PreviousPolygon == null)
            {
                PreviousPolygon = CurruntPolygon;
            }
            else
            {
                if (!CurruntPolygon.Equals(PreviousPolygon))
                {
                    PreviousPolygon = CurruntPolygon;
                }
            }
            CurruntPolygon = collider.gameObject.transform;
            Path.Last_Destination_WP = CurruntPolygon;

            try
            {
                GameObject t1 = GameObject.Find("Track");

                // Progress is the ParentNumber difference, and jumps of more than 10 are read as
                // crossing the start line. For example, going from 39 to 0 gives -39, which counts
                // as +1, and going from 0 to 39 counts as -1.
                int count = CurruntPolygon.GetComponent<WP_Node>().ParentNumber - PreviousPolygon.GetComponent<WP_Node>().ParentNumber;
                if (count < -10)
                    count = 1;
                else if (count > 10 )
                    count = -1;

                    tokenDisplacement += count;

                // On the last track child with more than 10 pieces counted, the count is set to
                // childCount - 2; for 40 children that is 38.
                if (CurruntPolygon.GetComponent<WP_Node>().ParentNumber == t1.transform.childCount - 1 && tokenDisplacement > 10 )
                {
                    tokenDisplacement = t1.transform.childCount - 2;
                }
            }
            catch (Exception e)
            {
                Debug.Log("<color=red>CurruntPolygon Diff Error: </color>" + e);
            }

            // Reaching gEntry forces gear 1, which is why the S button refuses to speed up there.
            if (CurruntPolygon.name == "gEntry")
            {
                Gear_Multiplyer = 1;
                GalsaBex_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
            }
        }

        if (collider.gameObject.tag == "pit_r")
        {
            BlockPit_GO.SetActive(false);
        }

        // Entering the garage switches to the pit camera and UI, puts the gear back to 1 forward,
        // counts a pit stop and, after a delay, turns the car around.
        if (collider.gameObject.tag == "garage")
        {
            IsInnerView = false;
            PitStopView = true;
            CarBodyInner.SetActive(false);
            CarBodyOuter.SetActive(true);
            GalsaBex_GameController.ins.Show_Tv(false);
            GalsaBex_GameController.ins.PitStopUI.SetActive(true);
            GalsaBex_GameController.ins.GarageTyer.SetActive(true);
            Gear_Multiplyer = 1;
            Button_Mat.mainTexture = NormalGearButton_Texture;
            Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
            GalsaBex_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
            IsRearGear = false;
			InfoControl.gameStats.AddPitstops(ActualLap);
            StartCoroutine(rotateinpit());
        }

        // Sector time is divider × 250 / Speed. Sector 1 uses 6, sector 2 uses 5, and sector 0
        // uses the default. For example, sector 1 at speed 200 gives 1500 / 200 = 7.5. A speed of
        // 0 gives an infinite time.
        if (collider.name == "sectorTrigger")
        {
            

            // From DS_Level 6 the records live in GalsaBex_InitialSettingsForLevel and sector 0's
            // default divider is the Track child count; sector 0 sets a record only after lap 0.
            if (DS_Level >= 6)
            {
                
                int sectorNo = GalsaBex_InitialSettingsForLevel.self.GetSectorNumber(collider.gameObject);
                int divider = GameObject.Find("Track").transform.childCount;

                Debug.Log("Sector: " + sectorNo.ToString());

                if (sectorNo == 1)
                {
                    divider = 6;
                }
                else if (sectorNo == 2)
                {
                    divider = 5;
                }
                int totalSectorDistance = divider * 250;

                float mySpeed = Speed;

                float time = totalSectorDistance / mySpeed;

                Debug.Log("My Sector Time: " + time);

                if (sectorNo == 1 && time < GalsaBex_InitialSettingsForLevel.self.sector1Record)
                {
                    GalsaBex_InitialSettingsForLevel.self.sector1Record = time;
                }
                else if (sectorNo == 2 && time < GalsaBex_InitialSettingsForLevel.self.sector2Record)
                {
                    GalsaBex_InitialSettingsForLevel.self.sector2Record = time;
                }
                else if (sectorNo == 0 && time < GalsaBex_InitialSettingsForLevel.self.sector3Record && MyCurrentLap > 0)
                {
                    GalsaBex_InitialSettingsForLevel.self.sector3Record = time;
                }

                // Writes the time, with two decimals, on each board belonging to this sector and
                // tints its first child with the player's car color.
                foreach (GameObject t in GalsaBex_InitialSettingsForLevel.self.PlayerTimeText)
                {
                    if (GalsaBex_InitialSettingsForLevel.self.GetSectorNumber(t) == sectorNo)
                    {
                        t.GetComponent<TextMesh>().text = time.ToString("00.00");
                        t.transform.GetChild(0).GetComponent<MeshRenderer>().material.color = GetColorByID(InfoControl.Color_No);
                    }
                }

                GalsaBex_InitialSettingsForLevel.self.UpdateSectorRecords(GetColorByID(InfoControl.Color_No));
                
                MultiplayerGamePlay.self.SendSectorRecord(time, sectorNo);
                if(sectorNo == 1)
                {
                    InfoControl.gameStats.AddSector1Record(ActualLap,time);
                }
                else if (sectorNo == 2)
                {
                    InfoControl.gameStats.AddSector2Record(ActualLap,time);
                }
                else if (sectorNo == 0)
                {
                    InfoControl.gameStats.AddSector3Record(ActualLap,time);
                    InfoControl.gameStats.AddLaneRecord(ActualLap,time);
                }
            }
            else
            {
                // Below DS_Level 6, records live in GalsaBex_GameController and sector 0 uses a
                // fixed divider of 25.
                int sectorNo = GalsaBex_GameController.ins.GetSectorNumber(collider.gameObject);
                int divider = 25;

                Debug.Log("Sector: " + sectorNo.ToString());

                if (sectorNo == 1)
                {
                    divider = 6;
                }
                else if (sectorNo == 2)
                {
                    divider = 5;
                }
                int totalSectorDistance = divider * 250;

                float mySpeed = Speed;

                float time = totalSectorDistance / mySpeed;

                Debug.Log("My Sector Time: " + time);

                if (sectorNo == 1 && time < GalsaBex_GameController.ins.sector1Record)
                {
                    GalsaBex_GameController.ins.sector1Record = time;
                }
                else if (sectorNo == 2 && time < GalsaBex_GameController.ins.sector2Record)
                {
                    GalsaBex_GameController.ins.sector2Record = time;
                }
                else if (sectorNo == 0 && time < GalsaBex_GameController.ins.sector3Record)
                {
                    GalsaBex_GameController.ins.sector3Record = time;
                }

                foreach (GameObject t in GalsaBex_GameController.ins.PlayerTimeText)
                {
                    if (GalsaBex_GameController.ins.GetSectorNumber(t) == sectorNo)
                    {
                        t.GetComponent<TextMesh>().text = time.ToString("00.00");
                        t.transform.GetChild(0).GetComponent<MeshRenderer>().material.color = GetColorByID(InfoControl.Color_No);
                    }
                }

                GalsaBex_GameController.ins.UpdateSectorRecords();
                
                MultiplayerGamePlay.self.SendSectorRecord(time, sectorNo);
                if(sectorNo == 1)
                {
                    InfoControl.gameStats.AddSector1Record(ActualLap, time);
                }
                else if (sectorNo == 2)
                {
                    InfoControl.gameStats.AddSector2Record(ActualLap, time);
                }
                else if (sectorNo == 0)
                {
                    InfoControl.gameStats.AddLaneRecord(ActualLap, time);
                }
            }
        }
        //Gear Change for Pit
        if (collider.gameObject.name == "Pit_Rear" && Gear_Multiplyer > 3)
        {
            Calculate_Speed(3);

            Debug.Log("Gear Check before entering in the Pit " + Gear_Multiplyer.ToString() + " " + Speed.ToString());
        }

        if (collider.gameObject.name == "wp_pit_f" && Gear_Multiplyer > 3)
        {
            Calculate_Speed(4);
            Debug.Log("Assigning actual speed after upon exiting pit" + Gear_Multiplyer.ToString() + " " + Speed.ToString());
        }
    }

    /// <summary>
    /// Starts at last place (bots + 1) and moves up one place for each bot whose total time is
    /// longer. For example, with 3 bots and 2 of them slower, the result is 2.
    /// </summary>
    int GetMyTimetrialPosition(float myTime)
    {
        Debug.Log("Player time: " + myTime);
        int pos = AIController.self.bots.Length + 1;
        foreach (var bot in AIController.self.bots)
        {
            Debug.Log(myTime + " : " + bot.GetComponent<BotController>().totalTime);
            if (myTime < bot.GetComponent<BotController>().totalTime)
            {
                pos--;
            }
        }
        return pos;
    }

    /// <summary>
    /// Estimates the lap time as Track child count × 250 / Speed, the same rule the sectors use,
    /// applied to the whole track.
    /// </summary>
    float CalculateMyTime()
    {
        float time = 0;
        int divider = GameObject.Find("Track").transform.childCount * 250;

        float mySpeed = Speed;

        time = divider / mySpeed;

        Debug.Log("My Time: " + time);

        return time;
    }

    /// <summary>
    /// After 0.5 seconds in the garage, turns the car and detector to face 180 degrees from the
    /// current polygon's heading.
    /// </summary>
    IEnumerator rotateinpit()
    {
        yield return new WaitForSeconds(0.5f);
        Rotate_Angle = CurruntPolygon.transform.eulerAngles.y + 180;
        RotationAngle_WP = CurruntPolygon.transform.eulerAngles.y + 180;
        Path_Detector_GO.transform.eulerAngles = new Vector3(0, Rotate_Angle, 0);
        this.transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
    }

    /// <summary>
    /// Leaving the garage ends the pit view and shows the inner body; IsInnerView stays false, so
    /// the camera goes back to the CP_Inner anchor.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "garage")
        {
            IsInnerView = false;
            PitStopView = false;
            CarBodyInner.SetActive(true);
            CarBodyOuter.SetActive(false);
            GalsaBex_GameController.ins.PitStopUI.SetActive(false);
            GalsaBex_GameController.ins.GarageTyer.SetActive(false);
            
        }

        // The allowlap trigger arms the next upgradelap exit, so a lap only counts after passing
        // it first.
        if (other.gameObject.tag == "allowlap")
        {
            if (!IsLapUpgradAllowed)
            {
                IsLapUpgradAllowed = true;
            }
        }

        // Lap line exit: when armed, a lap with fewer than 15 moves (after lap 0) is refused and
        // the method returns without resending. Otherwise the lap goes up and the distance count
        // is reset. If not armed, the car crossed backwards and the lap goes down.
        if (other.gameObject.tag == "upgradelap")
        {
            GalsaBex_GameController.ins.Update_Test_UI();
            int syncLevel = InfoControl.DS_LVL + 1;
            
            if (IsLapUpgradAllowed)
            {
                if (InfoControl.gameStats.GetMovesPerLap(ActualLap) < 15 && MyCurrentLap != 0)
                {
                    IsLapUpgradAllowed = false;
                    return;
                }
                if (MyCurrentLap == 1 && InfoControl.DS_Lap == 0)
                {
                    TimeTrialCompleteAction();
                }
                MyCurrentLap++;
                tokenDisplacement = 0;
                GalsaBex_GameController.ins.LapNo_Txt.text = MyCurrentLap + "/" + (InfoControl.maxLaps - 1);
                IsLapUpgradAllowed = false;

                if(DS_Level == 5)
                {
                    GalsaBex_GameController.ins.BillBoard_Manager.Update_BillBoard_Text(MyCurrentLap);
                }
            }
            else
            {
                MyCurrentLap--;
                GalsaBex_GameController.ins.LapNo_Txt.text = MyCurrentLap + "/" + (InfoControl.maxLaps - 1);
                if (DS_Level == 5)
                {
                    GalsaBex_GameController.ins.BillBoard_Manager.Update_BillBoard_Text(MyCurrentLap);
                }
            }

            SendMoveOnDestination();

            // Lap stats are booked, the lap is reported and the race-complete check runs before
            // ActualLap moves forward to MyCurrentLap.
            if (ActualLap < MyCurrentLap)
            {
                InfoControl.gameStats.AddHighestAverageSpeedInRace(ActualLap, MaxSpeedInLap);
                InfoControl.gameStats.AddHighestGearInRace(ActualLap, MaxGearUsedInLap);
                if (!GalsaBex_GameController.ins.TimetrailPanel.activeSelf)
                {
                    MultiplayerGamePlay.self.LapComplete(Time.timeSinceLevelLoad, ActualLap);
                }
                if (MyCurrentLap == InfoControl.maxLaps)
                {
                    RaceCompleteAction(syncLevel);
                }
                ActualLap = MyCurrentLap;

                InfoControl.gameSequence.AddGameSequence("Player", Vector3.zero, Vector3.zero, Quaternion.identity, Quaternion.identity, "lap_complete", ActualLap);
                InfoControl.webAPIServives.sync(syncLevel);
                MaxSpeedInLap = 0;
                MaxGearUsedInLap = 0;
            }

            // The pit stays blocked after any lap-line exit that gets this far, until a pit_r
            // trigger opens it again.
            BlockPit_GO.SetActive(true);
        }

        if (other.gameObject.tag == "pit_f")
        {
            GalsaBex_GameController.ins.Lock_Pit(0, true);
        }
    }

    /// <summary>
    /// Closes the time trial after its first counted lap: switches DS_Lap to 1, sends the estimated
    /// time and opens the time-trial panel, which then blocks movement input.
    /// </summary>
    private void TimeTrialCompleteAction()
    {
        IsTimeTrial = false;
        InfoControl.DS_Lap = 1;
        float time = CalculateMyTime();

        MultiplayerGamePlay.self.SendTimetrialTime(time);
        GalsaBex_GameController.ins.TimetrailPanel.SetActive(true);
    }

    /// <summary>
    /// Shows the results first, then replaces the lap_position that the dialog wrote with
    /// MyPositionInRace. Level 22 also runs the controller's GPE completion.
    /// </summary>
    private void RaceCompleteAction(int syncLevel)
    {
        ShowRaceCompleteDialog();

        int DS_SUB_LVL = InfoControl.DS_SUB_LVL;
        if (InfoControl.DS_LVL == 22) DS_SUB_LVL = InfoControl.GPE_SUB_LVL;

        int lap_position = MultiplayerGamePlay.self.MyPositionInRace;
        InfoControl.gameStats.lap_position = lap_position;

        if (InfoControl.DS_LVL == 22)
        {
            GalsaBex_GameController.ins.GPE_Race_Complete();
        }
    }

    /// <summary>
    /// Sends the move again with the last non-null path point as its end, or the car's position if
    /// there is none, so others see the position at a lap boundary.
    /// </summary>
    void SendMoveOnDestination()
    {
        Vector3 lastDestination = transform.position;
        foreach (var p in Path.Points)
        {
            if (p == null) break;
            lastDestination = p.position;
        }
        MultiplayerGamePlay.self.SendMyMove(CurruntPolygon.position, this.transform.eulerAngles.y, lastDestination, Rotate_Angle, GalsaBex_StratParts.self.selectedStratPart.ToString());
    }

    /// <summary>
    /// Sets the finishing place to the number of players already arrived plus one, or 0 if this
    /// player is out of the race, then reports completion. Level 23 skips the results panel.
    /// </summary>
    private void ShowRaceCompleteDialog()
    {
        if (InfoControl.DS_LVL != 23) // non race levels
        {
            GalsaBex_GameController.ins.resultsPanel.SetActive(true);
        }

        int pos = MultiplayerGamePlay.self.reachOrder.Count + 1;
        if (MultiplayerGamePlay.self.outOfRace.ContainsKey(PhotonNetwork.LocalPlayer.ActorNumber))
            pos = 0;
        InfoControl.gameStats.lap_position = pos;
        MultiplayerGamePlay.self.SendRaceComplete();
        UpdateRaceCompleteDialog();
    }
    /// <summary>
    /// Fills the results panel from the two strings MultiplayerGamePlay returns: index 0 is the
    /// positions and index 1 is the names.
    /// </summary>
    public void UpdateRaceCompleteDialog()
    {
        string[] texts = MultiplayerGamePlay.self.ResultTexts();
        GalsaBex_GameController.ins.txtResultPositions.text = texts[0];
        GalsaBex_GameController.ins.txtResultNames.text = texts[1];
    }

    /// <summary>
    /// Turns a car color ID from 0 to 11 into a Unity color; several IDs share a color, and any
    /// other ID gives white.
    /// </summary>
    Color GetColorByID(int cID)
    {
        Color carColor = Color.white;

        switch (cID)
        {
            case 0: //Blue
                carColor = Color.blue;
                break;

            case 1://Green
                carColor = Color.green;
                break;

            case 2:// Black
                carColor = Color.black;
                break;

            case 3:// Orange
                carColor = new Color(1f, 0.5f, 0f);
                break;

            case 4://Red
                carColor = Color.red;
                break;

            case 5: //White
                carColor = Color.white;
                break;

            case 6://Red
                carColor = Color.red;
                break;

            case 7://Black
                carColor = Color.black;
                break;

            case 8:// White
                carColor = Color.white;
                break;

            case 9://Blue
                carColor = Color.blue;
                break;

            case 10: //Orange
                carColor = new Color(1f, 0.5f, 0f);
                break;

            case 11://Blue
                carColor = Color.blue;
                break;
        }

        return carColor;
    }
}
