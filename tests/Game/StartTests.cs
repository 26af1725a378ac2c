/*
 * Drives the game through GameSession scripts of text commands and checks the printed output,
 * where each get appears as a "path = value" line. One test checks start-up: settings saved before
 * the first frames are read back into the main menu's controls, and reloading scene 0 with a
 * screen name opens that panel. Another walks one account through sign-up, sign-in, changes and
 * deletion on the server. A third checks that a scene load waits while a server call is in
 * progress.
 */
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The game from the player's scene 0 against the game server: start-up, account, scene changes.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartUpRestoresTheSessionAppliesSettingsAndOffersTheNewerVersion()
        {
            // The session is created with version 1.1, and the version-check popup is expected to
            // be open after 60 frames, so the server must report a version newer than that one.
            using (var game = new GameSession("1.1"))
            {
                // Volume and language are set and saved in a separate call before any frames run.
                // The start-up frames that follow must read them back: the volume slider shows 0.3
                // and, because IsEnglish is false, the Danish toggle is on.
                game.Play("set Communication.InfoControl.MasterVolume 0.3", "set Communication.InfoControl.IsEnglish false", "call Communication.Save");
                // UI_Screen_Name is set to DS before scene 0 loads again, and the driving school
                // panel is expected 60 frames later. The main menu therefore picks its panel from
                // that field when the scene starts.
                string output = game.Play(
                    "frames 60",
                    "get MainMenu_Controller.VersionCheck_Popup.activeSelf",
                    "get MainMenu_Controller.VolumeScroll.value",
                    "get MainMenu_Controller.Danish_Toggle.isOn",
                    "set Communication.InfoControl.UI_Screen_Name DS",
                    "scene 0",
                    "frames 60",
                    "get MainMenu_Controller.Driving_School_Panel.activeSelf");
                // Assert.Contains searches the whole output, so each line only has to appear
                // somewhere and the order of the gets is not checked.
                Assert.Contains("MainMenu_Controller.VersionCheck_Popup.activeSelf = True", output);
                Assert.Contains("MainMenu_Controller.VolumeScroll.value = 0.3", output);
                Assert.Contains("MainMenu_Controller.Danish_Toggle.isOn = True", output);
                Assert.Contains("MainMenu_Controller.Driving_School_Panel.activeSelf = True", output);
            }
        }

        [Fact]
        public void AccountIsSignedUpChangedAndDeletedThroughTheServer()
        {
            using (var game = new GameSession())
            {
                // Each step builds on the one before it. Sign-up is tried first without the terms,
                // then with the terms but no city zip code, and succeeds only once the zip is
                // filled. Then come logout, a wrong and a right password, password recovery, an
                // invitation, a rejected and an accepted email change, a name change, and deletion
                // followed by a sign-in that must fail.
                string output = game.Play(
                    "frames 30",
                    "call MainMenu_Controller.SignUp_TermOfUseButton false",
                    "get MainMenu_Controller.Message_Text.text",
                    "set MainMenu_Controller.SignUp_User_Name.text Ann",
                    "set MainMenu_Controller.SignUp_User_Email.text ann@example.com",
                    "set MainMenu_Controller.SignUp_User_Password.text secret",
                    "set Communication.InfoControl.CountryCode DK",
                    "call MainMenu_Controller.SignUp_TermOfUseButton true",
                    "get MainMenu_Controller.Message_Text.text",
                    "set MainMenu_Controller.SignUp_CityZip_Code.text 8000",
                    "call MainMenu_Controller.SignUp_TermOfUseButton true",
                    "frames 30",
                    "get Communication.InfoControl.UserName",
                    "call MainMenu_Controller.Logout_Btn",
                    "frames 30",
                    "set MainMenu_Controller.User_Email.text ann@example.com",
                    "set MainMenu_Controller.User_Password.text wrong",
                    "call MainMenu_Controller.SignIn_TermOfUseButton true",
                    "frames 30",
                    "get MainMenu_Controller.Message_Text.text",
                    "set MainMenu_Controller.User_Password.text secret",
                    "call MainMenu_Controller.SignIn_TermOfUseButton true",
                    "frames 30",
                    "get Communication.InfoControl.IsSignedIn",
                    "set MainMenu_Controller.User_Email.text ann@example.com",
                    "call MainMenu_Controller.ForgetPasswor_Btn",
                    "frames 10",
                    "get MainMenu_Controller.Message_Text.text",
                    "set MainMenu_Controller.Invite_Name.text Bo",
                    "set MainMenu_Controller.Invite_Email.text bo@example.com",
                    "call MainMenu_Controller.InviteFriend_Btn",
                    "frames 10",
                    "get MainMenu_Controller.Message_Text.text",
                    "set MainMenu_Controller.email_inputFeild.text annie.example.com",
                    "call MainMenu_Controller.Button_UpdatePlayer_Name_Email true",
                    "frames 10",
                    "get Communication.InfoControl.UserEmail",
                    "set MainMenu_Controller.username_inputFeild.text Annie",
                    "call MainMenu_Controller.Button_UpdatePlayer_Name_Email false",
                    "set MainMenu_Controller.email_inputFeild.text annie@example.com",
                    "call MainMenu_Controller.Button_UpdatePlayer_Name_Email true",
                    "frames 10",
                    "get Communication.InfoControl.UserName",
                    "get Communication.InfoControl.UserEmail",
                    "set MainMenu_Controller.da_password_field.text Annie",
                    "call MainMenu_Controller.DeleteAccount_Button 2",
                    "call MainMenu_Controller.DeleteAccount_Button 3",
                    "wait 4",
                    "get Communication.InfoControl.IsSignedIn",
                    "set MainMenu_Controller.User_Email.text annie@example.com",
                    "set MainMenu_Controller.User_Password.text secret",
                    "call MainMenu_Controller.SignIn_TermOfUseButton true",
                    "frames 30",
                    "get MainMenu_Controller.Message_Text.text");
                Assert.Contains("Message_Text.text = Please accept the Terms Of Use to Sign Up.", output);
                Assert.Contains("Message_Text.text = No feild should be empty or incorrect", output);
                // The trailing newline makes this match only the name printed right after sign-up,
                // not the later renamed value that begins with the same letters.
                Assert.Contains("Communication.InfoControl.UserName = Ann\n", output);
                Assert.Contains("Message_Text.text = Wrong password.", output);
                Assert.Contains("Communication.InfoControl.IsSignedIn = True", output);
                Assert.Contains("Message_Text.text = Password recovery information has been sent to your email.", output);
                Assert.Contains("Message_Text.text = Invitation sent to Bo (bo@example.com).", output);
                // The email is still the sign-up one after the update with an address lacking an
                // @, so that invalid address must be rejected without changing the stored email.
                Assert.Contains("Communication.InfoControl.UserEmail = ann@example.com", output);
                // The name is sent with false and the email with true in separate calls, and both
                // are expected in InfoControl afterwards.
                Assert.Contains("Communication.InfoControl.UserName = Annie", output);
                Assert.Contains("Communication.InfoControl.UserEmail = annie@example.com", output);
                // After DeleteAccount_Button 2 and 3 and a four-second wait, the player must no
                // longer be signed in.
                Assert.Contains("Communication.InfoControl.IsSignedIn = False", output);
                // EndsWith pins the very last output line. Signing in with the changed email after
                // deletion must be refused because the account is gone from the server.
                Assert.EndsWith("Message_Text.text = No account with this e-mail.\n", output);
            }
        }

        [Fact]
        public void SceneChangeWaitsForTheServerThenPassesTheLoadingScreen()
        {
            using (var game = new GameSession())
            {
                // inProgress is forced true before LoadScene 14, so 30 frames later the scene
                // index is still 0. Once the flag is cleared, the loading screen's TipsController
                // must exist within 3 frames, and scene 14 must be reached after 200 more.
                string output = game.Play(
                    "frames 30",
                    "set Communication.InfoControl.webAPIServives.inProgress true",
                    "call LoadingScreenManager.LoadScene 14",
                    "frames 30",
                    "get Communication.InfoControl.sceneIndex",
                    "set Communication.InfoControl.webAPIServives.inProgress false",
                    "frames 3",
                    "get TipsController.name",
                    "frames 200",
                    "get Communication.InfoControl.sceneIndex");
                // Only the early get can print index 0, so this proves the load was held back
                // while the in-progress flag was set.
                Assert.Contains("Communication.InfoControl.sceneIndex = 0", output);
                Assert.Contains("TipsController.name = TipsController", output);
                Assert.Contains("Communication.InfoControl.sceneIndex = 14", output);
            }
        }
    }
}
