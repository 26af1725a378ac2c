/*
 * Sets up a race level when the scene starts: it places the player and the garage marker at the
 * start pit, spawns the opponent bots, registers them with the AI controller and the game sequence
 * recorder, fills the sector record labels and places billboards along the track boundaries. Start
 * takes one of two paths. In time trial the player starts at pit 0, and bots are spawned at the
 * later pits and then hidden. In the finals the player and the bots are placed on numbered
 * waypoints according to the start position earned in the trial. Update then counts the trial
 * clock down and ends the trial once it reaches zero on lap 0, while static tables give the grand
 * prix prizes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class InitialSettingsForLevel : MonoBehaviour
{
    public Text TrackTime_Text;

    /// <summary>
    /// Replaced in Start by every object tagged player_time_txt, so anything assigned in the
    /// Inspector is discarded.
    /// </summary>
    public GameObject[] PlayerTimeText;
    /// <summary>
    /// Replaced in Start by every object tagged sector_rec_txt; UpdateSectorRecords writes into
    /// these labels.
    /// </summary>
    public GameObject[] SectorRecordText;

    [Space(10)]
    public GameObject playerObject;
    public GameObject playerPathObj;
    public GameObject opponentModel;
    public GameObject billBoardObj;

    public List<GameObject> opponents = new List<GameObject>();

    public AIController aiController;

    public GameObject BlockPit;
    public GameObject GarageColor;

    private List<GameObject> billBoards = new List<GameObject>();
    private List<GameObject> bounds = new List<GameObject>();
    /// <summary>
    /// Keyed 1 to 3, with eleven entries each; some entries are multi-line captions and others are
    /// names prefixed img_.
    /// </summary>
    private Dictionary<int, string[]> billboardTexts = new Dictionary<int, string[]>
    { 
        { 1, new string[] {  "You are now driving\n your first race heat",
                "First prize: 6.000 & \n Second prize 3.000 CC",
                "There can never be\ntwo cars in the same field",
                "The first crash prevents\nacceleration in lane change",
                "Second crash blocks for\nslowdown in lane change",
                "Third crash prevent the car\nfor changing lanes at all",
                "Repairing motor restores\nall driving abilities",
                "In level 8 there are\ngrand prix tournaments",
                "Check Your player account\nin the eSport community",
                "Buy Your ChaseRaceLicense\nat the DrivingSchool",
                "Remember to refuel\nin the pit stop" }
        },
        {2, new string[] {  "500 ChaseCredits are\nissued by passing ad billboards", "img_cocacola",
            "500 ChaseCredits are\nissued by passing ad billboards", "img_rolax",
            "img_santander", "img_cocacola", "img_rolax", "img_santander", "img_cocacola", "img_rolax", "img_santander" }
        },
        {3, new string[] {  "Try to use Your\nStratParts (press the SP button) ",
            "Use: SpareTank when you are running out of fuel", "500 ChaseCredits are\nissued by passing ad billboards",
            "img_rolax", "img_santander", "img_cocacola", "img_rolax", "img_santander", "img_cocacola", "img_rolax", "ChaseCredits can be used\nto buy assets and goods" }
        }
    };
    /// <summary>
    /// Single.MaxValue in x marks that no billboard has been placed yet; CreateBillBoards checks
    /// for it before comparing distances.
    /// </summary>
    private Vector3 lastPlacedBillboardPos = new Vector3(Single.MaxValue, Single.MaxValue, Single.MaxValue);

    private GameObject track;
    public float totalTrackTime = 0f;
    /// <summary>
    /// These start at Single.MaxValue, so any real time compares lower.
    /// </summary>
    public float sector1Record = Single.MaxValue, sector2Record = Single.MaxValue,
        sector3Record = Single.MaxValue, trackRecord = Single.MaxValue;

    public static InitialSettingsForLevel self;

    void Start()
    {
        // Only the first instance to start claims the static reference; later instances leave it
        // pointing at the first.
        if (self == null)
        {
            self = this;
        }

        // Runs CheckBlockPit one second after Start; the method is named by a string, so renaming
        // it stops the call without a compile error.
        Invoke("CheckBlockPit", 1f);

        track = GameObject.Find("Track");
        // Three seconds per child of Track, so 20 children give a 60 second trial clock. Start
        // needs an object named Track to exist at this point.
        totalTrackTime = track.transform.childCount * 3f;

        if (DS_L6_CarController.ins.IsTimeTrial == true) //time trial game
        {
            GameObject startPit = PitAt(0);
            if (startPit != null)
            {
                playerObject.transform.position = startPit.transform.position;
                playerPathObj.transform.position = startPit.transform.position;
                // The car faces opposite the pit's heading: a pit at yaw 90 gives 270 for both
                // controller angles and for the model.
                DS_L6_CarController.ins.Rotate_Angle = startPit.transform.eulerAngles.y + 180f;
                DS_L6_CarController.ins.RotationAngle_WP = startPit.transform.eulerAngles.y + 180f;
                playerObject.transform.rotation = Quaternion.Euler(startPit.transform.eulerAngles + new Vector3(0f, 180f, 0f));
                GarageColor.transform.position = startPit.transform.position;
                GarageColor.transform.rotation = Quaternion.Euler(new Vector3(-90f, startPit.transform.eulerAngles.y + 180f, 0f));
            }

            // Bot i goes to pit i+1 because pit 0 holds the player; robotDivisor rises by 0.2 per
            // bot, giving 2.0, 2.2 and 2.4 for the first three.
            for (int i = 0; i < TrackBuildingController.OPPONENTS_COUNT; i++)
            {
                GameObject opponentObject = Instantiate(opponentModel);
                opponentObject.transform.position = PitPosOf(i + 1);
                // Trial bots get a fixed yaw of 300 rather than the pit's heading.
                opponentObject.transform.eulerAngles = new Vector3(0, 300, 0);
                opponentObject.GetComponent<BotController>().aiController = aiController;
                opponentObject.GetComponent<BotController>().isReady = false;
                opponentObject.GetComponent<BotController>().robotDivisor = 2f + i * 0.2f;
                opponentObject.GetComponent<BotController>().pitNodeObject = PitAt(i + 1);
                opponentObject.GetComponent<BotController>().CalculateTrackRecords();

                opponents.Add(opponentObject);
            }
            // Called once, after every bot is spawned and configured; the bots are then
            // deactivated for the solo trial.
            aiController.BotInit();
            foreach (GameObject opponent in opponents)
            {
                opponent.SetActive(false);
            }

            // Records the trial start along with the clock length. The int cast drops fractions,
            // but childCount * 3 is always whole.
            Communication.InfoControl.gameSequence.AddGameSequence("", Vector3.zero, Vector3.zero, Quaternion.identity, Quaternion.identity,
    "StartTimeTrial", (int)totalTrackTime);
            Communication.InfoControl.gameSequence.AddPlayerInitPos("Player", playerObject.transform.position);
            Communication.InfoControl.gameSequence.AddPlayerInitRot("Player", playerObject.transform.rotation);
        }
        else //finals games
        {
            // Player and path marker go to the waypoint numbered by the trial result; if no
            // waypoint has that number, both keep their scene positions.
            PlaceAtPosition(Communication.InfoControl.PlayerTimeTrialPosition, playerObject);
            PlaceAtPosition(Communication.InfoControl.PlayerTimeTrialPosition, playerPathObj);
            GameObject startPit = PitAt(0);
            if (startPit != null)
            {
                DS_L6_CarController.ins.Rotate_Angle = startPit.transform.eulerAngles.y + 180f;
                DS_L6_CarController.ins.RotationAngle_WP = startPit.transform.eulerAngles.y + 180f;
                playerObject.transform.rotation = Quaternion.Euler(startPit.transform.eulerAngles + new Vector3(0f, 180f, 0f));
                GarageColor.transform.position = startPit.transform.position;
                GarageColor.transform.rotation = Quaternion.Euler(new Vector3(-90f, startPit.transform.eulerAngles.y + 180f, 0f));
            }

            // Counter walks the waypoint numbers, skipping the player's slot. With the player at 2
            // and three bots, the bots land on 1, 3 and 4.
            int counter = 1;
            for (int i = 0; i < TrackBuildingController.OPPONENTS_COUNT; i++)
            {
                GameObject opponentObject = Instantiate(opponentModel);
                if (counter == Communication.InfoControl.PlayerTimeTrialPosition) //skip the player's start position
                {
                    counter += 1;
                }
                PlaceAtPosition(counter, opponentObject);
                // Every opponent copies the start pit's reversed heading when pit 0 exists.
                if (startPit != null)
                {
                    opponentObject.transform.rotation = Quaternion.Euler(startPit.transform.eulerAngles + new Vector3(0f, 180f, 0f));
                }
                opponentObject.GetComponent<BotController>().aiController = aiController;
                opponentObject.GetComponent<BotController>().isReady = true;
                opponentObject.GetComponent<BotController>().robotDivisor = 2f + i * 0.2f;
                opponentObject.GetComponent<BotController>().pitNodeObject = PitAt(i + 1);
                opponentObject.GetComponent<BotController>().currentNode = null;
                opponentObject.GetComponent<BotController>().CalculateTrackRecords();
                // Overwritten on every pass, so after the loop it refers to the last spawned bot.
                DS_L6_CarController.ins.bot_src = opponentObject.GetComponent<BotController>();

                opponents.Add(opponentObject);
                counter += 1;
            }
            aiController.BotInit();

            // Takes the key of the final entry of param as enumerated; Linq Last throws if param
            // is empty.
            float maxKeyVal = Communication.InfoControl.gameSequence.param.Last().Key;
            Communication.InfoControl.gameSequence.SetTimetrialTime(maxKeyVal);
            Communication.InfoControl.gameSequence.AddGameSequence("", Vector3.zero, Vector3.zero, Quaternion.identity, Quaternion.identity,
                "StartRace", 0);
            
        }

        // Only the finals register bots with the game sequence; in time trial only the player was
        // recorded above.
        if (DS_L6_CarController.ins.IsTimeTrial == false)
        {
            foreach (var opp in opponents)
            {
                string name = opp.GetComponent<BotController>().botName;
                Communication.InfoControl.gameSequence.AddPlayer(name);
                Communication.InfoControl.gameSequence.AddPlayerInitPos(name, opp.transform.position);
                Communication.InfoControl.gameSequence.AddPlayerInitRot(name, opp.transform.rotation);
            }
        }

        PlayerTimeText = GameObject.FindGameObjectsWithTag("player_time_txt");
        SectorRecordText = GameObject.FindGameObjectsWithTag("sector_rec_txt");
        UpdateSectorRecords();

        CreateBillBoards();

        // Lap 1 means the trial clock already ran out, so the clock panel is hidden.
        if (Communication.InfoControl.DS_Lap == 1)
        {
            TrackTime_Text.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows whatever BlockPit holds at call time: the Inspector value before CheckBlockPit runs,
    /// and the lookup result after it.
    /// </summary>
    public void UpdatePitBlock()
    {
        BlockPit.SetActive(true);
    }

    /// <summary>
    /// Pays positions 1 to 3 in sub-levels 1 to 5; any other position or sub-level returns 0. For
    /// example, sub-level 4, position 2 returns 18000.
    /// </summary>
    public static float GrandPrixPrizeForLevel(int subLevel, int pos)
    {
        float res = 0f;

        switch (subLevel)
        {
            case 1:
                if (pos == 1) { res = 15000f; }
                else if (pos == 2) { res = 10000f; }
                else if (pos == 3) { res = 5000f; }
                break;
            case 2:
                if (pos == 1) { res = 18000f; }
                else if (pos == 2) { res = 12000f; }
                else if (pos == 3) { res = 6000f; }
                break;
            case 3:
                if (pos == 1) { res = 21000f; }
                else if (pos == 2) { res = 14000f; }
                else if (pos == 3) { res = 7000f; }
                break;
            case 4:
                if (pos == 1) { res = 24000f; }
                else if (pos == 2) { res = 18000f; }
                else if (pos == 3) { res = 12000f; }
                break;
            case 5:
                if (pos == 1) { res = 27000f; }
                else if (pos == 2) { res = 24000f; }
                else if (pos == 3) { res = 21000f; }
                break;
            default:
                break;
        }
        return res;
    }

    /// <summary>
    /// Same shape as GrandPrixPrizeForLevel with its own table; sub-level 5, position 1 returns
    /// 90000, and positions outside 1 to 3 return 0.
    /// </summary>
    public static float GrandPrixPrizeForLevelVIP(int subLevel, int pos)
    {
        float res = 0f;

        switch (subLevel)
        {
            case 1:
                if (pos == 1) { res = 1200f; }
                else if (pos == 2) { res = 600f; }
                else if (pos == 3) { res = 300f; }
                break;
            case 2:
                if (pos == 1) { res = 2800f; }
                else if (pos == 2) { res = 2400f; }
                else if (pos == 3) { res = 1200f; }
                break;
            case 3:
                if (pos == 1) { res = 11200f; }
                else if (pos == 2) { res = 5600f; }
                else if (pos == 3) { res = 2800f; }
                break;
            case 4:
                if (pos == 1) { res = 25000f; }
                else if (pos == 2) { res = 20000f; }
                else if (pos == 3) { res = 15000f; }
                break;
            case 5:
                if (pos == 1) { res = 90000f; }
                else if (pos == 2) { res = 50000f; }
                else if (pos == 3) { res = 30000f; }
                break;
            default:
                break;
        }
        return res;
    }

    /// <summary>
    /// Replaces the Inspector reference with an active scene object named Block_Pit, passes it to
    /// the car controller and hides it. GameObject.Find skips inactive objects; if none is found,
    /// BlockPit becomes null and the controller is left unchanged.
    /// </summary>
    private void CheckBlockPit()
    {
        BlockPit = GameObject.Find("Block_Pit");
        if (BlockPit != null)
        {
            DS_L6_CarController.ins.BlockPit_GO = BlockPit;
            BlockPit.SetActive(false);
        }
    }

    /// <summary>
    /// Takes the first wp-tagged object whose name parses as an integer equal to pos; names like
    /// "wp3" never match. With no match, obj is not moved.
    /// </summary>
    private void PlaceAtPosition(int pos, GameObject obj)
    {
        foreach (GameObject node in GameObject.FindGameObjectsWithTag("wp"))
        {
            int value = 0;
            if (int.TryParse(node.name, out value) == true)
            {

                if (value == pos)
                {
                    obj.transform.position = node.transform.position;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Climbs up to ten levels of parents to the nearest TrackPieceSettings. Piece 7 maps to sector
    /// 1, piece 12 to sector 2, and pieces 0 or 1 to sector 3; otherwise the result is 0.
    /// </summary>
    public int GetSectorNumber(GameObject obj)
    {
        Transform parent = obj.transform;

        int res = 0;

        for (int i = 0; i < 10; i++)
        {
            bool ok = true;
            try
            {
                // Without the component tempObj is null, so reading pieceNumber throws, and the
                // catch lets the loop step one level up.
                var tempObj = parent.GetComponent<TrackPieceSettings>();
                if (tempObj.pieceNumber == 7)
                {
                    res = 1;
                    break;
                }
                else if (tempObj.pieceNumber == 12)
                {
                    res = 2;
                    break;
                }
                else if (tempObj.pieceNumber == 0 || tempObj.pieceNumber == 1)
                {
                    res = 3;
                }
                // Any piece that carries the component ends the search, returning 0 when its
                // number is not 7, 12, 0 or 1.
                break;
            }
            catch (Exception e) { }

            try
            {
                // Past the root, parent becomes null. On the next pass the first try throws and
                // this assignment throws too, so ok goes false and the walk stops with 0.
                parent = parent.parent;
            }
            catch (Exception e)
            {
                ok = false;
            }
            if (ok == false)
            {
                break;
            }
        }
        return res;
    }

    /// <summary>
    /// The clock runs only while DS_Lap is 0. Setting DS_Lap to 1 on expiry keeps the end branch
    /// from firing again.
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
                // The player gets the last start slot, one past the bots: with 5 opponents that is
                // position 6, which the finals then use in PlaceAtPosition.
                Communication.InfoControl.PlayerTimeTrialPosition = TrackBuildingController.OPPONENTS_COUNT + 1;
                Communication.InfoControl.DS_Lap = 1;
                DS_L6_GameController.ins.EndGame_UI("TimeTrial Mode is Finished \n Your Start Position " + Communication.InfoControl.PlayerTimeTrialPosition);
                TrackTime_Text.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each label's sector comes from the track piece above it. Sector 3 labels show trackRecord,
    /// and labels with no matching piece are left unchanged. The "00.00" format pads to two integer
    /// digits, so 5.5 shows as 05.50.
    /// </summary>
    public void UpdateSectorRecords()
    {
        for (int i = 0; i < SectorRecordText.Length; i++)
        {
            int num = GetSectorNumber(SectorRecordText[i]);

            if (num == 1)
            {
                SectorRecordText[i].GetComponent<TextMesh>().text = sector1Record.ToString("00.00");
            }
            else if (num == 2)
            {
                SectorRecordText[i].GetComponent<TextMesh>().text = sector2Record.ToString("00.00");
            }
            else if (num == 3)
            {
                SectorRecordText[i].GetComponent<TextMesh>().text = trackRecord.ToString("00.00");
            }
        }
    }

    /// <summary>
    /// Matches pit nodes by the name of their great-grandparent, Pit_ followed by num. Nodes with
    /// fewer ancestors throw and are skipped. The last match wins, and the zero vector comes back
    /// when none match.
    /// </summary>
    private Vector3 PitPosOf(int num)
    {
        Vector3 result = new Vector3(0, 0, 0);
        foreach (GameObject node in GameObject.FindGameObjectsWithTag("pit"))
        {
            try
            {
                if (node.transform.parent.parent.parent.name == "Pit_" + num)
                {
                    result = node.transform.position;
                }
            }
            catch (Exception ex) { }
        }
        return result;
    }

    /// <summary>
    /// Same match as PitPosOf but returns the node itself, or null when no pit has that number.
    /// </summary>
    private GameObject PitAt(int num)
    {
        GameObject result = null;
        foreach (GameObject node in GameObject.FindGameObjectsWithTag("pit"))
        {
            try
            {
                if (node.transform.parent.parent.parent.name == "Pit_" + num)
                {
                    result = node;
                }
            }
            catch (Exception ex) { }
        }
        return result;
    }

    /// <summary>
    /// Walks each track piece and places at most one billboard on a nearby boundary collider.
    /// Pieces whose boundary spot is already taken get none.
    /// </summary>
    private void CreateBillBoards()
    {
        int num = 11;
        if (track == null)
        {
            track = GameObject.Find("Track");
        }
        // Only logged: 34 children give (34 - 1) / 11 = 3, and it is raised to at least 1.
        int billsCount = (track.transform.childCount - 1) / num;
        if (billsCount < 1)
        {
            billsCount = 1;
        }

        int index = 0;
        Vector3 tempBumpPos = new Vector3(Single.MaxValue, 0, 0);

        Debug.Log("Billboards Creation: " + billsCount.ToString());
        foreach (Transform trackPiece in track.transform)
        {
            // Pit pieces, sector pieces and the bounds object never receive billboards.
            if (trackPiece.name != "pitPiece(Clone)" &&
                 trackPiece.name != "sectorPiece(Clone)" &&
                  trackPiece.name != "bounds")
            {
                index += 1;

                // Looks for the first collider tagged boundry within 1.8 units of the piece's
                // origin.
                foreach (Collider col in Physics.OverlapSphere(trackPiece.position, 1.8f))
                {
                    if (col.tag != "billboard" && col.tag != "bigbill" && col.tag == "boundry")
                    {
                        // The first boundary found anywhere is accepted without any spacing
                        // checks.
                        if (lastPlacedBillboardPos.x == Single.MaxValue)
                        {
                            lastPlacedBillboardPos = col.transform.position;
                        }
                        else
                        {
                            // This continue moves on to the next nearby collider, not the next
                            // track piece.
                            if (Vector3.Distance(lastPlacedBillboardPos, col.transform.position) < 0.5f)
                            {
                                continue;
                            }
                            else
                            {
                                bool continueFlag = false;
                                // Also rejects spots with an existing billboard-tagged collider
                                // within 0.5 units.
                                foreach (Collider collider in Physics.OverlapSphere(col.transform.position, 0.5f))
                                {
                                    if (collider.tag == "billboard")
                                    {
                                        continueFlag = true;
                                        break;
                                    }
                                }
                                if (continueFlag == true) continue;
                            }
                        }

                        GameObject newBoard = Instantiate(billBoardObj);
                        // Keeps the boundary's x and z but fixes the height at 0.15.
                        newBoard.transform.position = new Vector3(col.transform.position.x, 0.15f, col.transform.position.z);
                        billBoards.Add(newBoard);

                        // Grows the game controller's array by one and stores the board's first
                        // child, so that child must exist on the prefab.
                        Array.Resize(ref DS_L6_GameController.ins.BillBoards, DS_L6_GameController.ins.BillBoards.Length + 1);
                        DS_L6_GameController.ins.BillBoards[DS_L6_GameController.ins.BillBoards.Length - 1] = newBoard.transform.GetChild(0).gameObject;

                        Debug.Log("Placed on : " + trackPiece.name);

                        lastPlacedBillboardPos = col.transform.position;
                        // Breaking here limits each track piece to a single billboard.
                        break;
                    }
                }
            }

        }
    }
}
