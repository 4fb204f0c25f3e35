/*
 * Reports the target platform through fixed flags, where only IsAndroid is true, and maps them to
 * a name string.
 */
using System;


namespace Utils
{
    public static class Platform
    {
        public static bool IsIOS { get { return false; } }
        public static bool IsAndroid { get { return true; }}
        public static bool IsWindows { get { return false; } }
        public static bool IsWSA { get { return false; } }

        public static string PlatformString
        {
            get
            {
                String result = null;
                // The checks run in the order iOS, Android, Windows, so the current flags give
                // "Android". IsWSA has no branch and would fall through to "default".
                if( IsIOS )
                {
                    result = "iOS";
                }
                else if ( IsAndroid )
                {
                    result = "Android";
                }
                else if ( IsWindows )
                {
                    result = "Windows";
                }
                return result ?? "default";
            }
        }
    }

}
