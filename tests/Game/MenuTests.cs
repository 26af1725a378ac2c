/*
 * Drives the player's main menu end to end. Each test opens a GameSession, feeds the player
 * command scripts through Play and matches the printed output with xUnit asserts. The commands set
 * or read fields by dotted path, call methods, click objects and advance frames or seconds. Each
 * get prints "path = value", which is what the asserts look for. Several tests call Play more than
 * once in the same session. The data folder lasts until Dispose, so a later play sees what an
 * earlier one saved or downloaded.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The main menu's own jobs from the player's scene 0 against the game server: profile and
    /// settings, videos, driving-school selection, hall of fame and goals, GameTester, connectivity.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Puts the shared sign-up script ahead of the given commands, so they run as the newly
        /// signed-up player; each call builds a new array and leaves GameSession.SignUp untouched.
        /// </summary>
        static string[] SignedUp(params string[] commands) => GameSession.SignUp.Concat(commands).ToArray();

        [Fact]
        public void ProfileShowsTheAccountFromTheServerAndSettingsAreSavedAndReachTheAudio()
        {
            // A fresh session per test gives it its own server process and data folder, so no
            // account or saved setting passes between tests; leaving the using block stops the
            // server and deletes the folder.
            using (var game = new GameSession())
            {
                // Played signed out, the gift-card page of the profile shows its red no-cards
                // message instead of a list.
                string signedOut = game.Play(
                    "call MainMenu_Controller.PlayerProfile_UI 1",
                    "wait 2",
                    "get MainMenu_Controller.vouchersContainer.1.gameObject.Text.text");
                Assert.Contains("vouchersContainer.1.gameObject.Text.text = <color=red>No Active Gift Cards found!</color>", signedOut);

                // The strat-part purchase comes first, so the profile, wallet and transaction
                // pages read afterwards already include it.
                string output = game.Play(SignedUp(
                    "call GD_ShopController.Button_StratParts 8",
                    "wait 1",
                    "call MainMenu_Controller.BtnProfile",
                    "wait 1",
                    "get MainMenu_Controller.txtGamesPlayed.text",
                    "get MainMenu_Controller.txtTotalEarning.text",
                    "get MainMenu_Controller.PPUserEmail_txt.text",
                    "get MainMenu_Controller.raceLicenseObj.activeSelf",
                    "get MainMenu_Controller.spWeather.activeSelf",
                    "get MainMenu_Controller.spWeather.transform.0.0.gameObject.Text.text",
                    "call MainMenu_Controller.PlayerProfile_UI 2",
                    "wait 1",
                    "get MainMenu_Controller.totalBalance.text",
                    "get MainMenu_Controller.balanceUSD.text",
                    "get MainMenu_Controller.transactionsPanel.transform.0.1.gameObject.Text.text",
                    "call MainMenu_Controller.PlayerProfile_UI 3",
                    "set MainMenu_Controller.English_Toggle.isOn false",
                    "set MainMenu_Controller.Danish_Toggle.isOn true",
                    "call MainMenu_Controller.Toggle_Value dk",
                    "set MainMenu_Controller.PushNotification_Toggle.isOn false",
                    "call MainMenu_Controller.Toggle_Value push",
                    "set MainMenu_Controller.qualityDropdown.value 2",
                    "call MainMenu_Controller.ChangeQualitySetting",
                    "set MainMenu_Controller.VolumeScroll.value 0.25",
                    "call MainMenu_Controller.Volume_Bg_Update",
                    "get MainMenu_Controller.mainMenu_VP_aud.volume"));
                // The newline after 0 makes the match whole, so a value such as 01 or 0.5 would
                // fail it.
                Assert.Contains("txtGamesPlayed.text = 0\n", output);
                // Only the form 9,ddd,000 is pinned, not the exact amount; the captured digits are
                // reused below, so the profile and wallet pages must show the same balance.
                string balance = Regex.Match(output, @"txtTotalEarning\.text = (9,\d{3},000) cc").Groups[1].Value;
                Assert.NotEqual("", balance);
                Assert.Contains("PPUserEmail_txt.text = ann@example.com", output);
                Assert.Contains("raceLicenseObj.activeSelf = False", output);
                Assert.Contains("spWeather.activeSelf = True", output);
                Assert.Contains("spWeather.transform.0.0.gameObject.Text.text = 1", output);
                Assert.Contains("totalBalance.text = " + balance + " cc", output);
                // The dollar figure is the balance with its commas dropped, divided by 100000 in
                // integer arithmetic: 9,800,000 becomes 9800000 and then 98.
                Assert.Contains("balanceUSD.text = " + int.Parse(balance.Replace(",", "")) / 100000 + " usd", output);
                Assert.Contains("transactionsPanel.transform.0.1.gameObject.Text.text = Strat part WEATHER_PART", output);
                Assert.Contains("mainMenu_VP_aud.volume = 0.25", output);

                // A third play in the same session starts a new player process on the same data
                // folder. The language, notification, quality and volume set in the second play
                // must therefore come back from saved prefs.
                string restarted = game.Play(
                    "get Communication.InfoControl.IsEnglish",
                    "get Communication.InfoControl.IsNotificationOn",
                    "get Communication.InfoControl.qualityLevel",
                    "get MainMenu_Controller.VolumeScroll.value");
                Assert.Contains("IsEnglish = False", restarted);
                Assert.Contains("IsNotificationOn = False", restarted);
                Assert.Contains("qualityLevel = 2", restarted);
                Assert.Contains("VolumeScroll.value = 0.25", restarted);
            }
        }

        [Fact]
        public void MenuLessonAndTutorialVideosAreDownloadedOnceAndChosenByLevelAndLanguage()
        {
            using (var game = new GameSession())
            {
                // The five-second wait lets the menu's video downloads finish before their paths
                // are read.
                string output = game.Play(
                    "wait 5",
                    "get Communication.InfoControl.videos_MainMenu.downloadedVideoPath",
                    "get Communication.InfoControl.videos_DS_Tutorial.dkVidsDownloadedPath",
                    "get MainMenu_Controller.mainMenu_VP.url",
                    "call MainMenu_Controller.mainMenu_VP.RaiseLoopPointReached",
                    "get MainMenu_Controller.mainMenu_VP.url",
                    "call MainMenu_Controller.mainMenu_VP.RaiseLoopPointReached",
                    "get MainMenu_Controller.mainMenu_VP.url",
                    "call MainMenu_Controller.DS_SubMenu_Video 3",
                    "get MainMenu_Controller.DS_SubLvl_Video_Player.url",
                    "set Communication.InfoControl.IsEnglish false",
                    "call MainMenu_Controller.DS_SubMenu_Video 7",
                    "get MainMenu_Controller.DS_SubLvl_Video_Player.url",
                    "set Communication.InfoControl.DS_LVL 6",
                    "scene 9",
                    "get DrivingSchoolVideos.vp.url",
                    "set Communication.InfoControl.DS_LVL 7",
                    "scene 9",
                    "get DrivingSchoolVideos.vp.url",
                    "get DrivingSchoolVideos.InformationText.text",
                    "get Communication.InfoControl.videos_DrivingSchool.dsVideos.3");
                Assert.Contains("videosMainMenu/intro_1.mp4, ", output);
                Assert.Contains("videosMainMenu/intro_2.mp4\n", output);
                // Eight Danish tutorial files are expected, one for each driving-school level.
                Assert.Matches(@"dkVidsDownloadedPath = 8 items: \S+/videosDSTutorial/dk/level_\d\.mp4, ", output);
                // These two asserts trace the intro loop: intro_1 plays first, the first
                // loop-point event moves to intro_2, and the second wraps back to intro_1.
                Assert.Contains("mainMenu_VP.url = https://admin.videoportal.example/video/intro/intro_1.mp4\n"
                    + "Playing downloaded Video: https://admin.videoportal.example/video/intro/intro_2.mp4\n", output);
                Assert.Contains("Playing downloaded Video: https://admin.videoportal.example/video/intro/intro_1.mp4\n"
                    + "MainMenu_Controller.mainMenu_VP.url = https://admin.videoportal.example/video/intro/intro_1.mp4", output);
                // The tutorial link follows the language flag: level 3 comes from the English
                // folder, then level 7 from the Danish one once IsEnglish is set false.
                Assert.Contains("DS_SubLvl_Video_Player.url = https://admin.videoportal.example/video/tutorial/en/level_3.mp4", output);
                Assert.Contains("DS_SubLvl_Video_Player.url = https://admin.videoportal.example/video/tutorial/dk/level_7.mp4", output);
                // Each scene 9 load plays the file one level above DS_LVL: 6 gives level_7 and 7
                // gives level_8. Both come from the Danish folder because IsEnglish stayed false.
                Assert.Matches(@"DrivingSchoolVideos\.vp\.url = \S+/videosDrivingSchool/dk/level_7\.mp4\n", output);
                Assert.Matches(@"DrivingSchoolVideos\.vp\.url = \S+/videosDrivingSchool/dk/level_8\.mp4\n", output);
                Assert.Contains("DrivingSchoolVideos.InformationText.text = Sådan kører du bane 8.", output);
                // Level 3's second video is in English only: it has no Danish file to download or link.
                Assert.Matches(@"dsVideos\.3 = \{id=\d+, level=3, title=Driving school level 3, the pit lane, .*en_vPath=\S+/videosDrivingSchool/en/level_3_pit_lane\.mp4, .*dk_vPath=null,", output);

                // A restart on the same folder finds the videos already saved, so no New Video
                // line appears and the news file's path is already known.
                string restarted = game.Play("wait 2", "get Communication.InfoControl.videos_MainMenu.isDownloaded",
                    "get Communication.InfoControl.videos_MainMenu.downloadedNewsVideoPath");
                Assert.DoesNotContain("New Video", restarted);
                Assert.Contains("videos_MainMenu.isDownloaded = True", restarted);
                Assert.Contains("videosNews/news_1.mp4", restarted);
            }
        }

        [Fact]
        public void DrivingSchoolLevelOpensFromTheServerLocksPlaysItsTutorialThenLoadsItsScene()
        {
            using (var game = new GameSession())
            {
                // Signed out, pressing level 2 asks for a login even though its lock value was set
                // first.
                string signedOut = game.Play(
                    "set Communication.InfoControl.DS_L2_Lock 1",
                    "call MainMenu_Controller.ChangeScreenUI DS",
                    "call MainMenu_Controller.DS_Level_Btn 2",
                    "get MainMenu_Controller.Message_Text.text");
                Assert.Contains("Message_Text.text = Please LogIn before going to Level 2", signedOut);

                // Signed up, the first press on level 2 is refused as locked. Only after sync 1
                // and reopening the driving-school screen does the same press start the level's
                // tutorial.
                string output = game.Play(SignedUp(
                    "call MainMenu_Controller.ChangeScreenUI DS",
                    "frames 10",
                    "call MainMenu_Controller.DS_Level_Btn 2",
                    "get MainMenu_Controller.Message_Text.text",
                    "call Communication.InfoControl.webAPIServives.sync 1",
                    "frames 10",
                    "call MainMenu_Controller.ChangeScreenUI DS",
                    "frames 10",
                    "get Communication.InfoControl.DS_L3_Lock",
                    "call MainMenu_Controller.DS_Level_Btn 2",
                    "get MainMenu_Controller.DS_SubLvl_Video_Player.url",
                    "get MainMenu_Controller.DS_Sublevel_Panel.activeSelf",
                    "call MainMenu_Controller.DS_SubLvl_Video_Player.RaiseLoopPointReached",
                    "get MainMenu_Controller.DS_Sublevel_Panel.activeSelf",
                    "call MainMenu_Controller.DS_SubLevel_Button 0",
                    "wait 4",
                    "get Communication.InfoControl.sceneIndex",
                    "get Communication.InfoControl.DS_LVL",
                    "get Communication.InfoControl.DS_Lap",
                    "get Communication.InfoControl.maxLaps"));
                Assert.Contains("Message_Text.text = Drive Fast is Locked at the moment", output);
                Assert.Contains("DS_L3_Lock = 0", output);
                Assert.Contains("DS_SubLvl_Video_Player.url = https://admin.videoportal.example/video/tutorial/en/level_2.mp4", output);
                // The sub-level panel stays hidden while the tutorial plays and shows once the
                // loop-point event marks the video's end; the two adjacent output lines check that
                // order.
                Assert.Contains("DS_Sublevel_Panel.activeSelf = False\nMainMenu_Controller.DS_Sublevel_Panel.activeSelf = True", output);
                // The sub-level button loads scene 3; the level, lap and lap-limit values checked
                // here are the ones that button leaves behind.
                Assert.Contains("sceneIndex = 3", output);
                Assert.Contains("DS_LVL = 1", output);
                Assert.Contains("DS_Lap = 2", output);
                Assert.Contains("maxLaps = 2", output);
            }
        }

        [Fact]
        public void HallOfFameGoalsFanClubAndTipsShowWhatTheServerHolds()
        {
            using (var game = new GameSession())
            {
                // The lap time is set before the syncs so the server holds it. Scene 0 is then
                // reloaded so the menu rebuilds its hall-of-fame lists from what the server
                // returns.
                string output = game.Play(SignedUp(
                    "set Communication.InfoControl.gameStats.Race_Lap_Time 23.5",
                    "call Communication.InfoControl.webAPIServives.sync 1",
                    "call Communication.InfoControl.webAPIServives.sync 9",
                    "frames 10",
                    "scene 0",
                    "frames 30",
                    "get MainMenu_Controller.sessionContainerLvl_1.transform.0.0.gameObject.Text.text",
                    "get MainMenu_Controller.allContainerLvl_1.transform.0.2.gameObject.Text.text",
                    "get MainMenu_Controller.sessionContainerLvl9.transform.0.1.gameObject.Text.text",
                    "get MainMenu_Controller.HallOfFame_RewardPanel.transform.0.1.gameObject.Text.text",
                    "call Goals.Btn_Next false",
                    "get Goals.rankTxt.text",
                    "click Goals.Btn_Goal",
                    "frames 10",
                    "get MainMenu_Controller.MissionNo_txt.text",
                    "get MainMenu_Controller.HallOfFame_Panel.activeSelf",
                    "get MainMenu_Controller.GoalsPanel.activeSelf",
                    "call MainMenu_Controller.ChangeScreenUI SF",
                    "wait 1",
                    "click MainMenu_Controller.teamsContainer.1.gameObject",
                    "get MainMenu_Controller.Visiting_Team_IMG.transform.1.gameObject.Text.text",
                    "call MainMenu_Controller.Tip_Sequence 1",
                    "frames 10",
                    "get MainMenu_Controller.Tips_Main_Panel.activeSelf",
                    "get MainMenu_Controller.Tips_1.transform.0.0.0.gameObject.Text.text"));
                Assert.Contains("sessionContainerLvl_1.transform.0.0.gameObject.Text.text = Gold", output);
                // The lap time set above comes back unchanged in the all-time level 1 list.
                Assert.Contains("allContainerLvl_1.transform.0.2.gameObject.Text.text = 23.5", output);
                Assert.Contains("sessionContainerLvl9.transform.0.1.gameObject.Text.text = Ann", output);
                Assert.Contains("Reward: Level 1 record holder", output);
                Assert.Contains("rankTxt.text = Your current Level is : <color=orange>07</color>", output);
                Assert.Contains("MissionNo_txt.text = Mission 8: ", output);
                Assert.Contains("HallOfFame_Panel.activeSelf = True", output);
                Assert.Contains("GoalsPanel.activeSelf = False", output);
                // Container entry 1 is the second team, and its link is the one the second seeded
                // team carries.
                Assert.Contains("Visiting_Team_IMG.transform.1.gameObject.Text.text = https://www.racegame.example/teams/blue-comets", output);
                Assert.Contains("Tips_Main_Panel.activeSelf = True", output);
                // The tip lists the first seeded event as title and location split by a bar, on
                // its own tab-indented line.
                Assert.Contains("\tSprint Cup | Copenhagen\n", output);
            }
        }

        [Fact]
        public void GameTesterSignsInCountsDatapointsAndUnlocksTheTest()
        {
            using (var game = new GameSession())
            {
                // The first pin contains a letter and is refused. The server still answers HTTP
                // 200 but with code 3, and the message panel shows. The all-digit pin that follows
                // signs in.
                string output = game.Play(
                    "set GameTesterUI.pin.text 12a4",
                    "call GameTesterUI.ButtonPinSubmitted",
                    "wait 1",
                    "get GameTesterUI.messagePanel.activeSelf",
                    "set GameTesterUI.pin.text 1234",
                    "call GameTesterUI.ButtonPinSubmitted",
                    "wait 1",
                    "get GameTesterUI.loginSuccess.activeSelf",
                    "set Communication.InfoControl.gameTesterDP.sequenceCount 2",
                    "call MainMenu_Controller.PlayerProfile_UI 1",
                    "call MainMenu_Controller.PlayerProfile_UI 1",
                    "call MainMenu_Controller.PlayerProfile_UI 3",
                    "wait 1",
                    "get Canvas.transform.0.0.gameObject.Text.text",
                    "set Communication.InfoControl.gameTesterDP.totalDP 3",
                    "call MainMenu_Controller.PlayerProfile_UI 2",
                    "wait 1",
                    "get Communication.InfoControl.gameTesterDP.datapoints",
                    "get Canvas.transform.0.1.gameObject.activeSelf",
                    "click Canvas.transform.0.1.0.gameObject",
                    "frames 2",
                    "get Canvas.transform.childCount");
                Assert.Contains("GameTester auth: 200 {\"code\":3,\"message\":\"Invalid player pin\"}", output);
                Assert.Contains("GameTesterUI.messagePanel.activeSelf = True", output);
                Assert.Contains("GameTesterUI.loginSuccess.activeSelf = True", output);
                Assert.Contains("Text.text = GT Test\n2%", output);
                // Setting totalDP to 3 before opening the wallet page yields three datapoint
                // entries, in the order asserted.
                Assert.Contains("datapoints = 3 items: 68, 67, 66", output);
                Assert.Contains("Test Unloacked Success", output);
                Assert.Contains("Canvas.transform.0.1.gameObject.activeSelf = True", output);
                Assert.Contains("OpenURL: app.gametester.gg", output);
                // Clicking the button under the canvas's first child removes it, so two frames
                // later the canvas has no children.
                Assert.Contains("Canvas.transform.childCount = 0", output);
            }
        }

        [Fact]
        public void ConnectivityIconAndInternetCheckAnswerFromThisMachine()
        {
            using (var game = new GameSession())
            {
                // The connect call and six-second wait come before the checks, and a PING line
                // with a number is matched below. The two ButtonTest calls run the local-network
                // and HTTP checks whose lines are asserted last.
                string output = game.Play(
                    "get Communication.InfoControl.isInternet",
                    "get Internet_connectivity.Source.sprite",
                    "call PhotonNetwork.ConnectUsingSettings",
                    "wait 6",
                    "call Web_Internet_Check.ButtonTest true",
                    "call Web_Internet_Check.ButtonTest false",
                    "wait 1",
                    "get Web_Internet_Check.logText.text");
                Assert.Contains("isInternet = True", output);
                Assert.Contains("Internet_connectivity.Source.sprite = Internet_Available", output);
                Assert.Matches(@"PING : \d+", output);
                Assert.Contains("\nInternet Reachable Via Local Area Network\n", output);
                // The newline before each part keeps the matched lines whole and adjacent, in the
                // order the check prints them.
                Assert.Contains("\nResponce Code: 200\nInternet Available\nInternet Check: True", output);
            }
        }
    }
}
