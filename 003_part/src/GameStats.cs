/*
 * Records race statistics for one game session and turns them into a JSON payload. Per-lap
 * counters live in `lapInfo`, a lap-number-to-dictionary map whose values are kept as strings.
 * Reward entries go into the flat `rewards` list, and a few scalar race fields sit on the object
 * directly. Almost every per-lap recorder calls `CheckLap` first, so that `IncInt` finds the lap's
 * inner dictionary. Some recorders also bump a shared total: moves per lap (except at level 5),
 * strategy parts used, or total crashes. `saveDataToMemory` and `loadDataFromMemory` round-trip
 * only `lapInfo` through a binary file, and `ToJson` combines everything with values from
 * `Communication.InfoControl`.
 */
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Unity's serializer does not handle Dictionary fields, so `lapInfo` outlives the session only
/// through `saveDataToMemory` and `loadDataFromMemory`.
/// </summary>
[System.Serializable]
public class GameStats
{
   /// <summary>
   /// Starts at 1. When it equals 5, driving straight, turns, lane shifts and rear position no
   /// longer add to the moves-per-lap counter.
   /// </summary>
   public int level = 1;
    public int SubLevel;
    public int trackID;
    public int lap_position;
    /// <summary>
    /// `ToJson` writes this value twice, under "level_reward" and under
    /// `KEY_CHASECREDITS_ON_COMPLETE`, both with invariant culture.
    /// </summary>
    public float levelComplete_reward;
    /// <summary>
    /// `ToJson` formats this with the invariant culture, so the decimal point is always '.'
    /// whatever the device locale.
    /// </summary>
    public float Race_Lap_Time;
    public float Fuel_Units_Left;


    /// <summary>
    /// Outer key is the lap number passed by callers; inner key is a stat name and the value is
    /// text. Counters are re-parsed with `int.Parse` on every increment, so a non-integer value
    /// under a counter key makes the next `IncInt` or `TotalMoves` throw. Sector and lane records
    /// are stored as float text instead.
    /// </summary>
    public Dictionary<int, Dictionary<string, string>> lapInfo = new Dictionary<int, Dictionary<string, string>>();

    /// <summary>
    /// A list rather than a dictionary, so the same key may appear many times. Two
    /// `AddLevelPassedCredit(50)` calls give two separate entries, not one entry of 100, and
    /// nothing in this class clears the list.
    /// </summary>
    public List<KeyValuePair<string, float>> rewards = new List<KeyValuePair<string, float>>();

    /// <summary>
    /// Keys used only for entries in the `rewards` list, never inside `lapInfo`.
    /// </summary>
    private string KEY_REWARD_CHASE_CREDITS = "rewarded_chasecredits";
    private string KEY_SUCCESS_MOVE_COUNT = "success_move";
    private string KEY_PASSING_BY_BILL_BOARD = "passing_by_billboard";
    private string KEY_LEVEL_PASSED = "level_passed";

    /// <summary>
    /// These keys are written only as top-level fields by `ToJson`.
    /// </summary>
    private string KEY_TOTAL_BALANCE = "total_balance";
    private string KEY_RACE_TIME = "personal_lap_record";
    private string KEY_FUEL_UNITS_LEFT = "fuel_units_left";
    /// <summary>
    /// Shared by `AddMovesCountLap`, `AddMovePerLap`, `GetMovesPerLap` and `TotalMoves`; the
    /// movement recorders also feed it unless `level` is 5.
    /// </summary>
    private string KEY_MOVES_PER_LAP = "moves_per_lab";
    private string KEY_CHASECREDITS_ON_COMPLETE = "on_complete_level_reward";
    private string KEY_BOOTCAMP_POINTS = "bootcamp_purchasePoints";

    /// <summary>
    /// Movement counters. Apart from top views and mirrors, each movement recorder also adds one
    /// move to the lap when `level` is not 5.
    /// </summary>
    private string KEY_SPEED_UP = "speed_up";
    private string KEY_BRAKE_DOWN = "brake_downs";
    private string KEY_DRIVING_STRAIGHT = "driving_straight";
    private string KEY_TURNS = "turns";
    private string KEY_LANESHIFTS = "lanes_shifts";

    private string KEY_REAR_POSITION = "rear_position"; 
    private string KEY_MIRRORS_TOUCHED = "mirrors_touched";
    private string KEY_TOP_VIEWS = "top_views";

    /// <summary>
    /// Strategy-part counters. Each recorder for one of these also increments `KEY_STRAT_PART_USED`
    /// through `Add_TOTAL_STRATPART`.
    /// </summary>
    private string KEY_REPAIR_MOTOR = "repair_motor";
    private string KEY_SPARE_TANK = "spare_tank";
    private string KEY_WEATHER_PART = "weather_part";
    private string KEY_REMOVE_CURB = "remove_curb";
    private string KEY_DOUBLE_TURN = "double_turn";
    private string KEY_GEAR_TURN = "gear_turn";
    private string KEY_TURBO_SPEED = "turbo_speed";
    private string KEY_TURBO_BRAKE = "turbo_brake";
    private string KEY_EXTRA_TURN = "extra_turn";
    private string KEY_STRAT_PART_USED = "start_parts_used";

    /// <summary>
    /// Holds the maximum gear seen in a lap, not a count.
    /// </summary>
    private string KEY_HIGHEST_GEAR = "highest_gear";

    private string KEY_PITLANE_CRASHES = "no_of_pitlane_crashes";
    private string KEY_REFUELING = "no_of_refueling";
    private string KEY_CHANGING_TIRES = "no_of_changing_tires";
    private string KEY_REPAIRINGMOTOR = "no_of_reparing_motor";
    private string KEY_RUN_DRY = "running_dry";

    private string KEY_TOP_BILLBOARDS_PASSED = "TopBillboardsPassed";
    private string KEY_SMALL_BILLBOARDS_PASSED = "SmallBillboardsPassed";
    private string KEY_PIT_STOPS = "pitstops";
    private string KEY_ABANDING_GAME = "AbandingGame";
    private string KEY_REENTRIES_IN_APP = "re_entries_game";

    /// <summary>
    /// Crash counters. These, together with pit-lane and time-trial crashes, also raise
    /// `KEY_CRASHES` through `AddTotalCrash`.
    /// </summary>
    private string KEY_CRASH_WITH_ROBOT = "crashed_into_robot";
    private string KEY_CRASH_WITH_HUMAN = "crashed_into_human";
    private string KEY_CRASH_WITH_CURB = "crashes_into_curb";

    private string KEY_FIRST_PLACE_RACE = "FirstPlacesInRace";
    private string KEY_SECOND_PLACE_RACE = "SecondPlacesInRace";
    private string KEY_THIRD_PLACE_RACE = "ThirdPlacesInRace";
    private string KEY_FOURTH_PLACE_RACE = "FourthPlaceInRace";
    private string KEY_FIFTH_PLACE_RACE = "FifthPlaceInRace";
    private string KEY_SIXTH_PLACE_RACE = "SixthPlaceInRace";

    private string KEY_SPONSOR_CUPS_PLAYED = "SponsorCupsPlayed";
    private string KEY_TEAM_CUPS_PLAYED = "TeamCupsPlayed";
    private string KEY_DRIVER_CUPS_PLAYED = "DriverCupsPlayed";
    private string KEY_PRO_CUPS_PLAYED = "ProCupsPlayed";
    private string KEY_DISTRICT_CUPS_PLAYED = "DistrictCupsPlayed";
    private string KEY_REGION_CUPS_PLAYED = "RegionCupsPlayed";
    private string KEY_NATION_CUPS_PLAYED = "NationCupsPlayed";

    /// <summary>
    /// Sector and lane record values are overwritten on each call, not summed.
    /// </summary>
    private string KEY_SECTOR_1_RECORD = "sector_1_records_set";
    private string KEY_SECTOR_2_RECORD = "sector_2_records_set";
    private string KEY_SECTOR_3_RECORD = "sector_3_records_set";
    private string KEY_LANE_RECORDS = "lane_records_set";

    private string KEY_LANE_TOKEN_PLACE = "LaneTokenPlaced";

    private string KEY_TURNS_MISSED = "TurnsMissed";
    private string KEY_ADS_SHOWN = "AdsShown";
    private string KEY_HIGHEST_AVERAGE_SPEED_IN_RACE = "highest_average_speed_race";
    private string KEY_CRASHES = "crashes";
    private string KEY_POLE_POSITION_GAINED = "pole_positions";
    private string KEY_SECOND_START_POSITION = "SecondStartPositions";
    private string KEY_THIRD_START_POSITION = "ThirdStartPositions";
    private string KEY_FOURTH_START_POSITION = "FourthStartPositions";
    private string KEY_FIFTH_START_POSITION = "FifthStartPositions";
    private string KEY_SIXTH_START_POSITION = "SixthStartPositions";
    private string KEY_MOVES_IN_TIME_TRIAL_LAP = "MoveInTimeTrialLap";
    private string KEY_HIGHEST_AVERAGE_SPEED_IN_TIME_TRIAL = "HighestAverageSpeeDTimeTrail";
    private string KEY_CRASHES_TIME_TRIAL = "CrashesInTimeTrial";
    private string KEY_BET_PLACED = "Bet_Placed";

    private string KEY_IN_LEVEL_1_BEFORE_PASSING = "InLevel1BeforePassing";
    private string KEY_IN_LEVEL_2_BEFORE_PASSING = "InLevel2BeforePassing";
    private string KEY_IN_LEVEL_3_BEFORE_PASSING = "InLevel3BeforePassing";
    private string KEY_IN_LEVEL_4_BEFORE_PASSING = "InLevel4BeforePassing";
    private string KEY_IN_LEVEL_5_BEFORE_PASSING = "InLevel5BeforePassing";
    private string KEY_ENTRIES_IN_LEVEL_6 = "EntriesInLevel6";
    private string KEY_ENTRIES_IN_LEVEL_7 = "EntriesInLevel7";

    private string KEY_TICKETS_BOUGHT_TO_PRO_CUPS = "TicketsBoughtToProCups";
    private string KEY_TICKETS_BOUGHT_TO_DISTRICT_CUPS = "TicketsBoughtToDistrictCups";

    private string KEY_TICKETS_BOUGHT_TO_REGION_CUPS = "TicketsBoughtToRegionCups";

    private string KEY_TICKETS_BOUGHT_TO_DTC_CUPS = "TicketsBoughtToDTCoCups";

    private string KEY_TICKETS_BOUGHT_TO_NATION_CUPS = "TicketsBoughtToNationCups";

    private string KEY_FIBETCO_ENTRIES = "FibetcoEntries";
    private string KEY_BETTINGS_WON_IN_GP = "BettingsWonInGP";
    private string KEY_OVER_ALL_PLAYER_RANKING = "OverAllPlayerRanking";
    private string KEY_HIGHEST_ACCUMULATED_WINNINGS_IN_CHASE_CREDIT = "HighestAccumulatedWinningsInChaseCredit";
    private string KEY_RANK_IN_NATION_CUP = "RankInNationCup";
    private string KEY_HIGHEST_GRINDING = "HighestGrinding";
    private string KEY_BEST_EVENT_TEAM = "BestEventTeam";
    private string KEY_BEST_SPONSOR_TEAM = "BestSponsorTeam";

    public string token;
    private void Start()
    {
        token = Communication.InfoControl.UserToken;
    }

    public void AddBootcampPurchasePoints(int points)
    {

    }

    /// <summary>
    /// The int credit widens to float implicitly, so 25 is stored as 25f.
    /// </summary>
    public void AddRewardedChaseCredits(int credits)
    {
        rewards.Add(new KeyValuePair<string, float>(KEY_REWARD_CHASE_CREDITS, credits));
    }

    public void AddSuccessMoveCredit(int credit)
    {
        rewards.Add(new KeyValuePair<string, float>(KEY_SUCCESS_MOVE_COUNT, credit));
    }

    public void AddPassingByBillBoardCredit(int credit)
    {
        rewards.Add(new KeyValuePair<string, float>(KEY_PASSING_BY_BILL_BOARD, credit));
    }

    public void AddLevelPassedCredit(int credit)
    {
        rewards.Add(new KeyValuePair<string, float>(KEY_LEVEL_PASSED, credit));
    }

    /// <summary>
    /// Adds `Moves` in one step rather than 1. A negative argument lowers the stored count.
    /// </summary>
    public void AddMovesCountLap(int lapNum, int Moves)
    {
        Debug.Log("Adding KEY_MOVES_PER_LAP");
        CheckLap(lapNum);
        IncInt(lapNum, KEY_MOVES_PER_LAP, Moves);
    }

    /// <summary>
    /// Relies on the default `val` of 1 in `IncInt`.
    /// </summary>
    public void AddMovePerLap(int lapNum)
    {
        Debug.Log("Adding KEY_MOVES_PER_LAP");
        CheckLap(lapNum);
        IncInt(lapNum, KEY_MOVES_PER_LAP);
    }

    // Get Move Per laps from laps
    public int GetMovesPerLap(int lapNum)
    {
        // Returns 0 when the lap or its move counter is absent, and unlike the recorders it never
        // creates a lap entry.
        int retVal = 0;
        if (lapInfo.ContainsKey(lapNum) && lapInfo[lapNum].ContainsKey(KEY_MOVES_PER_LAP))
        {
            retVal = int.Parse(lapInfo[lapNum][KEY_MOVES_PER_LAP]);
        }
        return retVal;
    }

    /// <summary>
    /// Moves count lap calculation
    /// </summary>
    /// <returns></returns>
    public int TotalMoves()
    {
        // Sums move counters over every lap. Laps without the key add nothing, so two laps holding
        // "3" and "5" give 8.
        int val = 0;
        foreach(KeyValuePair<int, Dictionary<string, string>> lap in lapInfo)
        {
            if (lap.Value.ContainsKey(KEY_MOVES_PER_LAP))
            {
                val += int.Parse(lap.Value[KEY_MOVES_PER_LAP]);
            }
        }
        return val;
    }

    public void AddSpeedUp(int lapNum)
    {
        Debug.Log("Adding speed up");
        CheckLap(lapNum);
        IncInt(lapNum, KEY_SPEED_UP, 1);
    }

    public void AddBrakeDown(int lapNum)
    {
        Debug.Log("Adding brake down");
        CheckLap(lapNum);
        IncInt(lapNum, KEY_BRAKE_DOWN, 1);
    }

    /// <summary>
    /// Each call raises both `driving_straight` and the lap's move count. At level 3, two calls on
    /// lap 1 store "2" under each key; at level 5 the moves key is never created.
    /// </summary>
    public void AddDrivingStraight(int lapNum)
    {
        Debug.Log("Adding straight");
        CheckLap(lapNum);
        IncInt(lapNum, KEY_DRIVING_STRAIGHT, 1);
        
        // The level check comes after the specific counter, so level 5 still records the straight
        // itself.
        if (level != 5)
        {
            AddMovePerLap(lapNum);
            
        }
    }

    /// <summary>
    /// Same pattern as `AddDrivingStraight`: one turn counted, plus one move unless `level` is 5.
    /// </summary>
    public void AddTurns(int lapNum)
    {
        
        Debug.Log("Adding turn");
        CheckLap(lapNum);
        IncInt(lapNum, KEY_TURNS, 1);
        
        if(level != 5)
            AddMovePerLap(lapNum);
    }

    public void AddLaneShifts(int lapNum)
    {
        Debug.Log("Adding Lane Shift");
        CheckLap(lapNum);
        IncInt(lapNum, KEY_LANESHIFTS, 1);
        if (level != 5)
            AddMovePerLap(lapNum);
    }
    /// <summary>
    /// Rear position is counted as a move as well, again except at level 5.
    /// </summary>
    public void AddRearPosition(int lapNum)
    {
        Debug.Log("Adding rear position");
        CheckLap(lapNum);
        IncInt(lapNum, KEY_REAR_POSITION, 1);
        if (level != 5)
            AddMovePerLap(lapNum);
    }

    /// <summary>
    /// Calls the external datapoint before recording. Touching mirrors does not add to the move
    /// count.
    /// </summary>
    public void AddMirrorsTouched(int lapNum)
    {
        Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(94);
        Debug.Log("Adding mirror touched");
        CheckLap(lapNum);
        IncInt(lapNum, KEY_MIRRORS_TOUCHED, 1);
    }

    public void AddTopViews(int lapNum)
    {
        Debug.Log("Adding top views");
        CheckLap(lapNum);
        IncInt(lapNum, KEY_TOP_VIEWS, 1);
    }
    
    /// <summary>
    /// Keeps the larger of Gear_No and what is already stored. Gear 3
    /// then gear 4 in the same lap store "4".
    /// </summary>
    public void AddHighestGearInRace(int lapNum,int Gear_No)
    {
        CheckLap(lapNum);
        // The short-circuit `||` means `int.Parse` runs only when a value already exists. The
        // first gear reported for a lap is always stored.
        if (!lapInfo[lapNum].ContainsKey(KEY_HIGHEST_GEAR) || Gear_No > int.Parse(lapInfo[lapNum][KEY_HIGHEST_GEAR]))
            lapInfo[lapNum][KEY_HIGHEST_GEAR] = Gear_No.ToString();
    }
    /// <summary>
    /// Shared total read by `GetTotalStratpartsUsed`; every strategy-part recorder below calls it
    /// after its own counter.
    /// </summary>
    public void Add_TOTAL_STRATPART(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_STRAT_PART_USED, 1);
    }
    /// <summary>
    /// Writes under `KEY_SPARE_TANK`. `AddExtraFuel` then `AddTurboSpeed` on lap 2 leaves
    /// spare_tank "1", turbo_speed "1" and start_parts_used "2".
    /// </summary>
    public void AddExtraFuel(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_SPARE_TANK, 1);
        Add_TOTAL_STRATPART(lapNum);
    }

    public void AddWeatherPart(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_WEATHER_PART, 1);
        Add_TOTAL_STRATPART(lapNum);
    }

    public void AddRemoveCurb(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_REMOVE_CURB, 1);
        Add_TOTAL_STRATPART(lapNum);
    }

    public void AddDoubleTurn(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_DOUBLE_TURN, 1);
        Add_TOTAL_STRATPART(lapNum);
    }

    public void AddGearTurn(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_GEAR_TURN, 1);
        Add_TOTAL_STRATPART(lapNum);
    }

    public void AddTurboSpeed(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_TURBO_SPEED, 1);
        Add_TOTAL_STRATPART(lapNum);
    }
    public void AddTurboBrake(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_TURBO_BRAKE, 1);
        Add_TOTAL_STRATPART(lapNum);
    }

    public void AddExtraTurn(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_EXTRA_TURN, 1);
        Add_TOTAL_STRATPART(lapNum);
    }

    public void AddRepairMotor(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_REPAIR_MOTOR, 1);
        Add_TOTAL_STRATPART(lapNum);
    }

    /// <summary>
    /// Raises the lap's total crash count. Each specific crash recorder already calls this, so
    /// calling both for one event counts it twice.
    /// </summary>
    public void AddTotalCrash(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_CRASHES, 1);
    }

    public void AddHighestAvgSpeed(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_REFUELING, 1);
    }

    public void AddRunDry(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_RUN_DRY, 1);
    }

    public void AddTopBillboardsPassed(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_TOP_BILLBOARDS_PASSED, 1);
    }

    public void AddSmallBillboardsPAssed(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_SMALL_BILLBOARDS_PASSED, 1);
    }

    public void AddPitstops(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_PIT_STOPS, 1);
    }


    /// <summary>
    /// One robot crash on lap 1 stores crashed_into_robot "1" and crashes "1".
    /// </summary>
    public void AddCrashedIntoRobot(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_CRASH_WITH_ROBOT, 1);
        AddTotalCrash(lapNum);
    }

    public void AddCrashedIntoHuman(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_CRASH_WITH_HUMAN, 1);
        AddTotalCrash(lapNum);
    }

    public void AddCrashedIntoCurb(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_CRASH_WITH_CURB, 1);
        AddTotalCrash(lapNum);
    }

    /// <summary>
    /// Placing and start-position counters are stored under whatever `lapNum` the caller passes,
    /// like every other per-lap stat.
    /// </summary>
    public void AddFirstPlaceRace(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_FIRST_PLACE_RACE, 1);
    }

    public void AddSecondPlaceRace(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_SECOND_PLACE_RACE, 1);
    }

    public void AddThirdPlaceRace(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_THIRD_PLACE_RACE, 1);
    }

    public void AddFourthPlaceRace(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_FOURTH_PLACE_RACE, 1);
    }

    public void AddFifthPlaceRace(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_FIFTH_PLACE_RACE, 1);
    }

    public void AddSixthPlaceRace(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_SIXTH_PLACE_RACE, 1);
    }

    /// <summary>
    /// Cup, ticket, level-entry and ranking counters below all add 1 per call to the given lap.
    /// </summary>
    public void AddSponsorCupsPlayed(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_SPONSOR_CUPS_PLAYED, 1);
    }

    public void AddTeamCupsPlayed(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_TEAM_CUPS_PLAYED, 1);
    }

    public void AddDriverCupsPlayed(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_DRIVER_CUPS_PLAYED, 1);
    }
    public void AddProCupsPlayed(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_PRO_CUPS_PLAYED, 1);
    }
    public void AddDistrictCupsPlayed(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_DISTRICT_CUPS_PLAYED, 1);
    }
    public void AddRegionCupsPlayed(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_REGION_CUPS_PLAYED, 1);
    }
    public void AddNationCupsPlayed(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_NATION_CUPS_PLAYED, 1);
    }

    /// <summary>
    /// Overwrites rather than keeping a best value: 12.5 then 13.1 leaves "13.1". `ToString` uses
    /// the current culture here, unlike the invariant formatting in `ToJson`.
    /// </summary>
    public void AddSector1Record(int lapNum, float record)
    {
        CheckLap(lapNum);
        if (lapInfo[lapNum].ContainsKey(KEY_SECTOR_1_RECORD))
        {
            lapInfo[lapNum][KEY_SECTOR_1_RECORD] = record.ToString();
        }
        else
        {
            lapInfo[lapNum].Add(KEY_SECTOR_1_RECORD, record.ToString());
        }
    }

    public void AddSector2Record(int lapNum, float record)
    {
        CheckLap(lapNum);
        if (lapInfo[lapNum].ContainsKey(KEY_SECTOR_2_RECORD))
        {
            lapInfo[lapNum][KEY_SECTOR_2_RECORD] = record.ToString();
        }
        else
        {
            lapInfo[lapNum].Add(KEY_SECTOR_2_RECORD, record.ToString());
        }
    }

    public void AddSector3Record(int lapNum, float record)
    {
        CheckLap(lapNum);
        if (lapInfo[lapNum].ContainsKey(KEY_SECTOR_3_RECORD))
        {
            lapInfo[lapNum][KEY_SECTOR_3_RECORD] = record.ToString();
        }
        else
        {
            lapInfo[lapNum].Add(KEY_SECTOR_3_RECORD, record.ToString());
        }
    }

    /// <summary>
    /// Same overwrite rule as the sector records; `GetLaneTime` reads this value back.
    /// </summary>
    public void AddLaneRecord(int lapNum, float record)
    {
        CheckLap(lapNum);
        if (lapInfo[lapNum].ContainsKey(KEY_LANE_RECORDS))
        {
            lapInfo[lapNum][KEY_LANE_RECORDS] = record.ToString();
        }
        else
        {
            lapInfo[lapNum].Add(KEY_LANE_RECORDS, record.ToString());
        }
    }

    public float GetLaneTime(int lapNum)
    {
        // Starts at 0 so that a missing lap or key, or text that fails to parse, all return 0.
        float  RecordTime= 0f;
        if (lapInfo.ContainsKey(lapNum) && lapInfo[lapNum].ContainsKey(KEY_LANE_RECORDS))
        {
            // `TryParse` without a culture argument uses the current culture, the same one
            // `AddLaneRecord`'s `ToString` used.
            float.TryParse(lapInfo[lapNum][KEY_LANE_RECORDS],out  RecordTime);
           
        }
        return RecordTime;
    }

    /// <summary>
    /// Pit-stop service counters below each add 1 per call. Only pit-lane crashes also feed the
    /// crash total.
    /// </summary>
    public void AddRefueling(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_REFUELING, 1);
    }

    public void AddChangingTires(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_CHANGING_TIRES, 1);
    }

    public void AddRepairingMotor(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_REPAIRINGMOTOR, 1);
    }

    public void AddPitLaneCrashes(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_PITLANE_CRASHES, 1);
        AddTotalCrash(lapNum);
    }

    /// <summary>
    /// Adds `Speed` to any stored value, so calls with 80 and then 90 on one lap store "170".
    /// </summary>
    public void AddHighestAverageSpeedInRace(int lapNum, int Speed)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_HIGHEST_AVERAGE_SPEED_IN_RACE, Speed);
    }

    /// <summary>
    /// The given position is added to the stored value rather than replacing it.
    /// </summary>
    public void AddPolePositionGained(int lapNum, int position)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_POLE_POSITION_GAINED, position);
    }

    public void AddSecondStartPosition(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_SECOND_START_POSITION, 1);
    }

    public void AddThirdStartPosition(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_THIRD_START_POSITION, 1);
    }

    public void AddFourthStartPosition(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_FOURTH_START_POSITION, 1);
    }
    public void AddFifthStartPosition(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_FIFTH_START_POSITION, 1);
    }
    public void AddSixthStartPosition(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_SIXTH_START_POSITION, 1);
    }
    public void AddMoveInTimeTrialLap(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_MOVES_IN_TIME_TRIAL_LAP, 1);
    }
    public void AddHighestAverageSpeedInTimeTrial(int lapNum, int Speed)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_HIGHEST_AVERAGE_SPEED_IN_TIME_TRIAL, Speed);
    }
    /// <summary>
    /// A time-trial crash also counts toward `KEY_CRASHES`, so `GetTotalCrashes` includes it.
    /// </summary>
    public void AddCrashesInTimeTrial(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_CRASHES_TIME_TRIAL, 1);
        AddTotalCrash(lapNum);
    }
    public void AddLaneTokenPlace(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_LANE_TOKEN_PLACE, 1);
    }
    public void AddTurnsMissed(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_TURNS_MISSED, 1);
    }
    public void AddADSShown(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_ADS_SHOWN, 1);
    }
    public void AddInLevel1BeforePassing(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_IN_LEVEL_1_BEFORE_PASSING, 1);
    }
    public void AddInLevel2BeforePassing(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_IN_LEVEL_2_BEFORE_PASSING, 1);
    }
    public void AddInLevel3BeforePassing(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_IN_LEVEL_3_BEFORE_PASSING, 1);
    }
    public void AddInLevel4BeforePassing(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_IN_LEVEL_4_BEFORE_PASSING, 1);
    }
    public void AddInLevel5BeforePassing(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_IN_LEVEL_5_BEFORE_PASSING, 1);
    }
    public void AddEntriesInLevel6(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_ENTRIES_IN_LEVEL_6, 1);
    }
    public void AddEntriesInLevel7(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_ENTRIES_IN_LEVEL_7, 1);
    }
    public void AddTicketsBoughtToProCups(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_TICKETS_BOUGHT_TO_PRO_CUPS, 1);
    }
    public void AddTicketsBoughtToDistrictCups(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_TICKETS_BOUGHT_TO_DISTRICT_CUPS, 1);
    }
    public void AddTicketsBoughtToRegionCups(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_TICKETS_BOUGHT_TO_REGION_CUPS, 1);
    }
    public void AddTicketsBoughtToDTCCups(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_TICKETS_BOUGHT_TO_DTC_CUPS, 1);
    }
    public void AddTicketsBoughtToNationCups(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_TICKETS_BOUGHT_TO_NATION_CUPS, 1);
    }
    public void AddFibetcoEntries(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_FIBETCO_ENTRIES, 1);
    }
    public void AddBettingsWonInGP(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_BETTINGS_WON_IN_GP, 1);
    }
    public void AddBetPlaceEvent(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_BET_PLACED, 1);
    }

    public void AddOverAllPlayerRanking(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_OVER_ALL_PLAYER_RANKING, 1);
    }

    public void AddHighestAccumualtedWinningsInChaseCredit(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_HIGHEST_ACCUMULATED_WINNINGS_IN_CHASE_CREDIT, 1);
    }
    public void AddRankInNationCup(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_RANK_IN_NATION_CUP, 1);
    }
    public void AddHighestGrinding(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_HIGHEST_GRINDING, 1);
    }
    public void AddBestEventTeam(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_BEST_EVENT_TEAM, 1);
    }
    public void AddBestSponsorTeam(int lapNum)
    {
        CheckLap(lapNum);
        IncInt(lapNum, KEY_BEST_SPONSOR_TEAM, 1);
    }

    /// <summary>
    /// Precondition: `lapInfo` must already hold `lapNum`, otherwise the indexer throws
    /// `KeyNotFoundException`. `CheckLap` is private, so outside callers first go through a
    /// recorder or `AddInfo`. A missing key starts at `val`, so the first call stores "1" and a
    /// later call on "4" stores "5".
    /// </summary>
    public void IncInt(int lapNum, string key, int val = 1)
    {
        Debug.Log("lapNum: " + lapNum + ", key: " + key + ", val: " + val);
        if (lapInfo[lapNum].ContainsKey(key))
        {
            // Throws if the stored text is not an integer, for example a float record or free text
            // written by `AddInfo`.
            int tmp = int.Parse(lapInfo[lapNum][key]);
            lapInfo[lapNum][key] = (tmp + val).ToString();
            Debug.Log("<color=#665c00>Something Happened!</color>" + key + " added!");
        }
        else
        {
            lapInfo[lapNum].Add(key, val.ToString());
            Debug.Log("<color=#00ffc8>GameStat Added.</color> Key: " + key + " Value: " + val.ToString());
        }
    }

    /// <summary>
    /// Stores the raw string, replacing any earlier value. Writing non-numeric text under a counter
    /// key makes later `IncInt` calls on that key throw.
    /// </summary>
    public void AddInfo(int lapNum, string key, string val)
    {
        CheckLap(lapNum);
        if (lapInfo[lapNum].ContainsKey(key))
        {
            lapInfo[lapNum][key] = val;
            Debug.Log("<color=#ffbb00>Something Happened!</color>" + key + " added!");
        }
        else
        {
            lapInfo[lapNum].Add(key, val);
            Debug.Log("<color=#00ffc8>GameStat Added Info</color> Key: " + key + " Value: " + val);
        }
    }

    private void CheckLap(int lapNum)
    {
        // Creates an empty stat dictionary only when the lap is new. Existing lap data is never
        // replaced.
        if (!lapInfo.ContainsKey(lapNum))
        {
            lapInfo.Add(lapNum, new Dictionary<string, string>());
        }
    }

    public void saveDataToMemory()
    {
        // `File.Create` truncates any previous file, so each save fully replaces the last. Only
        // `lapInfo` is written; `rewards` and the scalar fields are not.
        FileStream file = File.Create(Application.persistentDataPath + "/chaseraceGameStats.cr");
        BinaryWriter writer = new BinaryWriter(file);
        // File layout: Int32 lap count. Then, for each lap, Int32 lap number and Int32 entry
        // count. Then, for each entry, a length-prefixed key string, a presence bool, and the
        // value string when present.
        writer.Write(lapInfo.Count);
        foreach (KeyValuePair<int, Dictionary<string, string>> lap in lapInfo)
        {
            writer.Write(lap.Key);
            writer.Write(lap.Value.Count);
            foreach (KeyValuePair<string, string> info in lap.Value)
            {
                writer.Write(info.Key);
                // The presence flag lets null values round-trip, because `BinaryWriter` cannot
                // write a null string.
                writer.Write(info.Value != null);
                if (info.Value != null)
                {
                    writer.Write(info.Value);
                }
            }
        }
        writer.Close();
        file.Close();
        Debug.Log("file Saved!");
    }
    public void loadDataFromMemory()
    {
        //Check if the file exist
        if (File.Exists(Application.persistentDataPath + "/chaseraceGameStats.cr"))
        {
            Debug.Log("file exists!");
            // Reads fields in exactly the order `saveDataToMemory` writes them. Any change to one
            // side must be mirrored in the other.
            FileStream file = File.Open(Application.persistentDataPath + "/chaseraceGameStats.cr", FileMode.Open);
            BinaryReader reader = new BinaryReader(file);
            Dictionary<int, Dictionary<string, string>> loaded = new Dictionary<int, Dictionary<string, string>>();
            int lapCount = reader.ReadInt32();
            for (int i = 0; i < lapCount; i++)
            {
                int lapNum = reader.ReadInt32();
                int infoCount = reader.ReadInt32();
                Dictionary<string, string> info = new Dictionary<string, string>();
                for (int j = 0; j < infoCount; j++)
                {
                    string key = reader.ReadString();
                    // Reads the value string only when the flag is true, which restores nulls
                    // written by the save.
                    string val = reader.ReadBoolean() ? reader.ReadString() : null;
                    // Indexer assignment instead of `Add`, so a repeated key in the file keeps its
                    // last value instead of throwing.
                    info[key] = val;
                }
                loaded[lapNum] = info;
            }
            // Replaces `lapInfo` wholesale rather than merging. This happens only after the whole
            // file is read, so a truncated file throws `EndOfStreamException` before the existing
            // data is touched.
            this.lapInfo = loaded;
            reader.Close();
            file.Close();
            Debug.Log("rawDataList got values from the file!");
            Debug.Log("Showing values of list that is got!");
        }
        else
            Debug.Log("File does not exists!");
    }

    public string ToJson()
    {
        // Builds the JSON by concatenation. Top-level fields come first, then a "lapInfo" object
        // keyed by lap number, then a "rewards" array. Balance, boot-camp points and token are
        // read from `Communication.InfoControl` at call time.
        string json =
            "{" +
            keyVal(KEY_TOTAL_BALANCE, Communication.InfoControl.ChaseCredits.ToString()) +
            "," + keyVal("level", level.ToString()) 
            +"," +keyVal("SubLevel", SubLevel.ToString())
            +"," + keyVal("trackID", trackID.ToString()) 
            + "," + keyVal("lap_position", lap_position.ToString())
            + "," + keyVal("level_reward", levelComplete_reward.ToString(CultureInfo.InvariantCulture))
            + "," + keyVal(KEY_RACE_TIME, Race_Lap_Time.ToString(CultureInfo.InvariantCulture))
            +"," + keyVal(KEY_FUEL_UNITS_LEFT, Fuel_Units_Left.ToString(CultureInfo.InvariantCulture))
            + "," + keyVal(KEY_CHASECREDITS_ON_COMPLETE, levelComplete_reward.ToString(CultureInfo.InvariantCulture))
            + "," + keyVal(KEY_BOOTCAMP_POINTS, Communication.InfoControl.bootCampPurchasePoint.ToString())
           + "," + keyVal("token", Communication.InfoControl.UserToken)
            + ",\"lapInfo\":{";

        //Lap_Information
        string tmp = "";
        // Lap 1 holding turns "2" becomes "1":{"turns":2}; the lap key is quoted because JSON
        // object keys must be strings.
        foreach (KeyValuePair<int, Dictionary<string, string>> item in lapInfo)
        {
            // forLap
            if (tmp != "") { tmp += ","; }
            tmp += "\"" + item.Key.ToString() + "\":{";

            // foreach Info
            string tmp_inf = "";
            foreach (KeyValuePair<string, string> infoKeyValue in item.Value)
            {
                if (tmp_inf != "") { tmp_inf += ","; }
                // Values go through `keyVal`, so counters come out as bare numbers and other text
                // as quoted strings.
                tmp_inf += keyVal(infoKeyValue.Key, infoKeyValue.Value);
            }

            tmp += tmp_inf;
            tmp += "}";
            
        }

        json += tmp;
        
        // Info Close
        json += "},";

        //rewards Information
        json += "\"rewards\":[";
        string tmp1 = "";
        // Each reward becomes its own object, so duplicate keys in `rewards` stay separate array
        // elements.
        foreach (KeyValuePair<string, float> item in rewards)
        {
            if (tmp1 != "") { tmp1 += ","; }
            tmp1 += keyValObj(item);
        }

        json += tmp1;

        // Reward Close
        json += "]";

        // JSON Close
        json += "}";
        return json;
    }

    // JSON KeyVal Helper
    private string keyVal(string key, string val)
    {
        // Text that parses as an invariant-culture float is emitted bare and anything else is
        // quoted: "12.5" gives 12.5 and "abc" gives "abc". A null value fails the parse and
        // concatenates as empty text, giving "".
        string tmpValStr = val;
        if (!float.TryParse(tmpValStr, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
        {
            tmpValStr = "\"" + tmpValStr + "\"";
        }

        // The key is always quoted and is not escaped.
        return "\"" + key + "\":" + tmpValStr;
    }

    // JSON KeyVal for Obj
    /// <summary>
    /// KeyValObj Helper
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    private string keyValObj(KeyValuePair<string, float> obj)
    {
        // The value is always a float, so it is turned into text and then checked the same way as
        // in `keyVal`. ("level_passed", 50) becomes {"Key":"level_passed","Value":50}.
        string key = obj.Key;

        string tmpValStr = obj.Value.ToString();
        if (!float.TryParse(tmpValStr, out _))
        {
            tmpValStr = "\"" + tmpValStr + "\"";
        }
        
        return "{\"Key\":\""+ key +"\",\"Value\":" + tmpValStr + "}";
    }


    /// <summary>
    /// Sums `KEY_CRASHES` over all laps. Unlike `TotalMoves`, it uses `TryParse`, so unparseable
    /// text counts as 0 instead of throwing.
    /// </summary>
    public int GetTotalCrashes()
    {
        int totalCrashes = 0;
        foreach (KeyValuePair<int, Dictionary<string, string>> item in lapInfo)
        {
           
            if (item.Value.ContainsKey(KEY_CRASHES))
            {
                int tmp = 0;
                // `TryParse` leaves `tmp` at 0 on failure, so a bad entry adds nothing to the
                // total.
                int.TryParse(item.Value[KEY_CRASHES],out tmp);
                totalCrashes += tmp;
            }
        }

        return totalCrashes;
    }
    /// <summary>
    /// Sums the strategy-part totals that `Add_TOTAL_STRATPART` keeps per lap: "2" on lap 1 and "1"
    /// on lap 3 give 3.
    /// </summary>
    public int  GetTotalStratpartsUsed()
    {
        int totalStratpartsUsed = 0;
        foreach (KeyValuePair<int, Dictionary<string, string>> item in lapInfo)
        {

            if (item.Value.ContainsKey(KEY_STRAT_PART_USED))
            {
                int tmp = 0;
                // Bad or null text counts as 0 here too, so the total never throws.
                int.TryParse(item.Value[KEY_STRAT_PART_USED], out tmp);
                totalStratpartsUsed += tmp;
            }
        }

        return totalStratpartsUsed;
    }
}
