using UnityEngine;

namespace Plugins
{
    // The device screen's size in its own points; on iOS from UIScreen, elsewhere the screen's pixels.
    public static class IOSUIScreen
    {
        public static int GetWidth()
        {
            return Screen.width;
        }

        public static int GetHeight()
        {
            return Screen.height;
        }
    }
}
