// Stand-in for the Unity engine (UnityEngine): Input read from a state the player stand-in sets (keys, mouse, axes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly List<Touch> touches = new List<Touch>();

        // Stand-in controls (player stand-in, tests).
        public static void SetKey(KeyCode key, bool pressed) { if (pressed) held.Add(key); else held.Remove(key); }
        public static void SetAxis(string axis, float value) { if (value == 0f) axes.Remove(axis); else axes[axis] = value; }
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetTouches(params Touch[] current) { touches.Clear(); touches.AddRange(current); }

        internal static void NextFrame()
        {
            down.Clear(); up.Clear();
            foreach (var k in held) if (!last.Contains(k)) down.Add(k);
            foreach (var k in last) if (!held.Contains(k)) up.Add(k);
            last.Clear(); last.UnionWith(held);
        }
        internal static void ResetState() { held.Clear(); down.Clear(); up.Clear(); last.Clear(); axes.Clear(); touches.Clear(); mousePosition = Vector3.zero; }

        public static Vector3 mousePosition { get; private set; }
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        /// <summary>
        /// These are fixed values: the mouse always counts as present and touch as unsupported,
        /// even when SetTouches has set touches; Unity reports what the device has.
        /// </summary>
        public static bool mousePresent => true;
        public static bool touchSupported => false;
        public static bool multiTouchEnabled { get; set; }
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKey(string name) => GetKey(Parse(name));
        public static bool GetKeyDown(string name) => GetKeyDown(Parse(name));
        public static bool GetKeyUp(string name) => GetKeyUp(Parse(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        static KeyCode Parse(string name)
        {
            if (name.Length == 1 && char.IsLetterOrDigit(name[0])) return char.IsDigit(name[0]) ? KeyCode.Alpha0 + (name[0] - '0') : KeyCode.A + (char.ToLower(name[0]) - 'a');
            switch (name)
            {
                case "space": return KeyCode.Space;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "escape": return KeyCode.Escape;
                case "return": case "enter": return KeyCode.Return;
            }
            // An unknown key name gives KeyCode.None here, so key queries return false; Unity
            // throws an ArgumentException for it.
            return Enum.TryParse(name, true, out KeyCode k) ? k : KeyCode.None;
        }

        // Unity's default input manager axes and buttons.
        static KeyCode[] ButtonKeys(string button)
        {
            switch (button)
            {
                case "Jump": return new[] { KeyCode.Space };
                case "Fire1": return new[] { KeyCode.LeftControl, KeyCode.Mouse0 };
                case "Fire2": return new[] { KeyCode.LeftAlt, KeyCode.Mouse1 };
                case "Fire3": return new[] { KeyCode.LeftShift, KeyCode.Mouse2 };
                case "Submit": return new[] { KeyCode.Return, KeyCode.Space };
                case "Cancel": return new[] { KeyCode.Escape };
            }
            // A button name not listed here gives no keys, so button queries return false; Unity
            // throws when a button is not set up.
            return Array.Empty<KeyCode>();
        }
        public static bool GetButton(string buttonName) => Array.Exists(ButtonKeys(buttonName), GetKey) || (axes.TryGetValue(buttonName, out var v) && v != 0f);
        public static bool GetButtonDown(string buttonName) => Array.Exists(ButtonKeys(buttonName), GetKeyDown);
        public static bool GetButtonUp(string buttonName) => Array.Exists(ButtonKeys(buttonName), GetKeyUp);

        public static float GetAxisRaw(string axisName)
        {
            if (axes.TryGetValue(axisName, out var v)) return v;
            switch (axisName)
            {
                case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
            }
            return GetButton(axisName) ? 1f : 0f;
        }
        /// <summary>
        /// There is no smoothing: GetAxis returns the raw value, which jumps straight to -1, 0 or 1
        /// from keys; Unity eases toward it using sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
    }
}
