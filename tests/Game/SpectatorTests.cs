/*
 * Runs the game end to end through GameSession: each test builds a list of text commands (call,
 * get, set, wait, frames, scene, click, tap), passes it to Play, and then searches the returned
 * text for expected "name = value" readings and logged messages. SignedUp, Commands, SignIn and
 * the EnterHeat string assemble these lists. BuyHeatTicket runs a sign-up plus a shop purchase and
 * pulls the bought ticket code out of the output, so later Play calls on the same session can type
 * it in. Contains and Matches search the whole output, so most checks do not fix the order of what
 * they find.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Spectators and the GP event from the player's scene 0 against the game server and the in-process Photon.
    /// </summary>
    public class SpectatorTests
    {
        /// <summary>
        /// Prepends GameSession.SignUp to the given steps, so every list built with it creates an
        /// account before its own steps run.
        /// </summary>
        static string[] SignedUp(params string[] commands) => GameSession.SignUp.Concat(commands).ToArray();

        /// <summary>
        /// Spectator flow in four rounds. The account hosts room R1 without starting it and leaves.
        /// As spectator it then finds no ticket and is refused. It hosts R1 again and starts the
        /// game. As spectator it is admitted, gets the player-ID list, sees sector and time-trial
        /// updates, bets, and reads both end-of-game messages.
        /// </summary>
        [Fact]
        public void SpectatorIsLetInOnceTheHostHasStartedTheRaceAndWinsTheBetOnTheWinner()
        {
            // Each test creates its own GameSession inside using, so the session is disposed when
            // the test ends.
            using (var game = new GameSession())
            {
                string output = game.Play(SignedUp(
                    "call MainMenu_Controller.ChangeScreenUI SE",
                    "wait 4",
                    "call MultiplayerController.BuyTicket_Btn",
                    "call L9_Interface.BtnRooms",
                    "wait 3",
                    "set L9_Interface.roomNameField.text R1",
                    "call L9_Interface.BtnCreateRoom",
                    "wait 3",
                    "call L9_Interface.BtnSelectTrack 0",
                    "call L9_Interface.BtnLeaveRoom",
                    "wait 2",
                    "call PhotonNetwork.Disconnect",
                    "scene 0",
                    "frames 30",
                    "call MainMenu_Controller.Btn_Audience 0",
                    "wait 3",
                    "call MultiplayerController.BuyTicket_Btn",
                    "call L9_Interface.BtnSpectate",
                    "wait 4",
                    "get L9_Interface.availableTicketsSpectator",
                    "call L9_Interface.CheckSpectatorWait R1",
                    "wait 3",
                    "get Communication.InfoControl.IsSpectatorAllowed",
                    "call PhotonNetwork.Disconnect",
                    "scene 0",
                    "frames 30",
                    "get L9_Interface.isSpectatorMode",
                    "call MainMenu_Controller.ChangeScreenUI SE",
                    "wait 4",
                    "call MultiplayerController.BuyTicket_Btn",
                    "call L9_Interface.BtnRooms",
                    "wait 3",
                    "set L9_Interface.roomNameField.text R1",
                    "call L9_Interface.BtnCreateRoom",
                    "wait 3",
                    "call L9_Interface.BtnSelectTrack 0",
                    "wait 2",
                    "call MultiplayerController.BtnStartGame",
                    "wait 2",
                    "call L9_Interface.BtnLeaveRoom",
                    "wait 2",
                    "call PhotonNetwork.Disconnect",
                    "scene 0",
                    "frames 30",
                    "call MainMenu_Controller.Btn_Audience 0",
                    "wait 3",
                    "call MultiplayerController.BuyTicket_Btn",
                    "call L9_Interface.BtnSpectate",
                    "wait 4",
                    "call L9_Interface.CheckSpectatorWait R1",
                    "wait 4",
                    "get Communication.InfoControl.IsSpectatorAllowed",
                    "get PhotonNetwork.CurrentRoom.Name",
                    "get PhotonNetwork.CurrentRoom.CustomProperties",
                    "get PhotonNetwork.LocalPlayer.CustomProperties",
                    // The master's player-ID list sends the spectator to the race view; the bet goes on driver 1 (this account)
                    "call MultiplayerRPCs.UpdatePlayerIDs 1",
                    "wait 5",
                    "get Communication.InfoControl.sceneIndex",
                    "call L9_SpectatorRPCs.SectorRecordUpdate 1 12.5 1 0",
                    "call L9_SpectatorRPCs.SectorRecordUpdate 1 14 1 0",
                    "get L9_SpectatorRPCs.s1_sectorRecord_Text.text",
                    "call L9_SpectatorRPCs.TimetrialTime 1 30",
                    "wait 3.5",
                    "get L9_SpectatorRPCs.timeTrialDialog.activeSelf",
                    "get L9_SpectatorRPCs.betCurrentTime",
                    "get Communication.InfoControl.ChaseCredits",
                    "call L9_SpectatorRPCs.PlaceBetOnPlayer 1 1 L9_SpectatorRPCs.ttRow.transform.5.gameObject.Button",
                    "wait 2",
                    "get Communication.InfoControl.ChaseCredits",
                    "call L9_SpectatorRPCs.GameEnded 1",
                    "wait 2",
                    "get L9_SpectatorRPCs.msgTxt.text",
                    // The driver's client reports the end of game 4 (the room's C7) with driver 1 the winner
                    "call Communication.InfoControl.webAPIServives.EndGame 0 4 1 1 null null",
                    "wait 2",
                    "call L9_SpectatorRPCs.GameEnded 1",
                    "wait 2",
                    "get L9_SpectatorRPCs.msgTxt.text"));
                // Contains does not fix order. This check and the True reading below only require
                // that a False and a True value of IsSpectatorAllowed both appear somewhere. The
                // script reads the first value against the room whose host never started the game.
                Assert.Contains("L9_Interface.availableTicketsSpectator = 0", output);
                Assert.Contains("Communication.InfoControl.IsSpectatorAllowed = False", output);
                Assert.Contains("L9_Interface.isSpectatorMode = False", output);
                Assert.Contains("Communication.InfoControl.IsSpectatorAllowed = True", output);
                Assert.Contains("PhotonNetwork.CurrentRoom.Name = R1", output);
                // The room's custom properties must list C2 as -1 and C7 as 4, the same game
                // number that is later passed to EndGame.
                Assert.Contains("C2: -1", output);
                Assert.Contains("C7: 4", output);
                // By default . does not match a newline, so "type: 2" must appear on the same
                // output line as the local player's properties.
                Assert.Matches("LocalPlayer.CustomProperties = .*type: 2", output);
                Assert.Contains("Communication.InfoControl.sceneIndex = 17", output);
                // This is a logged message, not a get reading, so it only has to appear somewhere
                // in the output.
                Assert.Contains("Adjusting Sectors on preloaded track", output);
                // Two SectorRecordUpdate calls send 12.5 and then 14 with the same other
                // arguments, and the single reading taken after both must be 12.50. So the later
                // 14 does not replace it, and the value is shown with two decimals.
                Assert.Contains("L9_SpectatorRPCs.s1_sectorRecord_Text.text = 12.50", output);
                Assert.Contains("L9_SpectatorRPCs.timeTrialDialog.activeSelf = True", output);
                // The bet countdown, read after the time-trial dialog opens, must be 57 or 58
                // followed by a newline. This rules out longer numbers such as 570 and allows one
                // second of timing slack.
                Assert.Matches("L9_SpectatorRPCs.betCurrentTime = 5[78]\n", output);
                Assert.Contains("is Bet Placed: True", output);
                // The Replace deletes every output line that does not start with the ChaseCredits
                // prefix, so only credit readings remain, one after another. The check then needs
                // 9900000 directly followed by 9800000. That is a drop of 100000 from placing the
                // bet, with no other credit reading between the two.
                Assert.Contains("Communication.InfoControl.ChaseCredits = 9900000\nCommunication.InfoControl.ChaseCredits = 9800000", Regex.Replace(output, "^(?!Communication.InfoControl.ChaseCredits).*\n", "", RegexOptions.Multiline));
                // The first GameEnded comes before the driver's EndGame report and must give the
                // lost message. The second comes after EndGame names driver 1 the winner and must
                // report 200000 CC won.
                Assert.Contains("msgTxt.text = Unfortunately your player lost the race.", output);
                Assert.Contains("You won 200000 CC in race on winning player.", output);
            }
        }

        /// <summary>
        /// Grand Prix listing: reads the scene index before and after buying through the shop,
        /// lists the heats of room list 1, and enters the second tournament.
        /// </summary>
        [Fact]
        public void GrandPrixListsTournamentsAndTheHeatsOfThePlayersStage()
        {
            using (var game = new GameSession())
            {
                string output = game.Play(SignedUp(
                    "call MainMenu_Controller.ChangeScreenUI GPE",
                    "wait 2",
                    "get Communication.InfoControl.sceneIndex",
                    "call MainMenu_Controller.Shop_Buy_RL_Btn true",
                    "wait 2",
                    "get Communication.InfoControl.ChaseCredits",
                    "call MainMenu_Controller.ChangeScreenUI GPE",
                    "wait 4",
                    "call GPE_MultiplayerController.BuyTicket_Btn",
                    "call GPE_Interface.BtnRooms",
                    "wait 4",
                    "call GPE_Interface.checkRooms 1",
                    "wait 3",
                    "get Communication.InfoControl.sceneIndex",
                    "get GPE_Interface.GPE_Room_Name",
                    "get GPE_Interface.GPE_LevelNo",
                    "call GPE_Interface.tournamentListPanel.transform.1.gameObject.GPE_Tournament_Obj.EnterButton",
                    "wait 3",
                    "get GPE_Interface.roomsListPanel.transform.1.0.gameObject.Text.text"));
                // The Shop_Buy_RL_Btn purchase must leave the account at 9000000 credits.
                Assert.Contains("Communication.InfoControl.ChaseCredits = 9000000", output);
                Assert.Contains("roomsListPanel.transform.1.0.gameObject.Text.text = Summer Grand Prix heat 1", output);
                // The script reads sceneIndex twice, once before the shop purchase and once after
                // checkRooms. Both 0 and 22 must appear, and Contains does not say which reading
                // gave which.
                Assert.Contains("Communication.InfoControl.sceneIndex = 0", output);
                Assert.Contains("Communication.InfoControl.sceneIndex = 22", output);
                // A list reading is shown as an item count followed by the items, separated by
                // commas.
                Assert.Contains("GPE_Interface.GPE_Room_Name = 3 items: Spring Grand Prix heat 1, Spring Grand Prix heat 2, Spring Grand Prix heat 3", output);
                Assert.Contains("Room_Name: Spring Grand Prix heat 1", output);
                Assert.Contains("Not Qualification", output);
            }
        }

        /// <summary>
        /// Steps shared by the heat tests, stored as one string joined with | and split again by
        /// Commands. No step in it can contain a | itself. It buys through Shop_Buy_RL_Btn, opens
        /// the GPE rooms, enters the first tournament, clicks the element at index 4 of the room
        /// row, and lets five frames pass.
        /// </summary>
        const string EnterHeat = "call MainMenu_Controller.Shop_Buy_RL_Btn true|wait 2|call MainMenu_Controller.ChangeScreenUI GPE|wait 4|call GPE_MultiplayerController.BuyTicket_Btn|call GPE_Interface.BtnRooms|wait 4|call GPE_Interface.tournamentListPanel.transform.0.gameObject.GPE_Tournament_Obj.EnterButton|wait 3|click GPE_Interface.roomsListPanel.transform.1.4|frames 5";

        /// <summary>
        /// Signs up and buys the first GP heat ticket through the button of its cloned shop row; returns the ticket code.
        /// </summary>
        static string BuyHeatTicket(GameSession game)
        {
            // Starts with the sign-up steps, so callers use it as the first Play on a new session.
            // The click goes through a nested child path of the cloned shop row.
            string output = game.Play(SignedUp(
                "call MainMenu_Controller.Shop_Buy_GP_Event_Ticket true",
                "wait 2",
                "click MainMenu_Controller.Shop_Buy_GPET_Panel.transform.3.0.0.1.6",
                "wait 2",
                "get MainMenu_Controller.gpet_temp",
                "get Communication.InfoControl.ChaseCredits"));
            // The purchase is checked through the credit reading before any code is taken from the
            // output.
            Assert.Contains("Communication.InfoControl.ChaseCredits = 7000000", output);
            // gpet_temp is read as a three-item list. The regex takes its first item when that
            // item starts with GP1- and the second item is Spring Grand Prix heat 1. With no
            // match, Groups[1].Value is an empty string.
            return Regex.Match(output, @"gpet_temp = 3 items: (GP1-\S+), Spring Grand Prix heat 1,").Groups[1].Value;
        }

        /// <summary>
        /// Splits a |-joined step string and appends the extra steps, giving one array for Play.
        /// For example, Commands("a|b", "c") gives a, b, c.
        /// </summary>
        static string[] Commands(string joined, params string[] more)
        {
            var all = new System.Collections.Generic.List<string>(joined.Split('|'));
            all.AddRange(more);
            return all.ToArray();
        }

        /// <summary>
        /// Heat entry: a wrong code is refused and the bought code admits the player. The countdown
        /// is then shortened so the race start and track building can be checked.
        /// </summary>
        [Fact]
        public void HeatTicketCodeLetsThePlayerInAndTheCountdownStartsTrackBuilding()
        {
            using (var game = new GameSession())
            {
                string code = BuyHeatTicket(game);
                // Fails the test early when BuyHeatTicket's regex found no code.
                Assert.NotEqual("", code);
                // First a code other than the bought one is entered, then the bought code. Team
                // and colour are chosen, and timeCounter is set to 0.5 so the countdown can finish
                // within the following 60 frames. After that, three track pieces are placed,
                // followed by an undo.
                string output = game.Play(Commands(EnterHeat,
                    "set GPE_Interface.authPasswordField.text GP1-0",
                    "call GPE_Interface.BtnAuthJoinRoom",
                    "get GPE_Interface.authError.text",
                    "set GPE_Interface.authPasswordField.text " + code,
                    "call GPE_Interface.BtnAuthJoinRoom",
                    "wait 3",
                    "get PhotonNetwork.CurrentRoom.Name",
                    "get GPE_Interface.Team_Selection_Panel.activeSelf",
                    "call GPE_Interface.Btn_Team_Selection 1",
                    "call GPE_Interface.BtnColorSelection 2",
                    "set GPE_Interface.GPE_TimmerPanel.GPE_Timmer.timeCounter 0.5",
                    "frames 60",
                    "get GPE_Interface.GPE_TimmerPanel.GPE_Timmer.TimmerText.text",
                    "wait 3",
                    "get PhotonNetwork.CurrentRoom.CustomProperties",
                    "get GPE_MultiplayerController.trackBuildingStarted",
                    "get GPE_MultiplayerTrackBuildingController.trackObj.transform.childCount",
                    "call GPE_MultiplayerTrackBuildingController.PlaceTrackPiece",
                    "frames 12",
                    "get GPE_MultiplayerTrackBuildingController.trackObj.transform.childCount",
                    "call GPE_MultiplayerTrackBuildingController.PlaceTrackPiece",
                    "frames 12",
                    "call GPE_MultiplayerTrackBuildingController.PlaceTrackPiece",
                    "frames 12",
                    "get GPE_MultiplayerTrackBuildingController.trackObj.transform.childCount",
                    "call GPE_MultiplayerTrackBuildingController.UndoAction",
                    "frames 2",
                    "tap GPE_MultiplayerTrackBuildingController.trackObj.transform.3",
                    "frames 30",
                    "get GPE_MultiplayerTrackBuildingController.trackObj.transform.childCount"));
                Assert.Contains("GPE_Interface.authError.text = Invalid password!", output);
                // The bought code must lead into the room named Spring Grand Prix heat 10.
                Assert.Contains("PhotonNetwork.CurrentRoom.Name = Spring Grand Prix heat 10", output);
                Assert.Contains("GPE_Interface.Team_Selection_Panel.activeSelf = True", output);
                Assert.Contains("TimmerText.text = Starting the Race", output);
                // After the countdown, the room's custom properties must show these C2 to C5
                // entries and hold the entered ticket code under C6.
                Assert.Contains("C2: -1, C3: 0, C4: -1, C5:", output);
                Assert.Contains("C6: " + code, output);
                Assert.Contains("GPE_MultiplayerController.trackBuildingStarted = True", output);
                // Placed pieces 4 and 5, then a tap on piece 4 in undo mode takes them back.
                GameSession.InOrder(output,
                    "trackObj.transform.childCount = 3\n",
                    "trackObj.transform.childCount = 4\n",
                    "trackObj.transform.childCount = 6\n",
                    "Going for Undo",
                    "trackObj.transform.childCount = 4\n");
            }
        }

        /// <summary>
        /// Steps that log out, wait, enter the given address and the password used by the accounts
        /// these tests create, and sign in. They are spliced into larger step lists.
        /// </summary>
        static string[] SignIn(string email) => new[]
        {
            "call MainMenu_Controller.Logout_Btn",
            "frames 30",
            "set MainMenu_Controller.User_Email.text " + email,
            "set MainMenu_Controller.User_Password.text secret",
            "call MainMenu_Controller.SignIn_TermOfUseButton true",
            "frames 30"
        };

        /// <summary>
        /// Two accounts in one session: the first opens a heat room and leaves it. The second later
        /// finds that room in the list, showing local start time, and joins it with its own ticket
        /// code.
        /// </summary>
        [Fact]
        public void HeatRoomOfAnotherPlayerIsListedWithItsHeatsLocalTimeAndJoinedWithATicketCode()
        {
            // The player's clock is an hour ahead of the server's UTC times.
            using (var game = new GameSession(timeZone: "Etc/GMT-1"))
            {
                // The first account buys its ticket. A second account is then signed up in the
                // same session and buys one too.
                string annCode = BuyHeatTicket(game);
                // Play also takes the steps as separate string arguments, without an array.
                string output = game.Play(
                    "frames 30",
                    "call MainMenu_Controller.Logout_Btn",
                    "frames 30",
                    "set MainMenu_Controller.SignUp_User_Name.text Bob",
                    "set MainMenu_Controller.SignUp_User_Email.text bob@example.com",
                    "set MainMenu_Controller.SignUp_User_Password.text secret",
                    "set MainMenu_Controller.SignUp_CityZip_Code.text 8000",
                    "call MainMenu_Controller.SignUp_TermOfUseButton true",
                    "frames 30",
                    "call MainMenu_Controller.Shop_Buy_GP_Event_Ticket true",
                    "wait 2",
                    "click MainMenu_Controller.Shop_Buy_GPET_Panel.transform.3.0.0.1.6",
                    "wait 2",
                    "get MainMenu_Controller.gpet_temp");
                // Unlike BuyHeatTicket, this pattern does not require the heat name as the second
                // item.
                string bobCode = Regex.Match(output, @"gpet_temp = 3 items: (GP1-\S+),").Groups[1].Value;
                // Ann opens heat 1's room and leaves it; Bob finds it in the room list.
                output = game.Play(Commands("frames 30|" + string.Join("|", SignIn("ann@example.com")) + "|" + EnterHeat,
                    "get GPE_Interface.GPE_Time",
                    "get GPE_Interface.roomsListPanel.transform.1.1.gameObject.Text.text",
                    "set GPE_Interface.authPasswordField.text " + annCode,
                    "call GPE_Interface.BtnAuthJoinRoom",
                    "wait 3",
                    "call GPE_Interface.BtnLeaveRoom",
                    "wait 3",
                    // Joined a second time, the room's timer is still sent every five seconds
                    "call GPE_Interface.BtnAuthJoinRoom",
                    "wait 3",
                    "call GPE_Interface.BtnLeaveRoom",
                    "get Time.time",
                    "wait 10",
                    "get Time.time",
                    "call GPE_Interface.LoadLevel 0",
                    "wait 3").Concat(SignIn("bob@example.com")).Concat(new[]
                    {
                        "call MainMenu_Controller.Shop_Buy_RL_Btn true",
                        "wait 2",
                        "call MainMenu_Controller.ChangeScreenUI GPE",
                        "wait 4",
                        "call GPE_MultiplayerController.BuyTicket_Btn",
                        "call GPE_Interface.BtnRooms",
                        "wait 4",
                        "call GPE_Interface.BtnRooms",
                        "call GPE_Interface.tournamentListPanel.transform.1.gameObject.GPE_Tournament_Obj.EnterButton",
                        "wait 3",
                        "call GPE_Interface.BtnRooms",
                        "frames 1",
                        "get GPE_Interface.roomsListPanel.transform.childCount",
                        "call GPE_Interface.tournamentListPanel.transform.0.gameObject.GPE_Tournament_Obj.EnterButton",
                        "wait 3",
                        "call GPE_Interface.BtnRooms",
                        "frames 1",
                        "get GPE_Interface.roomsListPanel.transform.2.0.gameObject.Text.text",
                        "get GPE_Interface.roomsListPanel.transform.2.1.gameObject.Text.text",
                        "click GPE_Interface.roomsListPanel.transform.2.4",
                        "set GPE_Interface.authPasswordField.text " + bobCode,
                        "call GPE_Interface.BtnAuthJoinRoom",
                        "wait 3",
                        "get PhotonNetwork.CurrentRoom.Name",
                        "get Communication.InfoControl.GPE_RoomID"
                    }).ToArray());
                // Captures the first heat start time, as HH:mm, from the GPE_Time list read on the
                // first account's entry.
                var start = Regex.Match(output, @"GPE_Time = 3 items: (\d\d:\d\d),");
                // Shifts that time by the session's one-hour offset. ParseExact places the time on
                // today's date, so 23:30 plus an hour becomes 00:30 of the next day and is
                // formatted as 00:30, matching a clock that wraps past midnight.
                string local = System.DateTime.ParseExact(start.Groups[1].Value, "HH:mm", null).AddHours(1).ToString("HH:mm");
                // The room row's second text must begin with that local time followed by " | ".
                Assert.Contains("roomsListPanel.transform.1.1.gameObject.Text.text = " + local + " | ", output);
                // The lazy Singleline match runs from the first Time.time reading to the second,
                // which covers the ten-second wait after the second leave. RoomTimmerSync should
                // be counted there 2 or 3 times, depending on where the five-second ticks fall
                // within the window.
                string synced = Regex.Match(output, "Time.time = .*?Time.time = ", RegexOptions.Singleline).Value;
                Assert.InRange(Regex.Matches(synced, "RoomTimmerSync").Count, 2, 3);
                // Before the heats are loaded, and while another tournament's are, the room is not listed.
                Assert.DoesNotContain("ArgumentOutOfRangeException", output);
                Assert.Contains("roomsListPanel.transform.childCount = 2", output);
                // After the first tournament is entered, the room appears as row 2 with its heat
                // name. It shows the same local start time the first account saw.
                Assert.Contains("roomsListPanel.transform.2.0.gameObject.Text.text = Spring Grand Prix heat 10", output);
                Assert.Contains("roomsListPanel.transform.2.1.gameObject.Text.text = " + local + " | ", output);
                Assert.Contains("PhotonNetwork.CurrentRoom.Name = Spring Grand Prix heat 10", output);
                // The second account's own code opens the same heat 10 room, and GPE_RoomID then
                // reads 1.
                Assert.Contains("Communication.InfoControl.GPE_RoomID = 1", output);
            }
        }

        /// <summary>
        /// Heat race and follow-up: the player wins heat 1 and gets a coupon and a next-heat timer.
        /// A second entry in the same session then asks for an email and leads into heat 20.
        /// </summary>
        [Fact]
        public void HeatRaceEndsWithCouponAndNextHeatTimerAndTheEmailOpensTheNextHeat()
        {
            using (var game = new GameSession())
            {
                string code = BuyHeatTicket(game);
                // The host selects track 0 and the countdown is cut to 0.5 so that track building
                // begins. The race is started after building. MyPositionInRace is set to 3 before
                // CalculatePosition, so the position shown must come from the recalculation.
                string output = game.Play(Commands(EnterHeat,
                    "set GPE_Interface.authPasswordField.text " + code,
                    "call GPE_Interface.BtnAuthJoinRoom",
                    "wait 3",
                    "call GPE_Interface.BtnSelectTrack 0",
                    "set GPE_Interface.GPE_TimmerPanel.GPE_Timmer.timeCounter 0.5",
                    "wait 4",
                    "get GPE_MultiplayerTrackBuildingController.btnPlay.activeSelf",
                    "call GPE_MultiplayerController.StartGameAfterTrackbuilding",
                    "wait 8",
                    "get Communication.InfoControl.sceneIndex",
                    "get MultiplayerGamePlay.isReady",
                    "set MultiplayerGamePlay.MyPositionInRace 3",
                    "call MultiplayerGamePlay.CalculatePosition",
                    "get MultiplayerGamePlay.txtMyPosition.text",
                    "call GalsaBex_CarController.RaceCompleteAction 23",
                    "wait 3",
                    "get Communication.InfoControl.GPE_SUB_LVL",
                    "get GalsaBex_GameController.MyHeatPosition",
                    "get GalsaBex_GameController.couponCode_messagePanel.transform.1.gameObject.Text.text",
                    "get GalsaBex_GameController.VictoryPodio_Popup.transform.1.gameObject.Button.interactable",
                    "get GalsaBex_GameController.VictoryPodio_Popup.GPE_NextHeatTimmer.timeCounter"));
                Assert.Contains("btnPlay.activeSelf = True", output);
                Assert.Contains("Communication.InfoControl.sceneIndex = 23", output);
                Assert.Contains("MultiplayerGamePlay.isReady = True", output);
                // The trailing newline makes this an exact match for 1, so a reading of 10 would
                // fail. The 3 set just before is not what is shown.
                Assert.Contains("MultiplayerGamePlay.txtMyPosition.text = 1\n", output);
                Assert.Contains("Place 1 recorded.", output);
                Assert.Contains("Communication.InfoControl.GPE_SUB_LVL = 2", output);
                Assert.Contains("GalsaBex_GameController.MyHeatPosition = 1", output);
                // The coupon text is matched as a regex only up to the DC40- prefix, so the code
                // after it may vary. The colour tags and the blank line must match exactly.
                Assert.Matches(@"you got 40% Coupon Code\n\nPosition: <color=orange>1</color>\nTournament Title: <color=orange>Spring Grand Prix</color>\nRoom Name: <color=orange>Spring Grand Prix heat 1</color>\nCoupon Code: <color=orange>DC40-", output);
                Assert.Contains("Button.interactable = True", output);
                // InvariantCulture makes the parse read a decimal point whatever the machine's
                // culture is. The next-heat timer must be above 120.
                Assert.True(float.Parse(Regex.Match(output, @"GPE_NextHeatTimmer.timeCounter = (\S+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) > 120);

                // On this second entry the email panel is shown instead of the code panel. An
                // address other than the one entered next is refused, and that second address
                // opens the room.
                output = game.Play(Commands(EnterHeat,
                    "get GPE_Interface.authPanel_email.activeSelf",
                    "set GPE_Interface.authPasswordField_email.text bob@example.com",
                    "call GPE_Interface.BtnAuthJoinRoom",
                    "get GPE_Interface.authError_email.text",
                    "set GPE_Interface.authPasswordField_email.text ann@example.com",
                    "call GPE_Interface.BtnAuthJoinRoom",
                    "wait 3",
                    "get PhotonNetwork.CurrentRoom.Name",
                    "get GPE_Interface.Team_Selection_Panel.activeSelf",
                    // Another player is the host: a change of the room's properties shows the host's track choice.
                    "set PhotonNetwork.CurrentRoom.MasterClientId 0",
                    "call GPE_MultiplayerController.UpdateDriversCount",
                    "get GPE_Interface.trackImgArea.sprite"));
                Assert.Contains("GPE_Interface.authPanel_email.activeSelf = True", output);
                Assert.Contains("GPE_Interface.authError_email.text = Invalid Email ID!", output);
                // Heat 20 differs from the heat 1 room the code opened, so the email path leads
                // into another room.
                Assert.Contains("PhotonNetwork.CurrentRoom.Name = Spring Grand Prix heat 20", output);
                Assert.Contains("GPE_Interface.Team_Selection_Panel.activeSelf = True", output);
                // The track image is checked by sprite name after UpdateDriversCount runs with
                // another client as master.
                Assert.Contains("GPE_Interface.trackImgArea.sprite = spriteBuildTrack", output);
            }
        }
    }
}
