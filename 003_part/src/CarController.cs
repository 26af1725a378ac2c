/*
 * Runs a turn-based car that moves between waypoints. Every key or 3D button press becomes a code
 * string for Steering_Btn_Call. If the car is idle and not crashed, that method hands a path code
 * and Gear_Multiplyer to Path_Detector, updates the speed average and the move budget, and at
 * scripted steps raises Game_Controller.ins.Sequence_no and lights the next expected button. The S
 * and B codes move the gear one step around CG and hide or show the turn and lane-shift buttons,
 * and the crash count tightens which lane shifts survive. Update and LateUpdate animate yaw,
 * wheels, steering, the move-indicator lights and the camera. Trigger callbacks track the current
 * waypoint and finish line, and crashes end the run through EndGame or, from DS_LVL 2 up, escalate
 * through CrashRules.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarController : MonoBehaviour
{
    /// <summary>
    /// Singleton handle. OnTriggerEnter reads CarBodyInner and Goline through it, so it must point
    /// at the instance that owns those references.
    /// </summary>
    public static CarController ins;

    /// <summary>
    /// Only one body is active at a time: TopViewButton swaps them, and EndGame forces the outer
    /// one on for the crash sequence.
    /// </summary>
    [Header("Car Bodies")]
    public GameObject CarBodyInner;
    public GameObject CarBodyOuter;
    /// <summary>
    /// EndGame turns CarCamera off and CrashCamera on. Otherwise LateUpdate eases CarCamera toward
    /// CP_Inner or CP_Outer every frame.
    /// </summary>
    public GameObject CarCamera;
    public GameObject CrashCamera;
    public GameObject CP_Inner;
    public GameObject CP_Outer;
    /// <summary>
    /// TopViewButton toggles this. When true, the outer body is shown and the camera targets
    /// CP_Outer. When false, the inner body is shown and the camera follows CP_Inner. Start sets it
    /// true just before calling TopViewButton, so play begins with it false.
    /// </summary>
    public bool IsInnerView;
    /// <summary>
    /// Set by wait_endgame after the body's gravity is enabled. While it is true, LateUpdate spins
    /// the outer body's first child.
    /// </summary>
    public bool StartRolling;
    /// <summary>
    /// Offset added to the outer body's position when wait_endgame places CrashCamera, component by
    /// component.
    /// </summary>
    public Vector3 CrashCamDistance;

    [Header("Scripts")]
    public Car_Path_Follow CarMovement;
    public Path_Detector Path;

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
    /// Gate for Move_Car: while false, CarMovement.Move is not called.
    /// </summary>
    public bool IsValidMove;

    /// <summary>
    /// Every 3D button renderer is assigned one of these two Material objects directly, so they are
    /// shared. Setting their mainTexture in the S and B cases therefore changes every button at
    /// once, and Start puts the normal texture back on both.
    /// </summary>
    [Header("Switching Materials For Buttons")]
    public Material Button_Mat;
    public Material Button_Mat_Pressed;
    public Texture RearGearButton_Texture;
    public Texture NormalGearButton_Texture;
    /// <summary>
    /// Becomes true when a gear change lands on 6 through S or on 0 through B, and false when one
    /// lands elsewhere. While true, F uses the Rear_F path with a negative speed step, L1 and R1
    /// work only at DS_LVL 2 with rear paths, and the turn pair stays hidden.
    /// </summary>
    public bool IsRearGear;

    /// <summary>
    /// Gear_Multiplyer goes with every Assign_Path call and every Calculate_Speed call. S and B
    /// raise or lower it by one, but only inside the PG..NG window that Check_Gear_Limit builds
    /// from CG.
    /// </summary>
    [Header("Car Controlls")]
    public int Gear_Multiplyer;
    /// <summary>
    /// CG is written only by UpdateGear, which copies Gear_Multiplyer. Check_Gear_Limit derives PG
    /// and NG from it. When Gear_Multiplyer equals CG again, the hidden steering buttons are
    /// brought back.
    /// </summary>
    public int CG;
    public int NG;
    public int PG;
    bool IsSpeeder;
    bool IsBreaker;
    /// <summary>
    /// Target yaw in degrees for the car body. Rotate_Car sets it to the current yaw plus or minus
    /// 60, and RoundingRotation snaps it. Update slerps toward it while IsRotating, and
    /// Reset_Position_AfterCrash snaps to it at once.
    /// </summary>
    public float Rotate_Angle;
    bool IsRotating;
    public GameObject Tyer_L;
    public GameObject Tyer_R;
    public GameObject Steering_GO;
    /// <summary>
    /// Only ever 0, -30 or 30. Rotate_Tires forces the side, and Reset_Tyer_Rotation zeroes it.
    /// </summary>
    float Tyer_angle;
    bool IsTyerTurning;
    bool IsLeftTyer;

    /// <summary>
    /// Text shown by Game_Controller.EndGame_UI at the end of wait_endgame. Start sets the default,
    /// and the fuel check in Steering_Btn_Call replaces it before calling EndGame.
    /// </summary>
    public string EndGame_Message;
    public bool IsGameEnd;
    /// <summary>
    /// Rises from 0 to at most 3 in CrashRules and is reset to 0 by EndGame. At 1 or more, a
    /// speed-up hides the lane-shift pair; at 2 or more, a slow-down does too; at 3 they stay
    /// hidden.
    /// </summary>
    public int CrashCount;
    
    /// <summary>
    /// Transform of the last "wp" trigger entered, or of a goline entered too far from Goline.
    /// Reset_Path_Detector puts the path detector back onto it.
    /// </summary>
    public Transform CurruntPolygon;
    /// <summary>
    /// Yaw for the path detector and for the outer camera during touch panning. Rotate_Car sets it
    /// to the detector's yaw plus or minus 60, and unlike Rotate_Angle it is not rounded.
    /// </summary>
    public float RotationAngle_WP;
    public GameObject Path_Detector;
    /// <summary>
    /// Set at scripted steps to a path code such as S, F, L, R, RF or TV; some steps leave it
    /// unchanged.
    /// </summary>
    public string Next_Path_Name;

    float z;

    /// <summary>
    /// MI_Btn_0 to MI_Btn_5 start lit and go dark one by one, and MI_Btn_6 is dark until the last
    /// step. Update steps through them.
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
    /// Seconds since the last indicator step. Update runs the next step once it exceeds 0.4 and
    /// then sets it back to 0.
    /// </summary>
    float MI_T;
    /// <summary>
    /// Index of the next indicator step, 0 to 6. It becomes 7 when step 6 runs, in the same step
    /// that clears IsMIOn.
    /// </summary>
    public int Currunt_MI;
    bool IsMIOn;
    public AudioClip MI_Warning_SFX;

    /// <summary>
    /// Both counters start at 1, in the field initialisers and again in Start. Moves_Count
    /// therefore never divides by zero, and the first real move is averaged with a virtual
    /// one-space move.
    /// </summary>
    [Header("Speed Calculation")]
    public float No_Of_Spaces_Moved = 1;
    public float Moves_Count = 1f;
    public float Speed;
    /// <summary>
    /// Move budget shown on Fuel_Indicator_Text. F, L1, L2, R1 and R2 each spend one, floored at 0.
    /// An empty budget ends the game only when DS_LVL is above 2.
    /// </summary>
    public float Allowed_Move_Count = 56;

    [Header("Audio Sources")]
    public AudioSource Crash_SFX;

    /// <summary>
    /// WP_Win_1_2 is hidden in Start and shown by Check_GoLine (lap other than 1 below or above
    /// level 2), by the "pit_r" trigger, and by Steering_Btn_Normal_Mat after step 40 at DS_LVL 0
    /// or 1.
    /// </summary>
    [Header("Win Checks")]
    public GameObject WP_Win_1_2;
    public GameObject Goline;
    public GameObject WP_Goline;

    /// <summary>
    /// smoothTime is the damping time for both SmoothDamp calls in LateUpdate, for position and for
    /// pitch.
    /// </summary>
    [Header("Camera Controls")]
    public float smoothTime = 0.3f;
    public float distance = 0.5f;
    /// <summary>
    /// SmoothDamp keeps its running speed in these ref variables between frames: yVelocity for
    /// pitch, velocity for camera position. Resetting them mid-ease would cause a visible jump.
    /// </summary>
    float yVelocity = 0.0f;
    float oldTouchDistance;
    Vector2 oldTouchVector;
    Vector3 hit_position = Vector3.zero;
    Vector3 current_position = Vector3.zero;
    Vector3 camera_position = Vector3.zero;
    Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Slot 0 holds the first finger's position from the previous drag frame. Slot 1 is only ever
    /// set to null, so slot 0 alone decides whether a drag is starting or continuing.
    /// </summary>
    Vector2?[] oldTouchPositions = new Vector2?[2];

    /// <summary>
    /// Only the first instance to wake is stored; later instances leave ins pointing at it.
    /// </summary>
    void Awake()
    {
        if (!ins)
            ins = this;
    }
    // Start is called before the first frame update
    void Start()
    {
        // Time.timeScale is global and survives scene loads. The WaitForSeconds waits in
        // Rotate_Wait and wait_endgame run on scaled time, so this gives them normal speed.
        Time.timeScale = 1;
        // Example with both counters at 1: a first move in gear 2 gives (1+2)/(1+1)*100 = 150 on
        // the speedometer.
        Moves_Count = 1;
        No_Of_Spaces_Moved = 1;
        // The fuel text shows the inspector budget from the first frame, before any move spends
        // it.
        Game_Controller.ins.Fuel_Indicator_Text.text = Allowed_Move_Count.ToString();
        EndGame_Message = "Wrong Move Try Again";
        // Set true so the TopViewButton call below toggles onto the inner body and leaves
        // IsInnerView false. TopViewButton also runs its step-41 block if Sequence_no already
        // stands at 41 here.
        IsInnerView = true;
        CrashCamera.SetActive(false);
        CarCamera.SetActive(true);
        StartRolling = false;
        // Check_GoLine at the end of Start can show this again, when DS_LVL is not 2 and DS_Lap is
        // not 1.
        WP_Win_1_2.SetActive(false);
        TopViewButton();
        // Seeds CG from the inspector gear, so the first S or B press works in a window one step
        // either side of it.
        UpdateGear();
        Crash_SFX.Stop();
        CarMovement.CheckCarMovement = false;
        // Both shared materials may still carry the rear texture from an earlier run, because
        // material changes made at runtime on shared assets are not undone automatically.
        Button_Mat.mainTexture = NormalGearButton_Texture;
        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
        // With false at level 2, this starts with Goline hidden and WP_Goline shown.
        Check_GoLine(false);
    }
        /// <summary>
        /// At DS_LVL 2, Active decides which of Goline and WP_Goline is shown, always exactly one.
        /// At other levels Active is ignored: WP_Win_1_2 is hidden on lap 1 and shown on any other
        /// lap. Start passes false, and OnTriggerExit passes true when the car leaves a "wpgoline"
        /// trigger.
        /// </summary>
        public void Check_GoLine(bool Active)
    {
        if(Communication.InfoControl.DS_LVL == 2)
        {
            if (Active)
            {
                Goline.SetActive(true);
                WP_Goline.SetActive(false);
            }
            else
            {
                Goline.SetActive(false);
                WP_Goline.SetActive(true);
            }
        }
        else
        {
            if(Communication.InfoControl.DS_Lap == 1)
            {
                WP_Win_1_2.SetActive(false);
            }
            else
            {
                WP_Win_1_2.SetActive(true);
            }
           

        }
            
    }
    /// <summary>
    /// Keeps a running average of spaces per move, times 100, shown with no decimals. Example from
    /// (1, 1): a move of 3 gives 4/2*100 = 200, then the indicator's Calculate_Speed(0) gives
    /// 4/3*100, shown as 133. Rear forward passes a negative value, so the sum and the speed can
    /// drop below zero.
    /// </summary>
    void Calculate_Speed(int CurruntSpaces)
    {
        No_Of_Spaces_Moved = No_Of_Spaces_Moved + CurruntSpaces;
        Moves_Count = Moves_Count + 1;
        Speed = (No_Of_Spaces_Moved / Moves_Count) * 100;
        Game_Controller.ins.HUD_Speedometer_text.text = Speed.ToString("F0");
    }
    /// <summary>
    /// Starts the light countdown that Update runs: six lights on, the seventh off, and any sound
    /// stopped through Game_Controller.StopSound. At DS_LVL 0 it does nothing, so no countdown and
    /// no extra zero-space move are recorded there.
    /// </summary>
    void Move_Indicator_Activate()
    {
      if(Communication.InfoControl.DS_LVL>= 1)
        {
            // Restarting at step 0 during a running countdown relights all six lights. Update then
            // carries on from whatever MI_T holds.
            Currunt_MI = 0;
            IsMIOn = true;
            Game_Controller.ins.StopSound();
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
    /// Snaps the path detector and the car straight to Rotate_Angle, without the slerp in Update.
    /// It then clears the speed and brake flags and restores normal time scale, so callers that
    /// slowed or paused time get it back here.
    /// </summary>
    public void Reset_Position_AfterCrash()
    {
            Path_Detector.transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
            this.transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
            IsSpeeder = false;
            IsBreaker = false;
            Time.timeScale = 1f;     

    }
    /// <summary>
    /// CG changes only here. Until this runs again, repeated S presses stop one gear above CG and
    /// repeated B presses stop one gear below it.
    /// </summary>
    public void UpdateGear()
    {
        CG = Gear_Multiplyer;
    }

    // Update is called once per frame
    void Update()
    {
        // While Rotate_Wait keeps IsRotating true for 1.5 s, the car eases toward Rotate_Angle by
        // 3*deltaTime of the remaining angle each frame. At 60 frames per second that is about 5
        // percent per frame.
        if (IsRotating)
        {
            this.transform.rotation = Quaternion.Slerp(this.transform.rotation, Quaternion.Euler(0, Rotate_Angle, 0), (Time.deltaTime * 3f));
            // Child index 1 of each tyre spins about X, with opposite signs on the two sides. Each
            // tyre object needs at least two children, or GetChild throws.
            Tyer_L.transform.GetChild(1).transform.Rotate(5, 0, 0);
            Tyer_R.transform.GetChild(1).transform.Rotate(-5, 0, 0);
        }
        // Update keeps calling Rotate_Tires until Reset_Tyer_Rotation clears the flag, 0.5 s into
        // Rotate_Wait.
        if (IsTyerTurning)
        {
            Rotate_Tires(IsLeftTyer);
        }
        // After EndGame, the outer body is also pushed along its own forward axis at one unit per
        // second, on top of the gravity and spin started in wait_endgame.
        if (IsGameEnd)
        {
            CarBodyOuter.transform.Translate(Vector3.forward * Time.deltaTime);

        }
        // Each time MI_T passes 0.4 s, one step runs and the timer restarts. Steps 0 to 5 turn
        // lights 0 to 5 off, and step 3 also starts the warning clip. Step 6 lights the seventh
        // light, stops the sound and records a zero-space move. Each step fires on the first frame
        // past 0.4 s, so a full run takes slightly over 2.8 s.
        if (IsMIOn)
        {
            MI_T = MI_T + Time.deltaTime;
            if (MI_T > .4f)
            {
                // Currunt_MI reaches 7 only in the step that also clears IsMIOn, so while the
                // countdown is on this guard always passes.
                if (Currunt_MI < 7)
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
                            // The warning clip starts at the midpoint of the countdown and is
                            // stopped by Game_Controller.StopSound in step 6.
                            Game_Controller.ins.PlaySound(MI_Warning_SFX, true);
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
                            Game_Controller.ins.StopSound();
                            // Counts an extra move of zero spaces, so each finished countdown
                            // pulls the average speed toward zero. Example: from (4, 2), speed
                            // goes from 200 to 133.
                            Calculate_Speed(0);
                            MI_T = 0;
                            Currunt_MI++;
                            IsMIOn = false;
                            break;
                    }
                }
            }

        }

        // Keyboard shortcuts feed codes into Steering_Btn_Call: W for F, A for L2, D for R2, Q for
        // L1, E for R1, R for S, F for B, Space for TV, Z and X for the mirrors, Tab for SP.
        // ResetMirror has no key. GetKeyDown fires once per press, so holding a key sends one
        // code.
        if (Input.GetKeyDown(KeyCode.W))
        {
            Steering_Btn_Call("F");
        }
        if (Input.GetKeyDown(KeyCode.A))
        {
            Steering_Btn_Call("L2");
        }
        if (Input.GetKeyDown(KeyCode.D))
        {
            Steering_Btn_Call("R2");
        }
        if (Input.GetKeyDown(KeyCode.Q))
        {
            Steering_Btn_Call("L1");
        }
        if (Input.GetKeyDown(KeyCode.E))
        {
            Steering_Btn_Call("R1");
        }
        if (Input.GetKeyDown(KeyCode.R))
        {
            Steering_Btn_Call("S");
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            Steering_Btn_Call("B");
        }
        if(Input.GetKeyDown(KeyCode.Space))
        {
            Steering_Btn_Call("TV");
        }
        if (Input.GetKeyDown(KeyCode.Z))
        {
            Steering_Btn_Call("LeftMirror");
        }
        if (Input.GetKeyDown(KeyCode.X))
        {
            Steering_Btn_Call("RightMirror");
        }
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            Steering_Btn_Call("SP");
        }
    }

    /// <summary>
    /// Unity calls this after every Update of the frame, so the camera easing here sees the yaw
    /// that Update has just applied.
    /// </summary>
    void LateUpdate()
    {
        // Wheels spin a fixed 10 degrees per frame while CarMovement reports movement, so the
        // visible spin rate depends on the frame rate.
        if (CarMovement.IsMoving)
        {
            Tyer_L.transform.GetChild(1).transform.Rotate(10, 0, 0);
            Tyer_R.transform.GetChild(1).transform.Rotate(-10, 0, 0);
        }
        if (StartRolling)
        {
            // The per-frame step is Time.time*0.05 degrees, so the roll speeds up with total play
            // time. Example: at 100 s it turns 5 degrees per frame, at 200 s 10 degrees.
            CarBodyOuter.transform.GetChild(0).transform.Rotate(Vector3.down * Time.time * .05f);
        }
        // With IsInnerView true, the outer body is shown. With no touches the camera eases to
        // CP_Outer. With two or more touches the first finger pans and the pitch eases toward 60
        // at yaw RotationAngle_WP. Exactly one touch matches neither branch and leaves the camera
        // where it is.
        if (IsInnerView)
        {
            if (Input.touchCount == 0)
            {
                // Clearing the stored finger makes the next multi-touch frame start a fresh drag.
                // Without it, the camera would jump by the distance moved while no finger was
                // down.
                oldTouchPositions[0] = null;
                oldTouchPositions[1] = null;
                CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Outer.transform.position, ref velocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Outer.transform.rotation, Time.deltaTime * 10);

            }
            else if (Input.touchCount > 1)
            {
                float newAngle;

                // Slot 1 is always null after this block, so this branch runs only when no drag is
                // stored, on the first multi-touch frame. Later frames take the pan branch.
                if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                {
                    oldTouchPositions[0] = Input.GetTouch(0).position;
                    oldTouchPositions[1] = null;
                }
                else
                {
                    Vector2 newTouchPosition = Input.GetTouch(0).position;

                    // Finger movement in pixels is scaled by Camera.main's orthographicSize over
                    // its pixel height, times 10, then mapped to CarCamera's local axes. The
                    // camera moves opposite to the finger. Example: 50 px with size 5 on a 1000 px
                    // screen moves 2.5 units. A camera tagged MainCamera must exist, or
                    // Camera.main is null.
                    CarCamera.transform.position += CarCamera.transform.TransformDirection(((Vector2)(oldTouchPositions[0] - newTouchPosition) * Camera.main.orthographicSize) / Camera.main.pixelHeight * 10);
                    oldTouchPositions[0] = newTouchPosition;
                }
                // SmoothDamp works on the raw euler x. Angles reported near 360 ease the long way
                // round toward 60.
                newAngle = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60, ref yVelocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Euler(newAngle, RotationAngle_WP, 0);
            }
        }
        else
        {

            // With IsInnerView false, the inner body is shown. The camera always eases to
            // CP_Inner, and touches only clear the drag state.
            if (Input.touchCount == 0)
            {
                oldTouchPositions[0] = null;
                oldTouchPositions[1] = null;
            }

            CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Inner.transform.position, ref velocity, smoothTime);
            // Rotation easing toward CP_Inner pauses for the whole 1.5 s that IsRotating stays
            // true during a turn.
            if (!IsRotating)
            {
               CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Inner.transform.rotation, Time.deltaTime * 10);
            }
        }
    }

    /// <summary>
    /// Toggles between the two bodies, passing the new view to Game_Controller.Show_Tv. When
    /// Sequence_no is 41, it also raises it to 42 and runs the tutorial wrap-up once. The TV case
    /// at step 40 calls this before raising the number to 41, so the wrap-up runs on the next
    /// toggle after that, not on the same press.
    /// </summary>
    public void TopViewButton()
    {
        if (IsInnerView)
        {
            CarBodyOuter.SetActive(false);
            CarBodyInner.SetActive(true);
            Game_Controller.ins.Show_Tv(false);
            IsInnerView = false;
        }
        else
        {
            CarBodyInner.SetActive(false);
            CarBodyOuter.SetActive(true);
            Game_Controller.ins.Show_Tv(true);
            IsInnerView = true;

        }

        if (Game_Controller.ins.Sequence_no == 41)
        {
            Debug.Log("Stoping Glow in Last sequence : 41");
            Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
            Game_Controller.ins.Glow_Idle();
            // At level 0 the wrap-up hides the information billboards. At level 2 it moves the run
            // to lap 2, which changes what Check_GoLine shows for WP_Win_1_2 on its next call.
            if (Communication.InfoControl.DS_LVL == 0)
            {
                Game_Controller.ins.Information_Billboards.SetActive(false);
            }

            if (Communication.InfoControl.DS_LVL == 2)
            {
                Communication.InfoControl.DS_Lap = 2;
            }
            // The path destination marker is turned off once the scripted steps are over.
            Path.DeactiveDest();
        }

    }

    /// <summary>
    /// Forces Tyer_angle to -30 for left or 30 for right whenever it sits on the wrong side of that
    /// value. The steering wheel then eases toward a fixed 22-degree tilt with roll opposite the
    /// tyre angle, and both tyres ease toward the yaw, each by 3*deltaTime per frame. Update calls
    /// it every frame while IsTyerTurning.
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

        Steering_GO.transform.localRotation = Quaternion.Slerp(Steering_GO.transform.localRotation, Quaternion.Euler(22, 0, -Tyer_angle), Time.deltaTime * 3f);

        Tyer_L.transform.localRotation = Quaternion.Slerp(Tyer_L.transform.localRotation, Quaternion.Euler(0, Tyer_angle, 0), (Time.deltaTime * 3f));
        Tyer_R.transform.localRotation = Quaternion.Slerp(Tyer_R.transform.localRotation, Quaternion.Euler(0, Tyer_angle, 0), (Time.deltaTime * 3f));

    }

    /// <summary>
    /// Snaps the steering wheel to its rest tilt and both tyres straight, rather than easing, and
    /// stops Update from calling Rotate_Tires.
    /// </summary>
    void Reset_Tyer_Rotation()
    {
        IsTyerTurning = false;
        Tyer_angle = 0;
        Steering_GO.transform.localEulerAngles = new Vector3(22, 0, 0);
        Tyer_L.transform.localEulerAngles = Vector3.zero;
        Tyer_R.transform.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// Snaps CarRotation to the nearer multiple of Round_Multiplyer and stores it in Rotate_Angle.
    /// With Rotate_Car's 60, the bands are open ranges from (-60,0) up to (360,420). A value
    /// exactly at a half point goes to the lower end. A value already on a multiple, or outside
    /// -60..420, matches no band and leaves Rotate_Angle as CarRotation, which Rotate_Car has just
    /// stored there.
    /// </summary>
    void RoundingRotation(float CarRotation, float Round_Multiplyer)
    {
        float FLimit = 0;
        float FLimitHalf = FLimit - 30;

        float CLimit = -60;

        // The first band has fixed limits and maps its lower half to 300, the same heading as -60.
        // Example: a left turn from yaw 10 gives -50, which is not above -30, so 300; from 40 it
        // gives -20, so 0.
        if ( CarRotation> CLimit && CarRotation < FLimit)
        { 
            if (CarRotation > FLimitHalf)
            {
                Rotate_Angle = FLimit;
            }
            else
            {
                Rotate_Angle = 300;
            }

            Debug.Log("Rounding Rotation 0 : " + CLimit + " " + FLimitHalf + " " + FLimit + " Rotate_Angle : " + Rotate_Angle);
        }

        // Each later band starts where the previous one ended and is Round_Multiplyer wide. Its
        // half point lies Round_Multiplyer/2 past the start, accumulated through the *Half
        // variables. Example with 60: (0,60) splits at 30, (60,120) at 90.
        float T0Limit = Round_Multiplyer;
        float T0LimitHalf = T0Limit / 2;


        float TLimit = 0;
        float TLimitHalf = TLimit + (Round_Multiplyer / 2);

        // Example: a left turn from yaw 95 gives 35, which is above 30, so Rotate_Angle becomes
        // 60.
        if ( CarRotation> TLimit && CarRotation < T0Limit)
        {
           if (CarRotation > T0LimitHalf)
            {
                Rotate_Angle = T0Limit;
            }
            else
            {
                Rotate_Angle = TLimit;
            }

            Debug.Log("Rounding Rotation 1 : " + TLimit + " " +TLimitHalf + " " +T0Limit + " Rotate_Angle : " + Rotate_Angle);
        }

        float F0Limit = T0Limit + Round_Multiplyer;
        float F0LimitHalf = T0LimitHalf + Round_Multiplyer;


        float FLimit0 = T0Limit;
        float FLimitHalf0 = FLimit0 + (Round_Multiplyer / 2);

        if ( CarRotation> FLimit0 && CarRotation < F0Limit)
        {
            if (CarRotation > F0LimitHalf)
            {
                Rotate_Angle = F0Limit;
            }
            else
            {
                Rotate_Angle = FLimit0;
            }

            Debug.Log("Rounding Rotation 2 : " + FLimit0+" "+ FLimitHalf0+" "+ F0Limit + " Rotate_Angle : " + Rotate_Angle);
        }

        float S0Limit = F0Limit + Round_Multiplyer;
        float S0LimitHalf = F0LimitHalf + Round_Multiplyer;


        float SLimit0 = F0Limit;
        float SLimitHalf0 = SLimit0 + (Round_Multiplyer / 2);

        if ( CarRotation> SLimit0 && CarRotation < S0Limit)
        {
            if (CarRotation > S0LimitHalf)
            {
                Rotate_Angle = S0Limit;
            }
            else
            {
                Rotate_Angle = SLimit0;
            }

            Debug.Log("Rounding Rotation 3 : " + SLimit0 + " " + SLimitHalf0 + " " + S0Limit + " Rotate_Angle : " + Rotate_Angle);
        }

        float E0Limit =  S0Limit + Round_Multiplyer;
        float E0LimitHalf = S0LimitHalf + Round_Multiplyer;


        float ELimit0 = S0Limit;
        float ELimitHalf0 = ELimit0 + (Round_Multiplyer / 2);

        if( CarRotation > ELimit0 && CarRotation < E0Limit)
        {
            if (CarRotation > E0LimitHalf)
            {
                Rotate_Angle = E0Limit;
            }
            else
            {
                Rotate_Angle = ELimit0;
            }

            Debug.Log("Rounding Rotation 4 : " + FLimit0 + " " + FLimitHalf0 + " " + F0Limit + " Rotate_Angle : " + Rotate_Angle);
        }

        float Left0Limit = E0Limit + Round_Multiplyer;
        float Left0LimitHalf = E0LimitHalf + Round_Multiplyer;


        float LeftLimit0 = E0Limit;
        float LeftLimitHalf0 = LeftLimit0 + (Round_Multiplyer / 2);

        if ( CarRotation> LeftLimit0 && CarRotation < Left0Limit)
        {

            if (CarRotation > Left0LimitHalf)
            {
                Rotate_Angle = Left0Limit;
            }
            else
            {
                Rotate_Angle = LeftLimit0;
            }

            Debug.Log("Rounding Rotation 5 : " + LeftLimit0 + " " + Left0LimitHalf + " " + Left0Limit + " Rotate_Angle : " + Rotate_Angle);

        }

        float L0Limit = Left0Limit + Round_Multiplyer;
        float L0LimitHalf = Left0LimitHalf + Round_Multiplyer;


        float LLimit0 = Left0Limit;
        float LLimitHalf0 = LLimit0 + (Round_Multiplyer / 2);

        if ( CarRotation> LLimit0 && CarRotation < L0Limit)
        {
            if (CarRotation > L0LimitHalf)
            {
                Rotate_Angle = L0Limit;
            }
            else
            {
                Rotate_Angle = LLimit0;
            }

            Debug.Log("Rounding Rotation 6 : " + LLimit0 + " " + LLimitHalf0 + " " + L0Limit + " Rotate_Angle : " + Rotate_Angle);
        }

        float R0Limit = L0Limit + Round_Multiplyer;
        float R0LimitHalf = L0LimitHalf + Round_Multiplyer;


        float RLimit0 = L0Limit;
        float RLimitHalf0 = RLimit0 + (Round_Multiplyer / 2);

        // Values in (360,420) above 390 become Round_Multiplyer itself: 60 rather than 420, the
        // same heading once wrapped. Values up to 390 become 360. Example: a right turn from yaw
        // 358 gives 418, then 60.
        if ( CarRotation > RLimit0 && CarRotation < R0Limit)
        {
            if (CarRotation > R0LimitHalf)
            {
                Rotate_Angle = Round_Multiplyer;
            }
            else
            {
                Rotate_Angle = RLimit0;
            }

            Debug.Log("Rounding Rotation 7 : " + RLimit0 + " " + RLimitHalf0 + " " + R0Limit + " Rotate_Angle : " + Rotate_Angle);
        }
    }
    /// <summary>
    /// Reads the current world yaw of the car and of the path detector, both in 0..360 from
    /// eulerAngles, and offsets each by 60 degrees. Only the car target is snapped by
    /// RoundingRotation. Rotate_Wait then animates the turn, and Update does the slerp.
    /// </summary>
    void Rotate_Car(bool IsLeft)
    {
        float Angle = this.transform.rotation.eulerAngles.y;            

            float PAngle = this.Path_Detector.transform.rotation.eulerAngles.y;
           
        if (IsLeft)
        {
            Rotate_Angle = Angle - 60;
            RotationAngle_WP = PAngle - 60;
        }
        else
        {
            Rotate_Angle = Angle + 60;
            RotationAngle_WP = PAngle + 60;
        }

        RoundingRotation(Rotate_Angle, 60);

        Debug.Log("Changing rotation angle : " + Rotate_Angle);
        StartCoroutine(Rotate_Wait(IsLeft));
    }

    /// <summary>
    /// Keeps IsRotating true for 1.5 s of scaled time and straightens the tyres after the first 0.5
    /// s. Reset_Path_Detector does nothing, and the inner camera stops easing its rotation, for the
    /// whole span. A second turn started inside that window clears the flag at the first
    /// coroutine's deadline.
    /// </summary>
    IEnumerator Rotate_Wait(bool IsLeft)
    {
        IsRotating = true;
        yield return new WaitForSeconds(.5f);
        Reset_Tyer_Rotation();
        yield return new WaitForSeconds(1f);
        IsRotating = false;
    }
    /// <summary>
    /// Sets PG one below CG and NG one above, kept within 0..6. CG 0 gives 0 and 1, CG 3 gives 2
    /// and 4, CG 6 gives 5 and 6. A CG outside 0..6 leaves PG and NG as they were.
    /// </summary>
    void Check_Gear_Limit()
    {
        if (CG == 0)
        {
            PG = 0;
            NG = 1;
        }
        else if (CG == 1)
        {
            PG = 0;
            NG = 2;
        }
        else if (CG == 2)
        {
            PG = 1;
            NG = 3;
        }
        else if (CG == 3)
        {
            PG = 2;
            NG = 4;
        }
        else if (CG == 4)
        {
            PG = 3;
            NG = 5;
        }
        else if (CG == 5)
        {
            PG = 4;
            NG = 6;
        }
        else if (CG == 6)
        {
            PG = 5;
            NG = 6;
        }
    }

    /// <summary>
    /// Group 0 is the turn pair L2/R2 and group 1 the lane-shift pair L1/R1. Each call sets the
    /// parent objects of both 3D buttons and Game_Controller's matching UI buttons active or
    /// inactive together. Any other number does nothing.
    /// </summary>
    public void Deativate_Steering_Btn(int Button_No, bool show)
    {
        if (Button_No == 0)
        {
            Turn_Left_Btn_L2.transform.parent.gameObject.SetActive(show);
            Turn_Right_Btn_R2.transform.parent.gameObject.SetActive(show);
            Game_Controller.ins.L2_Button.gameObject.SetActive(show);
            Game_Controller.ins.R2_Button.gameObject.SetActive(show);
        }
        if (Button_No == 1)
        {
            Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive(show);
            Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive(show);
            Game_Controller.ins.L1_Button.gameObject.SetActive(show);
            Game_Controller.ins.R1_Button.gameObject.SetActive(show);
        }
    }
    /// <summary>
    /// Single entry point for every control code. While the car moves, a press is ignored entirely.
    /// Otherwise buttons return to the unpressed material and Look_OpenX runs even after a crash,
    /// but the move itself is taken only when Game_Controller reports no crash.
    /// </summary>
    public void Steering_Btn_Call(string ButtonName)
    {

        if (!CarMovement.IsMoving)
        {
            Steering_Btn_Normal_Mat();
            Game_Controller.ins.Look_Scr.Look_OpenX();

            if (!Game_Controller.ins.IsCrashed)
            {          

            // Above DS_LVL 2, an empty move budget ends the run with the fuel message before any
            // code is handled, mirrors and TV included. The early return also skips clearing
            // CheckCarMovement.
            if(Communication.InfoControl.DS_LVL >2)
            {
                if (Allowed_Move_Count <= 0)
                {
                    EndGame_Message = "Out of \n Fuel !!!";
                    EndGame();
                    Game_Controller.ins.Fuel_Indicator_Text.text = Allowed_Move_Count.ToString();
                    return;
                }
            }


           

            // Below free play (Sequence_no above 40), each code acts only at its scripted steps: F
            // 1,7,8,11,14,16,18,19,20,23,29,39; S 2,12,22,24,34; L1 3; L2 4,21; B 5,28,38; R1
            // 6,13,25,30,31,35,37; R2 9,10,15,17,26,27,32,33; TV 40. Each step raises Sequence_no
            // and passes Activate_Sequence the code the next step accepts.
            switch (ButtonName)
                {
                    case "LeftMirror":
                        // Mirror codes turn only CP_Inner, so they affect only the inner camera
                        // view: 30 degrees of yaw either side and an 18-degree tilt, with
                        // ResetMirror returning to straight ahead. These codes fall through to
                        // clearing CheckCarMovement like any other.
                        CP_Inner.transform.localRotation = Quaternion.Euler(18, -30, 0);
                        break;
                    case "RightMirror":
                        CP_Inner.transform.localRotation = Quaternion.Euler(18, 30, 0);
                        break;
                    case "ResetMirror":
                        CP_Inner.transform.localRotation = Quaternion.Euler(18, 0, 0);
                        break;
                    case "F":
                        // In a rear gear, F is tied to no step. It uses the Rear_F path and
                        // subtracts the gear value from the speed sum, so for example gear 6
                        // lowers the sum by 6.
                        if (IsRearGear)
                        {
                            Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Path.Assign_Path("Rear_F", Gear_Multiplyer);// Rear Forward
                            Calculate_Speed(-Gear_Multiplyer);
                            Game_Controller.ins.lap_2_seq();
                        }
                        else
                        {
                            // Free play is a separate if from the step chain below. A press at
                            // step 41 or later runs only this block, while a press at a step not
                            // listed for F runs neither block, yet still starts the indicator and
                            // spends a move.
                            if (Game_Controller.ins.Sequence_no > 40)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                Game_Controller.ins.lap_2_seq();
                            }
                            // Step 1: first forward move; it points the tutorial at the S code.
                            if (Game_Controller.ins.Sequence_no == 1)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                 Next_Path_Name = "S";
                                Game_Controller.ins.Sequence_no++;
                                Game_Controller.ins.Activate_Sequence ("S");
                            }
                            else if (Game_Controller.ins.Sequence_no == 7)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                  Next_Path_Name = "F";
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("F");
                                // The path codes given to Move_Destination_Effect preview the
                                // following step's move, for example R before the R2 step.
                                Path.Move_Destination_Effect("F", Gear_Multiplyer, 1.5f);
                            }
                            else if (Game_Controller.ins.Sequence_no == 8)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                 Next_Path_Name = "R";
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("R2");

                                Path.Move_Destination_Effect("R", Gear_Multiplyer, 1.5f);
                            }
                            else if (Game_Controller.ins.Sequence_no == 11)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                 Next_Path_Name = "S";
                                Game_Controller.ins.Sequence_no++;
                                Game_Controller.ins.Activate_Sequence ("S");
                                Path.Move_Destination_Effect("F", Gear_Multiplyer, 1f);
                            }
                            else if (Game_Controller.ins.Sequence_no == 14)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("R2");
                                 Next_Path_Name = "R";
                                Path.Move_Destination_Effect("R", Gear_Multiplyer, 1.5f);
                            }
                            else if (Game_Controller.ins.Sequence_no == 16)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("R2");
                                 Next_Path_Name = "R";
                                Path.Move_Destination_Effect("R", Gear_Multiplyer, 1.5f);
                            }
                            else if (Game_Controller.ins.Sequence_no == 18)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                 Next_Path_Name = "F";
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("F");
                                Path.Move_Destination_Effect("F", Gear_Multiplyer, 1.5f);
                            }
                            else if (Game_Controller.ins.Sequence_no == 19)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                 Next_Path_Name = "F";
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("F");
                                Path.Move_Destination_Effect("F", Gear_Multiplyer, 1.5f);
                            }
                            else if (Game_Controller.ins.Sequence_no == 20)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                 Next_Path_Name = "L";
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("L2");
                                Path.Move_Destination_Effect("L", Gear_Multiplyer, 1.5f);
                            }
                            else if (Game_Controller.ins.Sequence_no == 23)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                 Next_Path_Name = "S";
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("S");
                                Path.Move_Destination_Effect("F", Gear_Multiplyer, 2f);
                            }
                            else if (Game_Controller.ins.Sequence_no == 29)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                Next_Path_Name = "RF";
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("R1");
                                Path.Move_Destination_Effect("RF", Gear_Multiplyer, 2f);
                            }
                            else if (Game_Controller.ins.Sequence_no == 39)
                            {
                                Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("F", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                 Next_Path_Name = "TV";
                                Game_Controller.ins.Sequence_no++;
                                Game_Controller.ins.Activate_Sequence ("TV");
                            // Invoke looks up LastMessageL1 by name, so renaming that method stops
                            // this from firing without any compile error.
                            Invoke("LastMessageL1", 1.5f);
                            }
                            // Runs for every non-rear F press, matched step or not, and only at
                            // DS_LVL 1 and up, because of the check inside.
                            Move_Indicator_Activate();
                        }
                    // Spending sits outside the rear and forward split, so every F press that gets
                    // past the crash and fuel checks costs one move.
                    if(Allowed_Move_Count>0)
                    {
                        Allowed_Move_Count--;
                        Game_Controller.ins.Fuel_Indicator_Text.text = Allowed_Move_Count.ToString();
                    }
                        break;
                    // S and B share a pattern. If the gear already equals CG, buttons are re-shown
                    // first. The gear then moves by one inside PG..NG, the shared texture and gear
                    // label change, and the turn pair is hidden. The lane-shift pair is hidden
                    // past a crash threshold, and both pairs return if the new gear equals CG.
                    // Example with CG 2: S gives 3 and hides turns, S again stays at 3, B returns
                    // to 2 and shows turns.
                    case "S":
                        IsSpeeder = true;
                        IsBreaker = false;
                        if (Game_Controller.ins.Sequence_no > 40)
                        {
                            Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Check_Gear_Limit();
                            // When the gear already equals CG, buttons are re-shown even if no
                            // change follows, for example when S is pressed at NG 6 while sitting
                            // on 6.
                            if (Gear_Multiplyer == CG)
                            {
                            Debug.Log("Same Gear in button S");
                               if(IsRearGear == false)
                            {
                                Deativate_Steering_Btn(0, true);
                            }
                                if (CrashCount <= 2)
                                {
                                    Deativate_Steering_Btn(1, true);
                                }
                            }

                            // NG comes from Check_Gear_Limit just above. Since CG changes only in
                            // UpdateGear, this allows at most one step up from CG.
                            if (Gear_Multiplyer < NG)
                            {
                                Gear_Multiplyer = Gear_Multiplyer + 1;
                                // Reaching 6 on the way up counts as a rear gear: the rear texture
                                // and the R label replace the number.
                                if (Gear_Multiplyer == 6)
                                {
                                Button_Mat.mainTexture = RearGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                Game_Controller.ins.Gear_txt("R");
                                 Deativate_Steering_Btn(0, false);
                                 IsRearGear = true;
                                }
                                else
                                {
                                Button_Mat.mainTexture = NormalGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                Game_Controller.ins.Gear_txt(Gear_Multiplyer.ToString());
                                 IsRearGear = false;
                                }
                             // Any gear change hides the turn pair, into a forward gear too, until
                             // a later press brings the gear back to CG.
                             Deativate_Steering_Btn(0, false);
                                // When speeding up, lane shift is lost from the first crash on,
                                // the stage CrashRules describes as losing speed-up in lane shift.
                                if (CrashCount >= 1)
                                {
                                    Deativate_Steering_Btn(1, false);
                                }

                                // Only a gear back at CG restores buttons. In a rear gear only the
                                // lane-shift pair can return, and only while CrashCount is 2 or
                                // less.
                                if (Gear_Multiplyer == CG)
                                {
                                    Debug.Log("Same Gear in button S");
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

                            // In free play each gear press goes to lap_2_seq with no step advance.
                            Game_Controller.ins.lap_2_seq();
                        }if (Game_Controller.ins.Sequence_no == 2)
                        {
                            // Steps 2, 12, 22, 24 and 34 repeat the free-play gear logic, then
                            // each advance with its own next code and destination effect.
                            Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Check_Gear_Limit();
                            if (Gear_Multiplyer == CG)
                            {
                            Debug.Log("Same Gear in button S");
                               if(IsRearGear == false)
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
                                Gear_Multiplyer = Gear_Multiplyer + 1;
                                if (Gear_Multiplyer == 6)
                                {
                                Button_Mat.mainTexture = RearGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                Game_Controller.ins.Gear_txt("R");
                                 Deativate_Steering_Btn(0, false);
                                 IsRearGear = true;
                                }
                                else
                                {
                                Button_Mat.mainTexture = NormalGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                Game_Controller.ins.Gear_txt(Gear_Multiplyer.ToString());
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

                             // Step 2 points the next step at L1 and previews the LF path.
                             Next_Path_Name = "LF";
                            Game_Controller.ins.Sequence_no++;
                            Game_Controller.ins.Activate_Sequence ("L1");
                            Path.Move_Destination_Effect("LF", Gear_Multiplyer, 0.1f);
                        }
                        else if (Game_Controller.ins.Sequence_no == 12)
                        {
                            Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Check_Gear_Limit();
                            if (Gear_Multiplyer == CG)
                            {
                            Debug.Log("Same Gear in button S");
                                if (IsRearGear == false)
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
                                Gear_Multiplyer = Gear_Multiplyer + 1;
                                if (Gear_Multiplyer == 6)
                                {
                                Button_Mat.mainTexture = RearGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                Game_Controller.ins.Gear_txt("R");
                                 Deativate_Steering_Btn(0, false);
                                 IsRearGear = true;
                                }
                                else
                                {
                                Button_Mat.mainTexture = NormalGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                Game_Controller.ins.Gear_txt(Gear_Multiplyer.ToString());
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

                            // Step 12 points the next step at R1.
                            Next_Path_Name = "RF";
                            Game_Controller.ins.Sequence_no++;
                            Game_Controller.ins.Activate_Sequence ("R1");
                            Path.Move_Destination_Effect("RF", Gear_Multiplyer, 0.1f);
                        }
                        else if (Game_Controller.ins.Sequence_no == 22)
                        {
                            Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Check_Gear_Limit();
                            if (Gear_Multiplyer == CG)
                            {
                            Debug.Log("Same Gear in button S");
                                if (IsRearGear == false)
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
                                Gear_Multiplyer = Gear_Multiplyer + 1;
                                if (Gear_Multiplyer == 6)
                                {
                                Button_Mat.mainTexture = RearGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                Game_Controller.ins.Gear_txt("R");
                                 Deativate_Steering_Btn(0, false);
                                 IsRearGear = true;
                                }
                                else
                                {
                                Button_Mat.mainTexture = NormalGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                Game_Controller.ins.Gear_txt(Gear_Multiplyer.ToString());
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

                            // Step 22 points the next step at F.
                            Next_Path_Name = "F";
                            Game_Controller.ins.Sequence_no++;
                            Game_Controller.ins.Activate_Sequence ("F");
                            Path.Move_Destination_Effect("F", Gear_Multiplyer, 0.1f);
                        }
                        else if (Game_Controller.ins.Sequence_no == 24)
                        {
                            Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Check_Gear_Limit();
                            if (Gear_Multiplyer == CG)
                            {
                            Debug.Log("Same Gear in button S");
                                if (IsRearGear == false)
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
                                Gear_Multiplyer = Gear_Multiplyer + 1;
                                if (Gear_Multiplyer == 6)
                                {
                                Button_Mat.mainTexture = RearGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                Game_Controller.ins.Gear_txt("R");
                                 Deativate_Steering_Btn(0, false);
                                 IsRearGear = true;
                                }
                                else
                                {
                                Button_Mat.mainTexture = NormalGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                Game_Controller.ins.Gear_txt(Gear_Multiplyer.ToString());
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

                            // Step 24 points the next step at R1.
                            Next_Path_Name = "RF";
                            Game_Controller.ins.Sequence_no++;
                            Game_Controller.ins.Activate_Sequence ("R1");

                            Path.Move_Destination_Effect("RF", Gear_Multiplyer, 0.1f);
                        }
                        else if (Game_Controller.ins.Sequence_no == 34)
                        {
                            Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Check_Gear_Limit();
                            if (Gear_Multiplyer == CG)
                            {
                            Debug.Log("Same Gear in button S");
                                if (IsRearGear == false)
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
                                Gear_Multiplyer = Gear_Multiplyer + 1;
                                if (Gear_Multiplyer == 6)
                                {
                                Button_Mat.mainTexture = RearGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                Game_Controller.ins.Gear_txt("R");
                                 Deativate_Steering_Btn(0, false);
                                 IsRearGear = true;
                                }
                                else
                                {
                                Button_Mat.mainTexture = NormalGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                Game_Controller.ins.Gear_txt(Gear_Multiplyer.ToString());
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

                            // Step 34 points the next step at R1, the step that then skips to 37.
                            Next_Path_Name = "RF";
                            Game_Controller.ins.Sequence_no++;
                            Game_Controller.ins.Activate_Sequence ("R1");
                            Path.Move_Destination_Effect("RF", Gear_Multiplyer, 0.1f);
                        }
                        break;
                    // Brake mirrors S downward, using PG as the floor.
                    case "B":
                        IsBreaker = true;
                        IsSpeeder = false;
                        if (Game_Controller.ins.Sequence_no > 40)
                        {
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

                            // PG comes from Check_Gear_Limit. Example: CG 1 gives PG 0, so one B
                            // from gear 1 reaches 0 and rear gear.
                            if (Gear_Multiplyer > PG)
                            {

                                Gear_Multiplyer = Gear_Multiplyer - 1;
                                // Reaching 0 on the way down counts as a rear gear. The turn pair
                                // is hidden just below by the general hide, because every gear
                                // change does that.
                                if (Gear_Multiplyer == 0)
                                {
                                Button_Mat.mainTexture = RearGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                Game_Controller.ins.Gear_txt("R");
                                 IsRearGear = true;
                                }
                                else
                                {
                                Button_Mat.mainTexture = NormalGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                Game_Controller.ins.Gear_txt(Gear_Multiplyer.ToString());
                                 IsRearGear = false;
                                }

                                Deativate_Steering_Btn(0, false);
                                // When slowing down, lane shift is lost only from the second crash
                                // on, one crash later than for speeding up.
                                if (CrashCount >= 2)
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

                            Game_Controller.ins.lap_2_seq();
                        }
                        // Step 5 points the next step at R1.
                        if (Game_Controller.ins.Sequence_no == 5)
                        {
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

                            if (Gear_Multiplyer > PG)
                            {
                                Gear_Multiplyer = Gear_Multiplyer - 1;
                                if (Gear_Multiplyer == 0)
                                {
                                Button_Mat.mainTexture = RearGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                Game_Controller.ins.Gear_txt("R");
                                 IsRearGear = true;
                                }
                                else
                                {
                                Button_Mat.mainTexture = NormalGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                Game_Controller.ins.Gear_txt(Gear_Multiplyer.ToString());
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
                                        {
                                            Deativate_Steering_Btn(0, true);
                                        }
                                        if (CrashCount <= 2)
                                        {
                                            Deativate_Steering_Btn(1, true);
                                        }
                                    }
                            }

                             // The preview shows the RF path that the R1 step will take.
                             Next_Path_Name = "RF";
                            Game_Controller.ins.Sequence_no++;
                            Game_Controller.ins.Activate_Sequence ("R1");
                            Path.Move_Destination_Effect("RF", Gear_Multiplyer, 0.1f);
                        }
                        else if (Game_Controller.ins.Sequence_no == 28)
                        {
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

                            if (Gear_Multiplyer > PG)
                            {
                                Gear_Multiplyer = Gear_Multiplyer - 1;
                                if (Gear_Multiplyer == 0)
                                {
                                Button_Mat.mainTexture = RearGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                Game_Controller.ins.Gear_txt("R");
                                 IsRearGear = true;
                                }
                                else
                                {
                                Button_Mat.mainTexture = NormalGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                Game_Controller.ins.Gear_txt(Gear_Multiplyer.ToString());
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
                                        {
                                            Deativate_Steering_Btn(0, true);
                                        }
                                        if (CrashCount <= 2)
                                        {
                                            Deativate_Steering_Btn(1, true);
                                        }
                                    }
                            }

                             // Step 28 points the next step at F.
                             Next_Path_Name = "F";
                            Game_Controller.ins.Sequence_no++;
                            Game_Controller.ins.Activate_Sequence ("F");
                            Path.Move_Destination_Effect("F", Gear_Multiplyer, 0.1f);
                        }
                        else if (Game_Controller.ins.Sequence_no == 38)
                        {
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

                            if (Gear_Multiplyer > PG)
                            {
                                Gear_Multiplyer = Gear_Multiplyer - 1;
                                if (Gear_Multiplyer == 0)
                                {
                                Button_Mat.mainTexture = RearGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                                Game_Controller.ins.Gear_txt("R");
                                 IsRearGear = true;
                                }
                                else
                                {
                                Button_Mat.mainTexture = NormalGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                Game_Controller.ins.Gear_txt(Gear_Multiplyer.ToString());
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
                                        {
                                            Deativate_Steering_Btn(0, true);
                                        }
                                        if (CrashCount <= 2)
                                        {
                                            Deativate_Steering_Btn(1, true);
                                        }
                                    }
                            }

                             // Step 38 points the next step at F, the step-39 forward move.
                             Next_Path_Name = "F";
                            Game_Controller.ins.Sequence_no++;
                            Game_Controller.ins.Activate_Sequence ("F");
                            Path.Move_Destination_Effect("F", Gear_Multiplyer, 0.1f);
                        }
                        break;
                    case "L1":
                       
                        // A forward lane shift uses LF. In a rear gear, L1 works only at DS_LVL 2
                        // with the Rear_L path, and it never advances the tutorial or starts the
                        // indicator.
                        if (IsRearGear == false)
                        {
                            if (Game_Controller.ins.Sequence_no > 40)
                            {
                                Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("LF", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                Game_Controller.ins.lap_2_seq();
                            }
                            // Step 3 is the only scripted L1 step; it points the tutorial at L2.
                            if (Game_Controller.ins.Sequence_no == 3)
                            {
                                Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("LF", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                Next_Path_Name = "L";
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("L2");
                                Path.Move_Destination_Effect("L", Gear_Multiplyer, 1.5f);

                            }
                            Move_Indicator_Activate();
                        }
                        else
                        {
                            if (Communication.InfoControl.DS_LVL == 2)
                            {
                                Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("Rear_L", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                Game_Controller.ins.lap_2_seq();
                            }
                        }
                        // Spent whether or not any branch above moved the car, for example a rear
                        // L1 press below level 2.
                        if (Allowed_Move_Count > 0)
                        {
                            Allowed_Move_Count--;
                            Game_Controller.ins.Fuel_Indicator_Text.text = Allowed_Move_Count.ToString();
                        }
                        break;
                    case "L2":
                      
                        // A turn starts Rotate_Car, which records the new yaw targets and starts
                        // Rotate_Wait, and sets the tyres steering before the L path is assigned.
                        // L2 checks no gear; S and B hide its buttons instead.
                        if (Game_Controller.ins.Sequence_no > 40)
                        {
                            Turn_Left_Btn_L2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Rotate_Car(true);
                            IsLeftTyer = true;
                            IsTyerTurning = true;
                            Path.Assign_Path("L", Gear_Multiplyer);
                            Calculate_Speed(Gear_Multiplyer);
                            Game_Controller.ins.lap_2_seq();
                           
                        }

                        if (Game_Controller.ins.Sequence_no == 4)
                        {
                            // At level 2, step 4 also turns on Game_Controller's AI_Control and
                            // Robot objects.
                            if ( Communication.InfoControl.DS_LVL == 2)
                            {
                                Game_Controller.ins.AI_Control.SetActive(true);
                                Game_Controller.ins.Robot.SetActive(true);
                            }
                            Turn_Left_Btn_L2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Rotate_Car(true);
                            IsLeftTyer = true;
                            IsTyerTurning = true;
                            Path.Assign_Path("L", Gear_Multiplyer);
                            Calculate_Speed(Gear_Multiplyer);
                             Next_Path_Name = "B";
                            Game_Controller.ins.Sequence_no++;
                            Game_Controller.ins.Activate_Sequence ("B");
                            Path.Move_Destination_Effect("F", Gear_Multiplyer, 0.5f);
                        }
                        else if (Game_Controller.ins.Sequence_no == 21)
                        {
                            Turn_Left_Btn_L2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Rotate_Car(true);
                            IsLeftTyer = true;
                            IsTyerTurning = true;
                            Path.Assign_Path("L", Gear_Multiplyer);
                            Calculate_Speed(Gear_Multiplyer);
                             Next_Path_Name = "S";
                            Game_Controller.ins.Sequence_no++;
                            Game_Controller.ins.Activate_Sequence ("S");
                            Path.Move_Destination_Effect("F", Gear_Multiplyer, 1.5f);
                        }
                        // Unlike F, L1 and R1, this runs for L2 presses in any gear.
                        Move_Indicator_Activate();
                        if (Allowed_Move_Count > 0)
                        {
                            Allowed_Move_Count--;
                            Game_Controller.ins.Fuel_Indicator_Text.text = Allowed_Move_Count.ToString();
                        }
                        break;
                    case "R1":
                     
                        // Mirrors L1: RF forward, and Rear_R only at DS_LVL 2 in a rear gear.
                        if (IsRearGear == false)
                        {
                            if (Game_Controller.ins.Sequence_no > 40)
                            {
                                Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("RF", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                Game_Controller.ins.lap_2_seq();
                            }
                            // Step 6 advances to F without setting Next_Path_Name.
                            if (Game_Controller.ins.Sequence_no == 6)
                            {
                                Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("RF", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("F");
                                 Path.Move_Destination_Effect("F", Gear_Multiplyer, 1.5f);

                            }
                            else if (Game_Controller.ins.Sequence_no == 13)
                            {
                                Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("RF", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                 Next_Path_Name = "F";
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("F");
                                Path.Move_Destination_Effect("F", Gear_Multiplyer, 1.5f);

                            }
                            else if (Game_Controller.ins.Sequence_no == 25)
                            {
                                Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("RF", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                 Next_Path_Name = "R";
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("R2");
                                Path.Move_Destination_Effect("R", Gear_Multiplyer, 2f);

                            }
                            else if (Game_Controller.ins.Sequence_no == 30)
                            {
                                Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("RF", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                 Next_Path_Name = "RF";
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("R1");
                                Path.Move_Destination_Effect("RF", Gear_Multiplyer, 2f);

                            }
                            else if (Game_Controller.ins.Sequence_no == 31)
                            {
                                Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("RF", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                 Next_Path_Name = "R";
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                                Game_Controller.ins.Activate_Sequence ("R2");
                                Path.Move_Destination_Effect("R", Gear_Multiplyer, 2f);

                            }
                            else if (Game_Controller.ins.Sequence_no == 35)
                            {
                                Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("RF", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                // Step 35 clears IsTutorial and jumps two steps to 37, so no step
                                // 36 exists. With the flag false, the first close goline crossing
                                // only sets it true again, and the next close crossing counts as
                                // the win.
                                Game_Controller.ins.IsTutorial = false;
                                Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 2;
                                Game_Controller.ins.Activate_Sequence ("R1");
                                Path.Move_Destination_Effect("RF", Gear_Multiplyer, 2.5f);

                            }
                            else if (Game_Controller.ins.Sequence_no == 37)
                            {
                                Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("RF", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                 Next_Path_Name = "B";
                                Game_Controller.ins.Sequence_no++;
                                Game_Controller.ins.Activate_Sequence ("B");
                                Path.Move_Destination_Effect("F", Gear_Multiplyer, 2.5f);

                            }
                            Move_Indicator_Activate();
                        }
                        else
                        {
                            if (Communication.InfoControl.DS_LVL == 2)
                            {
                                Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                                Path.Assign_Path("Rear_R", Gear_Multiplyer);
                                Calculate_Speed(Gear_Multiplyer);
                                Game_Controller.ins.lap_2_seq();
                            }
                        }
                        // Spent even when a rear press below level 2 moved nothing.
                        if (Allowed_Move_Count > 0)
                        {
                            Allowed_Move_Count--;
                            Game_Controller.ins.Fuel_Indicator_Text.text = Allowed_Move_Count.ToString();
                        }
                        break;
                    case "R2":

                    // Mirrors L2 for the right turn, with Rotate_Car(false) adding 60 degrees.
                    if (Game_Controller.ins.Sequence_no > 40)
                        {
                            Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Rotate_Car(false);
                            IsLeftTyer = false;
                            IsTyerTurning = true;
                            Path.Assign_Path("R", Gear_Multiplyer);
                            Calculate_Speed(Gear_Multiplyer);
                            Game_Controller.ins.lap_2_seq();
                        }
                        // Steps 9 and 10 are two right turns in a row, each handled in full.
                        if (Game_Controller.ins.Sequence_no == 9)
                        {
                            Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Rotate_Car(false);
                            IsLeftTyer = false;
                            IsTyerTurning = true;
                            Path.Assign_Path("R", Gear_Multiplyer);
                            Calculate_Speed(Gear_Multiplyer);
                            Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                            Game_Controller.ins.Activate_Sequence ("R2");
                            Path.Move_Destination_Effect("R", Gear_Multiplyer, 1.5f);

                        }
                        else if (Game_Controller.ins.Sequence_no == 10)
                        {
                            Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Rotate_Car(false);
                            IsLeftTyer = false;
                            IsTyerTurning = true;
                            Path.Assign_Path("R", Gear_Multiplyer);
                            Calculate_Speed(Gear_Multiplyer);
                            Game_Controller.ins.Sequence_no++;
                            Game_Controller.ins.Activate_Sequence ("F");
                            Path.Move_Destination_Effect("F", Gear_Multiplyer, 1f);

                        }
                        else if (Game_Controller.ins.Sequence_no == 15)
                        {
                            Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Rotate_Car(false);
                            IsLeftTyer = false;
                            IsTyerTurning = true;
                            Path.Assign_Path("R", Gear_Multiplyer);
                            Calculate_Speed(Gear_Multiplyer);
                            Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                            Game_Controller.ins.Activate_Sequence ("F");
                            Next_Path_Name = "F";
                            Path.Move_Destination_Effect("F", Gear_Multiplyer, 1.5f);

                        }
                        else if (Game_Controller.ins.Sequence_no == 17)
                        {
                            Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Rotate_Car(false);
                            IsLeftTyer = false;
                            IsTyerTurning = true;
                            Path.Assign_Path("R", Gear_Multiplyer);
                            Calculate_Speed(Gear_Multiplyer);
                            Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                            Game_Controller.ins.Activate_Sequence ("F");
                            Next_Path_Name = "F";
                            Path.Move_Destination_Effect("F", Gear_Multiplyer, 1.5f);

                        }
                        else if (Game_Controller.ins.Sequence_no == 26)
                        {
                            Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Rotate_Car(false);
                            IsLeftTyer = false;
                            IsTyerTurning = true;
                            Path.Assign_Path("R", Gear_Multiplyer);
                            Calculate_Speed(Gear_Multiplyer);
                             Next_Path_Name = "R";
                            Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                            Game_Controller.ins.Activate_Sequence ("R2");
                            Path.Move_Destination_Effect("R", Gear_Multiplyer, 2f);

                        }
                        else if (Game_Controller.ins.Sequence_no == 27)
                        {
                            Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Rotate_Car(false);
                            IsLeftTyer = false;
                            IsTyerTurning = true;
                            Path.Assign_Path("R", Gear_Multiplyer);
                            Calculate_Speed(Gear_Multiplyer);
                             Next_Path_Name = "B";
                            Game_Controller.ins.Sequence_no++;
                            Game_Controller.ins.Activate_Sequence ("B");
                            Path.Move_Destination_Effect("F", Gear_Multiplyer, 0.1f);

                        }
                        else if (Game_Controller.ins.Sequence_no == 32)
                        {
                            Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Rotate_Car(false);
                            IsLeftTyer = false;
                            IsTyerTurning = true;
                            Path.Assign_Path("R", Gear_Multiplyer);
                            Calculate_Speed(Gear_Multiplyer);
                             Next_Path_Name = "R";
                            Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                            Game_Controller.ins.Activate_Sequence ("R2");
                            Path.Move_Destination_Effect("R", Gear_Multiplyer, 2f);

                        }
                        else if (Game_Controller.ins.Sequence_no == 33)
                        {
                            Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            Rotate_Car(false);
                            IsLeftTyer = false;
                            IsTyerTurning = true;
                            Path.Assign_Path("R", Gear_Multiplyer);
                            Calculate_Speed(Gear_Multiplyer);
                             Next_Path_Name = "S";
                            Game_Controller.ins.Sequence_no++;
                            Game_Controller.ins.Activate_Sequence ("S");
                            Path.Move_Destination_Effect("F", Gear_Multiplyer, 2f);

                        }
                        // Runs for R2 presses in any gear and at any step.
                        Move_Indicator_Activate();
                        if (Allowed_Move_Count > 0)
                        {
                            Allowed_Move_Count--;
                            Game_Controller.ins.Fuel_Indicator_Text.text = Allowed_Move_Count.ToString();
                        }
                        break;
                    // SP only shows its button as pressed; no move, no fuel cost.
                    case "SP":
                        SP_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        break;
                    case "TV":
                        // Step 40: the view toggles and the billboards appear. Sequence_no then
                        // reaches 41, and the next toggle runs TopViewButton's wrap-up.
                        if (Game_Controller.ins.Sequence_no == 40)
                        {
                            TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            TopViewButton();
                            Game_Controller.ins.OpenX_BillBoards.SetActive(true);
                            Game_Controller.ins.Sequence_no = Game_Controller.ins.Sequence_no + 1;
                            Game_Controller.ins.lap_2_seq();
                        }
                        else
                        {
                            // Outside step 40, TV toggles the view at any time.
                            TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                            TopViewButton();
                        }

                        break;

                }
                // Cleared after every handled code, though not after the fuel-out return above.
                CarMovement.CheckCarMovement = false;
            }
            }
        }
    /// <summary>
    /// Shows the step-29 message only at DS_LVL 0. Step 39 invokes it 1.5 s after the last forward
    /// move.
    /// </summary>
    void LastMessageL1()
    {
        if (Communication.InfoControl.DS_LVL == 0)
        {
            Game_Controller.ins.massage_seq_29.SetActive(true);
        }
       
    }
    /// <summary>
    /// Steering_Btn_Call runs this before each accepted press, so at most one button shows the
    /// pressed material. At DS_LVL 0 or 1 after step 40, it also re-shows WP_Win_1_2 on every
    /// press.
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

        if (Communication.InfoControl.DS_LVL <= 1)
        {
            if (Game_Controller.ins.Sequence_no > 40)
            {
                WP_Win_1_2.SetActive(true);
            }
        }

    }

    /// <summary>
    /// Lets other scripts request movement, while IsValidMove keeps the final say.
    /// </summary>
    public void Move_Car()
    {
        if (IsValidMove)
        {
            CarMovement.Move();
        }
    }

    /// <summary>
    /// Puts the path detector back on the last recorded waypoint at yaw RotationAngle_WP, clears
    /// its index and direction, and marks the car stopped. It does nothing while a turn animation
    /// runs. CurruntPolygon must be assigned.
    /// </summary>
    public void Reset_Path_Detector()
    {
        if (!IsRotating)
        {
            Path.index = 0;
            Path.direction = 0;
            CarMovement.IsMoving = false;
            Path.transform.position = CurruntPolygon.position;
            Path.transform.rotation = Quaternion.Euler(0, (float)(RotationAngle_WP), 0);
        }
    }

    /// <summary>
    /// Resets the crash count, switches to the outer body and the crash camera, and hands off to
    /// wait_endgame. Update starts pushing the body forward from the next frame because IsGameEnd
    /// is set.
    /// </summary>
    public void EndGame()
    {
        CrashCount = 0;
        IsGameEnd = true;
        CarBodyInner.SetActive(false);
        CarBodyOuter.SetActive(true);
        CarCamera.SetActive(false);
        CrashCamera.SetActive(true);
        StartCoroutine(wait_endgame());
    }

    /// <summary>
    /// Places the crash camera at the body plus CrashCamDistance, waits 0.5 s, then drops and spins
    /// the body. The camera aims at it once, and after 2 s more the end message appears. Both waits
    /// use scaled time.
    /// </summary>
    IEnumerator wait_endgame()
    {
        Game_Controller.ins.Tutorial_Help_Text.text = "";

        // The offset is added per axis in world space, so it does not follow the body's rotation.
        CrashCamera.transform.position = new Vector3(CarBodyOuter.transform.position.x + CrashCamDistance.x, CarBodyOuter.transform.position.y + CrashCamDistance.y, CarBodyOuter.transform.position.z + CrashCamDistance.z);
        yield return new WaitForSeconds(.5f);
        // The outer body needs a Rigidbody component, or GetComponent returns null here.
        CarBodyOuter.GetComponent<Rigidbody>().useGravity = true;
        StartRolling = true;
        // LookAt runs once, so the camera stays fixed while the body falls and drifts away.
        CrashCamera.transform.LookAt(CarBodyOuter.transform.position);
        yield return new WaitForSeconds(2f);

        Game_Controller.ins.EndGame_UI(EndGame_Message);
    }
    /// <summary>
    /// Puts the detector back on the last waypoint, plays the crash sound and marks Game_Controller
    /// crashed. Below DS_LVL 2 any crash ends the run; otherwise each crash adds a penalty.
    /// </summary>
    public void CrashRules()
    {
        Reset_Path_Detector();
        Crash_SFX.Play();
        Game_Controller.ins.IsCrashed = true;

        if(Communication.InfoControl.DS_LVL < 2)
        {
            EndGame();
            return;
        }

        // Penalties escalate with CrashCount: the first crash takes lane shift on speed-up, the
        // second on slow-down, and the third hides lane shift outright. Later crashes only repeat
        // the message, with the count held at 3.
        if(CrashCount == 0)
        {
        
            Game_Controller.ins.Crash_Massage_Txt.text = "Lose Ability to Speed UP in Lane Shift";
            Game_Controller.ins.Crash_Panel.SetActive(true);
            CrashCount = CrashCount + 1;
        }
        else if(CrashCount == 1)
        {
       
            Game_Controller.ins.Crash_Massage_Txt.text = "Lose Ability to Speed DOWN in Lane Shift";
            Game_Controller.ins.Crash_Panel.SetActive(true);
            CrashCount = CrashCount + 1;
        }
        else if (CrashCount == 2)
        {
            // Hides the lane-shift pair now. Gear presses can no longer bring it back, since they
            // re-show it only while CrashCount is 2 or less.
            Deativate_Steering_Btn(1,false);
            Game_Controller.ins.Crash_Massage_Txt.text = "Lane Shift is No more Available";
            Game_Controller.ins.Crash_Panel.SetActive(true);
            CrashCount = CrashCount + 1;
        }
        else
        {
            Game_Controller.ins.Crash_Massage_Txt.text = "Lane Shift is No more Available";
            Game_Controller.ins.Crash_Panel.SetActive(true);
        }

        // Game_Controller receives the count after any increase, from 1 to 3.
        Game_Controller.ins.GearBox_UI(CrashCount);

        Debug.Log("CrashCount == "+CrashCount);
    }
    /// <summary>
    /// The tag checks are separate ifs, so every entry is tested against each tag group in turn.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "boundry" || other.gameObject.tag == "robo")
        {
            // A boundary or robot contact ends the run at DS_LVL 0 or 1. From level 2 on it does
            // nothing here.
            if (Communication.InfoControl.DS_LVL <= 1 && Communication.InfoControl.DS_LVL < 2)
            {
                EndGame();
            }
        }
        // Raises the level, then passes the new value to Check_Winner.
        if (other.gameObject.tag == "win")
        {
            Communication.InfoControl.DS_LVL++;
            Game_Controller.ins.Check_Winner(Communication.InfoControl.DS_LVL);
            Game_Controller.ins.ShowWinner(true);
        }
        else if (other.gameObject.tag == "goline")
        {

            // Squared distance from the inner body to Goline; under 1 means within one unit.
            // Example: an offset of (0.6, 0, 0.6) gives 0.72 and counts. A farther crossing only
            // records the goline as the current waypoint.
            float Passed_distance = (ins.CarBodyInner.transform.position - ins.Goline.transform.position).sqrMagnitude;
            Debug.LogError("Difference " + (Passed_distance));

            if (Passed_distance < 1)
            {
             
                Debug.Log("Win unlocked : "+ other.gameObject.name);
                // The crossing toggles IsTutorial. It wins only when the flag was true, and
                // otherwise arms it for the next close crossing.
                if (Game_Controller.ins.IsTutorial)
                {
                    Game_Controller.ins.IsTutorial = false;
                    Communication.InfoControl.DS_LVL++;
                    Game_Controller.ins.Check_Winner(Communication.InfoControl.DS_LVL);
                    Game_Controller.ins.ShowWinner(true);
                }
                else
                {
                    Game_Controller.ins.IsTutorial = true;
                }
            }
            else
            {
                CurruntPolygon = other.gameObject.transform;
            }
        }
        // Every waypoint trigger becomes the spot Reset_Path_Detector returns to after a crash.
        if (other.gameObject.tag == "wp")
        {
            CurruntPolygon = other.gameObject.transform;
        }
        // Entering a pit trigger shows WP_Win_1_2 regardless of level or lap.
        if(other.gameObject.tag == "pit_r")
        {
            WP_Win_1_2.SetActive(true);
        }
    }


    /// <summary>
    /// Leaving a "wpgoline" trigger swaps in Goline through Check_GoLine(true) at level 2 and
    /// passes pit 1 to Game_Controller.Lock_Pit. Leaving a "pit_f" trigger passes pit 0.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if(other.tag == "wpgoline")
        {
            Check_GoLine(true);
            Game_Controller.ins.Lock_Pit(1, true);
        }
        if (other.gameObject.tag == "pit_f")
        {
            Game_Controller.ins.Lock_Pit(0, true);
        }
    }
}
