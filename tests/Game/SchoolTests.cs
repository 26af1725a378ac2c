/*
 * Drives the driving-school levels through GameSession scripts: each test signs up, opens a level
 * from the main menu, presses steering buttons, and raises by name the waypoint, boundry, lap,
 * sector, garage and win triggers, then reads values back with gets. Most tests set
 * Gear_Multiplyer to 1 and MaxDistanceToGoal to 0.04 before moving. The Move helper packs one
 * move's button press, waypoint trigger and 30 frames. Results are checked either one by one with
 * Contains or as a sequence with GameSession.InOrder, where the order of the reads is part of what
 * the test checks.
 */
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The driving school from the player's scene 0: moves started by the steering buttons, driven on
    /// by the waypoint and track triggers the engine would raise.
    /// </summary>
    public class SchoolTests
    {
        /// <summary>
        /// GameSession.SignUp followed by wait 3; every test here starts from this through Play.
        /// </summary>
        static readonly string[] SignUp = GameSession.SignUp.Concat(new[] { "wait 3" }).ToArray();

        /// <summary>
        /// Runs the sign-up prefix and then the test's commands as one script, returning all the
        /// output.
        /// </summary>
        static string Play(GameSession game, params string[] commands) => game.Play(SignUp.Concat(commands).ToArray());

        /// <summary>
        /// One move: press the steering button, raise the wp trigger on the named waypoint's
        /// detector under the car's Path, then 30 frames. The tests pair each button with a
        /// waypoint of its direction, such as F with WP_F_1, L2 with WP_L_1 and L1 with WP_LF_1.
        /// </summary>
        static string[] Move(string button, string waypoint) => new[]
        {
            "call DS_16_CarController.Steering_Btn_Call " + button,
            "trigger DS_16_CarController.Path." + waypoint + ".gameObject.DS_16_WpDetector wp",
            "frames 30"
        };

        [Fact]
        public void TutorialStepsThroughItsFirstLessonMove()
        {
            using (var game = new GameSession())
            {
                // Reads level 1's video url, opens sub level 0, presses F before any waypoint is
                // reached to check that Speed is still 0, and calls SequenceComplete. It then
                // makes seven moves, an F press with no waypoint, an S press, and a final L1 move.
                var commands = new[]
                {
                    "call MainMenu_Controller.DS_Level_Btn 1",
                    "get MainMenu_Controller.DS_SubLvl_Video_Player.url",
                    "call MainMenu_Controller.DS_SubLevel_Button 0",
                    "wait 2",
                    "frames 100",
                    "set DS_16_CarController.Gear_Multiplyer 1",
                    "set DS_16_CarPathFollow.MaxDistanceToGoal 0.04",
                    "call DS_16_CarController.Steering_Btn_Call F",
                    "get DS_16_CarController.Speed",
                    "call DS_16_Sequence.SequenceComplete",
                    "get DS_16_CarController.Path.WP_F_1.gameObject.DS_16_WpDetector",
                    "frames 1"
                }.Concat(Move("F", "WP_F_1")).Concat(new[] { "get DS_16_Sequence.index" })
                    .Concat(Move("L2", "WP_L_1")).Concat(Move("F", "WP_F_1")).Concat(Move("F", "WP_F_1"))
                    .Concat(Move("L2", "WP_L_1")).Concat(Move("R2", "WP_R_1")).Concat(Move("R1", "WP_R_1"))
                    .Concat(new[]
                    {
                        "call DS_16_CarController.Steering_Btn_Call F",
                        "get DS_16_CarPathFollow.IsMoving",
                        "call DS_16_CarController.Steering_Btn_Call S",
                        "get DS_16_GameController.HUD_Gear_Txt.text",
                        "get DS_16_Sequence.index"
                    })
                    .Concat(Move("L1", "WP_LF_1"))
                    .Concat(new[]
                    {
                        "get DS_16_Sequence.index",
                        "get DS_16_GameController.HUD_Speedometer_text.text",
                        "get DS_16_GameController.Fuel_Indicator_Text.text"
                    });
                string output = Play(game, commands.ToArray());
                // The menu must point level 1's tutorial video at the English level_1 file.
                Assert.Contains("DS_SubLvl_Video_Player.url = https://admin.videoportal.example/video/tutorial/en/level_1.mp4", output);
                // Read right after the first F press, before any waypoint trigger, so the car has
                // not picked up speed.
                Assert.Contains("DS_16_CarController.Speed = 0", output);
                // Index 4 after the first move, 15 after the seven moves and the F/S pair, and 17
                // after the L1 move.
                Assert.Contains("DS_16_Sequence.index = 4", output);
                // The F press that comes with no waypoint trigger leaves the car standing.
                Assert.Contains("DS_16_CarPathFollow.IsMoving = False", output);
                // After the only S press the HUD shows gear 2, one above the Gear_Multiplyer of 1
                // set before the moves.
                Assert.Contains("DS_16_GameController.HUD_Gear_Txt.text = 2", output);
                Assert.Contains("DS_16_Sequence.index = 15", output);
                Assert.Contains("DS_16_Sequence.index = 17", output);
                Assert.Contains("DS_16_GameController.HUD_Speedometer_text.text = 111", output);
                Assert.Contains("DS_16_GameController.Fuel_Indicator_Text.text = 56", output);
            }
        }

        [Fact]
        public void LessonRetriesAfterACrashThenMoveGearSectorAndFinishLeadToLevelTwoWhoseMoveAndCrashRetry()
        {
            using (var game = new GameSession())
            {
                // DS_Level_Btn 15 opens the DS_L1 scene, where a boundry trigger before any move
                // ends the run. Repeat_Btn reloads scene 15, then one F move, S, a sector trigger
                // and a win are played. Winner_Next_Level_Btn 3 opens level two, where a move, S
                // and a boundry crash are followed by Repeat_Btn 2.
                string output = Play(game,
                    "call MainMenu_Controller.DS_Level_Btn 15",
                    "wait 2",
                    "frames 100",
                    "trigger DS_L1_CarController boundry",
                    "wait 4",
                    "get DS_L1_GameController.End_Panel.activeSelf",
                    "call DS_L1_GameController.Repeat_Btn",
                    "wait 2",
                    "frames 100",
                    "get Communication.InfoControl.sceneIndex",
                    "get DS_L1_GameController.End_Panel.activeSelf",
                    "set DS_L1_CarController.Gear_Multiplyer 1",
                    "set DS_L1_CarPathFollow.MaxDistanceToGoal 0.04",
                    "get DS_L1_CarController.Path.WP_F_1.gameObject.DS_L1_WpDetector",
                    "frames 1",
                    "call DS_L1_CarController.Steering_Btn_Call F",
                    "trigger DS_L1_CarController.Path.WP_F_1.gameObject.DS_L1_WpDetector wp",
                    "frames 30",
                    "get DS_L1_CarPathFollow.IsMoving",
                    "get DS_L1_CarController.Speed",
                    "get DS_L1_CarController.Allowed_Move_Count",
                    "call DS_L1_CarController.Steering_Btn_Call S",
                    "get DS_L1_CarController.Gear_Multiplyer",
                    "trigger DS_L1_CarController sectorTrigger",
                    "get DS_L1_GameController.YourRecord.TextMesh.text",
                    "trigger DS_L1_CarController win",
                    "frames 30",
                    "get Communication.InfoControl.DS_LVL",
                    "get Communication.InfoControl.DS_L2_Lock",
                    "call DS_L1_GameController.Winner_Next_Level_Btn 3",
                    "wait 2",
                    "frames 100",
                    "get Communication.InfoControl.sceneIndex",
                    "set DS_L2_CarController.Gear_Multiplyer 1",
                    "set DS_L2_CarPathFollow.MaxDistanceToGoal 0.04",
                    "get DS_L2_CarController.Path.WP_F_1.gameObject.DS_L2_WpDetector",
                    "frames 1",
                    "call DS_L2_CarController.Steering_Btn_Call F",
                    "trigger DS_L2_CarController.Path.WP_F_1.gameObject.DS_L2_WpDetector wp",
                    "frames 30",
                    "get DS_L2_CarController.Speed",
                    "call DS_L2_CarController.Steering_Btn_Call S",
                    "get DS_L2_CarController.Gear_Multiplyer",
                    "trigger DS_L2_CarController boundry",
                    "wait 3",
                    "get DS_L2_GameController.End_Panel.activeSelf",
                    "call DS_L2_GameController.Repeat_Btn 2",
                    "wait 2",
                    "frames 100",
                    "get Communication.InfoControl.sceneIndex",
                    "get DS_L2_GameController.End_Panel.activeSelf");
                // No step may write an exception into the output.
                Assert.DoesNotContain("Exception", output);
                // In both levels one move gives Speed 100 and S raises Gear_Multiplyer from 1 to
                // 2. In level one that move leaves Allowed_Move_Count at 55, and the sector
                // records 62.50. sceneIndex = 3 is expected twice: once after
                // Winner_Next_Level_Btn 3 and once after Repeat_Btn 2 reloads level two.
                GameSession.InOrder(output,
                    "DS_L1_GameController.End_Panel.activeSelf = True",
                    "Communication.InfoControl.sceneIndex = 15",
                    "DS_L1_GameController.End_Panel.activeSelf = False",
                    "DS_L1_CarPathFollow.IsMoving = False",
                    "DS_L1_CarController.Speed = 100",
                    "DS_L1_CarController.Allowed_Move_Count = 55",
                    "DS_L1_CarController.Gear_Multiplyer = 2",
                    "YourRecord.TextMesh.text = 62.50",
                    "Communication.InfoControl.DS_LVL = 1",
                    "Communication.InfoControl.DS_L2_Lock = 1",
                    "Communication.InfoControl.sceneIndex = 3",
                    "DS_L2_CarController.Speed = 100",
                    "DS_L2_CarController.Gear_Multiplyer = 2",
                    "DS_L2_GameController.End_Panel.activeSelf = True",
                    "Communication.InfoControl.sceneIndex = 3",
                    "DS_L2_GameController.End_Panel.activeSelf = False");
            }
        }

        [Fact]
        public void ThreeGearUpsReachGearThreeSevenCleanPressesPayABoundaryMoveCrashesAndThreeLapsWinLevelFour()
        {
            using (var game = new GameSession())
            {
                // Unlocks level 3 through DS_L3_Lock and sets no Gear_Multiplyer. Three S presses,
                // each after an F, bring the gear to 3. WP_F_3 is then moved to x 5 before an F
                // whose detector raises boundry, which crashes the move, and the lap triggers
                // follow.
                string output = Play(game,
                    "set Communication.InfoControl.DS_L3_Lock 1",
                    "call MainMenu_Controller.DS_Level_Btn 3",
                    "call MainMenu_Controller.DS_SubLevel_Button 0",
                    "wait 2",
                    "frames 100",
                    "set DS_L3_CarPathFollow.MaxDistanceToGoal 0.04",
                    "get DS_L3_CarController.Path.WP_F_1.gameObject.DS_L3_WP_Detector",
                    "call DS_L3_CarController.Steering_Btn_Call F",
                    "frames 30",
                    "call DS_L3_CarController.Steering_Btn_Call S",
                    "call DS_L3_CarController.Steering_Btn_Call F",
                    "trigger DS_L3_CarController.Path.WP_F_1.gameObject.DS_L3_WP_Detector wp",
                    "frames 30",
                    "get DS_L3_CarPathFollow.IsMoving",
                    "call DS_L3_CarController.Steering_Btn_Call S",
                    "call DS_L3_CarController.Steering_Btn_Call F",
                    "trigger DS_L3_CarController.Path.WP_F_2.gameObject.DS_L3_WP_Detector wp",
                    "frames 30",
                    "call DS_L3_CarController.Steering_Btn_Call S",
                    "get DS_L3_CarController.Gear_Multiplyer",
                    "get Communication.InfoControl.ChaseCredits",
                    "call DS_L3_CarController.Steering_Btn_Call F",
                    "get Communication.InfoControl.ChaseCredits",
                    "get DS_L3_GameController.Crash_Panel.activeSelf",
                    "set DS_L3_CarController.Path.WP_F_3.position.x 5",
                    "call DS_L3_CarController.Steering_Btn_Call F",
                    "trigger DS_L3_CarController.Path.WP_F_3.gameObject.DS_L3_WP_Detector boundry",
                    "wait 3",
                    "get DS_L3_CarController.CrashCount",
                    "get DS_L3_GameController.Crash_Panel.activeSelf",
                    "get DS_L3_GameController.Winner_Popup.activeSelf",
                    "trigger DS_L3_CarController allowlap exit",
                    "trigger DS_L3_CarController upgradelap exit",
                    "trigger DS_L3_CarController upgradelap exit",
                    "get DS_L3_CarController.MyCurrentLap",
                    "trigger DS_L3_CarController allowlap exit",
                    "trigger DS_L3_CarController upgradelap exit",
                    "trigger DS_L3_CarController allowlap exit",
                    "trigger DS_L3_CarController upgradelap exit",
                    "trigger DS_L3_CarController allowlap exit",
                    "trigger DS_L3_CarController upgradelap exit",
                    "get Communication.InfoControl.DS_L4_Lock",
                    "get DS_L3_GameController.Winner_Popup.activeSelf");
                // The seventh press moves ChaseCredits from 1E+07 to 1.00006E+07, that is from
                // 10000000 to 10000600, a gain of 600. Crash_Panel is off before the crash and on
                // after it. After one allowlap exit and two upgradelap exits MyCurrentLap still
                // reads 0, and three more exit pairs unlock level 4 and show the winner popup.
                GameSession.InOrder(output,
                    "DS_L3_CarPathFollow.IsMoving = False",
                    "DS_L3_CarController.Gear_Multiplyer = 3",
                    "Communication.InfoControl.ChaseCredits = 1E+07",
                    "Communication.InfoControl.ChaseCredits = 1.00006E+07",
                    "DS_L3_GameController.Crash_Panel.activeSelf = False",
                    "DS_L3_CarController.CrashCount = 1",
                    "DS_L3_GameController.Crash_Panel.activeSelf = True",
                    "DS_L3_GameController.Winner_Popup.activeSelf = False",
                    "DS_L3_CarController.MyCurrentLap = 0",
                    "Communication.InfoControl.DS_L4_Lock = 1",
                    "DS_L3_GameController.Winner_Popup.activeSelf = True");
            }
        }

        [Fact]
        public void PitStopCountdownFuelTyresForTheWeatherRepairDriveOutAndTheWinUnlockLevelSix()
        {
            using (var game = new GameSession())
            {
                // Unlocks level 5, ends the start countdown, makes one move, then enters the
                // garage. Gear, CG and WeatherNo are set to 3 around the tyre choice, followed by
                // fuel, an engine repair from two crashes, and a drive-out along WP_R_1. Three lap
                // exit pairs finish the level.
                string output = Play(game,
                    "set Communication.InfoControl.DS_L5_Lock 1",
                    "call MainMenu_Controller.DS_Level_Btn 5",
                    "call MainMenu_Controller.DS_SubLevel_Button 0",
                    "wait 2",
                    "frames 100",
                    "get DS_L5_CarController.IsCrashed",
                    "call Countdown_UI.Counter_Expire",
                    "get DS_L5_CarController.IsCrashed",
                    "set DS_L5_CarController.Gear_Multiplyer 1",
                    "set DS_L5_CarPathFollow.MaxDistanceToGoal 0.04",
                    "get DS_L5_CarController.Path.WP_F_1.gameObject.DS_L5_WP_Detector",
                    "frames 1",
                    "call DS_L5_CarController.Steering_Btn_Call F",
                    "trigger DS_L5_CarController.Path.WP_F_1.gameObject.DS_L5_WP_Detector wp",
                    "frames 30",
                    "wait 2",
                    "get AIController.allBotsDone",
                    "get DS_L5_CarController.Allowed_Move_Count",
                    "get DS_L5_GameController.PitStopUI.activeSelf",
                    "trigger DS_L5_CarController garage",
                    "get DS_L5_GameController.PitStopUI.activeSelf",
                    "set DS_L5_CarController.Gear_Multiplyer 3",
                    "set DS_L5_CarController.CG 3",
                    "set DS_L5_GameController.WeatherNo 3",
                    "call DS_L5_CarController.Steering_Btn_Call S",
                    "get DS_L5_CarController.Gear_Multiplyer",
                    "call DS_L5_GameController.PitStop_Btn sun",
                    "call DS_L5_CarController.Steering_Btn_Call S",
                    "get DS_L5_CarController.Gear_Multiplyer",
                    "call DS_L5_GameController.PitStop_Btn fuel",
                    "get DS_L5_CarController.Allowed_Move_Count",
                    "set DS_L5_CarController.CrashCount 2",
                    "call DS_L5_GameController.PitStop_Btn engine",
                    "get DS_L5_CarController.CrashCount",
                    "call DS_L5_GameController.PitStop_Btn drive",
                    "trigger DS_L5_CarController.Path.WP_R_1.gameObject.DS_L5_WP_Detector wp",
                    "frames 30",
                    "get DS_L5_CarController.Path.Points.1.name",
                    "trigger DS_L5_CarController garage exit",
                    "get DS_L5_GameController.PitStopUI.activeSelf",
                    "trigger DS_L5_CarController allowlap exit",
                    "trigger DS_L5_CarController upgradelap exit",
                    "trigger DS_L5_CarController allowlap exit",
                    "trigger DS_L5_CarController upgradelap exit",
                    "trigger DS_L5_CarController allowlap exit",
                    "trigger DS_L5_CarController upgradelap exit",
                    "get Communication.InfoControl.DS_L5_Lock",
                    "get Communication.InfoControl.DS_L6_Lock");
                Assert.Contains("DS_L5_CarController.IsCrashed = True", output);
                Assert.Contains("DS_L5_CarController.IsCrashed = False", output);
                // The single move leaves 54 moves; the fuel stop then adds one, which gives the 55
                // asserted below.
                Assert.Contains("DS_L5_CarController.Allowed_Move_Count = 54", output);
                Assert.Contains("DS_L5_CarController.Gear_Multiplyer = 3", output);
                Assert.Contains("DS_L5_CarController.Gear_Multiplyer = 4", output);
                Assert.Contains("DS_L5_CarController.Allowed_Move_Count = 55", output);
                Assert.Contains("AIController.allBotsDone = True", output);
                // No DivideByZeroException may appear while these pit-stop and lap steps run.
                Assert.DoesNotContain("DivideByZeroException", output);
                // The pit UI is off before the garage trigger and on inside it. The engine repair
                // takes CrashCount from 2 to 0, the drive-out makes WP_R_1 the path's second
                // point, and the garage exit turns the UI off again.
                GameSession.InOrder(output,
                    "DS_L5_GameController.PitStopUI.activeSelf = False",
                    "DS_L5_GameController.PitStopUI.activeSelf = True",
                    "DS_L5_CarController.CrashCount = 0",
                    "DS_L5_CarController.Path.Points.1.name = WP_R_1",
                    "DS_L5_GameController.PitStopUI.activeSelf = False");
                Assert.Contains("Communication.InfoControl.DS_L6_Lock = 1", output);
            }
        }

        [Fact]
        public void StratPartsPickedInTheGarageAreSpentByAMoveTheWeatherTurnsAndTheLicenceIsBoughtOnce()
        {
            using (var game = new GameSession())
            {
                // Two adds of piece 0 and one of piece 1 in the menu garage reach level 6 as
                // WEATHER: 2, EXTRA_FUEL: 1. Pressing the first strat part button and then making
                // a move spends one WEATHER and sets WeatherNo to 1. The licence is then bought
                // twice.
                string output = Play(game,
                    "call GarageStratParts.AddStratPiece GarageStratParts.availableStratPieces.0",
                    "call GarageStratParts.AddStratPiece GarageStratParts.availableStratPieces.0",
                    "call GarageStratParts.AddStratPiece GarageStratParts.availableStratPieces.1",
                    "set Communication.InfoControl.DS_L6_Lock 1",
                    "call MainMenu_Controller.DS_Level_Btn 6",
                    "call MainMenu_Controller.DS_SubLevel_Button 0",
                    "wait 2",
                    "frames 60",
                    "call Countdown_UI.Counter_Expire",
                    "get L6_StratParts.myStratParts",
                    "call L6_StratParts.ShowStratpartButtons",
                    "frames 10",
                    "call L6_StratParts.stratpartButtons.0.StratPartButton.Pressed",
                    "set DS_L6_CarController.Gear_Multiplyer 1",
                    "set DS_L6_CarPathFollow.MaxDistanceToGoal 0.04",
                    "get DS_L6_CarController.Path.WP_F_1.gameObject.DS_L6_WP_Detector",
                    "call DS_L6_CarController.Steering_Btn_Call F",
                    "trigger DS_L6_CarController.Path.WP_F_1.gameObject.DS_L6_WP_Detector wp",
                    "frames 10",
                    "get L6_StratParts.myStratParts",
                    "get DS_L6_GameController.WeatherNo",
                    "get DS_L6_GameController.License_Buy_Popup.activeSelf",
                    "call DS_L6_GameController.GetLicense",
                    "get DS_L6_GameController.License_Buy_Popup.activeSelf",
                    "call DS_L6_GameController.PurchaseLicense",
                    "frames 30",
                    "get Communication.InfoControl.Has_Race_Licence",
                    "get DS_L6_GameController.License_Buy_Popup.activeSelf",
                    "call DS_L6_GameController.PurchaseLicense",
                    "frames 30");
                Assert.Contains("L6_StratParts.myStratParts = 2 items: WEATHER: 2, EXTRA_FUEL: 1", output);
                Assert.Contains("L6_StratParts.myStratParts = 2 items: WEATHER: 1, EXTRA_FUEL: 1", output);
                Assert.Contains("DS_L6_GameController.WeatherNo = 1", output);
                Assert.Contains("Communication.InfoControl.Has_Race_Licence = True", output);
                // The popup is off at first, shown by GetLicense, and off again after the first
                // PurchaseLicense.
                GameSession.InOrder(output, "License_Buy_Popup.activeSelf = False", "License_Buy_Popup.activeSelf = True", "License_Buy_Popup.activeSelf = False");
                // The second PurchaseLicense must get back a JSON error saying the licence is
                // already held.
                Assert.Contains("\"error\":\"You already hold this licence.\"", output);
            }
        }

        [Fact]
        public void GrandPrixHubShowsTheServersHeatResultFailsARunDryHeatAndSellsTheLicence()
        {
            using (var game = new GameSession())
            {
                // Level 8 opens the Grand Prix hub at DS_SUB_LVL 1 with a video ad. StartNextHeat
                // and playGame lead into a heat that is driven through the DS_L6 car controller.
                // With Allowed_Move_Count at 0, the first F press ends that heat as failed.
                // LoadScene 9 then brings back the hub, where the heat history, a restart and the
                // licence shop are used.
                string output = Play(game,
                    "set Communication.InfoControl.DS_L8_Lock 1",
                    "call MainMenu_Controller.DS_Level_Btn 8",
                    "call MainMenu_Controller.DS_SubLevel_Button 0",
                    "wait 8",
                    "get Communication.InfoControl.DS_SUB_LVL",
                    "get Advertisement.Shown",
                    "call L8_GPController.StartNextHeat",
                    "wait 8",
                    "call TrackBuildingController.playGame",
                    "wait 8",
                    "set DS_L6_CarController.Allowed_Move_Count 0",
                    "call DS_L6_CarController.Steering_Btn_Call F",
                    "wait 1",
                    "call LoadingScreenManager.LoadScene 9",
                    "wait 8",
                    "get Communication.InfoControl.DS_SUB_LVL",
                    "get L8_GPController.btnNextHeat.activeSelf",
                    "get L8_GPController.btnRestartHeat.activeSelf",
                    "call L8_GPController.Moves_History_Btn true",
                    "get L8_GPController.Heat_1_Btn.interactable",
                    "get L8_GPController.Heat_2_Btn.interactable",
                    "call L8_GPController.Heat_Btn_Call 1",
                    "frames 30",
                    "get L8_GPController.HistoryMessage.activeSelf",
                    "call L8_GPController.RestartHeat",
                    "get Communication.InfoControl.DS_SUB_LVL",
                    "call L8_GPController.GetLicense",
                    "click L8_GPController.GP_LicensePopup_ShopBtn",
                    "frames 30",
                    "get Communication.InfoControl.Has_Race_Licence",
                    "get L8_GPController.GP_LicenseMessage_Title.text");
                Assert.Contains("Communication.InfoControl.DS_SUB_LVL = 1", output);
                Assert.Contains("Advertisement.Shown = 1 items: video", output);
                // The heat history JSON must contain sub level 1 with a race position of 6.
                Assert.Contains("\"pervious\":[{\"sub_level\":1,\"position_in_race\":6,", output);
                // The heat run with no moves left fails at sub level 1.
                Assert.Contains("Failed at: 1", output);
                Assert.Contains("Communication.InfoControl.DS_SUB_LVL = 2", output);
                // After the failed heat the hub moves DS_SUB_LVL to 2, hides the next-heat button
                // and shows the restart button.
                Assert.Contains("L8_GPController.btnNextHeat.activeSelf = False", output);
                Assert.Contains("L8_GPController.btnRestartHeat.activeSelf = True", output);
                // In the move history only heat 1's button is interactable; heat 2's is not.
                Assert.Contains("L8_GPController.Heat_1_Btn.interactable = True", output);
                Assert.Contains("L8_GPController.Heat_2_Btn.interactable = False", output);
                Assert.Contains("L8_GPController.HistoryMessage.activeSelf = True", output);
                // Searched only after the history message, so this 1 comes from RestartHeat and
                // not from the hub's first read.
                Assert.Contains("Communication.InfoControl.DS_SUB_LVL = 1", output.Substring(output.IndexOf("HistoryMessage.activeSelf = True")));
                // The licence bought through the popup's shop button is set and reported with the
                // purchase-success title.
                Assert.Contains("Communication.InfoControl.Has_Race_Licence = True", output);
                Assert.Contains("GP_LicenseMessage_Title.text = Race License Purchase Success", output);
            }
        }
    }
}
