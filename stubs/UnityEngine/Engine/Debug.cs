// Stand-in for the Unity engine's Debug (stubs/UnityEngine): writes to standard output and hands each message to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("", message, LogType.Log);
        public static void Log(object message, Object context) => Write("", message, LogType.Log);
        public static void LogWarning(object message) => Write("Warning: ", message, LogType.Warning);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message, LogType.Warning);
        public static void LogError(object message) => Write("Error: ", message, LogType.Error);
        public static void LogError(object message, Object context) => Write("Error: ", message, LogType.Error);
        public static void LogException(Exception exception)
        {
            StandIn.Engine.Exceptions.Add(exception);
            Write("Exception: ", exception, LogType.Exception);
        }
        public static void LogException(Exception exception, Object context) => LogException(exception);
        /// <summary>
        /// The DrawLine overloads draw nothing in this stub, unlike Unity, which shows the line in
        /// the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        static void Write(string prefix, object message, LogType type)
        {
            lock (Console.Out) Console.Out.WriteLine(prefix + (message ?? "Null"));
            Application.Logged(message is Exception e ? e.GetType().Name + ": " + e.Message : (message ?? "Null").ToString(), (message as Exception)?.StackTrace ?? "", type);
        }
    }
}
