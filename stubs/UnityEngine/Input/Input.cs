// Stand-in for the Unity engine (UnityEngine): Input, reporting the state that the host set through InputHost.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        static Dictionary<string, KeyCode> keyNames;

        public static bool GetKey(KeyCode key) { return InputHost.held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return InputHost.downFrame.TryGetValue(key, out int f) && f == Time.frameCount; }
        public static bool GetKeyUp(KeyCode key) { return InputHost.upFrame.TryGetValue(key, out int f) && f == Time.frameCount; }

        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static Vector3 mousePosition { get { return InputHost.mousePosition; } }

        /// <summary>The value the host set for the axis; 0 for an axis at rest.</summary>
        public static float GetAxis(string axisName) { return InputHost.axes.TryGetValue(axisName, out float v) ? v : 0f; }
        /// <summary>
        /// Returns GetAxis's value unchanged. In Unity, GetAxisRaw skips the smoothing that GetAxis
        /// applies to keyboard axes, and an axis name not set up in the project throws. Here it
        /// gives 0.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        public static bool anyKey { get { return InputHost.held.Count > 0; } }
        public static bool anyKeyDown { get { return InputHost.downFrame.Values.Any(f => f == Time.frameCount); } }

        public static string inputString { get { return InputHost.typedFrame == Time.frameCount ? InputHost.typed : ""; } }

        /// <summary>
        /// This property is only stored here, while in Unity setting it turns the system's IME
        /// composition on or off.
        /// </summary>
        public static IMECompositionMode imeCompositionMode { get; set; }

        /// <summary>A key by Unity's name for it: "a", "1", ",", "space", "left shift", "[1]", "mouse 0", "f3"...</summary>
        static KeyCode KeyFromName(string name)
        {
            if (keyNames == null)
            {
                keyNames = new Dictionary<string, KeyCode>();
                foreach (string n in Enum.GetNames(typeof(KeyCode))) keyNames[n.ToLowerInvariant()] = (KeyCode)Enum.Parse(typeof(KeyCode), n);
                string[] arrows = { "up", "down", "right", "left" };
                for (int i = 0; i < 4; i++) keyNames[arrows[i]] = KeyCode.UpArrow + i;
                for (int i = 0; i < 10; i++) keyNames["[" + i + "]"] = KeyCode.Keypad0 + i;
                string[] pad = { "[.]", "[/]", "[*]", "[-]", "[+]", "enter", "equals" };
                for (int i = 0; i < pad.Length; i++) keyNames[pad[i]] = KeyCode.KeypadPeriod + i;
            }
            string key = (name ?? "").ToLowerInvariant();
            if (key.Length == 1 && !char.IsLetter(key[0]) && Enum.IsDefined(typeof(KeyCode), (int)key[0])) return (KeyCode)key[0];
            if (keyNames.TryGetValue(key, out KeyCode code)) return code;
            key = key.Replace(" ", "").Replace("ctrl", "control").Replace("cmd", "command");
            if (keyNames.TryGetValue(key, out code)) return code;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }

    public enum IMECompositionMode { Auto = 0, On = 1, Off = 2 }
}
