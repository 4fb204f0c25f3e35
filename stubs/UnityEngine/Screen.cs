// Stand-in for UnityEngine.Screen (Unity engine): a fixed phone-sized landscape screen.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;

        public static float dpi
        {
            get { return 320f; }
        }

        // The whole screen: the stand-in device has no notch.
        public static Rect safeArea
        {
            get { return new Rect(0f, 0f, width, height); }
        }
    }
}
