// Stand-in for Unity's player loop (Unity engine): object registry, Awake/OnEnable/Start/Update messages, Destroy, scene loading, frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Finds and calls the messages that Unity sends to components by name.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            var key = (type, name);
            if (methods.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition);
                if (found != null) break;
            }
            methods[key] = found;
            return found;
        }

        // Calls the message if the object has it; a coroutine message is started. Exceptions are logged, as Unity does.
        internal static bool Send(Object target, string name, object arg)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return false;
            var result = Call(target, m, arg);
            if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
            {
                mb.StartCoroutine(routine);
            }
            return true;
        }

        internal static object Invoke(Object target, string name, object arg)
        {
            var m = Find(target.GetType(), name);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + name + " couldn't be called.");
                return null;
            }
            return Call(target, m, arg);
        }

        static object Call(Object target, MethodInfo m, object arg)
        {
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static Action Delegate(Object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return null;
            var call = (Action)System.Delegate.CreateDelegate(typeof(Action), target, m);
            return () =>
            {
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            };
        }
    }

    internal static class EngineLoop
    {
        class Updatable
        {
            public MonoBehaviour behaviour;
            public Action update;
            public Action lateUpdate;
            public Action fixedUpdate;
        }

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Updatable> updatables = new List<Updatable>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<KeyValuePair<string, LoadSceneMode>> pendingScenes = new List<KeyValuePair<string, LoadSceneMode>>();
        // While a scene is being built its objects get no messages; they are awoken together when it is done.
        static int suspendAwake;
        // The engine's own per-frame work after Update (animators, particles, audio): added by those stand-ins.
        internal static event Action EngineUpdate;
        internal static string activeScene = "";
        internal static bool quitRequested;

        internal static void Reset()
        {
            foreach (var go in gameObjects.ToArray())
            {
                if (!go.isDestroyed && go.transform.parentTransform == null) DestroyNow(go);
            }
            gameObjects.Clear();
            updatables.Clear();
            pendingDestroy.Clear();
            scenes.Clear();
            pendingScenes.Clear();
            suspendAwake = 0;
            activeScene = "";
            quitRequested = false;
            Coroutines.Reset();
        }

        internal static void Register(GameObject go)
        {
            go.sceneName = activeScene;
            gameObjects.Add(go);
            if (suspendAwake > 0 || gameObjects.Count % 256 != 0) return;
            gameObjects.RemoveAll(g => g.isDestroyed);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            return gameObjects.Where(g => !g.isDestroyed && !g.isPrefabAsset).ToArray();
        }

        internal static GameObject[] RootsOf(string scene)
        {
            return LiveGameObjects().Where(g => g.transform.parentTransform == null && !g.dontDestroyOnLoad && g.sceneName == scene).ToArray();
        }

        internal static void OnComponentAdded(Component c, bool awaken = true)
        {
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                var u = new Updatable
                {
                    behaviour = mb,
                    update = Messages.Delegate(mb, "Update"),
                    lateUpdate = Messages.Delegate(mb, "LateUpdate"),
                    fixedUpdate = Messages.Delegate(mb, "FixedUpdate")
                };
                updatables.Add(u);
            }
            if (awaken && suspendAwake == 0 && !c.go.isPrefabAsset && c.go.activeInHierarchy) Awaken(c);
        }

        internal static void AwakenTree(Transform root)
        {
            Walk(root, true);
        }

        static void Awaken(Component c)
        {
            c.awoken = true;
            Messages.Send(c, "Awake", null);
            if (c is Behaviour b && b.enabledFlag && !b.isDestroyed && b.go.activeInHierarchy) SendEnabled(b, true);
        }

        // Sends Awake/OnEnable or OnDisable to the objects whose activeInHierarchy changed.
        internal static void OnActiveChanged(GameObject go, bool wasActive)
        {
            if (suspendAwake > 0 || go.isPrefabAsset) return;
            var active = go.activeInHierarchy;
            if (active == wasActive) return;
            Walk(go.transform, active);
        }

        static void Walk(Transform t, bool active)
        {
            foreach (var c in t.go.components.ToArray())
            {
                if (c.isDestroyed) continue;
                if (active)
                {
                    if (!c.awoken) Awaken(c);
                    else if (c is Behaviour b && b.enabledFlag) SendEnabled(b, true);
                }
                else if (c.awoken)
                {
                    if (c is Behaviour b) SendEnabled(b, false);
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                }
                if (t.go.activeInHierarchy != active) return;
            }
            foreach (var child in t.children.ToArray())
            {
                if (child.go.activeSelfFlag) Walk(child, active);
            }
        }

        // OnEnable or OnDisable, if the behaviour's state changes.
        static void SendEnabled(Behaviour b, bool enable)
        {
            if (b.enableSent == enable) return;
            b.enableSent = enable;
            Messages.Send(b, enable ? "OnEnable" : "OnDisable", null);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!b.awoken || b.go.isPrefabAsset || !b.go.activeInHierarchy) return;
            SendEnabled(b, b.enabledFlag);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        // Unity unloads objects in two passes: every behaviour is disabled (OnDisable), then every object destroyed (OnDestroy).
        static void Unload(GameObject[] roots)
        {
            foreach (var root in roots)
            {
                if (root.isDestroyed || !root.activeInHierarchy) continue;
                root.activeSelfFlag = false;
                Walk(root.transform, false);
            }
            foreach (var root in roots) DestroyNow(root);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy)
                {
                    go.activeSelfFlag = false;
                    Walk(go.transform, false);
                }
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.go);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                go.isDestroyed = true;
                var parent = go.transform.parentTransform;
                if (parent != null) parent.children.Remove(go.transform);
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + comp.name + "'.");
                    return;
                }
                if (comp is Behaviour b) SendEnabled(b, false);
                DestroyComponent(comp);
                comp.go.components.Remove(comp);
                return;
            }
            obj.isDestroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.isDestroyed) return;
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            if (c.awoken) Messages.Send(c, "OnDestroy", null);
            c.isDestroyed = true;
            updatables.RemoveAll(u => u.behaviour == c);
        }

        internal static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        internal static bool HasScene(string name)
        {
            return scenes.ContainsKey(name);
        }

        internal static void RequestScene(string name, LoadSceneMode mode)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingScenes.Add(new KeyValuePair<string, LoadSceneMode>(name, mode));
        }

        static void LoadPendingScenes()
        {
            while (pendingScenes.Count > 0)
            {
                var next = pendingScenes[0];
                pendingScenes.RemoveAt(0);
                LoadScene(next.Key, next.Value);
            }
        }

        static void LoadScene(string name, LoadSceneMode mode)
        {
            var previous = activeScene;
            if (mode == LoadSceneMode.Single)
            {
                Unload(LiveGameObjects().Where(g => g.transform.parentTransform == null && !g.dontDestroyOnLoad).ToArray());
                activeScene = name;
                Time.OnLevelLoaded();
            }
            var first = gameObjects.Count;
            var saved = activeScene;
            activeScene = name;
            suspendAwake++;
            try
            {
                scenes[name]();
                foreach (var go in gameObjects.Skip(first).ToArray())
                {
                    foreach (var c in go.components.ToArray())
                    {
                        Cloner.FillBlanks(c, 0);
                        Headless.Art.RunBuild(c);
                    }
                }
            }
            finally
            {
                suspendAwake--;
                activeScene = mode == LoadSceneMode.Single ? name : saved;
            }
            var built = gameObjects.Skip(first).Where(g => !g.isDestroyed && !g.isPrefabAsset).ToArray();
            foreach (var root in built.Where(g => g.transform.parentTransform == null).ToArray())
            {
                if (root.activeSelfFlag) Walk(root.transform, true);
            }
            SceneManager.RaiseLoaded(new Scene(name), mode);
            if (mode == LoadSceneMode.Single) SceneManager.RaiseActiveChanged(new Scene(previous), new Scene(name));
        }

        internal static Component BuildPrefab(Func<Component> build)
        {
            var first = gameObjects.Count;
            suspendAwake++;
            try
            {
                var prefab = build();
                var made = gameObjects.Skip(first).ToArray();
                foreach (var go in made) go.isPrefabAsset = true;
                foreach (var go in made)
                {
                    foreach (var c in go.components.ToArray())
                    {
                        Cloner.FillBlanks(c, 0);
                        Headless.Art.RunBuild(c);
                    }
                }
                return prefab;
            }
            finally
            {
                suspendAwake--;
            }
        }

        internal static void RunFrame()
        {
            LoadPendingScenes();
            Time.BeginFrame();
            while (Time.NextFixedStep())
            {
                foreach (var u in updatables.ToArray())
                {
                    // FixedUpdate does not wait for started here, so a behaviour added since the
                    // last frame can get FixedUpdate before Start, unlike Unity, which calls Start
                    // before any update method.
                    if (u.fixedUpdate != null && u.behaviour.isActiveAndEnabled) u.fixedUpdate();
                }
                Coroutines.Run(Coroutines.Phase.FixedUpdate);
            }
            Time.EndFixedSteps();
            foreach (var u in updatables.ToArray())
            {
                var b = u.behaviour;
                if (b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                Messages.Send(b, "Start", null);
            }
            foreach (var u in updatables.ToArray())
            {
                if (u.update != null && u.behaviour.isActiveAndEnabled && u.behaviour.started) u.update();
            }
            Coroutines.Run(Coroutines.Phase.Update);
            EngineUpdate?.Invoke();
            foreach (var u in updatables.ToArray())
            {
                if (u.lateUpdate != null && u.behaviour.isActiveAndEnabled && u.behaviour.started) u.lateUpdate();
            }
            Coroutines.Run(Coroutines.Phase.EndOfFrame);
            // Delayed destroys happen here after the end-of-frame coroutines, unlike Unity, which
            // destroys after the Update loop and before rendering, and so before WaitForEndOfFrame
            // resumes.
            var due = pendingDestroy.Where(p => p.Value <= Time.time).ToArray();
            pendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) DestroyNow(p.Key);
            LoadPendingScenes();
        }

        // Sends a message with an argument to every live, awoken behaviour (OnApplicationPause, OnApplicationQuit, ...).
        internal static void Broadcast(string message, object arg)
        {
            foreach (var go in LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                {
                    if (c is Behaviour b && b.awoken && b.enabledFlag) Messages.Send(b, message, arg);
                }
            }
        }
    }
}
