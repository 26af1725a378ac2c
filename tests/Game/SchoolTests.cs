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
        static readonly string[] SignUp =
        {
            "frames 30",
            "set MainMenu_Controller.SignUp_User_Name.text Ann",
            "set MainMenu_Controller.SignUp_User_Email.text ann@example.com",
            "set MainMenu_Controller.SignUp_User_Password.text secret",
            "set MainMenu_Controller.SignUp_CityZip_Code.text 8000",
            "set Communication.InfoControl.CountryCode DK",
            "call MainMenu_Controller.SignUp_TermOfUseButton true",
            "wait 3"
        };

        static string Play(GameSession game, params string[] commands) => game.Play(SignUp.Concat(commands).ToArray());

        [Fact]
        public void LessonMoveGearSectorAndFinishUnlockLevelTwoWhoseCrashEndsAndRetries()
        {
            using (var game = new GameSession())
            {
                string output = Play(game,
                    "call MainMenu_Controller.DS_Level_Btn 15",
                    "wait 2",
                    "frames 100",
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
                    "scene 0",
                    "frames 60",
                    "call MainMenu_Controller.DS_Level_Btn 2",
                    "call MainMenu_Controller.DS_SubLevel_Button 0",
                    "wait 2",
                    "frames 100",
                    "trigger DS_L2_CarController boundry",
                    "wait 3",
                    "get DS_L2_GameController.End_Panel.activeSelf",
                    "call DS_L2_GameController.Repeat_Btn 2",
                    "wait 2",
                    "frames 100",
                    "get Communication.InfoControl.sceneIndex",
                    "get DS_L2_GameController.End_Panel.activeSelf");
                Assert.Contains("DS_L1_CarPathFollow.IsMoving = False", output);
                Assert.Contains("DS_L1_CarController.Speed = 100", output);
                Assert.Contains("DS_L1_CarController.Allowed_Move_Count = 55", output);
                Assert.Contains("DS_L1_CarController.Gear_Multiplyer = 2", output);
                Assert.Contains("YourRecord.TextMesh.text = 62.50", output);
                Assert.Contains("Communication.InfoControl.DS_LVL = 1", output);
                Assert.Contains("Communication.InfoControl.DS_L2_Lock = 1", output);
                Assert.Contains("DS_L2_GameController.End_Panel.activeSelf = True", output);
                Assert.Contains("Communication.InfoControl.sceneIndex = 3", output);
                Assert.EndsWith("DS_L2_GameController.End_Panel.activeSelf = False\n", output);
            }
        }

        [Fact]
        public void RaceMovesPayCreditsPerSevenCleanMovesAndThreeLapsWinLevelFour()
        {
            using (var game = new GameSession())
            {
                string output = Play(game,
                    "set Communication.InfoControl.DS_L3_Lock 1",
                    "call MainMenu_Controller.DS_Level_Btn 3",
                    "call MainMenu_Controller.DS_SubLevel_Button 0",
                    "wait 2",
                    "frames 100",
                    "set DS_L3_CarController.Gear_Multiplyer 1",
                    "set DS_L3_CarPathFollow.MaxDistanceToGoal 0.04",
                    "get DS_L3_CarController.Path.WP_F_1.gameObject.DS_L3_WP_Detector",
                    "frames 1",
                    "call DS_L3_CarController.Steering_Btn_Call F",
                    "trigger DS_L3_CarController.Path.WP_F_1.gameObject.DS_L3_WP_Detector wp",
                    "frames 30",
                    "get DS_L3_CarPathFollow.IsMoving",
                    "get DS_L3_CarController.CrashCount",
                    "call DS_L3_CarController.Steering_Btn_Call F",
                    "call DS_L3_CarController.Steering_Btn_Call F",
                    "call DS_L3_CarController.Steering_Btn_Call F",
                    "call DS_L3_CarController.Steering_Btn_Call F",
                    "call DS_L3_CarController.Steering_Btn_Call F",
                    "get Communication.InfoControl.ChaseCredits",
                    "call DS_L3_CarController.Steering_Btn_Call F",
                    "get Communication.InfoControl.ChaseCredits",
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
                Assert.Contains("DS_L3_CarPathFollow.IsMoving = False", output);
                Assert.Contains("DS_L3_CarController.CrashCount = 0", output);
                Assert.Contains("Communication.InfoControl.ChaseCredits = 1E+07", output);
                Assert.Contains("Communication.InfoControl.ChaseCredits = 1.00006E+07", output);
                Assert.Contains("DS_L3_CarController.MyCurrentLap = 0", output);
                Assert.Contains("Communication.InfoControl.DS_L4_Lock = 1", output);
                Assert.Contains("DS_L3_GameController.Winner_Popup.activeSelf = True", output);
            }
        }

        [Fact]
        public void PitStopCountdownFuelTyresForTheWeatherAndTheWinUnlockLevelSix()
        {
            using (var game = new GameSession())
            {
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
                    "get DS_L5_CarController.Allowed_Move_Count",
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
                Assert.Contains("DS_L5_CarController.Allowed_Move_Count = 54", output);
                Assert.Contains("DS_L5_CarController.Gear_Multiplyer = 3", output);
                Assert.Contains("DS_L5_CarController.Gear_Multiplyer = 4", output);
                Assert.Contains("DS_L5_CarController.Allowed_Move_Count = 55", output);
                Assert.Contains("Communication.InfoControl.DS_L6_Lock = 1", output);
            }
        }
    }
}
