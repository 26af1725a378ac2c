/*
 * Runs the race scene's UI and tutorial flow through one static instance, reading the lap, level
 * and lock data held in Communication.InfoControl. Start picks the lap-1 or later-lap setup, and
 * the level then decides which billboards, robot and AI objects are shown. Activate_Sequence and
 * lap_2_seq move the tutorial text forward using Sequence_no and a private lap counter. Crash,
 * win, gear and button handlers pass changes on to CarController.ins and Fire_Controller.ins, or
 * load scenes through LoadingScreenManager. Time.timeScale is nearly frozen on a win and set back
 * to 1 in Start and by the menu and next-level buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;


public class Game_Controller : MonoBehaviour
{

    /// <summary>
    /// Set by the first instance to wake; a later instance leaves it unchanged.
    /// </summary>
    public static Game_Controller ins;

    /// <summary>
    /// Each pit has blocking objects and waypoints, and Lock_Pit keeps each pair's active states
    /// opposite.
    /// </summary>
    [Header("Pit Check Points")]
    public GameObject[] pit_front;
    public GameObject[] wp_pit_front;
    public GameObject[] pit_Rear;
    public GameObject[] wp_pit_Rear;
    //--------

    public GameObject TV_Btn;

    public GameObject Help_Text_Canvas;

    public GameObject End_Panel;

    public GameObject Winner_Popup;

    [Header("Top View Controller")]
    public GameObject TopView_Pannel;

    public Button L1_Button;
    public Button L2_Button;
    public Button R1_Button;
    public Button R2_Button;

    public Text HUD_Gear_Txt;  //Hud Hear Number
    public Text HUD_Speedometer_text;

    public Text Fuel_Indicator_Text;

    public RawImage OpenX_Ads_Img;

    public GameObject OpenX_BillBoards;
    public GameObject Information_Billboards;
    public GameObject massage_seq_29;
    public OpenX_BillBoards Look_Scr;

    public GameObject Robot;
    public GameObject AI_Control;

    public bool IsPlayerWin;
   

    /// <summary>
    /// Chooses the tutorial text when an Activate_Sequence wait ends; Start sets 42 on later laps,
    /// which matches no case.
    /// </summary>
    [Header("Level 1 Tutorial Help Text Sequences")]
    public int Sequence_no;
    /// <summary>
    /// Position in the lap_2_seq text chain. Start sets it to 0 on lap 1 and to 4 on later laps,
    /// and sequence 35 on level 0 resets it to 0.
    /// </summary>
    int lap2seq;
    public Text Tutorial_Help_Text;
    public string Sequence_1_Txt;
    public string Sequence_2_Txt;
    public string Sequence_3_Txt;
    public string Sequence_4_Txt;
    public string Sequence_5_Txt;
    public string Sequence_6_Txt;
    public string Sequence_7_Txt;
    public string Sequence_21_Txt;
    public string Sequence_22_Txt;
    public string Sequence_23_Txt;
    public string Sequence_24_Txt;
    public string Sequence_25_Txt;

    [Header("Level 2 Tutorial Help Text Sequences")]
    public string Sequence_2_1_Txt;
    public string Sequence_2_2_Txt;
    public string Sequence_2_3_Txt;
    public string Sequence_2_4_Txt;
    public string Sequence_2_5_Txt;
    public string Sequence_2_6_Txt;
    public string Sequence_2_7_Txt;
    public string Sequence_2_8_Txt;
    public string Sequence_2_9_Txt;
    public string Sequence_2_10_Txt;
    public string Sequence_2_11_Txt;
    public string Sequence_2_12_Txt;
    public string Sequence_2_13_Txt;
    public string Sequence_2_14_Txt;

    //-------

    [Header("Glow")]
    public GameObject Glow_S;
    public GameObject Glow_B;
    public GameObject Glow_F;
    public GameObject Glow_L1;
    public GameObject Glow_L2;
    public GameObject Glow_R1;
    public GameObject Glow_R2;
    public GameObject Glow_TV;
    public GameObject Glow_Cockpit;
    //--------

    [Header("GearBox")]
    public GameObject Gear_Box;


    /// <summary>
    /// Start always sets this to true.
    /// </summary>
    public bool IsTutorial;

    //Crash UI panal
    [Space(10f)]
    public GameObject Crash_Panel;
    public Text Crash_Massage_Txt;

    /// <summary>
    /// Rotate_After_Crash clears it, and no shown code sets it.
    /// </summary>
    public bool IsCrashed;


    /// <summary>
    /// Cached in Start and shared by PlaySound and StopSound, so only one clip plays at a time.
    /// </summary>
    AudioSource aud;

    void Awake()
    {
        
        if (ins == null)
        {
            ins = this;
        }
    }

    void Start()
    {
        // Time.timeScale carries over between scene loads, and ShowWinner leaves it at 0.0001, so
        // it is reset here.
        Time.timeScale = 1;

        // The billboard keeps its own texture when no ad image is loaded.
        if(Communication.InfoControl.OpenX_Ad != null)
        {
            OpenX_Ads_Img.texture = Communication.InfoControl.OpenX_Ad;
        }

        // Refers to the GameObject field, not the type, so it reads the component from that
        // object.
        Look_Scr = OpenX_BillBoards.GetComponent<OpenX_BillBoards>();


        if (Communication.InfoControl.DS_Lap == 1)
        {
            lap2seq = 0;
            // This starts a coroutine that lights F one second later, so the Glow_Idle call
            // further on does not cancel it.
            Activate_Sequence("F");
            OpenX_BillBoards.SetActive(false);

            if (Communication.InfoControl.DS_LVL == 0)
            {
                massage_seq_29.SetActive(false);
                Information_Billboards.SetActive(true);

            }

            if (Communication.InfoControl.DS_LVL == 2)
            {
                Robot.SetActive(false);
                AI_Control.SetActive(false);
            }

        }
        else
        {

            // Later laps skip the lap-1 tutorial: 42 matches no sequence case and 4 starts
            // lap_2_seq near its end.
            Sequence_no = 42;
            lap2seq = 4;
            OpenX_BillBoards.SetActive(true);
            if (Communication.InfoControl.DS_LVL == 0)
            {
                Information_Billboards.SetActive(false);
            }

            if (Communication.InfoControl.DS_LVL == 2)
            {
                Robot.SetActive(true);
                AI_Control.SetActive(true);
            }





        }

        // PlaySound relies on this being set, so it should not be called before Start runs.
        aud = GetComponent<AudioSource>();

        Glow_Idle();

        IsTutorial = true;


        End_Panel.SetActive(false);

        // Shows the gear CarController already holds; the gearbox indicators start at zero.
        Gear_txt(CarController.ins.Gear_Multiplyer.ToString());

        GearBox_UI(0);

        // Both pits start unlocked: blocking objects hidden and pit waypoints shown.
        Lock_Pit(0,false);
        Lock_Pit(1, false);



        
    }

    /// <summary>
    /// 0 is the front pit and 1 the rear. Locking shows the blocking objects and hides the
    /// waypoints, and unlocking does the reverse. Any other number does nothing.
    /// </summary>
    public void Lock_Pit(int no, bool IsLocked)
    {
        switch (no)
        {
            case 0:
                if(IsLocked == true)
                {
                    for (int i = 0; i < pit_front.Length; i++)
                    {
                        pit_front[i].SetActive(true);

                    }
                    for (int i = 0; i < wp_pit_front.Length; i++)
                    {
                        wp_pit_front[i].SetActive(false);

                    }
                }
                else
                {
                    for (int i = 0; i < pit_front.Length; i++)
                    {
                        pit_front[i].SetActive(false);

                    }
                    for (int i = 0; i < wp_pit_front.Length; i++)
                    {
                        wp_pit_front[i].SetActive(true);

                    }



                }
                break;
            case 1:
                if (IsLocked == true)
                {
                    for (int i = 0; i < pit_Rear.Length; i++)
                    {
                        pit_Rear[i].SetActive(true);

                    }
                    for (int i = 0; i < wp_pit_Rear.Length; i++)
                    {
                        wp_pit_Rear[i].SetActive(false);

                    }
                }
                else
                {
                    for (int i = 0; i < pit_Rear.Length; i++)
                    {
                        pit_Rear[i].SetActive(false);

                    }
                    for (int i = 0; i < wp_pit_Rear.Length; i++)
                    {
                        wp_pit_Rear[i].SetActive(true);

                    }


                }

                break;
        }
        
    }

    /// <summary>
    /// Lights the first CC children of Gear_Box, for example 2 lights children 0 and 1. Values
    /// outside 0 to 3 leave them as they are. Gear_Box must have at least three children.
    /// </summary>
    public void GearBox_UI(int CC)
    {
        switch (CC)
        {
            case 0:  //off all 3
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

    public void TopView_Control_Btn(string Button_Name)
    {
        CarController.ins.Steering_Btn_Call(Button_Name);
        

    }

    /// <summary>
    /// l and r turn both angles by 60 degrees and b turns them by 180 before resetting the
    /// position; f resets it without turning. Any other string skips the reset, but the gear, panel
    /// and crash flag are still cleared.
    /// </summary>
    public void Rotate_After_Crash(string s)
    {
        switch (s)
        {
            case "l":
                CarController.ins.RotationAngle_WP -= 60;
                CarController.ins.Rotate_Angle -= 60;
                CarController.ins.Reset_Position_AfterCrash();

                break;
            case "r":
                CarController.ins.RotationAngle_WP += 60;
                CarController.ins.Rotate_Angle += 60;
                CarController.ins.Reset_Position_AfterCrash();

                break;
            case "b":
                CarController.ins.RotationAngle_WP -= 180;
                CarController.ins.Rotate_Angle -= 180;
                CarController.ins.Reset_Position_AfterCrash();

                break;
            case "f":
                CarController.ins.Reset_Position_AfterCrash();
                break;
        }

        // After any crash recovery the car restarts in first gear, and the HUD text is set
        // directly to match.
        CarController.ins.Gear_Multiplyer = 1;
        HUD_Gear_Txt.text = "1";
        Crash_Panel.SetActive(false);

        IsCrashed = false;
    }


    /// <summary>
    /// Replaces whatever clip is playing.
    /// </summary>
    public void PlaySound(AudioClip SFX , bool IsLooped)
    {
        aud.clip = SFX;
        aud.loop = IsLooped;
        aud.Play();
    }

    public void StopSound()
    {
        // Fetches the AudioSource again, so this works even if Start has not cached it.
        aud = GetComponent<AudioSource>();
        aud.clip = null;
        aud.loop = false;
        aud.Stop();
    }

    /// <summary>
    /// Clears all nine highlight objects; Activate_Sequence calls it before lighting one.
    /// </summary>
    public void Glow_Idle()
    {
        Glow_S.SetActive(false);
        Glow_B.SetActive(false);
        Glow_F.SetActive(false);

        Glow_L1.SetActive(false);
        Glow_L2.SetActive(false);
        Glow_R1.SetActive(false);
        Glow_R2.SetActive(false);

        Glow_TV.SetActive(false);

        Glow_Cockpit.SetActive(false);
    }

    public void Main_Menu_Btn()
    {
        // Restores normal time in case the win popup left it almost frozen.
        Time.timeScale = 1;
        LoadingScreenManager.LoadScene(0);
        
    }


    public void Activate_Sequence(string Button_Name)
    {
        Glow_Idle();

        // The glows go off now, and the new highlight and text come after the coroutine's delay.
        StartCoroutine(wait(Button_Name));
    }

    IEnumerator wait(string ButtonName)
    {
        // WaitForSeconds follows Time.timeScale, so under ShowWinner's 0.0001 scale this wait
        // lasts about 10000 real seconds.
        yield return new WaitForSeconds(1);

        switch (ButtonName)
        {
            case "B":
                Glow_B.SetActive(true);
                break;

            case "S":
                Glow_S.SetActive(true);
                break;
            case "F":
                Glow_F.SetActive(true);
                break;

            case "L1":
                Glow_L1.SetActive(true);
                break;

            case "L2":
                Glow_L2.SetActive(true);
                break;

            case "R1":
                Glow_R1.SetActive(true);
                break;

            case "R2":
                Glow_R2.SetActive(true);
                break;

            case "TV":
                Glow_TV.SetActive(true);
                break;
        }

        // Sequence_no is read after the wait, so a value changed during that second is the one
        // used.
        if (Communication.InfoControl.DS_LVL == 0)
        {
            switch (Sequence_no)
            {
                case 1:
                    Tutorial_Help_Text.text = Sequence_1_Txt;
                    break;

                case 2:
                    Tutorial_Help_Text.text = Sequence_2_Txt;
                    break;

                case 3:
                    Tutorial_Help_Text.text = Sequence_3_Txt;
                    break;

                case 4:
                    Tutorial_Help_Text.text = Sequence_4_Txt;
                    break;

                case 5:
                    Tutorial_Help_Text.text = Sequence_5_Txt;
                    break;

                // No case for 6 on level 0, so sequence 6 leaves the previous text showing.
                case 7:
                    Tutorial_Help_Text.text = Sequence_7_Txt;
                    break;

                // Sequences 8 to 35 all clear the help text.
                case 8:
                    Tutorial_Help_Text.text = null;
                    break;

                case 9:
                    Tutorial_Help_Text.text = null;
                    break;

                case 10:
                    Tutorial_Help_Text.text = null;
                    break;

                case 11:
                    Tutorial_Help_Text.text = null;
                    break;

                case 12:
                    Tutorial_Help_Text.text = null;
                    break;

                case 13:
                    Tutorial_Help_Text.text = null;
                    break;

                case 14:
                    Tutorial_Help_Text.text = null;
                    break;

                case 15:
                    Tutorial_Help_Text.text = null;
                    break;

                case 16:
                    Tutorial_Help_Text.text = null;
                    break;

                case 17:
                    Tutorial_Help_Text.text = null;
                    break;

                case 18:
                    Tutorial_Help_Text.text = null;
                    break;

                case 19:
                    Tutorial_Help_Text.text = null;
                    break;

                case 20:
                    Tutorial_Help_Text.text = null;
                    break;

                case 21:
                    Tutorial_Help_Text.text = null;
                    break;

                case 22:
                    Tutorial_Help_Text.text = null;
                    break;

                case 23:
                    Tutorial_Help_Text.text = null;
                    break;

                case 24:
                    Tutorial_Help_Text.text = null;
                    break;

                case 25:
                    Tutorial_Help_Text.text = null;
                    break;

                case 26:
                    Tutorial_Help_Text.text = null;
                    break;

                case 27:
                    Tutorial_Help_Text.text = null;
                    break;

                case 28:
                    Tutorial_Help_Text.text = null;
                    break;

                case 29:
                    Tutorial_Help_Text.text = null;
                    break;

                case 30:
                    Tutorial_Help_Text.text = null;
                    break;

                case 31:
                    Tutorial_Help_Text.text = null;
                    break;

                case 32:
                    Tutorial_Help_Text.text = null;
                    break;

                case 33:
                    Tutorial_Help_Text.text = null;
                    break;

                case 34:
                    Tutorial_Help_Text.text = null;
                    break;

                // Starting over at 0 makes the next lap_2_seq call show Sequence_21_Txt again.
                case 35:
                    Tutorial_Help_Text.text = null;
                    lap2seq = 0;
                    break;
            }

        }

         //---------------------------------------------------//

        if (Communication.InfoControl.DS_LVL == 1)
        {
            // Level 1 has texts for 1 to 10 and clears at 11; other values and other levels leave
            // the text unchanged.
            switch (Sequence_no)
            {
                case 1:
                    Tutorial_Help_Text.text = Sequence_2_1_Txt;
                    break;

                case 2:
                    Tutorial_Help_Text.text = Sequence_2_2_Txt;
                    break;

                case 3:
                    Tutorial_Help_Text.text = Sequence_2_3_Txt;
                    break;

                case 4:
                    Tutorial_Help_Text.text = Sequence_2_4_Txt;
                    break;

                case 5:
                    Tutorial_Help_Text.text = Sequence_2_5_Txt;
                    break;

                case 6:
                    Tutorial_Help_Text.text = Sequence_2_6_Txt;
                    break;

                case 7:
                    Tutorial_Help_Text.text = Sequence_2_7_Txt;
                    break;

                case 8:
                    Tutorial_Help_Text.text = Sequence_2_8_Txt;
                    break;

                case 9:
                    Tutorial_Help_Text.text = Sequence_2_9_Txt;
                    break;

                case 10:
                    Tutorial_Help_Text.text = Sequence_2_10_Txt;
                    break;

                case 11:
                    Tutorial_Help_Text.text = null;
                    break;

            }
        }





    }

    //---------------

    public void lap_2_seq()
    {
        // Each call shows the next text and steps the counter by one. On level 0, 0 to 3 show
        // Sequence_21 to 24 and 4 shows Sequence_6, so a later lap, starting at 4, opens with
        // Sequence_6.
        if (Communication.InfoControl.DS_LVL == 0)
        {
            if (lap2seq == 0)
            {
                Tutorial_Help_Text.text = Sequence_21_Txt;
                lap2seq = lap2seq + 1;
            }
            else if (lap2seq == 1)
            {
                Tutorial_Help_Text.text = Sequence_22_Txt;
                lap2seq = lap2seq + 1;
            }
            else if (lap2seq == 2)
            {
                Tutorial_Help_Text.text = Sequence_23_Txt;
                lap2seq = lap2seq + 1;
            }

            else if (lap2seq == 3)
            {
                Tutorial_Help_Text.text = Sequence_24_Txt;
                lap2seq = lap2seq + 1;
            }

            else if (lap2seq == 4)
            {
                Tutorial_Help_Text.text = Sequence_6_Txt;
                lap2seq = lap2seq + 1;
            }

            else if (lap2seq == 5)
            {
                // At 5 the counter stays put, so every further call keeps the text cleared.
                Tutorial_Help_Text.text = null;
            }

        }

        // On level 1 a later lap starts at 4, which is above 3, so the first call already clears
        // the text.
        if (Communication.InfoControl.DS_LVL == 1)
        {
            if (lap2seq == 0)
            {
                Tutorial_Help_Text.text = Sequence_2_11_Txt;
                lap2seq = lap2seq + 1;
            }
            else if (lap2seq == 1)
            {
                Tutorial_Help_Text.text = Sequence_2_12_Txt;
                lap2seq = lap2seq + 1;
            }
            else if (lap2seq == 2)
            {
                Tutorial_Help_Text.text = Sequence_2_13_Txt;
                lap2seq = lap2seq + 1;
            }

            else if (lap2seq == 3)
            {
                // Step 3 repeats the step-2 text and also starts the fire.
                Tutorial_Help_Text.text = Sequence_2_13_Txt;
                lap2seq = lap2seq + 1;
                Fire_Controller.ins.Activate_Fire();
            }

            else if (lap2seq > 3)
            {
                Tutorial_Help_Text.text = null;
            }
            
        }




    }

    //---------------

    public void Check_Winner(int levelno)
    {
        // Level index n unlocks lock number n+1, for example 0 sets DS_L1_Lock. Indexes outside 0
        // to 7 unlock nothing, but Save still runs.
        switch(levelno)
        {
            case 0:
                Communication.InfoControl.DS_L1_Lock = 1;
                break;

            case 1:
                Communication.InfoControl.DS_L2_Lock = 1;
                break;

            case 2:
                Communication.InfoControl.DS_L3_Lock = 1;
                break;

            case 3:
                Communication.InfoControl.DS_L4_Lock = 1;
                break;

            case 4:
                Communication.InfoControl.DS_L5_Lock = 1;
                break;

            case 5:
                Communication.InfoControl.DS_L6_Lock = 1;
                break;

            case 6:
                Communication.InfoControl.DS_L7_Lock = 1;
                break;

            case 7:
                Communication.InfoControl.DS_L8_Lock = 1;
                break;
        }

        Communication.InfoControl.Save();
    }

    public void ShowWinner(bool IsWinner)
    {
        if (IsWinner == true)
        {
            Tutorial_Help_Text.text = Sequence_21_Txt;
            // A small nonzero scale keeps the game nearly still. Main_Menu_Btn,
            // Winner_Next_Level_Btn or the next scene's Start sets it back to 1.
            Time.timeScale = 0.0001f;
        }
            

        // Passing false hides the popup but leaves the time scale and text as they are.
        Winner_Popup.SetActive(IsWinner);
    }


    public void Gear_txt(string g_no)
    {
        HUD_Gear_Txt.text = g_no;
    }

    public void EndGame_UI(string EndMassage)
    {
        // The message goes to the Text on End_Panel's first child, so that child must carry a Text
        // component.
        End_Panel.transform.GetChild(0).GetComponent<Text>().text = EndMassage;
        End_Panel.SetActive(true);
    }

    /// <summary>
    /// Restarts at the given lap, choosing scene 2, 3 or 4 by level; levels 0 and 1 also zero the
    /// fire button count first.
    /// </summary>
    public void Repeat_Btn(int LapNo)
    {
        // The lap is stored before loading, so the new scene's Start takes the matching lap
        // branch; any level other than 0 to 2 stores it but loads nothing.
        Communication.InfoControl.DS_Lap = LapNo;

        if (Communication.InfoControl.DS_LVL == 0)
        {
            Fire_Controller.ins.Fire_Btn_Count = 0;
            LoadingScreenManager.LoadScene(2);

        }
        else if (Communication.InfoControl.DS_LVL == 1)
        {

            Fire_Controller.ins.Fire_Btn_Count = 0;
            LoadingScreenManager.LoadScene(3);

        }
        else if (Communication.InfoControl.DS_LVL == 2)
        {

            // Level 2 keeps its fire button count.
            LoadingScreenManager.LoadScene(4);



        }

    }

    /// <summary>
    /// i is the scene index to load; the lap is set to 1 so that scene's Start runs the lap-1
    /// setup.
    /// </summary>
    public void Winner_Next_Level_Btn(int i)
    {
        Time.timeScale = 1;
        Communication.InfoControl.DS_Lap = 1;

        LoadingScreenManager.LoadScene(i);
        

    }

    public void Back_Btn()
    {
        Mathf.Round(CarController.ins.Rotate_Angle);

       
        // Unlike Main_Menu_Btn, this leaves Time.timeScale as it is.
        LoadingScreenManager.LoadScene(0);


    }


  /// <summary>
  /// true hides the help canvas and shows the TV button half a second later. false hides the
  /// button, and the help canvas comes back only on levels other than 0.
  /// </summary>
  public void Show_Tv(bool Show)
    {
        if(Show == true)
        {
            Help_Text_Canvas.SetActive(false);

            // A call with false within that half second is undone when this coroutine turns the
            // button on.
            StartCoroutine(_wait());
        }
        else
        {
            if(Communication.InfoControl.DS_LVL == 0)
            {
                Help_Text_Canvas.SetActive(false);
            }
            else
            {
                Help_Text_Canvas.SetActive(true);
            }

            

            TV_Btn.SetActive(false);
        }
    }


    IEnumerator _wait()
    {
        yield return new WaitForSeconds(0.5f);
        Debug.Log("Turning on TopView button " + Sequence_no);

        // Only at sequence 41 does opening the view also highlight the cockpit.
        if (Sequence_no == 41)
        {
            Glow_Cockpit.SetActive(true);
        }

        TV_Btn.SetActive(true) ;
    }

   



}
