/*
 * Drives the player car in a button-based driving lesson: gear changes, moves along a path,
 * turning, camera control, the crash sequence and the trigger zones on the track.
 * Steering_Btn_Call takes a button name and drops it unless the current sequence allows it. If the
 * car is stopped, it either shifts Gear_Multiplyer within the PG to NG range or passes a direction
 * key and the gear to Path.Assign_Path and updates the HUD speed. Move_Car starts the
 * DS_16_CarPathFollow on the same object. When Reset_Path_Detector runs while that component
 * reports motion, PerformAction reports the chosen action to the sequence objective. The car, path
 * detector and camera share the angle fields Rotate_Angle and RotationAngle_WP. Start relies on
 * DS_16_GameController.ins and Communication.InfoControl already being set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DS_16_CarController : MonoBehaviour
{
    /// <summary>
    /// Singleton reference. Awake fills it only while it is null, so the first instance to wake
    /// keeps it.
    /// </summary>
    public static DS_16_CarController ins;

    [Header("Brake Light")]
    public GameObject brakeLight;
    
    [Header("Car Bodies")]
    public GameObject CarBodyInner;
    public GameObject CarBodyOuter;

    public GameObject CarCamera;
    public GameObject CrashCamera;
    public GameObject CP_Inner;
    public GameObject CP_Outer;
    /// <summary>
    /// When false, LateUpdate eases the camera onto CP_Inner. When true, it eases onto CP_Outer and
    /// allows drag panning. TopViewButton flips it, and Start sets it true before calling
    /// TopViewButton, so play begins with it false.
    /// </summary>
    public bool IsInnerView;

    /// <summary>
    /// Set by wait_endgame after a crash and cleared by ResumeGame. While true, LateUpdate spins
    /// the outer body's first child.
    /// </summary>
    public bool StartRolling;
    /// <summary>
    /// Offset added to the outer body's position to place the crash camera in wait_endgame.
    /// </summary>
    public Vector3 CrashCamDistance;

    [SerializeField]
    private GameObject TyerSmoke;
    [SerializeField]
    private Material lanePiece_material;
    
    [Header("Scripts")]
    public DS_16_PathDetector Path;
    DS_16_CarPathFollow CarMovement;
    [Header("3D Buttons")]
    public GameObject Brake_Btn_B;
    public GameObject Speed_Btn_S;
    public GameObject Forward_Btn_F;
    public GameObject Switch_Lan_Left_Btn_L1;
    public GameObject Turn_Left_Btn_L2;
    public GameObject Switch_Lan_Right_Btn_R1;
    public GameObject Turn_Right_Btn_R2;
    public GameObject SP_Btn;  //Self Parking Button
    public GameObject TV_Btn;

    /// <summary>
    /// Move_Car starts the car only while this is true.
    /// </summary>
    public bool IsValidMove;
    
    [Header("Switching Materials For Buttons")]
    public Material Button_Mat;
    public Material Button_Mat_Pressed;
    public Texture RearGearButton_Texture;
    public Texture NormalGearButton_Texture;
    /// <summary>
    /// Set when braking takes Gear_Multiplyer to 0. Move buttons then use the "Rear_" path keys and
    /// take the gear off the speed average instead of adding it.
    /// </summary>
    public bool IsRearGear;

    [Header("Car Controlls")]
    public int Gear_Multiplyer;
    /// <summary>
    /// CG is the base gear, copied from Gear_Multiplyer by UpdateGear. Check_Gear_Limit sets PG to
    /// one below it and NG to one above, and these bound what S and B can reach.
    /// </summary>
    public int CG;
    public int NG;
    public int PG;
    bool IsSpeeder;
    bool IsBreaker;
    /// <summary>
    /// Target yaw for the car. Update slerps toward it while IsRotating, and RoundingRotation snaps
    /// it to a multiple of 60.
    /// </summary>
    public float Rotate_Angle;
    bool IsRotating;
    public GameObject Tyer_L, Tyer_R;
    public GameObject Steering_GO;
    float Tyer_angle;
    bool IsTyerTurning;
    bool IsLeftTyer;
    public string EndGame_Message;
    public bool IsGameEnd;
    public int CrashCount;
    public Transform CurruntPolygon;
    /// <summary>
    /// Yaw applied to the path detector and used as the camera's yaw while panning. Unlike
    /// Rotate_Angle, it is never rounded.
    /// </summary>
    public float RotationAngle_WP;
    
    [Header("Speed Calculation")]
    public float Speed;
    /// <summary>
    /// The speed average starts from one space over one move, so the first division is never by
    /// zero.
    /// </summary>
    public float No_Of_Spaces_Moved = 1;
    public float Moves_Count = 1;
    /// <summary>
    /// Shown as the fuel value when the scene starts.
    /// </summary>
    public float Allowed_Move_Count = 56;

    /// <summary>
    /// Brake light blink timing. With the defaults, 5 cycles of 0.1 s on and 0.1 s off make the
    /// light flash for one second.
    /// </summary>
    [SerializeField]
    private float bl_delay = 0.1f;
    [SerializeField]
    private int bl_freq = 5;
    /// <summary>
    /// Yaw that RotateTrackEffect treats as zero scroll angle.
    /// </summary>
    [SerializeField]
    private float angleOffset = 90;

    Vector3 hit_position = Vector3.zero;
    Vector3 current_position = Vector3.zero;
    Vector3 camera_position = Vector3.zero;

    [Header("Audio Sources")]
    public AudioSource Crash_SFX;

    [Header("Win Checks")]
    public GameObject WP_Win_1_2;

    [Header("Camera Controls")]
    public float smoothTime;
    public float distance;
    /// <summary>
    /// SmoothDamp state for the camera's pitch while panning. Both the touch and mouse branches
    /// share it.
    /// </summary>
    float yVelocity;
    Vector3 velocity = Vector3.zero;
    private float oldTouchDistance;
    private Vector2 oldTouchVector;
    /// <summary>
    /// Slot 0 holds the last drag point, and null means the next frame only records a start point.
    /// Every assignment here sets slot 1 to null.
    /// </summary>
    private Vector2?[] oldTouchPositions = { null, null };

    public GameObject GearGlow_21;

    //Sequence Buttons
    public DS_16_SteeringBtnCall L1_SRC;
    public DS_16_SteeringBtnCall L2_SRC;
    public DS_16_SteeringBtnCall R1_SRC;
    public DS_16_SteeringBtnCall R2_SRC;
    public DS_16_SteeringBtnCall F_SRC;
    public DS_16_SteeringBtnCall B_SRC;
    public DS_16_SteeringBtnCall S_SRC;
    public DS_16_SteeringBtnCall TV_SRC;
    public DS_16_SteeringBtnCall SP_SRC;

    public DS_16_Sequence sequenceManager;

    public string selectedAction;

    /// <summary>
    /// Gear at the last action reported to the objective. PerformAction compares it with
    /// Gear_Multiplyer to tell whether the gear changed in between.
    /// </summary>
    private int previousGear;

    void Awake()
    {
        if (ins == null)
        {
            ins = this;
        }
    }

    void Start()
    {
        // Restores normal time so that WaitForSeconds coroutines and deltaTime motion run at full
        // speed.
        Time.timeScale = 1;

        Moves_Count = 1;
        No_Of_Spaces_Moved = 1;

        // Needs the game controller singleton to exist already.
        DS_16_GameController.ins.FuelText(Allowed_Move_Count.ToString());

        EndGame_Message = "Wrong Move Try Again";
        IsInnerView = true;
        CrashCamera.SetActive(false);
        CarCamera.SetActive(true);

        StartRolling = false;
        // IsInnerView was just set true, so this toggle shows the inner body, hides the TV and
        // leaves IsInnerView false. It also runs the sequence 41 check inside TopViewButton.
        TopViewButton();

        // Seeds CG from the starting gear, so gear limits are fixed around it until UpdateGear or
        // ResumeGame runs again.
        UpdateGear();

        Crash_SFX.Stop();
        
        // Must be on the same GameObject. LateUpdate reads its IsMoving flag every frame.
        CarMovement = this.gameObject.GetComponent<DS_16_CarPathFollow>();
        CarMovement.CheckCarMovement = false;

        // Both button materials are shared assets, so swapping their texture changes every button
        // that uses them at once.
        Button_Mat.mainTexture = NormalGearButton_Texture;
        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;

        GearGlow_21.SetActive(false);

        //Getting Sequence Button Scripts
        L1_SRC = Switch_Lan_Left_Btn_L1.GetComponent<DS_16_SteeringBtnCall>();
        L2_SRC = Turn_Left_Btn_L2.GetComponent<DS_16_SteeringBtnCall>();
        R1_SRC = Switch_Lan_Right_Btn_R1.GetComponent<DS_16_SteeringBtnCall>();
        R2_SRC = Turn_Right_Btn_R2.GetComponent<DS_16_SteeringBtnCall>();
        F_SRC = Forward_Btn_F.GetComponent<DS_16_SteeringBtnCall>();
        B_SRC = Brake_Btn_B.GetComponent<DS_16_SteeringBtnCall>();
        S_SRC = Speed_Btn_S.GetComponent<DS_16_SteeringBtnCall>();
        TV_SRC = TV_Btn.GetComponent<DS_16_SteeringBtnCall>();
        SP_SRC = SP_Btn.GetComponent<DS_16_SteeringBtnCall>();

        // Replaces the serialized material with the one held by Communication.InfoControl before
        // any scroll values are written.
        lanePiece_material = Communication.InfoControl.lanePiece_material;
        RotateTrackEffect(transform.localEulerAngles.y);

        TyerSmoke.SetActive(false);
        // RotateTrackEffect just set the scroll speed to 0.3, so this sets it back to 0 to keep
        // the track still until the first move.
        lanePiece_material.SetFloat("_ScrollSpeed", 0);

        brakeLight.SetActive(false);
    }

    /// <summary>
    /// Toggles the brake light bl_freq times, 2 × bl_delay per cycle. Every B press starts a new
    /// copy, so presses made while one is running interleave their toggles.
    /// </summary>
    IEnumerator BrakeLightCall()
    {
        for(int i = 0; i < bl_freq; i++){
            brakeLight.SetActive(true);
            yield return new WaitForSeconds(bl_delay);

            brakeLight.SetActive(false);
            yield return new WaitForSeconds(bl_delay);
        }
    }

    /// <summary>
    /// Scroll angle is angleOffset minus the yaw: at yaw 60 with offset 90 the angle is 30, and at
    /// yaw 90 it is 0. Each call also sets the scroll speed to 0.3, so calling it starts the track
    /// scrolling.
    /// </summary>
    void RotateTrackEffect(float rotAngle){
        float correctionAngle = -(rotAngle - angleOffset);

        lanePiece_material.SetFloat("_ScrollAngle", correctionAngle);
        lanePiece_material.SetFloat("_ScrollSpeed", 0.3f);
    }

    /// <summary>
    /// Running average of spaces per move, times 100. From the 1/1 start, a forward move in gear 2
    /// gives 3/2 = 150. A later reverse move in gear 1 gives 2/3, shown as 67.
    /// </summary>
    void Calculate_Speed(int CurruntSpaces)
    {
        No_Of_Spaces_Moved += CurruntSpaces;
        Moves_Count++;
        Speed = (No_Of_Spaces_Moved/Moves_Count)*100;
        DS_16_GameController.ins.HUD_Speedometer_text.text = Speed.ToString("F0");
    }

    /// <summary>
    /// Snaps both the car and the path detector to Rotate_Angle at once, instead of waiting for the
    /// slerp in Update, and clears the speed and brake flags.
    /// </summary>
    public void Reset_Position_AfterCrash()
    {
        Path.transform.rotation = Quaternion.Euler(0f, Rotate_Angle, 0f); 
        transform.rotation = Quaternion.Euler(0f, Rotate_Angle, 0f); 
        IsSpeeder = false;
        IsBreaker = false;
        Time.timeScale = 1f;
        RotateTrackEffect(Rotate_Angle);

    }

    public void UpdateGear()
    {
        CG = Gear_Multiplyer;
    }

    private void Update()
    {
        if (IsRotating)
        {
            // Eases 6 × deltaTime of the remaining angle each frame. At 60 fps that is 10% per
            // frame, so by the time Rotate_Wait clears the flag after 0.5 s, about 96% of the turn
            // is done.
            this.transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0f, Rotate_Angle, 0f), Time.deltaTime * 6f);
        }

        if (IsTyerTurning)
        {
             Rotate_Tires(IsLeftTyer);
        }

        if (IsGameEnd)
        {
            // During the crash sequence the outer body slides forward in its own space at one unit
            // per second.
            CarBodyOuter.transform.Translate(Vector3.forward * Time.deltaTime);
        }
    }

    private void LateUpdate() {
        if (CarMovement.IsMoving)
        {
            // Spins the wheel child at index 1 by 10 degrees per frame, in opposite directions on
            // the two sides. The amount does not scale with deltaTime.
            Tyer_L.transform.GetChild(1).transform.Rotate(10f, 0f, 0f);
            Tyer_R.transform.GetChild(1).transform.Rotate(-10f, 0f, 0f);
        }

        if (StartRolling)
        {
            // Time.time keeps growing, so the roll gets faster the longer the scene has been
            // running.
            CarBodyOuter.transform.GetChild(0).transform.Rotate(Vector3.down * Time.time * 0.05f);
        }

        if (!IsInnerView)
        {
            // No touches means any drag has ended, so the next drag starts fresh.
            if (Input.touchCount == 0)
            {
                oldTouchPositions[0] = null;
                oldTouchPositions[1] = null;
            }

            CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Inner.transform.position, ref velocity, smoothTime);
            
            // Camera rotation is left alone during the 0.5 s turn window and only eased toward the
            // target otherwise.
            if (!IsRotating)
            {
                CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Inner.transform.rotation, Time.deltaTime * 10f);
            }
        }
        else
        {
            int LeftMouse = 1;
            // With no two-finger touch and mouse button index 1 not held, the drag state is
            // cleared and the camera eases back to CP_Outer. Releasing a drag therefore returns
            // the view.
            if (Input.touchCount < 2 && !Input.GetMouseButton(LeftMouse))
            {
                oldTouchPositions[0] = null;
                oldTouchPositions[1] = null;

                CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Outer.transform.position, ref velocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Outer.transform.rotation, Time.deltaTime * 10f);
            }
            else
            {
                if (Input.touchCount > 1)
                {
                    // Slot 0 empty means this is the first frame of a drag, so only the start
                    // point is stored. The slot 1 test can only pass on that first frame, since
                    // every assignment nulls slot 1.
                    if (!oldTouchPositions[0].HasValue || oldTouchPositions[1].HasValue)
                    {
                        oldTouchPositions[0] = Input.GetTouch(0).position;
                        oldTouchPositions[1] = null;
                    }
                    else
                    {
                        Vector2 newTouchPosition = Input.GetTouch(0).position;
                        // Moves the camera against the drag, scaled to world units. For example,
                        // 100 px on a 1000 px-high screen with orthographicSize 5 gives 100 × 5 /
                        // 1000 × 10 = 5 units, along the camera's own axes.
                        CarCamera.transform.position += CarCamera.transform.TransformDirection((Vector2)(oldTouchPositions[0] - newTouchPosition) * Camera.main.orthographicSize / Camera.main.pixelHeight * 10);
                        oldTouchPositions[0] = newTouchPosition;
                    }

                    // While panning, pitch eases toward 60 degrees, yaw is held at
                    // RotationAngle_WP and roll is 0.
                    float fixedX = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60, ref yVelocity, smoothTime);
                    CarCamera.transform.rotation = Quaternion.Euler(fixedX, RotationAngle_WP, 0);
                }

                // Can run in the same frame as the touch branch above. Both read and write slot 0,
                // so mixing mouse and touch merges their deltas.
                if (Input.GetMouseButton(LeftMouse))
                {
                    
                    if (!oldTouchPositions[0].HasValue || oldTouchPositions[1].HasValue)
                    {
                        oldTouchPositions[0] = Input.mousePosition;
                        oldTouchPositions[1] = null;
                    }
                    else
                    {
                        Vector2 newTouchPosition = Input.mousePosition;
                        CarCamera.transform.position += CarCamera.transform.TransformDirection((Vector2)(oldTouchPositions[0] - newTouchPosition) * Camera.main.orthographicSize / Camera.main.pixelHeight * 10);
                        oldTouchPositions[0] = newTouchPosition;
                        
                    }
                    float fixedX = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60, ref yVelocity, smoothTime);
                    CarCamera.transform.rotation = Quaternion.Euler(fixedX, RotationAngle_WP, 0);
                }
            }
        }
    }

    /// <summary>
    /// Switches between the two car bodies and shows the TV view only with the outer one. Sequence
    /// 41 is the last step, and the first toggle there advances Sequence_no to 42, so the closing
    /// steps run once.
    /// </summary>
    public void TopViewButton()
    {
        if(IsInnerView)
        {
            CarBodyOuter.SetActive(false);
            CarBodyInner.SetActive(true);
            DS_16_GameController.ins.Show_Tv(false);
            IsInnerView = false;
        }
        else
        {
            CarBodyInner.SetActive(false);
            CarBodyOuter.SetActive(true);
            DS_16_GameController.ins.Show_Tv(true);
            IsInnerView = true;
        }

        if (DS_16_GameController.ins.Sequence_no == 41)
        {
            Debug.Log("Stoping Glow in Last sequence : 41");
            DS_16_GameController.ins.Sequence_no++;
            DS_16_GameController.ins.Glow_Idle();

            if (Communication.InfoControl.DS_LVL == 0)
            {
                DS_16_GameController.ins.Information_Billboards.SetActive(false);
            }
            Path.DeactiveDest();
            
            // Invoked by method name, so renaming LastMessageL1 stops the final message without a
            // compile error.
            Invoke("LastMessageL1", 0.5f);
        }
    }
    
    /// <summary>
    /// Called every Update while IsTyerTurning. The angle checks only ever assign -30 or 30, so a
    /// left turn always aims at -30 degrees and a right turn at 30. The wheel and the steering
    /// model ease 3 × deltaTime of the way there each frame, with the steering using the negated
    /// angle around Z.
    /// </summary>
    public void Rotate_Tires(bool IsLeft)
    {
        if (IsLeft)
        {
            if (Tyer_angle > -30f)
            {
                Tyer_angle = -30f;
            }
        }
        else
        {
            if (Tyer_angle < 30f)
            {
                Tyer_angle = 30f;
            }
        }
        Steering_GO.transform.localRotation = Quaternion.Slerp(Steering_GO.transform.localRotation, Quaternion.Euler(22f, 0f, -Tyer_angle), Time.deltaTime * 3f);
        Tyer_L.transform.localRotation = Quaternion.Slerp(Tyer_L.transform.localRotation, Quaternion.Euler(0f, Tyer_angle, 0f), Time.deltaTime * 3f);
        Tyer_R.transform.localRotation = Quaternion.Slerp(Tyer_R.transform.localRotation, Quaternion.Euler(0f, Tyer_angle, 0f), Time.deltaTime * 3f);
    }

    /// <summary>
    /// Runs from Rotate_Wait once the 0.5 s turn ends. It snaps the wheel and steering back to rest
    /// and turns children 1 and 6 of the top-view panel back on if that panel is open.
    /// </summary>
    void Reset_Tyer_Rotation()
    {
        IsTyerTurning = false;
        Tyer_angle = 0f;
        Steering_GO.transform.localEulerAngles = new Vector3(22f, 0f, 0f);
        Tyer_L.transform.localEulerAngles = Vector3.zero;
        Tyer_R.transform.localEulerAngles = Vector3.zero;

        if(DS_16_GameController.ins.TopView_Pannel.activeSelf)
        {
            DS_16_GameController.ins.TopView_Pannel.transform.GetChild(1).gameObject.SetActive(true);
            DS_16_GameController.ins.TopView_Pannel.transform.GetChild(6).gameObject.SetActive(true);
        }
        
    }

    /// <summary>
    /// Snaps a turned yaw to the nearest multiple of Round_Multiplyer (60) by testing fixed ranges
    /// from -60 to 420. The bounds are strict and the ranges do not overlap, so at most one branch
    /// fires. A value exactly on a bound, or outside that span, is left unchanged.
    /// </summary>
    void RoundingRotation(float CarRotation, float Round_Multiplyer)
    {
        float a = Round_Multiplyer;
        float b = -30f;
        float c = -60f;
        
        // From -60 to 0, values above -30 round to 0 and the rest round to 300, which
        // Quaternion.Euler treats the same as -60.
        if(CarRotation > c && CarRotation < 0f)
        {
            if(CarRotation > b)
            {
                Rotate_Angle = 0f;
            }   
            else
            {
                Rotate_Angle = 300f;
            }
            Debug.Log("Rounding Rotation 0 : "+c+" "+b+" "+0f+" Rotate_Angle : "+Rotate_Angle);
            
        }


        float a1 = a/2;
        float b1 = 0f;
        if(CarRotation > b1 && CarRotation < Round_Multiplyer)
        {
            if(CarRotation > a1)
            {
                Rotate_Angle = Round_Multiplyer;
            }
            else
            {
                Rotate_Angle = 0f;
            }
            Debug.Log("Rounding Rotation 1 : "+0f+" "+a1+" "+Round_Multiplyer+" Rotate_Angle : "+Rotate_Angle);
        }

        float a2 = a + Round_Multiplyer;
        float c2 = a1 + Round_Multiplyer;
        float b2 = a;
        // Example: a car at 58 degrees turning right gives 118, which falls in 60 to 120 and is
        // above 90, so Rotate_Angle becomes 120.
        if(CarRotation > b2 && CarRotation < a2)
        {
            if(CarRotation > c2)
            {
                Rotate_Angle = a2;
            }
            else
            {
                Rotate_Angle = b2;
            }
            Debug.Log("Rounding Rotation 2 : "+b2+" "+c2+" "+a2+" Rotate_Angle : "+Rotate_Angle);
        }


        
        float a3 = a2 + Round_Multiplyer;
        float c3 = c2 + Round_Multiplyer;
        float b3 = a2;
        if(CarRotation > b3 && CarRotation < a3)
        {
            if(CarRotation > c3)
            {
                Rotate_Angle = a3;
            }
            else
            {
                Rotate_Angle = b3;
            }
            Debug.Log("Rounding Rotation 3 : "+b3+" "+c3+" "+a3+" Rotate_Angle : "+Rotate_Angle);
        }


        float a4 = a3 + Round_Multiplyer;
        float c4 = c3 + Round_Multiplyer;
        float b4 = a3;
        if(CarRotation > b4 && CarRotation < a4)
        {
            if(CarRotation > c4)
            {
                Rotate_Angle = a4;
            }
            else
            {
                Rotate_Angle = b4;
            }
            Debug.Log("Rounding Rotation 4 : "+b2+" "+c2+" "+a2+" Rotate_Angle : "+Rotate_Angle);
        }


        
        float a5 = a4 + Round_Multiplyer;
        float c5 = c4 + Round_Multiplyer;
        float b5 = a4;
        if(CarRotation > b5 && CarRotation < a5)
        {
            if(CarRotation > c5)
            {
                Rotate_Angle = a5;
            }
            else
            {
                Rotate_Angle = b5;
            }
            Debug.Log("Rounding Rotation 5 : "+b5+" "+c5+" "+a5+" Rotate_Angle : "+Rotate_Angle);
        }


        float a6 = a5 + Round_Multiplyer;
        float c6 = c5 + Round_Multiplyer;
        float b6 = a5;
        if(CarRotation > b6 && CarRotation < a6)
        {
            if(CarRotation > c6)
            {
                Rotate_Angle = a6;
            }
            else
            {
                Rotate_Angle = b6;
            }
            Debug.Log("Rounding Rotation 6 : "+b6+" "+c6+" "+a6+" Rotate_Angle : "+Rotate_Angle);
        }

        
        float a7 = a6 + Round_Multiplyer;
        float c7 = c6 + Round_Multiplyer;
        float b7 = a6;
        // Above 390 the result is Round_Multiplyer (60) rather than 420. Both give the same
        // heading once Euler wraps by 360.
        if(CarRotation > b7 && CarRotation < a7)
        {
            if(CarRotation > c7)
            {
                Rotate_Angle = Round_Multiplyer;
            }
            else
            {
                Rotate_Angle = b7;
            }
            Debug.Log("Rounding Rotation 7 : "+b7+" "+c7+" "+a7+" Rotate_Angle : "+Rotate_Angle);
        }
        
    }

    /// <summary>
    /// Turns by 60 degrees from the current yaw: left subtracts, right adds. Only the car's target
    /// is rounded, while the path detector's yaw keeps the raw sum. The track effect is pointed at
    /// the new heading and the 0.5 s rotation window starts.
    /// </summary>
    void Rotate_Car(bool IsLeft)
    {
        float CarRotation = this.transform.rotation.eulerAngles.y;
        float WP_Rotation = Path.transform.rotation.eulerAngles.y;

        if (IsLeft)
        {
            Rotate_Angle = CarRotation - 60f;
            RotationAngle_WP = WP_Rotation - 60f;
        }
        else
        {
            Rotate_Angle = CarRotation + 60f;
            RotationAngle_WP = WP_Rotation + 60f;
        }
        
       
            // A car at 0 turning left gives -60, which sits on the strict lower bound, so it stays
            // -60.
            RoundingRotation(Rotate_Angle, 60f);
        

        Debug.Log("Changing rotation angle : "+Rotate_Angle);
        RotateTrackEffect(Rotate_Angle);
        StartCoroutine(Rotate_Wait(IsLeft));
    }

    /// <summary>
    /// Keeps IsRotating on for 0.5 s, which drives the slerp in Update and blocks
    /// Reset_Path_Detector. The tyres are then reset.
    /// </summary>
    IEnumerator Rotate_Wait(bool IsLeft)
    {
        IsRotating = true;
        yield return new WaitForSeconds(0.5f);
        Reset_Tyer_Rotation();
        IsRotating = false;
    }

    /// <summary>
    /// Maps CG to its neighbouring gears: PG is CG - 1 but not below 0, and NG is CG + 1 but not
    /// above 6. For CG = 3, PG is 2 and NG is 4. A CG outside 0 to 6 leaves both unchanged.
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
    /// Has no effect before sequence 8. Button_No 0 shows or hides the turn buttons (L2, R2), 1 the
    /// lane-switch buttons (L1, R1), both in 3D and in the controller's UI. Any other number does
    /// nothing.
    /// </summary>
    public void Deativate_Steering_Btn(int Button_No, bool show)
    {
        if(sequenceManager.CurrentSequenceNumber() < 8)
        {
            return;
        }
        
        if (Button_No == 0)
        {
            Turn_Left_Btn_L2.transform.parent.gameObject.SetActive(show);
            Turn_Right_Btn_R2.transform.parent.gameObject.SetActive(show);
            DS_16_GameController.ins.L2_Button.gameObject.SetActive(show);
            DS_16_GameController.ins.R2_Button.gameObject.SetActive(show);
            
        }
        if (Button_No == 1)
        {
            Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive(show);
            Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive(show);
            DS_16_GameController.ins.L1_Button.gameObject.SetActive(show);
            DS_16_GameController.ins.R1_Button.gameObject.SetActive(show);

        }
    }
    
    public void Steering_Btn_Call(string ButtonName)
    {
        // Any name the current sequence does not list is dropped before anything changes.
        if(!sequenceManager.SequenceActions().Contains(ButtonName)){
            return;
        }

        List<string> CarActions = new List<string> {
            "F", "L1", "R1", "R2", "L2"
        };
        // Only a stopped car records a move action. PerformAction later reports it to the
        // objective.
        if(CarActions.Contains(ButtonName) && !CarMovement.IsMoving)
        {
            selectedAction = ButtonName;
        }

        // Runs before the IsMoving check, so S completes sequence 13 even while the car is moving.
        if(sequenceManager.CurrentSequenceNumber() == 13 && ButtonName == "S"){
            sequenceManager.SequenceComplete();
        }

        // While the car is moving, every button below, including the mirrors and the view toggle,
        // is ignored.
        if (!CarMovement.IsMoving)
        {
            Steering_Btn_Normal_Mat();
            switch (ButtonName)
            {
                case "LeftMirror":
                    CP_Inner.transform.localRotation = UnityEngine.Quaternion.Euler(18, -30, 0);
                    break;
                case "RightMirror":
                    CP_Inner.transform.localRotation = UnityEngine.Quaternion.Euler(18, 30, 0);
                    break;
                case "ResetMirror":
                    CP_Inner.transform.localRotation = UnityEngine.Quaternion.Euler(18, 0, 0);
                    break;
                case "S":
                    Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    
                    IsSpeeder = true;
                    IsBreaker = false;

                    Check_Gear_Limit();

                    // Turns and lane switches are offered only at the base gear CG. Lane switches
                    // also need three or fewer crashes.
                    if (Gear_Multiplyer == CG)
                    {
                        Debug.Log("Same Gear in button S");
                        if (!IsRearGear)
                        {
                            Deativate_Steering_Btn(0, true);
                        } 
                        if(CrashCount <= 2)
                        {
                            Deativate_Steering_Btn(1, true);
                        }
                    }

                    // Upshifts one step while below NG. With CG = 1, S can take the gear from 0 to
                    // 1 to 2 and no further. Leaving CG hides the turn buttons, and also the lane
                    // buttons once there has been a crash.
                    if (Gear_Multiplyer < NG)
                    {
                        Gear_Multiplyer++;
                        if (Gear_Multiplyer > 5)
                        {
                            Gear_Multiplyer = 5;
                        }
                        Button_Mat.mainTexture = NormalGearButton_Texture;
                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                        DS_16_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                        IsRearGear = false;
                        Deativate_Steering_Btn(0, false);
                        if(CrashCount >= 1)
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
                            if(CrashCount <= 2)
                            {
                                Deativate_Steering_Btn(1, true);
                            } 
                        }
                    }

                    break;
                case "B":
                    Brake_Btn_B.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    IsBreaker = true;
                    IsSpeeder = false;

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

                    // Downshifts one step while above PG. Reaching 0 swaps the shared button
                    // textures to the reverse texture and shows "R" in place of a number.
                    if (Gear_Multiplyer > PG)
                    {
                        Gear_Multiplyer--;
                        if (Gear_Multiplyer == 0)
                        {
                            
                            Button_Mat.mainTexture = RearGearButton_Texture;
                            Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                            DS_16_GameController.ins.Gear_txt("R");
                            IsRearGear = true;
                        }
                        else
                        {
                                Button_Mat.mainTexture = NormalGearButton_Texture;
                                Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                                DS_16_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                                IsRearGear = false;
                        }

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

                    // Starts the blink even when the gear could not drop any further.
                    StartCoroutine(BrakeLightCall());

                    break;
                case "F":
                // In reverse the path uses the "Rear_F" key and the speed average takes the gear
                // off.
                if (IsRearGear)
                {
                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    Path.Assign_Path("Rear_F", Gear_Multiplyer);

                    Calculate_Speed(-Gear_Multiplyer);
                }
                else
                {
                    Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    Path.Assign_Path("F", Gear_Multiplyer);

                    Calculate_Speed(Gear_Multiplyer);
                }
                    break;
                case "L1":
                    if(IsRearGear)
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
                    break;
                case "L2":
                    if (IsRearGear)
                    {
                        Turn_Left_Btn_L2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        // In reverse, L2 turns the body the other way (Rotate_Car(false)) while
                        // the wheels still show a left turn.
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
                    break;
                case "R1":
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
                    break;
                case "R2":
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
                    break;
                // Only highlights the self-parking button.
                case "SP":
                    SP_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    break;
                case "TV":
                    TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    TopViewButton();
                    break;
            }
          
            // Cleared after every accepted button press while stopped.
            CarMovement.CheckCarMovement = false;
        }
    } //Button Section End Here !!

    private void LastMessageL1()
    {
        // Shows the closing message only on level 0.
        if (Communication.InfoControl.DS_LVL == 0)
        {
            DS_16_GameController.ins.massage_seq_29.SetActive(true);
        }
        
    }

    /// <summary>
    /// Returns all nine 3D buttons to the unpressed material. Each one needs a MeshRenderer.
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
    /// Starts the path-follow motion, turns on tyre smoke and scrolls the track along the car's
    /// current yaw.
    /// </summary>
    public void Move_Car()
    {
        if(IsValidMove)
        {
            CarMovement.Move();
            TyerSmoke.SetActive(true);
            lanePiece_material.SetFloat("_ScrollSpeed", 0.3f);
            RotateTrackEffect(transform.localEulerAngles.y);
        }
    }

    public void Reset_Path_Detector()
    {
        // A call during the 0.5 s turn window does nothing, so the path detector is not reset
        // mid-turn.
        if(!IsRotating)
        {
            Path.index = 0;
            Path.direction = 0;
            // The action is reported only if the car was moving. selectedAction is then cleared so
            // the same move is not reported twice.
            if(CarMovement.IsMoving){
                PerformAction();
                selectedAction = "";
            }
            CarMovement.IsMoving = false;
            // Puts the path detector back on the last waypoint recorded by the "wp" trigger,
            // facing RotationAngle_WP.
            Path.transform.position = CurruntPolygon.position;
            Path.transform.rotation = Quaternion.Euler(0f, RotationAngle_WP, 0f);
            TyerSmoke.SetActive(false);
            // RotateTrackEffect sets the scroll speed to 0.3, so the track keeps scrolling after
            // the smoke stops.
            RotateTrackEffect(transform.localEulerAngles.y);
        }   
    }

    /// <summary>
    /// Moves the car and the path detector onto obj and sets all three yaw fields to angle. It puts
    /// the gear back to 1 with previousGear matched, so the next report does not count a gear
    /// change. CG, PG and NG are not touched.
    /// </summary>
    public void RePositionAt(GameObject obj, float angle){
        Debug.Log("Re Position");
        CurruntPolygon = obj.transform;
        transform.position = obj.transform.position;
        transform.rotation = Quaternion.Euler(0, angle, 0);
        RotationAngle_WP = angle;
        Rotate_Angle = angle;

        Path.transform.position = CurruntPolygon.position;
        Path.transform.rotation = Quaternion.Euler(0f, RotationAngle_WP, 0f);

        Gear_Multiplyer = 1;
        previousGear = Gear_Multiplyer;

        Button_Mat.mainTexture = NormalGearButton_Texture;
        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
        DS_16_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
        IsRearGear = false;
    }

    public void PerformAction() {

        // Only move actions are reported. Gear, mirror and view buttons never count toward an
        // objective.
        if(selectedAction == "F" ||
            selectedAction == "L1" ||
            selectedAction == "L2" ||
            selectedAction == "R1" ||
            selectedAction == "R2")
        {
            Objective o = sequenceManager.SequenceObjective();
            if(o == null)
            {
                // A sequence with no objective completes on any move.
                sequenceManager.SequenceComplete();
            }
            else
            {
                // The second argument is true when the gear changed since the last reported move.
                o.ObjectiveAction(selectedAction, previousGear != Gear_Multiplyer);
                o.UpdateObjectivePopup(sequenceManager.objectivePopup);
 
                if(o.IsComplete())
                {
                    sequenceManager.SequenceComplete();
                }
            }

            previousGear = Gear_Multiplyer;
        }
    }

    #region EndGame
    public void EndGame()
    {
        
        // Clears the crash counter, shows the outer body and switches to the crash camera. The
        // coroutine then stages the crash.
        CrashCount = 0;
        IsGameEnd = true;
        CarBodyInner.SetActive(false);
        CarBodyOuter.SetActive(true);
        CarCamera.SetActive(false);
        CrashCamera.SetActive(true);
        StartCoroutine(wait_endgame());
    }

    public void ResumeGame()
    {
        CrashCount = 0;
        IsGameEnd = false;

        CarBodyInner.SetActive(true);
        CarBodyOuter.SetActive(false);

        // Stops the outer body's physics and puts it back on the inner body's position, so a later
        // crash starts from rest.
        CarBodyOuter.GetComponent<Rigidbody>().useGravity = false;
        CarBodyOuter.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0);
        CarBodyOuter.GetComponent<Rigidbody>().angularVelocity = new Vector3(0, 0, 0);
        CarBodyOuter.transform.position = CarBodyInner.transform.position;
        StartRolling = false;

        CarBodyOuter.transform.GetChild(0).transform.rotation = CarBodyOuter.transform.rotation;

        // Takes both yaw targets from the sequence checkpoint. Only Rotate_Angle is stored here;
        // transforms change later, for example through Reset_Position_AfterCrash.
        Rotate_Angle = sequenceManager.checkPointAngle;
        RotationAngle_WP = sequenceManager.checkPointAngle;

        CarCamera.SetActive(true);
        CrashCamera.SetActive(false);

        // Sets the base gear to 1 with the same limits Check_Gear_Limit gives for CG = 1: reverse
        // through second.
        CG = 1;
        PG = 0;
        NG = 2;
        Gear_Multiplyer = 1;
        previousGear = Gear_Multiplyer;

        DS_16_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
        DS_16_GameController.ins.End_Panel.SetActive(false);
    }

    IEnumerator wait_endgame()
    {
        // Places the crash camera at the offset before the body starts to fall.
        CrashCamera.transform.position = new Vector3(CarBodyOuter.transform.position.x + CrashCamDistance.x,
        CarBodyOuter.transform.position.y + CrashCamDistance.y,
        CarBodyOuter.transform.position.z + CrashCamDistance.z);
        // After 0.5 s, gravity and rolling begin and the camera aims at where the body is at that
        // moment. The end panel appears 2 s later, 2.5 s after the crash.
        yield return new WaitForSeconds(0.5f);
        CarBodyOuter.GetComponent<Rigidbody>().useGravity = true;
        StartRolling = true;
        CrashCamera.transform.LookAt(CarBodyOuter.transform.position);
        yield return new WaitForSeconds(2f);
        DS_16_GameController.ins.EndGame_UI(EndGame_Message);
    }
    #endregion

    private void OnTriggerEnter(Collider other) {
        // Touching an object tagged "boundry" or "robo" starts the crash sequence.
        if (other.gameObject.tag == "boundry" || other.gameObject.tag == "robo")
        {
            EndGame();
        }

        if (other.gameObject.name == "winCheck")
        {
            Debug.Log("Reached! Reward here");
            DS_16_GameController.ins.Language_Panel.SetActive(true);
        }

        if (other.gameObject.tag == "win")
        {
            // Raises the saved level before checking for a winner, then saves and syncs.
            Communication.InfoControl.DS_LVL++;
            DS_16_GameController.ins.Check_Winner(Communication.InfoControl.DS_LVL);
            Communication.InfoControl.Save();
            Communication.InfoControl.webAPIServives.sync(1);
            DS_16_GameController.ins.ShowWinner(true);
            
        }
        else if (other.gameObject.tag == "wp")
        {
            // Records the last waypoint passed. Reset_Path_Detector returns the path detector to
            // it.
            CurruntPolygon = other.gameObject.transform;
        }

        if(other.name == "sectorTrigger")
        {
            int Distance = 25;
            // This local hides UnityEngine.Time for the rest of the method.
            int Time = 250;
            float Final_distance = Distance*Time;
            float SpeedF = Speed;

            // Record is 6250 divided by the speed average: at Speed 150 it is about 41.67. A Speed
            // of 0 gives float infinity instead of an exception.
            float PlayerRecord = (float)Final_distance/(float)SpeedF;

            // Only a lower value replaces the track record.
            if(PlayerRecord < DS_16_GameController.ins.TrackRecord)
            {
                DS_16_GameController.ins.TrackRecord = PlayerRecord;
            }

            DS_16_GameController.ins.YourRecord.GetComponent<TextMesh>().text = PlayerRecord.ToString("00.00");
            DS_16_GameController.ins.UpdateSectorRecords();

        }
    }
}
