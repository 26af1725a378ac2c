using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// GalsaBex multiplayer from the player's scene 0 against the game server and the in-process Photon: lobby and rooms,
    /// track building, the race scene.
    /// </summary>
    public class MultiplayerTests
    {
        static readonly string[] SignUpAndEnterLobby =
        {
            "frames 30",
            "set MainMenu_Controller.SignUp_User_Name.text Ann",
            "set MainMenu_Controller.SignUp_User_Email.text ann@example.com",
            "set MainMenu_Controller.SignUp_User_Password.text secret",
            "set MainMenu_Controller.SignUp_CityZip_Code.text 8000",
            "set Communication.InfoControl.CountryCode DK",
            "call MainMenu_Controller.SignUp_TermOfUseButton true",
            "frames 60",
            "call MainMenu_Controller.GalsaBex_Btn OQ",
            "call MainMenu_Controller.OnlineTeamColor 1",
            "call MainMenu_Controller.Btn_Team_Selection 2",
            "frames 200"
        };

        static string Play(GameSession game, params string[] commands) => game.Play(SignUpAndEnterLobby.Concat(commands).ToArray());

        [Fact]
        public void TicketPrivateRoomPasswordChatAndServerGame()
        {
            using (var game = new GameSession())
            {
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
                Assert.Contains("MultiplayerController.IsTicketPurchased = False", output);
                Assert.Contains("MultiplayerController.IsTicketPurchased = True", output);
                Assert.Contains("Communication.InfoControl.ChaseCredits = 50000", output);
                Assert.Contains("C6: pw1, C7: 1, C8: 1, C9: 1", output);
                Assert.Contains("color: 3, team: 2, p_id: 1, type: 1", output);
                Assert.Contains("<color=orange>Ann</color>: Hello all", output);
                Assert.EndsWith("PhotonNetwork.InRoom = False\n", output);
            }
        }

        [Fact]
        public void PublicHeatStartsTrackBuildingWherePiecesArePlacedInTurns()
        {
            using (var game = new GameSession())
            {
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
                    "call MultiplayerTrackBuildingController.PlaceTrackPiece",
                    "frames 12",
                    "get MultiplayerTrackBuildingController.trackObj.transform.childCount",
                    "call MultiplayerRPCs.UndoRequest 4",
                    "frames 12",
                    "get MultiplayerTrackBuildingController.trackObj.transform.childCount");
                Assert.Contains("C0: 1, C1: team, C5:", output);
                Assert.Contains("C8: 1, C9: 0", output);
                Assert.Contains("MultiplayerController.trackBuildingStarted = True", output);
                Assert.Contains("trackObj.transform.childCount = 3\n", output);
                Assert.Contains("trackObj.transform.childCount = 5\n", output);
                Assert.EndsWith("trackObj.transform.childCount = 4\n", output);
            }
        }

        [Fact]
        public void PresetTrackStartsTheRaceSceneWithTheTimeTrial()
        {
            using (var game = new GameSession())
            {
                string output = Play(game,
                    "call MultiplayerController.BuyTicket_Btn",
                    "call L9_Interface.BtnRooms",
                    "frames 10",
                    "set L9_Interface.roomNameField.text Rally",
                    "call L9_Interface.BtnCreateRoom",
                    "frames 30",
                    "call L9_Interface.BtnSelectTrack 0",
                    "call MultiplayerController.BtnStartGame",
                    "frames 10",
                    "get MP_Nodes.isTrackCompleted",
                    "wait 6",
                    "get Communication.InfoControl.sceneIndex",
                    "get MultiplayerGamePlay.isReady",
                    "get MultiplayerGamePlay.playerIDs.Count");
                Assert.Contains("MP_Nodes.isTrackCompleted = True", output);
                Assert.Contains("Communication.InfoControl.sceneIndex = 13", output);
                Assert.Contains("MultiplayerGamePlay.isReady = True", output);
                Assert.Contains("MultiplayerGamePlay.playerIDs.Count = 1", output);
            }
        }
    }
}
