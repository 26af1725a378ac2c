// Stand-in for the Unity engine's Debug (stubs/UnityEngine): writes to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception)
        {
            StandIn.Engine.Exceptions.Add(exception);
            Write("Exception: ", exception);
        }
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        static void Write(string prefix, object message)
        {
            lock (Console.Out) Console.Out.WriteLine(prefix + (message ?? "Null"));
        }
    }
}
