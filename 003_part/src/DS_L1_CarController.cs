/*
 * Steers a car that moves space by space, driven by on-screen 3D buttons or keyboard keys that
 * both go through Steering_Btn_Call. A movement press (F, L1, L2, R1, R2) can assign a path on the
 * DS_L1_PathDetector, update a running speed average, spend one unit of fuel, and, at the matching
 * value of DS_L1_GameController's Sequence_no, advance a fixed scripted order; above 40 free play
 * is open. S and B keep Gear_Multiplyer within one step of CG and show or hide the turn and
 * lane-switch buttons. Update and LateUpdate animate yaw, wheels, steering wheel and camera from
 * flags the handlers set, while coroutines time the 0.5 s turn, brake-light blinking and the crash
 * sequence. Trigger contacts end the game, store the current waypoint, or time sectors and record
 * the lap in Communication.InfoControl.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Needs a DS_L1_CarPathFollow on the same GameObject, DS_L1_GameController.ins and
/// Communication.InfoControl ready before Start, and a Rigidbody on CarBodyOuter for the crash
/// sequence. The button, camera, anchor and material fields are dereferenced without null checks,
/// so each must be assigned in the inspector.
/// </summary>
public class DS_L1_CarController : MonoBehaviour
{
    /// <summary>
    /// Static handle to the first instance whose Awake ran; it stays null until then, so other
    /// scripts must not read it earlier in the frame order.
    /// </summary>
    public static DS_L1_CarController ins = null;
    /// <summary>
    /// Only the first instance claims ins; a later instance leaves ins pointing at the first and
    /// keeps running on its own without being destroyed.
    /// </summary>
    void Awake()
    {
        if (ins == null)
        {
            ins = this;
        }
    }
    [Header("Brake Light")]
    public GameObject brakeLight;
    /// <summary>
    /// Read by BrakeLightCall: each of the bl_freq cycles keeps the light on for bl_delay and off
    /// for bl_delay, so the defaults give 5 × (0.1 + 0.1) = 1 second of blinking per brake press.
    /// </summary>
    [SerializeField] private float bl_delay = 0.1f;
    [SerializeField] private int bl_freq = 5;

    [Header("Car Bodies")]
    public GameObject CarBodyInner;
    public GameObject CarBodyOuter;
    /// <summary>
    /// CarCamera and CrashCamera are swapped by EndGame; CP_Inner and CP_Outer are the anchors
    /// LateUpdate eases CarCamera toward, and the mirror keys turn CP_Inner.
    /// </summary>
    public GameObject CarCamera, CrashCamera, CP_Inner, CP_Outer;
    [SerializeField] private GameObject TyerSmoke;
    /// <summary>
    /// The inspector value is replaced in Start by Communication.InfoControl.lanePiece_material, so
    /// _ScrollSpeed and _ScrollAngle are written to that material rather than to whatever is
    /// assigned here.
    /// </summary>
    [SerializeField] private Material lanePiece_material;
    /// <summary>
    /// Start sets IsInnerView true and then calls TopViewButton, which flips it, so play begins
    /// with IsInnerView false, CarBodyInner shown and the camera easing to CP_Inner; true means
    /// CarBodyOuter is shown and the camera follows CP_Outer or touch panning. StartRolling spins
    /// the outer body's first child in LateUpdate once the crash sequence starts.
    /// </summary>
    public bool IsInnerView, StartRolling;
    private Vector3 hit_position = Vector3.zero;
    private Vector3 current_position = Vector3.zero;
    private Vector3 camera_position = Vector3.zero;
    /// <summary>
    /// World-space offset from CarBodyOuter's position at which wait_endgame places the crash
    /// camera, applied once per crash.
    /// </summary>
    public Vector3 CrashCamDistance;
    [Header("Scripts")]
    public DS_L1_PathDetector Path;
    /// <summary>
    /// Fetched in Start from the same GameObject; its IsMoving flag blocks every Steering_Btn_Call
    /// while a move plays and is cleared by Reset_Path_Detector.
    /// </summary>
    private DS_L1_CarPathFollow CarMovement;
    [Header("3D Buttons")]
    public GameObject Brake_Btn_B;
    public GameObject Speed_Btn_S;
    /// <summary>
    /// Every button object needs a MeshRenderer, because presses swap its material, and Start also
    /// fetches a DS_L1_SteeringBtnCall from each.
    /// </summary>
    public GameObject Forward_Btn_F, Switch_Lan_Left_Btn_L1, Turn_Left_Btn_L2, Switch_Lan_Right_Btn_R1, Turn_Right_Btn_R2, SP_Btn, TV_Btn;
    /// <summary>
    /// Gate for Move_Car: the car only starts along its path while this is true; it is read but
    /// never written in this class.
    /// </summary>
    public bool IsValidMove;
    [Header("Switching Materials For Buttons")]
    public Material Button_Mat;
    public Material Button_Mat_Pressed;
    /// <summary>
    /// These textures are put on both Button_Mat and Button_Mat_Pressed when a gear change lands on
    /// 6 through S or 0 through B (rear texture) or on any other value (normal texture).
    /// </summary>
    public Texture RearGearButton_Texture, NormalGearButton_Texture;
    /// <summary>
    /// Written only by the gear-change code in the S and B handlers. While true, all five movement
    /// buttons take their Rear_ paths, and the free-play branches plus the scripted F, L1 and R1
    /// steps are skipped.
    /// </summary>
    public bool IsRearGear;
    /// <summary>
    /// Gear_Multiplyer is the number of spaces a move covers: passed to Assign_Path and
    /// Move_Destination_Effect, and to Calculate_Speed, negated for reverse F, L2 and R2.
    /// </summary>
    [Header("Car Controlls")]
    public int Gear_Multiplyer;
    /// <summary>
    /// CG is copied from Gear_Multiplyer only in UpdateGear; Check_Gear_Limit derives PG and NG
    /// from CG, and S and B keep the gear between them. Example: CG 2 gives PG 1 and NG 3, so S can
    /// raise the gear from 2 to 3 once and B can lower it to 1, no further, until UpdateGear runs
    /// again.
    /// </summary>
    public int CG, NG, PG;
    bool IsSpeeder, IsBreaker;
    /// <summary>
    /// Written only by Deativate_Steering_Btn(0, …); while false the A and D keys are ignored,
    /// matching the hidden turn buttons.
    /// </summary>
    bool IsTurnAllowed;
    /// <summary>
    /// Target yaw of the car: Rotate_Car sets it 60 degrees from the current yaw and
    /// RoundingRotation snaps it to a multiple of 60; Update slerps toward it while IsRotating, and
    /// Reset_Position_AfterCrash applies it at once.
    /// </summary>
    public float Rotate_Angle;
    bool IsRotating;
    /// <summary>
    /// Rotate_Tires yaws Tyer_L and Tyer_R themselves, LateUpdate spins each one's child at index
    /// 1, and Steering_GO keeps a 22 degree x tilt while it rolls.
    /// </summary>
    public GameObject Tyer_L, Tyer_R, Steering_GO;
    /// <summary>
    /// Target wheel angle: -30 for a left turn and 30 for a right one from Rotate_Tires, back to 0
    /// in Reset_Tyer_Rotation.
    /// </summary>
    float Tyer_angle;
    /// <summary>
    /// isTyerMove spins the wheels in LateUpdate from Move_Car until EndGame; IsTyerTurning makes
    /// Update call Rotate_Tires with IsLeftTyer every frame until Reset_Tyer_Rotation clears it 0.5
    /// s after the turn starts.
    /// </summary>
    bool isTyerMove, IsTyerTurning, IsLeftTyer;
    /// <summary>
    /// Text handed to EndGame_UI: Start sets the default used by boundary or robo contacts, and the
    /// out-of-fuel path overwrites it before calling EndGame.
    /// </summary>
    public string EndGame_Message;
    public bool IsGameEnd;
    /// <summary>
    /// CrashCount is never raised in this class; it is compared here: Q and E need it below 2, a
    /// gear change hides lane buttons at 1 or more (S) or 2 or more (B), they are shown again at 2
    /// or less, and EndGame zeroes it.
    /// </summary>
    public int CrashCount;
    /// <summary>
    /// Set by any trigger tagged wp; Reset_Path_Detector puts the path detector back on this
    /// transform's position, so it must be assigned before the first reset.
    /// </summary>
    public Transform CurruntPolygon;
    /// <summary>
    /// Yaw for the path detector and for the touch-pan camera: Rotate_Car sets it to the detector's
    /// yaw plus or minus 60 without rounding, unlike Rotate_Angle.
    /// </summary>
    public float RotationAngle_WP;

    /// <summary>
    /// No_Of_Spaces_Moved and Moves_Count are Calculate_Speed's running totals; both start at 1
    /// rather than 0, so the first average has a nonzero divisor and includes one one-space move
    /// that never happened.
    /// </summary>
    [Header("Speed Calculation")]
    public float No_Of_Spaces_Moved = 1;
    public float Moves_Count = 1;
    /// <summary>
    /// Shown on the HUD speedometer with no decimals and divided into the fixed sector distance
    /// when a sectorTrigger is entered.
    /// </summary>
    public float Speed;
    /// <summary>
    /// Fuel: every F, L1, L2, R1 or R2 press that gets past the IsMoving and fuel checks costs one
    /// unit while it is above 0, so it stops at 0; only when DS_LVL is above 2 does a press at 0
    /// end the game.
    /// </summary>
    public float Allowed_Move_Count = 56;

    [Header("Audio Sources")]
    public AudioSource Crash_SFX;

    /// <summary>
    /// WP_Win_1_2 is hidden in Start and shown by Steering_Btn_Normal_Mat on levels 0 and 1 once
    /// Sequence_no passes 40, or by a pit_r trigger.
    /// </summary>
    [Header("Win Checks")]
    public GameObject WP_Win_1_2;

    [Header("Camera Controls")]
    public float smoothTime;
    public float distance;
    /// <summary>
    /// Velocity state for the pitch (x angle) SmoothDamp toward 60 degrees during touch panning.
    /// </summary>
    private float yVelocity;
    private float oldTouchDistance;
    private Vector2 oldTouchVector;
    /// <summary>
    /// One velocity is shared by both camera SmoothDamp calls (smoothTime sets their damping), so
    /// when the view flips the camera carries on from its current velocity instead of starting at
    /// rest.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Snapshot of touch 0 for panning, cleared whenever no finger is down so a new gesture does
    /// not jump by the distance moved since the last one. Index 1 is only ever set to null.
    /// </summary>
    private Vector2?[] oldTouchPositions = new Vector2?[2];
    /// <summary>
    /// Shown when scripted step 20 is completed with F and hidden again when step 21 is completed
    /// with L2.
    /// </summary>
    public GameObject GearGlow_21;

    // Start is called before the first frame update
    void Start()
    {
        // Forces normal time scale before anything animates; Reset_Position_AfterCrash does the
        // same.
        Time.timeScale = 1;
        // Seeds the speed average with one move of one space; see Calculate_Speed for how the
        // totals grow.
        Moves_Count = 1;
        No_Of_Spaces_Moved = 1;

        // Zero means no sector has been timed yet; the win trigger only records a time above 0.
        RaceTime_Record = 0;
        // Requires DS_L1_GameController.ins to exist already; the HUD starts with the inspector's
        // fuel value.
        DS_L1_GameController.ins.FuelText(Allowed_Move_Count.ToString());
        EndGame_Message = "Wrong Move Try Again";
        // Set true only so that the TopViewButton call below flips it to false and shows
        // CarBodyInner; that call also reaches DS_L1_GameController.ins.Show_Tv.
        IsInnerView = true;
        CrashCamera.SetActive(false);
        CarCamera.SetActive(true);

        StartRolling = false;
        TopViewButton();
        // Aligns CG with the inspector gear so the first S or B press works within that gear's
        // window.
        UpdateGear();
        Crash_SFX.Stop();
        // Must run before any Steering_Btn_Call, which reads CarMovement.IsMoving; the keyboard
        // path in Update could otherwise reach it first.
        CarMovement = this.gameObject.GetComponent<DS_L1_CarPathFollow>();
        CarMovement.CheckCarMovement = false;

        // Both button materials start with the normal gear texture whatever Gear_Multiplyer holds,
        // even 0 or 6; the texture only follows the gear after the next S or B change.
        Button_Mat.mainTexture = NormalGearButton_Texture;
        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
        WP_Win_1_2.SetActive(false);
        GearGlow_21.SetActive(false);
        // Caches each 3D button's DS_L1_SteeringBtnCall into the public *_SRC fields; GetComponent
        // yields null for a button that lacks one.
        L1_SRC = Switch_Lan_Left_Btn_L1.GetComponent<DS_L1_SteeringBtnCall>();
        L2_SRC = Turn_Left_Btn_L2.GetComponent<DS_L1_SteeringBtnCall>();
        R1_SRC = Switch_Lan_Right_Btn_R1.GetComponent<DS_L1_SteeringBtnCall>();
        R2_SRC = Turn_Right_Btn_R2.GetComponent<DS_L1_SteeringBtnCall>();
        F_SRC = Forward_Btn_F.GetComponent<DS_L1_SteeringBtnCall>();
        B_SRC = Brake_Btn_B.GetComponent<DS_L1_SteeringBtnCall>();
        S_SRC = Speed_Btn_S.GetComponent<DS_L1_SteeringBtnCall>();
        TV_SRC = TV_Btn.GetComponent<DS_L1_SteeringBtnCall>();
        SP_SRC = SP_Btn.GetComponent<DS_L1_SteeringBtnCall>();
        // materials
        isTyerMove = false;
        // The material must be replaced before RotateTrackEffect and the _ScrollSpeed write below,
        // or those writes would land on the inspector material.
        lanePiece_material = Communication.InfoControl.lanePiece_material;
        // Aligns the lane scroll with the starting yaw: a yaw of 90 gives _ScrollAngle 0 (see
        // RotateTrackEffect).
        RotateTrackEffect(transform.localEulerAngles.y);
        TyerSmoke.SetActive(false);
        // The lane texture stands still until Move_Car sets the scroll speed to 0.3.
        lanePiece_material.SetFloat("_ScrollSpeed", 0);
        // brake lights
        brakeLight.SetActive(false);
    }
    /// <summary>
    /// Started by every B press, whether or not the gear changed. Presses closer together than the
    /// blink length start independent loops that toggle the same object, so their on and off phases
    /// can interleave.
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
    /// Converts a car yaw into the lane shader's scroll angle as 90 minus the yaw: 90 gives 0, 150
    /// gives -60, 300 gives -210. Rotate_Car passes the rounded target, so the scroll direction
    /// jumps to the new heading at the start of the 0.5 s turn rather than following the slerp.
    /// </summary>
    void RotateTrackEffect(float rotAngle)
    {
        float x = -1 * (rotAngle - 90);
        lanePiece_material.SetFloat("_ScrollAngle", x);
    }
    /// <summary>
    /// Speed is the running average of spaces per move times 100, starting from the 1/1 seed.
    /// Example: Calculate_Speed(3) gives 4 spaces over 2 moves, Speed 200; then Calculate_Speed(-2)
    /// gives 2 over 3, about 66.7, shown as 67. Reverse moves pass a negative count, so the average
    /// can fall to 0 or below, and the sector trigger divides by it.
    /// </summary>
    void Calculate_Speed(int CurruntSpaces)
    {
        No_Of_Spaces_Moved = No_Of_Spaces_Moved + CurruntSpaces;
        Moves_Count = Moves_Count + 1;
        Speed = (No_Of_Spaces_Moved / Moves_Count) * 100;
        DS_L1_GameController.ins.HUD_Speedometer_text.text = Speed.ToString("F0");
    }
    /// <summary>
    /// Snaps both the path detector and the car to Rotate_Angle with no slerp, and restores normal
    /// time scale.
    /// </summary>
    public void Reset_Position_AfterCrash()
    {
        Path.transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
        this.transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);

        // Reset speeder and breaker
        IsSpeeder = false;
        IsBreaker = false;

        Time.timeScale = 1;
    }

    /// <summary>
    /// The only place CG is written; until it runs again, the S and B limits from Check_Gear_Limit
    /// stay centred on the same CG.
    /// </summary>
    public void UpdateGear()
    {
        CG = Gear_Multiplyer;
    }

    /// <summary>
    /// Per frame: yaw slerp, wheel steering and crash drift, then keyboard shortcuts that call
    /// Steering_Btn_Call exactly as the 3D buttons do, so they pass the same IsMoving, fuel and
    /// sequence checks.
    /// </summary>
    void Update()
    {
        // rotate car
        if (IsRotating)
        {
            // Each frame closes deltaTime × 6 of the remaining gap: at 60 fps that is 10%, leaving
            // about 4% (roughly 2.5 degrees of a 60 degree turn) when IsRotating ends after 0.5 s.
            // The next Rotate_Car rounds that leftover away, e.g. 57.5 + 60 = 117.5 becomes 120.
            this.transform.rotation = Quaternion.Slerp(this.transform.rotation, Quaternion.Euler(0, Rotate_Angle, 0), Time.deltaTime * 6);
        }

        if (IsTyerTurning)
        {
            Rotate_Tires(IsLeftTyer);
        }

        if (IsGameEnd)
        {
            // After EndGame the outer body drifts forward one unit per second along its own
            // facing; nothing in this class clears IsGameEnd.
            CarBodyOuter.transform.Translate(Vector3.forward * Time.deltaTime);
        }

        // Key-up is used for the movement keys, so holding a key fires only once, on release.
        if (Input.GetKeyUp(KeyCode.W))
        {
            Steering_Btn_Call("F");
        }
        // A and D follow the turn buttons' visibility through IsTurnAllowed, so a gear away from
        // CG or rear gear blocks them too.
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
        // Q and E are blocked at two or more crashes, independently of whether the lane buttons
        // are visible.
        if (CrashCount < 2)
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

        // Mirror views last while the key is held: key-down turns CP_Inner, and releasing either Z
        // or X resets it, which also ends a view still held by the other key.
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


        // code for swaching lap (for testing purpose)
        if (Input.GetKeyUp(KeyCode.LeftArrow))
        {
            // These keys call the DS_L3_GameController singleton, not the L1 one, so that instance
            // must exist or the press throws a NullReferenceException; they bypass every check in
            // Steering_Btn_Call.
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
    /// <summary>
    /// Runs after every Update, so the camera eases toward anchors that already carry this frame's
    /// car pose.
    /// </summary>
    void LateUpdate()
    {
        if (isTyerMove)
        {
            // A fixed 10 degrees per frame on child 1 of each wheel, with opposite signs for the
            // two sides, so the visible spin rate follows the frame rate.
            Tyer_L.transform.GetChild(1).transform.Rotate(10, 0, 0);
            Tyer_R.transform.GetChild(1).transform.Rotate(-10, 0, 0);
        }

        if (StartRolling)
        {
            // The step is Time.time × 0.05 degrees per frame, so the roll speeds up with total
            // time since the scene started: at 20 s it is 1 degree per frame, at 100 s it is 5.
            CarBodyOuter.transform.GetChild(0).transform.Rotate(Vector3.down * Time.time * 0.05f);
        }

        // With IsInnerView false the camera eases to CP_Inner; its rotation easing pauses while
        // IsRotating, so it only lines up with the anchor after the turn window.
        if (!IsInnerView)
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
            // With no finger down, the outer view eases back to CP_Outer and returns before the
            // touch code.
            if (Input.touchCount == 0)
            {
                // Reset our snapshot data so we don't have big, initial swings when pinching.
                oldTouchPositions[0] = null;
                oldTouchPositions[1] = null;

                CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Outer.transform.position, ref velocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Outer.transform.rotation, Time.deltaTime * 10);
                return;
            }

            // Exactly one finger does nothing: the camera stays where it is. With two or more,
            // only touch 0 is read.
            if (Input.touchCount > 1)
            {
                // if the user just started pinching, save the current touch inputs
                if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                {
                    // Index 1 is never set to anything but null, so this branch only runs on the
                    // first multi-touch frame after all fingers were lifted; every later frame
                    // pans.
                    oldTouchPositions[0] = Input.GetTouch(0).position;
                    oldTouchPositions[1] = null;
                }
                else
                {
                    Vector2 newTouch = Input.GetTouch(0).position;
                    // Pans by touch 0's drag in camera space, scaled by orthographicSize /
                    // pixelHeight × 10; dragging right moves the camera left. Example: size 5,
                    // 1000 px height and a 20 px rightward drag move it 1 unit along its local -x.
                    // Reads Camera.main, so a camera tagged MainCamera must exist.
                    CarCamera.transform.position += CarCamera.transform.TransformDirection((Vector2)(oldTouchPositions[0] - newTouch) * Camera.main.orthographicSize / Camera.main.pixelHeight * 10);
                    oldTouchPositions[0] = newTouch;
                }
                // While panning, pitch eases toward 60 degrees and yaw is pinned to
                // RotationAngle_WP, so the view looks down along the path detector's heading.
                float xAngle = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60f, ref yVelocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Euler(xAngle, RotationAngle_WP, 0);
            }
        }
    }
    /// <summary>
    /// Toggles which car body is visible and the TV flag on DS_L1_GameController; LateUpdate picks
    /// the camera anchor from the new IsInnerView. Called once from Start and on every TV press.
    /// </summary>
    public void TopViewButton()
    {
        if (IsInnerView)
        {
            CarBodyOuter.SetActive(false);
            CarBodyInner.SetActive(true);
            DS_L1_GameController.ins.Show_Tv(false);
            IsInnerView = false;
        }
        else
        {
            CarBodyInner.SetActive(false);
            CarBodyOuter.SetActive(true);
            DS_L1_GameController.ins.Show_Tv(true);
            IsInnerView = true;
        }
        // stoping the glow for last move
        if (DS_L1_GameController.ins.Sequence_no == 41)
        {
            Debug.Log("Stoping Glow in Last sequence : 41");
            DS_L1_GameController.ins.Sequence_no += 1;
            DS_L1_GameController.ins.Glow_Idle();
            if (Communication.InfoControl.DS_LVL == 0)
            {
                DS_L1_GameController.ins.Lap1BannerAds.SetActive(false);
            }
            Path.DeactiveDest();
            Invoke("LastMessageL1", 0.5f);
        }
    }
    /// <summary>
    /// The checks simply set the target to -30 for left and 30 for right, whatever the previous
    /// value.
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
        // Each frame the steering wheel keeps its 22 degree x tilt and rolls to minus the wheel
        // angle, while both wheels yaw toward the wheel angle, each closing deltaTime × 3 of the
        // gap.
        Steering_GO.transform.localRotation = Quaternion.Slerp(Steering_GO.transform.localRotation, Quaternion.Euler(22, 0, -Tyer_angle), Time.deltaTime * 3);
        Tyer_L.transform.localRotation = Quaternion.Slerp(Tyer_L.transform.localRotation, Quaternion.Euler(0, Tyer_angle, 0), Time.deltaTime * 3);
        Tyer_R.transform.localRotation = Quaternion.Slerp(Tyer_R.transform.localRotation, Quaternion.Euler(0, Tyer_angle, 0), Time.deltaTime * 3);
    }

    /// <summary>
    /// Snaps the wheels and steering wheel straight instead of easing them back.
    /// </summary>
    void Reset_Tyer_Rotation()
    {
        IsTyerTurning = false;
        Tyer_angle = 0;
        Steering_GO.transform.localEulerAngles = new Vector3(22, 0, 0);
        Tyer_L.transform.localEulerAngles = Vector3.zero;
        Tyer_R.transform.localEulerAngles = Vector3.zero;

        // If the TopView panel is open, its children at index 1 and 6 are shown again, so that
        // panel's child order matters.
        if (DS_L1_GameController.ins.TopView_Pannel.activeSelf)
        {
            DS_L1_GameController.ins.TopView_Pannel.transform.GetChild(1).gameObject.SetActive(true);
            DS_L1_GameController.ins.TopView_Pannel.transform.GetChild(6).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Snaps CarRotation to a multiple of Round_Multiplyer by testing consecutive open bands. A
    /// value exactly on a band edge matches none and leaves Rotate_Angle as Rotate_Car set it,
    /// which is already a multiple; a value exactly at a midpoint rounds down. Only Rotate_Car
    /// calls it, always with 60, and since Euler y reads back in 0..360, inputs run from -60 to
    /// just under 420.
    /// </summary>
    void RoundingRotation(float CarRotation, float Round_Multiplyer)
    {
        float Zero_Limit = 0;
        float Zero_2_Limit = -30;
        float Zero_1_Limit = -60;

        // The band below zero is fixed at -60..0 whatever Round_Multiplyer is: -20 rounds to 0 and
        // -50 wraps to 300. Exactly -60 (a left turn from 0) matches no band and stays -60, which
        // Quaternion.Euler treats the same as 300.
        if (CarRotation > Zero_1_Limit && CarRotation < Zero_Limit)
        {
            if (CarRotation > Zero_2_Limit)
            {
                Rotate_Angle = Zero_Limit;
            }
            else
            {
                Rotate_Angle = 300;
            }
            Debug.Log("Rounding Rotation 0 : " + Zero_1_Limit + " " + Zero_2_Limit + " " + Zero_Limit + " Rotate_Angle : " + Rotate_Angle);
        }

        //-------------------------ZeroTo60
        float Total60 = Round_Multiplyer;
        // With 60 the first band is 0..60 with midpoint 30: 45 rounds to 60, 10 rounds to 0.
        float Half60 = Total60 / 2;

        float Zero60_Limit = 0;
        float Zero60_Limit2 = Half60;
        float Zero60_Limit3 = Total60;

        // Bands never overlap and every test reads CarRotation rather than the Rotate_Angle
        // already written, so at most one band sets the result.
        if (CarRotation > Zero60_Limit && CarRotation < Zero60_Limit3)
        {
            if (CarRotation > Zero60_Limit2)
            {
                Rotate_Angle = Zero60_Limit3;
            }
            else
            {
                Rotate_Angle = Zero60_Limit;
            }
            Debug.Log("Rounding Rotation 1 : " + Zero60_Limit + " " + Zero60_Limit2 + " " + Zero60_Limit3 + " Rotate_Angle : " + Rotate_Angle);
        }

        //-------------------------120To60
        float Total120 = Total60 + Round_Multiplyer;
        // Each later band shifts its edges and midpoint by Round_Multiplyer: 60..120 with midpoint
        // 90, then 120..180 with 150, and so on up to 360..420.
        float Half120 = Zero60_Limit2 + Round_Multiplyer;

        float Zero120_Limit = Zero60_Limit3;
        float Zero120_Limit2 = Half120;
        float Zero120_Limit3 = Total120;

        if (CarRotation > Zero120_Limit && CarRotation < Zero120_Limit3)
        {
            if (CarRotation > Zero120_Limit2)
            {
                Rotate_Angle = Zero120_Limit3;
            }
            else
            {
                Rotate_Angle = Zero120_Limit;
            }
            Debug.Log("Rounding Rotation 2 : " + Zero120_Limit + " " + Zero120_Limit2 + " " + Zero120_Limit3 + " Rotate_Angle : " + Rotate_Angle);
        }

        //-------------------------180To120
        float Total180 = Total120 + Round_Multiplyer;
        float Half180 = Zero120_Limit2 + Round_Multiplyer;

        float Zero180_Limit = Zero120_Limit3;
        float Zero180_Limit2 = Half180;
        float Zero180_Limit3 = Total180;

        if (CarRotation > Zero180_Limit && CarRotation < Zero180_Limit3)
        {
            if (CarRotation > Zero180_Limit2)
            {
                Rotate_Angle = Zero180_Limit3;
            }
            else
            {
                Rotate_Angle = Zero180_Limit;
            }
            Debug.Log("Rounding Rotation 3 : " + Zero180_Limit + " " + Zero180_Limit2 + " " + Zero180_Limit3 + " Rotate_Angle : " + Rotate_Angle);
        }


        //-------------------------240To180
        float Total240 = Total180 + Round_Multiplyer;
        float Half240 = Zero180_Limit2 + Round_Multiplyer;

        float Zero240_Limit = Zero180_Limit3;
        float Zero240_Limit2 = Half240;
        float Zero240_Limit3 = Total240;

        if (CarRotation > Zero240_Limit && CarRotation < Zero240_Limit3)
        {
            if (CarRotation > Zero240_Limit2)
            {
                Rotate_Angle = Zero240_Limit3;
            }
            else
            {
                Rotate_Angle = Zero240_Limit;
            }
            Debug.Log("Rounding Rotation 4 : " + Zero240_Limit + " " + Zero240_Limit2 + " " + Zero240_Limit3 + " Rotate_Angle : " + Rotate_Angle);
        }
        //-------------------------300To240
        float Total300 = Total240 + Round_Multiplyer;
        float Half300 = Zero240_Limit2 + Round_Multiplyer;

        float Zero300_Limit = Zero240_Limit3;
        float Zero300_Limit2 = Half300;
        float Zero300_Limit3 = Total300;

        if (CarRotation > Zero300_Limit && CarRotation < Zero300_Limit3)
        {
            if (CarRotation > Zero300_Limit2)
            {
                Rotate_Angle = Zero300_Limit3;
            }
            else
            {
                Rotate_Angle = Zero300_Limit;
            }
            Debug.Log("Rounding Rotation 5 : " + Zero300_Limit + " " + Zero300_Limit2 + " " + Zero300_Limit3 + " Rotate_Angle : " + Rotate_Angle);
        }
        //-------------------------360To300
        float Total360 = Total300 + Round_Multiplyer;
        float Half360 = Zero300_Limit2 + Round_Multiplyer;

        float Zero360_Limit = Zero300_Limit3;
        float Zero360_Limit2 = Half360;
        float Zero360_Limit3 = Total360;

        if (CarRotation > Zero360_Limit && CarRotation < Zero360_Limit3)
        {
            if (CarRotation > Zero360_Limit2)
            {
                Rotate_Angle = Zero360_Limit3;
            }
            else
            {
                Rotate_Angle = Zero360_Limit;
            }
            Debug.Log("Rounding Rotation 6 : " + Zero360_Limit + " " + Zero360_Limit2 + " " + Zero360_Limit3 + " Rotate_Angle : " + Rotate_Angle);
        }
        //-------------------------420To360
        float Total420 = Total360 + Round_Multiplyer;
        float Half420 = Zero360_Limit2 + Round_Multiplyer;

        float Zero420_Limit = Zero360_Limit3;
        float Zero420_Limit2 = Half420;
        float Zero420_Limit3 = Total420;

        // The top band wraps: above its midpoint the result is Round_Multiplyer rather than the
        // band's upper edge. A right turn from 359 gives 419, which becomes 60, while 370 becomes
        // 360.
        if (CarRotation > Zero420_Limit && CarRotation < Zero420_Limit3)
        {
            if (CarRotation > Zero420_Limit2)
            {
                Rotate_Angle = Round_Multiplyer;
            }
            else
            {
                Rotate_Angle = Zero420_Limit;
            }
            Debug.Log("Rounding Rotation 7 : " + Zero420_Limit + " " + Zero420_Limit2 + " " + Zero420_Limit3 + " Rotate_Angle : " + Rotate_Angle);
        }
    }

    /// <summary>
    /// Reads the car and path-detector yaws, moves both by 60 degrees, rounds only the car's
    /// target, turns the lane scroll and starts the 0.5 s turn window. Left means -60 and right
    /// +60.
    /// </summary>
    void Rotate_Car(bool IsLeft)
    {
        float Old_Angle = base.transform.rotation.eulerAngles.y;
        float Old_Angle_WP = Path.transform.rotation.eulerAngles.y;
        if (IsLeft)
        {
            Rotate_Angle = Old_Angle - 60;
            RotationAngle_WP = Old_Angle_WP - 60;
        }
        else
        {
            Rotate_Angle = Old_Angle + 60;
            RotationAngle_WP = Old_Angle_WP + 60;
        }

        // Rounding the target lets a partly finished slerp still land on the 60 degree grid, e.g.
        // 57.5 turning right gives 117.5, which becomes 120.
        RoundingRotation(Rotate_Angle, 60);
        Debug.Log("Changing rotation angle : " + Rotate_Angle);

        // change track arrows rotation
        RotateTrackEffect(Rotate_Angle);
        StartCoroutine(Rotate_Wait(IsLeft));
    }

    /// <summary>
    /// Holds IsRotating true for 0.5 s, which drives Update's slerp, pauses LateUpdate's camera
    /// rotation easing and blocks Reset_Path_Detector, then straightens the wheels. Two turns
    /// within 0.5 s run overlapping coroutines, and the first to finish clears IsRotating for both.
    /// </summary>
    IEnumerator Rotate_Wait(bool IsLeft)
    {
        IsRotating = true;
        yield return new WaitForSeconds(0.5f);
        Reset_Tyer_Rotation();
        IsRotating = false;
    }

    /// <summary>
    /// Maps CG 0..6 to the lowest (PG) and highest (NG) gear that B and S may reach: one below and
    /// one above, clipped at 0 and 6. A CG outside 0..6 leaves PG and NG at their previous values.
    /// </summary>
    void Check_Gear_Limit()
    {
        switch (CG)
        {
            case 0:
                {
                    PG = 0;
                    NG = 1;
                    break;
                }
            case 1:
                {
                    PG = 0;
                    NG = 2;
                    break;
                }
            case 2:
                {
                    PG = 1;
                    NG = 3;
                    break;
                }
            case 3:
                {
                    PG = 2;
                    NG = 4;
                    break;
                }
            case 4:
                {
                    PG = 3;
                    NG = 5;
                    break;
                }
            case 5:
                {
                    PG = 4;
                    NG = 6;
                    break;
                }
            case 6:
                {
                    PG = 5;
                    NG = 6;
                    break;
                }
        }
    }


    /// <summary>
    /// Button_No 0 drives the turn buttons (the 3D buttons' parents and the controller's L2 and R2
    /// buttons) together with IsTurnAllowed; 1 drives the lane-switch buttons. Any other number
    /// does nothing. Hiding lane buttons does not block Q and E, which Update gates by CrashCount.
    /// </summary>
    public void Deativate_Steering_Btn(int Button_No, bool show)
    {

        if (Button_No == 0)
        {
            Turn_Left_Btn_L2.transform.parent.gameObject.SetActive(show);
            Turn_Right_Btn_R2.transform.parent.gameObject.SetActive(show);
            DS_L1_GameController.ins.L2_Button.gameObject.SetActive(show);
            DS_L1_GameController.ins.R2_Button.gameObject.SetActive(show);

            IsTurnAllowed = show;

        }
        if (Button_No == 1)
        {
            Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive(show);
            Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive(show);
            DS_L1_GameController.ins.L1_Button.gameObject.SetActive(show);
            DS_L1_GameController.ins.R1_Button.gameObject.SetActive(show);
        }
    }

    // used for object not getting called
    public DS_L1_SteeringBtnCall L1_SRC, L2_SRC, R1_SRC, R2_SRC, F_SRC, B_SRC, S_SRC, TV_SRC, SP_SRC;

    /// <summary>
    /// Single entry point for every button and key. Dropped while a move plays; otherwise resets
    /// button materials, turns billboards, then ends the game on empty fuel or dispatches on
    /// ButtonName and clears CheckCarMovement. Scripted steps each accept one button: 1 F, 2 S, 3
    /// L1, 4 L2, 5 B, 6 R1, 7-8 F, 9-10 R2, 11 F, 12 S, 13 R1, 14 F, 15 R2, 16 F, 17 R2, 18-20 F,
    /// 21 L2, 22 S, 23 F, 24 S, 25 R1, 26-27 R2, 28 B, 29 F, 30-31 R1, 32-33 R2, 34 S, 35 and 37
    /// R1, 38 B, 39 F, 40-41 TV.
    /// </summary>
    public void Steering_Btn_Call(string ButtonName)
    {
        // A press during a move is dropped entirely, mirror keys included, and costs no fuel.
        if (!CarMovement.IsMoving)
        {
            Steering_Btn_Normal_Mat();
            DS_L1_GameController.ins.LookAtBillBoards();
            // Only levels above 2 end on empty fuel; on lower levels presses at 0 fuel keep
            // working and cost nothing.
            if (Communication.InfoControl.DS_LVL > 2 && Allowed_Move_Count <= 0)
            {
                // sync data with server
                EndGame_Message = "Out of \n Fuel !!!";
                EndGame();
                DS_L1_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                Communication.InfoControl.webAPIServives.sync(1);
            }
            else
            {
                // An unknown ButtonName matches no case below and only gets these shared steps
                // plus the CheckCarMovement reset.
                DS_L1_GameController.ins.checkGlow();
                switch (ButtonName)
                {
                    case "LeftMirror":
                        // Turns the inner camera anchor 30 degrees left or right at the same 18
                        // degree pitch; the camera only follows it in the inner view. Each turn
                        // counts as a mirror touch for the current lap.
                        CP_Inner.transform.localRotation = Quaternion.Euler(18, -30, 0);
                        Communication.InfoControl.gameStats.AddMirrorsTouched(Communication.InfoControl.DS_Lap);
                        break;
                    case "RightMirror":
                        CP_Inner.transform.localRotation = Quaternion.Euler(18, 30, 0);
                        Communication.InfoControl.gameStats.AddMirrorsTouched(Communication.InfoControl.DS_Lap);
                        break;
                    case "ResetMirror":
                        CP_Inner.transform.localRotation = Quaternion.Euler(18, 0, 0);
                        break;
                    case "F":
                        {
                            // In rear gear F always moves along Rear_F and subtracts the gear from
                            // the speed total, with no sequence check.
                            if (IsRearGear)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("Rear_F", Gear_Multiplyer);
                                Calculate_Speed(-Gear_Multiplyer);
                            }
                            else
                            {
                                // Free play after step 40. At a step not listed below, a press
                                // leaves the car and Sequence_no unchanged but still spends fuel
                                // further down.
                                if (DS_L1_GameController.ins.Sequence_no > 40)
                                {
                                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("F", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);
                                }

                                // Scripted F steps form one else-if chain: each moves the car,
                                // advances Sequence_no by one and, except at 1 and 39, passes
                                // Move_Destination_Effect the hint string for the next target.
                                if (DS_L1_GameController.ins.Sequence_no == 1)
                                {
                                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("F", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                }
                                else if (DS_L1_GameController.ins.Sequence_no == 7)
                                {
                                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("F", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("F", Gear_Multiplyer);
                                }

                                else if (DS_L1_GameController.ins.Sequence_no == 8)
                                {
                                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("F", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("R", Gear_Multiplyer);
                                }

                                else if (DS_L1_GameController.ins.Sequence_no == 11)
                                {
                                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("F", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("F", Gear_Multiplyer);
                                }

                                else if (DS_L1_GameController.ins.Sequence_no == 14)
                                {
                                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("F", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("R", Gear_Multiplyer);
                                }
                                else if (DS_L1_GameController.ins.Sequence_no == 16)
                                {
                                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("F", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("R", Gear_Multiplyer);
                                }
                                else if (DS_L1_GameController.ins.Sequence_no == 18)
                                {
                                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("F", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("F", Gear_Multiplyer);
                                }

                                else if (DS_L1_GameController.ins.Sequence_no == 19)
                                {
                                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("F", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("F", Gear_Multiplyer);
                                }

                                else if (DS_L1_GameController.ins.Sequence_no == 20)
                                {
                                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("F", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("L", Gear_Multiplyer);
                                    // GearGlow_21 appears here and is hidden again when L2
                                    // completes step 21.
                                    GearGlow_21.SetActive(true);
                                }
                                else if (DS_L1_GameController.ins.Sequence_no == 23)
                                {
                                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("F", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("F", Gear_Multiplyer);
                                }
                                else if (DS_L1_GameController.ins.Sequence_no == 29)
                                {
                                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("F", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("RF", Gear_Multiplyer);
                                }
                                else if (DS_L1_GameController.ins.Sequence_no == 39)
                                {
                                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("F", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                }
                            }
                            // Spent for every F press that reaches this point, moved or not; the >
                            // 0 test keeps the count from going negative.
                            if (Allowed_Move_Count > 0)
                            {
                                Allowed_Move_Count -= 1;
                                DS_L1_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                            }
                        }
                        break;
                    // IsSpeeder and IsBreaker are set before any step check, so even a press that
                    // changes nothing else flips them.
                    case "S":
                        {
                            IsSpeeder = true;
                            IsBreaker = false;
                            // Gear-up block, repeated at steps 2, 12, 22, 24 and 34. If the gear
                            // already equals CG, turn and lane buttons are shown. If it is below
                            // NG it rises: at 6 it becomes rear (rear texture, "R" label), else
                            // normal. Turn buttons are then hidden, lane buttons too with one or
                            // more crashes, and both return only if the new gear equals CG and the
                            // gear is not rear.
                            if (DS_L1_GameController.ins.Sequence_no > 40)
                            {
                                Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Check_Gear_Limit();
                                if (Gear_Multiplyer == CG)
                                {
                                    Debug.Log("Same Gear in button S");
                                    if (!IsRearGear)
                                    {
                                        Deativate_Steering_Btn(0, true);
                                    }
                                    if (CrashCount <= 2)
                                    {
                                        Deativate_Steering_Btn(1, true);
                                    }


                                }

                                // Example: CG 2, gear 2. The check above shows the buttons, then
                                // the gear goes to 3 (NG) and turns are hidden, so A and D stop
                                // working; a second S finds 3 not below NG and changes nothing.
                                if (Gear_Multiplyer < NG)
                                {
                                    Gear_Multiplyer += 1;
                                    if (Gear_Multiplyer == 6)
                                    {
                                        Button_Mat.mainTexture = RearGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt("R");
                                        Deativate_Steering_Btn(0, false);
                                        IsRearGear = true;
                                    }
                                    else
                                    {
                                        Button_Mat.mainTexture = NormalGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                                        IsRearGear = false;
                                    }
                                    Deativate_Steering_Btn(0, false);
                                    if (CrashCount >= 1)
                                    {
                                        Deativate_Steering_Btn(1, false);
                                    }
                                    if (Gear_Multiplyer == CG)
                                    {
                                        Debug.Log("Same Gear in button S");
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
                            }
                            // Separate ifs, but each raises Sequence_no to a value no later test
                            // checks (3, 13, 23, 25, 35), so at most one step block runs per
                            // press.
                            if (DS_L1_GameController.ins.Sequence_no == 2)
                            {
                                Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Check_Gear_Limit();
                                if (Gear_Multiplyer == CG)
                                {
                                    Debug.Log("Same Gear in button S");
                                    if (!IsRearGear)
                                    {
                                        Deativate_Steering_Btn(0, true);
                                    }
                                    if (CrashCount <= 2)
                                    {
                                        Deativate_Steering_Btn(1, true);
                                    }
                                }
                                if (Gear_Multiplyer < NG)
                                {
                                    Gear_Multiplyer += 1;
                                    if (Gear_Multiplyer == 6)
                                    {
                                        Button_Mat.mainTexture = RearGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt("R");
                                        Deativate_Steering_Btn(0, false);
                                        IsRearGear = true;
                                    }
                                    else
                                    {
                                        Button_Mat.mainTexture = NormalGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                                        IsRearGear = false;
                                    }
                                    Deativate_Steering_Btn(0, false);
                                    if (CrashCount >= 1)
                                    {
                                        Deativate_Steering_Btn(1, false);
                                    }
                                    if (Gear_Multiplyer == CG)
                                    {
                                        Debug.Log("Same Gear in button S");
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
                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("LF", Gear_Multiplyer);
                            }

                            if (DS_L1_GameController.ins.Sequence_no == 12)
                            {
                                Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Check_Gear_Limit();
                                if (Gear_Multiplyer == CG)
                                {
                                    Debug.Log("Same Gear in button S");
                                    if (!IsRearGear)
                                    {
                                        Deativate_Steering_Btn(0, true);
                                    }
                                    if (CrashCount <= 2)
                                    {
                                        Deativate_Steering_Btn(1, true);
                                    }
                                }
                                if (Gear_Multiplyer < NG)
                                {
                                    Gear_Multiplyer += 1;
                                    if (Gear_Multiplyer == 6)
                                    {
                                        Button_Mat.mainTexture = RearGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt("R");
                                        Deativate_Steering_Btn(0, false);
                                        IsRearGear = true;
                                    }
                                    else
                                    {
                                        Button_Mat.mainTexture = NormalGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                                        IsRearGear = false;
                                    }
                                    Deativate_Steering_Btn(0, false);
                                    if (CrashCount >= 1)
                                    {
                                        Deativate_Steering_Btn(1, false);
                                    }
                                    if (Gear_Multiplyer == CG)
                                    {
                                        Debug.Log("Same Gear in button S");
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
                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("RF", Gear_Multiplyer);
                            }
                            if (DS_L1_GameController.ins.Sequence_no == 22)
                            {
                                Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Check_Gear_Limit();
                                if (Gear_Multiplyer == CG)
                                {
                                    Debug.Log("Same Gear in button S");
                                    if (!IsRearGear)
                                    {
                                        Deativate_Steering_Btn(0, true);
                                    }
                                    if (CrashCount <= 2)
                                    {
                                        Deativate_Steering_Btn(1, true);
                                    }
                                }
                                if (Gear_Multiplyer < NG)
                                {
                                    Gear_Multiplyer += 1;
                                    if (Gear_Multiplyer == 6)
                                    {
                                        Button_Mat.mainTexture = RearGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt("R");
                                        Deativate_Steering_Btn(0, false);
                                        IsRearGear = true;
                                    }
                                    else
                                    {
                                        Button_Mat.mainTexture = NormalGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                                        IsRearGear = false;
                                    }
                                    Deativate_Steering_Btn(0, false);
                                    if (CrashCount >= 1)
                                    {
                                        Deativate_Steering_Btn(1, false);
                                    }
                                    if (Gear_Multiplyer == CG)
                                    {
                                        Debug.Log("Same Gear in button S");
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
                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("F", Gear_Multiplyer);
                            }

                            if (DS_L1_GameController.ins.Sequence_no == 24)
                            {
                                Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Check_Gear_Limit();
                                if (Gear_Multiplyer == CG)
                                {
                                    Debug.Log("Same Gear in button S");
                                    if (!IsRearGear)
                                    {
                                        Deativate_Steering_Btn(0, true);
                                    }
                                    if (CrashCount <= 2)
                                    {
                                        Deativate_Steering_Btn(1, true);
                                    }
                                }
                                if (Gear_Multiplyer < NG)
                                {
                                    Gear_Multiplyer += 1;
                                    if (Gear_Multiplyer == 6)
                                    {
                                        Button_Mat.mainTexture = RearGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt("R");
                                        Deativate_Steering_Btn(0, false);
                                        IsRearGear = true;
                                    }
                                    else
                                    {
                                        Button_Mat.mainTexture = NormalGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                                        IsRearGear = false;
                                    }
                                    Deativate_Steering_Btn(0, false);
                                    if (CrashCount >= 1)
                                    {
                                        Deativate_Steering_Btn(1, false);
                                    }
                                    if (Gear_Multiplyer == CG)
                                    {
                                        Debug.Log("Same Gear in button S");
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
                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("RF", Gear_Multiplyer);
                            }
                            if (DS_L1_GameController.ins.Sequence_no == 34)
                            {
                                Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Check_Gear_Limit();
                                if (Gear_Multiplyer == CG)
                                {
                                    Debug.Log("Same Gear in button S");
                                    if (!IsRearGear)
                                    {
                                        Deativate_Steering_Btn(0, true);
                                    }
                                    if (CrashCount <= 2)
                                    {
                                        Deativate_Steering_Btn(1, true);
                                    }
                                }
                                if (Gear_Multiplyer < NG)
                                {
                                    Gear_Multiplyer += 1;
                                    if (Gear_Multiplyer == 6)
                                    {
                                        Button_Mat.mainTexture = RearGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt("R");
                                        Deativate_Steering_Btn(0, false);
                                        IsRearGear = true;
                                    }
                                    else
                                    {
                                        Button_Mat.mainTexture = NormalGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                                        IsRearGear = false;
                                    }
                                    Deativate_Steering_Btn(0, false);
                                    if (CrashCount >= 1)
                                    {
                                        Deativate_Steering_Btn(1, false);
                                    }
                                    if (Gear_Multiplyer == CG)
                                    {
                                        Debug.Log("Same Gear in button S");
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
                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("RF", Gear_Multiplyer);
                            }
                        }
                        break;
                    // Mirror of S for gear-down: PG is the floor, reaching 0 switches to rear
                    // gear, and after a change lane buttons hide only at two or more crashes.
                    // Example: CG 1, gear 1, PG 0: B drops to 0, shows "R" and hides turns; the
                    // next B finds 0 not above PG.
                    case "B":
                        {
                            IsBreaker = true;
                            IsSpeeder = false;
                            if (DS_L1_GameController.ins.Sequence_no > 40)
                            {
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
                                if (Gear_Multiplyer > PG)
                                {
                                    Gear_Multiplyer -= 1;
                                    if (Gear_Multiplyer == 0)
                                    {
                                        Button_Mat.mainTexture = RearGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt("R");
                                        IsRearGear = true;
                                    }
                                    else
                                    {
                                        Button_Mat.mainTexture = NormalGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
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
                            }
                            // Scripted B steps 5, 28 and 38 form an else-if chain after the
                            // free-play test; each runs the same gear-down block and advances by
                            // one.
                            if (DS_L1_GameController.ins.Sequence_no == 5)
                            {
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
                                if (Gear_Multiplyer > PG)
                                {
                                    Gear_Multiplyer -= 1;
                                    if (Gear_Multiplyer == 0)
                                    {
                                        Button_Mat.mainTexture = RearGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt("R");
                                        IsRearGear = true;
                                    }
                                    else
                                    {
                                        Button_Mat.mainTexture = NormalGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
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

                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("RF", Gear_Multiplyer);
                            }
                            else if (DS_L1_GameController.ins.Sequence_no == 28)
                            {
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
                                if (Gear_Multiplyer > PG)
                                {
                                    Gear_Multiplyer -= 1;
                                    if (Gear_Multiplyer == 0)
                                    {
                                        Button_Mat.mainTexture = RearGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt("R");
                                        IsRearGear = true;
                                    }
                                    else
                                    {
                                        Button_Mat.mainTexture = NormalGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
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

                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("F", Gear_Multiplyer);
                            }
                            else if (DS_L1_GameController.ins.Sequence_no == 38)
                            {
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
                                if (Gear_Multiplyer > PG)
                                {
                                    Gear_Multiplyer -= 1;
                                    if (Gear_Multiplyer == 0)
                                    {
                                        Button_Mat.mainTexture = RearGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt("R");
                                        IsRearGear = true;
                                    }
                                    else
                                    {
                                        Button_Mat.mainTexture = NormalGearButton_Texture;
                                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                        DS_L1_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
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

                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("F", Gear_Multiplyer);
                            }
                            // The blink starts on every B press, including ones at a step where
                            // nothing else happened.
                            StartCoroutine(BrakeLightCall());
                        }
                        break;
                    // Lane change left: rear gear takes Rear_L and adds the gear to the speed
                    // total; free play and step 3 take LF.
                    case "L1":
                        {
                            if (IsRearGear)
                            {
                                Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("Rear_L", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                            }
                            else
                            {
                                if (DS_L1_GameController.ins.Sequence_no > 40)
                                {
                                    Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("LF", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);
                                }

                                if (DS_L1_GameController.ins.Sequence_no == 3)
                                {
                                    Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("LF", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("L", Gear_Multiplyer);
                                }
                            }
                            if (Allowed_Move_Count > 0)
                            {
                                Allowed_Move_Count -= 1;
                                DS_L1_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                            }
                        }
                        break;
                    // Rear gear turns the car with Rotate_Car(false), the opposite yaw from
                    // forward L2, while the wheels still steer left.
                    case "L2":
                        {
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
                                if (DS_L1_GameController.ins.Sequence_no > 40)
                                {
                                    Turn_Left_Btn_L2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Rotate_Car(true);
                                    IsLeftTyer = true;
                                    IsTyerTurning = true;
                                    Path.Assign_Path("L", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);
                                }
                            }

                            // Steps 4 and 21 are tested outside the rear-gear check, so they also
                            // run in rear gear, after the rear branch has already turned the car
                            // and assigned a path.
                            if (DS_L1_GameController.ins.Sequence_no == 4)
                            {
                                Turn_Left_Btn_L2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(true);
                                IsLeftTyer = true;
                                IsTyerTurning = true;
                                Path.Assign_Path("L", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);

                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("F", Gear_Multiplyer);
                            }
                            else if (DS_L1_GameController.ins.Sequence_no == 21)
                            {
                                Turn_Left_Btn_L2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(true);
                                IsLeftTyer = true;
                                IsTyerTurning = true;
                                Path.Assign_Path("L", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);

                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("F", Gear_Multiplyer);

                                GearGlow_21.SetActive(false);
                            }
                            if (Allowed_Move_Count > 0)
                            {
                                Allowed_Move_Count -= 1;
                                DS_L1_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                            }
                        }
                        break;
                    // Lane change right: rear gear takes Rear_R, forward presses take RF; the
                    // scripted steps form one else-if chain.
                    case "R1":
                        {
                            if (IsRearGear)
                            {
                                Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("Rear_R", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                            }
                            else
                            {
                                if (DS_L1_GameController.ins.Sequence_no > 40)
                                {
                                    Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("RF", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);
                                }

                                if (DS_L1_GameController.ins.Sequence_no == 6)
                                {
                                    Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("RF", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("F", Gear_Multiplyer);
                                }
                                else if (DS_L1_GameController.ins.Sequence_no == 13)
                                {
                                    Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("RF", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("F", Gear_Multiplyer);
                                }
                                else if (DS_L1_GameController.ins.Sequence_no == 25)
                                {
                                    Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("RF", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("R", Gear_Multiplyer);
                                }
                                else if (DS_L1_GameController.ins.Sequence_no == 30)
                                {
                                    Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("RF", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("RF", Gear_Multiplyer);
                                }
                                else if (DS_L1_GameController.ins.Sequence_no == 31)
                                {
                                    Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("RF", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("R", Gear_Multiplyer);
                                }
                                else if (DS_L1_GameController.ins.Sequence_no == 35)
                                {
                                    Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("RF", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);
                                    // for preops fake moves
                                    DS_L1_GameController.ins.IsTutorial = false;
                                    // Jumps by two, so no handler ever sees step 36; the next R1
                                    // press is handled as step 37.
                                    DS_L1_GameController.ins.Sequence_no += 2;
                                    Path.Move_Destination_Effect("RF", Gear_Multiplyer);
                                }
                                else if (DS_L1_GameController.ins.Sequence_no == 37)
                                {
                                    Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Path.Assign_Path("RF", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);

                                    DS_L1_GameController.ins.Sequence_no += 1;
                                    Path.Move_Destination_Effect("F", Gear_Multiplyer);
                                }
                            }
                            if (Allowed_Move_Count > 0)
                            {
                                Allowed_Move_Count -= 1;
                                DS_L1_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                            }
                        }
                        break;
                    // Rear gear turns the car with Rotate_Car(true), the opposite yaw from forward
                    // R2, while the wheels steer right.
                    case "R2":
                        {
                            if (IsRearGear)
                            {
                                Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(true);
                                IsLeftTyer = false;
                                IsTyerTurning = true;
                                Path.Assign_Path("Rear_R", Gear_Multiplyer);
                                Calculate_Speed(-Gear_Multiplyer);
                            }
                            else
                            {
                                if (DS_L1_GameController.ins.Sequence_no > 40)
                                {
                                    Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                    Rotate_Car(false);
                                    IsLeftTyer = false;
                                    IsTyerTurning = true;
                                    Path.Assign_Path("R", Gear_Multiplyer);
                                    Calculate_Speed(Gear_Multiplyer);
                                }
                            }

                            // Steps 9, 10, 15, 17, 26, 27, 32 and 33 sit outside the rear-gear
                            // check, like L2's scripted steps, so they apply in either gear.
                            if (DS_L1_GameController.ins.Sequence_no == 9)
                            {
                                Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(false);
                                IsLeftTyer = false;
                                IsTyerTurning = true;
                                Path.Assign_Path("R", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);

                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("R", Gear_Multiplyer);
                            }
                            else if (DS_L1_GameController.ins.Sequence_no == 10)
                            {
                                Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(false);
                                IsLeftTyer = false;
                                IsTyerTurning = true;
                                Path.Assign_Path("R", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);

                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("F", Gear_Multiplyer);
                            }
                            else if (DS_L1_GameController.ins.Sequence_no == 15)
                            {
                                Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(false);
                                IsLeftTyer = false;
                                IsTyerTurning = true;
                                Path.Assign_Path("R", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);

                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("F", Gear_Multiplyer);
                            }
                            else if (DS_L1_GameController.ins.Sequence_no == 17)
                            {
                                Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(false);
                                IsLeftTyer = false;
                                IsTyerTurning = true;
                                Path.Assign_Path("R", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);

                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("F", Gear_Multiplyer);
                            }
                            else if (DS_L1_GameController.ins.Sequence_no == 26)
                            {
                                Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(false);
                                IsLeftTyer = false;
                                IsTyerTurning = true;
                                Path.Assign_Path("R", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);

                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("R", Gear_Multiplyer);
                            }
                            else if (DS_L1_GameController.ins.Sequence_no == 27)
                            {
                                Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(false);
                                IsLeftTyer = false;
                                IsTyerTurning = true;
                                Path.Assign_Path("R", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);

                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("F", Gear_Multiplyer);
                            }
                            else if (DS_L1_GameController.ins.Sequence_no == 32)
                            {
                                Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(false);
                                IsLeftTyer = false;
                                IsTyerTurning = true;
                                Path.Assign_Path("R", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);

                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("R", Gear_Multiplyer);
                            }
                            else if (DS_L1_GameController.ins.Sequence_no == 33)
                            {
                                Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Rotate_Car(false);
                                IsLeftTyer = false;
                                IsTyerTurning = true;
                                Path.Assign_Path("R", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                
                                DS_L1_GameController.ins.Sequence_no += 1;
                                Path.Move_Destination_Effect("F", Gear_Multiplyer);
                            }
                            if (Allowed_Move_Count > 0)
                            {
                                Allowed_Move_Count -= 1;
                                DS_L1_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                            }
                        }
                        break;
                    // SP only shows its pressed material; it moves nothing and costs no fuel.
                    case "SP":
                        SP_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        break;
                    case "TV":
                        // At step 40 the press toggles the view, shows the lap-2 banner and moves
                        // to 41; the 41 block inside TopViewButton then waits for the next
                        // TopViewButton call.
                        if (DS_L1_GameController.ins.Sequence_no == 40)
                        {
                            TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            TopViewButton();
                            DS_L1_GameController.ins.Lap2BannerAds.SetActive(true);
                            DS_L1_GameController.ins.Sequence_no += 1;
                        }
                        else
                        {
                            TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            TopViewButton();
                        }
                        break;
                }
                // Cleared after every dispatched press, mirror and TV presses included.
                CarMovement.CheckCarMovement = false;
            }
        }
    }

    /// <summary>
    /// Runs 0.5 s after step 41 completes; DS_LVL is read now, not when the call was scheduled.
    /// </summary>
    void LastMessageL1()
    {
        if (Communication.InfoControl.DS_LVL == 0)
        {
            DS_L1_GameController.ins.massage_seq_29.SetActive(true);
        }
    }

    /// <summary>
    /// Returns every 3D button to the normal material before a press marks one as pressed.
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
        // Because this runs before the switch, the TV press that raises 40 to 41 does not show
        // WP_Win_1_2; the next press does.
        if (Communication.InfoControl.DS_LVL <= 1)
        {
            if (DS_L1_GameController.ins.Sequence_no > 40)
            {
                WP_Win_1_2.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Starts the assigned path through DS_L1_CarPathFollow.Move and turns on tyre smoke, lane
    /// scrolling at 0.3 and wheel spin; Reset_Path_Detector later turns the smoke off.
    /// </summary>
    public void Move_Car()
    {
        if (IsValidMove)
        {
            CarMovement.Move();
            TyerSmoke.SetActive(true);
            lanePiece_material.SetFloat("_ScrollSpeed", 0.3f);
            isTyerMove = true;
        }
    }
    
    /// <summary>
    /// Skipped entirely while IsRotating, so a call during the 0.5 s turn window leaves the
    /// detector and IsMoving untouched. Otherwise it rewinds the detector, runs checkGlow if a move
    /// was in progress, unblocks input, places the detector on CurruntPolygon at RotationAngle_WP
    /// and stops the smoke; lane scrolling and wheel spin keep running.
    /// </summary>
    public void Reset_Path_Detector()
    {
        if (!IsRotating)
        {
            Path.index = 0;
            Path.direction = 0;
            if (CarMovement.IsMoving)
            {
                DS_L1_GameController.ins.checkGlow();
            }
            CarMovement.IsMoving = false;
            Path.transform.position = CurruntPolygon.position;
            Path.transform.rotation = Quaternion.Euler(0, RotationAngle_WP, 0);

            TyerSmoke.SetActive(false);
        }
    }

    /// <summary>
    /// Shared ending for crashes and empty fuel: stops wheel spin, zeroes CrashCount so Q and E
    /// pass their check again, sets IsGameEnd for Update's drift, swaps to the outer body and crash
    /// camera, and starts the timed sequence. Each call starts another wait_endgame.
    /// </summary>
    public void EndGame()
    {
        isTyerMove = false;
        CrashCount = 0;
        IsGameEnd = true;
        CarBodyInner.SetActive(false);
        CarBodyOuter.SetActive(true);
        CarCamera.SetActive(false);
        CrashCamera.SetActive(true);
        StartCoroutine(wait_endgame());
    }

    /// <summary>
    /// Places the crash camera once beside the outer body, waits 0.5 s, enables gravity and the
    /// roll, aims the camera once at where the body is then, and after 2 more seconds shows the end
    /// UI with EndGame_Message, 2.5 s in all. The camera does not track the body afterwards.
    /// </summary>
    IEnumerator wait_endgame()
    {
        CrashCamera.transform.position = new Vector3(CarBodyOuter.transform.position.x + CrashCamDistance.x, CarBodyOuter.transform.position.y + CrashCamDistance.y, CarBodyOuter.transform.position.z + CrashCamDistance.z);

        yield return new WaitForSeconds(0.5f);
        CarBodyOuter.GetComponent<Rigidbody>().useGravity = true;
        StartRolling = true;
        CrashCamera.transform.LookAt(CarBodyOuter.transform.position);
        yield return new WaitForSeconds(2f);
        DS_L1_GameController.ins.EndGame_UI(EndGame_Message);
    }
    /// <summary>
    /// Time of the last sector passed, overwritten on every sectorTrigger entry; the win trigger
    /// uses whichever value is current.
    /// </summary>
    public float RaceTime_Record;
    // sectorTrigger
    private void OnTriggerEnter(Collider other)
    {
        // Boundary and robo contacts end the game with whatever EndGame_Message holds, Start's
        // default unless fuel ran out; every such contact calls EndGame again.
        if (other.gameObject.tag == "boundry" || other.gameObject.tag == "robo")
        {
            EndGame();
        }

        // DS_LVL is raised before Check_Winner, which receives the new level. A time is saved as
        // the lane record only when above 0 and at most 27.57, and GoalId rises to 1 only for such
        // a time above 22. Example: 25.3 is saved and sets GoalId to 1 if it was below 1; 20.0 is
        // saved without touching GoalId; 30 is not saved.
        if (other.gameObject.tag == "win")
        {
            Communication.InfoControl.DS_LVL++;

            DS_L1_GameController.ins.Check_Winner(Communication.InfoControl.DS_LVL);
            if (RaceTime_Record > 0 && RaceTime_Record <= 27.57f)
            {
                Communication.InfoControl.gameStats.AddLaneRecord(1, RaceTime_Record);
                Communication.InfoControl.gameStats.Race_Lap_Time = RaceTime_Record;
                if (RaceTime_Record > 22 && Communication.InfoControl.GoalId < 1)
                {
                    Communication.InfoControl.GoalId = 1;
                }
            }
            // Fuel left, server sync, save and credits UI run on every win, whether or not a time
            // was recorded.
            Communication.InfoControl.gameStats.Fuel_Units_Left = Allowed_Move_Count;
            Communication.InfoControl.webAPIServives.sync(1);
            Communication.InfoControl.Save();
            DS_L1_GameController.ins.UpdateChaseCredits_UI();
            // Shows the float's default text, unlike the two-decimal sector display below.
            DS_L1_GameController.ins.ShowWinner(true, RaceTime_Record.ToString());
        }
        else if (other.gameObject.tag == "wp")
        {
            // Part of the else-if with win, so only a collider tagged wp updates CurruntPolygon.
            CurruntPolygon = other.gameObject.transform;
        }

        // Shows WP_Win_1_2 regardless of level or step, unlike Steering_Btn_Normal_Mat.
        if (other.gameObject.tag == "pit_r")
        {
            WP_Win_1_2.SetActive(true);
        }
        // Matched by object name, not tag. Sector time is 6250 / Speed in float arithmetic: Speed
        // 250 gives 25.00, Speed 200 gives 31.25. To pass the win check's 27.57 bound, the last
        // sector before the win must be entered at Speed of about 226.7 or more; above 22 means
        // below about 284.1.
        if(other.name == "sectorTrigger")
        {
            int dist = 25 * 250;
            float speed = Speed;
            // At Speed 0 the float division gives positive infinity, which never beats TrackRecord
            // and fails the win check's upper bound.
            float timeTakenInSector = dist / speed;
            // TrackRecord only ever drops here, while YourRecord shows this pass's time with two
            // decimals even when it is slower.
            if(timeTakenInSector < DS_L1_GameController.ins.TrackRecord)
            {
                DS_L1_GameController.ins.TrackRecord = timeTakenInSector;
            }
            RaceTime_Record = timeTakenInSector;
            DS_L1_GameController.ins.YourRecord.GetComponent<TextMesh>().text = timeTakenInSector.ToString("00.00");
            DS_L1_GameController.ins.UpdateSectorRecords();
        }
    }
}
