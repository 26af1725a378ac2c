/*
 * Drives the player's car in a turn-based multiplayer race. Keyboard keys and the 3D and UI
 * buttons all feed Steering_Btn_Call, which checks whose turn it is, changes the gear, burns fuel,
 * hands a path to TR_PathDetector and reports the move through TR_MultiplayerGameplay.
 * Reset_Path_Detector clears the movement state and, when a move was running, checks that the car
 * still sits on a track piece, counts laps and starts the race-end or time-trial-end actions.
 * Trigger callbacks track the current and previous waypoint, detect boundary and opponent crashes,
 * and handle the pit stop and sector timing. CrashRules applies penalties that grow with each
 * crash and nearly pauses time until Reset_Position_AfterCrash restores play. Much state is shared
 * with TR_GameController and Communication.InfoControl, and the static ins refers to the first
 * instance that woke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;

public class TR_CarController : MonoBehaviour
{
	/// <summary>
	/// Singleton reference set in Awake. Only the first instance to wake is stored, and later
	/// instances leave it unchanged.
	/// </summary>
	public static TR_CarController ins;

	[Header("Brake Light")]
	public GameObject brakeLight;
	[SerializeField]
	private float bl_delay = 0.1f;
	[SerializeField]
	private int bl_freq = 5;

	[Header("Car Bodies")]
	public GameObject CarBodyInner, CarBodyOuter;
	public GameObject CarCamera, CrashCamera;
	public GameObject CP_Inner, CP_Outer, CP_Pit;
	public bool IsInnerView, PitStopView, StartRolling, IsMirrorLook;
	public Vector3 CrashCamDistance;
	[SerializeField] private GameObject TyerSmoke;

	[SerializeField]
	private float angleOffset = 150f;
	private TR_CarPathFollow CarMovement_SCR;
	public GameObject Path_Detector_GO;
	public TR_PathDetector Path;
	private Vector3 hit_position = Vector3.zero;
	private Vector3 current_position = Vector3.zero;
	private Vector3 camera_position = Vector3.zero;

	[Header("3D Buttons")]
	public GameObject Brake_Btn_B;
	public GameObject Speed_Btn_S, Forward_Btn_F, Switch_Lan_Left_Btn_L1;
	public GameObject Turn_Left_Btn_L2, Switch_Lan_Right_Btn_R1;
	public GameObject Turn_Right_Btn_R2, SP_Btn, TV_Btn;
	public bool IsValidMove;

	[Header("Switching Materials For Buttons")]
	public Material Button_Mat, Button_Mat_Pressed;
	public Texture RearGearButton_Texture, NormalGearButton_Texture;
	public bool IsRearGear;

	[Header ("Car Controlls")]
	public int Gear_Multiplyer, CG, NG, PG;
	private bool IsSpeeder, IsBreaker, IsTurnAllowed, IsLaneShiftAllowed;
	public float Rotate_Angle;
	private bool IsRotating;
	public GameObject Tyer_L, Tyer_R, Steering_GO;
	private float Tyer_angle;
	private bool isTyerMove, IsTyerTurning, IsLeftTyer;
	public string EndGame_Message;
	public bool IsGameEnd, IsCrashed, IsCrashPanelActive, CheckSpeederAfterCrash;
	public int CrashCount;
	public Transform CurruntPolygon, PreviousPolygon;
	public string Next_Path_Name;

	[Header ("Move Indicators light")]
	public GameObject MI_Btn_0;
	public GameObject MI_Btn_1, MI_Btn_2, MI_Btn_3, MI_Btn_4, MI_Btn_5, MI_Btn_6;
	private float MI_T;
	public int Currunt_MI;
	public bool IsMIOn;
	public AudioClip MI_Warning_SFX;

	[Header("Speed Calculation")]
	public float Speed, No_Of_Spaces_Moved = 1, Moves_Count = 1, Allowed_Move_Count = 55;
	private float z;

	[Header ("Audio Sources")]
	public AudioSource Crash_SFX;

	[Header ("Win Checks")]
	public int MyCurrentLap;
	public bool IsLapUpgradAllowed;
	public int ActualLap = 1;

	/// <summary>
	/// Reads straight through to the path follower, so it needs the component that Start fetches.
	/// </summary>
	public bool IsMoving
    {
        get
        {
			return CarMovement_SCR.IsMoving;
        }
    }

    public int MoveCounter;
	public int DS_Level;

	[Header ("Successfull Moves")]
	public int SuccessMoveCount;
	public int MyCarNodePosition;

	public GameObject wrong_tyer_txt;
	[Space(10)]
	public int Tyer_Type =0;

	public MeshRenderer Left_Front_Tyer_Renderer,Left_Back_Tyer_Renderer,Left_Front_Tyer_Ad,Left_Back_Tyer_Ad;
	public MeshRenderer LF1_Tyer_Renderer,Garage_Tyer_Rend,Garage_Tyer_Ad;
	public MeshRenderer Right_Front_Tyer_Renderer,Right_Back_Tyer_Renderer,Right_Front_Tyer_Ad,Right_Back_Tyer_Ad;
	public MeshRenderer RF1_Tyer_Renderer;

	[Space(10)]
	public Material Rain_Tyer_Mat;
	public Material Sun_Tyer_Mat,Cloud_Tyer_Mat;

	[Header("Camera Controls")]
	public float smoothTime = 0.1f;
    public float distance = 0.2f;
    Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Last pointer position used for camera panning. Only slot 0 ever holds a value, and a null
    /// slot 0 means the next frame starts a new drag.
    /// </summary>
    Vector2?[] oldTouchPositions = {
        null,
        null
    };

    private float yVelocity = 0.0F;
    private float oldTouchDistance;
    private Vector2 oldTouchVector;
	public GameObject BlockPit_GO;
	public bool IsTimeTrial;
	public BotController bot_src;
	public int MaxSpeedInLap;
	public int MaxGearUsedInLap;
	/// <summary>
	/// Frame counter that throttles the race-position updates in Update.
	/// </summary>
	private int posUpdateDelay = 0;
	/// <summary>
	/// Net number of track pieces advanced this lap. OnTriggerEnter builds it from ParentNumber
	/// differences, and Reset_Path_Detector compares it with the track's child count to count laps.
	/// </summary>
	private int tokenDisplacement;

	private void Awake()
	{
		if(ins==null)
			ins=this;
	}

	void Start()
	{
		// CrashRules and wait_endgame lower the time scale, so it is set back to 1 here.
		Time.timeScale = 1;
		DS_Level = Communication.InfoControl.DS_LVL;
		CarMovement_SCR = this.GetComponent<TR_CarPathFollow> ();
		Path = Path_Detector_GO.GetComponent<TR_PathDetector> ();
		tData = GameObject.Find("Track").GetComponent<TrackData>();
		// Bots are looked up only in race laps. If no object is tagged robo, GetComponent on the
		// null result throws, and the empty catch leaves bot_src as it was.
		if (Communication.InfoControl.DS_Lap > 0) {
			try {
				bot_src = GameObject.FindWithTag ("robo").GetComponent<BotController> ();
			} catch (System.Exception) {
			}
		}
		Moves_Count = 1;
		No_Of_Spaces_Moved = 1;
		EndGame_Message = "Wrong Move Try Again";
		// IsInnerView is set true so the TopViewButton call below flips it to false and shows the
		// inner body. LateUpdate then follows CP_Inner.
		IsInnerView = true;
		CrashCamera.SetActive (false);
		CarCamera.SetActive (true);
		StartRolling = false;
		TopViewButton ();
		UpdateGear ();
		Crash_SFX.Stop ();
		CarMovement_SCR.CheckCarMovement = false;
		Button_Mat.mainTexture = NormalGearButton_Texture;
		Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
		MyCurrentLap = 0;
		IsLapUpgradAllowed = false;
		MoveCounter = 0;
		TR_GameController.ins.FuelText (Allowed_Move_Count + "");
		Change_Tyers (1);

		if(DS_Level ==5)
		{
			BlockPit_GO.SetActive (true);
		}
		// DS_Lap 0 marks the time-trial lap, which Calculate_Speed and the fuel check in
		// Steering_Btn_Call treat differently.
		if (Communication.InfoControl.DS_Lap == 0) {
			IsTimeTrial = true;
		} else {
			IsTimeTrial = false;
		}
		// The sequence level is stored one above DS_LVL, the same level used for the web sync at
		// lap ends.
		Communication.InfoControl.gameSequence.level = Communication.InfoControl.DS_LVL + 1;
		Communication.InfoControl.gameSequence.subLevel = Communication.InfoControl.DS_SUB_LVL;
		isTyerMove = false;
		TyerSmoke.SetActive(false);
		// Aligns the track effect with the car's starting yaw and keeps it still until Move_Car
		// gives it a speed.
		RotateTrackEffect(transform.localEulerAngles.y);
		tData.UpadeTrackSpeed(0);
		brakeLight.SetActive(false);
	}

	IEnumerator BrakeLightCall()
	{
		// Blinks bl_freq times. WaitForSeconds uses scaled time, so under the near-zero time scale
		// set by CrashRules the blinks stretch out.
		for(int i=0;i<bl_freq;i++)
		{
			brakeLight.SetActive(true);
			yield return new WaitForSeconds(bl_delay);
			brakeLight.SetActive(false);
			yield return new WaitForSeconds(bl_delay);
		}
	}

	[SerializeField]
	private TrackData tData;
	void RotateTrackEffect(float rotAngle)
	{
		// Example: with angleOffset 150, a yaw of 210 gives -(210 - 150) = -60, and a yaw of 150
		// gives 0.
		float y = -(rotAngle - angleOffset);
		tData.UpadeTrackRotation(y);
	}

	public void Initialize()
	{
		// Returns the lap, move and gear bookkeeping to race start: forward gear 1, turn and
		// lane-shift controls shown again, and normal gear-button textures.
		Moves_Count = 1;
		No_Of_Spaces_Moved = 1;
		MyCurrentLap = 0;
		ActualLap = 1;
		IsLapUpgradAllowed = false;
		IsRearGear = false;
		MoveCounter = 0;
		Gear_Multiplyer = 1;
		UpdateGear ();
		TR_GameController.ins.Gear_txt (Gear_Multiplyer + "");
		Deativate_Steering_Btn (0,true);
		Deativate_Steering_Btn (1,true);
		Button_Mat.mainTexture = NormalGearButton_Texture;
		Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
	}

	void Calculate_Speed(int CurruntSpaces)
	{
        // In the time-trial lap, before the line is first crossed (MyCurrentLap 0), moves do not
        // count toward speed.
        if (Communication.InfoControl.DS_Lap ==0 && MyCurrentLap == 0)
		{
            return;
        }

		No_Of_Spaces_Moved += CurruntSpaces;
		Moves_Count++;
		// Average spaces per move, times 100. Example: from the starting 1 and 1, a move in gear 3
		// gives 4 / 2 × 100 = 200. A rear-gear move passes a negative count and lowers the
		// average.
		Speed = ((No_Of_Spaces_Moved / Moves_Count) * 100);
		TR_MultiplayerGameplay.self.SetPlayerParam("speed", (int)Speed);
		TR_GameController.ins.HUD_Speedometer_text.text = Speed.ToString ("F0");
		// Keeps the lap's peak speed, which is reported and cleared when a lap completes.
		if (MaxSpeedInLap < Speed)
        {
			MaxSpeedInLap = (int)Speed;
        }
	}

	public void Move_Indicator_Activate()
	{
		// From DS level 1 on, shows indicators 0 to 5 and hides 6. UpdateTimeIndicater then
		// switches them off in pairs as time runs down.
		if (DS_Level >= 1) {
			Currunt_MI = 0;
			IsMIOn = true;
			TR_GameController.ins.StopSound ();
			MI_Btn_0.SetActive (true);
			MI_Btn_1.SetActive (true);
			MI_Btn_2.SetActive (true);
			MI_Btn_3.SetActive (true);
			MI_Btn_4.SetActive (true);
			MI_Btn_5.SetActive (true);
			MI_Btn_6.SetActive (false);
		}
	}

	public void Move_Indicator_Deactivate()
	{
		// The reverse of Move_Indicator_Activate: hides indicators 0 to 5 and shows 6, again only
		// from DS level 1.
		if (DS_Level >= 1) {
			Currunt_MI = 0;
			IsMIOn = true;
			TR_GameController.ins.StopSound ();
			MI_Btn_0.SetActive (false);
			MI_Btn_1.SetActive (false);
			MI_Btn_2.SetActive (false);
			MI_Btn_3.SetActive (false);
			MI_Btn_4.SetActive (false);
			MI_Btn_5.SetActive (false);
			MI_Btn_6.SetActive (true);
		}
	}

	public void WrongTyerTxt(bool Show)
	{
		wrong_tyer_txt.SetActive (Show);
	}


	public void Change_Tyers(int Tyer)
	{
		// Tyre types 1, 2 and 3 select the rain, cloud and sun materials and tint the ad meshes
		// blue, grey or yellow. Any other value changes no material but is still stored in
		// Tyer_Type, which the speed button compares with the weather number.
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
			Garage_Tyer_Ad.material.color = new Color(0, 0.5f, 1, 1);
			Left_Front_Tyer_Ad.material.color = new Color(0, 0.5f, 1, 1);
			Left_Back_Tyer_Ad.material.color = new Color(0, 0.5f, 1, 1);
			Right_Front_Tyer_Ad.material.color = new Color(0, 0.5f, 1, 1);
			Right_Back_Tyer_Ad.material.color = new Color(0, 0.5f, 1, 1);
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
		// Refills the fuel to the same 55 moves the field starts with and updates the HUD.
		Allowed_Move_Count = 55;
		TR_GameController.ins.FuelText (Allowed_Move_Count + "");
	}

	public void Reset_Position_AfterCrash()
	{
		// The crash is logged and sent to the other players before the car is moved. Both records
		// therefore carry the crash spot as the start and CurruntPolygon as the end.
		Communication.InfoControl.gameSequence.AddGameSequence("Player", transform.position, CurruntPolygon.position, transform.rotation, Quaternion.Euler(0, Rotate_Angle, 0), "Crash", Gear_Multiplyer);
		TR_MultiplayerGameplay.self.SendMyMove(this.transform.position, transform.eulerAngles.y, CurruntPolygon.position, Rotate_Angle, TR_StratParts.self.selectedStratPart.ToString());
        // Car and path detector snap to the last waypoint reached, facing Rotate_Angle.
        Path_Detector_GO.transform.position = CurruntPolygon.position;
		this.transform.position = CurruntPolygon.position;
		Path_Detector_GO.transform.rotation = Quaternion.Euler (0, Rotate_Angle, 0);
		this.transform.rotation = Quaternion.Euler (0, Rotate_Angle, 0);
		// Clearing IsCrashed lets CrashRules handle the next crash. The gear drops to 1, and
		// UpdateGear makes 1 the new reference gear CG.
		IsSpeeder = false;
		IsBreaker = false;
		IsCrashed = false;
		CarMovement_SCR.CheckCarMovement = true;
		Path.Path_Nulled ();
		Path.Points = new Transform[0];
		Gear_Multiplyer = 1;
		UpdateGear ();
        // Undoes the near pause set by CrashRules.
        Time.timeScale = 1;
		RotateTrackEffect(Rotate_Angle);
		isTyerMove = true;
	}

	public void UpdateGear()
	{
		// CG changes only here, so the one-step gear window from Check_Gear_Limit is centred on
		// the gear at the last call.
		CG = Gear_Multiplyer;
		if (MaxGearUsedInLap < Gear_Multiplyer)
        {
			MaxGearUsedInLap = Gear_Multiplyer;
        }
	}

	void Update()
	{
		// Nothing in Update runs, including keyboard input and position updates, until the
		// multiplayer session reports ready.
		if(!TR_MultiplayerGameplay.isReady)
        {
			return;
        }

		// While Rotate_Wait holds IsRotating, the body eases toward Rotate_Angle at six times the
		// frame time.
		if (IsRotating) {	
			this.transform.rotation = Quaternion.Slerp (this.transform.rotation, Quaternion.Euler (0, Rotate_Angle, 0), Time.deltaTime * 6f);
		}

        if (IsTyerTurning)
        {
			Rotate_Tires (IsLeftTyer);
        }

		// After EndGame, the outer body keeps rolling forward.
		if (IsGameEnd) {
			CarBodyOuter.transform.Translate (Vector3.forward * Time.deltaTime);
		}

		// CalculatePosition runs every eleventh frame: the counter reaches 11, triggers the call
		// and restarts at 0.
		posUpdateDelay++;
		if (posUpdateDelay > 10)
        {
			TR_MultiplayerGameplay.self.CalculatePosition();
			posUpdateDelay = 0;
        }

		// Keyboard shortcuts are ignored in the pit-stop view. Turn keys work only while
		// IsTurnAllowed is set, and lane-shift keys only while IsLaneShiftAllowed is set;
		// Deativate_Steering_Btn sets both flags. Most keys fire on release.
		if (!PitStopView) {
			if (Input.GetKeyUp (KeyCode.W)) {
				Steering_Btn_Call ("F");
			}
			if (IsTurnAllowed) {
				if (Input.GetKeyUp (KeyCode.A)) {
					Steering_Btn_Call ("L2");
				}
				if (Input.GetKeyUp (KeyCode.D)) {
					Steering_Btn_Call ("R2");
				}
			}

			if (IsLaneShiftAllowed) {
				if (Input.GetKeyUp (KeyCode.Q)) {
					Steering_Btn_Call ("L1");
				}
				if (Input.GetKeyUp (KeyCode.E)) {
					Steering_Btn_Call ("R1");
				}
			}

			if (Input.GetKeyUp (KeyCode.R)) {
				Steering_Btn_Call ("S");
			}
			if (Input.GetKeyUp (KeyCode.F)) {
				Steering_Btn_Call ("B");
			}
			if (Input.GetKeyUp (KeyCode.Space)) {
				Steering_Btn_Call ("TV");
			}

			// Mirror keys act while held. Pressing one turns the inner camera point, and releasing
			// either resets it.
			if (Input.GetKeyDown(KeyCode.Z))
            {
				Steering_Btn_Call("LeftMirror");
            }

			if (Input.GetKeyDown(KeyCode.X))
			{
				Steering_Btn_Call("RightMirror");
			}

			if(Input.GetKeyUp(KeyCode.Z) || Input.GetKeyUp(KeyCode.X))
            {
				Steering_Btn_Call("ResetMirror");
			}

			if (Input.GetKeyUp (KeyCode.Tab)) {
				Steering_Btn_Call ("SP");
			}

			// While the crash panel is up, the arrow keys choose the direction the car faces after
			// the crash.
			if (IsCrashPanelActive) {
				if (Input.GetKeyUp (KeyCode.LeftArrow)) {
					TR_GameController.ins.Rotate_After_Crash ("l");
				}
				if (Input.GetKeyUp (KeyCode.RightArrow)) {
					TR_GameController.ins.Rotate_After_Crash ("r");
				}
				if (Input.GetKeyUp (KeyCode.UpArrow)) {
					TR_GameController.ins.Rotate_After_Crash ("f");
				}
			}
		}
	}
	public void UpdateTimeIndicater(float time, float maxTime)
    {
		// Once the results panel or the victory podium shows, the warning sound is stopped and the
		// indicators are left as they are.
		if (TR_GameController.ins.resultsPanel.activeSelf || TR_GameController.ins.VictoryPodio_Popup.activeSelf)
		{
			TR_GameController.ins.StopSound();
			return;
        }

		// Maps the remaining time onto nine steps that count down: indiNum = 9 - round(time × 9 /
		// maxTime) - 1. Example with maxTime 30: time 30 gives -1 (no change), 20 gives 2, 10
		// gives 5, 3.33 gives 7 and 0 gives 8.
		int totalIndicators = 9;
		float coeff = totalIndicators / maxTime;
		float ttime = time * coeff;
		int indiNum = (totalIndicators - Mathf.RoundToInt(ttime) - 1);
		// Only even steps act. Pairs of indicators go dark at steps 0, 2 and 4; indicator 6 lights
		// with a looping warning at 6; at 8 it goes dark and the sound stops. Odd or out-of-range
		// steps change nothing.
		switch (indiNum)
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
				break;
			case 6:
				MI_Btn_6.SetActive(true);
				TR_GameController.ins.PlaySound(MI_Warning_SFX, true);
				break;
			case 8:
				MI_Btn_6.SetActive(false);
				TR_GameController.ins.StopSound();
				break;
		}
	}

	void LateUpdate()
	{
		// While the car moves, the second child of each tyre object spins 10 degrees per frame, in
		// opposite directions about their local x axes. The rate is per frame, not per second.
		if (isTyerMove) {
			Tyer_L.transform.GetChild (1).transform.Rotate (10, 0, 0);
			Tyer_R.transform.GetChild (1).transform.Rotate (-10, 0, 0);
		}

		// The spin amount grows with Time.time, so the roll speeds up the longer the scene has
		// run.
		if (StartRolling) {
			CarBodyOuter.transform.GetChild (0).transform.Rotate (Vector3.down * Time.time * 0.05f);
		}

		// With IsInnerView false, the camera follows CP_Inner, or CP_Pit in the pit view. With it
		// true, the camera follows CP_Outer unless the player drags to pan.
		if (!IsInnerView) {
			if (!PitStopView) {
					if (Input.touchCount == 0) {
						oldTouchPositions [0] = null;
						oldTouchPositions [1] = null;
					}
					CarCamera.transform.position = Vector3.SmoothDamp (CarCamera.transform.position, CP_Inner.transform.position, ref velocity, smoothTime);
					// Rotation is not followed while IsRotating is set, so the camera keeps its
					// old facing until the turn window ends.
					if (!IsRotating) {
                        CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Inner.transform.rotation, Time.deltaTime * 10f);
					}
				
			} else {
				CarCamera.transform.position = Vector3.SmoothDamp (CarCamera.transform.position, CP_Pit.transform.position, ref velocity, smoothTime);
				CarCamera.transform.rotation = Quaternion.Slerp (CarCamera.transform.rotation, CP_Pit.transform.rotation, Time.deltaTime * 5f);
			}
		} else {

            // Mouse button index 1 and any touch both count as a drag. When neither is active, the
            // stored pointer is cleared and the camera eases back to CP_Outer.
            int rotateWithTouch = 1;
			if (Input.touchCount == 0 && !Input.GetMouseButton(rotateWithTouch))
            {
				oldTouchPositions[0] = null;
				oldTouchPositions[1] = null;

				CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Outer.transform.position, ref velocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Outer.transform.rotation, Time.deltaTime * 10f);
            }
			else
            {
                //move the camera with two fingures on the screen
                if (Input.touchCount > 1)
                {
                    // The first frame of a drag only stores the pointer. Later frames move the
                    // camera, in its own space, opposite to the pointer delta, scaled by the main
                    // camera's orthographic size over its pixel height, times 10.
                    if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                    {
                        oldTouchPositions[0] = Input.GetTouch(0).position;
                        oldTouchPositions[1] = null;
                    }
                    else
                    {
                        Vector2 newTouchPosition = Input.GetTouch(0).position;

                        CarCamera.transform.position += CarCamera.transform.TransformDirection((Vector3)((oldTouchPositions[0] - newTouchPosition) * Camera.main.orthographicSize / Camera.main.pixelHeight * 10f));

                        oldTouchPositions[0] = newTouchPosition;
                    }

					// While panning, the pitch eases toward 60 degrees, and the yaw is pinned to
					// RotationAngle_WP, the path heading from the last turn.
					var eularA = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60, ref yVelocity, smoothTime);
					CarCamera.transform.rotation = Quaternion.Euler(eularA, RotationAngle_WP, 0);
				}

                // Mouse drags follow the same pan rule as touch, reading Input.mousePosition
                // instead.
                int leftMouseBtn = 1;
				if(Input.GetMouseButton(leftMouseBtn))
                {
					if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
					{
						oldTouchPositions[0] = Input.mousePosition;
						oldTouchPositions[1] = null;
					}
					else
					{
						Vector2 newTouchPosition = Input.mousePosition;

						CarCamera.transform.position += CarCamera.transform.TransformDirection((Vector3)((oldTouchPositions[0] - newTouchPosition) * Camera.main.orthographicSize / Camera.main.pixelHeight * 10f));

						oldTouchPositions[0] = newTouchPosition;
					}

					var eularA = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60, ref yVelocity, smoothTime);
					CarCamera.transform.rotation = Quaternion.Euler(eularA, RotationAngle_WP, 0);
				}
			}
		}
	}

	public void TopViewButton()
	{
		// Toggles which body is visible and whether the TV shows. A true flag leads to the inner
		// body and a stored false, which LateUpdate reads as following CP_Inner.
		if (IsInnerView) {
			CarBodyOuter.SetActive (false);
			CarBodyInner.SetActive (true);
			TR_GameController.ins.Show_Tv (false);
			IsInnerView = false;
		} else {
			CarBodyInner.SetActive (false);
			CarBodyOuter.SetActive (true);
			TR_GameController.ins.Show_Tv (true);
			IsInnerView = true;
		}
	}

	public void Rotate_Tires(bool IsLeft)
    {
		// Sets the target steer to -30 degrees for left or +30 for right; an angle already past
		// that limit is kept. Each call then moves the wheel and tyres a fraction of the way
		// there. Update calls this every frame while IsTyerTurning is set.
		if (IsLeft) {
			if (Tyer_angle > -30) {
				Tyer_angle = -30;
			}
		} else {
			if (Tyer_angle < 30) {
				Tyer_angle = 30;
			}
		}
				
			// The steering wheel keeps its 22-degree tilt and rolls opposite to the tyre angle.
			Steering_GO.transform.localRotation = Quaternion.Slerp (Steering_GO.transform.localRotation, Quaternion.Euler (22, 0, -Tyer_angle), Time.deltaTime * 3);
			Tyer_L.transform.localRotation = Quaternion.Slerp (Tyer_L.transform.localRotation, Quaternion.Euler (0, Tyer_angle, 0), Time.deltaTime * 3);
			Tyer_R.transform.localRotation = Quaternion.Slerp (Tyer_R.transform.localRotation, Quaternion.Euler (0, Tyer_angle, 0), Time.deltaTime * 3);
		}

	private void Reset_Tyer_Rotation()
	{
		// Called when Rotate_Wait ends: straightens the wheels at once and stops Update from
		// steering them.
		IsTyerTurning = false;
		Tyer_angle = 0;
		Steering_GO.transform.localEulerAngles = new Vector3 (22, 0, 0);
    	Tyer_L.transform.localEulerAngles = Vector3.zero;
		Tyer_R.transform.localEulerAngles = Vector3.zero;
	}

	private void RoundingRotation(float CarRotation, float Round_Multiplyer)
	{
		

		// Snaps a heading to a multiple of Round_Multiplyer (60 from Rotate_Car) by testing bands
		// in turn. A value rounds up when it lies above its band's midpoint and down otherwise.
		// Example: 152 falls in the 120 to 180 band, is above 150 and becomes 180.
		float Minus0 = 0;
		float Minus03 = -30;
		float Minus06 = -60;


		//--- (  -6 <-> 0  ) ---  
		if (CarRotation > Minus06 && CarRotation < Minus0) {
			if (CarRotation > Minus03) {
				Rotate_Angle = Minus0;
			} else {
				Rotate_Angle = 300;
			}
            Debug.Log("Rounding Rotation 0 : " + Minus06 + " " + Minus03 + " " + Minus0 + " Rotate_Angle : " + Rotate_Angle);
		}

        // Band edges are exclusive. Exact multiples such as 0 or 120, and values at or beyond -60
        // and 420, match no band and leave Rotate_Angle unchanged.
        float Plus06 = Round_Multiplyer;
        float Plus03 = (Round_Multiplyer / 2);
        float ZeroPoint = 0;
        // Check For Zero -> +6  Rounding  
        //Zero To +6
        if (CarRotation > ZeroPoint && CarRotation < Plus06) {
			if (CarRotation > Plus03) {
				Rotate_Angle = Plus06;
			} else {
				Rotate_Angle = ZeroPoint;
			}
            Debug.Log("Rounding Rotation 1 : " + ZeroPoint + " " + Plus03 + " " + Plus06 + " Rotate_Angle : " + Rotate_Angle);
		}

        //6 To 12
        float Plus12 = Plus06 + Round_Multiplyer;
		float Plus09 = Plus03 + Round_Multiplyer;
        float Plus06_1 = Plus06;
		if (CarRotation > Plus06_1 && CarRotation < Plus12) {
			if (CarRotation > Plus09) {
				Rotate_Angle = Plus12;
			} else {
				Rotate_Angle = Plus06_1;
			}
			Debug.Log("Rounding Rotation 2 : " + Plus06_1 + " " + Plus09 + " " + Plus12 + " Rotate_Angle : " + Rotate_Angle);
		}

        //12 To 18
        float Plus18 = Plus12 + Round_Multiplyer;
		float Plus15 = Plus09 + Round_Multiplyer;
        float Plus12_1 = Plus12;
		if (CarRotation > Plus12_1 && CarRotation < Plus18) {
			if (CarRotation > Plus15) {
				Rotate_Angle = Plus18;
		   } else {
				Rotate_Angle = Plus12_1;
			}
			Debug.Log("Rounding Rotation 3 : " + Plus12_1 + " " + Plus15 + " " + Plus18 + " Rotate_Angle : " + Rotate_Angle);
		}

        // 18 To 24 
        float Plus24 = Plus18 + Round_Multiplyer;
		float Plus21 = Plus15 + Round_Multiplyer;
        float Plus18_1 = Plus18;
		if (CarRotation > Plus18_1 && CarRotation < Plus24) {
			if (CarRotation > Plus21) {
				Rotate_Angle = Plus24;
			} else {
				Rotate_Angle = Plus18_1;
			}
			Debug.Log("Rounding Rotation 4 : " + Plus06_1 + " " + Plus09 + " " + Plus12 + " Rotate_Angle : " + Rotate_Angle);
		}

        // 24 To 30
        float Plus30 = Plus24 + Round_Multiplyer;
		float Plus27 = Plus21 + Round_Multiplyer;
        float Plus24_1 = Plus24;
		if (CarRotation > Plus24_1 && CarRotation < Plus30) {
			if (CarRotation > Plus27) {
				Rotate_Angle = Plus30;
			} else {
				Rotate_Angle = Plus24_1;
			}
			Debug.Log("Rounding Rotation 5 : " + Plus24_1 + " " + Plus27 + " " + Plus30 + " Rotate_Angle : " + Rotate_Angle);
		}

		float Plus36 = Plus30 + Round_Multiplyer;
		float Plus33 = Plus27 + Round_Multiplyer;
        float Plus30_1 = Plus30;
		if (CarRotation > Plus30_1 && CarRotation < Plus36) {
			if (CarRotation > Plus33) {
				Rotate_Angle = Plus36;
			} else {
				Rotate_Angle = Plus30_1;
			}
			Debug.Log("Rounding Rotation 6 : " + Plus30_1 + " " + Plus33 + " " + Plus36 + " Rotate_Angle : " + Rotate_Angle);
		}

		float Plus42 = Plus36 + Round_Multiplyer;
		float Plus39 = Plus33 + Round_Multiplyer;
		float Plus36_1 = Plus36;
		// The top band wraps: values above 390 become Round_Multiplyer, the same direction as 420
		// when the step is 60, and the others become 360.
		if (CarRotation > Plus36_1 && CarRotation < Plus42) {
			if (CarRotation > Plus39) {
				Rotate_Angle = Round_Multiplyer;
			} else {
				Rotate_Angle = Plus36_1;
			}
			Debug.Log("Rounding Rotation 7 : " + Plus36_1 + " " + Plus39 + " " + Plus42 + " Rotate_Angle : " + Rotate_Angle);
		}
	}

	/// <summary>
	/// Heading the path detector takes after the last turn. Reset_Path_Detector uses it to face the
	/// detector, and the panning camera uses it for its yaw.
	/// </summary>
	public float RotationAngle_WP;
	void Rotate_Car(bool IsLeft)
    {
        // Each turn is 60 degrees, doubled by the DOUBLE_TURN strat part. The car angle goes to
        // Rotate_Angle and is rounded, while the detector angle goes to RotationAngle_WP
        // unrounded. Example: a left turn from 92 gives 32, which rounds to 60 because it is above
        // 30.
        float currentAngle = this.transform.rotation.eulerAngles.y;
		float pathAngle = Path_Detector_GO.transform.rotation.eulerAngles.y;
        if (IsLeft) {
			Rotate_Angle = currentAngle - 60;
			RotationAngle_WP = pathAngle - 60;
            if (TR_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
            {
				Rotate_Angle -= 60;
				RotationAngle_WP -= 60;
			}
		} else {
			Rotate_Angle = currentAngle + 60;
			RotationAngle_WP = pathAngle + 60;
            if (TR_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
            {
				Rotate_Angle += 60;
				RotationAngle_WP += 60;
			}
		}
        
		RoundingRotation (Rotate_Angle, 60);
        Debug.Log("Changing rotation angle : " + Rotate_Angle);
		// Starts the 0.5 s window in which Update turns the body. Reset_Path_Detector does nothing
		// while this window lasts.
		RotateTrackEffect(Rotate_Angle);
		StartCoroutine (Rotate_Wait ());		
	}

	IEnumerator Rotate_Wait()
	{
		IsRotating = true;    
		yield return new WaitForSeconds (0.5f);
		Reset_Tyer_Rotation ();
		IsRotating = false;
	}

	void Check_Gear_Limit()
	{
		// Sets the brake floor PG and the speed ceiling NG one step either side of CG, limited to
		// 0 and 6. CG 0 gives 0 and 1, CG 3 gives 2 and 4, and CG 6 gives 5 and 6. A CG outside 0
		// to 6 leaves both unchanged.
		switch (CG) {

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

	public void Deativate_Steering_Btn(int Button_No, bool show)
	{
		Debug.Log("Deativate_Steering_Btn: " + Button_No + show);
		// Group 0 is the turn pair and group 1 the lane-shift pair; each is shown or hidden on
		// both the 3D and UI controls, along with the flag that gates its keys. Group 2 restores
		// the gear to CG, re-shows the turns, shows lane shift only while CrashCount is at most 1,
		// and sets the forward controls; it leaves both flags alone. Group 3 is speed and brake.
		switch (Button_No) {

		case 0:

			Turn_Left_Btn_L2.transform.parent.gameObject.SetActive (show);
			Turn_Right_Btn_R2.transform.parent.gameObject.SetActive (show);
			TR_GameController.ins.L2_Button.gameObject.SetActive (show);
			TR_GameController.ins.R2_Button.gameObject.SetActive (show);
			IsTurnAllowed = show;

			break;

		case 1:

			Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive (show);
			Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive (show);
			TR_GameController.ins.L1_Button.gameObject.SetActive (show);
			TR_GameController.ins.R1_Button.gameObject.SetActive (show);
			IsLaneShiftAllowed = show;

			break;

		case 2:
			if (CG != Gear_Multiplyer) {
				Gear_Multiplyer = CG;
				TR_GameController.ins.Gear_txt (CG + "");
			}
			Turn_Left_Btn_L2.transform.parent.gameObject.SetActive (true);
			Turn_Right_Btn_R2.transform.parent.gameObject.SetActive (true);
			TR_GameController.ins.L2_Button.gameObject.SetActive (true);
			TR_GameController.ins.R2_Button.gameObject.SetActive (true);
			if (CrashCount <= 1) {
				Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive (show);
				Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive (show);
				TR_GameController.ins.L1_Button.gameObject.SetActive (show);
				TR_GameController.ins.R1_Button.gameObject.SetActive (show);
			}
			TR_GameController.ins.F1_Button.gameObject.SetActive (show);
			TR_GameController.ins.F2_Button.gameObject.SetActive (show);

			Forward_Btn_F.transform.parent.gameObject.SetActive (show);
			break;

		case 3:

			TR_GameController.ins.S_Button.gameObject.SetActive (show);
			TR_GameController.ins.B_Button.gameObject.SetActive (show);
			Brake_Btn_B.transform.parent.gameObject.SetActive (show);
			Speed_Btn_S.transform.parent.gameObject.SetActive (show);

			break;

		}
	}

	public void Steering_Btn_Call(string ButtonName)
	{
		// F, L1, L2, R1 and R2 are the moves that use a turn, and they are refused when it is not
		// this player's turn. View, mirror, gear and strat-part buttons still work.
		List<string> requiredBtn = new List<string>() { "F", "L1", "L2", "R1", "R2" };
		if(!TR_MultiplayerGameplay.self.IsMyTurn && requiredBtn.Contains(ButtonName))
        {
			Debug.Log("Not my turn!");
			return;
        }

		// No input is taken while the time-trial or results panel is open.
		if (TR_GameController.ins.TimetrailPanel.activeSelf)
			return;

		if (TR_GameController.ins.resultsPanel.activeSelf)
			return;

		// All input is ignored while the car is moving. Button highlights reset here, and a
		// crashed car takes no input until Reset_Position_AfterCrash clears IsCrashed.
		if (!CarMovement_SCR.IsMoving) {
			Steering_Btn_Normal_Mat ();
			if (IsCrashed) {
				return;
			}

			// From DS level 4, an empty tank ends play. In the time-trial lap, the player gets the
			// worst possible time and moves on to race laps. In the race, the player is put out,
			// stats are synced and the turn passes on. Either way the pressed button is dropped.
			if (DS_Level >= 4 && Allowed_Move_Count <= 0) {

				if (Communication.InfoControl.DS_Lap == 0)
				{
					TR_MultiplayerGameplay.self.SendTimetrialTime(float.MaxValue);
					TR_GameController.ins.TimetrailPanel.SetActive(true);
					Communication.InfoControl.DS_Lap = 1;
				}
				else if (!IsGameEnd)
				{
					EndGame_Message = "Out of Race \n You Run Dry";
					EndGame ();
					Communication.InfoControl.gameStats.AddRunDry(ActualLap);
					TR_MultiplayerGameplay.self.OutOfRace("Run Dry");
					Communication.InfoControl.gameStats.lap_position = 7;
					Communication.InfoControl.webAPIServives.sync(Communication.InfoControl.DS_LVL + 1);
					TR_GameController.ins.FuelText(Allowed_Move_Count + "");
					TR_MultiplayerGameplay.self.UpdateTurn();
				}
				return;
			}

			// The strat part is captured before the move handlers call
			// TR_StratParts.UseStratPiece, and SendMyMove below reports this captured value.
			var selStratPie = TR_StratParts.self.selectedStratPart;
			TR_GameController.ins.ChaseCredits_Txt.text = "Chase Credits : " + Communication.InfoControl.ChaseCredits;
			switch (ButtonName) {

                // Mirror views turn the inner camera point 30 degrees to either side at an
                // 18-degree pitch, and each look is counted in the lap stats.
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

				case "S":
					// Speed up is refused on the gEntry piece above gear 0, while DOUBLE_TURN is
					// selected, and before the first move (MoveCounter 0). At gear 3 or higher,
					// with a set weather and tyres that do not match it, only the warning is
					// shown.
					if (CurruntPolygon != null && CurruntPolygon.name == "gEntry" && Gear_Multiplyer > 0)
					{
						return;
					}
					Speed_Btn_S.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
					if (TR_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
					{
						return;
					}
	                if (MoveCounter == 0)
	                {
						return;
	                }
					Communication.InfoControl.gameStats.AddSpeedUp(ActualLap);
					if (Gear_Multiplyer >= 3 && TR_GameController.ins.WeatherNo != 0 && Tyer_Type != TR_GameController.ins.WeatherNo) {
						WrongTyerTxt (true);
						return;
					}
					IsSpeeder = true;
					IsBreaker = false;
					// While the gear still equals CG, the turn controls are re-shown, and lane
					// shift is re-shown if CrashCount is at most 2.
					Check_Gear_Limit ();
					if (Gear_Multiplyer == CG) {
                        Debug.Log("Same Gear in button S");
						if (!IsRearGear) {
							Deativate_Steering_Btn (0, true);
						}
						if (CrashCount <= 2) {
							Deativate_Steering_Btn (1, true);
						}
					}

					// Gear rises one step per press up to NG. After a crash,
					// CheckSpeederAfterCrash allows climbing only to gear 1 until the next move
					// clears it. TURBO_SPEED adds a second step, capped at 5 and pulled back to 3
					// on mismatched tyres. Example: CG 2 gives NG 3, so gear 2 becomes 3, or 4
					// with TURBO_SPEED.
					if (Gear_Multiplyer < NG) {

						if (CheckSpeederAfterCrash) {
							if (Gear_Multiplyer < 1)
								Gear_Multiplyer++;
						} else {
							Gear_Multiplyer++;
						}
						if (TR_StratParts.self.selectedStratPart == StratPiece.TURBO_SPEED) {
							Gear_Multiplyer++;
							if (Gear_Multiplyer > 5) {
								Gear_Multiplyer = 5;
							}
							if (Gear_Multiplyer >= 3 && TR_GameController.ins.WeatherNo != 0 && Tyer_Type != TR_GameController.ins.WeatherNo) {
								WrongTyerTxt (true);
								Gear_Multiplyer = 3;
							}
						}

						if (Gear_Multiplyer > 5) {
							Gear_Multiplyer = 5;
						}
						Button_Mat.mainTexture = NormalGearButton_Texture;
						Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
						TR_GameController.ins.Gear_txt (Gear_Multiplyer + "");
						IsRearGear = false;
						// A changed gear hides the turn controls unless TURBO_GEAR is selected,
						// and after any crash it also hides lane shift. Both come back once the
						// gear is back at CG.
						if (TR_StratParts.self.selectedStratPart != StratPiece.TURBO_GEAR) {
							Deativate_Steering_Btn (0, false);
						}
						if (CrashCount >= 1) {
							Deativate_Steering_Btn (1, false);
						}

						if (Gear_Multiplyer == CG) {
							Debug.Log("Same Gear in button S");
							if (!IsRearGear) {
								Deativate_Steering_Btn (0, true);
							}
							if (CrashCount <= 2) {
								Deativate_Steering_Btn (1, true);
							}
						}
					} else if (Gear_Multiplyer == NG && TR_StratParts.self.selectedStratPart == StratPiece.TURBO_SPEED) {
						Gear_Multiplyer++;
						if (Gear_Multiplyer > 5) {
							Gear_Multiplyer = 5;
						}
						if (Gear_Multiplyer >= 3 && TR_GameController.ins.WeatherNo != 0 && Tyer_Type != TR_GameController.ins.WeatherNo) {
							WrongTyerTxt (true);
							Gear_Multiplyer = 3;
						}
						Button_Mat.mainTexture = NormalGearButton_Texture;
						Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
						TR_GameController.ins.Gear_txt (Gear_Multiplyer + "");
						Deativate_Steering_Btn (0, false);
					}
					break;

				case "B":
					// The highlight is applied first, and then the brake is refused if DOUBLE_TURN
					// is selected or no move has been made yet.
					Brake_Btn_B.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
					if (TR_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
					{
						return;
					}
					if (MoveCounter == 0)
					{
						return;
					}
					Communication.InfoControl.gameStats.AddBrakeDown(ActualLap);
					IsBreaker = true;
					IsSpeeder = false;
					Check_Gear_Limit ();
					if (Gear_Multiplyer == CG) {
						if (!IsRearGear) {
							Deativate_Steering_Btn (0, true);
						}
						if (CrashCount <= 2) {
							Deativate_Steering_Btn (1, true);
						}
					}

					// Gear drops one step per press down to the floor PG; TURBO_BRAKE takes a
					// second step but not below 1. Reaching 0 selects rear gear, shown as R with
					// the rear texture, and later moves use the Rear_ paths with negative speed.
					// Example: CG 1 gives PG 0, so gear 1 becomes rear gear 0.
					if (Gear_Multiplyer > PG) {
						Gear_Multiplyer--;
						if (TR_StratParts.self.selectedStratPart == StratPiece.TURBO_BRAKE) {
							Gear_Multiplyer--;
							if (Gear_Multiplyer < 1) {
								Gear_Multiplyer = 1;
							}
						}
						if (Gear_Multiplyer == 0) {
							Button_Mat.mainTexture = RearGearButton_Texture;
							Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
							TR_GameController.ins.Gear_txt ("R");
							IsRearGear = true;

						} else {

							Button_Mat.mainTexture = NormalGearButton_Texture;
							Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
							TR_GameController.ins.Gear_txt (Gear_Multiplyer + "");
						
							IsRearGear = false;
						}

						if (TR_StratParts.self.selectedStratPart != StratPiece.TURBO_GEAR) {
							Deativate_Steering_Btn (0, false);
						}
						// On a brake, lane shift is hidden only from the second crash on, whereas
						// speed up hides it from the first.
						if (CrashCount >= 2) {
							Deativate_Steering_Btn (1, false);
						}
						if (Gear_Multiplyer == CG) {
							if (!IsRearGear) {
								Deativate_Steering_Btn (0, true);
							}
							if (CrashCount <= 2) {
								Deativate_Steering_Btn (1, true);
							}
						}

					} else if (Gear_Multiplyer == PG && TR_StratParts.self.selectedStratPart == StratPiece.TURBO_BRAKE) {
						Gear_Multiplyer--;
						if (Gear_Multiplyer < 0) {
							Gear_Multiplyer = 0;
						}
						bool turboRear = Gear_Multiplyer == 0;
						Button_Mat.mainTexture = turboRear ? RearGearButton_Texture : NormalGearButton_Texture;
						Button_Mat_Pressed.mainTexture = turboRear ? RearGearButton_Texture : NormalGearButton_Texture;
						TR_GameController.ins.Gear_txt (turboRear ? "R" : Gear_Multiplyer + "");
						IsRearGear = turboRear;
						Deativate_Steering_Btn (0, false);
					}
					// Flashes the brake light for each brake press that gets this far.
					StartCoroutine(BrakeLightCall());
					break;

				case "F":
					// From DS level 3, each move burns one fuel unit, except on the gEntry piece,
					// and the tyre warning is cleared. L1, L2, R1 and R2 repeat this rule.
					if (DS_Level >= 3 && Allowed_Move_Count > 0)
					{
						if (CurruntPolygon.name != "gEntry")
                        {
                            Allowed_Move_Count--;
                        }
						TR_GameController.ins.FuelText (Allowed_Move_Count + "");
						WrongTyerTxt (false);
					}
					// Rear gear takes the Rear_ path variant and counts the gear as negative
					// spaces in the speed average.
					if (IsRearGear) {
						Forward_Btn_F.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
						Path.Assign_Path ("Rear_F", Gear_Multiplyer);
						Calculate_Speed (-Gear_Multiplyer);
						Communication.InfoControl.gameStats.AddRearPosition(ActualLap);
					} else {
						Forward_Btn_F.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
						Path.Assign_Path ("F", Gear_Multiplyer);
						Calculate_Speed (Gear_Multiplyer);
						Communication.InfoControl.gameStats.AddDrivingStraight(ActualLap);
					}

					// MoveCounter unlocks speed and brake for later turns, and clearing
					// CheckSpeederAfterCrash lifts the post-crash gear limit.
					TR_StratParts.UseStratPiece();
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
						TR_GameController.ins.FuelText (Allowed_Move_Count + "");
						WrongTyerTxt (false);
					}
					// Lane shift left follows F's rules with the LF path, or Rear_L in rear gear,
					// and the car's heading does not change.
					if (IsRearGear) {
						Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
						Path.Assign_Path ("Rear_L", Gear_Multiplyer);
						Calculate_Speed (-Gear_Multiplyer);
					} else {
						Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
						Path.Assign_Path ("LF", Gear_Multiplyer);
						Calculate_Speed (Gear_Multiplyer);
					}
					Communication.InfoControl.gameStats.AddLaneShifts(ActualLap);
					MoveCounter++;
					CheckSpeederAfterCrash = false;
					TR_StratParts.UseStratPiece();
					break;

                case "L2":
					if (DS_Level >= 3 && Allowed_Move_Count > 0)
					{
						if (CurruntPolygon.name != "gEntry")
                        {
                            Allowed_Move_Count--;
                        }
						TR_GameController.ins.FuelText (Allowed_Move_Count + "");
						WrongTyerTxt (false);
					}
					// A turn rotates the car first, then steers the wheels and, under DOUBLE_TURN,
					// rotates the path before assigning it. In rear gear, a left turn rotates the
					// car with Rotate_Car(false).
					if (IsRearGear) {
						Turn_Left_Btn_L2.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
						Rotate_Car (false);
						IsLeftTyer = true;
						IsTyerTurning = true;
                        if (TR_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
                        {
							Path.RotatePath(true);
                        }
						Path.Assign_Path ("Rear_L", Gear_Multiplyer);
						Calculate_Speed (-Gear_Multiplyer);
					} else {
						Turn_Left_Btn_L2.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
						Rotate_Car (true);
						IsLeftTyer = true;
						IsTyerTurning = true;
                        if (TR_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
						{
							Path.RotatePath(true);
						}
						Path.Assign_Path ("L", Gear_Multiplyer);
						Calculate_Speed (Gear_Multiplyer);
					}
					Communication.InfoControl.gameStats.AddTurns(ActualLap);
					MoveCounter++;
					CheckSpeederAfterCrash = false;
					TR_StratParts.UseStratPiece();
					break;

				case "R1":
					if (DS_Level >= 3 && Allowed_Move_Count > 0)
					{
						if (CurruntPolygon.name != "gEntry")
                        {
                            Allowed_Move_Count--;
                        }
						TR_GameController.ins.FuelText (Allowed_Move_Count + "");
						WrongTyerTxt (false);
					}
					// Lane shift right uses the RF path, or Rear_R in rear gear, and the heading
					// does not change.
					if (IsRearGear) {
						Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
						Path.Assign_Path ("Rear_R", Gear_Multiplyer);
						Calculate_Speed (-Gear_Multiplyer);
					} else {
						Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
						Path.Assign_Path ("RF", Gear_Multiplyer);
						Calculate_Speed (Gear_Multiplyer);
					}
					Communication.InfoControl.gameStats.AddLaneShifts(ActualLap);
					MoveCounter++;
					CheckSpeederAfterCrash = false;
					TR_StratParts.UseStratPiece();
					break;

                case "R2":
					if (DS_Level >= 3 && Allowed_Move_Count > 0)
					{
						if (CurruntPolygon.name != "gEntry")
                        {
                            Allowed_Move_Count--;
                        }
						TR_GameController.ins.FuelText (Allowed_Move_Count + "");
						WrongTyerTxt (false);
					}
					// In rear gear, R2 rotates with Rotate_Car(true), takes the Rear_R path and
					// counts a positive gear for speed.
					if (IsRearGear) {
						Turn_Right_Btn_R2.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
						Rotate_Car (true);
						IsLeftTyer = false;
						IsTyerTurning = true;
						if (TR_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
						{
							Path.RotatePath(false);
						}
						Path.Assign_Path ("Rear_R", Gear_Multiplyer);
						Calculate_Speed (Gear_Multiplyer);
					} else {
						Turn_Right_Btn_R2.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
						Rotate_Car (false);
						IsLeftTyer = false;
						IsTyerTurning = true;
						if (TR_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
						{
							Path.RotatePath(false);
						}
						Path.Assign_Path ("R", Gear_Multiplyer);
						Calculate_Speed (Gear_Multiplyer);
					}
					Communication.InfoControl.gameStats.AddTurns(ActualLap);
					MoveCounter++;
					CheckSpeederAfterCrash = false;
					TR_StratParts.UseStratPiece();
					break;

				case "SP":					
					SP_Btn.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
					// Opens the strat-part choice.
					TR_StratParts.ShowStratpartButtons();
					break;

				case "TV":
					TV_Btn.GetComponent<MeshRenderer> ().material = Button_Mat_Pressed;
					TopViewButton ();
					Communication.InfoControl.gameStats.AddTopViews(ActualLap);
					break;

			}

			// The move's end point is the last non-null point of the assigned path, or the car's
			// own position if the path has none.
			var gameSeqWp = transform.position;
			foreach (var p in Path.Points)
			{
				if (p == null)
					break;
				gameSeqWp = p.position;
			}

			// Every button that gets this far is logged in the game sequence, including view and
			// mirror buttons. Only the turn-using moves are sent to the other players.
			Communication.InfoControl.gameSequence.AddGameSequence("Player", CurruntPolygon.position, gameSeqWp, transform.rotation, Quaternion.Euler(0, Rotate_Angle, 0), ButtonName, Gear_Multiplyer);

			if(requiredBtn.Contains(ButtonName))
            {
				TR_MultiplayerGameplay.self.SendMyMove(CurruntPolygon.position, this.transform.eulerAngles.y, gameSeqWp, Rotate_Angle, selStratPie.ToString());
				TR_MultiplayerGameplay.self.SetPlayerParam("gear", Gear_Multiplyer);
				TR_MultiplayerGameplay.self.SetPlayerParam("fuel", (int)Allowed_Move_Count);

				Debug.Log("StartPart: " + TR_StratParts.self.selectedStratPart);
				// EXTRA_TURN keeps the turn and refills the timer instead of passing the turn on.
				if (TR_StratParts.self.selectedStratPart != StratPiece.EXTRA_TURN)
				{
					TR_MultiplayerGameplay.self.UpdateTurn();
				}
                else
                {
					TR_MultiplayerGameplay.self.timer = TR_MultiplayerGameplay.self.maxTime;
				}
			}
			
			CarMovement_SCR.CheckCarMovement = false;
			// While the car is crash-free, each input that gets this far counts toward a
			// chase-credit bonus when MyCarNodePosition is at least every AI node's number. The
			// count climbs to 6, and the next qualifying input pays 600 credits, saves and
			// restarts the count; with no gaps, the seventh input pays. No bonus is paid from DS
			// level 6.
			if (CrashCount == 0) {
				bool IsAllCarBehind = true;
				foreach (Node N in TR_GameController.ins.AI.carNodes) {
					if (MyCarNodePosition < N.Number) {
						IsAllCarBehind = false;
						break;
					}
				}
				if (IsAllCarBehind) {
					if (DS_Level < 6) {
						if (SuccessMoveCount >= 6) {
							Communication.InfoControl.ChaseCredits += 600;
							TR_GameController.ins.ChaseCredits_Txt.text = "Chase Credits : " + Communication.InfoControl.ChaseCredits;
							SuccessMoveCount = 0;
							Communication.InfoControl.gameStats.AddSuccessMoveCredit(600);
							Communication.InfoControl.Save();
						} else {
							SuccessMoveCount++;
						}
					}
				}

			}
			TR_GameController.ins.LookatBilboards ();
		}
	}

	public void Steering_Btn_Normal_Mat()
    {
		// Returns every 3D control to the unpressed material. It runs at the start of each
		// accepted input, so only the latest press stays highlighted.
		Brake_Btn_B.GetComponent<MeshRenderer> ().material = Button_Mat;
		Switch_Lan_Left_Btn_L1.GetComponent<MeshRenderer> ().material = Button_Mat;
		Turn_Left_Btn_L2.GetComponent<MeshRenderer> ().material = Button_Mat;
		Forward_Btn_F.GetComponent<MeshRenderer> ().material = Button_Mat;
		Switch_Lan_Right_Btn_R1.GetComponent<MeshRenderer> ().material = Button_Mat;
		Turn_Right_Btn_R2.GetComponent<MeshRenderer> ().material = Button_Mat;
		Speed_Btn_S.GetComponent<MeshRenderer> ().material = Button_Mat;
		SP_Btn.GetComponent<MeshRenderer> ().material = Button_Mat;
		TV_Btn.GetComponent<MeshRenderer> ().material = Button_Mat;
	}

	public void Move_Car()
	{
		// Both branches start the move; only a valid move also shows tyre smoke, spins the tyres
		// and scrolls the track effect.
		if (IsValidMove) {
			CarMovement_SCR.Move ();
			TyerSmoke.SetActive (true);
			isTyerMove = true;
			tData.UpadeTrackSpeed (0.3f);
		} else {
			CarMovement_SCR.Move ();
		}
	}

	public void Reset_Path_Detector()
	{
		// Skipped entirely while Rotate_Wait is turning the car. Otherwise the detector is rewound
		// and, if a move was running, the end of the move is checked.
		if(!IsRotating)
		{
			isCrashed = false;
		  Path.index = 0;
			Path.direction = 0;
			if (CarMovement_SCR.IsMoving) {
				// Strat parts reset after each move, and EXTRA_TURN refills the turn timer first.
				if(TR_StratParts.self.selectedStratPart == StratPiece.EXTRA_TURN)
                {
					TR_MultiplayerGameplay.self.timer = TR_MultiplayerGameplay.self.maxTime;
                }

				TR_StratParts.ResetStratParts();
				// A car whose end position overlaps no waypoint, go line or pit piece within 0.2
				// units has left the track and crashes. Passing true stops CrashRules from calling
				// back into this method.
				bool CrashCheck = true;
				Collider[] objs = Physics.OverlapSphere (this.transform.position, 0.2f);
				foreach(Collider obj in objs)
				{
					if (obj.gameObject.tag == "wp" || obj.gameObject.tag == "goline" || obj.gameObject.tag == "pit_f" || obj.gameObject.tag == "pit_r")
						CrashCheck = false;
				}
				if (CrashCheck) {
					Debug.Log ("Should Crash Error log");
					CrashRules (true);
				}
				TR_GameController.ins.AI.findNodeWithPosition (this.transform.position, 0.2f);
				int count = GameObject.Find ("Track").transform.childCount;
				// Lap counting by distance: once the pieces advanced reach the track's child count
				// and this lap has more than 15 moves, the counter restarts from the current
				// piece's ParentNumber, or from 1 if that lookup throws.
				if (tokenDisplacement >= count && Communication.InfoControl.gameStats.GetMovesPerLap(ActualLap) > 15) {

					try
					{
						tokenDisplacement = CurruntPolygon.GetComponent<WP_Node>().ParentNumber;
					}
					catch(Exception e)
					{
						tokenDisplacement = 1;
					}

					int DsSyncSequenceLvl = Communication.InfoControl.DS_LVL + 1;
                    // Crossing into lap 2 during the time-trial phase ends the time trial.
                    if (MyCurrentLap == 1 && Communication.InfoControl.DS_Lap == 0)
                    {
						TimeTrialCompleteAction ();
                    }
					MyCurrentLap++;
					// The lap is shown as the current lap over maxLaps - 1, and reaching maxLaps
					// completes the race.
					TR_GameController.ins.LapNo_Txt.text = MyCurrentLap + "/" + (Communication.InfoControl.maxLaps - 1);
					IsLapUpgradAllowed = false;

					if (MyCurrentLap == Communication.InfoControl.maxLaps)
                    {
						RaceCompleteAction (DsSyncSequenceLvl);

					}

					SendMoveOnDestination();					

					// ActualLap trails MyCurrentLap, so the per-lap stats, lap time and sync
					// happen once for each new lap. No lap time is sent while the time-trial panel
					// is open.
					if (ActualLap < MyCurrentLap)
                    {
						Communication.InfoControl.gameStats.AddHighestAverageSpeedInRace(ActualLap, MaxSpeedInLap);
						Communication.InfoControl.gameStats.AddHighestGearInRace(ActualLap, MaxGearUsedInLap);

						if (!TR_GameController.ins.TimetrailPanel.activeSelf)
                        {
							TR_MultiplayerGameplay.self.LapComplete(Time.timeSinceLevelLoad, ActualLap);
						}
						
						ActualLap = MyCurrentLap;
						Communication.InfoControl.gameSequence.AddGameSequence("Player", Vector3.zero, Vector3.zero, Quaternion.identity, Quaternion.identity, "lap_complete", ActualLap);
						Communication.InfoControl.webAPIServives.sync(DsSyncSequenceLvl);
						MaxSpeedInLap = 0;
						MaxGearUsedInLap = 0;
					}
				}
			}
			// Runs whether or not a move was running: it stops the follower, moves the detector
			// onto CurruntPolygon (logging any error) and faces it along RotationAngle_WP.
			CarMovement_SCR.IsMoving = false;
			CarMovement_SCR._currentPoint = null;
			try
			{
				Path.transform.position = CurruntPolygon.position;
			}
			catch(Exception e)
            {
				Debug.Log("Error: "+e.StackTrace);
            }
			Path.transform.rotation = Quaternion.Euler (0, RotationAngle_WP, 0);
			TyerSmoke.SetActive(false);
		}
	}

	public void EndGame()
	{
		// Puts the car into the outer-view end state. Update then rolls the outer body forward
		// while wait_endgame brings up the message.
		CrashCount = 0;
		IsGameEnd = true;
		isTyerMove = false;
		CarBodyInner.SetActive (false);
		CarBodyOuter.SetActive (true);
		CarCamera.transform.position = CP_Outer.transform.position;
		TR_GameController.ins.Show_Tv (true);
		IsInnerView = true;
		StartCoroutine (wait_endgame ());

	}

	IEnumerator wait_endgame()
	{
		// After half a second, the game runs at 1% speed and the end screen shows EndGame_Message.
		yield return new WaitForSeconds (0.5f);
		Time.timeScale = 0.01f;
		TR_GameController.ins.EndGame_UI ("" + EndGame_Message);
	}
	/// <summary>
	/// Set when a boundary trigger is hit and cleared by Reset_Path_Detector. It is separate from
	/// IsCrashed, which guards CrashRules.
	/// </summary>
	bool isCrashed = false;
	public void CrashRules(bool fromRestFunc= false)
	{
		// A crash on the first move puts MoveCounter back to 0, so speed and brake stay locked
		// until a later move goes through.
		if(MoveCounter == 1)
        {
			MoveCounter = 0;
		}
        Debug.Log("Crash Called : " + IsCrashed + " , " + CrashCount);
        // With the time-trial or results panel open, the car is put back at once without a
        // penalty.
        if (TR_GameController.ins.TimetrailPanel.activeSelf || TR_GameController.ins.resultsPanel.activeSelf)
        {
			ins.Reset_Position_AfterCrash();
            Time.timeScale = 1;
            IsCrashed = false;
            return;
        }
        // Only the first call per crash takes effect, because IsCrashed stays set until
        // Reset_Position_AfterCrash.
        if (IsCrashed)
        {
            return;
        }

		IsCrashed = true;
		// IsCrashed is set before Reset_Path_Detector runs, so if that method's own crash check
		// fires, its CrashRules(true) call stops at the guard above.
		if (!fromRestFunc)
		{
			Reset_Path_Detector();
		}

		Crash_SFX.Play ();
		isTyerMove = false;
		// Penalties grow with each crash. The first two only post a message, and the third also
		// hides lane shift. After that, CrashCount stays at 3 and only the message repeats. The
		// count drives the gearbox display and the motor value shared with other players.
		if (CrashCount == 0)
        {
			TR_GameController.ins.Crash_Massage_Txt.text = "You've lost the ability to Speed Up when using Lane Shift";
			TR_GameController.ins.Activate_Crash_Panel (true);
			CrashCount++;
		}
        else if(CrashCount == 1)
        {
            TR_GameController.ins.Crash_Massage_Txt.text = "You've lost the ability to Brake Down when using Lane Shift";
            TR_GameController.ins.Activate_Crash_Panel(true);
            CrashCount++;
        }
        else if(CrashCount == 2)
        {
			Deativate_Steering_Btn (1, false);
		    TR_GameController.ins.Crash_Massage_Txt.text = "You've completely lost the ability to Lane Shift. Please repair motor in Pit";
        	TR_GameController.ins.Activate_Crash_Panel (true);
    		CrashCount++;
        }
		else
        {
            TR_GameController.ins.Crash_Massage_Txt.text = "Lane Shift is No more Available";
			TR_GameController.ins.Activate_Crash_Panel (true);
		}

        TR_GameController.ins.GearBox_UI(CrashCount);
        TR_MultiplayerGameplay.self.SetPlayerParam("motor", CrashCount);
        Debug.Log("CrashCount == " + CrashCount);
        CarMovement_SCR._currentPoint = null;
		// Near pause until Reset_Position_AfterCrash restores a time scale of 1.
		// CheckSpeederAfterCrash limits the next speed up to gear 1.
		Time.timeScale = 0.001f;
		CheckSpeederAfterCrash = true;

		StartCoroutine(WaitForSFX());
	}

	IEnumerator WaitForSFX()
	{
		// Waits for the clip's length in scaled time and then ends.
		yield return new WaitForSeconds(Crash_SFX.clip.length);
	}

	void OnTriggerEnter(Collider other)//Calling from attached Collider
	{
		// A boundry hit counts unless the strat parts removed that boundary. All remaining
		// path-point colliders are disabled so the car triggers no more of them, the follower
		// stops, the path is cleared and CrashRules runs. The pit-lane or curb crash stat is
		// recorded whether or not the boundary was removed.
		if (other.gameObject.tag == "boundry")
		{
			if (!TR_StratParts.self.removedBoundaries.Contains(other.gameObject))
			{
                isCrashed = true;

                //Turn Off Col till Destination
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
			}

			if (other.gameObject.name == "pit_collider")
				Communication.InfoControl.gameStats.AddPitLaneCrashes(ActualLap);
			else
				Communication.InfoControl.gameStats.AddCrashedIntoCurb(ActualLap);
		}

		// Opponent contact outside gEntry. The destination is the last path point whose track
		// piece is a waypoint, go line or pit piece, and points that throw are skipped.
		if (other.gameObject.tag == "robo"&& CurruntPolygon.name !="gEntry") {
			Transform destWP = null;
			foreach (Transform p in Path.Points)
			{
				if (p == null)
					break;
				
				try
				{
					Transform wp = p.GetComponent<TR_WP_Detector>().trackPieceObj;
					if (wp.tag == "wp" || wp.tag == "goline" || wp.tag == "pit_f" || wp.tag == "pit_r")
					{
						destWP = p.GetComponent<TR_WP_Detector>().trackPieceObj;
					}
				}
				catch(Exception e)
                {

                }
			}

			Node destNode = null;
            if (destWP != null)
            {
				destNode = TR_GameController.ins.AI.findNodeWithPosition(destWP.position, 0.2f);
			}
            else
            {
				Debug.Log("No destination transform found!");
            }
			try
			{
				// A crash happens only if the car is moving and the opponent occupies the
				// destination node; the car then falls back to PreviousPolygon.
				if (destNode != null)
				{
					var op = other.GetComponent<TR_MultiplayerOpponent>();
					if (CarMovement_SCR.IsMoving && op.IsOnDestination(destNode.Position))
					{
						Path.Last_Destination_WP = PreviousPolygon;
						CurruntPolygon = PreviousPolygon;
						CrashRules();
						Communication.InfoControl.gameStats.AddCrashedIntoRobot(ActualLap);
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

		// Entering a track piece moves the current piece into PreviousPolygon, unless both are
		// already the same, and makes the new piece both current and the path's last destination.
		if (other.gameObject.tag == "wp" || other.gameObject.tag == "goline" || other.gameObject.tag == "pit_f" || other.gameObject.tag == "pit_r")
		{
			if (PreviousPolygon == null)
				PreviousPolygon = CurruntPolygon;
			else if (!CurruntPolygon.Equals(PreviousPolygon))
				PreviousPolygon = CurruntPolygon;
			CurruntPolygon = other.gameObject.transform;
			Path.Last_Destination_WP = CurruntPolygon;
            try
            {
				// Adds the change in ParentNumber to tokenDisplacement. A jump of more than 10
				// counts as crossing the line: going from piece 24 to 0 gives -24 and counts as
				// +1, and 0 to 24 counts as -1. A missing WP_Node throws and adds nothing.
				int tempTrackIncr = CurruntPolygon.GetComponent<WP_Node>().ParentNumber - PreviousPolygon.GetComponent<WP_Node>().ParentNumber;
                if (tempTrackIncr < - 10)
                {
					tempTrackIncr = 1;
				}else if(tempTrackIncr > 10)
                {
					tempTrackIncr = -1;
                }
				tokenDisplacement += tempTrackIncr;
            }
            catch(Exception e)
            {

            }
			GameObject track = GameObject.Find ("Track");
			// On the last piece, with more than 10 pieces counted, the total is pinned to
			// childCount - 2.
			if (CurruntPolygon.GetComponent<WP_Node>().ParentNumber == track.transform.childCount - 1 && tokenDisplacement > 10)
            {
				tokenDisplacement = track.transform.childCount - 2;
			}

			// Entering gEntry caps the gear at 1.
			if (CurruntPolygon.name == "gEntry" && Gear_Multiplyer > 1)
			{
				Gear_Multiplyer = 1;
				TR_GameController.ins.Gear_txt(Gear_Multiplyer + "");
			}
		}

		// The pit_r trigger opens the pit block.
		if (other.gameObject.tag == "pit_r") {
			BlockPit_GO.SetActive (false);
		}
		// Entering the garage switches to the pit view with the outer body and pit UI, drops to
		// forward gear 1 and, after 0.5 s, turns the car round.
		if (other.gameObject.tag == "garage") {
			IsInnerView = false;
			PitStopView = true;
			CarBodyInner.SetActive (false);
			CarBodyOuter.SetActive (true);
			TR_GameController.ins.Show_Tv (false);
			TR_GameController.ins.PitStopUI.SetActive (true);
			TR_GameController.ins.GarageTyer.SetActive (true);
			Gear_Multiplyer = 1;
			Button_Mat.mainTexture = NormalGearButton_Texture;
			Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
			TR_GameController.ins.Gear_txt (Gear_Multiplyer + "");
			IsRearGear = false;
			Communication.InfoControl.gameStats.AddPitstops(ActualLap);
			StartCoroutine (rotateinpit ());
        }

        if (other.name == "sectorTrigger")
        {
			// Sector times are estimated rather than measured, as pieces × 250 / Speed. Sectors 1
			// and 2 are fixed at 6 and 5 pieces, and sector 3 takes the track's child count.
			// Example: sector 1 at speed 200 gives 1500 / 200 = 7.5. A Speed of 0 gives infinity.
			if (DS_Level >= 6)
            {
				int sectorNo = TR_InitialSettingsForLevel.self.GetSectorNumber(other.gameObject);
				int trackLength = (GameObject.Find("Track").transform.childCount);
				Debug.Log("Sector: " + sectorNo);
				if (sectorNo == 1)
					trackLength = 6;
				else if (sectorNo == 2)
					trackLength = 5;
				int distance = trackLength * 250;                  
				float speed = Speed;
				float sectorTime = (distance) / speed;
				Debug.Log("My Sector Time: " + sectorTime);
				if (sectorNo == 1)
				{
					if (sectorTime < TR_InitialSettingsForLevel.self.sector1Record)
					{
						TR_InitialSettingsForLevel.self.sector1Record = sectorTime;
					}
				}
				else if (sectorNo == 2)
				{
					if (sectorTime < TR_InitialSettingsForLevel.self.sector2Record)
					{
						TR_InitialSettingsForLevel.self.sector2Record = sectorTime;
					}
				}
				else if (sectorNo == 3)
				{
					// The sector 3 record is only taken after the first lap has been counted.
					if (sectorTime < TR_InitialSettingsForLevel.self.sector3Record && MyCurrentLap > 0)
					{
						TR_InitialSettingsForLevel.self.sector3Record = sectorTime;
					}
				}
				foreach (GameObject GO in TR_InitialSettingsForLevel.self.PlayerTimeText)
				{
					if (TR_InitialSettingsForLevel.self.GetSectorNumber(GO) == sectorNo)
						GO.GetComponent<TextMesh>().text = sectorTime.ToString("00.00");
				}

				TR_InitialSettingsForLevel.self.UpdateSectorRecords();
				TR_MultiplayerGameplay.self.SendSectorRecord(sectorTime, sectorNo);
				if (sectorNo == 1)
				{
					Communication.InfoControl.gameStats.AddSector1Record(ActualLap, sectorTime);
				}
				else if (sectorNo == 2)
				{
					Communication.InfoControl.gameStats.AddSector2Record(ActualLap, sectorTime);
				}
				else if (sectorNo == 3)
				{
					// The sector 3 stat is the lap total minus the recorded sector 1 and 2 values.
					// A missing or unparsable entry skips it, but the lane record is still added.
					try
					{
						float S1 = float.Parse(Communication.InfoControl.gameStats.lapInfo[ActualLap]["sector_1_records_set"]);
						float S2 = float.Parse(Communication.InfoControl.gameStats.lapInfo[ActualLap]["sector_2_records_set"]);
						float S3 = sectorTime - S1 - S2;
						Communication.InfoControl.gameStats.AddSector3Record(ActualLap, S3);
					}
					catch (Exception e)
					{
					}
					Communication.InfoControl.gameStats.AddLaneRecord(ActualLap, sectorTime);
				}
			}
			else
            {
				// Below DS level 6, the same rules use TR_GameController's records and a fixed
				// 25-piece track for sector 3.
				int sectorNo = TR_GameController.ins.GetSectorNumber(other.gameObject);
				int trackLength = 25;
				Debug.Log("Sector: " + sectorNo);
				if (sectorNo == 1)
					trackLength = 6;
				else if (sectorNo == 2)
					trackLength = 5;
				int distance = trackLength * 250;
				float speed = Speed;
				float sectorTime = (distance) / speed;
				Debug.Log("My Sector Time: "+ sectorTime);
				if (sectorNo == 1)
                {
					if(sectorTime < TR_GameController.ins.sector1Record)
                    {
						TR_GameController.ins.sector1Record = sectorTime;
					}
                }else if(sectorNo ==2)
                {
					if(sectorTime < TR_GameController.ins.sector2Record)
                    {
						TR_GameController.ins.sector2Record = sectorTime;
					}
				}else if(sectorNo ==3)
                {
					if(sectorTime < TR_GameController.ins.sector3Record)
                    {
						TR_GameController.ins.sector3Record = sectorTime;
                    }
                }
				foreach (GameObject GO in TR_GameController.ins.PlayerTimeText)
				{
					if(TR_GameController.ins.GetSectorNumber(GO) == sectorNo)
						GO.GetComponent<TextMesh>().text = sectorTime.ToString("00.00");
				}

				TR_GameController.ins.UpdateSectorRecords();
				TR_MultiplayerGameplay.self.SendSectorRecord(sectorTime, sectorNo);
				if (sectorNo==1)
                {
					Communication.InfoControl.gameStats.AddSector1Record(ActualLap, sectorTime);
				}
				else if (sectorNo==2)
                {
					Communication.InfoControl.gameStats.AddSector2Record(ActualLap, sectorTime);
                }
				else if(sectorNo == 3)
                {
					try
					{
						float S1 = float.Parse(Communication.InfoControl.gameStats.lapInfo[ActualLap]["sector_1_records_set"]);
						float S2 = float.Parse(Communication.InfoControl.gameStats.lapInfo[ActualLap]["sector_2_records_set"]);
						float S3 = sectorTime - S1 - S2;
						Communication.InfoControl.gameStats.AddSector3Record(ActualLap, S3);
					}
					catch (Exception e)
                    {
					}
					Communication.InfoControl.gameStats.AddLaneRecord(ActualLap, sectorTime);
				}
			}
		}


	}

	int GetMyTimetrialPosition(float myTime)
	{
		Debug.Log("Player time: " + myTime);
		// The player starts one place behind all bots and moves up one for each bot with a larger
		// total time; with 3 bots, 2 of them slower, the result is place 2.
		int myPosition = AIController.self.bots.Length + 1;
		foreach (GameObject BOTGO in AIController.self.bots)
		{
			Debug.Log(myTime + " : " + BOTGO.GetComponent<BotController>().totalTime);
			if (myTime < BOTGO.GetComponent<BotController>().totalTime)
			{
				myPosition -= 1;
			}
		}
		return myPosition;
	}

	float CalculateMyTime()
    {
		float MyTime = 0;
		// Whole-track estimate, child count × 250 / Speed; for example, 20 pieces at speed 250
		// give 20.
		int distance = (GameObject.Find("Track").transform.childCount) * 250;
		float speed = Speed;
		MyTime = (distance / speed);
        Debug.Log("My Time: " + MyTime);
		return MyTime;
	}
	IEnumerator rotateinpit()
	{
		yield return new WaitForSeconds(0.5f);
		// Turns the car and the detector to face opposite to the garage piece.
		Rotate_Angle = CurruntPolygon.transform.eulerAngles.y+180;
		RotationAngle_WP = CurruntPolygon.transform.eulerAngles.y + 180;
		Path_Detector_GO.transform.eulerAngles = new Vector3(0, Rotate_Angle, 0);
		this.transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
	}

	void OnTriggerExit(Collider other)
	{
        // Leaving the garage restores the normal driving view.
        if (other.gameObject.tag == "garage")
        {
            IsInnerView = false;
			PitStopView = false;
            CarBodyInner.SetActive(true);
            CarBodyOuter.SetActive(false);
			TR_GameController.ins.PitStopUI.SetActive(false);
			TR_GameController.ins.GarageTyer.SetActive(false);
		}
        if (other.gameObject.tag == "allowlap")
        {
			// Passing the allowlap trigger arms the next lap count at the upgradelap line.
			if (!IsLapUpgradAllowed)
            {
				IsLapUpgradAllowed = true;
			}
		}
        if (other.gameObject.tag =="upgradelap")
        {
			TR_GameController.ins.Update_Test_UI();
			int DsSyncSequenceLvl = Communication.InfoControl.DS_LVL + 1;
            // When armed, a lap is counted, unless after lap 0 this lap has fewer than 15 moves;
            // then the count is disarmed and nothing else happens. When not armed, the lap goes
            // down by one. In both counted cases the position is sent afterwards.
            if (IsLapUpgradAllowed) {
                if (Communication.InfoControl.gameStats.GetMovesPerLap(ActualLap) < 15 && MyCurrentLap != 0 )
                {
                    IsLapUpgradAllowed = false;
                    return;
                }
                // Completing lap 1 while in the time-trial phase ends the time trial.
                if (MyCurrentLap == 1 && Communication.InfoControl.DS_Lap == 0)
                {
					//Foworard Lap Timetrial Completed.
					TimeTrialCompleteAction();
				}
				MyCurrentLap++;
				// Resets the distance counter that Reset_Path_Detector also uses to count laps.
				tokenDisplacement = 0;
				TR_GameController.ins.LapNo_Txt.text = MyCurrentLap+"/"+(Communication.InfoControl.maxLaps-1);
				IsLapUpgradAllowed = false;
			} else {
				MyCurrentLap--;
				TR_GameController.ins.LapNo_Txt.text = MyCurrentLap + "/" + (Communication.InfoControl.maxLaps - 1);
			}
			
		    SendMoveOnDestination();
			
			if (ActualLap < MyCurrentLap)
            {
				Communication.InfoControl.gameStats.AddHighestAverageSpeedInRace(ActualLap, MaxSpeedInLap);
				Communication.InfoControl.gameStats.AddHighestGearInRace(ActualLap, MaxGearUsedInLap);     

				if (!TR_GameController.ins.TimetrailPanel.activeSelf)
				{
					Debug.Log("Lap complete for lap no: " + MyCurrentLap);
					try { TR_MultiplayerGameplay.self.LapComplete(Time.timeSinceLevelLoad, ActualLap); }
					catch (Exception e) { Debug.Log("Lap Error: " + e.StackTrace); }
				}

				// Here the race ends at maxLaps or beyond, checked before ActualLap catches up.
				if (MyCurrentLap >= Communication.InfoControl.maxLaps)
				{
					RaceCompleteAction(DsSyncSequenceLvl);
				}

				ActualLap = MyCurrentLap;
				Communication.InfoControl.gameSequence.AddGameSequence("Player", Vector3.zero, Vector3.zero, Quaternion.identity, Quaternion.identity, "lap_complete", ActualLap);
				Communication.InfoControl.webAPIServives.sync(DsSyncSequenceLvl);
				MaxSpeedInLap = 0;
				MaxGearUsedInLap = 0;
			}

			// The pit block closes again after each line crossing.
			BlockPit_GO.SetActive(true);
		}

        if(other.gameObject.tag == "pit_f")
		{
			// Leaving pit_f locks the pit through TR_GameController.
			TR_GameController.ins.Lock_Pit(0, true);
		}
    }

	void TimeTrialCompleteAction()
    {
		// Marks the time trial finished, sends the estimated whole-track time and opens the
		// time-trial panel, which blocks input in Steering_Btn_Call.
		IsTimeTrial = false;
		Communication.InfoControl.DS_Lap = 1;
		float myTime = CalculateMyTime();
		TR_MultiplayerGameplay.self.SendTimetrialTime(myTime);
		TR_GameController.ins.TimetrailPanel.SetActive(true);
	}

	void RaceCompleteAction(int syncLevel)
    {
		// ShowRaceCompleteDialog stores its finish rank in lap_position first, and the value is
		// then replaced with MyPositionInRace.
		ShowRaceCompleteDialog();
		int n = Communication.InfoControl.DS_SUB_LVL;

		int myPos = TR_MultiplayerGameplay.self.MyPositionInRace;
		Communication.InfoControl.gameStats.lap_position = myPos;
	}

	void SendMoveOnDestination()
    {
		// Same end-point rule as in Steering_Btn_Call: the last non-null path point, or the car's
		// position.
		Vector3 gameSeqWp = this.transform.position;
		foreach (Transform p in Path.Points)
		{
			if (p == null)
				break;
			gameSeqWp = p.position;
		}
		TR_MultiplayerGameplay.self.SendMyMove(CurruntPolygon.position, this.transform.eulerAngles.y, gameSeqWp, Rotate_Angle, TR_StratParts.self.selectedStratPart.ToString());
	}

	void ShowRaceCompleteDialog()
    {
		TR_GameController.ins.resultsPanel.SetActive(true);
		// Rank is one past the number of players already recorded as finished, or 0 if this player
		// is out of the race.
		int rank = TR_MultiplayerGameplay.self.reachOrder.Count + 1;
		if (TR_MultiplayerGameplay.self.outOfRace.ContainsKey(Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber))
			rank = 0;
		Communication.InfoControl.gameStats.lap_position = rank;
		Communication.InfoControl.gameTesterDP.sequenceCount++;
		TR_MultiplayerGameplay.self.SendRaceComplete();
		UpdateRaceCompleteDialog();
	}

    public void UpdateRaceCompleteDialog()
    {
		// The first text holds the positions and the second the names.
		string[] texts = TR_MultiplayerGameplay.self.ResultTexts();
		TR_GameController.ins.txtResultPositions.text = texts[0];
		TR_GameController.ins.txtResultNames.text = texts[1];
	}

}
