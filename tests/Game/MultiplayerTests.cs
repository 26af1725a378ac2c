/*
 * Plays the online mode end to end through GameSession: each test signs up, usually enters the
 * lobby with a team and a color, then feeds a script of call, set, get, trigger, click, frames and
 * wait commands and asserts on the text that the gets write into the returned output. The scripts
 * cover buying a ticket, a password room with chat, a public heat that goes into track building,
 * the garage's strat-part limits, and a full race from the time trial to the podium. The shared
 * command arrays are built once and put in front of each script, so every test starts from the
 * same signed-up state. The last test plays a second script on the same session to check what is
 * still set afterwards.
 */
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// GalsaBex multiplayer from the player's scene 0 against the game server and the in-process Photon: lobby and rooms,
    /// track building, the race scene; the garage's strat parts.
    /// </summary>
    public class MultiplayerTests
    {
        /// <summary>
        /// GameSession.SignUp's commands followed by 30 frames; the garage test starts from this
        /// prefix alone, without entering the lobby.
        /// </summary>
        static readonly string[] SignUp = GameSession.SignUp.Concat(new[] { "frames 30" }).ToArray();

        /// <summary>
        /// Extends SignUp with the lobby entry: the online mode button, team color 1, team 2, then
        /// 200 frames. The race test later replays only these four steps, through
        /// Skip(SignUp.Length), to get back to the lobby on the session it already used.
        /// </summary>
        static readonly string[] SignUpAndEnterLobby = SignUp.Concat(new[]
        {
            "call MainMenu_Controller.GalsaBex_Btn OQ",
            "call MainMenu_Controller.OnlineTeamColor 1",
            "call MainMenu_Controller.Btn_Team_Selection 2",
            "frames 200"
        }).ToArray();

        /// <summary>
        /// Runs the lobby prefix followed by the test's own commands as one script and returns the
        /// whole output, so the caller's commands always run after the lobby entry.
        /// </summary>
        static string Play(GameSession game, params string[] commands) => game.Play(SignUpAndEnterLobby.Concat(commands).ToArray());

        [Fact]
        public void TicketPrivateRoomPasswordChatAndServerGame()
        {
            using (var game = new GameSession())
            {
                // Tries a ticket at 5000 credits and again at 150000, creates room Rally with
                // password pw1, picks team and color, reads the track image with another client as
                // master, chats, leaves, and tries again with a wrong password.
                string output = Play(game,
                    "set Communication.InfoControl.ChaseCredits 5000",
                    "call MultiplayerController.BuyTicket_Btn",
                    "get MultiplayerController.IsTicketPurchased",
                    "set Communication.InfoControl.ChaseCredits 150000",
                    "call MultiplayerController.BuyTicket_Btn",
                    "get MultiplayerController.IsTicketPurchased",
                    "get Communication.InfoControl.ChaseCredits",
                    "call L9_Interface.BtnRooms",
                    "frames 10",
                    "set L9_Interface.roomNameField.text Rally",
                    "set L9_Interface.roomPasswordField.text pw1",
                    "call L9_Interface.BtnCreateRoom",
                    "frames 30",
                    "get PhotonNetwork.CurrentRoom.CustomProperties",
                    "call L9_Interface.Btn_Team_Selection 2",
                    "call L9_Interface.BtnColorSelection 3",
                    "get PhotonNetwork.LocalPlayer.CustomProperties",
                    // Another player is the host: a change of the room's properties shows the host's track choice.
                    "set PhotonNetwork.CurrentRoom.MasterClientId 0",
                    "call MultiplayerController.UpdateDriversCount",
                    "get L9_Interface.trackImgArea.sprite",
                    "set PhotonNetwork.CurrentRoom.MasterClientId 1",
                    "set MultiplayerController.chatInputField.text Hello all",
                    "call MultiplayerController.Button_SendChat true",
                    "frames 5",
                    "get MultiplayerController.allChatText.text",
                    "call L9_Interface.BtnLeaveRoom",
                    "frames 20",
                    "set L9_Interface.roomPasswordField.text wrong",
                    "call L9_Interface.BtnCreateRoom",
                    "frames 20",
                    "get PhotonNetwork.InRoom");
                // 5000 credits are too few, so the first read is False. At 150000 the purchase
                // goes through and leaves 50000, so a ticket costs 150000 - 50000 = 100000 here.
                Assert.Contains("MultiplayerController.IsTicketPurchased = False", output);
                Assert.Contains("MultiplayerController.IsTicketPurchased = True", output);
                Assert.Contains("Communication.InfoControl.ChaseCredits = 50000", output);
                // The room's properties must carry the password pw1 that was typed into the field
                // before BtnCreateRoom.
                Assert.Contains("C6: pw1, C7: 1, C8: 1, C9: 1", output);
                // The local player's properties must show the color 3 and the team 2 picked just
                // before they were read.
                Assert.Contains("color: 3, team: 2, p_id: 1, type: 1", output);
                Assert.Contains("L9_Interface.trackImgArea.sprite = spriteBuildTrack", output);
                // The chat line must be prefixed with the player's name inside an orange color
                // tag.
                Assert.Contains("<color=orange>Ann</color>: Hello all", output);
                // The final read, taken after the attempt with password "wrong", must be the very
                // last line, and it must report that the player is not in a room.
                Assert.EndsWith("PhotonNetwork.InRoom = False\n", output);
            }
        }

        [Fact]
        public void PublicHeatStartsTrackBuildingWherePiecesArePlacedInTurnsThenTheTrackIsSavedForTheRace()
        {
            using (var game = new GameSession())
            {
                // A limit of one player lets the lone player fill the room, so
                // StartMultiplayerSession goes on to track building without waiting for others.
                string output = Play(game,
                    "set MultiplayerController.maxPlayersInRoom 1",
                    "call MultiplayerController.BuyTicket_Btn",
                    "call MultiplayerController.StartMultiplayerSession",
                    "frames 60",
                    "get PhotonNetwork.CurrentRoom.CustomProperties",
                    "get MultiplayerController.trackBuildingStarted",
                    "get MultiplayerTrackBuildingController.trackObj.transform.childCount",
                    "call MultiplayerTrackBuildingController.PlaceTrackPiece",
                    "frames 12",
                    "get MultiplayerTrackBuildingController.trackObj.transform.childCount",
                    "call MultiplayerRPCs.UndoRequest 3",
                    "frames 12",
                    "get MultiplayerTrackBuildingController.trackObj.transform.childCount",
                    "call MultiplayerController.StartGameAfterTrackbuilding",
                    "wait 8",
                    "get Communication.InfoControl.sceneIndex",
                    "get PhotonNetwork.CurrentRoom.CustomProperties");
                Assert.Contains("C0: 1, C1: team, C5:", output);
                Assert.Contains("C8: 1, C9: 0", output);
                Assert.Contains("MultiplayerController.trackBuildingStarted = True", output);
                // One PlaceTrackPiece gives 4 children and UndoRequest 3 takes one off, leaving 3;
                // the trailing "\n" keeps these from matching a longer count such as 40.
                Assert.Contains("trackObj.transform.childCount = 4\n", output);
                Assert.Contains("trackObj.transform.childCount = 3\n", output);
                // After StartGameAfterTrackbuilding and wait 8, scene 13 must be loaded, and the
                // room properties then end with C9: 0, C2: 1.
                Assert.Contains("Communication.InfoControl.sceneIndex = 13", output);
                Assert.Contains("C9: 0, C2: 1", output);
            }
        }

        [Fact]
        public void GaragePicksStratPartsWithinTheirLimits()
        {
            // Child 8 of the strat piece area is added seven times and child 0 three times, more
            // times than either limit allows.
            const string Weather = "call L15_Garage_StratParts.AddStratPiece L15_Garage_StratParts.stratPieceArea.transform.8";
            const string DoubleTurn = "call L15_Garage_StratParts.AddStratPiece L15_Garage_StratParts.stratPieceArea.transform.0";
            using (var game = new GameSession())
            {
                // Garage_Btn must load scene 14 from the menu. No lobby entry is needed, so SignUp
                // is used directly instead of Play.
                string output = game.Play(SignUp.Concat(new[] { "call MainMenu_Controller.Garage_Btn", "wait 5", "get Communication.InfoControl.sceneIndex" })
                    .Concat(Enumerable.Repeat(Weather, 7)).Concat(Enumerable.Repeat(DoubleTurn, 3)).Concat(new[]
                    {
                        "get L15_Garage_StratParts.myStratParts",
                        "click L15_Garage_StratParts.availableSPs.transform.0",
                        "click L15_Garage_StratParts.availableSPs.transform.1",
                        "click L15_Garage_StratParts.availableSPs.transform.1",
                        "get L15_Garage_StratParts.myStratParts",
                        "get L15_Garage_StratParts.availableSPs.transform.childCount"
                    }).ToArray());
                Assert.Contains("Communication.InfoControl.sceneIndex = 14", output);
                // Seven WEATHER adds stop at 6 and three DOUBLE_TURN adds stop at 2. The three
                // clicks then take one WEATHER and both DOUBLE_TURN, which leaves WEATHER: 5 as
                // the only entry and a single child in availableSPs.
                Assert.Contains("myStratParts = 2 items: WEATHER: 6, DOUBLE_TURN: 2\n", output);
                Assert.Contains("myStratParts = 1 items: WEATHER: 5\n", output);
                Assert.EndsWith("availableSPs.transform.childCount = 1\n", output);
            }
        }

        [Fact]
        public void TimeTrialRankingThenTurnBasedLapsToThePodiumTheServerEndAndTheHeatStandings()
        {
            // One lap is fifteen forward presses, each followed by 20 frames (30 commands), then
            // the exits of the allowlap and upgradelap triggers. lap.Skip(30) keeps only those two
            // exits, which close the lap the script has already begun by hand.
            string[] lap = Enumerable.Repeat(new[] { "call GalsaBex_CarController.Steering_Btn_Call F", "frames 20" }, 15).SelectMany(c => c)
                .Concat(new[] { "trigger GalsaBex_CarController allowlap exit", "trigger GalsaBex_CarController upgradelap exit" }).ToArray();
            using (var game = new GameSession())
            {
                // Buys a ticket, creates a room and selects track 0, runs the time trial with a
                // single F press and wait 22, starts the race, ends the countdown, applies a
                // weather part, then drives, crashes, visits the pit and drives three more laps.
                string output = Play(game, new[]
                    {
                        "call MultiplayerController.BuyTicket_Btn",
                        "call L9_Interface.BtnRooms",
                        "frames 10",
                        "set L9_Interface.roomNameField.text Rally",
                        "call L9_Interface.BtnCreateRoom",
                        "frames 30",
                        "call L9_Interface.BtnSelectTrack 0",
                        "call MultiplayerController.BtnStartGame",
                        "wait 6",
                        "call GalsaBex_CarController.Steering_Btn_Call F",
                        "wait 22",
                        "get GalsaBex_GameController.TimetrailPanel.transform.0.gameObject.Text.text",
                        "get PhotonNetwork.CurrentRoom.CustomProperties",
                        "call MultiplayerGamePlay.SendStartRaceSignal",
                        "frames 10",
                        "call Countdown_UI.Counter_Expire",
                        "call MultiplayerGamePlayRPCs.UseWeatherStratPart 1 2 1",
                        "get GalsaBex_GameController.WeatherNo",
                        "call GalsaBex_CarController.Steering_Btn_Call S",
                        "call GalsaBex_CarController.Steering_Btn_Call R2",
                        "frames 20"
                    }.Concat(lap.Skip(30)).Concat(new[]
                    {
                        // A move whose forward probe finds the track, into the boundary: crash, then a new heading
                        "call GalsaBex_CarController.Steering_Btn_Call F",
                        "trigger GalsaBex_CarController.Path.WP_F_1.gameObject.GalsaBex_WP_Detector wp",
                        "frames 1",
                        "trigger GalsaBex_CarController boundry",
                        "get GalsaBex_CarController.CrashCount",
                        "get GalsaBex_GameController.Crash_Massage_Txt.text",
                        "call GalsaBex_GameController.Rotate_After_Crash f",
                        "frames 5",
                        "get Time.timeScale",
                        "trigger GalsaBex_CarController garage",
                        "get GalsaBex_GameController.PitStopUI.activeSelf",
                        "trigger GalsaBex_CarController garage exit",
                        "call GalsaBex_StratParts.StratPieceAction WEATHER"
                    }).Concat(lap).Concat(lap).Concat(lap).Concat(new[]
                    {
                        "frames 30",
                        "get GalsaBex_CarController.MyCurrentLap",
                        "get GalsaBex_CarController.Allowed_Move_Count",
                        "get GalsaBex_GameController.VictoryPodio_Popup.activeSelf",
                        "get GalsaBex_GameController.txtPosName.0.text",
                        "get Information_PopUp.Message_txt.text",
                        "call MultiplayerGamePlayRPCs.GameEnded 1",
                        "frames 30"
                    }).ToArray());
                // Second script on the same session: the lobby entry without sign-up, after 60
                // frames, then reads the sub level and the ticket flag.
                string lobby = game.Play(SignUpAndEnterLobby.Skip(SignUp.Length).Prepend("frames 60").Concat(new[]
                    {
                        "get Communication.InfoControl.DS_SUB_LVL",
                        "get MultiplayerController.IsTicketPurchased"
                    }).ToArray());
                // With one F press and a wait of 22 the time trial runs out, so the panel's first
                // row shows position 1 for the player, marked "(time over)".
                Assert.Contains("TimetrailPanel.transform.0.gameObject.Text.text = 1\t: Ann\t:\t (time over)", output);
                Assert.Contains("C3: 2", output);
                Assert.Contains("Time trial position 1.", output);
                Assert.Contains("GalsaBex_GameController.WeatherNo = 1", output);
                // The F move whose waypoint was reached, followed by the boundry trigger, counts
                // one crash and shows the lost Lane Shift speed-up message.
                Assert.Contains("GalsaBex_CarController.CrashCount = 1", output);
                Assert.Contains("Crash_Massage_Txt.text = You've lost the ability to Speed Up when using Lane Shift", output);
                Assert.Contains("Time.timeScale = 1", output);
                Assert.Contains("GalsaBex_GameController.PitStopUI.activeSelf = True", output);
                // Must appear once StratPieceAction WEATHER has been called at the end of the pit
                // visit.
                Assert.Contains("Key: weather_part Value: 1", output);
                // The partial first lap plus three full laps give four lap exits, so MyCurrentLap
                // reads 4.
                Assert.Contains("GalsaBex_CarController.MyCurrentLap = 4", output);
                Assert.Contains("GalsaBex_CarController.Allowed_Move_Count = 8", output);
                // The message may end with either wording, a completed lap with its digit or the
                // finish line, so a regex is used instead of Contains.
                Assert.Matches(@"Information_PopUp.Message_txt.text = [^\n]*Ann (completed lap \d|reached finish line)", output);
                Assert.Contains("VictoryPodio_Popup.activeSelf = True", output);
                Assert.Contains("txtPosName.0.text = Ann", output);
                // Checked after GameEnded 1 ends the game from the server's side.
                Assert.Contains("No reward for this game.", output);
                // Back in the lobby the output shows SubLevel: 1, DS_SUB_LVL reads 2, and the
                // ticket bought before the race is still held.
                Assert.Contains("SubLevel: 1", lobby);
                Assert.Contains("Communication.InfoControl.DS_SUB_LVL = 2", lobby);
                Assert.Contains("MultiplayerController.IsTicketPurchased = True", lobby);
            }
        }
    }
}
