/*
 * Plays TR mode through GameSession command scripts built from shared prefixes. ToLobby signs up,
 * buys the race licence in the shop and switches the main menu to TR. ToRace joins a room on a
 * saved track and starts the race scene. Then and InRace append a test's own commands after those
 * prefixes. Each test reads its checks from the printed "path = value" lines, covering room
 * tickets, the ticket charged at match start, track building, a full race and a licence purchase
 * inside the race.
 */
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// TR mode from the main menu's "TR" (race licence bought in the shop) against the game server and
    /// the in-process Photon stand-in: ticketed rooms, the ticket taken at the start, turn-based building,
    /// the race scene's qualifying, results, podium and sponsor reward, and its licence purchase.
    /// </summary>
    public class TrTests
    {
        /// <summary>
        /// Built once by joining the shared sign-up commands with the licence purchase and the
        /// switch to TR. The 300 frames let the lobby settle before any test command runs.
        /// </summary>
        static readonly string[] ToLobby = GameSession.SignUp.Concat(new[]
        {
            "call MainMenu_Controller.Shop_Buy_RL_Btn true",
            "frames 20",
            "call MainMenu_Controller.ChangeScreenUI TR",
            "frames 300"
        }).ToArray();

        /// <summary>
        /// Concat followed by ToArray returns a new array on each call, so tests never change the
        /// static prefix.
        /// </summary>
        static string[] Then(params string[] commands) => ToLobby.Concat(commands).ToArray();

        /// <summary>
        /// Track 0 is a saved track, so StartGameAfterTrackbuilding follows the start directly. The
        /// closing 150 frames let the race scene load before test commands run.
        /// </summary>
        static readonly string[] ToRace =
        {
            "call TR_MultiplayerController.JoinRoom",
            "frames 5",
            "call TR_Interface.BtnSelectTrack 0",
            "frames 2",
            "call TR_MultiplayerController.StartMultiplayerGame",
            "frames 30",
            "call TR_MultiplayerController.StartGameAfterTrackbuilding",
            "frames 150"
        };

        /// <summary>
        /// Runs the lobby prefix, then the race prefix, then the given commands, in that order.
        /// </summary>
        static string[] InRace(params string[] commands) => ToLobby.Concat(ToRace).Concat(commands).ToArray();

        [Fact]
        public void RoomTicketAboveTheBalanceIsRefusedAndTheRoomShowsTicketPayoutTeamAndColour()
        {
            using (var game = new GameSession())
            {
                // With 50000 CC, the first join is refused for the default 100000 CC ticket and no
                // room is entered. Raising the balance and switching from the first ticket toggle
                // to the second lets the join succeed with a 200000 CC, three-lap room.
                string output = game.Play(Then(
                    "set Communication.InfoControl.ChaseCredits 50000",
                    "call TR_MultiplayerController.JoinRoom",
                    "frames 5",
                    "get TR_Interface.errorMessagePanel.transform.2.gameObject.Text.text",
                    "get PhotonNetwork.InRoom",
                    "set Communication.InfoControl.ChaseCredits 10000000",
                    "set TR_Interface.raceTicket.transform.0.gameObject.Toggle.isOn false",
                    "set TR_Interface.raceTicket.transform.1.gameObject.Toggle.isOn true",
                    "call TR_MultiplayerController.JoinRoom",
                    "frames 5",
                    "get TR_Interface.roomInfo.text",
                    "get Communication.InfoControl.bootCampPurchasePoint",
                    "call TR_Rewards.CalculateReward 1 2",
                    "call TR_Interface.Btn_Team_Selection 0",
                    "get TR_Interface.colorSelectionPanel.activeSelf",
                    "call TR_Interface.BtnColorSelection 3",
                    "frames 2",
                    "get PhotonNetwork.LocalPlayer.CustomProperties"));
                Assert.Contains("Text.text = You do not have enough CC to create 100000 CC room.", output);
                Assert.Contains("PhotonNetwork.InRoom = False", output);
                Assert.Contains("TR_Interface.roomInfo.text = Ticket: 200000 CC\nLaps: 3", output);
                Assert.Contains("bootCampPurchasePoint = 2", output);
                // CalculateReward 1 2 is checked as an exact figure for this 200000 CC room.
                Assert.Contains("TR_Rewards.CalculateReward = 221000", output);
                // Choosing team 0 opens the colour panel. Colour 3 and team 0 must then appear in
                // the local player's custom properties two frames later.
                Assert.Contains("colorSelectionPanel.activeSelf = True", output);
                Assert.Contains("color: 3", output);
                Assert.Contains("team: 0", output);
            }
        }

        [Fact]
        public void MatchStartOnASavedTrackTakesTheTicketThroughTheServer()
        {
            using (var game = new GameSession())
            {
                // The balance is read only after leaving the match and waiting 300 frames, so the
                // ticket charged at match start must have come back from the server by then. With
                // one player in the room, NumPlayers is 1.
                string output = game.Play(Then(
                    "call TR_MultiplayerController.JoinRoom",
                    "frames 5",
                    "call TR_Interface.BtnSelectTrack 0",
                    "frames 2",
                    "call TR_MultiplayerController.StartMultiplayerGame",
                    "frames 30",
                    "get TR_Rewards.NumPlayers",
                    "get TR_Trackbuilding.trackObj.name",
                    "call TR_Interface.LeaveMultiplayer",
                    "frames 300",
                    "get Communication.InfoControl.ChaseCredits"));
                Assert.Contains("TR_Rewards.NumPlayers = 1", output);
                Assert.Contains("TR_Trackbuilding.trackObj.name = Track", output);
                Assert.Contains("Communication.InfoControl.ChaseCredits = 8900000", output);
            }
        }

        [Fact]
        public void TrackBuildingPlacesThePieceOnTheTurnHoldersSlot()
        {
            using (var game = new GameSession())
            {
                // Building mode starts with three children under the track. One drop of the lane
                // piece adds a fourth child, which keeps the Moveable tag while the one before it
                // is Fixed.
                string output = game.Play(Then(
                    "call TR_MultiplayerController.JoinRoom",
                    "frames 5",
                    "call TR_Interface.BtnSelectTrackBuilding",
                    "frames 2",
                    "call TR_MultiplayerController.StartMultiplayerGame",
                    "frames 30",
                    "get TR_Trackbuilding.trackObj.transform.childCount",
                    "call TR_MP_LanePiece.OnMouseUp",
                    "frames 30",
                    "get TR_Trackbuilding.trackObj.transform.childCount",
                    "get TR_Trackbuilding.trackObj.transform.2.gameObject.tag",
                    "get TR_Trackbuilding.trackObj.transform.3.gameObject.tag"));
                Assert.Contains("trackObj.transform.childCount = 3", output);
                Assert.Contains("trackObj.transform.childCount = 4", output);
                Assert.Contains("trackObj.transform.2.gameObject.tag = Fixed", output);
                Assert.Contains("trackObj.transform.3.gameObject.tag = Moveable", output);
            }
        }

        // Moves are steered and the lap line, boundary and garage are touched as the engine would raise it;
        // a lap counts after 15 moves, and the fourth crossing finishes the race.
        [Fact]
        public void RaceRunsQualifyingAndLapsToTheResultsPodiumAndTheSponsorsReward()
        {
            // Each lap-line crossing is raised as the exits of the allowlap and then the
            // upgradelap trigger.
            string[] lapLine = { "trigger TR_CarController allowlap exit", "trigger TR_CarController upgradelap exit" };
            // Repeat yields the same two-command array 15 times, and SelectMany flattens it into
            // 30 commands: 15 forward moves, each followed by 20 frames. The two lap-line exits
            // come last, making one counted lap.
            string[] lap = Enumerable.Repeat(new[] { "call TR_CarController.Steering_Btn_Call F", "frames 20" }, 15).SelectMany(c => c).Concat(lapLine).ToArray();
            using (var game = new GameSession())
            {
                // Order matters: qualifying runs through the 25-second wait, then come the start
                // signal and countdown, a first move and crossing, the crash and pit-stop checks,
                // three full laps, and finally the results and the sponsor reward.
                string output = game.Play(InRace(new[]
                    {
                        "get Communication.InfoControl.sceneIndex",
                        // A place that changed since the last update is shown at once
                        "set TR_MultiplayerGameplay.MyPositionInRace 3",
                        "call TR_MultiplayerGameplay.CalculatePosition",
                        "get TR_MultiplayerGameplay.txtMyPosition.text",
                        "wait 25",
                        "get TR_GameController.TimetrailPanel.activeSelf",
                        "call TR_MultiplayerGameplay.SendStartRaceSignal",
                        "frames 10",
                        "get Communication.InfoControl.maxLaps",
                        "call Countdown_UI.Counter_Expire",
                        "call TR_CarController.Steering_Btn_Call S"
                    }.Concat(lapLine).Concat(new[]
                    {
                        // A move whose forward probe finds the track, into the boundary: crash, then a new heading
                        "call TR_CarController.Steering_Btn_Call F",
                        "trigger TR_CarController.Path.WP_F_1.gameObject.TR_WP_Detector wp",
                        "frames 1",
                        "trigger TR_CarController boundry",
                        "get TR_CarController.CrashCount",
                        "get TR_GameController.Crash_Massage_Txt.text",
                        "call TR_GameController.Rotate_After_Crash f",
                        "frames 5",
                        "get Time.timeScale",
                        "trigger TR_CarController garage",
                        "get TR_GameController.PitStopUI.activeSelf",
                        "trigger TR_CarController garage exit",
                        "call TR_StratParts.StratPieceAction WEATHER"
                    }).Concat(lap).Concat(lap).Concat(lap).Concat(new[]
                    {
                        "frames 30",
                        "get TR_CarController.MyCurrentLap",
                        "get TR_CarController.Allowed_Move_Count",
                        "get TR_GameController.txtResultNames.text",
                        "get TR_GameController.txtPosName.0.text",
                        "get TR_GameController.txtPosReward.0.text",
                        "get Information_PopUp.Message_txt.text",
                        "get PhotonNetwork.LocalPlayer.CustomProperties",
                        "wait 4",
                        "call GDManager.Btn_WatchAds false",
                        "frames 10",
                        "get GDManager.messageText.text"
                    }).ToArray()));
                // Index 19 is the race scene reached through ToRace.
                Assert.Contains("Communication.InfoControl.sceneIndex = 19", output);
                // Setting the place to 3 and recalculating still prints 1 because only one player
                // races. The newline keeps the match to exactly that value.
                Assert.Contains("TR_MultiplayerGameplay.txtMyPosition.text = 1\n", output);
                Assert.Contains("TR_GameController.TimetrailPanel.activeSelf = True", output);
                Assert.Contains("Communication.InfoControl.maxLaps = 4", output);
                Assert.Contains("TR_GameController.txtResultNames.text = Ann ( ", output);
                Assert.Contains("TR_GameController.txtPosName.0.text = Ann", output);
                Assert.Contains("TR_GameController.txtPosReward.0.text = 0 CC", output);
                // A boundary hit right after a move counts one crash and shows its message. After
                // Rotate_After_Crash and 5 frames, the time scale must be back at 1.
                Assert.Contains("TR_CarController.CrashCount = 1", output);
                Assert.Contains("Crash_Massage_Txt.text = You've lost the ability to Speed Up when using Lane Shift", output);
                Assert.Contains("Time.timeScale = 1", output);
                // Entering the garage trigger shows the pit-stop UI before the exit trigger is
                // raised.
                Assert.Contains("TR_GameController.PitStopUI.activeSelf = True", output);
                // The WEATHER strategy piece is expected in the local custom properties as
                // weather_part with value 1.
                Assert.Contains("Key: weather_part Value: 1", output);
                // The first crossing plus the three repeated laps make four crossings, so
                // MyCurrentLap must read 4 once the race ends.
                Assert.Contains("TR_CarController.MyCurrentLap = 4", output);
                Assert.Contains("TR_CarController.Allowed_Move_Count = 9", output);
                // The popup may show either a completed lap or the finish message, so a regular
                // expression accepts both.
                Assert.Matches(@"Information_PopUp.Message_txt.text = [^\n]*Ann (completed lap \d|reached finish line)", output);
                // These custom properties hold the qualifying place and time and the race place.
                // The empty qualifying time is printed with "(time over)".
                Assert.Contains("tt_pos: 1, tt_time:  (time over), r_pos: 1", output);
                Assert.Contains("total_moves: 46", output);
                // Only the start of the coupon text is matched, so the code after DC20- may be
                // anything.
                Assert.Contains("Your 20% coupon code is DC20-", output);
            }
        }

        [Fact]
        public void RaceLicenceBoughtInTheRaceIsRefusedWhileOneIsHeld()
        {
            using (var game = new GameSession())
            {
                // The licence was already bought in ToLobby, so buying again inside the race opens
                // the popup with the red refusal and Has_Race_Licence stays true.
                string output = game.Play(InRace(
                    "call TR_GameController.GetLicense",
                    "call TR_GameController.PurchaseLicense",
                    "frames 10",
                    "get TR_GameController.License_Buy_Popup.activeSelf",
                    "get TR_GameController.License_Buy_Popup.transform.0.0.gameObject.Text.text",
                    "get Communication.InfoControl.Has_Race_Licence"));
                Assert.Contains("License_Buy_Popup.activeSelf = True", output);
                Assert.Contains("<color=#ff0000>You already hold this licence.</color>", output);
                Assert.Contains("Has_Race_Licence = True", output);
            }
        }
    }
}
