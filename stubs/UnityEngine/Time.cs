// Stand-in for UnityEngine.Time (Unity engine): simulated time; each frame advances by the host's fixed step.
namespace UnityEngine
{
    public static class Time
    {
        static float frameTime;
        static float frameDelta;
        static float unscaledFrameTime;
        static float unscaledFrameDelta;
        static float fixedStepTime;
        static float levelLoadTime;
        static bool inFixedStep;
        static float scale = 1f;

        // Simulated seconds per frame, set by the host.
        internal static float frameStep = 1f / 30f;

        internal static void Reset()
        {
            frameTime = frameDelta = unscaledFrameTime = unscaledFrameDelta = fixedStepTime = levelLoadTime = 0f;
            inFixedStep = false;
            scale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            unscaledFrameDelta = frameStep;
            unscaledFrameTime += frameStep;
            // A long frame moves the game's time (and its fixed steps) on by maximumDeltaTime at most, as in Unity; the unscaled
            // time follows the clock.
            frameDelta = System.Math.Min(frameStep, maximumDeltaTime) * scale;
            frameTime += frameDelta;
        }

        // Advances fixed time by one step while it is behind the frame's time.
        internal static bool NextFixedStep()
        {
            if (fixedStepTime + fixedDeltaTime > frameTime + 1e-5f)
            {
                return false;
            }
            fixedStepTime += fixedDeltaTime;
            inFixedStep = true;
            return true;
        }

        internal static void EndFixedSteps()
        {
            inFixedStep = false;
        }

        internal static void OnLevelLoaded()
        {
            levelLoadTime = frameTime;
        }

        public static float time
        {
            get { return inFixedStep ? fixedStepTime : frameTime; }
        }

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : frameDelta; }
        }

        public static float smoothDeltaTime
        {
            get { return deltaTime; }
        }

        public static float unscaledTime
        {
            get { return unscaledFrameTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return unscaledFrameDelta; }
        }

        public static float fixedTime
        {
            get { return fixedStepTime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static float realtimeSinceStartup
        {
            get { return unscaledFrameTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return frameTime - levelLoadTime; }
        }

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value; }
        }
    }
}
