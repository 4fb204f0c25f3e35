// Stand-in for UnityEngine.TouchScreenKeyboard (Unity engine): headless, an opened keyboard stays visible with its text
// until the game closes it or the host (Headless.Keyboard) types into it and ends it, as a player would.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        Default = 0,
        ASCIICapable = 1,
        NumbersAndPunctuation = 2,
        URL = 3,
        NumberPad = 4,
        PhonePad = 5,
        NamePhonePad = 6,
        EmailAddress = 7,
        Social = 9,
        Search = 10
    }

    public class TouchScreenKeyboard
    {
        public enum Status
        {
            Visible = 0,
            Done = 1,
            Canceled = 2,
            LostFocus = 3
        }

        // The keyboard on screen, if any.
        internal static TouchScreenKeyboard current;

        string content;
        Status state = Status.Visible;

        TouchScreenKeyboard(string text)
        {
            content = text ?? "";
        }

        /// <summary>
        /// Fixed to true in this stub, unlike Unity, which reports false on platforms with no
        /// on-screen keyboard, such as standalone desktop builds.
        /// </summary>
        public static bool isSupported
        {
            get { return true; }
        }

        public static bool hideInput { get; set; }

        public static bool visible
        {
            get { return current != null && current.active; }
        }

        public static TouchScreenKeyboard Open(string text)
        {
            return Open(text, TouchScreenKeyboardType.Default);
        }

        /// <summary>
        /// Every argument but text is ignored in this stub, so the type, autocorrection, multiline,
        /// secure, alert and placeholder settings change nothing; Unity hands them to the platform
        /// keyboard.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            if (current != null && current.active) current.state = Status.LostFocus;
            current = new TouchScreenKeyboard(text);
            return current;
        }

        public string text
        {
            get { return content; }
            set { content = value ?? ""; }
        }

        public bool active
        {
            get { return state == Status.Visible; }
            set
            {
                if (value) state = Status.Visible;
                else if (state == Status.Visible) state = Status.LostFocus;
            }
        }

        public Status status
        {
            get { return state; }
        }

        public bool done
        {
            get { return state != Status.Visible; }
        }

        public bool wasCanceled
        {
            get { return state == Status.Canceled; }
        }

        internal void Close(Status how)
        {
            state = how;
        }
    }
}

namespace Headless
{
    // The player's hands on the on-screen keyboard that the game opened.
    public static class Keyboard
    {
        public static bool IsOpen
        {
            get { return UnityEngine.TouchScreenKeyboard.visible; }
        }

        // Types the text (replacing what is there) and presses Done.
        public static void Submit(string text)
        {
            var keyboard = UnityEngine.TouchScreenKeyboard.current;
            if (keyboard == null || !keyboard.active) return;
            keyboard.text = text;
            keyboard.Close(UnityEngine.TouchScreenKeyboard.Status.Done);
        }

        public static void Cancel()
        {
            var keyboard = UnityEngine.TouchScreenKeyboard.current;
            if (keyboard == null || !keyboard.active) return;
            keyboard.Close(UnityEngine.TouchScreenKeyboard.Status.Canceled);
        }
    }
}
