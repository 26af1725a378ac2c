// Stand-in for the Unity engine's Time (stubs/UnityEngine): advanced by the host, one fixed step a frame.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Unity advances these itself; here only code in this assembly changes them.
        /// </summary>
        internal static double timeValue, unscaledTimeValue, levelLoadTime;
        internal static float delta, unscaledDelta;
        internal static int frames;
        static float scale = 1f;

        public static float time => (float)timeValue;
        public static float unscaledTime => (float)unscaledTimeValue;
        public static float timeSinceLevelLoad => (float)(timeValue - levelLoadTime);
        public static float deltaTime => delta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get => scale; set => scale = value < 0f ? 0f : value; }
        public static int frameCount => frames;
    }
}
