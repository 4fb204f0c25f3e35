// The stand-in engine's host API (no Unity counterpart), used only by example/ and tests: sets the engine up,
// registers what each scene holds, and runs frames.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Headless
{
    public static class Engine
    {
        // Clears every object, scene and event, starts the clock at zero and applies the project's layer collision settings;
        // the game keeps its files in dataPath.
        public static void Start(string dataPath, RuntimePlatform platform = RuntimePlatform.Android)
        {
            EngineLoop.Reset();
            Assets.Reset();
            SceneManager.Reset();
            Application.ResetEvents();
            Time.Reset();
            Physics.LoadSettings();
            Directory.CreateDirectory(dataPath);
            Application.dataFolder = dataPath;
            Application.platform = platform;
            PlayerPrefs.Load();
        }

        // Simulated seconds per frame.
        public static float FrameStep
        {
            get { return Time.frameStep; }
            set { Time.frameStep = value; }
        }

        // The build runs this to make a scene's root objects when the scene loads.
        public static void RegisterScene(string name, Action build)
        {
            EngineLoop.RegisterScene(name, build);
        }

        // Builds a prefab asset: the objects that build makes get no messages and are in no scene (Instantiate copies them);
        // their unset references get blank objects.
        public static T Prefab<T>(Func<T> build) where T : Component
        {
            return (T)EngineLoop.BuildPrefab(build);
        }

        // The prefab that the game loads by this path (Resources) or asset name (a bundle), built by the host when first
        // loaded, instead of a blank one.
        public static void RegisterPrefab(string path, Func<Component> build)
        {
            Assets.prefabs[path] = build;
        }

        public static void LoadScene(string name)
        {
            SceneManager.LoadScene(name);
        }

        public static void RunFrame()
        {
            EngineLoop.RunFrame();
        }

        // Runs frames until the condition holds or maxFrames have run; returns whether it holds.
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (var i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                RunFrame();
            }
            return condition();
        }

        // The device sends the app to the background (paused) or brings it back: OnApplicationPause(paused) to every behaviour.
        public static void Pause(bool paused)
        {
            EngineLoop.Broadcast("OnApplicationPause", paused);
        }

        public static bool QuitRequested
        {
            get { return EngineLoop.quitRequested; }
        }
    }
}
