using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Spectators and the GP event from the player's scene 0 against the game server and the in-process Photon.
    /// </summary>
    public class SpectatorTests
    {
        const string Host = "set MainMenu_Controller.SignUp_User_Name.text Ann|set MainMenu_Controller.SignUp_User_Email.text ann@example.com|set MainMenu_Controller.SignUp_User_Password.text secret|set MainMenu_Controller.SignUp_CityZip_Code.text 8000|set Communication.InfoControl.CountryCode DK|call MainMenu_Controller.SignUp_TermOfUseButton true";

        static string[] SignedUp(params string[] commands)
        {
            var all = new System.Collections.Generic.List<string> { "frames 30" };
            all.AddRange(Host.Split('|'));
            all.Add("frames 30");
            all.AddRange(commands);
            return all.ToArray();
        }

        [Fact]
        public void SpectatorIsLetInOnceTheHostHasStartedTheRace()
        {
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
                    "get PhotonNetwork.LocalPlayer.CustomProperties"));
                Assert.Contains("L9_Interface.availableTicketsSpectator = 0", output);
                Assert.Contains("Communication.InfoControl.IsSpectatorAllowed = False", output);
                Assert.Contains("L9_Interface.isSpectatorMode = False", output);
                Assert.Contains("Communication.InfoControl.IsSpectatorAllowed = True", output);
                Assert.Contains("PhotonNetwork.CurrentRoom.Name = R1", output);
                Assert.Contains("C2: -1", output);
                Assert.Matches("LocalPlayer.CustomProperties = .*type: 2", output);
            }
        }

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
                    "call MainMenu_Controller.ChangeScreenUI GPE",
                    "wait 4",
                    "call GPE_MultiplayerController.BuyTicket_Btn",
                    "call GPE_Interface.BtnRooms",
                    "wait 4",
                    "call GPE_Interface.checkRooms 1",
                    "wait 3",
                    "get Communication.InfoControl.sceneIndex",
                    "get GPE_Interface.GPE_Room_Name",
                    "get GPE_Interface.GPE_LevelNo"));
                Assert.Contains("Communication.InfoControl.sceneIndex = 0", output);
                Assert.Contains("Communication.InfoControl.sceneIndex = 22", output);
                Assert.Contains("GPE_Interface.GPE_Room_Name = 3 items: Spring Grand Prix heat 1, Spring Grand Prix heat 2, Spring Grand Prix heat 3", output);
                Assert.Contains("Room_Name: Spring Grand Prix heat 1", output);
                Assert.Contains("Not Qualification", output);
            }
        }
    }
}
