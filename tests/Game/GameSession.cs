using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests.Game
{
    /// <summary>
    /// The game server stand-in on a free local port and the game's player pointed at it, with
    /// PlayerPrefs in a folder of its own that lasts across plays (a restart keeps them).
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Signs a new player up from the menu as its sign-up panel does.
        /// </summary>
        public static readonly string[] SignUp =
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
        readonly Process server;
        readonly string host;
        readonly string data = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
        readonly string timeZone;

        /// <param name="timeZone">the player's local time zone (TZ), where not the machine's</param>
        public GameSession(string serverVersion = "1.0.0", string timeZone = null)
        {
            this.timeZone = timeZone;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            host = "http://127.0.0.1:" + port;
            server = Start("GameServer.exe", port + " " + serverVersion);
            string line;
            while ((line = server.StandardOutput.ReadLine()) != null && !line.StartsWith("listening"))
            {
            }
        }

        Process Start(string exe, string arguments)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, exe) + "\" " + arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["UNITY_WEB_HOST"] = host;
            start.EnvironmentVariables["UNITY_DATA_PATH"] = data;
            start.EnvironmentVariables["UNITY_RANDOM_SEED"] = "1";
            if (timeZone != null)
                start.EnvironmentVariables["TZ"] = timeZone;
            return Process.Start(start);
        }

        /// <summary>
        /// Starts the player at scene 0, gives it the commands and returns all it printed.
        /// </summary>
        public string Play(params string[] commands)
        {
            using (var player = Start("UnityEngine.exe", ""))
            {
                foreach (string command in commands)
                    player.StandardInput.WriteLine(command);
                player.StandardInput.WriteLine("quit");
                string output = player.StandardOutput.ReadToEnd();
                player.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Each part is found in the output after the one before it.
        /// </summary>
        public static void InOrder(string output, params string[] parts)
        {
            int at = 0;
            foreach (string part in parts)
            {
                int found = output.IndexOf(part, at, StringComparison.Ordinal);
                Xunit.Assert.True(found >= 0, part + " is not in the output after position " + at);
                at = found + part.Length;
            }
        }

        public void Dispose()
        {
            server.StandardInput.Close();
            if (!server.WaitForExit(5000))
                server.Kill();
            if (Directory.Exists(data))
                Directory.Delete(data, true);
        }
    }
}
