using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Single-player track building (time trial, one AI opponent) from the player's scene 0 against the game server.
    /// </summary>
    public class TrackTests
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
            "frames 30"
        };

        static readonly string[] OpenTrackBuilding =
        {
            "set Communication.InfoControl.DS_L7_Lock 1",
            "call MainMenu_Controller.DS_Level_Btn 7",
            "call MainMenu_Controller.DS_SubLevel_Button 0",
            "wait 8"
        };

        const string Piece = "TrackBuildingController.PlayerMovePeice.Moveable_Peice";

        [Fact]
        public void TrackIsBuiltInTurnsAgainstTheAiSavedOnPlayAndLoadedBack()
        {
            using (var game = new GameSession())
            {
                string output = game.Play(Join(SignUp, OpenTrackBuilding,
                    "get TrackBuildingController.txtTurn.text",
                    "get TrackBuildingController.gridTileParent.transform.childCount",
                    "call TrackBuildingController.RotateRight",
                    "get TrackBuildingController.CurrentPiece.transform.eulerAngles",
                    "trigger " + Piece + " gridLanePiece",
                    "call " + Piece + ".OnMouseUp",
                    "get TrackBuildingController.txtTurn.text",
                    "wait 5",
                    "get TrackBuildingController.txtTurn.text",
                    "get TrackBuildingController.trackObj.transform.childCount",
                    "call TrackBuildingController.UndoAt 4",
                    "frames 30",
                    "get TrackBuildingController.trackObj.transform.childCount",
                    "get TrackBuildingController.CurrentPiece.tag",
                    "call TrackBuildingController.playGame",
                    "frames 5",
                    "get Communication.InfoControl.trackID",
                    "wait 8",
                    "get Communication.InfoControl.sceneIndex"));
                Assert.Contains("txtTurn.text = Turn: You", output);
                Assert.Contains("gridTileParent.transform.childCount = 3", output);
                Assert.Contains("CurrentPiece.transform.eulerAngles = (0.00, 60.00, 0.00)", output);
                Assert.Contains("txtTurn.text = Turn: AI", output);
                Assert.Contains("trackObj.transform.childCount = 5", output);
                Assert.Contains("trackObj.transform.childCount = 4", output);
                Assert.Contains("CurrentPiece.tag = Moveable", output);
                Assert.Contains("Communication.InfoControl.trackID = 1", output);
                Assert.Contains("Communication.InfoControl.sceneIndex = 10", output);

                output = game.Play(Join(new[] { "frames 30" }, OpenTrackBuilding,
                    "call TrackBuildingController.LoadMyTrack",
                    "frames 30",
                    "get Communication.InfoControl.trackID",
                    "get Nodes.isTrackCompleted",
                    "get TrackBuildingController.btnPlay.activeSelf",
                    "get TrackBuildingController.trackObj.transform.childCount"));
                Assert.Contains("Communication.InfoControl.trackID = 1", output);
                Assert.Contains("Nodes.isTrackCompleted = True", output);
                Assert.Contains("TrackBuildingController.btnPlay.activeSelf = True", output);
            }
        }

        [Fact]
        public void RecordedHeatIsReplayedWithItsTrackFromTheServerOrTheErrorShown()
        {
            using (var game = new GameSession())
            {
                string output = game.Play(Join(SignUp, OpenTrackBuilding,
                    "call TrackBuildingController.playGame",
                    "wait 8",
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
                    "wait 8",
                    "get GameSequenceManager.isReady",
                    "get GameSequenceManager.endSequence"));
                Assert.Contains("Error: No recorded race for this heat.", output);
                Assert.Contains("GameSequenceManager.isReady = False", output);
                Assert.Contains("GameSequenceManager.endPanel.activeSelf = True", output);
                Assert.Contains("Track: 1\n", output);
                Assert.Contains("Loadding Track Peices: pitPiece", output);
                Assert.Contains("Replay ended!", output);
                Assert.Contains("GameSequenceManager.endSequence = True", output);
            }
        }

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
