// Stand-in for UnityEngine.Input: state fed by the start program (one touch phase per finger per frame, finger 0 also drives mouse button 0); Down/Up flags last exactly one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public float deltaTime;
        public int tapCount;
        public TouchPhase phase;
    }

    public static class Input
    {
        static List<Touch> s_touches = new List<Touch>();
        static List<Touch> s_pendingTouches = new List<Touch>();
        static HashSet<string> s_held = new HashSet<string>(), s_down = new HashSet<string>(), s_up = new HashSet<string>();
        static HashSet<string> s_nextDown = new HashSet<string>(), s_nextUp = new HashSet<string>();
        static Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static Vector3 s_mousePosition, s_acceleration;
        public static Vector3 mousePosition { get { return s_mousePosition; } }
        public static Vector3 acceleration { get { return s_acceleration; } }
        public static bool multiTouchEnabled = true;

        public static int touchCount { get { return s_touches.Count; } }
        public static Touch[] touches { get { return s_touches.ToArray(); } }
        public static Touch GetTouch(int index) { return s_touches[index]; }

        /// <summary>
        /// An unknown key name returns false here, where Unity throws an ArgumentException. The
        /// KeyCode overloads reach this through the enum member name, so UpArrow becomes uparrow
        /// rather than Unity's up.
        /// </summary>
        public static bool GetKey(string name) { return s_held.Contains("key:" + name.ToLowerInvariant()); }
        public static bool GetKeyDown(string name) { return s_down.Contains("key:" + name.ToLowerInvariant()); }
        public static bool GetKeyUp(string name) { return s_up.Contains("key:" + name.ToLowerInvariant()); }
        public static bool GetKey(KeyCode key) { return GetKey(key.ToString()); }
        public static bool GetKeyDown(KeyCode key) { return GetKeyDown(key.ToString()); }
        public static bool GetKeyUp(KeyCode key) { return GetKeyUp(key.ToString()); }
        /// <summary>
        /// Buttons and axes need no setup here: an unset one reads as false or zero, where Unity
        /// throws an ArgumentException for a name missing from the input settings.
        /// </summary>
        public static bool GetButton(string name) { return s_held.Contains("button:" + name); }
        public static bool GetButtonDown(string name) { return s_down.Contains("button:" + name); }
        public static bool GetButtonUp(string name) { return s_up.Contains("button:" + name); }
        public static bool GetMouseButton(int button) { return s_held.Contains("mouse:" + button); }
        public static bool GetMouseButtonDown(int button) { return s_down.Contains("mouse:" + button); }
        public static bool GetMouseButtonUp(int button) { return s_up.Contains("mouse:" + button); }
        /// <summary>
        /// The value comes back exactly as set, with none of the smoothing or sensitivity that
        /// Unity's axes apply.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return s_axes.TryGetValue(axisName, out v) ? v : 0f; }

        public static void SimulateTouch(int fingerId, Vector2 position, TouchPhase phase)
        {
            Touch touch = new Touch();
            touch.fingerId = fingerId;
            touch.position = position;
            touch.deltaTime = Time.unscaledDeltaTime;
            // tapCount is fixed at 1, while a device counts quick successive taps.
            touch.tapCount = 1;
            touch.phase = phase;
            s_pendingTouches.Add(touch);
        }
        public static void SimulateKey(string name, bool pressed) { Press("key:" + name.ToLowerInvariant(), pressed); }
        public static void SimulateKey(KeyCode key, bool pressed) { SimulateKey(key.ToString(), pressed); }
        public static void SimulateButton(string name, bool pressed) { Press("button:" + name, pressed); }
        public static void SimulateMouseButton(int button, bool pressed, Vector3 position) { s_mousePosition = position; Press("mouse:" + button, pressed); }
        public static void SetMousePosition(Vector3 position) { s_mousePosition = position; }
        public static void SetAxis(string axisName, float value) { s_axes[axisName] = value; }
        public static void SetAcceleration(Vector3 value) { s_acceleration = value; }

        static void Press(string id, bool pressed)
        {
            if (pressed) s_nextDown.Add(id);
            else s_nextUp.Add(id);
        }

        internal static void BeginFrame()
        {
            List<Touch> fresh = new List<Touch>();
            for (int i = 0; i < s_pendingTouches.Count; i++)
                if (!fresh.Exists(p => p.fingerId == s_pendingTouches[i].fingerId)) { fresh.Add(s_pendingTouches[i]); s_pendingTouches.RemoveAt(i--); }
            List<Touch> kept = new List<Touch>();
            foreach (Touch t in s_touches)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
                if (fresh.Exists(p => p.fingerId == t.fingerId)) continue;
                Touch s = t;
                s.phase = TouchPhase.Stationary;
                s.deltaPosition = Vector2.zero;
                kept.Add(s);
            }
            foreach (Touch f in fresh)
            {
                Touch t = f;
                if (t.phase != TouchPhase.Began)
                    foreach (Touch old in s_touches) if (old.fingerId == t.fingerId) t.deltaPosition = t.position - old.position;
                kept.Add(t);
                s_mousePosition = new Vector3(t.position.x, t.position.y, 0f);
                if (t.fingerId == 0 && t.phase == TouchPhase.Began) s_nextDown.Add("mouse:0");
                if (t.fingerId == 0 && (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)) s_nextUp.Add("mouse:0");
            }
            s_touches = kept;
            s_down = s_nextDown; s_up = s_nextUp;
            s_nextDown = new HashSet<string>(); s_nextUp = new HashSet<string>();
            foreach (string id in s_down) if (s_up.Remove(id)) s_nextUp.Add(id);
            foreach (string id in s_down) s_held.Add(id);
            foreach (string id in s_up) s_held.Remove(id);
        }

        internal static void Reset()
        {
            s_touches.Clear(); s_pendingTouches.Clear();
            s_held.Clear(); s_down.Clear(); s_up.Clear(); s_nextDown.Clear(); s_nextUp.Clear(); s_axes.Clear();
            s_mousePosition = Vector3.zero; s_acceleration = Vector3.zero;
        }
    }
}
