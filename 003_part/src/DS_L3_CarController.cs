/*
 * Runs the player's car in a turn-based race. Each key or 3D button press goes to
 * Steering_Btn_Call, which changes the gear, asks DS_L3_PathDetector for a path of that many
 * spaces, updates a running average speed, spends fuel from level 3 up and can award credits.
 * Unity's per-frame callbacks then animate the car's yaw, tyres, steering wheel, move-indicator
 * lights and camera. Trigger callbacks record the last two waypoints entered, detect crashes
 * against the curb or a stopped bot, time sectors and count laps, writing results into
 * Communication.InfoControl.gameStats. Crashes go through CrashRules, which escalates penalties by
 * CrashCount and nearly freezes scaled time until Reset_Position_AfterCrash puts the car back on
 * the last waypoint and restores the time scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DS_L3_CarController : MonoBehaviour
{
    /// <summary>
    /// Static access point used by other scripts; Awake assigns it only while it is still null, so
    /// if two controllers wake, the first keeps the slot and the second is never reachable through
    /// ins.
    /// </summary>
    public static DS_L3_CarController ins;

    private void Awake()
    {
        if (ins == null)
        {
            ins = this;
        }
    }

    /// <summary>
    /// Read by BrakeLightCall: with the defaults the light blinks 5 times, 0.1 s on and 0.1 s off,
    /// about 1 s in all, measured in scaled time.
    /// </summary>
    [SerializeField] private float bl_delay = 0.1f;
    [SerializeField] private int bl_freq = 5;
    [Header("Brake Light")]
    public GameObject brakeLight;

    #region VARIABLES

    /// <summary>
    /// TopViewButton and EndGame switch between the two bodies, while LateUpdate eases CarCamera
    /// toward CP_Inner or CP_Outer, depending on IsInnerView.
    /// </summary>
    [Header("Car Bodies")]
    public GameObject CarBodyInner;
    public GameObject CarBodyOuter;
    public GameObject CarCamera;
    public GameObject CrashCamera;
    public GameObject CP_Inner;
    public GameObject CP_Outer;
    /// <summary>
    /// When false, LateUpdate follows CP_Inner and TopViewButton shows CarBodyInner; when true, the
    /// camera follows CP_Outer, the outer body shows and right-mouse or two-finger dragging pans
    /// the camera.
    /// </summary>
    public bool IsInnerView;
    /// <summary>
    /// While true, LateUpdate spins the first child of CarBodyOuter by an amount that grows with
    /// Time.time, so the spin speeds up the longer the game runs.
    /// </summary>
    public bool StartRolling;
    public bool IsMirrorLook;
    public Vector3 CrashCamDistance;

    [SerializeField] private GameObject TyerSmoke;
    [SerializeField] private Material lanePiece_material;

    /// <summary>
    /// Fetched from this GameObject in Start; its IsMoving flag makes Steering_Btn_Call ignore
    /// every press while a move is still playing out.
    /// </summary>
    private DS_L3_CarPathFollow CarMovement_SCR;
    public GameObject Path_Detector_GO;
    public DS_L3_PathDetector Path;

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

    /// <summary>
    /// Both start at 1, so the average in Calculate_Speed begins at 1/1 × 100 = 100 instead of
    /// dividing by zero.
    /// </summary>
    public float No_Of_Spaces_Moved = 1;
    public float Moves_Count = 1;
    /// <summary>
    /// Fuel from level 3 up: each F, L1, L2, R1 or R2 press takes one unit while it is above zero,
    /// and once it reaches zero the next accepted press ends the race.
    /// </summary>
    public float Allowed_Move_Count = 55;

    /// <summary>
    /// Lap number used as the key for every stat; it only moves up, in OnTriggerExit, when
    /// MyCurrentLap gets past it.
    /// </summary>
    public int ActualLap = 1;
    public bool IsValidMove;

    /// <summary>
    /// Only the mainTexture of these two materials changes with the gear, to the rear texture in
    /// reverse and the normal one otherwise; Steering_Btn_Normal_Mat and the pressed cases swap
    /// which one each button uses.
    /// </summary>
    [Header("Switching Materials For Buttons")]
    public Material Button_Mat;
    public Material Button_Mat_Pressed;
    public Texture RearGearButton_Texture;
    public Texture NormalGearButton_Texture;
    public bool IsRearGear;

    /// <summary>
    /// Gear_Multiplyer is the current gear and also the number of spaces passed to Assign_Path and
    /// Calculate_Speed; 0 is shown as reverse. UpdateGear copies it into CG, and Check_Gear_Limit
    /// derives PG and NG from CG as the lowest and highest gear the brake and speed cases may
    /// reach.
    /// </summary>
    [Header("Car Controlls")]
    public int Gear_Multiplyer;
    public int CG, NG, PG;

    /// <summary>
    /// IsTurnAllowed and IsLaneShiftAllowed gate the A/D and Q/E keys in Update and are set only
    /// through Deativate_Steering_Btn, alongside the matching buttons.
    /// </summary>
    public bool IsSpeeder, IsBreaker, IsTurnAllowed, IsLaneShiftAllowed;
    /// <summary>
    /// Target yaw of the car: Update slerps toward it while IsRotating, and
    /// Reset_Position_AfterCrash snaps both the car and the path detector to it.
    /// </summary>
    public float Rotate_Angle;
    bool IsRotating;

    /// <summary>
    /// LateUpdate spins child 1 of each tyre while the car moves; Rotate_Tires steers the tyres
    /// themselves, and Steering_GO keeps a 22° x tilt in every pose set here.
    /// </summary>
    public GameObject Tyer_L, Tyer_R, Steering_GO;
    float Tyer_angle;
    bool isTyerMove;

    bool IsTyerTurning, IsLeftTyer;

    [Header("Camera Controls")]
    public float smoothTime = 0.1f;
    Vector3 velocity = Vector3.zero;

    public float distance = 0.2f;
    /// <summary>
    /// Drag state for the camera: a null first slot means no drag is in progress. The first frame
    /// of a drag stores the pointer position, and later frames move the camera by the difference.
    /// </summary>
    Vector2?[] oldTouchPositions = {
        null,
        null
    };

    float yVelocity = 0.0F;
    float oldTouchDistance;
    Vector2 oldTouchVector;

    /// <summary>
    /// Start sets the default text; the run-dry branch of Steering_Btn_Call replaces it before
    /// EndGame shows it through wait_endgame.
    /// </summary>
    public string EndGame_Message;
    public bool IsGameEnd;

    /// <summary>
    /// IsCrashed makes Steering_Btn_Call return and CrashRules skip repeat calls until
    /// Reset_Position_AfterCrash clears it.
    /// </summary>
    public bool IsCrashed;
    public bool IsCrashPanelActive;
    /// <summary>
    /// Set by CrashRules and cleared by any move press; while set, the speed case can only raise
    /// the gear from 0 to 1.
    /// </summary>
    public bool CheckSpeederAfterCrash;
    /// <summary>
    /// Goes up by one per handled crash, from 0 to a cap of 3. It picks the crash message and
    /// decides when lane-shift buttons are hidden or shown again; EndGame sets it back to 0.
    /// </summary>
    public int CrashCount;

    /// <summary>
    /// The last two waypoint transforms entered, kept by OnTriggerEnter. CurruntPolygon anchors the
    /// path detector in Reset_Path_Detector, and PreviousPolygon is where a bot collision rolls the
    /// car back to.
    /// </summary>
    public Transform CurruntPolygon, PreviousPolygon;

    /// <summary>
    /// Yaw given to the path detector after a turn, and also the camera yaw while dragging in outer
    /// view; unlike Rotate_Angle it is never rounded.
    /// </summary>
    public float RotationAngle_WP;
    float z;
    public string Next_Path_Name;

    #endregion

    /// <summary>
    /// Seven lights for a countdown: Move_Indicator_Activate lights 0–5 and hides 6, then Update
    /// turns one off every 0.4 s.
    /// </summary>
    [Header("Move Indicators light")]
    public GameObject MI_Btn_0;
    public GameObject MI_Btn_1;
    public GameObject MI_Btn_2;
    public GameObject MI_Btn_3;
    public GameObject MI_Btn_4;
    public GameObject MI_Btn_5;
    public GameObject MI_Btn_6;
    /// <summary>
    /// Seconds since the last countdown step; Update resets it to 0 at each step.
    /// </summary>
    float MI_T;
    public int Currunt_MI;
    bool IsMIOn;
    public AudioClip MI_Warning_SFX;

    [Header("Speed Calculation")]
    public float Speed;

    [Header("Audio Sources")]
    public AudioSource Crash_SFX;

    [Header("Win Checks")]
    public int MyCurrentLap;
    /// <summary>
    /// Set on leaving an "allowlap" trigger and used up on leaving "upgradelap", so a lap counts
    /// only after passing the allow trigger first.
    /// </summary>
    public bool IsLapUpgradAllowed;

    [Header("Successfull Moves")]
    public int SuccessMoveCount;

    public int MyCarNodePosition;

    /// <summary>
    /// Moves made since the start; the speed and brake buttons do nothing while it is 0, and
    /// CrashRules sets it back to 0 when the crash happens on the first move.
    /// </summary>
    public int MoveCounter;

    #region MAIN_FUNCTIONS
    /// <summary>
    /// Copied from Communication.InfoControl.DS_LVL in Start; fuel use and the run-dry ending need
    /// it to be 3 or more.
    /// </summary>
    public int DS_Level;

    /// <summary>
    /// Highest speed and gear in the current lap, written to stats and reset to 0 when ActualLap
    /// advances in OnTriggerExit.
    /// </summary>
    public int MaxSpeedInLap = 0;
    public int MaxGearUsedInLap = 0;
    void Start()
    {
        // Time.timeScale is global and survives scene loads, and crashes and wins set it close to
        // zero, so it is restored here.
        Time.timeScale = 1;
        DS_Level = Communication.InfoControl.DS_LVL;
        CarMovement_SCR = this.GetComponent<DS_L3_CarPathFollow>();
        Path = Path_Detector_GO.GetComponent<DS_L3_PathDetector>();

        Moves_Count = 1;
        No_Of_Spaces_Moved = 1;
        EndGame_Message = "Wrong Move Try Again";
        // Set true only so that the TopViewButton call below flips it to false: the race starts
        // with the inner body, the CP_Inner camera and the TV hidden. That call also records one
        // top view for lap 1.
        IsInnerView = true;
        CrashCamera.SetActive(false);
        CarCamera.SetActive(true);
        StartRolling = false;
        TopViewButton();
        // Copies the inspector's starting gear into CG, which sets the window Check_Gear_Limit
        // allows until UpdateGear runs again.
        UpdateGear();
        Crash_SFX.Stop();
        CarMovement_SCR.CheckCarMovement = false;

        Button_Mat.mainTexture = NormalGearButton_Texture;
        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
        MyCurrentLap = 0;
        IsLapUpgradAllowed = false;

        MoveCounter = 0;

        // show fuel
        if (DS_Level >= 3)
        {
            // Shows the starting fuel right away on fuel levels, before any move has used some.
            DS_L3_GameController.ins.FuelText(Allowed_Move_Count.ToString());
        }

        // Starts the bot loop after 2 s; from then on MoveBot hands turns to the bots about every
        // 1.5 s.
        Invoke("StartBotMove", 2f);
        isTyerMove = false;

        // Replaces the serialized material with the shared one from Communication.InfoControl, so
        // RotateTrackEffect and the scroll-speed writes that follow must come after this line.
        lanePiece_material = Communication.InfoControl.lanePiece_material;

        RotateTrackEffect(this.transform.localEulerAngles.y);
        TyerSmoke.SetActive(false);
        // Track scrolling stays off until Move_Car runs a valid move.
        lanePiece_material.SetFloat("_ScrollSpeed", 0);
        brakeLight.SetActive(false);
    }

    /// <summary>
    /// Alternates the brake light on and off bl_freq times. WaitForSeconds uses scaled time, so
    /// under a crash's 0.001 time scale the blinking nearly stops.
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
    /// Turns the car's yaw into the lane shader's scroll angle as 90 − yaw: yaw 90 gives 0, yaw 0
    /// gives 90 and yaw 150 gives −60.
    /// </summary>
    void RotateTrackEffect(float rotAngle)
    {
        float trackRot = -(rotAngle - 90f);
        lanePiece_material.SetFloat("_ScrollAngle", trackRot);
    }

    /// <summary>
    /// Each call starts a new MoveBot coroutine that calls back here when it finishes, so the loop
    /// repeats without the stack growing, for as long as this component can run coroutines.
    /// </summary>
    public void StartBotMove()
    {
        float waitTimmer = 1.5f;
        StartCoroutine(MoveBot(waitTimmer));
    }

    /// <summary>
    /// The wait is in scaled time, so at the crash time scale of 0.001 the 1.5 s gap stretches to
    /// about 1500 s and bots effectively stop getting turns.
    /// </summary>
    IEnumerator MoveBot(float timmer)
    {
        Debug.Log("Bot Next Move: " + timmer);
        yield return new WaitForSeconds(timmer);
        DS_L3_GameController.ins.AI.AssignTurnToBots();
        StartBotMove();
    }

    /// <summary>
    /// Average spaces per move × 100. From the start values 1/1, a gear-3 move gives 4/2 → 200. An
    /// idle countdown step from Update then adds 0 spaces and one move, 4/3 → 133. The lap maximum
    /// is stored cut down to an int.
    /// </summary>
    void Calculate_Speed(int CurruntSpaces)
    {
        No_Of_Spaces_Moved += CurruntSpaces;
        Moves_Count++;
        Speed = (No_Of_Spaces_Moved / Moves_Count) * 100;
        DS_L3_GameController.ins.HUD_Speedometer_text.text = Speed.ToString("F0");
        if (MaxSpeedInLap < Speed)
        {
            MaxSpeedInLap = (int)Speed;
        }
    }

    /// <summary>
    /// Restarts the countdown from the first light on every level 1 and up, and stops any warning
    /// sound still playing from the previous countdown.
    /// </summary>
    private void Move_Indicator_Activate()
    {
        if (Communication.InfoControl.DS_LVL >= 1)
        {
            Currunt_MI = 0;
            IsMIOn = true;
            DS_L3_GameController.ins.StopSound();
            MI_Btn_0.SetActive(true); MI_Btn_1.SetActive(true); MI_Btn_2.SetActive(true); MI_Btn_3.SetActive(true); MI_Btn_4.SetActive(true); MI_Btn_5.SetActive(true); MI_Btn_6.SetActive(false);
        }
    }

    /// <summary>
    /// Puts the gear back to 1 and calls UpdateGear, so CG and the Check_Gear_Limit window become
    /// 1, with 0 to 2 allowed. Both the car and the path detector go to Last_Destination_WP facing
    /// Rotate_Angle, the path is cleared and the time scale returns to 1.
    /// </summary>
    public void Reset_Position_AfterCrash()
    {
        Gear_Multiplyer = 1;
        UpdateGear();
        Path_Detector_GO.transform.position = Path.Last_Destination_WP.position;
        this.transform.transform.position = Path.Last_Destination_WP.position;
        Path_Detector_GO.transform.rotation = Quaternion.Euler(0f, Rotate_Angle, 0f);
        this.transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
        IsSpeeder = false; IsBreaker = false;
        IsCrashed = false;
        CarMovement_SCR.CheckCarMovement = true;
        Path.Path_Nulled();
        // Reverse is dropped by resetting the gear, so the button textures must go back to normal
        // as well.
        if (IsRearGear)
        {
            Button_Mat.mainTexture = NormalGearButton_Texture;
            Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
            IsRearGear = false;
        }
        Time.timeScale = 1;
        RotateTrackEffect(Rotate_Angle);
        isTyerMove = true;
    }

    /// <summary>
    /// CG changes only here, so the gear window stays fixed between calls. MaxGearUsedInLap is
    /// updated only here as well, so gear changes made with the S and B buttons do not raise it.
    /// </summary>
    public void UpdateGear()
    {
        CG = Gear_Multiplyer;
        if (MaxGearUsedInLap < Gear_Multiplyer)
        {
            MaxGearUsedInLap = Gear_Multiplyer;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (IsRotating)
        {
            // Runs only during the 0.5 s window set by Rotate_Wait; at a rate of 6 per second it
            // does not always reach Rotate_Angle before the window closes.
            this.transform.rotation = Quaternion.Slerp(this.transform.rotation, Quaternion.Euler(0, Rotate_Angle, 0), Time.deltaTime * 6f);
        }

        if (IsTyerTurning)
        {
            Rotate_Tires(IsLeftTyer);
        }

        // After EndGame the outer body keeps driving forward at one unit per second along its own
        // forward axis.
        if (IsGameEnd)
        {
            CarBodyOuter.transform.Translate(Vector3.forward * Time.deltaTime);
        }

        // Steps every 0.4 s: lights 0–5 go out in turn, and the warning loop starts when light 3
        // goes out. Step 6 lights light 6, stops the sound and counts an idle move with
        // Calculate_Speed(0). Steps 7–8 pause, and step 9 relights 0–5 and starts over, about 4 s
        // per cycle, so waiting lowers the average speed.
        if (IsMIOn)
        {
            MI_T += Time.deltaTime;
            if (MI_T > 0.4f)
            {
                if (Currunt_MI < 10)
                {
                    switch (Currunt_MI)
                    {
                        case 0:
                            MI_Btn_0.SetActive(false);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        case 1:
                            MI_Btn_1.SetActive(false);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        case 2:
                            MI_Btn_2.SetActive(false);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        case 3:
                            MI_Btn_3.SetActive(false);
                            DS_L3_GameController.ins.PlaySound(MI_Warning_SFX, true);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        case 4:
                            MI_Btn_4.SetActive(false);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        case 5:
                            MI_Btn_5.SetActive(false);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        case 6:
                            MI_Btn_6.SetActive(true);
                            DS_L3_GameController.ins.StopSound();
                            Calculate_Speed(0);
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        case 7:
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        case 8:
                            MI_T = 0;
                            Currunt_MI++;
                            break;
                        case 9:
                            MI_T = 0;
                            Currunt_MI = 0;
                            IsMIOn = true;
                            DS_L3_GameController.ins.StopSound();
                            MI_Btn_0.SetActive(true); MI_Btn_1.SetActive(true); MI_Btn_2.SetActive(true); MI_Btn_3.SetActive(true); MI_Btn_4.SetActive(true); MI_Btn_5.SetActive(true); MI_Btn_6.SetActive(false);
                            break;
                    }
                }
            }
        }

        // Keyboard equivalents fire on key release: W forward, A/D turn, Q/E lane shift, R speed,
        // F brake, Space top view. Turns and lane shifts are ignored while their buttons are
        // hidden.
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

        #region MIRRORLooks

        // Pressing a mirror key looks aside and releasing either key resets the view, even if the
        // other key is still held.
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

        #endregion

        // Arrow keys work only while the crash panel is open and pass the game controller a
        // one-letter direction.
        if (IsCrashPanelActive)
        {
            if (Input.GetKeyUp(KeyCode.LeftArrow))
            {
                DS_L3_GameController.ins.Rotate_After_Crash("l");
            }
            if (Input.GetKeyUp(KeyCode.RightArrow))
            {
                DS_L3_GameController.ins.Rotate_After_Crash("r");
            }
            if (Input.GetKeyUp(KeyCode.UpArrow))
            {
                DS_L3_GameController.ins.Rotate_After_Crash("f");
            }
        }
    }

    private void LateUpdate()
    {
        // Spins the wheel children by a fixed 10° each frame, in opposite signs because the two
        // tyres face opposite ways locally.
        if (isTyerMove)
        {
            Tyer_L.transform.GetChild(1).transform.Rotate(10f, 0f, 0f);
            Tyer_R.transform.GetChild(1).transform.Rotate(-10f, 0f, 0f);
        }

        if (StartRolling)
        {
            CarBodyOuter.transform.GetChild(0).transform.Rotate(Vector3.down * Time.time * 0.05f);
        }
        // Outer follow camera: touches are ignored here and only cleared when none remain;
        // rotation is held back while the car is turning.
        if (!IsInnerView)
        {
            if (Input.touchCount == 0)
            {
                oldTouchPositions[0] = null;
                oldTouchPositions[1] = null;
            }
            CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Inner.transform.position, ref velocity, smoothTime);
            if (!IsRotating)
            {
                CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Inner.transform.rotation, Time.deltaTime * 10f);
            }
        }
        else
        {
            // Used as the mouse button index, so 1 means the right mouse button.
            const int TOUCH_POSITIONS_LENGTH = 1;
            // With no pan input, drag state is cleared and the camera eases back to CP_Outer; the
            // return skips the pan code below.
            if (Input.touchCount < 2 && !Input.GetMouseButton(TOUCH_POSITIONS_LENGTH))
            {
                oldTouchPositions[0] = null;
                oldTouchPositions[1] = null;

                CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Outer.transform.position, ref velocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Outer.transform.rotation, Time.deltaTime * 10f);
                return;
            }
            else
            {
                if (Input.touchCount > 1)
                {
                    // The first frame of a two-finger pan only stores the first finger's position.
                    // Later frames move the camera against the finger, in its local axes, by the
                    // pixel delta × orthographicSize / pixelHeight × 10: 100 px on a 1000 px
                    // screen with size 5 moves it 5 units.
                    if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                    {
                        oldTouchPositions[0] = Input.GetTouch(0).position;

                        oldTouchPositions[1] = null;
                    }
                    else
                    {
                        Vector2 touchPosition = Input.GetTouch(0).position;
                        CarCamera.transform.position += CarCamera.transform.TransformDirection(
                            (Vector3)((oldTouchPositions[0] - touchPosition) * Camera.main.orthographicSize / Camera.main.pixelHeight * 10f));
                        oldTouchPositions[0] = touchPosition;
                    }
                    // While panning, the pitch eases toward 60° and the yaw is taken from
                    // RotationAngle_WP, so the view stays lined up with the path detector.
                    float finalAngle = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60, ref yVelocity, smoothTime);
                    CarCamera.transform.rotation = Quaternion.Euler(finalAngle, RotationAngle_WP, 0);
                }

                // Same pan as the touch branch but driven by right-mouse dragging; if two fingers
                // are down as well, both pans run in the same frame.
                if (Input.GetMouseButton(TOUCH_POSITIONS_LENGTH))
                {
                    {
                        if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                        {
                            oldTouchPositions[0] = (Vector2)Input.mousePosition;

                            oldTouchPositions[1] = null;
                        }
                        else
                        {
                            var touchPosition = (Vector2)Input.mousePosition;
                            CarCamera.transform.position += CarCamera.transform.TransformDirection(
                                (Vector3)((oldTouchPositions[0] - touchPosition) * Camera.main.orthographicSize / Camera.main.pixelHeight * 10f));
                            oldTouchPositions[0] = touchPosition;
                        }

                        float finalAngle = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60, ref yVelocity, smoothTime);
                        CarCamera.transform.rotation = Quaternion.Euler(finalAngle, RotationAngle_WP, 0);
                    }
                }
            }
        }


    }

    /// <summary>
    /// Toggles IsInnerView: false shows CarBodyInner and hides the TV, true shows CarBodyOuter and
    /// the TV. It records a top view on every call, and the "TV" case records another, so one press
    /// adds two.
    /// </summary>
    public void TopViewButton()
    {
        if (IsInnerView)
        {
            IsInnerView = false;
        }
        else
        {
            IsInnerView = true;
        }

        if (IsInnerView == false)
        {
            CarBodyOuter.SetActive(false);
            CarBodyInner.SetActive(true);
            DS_L3_GameController.ins.Show_Tv(false);
        }
        else
        {
            CarBodyInner.SetActive(false);
            CarBodyOuter.SetActive(true);
            DS_L3_GameController.ins.Show_Tv(true);
        }
        TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;

        Communication.InfoControl.gameStats.AddTopViews(ActualLap);
    }

    #endregion


    #region STEER_FUNCTIONS

    /// <summary>
    /// Forces the steering target to −30° for left and +30° for right, then slerps at 3 per second.
    /// Reset_Tyer_Rotation snaps everything back after 0.5 s, by which time the parts reach about
    /// 78% of the target (1 − e^−1.5). The steering wheel turns opposite to the tyres.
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
        Steering_GO.transform.localRotation = Quaternion.Slerp(Steering_GO.transform.localRotation, Quaternion.Euler(22, 0f, -Tyer_angle), Time.deltaTime * 3);
        Tyer_L.transform.localRotation = Quaternion.Slerp(Tyer_L.transform.localRotation, Quaternion.Euler(0f, Tyer_angle, 0f), Time.deltaTime * 3);
        Tyer_R.transform.localRotation = Quaternion.Slerp(Tyer_R.transform.localRotation, Quaternion.Euler(0f, Tyer_angle, 0f), Time.deltaTime * 3);
    }

    /// <summary>
    /// Snaps the tyres and wheel straight and stops Update from turning them. If the top-view panel
    /// is open, it shows its children 1 and 6 again.
    /// </summary>
    void Reset_Tyer_Rotation()
    {
        IsTyerTurning = false;
        Tyer_angle = 0;
        Steering_GO.transform.localEulerAngles = new Vector3(22, 0, 0);
        Tyer_L.transform.localEulerAngles = Vector3.zero;
        Tyer_R.transform.localEulerAngles = Vector3.zero;
        if (DS_L3_GameController.ins.TopView_Pannel.activeSelf)
        {
            DS_L3_GameController.ins.TopView_Pannel.transform.GetChild(1).gameObject.SetActive(true);
            DS_L3_GameController.ins.TopView_Pannel.transform.GetChild(6).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Snaps an angle to a multiple of Round_Multiplyer in half-open bands. With 60, an input of
    /// 125 falls in 120–180 and, being below 150, becomes 120. Bands use strict bounds, so exact
    /// multiples and values outside −60 to 420 match none and keep whatever Rotate_Angle already
    /// held, which Rotate_Car sets to the input.
    /// </summary>
    private void RoundingRotation(float CarRotation, float Round_Multiplyer)
    {
        float A_Zero = 0;

        float Min = -30; // for min limit
        float Min_60 = -60; // to Restrict the rotation
        // Angles just below zero: from −30 up to 0 they snap to 0, and down to −60 they snap to
        // 300 (60 × 5). For example, turning left from 0.4° gives −59.6 → 300.
        if (CarRotation > Min_60 && CarRotation < A_Zero)
        {
            if (CarRotation > Min)
            {
                Rotate_Angle = A_Zero;
            }
            else
            {
                Rotate_Angle = 300;
            }
            Debug.Log("Rounding Rotation 0 : " + Min_60 + " " + Min + " " + A_Zero + " Rotate_Angle : " + Rotate_Angle);
        }


        // Each band's halfway point is the previous halfway point plus Round_Multiplyer: 30, 90,
        // 150, and so on for 60.
        float A_One = Round_Multiplyer;
        float A_One_Half = A_One / 2;

        if (CarRotation > A_Zero && CarRotation < A_One)
        {
            if (CarRotation > A_One_Half)
            {
                Rotate_Angle = A_One;
            }
            else
            {
                Rotate_Angle = A_Zero;
            }
            Debug.Log("Rounding Rotation 1 : " + A_Zero + " " + A_One_Half + " " + A_One + " Rotate_Angle : " + Rotate_Angle);
        }


        float A_Two = A_One + Round_Multiplyer;
        float A_Two_Half = A_One_Half + Round_Multiplyer;

        float Min_2 = A_One;
        if (CarRotation > Min_2 && CarRotation < A_Two)
        {
            if (CarRotation > A_Two_Half)
            {
                Rotate_Angle = A_Two;
            }
            else
            {
                Rotate_Angle = Min_2;
            }
            Debug.Log("Rounding Rotation 2 : " + Min_2 + " " + A_Two_Half + " " + A_Two + " Rotate_Angle : " + Rotate_Angle);
        }


        float A_Three = A_Two + Round_Multiplyer;
        float A_Three_Half = A_Two_Half + Round_Multiplyer;
        float Min_3 = A_Two;
        if (CarRotation > Min_3 && CarRotation < A_Three)
        {
            if (CarRotation > A_Three_Half)
            {
                Rotate_Angle = A_Three;
            }
            else
            {
                Rotate_Angle = Min_3;
            }
            Debug.Log("Rounding Rotation 3 : " + Min_3 + " " + A_Three_Half + " " + A_Three + " Rotate_Angle : " + Rotate_Angle);
        }


        float A_Four = A_Three + Round_Multiplyer;
        float A_Four_Half = A_Three_Half + Round_Multiplyer;
        float Min_4 = A_Three;
        if (CarRotation > Min_4 && CarRotation < A_Four)
        {
            if (CarRotation > A_Four_Half)
            {
                Rotate_Angle = A_Four;
            }
            else
            {
                Rotate_Angle = Min_4;
            }
            Debug.Log("Rounding Rotation 4 : " + A_One + " " + A_Two_Half + " " + A_Two + " Rotate_Angle : " + Rotate_Angle);
        }

        float A_Five = A_Four + Round_Multiplyer;
        float A_Five_Half = A_Four_Half + Round_Multiplyer;
        float Min_5 = A_Four;
        if (CarRotation > Min_5 && CarRotation < A_Five)
        {
            if (CarRotation > A_Five_Half)
            {
                Rotate_Angle = A_Five;
            }
            else
            {
                Rotate_Angle = Min_5;
            }
            Debug.Log("Rounding Rotation 5 : " + Min_5 + " " + A_Five_Half + " " + A_Five + " Rotate_Angle : " + Rotate_Angle);
        }

        float A_Six = A_Five + Round_Multiplyer;
        float A_Six_Half = A_Five_Half + Round_Multiplyer;
        float Min_6 = A_Five;
        if (CarRotation > Min_6 && CarRotation < A_Six)
        {
            if (CarRotation > A_Six_Half)
            {
                Rotate_Angle = A_Six;
            }
            else
            {
                Rotate_Angle = Min_6;
            }
            Debug.Log("Rounding Rotation 6 : " + Min_6 + " " + A_Six_Half + " " + A_Six + " Rotate_Angle : " + Rotate_Angle);
        }

        float A_Seven = A_Six + Round_Multiplyer;
        float A_Seven_Half = A_Six_Half + Round_Multiplyer;
        float Min_7 = A_Six;
        // Top band, 360–420: above 390 it wraps to Round_Multiplyer, otherwise it gives 360. For
        // example, turning right from 359.6° gives 419.6 → 60.
        if (CarRotation > Min_7 && CarRotation < A_Seven)
        {
            if (CarRotation > A_Seven_Half)
            {
                Rotate_Angle = Round_Multiplyer;
            }
            else
            {
                Rotate_Angle = Min_7;
            }
            Debug.Log("Rounding Rotation 7 : " + Min_7 + " " + A_Seven_Half + " " + A_Seven + " Rotate_Angle : " + Rotate_Angle);
        }
    }

    /// <summary>
    /// Turns the car's yaw by 60° and rounds it to the nearest 60° heading, but moves the path
    /// detector's yaw by the same 60° without rounding. Both are read from the current transforms,
    /// so a press during an unfinished turn starts from a part-turned yaw.
    /// </summary>
    private void Rotate_Car(bool IsLeft)
    {
        if (IsLeft)
        {
            Rotate_Angle = this.transform.rotation.eulerAngles.y - 60;
            RotationAngle_WP = Path_Detector_GO.transform.rotation.eulerAngles.y - 60;
        }
        else
        {
            Rotate_Angle = this.transform.rotation.eulerAngles.y + 60;
            RotationAngle_WP = Path_Detector_GO.transform.rotation.eulerAngles.y + 60;
        }

        RoundingRotation(Rotate_Angle, 60);

        Debug.Log("Changing rotation angle : " + Rotate_Angle);

        RotateTrackEffect(Rotate_Angle);
        // Rotate_Wait keeps IsRotating true for 0.5 s of scaled time; during that window Update
        // turns the car and Reset_Path_Detector does nothing.
        StartCoroutine(Rotate_Wait(IsLeft));
    }

    IEnumerator Rotate_Wait(bool IsLeft)
    {
        IsRotating = true;
        yield return new WaitForSeconds(0.5f);
        Reset_Tyer_Rotation();
        IsRotating = false;
    }
    #endregion


    #region GEAR_FUNCTIONS
    /// <summary>
    /// Sets PG to CG − 1 and NG to CG + 1, kept within 0–6. CG 2 gives PG 1 and NG 3, so the gear
    /// can move only one step either side of CG. A CG outside 0–6 leaves both unchanged.
    /// </summary>
    private void Check_Gear_Limit()
    {
        switch (CG)
        {
            case 0:
                PG = 0; NG = 1;
                break;
            case 1:
                PG = 0; NG = 2;
                break;
            case 2:
                PG = 1; NG = 3;
                break;
            case 3:
                PG = 2; NG = 4;
                break;
            case 4:
                PG = 3; NG = 5;
                break;
            case 5:
                PG = 4; NG = 6;
                break;
            case 6:
                PG = 5; NG = 6;
                break;
        }
    }

    /// <summary>
    /// Group 0 is the two turn buttons and group 1 the two lane-shift buttons; each hides or shows
    /// the 3D buttons' parents, the game controller's matching UI buttons and the keyboard flag.
    /// Any other number does nothing.
    /// </summary>
    public void Deativate_Steering_Btn(int Button_No, bool show)
    {
        if (Button_No == 0)
        {
            Turn_Left_Btn_L2.transform.parent.gameObject.SetActive(show);
            Turn_Right_Btn_R2.transform.parent.gameObject.SetActive(show);
            DS_L3_GameController.ins.L2_Button.gameObject.SetActive(show);
            DS_L3_GameController.ins.R2_Button.gameObject.SetActive(show);
            IsTurnAllowed = show;
        }
        if (Button_No == 1)
        {
            Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive(show);
            Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive(show);
            DS_L3_GameController.ins.L1_Button.gameObject.SetActive(show);
            DS_L3_GameController.ins.R1_Button.gameObject.SetActive(show);
            IsLaneShiftAllowed = show;
        }
    }

    public void Steering_Btn_Call(string ButtonName)
    {

        // Presses are dropped while a move is animating. All button materials reset first, so only
        // the newly pressed one shows as pressed, even when a crash makes the method return.
        if (CarMovement_SCR.IsMoving == false)
        {
            Steering_Btn_Normal_Mat();
            if (IsCrashed) return;

            // On fuel levels an empty tank turns any press, mirror keys included, into the run-dry
            // ending. The IsGameEnd check stops a second press from repeating the ending and its
            // stats.
            if (DS_Level >= 3 && Allowed_Move_Count <= 0)
            {
                if (IsGameEnd) return;
                EndGame_Message = "Out of Race \n You Run Dry";
                EndGame();
                Communication.InfoControl.gameStats.AddRunDry(ActualLap);
                DS_L3_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                Communication.InfoControl.gameStats.lap_position = 2;
                return;
            }
            switch (ButtonName)
            {
                #region MIRRORLooks
                case "LeftMirror":
                    CP_Inner.transform.localRotation = Quaternion.Euler(18, -30, 0);
                    IsMirrorLook = true;
                    Communication.InfoControl.gameStats.AddMirrorsTouched(ActualLap);
                    break;
                case "RightMirror":
                    CP_Inner.transform.localRotation = Quaternion.Euler(18, 30, 0);
                    IsMirrorLook = true;
                    Communication.InfoControl.gameStats.AddMirrorsTouched(ActualLap);
                    break;
                case "ResetMirror":
                    CP_Inner.transform.localRotation = Quaternion.Euler(18, 0, 0);
                    IsMirrorLook = false;
                    break;
                #endregion
                // The button lights before the MoveCounter check, so it still looks pressed on the
                // first move even though nothing happens.
                case "S":
                    Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    if (MoveCounter == 0)
                    {
                        return;
                    }
                    Communication.InfoControl.gameStats.AddSpeedUp(ActualLap);
                    IsSpeeder = true; IsBreaker = false;
                    Check_Gear_Limit();
                    // Turns are offered only when the gear equals CG, and lane shifts only while
                    // CrashCount is 2 or less. With CG 2, pressing S raises the gear to 3 and
                    // hides the turn buttons; pressing B brings it back to 2 and shows them again.
                    if (Gear_Multiplyer == CG)
                    {
                        if (!IsRearGear)
                        {
                            Deativate_Steering_Btn(0, true);
                        }
                        if (CrashCount <= 2)
                        {
                            Deativate_Steering_Btn(1, true);
                        }                        
                    }
                    // After a crash, the speed case can only raise the gear from 0 to 1, and 5 is
                    // the top gear no matter what NG allows. The button textures go back to normal
                    // because any increase leaves reverse.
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

                        // Max Gear is 5
                        if (Gear_Multiplyer > 5)
                        {
                            Gear_Multiplyer = 5;
                        }


                        Button_Mat.mainTexture = NormalGearButton_Texture;
                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                        DS_L3_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                        IsRearGear = false;

                        Deativate_Steering_Btn(0, false);
                        // Here a single crash is enough to hide lane shifts while the gear is away
                        // from CG; the brake case below waits until the second crash.
                        if(CrashCount >= 1)
                        {
                            Deativate_Steering_Btn(1, false);
                        }                        
                        if (Gear_Multiplyer == CG)
                        {
                            if (!IsRearGear)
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
                case "B":
                    if (MoveCounter == 0)
                    {
                        return;
                    }
                    Communication.InfoControl.gameStats.AddBrakeDown(ActualLap);
                    IsBreaker = true; IsSpeeder = false;
                    Brake_Btn_B.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    Check_Gear_Limit();
                    if (Gear_Multiplyer == CG)
                    {
                        if (!IsRearGear)
                        {
                            Deativate_Steering_Btn(0, true);
                        }
                        if (CrashCount <= 2)
                        {
                            Deativate_Steering_Btn(1, true);
                        }                        
                    }
                    // Lowering the gear to 0 switches to reverse: both button materials get the
                    // rear texture and the HUD shows "R". The brake light flashes on every
                    // accepted press, even when the gear cannot go lower.
                    if (Gear_Multiplyer > PG)
                    {
                        Gear_Multiplyer--;

                        if (Gear_Multiplyer == 0)
                        {
                            Button_Mat.mainTexture = RearGearButton_Texture;
                            Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                            DS_L3_GameController.ins.Gear_txt("R");
                            IsRearGear = true;
                        }
                        else
                        {
                            Button_Mat.mainTexture = NormalGearButton_Texture;
                            Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                            DS_L3_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                            IsRearGear = false;
                        }

                        Deativate_Steering_Btn(0, false);
                        if (CrashCount >= 2)
                        {
                            Deativate_Steering_Btn(1, false);
                        }

                        if (Gear_Multiplyer == CG)
                        {
                            if (!IsRearGear)
                            {
                                Deativate_Steering_Btn(0, true);
                            }
                            if (CrashCount <= 2)
                            {
                                Deativate_Steering_Btn(1, true);
                            }
                        }
                    }
                    StartCoroutine(BrakeLightCall());
                    break;
                case "F":
                    // Fuel drops before the move is sent; the tank never goes below zero here, and
                    // the empty case is handled at the top on the next press.
                    if (DS_Level >= 3)
                    {
                        if (Allowed_Move_Count > 0)
                        {
                            Allowed_Move_Count--;
                            DS_L3_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                        }
                    }
                    // Reverse sends the "Rear_F" path with the negated gear. Only the forward
                    // direction restarts the move-indicator countdown.
                    if (IsRearGear == true)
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
                    MoveCounter++;
                    CheckSpeederAfterCrash = false;
                    break;
                // Lane shifts send a diagonal path name and count toward the lane-shift stat.
                // Unlike F, they restart the indicator countdown in reverse as well.
                case "L1":
                    if (DS_Level >= 3 && Allowed_Move_Count > 0)
                    {
                        Allowed_Move_Count--;
                        DS_L3_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                    }
                    if (IsRearGear == true)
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
                case "L2":
                    if (DS_Level >= 3)
                    {
                        if (Allowed_Move_Count > 0)
                        {
                            Allowed_Move_Count--;
                            DS_L3_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                        }
                    }
                    // In reverse a left press turns the yaw with Rotate_Car(false), +60°, while
                    // IsLeftTyer still steers the tyres to the left.
                    if (IsRearGear == true)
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
                case "R1":
                    if (DS_Level >= 3 && Allowed_Move_Count > 0)
                    {
                        Allowed_Move_Count--;
                        DS_L3_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                    }
                    if (IsRearGear == true)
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
                    }
                    Move_Indicator_Activate();
                    Communication.InfoControl.gameStats.AddLaneShifts(ActualLap);
                    MoveCounter++;
                    CheckSpeederAfterCrash = false;
                    break;
                case "R2":
                    if (DS_Level >= 3)
                    {
                        if (Allowed_Move_Count > 0)
                        {
                            Allowed_Move_Count--;
                            DS_L3_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                        }
                    }
                    // In reverse a right press turns the yaw with Rotate_Car(true), −60°, while
                    // the tyres still steer to the right.
                    if (IsRearGear == true)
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
                case "SP":
                    SP_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    break;
                case "TV":
                    TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    TopViewButton();
                    Communication.InfoControl.gameStats.AddTopViews(ActualLap);
                    break;
            }
            // Every accepted press, mirror and view buttons included, clears CheckCarMovement.
            CarMovement_SCR.CheckCarMovement = false;

            // check successfull Move
            if (CrashCount == 0)
            {
                bool isSuccess = true;
                foreach (Node n in DS_L3_GameController.ins.AI.carNodes)
                {
                    if (MyCarNodePosition < n.Number)
                    {
                        isSuccess = false;
                        break;
                    }
                }

                if (isSuccess)
                {
                    if (SuccessMoveCount >= 6)
                    {
                        // Credit given here
                        Communication.InfoControl.ChaseCredits += 600f;
                        SuccessMoveCount = 0;
                        Communication.InfoControl.gameStats.AddSuccessMoveCredit(600);
                        Communication.InfoControl.Save();
                    }
                    else
                    {
                        SuccessMoveCount++;
                    }
                }
            }

            // Every accepted press ends by calling LookatBilboards on the game controller.
            DS_L3_GameController.ins.LookatBilboards();
        }
    }

    /// <summary>
    /// Puts the unpressed material back on all nine 3D buttons; Steering_Btn_Call does this before
    /// applying the pressed material to the one just used.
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
    /// Both branches start the movement script. Only a valid move also starts tyre smoke, track
    /// scrolling at 0.3 and wheel spin.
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
    /// Runs at the end of a move, but does nothing while the car is still turning. If the car was
    /// moving, a 0.2-radius sphere around it must touch a waypoint, finish line or pit piece;
    /// otherwise the move counts as a crash. A stopped bot always causes a crash and stops the
    /// scan, so a waypoint found earlier in the scan does not prevent it.
    /// </summary>
    public void Reset_Path_Detector()
    {
        if (!IsRotating)
        {
            Path.index = 0;
            Path.direction = 0;
            if (CarMovement_SCR.IsMoving)
            {
                bool shouldCrash = true;
                Collider[] hitColliders = Physics.OverlapSphere(this.transform.position, 0.2f);
                foreach (var col in hitColliders)
                {
                    if (col.gameObject.tag == "wp")
                    {
                        shouldCrash = false;
                    }
                    if(col.gameObject.tag == "goline")
                    {
                        shouldCrash = false;
                    }
                    if (col.gameObject.tag == "pit_f")
                    {
                        shouldCrash = false;
                    }
                    if (col.gameObject.tag == "pit_r")
                    {
                        shouldCrash = false;
                    }
                    if (col.gameObject.tag == "robo")
                    {
                        if(!col.gameObject.GetComponent<BotController>().IsMoving)
                        {
                            shouldCrash = true;
                            break;
                        }
                    }
                }

                if(shouldCrash)
                {
                    Debug.Log("Should Crash Error log");
                    // Passes true so CrashRules does not call back into this method while it is
                    // still running.
                    CrashRules(true);
                }
            }

            CarMovement_SCR.IsMoving = false;
            // CurruntPolygon is null until the first waypoint trigger, so the exception is caught
            // and logged and the detector keeps its position.
            try
            {
                Path.transform.position = CurruntPolygon.position;
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
            }
            Path.transform.rotation = Quaternion.Euler(0, RotationAngle_WP, 0);
            TyerSmoke.SetActive(false);
        }
    }

    #endregion

    /// <summary>
    /// EndGame sets IsGameEnd so Update drives the outer body forward, and sets IsInnerView true so
    /// LateUpdate keeps easing toward CP_Outer. It snaps the camera there first so the ending
    /// starts in that view, and calls EndGame_UI 0.5 s of scaled time later.
    /// </summary>
    public void EndGame()
    {
        isTyerMove = false;
        CrashCount = 0;
        IsGameEnd = true;
        CarBodyInner.SetActive(false);
        CarBodyOuter.SetActive(true);
        CarCamera.transform.position = CP_Outer.transform.position;
        DS_L3_GameController.ins.Show_Tv(true);
        IsInnerView = true;
        StartCoroutine(wait_endgame());
    }

    IEnumerator wait_endgame()
    {
        yield return new WaitForSeconds(0.5f);
        DS_L3_GameController.ins.EndGame_UI(EndGame_Message);
    }

    /// <summary>
    /// Handles a crash. A crash on the very first move sets MoveCounter back to 0 even when
    /// IsCrashed stops the rest. Below level 2 any crash ends the race. Otherwise each crash shows
    /// a harsher message until lane shifts are gone at CrashCount 3, and the next move may only
    /// raise the gear to 1.
    /// </summary>
    public void CrashRules(bool fromRestFunc = false)
    {
        if (MoveCounter == 1)
        {
            MoveCounter = 0;
        }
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
        if (Communication.InfoControl.DS_LVL < 2)
        {
            EndGame();
            return;
        }
        if (CrashCount == 0)
        {
            DS_L3_GameController.ins.Crash_Massage_Txt.text = "You've lost the ability to Speed Up when using Lane Shift";
            DS_L3_GameController.ins.Activate_Crash_Panel(true);
            CrashCount++;
        }
        else if (CrashCount == 1)
        {
            DS_L3_GameController.ins.Crash_Massage_Txt.text = "You've lost the ability to Brake Down when using Lane Shift";
            DS_L3_GameController.ins.Activate_Crash_Panel(true);
            CrashCount++;
        }
        else if (CrashCount == 2)
        {
            Deativate_Steering_Btn(1, false);
            DS_L3_GameController.ins.Crash_Massage_Txt.text = "You've completely lost the ability to Lane Shift. Please repair motor in Pit";
            DS_L3_GameController.ins.Activate_Crash_Panel(true);
            CrashCount++;
        }
        else
        {
            DS_L3_GameController.ins.Crash_Massage_Txt.text = "Lane Shift is No more Available";
            DS_L3_GameController.ins.Activate_Crash_Panel(true);
        }
        DS_L3_GameController.ins.GearBox_UI(CrashCount);
        Debug.Log("CrashCount == " + CrashCount);

        CarMovement_SCR._currentPoint = null;
        CheckSpeederAfterCrash = true;

        // A scale of 0.001 nearly freezes everything that uses scaled time, including the bot loop
        // and the brake light, until Reset_Position_AfterCrash sets it back to 1.
        Time.timeScale = 0.001f;
        StartCoroutine(WaitForSFX());
    }

    /// <summary>
    /// The wait uses scaled time, so at the 0.001 scale set just before, a 1 s clip lasts about
    /// 1000 s of real time.
    /// </summary>
    IEnumerator WaitForSFX()
    {
        yield return new WaitForSeconds(Crash_SFX.clip.length);
    }

    /// <summary>
    /// Starts from last place, bots + 1, and moves up one for each bot on a lower lap, or on the
    /// same lap with a lower node number than MyCarNodePosition. With 3 bots and two of them
    /// beaten, 4 becomes 2 and the suffix is "nd".
    /// </summary>
    public void CalculateMyPosition()
    {
        int myPosition = AIController.self.bots.Length + 1;
        foreach (GameObject botCar in AIController.self.bots)
        {
            if (MyCurrentLap > botCar.GetComponent<BotController>().MyCurrentLap)
            {
                myPosition--;
            }
            else if (MyCurrentLap >= botCar.GetComponent<BotController>().MyCurrentLap && botCar.GetComponent<BotController>().currentNode != null)
            {
                if (MyCarNodePosition > botCar.GetComponent<BotController>().currentNode.Number)
                {
                    myPosition--;
                }
            }
        }

        string edge = "";
        if (myPosition == 1)
        {
            edge = "st";
        }
        else if (myPosition == 2)
        {
            edge = "nd";
        }
        else if (myPosition == 3)
        {
            edge = "rd";
        }
        else if (myPosition > 3)
        {
            edge = "th";
        }

        // Without an object named "New_UI", reading transform from the null result throws and the
        // empty catch leaves the display unchanged. Children 1, 2 and 4 get the number, the suffix
        // and the leader's name.
        try
        {
            Transform NewUI = GameObject.Find("New_UI").transform;
            if (NewUI != null)
            {
                NewUI.GetChild(1).GetComponent<Text>().text = myPosition.ToString();
                NewUI.GetChild(2).GetComponent<Text>().text = edge;
                if (myPosition == 1)
                {
                    NewUI.GetChild(4).GetComponent<Text>().text = Communication.InfoControl.UserName;
                }
                else
                {
                    NewUI.GetChild(4).GetComponent<Text>().text = "Bot";
                }
            }
        }
        catch (Exception)
        {
        }
    }


    Vector3 hit_position = Vector3.zero;
    Vector3 current_position = Vector3.zero;
    Vector3 camera_position = Vector3.zero;
    /// <summary>
    /// Every trigger entry first recomputes the race position, whatever the other collider is.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        CalculateMyPosition();
        // Hitting the curb turns off the sphere colliders of the current and all remaining path
        // points, so none of them can fire later. It then stops the move, clears the path and runs
        // the full crash, which also calls Reset_Path_Detector.
        if (other.gameObject.tag == "boundry")
        {
            if (CarMovement_SCR._currentPoint.Current != null)
            {
                (CarMovement_SCR._currentPoint.Current.GetComponent<SphereCollider>()).enabled = false;
                while (CarMovement_SCR._currentPoint.MoveNext())
                {
                    (CarMovement_SCR._currentPoint.Current.GetComponent<SphereCollider>()).enabled = false;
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
            CrashRules(false);

            Communication.InfoControl.gameStats.AddCrashedIntoCurb(ActualLap);
        }

        // check if colliding with robo
        if (other.gameObject.tag == "robo")
        {
            Transform wpTransform = null;
            foreach (Transform t in Path.Points)
            {
                if (t == null)
                {
                    break;
                }
                try
                {
                    Transform temp = t.GetComponent<DS_L3_WP_Detector>().trackPieceObj;
                    if (temp.tag == "wp" || temp.tag == "goline" || temp.tag == "pit_f" || temp.tag == "pit_r")
                    {
                        wpTransform = t.GetComponent<DS_L3_WP_Detector>().trackPieceObj;
                    }
                }
                catch (Exception) { }
            }


            Node destinationNode = null;
            if (wpTransform != null)
                destinationNode = DS_L3_GameController.ins.AI.findNodeWithPosition(wpTransform.position, 0.2f);

            try
            {
                if (destinationNode != null)
                {
                    BotController bc = other.GetComponent<BotController>();
                    if (CarMovement_SCR.IsMoving)
                    {
                        if (!bc.IsMoving)
                        {
                            if (destinationNode.Equals(bc.currentNode))
                            {
                                Path.Last_Destination_WP = PreviousPolygon;
                                CurruntPolygon = PreviousPolygon;
                                CrashRules(false);

                                Communication.InfoControl.gameStats.AddCrashedIntoRobot(ActualLap);
                            }
                        }
                    }
                }
                else
                    Debug.Log("Destination node not found!");
            }
            catch (Exception ex) { Debug.LogError(ex.StackTrace); }
        }
        // Shifts the waypoint history. Entering A, then B, then C leaves Previous B and Current C.
        // Entering C again leaves both as C, because the old current always replaces Previous when
        // they differ.
        if (other.gameObject.tag == "wp" || other.gameObject.tag == "goline" || other.gameObject.tag == "pit_f" || other.gameObject.tag == "pit_r")
        {
            if (PreviousPolygon == null)
            {
                PreviousPolygon = CurruntPolygon;
            }
            else if (CurruntPolygon != PreviousPolygon)
            {
                PreviousPolygon = CurruntPolygon;
            }
            CurruntPolygon = other.gameObject.transform;
            this.Path.Last_Destination_WP = CurruntPolygon;
        }

        // Sector time is distance over average speed, with 6 × 250 for sector 1, 5 × 250 for
        // sector 2 and 25 × 250 otherwise. At speed 150, sector 1 takes 1500 / 150 = 10. A speed
        // of 0 gives infinity, which never beats a record.
        if (other.name == "sectorTrigger")
        {
            int sectorNumber = DS_L3_GameController.ins.GetSectorNumber(other.gameObject);
            int sp = 25;

            if (sectorNumber == 1) sp = 6;
            else if (sectorNumber == 2) sp = 5;

            float speed = Speed;

            int d = sp * 250;

            float time = d / speed;
            Debug.Log("My Sector Time: " + time);

            if (sectorNumber == 1 && time < DS_L3_GameController.ins.sector1Record)
            {
                DS_L3_GameController.ins.sector1Record = time;
            }
            else if (sectorNumber == 2 && time < DS_L3_GameController.ins.sector2Record)
            {
                DS_L3_GameController.ins.sector2Record = time;
            }
            else if (sectorNumber == 3 && time < DS_L3_GameController.ins.sector3Record)
            {
                DS_L3_GameController.ins.sector3Record = time;
            }

            // Writes the time, formatted with two decimals, to every player text object that
            // belongs to this sector.
            foreach (GameObject pt in DS_L3_GameController.ins.PlayerTimeText)
            {
                if (DS_L3_GameController.ins.GetSectorNumber(pt) == sectorNumber)
                {
                    pt.GetComponent<TextMesh>().text = time.ToString("00.00");
                }
            }
            DS_L3_GameController.ins.UpdateSectorRecords();

            if (sectorNumber == 1)
            {
                Communication.InfoControl.gameStats.AddSector1Record(ActualLap, time);
            }
            else if (sectorNumber == 2)
            {
                Communication.InfoControl.gameStats.AddSector2Record(ActualLap, time);
            }
            else if (sectorNumber == 3)
            {
                // Sector 3 subtracts the stored sector 1 and 2 values, for example 30 − 10 − 8 =
                // 12. If a key is missing or a value will not parse, the sector 3 record is
                // skipped, but the lane record is still written.
                try
                {
                    float sector1Time = float.Parse(Communication.InfoControl.gameStats.lapInfo[ActualLap]["sector_1_records_set"]);
                    float sector2Time = float.Parse(Communication.InfoControl.gameStats.lapInfo[ActualLap]["sector_2_records_set"]);

                    float sector3Time = time - sector1Time - sector2Time;
                    Communication.InfoControl.gameStats.AddSector3Record(ActualLap, sector3Time);
                }
                catch (Exception) { }

                Communication.InfoControl.gameStats.AddLaneRecord(ActualLap, time);
            }
        }

    }

    /// <summary>
    /// Leaving "upgradelap" after "allowlap" adds a lap; leaving it without that first removes one.
    /// Stats are written only when MyCurrentLap passes ActualLap, so going back and recrossing the
    /// line does not record the same lap twice.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "allowlap" && IsLapUpgradAllowed == false)
        {
            IsLapUpgradAllowed = true;
        }
        if (other.gameObject.tag == "upgradelap")
        {
            int _currDS_Level = Communication.InfoControl.DS_LVL + 1;
            if (IsLapUpgradAllowed)
            {
                MyCurrentLap++;
                IsLapUpgradAllowed = false;
                DS_L3_GameController.ins.SwitchBillBoards(MyCurrentLap);
            }
            else
            {
                MyCurrentLap--;
                DS_L3_GameController.ins.SwitchBillBoards(MyCurrentLap);
            }

            // update game stats
            if (MyCurrentLap == Communication.InfoControl.maxLaps)
            {
                DS_L3_GameController.ins.Check_Winner(Communication.InfoControl.DS_LVL + 1);
                DS_L3_GameController.ins.ShowWinner(true);
                Communication.InfoControl.gameStats.lap_position = 1;

                Time.timeScale = 0.01f;
            }

            if (ActualLap < MyCurrentLap)
            {
                Communication.InfoControl.gameStats.AddHighestAverageSpeedInRace(ActualLap, MaxSpeedInLap);
                Communication.InfoControl.gameStats.AddHighestGearInRace(ActualLap, MaxGearUsedInLap);
                if (_currDS_Level == 3)
                {
                    Communication.InfoControl.gameStats.Race_Lap_Time = DS_L3_GameController.ins.sector1Record;
                    Debug.Log(_currDS_Level + "<color=yellow>, Sector 1 record: </color>" + DS_L3_GameController.ins.sector1Record);
                }

                // On level 4 the remaining fuel is stored only when a lap ends with ActualLap 2
                // and at least 15 units are left.
                if (_currDS_Level == 4 && ActualLap == 2)
                {
                    if (Allowed_Move_Count >= 15f)
                    {
                        Communication.InfoControl.gameStats.Fuel_Units_Left = Allowed_Move_Count;
                    }                    
                    Debug.Log(_currDS_Level + "<color=yellow>, Allowed_Move_Count: </color>" + Allowed_Move_Count);
                }

                //Write all stats here for each lap
                Communication.InfoControl.webAPIServives.sync(_currDS_Level);
                Communication.InfoControl.Save();

                ActualLap = MyCurrentLap;
                MaxSpeedInLap = 0;
                MaxGearUsedInLap = 0;
            }

        }


        // Leaving the front pit piece calls Lock_Pit(0, true) on the game controller.
        if (other.gameObject.tag == "pit_f")
        {
            DS_L3_GameController.ins.Lock_Pit(0, true);
        }
    }

}
