/*
 * Sets up a multiplayer race level and keeps its timing and record displays current. Start
 * registers the first instance as the static self, derives a time-trial budget from the track's
 * child count, and fetches the player's strat parts into L15_Garage_StratParts; one second later
 * CheckBlockPit hides the pit blocker and places billboards along tagged boundaries.
 * InitializeTimeTrial puts the local car and opponent models at their pits, while Update counts
 * the budget down and ends the trial once it runs out. InitializeRace then lines everyone up on
 * numbered waypoints by time-trial result and merges the garage strat parts into
 * GalsaBex_StratParts. Sector times from other players come in through RPC_Reciver_SectorCall and
 * are drawn by UpdateSectorRecords.
 */
using ManageGUI;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GalsaBex_InitialSettingsForLevel : MonoBehaviour
{
    /// <summary>
    /// Shows the remaining time-trial seconds. Its parent is hidden at Start when DS_Lap is 1, and
    /// always hidden in InitializeRace.
    /// </summary>
    public Text TrackTime_Text;
    /// <summary>
    /// Both arrays are replaced in Start by tag lookups, so any values assigned in the inspector
    /// are overwritten.
    /// </summary>
    public GameObject[] PlayerTimeText;
    public GameObject[] SectorRecordText;

    [Space(10)]
    public GameObject playerObject;
    public GameObject playerPathObj;
    public GameObject opponentModel;
    public GameObject billBoardObj;

    /// <summary>
    /// Keyed by Photon ActorNumber and filled in InitializeTimeTrial. Dictionary.Add throws on a
    /// repeated key, so each opponent can be registered only once.
    /// </summary>
    public Dictionary<int, GameObject> opponents = new Dictionary<int, GameObject>();
    public AIController aiController;

    public GameObject BlockPit;
    public GameObject GarageColor;
    public GameObject waitingUI;

    private List<GameObject> billBoards = new List<GameObject>();
    private List<GameObject> bounds = new List<GameObject>();
    private Dictionary<int, string[]> billboardTexts = new Dictionary<int, string[]>
    {  { 1, new string[]
        {
         "You are now driving\n your first race heat",
         "First prize: 6.000 & \n Second prize 3.000 CC" ,
         "There can never be\ntwo cars in the same field" ,
         "The first crash prevents\nacceleration in lane change",
         "Second crash blocks for\nslowdown in lane change",
         "Third crash prevent the car\nfor changing lanes at all",
         "Repairing motor restores\nall driving abilities",
         "In level 8 there are\ngrand prix tournaments" ,
         "Check Your player account\nin the eSport community" ,
         "Buy Your ChaseRaceLicense\nat the DrivingSchool",
         "Remember to refuel\nin the pit stop",
        }
    }, // Texts for Level 1
    { 2, new string[]
        {
         "500 ChaseCredits are\nissued by passing ad billboards",
         "img_cocacola",
         "500 ChaseCredits are\nissued by passing ad billboards",
         "img_rolax",
         "img_santander",
         "img_cocacola",
         "img_rolax",
         "img_santander",
         "img_cocacola",
         "img_rolax",
         "img_santander",
        }
    }, // Texts for Level 2
    { 3, new string[]
        {
         "Try to use Your\nStratParts (press the SP button) ",
         "Use: SpareTank when you are running out of fuel",
         "500 ChaseCredits are\nissued by passing ad billboards",
         "img_rolax",
         "img_santander",
         "img_cocacola",
         "img_rolax",
         "img_santander",
         "img_cocacola",
         "img_rolax",
         "ChaseCredits can be used\nto buy assets and goods",
        }
    } // Texts for Level 3
    };
    /// <summary>
    /// A float.MaxValue x component means no billboard has been placed yet; CreateBillBoards checks
    /// only x.
    /// </summary>
    private Vector3 lastPlacedBillboardPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

    public GameObject track;
    /// <summary>
    /// Seconds left in the time trial, set to 6 per Track child; a track with 40 children gives 240
    /// seconds. Update subtracts frame time from it.
    /// </summary>
    public float totalTrackTime;

    /// <summary>
    /// float.MaxValue means no record yet. Any real time is smaller, so the first reported time is
    /// always taken, and UpdateSectorRecords shows "00.00" while the sentinel remains.
    /// </summary>
    public float sector1Record = float.MaxValue;
    public float sector2Record = float.MaxValue;
    public float sector3Record = float.MaxValue;
    public float trackRecord = float.MaxValue;
    /// <summary>
    /// Only the first instance to run Start is stored; later instances leave it unchanged.
    /// </summary>
    public static GalsaBex_InitialSettingsForLevel self = null;

    public Texture[] carColors;
    public Texture[] Team_Textures;
    public Color Garage_Pit_Color;

    public GameObject CounterUI;

    private List<Texture2D> bannerTextures = new List<Texture2D>();

    [Header("Pit Color Object")]
    [SerializeField] private Vector3 pitColorPosition;
    [SerializeField] private Vector3 pitColorRotation;
    [SerializeField] private Vector3 pitColorScale;
    [SerializeField] private Sprite pitColorSprite;

    void Start()
    {
        if (self == null)
        {
            self = this;
        }

        // Called by string name, so renaming CheckBlockPit breaks this call without a compile
        // error. Block_Pit lookup and billboard creation happen one second after this.
        Invoke("CheckBlockPit", 1f);

        track = GameObject.Find("Track");
        totalTrackTime = track.transform.childCount * 6;

        // FindGameObjectsWithTag returns only active objects, and in no set order.
        PlayerTimeText = GameObject.FindGameObjectsWithTag("player_time_txt");
        SectorRecordText = GameObject.FindGameObjectsWithTag("sector_rec_txt");
        for (int i = 0; i < PlayerTimeText.Length; i++)
        {
            // Each tagged text is expected to have a first child with a MeshRenderer. Reading
            // .material gives that renderer its own material copy.
            PlayerTimeText[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = Color.yellow;
        }
        for (int i = 0; i < SectorRecordText.Length; i++)
        {
            SectorRecordText[i].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = Color.yellow;
        }

        if ((int)Communication.InfoControl.DS_Lap == 1)
        {
            TrackTime_Text.transform.parent.gameObject.SetActive(false);
        }

        // The callback runs when the request finishes, not inside Start. Both strat-part
        // dictionaries are cleared only on a "success" status, but only the garage one is refilled
        // here; GalsaBex_StratParts receives these entries later, in InitializeRace.
        Communication.InfoControl.webAPIServives.GetMyStratParts((response) =>
        {
            SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(response);
            if (json["status"].Value == "success")
            {
                GalsaBex_StratParts.self.myStratParts.Clear();
                L15_Garage_StratParts.myStratParts.Clear();
                // A part is added only when its count is not "0"; for example "WEATHER_PART": "2"
                // gives WEATHER → 2. int.Parse throws on a non-numeric value, which stops the
                // parts that follow from being added.
                if (json["WEATHER_PART"].Value != "0")
                {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.WEATHER, int.Parse(json["WEATHER_PART"].Value));
                }
                if (json["REPAIR_MOTOR"].Value != "0")
                {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.REPAIR_MOTOR, int.Parse(json["REPAIR_MOTOR"].Value));
                }
                if (json["REMOVE_CURB"].Value != "0")
                {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.REMOVE_CURB, int.Parse(json["REMOVE_CURB"].Value));
                }
                if (json["DOUBLE_TURN"].Value != "0")
                {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.DOUBLE_TURN, int.Parse(json["DOUBLE_TURN"].Value));
                }
                if (json["TURBO_GEAR"].Value != "0")
                {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.TURBO_GEAR, int.Parse(json["TURBO_GEAR"].Value));
                }
                if (json["TURBO_SPEED"].Value != "0")
                {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.TURBO_SPEED, int.Parse(json["TURBO_SPEED"].Value));
                }
                if (json["TURBO_BRAKE"].Value != "0")
                {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.TURBO_BRAKE, int.Parse(json["TURBO_BRAKE"].Value));
                }

                if (json["EXTRA_TURN"].Value != "0")
                {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.EXTRA_TURN, int.Parse(json["EXTRA_TURN"].Value));
                }
                if (json["EXTRA_FUEL"].Value != "0")
                {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.EXTRA_FUEL, int.Parse(json["EXTRA_FUEL"].Value));
                }

            }


        });
    }

    /// <summary>
    /// Adds a sprite child under the given pit, using the serialized offsets and the given colour
    /// at half opacity. Color is a struct, so setting its alpha does not change the caller's value.
    /// </summary>
    private void CreatePitColorObj(GameObject pitNo, Color _color)
    {
        GameObject pitColorPieceGO = new GameObject();
        // Kept inactive while its transform and renderer are set up, then shown at the end.
        pitColorPieceGO.SetActive(false);
        pitColorPieceGO.name = "pit_color";
        pitColorPieceGO.transform.parent = pitNo.transform;
        pitColorPieceGO.transform.localPosition = pitColorPosition;
        pitColorPieceGO.transform.localEulerAngles = pitColorRotation;
        pitColorPieceGO.transform.localScale = pitColorScale;

        pitColorPieceGO.AddComponent<SpriteRenderer>();

        var pitColorSpriteRenderer = pitColorPieceGO.GetComponent<SpriteRenderer>();

        pitColorSpriteRenderer.sprite = pitColorSprite;

        _color.a = 0.5f;
        pitColorSpriteRenderer.color = _color;

        pitColorPieceGO.SetActive(true);
    }

    /// <summary>
    /// Sets up the time trial: the local car at its own pit, one opponent model per other
    /// non-spectating player at theirs, and the StartTimeTrial sequence queued with the full time
    /// budget.
    /// </summary>
    public void InitializeTimeTrial()
    {
        waitingUI.SetActive(false);
        // myIndex selects the pit whose great-grandparent is named "Pit_<myIndex>" (see PitAt).
        GameObject pitPos = PitAt(MultiplayerGamePlay.self.myIndex);
        if (pitPos != null)
        {
            // The car sits 0.03 below the pit marker; the path object stays at the marker height.
            playerObject.transform.position = pitPos.transform.position - new Vector3(0, 0.03f, 0);
            playerPathObj.transform.position = pitPos.transform.position;

            // The car faces opposite the pit: a pit yaw of 90 gives a car yaw of 270.
            GalsaBex_CarController.ins.Rotate_Angle = pitPos.transform.eulerAngles.y + 180f;
            GalsaBex_CarController.ins.RotationAngle_WP = pitPos.transform.eulerAngles.y + 180f;
            playerObject.transform.rotation = Quaternion.Euler(pitPos.transform.eulerAngles + new Vector3(0, 180, 0));
            GarageColor.transform.position = pitPos.transform.position;
            GarageColor.transform.rotation = Quaternion.Euler(new Vector3(-90f, pitPos.transform.eulerAngles.y + 180, 0));

            CreatePitColorObj(pitPos, Communication.InfoControl.My_Color);

            // Textures are cleared so that the plain colours set below show on these in-car parts.
            playerObject.transform.Find("CR_InCar/Body").GetComponent<MeshRenderer>().materials[0].mainTexture = null;
            playerObject.transform.Find("CR_InCar/Mirrorholders").GetComponent<MeshRenderer>().materials[0].mainTexture = null;
            playerObject.transform.Find("CR_InCar/FrontWing").GetComponent<MeshRenderer>().materials[0].mainTexture = null;


            playerObject.transform.Find("CR_InCar/Mirrorholders").GetComponent<MeshRenderer>().materials[0].color = Communication.InfoControl.My_Color;
            playerObject.transform.Find("CR_InCar/FrontWing").GetComponent<MeshRenderer>().materials[0].color = Communication.InfoControl.My_Color;


            // The sponsor map is applied to the outer body and back wing only when the team's
            // sponsor has one; materials[1] of the body gets the player colour either way.
            Texture2D tex = Communication.InfoControl.teamSponsors.GetSponsorWithID(Communication.InfoControl.Team_No).carMap;
            if (tex != null)
            {
                playerObject.transform.Find("Car_Outer/Car/CarBody").GetComponent<MeshRenderer>().materials[0].mainTexture = tex;
                playerObject.transform.Find("Car_Outer/Car/BackWing").GetComponent<MeshRenderer>().materials[0].mainTexture = tex;
            }


            playerObject.transform.Find("Car_Outer/Car/CarBody").GetComponent<MeshRenderer>().materials[1].color = Communication.InfoControl.My_Color;
            // The pit's name label sits two children deep, at GetChild(0).GetChild(0).
            pitPos.transform.GetChild(0).GetChild(0).GetComponent<TextMesh>().text = PhotonNetwork.LocalPlayer.NickName;
        }
        else
        {
            Debug.LogError("No pit in timetrial");
        }

        foreach (Player player in PhotonNetwork.PlayerListOthers)
        {
            // Players whose "type" property is 2 get no car and no pit marking.
            if (player.CustomProperties.ContainsKey("type") && (int)player.CustomProperties["type"] == 2)
            {
                continue;
            }
            // The opponent's pit is chosen by its position in playerIDs; for example, the third ID
            // uses Pit_2.
            int idx = MultiplayerGamePlay.self.playerIDs.IndexOf(player.ActorNumber);
            GameObject opponentPit = PitAt(idx);

            GameObject opponent = Instantiate<GameObject>(opponentModel);
            opponent.transform.position = opponentPit.transform.position - new Vector3(0f, 0.03f, 0f);
            // This fixed yaw of 300 stays until InitializeRace sets the rotation from the local
            // pit.
            opponent.transform.eulerAngles = new Vector3(0, 300, 0);
            try
            {
                // Bot control and the collider are removed for the trial. Destroy takes effect at
                // the end of the frame, and InitializeRace adds a new SphereCollider.
                Destroy(opponent.GetComponent<BotController>());
                Destroy(opponent.GetComponent<SphereCollider>());
            }
            catch (Exception e)
            {
                Debug.Log($"Error: {e.StackTrace}");
            }

            opponent.AddComponent<MultiplayerOpponent>();
            MultiplayerOpponent opCam = opponent.GetComponent<MultiplayerOpponent>();
            opCam.index = idx;
            opCam.isTimeTrial = true;
            opCam.OpName = opCam.transform.GetChild(0).GetComponent<TextMesh>();
            opCam.OpName.text = player.NickName;

            // "color" must be present and hold an int, otherwise the cast throws; "team" is
            // optional and defaults to 0.
            int pColor = (int)player.CustomProperties["color"];
            int teamNo = 0;
            if (player.CustomProperties.ContainsKey("team"))
                teamNo = (int)player.CustomProperties["team"];

            Texture2D tex = Communication.InfoControl.teamSponsors.GetSponsorWithID(teamNo).carMap;
            if (tex != null)
            {
                opponent.transform.Find("CarBody").GetComponent<MeshRenderer>().materials[0].mainTexture = tex;
                opponent.transform.Find("BackWing").GetComponent<MeshRenderer>().materials[0].mainTexture = tex;
            }

            // Opponent colours come from ColorAt, while the local car uses InfoControl.My_Color.
            opponent.transform.Find("CarBody").GetComponent<MeshRenderer>().materials[1].color = ColorAt(pColor);

            CreatePitColorObj(opponentPit, ColorAt(pColor));
            opponentPit.transform.GetChild(0).GetChild(0).GetComponent<TextMesh>().text = player.NickName;

            opponents.Add(player.ActorNumber, opponent);
        }

        // disable boundries except own
        for (int j = 0; j < 6; j++)
        {
            if (j != MultiplayerGamePlay.self.myIndex)
            {
                GameObject otherPit = PitAt(j);
                if (otherPit != null)
                {
                    otherPit.transform.parent.transform.tag = "boundry";
                }
            }

        }

        // The sequence duration is totalTrackTime truncated to whole seconds.
        Communication.InfoControl.gameSequence.AddGameSequence("", Vector3.zero, Vector3.zero, Quaternion.identity, Quaternion.identity, "StartTimeTrial", (int)totalTrackTime);
        Communication.InfoControl.gameSequence.AddPlayerInitPos("Player", playerObject.transform.position);
        Communication.InfoControl.gameSequence.AddPlayerInitRot("Player", playerObject.transform.rotation);
        GalsaBex_StratParts.self.IsTimeTrial = true;
        // Resets the countdown to the full budget, so time that ran down in Update before this
        // call is not counted.
        totalTrackTime = track.transform.childCount * 6;

    }

    /// <summary>
    /// Maps player colour numbers 0 to 11 to display colours; any other number gives white. For
    /// example, 3 gives (1, 0.5, 0).
    /// </summary>
    private Color ColorAt(int ColorNo)
    {
        Color c = Color.white;
        switch (ColorNo)
        {
            case 0:
                c = Color.blue;
                break;
            case 1:
                c = Color.green;
                break;
            case 2:
                c = Color.grey;
                break;
            case 3:
                c = new Color(1, 0.5f, 0);
                break;
            case 4:
                c = Color.red;
                break;
            case 5:
                c = Color.white;
                break;
            case 6:
                c = Color.red;
                break;
            case 7:
                c = Color.black;
                break;
            case 8:
                c = Color.white;
                break;
            case 9:
                c = Color.blue;
                break;
            case 10:
                c = new Color(1, 0.5f, 0);
                break;
            case 11:
                c = Color.blue;
                break;
        }
        return c;
    }

    /// <summary>
    /// Switches from time trial to race: lines cars up on the grid, turns off time-trial mode,
    /// resets the pit and lap state, and starts the countdown UI.
    /// </summary>
    public void InitializeRace()
    {
        // PlayerTimeTrialPosition names the waypoint to use; if no "wp" object has that number as
        // its name, the player is not moved.
        PlaceAtPosition(Communication.InfoControl.PlayerTimeTrialPosition, playerObject);
        PlaceAtPosition(Communication.InfoControl.PlayerTimeTrialPosition, playerPathObj);
        playerObject.transform.position -= new Vector3(0, 0.03f, 0);

        // This pit's yaw is also used below to orient every opponent.
        GameObject pitPos = PitAt(MultiplayerGamePlay.self.myIndex);
        if (pitPos != null)
        {
            GalsaBex_CarController.ins.Rotate_Angle = pitPos.transform.eulerAngles.y + 180;
            GalsaBex_CarController.ins.RotationAngle_WP = pitPos.transform.eulerAngles.y + 180;
            playerObject.transform.rotation = Quaternion.Euler(pitPos.transform.eulerAngles + new Vector3(0, 180, 0));
            GarageColor.transform.position = pitPos.transform.position;
            GarageColor.transform.rotation = Quaternion.Euler(new Vector3(-90f, pitPos.transform.eulerAngles.y + 180, 0));
        }
        else
        {
            Debug.LogError("No pit in race");
        }

        // Sorted by ascending time, with posIdx starting at 1 and advancing for every entry,
        // including the local player. With times {A: 50, me: 52, B: 55}, A goes to waypoint "1",
        // slot 2 is left for the local player, and B goes to "3".
        var sortedByTimeDict = MultiplayerGamePlay.self.timeTrialTimes.OrderBy(x => x.Value);
        int posIdx = 1;
        foreach (var kvp in sortedByTimeDict)
        {
            if (kvp.Key == PhotonNetwork.LocalPlayer.ActorNumber)
            {
                posIdx++;
                continue;
            }

            int playerKey = kvp.Key;

            // Entries without a spawned model, such as spectators, still use up a grid slot.
            if (opponents.ContainsKey(playerKey))
            {
                opponents[playerKey].SetActive(true);
                opponents[playerKey].GetComponent<MultiplayerOpponent>().UpdatePositionImmediate(PositionAt(posIdx, opponents[playerKey]));
                opponents[playerKey].GetComponent<MultiplayerOpponent>().UpdateRotationImmediate(pitPos.transform.eulerAngles.y + 180);
                // Replaces the collider removed during the time trial, using a fixed radius of
                // 0.1.
                opponents[playerKey].AddComponent<SphereCollider>();
                opponents[playerKey].GetComponent<SphereCollider>().radius = 0.1f;
            }

            posIdx++;
        }

        TrackTime_Text.transform.parent.gameObject.SetActive(false);

        GalsaBex_GameController.ins.TimetrailPanel.SetActive(false);
        GalsaBex_GameController.ins.LapNo_Txt.transform.parent.gameObject.SetActive(true);
        // Built before maxLaps is set to 4 below, so it uses the old value: DS_Lap 1 with maxLaps
        // 4 gives "1/3".
        GalsaBex_GameController.ins.LapNo_Txt.text = ((int)Communication.InfoControl.DS_Lap).ToString() + "/" + ((int)Communication.InfoControl.maxLaps - 1).ToString();

        GalsaBex_CarController.ins.IsTimeTrial = false;
        GalsaBex_GameController.ins.PitStop_Btn("fuel");
        GalsaBex_GameController.ins.PitStop_Btn("engine");
        GalsaBex_CarController.ins.Initialize();

        Communication.InfoControl.maxLaps = 4;

        GalsaBex_StratParts.self.IsTimeTrial = false;
        GalsaBex_StratParts.self.ResetStratParts();

        // Garage parts are merged in after the reset, and entries already present in
        // GalsaBex_StratParts are kept as they are, not overwritten.
        foreach (KeyValuePair<StratPiece, int> kv in L15_Garage_StratParts.myStratParts)
        {
            if (!(GalsaBex_StratParts.self.myStratParts.ContainsKey(kv.Key)))
            {
                GalsaBex_StratParts.self.myStratParts.Add(kv.Key, kv.Value);
            }


        }

        MultiplayerGamePlay.self.outOfRace.Clear();

        CounterUI.GetComponent<Countdown_UI>().GalsaBexLevels();
    }

    /// <summary>
    /// Shows again the pit blocker that CheckBlockPit hid.
    /// </summary>
    public void UpdatePitBlock()
    {

        BlockPit.SetActive(true);

    }

    /// <summary>
    /// GameObject.Find only returns active objects, so Block_Pit must be active when this runs.
    /// Billboards are created whether or not it was found.
    /// </summary>
    void CheckBlockPit()
    {
        BlockPit = GameObject.Find("Block_Pit");
        if (BlockPit != null)
        {
            GalsaBex_CarController.ins.BlockPit_GO = BlockPit;
            BlockPit.SetActive(false);
        }
        CreateBillBoards();
    }

    /// <summary>
    /// Moves obj to the first "wp" object whose name parses as an integer equal to pos. Names that
    /// are not numbers are skipped, and obj stays put if nothing matches.
    /// </summary>
    void PlaceAtPosition(int pos, GameObject obj)
    {
        GameObject[] wayPoints = GameObject.FindGameObjectsWithTag("wp");
        foreach (GameObject wayPoint in wayPoints)
        {
            int n = 0;
            if (int.TryParse(wayPoint.name, out n))
            {
                if (n == pos)
                {
                    obj.transform.position = wayPoint.transform.position;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Same lookup as PlaceAtPosition, but it returns the waypoint position and falls back to obj's
    /// current position when no waypoint matches.
    /// </summary>
    Vector3 PositionAt(int pos, GameObject obj)
    {
        GameObject[] wayPoints = GameObject.FindGameObjectsWithTag("wp");
        Vector3 position = obj.transform.position;
        foreach (GameObject wayPoint in wayPoints)
        {
            int n = 0;
            if (int.TryParse(wayPoint.name, out n))
            {
                if (n == pos)
                {
                    position = wayPoint.transform.position;
                    break;
                }
            }
        }
        return position;
    }

    /// <summary>
    /// Walks from obj up to 10 levels through its parents and returns the sectorNumber of the first
    /// TrackPieceSettings found. A missing component throws on .sectorNumber and moves the search
    /// to the parent; past the root the lookup throws and the loop ends. If nothing is found it
    /// returns 0, which UpdateSectorRecords treats as sector 3.
    /// </summary>
    public int GetSectorNumber(GameObject obj)
    {
        Transform obj2 = obj.transform;
        int snum = 0;
        for (int i = 0; i < 10; i++)
        {
            bool caught = true;
            bool found = false;
            try
            {
                snum = obj2.GetComponent<TrackPieceSettings>().sectorNumber;
                found = true;
            }
            catch (Exception)
            {
            }
            if (found) break;
            try
            {
                obj2 = obj2.parent;
            }
            catch (Exception)
            {
                caught = false;
            }
            if (!caught) break;
        }
        return snum;
    }

    /// <summary>
    /// Counts down only while DS_Lap is 0. When the budget reaches zero or less, float.MaxValue is
    /// sent as this player's time and DS_Lap is set to 1, so this branch runs once.
    /// </summary>
    void Update()
    {
        if (totalTrackTime > 0)
        {
            if (Communication.InfoControl.DS_Lap == 0)
            {
                totalTrackTime -= Time.deltaTime;
                TrackTime_Text.text = totalTrackTime.ToString("F2");
            }
        }
        else
        {
            if (Communication.InfoControl.DS_Lap == 0)
            {
                MultiplayerGamePlay.self.SendTimetrialTime(float.MaxValue);
                GalsaBex_GameController.ins.TimetrailPanel.SetActive(true);
                Communication.InfoControl.DS_Lap = 1;
            }
        }
    }

    /// <summary>
    /// Keeps a reported time only if it beats the current record for that sector; sector 0 is
    /// treated as sector 3. For example, a record of 31.5 is replaced by 30.9 but not by 32.0. The
    /// display is refreshed in the sender's colour even when no record changed.
    /// </summary>
    public void RPC_Reciver_SectorCall(int senderID, float sectorRecord, int sectorNumber, int senderColorID = 0)
    {
        Color myC = GetColorByID(senderColorID);

        if (sectorNumber == 1 && sectorRecord < sector1Record)
        {
            sector1Record = sectorRecord;
        }
        else if (sectorNumber == 2 && sectorRecord < self.sector2Record)
        {
            sector2Record = sectorRecord;
        }
        else if ((sectorNumber == 3 || sectorNumber == 0) && sectorRecord < self.sector3Record)
        {
            self.sector3Record = sectorRecord;
        }

        UpdateSectorRecords(myC);
    }

    /// <summary>
    /// For each tagged record text, finds its sector from its ancestors and writes that record in
    /// "00.00" format, so 7.5 shows as "07.50". Every text that holds a record is recoloured with
    /// sColor, not only the changed one. Sector 0 keeps its old text until a record exists, and
    /// numbers other than 0, 1 and 2 are left alone.
    /// </summary>
    public void UpdateSectorRecords(Color sColor)
    {
        int ctr = 0;
        foreach (GameObject sRec in SectorRecordText)
        {
            // ctr follows the foreach position, so this is the same object as sRec.
            int snum = GetSectorNumber(SectorRecordText[ctr]);
            Debug.Log("Sector No: " + snum.ToString());
            if (snum == 0)
            {
                if (sector3Record != float.MaxValue)
                {
                    SectorRecordText[ctr].GetComponent<TextMesh>().text = sector3Record.ToString("00.00");
                    SectorRecordText[ctr].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = sColor;
                }
            }
            else if (snum == 1)
            {
                if (sector1Record == float.MaxValue)
                {
                    SectorRecordText[ctr].GetComponent<TextMesh>().text = "00.00";
                }
                else
                {
                    SectorRecordText[ctr].GetComponent<TextMesh>().text = sector1Record.ToString("00.00");
                    SectorRecordText[ctr].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = sColor;
                }
            }
            else if (snum == 2)
            {
                if (sector2Record == float.MaxValue)
                {
                    SectorRecordText[ctr].GetComponent<TextMesh>().text = "00.00";
                }
                else
                {
                    SectorRecordText[ctr].GetComponent<TextMesh>().text = sector2Record.ToString("00.00");
                    SectorRecordText[ctr].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = sColor;
                }
            }
            ctr++;
        }


    }

    Vector3 PitPosOf(int num)
    {
        Vector3 pos = new Vector3(0f, 0f, 0f);
        GameObject[] pits = GameObject.FindGameObjectsWithTag("pit");
        foreach (GameObject pit in pits)
        {
            try
            {
                if (pit.transform.parent.parent.parent.name == ("Pit_" + num.ToString()))
                {
                    pos = pit.transform.position;
                }
            }
            catch (Exception)
            {

            }
        }
        return pos;
    }

    /// <summary>
    /// Returns the "pit" object whose great-grandparent is named "Pit_&lt;num&gt;", with the last
    /// match winning. Objects with fewer than three ancestors throw and are skipped. Returns null
    /// when none match; num 2 matches "Pit_2".
    /// </summary>
    GameObject PitAt(int num)
    {
        GameObject pit = null;
        GameObject[] pits = GameObject.FindGameObjectsWithTag("pit");
        foreach (GameObject pit2 in pits)
        {
            try
            {
                if (pit2.transform.parent.parent.parent.name == ("Pit_" + num.ToString()))
                {
                    pit = pit2;
                }
            }
            catch (Exception)
            {

            }
        }
        return pit;
    }

    /// <summary>
    /// For each track child that is not a pit piece, a sector piece or "bounds", looks within 1.8
    /// units for a "boundry" collider and puts at most one billboard at its x and z, at height
    /// 0.15. A spot is skipped if it lies within 0.5 of the last placed billboard or already has a
    /// "billboard" collider within 0.5.
    /// </summary>
    void CreateBillBoards()
    {
        int d = 11;
        if (track == null)
        {
            track = GameObject.Find("Track");
        }
        int tStride = (track.transform.childCount - 1) / d;
        if (tStride < 1)
            tStride = 1;
        int ctr = 0;

        Debug.Log("Billboards Creation: " + tStride.ToString());
        foreach (Transform child in track.transform)
        {

            if (child.name.Contains("pitPiece") ||
                child.name.Contains("sectorPiece") ||
                child.name == "bounds")
                continue;

            ctr++;

            var hitColliders = Physics.OverlapSphere(child.position, 1.8f);

            foreach (Collider col in hitColliders)
            {
                if (col.tag == "billboard" || col.tag == "bigbill")
                    continue;

                if (col.tag != "boundry")
                    continue;

                // The first placement skips both spacing checks, because the sentinel is still
                // set.
                if (lastPlacedBillboardPos.x != float.MaxValue)
                {
                    if (Vector3.Distance(lastPlacedBillboardPos, col.transform.position) < 0.5f)
                        continue;

                    bool isPlaceNotFree = false;
                    var hitColliders2 = Physics.OverlapSphere(col.transform.position, 0.5f);
                    foreach (Collider col2 in hitColliders2)
                    {
                        if (col2.tag == "billboard")
                        {
                            isPlaceNotFree = true;
                            break;
                        }
                    }
                    if (isPlaceNotFree)
                        continue;
                }

                GameObject obj = Instantiate(billBoardObj);
                obj.transform.position = new Vector3(col.transform.position.x, 0.15f, col.transform.position.z);
                billBoards.Add(obj);
                // The controller's array grows by one for each billboard and stores the
                // billboard's first child.
                Array.Resize(ref GalsaBex_GameController.ins.BillBoards, GalsaBex_GameController.ins.BillBoards.Length + 1);
                GalsaBex_GameController.ins.BillBoards[GalsaBex_GameController.ins.BillBoards.Length - 1] = obj.transform.GetChild(0).gameObject;

                Debug.Log("Placed on : " + child.name);

                lastPlacedBillboardPos = col.transform.position;

                // Ends the search for this track child, so each child places at most one
                // billboard.
                break;

            }

        }
    }

    /// <summary>
    /// Maps a sender colour number to the colour used for sector records; any number outside 0 to
    /// 11 gives white. It matches ColorAt except that 2 gives black here instead of grey.
    /// </summary>
    Color GetColorByID(int cID)
    {
        Color myC = Color.white;
        switch (cID)
        {
            case 0:
                myC = Color.blue;
                break;
            case 1:
                myC = Color.green;
                break;
            case 2:
                myC = Color.black;
                break;
            case 3:
                myC = new Color(1, 0.5f, 0);
                break;
            case 4:
                myC = Color.red;
                break;
            case 5:
                myC = Color.white;
                break;
            case 6:
                myC = Color.red;
                break;
            case 7:
                myC = Color.black;
                break;
            case 8:
                myC = Color.white;
                break;
            case 9:
                myC = Color.blue;
                break;
            case 10:
                myC = new Color(1, 0.5f, 0);
                break;
            case 11:
                myC = Color.blue;
                break;
        }
        return myC;
    }
}
