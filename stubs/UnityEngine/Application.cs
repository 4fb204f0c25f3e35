// Stand-in for UnityEngine.Application (Unity engine): the platform, the data folders the host chooses, OpenURL, Quit, log events.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static string dataFolder = System.IO.Path.GetTempPath();
        internal static string resourcesFolder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.Android;

        public static bool isEditor
        {
            get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor; }
        }

        public static bool isMobilePlatform
        {
            get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; }
        }

        public static bool isPlaying
        {
            // Always true in this stub; in the Unity editor it is false outside Play mode.
            get { return true; }
        }

        // The build has not been altered since it was built.
        public static bool genuine
        {
            get { return true; }
        }

        public static string persistentDataPath
        {
            get { return dataFolder; }
        }

        public static string temporaryCachePath
        {
            get { return dataFolder; }
        }

        public static string streamingAssetsPath
        {
            get { return resourcesFolder; }
        }

        public static string dataPath
        {
            get { return resourcesFolder; }
        }

        public static string productName
        {
            // A fixed name here, unlike Unity, which returns the product name from the player
            // settings.
            get { return "Game"; }
        }

        public static string identifier
        {
            get { return "com.example.game"; }
        }

        public static string unityVersion
        {
            get { return "2017.4.0f1"; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            // OpenURL only logs the address here; Unity hands the URL to the system, which opens
            // it.
            Debug.Log("Application.OpenURL " + url);
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.Broadcast("OnApplicationQuit", null);
            EngineLoop.quitRequested = true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        internal static void ResetEvents()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
        }
    }
}
