// Stand-in for Unity's Input, Touch, TouchPhase and KeyCode: buttons, keys, axes, touches and the mouse set by the host.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Input comes from host calls rather than devices: a press, release or touch set during one
    /// frame shows as down, up or its phase in the next frame. An unknown button or axis name reads
    /// as not held or 0 in this stub, where Unity throws an ArgumentException for an input that is
    /// not set up.
    /// </summary>
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static class Input
    {
        class State { public bool held; public int downFrame = -1, upFrame = -1; }

        static readonly Dictionary<string, State> buttons = new Dictionary<string, State>();
        static readonly Dictionary<KeyCode, State> keys = new Dictionary<KeyCode, State>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touchList = new Touch[0];
        static int touchFrame;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetButton(string buttonName) { return Find(buttons, buttonName).held; }
        public static bool GetButtonDown(string buttonName) { return Find(buttons, buttonName).downFrame == Time.frameCount; }
        public static bool GetButtonUp(string buttonName) { return Find(buttons, buttonName).upFrame == Time.frameCount; }
        public static bool GetKey(KeyCode key) { return Find(keys, key).held; }
        public static bool GetKeyDown(KeyCode key) { return Find(keys, key).downFrame == Time.frameCount; }

        public static float GetAxis(string axisName)
        {
            float v;
            return axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        // A touch set between frames shows its phase during the next frame; after that Began and
        // Moved touches read as Stationary and Ended or Canceled ones are gone.
        public static Touch[] touches
        {
            get
            {
                if (Time.frameCount > touchFrame)
                {
                    touchList = touchList.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                        .Select(t => { t.phase = TouchPhase.Stationary; return t; }).ToArray();
                    touchFrame = Time.frameCount;
                }
                return (Touch[])touchList.Clone();
            }
        }

        // ---------------------------------------------------------------- host calls

        public static void SetButton(string name, bool down) { Press(Find(buttons, name), down); }
        public static void SetKey(KeyCode key, bool down) { Press(Find(keys, key), down); }
        public static void SetAxis(string name, float value) { axes[name] = value; }
        public static void SetTouches(params Touch[] touches)
        {
            touchList = (Touch[])(touches ?? new Touch[0]).Clone();
            touchFrame = Time.frameCount + 1;
        }

        static void Press(State s, bool down)
        {
            if (s.held == down) return;
            s.held = down;
            if (down) s.downFrame = Time.frameCount + 1;
            else s.upFrame = Time.frameCount + 1;
        }

        static State Find<K>(Dictionary<K, State> states, K id)
        {
            State s;
            if (!states.TryGetValue(id, out s)) states[id] = s = new State();
            return s;
        }
    }
}
