// Stand-in for Firebase (stubs/Sdks/Firebase): the dependency check answers available, Analytics records the events it is given, Crashlytics records the exceptions the engine logs once it reports them.
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public static class FirebaseApp
    {
        /// <summary>
        /// Completes at once with Available and checks nothing, unlike the real SDK.
        /// </summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public const string EventLogin = "login";
        public static readonly List<string> Events = new List<string>();

        /// <summary>
        /// Only appends to Events and sends nothing.
        /// </summary>
        public static void LogEvent(string name) => Events.Add(name);
    }
}

namespace Firebase.Crashlytics
{
    public static class Crashlytics
    {
        public static readonly List<string> Reports = new List<string>();
        static bool reporting;

        public static bool ReportUncaughtExceptionsAsFatal
        {
            get => reporting;
            set
            {
                if (value && !reporting) Application.logMessageReceived += Record;
                else if (!value && reporting) Application.logMessageReceived -= Record;
                reporting = value;
            }
        }

        static void Record(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception) Reports.Add(condition);
        }
    }
}
