// Stand-in for UnityEngine (input): Input, Touch, TouchPhase, KeyCode. No device here: nothing is pressed unless the
// start or a test injects it through the public hooks below. A "down"/"up" event holds for the first frame that asks.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum TouchType { Direct, Indirect, Stylus }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public TouchType type { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, BackQuote = 96,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        // key -> frame of the event; int.MinValue while nobody has asked yet
        static readonly Dictionary<KeyCode, int> s_down = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> s_up = new Dictionary<KeyCode, int>();
        static Touch[] s_touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool touchSupported => true;
        public static bool mousePresent => false;

        // ---- hooks for the start and the tests ----
        public static void SetTouches(params Touch[] touches) { s_touches = (Touch[])(touches ?? new Touch[0]).Clone(); }
        public static void PressKey(KeyCode key) { if (s_held.Add(key)) s_down[key] = int.MinValue; }
        public static void ReleaseKey(KeyCode key) { if (s_held.Remove(key)) s_up[key] = int.MinValue; }
        public static void PressMouseButton(int button) => PressKey(KeyCode.Mouse0 + button);
        public static void ReleaseMouseButton(int button) => ReleaseKey(KeyCode.Mouse0 + button);
        public static void ResetInput() { s_held.Clear(); s_down.Clear(); s_up.Clear(); s_touches = new Touch[0]; mousePosition = Vector3.zero; }

        static bool Event(Dictionary<KeyCode, int> events, KeyCode key)
        {
            if (!events.TryGetValue(key, out int frame)) return false;
            // A pressed key reports down for every query in the first frame that asks, even when
            // that frame comes long after the press, while Unity ties GetKeyDown to the frame in
            // which the key went down.
            if (frame == int.MinValue) { events[key] = Time.frameCount; return true; }
            if (frame == Time.frameCount) return true;
            events.Remove(key);
            return false;
        }
        static bool AnyEvent(Dictionary<KeyCode, int> events)
        {
            foreach (KeyCode k in new List<KeyCode>(events.Keys)) if (Event(events, k)) return true;
            return false;
        }

        public static int touchCount => s_touches.Length;
        public static Touch[] touches => (Touch[])s_touches.Clone();
        public static Touch GetTouch(int index) => s_touches[index];

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Event(s_down, key);
        public static bool GetKeyUp(KeyCode key) => Event(s_up, key);
        public static bool GetKey(string name) => GetKey(FromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(FromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(FromName(name));
        // The engine's key names: "a".."z", "0".."9", "space", "escape", "left", "up", "f1"...
        static KeyCode FromName(string name)
        {
            string n = (name ?? "").Trim().ToLowerInvariant();
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return (KeyCode)n[0];
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            switch (n)
            {
                case "space": return KeyCode.Space;
                case "escape": return KeyCode.Escape;
                case "return": return KeyCode.Return;
                case "tab": return KeyCode.Tab;
                case "backspace": return KeyCode.Backspace;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "`": return KeyCode.BackQuote;
            }
            if (n.Length >= 2 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 12) return KeyCode.F1 + (f - 1);
            // Unity knows more key names than this list, such as "left shift", so those throw here
            // but not in Unity.
            throw new System.ArgumentException("Input Key named: " + name + " is unknown");
        }
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool anyKey => s_held.Count > 0;
        public static bool anyKeyDown => AnyEvent(s_down);
        /// <summary>
        /// This is always 0 in this stub for any name, while Unity throws an ArgumentException for
        /// an axis that is not set up in the input settings.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;
        /// <summary>
        /// This is likewise always false here for any name, while Unity throws for a button that is
        /// not defined.
        /// </summary>
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static string inputString => "";
    }
}
