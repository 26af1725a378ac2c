/*
 * Runs the player's car in a turn-based racing game. Button presses or keys go through
 * Steering_Btn_Call, which only acts while the car is still: it changes Gear_Multiplyer within the
 * PG..NG window that Check_Gear_Limit derives from CG, spends fuel, asks the path detector (Path)
 * for a route and records the move. Move_Car then starts the path-follow component.
 * Reset_Path_Detector runs when a move ends: it decides whether the car crashed and advances laps.
 * Trigger callbacks keep CurruntPolygon, PreviousPolygon and tokenDisplacement current, and they
 * handle boundary and robot crashes through CrashRules, sector times, pit stops and lap lines.
 * Most state is shared through static InfoControl and the singletons DS_L6_GameController.ins,
 * L6_StratParts.self and AIController.self.
 */
using static Communication;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DS_L6_CarController : MonoBehaviour
{
    /// <summary>
    /// Singleton handle. Awake sets it only when it is still null, so a second instance leaves it
    /// pointing at the first one.
    /// </summary>
    public static DS_L6_CarController ins;

    [Header("Brake Light")]
    public GameObject brakeLight;
    [Header("Car Bodies")]
    public GameObject CarBodyInner;
    public GameObject CarBodyOuter;
    public GameObject CarCamera;
    public GameObject CrashCamera;
    /// <summary>
    /// Camera anchors that LateUpdate eases CarCamera toward. CP_Inner is used while IsInnerView is
    /// false and the car is outside the pit, CP_Pit during a pit stop, and CP_Outer while
    /// IsInnerView is true and there is no touch or right-mouse input.
    /// </summary>
    public GameObject CP_Inner, CP_Outer, CP_Pit;
    /// <summary>
    /// IsInnerView true means the outer car body is shown (see TopViewButton). PitStopView blocks
    /// all keyboard input in Update. StartRolling spins the outer body's first child in LateUpdate.
    /// </summary>
    public bool IsInnerView, PitStopView, StartRolling, IsMirrorLook;
    public Vector3 CrashCamDistance;
    [SerializeField] private GameObject TyerSmoke;
    [SerializeField] private Material lanePiece_material;

    /// <summary>
    /// Fetched in Start. Its IsMoving flag gates Steering_Btn_Call, which ignores every press while
    /// it is set, and it tells Reset_Path_Detector whether a move has just ended.
    /// </summary>
    DS_L6_CarPathFollow CarMovement_SCR;
    public GameObject Path_Detector_GO;
    public DS_L6_PathDetector Path;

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
    /// Move_Car calls CarMovement_SCR.Move() either way. Only when this is true does it also start
    /// the tyre smoke, the wheel spin and the track scrolling.
    /// </summary>
    public bool IsValidMove;

    [Header("Switching Materials For Buttons")]
    public Material Button_Mat;
    public Material Button_Mat_Pressed;
    public Texture RearGearButton_Texture;
    public Texture NormalGearButton_Texture;
    /// <summary>
    /// Set when braking brings Gear_Multiplyer to 0. While it is set, every driving button uses a
    /// "Rear_" path and Calculate_Speed gets a negative space count.
    /// </summary>
    public bool IsRearGear;

    [Header("Car Controlls")]
    public int Gear_Multiplyer, CG, NG, PG;
    /// <summary>
    /// IsTurnAllowed and IsLaneShiftAllowed gate the A/D and Q/E keys in Update. Only cases 0 and 1
    /// of Deativate_Steering_Btn set them.
    /// </summary>
    bool IsSpeeder, IsBreaker, IsTurnAllowed, IsLaneShiftAllowed;
    /// <summary>
    /// Target yaw that Update slerps the car toward while IsRotating is set. Rotate_Car and
    /// RoundingRotation set it, and Reset_Position_AfterCrash and rotateinpit use it to place the
    /// car.
    /// </summary>
    public float Rotate_Angle;
    bool IsRotating = false;
    public bool IsCrashed;
    /// <summary>
    /// Set after a crash and while the car stays on the "gEntry" piece. While it is true, S can
    /// only raise the gear from 0 to 1. Any driving move (F, L1, L2, R1, R2) clears it.
    /// </summary>
    public bool CheckSpeederAfterCrash;
    public bool IsCrashPanelActive;
    public GameObject Tyer_L;
    public GameObject Tyer_R;
    public GameObject Steering_GO;
    /// <summary>
    /// Front wheel steer angle: 0 when straight, snapped to -30 or 30 by Rotate_Tires. isTyerMove
    /// spins the wheels in LateUpdate. IsTyerTurning makes Update call Rotate_Tires with IsLeftTyer
    /// on every frame.
    /// </summary>
    float Tyer_angle = 0;
    bool isTyerMove = false;
    bool IsTyerTurning;
    bool IsLeftTyer;

    public string EndGame_Message;
    public bool IsGameEnd;
    public int CrashCount = 0;

    /// <summary>
    /// CurruntPolygon is the last track piece trigger entered. PreviousPolygon is the piece before
    /// it, and a robot crash rolls the car back to it.
    /// </summary>
    public Transform CurruntPolygon, PreviousPolygon;
    /// <summary>
    /// Yaw given to the path detector in Reset_Path_Detector and to the outer-view camera. Unlike
    /// Rotate_Angle, RoundingRotation does not snap it.
    /// </summary>
    public float RotationAngle_WP;
    bool isCrashed = false;
    public string Next_Path_Name;


    float z;
    /// <summary>
    /// Subtracted from the car yaw in RotateTrackEffect. Start sets it to 150 on levels 6 and 7 and
    /// to 90 on the others.
    /// </summary>
    [SerializeField] private float angleOffset = 90f;
    Vector3 velocity = Vector3.zero;
    Vector3 hit_position = Vector3.zero, current_position = Vector3.zero, camera_position = Vector3.zero;
    /// <summary>
    /// Both start at 1 and feed the running average in Calculate_Speed. The starting 1/1 counts as
    /// an average of one space per move.
    /// </summary>
    public float No_Of_Spaces_Moved = 1, Moves_Count = 1;
    /// <summary>
    /// Fuel. From level 3 on, each driving move uses one unit unless the car is on "gEntry". From
    /// level 4 on, a press made with none left ends the race. Refill_Fuel puts it back to 55.
    /// </summary>
    public float Allowed_Move_Count = 55;

    /// <summary>
    /// Lap index under which stats are filed. It only rises, catching up to MyCurrentLap once a
    /// finished lap has been recorded.
    /// </summary>
    public int ActualLap = 1;

    /// <summary>
    /// With the defaults, BrakeLightCall blinks 5 times, 0.1 s on and 0.1 s off, for about 1 s of
    /// scaled time.
    /// </summary>
    [SerializeField] private float bl_delay = 0.1f;
    [SerializeField] private int bl_freq = 5;

    private float yVelocity = 0.0f;

    #region Camera controlls
    [Header("Camera Controls")]
    public float smoothTime = 0.1f;
    public float distance = 0.2f;
    /// <summary>
    /// Slot 0 holds the last drag position for outer-view panning. Slot 1 is only ever cleared, and
    /// both are cleared when no touch or mouse input is present.
    /// </summary>
    Vector2?[] oldTouchPositions = { null, null };
    float oldTouchDistance;
    Vector2 oldTouchVector;

    #endregion

    #region Win Checks
    [Header("Win Checks")]
    public int MyCurrentLap = 0;
    public bool IsLapUpgradAllowed = false;
    #endregion

    /// <summary>
    /// Counts driving moves. S and B do nothing while it is 0, and CrashRules sets a count of 1
    /// back to 0.
    /// </summary>
    public int MoveCounter = 0;
    [Header("Successfull Moves")]
    public int SuccessMoveCount = 0;
    /// <summary>
    /// Node number of the car. It is compared with the bots' node numbers for the race position and
    /// the credit check.
    /// </summary>
    public int MyCarNodePosition;

    [Header("Audio Sources")]
    public AudioSource Crash_SFX;

    /// <summary>
    /// Copied from InfoControl.DS_LVL in Start. It gates fuel (from 3 and 4), crash handling (below
    /// 2), sector sources (from 6) and rewards.
    /// </summary>
    public int DS_Level = 0;

    [Header("Speed Calculation")]
    public float Speed = 0;

    [Header("Move Indicators light")]
    public GameObject MI_Btn_0;
    public GameObject MI_Btn_1, MI_Btn_2, MI_Btn_3, MI_Btn_4, MI_Btn_5, MI_Btn_6;
    /// <summary>
    /// MI_T is the time since the last indicator step. Currunt_MI is the step, from 0 to 8, that
    /// the switch in Update runs next.
    /// </summary>
    float MI_T;
    public int Currunt_MI = 0;
    public bool IsMIOn;
    public AudioClip MI_Warning_SFX;

    [Space(10)]
    public int Tyer_Type = 0; //Rain Tyer = 1, Cloud Tyer = 2, Sun Tyer = 3
    #region Tyers
    public MeshRenderer Left_Front_Tyer_Renderer;
    public MeshRenderer Left_Back_Tyer_Renderer;
    public MeshRenderer Left_Front_Tyer_Ad, Left_Back_Tyer_Ad, LF1_Tyer_Renderer, Garage_Tyer_Rend, Garage_Tyer_Ad;
    public MeshRenderer Right_Front_Tyer_Renderer;
    public MeshRenderer Right_Back_Tyer_Renderer;
    public MeshRenderer Right_Front_Tyer_Ad, Right_Back_Tyer_Ad, RF1_Tyer_Renderer;
    #endregion

    [Space(10)]
    public Material Rain_Tyer_Mat;
    public Material Sun_Tyer_Mat;
    public Material Cloud_Tyer_Mat;
    public GameObject wrong_tyer_txt;
    public GameObject BlockPit_GO;
    public bool IsTimeTrial = false;

    public BotController bot_src;

    /// <summary>
    /// Highest Speed and gear seen in the current lap. They are filed into the stats and set back
    /// to 0 when ActualLap advances.
    /// </summary>
    public int MaxSpeedInLap = 0;
    public int MaxGearUsedInLap = 0;

    [SerializeField] private TrackData tData;
    #region Awake And Start Methods

    private void Awake()
    {
        if (ins == null)
        {
            ins = this;
        }
    }

    /// <summary>
    /// Puts the car into its starting state and reads the level settings from InfoControl. It also
    /// chooses between the TrackData and lane-material ways of moving the track.
    /// </summary>
    private void Start()
    {
        // Crashes and race ends leave Time.timeScale slowed, so a fresh scene starts it again at
        // normal speed.
        Time.timeScale = 1;
        DS_Level = InfoControl.DS_LVL;
        // The running average in Calculate_Speed starts from one space over one move.
        Moves_Count = 1f; No_Of_Spaces_Moved = 1f;
        EndGame_Message = "Wrong Move Try Again";
        IsInnerView = false;
        CrashCamera.SetActive(false);
        CarCamera.SetActive(true);
        StartRolling = false;
        CarMovement_SCR = GetComponent<DS_L6_CarPathFollow>();
        Path = Path_Detector_GO.GetComponent<DS_L6_PathDetector>();
        tData = GameObject.Find("Track").GetComponent<TrackData>();
        // Races with laps look for a bot tagged "robo". If none exists, FindWithTag gives null,
        // the GetComponent call throws, the catch swallows it and bot_src stays unset.
        if (InfoControl.DS_Lap > 0)
        {
            try
            {
                bot_src = GameObject.FindWithTag("robo").GetComponent<BotController>();
            }
            catch (Exception)
            {
            }
        }
        // Syncs CG with the inspector value of Gear_Multiplyer before any S or B press reads it
        // through Check_Gear_Limit.
        UpdateGear();
        Crash_SFX.Stop();
        CarMovement_SCR.CheckCarMovement = false;
        // Both button materials start with the forward-gear texture. B swaps them to the reverse
        // texture once gear 0 is reached.
        Button_Mat.mainTexture = NormalGearButton_Texture;
        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;

        MyCurrentLap = 0;
        IsLapUpgradAllowed = false;

        MoveCounter = 0;

        DS_L6_GameController.ins.FuelText(Allowed_Move_Count.ToString());

        // Every race starts on tyre type 1, so from gear 3 up the weather must match it until a
        // pit stop changes tyres.
        Change_Tyers(1);
        if (DS_Level == 5)
        {
            BlockPit_GO.SetActive(true);

        }
        // A DS_Lap of 0 means the session is a time trial. TimeTrialCompleteAction later sets it
        // to 1.
        if (InfoControl.DS_Lap == 0)
        {
            IsTimeTrial = true;
        }
        else
        {
            IsTimeTrial = false;
        }
        InfoControl.gameSequence.level = InfoControl.DS_LVL + 1;
        InfoControl.gameSequence.subLevel = InfoControl.DS_SUB_LVL;
        // On levels 1 to 6 with laps, the bot turn loop starts after 2 s. Level 7 hands turns to
        // bots from Move_Indicator_Activate and the indicator cycle instead.
        if (InfoControl.DS_LVL > 0 & InfoControl.DS_LVL < 7 && InfoControl.DS_Lap >= 1)
        {
            Invoke(nameof(StartBotMove), 2);
        }

        isTyerMove = false;

        lanePiece_material = InfoControl.lanePiece_material;
        TyerSmoke.SetActive(false);

        // Aligns the track scroll direction with the car's starting yaw.
        RotateTrackEffect(transform.localEulerAngles.y);
        // Levels 6 and 7 move the track through TrackData. The other levels write shader
        // properties on the shared lane material. Both start with a scroll speed of 0.
        if (InfoControl.DS_LVL == 6 || InfoControl.DS_LVL == 7)
        {
            angleOffset = 150f;
            tData.UpadeTrackSpeed(0f);
        }
        else
        {
            angleOffset = 90f;
            lanePiece_material.SetFloat("_ScrollSpeed", 0f);
        }



        brakeLight.SetActive(false);
    }

    /// <summary>
    /// Blinks the brake light bl_freq times. WaitForSeconds counts scaled time, so the blink runs
    /// slower while Time.timeScale is reduced.
    /// </summary>
    IEnumerator BrakeLightCall()
    {
        for(int i = 0; i < bl_freq; i++)
        {
            brakeLight.SetActive(true);
            yield return new WaitForSeconds(bl_delay);
            brakeLight.SetActive(false);
            yield return new WaitForSeconds(bl_delay);
        }
    }
    /// <summary>
    /// Turns the car yaw into a track scroll angle. For example, a yaw of 120 with the default
    /// offset of 90 gives a scroll angle of -30. Levels 6 and 7 send it to TrackData and the others
    /// to "_ScrollAngle" on the lane material.
    /// </summary>
    void RotateTrackEffect(float rotAngle)
    {
        float scrollAngle = -(rotAngle - angleOffset);
        if (InfoControl.DS_LVL == 6 || InfoControl.DS_LVL == 7)
        {
            tData.UpadeTrackRotation(scrollAngle);
            return;
        }
        lanePiece_material.SetFloat("_ScrollAngle", scrollAngle);
    }
    /// <summary>
    /// Starts a loop in which each MoveBot run schedules the next one, so bots get a turn every 1.5
    /// s for as long as this component's coroutines keep running.
    /// </summary>
    public void StartBotMove()
    {
        float timmer = 1.5f;
        StartCoroutine(MoveBot(timmer));
    }
    IEnumerator MoveBot(float timmer)
    {
        Debug.Log("Bot Next Move: " + timmer.ToString());
        yield return new WaitForSeconds(timmer);
        DS_L6_GameController.ins.AI.AssignTurnToBots();
        StartBotMove();
    }
    /// <summary>
    /// Level 7 races only: pays credits when the player has lapped a bot. The bots are scanned in
    /// array order and each one that is behind overwrites the reward, so the last lapped bot
    /// decides the amount. For example, bots two laps and then one lap behind give 50000, not
    /// 100000.
    /// </summary>
    void CalculateOvertakeReward()
    {
        if (IsTimeTrial)
            return;
        if (InfoControl.DS_LVL != 7) return;
        int _competativeBootsLength = AIController.self.bots.Length;

        int overtake_reward = 0;
        string _rewardTitle = "";
        string block_text = "";
        foreach (GameObject _bot in AIController.self.bots)
        {
            BotController _adminBot = _bot.GetComponent<BotController>();
            
            // Only bots on a lower lap count. A difference of 1 pays 50000 and a difference of 2
            // or more pays 100000.
            if (MyCurrentLap > _adminBot.MyCurrentLap)
            {
                var _lap_diff = MyCurrentLap - _adminBot.MyCurrentLap;
                Debug.Log("My Lap: " + MyCurrentLap.ToString() + ", Bot Lap: " + _adminBot.MyCurrentLap.ToString() + ", Difference: " + _lap_diff.ToString());
                if (_lap_diff == 1)
                {
                    overtake_reward = 50000;
                    _rewardTitle = "1_lap_overtake_reward";
                    block_text = _adminBot.botName;
                }
                else if (_lap_diff > 1)
                {
                    overtake_reward = 100000;
                    _rewardTitle = "2_lap_overtake_reward";
                    block_text = _adminBot.botName;
                }
            }
        }
        // The credits are added and saved locally before the server call. The response callback
        // only logs success or failure, so a failed record leaves the local credit in place.
        if (overtake_reward > 0)
        {
            InfoControl.ChaseCredits += overtake_reward;
            InfoControl.Save();
            InfoControl.webAPIServives.RecordTransaction(_rewardTitle, overtake_reward, 0, 1, (string response) =>
            {
                JSONNode _response_j = JSON.Parse(response);
                if (_response_j["status"].Value == "success")
                {
                    Debug.Log(_rewardTitle + " success: " + _response_j["message"].Value);
                }
                else
                {
                    Debug.Log(_rewardTitle + " fail: " + _response_j["message"].Value);
                }
            }, null);
            Information_PopUp.Instance.ShowMessage(InfoControl.UserName + " overtake <color=orange>" + block_text + "</color> & got reward of <color=orange>" + overtake_reward + "</color>", true);
        }
    }
    /// <summary>
    /// Works out the player's race position as bots + 1, minus one for each bot that is out of
    /// fuel, a lap behind, or on the same lap at a lower node number. For example, with 3 bots
    /// where one is dry, one is a lap behind and one is ahead, 4 - 2 = 2, shown as "2nd".
    /// </summary>
    public void CalculateMyPosition()
    {
        if (IsTimeTrial)
            return;
        int _competativeBootsLength = AIController.self.bots.Length + 1;

        foreach (GameObject _bot in AIController.self.bots)
        {
            BotController _adminBot = _bot.GetComponent<BotController>();

            // A bot with no fuel left is ranked behind the player whatever its lap.
            if (_adminBot.myFuel <= 0)
            {
                _competativeBootsLength--;
                continue;
            }

            if (MyCurrentLap > _adminBot.MyCurrentLap)
            {
                _competativeBootsLength--;
            }
            else if (MyCurrentLap >= _adminBot.MyCurrentLap)
            {
                
                // After the strict lap test, this branch only runs on equal laps. A bot with no
                // currentNode is treated as ahead.
                if (_adminBot.currentNode != null && MyCarNodePosition > _adminBot.currentNode.Number)
                    _competativeBootsLength--;
            }
        }
        //Calculate the position suffix
        string _PosSuffix = "";
        // Any count of 4 or more gets "th". 11, 12 and 13 therefore read "th", and 21 would also
        // read "th".
        if (_competativeBootsLength == 1)
        {
            _PosSuffix = "st";
        }
        else if (_competativeBootsLength == 2)
        {
            _PosSuffix = "nd";
        }
        else if (_competativeBootsLength == 3)
        {
            _PosSuffix = "rd";
        }
        else if (_competativeBootsLength > 3)
        {
            _PosSuffix = "th";
        }

        try
        {
            // The HUD is found by name every time. If "New_UI" is missing, Find gives null,
            // reading .transform throws and the catch leaves the HUD unchanged.
            Transform _UI_display = GameObject.Find("New_UI").transform;
            if (_UI_display != null)
            {
                _UI_display.GetChild(1).GetComponent<Text>().text = _competativeBootsLength.ToString();
                _UI_display.GetChild(2).GetComponent<Text>().text = _PosSuffix;
                // The leader label shows the user name only when the player is first. Otherwise it
                // shows the generic "Bot".
                if (_competativeBootsLength == 1)
                {
                    _UI_display.GetChild(4).GetComponent<Text>().text = InfoControl.UserName;
                }
                else
                {
                    _UI_display.GetChild(4).GetComponent<Text>().text = "Bot";
                }
            }
        }
        catch (Exception)
        {
        }
    }

    #endregion

    #region Speedometer
    /// <summary>
    /// Adds a move's spaces to the running average. The F, L1, L2, R1 and R2 moves pass the gear,
    /// negated in reverse, and the indicator timeout passes 0, which only raises the move count.
    /// </summary>
    void Calculate_Speed(int CurruntSpaces)
    {
        No_Of_Spaces_Moved += CurruntSpaces;
        Moves_Count++;
        // For example, from 1/1 a gear-2 move gives 3/2 * 100 = 150. A following timeout with 0
        // spaces gives 3/3 * 100 = 100.
        Speed = (No_Of_Spaces_Moved / Moves_Count) * 100;

        DS_L6_GameController.ins.HUD_Speedometer_text.text = Speed.ToString("F0");

        // The lap maximum keeps the truncated whole part of Speed.
        if(MaxSpeedInLap < Speed)
            MaxSpeedInLap = (int)Speed;
    }
    #endregion

    #region Functionalities

    #region My moves
    /// <summary>
    /// Lights indicator lamps 0 to 5 and hides lamp 6, then lets Update switch them off one every
    /// 0.4 s. Does nothing below level 1. On level 7 races, a normal (not extra) turn also hands a
    /// turn to the bots.
    /// </summary>
    public void Move_Indicator_Activate(bool isExtraTurn)
    {
        if (DS_Level >= 1)
        {
            Currunt_MI = 0;
            IsMIOn = true;
            DS_L6_GameController.ins.StopSound();
            MI_Btn_0.SetActive(true);
            MI_Btn_1.SetActive(true);
            MI_Btn_2.SetActive(true);
            MI_Btn_3.SetActive(true);
            MI_Btn_4.SetActive(true);
            MI_Btn_5.SetActive(true);
            MI_Btn_6.SetActive(false);
            if (InfoControl.DS_LVL == 7 && InfoControl.DS_Lap > 0 && !isExtraTurn)
            {
                DS_L6_GameController.ins.AI.AssignTurnToBots();
            }
        }
    }
    public void WrongTyerTxt(bool Show)
    {
        wrong_tyer_txt.SetActive(Show);
    }
    /// <summary>
    /// Applies tyre set 1, 2 or 3 to every wheel renderer and tints the side marks blue, grey or
    /// yellow. Any other value changes no material but is still stored in Tyer_Type.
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

                // Setting .material.color works on each renderer's own material instance, so each
                // mark is tinted on its own renderer rather than through a shared asset.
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
    /// <summary>
    /// Puts fuel back to the full 55 moves and refreshes the HUD text.
    /// </summary>
    public void Refill_Fuel()
    {
        Allowed_Move_Count = 55f;
        DS_L6_GameController.ins.FuelText(Allowed_Move_Count.ToString());
    }
    /// <summary>
    /// Puts the car back after a crash. It records the crash, snaps the car and detector onto
    /// CurruntPolygon facing Rotate_Angle, clears the path, drops to gear 1 and restores normal
    /// time. Clearing IsCrashed here is what lets CrashRules and the buttons work again.
    /// </summary>
    public void Reset_Position_AfterCrash()
    {
        // Recorded before the car moves, so the entry holds the crash position as its start and
        // the reset piece as its end.
        InfoControl.gameSequence.AddGameSequence("Player", transform.position, CurruntPolygon.position, transform.rotation, Quaternion.Euler(0f, Rotate_Angle, 0f), "Crash", Gear_Multiplyer);
        Path_Detector_GO.transform.position = CurruntPolygon.position;
        transform.position = CurruntPolygon.position;
        Path_Detector_GO.transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
        transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);
        IsSpeeder = false;
        IsBreaker = false;
        IsCrashed = false;
        CarMovement_SCR.CheckCarMovement = true;
        Path.Path_Nulled();
        Path.Points = new Transform[0];
        // Gear 1 is forced and UpdateGear syncs CG, so the next Check_Gear_Limit works from gear
        // 1.
        Gear_Multiplyer = 1;
        UpdateGear();
        // Undoes the 0.001 time scale set by CrashRules.
        Time.timeScale = 1;
        RotateTrackEffect(Rotate_Angle);
        isTyerMove = true;
    }
    /// <summary>
    /// Copies the current gear into CG, which Check_Gear_Limit and Deativate_Steering_Btn read, and
    /// tracks the lap's highest gear.
    /// </summary>
    public void UpdateGear()
    {
        CG = Gear_Multiplyer;
        if (MaxGearUsedInLap < Gear_Multiplyer)
            MaxGearUsedInLap = Gear_Multiplyer;
    }
    #endregion

    #region All update functions
    /// <summary>
    /// Per-frame work: the turn animation, tyre steering, the end-of-game drift, the move-indicator
    /// timer and keyboard input.
    /// </summary>
    void Update()
    {
        if (IsRotating)
        {
            // Eases the car toward Rotate_Angle at a rate of 6 per second while Rotate_Wait keeps
            // IsRotating on for 0.5 s.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0f, Rotate_Angle, 0f), Time.deltaTime * 6);
        }
        if (IsTyerTurning)
        {
            Rotate_Tires(IsLeftTyer);
        }
        if (IsGameEnd)
        {
            // Once the game has ended the outer body drifts forward 1 unit per scaled second, so
            // it barely moves at the reduced time scales.
            CarBodyOuter.transform.Translate(Vector3.forward * Time.deltaTime);
        }
        // The indicator cycle has nine 0.4 s steps, about 3.6 s in all. It switches off lamps 0 to
        // 5 in order, starts the warning sound at step 3, and at step 6 shows lamp 6 and counts a
        // zero-space move.
        if (IsMIOn)
        {
            MI_T += Time.deltaTime;
            // Currunt_MI never goes above 8 here, so only the timer decides when the next step
            // runs.
            if (MI_T > 0.4f && Currunt_MI < 10)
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
                        DS_L6_GameController.ins.PlaySound(MI_Warning_SFX,true);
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
                    // Leaving the indicator to run out counts as a move of 0 spaces, which lowers
                    // the average Speed.
                    case 6:
                        MI_Btn_6.SetActive(true);
                        DS_L6_GameController.ins.StopSound();
                        Calculate_Speed(0);
                        MI_T = 0;
                        Currunt_MI++;
                        break;
                    case 7:
                        MI_T = 0;
                        Currunt_MI++;
                        break;
                    // Step 8 relights the lamps and starts a new cycle. IsMIOn stays true, so the
                    // cycle keeps repeating until something else turns it off. On level 7 each
                    // repeat also gives the bots a turn.
                    case 8:
                        MI_T = 0;
                        Currunt_MI = 0;
                        IsMIOn = true;
                        DS_L6_GameController.ins.StopSound();
                        MI_Btn_0.SetActive(true);
                        MI_Btn_1.SetActive(true);
                        MI_Btn_2.SetActive(true);
                        MI_Btn_3.SetActive(true);
                        MI_Btn_4.SetActive(true);
                        MI_Btn_5.SetActive(true);
                        MI_Btn_6.SetActive(false);
                        if (InfoControl.DS_LVL == 7)
                        {
                            DS_L6_GameController.ins.AI.AssignTurnToBots();

                        }
                        break;
                }
            }
        }

        // No keyboard input is read during a pit stop. Every key ends in Steering_Btn_Call, which
        // drops presses while the car moves.
        if (!PitStopView)
        {
            #region Keyboard Inputs

            if (Input.GetKeyUp(KeyCode.W))
            {
                Steering_Btn_Call("F");
            }
            // The turn and lane-shift keys follow the same flags that show or hide their buttons,
            // so a hidden button cannot be reached from the keyboard.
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
            // The mirror look lasts while Z or X is held. Releasing either key resets CP_Inner to
            // straight ahead.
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
            // While the crash panel is up, the arrow keys choose the direction the car faces after
            // the crash.
            if (IsCrashPanelActive)
            {
                if (Input.GetKeyUp(KeyCode.LeftArrow))
                {
                    DS_L6_GameController.ins.Rotate_After_Crash("l");
                }
                if (Input.GetKeyUp(KeyCode.RightArrow))
                {
                    DS_L6_GameController.ins.Rotate_After_Crash("r");
                }
                if (Input.GetKeyUp(KeyCode.UpArrow))
                {
                    DS_L6_GameController.ins.Rotate_After_Crash("f");
                }
            }
            #endregion
        }
    }
    /// <summary>
    /// Spins the wheels and the rolling body, then positions CarCamera according to the view.
    /// </summary>
    private void LateUpdate()
    {
        if (isTyerMove)
        {
            // The wheels turn a fixed 10 degrees per frame, so their spin speed follows the frame
            // rate.
            Tyer_L.transform.GetChild(1).transform.Rotate(10, 0, 0);
            Tyer_R.transform.GetChild(1).transform.Rotate(-10, 0, 0);
        }

        // The step grows with Time.time, so the rolling body spins faster the longer the scene has
        // run.
        if (StartRolling)
            CarBodyOuter.transform.GetChild(0).transform.Rotate(Vector3.down * Time.time * 0.05f);

        // IsInnerView false shows the inner body and follows CP_Inner, or CP_Pit during a pit
        // stop. IsInnerView true follows CP_Outer and allows panning.
        if (!IsInnerView)
        {
            if (!PitStopView)
            {
                #region Switch To Inner Controlls
                if (Input.touchCount == 0)
                {
                    oldTouchPositions[0] = null;
                    oldTouchPositions[1] = null;
                }

                // SmoothDamp shares the velocity field with the other camera targets, so switching
                // targets carries the motion over. Rotation easing pauses while the car is
                // turning.
                CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Inner.transform.position, ref velocity, smoothTime);
                if (!IsRotating)
                    CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Inner.transform.rotation, Time.deltaTime * 10f);
                #endregion
            }
            else
            {
                CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Pit.transform.position, ref velocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Pit.transform.rotation, Time.deltaTime * 5f);
            }

        }
        else
        {
            #region Switch To Outer Controlls

            // Mouse button 1 is the right button. With no touch and no right button held, the
            // camera returns to CP_Outer and no panning runs.
            int mouse = 1;
            if (Input.touchCount == 0 && !Input.GetMouseButton(mouse))
            {
                oldTouchPositions[0] = null;
                oldTouchPositions[1] = null;
                CarCamera.transform.position = Vector3.SmoothDamp(CarCamera.transform.position, CP_Outer.transform.position, ref velocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Slerp(CarCamera.transform.rotation, CP_Outer.transform.rotation, Time.deltaTime * 10f);
                return;
            }

            // Only touch 0 is followed. The first frame stores its position, and later frames pan
            // by its change.
            if (Input.touchCount > 1)
            {

                if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                {
                    oldTouchPositions[0] = Input.GetTouch(0).position;
                    oldTouchPositions[1] = null;
                }
                else
                {
                    Vector2 newTouchPosition = Input.GetTouch(0).position;
                    // Pans opposite the drag in the camera's local plane. For example, 100 px with
                    // orthographic size 5 and a pixel height of 1000 gives 100 * 5 / 1000 * 10 = 5
                    // units.
                    CarCamera.transform.position += CarCamera.transform.TransformDirection(((oldTouchPositions[0] - newTouchPosition) * Camera.main.orthographicSize / Camera.main.pixelHeight * 10f).Value);
                    oldTouchPositions[0] = newTouchPosition;
                }
                // While panning, the pitch eases toward 60 degrees and the yaw is held at
                // RotationAngle_WP.
                float x = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60f, ref yVelocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Euler(x, RotationAngle_WP, 0);
            }


            // Right-mouse dragging uses the same slot as touch, so both inputs feed one drag
            // position.
            if (Input.GetMouseButton(mouse))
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
                float x = Mathf.SmoothDamp(CarCamera.transform.eulerAngles.x, 60f, ref yVelocity, smoothTime);
                CarCamera.transform.rotation = Quaternion.Euler(x, RotationAngle_WP, 0);
            }

            #endregion
        }
    }
    #endregion
    #region TopView Button
    /// <summary>
    /// Switches between the inner and outer car body and the TV display. It is ignored while
    /// crashed, and any selected strat part is reset first.
    /// </summary>
    public void TopViewButton()
    {
        if (IsCrashed)
            return;

        L6_StratParts.self.ResetStratParts();

        if (IsInnerView)
        {
            CarBodyOuter.SetActive(false);
            CarBodyInner.SetActive(true);
            DS_L6_GameController.ins.Show_Tv(false);
            IsInnerView = false;
        }
        else
        {
            CarBodyInner.SetActive(false);
            CarBodyOuter.SetActive(true);
            DS_L6_GameController.ins.Show_Tv(true);
            IsInnerView = true;
        }
        // When reached through the "TV" case of Steering_Btn_Call, that case records one more top
        // view after this method returns.
        TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
        InfoControl.gameStats.AddTopViews(ActualLap);
    }
    #endregion
    #region Tyer Rotation
    /// <summary>
    /// Snaps Tyer_angle to -30 or 30 at once, then eases the steering wheel and both front wheels
    /// toward it at a rate of 3 per second. Update calls it every frame until Reset_Tyer_Rotation
    /// clears IsTyerTurning.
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
        // The steering wheel keeps its 22 degree tilt and rolls opposite to the wheel angle.
        Steering_GO.transform.localRotation = Quaternion.Slerp(Steering_GO.transform.localRotation, Quaternion.Euler(22, 0, -Tyer_angle), Time.deltaTime * 3f);
        Tyer_L.transform.localRotation = Quaternion.Slerp(Tyer_L.transform.localRotation, Quaternion.Euler(0, Tyer_angle, 0), Time.deltaTime * 3f);
        Tyer_R.transform.localRotation = Quaternion.Slerp(Tyer_R.transform.localRotation, Quaternion.Euler(0, Tyer_angle, 0), Time.deltaTime * 3f);
    }
    /// <summary>
    /// Ends the steering animation and puts the wheels and steering wheel straight at once.
    /// Rotate_Wait calls it 0.5 s after a turn starts.
    /// </summary>
    void Reset_Tyer_Rotation()
    {
        IsTyerTurning = false;
        Tyer_angle = 0f;
        Steering_GO.transform.localEulerAngles = new Vector3(22, 0, 0);
        Tyer_L.transform.localEulerAngles = Vector3.zero;
        Tyer_R.transform.localEulerAngles = Vector3.zero;
    }
    #endregion
    #region Rotate Car
    /// <summary>
    /// Snaps a yaw to the nearest multiple of Round_Multiplyer (60 from Rotate_Car) by checking
    /// open ranges. Values exactly on a boundary such as -60, 0 or 60 match no range and are kept
    /// as they are.
    /// </summary>
    void RoundingRotation(float CarRotation, float Round_Multiplyer)
    {
        #region Negative box
        float box0high = 0f;
        float box0mid = -30f;
        float box0low = -60f;

        // Handles yaws just below zero. For example, -20 becomes 0 and -40 becomes 300.
        if (CarRotation > box0low && CarRotation < box0high)
        {
            if (CarRotation > box0mid)
            {
                Rotate_Angle = box0high;
            }
            else
            {
                Rotate_Angle = 300f;
            }
            Debug.Log("Rounding Rotation 0 : " + box0low.ToString() + " " + box0mid.ToString() + " " + box0high.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
        }
        #endregion

        #region Positive boxes
        // Ranges run (0,60), (60,120) up to (360,420). A yaw above a range's midpoint goes to its
        // upper bound and one below goes to its lower bound. For example, 117.3 becomes 120 and
        // 419.8 becomes 60.
        float boxlow = 0f;
        float boxmid = Round_Multiplyer / 2f;
        float boxhigh = Round_Multiplyer;

        for (int box = 1; box <= 7; box++)
        {
            if (CarRotation > boxlow && CarRotation < boxhigh)
            {
                if (CarRotation > boxmid)
                {
                    // The last box wraps around to the first step
                    Rotate_Angle = box == 7 ? Round_Multiplyer : boxhigh;
                }
                else
                {
                    Rotate_Angle = boxlow;
                }
                Debug.Log("Rounding Rotation " + box.ToString() + " : " + boxlow.ToString() + " " + boxmid.ToString() + " " + boxhigh.ToString() + " Rotate_Angle : " + Rotate_Angle.ToString());
            }
            // Each range's upper bound becomes the next lower bound, and the midpoint and upper
            // bound move up by one step.
            boxlow = boxhigh;
            boxmid += Round_Multiplyer;
            boxhigh += Round_Multiplyer;
        }
        #endregion
    }
    /// <summary>
    /// Turns the target yaws of the car and the path detector by 60 degrees, or 120 with
    /// DOUBLE_TURN. Only Rotate_Angle is snapped to a 60-degree step, which absorbs drift in the
    /// car's current yaw.
    /// </summary>
    void Rotate_Car(bool IsLeft)
    {
        float CurrentRotatePath = Path_Detector_GO.transform.rotation.eulerAngles.y;
        float CurruntRotationCar = transform.rotation.eulerAngles.y;

        if (IsLeft)
        {
            Rotate_Angle = CurruntRotationCar - 60;
            RotationAngle_WP = CurrentRotatePath - 60;
            if (L6_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
            {
                Rotate_Angle -= 60;
                RotationAngle_WP -= 60;
            }
        }
        else
        {
            Rotate_Angle = CurruntRotationCar + 60;
            RotationAngle_WP = CurrentRotatePath + 60;
            if (L6_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
            {
                Rotate_Angle += 60;
                RotationAngle_WP += 60;
            }
        }

        // Rounding runs before RotateTrackEffect, so the track scrolls along the snapped heading.
        RoundingRotation(Rotate_Angle, 60f);
        Debug.Log("Changing rotation angle : " + Rotate_Angle.ToString());

        RotateTrackEffect(Rotate_Angle);

        StartCoroutine(Rotate_Wait());
    }
    /// <summary>
    /// Keeps IsRotating on for 0.5 s of scaled time. During that time Update turns the car and
    /// Reset_Path_Detector does nothing.
    /// </summary>
    IEnumerator Rotate_Wait()
    {
        IsRotating = true;
        yield return new WaitForSeconds(0.5f);
        Reset_Tyer_Rotation();
        IsRotating = false;
    }
    #endregion
    #region Gear Control
    /// <summary>
    /// Fills PG and NG from CG: one gear down and one gear up, with 0 as the floor and 6 as the
    /// top. At CG 0 and CG 1 the floor is 0, and at CG 6 the top is 6. A CG outside 0..6 leaves
    /// both unchanged.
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
    /// Shows or hides groups of steering controls, both the 3D buttons' parents and the UI buttons.
    /// 0 is the turns, 1 the lane shifts, and 2 syncs the gear back to CG and shows the turns with
    /// the forward buttons. Other numbers only log.
    /// </summary>
    public void Deativate_Steering_Btn(int Button_No, bool show)
    {
        Debug.Log("Deativate_Steering_Btn: " + Button_No.ToString() + show.ToString());
        switch (Button_No)
        {
            case 0:
                Turn_Left_Btn_L2.transform.parent.gameObject.SetActive(show);
                Turn_Right_Btn_R2.transform.parent.gameObject.SetActive(show);

                DS_L6_GameController.ins.L2_Button.gameObject.SetActive(show);
                DS_L6_GameController.ins.R2_Button.gameObject.SetActive(show);
                IsTurnAllowed = show;
                break;
            case 1:
                Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive(show);
                Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive(show);

                DS_L6_GameController.ins.L1_Button.gameObject.SetActive(show);
                DS_L6_GameController.ins.R1_Button.gameObject.SetActive(show);

                IsLaneShiftAllowed = show;
                break;
            // Case 2 always shows the turn buttons but does not set IsTurnAllowed, so the A and D
            // keys keep their earlier state.
            case 2:
                if (CG != Gear_Multiplyer)
                {
                    Gear_Multiplyer = CG;
                    DS_L6_GameController.ins.Gear_txt(CG.ToString());
                }

                Turn_Left_Btn_L2.transform.parent.gameObject.SetActive(true);
                Turn_Right_Btn_R2.transform.parent.gameObject.SetActive(true);

                DS_L6_GameController.ins.L2_Button.gameObject.SetActive(true);
                DS_L6_GameController.ins.R2_Button.gameObject.SetActive(true);
                

                // After two or more crashes this case no longer shows the lane-shift buttons.
                if (CrashCount <= 1)
                {
                    Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive(show);
                    Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive(show);

                    DS_L6_GameController.ins.L1_Button.gameObject.SetActive(show);
                    DS_L6_GameController.ins.R1_Button.gameObject.SetActive(show);
                }

                DS_L6_GameController.ins.F1_Button.gameObject.SetActive(show);
                DS_L6_GameController.ins.F2_Button.gameObject.SetActive(show);
                Forward_Btn_F.transform.parent.gameObject.SetActive(show);
                break;
        }
    }
    /// <summary>
    /// Central handler for every control, from 3D buttons, UI or keys. It runs only while the car
    /// is still. It changes the gear or plans a move, spends fuel, records the action, and may pay
    /// credits for leading without crashing.
    /// </summary>
    public void Steering_Btn_Call(string ButtonName)
    {
        if (!CarMovement_SCR.IsMoving)
        {
            // All buttons go back to the normal material first, so at most the one pressed below
            // shows as pressed.
            Steering_Btn_Normal_Mat();

            if (IsCrashed)
                return;

            // The run-dry check comes before the switch, so at level 4 or above with no fuel any
            // press, even a mirror, ends the race. The IsGameEnd guard keeps it to one time.
            if (DS_Level >= 4 && Allowed_Move_Count <= 0)
            {
                if (IsGameEnd)
                    return;
                // Running dry puts the player after every opponent. The lap position is 6 on level
                // 7 and above, and 2 below.
                InfoControl.PlayerTimeTrialPosition = TrackBuildingController.OPPONENTS_COUNT + 1;
                EndGame_Message = "Out of Race \n You Run Dry";
                EndGame();

                InfoControl.gameStats.AddRunDry(ActualLap);

                if(InfoControl.DS_LVL >= 7)
                {
                    InfoControl.gameStats.lap_position = 6;
                }
                else
                {
                    InfoControl.gameStats.lap_position = 2;

                }
                InfoControl.webAPIServives.sync(InfoControl.DS_LVL+1);

                DS_L6_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                return;
            }
            Debug.Log("dslvl : " + DS_Level.ToString() + " AMC : " + Allowed_Move_Count.ToString());

            switch (ButtonName)
            {
                #region Mirrors
                // The mirror looks turn CP_Inner 30 degrees left or right with the usual 18 degree
                // pitch. ResetMirror puts the yaw back to 0.
                case "LeftMirror":
                    CP_Inner.transform.localRotation = Quaternion.Euler(18f, -30, 0);
                    IsMirrorLook = true;
                    InfoControl.gameStats.AddMirrorsTouched(ActualLap);
                    InfoControl.gameTesterDP.GT_Datapoint_Call((int)GT_DP.MIRROR_LEFT);
                    break;
                case "RightMirror":
                    CP_Inner.transform.localRotation = Quaternion.Euler(18f, 30f, 0);
                    IsMirrorLook = true;
                    InfoControl.gameStats.AddMirrorsTouched(ActualLap);
                    InfoControl.gameTesterDP.GT_Datapoint_Call((int)GT_DP.MIRROR_LEFT);
                    break;
                case "ResetMirror":
                    CP_Inner.transform.localRotation = Quaternion.Euler(18f, 0f, 0);
                    IsMirrorLook = false;
                    break;
                #endregion
                #region Car Controlls
                #region Button Speed
                // S raises the gear. It is refused under DOUBLE_TURN, before the first driving
                // move, and at gear 3 or above with tyres that don't match a non-zero weather. The
                // refused presses return before recording.
                case "S":
                    Speed_Btn_S.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    if (L6_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
                        return;
                    if (MoveCounter == 0)
                        return;
                    InfoControl.gameStats.AddSpeedUp(ActualLap);
                    if (Gear_Multiplyer >= 3 && DS_L6_GameController.ins.WeatherNo != 0 && Tyer_Type != DS_L6_GameController.ins.WeatherNo)
                    {
                        WrongTyerTxt(true);
                        return;
                    }
                    IsSpeeder = true;
                    IsBreaker = false;
                    Check_Gear_Limit();
                    // At the base gear CG, turning stays allowed unless in reverse, and lane
                    // shifting stays allowed for up to two crashes.
                    if (Gear_Multiplyer == CG)
                    {
                        Debug.Log("Same Gear in button S");
                        if (!IsRearGear)
                            Deativate_Steering_Btn(0, true);
                        if (CrashCount <= 2)
                            Deativate_Steering_Btn(1, true);
                    }
                    // Plain S adds one gear up to NG, and the result is capped at 5. After a crash
                    // only the step from 0 to 1 is allowed, but TURBO_SPEED's extra step still
                    // applies.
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
                        // TURBO_SPEED adds a second gear. Wrong tyres in a non-zero weather cap it
                        // at 3. For example, gear 2 goes to 3, then 4, then back to 3.
                        if (L6_StratParts.self.selectedStratPart == StratPiece.TURBO_SPEED)
                        {
                            Gear_Multiplyer++;
                            if (Gear_Multiplyer > 5)
                            {
                                Gear_Multiplyer = 5;
                            }
                            if (Gear_Multiplyer >= 3 && DS_L6_GameController.ins.WeatherNo != 0 && Tyer_Type != DS_L6_GameController.ins.WeatherNo)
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
                        DS_L6_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                        IsRearGear = false;
                        // Changing gear hides the turn buttons unless TURBO_GEAR is selected.
                        // After one or more crashes it also hides the lane shifts.
                        if (L6_StratParts.self.selectedStratPart != StratPiece.TURBO_GEAR)
                            Deativate_Steering_Btn(0, false);
                        if (CrashCount >= 1)
                        {
                            Deativate_Steering_Btn(1, false);
                        }
                        // If the new gear equals CG again, turns and lane shifts come back on the
                        // same terms as above.
                        if (Gear_Multiplyer == CG)
                        {
                            Debug.Log("Same Gear in button S");
                            if (!IsRearGear)
                                Deativate_Steering_Btn(0, true);
                            if (CrashCount <= 2)
                                Deativate_Steering_Btn(1, true);
                        }
                    }
                    else if (Gear_Multiplyer == NG && L6_StratParts.self.selectedStratPart == StratPiece.TURBO_SPEED)
                    {
                        // At the top of the window, TURBO_SPEED still allows one more gear, with
                        // the same caps of 5, and of 3 for wrong tyres.
                        Gear_Multiplyer++;
                        if (Gear_Multiplyer > 5)
                        {
                            Gear_Multiplyer = 5;
                        }
                        if (Gear_Multiplyer >= 3 && DS_L6_GameController.ins.WeatherNo != 0 && Tyer_Type != DS_L6_GameController.ins.WeatherNo)
                        {
                            WrongTyerTxt(true);
                            Gear_Multiplyer = 3;
                        }
                        Button_Mat.mainTexture = NormalGearButton_Texture;
                        Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                        DS_L6_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                        Deativate_Steering_Btn(0, false);
                    }
                    break;
                #endregion
                #region Button Brake Down
                // B lowers the gear. Like S, it is refused under DOUBLE_TURN and before the first
                // driving move. Reaching gear 0 switches to reverse, with the R texture and label.
                case "B":
                    Brake_Btn_B.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    if (L6_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
                        return;
                    if (MoveCounter == 0)
                        return;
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
                    // Plain B drops one gear toward PG. TURBO_BRAKE drops a second gear but not
                    // below 1. For example, gear 3 with TURBO_BRAKE goes to 1, and gear 1 with
                    // TURBO_BRAKE stays at 1.
                    if (Gear_Multiplyer > PG)
                    {
                        Gear_Multiplyer--;
                        if (L6_StratParts.self.selectedStratPart == StratPiece.TURBO_BRAKE)
                        {
                            Gear_Multiplyer--;
                            if (Gear_Multiplyer < 1)
                            {
                                Gear_Multiplyer = 1;
                            }
                        }
                        // Only a plain brake from gear 1 reaches 0 on this branch, and that puts
                        // the car in reverse.
                        if (Gear_Multiplyer == 0)
                        {
                            Button_Mat.mainTexture = RearGearButton_Texture;
                            Button_Mat_Pressed.mainTexture = RearGearButton_Texture;
                            DS_L6_GameController.ins.Gear_txt("R");
                            IsRearGear = true;

                        }
                        else
                        {
                            Button_Mat.mainTexture = NormalGearButton_Texture;
                            Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
                            DS_L6_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
                            IsRearGear = false;
                        }
                        if (L6_StratParts.self.selectedStratPart != StratPiece.TURBO_GEAR)
                            Deativate_Steering_Btn(0, false);
                        // B hides the lane shifts only after two or more crashes, one crash later
                        // than S does.
                        if (CrashCount >= 2)
                        {
                            Deativate_Steering_Btn(1, false);
                        }
                        if (Gear_Multiplyer == CG)
                        {
                            if (!IsRearGear)
                                Deativate_Steering_Btn(0, true);
                            if (CrashCount <= 2)
                                Deativate_Steering_Btn(1, true);
                        }
                    }
                    else if (Gear_Multiplyer == PG && L6_StratParts.self.selectedStratPart == StratPiece.TURBO_BRAKE)
                    {
                        // Braking from the lowest reachable gear with TURBO_BRAKE drops one more
                        // gear, not below 0. Reaching 0 means reverse, as for a plain brake.
                        Gear_Multiplyer--;
                        if (Gear_Multiplyer < 0)
                        {
                            Gear_Multiplyer = 0;
                        }
                        bool turboRear = Gear_Multiplyer == 0;
                        Button_Mat.mainTexture = turboRear ? RearGearButton_Texture : NormalGearButton_Texture;
                        Button_Mat_Pressed.mainTexture = turboRear ? RearGearButton_Texture : NormalGearButton_Texture;
                        DS_L6_GameController.ins.Gear_txt(turboRear ? "R" : Gear_Multiplyer.ToString());
                        IsRearGear = turboRear;
                        Deativate_Steering_Btn(0, false);
                    }
                    // Every brake that passes the guards blinks the brake light, whether or not
                    // the gear changed.
                    StartCoroutine(BrakeLightCall());

                    break;
                #endregion
                #region Button Forward
                // In races, driving moves wait until every bot has finished its turn. Time trials
                // skip this wait.
                case "F":
                    if (!DS_L6_GameController.ins.AI.allBotsDone && !IsTimeTrial)
                        return;
                    // Fuel is used from level 3 on, except on the "gEntry" piece. It is never
                    // taken below 0, and the wrong-tyre warning is cleared on each move.
                    if (DS_Level >= 3 && Allowed_Move_Count > 0f)
                    {
                        if (CurruntPolygon.name != "gEntry")
                            Allowed_Move_Count--;

                        DS_L6_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                        WrongTyerTxt(false);
                    }
                    // In reverse the forward button plans a "Rear_F" path and lowers the average
                    // speed by the gear. Only the forward-gear branch starts the move indicator.
                    if (IsRearGear)
                    {
                        Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Path.Assign_Path("Rear_F", Gear_Multiplyer);
                        Calculate_Speed(-Gear_Multiplyer);
                        InfoControl.gameStats.AddRearPosition(ActualLap);
                    }
                    else
                    {
                        Forward_Btn_F.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Path.Assign_Path("F", Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                        Move_Indicator_Activate(false);
                        InfoControl.gameStats.AddDrivingStraight(ActualLap);
                    }
                    L6_StratParts.UseStratPiece();

                    MoveCounter++;
                    CheckSpeederAfterCrash = false;
                    break;
                #endregion
                #region Button Left 1
                case "L1":
                    if (!DS_L6_GameController.ins.AI.allBotsDone && !IsTimeTrial)
                        return;
                    if (DS_Level >= 3 && Allowed_Move_Count > 0f)
                    {
                        if (CurruntPolygon.name != "gEntry")
                            Allowed_Move_Count--;
                        DS_L6_GameController.ins.FuelText(Allowed_Move_Count.ToString());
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
                    Move_Indicator_Activate(false);
                    InfoControl.gameStats.AddLaneShifts(ActualLap);
                    MoveCounter++;
                    CheckSpeederAfterCrash = false;

                    L6_StratParts.UseStratPiece();
                    break;
                #endregion
                #region Button Left 2
                // L2 turns the car 60 degrees (120 with DOUBLE_TURN) and plans the matching path.
                // In reverse the body rotates the other way, as Rotate_Car(false), while the
                // wheels still steer left and the path is "Rear_L".
                case "L2":
                    if (!DS_L6_GameController.ins.AI.allBotsDone && !IsTimeTrial)
                        return;
                    if (DS_Level >= 3 && Allowed_Move_Count > 0f)
                    {
                        if (CurruntPolygon.name != "gEntry")
                            Allowed_Move_Count--;
                        DS_L6_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                        WrongTyerTxt(false);
                    }
                    if (IsRearGear)
                    {
                        Turn_Left_Btn_L2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Rotate_Car(false);
                        IsLeftTyer = true; IsTyerTurning = true;
                        // With DOUBLE_TURN the detector turns once more before Assign_Path, so the
                        // route is planned from the doubled heading.
                        if (L6_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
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
                        IsLeftTyer = true; IsTyerTurning = true;


                        if (L6_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
                        {
                            Path.RotatePath(true);
                        }

                        Path.Assign_Path("L", Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                    }
                    Move_Indicator_Activate(false);
                    InfoControl.gameStats.AddTurns(ActualLap);
                    MoveCounter++;
                    CheckSpeederAfterCrash = false;
                    L6_StratParts.UseStratPiece();
                    break;
                #endregion
                #region Button Right 1
                case "R1":
                    if (!DS_L6_GameController.ins.AI.allBotsDone && !IsTimeTrial)
                        return;
                    if (DS_Level >= 3 && Allowed_Move_Count > 0f)
                    {
                        if (CurruntPolygon.name != "gEntry")
                            Allowed_Move_Count--;
                        DS_L6_GameController.ins.FuelText(Allowed_Move_Count.ToString());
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
                    Move_Indicator_Activate(false);
                    InfoControl.gameStats.AddLaneShifts(ActualLap);
                    MoveCounter++;
                    CheckSpeederAfterCrash = false;
                    L6_StratParts.UseStratPiece();
                    break;
                #endregion
                #region Button Right 2
                case "R2":
                    if (!DS_L6_GameController.ins.AI.allBotsDone && !IsTimeTrial)
                        return;
                    if (DS_Level >= 3 && Allowed_Move_Count > 0f)
                    {
                        if (CurruntPolygon.name != "gEntry")
                            Allowed_Move_Count--;

                        DS_L6_GameController.ins.FuelText(Allowed_Move_Count.ToString());
                        WrongTyerTxt(false);
                    }
                    if (IsRearGear)
                    {
                        Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Rotate_Car(true);
                        IsLeftTyer = false; IsTyerTurning = true;

                        if (L6_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
                        {
                            Path.RotatePath(false);
                        }

                        Path.Assign_Path("Rear_R", Gear_Multiplyer);
                        Calculate_Speed(-Gear_Multiplyer);
                    }
                    else
                    {
                        Turn_Right_Btn_R2.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                        Rotate_Car(false);
                        IsLeftTyer = false; IsTyerTurning = true;


                        if (L6_StratParts.self.selectedStratPart == StratPiece.DOUBLE_TURN)
                        {
                            Path.RotatePath(false);
                        }

                        Path.Assign_Path("R", Gear_Multiplyer);
                        Calculate_Speed(Gear_Multiplyer);
                    }
                    Move_Indicator_Activate(false);
                    InfoControl.gameStats.AddTurns(ActualLap);
                    MoveCounter++;
                    CheckSpeederAfterCrash = false;
                    L6_StratParts.UseStratPiece();
                    break;
                #endregion
                #region Button Strat Part

                case "SP":
                    SP_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    L6_StratParts.ShowStratpartButtons();
                    break;
                #endregion
                #region Button TopView
                case "TV":
                    TV_Btn.GetComponent<MeshRenderer>().material = Button_Mat_Pressed;
                    TopViewButton();
                    InfoControl.gameStats.AddTopViews(ActualLap);
                    break;
                    #endregion
                    #endregion
            }

            // Takes the last point before the first null in Path.Points as the move's end. If
            // there are no points it uses the car's position.
            var Last_Point = transform.position;
            foreach (Transform _pt in Path.Points)
            {
                if (_pt == null)
                    break;
                Last_Point = _pt.position;
            }
            InfoControl.gameSequence.AddGameSequence("Player", CurruntPolygon.position, Last_Point, transform.rotation, Quaternion.Euler(0, Rotate_Angle, 0), ButtonName, Gear_Multiplyer);
            // Each press that reaches here is recorded, including mirrors, SP and TV. Presses that
            // returned early inside a case are not recorded.
            GetComponent<ActionsRecorder>().SetAction(ButtonName, Gear_Multiplyer, CG);

            CarMovement_SCR.CheckCarMovement = false;

            // The credit check runs only before the first crash. The player counts as leading when
            // no bot node has a higher number than MyCarNodePosition.
            if (CrashCount == 0)
            {
                bool _hasWinChanse = true;
                foreach (Node _sn in DS_L6_GameController.ins.AI.carNodes)
                {
                    if (MyCarNodePosition < _sn.Number)
                    {
                        _hasWinChanse = false;
                        break;
                    }
                }
                if (_hasWinChanse && DS_Level < 6)
                {
                    // The counter climbs from 0 to 6 over six qualifying presses, and the seventh
                    // pays 600 credits and resets it. This applies below level 6 only.
                    if (SuccessMoveCount >= 6)
                    {
                        InfoControl.ChaseCredits += 600;
                        DS_L6_GameController.ins.ChaseCredits_Txt.text = "Chase Credits : " + InfoControl.ChaseCredits.ToString("");
                        SuccessMoveCount = 0;
                        InfoControl.gameStats.AddSuccessMoveCredit(600);
                        InfoControl.Save();
                    }
                    else
                        SuccessMoveCount++;
                }
            }

            DS_L6_GameController.ins.LookatBilboards();
        }
    }
    /// <summary>
    /// Puts the normal material on all nine 3D buttons.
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
    #endregion
    #region Move Car
    /// <summary>
    /// Starts the move that Steering_Btn_Call planned. With IsValidMove it also turns on the smoke
    /// and wheel spin and scrolls the track at 0.3.
    /// </summary>
    public void Move_Car()
    {
        if (IsValidMove)
        {
            CarMovement_SCR.Move();
            TyerSmoke.SetActive(true);
            isTyerMove = true;
            if (InfoControl.DS_LVL == 6 || InfoControl.DS_LVL == 7)
                tData.UpadeTrackSpeed(0.3f);
            else
                lanePiece_material.SetFloat("_ScrollSpeed", 0.3f);
        }
        else
            CarMovement_SCR.Move();

    }
    #endregion
    #region Reset Path Detector
    /// <summary>
    /// Runs when a move ends, and from CrashRules. It settles crash and lap state, then moves the
    /// path detector onto CurruntPolygon. It does nothing while the car's turn animation runs.
    /// </summary>
    public void Reset_Path_Detector()
    {
        if (!IsRotating)
        {
            #region Reset Path

            isCrashed = false;
            Path.index = 0;
            Path.direction = 0;

            // IsMoving is only true when a move has just finished, so the crash test and lap
            // update run once per move.
            if (CarMovement_SCR.IsMoving)
            {
                L6_StratParts.self.ResetStratParts();

                // This local shadows the IsCrashed field. It starts true, and the car counts as
                // safe only if a track piece collider lies within 0.2 of it.
                bool IsCrashed = true;

                // A bot standing still at the landing spot means a crash even on a track piece,
                // and the scan stops there.
                foreach (Collider _nc in Physics.OverlapSphere(transform.position, .2f))
                {
                    if (_nc.gameObject.tag == "wp" || _nc.gameObject.tag == "goline" || _nc.gameObject.tag == "pit_f" || _nc.gameObject.tag == "pit_r")
                    {
                        IsCrashed = false;
                    }
                    if (_nc.gameObject.tag == "robo")
                    {
                        if (!_nc.gameObject.GetComponent<BotController>().IsMoving)
                        {
                            IsCrashed = true;
                            break;
                        }
                    }
                }
                // CrashRules is told the call came from here so that it does not call this method
                // back.
                if (IsCrashed)
                {
                    Debug.Log("Should Crash Error log");
                    CrashRules(true);
                }

                #region Update Lap Number

                Node newNode = DS_L6_GameController.ins.AI.findNodeWithPosition(transform.position,0.2f);
                GetComponent<ActionsRecorder>().RecordAction(IsCrashed ? "crash" : "success");
                GetComponent<ActionsRecorder>().AvailableValidMoves(newNode,Gear_Multiplyer, CrashCount);
                // A lap needs net forward progress of at least one per track piece, plus one on
                // level 5, and more than 15 moves in the lap.
                var _track_cild_count = GameObject.Find("Track").transform.childCount;
                if (InfoControl.DS_LVL == 5)
                    _track_cild_count += 1;

                
                if (tokenDisplacement >= _track_cild_count && InfoControl.gameStats.GetMovesPerLap(ActualLap) > 15)
                {
                    try
                    {
                        // The leftover progress restarts from the current piece's ParentNumber -
                        // 1. If the piece has no WP_Node, the exception sets it to 1 instead.
                        tokenDisplacement = CurruntPolygon.GetComponent<WP_Node>().ParentNumber - 1;
                    }
                    catch (Exception)
                    {
                        tokenDisplacement = 1;
                    }
                    int levelToBeSync = InfoControl.DS_LVL + 1;
                    // The time trial ends when lap 1 is completed in a trial session, before the
                    // counter moves on.
                    if (MyCurrentLap == 1 && InfoControl.DS_Lap == 0) // time trial check
                    {
                        TimeTrialCompleteAction();
                    }

                    MyCurrentLap++;
                    // The HUD shows MyCurrentLap out of maxLaps - 1.
                    DS_L6_GameController.ins.LapNo_Txt.text = MyCurrentLap.ToString() + "/" + (InfoControl.maxLaps - 1).ToString();
                    IsLapUpgradAllowed = false;

                    if (MyCurrentLap == InfoControl.maxLaps)
                    {
                        RaceCompleteAction();
                    }
                    // Stats for the finished lap are filed once, as ActualLap catches up. On the
                    // final lap of level 6 and above in a race, the move history is uploaded too.
                    if (ActualLap < MyCurrentLap)
                    {
                        InfoControl.gameStats.AddHighestAverageSpeedInRace(ActualLap, MaxSpeedInLap);
                        InfoControl.gameStats.AddHighestGearInRace(ActualLap, MaxGearUsedInLap);
                        ActualLap = MyCurrentLap;
                        InfoControl.gameSequence.AddGameSequence("Player", Vector3.zero, Vector3.zero, Quaternion.identity, Quaternion.identity, "lap_complete", ActualLap);
                        InfoControl.webAPIServives.sync(levelToBeSync);
                        if (DS_Level >= 6 && MyCurrentLap == InfoControl.maxLaps && !IsTimeTrial)
                        {
                            InfoControl.webAPIServives.SyncMoveHistory(OnProgressComplete, OnProgressFail);
                        }
                        MaxSpeedInLap = 0;
                        MaxGearUsedInLap = 0;
                    }
                    BlockPit_GO.SetActive(true);
                }
                #endregion
            }

            // The move is over either way, so the follower is cleared even if a crash was handled
            // above.
            CarMovement_SCR.IsMoving = false;
            CarMovement_SCR._currentPoint = null;
            #endregion
            #region Position Path
            // If CurruntPolygon is still unset, the exception is logged and the detector stays
            // where it is, though it is still turned.
            try
            {
                Path.transform.position = CurruntPolygon.position;

            }
            catch (Exception ex)
            {
                Debug.Log(ex);
            }

            Path.transform.rotation = Quaternion.Euler(0, RotationAngle_WP, 0);
            #endregion
            TyerSmoke.SetActive(false);

        }
    }

    /// <summary>
    /// Ends the time trial and moves the session on to racing. The player is pole when their time
    /// is at or under the track record, otherwise the start position comes from the bot times. The
    /// game is then nearly paused.
    /// </summary>
    void TimeTrialCompleteAction()
    {
        IsTimeTrial = false;
        // Setting DS_Lap to 1 makes later laps count as a race.
        InfoControl.DS_Lap = 1;
        // The trial time is the full track length divided by the player's average Speed (see
        // CalculateMyTime).
        float MyTime = CalculateMyTime();
        if (MyTime <= InitialSettingsForLevel.self.trackRecord)
        {
            InfoControl.PlayerTimeTrialPosition = 1;
            DS_L6_GameController.ins.EndGame_UI("Time Trial Result: \n Pole Position" + " " + 1);
        }
        else
        {
            InfoControl.PlayerTimeTrialPosition = GetMyTimetrialPosition(MyTime);
            DS_L6_GameController.ins.EndGame_UI("Time Trial Result: \n Start Position " + InfoControl.PlayerTimeTrialPosition.ToString());
        }
        InfoControl.gameStats.AddPolePositionGained(ActualLap, InfoControl.PlayerTimeTrialPosition);
        Time.timeScale = 0.001f;
    }
    /// <summary>
    /// Sets the finishing position to the number of cars already finished plus one, or 1 on levels
    /// 5 and 6. It then shows results, advances the stored level and nearly pauses the game.
    /// </summary>
    void RaceCompleteAction()
    {
        int _PlayerPostion = DS_L6_GameController.ins.reachOrder.Count + 1;
        if (DS_Level == 5)
        {
            _PlayerPostion = 1;
        }
        else if (DS_Level == 6)
        {
            _PlayerPostion = 1;
        }
        InfoControl.gameStats.lap_position = _PlayerPostion;
        // From level 7, each bot out of fuel moves the player up one place, but not above 1.
        // lap_position was stored before this adjustment. For example, 2 finished cars give 3, and
        // one dry bot makes it 2.
        if (DS_Level >= 7)
        {

            if (_PlayerPostion > 1)
            {
                foreach (GameObject _botObj in AIController.self.bots)
                {
                    if (_PlayerPostion <= 1)
                        break;
                    BotController _bot = _botObj.GetComponent<BotController>();
                    if (_bot.botScript.Fuel <= 0)
                    {
                        _PlayerPostion--;
                    }
                }
            }
            InfoControl.gameStats.levelComplete_reward = InitialSettingsForLevel.GrandPrixPrizeForLevel(InfoControl.DS_SUB_LVL, _PlayerPostion);
            Debug.Log("MY reward: " + InfoControl.gameStats.levelComplete_reward.ToString());

            //update rewards ui
            DS_L6_GameController.ins.L8_Update_Rewards(_PlayerPostion);
        }
        else
        {
            DS_L6_GameController.ins.ShowWinner(true);
            if (DS_Level == 6)
            {
                DS_L6_GameController.ins.UpdateChaseCredits_UI();
            }
        }
        Debug.Log("My Position: " + _PlayerPostion.ToString());
        // The player is added to reachOrder after its position is taken from that list.
        DS_L6_GameController.ins.reachOrder.Add(gameObject);
        InfoControl.DS_LVL++;
        InfoControl.DS_SUB_LVL++;
        DS_L6_GameController.ins.Check_Winner(InfoControl.DS_LVL);
        // The near-pause at 0.01 leaves the result UI to run while the race barely moves.
        Time.timeScale = 0.01f;
    }

    #endregion
    #region End Game
    /// <summary>
    /// Ends the race from a run-dry or an early-level crash. It shows the outer body with the
    /// camera snapped to CP_Outer, then shows EndGame_Message after 0.5 s.
    /// </summary>
    public void EndGame()
    {
        isTyerMove = false;
        CrashCount = 0;
        IsGameEnd = true;
        CarBodyInner.SetActive(false);
        CarBodyOuter.SetActive(true);
        CarCamera.transform.position = CP_Outer.transform.position;
        DS_L6_GameController.ins.Show_Tv(true);
        // IsInnerView true keeps LateUpdate following CP_Outer.
        IsInnerView = true;
        StartCoroutine(wait_endgame());
    }
    IEnumerator wait_endgame()
    {
        yield return new WaitForSeconds(0.5f);
        Time.timeScale = 0.01f;
        DS_L6_GameController.ins.EndGame_UI(EndGame_Message);
    }
    #endregion
    #region Track Progress
    /// <summary>
    /// Handles a crash, once until Reset_Position_AfterCrash clears IsCrashed. Below level 2 it
    /// ends the game. Otherwise each crash takes away part of the lane-shift ability, shows the
    /// crash panel and nearly pauses the game.
    /// </summary>
    public void CrashRules(bool fromRestFunc = false)
    {
        // A crash on the first move sets the count back to 0, so S and B stay blocked until a move
        // succeeds.
        if (MoveCounter == 1)
            MoveCounter = 0;

        if (IsCrashed)
            return;

        IsCrashed = true;
        // Boundary and robot crashes come from triggers and finish the stopped move through
        // Reset_Path_Detector. The call from Reset_Path_Detector skips this.
        if (!fromRestFunc)
            Reset_Path_Detector();
        Crash_SFX.Play();
        isTyerMove = false;
        if (DS_Level < 2)
        {
            EndGame();
            return;
        }
        else if (CrashCount == 0)
        {
            DS_L6_GameController.ins.Crash_Massage_Txt.text = "You've lost the ability to Speed Up when using Lane Shift";
            DS_L6_GameController.ins.Activate_Crash_Panel(true);
            CrashCount++;
        }
        else if (CrashCount == 1)
        {
            DS_L6_GameController.ins.Crash_Massage_Txt.text = "You've lost the ability to Brake Down when using Lane Shift";
            DS_L6_GameController.ins.Activate_Crash_Panel(true);
            CrashCount++;
        }
        else if (CrashCount == 2)
        {

            // The third crash removes the lane shifts at once. CrashCount stops at 3, and later
            // crashes only show the panel again.
            Deativate_Steering_Btn(1, false);
            DS_L6_GameController.ins.Crash_Massage_Txt.text = "You've completely lost the ability to Lane Shift. Please repair motor in Pit";
            DS_L6_GameController.ins.Activate_Crash_Panel(true);
            CrashCount++;
        }
        else
        {
            DS_L6_GameController.ins.Crash_Massage_Txt.text = "Lane Shift is No more Available";
            DS_L6_GameController.ins.Activate_Crash_Panel(true);
        }
        DS_L6_GameController.ins.GearBox_UI(CrashCount);
        Debug.Log("CrashCount == " + CrashCount.ToString());
        CarMovement_SCR._currentPoint = null;

        // The near-pause lasts until Reset_Position_AfterCrash sets the time scale back to 1.
        Time.timeScale = 0.001f;
        CheckSpeederAfterCrash = true;
        
        StartCoroutine(WaitForSFX());
    }

    IEnumerator WaitForSFX()
    {
        yield return new WaitForSeconds(Crash_SFX.clip.length);
    }
    #endregion
    #region Trigger Mechanism
    /// <summary>
    /// Routes every trigger the car enters. It handles boundary and robot crashes, piece-by-piece
    /// progress, the pit and garage, and sector timing. The race position is refreshed on each
    /// trigger.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        #region Crash Trigger
        CalculateMyPosition();
        if (other.gameObject.tag == "boundry")
        {
            // Boundaries removed by a strat part are passed through, but the curb or pit-lane
            // crash stat below is still counted.
            if (!L6_StratParts.self.removedBoundaries.Contains(other.gameObject))
            {
                isCrashed = true;

                // Disables the colliders of the current and remaining path points so they stop
                // triggering, then ends the move.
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
            {
                InfoControl.gameStats.AddPitLaneCrashes(ActualLap);
            }
            else
            {
                InfoControl.gameStats.AddCrashedIntoCurb(ActualLap);
            }
        }
        #endregion
        #region Robot crash
        // A bot hit only counts when the car is moving into the node where a stationary bot
        // stands. The destination is the last path point whose detector sits on a track piece.
        if (other.gameObject.tag == "robo")
        {
            Transform destTransform = null;
            foreach (Transform p in Path.Points)
            {
                if (p == null)
                    break;
                try
                {
                    Transform trackPiece = p.GetComponent<DS_L6_WP_Detector>().trackPieceObj;
                    if (trackPiece.tag == "wp" || trackPiece.tag == "goline" || trackPiece.tag == "pit_f" || trackPiece.tag == "pit_r")
                    {
                        destTransform = trackPiece;
                    }
                }
                catch (Exception)
                {

                }
            }
            Node destNode = null;
            if(destTransform != null)
            {
                destNode = DS_L6_GameController.ins.AI.findNodeWithPosition(destTransform.position, 0.2f);

            }
            else
            {
                Debug.Log("No destination transform found!");

            }
            try
            {
                if (destNode != null)
                {
                    BotController bc = other.GetComponent<BotController>();

                    if (CarMovement_SCR.IsMoving && !bc.IsMoving && destNode.Equals(bc.currentNode))
                    {
                        // Rolls CurruntPolygon back to the previous piece, so
                        // Reset_Position_AfterCrash puts the car there instead of on the bot's
                        // node.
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
            catch(Exception ex)
            {
                Debug.LogError(ex.StackTrace);
            }
        }
        #endregion
        #region Checkpointing and sector detection
        // Track pieces keep the current/previous pair and the net progress count. PreviousPolygon
        // only moves when the piece actually changed.
        if (other.gameObject.tag == "wp" || other.gameObject.tag == "goline" || other.gameObject.tag == "pit_f" || other.gameObject.tag == "pit_r")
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
            
            try
            {
             
                CurruntPolygon = other.gameObject.transform;
                Path.Last_Destination_WP = CurruntPolygon;
                var currPoly = CurruntPolygon.GetComponent<WP_Node>();
                var prevPoly = PreviousPolygon.GetComponent<WP_Node>();
                GameObject trackObject = GameObject.Find("Track");
                // Progress is the change in ParentNumber. Jumps larger than 10 count as crossing
                // the start: for example, 24 to 0 gives -24, counted as +1, and 0 to 24 counts as
                // -1.
                int tokenDiff = currPoly.ParentNumber - prevPoly.ParentNumber;
                if (tokenDiff < -10)
                {
                    tokenDiff = 1;
                }
                else if (tokenDiff > 10)
                {
                    tokenDiff = -1;
                }
                tokenDisplacement += tokenDiff;

                // On the last piece, progress over 10 is clamped. For example, 25 pieces and a
                // displacement of 30 give 23.
                if (currPoly.ParentNumber == trackObject.transform.childCount - 1 && tokenDisplacement > 10)
                {
                    tokenDisplacement = trackObject.transform.childCount - 2;
                }

            }
            catch (Exception ex)
            {
                Debug.Log("Error: " + ex);
            }



            // The "gEntry" piece caps the gear at 1. OnTriggerStay keeps the cap while the car
            // stays there.
            if(CurruntPolygon.name== "gEntry" && Gear_Multiplyer > 1)
            {
                Gear_Multiplyer = 1;
                DS_L6_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());

            }
           
        }

        // Passing a "pit_r" piece opens the pit. A counted lap or the lap line closes it again.
        if (other.gameObject.tag == "pit_r")
        {
            BlockPit_GO.SetActive(false);
        }
        if (InfoControl.DS_LVL == 7)
        {
            if(other.gameObject.name == "garage")
            {
                try
                {
                    var text3d = other.gameObject.transform.GetChild(0).GetChild(0).GetChild(0).gameObject;
                    if (text3d != null)
                    {
                        text3d.GetComponent<TextMesh>().text = InfoControl.UserName;
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        // Entering the garage starts a pit stop. It shows the outer body and pit UI, resets to
        // forward gear 1, and turns the car to face back out after 0.5 s.
        if (other.gameObject.tag == "garage")
        {
            IsInnerView = false;
            PitStopView = true;
            CarBodyInner.SetActive(false);
            CarBodyOuter.SetActive(true);
            DS_L6_GameController.ins.Show_Tv(false);
            DS_L6_GameController.ins.PitStopUI.SetActive(true);
            DS_L6_GameController.ins.GarageTyer.SetActive(true);
            Gear_Multiplyer = 1;
            Button_Mat.mainTexture = NormalGearButton_Texture;
            Button_Mat_Pressed.mainTexture = NormalGearButton_Texture;
            DS_L6_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());
            IsRearGear = false;
            InfoControl.gameStats.AddPitstops(ActualLap);
            StartCoroutine(rotateinpit());
        }
        #endregion

        // Sector time is the sector's pieces times 250, divided by Speed. For example, sector 1 (6
        // pieces) at Speed 150 gives 1500 / 150 = 10. If Speed is 0, the float division gives
        // infinity.
        if (other.name == "sectorTrigger")
        {

            if (DS_Level >= 6)
            {

                int sectorNumber = InitialSettingsForLevel.self.GetSectorNumber(other.gameObject);
                // From level 6, sector 3 spans every track piece, and the records live on
                // InitialSettingsForLevel.
                int totalPolygons = GameObject.Find("Track").transform.childCount;
                if (sectorNumber == 1)
                    totalPolygons = 6;
                else if (sectorNumber == 2)
                    totalPolygons = 5;
                int totalDistance = totalPolygons * 250;

                float myTime = Speed;

                float sectorTime = totalDistance / myTime;

                Debug.Log("My Sector Time: " + sectorTime.ToString());
                // On these levels a sector 3 record is only taken after the first lap.
                if (sectorNumber == 1 && sectorTime < InitialSettingsForLevel.self.sector1Record)
                    InitialSettingsForLevel.self.sector1Record = sectorTime;
                else if (sectorNumber == 2 && sectorTime < InitialSettingsForLevel.self.sector2Record)
                    InitialSettingsForLevel.self.sector2Record = sectorTime;
                else if (sectorNumber == 3 && sectorTime < InitialSettingsForLevel.self.sector3Record && MyCurrentLap > 0)
                    InitialSettingsForLevel.self.sector3Record = sectorTime;

                foreach (GameObject _text in InitialSettingsForLevel.self.PlayerTimeText)
                {
                    if (InitialSettingsForLevel.self.GetSectorNumber(_text) == sectorNumber)
                        _text.GetComponent<TextMesh>().text = sectorTime.ToString("00.00");
                }
                InitialSettingsForLevel.self.UpdateSectorRecords();
                if (sectorNumber == 1)
                {
                    InfoControl.gameStats.AddSector1Record(ActualLap, sectorTime);
                }
                else if (sectorNumber == 2)
                {
                    InfoControl.gameStats.AddSector2Record(ActualLap, sectorTime);

                }
                else if (sectorNumber == 3)
                {
                    try
                    {
                        // Sector 3's own time is the sector time minus the stored sector 1 and 2
                        // times for this lap. A missing or unparsable entry throws and the split
                        // is skipped.
                        float sector1_time = float.Parse(InfoControl.gameStats.lapInfo[ActualLap]["sector_1_records_set"]);
                        float sector2_time = float.Parse(InfoControl.gameStats.lapInfo[ActualLap]["sector_2_records_set"]);
                        float sector3_time = sectorTime - sector1_time - sector2_time;
                        InfoControl.gameStats.AddSector3Record(ActualLap, sector3_time);
                    }
                    catch (Exception)
                    {

                    }

                    Debug.Log("<color=yellow>Level: " + DS_Level.ToString() + ", Crash Count: " + CrashCount.ToString() + ", Stract Parts Count: " + L6_StratParts.self.myStratParts.Count.ToString() + "</color>");
                    // A lane record needs no crashes and no strat parts held on level 5, plus at
                    // least 5 fuel on level 6. Other levels always record it.
                    if (DS_Level == 5)
                    {
                        if (CrashCount == 0 && L6_StratParts.self.myStratParts.Count == 0)
                        {
                           InfoControl.gameStats.AddLaneRecord(ActualLap, sectorTime);
                        }
                    }
                    else if (DS_Level == 6)
                    {
                        if (CrashCount == 0 && L6_StratParts.self.myStratParts.Count == 0 && Allowed_Move_Count >= 5)
                        {
                            InfoControl.gameStats.AddLaneRecord(ActualLap, sectorTime);
                        }
                    }
                    else
                    {
                        InfoControl.gameStats.AddLaneRecord(ActualLap, sectorTime);
                    }
                }
            }
            else
            {
                // Below level 6 the same timing applies, with sector 3 fixed at 25 pieces and the
                // records kept on DS_L6_GameController.
                int sectorNumber = DS_L6_GameController.ins.GetSectorNumber(other.gameObject);
                int totalPolygons = 25;
                if (sectorNumber == 1)
                    totalPolygons = 6;
                else if (sectorNumber == 2)
                    totalPolygons = 5;
                int totalDistance = totalPolygons * 250;

                float myTime = Speed;

                float sectorTime = totalDistance / myTime;

                Debug.Log("My Sector Time: " + sectorTime.ToString());
                if (sectorNumber == 1 && sectorTime < DS_L6_GameController.ins.sector1Record)
                    DS_L6_GameController.ins.sector1Record = sectorTime;
                else if (sectorNumber == 2 && sectorTime < DS_L6_GameController.ins.sector2Record)
                    DS_L6_GameController.ins.sector2Record = sectorTime;
                else if (sectorNumber == 3 && sectorTime < DS_L6_GameController.ins.sector3Record)
                    DS_L6_GameController.ins.sector3Record = sectorTime;

                foreach (GameObject _text in DS_L6_GameController.ins.PlayerTimeText)
                {
                    if (DS_L6_GameController.ins.GetSectorNumber(_text) == sectorNumber)
                        _text.GetComponent<TextMesh>().text = sectorTime.ToString("00.00");
                }
                DS_L6_GameController.ins.UpdateSectorRecords();
                if (sectorNumber == 1)
                {
                    InfoControl.gameStats.AddSector1Record(ActualLap, sectorTime);
                }
                else if (sectorNumber == 2)
                {
                    InfoControl.gameStats.AddSector2Record(ActualLap, sectorTime);

                }
                else if (sectorNumber == 3)
                {
                    try
                    {
                        float sector1_time = float.Parse(InfoControl.gameStats.lapInfo[ActualLap]["sector_1_records_set"]);
                        float sector2_time = float.Parse(InfoControl.gameStats.lapInfo[ActualLap]["sector_2_records_set"]);
                        float sector3_time = sectorTime - sector1_time - sector2_time;
                        InfoControl.gameStats.AddSector3Record(ActualLap, sector3_time);
                    }
                    catch (Exception)
                    {

                    }

                    Debug.Log("<color=yellow>Level: " + DS_Level.ToString() + ", Crash Count: " + CrashCount.ToString() + ", Stract Parts Count: " + L6_StratParts.self.myStratParts.Count.ToString() + "</color>");
                    if (DS_Level == 5)
                    {
                        if (CrashCount == 0 && L6_StratParts.self.myStratParts.Count == 0)
                        {
                            InfoControl.gameStats.AddLaneRecord(ActualLap, sectorTime);
                        }
                    }
                    else if (DS_Level == 6)
                    {
                        if (CrashCount == 0 && L6_StratParts.self.myStratParts.Count == 0 && Allowed_Move_Count >= 5)
                        {
                            InfoControl.gameStats.AddLaneRecord(ActualLap, sectorTime);
                        }
                    }
                    else
                    {
                        InfoControl.gameStats.AddLaneRecord(ActualLap, sectorTime);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Starts at bots + 1 and moves up one place for each bot with a longer totalTime. For example,
    /// beating 3 of 5 bots gives 3.
    /// </summary>
    private int GetMyTimetrialPosition(float myTime)
    {
        Debug.Log("Player time: " + myTime.ToString());
        int _competativeBootsLength = AIController.self.bots.Length + 1;
        foreach (GameObject _bot in AIController.self.bots)
        {
            Debug.Log(myTime.ToString() + " : " + _bot.GetComponent<BotController>().totalTime.ToString());
            if (myTime < _bot.GetComponent<BotController>().totalTime)
            {
                _competativeBootsLength--;
            }
        }
        return _competativeBootsLength;
    }
    /// <summary>
    /// Divides the whole track length (pieces times 250) by the player's average Speed at the
    /// moment the trial ends.
    /// </summary>
    private float CalculateMyTime()
    {
        float totalTime = 0;
        var trackObject = GameObject.Find("Track");
        int totalDistance = trackObject.transform.childCount * 250;

        float myTime = (float)Speed;

        totalTime = totalDistance / myTime;

        Debug.Log("My Time: " + totalTime.ToString());
        return totalTime;
    }
    /// <summary>
    /// Waits 0.5 s after entering the garage, then turns the car, the detector and both target yaws
    /// to face opposite the garage piece.
    /// </summary>
    IEnumerator rotateinpit()
    {
        yield return new WaitForSeconds(0.5f);
        Rotate_Angle = CurruntPolygon.transform.eulerAngles.y + 180f;
        RotationAngle_WP = CurruntPolygon.transform.eulerAngles.y + 180f;
        Path_Detector_GO.transform.eulerAngles = new Vector3(0f, Rotate_Angle, 0.0f);
        transform.rotation = Quaternion.Euler(0, Rotate_Angle, 0);

    }
    
    /// <summary>
    /// The success and failure callbacks of the move-history upload both hide the last child of the
    /// podium popup.
    /// </summary>
    public void OnProgressComplete(string callback)
    {
        
        var _i = DS_L6_GameController.ins.VictoryPodio_Popup.transform.childCount - 1;
        DS_L6_GameController.ins.VictoryPodio_Popup.transform.GetChild(_i).gameObject.SetActive(false);

    }

    public void OnProgressFail(string callback)
    {
        var _i = DS_L6_GameController.ins.VictoryPodio_Popup.transform.childCount - 1;
        DS_L6_GameController.ins.VictoryPodio_Popup.transform.GetChild(_i).gameObject.SetActive(false);
    }
    #endregion
    /// <summary>
    /// Net pieces advanced this lap, built up in OnTriggerEnter and compared with the track size in
    /// Reset_Path_Detector. The lap line sets it back to 0.
    /// </summary>
    public int tokenDisplacement = 0;

    /// <summary>
    /// Handles triggers the car leaves: the end of a pit stop, arming and counting laps at the lap
    /// line, and locking the pit.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "garage")
        {
            IsInnerView = false;
            PitStopView = false;
            CarBodyInner.SetActive(true);
            CarBodyOuter.SetActive(false);
            DS_L6_GameController.ins.PitStopUI.SetActive(false);
            DS_L6_GameController.ins.GarageTyer.SetActive(false);
        }
        // The lap line only counts forward after the car has passed "allowlap", so crossing it
        // backward lowers the lap instead.
        if (other.gameObject.tag == "allowlap")
        {
            if (!IsLapUpgradAllowed)
            {
                IsLapUpgradAllowed = true;
            }

        }
        if (other.gameObject.tag == "upgradelap")
        {
            
            DS_L6_GameController.ins.Update_Test_UI();

            int levelToBeSync = InfoControl.DS_LVL + 1;
            if (IsLapUpgradAllowed)
            {
                // An armed crossing with fewer than 15 moves in the lap is ignored and disarms.
                // This is skipped before the first lap.
                if (InfoControl.gameStats.GetMovesPerLap(ActualLap) < 15 && MyCurrentLap != 0)
                {
                    IsLapUpgradAllowed = false;
                    return;
                }

                // The time trial ends on completing lap 1, checked before the counter moves on.
                if (MyCurrentLap == 1 && InfoControl.DS_Lap == 0) // time trial check
                {
                    TimeTrialCompleteAction();
                }

                MyCurrentLap++;
                tokenDisplacement = 0;
                DS_L6_GameController.ins.LapNo_Txt.text = MyCurrentLap.ToString() + "/" + (InfoControl.maxLaps - 1).ToString();
                IsLapUpgradAllowed = false;

            }
            else
            {
                // An unarmed crossing lowers MyCurrentLap. ActualLap does not go down, so crossing
                // forward again does not file the lap's stats a second time.
                MyCurrentLap--;
                DS_L6_GameController.ins.LapNo_Txt.text = MyCurrentLap.ToString() + "/" + (InfoControl.maxLaps - 1).ToString();
                if (DS_Level == 5)
                {
                    DS_L6_GameController.ins.BillBoard_Manager.Update_BillBoard_Text(MyCurrentLap);
                }
            }

            if (MyCurrentLap == InfoControl.maxLaps)
            {
                RaceCompleteAction();
            }

            // Same lap filing as in Reset_Path_Detector, plus the level 7 overtake reward.
            if (ActualLap < MyCurrentLap)
            {
                InfoControl.gameStats.AddHighestAverageSpeedInRace(ActualLap, MaxSpeedInLap);
                InfoControl.gameStats.AddHighestGearInRace(ActualLap, MaxGearUsedInLap);
                ActualLap = MyCurrentLap;
                InfoControl.gameSequence.AddGameSequence("Player", Vector3.zero, Vector3.zero, Quaternion.identity, Quaternion.identity, "lap_complete", ActualLap);
                InfoControl.webAPIServives.sync(levelToBeSync);
                CalculateOvertakeReward(); 
                if (DS_Level >= 6 && !IsTimeTrial && MyCurrentLap == InfoControl.maxLaps)
                {
                    InfoControl.webAPIServives.SyncMoveHistory(OnProgressComplete, OnProgressFail);
                }
                MaxSpeedInLap = 0;
                MaxGearUsedInLap = 0;
            }
            BlockPit_GO.SetActive(true);

        }

        // Leaving a "pit_f" piece locks the pit.
        if (other.gameObject.tag == "pit_f")
        {
            DS_L6_GameController.ins.Lock_Pit(0,true);
        }
    }
    /// <summary>
    /// While the car touches any trigger on the "gEntry" piece, the gear is held at 1 and CG is
    /// synced. CheckSpeederAfterCrash stops S from raising it until a driving move clears the flag.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (CurruntPolygon.name == "gEntry" && Gear_Multiplyer > 1)
        {
            Gear_Multiplyer = 1;
            UpdateGear();
            CheckSpeederAfterCrash = true;
            DS_L6_GameController.ins.Gear_txt(Gear_Multiplyer.ToString());

        }
    }

    #endregion
}
