using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// TR mode from the main menu's "TR" (race licence bought in the shop) against the game server and
    /// the in-process Photon stand-in: ticketed rooms, the ticket taken at the start, turn-based building.
    /// </summary>
    public class TrTests
    {
        static readonly string[] ToLobby =
        {
            "frames 30",
            "set MainMenu_Controller.SignUp_User_Name.text Ann",
            "set MainMenu_Controller.SignUp_User_Email.text ann@example.com",
            "set MainMenu_Controller.SignUp_User_Password.text secret",
            "set MainMenu_Controller.SignUp_CityZip_Code.text 8000",
            "set Communication.InfoControl.CountryCode DK",
            "call MainMenu_Controller.SignUp_TermOfUseButton true",
            "frames 30",
            "call MainMenu_Controller.Shop_Buy_RL_Btn true",
            "frames 20",
            "call MainMenu_Controller.ChangeScreenUI TR",
            "frames 300"
        };

        static string[] Then(params string[] commands) => ToLobby.Concat(commands).ToArray();

        [Fact]
        public void RoomTicketAboveTheBalanceIsRefusedAndTheRoomShowsTicketPayoutTeamAndColour()
        {
            using (var game = new GameSession())
            {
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
                Assert.Contains("TR_Rewards.CalculateReward = 221000", output);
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
    }
}
