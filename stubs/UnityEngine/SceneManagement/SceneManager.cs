// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are registered by the host; loading one builds its root objects.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        readonly string sceneName;

        internal Scene(string name)
        {
            sceneName = name;
        }

        public string name
        {
            get { return sceneName; }
        }

        public bool isLoaded
        {
            get { return EngineLoop.HasScene(sceneName); }
        }

        /// <summary>
        /// Any non-empty name counts as valid here, whether or not a scene of that name was ever
        /// registered. Unity checks the scene's handle instead.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(sceneName);
        }

        public GameObject[] GetRootGameObjects()
        {
            return EngineLoop.RootsOf(sceneName);
        }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void Reset()
        {
            sceneLoaded = null;
            activeSceneChanged = null;
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
        {
            sceneLoaded?.Invoke(scene, mode);
        }

        internal static void RaiseActiveChanged(Scene previous, Scene current)
        {
            activeSceneChanged?.Invoke(previous, current);
        }

        public static Scene GetActiveScene()
        {
            return new Scene(EngineLoop.activeScene);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            EngineLoop.RequestScene(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var loaded = false;
            UnityAction<Scene, LoadSceneMode> onLoaded = null;
            onLoaded = (s, m) =>
            {
                if (s.name != sceneName) return;
                loaded = true;
                sceneLoaded -= onLoaded;
            };
            sceneLoaded += onLoaded;
            LoadScene(sceneName, mode);
            return new AsyncOperation { doneCheck = () => loaded };
        }
    }
}
