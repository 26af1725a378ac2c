/*
 * Sets up a race level in two phases, a timed qualifying trial and then the race itself. Start
 * registers the static instance, works out the trial countdown from the number of track pieces,
 * and asks the web API for the player's strat parts. One second later CheckBlockPit hides the pit
 * block and places billboards along track boundaries. InitializeTimeTrial puts the local car and
 * each opponent at a pit chosen by player index, and Update counts the trial down while DS_Lap is
 * 0. InitializeRace then moves the cars to grid waypoints ordered by trial time, reads lap counts
 * from the room and starts the countdown. Pits are found by a great-grandparent named "Pit_n", and
 * grid slots by "wp"-tagged objects whose names are integers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using static Communication;

public class TR_InitialSettingsForLevel : MonoBehaviour
{	
    public Text TrackTime_Text;
    /// <summary>
    /// Replaced in Start by a search on the "player_time_txt" tag, so values set in the inspector
    /// do not survive.
    /// </summary>
    public GameObject[] PlayerTimeText;
    /// <summary>
    /// Replaced in Start by a search on the "sector_rec_txt" tag; UpdateSectorRecords writes into
    /// these texts by finding the sector each one sits in.
    /// </summary>
    public GameObject[] SectorRecordText;
    [Space(10)]
    public GameObject playerObject;
    public GameObject playerPathObj;
    public GameObject opponentModel;
    public GameObject billBoardObj;
    /// <summary>
    /// Keyed by Photon ActorNumber and filled in InitializeTimeTrial; InitializeRace looks cars up
    /// by the same key to place them on the grid.
    /// </summary>
    public Dictionary<int, GameObject> opponents = new Dictionary<int, GameObject>();
    public AIController aiController;
    public GameObject BlockPit;
    public GameObject GarageColor;
    public GameObject waitingUI;

    // Billboards
    private List<GameObject> billBoards = new List<GameObject>();
    private List<GameObject> bounds = new List<GameObject>();
    private Dictionary<int, string[]> billboardTexts = new Dictionary<int, string[]>() {{1, new string[]{"You are now driving\n your first race heat",
            "First prize: 6.000 & \n Second prize 3.000 CC",
            "There can never be\ntwo cars in the same field",
            "The first crash prevents\nacceleration in lane change",
            "Second crash blocks for\nslowdown in lane change",
            "Third crash prevent the car\nfor changing lanes at all",
            "Repairing motor restores\nall driving abilities",
            "In level 8 there are\ngrand prix tournaments",
            "Check Your player account\nin the eSport community",
            "Buy Your ChaseRaceLicense\nat the DrivingSchool",
            "Remember to refuel\nin the pit stop"}},

            {2,  new string[]{"500 ChaseCredits are\nissued by passing ad billboards",
            "img_cocacola",
            "500 ChaseCredits are\nissued by passing ad billboards",
            "img_rolax",
            "img_santander",
            "img_cocacola",
            "img_rolax",
            "img_santander",
            "img_cocacola",
            "img_rolax",
            "img_santander"}},

            {3, new string[]{"Try to use Your\nStratParts (press the SP button) ",
            "Use: SpareTank when you are running out of fuel",
            "500 ChaseCredits are\nissued by passing ad billboards",
            "img_rolax",
            "img_santander",
            "img_cocacola",
            "img_rolax",
            "img_santander",
            "img_cocacola",
            "img_rolax",
            "ChaseCredits can be used\nto buy assets and goods"}}};
            /// <summary>
            /// An x of float.MaxValue means no billboard has been placed yet; CreateBillBoards
            /// checks only the x component.
            /// </summary>
            private Vector3 lastPlacedBillboardPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

    // Track Variables
    public GameObject track;
    /// <summary>
    /// Seconds left in the trial, six per child of Track, so a track with 40 children gives 240 s;
    /// Update counts it down.
    /// </summary>
    public float totalTrackTime;

    // Records
    public float sector1Record = float.MaxValue;
    public float sector2Record = float.MaxValue;
    public float sector3Record = float.MaxValue;
    public float trackRecord = float.MaxValue;

    /// <summary>
    /// Set in Start only while it is still null, so the first instance to start stays as the shared
    /// one.
    /// </summary>
    public static  TR_InitialSettingsForLevel self;
    public Texture[] carColors;
    public Texture[] Team_Textures;
    public Color Garage_Pit_Color;
    public GameObject CounterUI;

    private List<Texture2D> bannerTextures = new List<Texture2D>();

    [Header("Pit Color Object")]
    [SerializeField]
    private Vector3 pitColorPosition;
    [SerializeField]
    private Vector3 pitColorRotation;
    [SerializeField]
    private Vector3 pitColorScale;
    [SerializeField]
    private Sprite pitColorSprite;

    //This method contains the init methods for all gameobjects that use funcionalities from external scripts
    void Start() {
        if (self == null) {
            self = this;
        }

        //Check pit block
        Invoke("CheckBlockPit", 1f);

        //Update Other 
        track = GameObject.Find("Track");
        // For example, 30 track children give 180 seconds. InitializeTimeTrial sets this value
        // again with the same formula.
        totalTrackTime = track.transform.childCount * 6;
        
        PlayerTimeText = GameObject.FindGameObjectsWithTag("player_time_txt");
        SectorRecordText = GameObject.FindGameObjectsWithTag("sector_rec_txt");

        // A DS_Lap of 1 means the trial phase is already over, so the timer panel is hidden from
        // the start.
        if (InfoControl.DS_Lap == 1) {
            TrackTime_Text.transform.parent.gameObject.SetActive(false);
        }

        // The callback runs when the request finishes, so the dictionaries fill some time after
        // Start has returned.
        Communication.InfoControl.webAPIServives.GetMyStratParts(response => {
            Debug.Log("SP: " + response);
            var N = SimpleJSON.JSON.Parse(response);
            // Any status other than "success" leaves both dictionaries as they were.
            if (N["status"].Value == "success") {
                // The in-race set is emptied here and filled again only in InitializeRace, which
                // copies from the garage dictionary.
                TR_StratParts.self.myStratParts.Clear();
                L15_Garage_StratParts.myStratParts.Clear();
                // Counts of "0" are skipped, so only owned parts become keys. int.Parse throws on
                // a value that is not an integer. Because the dictionary was just cleared, Add
                // sees each key once per callback.
                if (N["WEATHER_PART"].Value != "0") {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.WEATHER, int.Parse(N["WEATHER_PART"].Value));
                }
                if (N["REPAIR_MOTOR"].Value != "0") {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.REPAIR_MOTOR, int.Parse(N["REPAIR_MOTOR"].Value));
                }
                if (N["REMOVE_CURB"].Value != "0") {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.REMOVE_CURB, int.Parse(N["REMOVE_CURB"].Value));
                }
                if (N["DOUBLE_TURN"].Value != "0") {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.DOUBLE_TURN, int.Parse(N["DOUBLE_TURN"].Value));
                }
                if (N["TURBO_GEAR"].Value != "0") {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.TURBO_GEAR, int.Parse(N["TURBO_GEAR"].Value));
                }
                if (N["TURBO_SPEED"].Value != "0") {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.TURBO_SPEED, int.Parse(N["TURBO_SPEED"].Value));
                }
                if (N["TURBO_BRAKE"].Value != "0") {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.TURBO_BRAKE, int.Parse(N["TURBO_BRAKE"].Value));
                }
                if (N["EXTRA_TURN"].Value != "0") {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.EXTRA_TURN, int.Parse(N["EXTRA_TURN"].Value));
                }
                if (N["EXTRA_FUEL"].Value != "0") {
                    L15_Garage_StratParts.myStratParts.Add(StratPiece.EXTRA_FUEL, int.Parse(N["EXTRA_FUEL"].Value));
                }
            }
        });
    }
   

    /// <summary>
    /// Builds the marker while it is inactive and turns it on only after the parent, transform,
    /// sprite and colour are set. The alpha is forced to 0.5, so red (1,0,0,1) is drawn as
    /// (1,0,0,0.5). The colour is a struct parameter, so the caller's value is left unchanged.
    /// </summary>
    void CreatePitColorObj(GameObject pitNo,Color _color) {
        GameObject pitColorGameObject = new GameObject();
        pitColorGameObject.SetActive(false);
        pitColorGameObject.name = "pit_color";
        pitColorGameObject.transform.parent = pitNo.transform;
        pitColorGameObject.transform.localPosition = pitColorPosition;
        pitColorGameObject.transform.localEulerAngles = pitColorRotation;
        pitColorGameObject.transform.localScale = pitColorScale;
        // Assign Sprite Renderer
        pitColorGameObject.AddComponent<SpriteRenderer>();
        // Render Sprite Renderer Component
        SpriteRenderer spriteRenderer = pitColorGameObject.GetComponent<SpriteRenderer>();
        spriteRenderer.sprite = pitColorSprite;
        _color.a = 0.5f;
        spriteRenderer.color = _color;
        pitColorGameObject.SetActive(true);
    }

    //Set controller on the ground
    public void InitializeTimeTrial() {
        waitingUI.SetActive(false);
        //Set player object on the platform
        GameObject pit = PitAt(TR_MultiplayerGameplay.self.myIndex);
        if (pit != null) {
            // The car sits 0.03 below the pit origin while the path object keeps the pit's exact
            // position.
            playerObject.transform.position = pit.transform.position - new Vector3(0, 0.03f, 0);
            playerPathObj.transform.position = pit.transform.position;
            // The car faces away from the pit's yaw: a pit at 90 degrees gives 270. The
            // controller's angles and the transform are kept equal.
            TR_CarController.ins.Rotate_Angle = pit.transform.eulerAngles.y + 180;
            TR_CarController.ins.RotationAngle_WP = pit.transform.eulerAngles.y + 180;
            playerObject.transform.rotation = Quaternion.Euler(pit.transform.eulerAngles + new Vector3(0, 180, 0));
            
            GarageColor.transform.position = pit.transform.position;
            GarageColor.transform.rotation = Quaternion.Euler(new Vector3(-90, pit.transform.eulerAngles.y + 180, 0));
            CreatePitColorObj(pit, InfoControl.My_Color);
            // Clearing these textures lets the plain colour set below show on the cockpit parts.
            playerObject.transform.Find("CR_InCar/Body").GetComponent<MeshRenderer>().materials[0].mainTexture = null;
            playerObject.transform.Find("CR_InCar/Mirrorholders").GetComponent<MeshRenderer>().materials[0].mainTexture = null;
            playerObject.transform.Find("CR_InCar/FrontWing").GetComponent<MeshRenderer>().materials[0].mainTexture = null;

            playerObject.transform.Find("CR_InCar/Mirrorholders").GetComponent<MeshRenderer>().materials[0].color = InfoControl.My_Color;
            playerObject.transform.Find("CR_InCar/FrontWing").GetComponent<MeshRenderer>().materials[0].color = InfoControl.My_Color;

            // The banner comes from the sponsor of the player's team and is applied only when that
            // sponsor has a car map.
            Texture2D banner = InfoControl.teamSponsors.GetSponsorWithID(InfoControl.Team_No).carMap;
            if (banner != null) {
                playerObject.transform.Find("Car_Outer/Car/CarBody").GetComponent<MeshRenderer>().materials[0].mainTexture = banner;
                playerObject.transform.Find("Car_Outer/Car/BackWing").GetComponent<MeshRenderer>().materials[0].mainTexture = banner;
            }

            // Material 0 of the body carries the banner and material 1 carries the player colour.
            playerObject.transform.Find("Car_Outer/Car/CarBody").GetComponent<MeshRenderer>().materials[1].color = InfoControl.My_Color;

            // The name label is the first child of the pit's first child.
            pit.transform.GetChild(0).GetChild(0).GetComponent<TextMesh>().text = PhotonNetwork.LocalPlayer.NickName;
        }
        else {
            Debug.LogError("No pit in timetrial");
        }

        //Instantiate opponent cars
        foreach (var player in PhotonNetwork.PlayerListOthers) {
            // Players whose "type" property is 2 are left out; players without a "type" property
            // are included.
            if (!player.CustomProperties.ContainsKey("type") || (int)player.CustomProperties["type"] != 2) {
                // The opponent's position in playerIDs picks its pit, the same numbering that
                // myIndex uses for the local player.
                int num = TR_MultiplayerGameplay.self.playerIDs.IndexOf(player.ActorNumber);

                GameObject pitNo = PitAt(num);

                GameObject opObject = Instantiate(opponentModel) as GameObject;
                opObject.transform.position = pitNo.transform.position - new Vector3(0, 0.03f, 0);
                // The fixed yaw is temporary: InitializeRace turns each opponent to match the
                // local pit.
                opObject.transform.eulerAngles = new Vector3(0, 300, 0);

                // Destroy takes effect at the end of the frame. Removing the bot logic and the
                // collider leaves the model to TR_MultiplayerOpponent, and a smaller collider is
                // added again in InitializeRace.
                try {
                Destroy(opObject.GetComponent<BotController>());
                Destroy(opObject.GetComponent<SphereCollider>());}catch(Exception e){Debug.Log("Error: " + e.StackTrace);}

                opObject.AddComponent<TR_MultiplayerOpponent>();
                TR_MultiplayerOpponent op = opObject.GetComponent<TR_MultiplayerOpponent>();
                op.index = num;

                op.isTimeTrial = true;
                op.OpName = op.transform.GetChild(0).GetComponent<TextMesh>();
                op.OpName.text = player.NickName;
                
                int color = (int)player.CustomProperties["color"];

                // A player without a "team" property gets the sponsor with ID 0.
                int team_No = 0;
                if (player.CustomProperties.ContainsKey("team"))
                {
                    team_No = (int)player.CustomProperties["team"];
                }

                Texture2D banner = InfoControl.teamSponsors.GetSponsorWithID(team_No).carMap;
                if (banner != null) {
                    opObject.transform.Find("CarBody").GetComponent<MeshRenderer>().materials[0].mainTexture = banner;
                    opObject.transform.Find("BackWing").GetComponent<MeshRenderer>().materials[0].mainTexture = banner;
                }
				
				// The colour index from the player's properties is turned into a colour by
				// ColorAt, for both the body and the pit marker.
				opObject.transform.Find("CarBody").GetComponent<MeshRenderer>().materials[1].color = ColorAt(color);
                CreatePitColorObj(pitNo, ColorAt(color));
                pitNo.transform.GetChild(0).GetChild(0).GetComponent<TextMesh>().text = player.NickName;

                // Dictionary.Add throws if the same ActorNumber is added twice, for example if
                // this method runs a second time.
                opponents.Add(player.ActorNumber, opObject);
            }
        }

        //Disable garbage pits
        for (int i = 0; i < 6; i++) {
            if (i != TR_MultiplayerGameplay.self.myIndex) {
                GameObject pitA = PitAt(i);
                if (pitA != null) {
                    pitA.transform.parent.tag = "boundry";
                }
            }
        }

        //Gameplay Settings
        InfoControl.DS_LVL = 20;
        // The duration cast truncates, so 240.7 seconds becomes 240.
        InfoControl.gameSequence.AddGameSequence("", Vector3.zero, Vector3.zero, Quaternion.identity, Quaternion.identity, "StartTimeTrial", (int)totalTrackTime);
        InfoControl.gameSequence.AddPlayerInitPos("Player", playerObject.transform.position);
        InfoControl.gameSequence.AddPlayerInitRot("Player", playerObject.transform.rotation);
        TR_StratParts.self.IsTimeTrial = true;

        // Setting the value again restarts the countdown at full length and discards any time
        // Update already subtracted.
        totalTrackTime = track.transform.childCount * 6;
    }

    /// <summary>
    /// Maps colour indices 0 to 11 and returns white for anything else. Several indices share a
    /// colour: 4 and 6 are red, 0, 9 and 11 are blue, and 3 and 10 are orange (1, 0.5, 0).
    /// </summary>
    Color ColorAt(int ColorNo) {
        Color returable = Color.white;
        switch (ColorNo) {
            case 0: returable = Color.blue; break;
            case 1: returable = Color.green; break;
            case 2: returable = Color.grey; break;
            case 3: returable = new Color(1, 0.5f, 0f); break;
            case 4: returable = Color.red; break;
            case 5: returable = Color.white; break;
            case 6: returable = Color.red; break;
            case 7: returable = Color.black; break;
            case 8: returable = Color.white; break;
            case 9: returable = Color.blue; break;
            case 10: returable =new Color(1, 0.5f, 0f); break;
            case 11: returable = Color.blue; break;
        }
        return returable;
    }

    public void InitializeRace() {
        //Set it back on the gas station
        PlaceAtPosition(Communication.InfoControl.PlayerTimeTrialPosition, playerObject);
        PlaceAtPosition(Communication.InfoControl.PlayerTimeTrialPosition, playerPathObj);

        // Only the car is lowered by 0.03, as in InitializeTimeTrial; the path object stays on the
        // waypoint.
        playerObject.transform.position -= new Vector3(0, 0.03f, 0);
        GameObject pit = PitAt(TR_MultiplayerGameplay.self.myIndex);

        if (pit != null) {
            TR_CarController.ins.Rotate_Angle = pit.transform.eulerAngles.y + 180;
            TR_CarController.ins.RotationAngle_WP = pit.transform.eulerAngles.y + 180;
            playerObject.transform.rotation = Quaternion.Euler(pit.transform.eulerAngles + new Vector3(0, 180, 0));

            GarageColor.transform.position = pit.transform.position;
            GarageColor.transform.rotation = Quaternion.Euler(new Vector3(-90, pit.transform.eulerAngles.y + 180, 0));
        }
        else {
            Debug.LogError("No pit in race");
        }

        //Place cars at the grid positions
        var orderedPositions = TR_MultiplayerGameplay.self.timeTrialTimes.OrderBy(x => x.Value);
        int gridPosition = 1;
        foreach (KeyValuePair<int, float> pair in orderedPositions) {
            if (pair.Key == PhotonNetwork.LocalPlayer.ActorNumber) {
                //We already know where we are
                gridPosition++;
            }
            else {
                int key = pair.Key;
                if (opponents.ContainsKey(key)) {
                    opponents[key].SetActive(true);
                    opponents[key].GetComponent<TR_MultiplayerOpponent>().UpdatePositionImmediate(PositionAt(gridPosition, opponents[key]));
                    // Every opponent is turned to the local pit's yaw plus 180, the same heading
                    // the local car gets above.
                    opponents[key].GetComponent<TR_MultiplayerOpponent>().UpdateRotationImmediate(pit.transform.eulerAngles.y + 180);
                    
                     //Enable Collision
                    opponents[key].AddComponent<SphereCollider>();
                    opponents[key].GetComponent<SphereCollider>().radius = 0.1f;
                    
                }
                gridPosition++;
            }
        }
        TrackTime_Text.transform.parent.gameObject.SetActive(false);

        TR_GameController.ins.TimetrailPanel.SetActive(false);

        TR_GameController.ins.LapNo_Txt.transform.parent.gameObject.SetActive(true);
        // This uses maxLaps before it is reset further down. With DS_Lap 1 and maxLaps 5 it shows
        // "1/4".
        TR_GameController.ins.LapNo_Txt.text = InfoControl.DS_Lap.ToString() + "/" + (InfoControl.maxLaps-1).ToString();
        TR_CarController.ins.IsTimeTrial = false;

        //Refuel
        TR_GameController.ins.PitStop_Btn("fuel");
        TR_GameController.ins.PitStop_Btn("engine");

        TR_CarController.ins.Initialize();
        int Tutorial_laps = 0;
        int Race_laps = 4;
        // Without these room properties the defaults 0 and 4 are kept. If a key is present but its
        // value is not numeric, TryParse writes 0 over the default.
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C0")) {
            int.TryParse(PhotonNetwork.CurrentRoom.CustomProperties["C0"].ToString(), out Tutorial_laps);
        }
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("C1")) {
            int.TryParse(PhotonNetwork.CurrentRoom.CustomProperties["C1"].ToString(), out Race_laps);
        }
        // One is added to the race lap count, so "C1" = 4 gives maxLaps 5, which is shown as 4 by
        // the "maxLaps-1" label.
        InfoControl.maxLaps = Race_laps + 1;

        //Clear Stratparts
        TR_StratParts.self.IsTimeTrial = false;
        TR_StratParts.ResetStratParts();
        // The ContainsKey check stops Add from throwing; a part already in the in-race set keeps
        // its current count.
        foreach (KeyValuePair<StratPiece,int> mypart in L15_Garage_StratParts.myStratParts) {
            if (!TR_StratParts.self.myStratParts.ContainsKey(mypart.Key)) {
                TR_StratParts.self.myStratParts.Add(mypart.Key, mypart.Value);
            }
        }
        TR_MultiplayerGameplay.self.outOfRace.Clear();
        // Count down
        CounterUI.GetComponent<Countdown_UI>().TRLevel();
	}

    /// <summary>
    /// Depends on CheckBlockPit having already found Block_Pit.
    /// </summary>
    public void UpdatePitBlock() {
        BlockPit.SetActive(true);
    }

    /// <summary>
    /// Runs one second after Start by Invoke. GameObject.Find sees only active objects. A block
    /// that is found is handed to the car controller and hidden, and billboards are built either
    /// way.
    /// </summary>
    void CheckBlockPit() {
        BlockPit = GameObject.Find("Block_Pit");

        if (BlockPit != null) {
            TR_CarController.ins.BlockPit_GO = BlockPit;
            BlockPit.SetActive(false);
        }
        //Create Billboards
        CreateBillBoards();
    }

    //This method place the object at the specified position
    private void PlaceAtPosition(int pos, GameObject obj) {
        // Searches "wp" objects for the first one whose name parses to pos; if none matches, obj
        // is left unchanged.
        GameObject[] AllWp = GameObject.FindGameObjectsWithTag("wp");

        foreach (GameObject wayP in AllWp) {
            int x = 0;
            if(int.TryParse(wayP.name,out x) && x == pos){
                //Set position
                obj.transform.position = wayP.transform.position;
                return;
            }
        }
    }

    /// <summary>
    /// Uses the same name match as PlaceAtPosition but returns the position instead, falling back
    /// to obj's current position when no waypoint matches.
    /// </summary>
    private Vector3 PositionAt(int pos, GameObject obj) {
        GameObject[] AllWp = GameObject.FindGameObjectsWithTag("wp");
        Vector3 posReturn = obj.transform.position;
        foreach (GameObject wayP in AllWp) {
            int x = 0;
            if (int.TryParse(wayP.name, out x) && x == pos) {
                //Set position
                posReturn = wayP.transform.position;
                break;
            }
        }
        return posReturn;
    }

    /// <summary>
    /// Walks up at most 10 levels, starting at obj itself, to find an ancestor named
    /// "sectorPiece…", and returns 0 if there is none. It then counts the "sectorPiece" children of
    /// Track in order until one has the same pieceNumber. For children [straight, sectorPiece 5,
    /// curve, sectorPiece 9], an object under piece 9 gives 2. If nothing matches, it returns the
    /// total number of sector pieces.
    /// </summary>
    public int GetSectorNumber(GameObject obj) {
        int sector = 0;
        Transform currentT = obj.transform;
        GameObject matchedObj = null;
        for (int i = 0; i < 10; i++) {
            bool flagT = true;
            if (currentT == null) {
                break;
            }
            if (currentT.gameObject.name.StartsWith("sectorPiece")) {
                matchedObj = currentT.gameObject;
                break;
            }
            else {
                try {
                    // At the root, parent is null, and the null check at the top of the next pass
                    // ends the walk.
                    currentT = currentT.parent;
                } catch (Exception) {
                    flagT = false;
                }
            }
            if (!flagT) {
                break;
            }
        }
        if (matchedObj == null)
            return sector;

        if (track == null)
            track = GameObject.Find("Track");
        Debug.Log("track : " + track.transform.childCount);
        foreach (Transform child in track.transform) {
            if (child.name.StartsWith("sectorPiece")) {
                sector++;
                // Both pieces need a TrackPieceSettings component, or GetComponent returns null
                // and reading pieceNumber throws.
                if (child.GetComponent<TrackPieceSettings>().pieceNumber == matchedObj.GetComponent<TrackPieceSettings>().pieceNumber)
                    break;
            }
        }
        return sector;
    }

    /// <summary>
    /// The countdown runs only while DS_Lap is 0; "F2" shows 12.345 as "12.35". When time runs out
    /// during the trial, float.MaxValue is sent as this player's time, which puts it at the back of
    /// the grid. Setting DS_Lap to 1 makes this happen only once.
    /// </summary>
    void Update() {
        if (totalTrackTime > 0) {
            if (InfoControl.DS_Lap == 0) {
                totalTrackTime -= Time.deltaTime;
                TrackTime_Text.text = totalTrackTime.ToString("F2");
            }
        }
        else {
            if (InfoControl.DS_Lap == 0) {
                TR_MultiplayerGameplay.self.SendTimetrialTime(float.MaxValue);
                TR_GameController.ins.TimetrailPanel.SetActive(true);
                InfoControl.DS_Lap = 1;
            }
        }
    }

    /// <summary>
    /// float.MaxValue means no record yet and is shown as "00.00".
    /// </summary>
    public void UpdateSectorRecords() {
        // The custom format "00.00" pads the integer part, so 5.3 shows as "05.30" and 123.456 as
        // "123.46". Texts outside sectors 1 to 3, including those where GetSectorNumber returns 0,
        // are not changed.
        for (int i = 0; i < SectorRecordText.Length; i++) {
            int sectorNo = GetSectorNumber(SectorRecordText[i]);
            if (sectorNo == 1) {
                if (sector1Record == float.MaxValue) {
                    SectorRecordText[i].GetComponent<TextMesh>().text = "00.00";
                }
                else {
                    SectorRecordText[i].GetComponent<TextMesh>().text = sector1Record.ToString("00.00");
                }
            }
            else if (sectorNo == 2) {
                if (sector2Record == float.MaxValue) {
                    SectorRecordText[i].GetComponent<TextMesh>().text = "00.00";
                }
                else {
                    SectorRecordText[i].GetComponent<TextMesh>().text = sector2Record.ToString("00.00");
                }
            }
            else if (sectorNo == 3) {
                if (sector3Record == float.MaxValue) {
                    SectorRecordText[i].GetComponent<TextMesh>().text = "00.00";
                }
                else {
                    SectorRecordText[i].GetComponent<TextMesh>().text = sector3Record.ToString("00.00");
                }
            }
        }
    }

	/// <summary>
	/// Uses the same name match as PitAt but returns the position, or the zero vector if no pit
	/// matches. A pit with fewer than three ancestors throws when reading parent and is skipped by
	/// the empty catch.
	/// </summary>
	private Vector3 PitPosOf(int num) {
        Vector3 position = new Vector3(0, 0, 0);
		GameObject[] AllPits = GameObject.FindGameObjectsWithTag("pit");
		foreach(GameObject pit in AllPits){
            try {
                if (pit.transform.parent.parent.parent.name == "Pit_" + num.ToString()) {
                    position = pit.transform.position;
                }
            } catch (Exception) { }
		}
		return position;
	}

	/// <summary>
	/// Returns null when no pit matches; because the loop does not break, the last matching pit in
	/// the search result wins.
	/// </summary>
	private GameObject PitAt(int num){
		GameObject requestedObj = null;
		GameObject[] AllPits = GameObject.FindGameObjectsWithTag("pit");
		foreach(GameObject pit in AllPits){
            try {
                if (pit.transform.parent.parent.parent.name == "Pit_" + num.ToString()) {
                    requestedObj = pit;
                }
            } catch (Exception) { }
		}
		return requestedObj;
	}

    #region Create Billboard
    /// <summary>
    /// This method places the billboards on the track
    /// </summary>
    void CreateBillBoards() {
        // boardNo is (childCount - 1) / 11 and at least 1, so 45 children give 4.
        int offset = 11;
        if (track == null)
            track = GameObject.Find("Track");

        int boardNo = (track.transform.childCount - 1) / offset;
        if (boardNo < 1)
            boardNo = 1;
        int index = 0;

        Debug.Log("Billboards Creation: " + boardNo);
        foreach (Transform child in track.transform) {
            // Pit pieces, sector pieces and the "bounds" child are skipped; every other track
            // piece gets a search for a nearby boundary.
            if (!child.name.Contains("pitPiece") && !child.name.Contains("sectorPiece") && child.name != "bounds") {
                index++;
                // Searches within 1.8 units of the piece; only colliders tagged "boundry" are used
                // as billboard spots.
                Collider[] col = Physics.OverlapSphere(child.position, 1.8f);

                foreach (Collider senVal in col) {
                    if (senVal.tag != "billboard" && senVal.tag !="bigbill" && senVal.tag == "boundry") {
                        // The first qualifying boundary is always used, and it becomes the
                        // reference for the distance check below.
                        if (lastPlacedBillboardPos.x == float.MaxValue) {
                            lastPlacedBillboardPos = senVal.transform.position;
                        }
                        else {  
                            // A spot is skipped if it lies within 0.5 of the last billboard, or if
                            // a "billboard"-tagged collider is already within 0.5 of it.
                            if(Vector3.Distance(lastPlacedBillboardPos, senVal.transform.position) < 0.5f) {
                                continue;
                            }
                            bool skip = false;
                            foreach(Collider billBoardsCol in Physics.OverlapSphere(senVal.transform.position,0.5f)) {
                                if(billBoardsCol.tag == "billboard") {
                                    skip = true;
                                    break;
                                }
                            }
                            if (skip)
                                continue;
                        }
                        //create instances
                        GameObject obj = Instantiate(billBoardObj) as GameObject;
                        // The billboard takes the boundary's x and z and a fixed height of 0.15.
                        obj.transform.position = new Vector3(senVal.transform.position.x,  0.15f, senVal.transform.position.z);
                      

                        billBoards.Add(obj);
                        // The controller's array grows by one for each billboard and stores the
                        // billboard's first child, not the root.
                        Array.Resize(ref TR_GameController.ins.BillBoards, TR_GameController.ins.BillBoards.Length + 1);
                        TR_GameController.ins.BillBoards[TR_GameController.ins.BillBoards.Length - 1] = obj.transform.GetChild(0).gameObject;
                        Debug.Log("Placed on : " + child.name);
                        lastPlacedBillboardPos = senVal.transform.position;
                        
                        // Stops after one placement, so each track piece adds at most one
                        // billboard.
                        break;
                    }
                }
            }
        }
    }
    #endregion
}
