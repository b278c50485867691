// Stand-in for the Unity engine's Input: the keys, mouse buttons and axes that the host feeds in
// (a pressed key is down for one frame, held until its release, then up for one frame).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand,
        AltGr = 313,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static Dictionary<KeyCode, (int frame, float until)> release = new Dictionary<KeyCode, (int, float)>();
        static List<(KeyCode[] keys, float seconds)> queued = new List<(KeyCode[], float)>();

        /// <summary>
        /// The mouse starts at this fixed point and moves only when the host sets it, not with a
        /// real pointer as in Unity.
        /// </summary>
        public static Vector3 mousePosition { get; internal set; } = new Vector3(960, 540, 0);
        public static Vector2 mouseScrollDelta { get; internal set; }
        public static string inputString { get; private set; } = "";

        /// <summary>The host presses keys together, held for the given seconds (0: one frame).</summary>
        internal static void Press(KeyCode[] keys, float seconds) { lock (queued) queued.Add((keys, seconds)); }
        internal static bool Idle { get { lock (queued) return queued.Count == 0 && held.Count == 0 && up.Count == 0; } }

        internal static void BeginFrame()
        {
            down.Clear(); up.Clear();
            foreach (var kv in release.ToArray())
                if (Time.frameCount > kv.Value.frame && Time.time >= kv.Value.until)
                {
                    held.Remove(kv.Key); up.Add(kv.Key); release.Remove(kv.Key);
                }
            string typed = "";
            lock (queued)
            {
                foreach (var (keys, seconds) in queued)
                    foreach (var k in keys)
                    {
                        held.Add(k); down.Add(k);
                        release[k] = (Time.frameCount, Time.time + seconds);
                        if (k >= KeyCode.A && k <= KeyCode.Z) typed += (char)k;
                        else if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) typed += (char)k;
                    }
                queued.Clear();
            }
            inputString = typed;
            mouseScrollDelta = Vector2.zero;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>Horizontal and Vertical follow the arrow and WASD keys, Mouse ScrollWheel the scroll delta; other axes are 0.</summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                // Horizontal and Vertical jump straight to -1, 0 or 1 here, as Unity's GetAxisRaw
                // does. Unity's GetAxis moves toward these values gradually, using the sensitivity
                // and gravity set in the Input Manager.
                case "Horizontal": return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1 : 0);
                case "Vertical": return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1 : 0);
                case "Mouse ScrollWheel": return mouseScrollDelta.y;
                // An axis name not listed here gives 0, while Unity throws an ArgumentException
                // for an axis that is not set up.
                default: return 0;
            }
        }
    }
}
