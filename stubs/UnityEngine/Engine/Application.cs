// Stand-in for the Unity engine's Application/Screen (stubs/UnityEngine): persistentDataPath from UNITY_DATA_PATH or the temp folder; log messages handed to logMessageReceived.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        static string dataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        /// <summary>Raised for every Debug message, as the engine's log handlers are.</summary>
        public static event LogCallback logMessageReceived;
        internal static void Logged(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    var env = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                    dataPath = string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "unity-standin") : env;
                    Directory.CreateDirectory(dataPath);
                }
                return dataPath;
            }
        }
        /// <summary>
        /// These are fixed values: always a Linux player, never the editor, always reachable by
        /// LAN. Unity reports the actual build and device.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version => "1.0";
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        /// <summary>
        /// Only saves PlayerPrefs, and the process keeps running, whereas Unity shuts the player
        /// down.
        /// </summary>
        public static void Quit() => PlayerPrefs.Save();
        internal static void ResetPath() => dataPath = null;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
}
