// Stand-in for the Unity engine's Input (stubs/UnityEngine): no device is attached; only the host presses keys (down one frame, up the next) and taps (the left button released at a screen point).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode
    {
        None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, int> pressed = new Dictionary<KeyCode, int>();
        static int tapFrame = -1;
        static Vector3 pointer;

        /// <summary>The key goes down in the next frame and up in the one after.</summary>
        internal static void Press(KeyCode key) => pressed[key] = Time.frames + 1;
        /// <summary>The pointer moves to that screen point and the left button is released there in the next frame.</summary>
        internal static void Tap(Vector3 screenPoint)
        {
            pointer = screenPoint;
            tapFrame = Time.frames + 1;
        }
        internal static void Reset()
        {
            pressed.Clear();
            tapFrame = -1;
            pointer = Vector3.zero;
        }
        public static Vector3 mousePosition => pointer;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new System.ArgumentException("Index out of bounds.");
        public static bool GetKeyDown(KeyCode key) => pressed.TryGetValue(key, out var frame) && frame == Time.frames;
        public static bool GetKeyUp(KeyCode key) => pressed.TryGetValue(key, out var frame) && frame + 1 == Time.frames;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => button == 0 && tapFrame == Time.frames;
        public static float GetAxis(string axisName) => 0f;
    }
}
