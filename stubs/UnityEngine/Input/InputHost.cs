// Stand-in for the Unity engine (UnityEngine), host side: the keyboard, mouse and axis state that Input reports,
// set by the host between frames. A change is seen as "down"/"up" during the next frame only. Not a Unity API.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class InputHost
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        internal static readonly Dictionary<KeyCode, int> upFrame = new Dictionary<KeyCode, int>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Vector3 mousePosition;
        internal static string typed = "";
        internal static int typedFrame = -1;

        /// <summary>The frame that sees what the host does now: the next one.</summary>
        static int NextFrame { get { return Time.frameCount + 1; } }

        /// <summary>Holds a key (or a mouse button: KeyCode.Mouse0...) down from the next frame on.</summary>
        public static void Press(KeyCode key)
        {
            if (!held.Add(key)) return;
            downFrame[key] = NextFrame;
            // the keys that type a character into Input.inputString
            if (key == KeyCode.Return || key == KeyCode.KeypadEnter) Type("\n");
            else if (key == KeyCode.Backspace) Type("\b");
        }

        /// <summary>Lets a key go from the next frame on.</summary>
        public static void Release(KeyCode key) { if (held.Remove(key)) upFrame[key] = NextFrame; }

        public static void PressMouseButton(int button) { Press(KeyCode.Mouse0 + button); }
        public static void ReleaseMouseButton(int button) { Release(KeyCode.Mouse0 + button); }

        /// <summary>The mouse position in screen pixels (origin at the bottom left).</summary>
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }

        /// <summary>The value of a virtual axis ("Horizontal", "Mouse ScrollWheel"...), kept until set again.</summary>
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        /// <summary>Text typed before the next frame: Input.inputString during that frame.</summary>
        public static void Type(string text)
        {
            if (typedFrame != NextFrame) typed = "";
            typed += text;
            typedFrame = NextFrame;
        }

        /// <summary>Releases every key and clears the axes, the mouse position and the typed text.</summary>
        public static void Reset()
        {
            held.Clear(); downFrame.Clear(); upFrame.Clear(); axes.Clear();
            mousePosition = default(Vector3);
            typed = "";
            typedFrame = -1;
        }
    }
}
