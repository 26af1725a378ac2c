/*
 * Integration tests that drive the game through text scripts and check the text it reports back.
 * Each script is a string array handed to GameSession.Play, which returns one output string, and
 * the test then looks for expected lines in it. The shared scripts open the track-building screen,
 * and RaceWithAMove also starts a race on the built track and makes one move. Join glues a fixed
 * prefix, such as sign-up, onto the shared scripts and the test-specific steps. The step order
 * matters: "get" lines only report state at the point where they stand.
 */
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Single-player track building (time trial, one AI opponent) from the player's scene 0 against the game server.
    /// </summary>
    public class TrackTests
    {
        /// <summary>
        /// Sets the lock flag, opens level 7, sublevel 0, then waits for the screen to load; every
        /// test except the events one starts from this script, and RaceWithAMove extends it with
        /// Concat so its race steps always come after it.
        /// </summary>
        static readonly string[] OpenTrackBuilding =
        {
            "set Communication.InfoControl.DS_L7_Lock 1",
            "call MainMenu_Controller.DS_Level_Btn 7",
            "call MainMenu_Controller.DS_SubLevel_Button 0",
            "wait 8"
        };

        /// <summary>Plays the built track and drives one move of its qualifying.</summary>
        static readonly string[] RaceWithAMove = OpenTrackBuilding.Concat(new[]
        {
            "call TrackBuildingController.playGame",
            "wait 8",
            "set DS_L6_CarController.Gear_Multiplyer 1",
            "set DS_L6_CarPathFollow.MaxDistanceToGoal 0.04",
            "get DS_L6_CarController.Path.WP_F_1.gameObject.DS_L6_WP_Detector",
            "frames 1",
            "call DS_L6_CarController.Steering_Btn_Call F",
            "trigger DS_L6_CarController.Path.WP_F_1.gameObject.DS_L6_WP_Detector wp",
            "frames 30",
        }).ToArray();

        /// <summary>
        /// Path of the piece the player drags; the trigger and the OnMouseUp call both use it, so
        /// both act on the same object.
        /// </summary>
        const string Piece = "TrackBuildingController.PlayerMovePeice.Moveable_Peice";

        /// <summary>
        /// Both Play calls run in one session, and the second depends on the first: it can only
        /// load track 1 because the first script's playGame call saved that track.
        /// </summary>
        [Fact]
        public void TrackIsBuiltInTurnsAgainstTheAiUndoneByATapSavedOnPlayAndLoadedBack()
        {
            // The using block disposes the session when the test ends, even when an assertion
            // throws.
            using (var game = new GameSession())
            {
                // The gets are placed between the actions, so each one shows the state at that
                // step: trackObj has 4 children before play, 6 after the player's piece and the
                // AI's piece, and 5 after the undo tap on child 4. The rotation reads 60 degrees
                // about y after one RotateRight.
                string output = game.Play(Join(GameSession.SignUp, OpenTrackBuilding,
                    "get TrackBuildingController.txtTurn.text",
                    "get TrackBuildingController.gridTileParent.transform.childCount",
                    "wait 11",
                    "get TrackBuildingController.txtTurn.text",
                    "get TrackBuildingController.trackObj.transform.childCount",
                    "call TrackBuildingController.RotateRight",
                    "get TrackBuildingController.CurrentPiece.transform.eulerAngles",
                    "trigger " + Piece + " gridLanePiece",
                    "call " + Piece + ".OnMouseUp",
                    "get TrackBuildingController.txtTurn.text",
                    "wait 5",
                    "get TrackBuildingController.txtTurn.text",
                    "get TrackBuildingController.trackObj.transform.childCount",
                    "call TrackBuildingController.UndoAction",
                    "frames 2",
                    "tap TrackBuildingController.trackObj.transform.4",
                    "frames 30",
                    "get TrackBuildingController.trackObj.transform.childCount",
                    "get TrackBuildingController.txtTurn.text",
                    "get TrackBuildingController.CurrentPiece.tag",
                    "call TrackBuildingController.playGame",
                    "frames 5",
                    "get Communication.InfoControl.trackID",
                    "wait 8",
                    "get Communication.InfoControl.sceneIndex"));
                // The player's time runs out and the AI takes one turn; after the player's piece and
                // the AI's, a tap in undo mode takes the track back to before the tapped piece.
                GameSession.InOrder(output,
                    "txtTurn.text = Turn: You",
                    "gridTileParent.transform.childCount = 3",
                    "txtTurn.text = Turn: You",
                    "trackObj.transform.childCount = 4",
                    "CurrentPiece.transform.eulerAngles = (0.00, 60.00, 0.00)",
                    "txtTurn.text = Turn: AI",
                    "txtTurn.text = Turn: You",
                    "trackObj.transform.childCount = 6",
                    "trackObj.transform.childCount = 5",
                    "txtTurn.text = Turn: AI",
                    "CurrentPiece.tag = Moveable",
                    "Communication.InfoControl.trackID = 1",
                    "Communication.InfoControl.sceneIndex = 10");

                // Starts with a short frame wait instead of SignUp, so the player signed up by the
                // first script is reused; LoadMyTrack should return the track that playGame saved
                // as trackID 1.
                output = game.Play(Join(new[] { "frames 30" }, OpenTrackBuilding,
                    "call TrackBuildingController.LoadMyTrack",
                    "frames 30",
                    "get Communication.InfoControl.trackID",
                    "get Nodes.isTrackCompleted",
                    "get TrackBuildingController.btnPlay.activeSelf",
                    "get TrackBuildingController.trackObj.transform.childCount"));
                // These are presence checks only; their order is not asserted, unlike the InOrder
                // check above.
                Assert.Contains("Communication.InfoControl.trackID = 1", output);
                Assert.Contains("Nodes.isTrackCompleted = True", output);
                Assert.Contains("TrackBuildingController.btnPlay.activeSelf = True", output);
            }
        }

        [Fact]
        public void QualifyingOnTheBuiltTrackRecordsAMoveTimesOutToTheLastStartAndRunningDryIsReported()
        {
            // The race first runs out its time trial at the last start position, then runs dry on
            // a move with no moves allowed, and finally the player's name shows in the hall of
            // fame for level 7.
            using (var game = new GameSession())
            {
                // "wait 12" lets the time trial expire after the one recorded move. Setting
                // Allowed_Move_Count to 0 before pressing F is what makes that press end the race
                // as running dry.
                string output = game.Play(Join(GameSession.SignUp, RaceWithAMove,
                    "get DS_L6_CarController.IsTimeTrial",
                    "get InitialSettingsForLevel.TrackTime_Text.text",
                    "get Communication.InfoControl.gameSequence.param",
                    "get Communication.InfoControl.gameStats",
                    "wait 12",
                    "get Communication.InfoControl.DS_Lap",
                    "get Communication.InfoControl.PlayerTimeTrialPosition",
                    "get DS_L6_GameController.End_Panel.transform.0.gameObject.Text.text",
                    "call DS_L6_CarController.Steering_Btn_Call LeftMirror",
                    "set DS_L6_CarController.Allowed_Move_Count 0",
                    "call DS_L6_CarController.Steering_Btn_Call F",
                    "wait 1",
                    "get DS_L6_GameController.End_Panel.transform.0.gameObject.Text.text",
                    "get Communication.InfoControl.gameStats.lap_position",
                    // A second press after the race has ended for running dry ends nothing more
                    "call DS_L6_CarController.Steering_Btn_Call F",
                    "get Communication.InfoControl.gameStats",
                    "scene 0",
                    "frames 30",
                    "call MainMenu_Controller.Missions_HallOfFame_Tab 6",
                    "frames 10",
                    "get MainMenu_Controller.sessionContainerLvl_7.transform.0.1.gameObject.Text.text"));
                Assert.Contains("DS_L6_CarController.IsTimeTrial = True", output);
                // The trailing \n pins the text to one digit, a dot and two digits, so "4.27"
                // matches but "14.27" or "4.275" does not.
                Assert.Matches(@"TrackTime_Text.text = \d\.\d\d\n", output);
                // The part between the two "1 items" markers may be any run of digits and dots, so
                // the test does not depend on its exact value.
                Assert.Matches(@"gameSequence.param = 1 items: [\d.]+: 1 items: GameParams", output);
                // One lap is recorded with one straight drive and one move per lap; both counts
                // come from the single F press in RaceWithAMove.
                Assert.Contains("lapInfo=1 items: 1: 2 items: driving_straight: 1, moves_per_lab: 1", output);
                Assert.Contains("Communication.InfoControl.DS_Lap = 1", output);
                Assert.Contains("Communication.InfoControl.PlayerTimeTrialPosition = 2", output);
                Assert.Contains("Text.text = TimeTrial Mode is Finished \n Your Start Position 2", output);
                Assert.Contains("Key: mirrors_touched Value: 1", output);
                // Appears only because Allowed_Move_Count was set to 0 before the second F press.
                Assert.Contains("Text.text = Out of Race \n You Run Dry", output);
                Assert.Contains("gameStats.lap_position = 2", output);
                Assert.Contains("running_dry: 1", output);
                // Together with the line above, this shows the extra F press after the race ended
                // did not add a second running-dry event.
                Assert.DoesNotContain("running_dry: 2", output);
                Assert.Contains("sessionContainerLvl_7.transform.0.1.gameObject.Text.text = Ann", output);
            }
        }

        [Fact]
        public void RecordedHeatIsReplayedWithItsTrackFromTheServerOrTheErrorShown()
        {
            // First scene 11 is loaded with no recorded heat, and the error is shown. Then level
            // 8, sublevel 1 is selected, the move history is synced, and the scene is reloaded so
            // the replay can run.
            using (var game = new GameSession())
            {
                // The first isReady and endPanel reads come before the sync, so they capture the
                // failed load; the later isReady read comes after the reload.
                string output = game.Play(Join(GameSession.SignUp, RaceWithAMove,
                    "set Communication.InfoControl.ShowDSLVL 1",
                    "call LoadingScreenManager.LoadScene 11",
                    "wait 8",
                    "get GameSequenceManager.isReady",
                    "get GameSequenceManager.endPanel.activeSelf",
                    "set Communication.InfoControl.gameSequence.level 8",
                    "set Communication.InfoControl.gameSequence.subLevel 1",
                    "call Communication.InfoControl.webAPIServives.SyncMoveHistory null null",
                    "frames 30",
                    "call LoadingScreenManager.LoadScene 11",
                    "wait 2",
                    "get GameSequenceManager.isReady",
                    // The move recorded about 7 s into the heat plays after 1 s and before 3 s at triple speed
                    "set GameSequenceManager.Speed_ScrollBar.value 1",
                    "call GameSequenceManager.SpeedScrollCall true",
                    "wait 1",
                    "get GameSequenceManager.endSequence",
                    "wait 2",
                    "get GameSequenceManager.endSequence",
                    "get GameSequenceManager.endPanel.transform.1.gameObject.Text.text"));
                Assert.Contains("Error: No recorded race for this heat.", output);
                Assert.Contains("GameSequenceManager.isReady = False", output);
                Assert.Contains("GameSequenceManager.endPanel.activeSelf = True", output);
                // The \n stops this from also matching a track number that only begins with 1,
                // such as 12.
                Assert.Contains("Track: 1\n", output);
                Assert.Contains("Loadding Track Peices: pitPiece", output);
                // The quotes are matched with backslashes because the recorded move shows up as
                // JSON escaped inside a string.
                Assert.Contains("\\\"act\\\":\\\"F\\\"", output);
                // Checked as one block, so "Replay ended!" must be printed between the read after
                // 1 s and the read after 3 s, with nothing else in between.
                Assert.Contains("GameSequenceManager.isReady = True\nGameSequenceManager.endSequence = False\nReplay ended!\nGameSequenceManager.endSequence = True", output);
                Assert.Contains("Text.text = Move history completed!", output);
            }
        }

        [Fact]
        public void EventTicketBoughtThenAHeatPickedOrRejoinedStartsTheEventLobby()
        {
            // A ticket is bought and the first heat is joined. After a disconnect, the same event
            // is rejoined for heat 2 through the paid rejoin dialog.
            using (var game = new GameSession())
            {
                // No shared script fits this screen, so an inline array opens the events screen
                // and waits for it to load.
                string output = game.Play(Join(GameSession.SignUp, new[] { "call MainMenu_Controller.ChangeScreenUI SE", "wait 4" },
                    "get RaceEvents.eventsContainer.1.2.gameObject.Text.text",
                    "get RaceEvents.eventsContainer.2.3.0.gameObject.Text.text",
                    "click RaceEvents.eventsContainer.1.3",
                    "wait 2",
                    "get RaceEvents.ticketMenu.gameObject.activeSelf",
                    "click RaceEvents.ticketMenu.2",
                    "wait 2",
                    "get RaceEvents.heatsContainer.1.2.gameObject.Text.text",
                    "get RaceEvents.heatsContainer.1.5.gameObject.Button.interactable",
                    "get RaceEvents.heatsContainer.2.5.gameObject.Button.interactable",
                    "click RaceEvents.heatsContainer.1.5",
                    "wait 3",
                    "get PhotonNetwork.CurrentLobby.Name",
                    "get PhotonNetwork.CurrentRoom.CustomProperties",
                    "call PhotonNetwork.Disconnect",
                    "frames 5",
                    "call RaceEvents.BtnRejoin 21 2",
                    "get RaceEvents.ticketRejoin.3.gameObject.Text.text",
                    "click RaceEvents.ticketRejoin.2",
                    "wait 3",
                    "get Communication.InfoControl.ChaseCredits",
                    "get Communication.InfoControl.DS_SUB_LVL",
                    "get PhotonNetwork.CurrentRoom.CustomProperties"));
                Assert.Contains("eventsContainer.1.2.gameObject.Text.text = Sprint Cup | Copenhagen", output);
                Assert.Contains("eventsContainer.2.3.0.gameObject.Text.text = Licence", output);
                Assert.Contains("RaceEvents.ticketMenu.gameObject.activeSelf = True", output);
                Assert.Contains("heatsContainer.1.2.gameObject.Text.text = Quali", output);
                Assert.Contains("heatsContainer.1.5.gameObject.Button.interactable = True", output);
                // Only the first heat can be joined at this point, so the test clicks
                // heatsContainer.1.5 and not the second row.
                Assert.Contains("heatsContainer.2.5.gameObject.Button.interactable = False", output);
                Assert.Contains("PhotonNetwork.CurrentLobby.Name = event 21", output);
                Assert.Contains("CustomProperties = 5 items: C0: 1,", output);
                Assert.Contains("ticketRejoin.3.gameObject.Text.text = Price: 200,000 CC", output);
                // The credit balance read after the paid rejoin.
                Assert.Contains("Communication.InfoControl.ChaseCredits = 9700000", output);
                Assert.Contains("Communication.InfoControl.DS_SUB_LVL = 2", output);
                // C0 goes from 1 to 2, matching the heat argument 2 passed to BtnRejoin and
                // DS_SUB_LVL = 2.
                Assert.Contains("CustomProperties = 5 items: C0: 2,", output);
            }
        }

        /// <summary>
        /// Copies a, then b, then rest into one new array in that order. With 4, 4 and 3 items, b
        /// starts at index 4 and rest at index 8, for 11 in all. With no extra arguments, rest is
        /// an empty array and only a and b are copied. A null a or b throws when its Length is
        /// read.
        /// </summary>
        static string[] Join(string[] a, string[] b, params string[] rest)
        {
            var all = new string[a.Length + b.Length + rest.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            rest.CopyTo(all, a.Length + b.Length);
            return all;
        }
    }
}
