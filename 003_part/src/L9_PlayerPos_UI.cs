/*
 * Shows race standings in two separate ways. UpdatePlayerData writes one player's values straight
 * into one of six fixed rows, chosen by slot number, and keeps no state. UpdatePlayer_Data merges
 * each update into a list of RacePlayers keyed by driver name, then rebuilds every row under
 * row_parent from a template. The list persists between calls and is sorted by position after each
 * rebuild, so the order shown comes from the previous call's sort. ShutterBtn opens and closes the
 * panel held in this object's first child, and recolors and relabels its button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class L9_PlayerPos_UI : MonoBehaviour
{
    /// <summary>
    /// row_parent holds the rows built at runtime, and its first child is never destroyed.
    /// player_row is the template that is copied once for each tracked player.
    /// </summary>
    [SerializeField] GameObject row_parent, player_row;

    [Header("Ordered Players")]
    public List<GameObject> OrderedPlayers = new List<GameObject>();

    [Header("Player Position Rows")]
    public RectTransform PlayerPosition_R1;
    public RectTransform PlayerPosition_R2,PlayerPosition_R3,PlayerPosition_R4,PlayerPosition_R5,PlayerPosition_R6;

    public int UI_Pos;
    public int P_Position;
    public Color Assigned_Color;

    public GameObject Shutter_Button;

    /// <summary>
    /// Starts false, so the first ShutterBtn press opens the panel.
    /// </summary>
    bool isShow;

    [Space(10)]
    [SerializeField] string driverName;
    [SerializeField] int playerPos;
    [SerializeField] int tyer;

    /// <summary>
    /// Persists across calls, holding one entry per driver name passed to UpdatePlayer_Data, and is
    /// the only source the dynamic rows are rebuilt from.
    /// </summary>
    [SerializeField] List<RacePlayers> racePlayers = new List<RacePlayers>();

    /// <summary>
    /// Scratch flag for UpdatePlayer_Data: set true at the start of each call and cleared when a
    /// name match is found.
    /// </summary>
    bool createPlayer;

    void Start()
    {
        // Runs Checking once, five seconds after Start, looked up by method name, so renaming
        // Checking without changing this string silently drops the call.
        Invoke("Checking",5f);
    }

    void Checking()
    {
        if(isShow)
        {
            Debug.Log("Spectator Positioning Players UI");
        }
    }

    public void ShutterBtn()
    {
        isShow = !isShow;

        // The panel is the first child of this object, so the hierarchy order matters; hiding it
        // leaves racePlayers and the row contents untouched.
        transform.GetChild(0).gameObject.SetActive(isShow);

        if (isShow)
        {
            // Red CLOSE while open, green STATS while closed; the label is read from the button's
            // first child, which must hold a Text.
            Shutter_Button.GetComponent<Image>().color = Color.red;
            Shutter_Button.transform.GetChild(0).GetComponent<Text>().text = "CLOSE";
        }
        else
        {
            Shutter_Button.GetComponent<Image>().color = Color.green;
            Shutter_Button.transform.GetChild(0).GetComponent<Text>().text = "STATS";
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
        }
    }

    /// <summary>
    /// Values 1 to 6 of UI_Position select PlayerPosition_R1 to R6, and any other value changes
    /// nothing. Each value goes into the first child of cell N of that row, in the order color,
    /// position, team, driver, lap, fuel, reward.
    /// </summary>
    public void UpdatePlayerData(int UI_Position, Color Player_Color, int Currunt_Position, string Team_Name ,string Driver_Name, int Currunt_Lap, float Fuel_Left, float Expected_Reward)
    {
        switch (UI_Position)
        {
            case 1:
                PlayerPosition_R1.transform.GetChild(0).transform.GetChild(0).GetComponent<Image>().color = Player_Color;
                PlayerPosition_R1.transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text = Currunt_Position.ToString();
                PlayerPosition_R1.transform.GetChild(2).transform.GetChild(0).GetComponent<Text>().text = Team_Name;
                PlayerPosition_R1.transform.GetChild(3).transform.GetChild(0).GetComponent<Text>().text = Driver_Name;
                PlayerPosition_R1.transform.GetChild(4).transform.GetChild(0).GetComponent<Text>().text = Currunt_Lap.ToString();
                // Numbers use ToString with the current culture, so a Fuel_Left of 12.5 may read
                // "12,5" under some locales; an Expected_Reward of 150 reads "150 CC".
                PlayerPosition_R1.transform.GetChild(5).transform.GetChild(0).GetComponent<Text>().text = Fuel_Left.ToString();
                PlayerPosition_R1.transform.GetChild(6).transform.GetChild(0).GetComponent<Text>().text = Expected_Reward.ToString() + " CC";
                break;
            
            case 2:
                PlayerPosition_R2.transform.GetChild(0).transform.GetChild(0).GetComponent<Image>().color = Player_Color;
                PlayerPosition_R2.transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text = Currunt_Position.ToString();
                PlayerPosition_R2.transform.GetChild(2).transform.GetChild(0).GetComponent<Text>().text = Team_Name;
                PlayerPosition_R2.transform.GetChild(3).transform.GetChild(0).GetComponent<Text>().text = Driver_Name;
                PlayerPosition_R2.transform.GetChild(4).transform.GetChild(0).GetComponent<Text>().text = Currunt_Lap.ToString();
                PlayerPosition_R2.transform.GetChild(5).transform.GetChild(0).GetComponent<Text>().text = Fuel_Left.ToString();
                PlayerPosition_R2.transform.GetChild(6).transform.GetChild(0).GetComponent<Text>().text = Expected_Reward.ToString() + " CC";
                break;

            case 3:
                PlayerPosition_R3.transform.GetChild(0).transform.GetChild(0).GetComponent<Image>().color = Player_Color;
                PlayerPosition_R3.transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text = Currunt_Position.ToString();
                PlayerPosition_R3.transform.GetChild(2).transform.GetChild(0).GetComponent<Text>().text = Team_Name;
                PlayerPosition_R3.transform.GetChild(3).transform.GetChild(0).GetComponent<Text>().text = Driver_Name;
                PlayerPosition_R3.transform.GetChild(4).transform.GetChild(0).GetComponent<Text>().text = Currunt_Lap.ToString();
                PlayerPosition_R3.transform.GetChild(5).transform.GetChild(0).GetComponent<Text>().text = Fuel_Left.ToString();
                PlayerPosition_R3.transform.GetChild(6).transform.GetChild(0).GetComponent<Text>().text = Expected_Reward.ToString() + " CC";
                break;

            case 4:
                PlayerPosition_R4.transform.GetChild(0).transform.GetChild(0).GetComponent<Image>().color = Player_Color;
                PlayerPosition_R4.transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text = Currunt_Position.ToString();
                PlayerPosition_R4.transform.GetChild(2).transform.GetChild(0).GetComponent<Text>().text = Team_Name;
                PlayerPosition_R4.transform.GetChild(3).transform.GetChild(0).GetComponent<Text>().text = Driver_Name;
                PlayerPosition_R4.transform.GetChild(4).transform.GetChild(0).GetComponent<Text>().text = Currunt_Lap.ToString();
                PlayerPosition_R4.transform.GetChild(5).transform.GetChild(0).GetComponent<Text>().text = Fuel_Left.ToString();
                PlayerPosition_R4.transform.GetChild(6).transform.GetChild(0).GetComponent<Text>().text = Expected_Reward.ToString() + " CC";
                break;

            case 5:
                PlayerPosition_R5.transform.GetChild(0).transform.GetChild(0).GetComponent<Image>().color = Player_Color;
                PlayerPosition_R5.transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text = Currunt_Position.ToString();
                PlayerPosition_R5.transform.GetChild(2).transform.GetChild(0).GetComponent<Text>().text = Team_Name;
                PlayerPosition_R5.transform.GetChild(3).transform.GetChild(0).GetComponent<Text>().text = Driver_Name;
                PlayerPosition_R5.transform.GetChild(4).transform.GetChild(0).GetComponent<Text>().text = Currunt_Lap.ToString();
                PlayerPosition_R5.transform.GetChild(5).transform.GetChild(0).GetComponent<Text>().text = Fuel_Left.ToString();
                PlayerPosition_R5.transform.GetChild(6).transform.GetChild(0).GetComponent<Text>().text = Expected_Reward.ToString() + " CC";
                break;

            case 6:
                PlayerPosition_R6.transform.GetChild(0).transform.GetChild(0).GetComponent<Image>().color = Player_Color;
                PlayerPosition_R6.transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text = Currunt_Position.ToString();
                PlayerPosition_R6.transform.GetChild(2).transform.GetChild(0).GetComponent<Text>().text = Team_Name;
                PlayerPosition_R6.transform.GetChild(3).transform.GetChild(0).GetComponent<Text>().text = Driver_Name;
                PlayerPosition_R6.transform.GetChild(4).transform.GetChild(0).GetComponent<Text>().text = Currunt_Lap.ToString();
                PlayerPosition_R6.transform.GetChild(5).transform.GetChild(0).GetComponent<Text>().text = Fuel_Left.ToString();
                PlayerPosition_R6.transform.GetChild(6).transform.GetChild(0).GetComponent<Text>().text = Expected_Reward.ToString() + " CC";
                break;

            
        }

    }

    /// <summary>
    /// Merges one player's update into racePlayers, then discards and rebuilds every dynamic row
    /// from the whole list, so each call makes one Instantiate per tracked player. The cells here
    /// run color, team, driver, position, lap, speed, gear, fuel, tyre, which is a different order
    /// from UpdatePlayerData.
    /// </summary>
    public void UpdatePlayer_Data(Color playerColor,string teamName,string playerName,int playerPosition,int lapNumber,float playerSpeed,int gearNumber,int fuelCount,int tyerType)
    {
        Debug.Log("Tyer Type: " + tyerType);
        // A null or empty name returns before any state or row changes, so such updates are
        // dropped.
        if (playerName == "" || string.IsNullOrEmpty(playerName))
        {
            return;
        }

        createPlayer = true;

        if(racePlayers.Count > 0)
        {
            foreach(RacePlayers pl in racePlayers)
            {
                // Matching is exact and case-sensitive, so "Driver1" and "driver1" become separate
                // entries.
                if(pl.driver_name == playerName)
                {
                    createPlayer = false;

                    pl.player_color = playerColor;
                    pl.team_name = teamName;
                    pl.driver_name = playerName;
                    pl.position = playerPosition;
                    pl.lap_number = lapNumber;
                    pl.speed = playerSpeed;
                    pl.gear_number = gearNumber;
                    pl.fuel_count = fuelCount;
                    pl.tyer_type = tyerType;
                }
            }
        }

        // Still true only when no entry matched, so a new driver is appended at the end of the
        // list.
        if (createPlayer)
        {
            var newPlayer = new RacePlayers();

            newPlayer.player_color = playerColor;
            newPlayer.team_name = teamName;
            newPlayer.driver_name = playerName;
            newPlayer.position = playerPosition;
            newPlayer.lap_number = lapNumber;
            newPlayer.speed = playerSpeed;
            newPlayer.gear_number = gearNumber;
            newPlayer.fuel_count = fuelCount;
            newPlayer.tyer_type = tyerType;

            racePlayers.Add(newPlayer);
        }

        // Child 0 of row_parent is left in place, and every later child is removed.
        if (row_parent.transform.childCount > 1)
        {
            // Destroy is deferred to the end of the frame, so childCount stays the same during
            // this loop and index i keeps pointing at children that still exist.
            for(int i=1; i<row_parent.transform.childCount; i++)
            {
                Destroy(row_parent.transform.GetChild(i).gameObject);
            }
        }

        if (racePlayers.Count > 0)
        {
            foreach (RacePlayers plr in racePlayers)
            {
                // New rows are appended after the old ones, which stay in the hierarchy until the
                // frame ends.
                var _ins = Instantiate(player_row, row_parent.transform);

                _ins.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = plr.player_color;
                _ins.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = plr.team_name;
                _ins.transform.GetChild(2).GetChild(0).GetComponent<Text>().text = plr.driver_name;
                _ins.transform.GetChild(3).GetChild(0).GetComponent<Text>().text = plr.position.ToString();
                _ins.transform.GetChild(4).GetChild(0).GetComponent<Text>().text = plr.lap_number.ToString();
                // The km/h suffix has no space, so a speed of 120 reads "120km/h".
                _ins.transform.GetChild(5).GetChild(0).GetComponent<Text>().text = plr.speed.ToString()+"km/h";
                _ins.transform.GetChild(6).GetChild(0).GetComponent<Text>().text = plr.gear_number.ToString();
                _ins.transform.GetChild(7).GetChild(0).GetComponent<Text>().text = plr.fuel_count.ToString();

                string _t = "";

                // Maps tyer_type 1, 2 and 3 to WET, INTERMEDIATE and SLICK; any other value, such
                // as 0, shows "Default".
                switch (plr.tyer_type) 
                {
                    case 1:
                        _t = "WET";
                        break;

                    case 2:
                        _t = "INTERMEDIATE";
                        break;

                    case 3:
                        _t = "SLICK";
                        break;

                    default:
                        _t = "Default";
                        break;
                }

                _ins.transform.GetChild(8).GetChild(0).GetComponent<Text>().text = _t;

                // Instantiate copies the template's active state, so each row is switched on
                // explicitly.
                _ins.SetActive(true);
            }
        }

        if (racePlayers.Count > 1)
        {
            // Sorts ascending by position, after the rows are built. If a driver at position 2
            // arrives first and one at position 1 second, that second call shows 2 then 1, and
            // only the next call shows 1 then 2. List.Sort is not stable, so entries with equal
            // positions may swap between calls.
            racePlayers.Sort((p1, p2) => p1.position.CompareTo(p2.position));
        }
    }
}

/// <summary>
/// Serializable so Unity can show and save the racePlayers list in the Inspector.
/// </summary>
[Serializable]
public class RacePlayers
{
    public Color player_color;
    public string team_name;
    public string driver_name;
    public int position;
    public int lap_number;
    public float speed;
    public int gear_number;
    public int fuel_count;
    public int tyer_type;
}
