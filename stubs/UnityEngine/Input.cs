// Stand-in of the Unity engine (not the engine itself): keys, axes and buttons as the host sets
// them, GUI events, time, the kept log and PlayerPrefs held in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> wanted = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Dictionary<string, bool> buttons = new Dictionary<string, bool>();

        internal static void Reset()
        {
            held = new HashSet<KeyCode>();
            wanted = new HashSet<KeyCode>();
            down = new HashSet<KeyCode>();
            axes = new Dictionary<string, float>();
            buttons = new Dictionary<string, bool>();
            Event.master = new Event();
        }

        internal static void Set(KeyCode key, bool pressed)
        {
            if (pressed) wanted.Add(key); else wanted.Remove(key);
        }

        // Key changes the host asked for take effect at the start of the next frame.
        internal static void BeginFrame()
        {
            down = new HashSet<KeyCode>(wanted.Except(held));
            held = new HashSet<KeyCode>(wanted);
        }

        // One Layout event, then one KeyDown event per key that went down this frame.
        internal static IEnumerable<Event> FrameEvents()
        {
            bool shift = held.Contains(KeyCode.LeftShift) || held.Contains(KeyCode.RightShift);
            yield return new Event { type = EventType.Layout, shift = shift };
            foreach (KeyCode k in down) yield return new Event { type = EventType.KeyDown, keyCode = k, shift = shift };
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// An axis or button name the host never set reads as 0 or false here, whereas Unity throws
        /// an ArgumentException for a name missing from its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetButton(string buttonName) => buttons.TryGetValue(buttonName, out bool b) && b;
    }

    public enum EventType { KeyDown = 4, Layout = 8 }

    public class Event
    {
        /// <summary>
        /// Event.current always returns this one object, so it is never null here. Unity's
        /// Event.current is null outside GUI calls.
        /// </summary>
        internal static Event master = new Event();

        public EventType type;
        public KeyCode keyCode;
        public bool shift;
        public bool isKey => type == EventType.KeyDown;

        // The engine hands out one event object whose state is the event being processed.
        public static Event current => master;

        internal void CopyFrom(Event e)
        {
            type = e.type;
            keyCode = e.keyCode;
            shift = e.shift;
        }

        public override string ToString() => "Event:" + type + (isKey ? " " + keyCode : "");
    }

    public static class Time
    {
        public static float time => (float)World.time;
        // One frame is one physics step.
        public static float deltaTime => World.Step;
        public static float fixedDeltaTime => World.Step;
    }

    public static class Debug
    {
        internal static List<string> log = new List<string>();
        internal static bool echo;

        static void Keep(string line)
        {
            log.Add(line);
            if (echo) Console.WriteLine(line);
        }

        public static void Log(object message) => Keep(message?.ToString() ?? "Null");
        public static void LogError(object message) => Keep("Error: " + message);
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> values = new Dictionary<string, string>();

        public static void SetString(string key, string value) => values[key] = value;
        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out string v) ? v : defaultValue;
    }
}
