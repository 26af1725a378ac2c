/*
 * Turns button presses and keys into single car moves for this level. Each accepted press picks a
 * path code and step count for the path detector and updates gear, fuel, average speed, a fire
 * counter and visual feedback such as button looks, wheels, steering, brake light and track
 * scroll. Steering_Btn_Call is the one entry point for the keyboard (from Update) and the public
 * buttons, and it ignores input while CarMovement.IsMoving is true or the game controller reports
 * a crash. Update and LateUpdate animate the state those calls leave behind: body yaw, tyre
 * steering, a move-indicator countdown and a camera that eases to an anchor or pans under drag.
 * Trigger callbacks end the game, record a win and sector time, or remember the last waypoint,
 * which Reset_Path_Detector and CrashRules use to put the path detector back after a crash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DS_L2_CarController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance only; a later instance leaves it pointing at the first
    /// one and is not destroyed.
    /// </summary>
    public static DS_L2_CarController ins;

    [Header("Brake Light")]
    public GameObject brakeLight;

    /// <summary>
    /// Half-period of the brake light blink: BrakeLightCall keeps the light on, then off, for this
    /// many seconds in each cycle.
    /// </summary>
    [SerializeField] private float bl_delay = 0.1f;

    /// <summary>
    /// Blink cycles per brake press; with the defaults, 5 cycles of 0.1 s on and 0.1 s off light it
    /// for about one second.
    /// </summary>
    [SerializeField] private int bl_freq = 5;

    private Vector3 hit_position = Vector3.zero;

    private Vector3 current_position = Vector3.zero;

    private Vector3 camera_position = Vector3.zero;


    /// <summary>
    /// Last object tagged "win" that the car entered, stored in OnTriggerEnter.
    /// </summary>
    public GameObject tag_win;

    [Header("Car Bodies")]
    public GameObject CarBodyInner;
    public GameObject CarBodyOuter, CarCamera, CrashCamera;
    /// <summary>
    /// Camera anchors: LateUpdate eases CarCamera toward CP_Inner while IsInnerView is false and
    /// toward CP_Outer while it is true. The mirror keys turn CP_Inner locally.
    /// </summary>
    public GameObject CP_Inner, CP_Outer;

    /// <summary>
    /// Start sets this to true and then calls TopViewButton, which flips it, so play begins with
    /// IsInnerView false, CarBodyInner shown and the camera at CP_Inner.
    /// </summary>
    public bool IsInnerView;
    /// <summary>
    /// Set by wait_endgame; makes LateUpdate spin the first child of CarBodyOuter.
    /// </summary>
    public bool StartRolling;
    /// <summary>
    /// Offset added to CarBodyOuter's position to place CrashCamera when the game ends.
    /// </summary>
    public Vector3 CrashCamDistance;

    [SerializeField] private GameObject TyerSmoke;
    
    /// <summary>
    /// Overwritten in Start with the material from Communication.InfoControl, so the inspector
    /// value is not the one the scroll effect uses at run time.
    /// </summary>
    [SerializeField] private Material lanePiece_material;

    [Header("Scripts")]
    public DS_L2_PathDetector Path;
    public DS_L2_CarPathFollow CarMovement;

    [Header("3D Buttons")]
    public GameObject Brake_Btn_B;
    public GameObject Speed_Btn_S, Forward_Btn_F, Switch_Lan_Left_Btn_L1, Turn_Left_Btn_L2, Switch_Lan_Right_Btn_R1, Turn_Right_Btn_R2, SP_Btn, TV_Btn;
    /// <summary>
    /// Move_Car starts movement only while this is true; nothing in this class sets it.
    /// </summary>
    public bool IsValidMove;

    /// <summary>
    /// Button_Mat is the idle look of every 3D button and Button_Mat_Pressed the look of the one
    /// just pressed. Their textures switch together to the rear-gear texture at gear 0 or 6 and
    /// back to the normal one at any other gear.
    /// </summary>
    [Header("Switching Materials For Buttons")]
    public Material Button_Mat;
    public Material Button_Mat_Pressed;
    public Texture RearGearButton_Texture;
    public Texture NormalGearButton_Texture;
    /// <summary>
    /// True while Gear_Multiplyer sits at 0 (reached by B) or 6 (reached by S); sends moves to the
    /// Rear_ path codes and keeps the turn buttons hidden.
    /// </summary>
    public bool IsRearGear;

    /// <summary>
    /// Gear_Multiplyer is the current gear and also the step count passed to Path.Assign_Path and
    /// Calculate_Speed for each move. Gears 0 and 6 are both shown as R.
    /// </summary>
    [Header("Car Controlls")]
    public int Gear_Multiplyer;
    /// <summary>
    /// CG is the base gear, copied from Gear_Multiplyer only by UpdateGear; Check_Gear_Limit
    /// derives PG and NG from it as the lowest and highest gear B and S may reach. Because CG stays
    /// put while S and B are pressed, the gear stays within one step of CG.
    /// </summary>
    public int CG, NG, PG;
    /// <summary>
    /// IsTurnAllowed gates the A and D keys and changes only through Deativate_Steering_Btn(0, …).
    /// </summary>
    bool IsSpeeder, IsBreaker, IsTurnAllowed;
    /// <summary>
    /// Target yaw of the car body: Rotate_Car sets it 60° from the current yaw, RoundingRotation
    /// snaps it, and Update slerps toward it while IsRotating is true.
    /// </summary>
    public float Rotate_Angle;
    bool IsRotating;
    public GameObject Tyer_L, Tyer_R, Steering_GO;
    float Tyer_angle;
    /// <summary>
    /// While true, LateUpdate spins the wheel meshes every frame; set in Move_Car and cleared only
    /// in Start and EndGame.
    /// </summary>
    bool isTyerMove;
    /// <summary>
    /// IsTyerTurning makes Update call Rotate_Tires each frame, with IsLeftTyer choosing the side;
    /// Reset_Tyer_Rotation clears it at the end of the 0.5 s turn.
    /// </summary>
    bool IsTyerTurning, IsLeftTyer;

    /// <summary>
    /// Text passed to EndGame_UI after the crash animation; trigger callbacks replace it before
    /// calling EndGame.
    /// </summary>
    public string EndGame_Message;
    public bool IsGameEnd;
    /// <summary>
    /// Crashes counted by CrashRules at level 2 and above, never past 3; it gates the lane-shift
    /// keys and buttons and EndGame sets it back to 0.
    /// </summary>
    public int CrashCount;
    /// <summary>
    /// Transform of the last wp, pit_f or pit_r trigger entered; Reset_Path_Detector moves the path
    /// detector back onto it.
    /// </summary>
    public Transform CurruntPolygon;
    /// <summary>
    /// Yaw for the path detector and for the panning camera, set in Rotate_Car to the detector's
    /// yaw ±60 without the rounding that Rotate_Angle gets.
    /// </summary>
    public float RotationAngle_WP;
    public string Next_Path_Name;
    float z;

    [Header("Move Indicators light")]
    public GameObject MI_Btn_0;
    public GameObject MI_Btn_1, MI_Btn_2, MI_Btn_3, MI_Btn_4, MI_Btn_5, MI_Btn_6;
    /// <summary>
    /// Seconds since the last indicator step; Update advances one step each time this passes 0.4.
    /// </summary>
    float MI_T;
    /// <summary>
    /// Step of the indicator countdown, 0 to 7, where 7 means the run is over.
    /// </summary>
    public int Currunt_MI;
    bool IsMIOn;
    public AudioClip MI_Warning_SFX;

    /// <summary>
    /// Speed is the average step count per counted move times 100, kept by Calculate_Speed and used
    /// to derive the sector time.
    /// </summary>
    [Header("Speed Calculation")]
    public float Speed;

    [Header("Audio Sources")]
    public AudioSource Fire_Alarm_SFX;
    public AudioSource Crash_SFX;

    [Header("Win Checks")]
    public GameObject WP_Win_1_2;

    [Header("Camera Controls")]
    public float smoothTime;
    public float distance;

    /// <summary>
    /// Running totals behind Speed; both start at 1, so every average includes one seeded move of
    /// one step.
    /// </summary>
    public float No_Of_Spaces_Moved = 1;
    public float Moves_Count = 1;

    /// <summary>
    /// Moves left, shown as fuel; each move lowers it but it stops at zero, and no move is refused
    /// because of it here.
    /// </summary>
    public float Allowed_Move_Count = 56;

    private Vector3 velocity = Vector3.zero;
    private float yVelocity;

    private float oldTouchDistance;
    private Vector2 oldTouchVector;
    /// <summary>
    /// Previous drag point for camera panning, held in slot 0. Slot 1 is only ever set to null in
    /// this class, so the tests on it reduce to whether slot 0 holds a point.
    /// </summary>
    private Vector2?[] oldTouchPositions = {
        null,
        null
    };

    /// <summary>
    /// Counts moves made; S and B do nothing while it is zero, and CrashRules puts it back to zero
    /// when the crash came on the first move.
    /// </summary>
    public int MoveCounter;
    /// <summary>
    /// Sector time from the last sectorTrigger, 0 until one is passed; a win stores it as a lane
    /// record only within (0, 25] and with no crash.
    /// </summary>
    public float RaceTime_Record;

    void Awake()
    {
        if (ins == null)
        {
            ins = this;
        }
    }

    void Start()
    {
        // Time.timeScale is static and survives a scene reload, and a win sets it to 0.001, so it
        // is restored here first.
        Time.timeScale = 1;
        MoveCounter = 0;
        Moves_Count = 1;
        No_Of_Spaces_Moved = 1;
        RaceTime_Record = 0;
        // Needs DS_L2_GameController.ins to be assigned before this Start runs.
        DS_L2_GameController.ins.FuelText(Allowed_Move_Count.ToString());
        EndGame_Message = "Wrong Move Try Again";
        IsInnerView = true;
        CrashCamera.SetActive(false);
        CarCamera.SetActive(true);
        StartRolling = false;
        // Flips IsInnerView from true to false, so the first frame shows the inner body.
        TopViewButton();
        // Makes the inspector gear the base that Check_Gear_Limit works from.
        UpdateGear();
        Crash_SFX.Stop();
        CarMovement.CheckCarMovement = false;
        Fire_Alarm_SFX.Stop();
        Button_Mat.mainTexture = NormalGearButton_Texture;
        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
        WP_Win_1_2.SetActive(false);
        isTyerMove = false;

        // The shared material must be fetched before RotateTrackEffect and the scroll-speed reset
        // below touch it.
        lanePiece_material = Communication.InfoControl.lanePiece_material; 
        // Aligns the track scroll with the yaw the car starts at.
        RotateTrackEffect(transform.localEulerAngles.y);
        TyerSmoke.SetActive(false);
        lanePiece_material.SetFloat("_ScrollSpeed", 0);
        brakeLight.SetActive(false);
    }

    /// <summary>
    /// Started anew on every accepted B press, so quick presses can run several blink loops at once
    /// on the same light.
    /// </summary>
    IEnumerator BrakeLightCall() {
        for (int i = 0; i < bl_freq; i++) {
            brakeLight.SetActive(true);
            yield return new WaitForSeconds(bl_delay);
            brakeLight.SetActive(false);
            yield return new WaitForSeconds(bl_delay);
        }
    }

    /// <summary>
    /// Converts a body yaw into the shader's scroll angle as 90 − yaw: yaw 0 gives 90, yaw 90 gives
    /// 0, yaw 150 gives −60.
    /// </summary>
    private void RotateTrackEffect(float rotAngle) {
        float angle = -1.0f*(rotAngle-90);
        lanePiece_material.SetFloat("_ScrollAngle", angle);
    }

    /// <summary>
    /// Adds the steps to the total, counts one more move and divides. From the start,
    /// Calculate_Speed(3) gives 4 steps over 2 moves, Speed 200, shown rounded with "F0". Rear
    /// moves pass negative steps, which can bring Speed to zero or below.
    /// </summary>
    void Calculate_Speed(int CurruntSpaces)
    {
        No_Of_Spaces_Moved += CurruntSpaces;
        Moves_Count++;
        Speed = (No_Of_Spaces_Moved / Moves_Count) * 100;
        DS_L2_GameController.ins.HUD_Speedometer_text.text = Speed.ToString("F0");
    }

    /// <summary>
    /// Starts the indicator countdown with lights 0 to 5 on and 6 off; Update then turns them off
    /// one by one. Any sound playing on the game controller is stopped first. MI_T is not cleared
    /// here, so a restart during a run can take its first step sooner than 0.4 s.
    /// </summary>
    void Move_Indicator_Activate()
    {
        Currunt_MI = 0;
        IsMIOn = true;
        DS_L2_GameController.ins.StopSound();
        MI_Btn_0.SetActive(true);
        MI_Btn_1.SetActive(true);
        MI_Btn_2.SetActive(true);
        MI_Btn_3.SetActive(true);
        MI_Btn_4.SetActive(true);
        MI_Btn_5.SetActive(true);
        MI_Btn_6.SetActive(false);
    }

    /// <summary>
    /// Sets the path detector and the body to Rotate_Angle, drops the speed-up and brake flags and
    /// restores normal time.
    /// </summary>
    public void Reset_Position_AfterCrash()
    {
        Path.transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
        transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
        IsSpeeder = false;
        IsBreaker = false;
        Time.timeScale = 1;
    }

    /// <summary>
    /// Makes the current gear the new base for Check_Gear_Limit, resetting how far S and B may
    /// shift.
    /// </summary>
    public void UpdateGear()
    {
        CG = Gear_Multiplyer;
    }

    void Update()
    {
        // Runs only during the 0.5 s of Rotate_Wait, so the body can stop a little short of
        // Rotate_Angle; the next Rotate_Car reads that yaw and RoundingRotation snaps it back onto
        // a 60° multiple.
        if (IsRotating)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, Rotate_Angle, 0), Time.deltaTime * 6);
        }
        if (IsTyerTurning)
        {
            Rotate_Tires(IsLeftTyer);
        }
        // After EndGame, pushes the outer body forward one unit per second along its own axis
        // while gravity pulls it.
        if (IsGameEnd)
        {
            CarBodyOuter.transform.Translate(Vector3.forward * Time.deltaTime);
        }

        // Countdown: every 0.4 s one more light goes out. Step 3 starts the warning sound; step 6
        // lights MI_Btn_6, stops the sound, counts a zero-step move and ends the run, which lasts
        // a little over 2.8 s.
        if (IsMIOn)
        {
            MI_T += Time.deltaTime;
            if (MI_T > 0.4f && Currunt_MI < 7)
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
                        DS_L2_GameController.ins.PlaySound(MI_Warning_SFX, true);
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
                        DS_L2_GameController.ins.StopSound();
                        // A zero-step move lowers the average: 4 steps over 2 moves (Speed 200)
                        // becomes 4 over 3, Speed 133.
                        Calculate_Speed(0);
                        MI_T = 0;
                        Currunt_MI++;
                        IsMIOn = false;
                        break;
                }
            }
        }

        // Every key goes through Steering_Btn_Call, so keys share the button checks for movement
        // and a pending crash.
        if (Input.GetKeyUp(KeyCode.W))
        {
            Steering_Btn_Call("F");
        }
        // A and D work only while the turn buttons are shown.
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
        // Q and E stop working from the second crash on, one crash before CrashRules hides the
        // lane buttons.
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
        // Mirror views act on key down and reset when either key is released.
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

        //Testing
        if (Input.GetKeyUp(KeyCode.LeftArrow))
        {
            // Each arrow key asks the game controller to rotate in one direction, then realigns
            // the track scroll with Rotate_Angle.
            DS_L2_GameController.ins.Rotate_After_Crash("l");
            RotateTrackEffect(Rotate_Angle);
        }
        if (Input.GetKeyUp(KeyCode.RightArrow))
        {
            DS_L2_GameController.ins.Rotate_After_Crash("r");
             RotateTrackEffect(Rotate_Angle);
        }
        if (Input.GetKeyUp(KeyCode.UpArrow))
        {
            DS_L2_GameController.ins.Rotate_After_Crash("f");
            RotateTrackEffect(Rotate_Angle);

        }
    }

    void LateUpdate()
    {
        // Spins both wheel meshes 10° per frame with opposite signs for left and right, so the
        // speed depends on frame rate.
        if (isTyerMove) {
            Tyer_L.transform.GetChild(1).transform.Rotate(new Vector3(10, 0, 0));
            Tyer_R.transform.GetChild(1).transform.Rotate(new Vector3(-10, 0, 0));
        }
        // The spin per frame grows with Time.time, so the later in the session the game ends, the
        // faster the body rolls.
        if (StartRolling)
        {
            CarBodyOuter.transform.GetChild(0).transform.Rotate(Vector3.down * Time.time * 0.02f);
        }

        // IsInnerView false: the camera follows CP_Inner. True: the camera eases back to CP_Outer
        // unless two touches or the right mouse button are held, which pan it instead.
        if (!IsInnerView)
        {
            //for mobile
            if (Input.touchCount == 0)
            {
                // Clears the drag point when no finger is down, so the next drag starts fresh.
                oldTouchPositions[0] = null;
                oldTouchPositions[1] = null;
            }

            CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Inner.transform.position, ref velocity, smoothTime);
            // During a body turn only the position follows CP_Inner; the camera keeps its rotation
            // until the turn ends.
            if (!IsRotating)
            {
                CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Inner.transform.rotation, Time.deltaTime * 10);
            }
        }
        else
        {
            // Mouse button 1 is the right button.
            int i = 1;

            // With neither a two-finger touch nor the right button held, the drag point is cleared
            // and the camera eases back to its anchor.
            if (Input.touchCount < 2 && Input.GetMouseButton(i) == false)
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
                    // The first frame of a drag only stores the point; later frames move the
                    // camera.
                    if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                    {
                        oldTouchPositions[0] = Input.GetTouch(0).position;
                        oldTouchPositions[1] = null;

                    }
                    else
                    {
                        var newTouch = Input.GetTouch(0).position;
                        // Moves the camera opposite to the drag in its own space, scaled by world
                        // units per pixel of the main camera times 10. A 100 px drag with
                        // orthographicSize 5 and pixelHeight 1000 moves it 100 × 5 / 1000 × 10 = 5
                        // units. Only finger 0 is tracked even though two touches are required.
                        this.CarCamera.transform.position +=
                            this.CarCamera.transform.TransformDirection(
                                (Vector3)((oldTouchPositions[0] - newTouch) *
                                Camera.main.orthographicSize / Camera.main.pixelHeight * 10)
                            );

                        oldTouchPositions[0] = newTouch;
                    }

                    // While panning, pitch eases toward 60° and yaw is held at RotationAngle_WP,
                    // so the view tilts down along the path.
                    float xAngle = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60, ref yVelocity, smoothTime);

                    CarCamera.transform.rotation = Quaternion.Euler(xAngle, RotationAngle_WP, 0);
                }

                //Editor
                if (Input.GetMouseButton(i))
                {

                    // Same pan as the touch branch, driven by the mouse; both run in one frame if
                    // two touches and the button are held together.
                    if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                    {
                        oldTouchPositions[0] = Input.mousePosition;
                        oldTouchPositions[1] = null;

                    }
                    else
                    {
                        var newTouch = (Vector2)Input.mousePosition;
                        this.CarCamera.transform.position +=
                            this.CarCamera.transform.TransformDirection(
                                (Vector3)((oldTouchPositions[0] - newTouch) *
                                Camera.main.orthographicSize / Camera.main.pixelHeight * 10)
                            );

                        oldTouchPositions[0] = newTouch;
                    }

                    float xAngle = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60, ref yVelocity, smoothTime);

                    CarCamera.transform.rotation = Quaternion.Euler(xAngle, RotationAngle_WP, 0);
                }

            }
        }
    }

    /// <summary>
    /// Flips IsInnerView and swaps the shown body: false shows CarBodyInner and hides the TV, true
    /// shows CarBodyOuter and the TV. The TV button is left looking pressed.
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
        if (!IsInnerView)
        {
            CarBodyOuter.SetActive(false);
            CarBodyInner.SetActive(true);
            DS_L2_GameController.ins.Show_Tv(false);

        }
        else
        {
            CarBodyInner.SetActive(false);
            CarBodyOuter.SetActive(true);
            DS_L2_GameController.ins.Show_Tv(true);
        }
        TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
    }

    /// <summary>
    /// Sets the steer angle to −30 for left or +30 for right, then eases the steering wheel (fixed
    /// 22° tilt, roll opposite to the angle) and both tyres toward it at deltaTime × 3. Update
    /// calls it each frame while IsTyerTurning is true.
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
    /// Snaps steering and tyres back to straight and stops Rotate_Tires; called at the end of every
    /// Rotate_Wait. If the top-view panel is open, its children 1 and 6 are shown again.
    /// </summary>
    void Reset_Tyer_Rotation()
    {
        IsTyerTurning = false;
        Tyer_angle = 0;
        Steering_GO.transform.localEulerAngles = new Vector3(22, 0, 0);
        Tyer_L.transform.localEulerAngles = Vector3.zero;
        Tyer_R.transform.localEulerAngles = Vector3.zero;

        if (DS_L2_GameController.ins.TopView_Pannel.activeSelf)
        {
            DS_L2_GameController.ins.TopView_Pannel.transform.GetChild(1).gameObject.SetActive(true);
            DS_L2_GameController.ins.TopView_Pannel.transform.GetChild(6).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Snaps a target yaw onto a multiple of Round_Multiplyer, writing Rotate_Angle, by testing
    /// open intervals between multiples and taking the nearer end. With 60: 119.9 lies in (60, 120)
    /// above 90, so 120; 300.4 lies in (300, 360) below 330, so 300. A value exactly on a multiple
    /// or outside (−60, 420) matches no interval and Rotate_Angle keeps what it held.
    /// </summary>
    void RoundingRotation(float CarRotation, float Round_Multiplyer)
    {
        float PreRoundCorner = 0;
        float PreEndRoundCorner = -30;
        float PreRoundCornerButtom = -60;

        //-------Changing_360_Rotation------
        if (CarRotation > PreRoundCornerButtom && CarRotation < PreRoundCorner)
        {
            // Below zero, from a left turn off a yaw under 60: −59.7 becomes 300 and −10 becomes
            // 0. These bounds are fixed and do not scale with Round_Multiplyer.
            if (CarRotation > PreEndRoundCorner)
            {
                Rotate_Angle = PreRoundCorner;
            }
            else
            {
                Rotate_Angle = 300;
            }
            Debug.Log("Rounding Rotation 0 : " + PreRoundCornerButtom.ToString() + " " + PreEndRoundCorner.ToString() + " " + PreRoundCorner.ToString() +
                " Rotate_Angle : " + Rotate_Angle.ToString());
        }
        //------------Rotation 0 to 60-------
        float ThisRoundCorner_1 = Round_Multiplyer;
        float ThisCornerHalf_1 = ThisRoundCorner_1 / 2;
        float EndRoundCorner_1 = 0;

        if (CarRotation > EndRoundCorner_1 && CarRotation < ThisRoundCorner_1)
        {
            if (CarRotation > ThisCornerHalf_1)
            {
                Rotate_Angle = ThisRoundCorner_1;
            }
            else
            {
                Rotate_Angle = EndRoundCorner_1;
            }
            Debug.Log("Rounding Rotation 1 : " + EndRoundCorner_1.ToString() + " " + ThisCornerHalf_1.ToString() + " " + ThisRoundCorner_1.ToString() +
                " Rotate_Angle : " + Rotate_Angle.ToString());
        }
        //------------Rotation 60 to 120-------
        float ThisRoundCorner_2 = ThisRoundCorner_1 + Round_Multiplyer;
        float ThisCornerHalf_2 = ThisCornerHalf_1 + Round_Multiplyer;
        float EndRoundCorner_2 = ThisRoundCorner_1;

        if (CarRotation > EndRoundCorner_2 && CarRotation < ThisRoundCorner_2)
        {
            if (CarRotation > ThisCornerHalf_2)
            {
                Rotate_Angle = ThisRoundCorner_2;
            }
            else
            {
                Rotate_Angle = EndRoundCorner_2;
            }
            Debug.Log("Rounding Rotation 2 : " + EndRoundCorner_2.ToString() + " " + ThisCornerHalf_2.ToString() + " " + ThisRoundCorner_2.ToString
                () + " Rotate_Angle : " + Rotate_Angle.ToString());
        }
        //------------Rotation 120 to 180-------
        float ThisRoundCorner_3 = ThisRoundCorner_2 + Round_Multiplyer;
        float ThisCornerHalf_3 = ThisCornerHalf_2 + Round_Multiplyer;
        float EndRoundCorner_3 = ThisRoundCorner_2;

        if (CarRotation > EndRoundCorner_3 && CarRotation < ThisRoundCorner_3)
        {
            if (CarRotation > ThisCornerHalf_3)
            {
                Rotate_Angle = ThisRoundCorner_3;
            }
            else
            {
                Rotate_Angle = EndRoundCorner_3;
            }
            Debug.Log("Rounding Rotation 3 : " + EndRoundCorner_3.ToString() + " " + ThisCornerHalf_3.ToString() + " " + ThisRoundCorner_3.ToString
                () + " Rotate_Angle : " + Rotate_Angle.ToString());
        }
        //------------Rotation 180 to 240-------
        float ThisRoundCorner_4 = ThisRoundCorner_3 + Round_Multiplyer;
        float ThisCornerHalf_4 = ThisCornerHalf_3 + Round_Multiplyer;
        float EndRoundCorner_4 = ThisRoundCorner_3;

        if (CarRotation > EndRoundCorner_4 && CarRotation < ThisRoundCorner_4)
        {
            if (CarRotation > ThisCornerHalf_4)
            {
                Rotate_Angle = ThisRoundCorner_4;
            }
            else
            {
                Rotate_Angle = EndRoundCorner_4;
            }
            Debug.Log("Rounding Rotation 4 : " + EndRoundCorner_2.ToString() + " " + ThisCornerHalf_2.ToString() + " " + ThisRoundCorner_2.ToString() +
                " Rotate_Angle : " + Rotate_Angle.ToString());
        }
        //------------Rotation 240 to 300-------
        float ThisRoundCorner_5 = ThisRoundCorner_4 + Round_Multiplyer;
        float ThisCornerHalf_5 = ThisCornerHalf_4 + Round_Multiplyer;
        float EndRoundCorner_5 = ThisRoundCorner_4;

        if (CarRotation > EndRoundCorner_5 && CarRotation < ThisRoundCorner_5)
        {
            if (CarRotation > ThisCornerHalf_5)
            {
                Rotate_Angle = ThisRoundCorner_5;
            }
            else
            {
                Rotate_Angle = EndRoundCorner_5;
            }
            Debug.Log("Rounding Rotation 5 : " + EndRoundCorner_5.ToString() + " " + ThisCornerHalf_5.ToString() + " " + ThisRoundCorner_5.ToString
                () + " Rotate_Angle : " + Rotate_Angle.ToString());
        }
        //------------Rotation 300 to Zero-------
        float ThisRoundCorner_6 = ThisRoundCorner_5 + Round_Multiplyer;
        float ThisCornerHalf_6 = ThisCornerHalf_5 + Round_Multiplyer;
        float EndRoundCorner_6 = ThisRoundCorner_5;

        if (CarRotation > EndRoundCorner_6 && CarRotation < ThisRoundCorner_6)
        {
            if (CarRotation > ThisCornerHalf_6)
            {
                Rotate_Angle = ThisRoundCorner_6;
            }
            else
            {
                Rotate_Angle = EndRoundCorner_6;
            }
            Debug.Log("Rounding Rotation 6 : " + EndRoundCorner_6.ToString() + " " + ThisCornerHalf_6.ToString() + " " + ThisRoundCorner_6.ToString
                () + " Rotate_Angle : " + Rotate_Angle.ToString());
        }
        //------------Rotation 360 to 420-------
        float ThisRoundCorner_7 = ThisRoundCorner_6 + Round_Multiplyer;
        float ThisCornerHalf_7 = ThisCornerHalf_6 + Round_Multiplyer;
        float EndRoundCorner_7 = ThisRoundCorner_6;

        // Above 360, from a right turn near 360: 361 becomes 360, and 395 becomes
        // Round_Multiplyer, the same heading as 420.
        if (CarRotation > EndRoundCorner_7 && CarRotation < ThisRoundCorner_7)
        {
            if (CarRotation > ThisCornerHalf_7)
            {
                Rotate_Angle = Round_Multiplyer;
            }
            else
            {
                Rotate_Angle = EndRoundCorner_7;
            }
            Debug.Log("Rounding Rotation 7 : " + EndRoundCorner_7.ToString() + " " + ThisCornerHalf_7.ToString() + " " + ThisRoundCorner_7.ToString
                () + " Rotate_Angle : " + Rotate_Angle.ToString());
        }
        //------------------------------	
    }

    /// <summary>
    /// Aims the body 60° from its current yaw and the path detector 60° from its own, rounds only
    /// the body target, points the track scroll at it and opens the 0.5 s turn. Body yaw 59.6
    /// turning right gives 119.6, rounded to 120, and a scroll angle of 90 − 120 = −30.
    /// </summary>
    void Rotate_Car(bool IsLeft)
    {
        float CarRotation = transform.rotation.eulerAngles.y;
        float WPLastRotation = Path.transform.rotation.eulerAngles.y;

        if (IsLeft)
        {
            Rotate_Angle = CarRotation - 60;
            RotationAngle_WP = WPLastRotation - 60;
        }
        else
        {
            Rotate_Angle = CarRotation + 60;
            RotationAngle_WP = WPLastRotation + 60;
        }

        RoundingRotation(Rotate_Angle, 60);
        Debug.Log("Changing rotation angle : " + Rotate_Angle.ToString());
        RotateTrackEffect(Rotate_Angle);

        StartCoroutine(Rotate_Wait(IsLeft));
    }

    /// <summary>
    /// Holds IsRotating true for 0.5 s, during which Update turns the body and Reset_Path_Detector
    /// is blocked, then straightens the wheels.
    /// </summary>
    IEnumerator Rotate_Wait(bool IsLeft)
    {
        IsRotating = true;
        yield return new WaitForSeconds(0.5f);
        Reset_Tyer_Rotation();
        IsRotating = false;
    }

    /// <summary>
    /// PG is one below CG but not under 0 and NG one above but not over 6: CG 2 gives PG 1 and NG
    /// 3, CG 6 gives PG 5 and NG 6. A CG outside 0–6 leaves the previous PG and NG in place.
    /// </summary>
    void Check_Gear_Limit()
    {
        switch (CG)
        {
            default: return;
            case 0:
                PG = 0;
                NG = 1;
                return;
            case 1:
                PG = 0;
                NG = 2;
                return;
            case 2:
                PG = 1;
                NG = 3;
                return;
            case 3:
                PG = 2;
                NG = 4;
                return;
            case 4:
                PG = 3;
                NG = 5;
                return;
            case 5:
                PG = 4;
                NG = 6;
                return;
            case 6:
                PG = 5;
                NG = 6;
                return;
        }
    }

    /// <summary>
    /// Button_No 0 shows or hides the turn buttons, in 3D and in the UI, and sets IsTurnAllowed to
    /// match; 1 does the same for the lane-shift buttons without touching any key check. Other
    /// numbers do nothing.
    /// </summary>
    public void Deativate_Steering_Btn(int Button_No, bool show)
    {
        if (Button_No == 0)
        {
            Turn_Left_Btn_L2.transform.parent.gameObject.SetActive(show);
            Turn_Right_Btn_R2.transform.parent.gameObject.SetActive(show);
            DS_L2_GameController.ins.L2_Button.gameObject.SetActive(show);
            DS_L2_GameController.ins.R2_Button.gameObject.SetActive(show);
            IsTurnAllowed = show;
        }
        if (Button_No == 1)
        {
            Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive(show);
            Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive(show);
            DS_L2_GameController.ins.L1_Button.gameObject.SetActive(show);
            DS_L2_GameController.ins.R1_Button.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// Acts only while the car is still: it resets all button looks, stops if a crash is pending,
    /// calls LookTowardsPlayer with CP_Inner and then applies the named action. A name no case
    /// matches only clears CheckCarMovement.
    /// </summary>
    public void Steering_Btn_Call(string ButtonName)
    {
        if (!CarMovement.IsMoving)
        {
            Steering_Btn_Normal_Mat();
            // Returning here also skips clearing CheckCarMovement at the end.
            if (DS_L2_GameController.ins.IsCrashed)
                return;
            DS_L2_GameController.ins.LookTowardsPlayer(CP_Inner.transform);
            switch (ButtonName)
            {
                case "LeftMirror":
                    CP_Inner.transform.localRotation = Quaternion.Euler(18, -30f, 0);
                    break;
                case "RightMirror":
                    CP_Inner.transform.localRotation = Quaternion.Euler(18f, 30f, 0);
                    break;
                case "ResetMirror":
                    CP_Inner.transform.localRotation = Quaternion.Euler(18, 0, 0);
                    break;
                case "F":
                    // Reverse forward move on the Rear_F path; it takes Gear_Multiplyer steps off
                    // the speed total and starts neither the fire count nor the indicator.
                    if (IsRearGear)
                    {
                        Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Path.Assign_Path("Rear_F", Gear_Multiplyer);
                        Calculate_Speed(-Gear_Multiplyer);
                    }
                    else
                    {
                        // The fire counter stops at 4 and calls Activate_Fire when it reaches 3,
                        // so in this class the third counted press among forward-gear moves, S and
                        // B triggers it once.
                        if(Fire_Controller.ins.Fire_Btn_Count < 4)
                        {
                            Fire_Controller.ins.Fire_Btn_Count+=1;
                            if(Fire_Controller.ins.Fire_Btn_Count == 3)
                            {
                                Fire_Controller.ins.Activate_Fire();
                            }
                        }
                        Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Path.Assign_Path("F", Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                        Move_Indicator_Activate();
                    }
                    // Fuel never drops below 0, while MoveCounter counts the move either way.
                    if (Allowed_Move_Count > 0)
                    {
                        Allowed_Move_Count-=1;
                        DS_L2_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                    }
                    MoveCounter++;
                    break;

                case "S":
                    // Gear changes are refused before the first move.
                    if (MoveCounter == 0) return;
                    IsSpeeder = true;
                    IsBreaker = false;
                    Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    // Refreshes PG and NG from CG before the comparisons below.
                    Check_Gear_Limit();
                    // At the base gear the turn buttons come back unless in reverse, and the lane
                    // buttons come back up to two crashes.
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
                    // Shifts up only while below NG. With CG 5, NG is 6, so S from 5 gives 6,
                    // which counts as reverse and hides the turn buttons.
                    if (Gear_Multiplyer < NG)
                    {
                        Gear_Multiplyer++;
                        if (Gear_Multiplyer == 6)
                        {
                            Button_Mat.mainTexture = RearGearButton_Texture;
                            Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                            DS_L2_GameController.ins.Gear_txt("R");
                            Deativate_Steering_Btn(0, false);
                            IsRearGear = true;
                        }
                        else
                        {
                            Button_Mat.mainTexture = NormalGearButton_Texture;
                            Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                            DS_L2_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                            IsRearGear = false;
                        }
                        // Any actual shift hides the turn buttons, and after one crash the lane
                        // buttons too, until the gear is back at CG.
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
                    if (Fire_Controller.ins.Fire_Btn_Count < 4)
                    {
                        Fire_Controller.ins.Fire_Btn_Count++;
                        if (Fire_Controller.ins.Fire_Btn_Count == 3)
                        {
                            Fire_Controller.ins.Activate_Fire();
                        }
                    }
                    break;

                case "B":
                    if (MoveCounter == 0) return;
                    IsBreaker = true;
                    IsSpeeder = false;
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


                    // Shifts down only while above PG; reaching 0 also counts as reverse. With CG
                    // 1, PG is 0, so B from 1 gives R.
                    if (Gear_Multiplyer > PG)
                    {
                        Gear_Multiplyer--;
                        if (Gear_Multiplyer == 0)
                        {
                            Button_Mat.mainTexture = RearGearButton_Texture;
                            Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                            DS_L2_GameController.ins.Gear_txt("R");
                            IsRearGear = true;
                        }
                        else
                        {
                            Button_Mat.mainTexture = NormalGearButton_Texture;
                            Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                            DS_L2_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                            IsRearGear = false;
                        }
                        Deativate_Steering_Btn(0, false);
                        // On a downshift the lane buttons are hidden only from the second crash,
                        // in line with the crash messages in CrashRules.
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
                    // The brake light blinks on every accepted B press, even when the gear does
                    // not change.
                    StartCoroutine(BrakeLightCall());
                    if (Fire_Controller.ins.Fire_Btn_Count < 4)
                    {
                        Fire_Controller.ins.Fire_Btn_Count++;
                        if (Fire_Controller.ins.Fire_Btn_Count == 3)
                        {
                            Fire_Controller.ins.Activate_Fire();
                        }
                    }
                    break;

                case "L1":
                    // L1 in reverse follows the Rear_L path and counts its steps as positive for
                    // Speed.
                    if (IsRearGear)
                    {
                        Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Path.Assign_Path("Rear_L", Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                    }
                    else
                    {
                        if(Fire_Controller.ins.Fire_Btn_Count < 4)
                        {
                            Fire_Controller.ins.Fire_Btn_Count+=1;
                            if(Fire_Controller.ins.Fire_Btn_Count == 3)
                            {
                                Fire_Controller.ins.Activate_Fire();
                            }
                        }
                        
                        Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Path.Assign_Path("LF", Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                        Move_Indicator_Activate();
                    }
                    if (Allowed_Move_Count > 0)
                    {
                        Allowed_Move_Count-=1;
                        DS_L2_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                    }
                    MoveCounter++;
                    break;
                case "L2":
                    // In reverse the body turns right while the tyres steer left, on the Rear_L
                    // path, and the speed total loses Gear_Multiplyer.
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
                        // Forward left turn: body yaw −60, tyres to the left, path code L.
                        Rotate_Car(true);
                        IsLeftTyer = true;
                        IsTyerTurning = true;
                        Path.Assign_Path("L",Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                        if(Fire_Controller.ins.Fire_Btn_Count < 4)
                        {
                            Fire_Controller.ins.Fire_Btn_Count+=1;
                            if(Fire_Controller.ins.Fire_Btn_Count == 3)
                            {
                                Fire_Controller.ins.Activate_Fire();
                            }
                        }
                        Move_Indicator_Activate();
                    }

                    if (Allowed_Move_Count > 0)
                    {
                        Allowed_Move_Count-=1;
                        DS_L2_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                    }
                    MoveCounter++;
                    break;

                case "R1":
                    if (IsRearGear)
                    {
                        Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Path.Assign_Path("Rear_R", Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                    }
                    else
                    {
                        
                        if(Fire_Controller.ins.Fire_Btn_Count < 4)
                        {
                            Fire_Controller.ins.Fire_Btn_Count+=1;
                            if(Fire_Controller.ins.Fire_Btn_Count == 3)
                            {
                                Fire_Controller.ins.Activate_Fire();
                            }
                        }
                        
                        Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Path.Assign_Path("RF", Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                        Move_Indicator_Activate();
                    }
                    if (Allowed_Move_Count > 0)
                    {
                        Allowed_Move_Count-=1;
                        DS_L2_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                    }
                    MoveCounter++;
                    break;
                case "R2":
                    // In reverse the body turns left while the tyres steer right, on the Rear_R
                    // path.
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
                        Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Rotate_Car(false);
                        IsLeftTyer = false;
                        IsTyerTurning = true;
                        Path.Assign_Path("R",Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);

                         if(Fire_Controller.ins.Fire_Btn_Count < 4)
                        {
                            Fire_Controller.ins.Fire_Btn_Count+=1;
                            if(Fire_Controller.ins.Fire_Btn_Count == 3)
                            {
                                Fire_Controller.ins.Activate_Fire();
                            }
                        }
                        Move_Indicator_Activate();
                    }
                    if (Allowed_Move_Count > 0)
                    {
                        Allowed_Move_Count-=1;
                        DS_L2_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                    }
                    MoveCounter++;
                    break;

                // SP only changes the button's look.
                case "SP":
                    SP_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    break;

                // Flips the view; TopViewButton sets the pressed look again.
                case "TV":
                    TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    TopViewButton();
                    break;
            }

            // Runs after every accepted action that did not return early.
            CarMovement.CheckCarMovement = false;
        }
    }

    /// <summary>
    /// Puts all nine 3D buttons back to the idle material; Steering_Btn_Call does this before
    /// marking one as pressed, so at most one looks pressed.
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
    /// Starts the move set up by the last Path.Assign_Path, only while IsValidMove is true, and
    /// turns on smoke, track scroll at 0.3 and wheel spin. Reset_Path_Detector turns the smoke off,
    /// but the scroll speed goes back to 0 only in Start.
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
    /// Puts the path detector on the last waypoint entered with index and direction 0 and the
    /// waypoint yaw, and marks the car as stopped. Does nothing during the 0.5 s turn, so a crash
    /// mid-turn leaves the detector where it is.
    /// </summary>
    public void Reset_Path_Detector()
    {
        if (!IsRotating)
        {
            Path.index = 0;
            Path.direction = 0;
            CarMovement.IsMoving = false;
            Path.transform.position = CurruntPolygon.position;
            Path.transform.rotation = Quaternion.Euler(0, RotationAngle_WP, 0);
            TyerSmoke.SetActive(false);
        }
    }

    /// <summary>
    /// Switches to the crash camera and outer body, stops wheel spin, sets IsGameEnd so Update
    /// pushes the body forward, and starts the end sequence. CrashCount goes back to 0 here.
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
    /// Places the crash camera at the body plus CrashCamDistance; after 0.5 s it turns on gravity
    /// and rolling and aims the camera, and after 2 s more it shows the end screen with
    /// EndGame_Message. The waits run on scaled time.
    /// </summary>
    IEnumerator wait_endgame()
    {
        CrashCamera.transform.position = new Vector3(CarBodyOuter.transform.position.x + CrashCamDistance.x, CarBodyOuter.transform.position.y + CrashCamDistance.y, CarBodyOuter.transform.position.z + CrashCamDistance.z);
        yield return new WaitForSeconds(0.5f);
        CarBodyOuter.GetComponent<Rigidbody>().useGravity = true;
        StartRolling = true;
        CrashCamera.transform.LookAt(CarBodyOuter.transform.position);
        yield return new WaitForSeconds(2f);
        DS_L2_GameController.ins.EndGame_UI(EndGame_Message);
    }

    /// <summary>
    /// Resets the path detector, plays the crash sound and flags the crash, so Steering_Btn_Call
    /// ignores input until the game controller clears the flag. Below level 2 any crash syncs and
    /// ends the game. From level 2, crashes raise CrashCount 0→1→2→3, each with its own message,
    /// the third one hiding the lane buttons; later crashes repeat the last message.
    /// </summary>
    public void CrashRules()
    {
        Reset_Path_Detector();
        Crash_SFX.Play();

        // A crash on the first move undoes the count, so S and B stay refused.
        if (MoveCounter == 1)
        {
            MoveCounter = 0;
        }
        DS_L2_GameController.ins.IsCrashed = true;

        if (Communication.InfoControl.DS_LVL < 2)
        {
            Communication.InfoControl.webAPIServives.sync(2);
            EndGame();
            return;
        }
        else
        {
            if (CrashCount == 0)
            {
                DS_L2_GameController.ins.Crash_Massage_Txt.text = "Lose Ability to Speed UP in Lane Shift";
                DS_L2_GameController.ins.Crash_Panel.SetActive(true);
                CrashCount++;
            }
            else if (CrashCount == 1)
            {
                DS_L2_GameController.ins.Crash_Massage_Txt.text = "Lose Ability to Speed DOWN in Lane Shift";
                DS_L2_GameController.ins.Crash_Panel.SetActive(true);
                CrashCount++;
            }
            else if (CrashCount == 2)
            {
                Deativate_Steering_Btn(1, false);
                DS_L2_GameController.ins.Crash_Massage_Txt.text = "Lane Shift is No more Available";
                DS_L2_GameController.ins.Crash_Panel.SetActive(true);
                CrashCount++;
            }
            else
            {
                DS_L2_GameController.ins.Crash_Massage_Txt.text = "Lane Shift is No more Available";
                DS_L2_GameController.ins.Crash_Panel.SetActive(true);
            }
            // Sends the count to the gear box display, also on repeat crashes at 3.
            DS_L2_GameController.ins.GearBox_UI(CrashCount);
            Debug.Log("CrashCount == " + CrashCount);
        }
    }

    /// <summary>
    /// Each tag is checked in its own if, so pit_f both ends the game and becomes CurruntPolygon
    /// further down.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "boundry")
        {
            EndGame();
        }

        // Raises the shared level by one before Check_Winner sees it, syncs with 2, shows the
        // winner and slows time to 0.001, which Start later restores.
        if (other.gameObject.tag == "win")
        {
            tag_win = other.gameObject;
            Communication.InfoControl.DS_LVL++;
            DS_L2_GameController.ins.Check_Winner(Communication.InfoControl.DS_LVL);
            // RaceTime_Record stays 0 until a sectorTrigger is passed, so a win without one stores
            // no lap.
            if (CrashCount == 0 && (RaceTime_Record > 0 && RaceTime_Record <= 25))
            {
                Communication.InfoControl.gameStats.AddLaneRecord(3, RaceTime_Record);
                Communication.InfoControl.gameStats.Race_Lap_Time = RaceTime_Record;
            }

            Communication.InfoControl.webAPIServives.sync(2);
            DS_L2_GameController.ins.ShowWinner(true);
            Time.timeScale = 0.001f;
        }

        if (other.gameObject.tag == "pit_f")
        {
            Crash_SFX.Play();
            EndGame_Message = "Wrong Move try again";
            EndGame();
        }

        // Turns off the fire, shows WP_Win_1_2 and calls Lock_Pit(0, false); leaving a pit_f
        // trigger calls Lock_Pit(0, true).
        if (other.gameObject.tag == "pit_r")
        {
            Fire_Controller.ins.deactivate();
            WP_Win_1_2.SetActive(true);
            DS_L2_GameController.ins.Lock_Pit(0, false);
        }

        // Ends the game with the fire message and starts the alarm; leaving the fire trigger
        // before the end screen swaps the message and stops the alarm.
        if (other.gameObject.tag == "fire")
        {
            Crash_SFX.Play();
            EndGame_Message = "Caught in Fire \n Try Again!";
            EndGame();
            Communication.InfoControl.webAPIServives.sync(2);
            Fire_Alarm_SFX.Play();
        }

        if (other.gameObject.tag == "wp" || other.gameObject.tag == "pit_f" || other.gameObject.tag == "pit_r")
        {
            CurruntPolygon = other.gameObject.transform;
        }

        // Sector time is 6250 / Speed: Speed 250 gives 25.00 and Speed 300 gives 20.83.
        // TrackRecord only takes a lower value; Speed 0 gives positive infinity in float division,
        // which never becomes a record.
        if (other.name == "sectorTrigger")
        {
            int ActualRecordTime = 25 * 250;
            float RaceSpeed = Speed;
            float CalculatedRecord = ActualRecordTime / RaceSpeed;

            if (CalculatedRecord < DS_L2_GameController.ins.TrackRecord)
            {
                DS_L2_GameController.ins.TrackRecord = CalculatedRecord;
            }
            RaceTime_Record = CalculatedRecord;
            DS_L2_GameController.ins.YourRecord.GetComponent<TextMesh>().text = CalculatedRecord.ToString("00.00");
            DS_L2_GameController.ins.UpdateSectorRecords();
        }

    }

    /// <summary>
    /// Leaving the fire trigger swaps the end message and stops the alarm; leaving wpgoline or
    /// pit_f calls Lock_Pit with true.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "fire")
        {
            EndGame_Message = "CWrong Move \n Try Again!";
            Fire_Alarm_SFX.Stop();
        }
        if (other.tag == "wpgoline")
        {
            DS_L2_GameController.ins.Lock_Pit(1, true);
        }
        if (other.gameObject.tag == "pit_f")
        {
            DS_L2_GameController.ins.Lock_Pit(0, true);
        }
    }

}
