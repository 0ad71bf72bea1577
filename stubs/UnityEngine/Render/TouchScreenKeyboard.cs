// Stand-in for the Unity engine (UnityEngine): the on-screen keyboard of touch devices. There is none here:
// isSupported is false and an opened keyboard keeps its text and is closed at once.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7, Social = 9, Search = 10 }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible = 0, Done = 1, Canceled = 2, LostFocus = 3 }

        public static bool isSupported { get { return false; } }
        public static bool hideInput { get; set; }
        public static bool visible { get { return false; } }
        public static Rect area { get { return new Rect(0f, 0f, 0f, 0f); } }

        public string text { get; set; }
        public bool active { get; set; }
        public Status status { get; private set; } = Status.Done;
        public bool done { get { return status == Status.Done; } }
        public bool wasCanceled { get { return status == Status.Canceled; } }
        public TouchScreenKeyboardType type { get; private set; }

        TouchScreenKeyboard(string text, TouchScreenKeyboardType type) { this.text = text; this.type = type; }

        public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default); }
        /// <summary>
        /// On a supported device Unity shows a keyboard whose status stays Visible until the user
        /// closes it; here the keyboard returned is already Done with its text unchanged, and the
        /// other options are ignored.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "", int characterLimit = 0)
        {
            return new TouchScreenKeyboard(text, keyboardType);
        }
    }
}
