// Stand-in for UnityEngine.Input, Touch and KeyCode (Unity's input module): headless, so no key or touch is ever pressed;
// the mouse stays where the host put it (Headless.Mouse), at the screen's corner at first, and its left button is
// pressed only by the host's tap (Mouse.Tap).
using System;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public static class Input
    {
        // The frame in which the host's tap presses the left button.
        internal static int tapFrame = int.MinValue;

        static bool Tapped(int button, int frameAfterTap)
        {
            return button == 0 && Time.frameCount == tapFrame + frameAfterTap;
        }

        public static bool GetKey(KeyCode key)
        {
            return false;
        }

        /// <summary>
        /// Any key name gives false here, even an unknown one; Unity throws an ArgumentException
        /// for a name it does not know.
        /// </summary>
        public static bool GetKey(string name)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        public static bool GetKeyDown(string name)
        {
            return false;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return false;
        }

        public static bool GetKeyUp(string name)
        {
            return false;
        }

        public static bool GetMouseButton(int button)
        {
            return Tapped(button, 0);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return Tapped(button, 0);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return Tapped(button, 1);
        }

        /// <summary>
        /// Any button name gives false here, even an undefined one; Unity throws an
        /// ArgumentException for a button missing from the Input Manager.
        /// </summary>
        public static bool GetButton(string buttonName)
        {
            return false;
        }

        public static bool GetButtonDown(string buttonName)
        {
            return false;
        }

        /// <summary>
        /// Any axis name gives 0 here, even an undefined one; Unity throws an ArgumentException for
        /// an axis missing from the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        public static bool anyKey
        {
            get { return false; }
        }

        public static bool anyKeyDown
        {
            get { return false; }
        }

        // Moved only by the host (Headless.Mouse), as a player's finger would.
        internal static Vector3 mouse;

        public static Vector3 mousePosition
        {
            get { return mouse; }
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch[] touches
        {
            get { return new Touch[0]; }
        }

        public static bool touchSupported
        {
            get { return true; }
        }

        public static bool multiTouchEnabled { get; set; } = true;

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }
    }
}

namespace Headless
{
    public static class Mouse
    {
        public static UnityEngine.Vector3 Position
        {
            get { return UnityEngine.Input.mouse; }
            set { UnityEngine.Input.mouse = value; }
        }

        // A tap at a point of the screen: the pointer moves there, the left button is down in the next frame and up in the
        // one after.
        public static void Tap(UnityEngine.Vector2 position)
        {
            Position = position;
            UnityEngine.Input.tapFrame = UnityEngine.Time.frameCount + 1;
        }
    }
}
