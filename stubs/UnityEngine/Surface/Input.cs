// Stand-in for the Unity engine: Input and KeyCode. No device is read: the host feeds keys with Input.SetKey, and the
// frame loop's end (EngineLoop.FrameEnded) calls Input.EndFrame so that "down" and "up" last exactly one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Quote = 39,
        Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, LeftCommand = 310,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();

        static Input() { EngineLoop.FrameEnded += EndFrame; }

        /// <summary>Host side: presses or releases a key (Mouse0.. for mouse buttons) for the coming frame.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) { if (s_Held.Add(key)) s_Down.Add(key); }
            else if (s_Held.Remove(key)) s_Up.Add(key);
        }

        /// <summary>Called at the end of every frame (hooked on EngineLoop.FrameEnded): ends this frame's "down" and "up".</summary>
        public static void EndFrame() { s_Down.Clear(); s_Up.Clear(); }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool anyKeyDown => s_Down.Count > 0;
        public static bool GetMouseButton(int button) => s_Held.Contains(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => Vector3.zero;
        public static float GetAxis(string axisName) => 0f;
        public static string[] GetJoystickNames() => System.Array.Empty<string>();
        public static IMECompositionMode imeCompositionMode { get; set; }
    }
}
