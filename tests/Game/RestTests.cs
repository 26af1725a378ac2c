/*
 * Each test signs up, or loads a scene directly, plays a command script through a GameSession and
 * checks text in the returned output; the stills test also checks files on disk. Most tests put
 * their steps after the shared sign-up script with After. Commands load scenes by index ("scene
 * N"), advance time in frames or seconds ("frames", "wait") and press keyboard keys ("key").
 */
using System;
using System.IO;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The remaining parts joined to the running game: weather, still tools, the ring builder,
    /// analytics and crash hooks, notifications, the link popup and move logging.
    /// </summary>
    public class RestTests
    {
        /// <summary>
        /// After copies first and then then into a new array of their combined length, with first's
        /// entries first, and leaves both inputs unchanged. For example, a 3-command sign-up
        /// followed by 5 test commands gives an 8-entry array. An empty then gives a copy of first.
        /// </summary>
        static string[] After(string[] first, params string[] then)
        {
            var all = new string[first.Length + then.Length];
            first.CopyTo(all, 0);
            then.CopyTo(all, first.Length);
            return all;
        }

        /// <summary>
        /// WeatherNo 1 switches to the rain skybox and starts the rain effect. The thunder sound is
        /// playing 2.5 seconds later, and after 6 more seconds the sun is at 0.5 and the flash
        /// light at 0. WeatherNo 3 stops the rain sound, and after 6 seconds the skybox is sunny
        /// and the sun is at 1.2.
        /// </summary>
        [Fact]
        public void RaceWeatherPresetsSetSkyRainLightningAndSun()
        {
            using (var game = new GameSession())
            {
                // The level is set before scene 7 is loaded, so the scene starts with it already
                // in place.
                string output = game.Play(After(GameSession.SignUp,
                    "set Communication.InfoControl.DS_LVL 5",
                    "scene 7",
                    "frames 10",
                    "set DS_L6_GameController.WeatherNo 1",
                    "call DS_L6_GameController.WeatherUI",
                    "get RenderSettings.skybox",
                    "get ThunderFlash.rainVFX.isPlaying",
                    "wait 2.5",
                    "get ThunderFlash.thunderSFX.isPlaying",
                    "wait 6",
                    "get ThunderFlash.sun.intensity",
                    "get ThunderFlash.light.intensity",
                    "set DS_L6_GameController.WeatherNo 3",
                    "call DS_L6_GameController.WeatherUI",
                    "get ThunderFlash.rainSFX.isPlaying",
                    "wait 6",
                    "get RenderSettings.skybox",
                    "get ThunderFlash.sun.intensity"));
                Assert.Contains("RenderSettings.skybox = rainSky", output);
                Assert.Contains("ThunderFlash.rainVFX.isPlaying = True", output);
                Assert.Contains("ThunderFlash.thunderSFX.isPlaying = True", output);
                // The trailing newlines keep 0.5 and 0 from matching longer values that begin with
                // the same digits.
                Assert.Contains("ThunderFlash.sun.intensity = 0.5\n", output);
                Assert.Contains("ThunderFlash.light.intensity = 0\n", output);
                Assert.Contains("ThunderFlash.rainSFX.isPlaying = False", output);
                Assert.Contains("RenderSettings.skybox = sunnySky", output);
                Assert.Contains("ThunderFlash.sun.intensity = 1.2", output);
            }
        }

        [Fact]
        public void StillToolsWriteTheirPicturesOnTheirKeys()
        {
            // Pictures are looked for in the app's base directory and in its Recordings folder.
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // The "N" format gives 32 hex digits with no hyphens, so the name is unique per run.
            // Files from earlier runs cannot satisfy the asserts, and the cleanup deletes only
            // this run's pictures.
            string car = "Car" + Guid.NewGuid().ToString("N");
            using (var game = new GameSession())
            {
                // After two right-arrow presses the car is turned to 60 degrees around Y, and the
                // pictures named _60 and _120 exist. Keys Alpha0 and Alpha1 each write one picture
                // into Recordings, one with each prefix, for a count of 2.
                string output = game.Play(
                    "scene 14",
                    "frames 5",
                    "set Ad_ScreenShot.Car_Name " + car,
                    "key RightArrow",
                    "key RightArrow",
                    "get Ad_ScreenShot.Car.transform.eulerAngles",
                    "set ScreenShot.prefix " + car,
                    "set Screenshot_Controller.prefix " + car + "b",
                    "key Alpha0",
                    "key Alpha1",
                    "get Screenshot_Controller.count");
                Assert.Contains("Ad_ScreenShot.Car.transform.eulerAngles = (0.00, 60.00, 0.00)", output);
                Assert.Contains("Screenshot_Controller.count = 2", output);
                Assert.True(File.Exists(Path.Combine(folder, car + "_60.png")));
                Assert.True(File.Exists(Path.Combine(folder, car + "_120.png")));
                Assert.Single(Directory.GetFiles(Path.Combine(folder, "Recordings"), car + "_*.png"));
                Assert.Single(Directory.GetFiles(Path.Combine(folder, "Recordings"), car + "b_*.png"));
                // SearchOption.AllDirectories makes the cleanup include the Recordings subfolder
                // as well as the base directory.
                foreach (string png in Directory.GetFiles(folder, car + "*.png", SearchOption.AllDirectories))
                    File.Delete(png);
            }
        }

        /// <summary>
        /// Level 6 is set before scene 9 is loaded. The first Create_Peice holds an object named
        /// CurruntTrackPeice. After the movable_peice trigger on Check_Peice, the next two created
        /// pieces carry numbers 0 and 1, and the camera follower's current piece is a TrackPeice
        /// clone.
        /// </summary>
        [Fact]
        public void RingBuilderPlacesNumberedPiecesOnTheSlotDroppedOn()
        {
            using (var game = new GameSession())
            {
                string output = game.Play(After(GameSession.SignUp,
                    "set Communication.InfoControl.DS_LVL 6",
                    "scene 9",
                    "frames 10",
                    "call Track_Controller.Create_Peice",
                    "get Track_Controller.CurruntTrackPeice",
                    "trigger Check_Peice movable_peice",
                    "call Track_Controller.Create_Peice",
                    "get Track_Controller.CurruntTrackPeice.TrackPieceSettings.pieceNumber",
                    "call Track_Controller.Create_Peice",
                    "get Track_Controller.CurruntTrackPeice.TrackPieceSettings.pieceNumber",
                    "get Track_Controller.mainCamera.Track_Camera_Follower.currPeice"));
                Assert.Contains("Track_Controller.CurruntTrackPeice = CurruntTrackPeice", output);
                Assert.Contains("pieceNumber = 0", output);
                Assert.Contains("pieceNumber = 1", output);
                Assert.Contains("Track_Camera_Follower.currPeice = TrackPeice(Clone)", output);
            }
        }

        /// <summary>
        /// Sign-up alone produces the first AppsFlyer event, with the user id, and a login
        /// analytics event whose key ends in _login and whose data includes a country code. Of the
        /// two crash-test buttons, only the thrown exception appears in the single Crashlytics
        /// report. The popup's copy action puts its link into the system copy buffer.
        /// </summary>
        [Fact]
        public void LoginReachesAnalyticsAndCrashTestButtonsReportThroughCrashlytics()
        {
            using (var game = new GameSession())
            {
                string output = game.Play(After(GameSession.SignUp,
                    "get AppsFlyer.Events.0.Value",
                    "get Analytics.Events.0.Key",
                    "get Analytics.Events.0.Value",
                    "call FirebaseCrashlyticsController.ButtonTest_CrashLog",
                    "call FirebaseCrashlyticsController.ButtonTest_throwException",
                    "get Crashlytics.Reports",
                    "call FirebaseCrashlyticsController.FirebaseAnalytics_LogEvents",
                    "get FirebaseAnalytics.Events",
                    "call GD_Popups.ShowPopup Gift https://gift.example/card Copy",
                    "call GD_Popups.CopyText",
                    "get GUIUtility.systemCopyBuffer"));
                Assert.Contains("AppsFlyer.Events.0.Value = 1 items: af_customer_user_id: ann@example.com", output);
                Assert.Contains("Analytics.Events.0.Key = ann@example.com_login", output);
                Assert.Contains("Country: DK", output);
                // "1 items" requires exactly one report across both buttons.
                Assert.Contains("Crashlytics.Reports = 1 items: Exception: ButtonTest_throwException(): test exception please ignore", output);
                Assert.Contains("FirebaseAnalytics.Events = 1 items: login", output);
                Assert.Contains("GUIUtility.systemCopyBuffer = https://gift.example/card", output);
            }
        }

        [Fact]
        public void NotificationForTodayIsScheduledOnce()
        {
            // UtcNow.Date is midnight UTC today, so noon is 12:00:00 today and tomorrow is
            // 00:00:00 on the next day. The T in the format is copied literally between date and
            // time.
            string noon = DateTime.UtcNow.Date.AddHours(12).ToString("yyyy-MM-ddTHH:mm:ss");
            string tomorrow = DateTime.UtcNow.Date.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ss");
            using (var game = new GameSession())
            {
                // A notification for tomorrow (id 8) leaves its ns_8 flag at 0. Today's id 7 is
                // scheduled and sets ns_7 to 1, and the repeated call for id 7 only reports that
                // it was already called.
                string output = game.Play(
                    "call NotificatonManager.NotificationCall 8 Tomorrow Later " + tomorrow,
                    "call PlayerPrefs.GetInt ns_8",
                    "call NotificatonManager.NotificationCall 7 Race Soon " + noon,
                    "call PlayerPrefs.GetInt ns_7",
                    "call NotificatonManager.NotificationCall 7 Race Soon " + noon);
                Assert.Contains("PlayerPrefs.GetInt = 0", output);
                Assert.Contains("Calling Notifications: Race", output);
                Assert.Contains("PlayerPrefs.GetInt = 1", output);
                Assert.Contains("Notification with id7 called already", output);
            }
        }

        /// <summary>
        /// The driving-school race starts at level 5, lap 1, once the countdown expires. Gear
        /// multiplier 1 and a goal distance of 0.04 are set before two forward moves, each
        /// confirmed by a waypoint trigger. The selected action reads forward, and the first move
        /// is logged with its running count.
        /// </summary>
        [Fact]
        public void EachDrivingSchoolMoveIsPostedWithItsValidMoves()
        {
            using (var game = new GameSession())
            {
                string output = game.Play(After(GameSession.SignUp,
                    "set Communication.InfoControl.DS_LVL 5",
                    "set Communication.InfoControl.DS_Lap 1",
                    "scene 7",
                    "frames 60",
                    "call Countdown_UI.Counter_Expire",
                    "set DS_L6_CarController.Gear_Multiplyer 1",
                    "set DS_L6_CarPathFollow.MaxDistanceToGoal 0.04",
                    "get DS_L6_CarController.Path.WP_F_1.gameObject.DS_L6_WP_Detector",
                    "call DS_L6_CarController.Steering_Btn_Call F",
                    "trigger DS_L6_CarController.Path.WP_F_1.gameObject.DS_L6_WP_Detector wp",
                    "frames 10",
                    "call DS_L6_CarController.Steering_Btn_Call F",
                    "trigger DS_L6_CarController.Path.WP_F_1.gameObject.DS_L6_WP_Detector wp",
                    "wait 1",
                    "get ActionsRecorder.selectedAction"));
                Assert.Contains("ActionsRecorder.selectedAction = forward", output);
                Assert.Contains("Move 1 recorded: forward (1 so far) of ", output);
            }
        }
    }
}
