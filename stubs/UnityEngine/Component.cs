// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine): component lookup, enabling, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        // Awake has run (it runs once, when the object is first active).
        [NonSerialized] internal bool awoken;

        public GameObject gameObject
        {
            get { return go; }
        }

        public Transform transform
        {
            get { return go.transform; }
        }

        public string tag
        {
            get { return go.tag; }
            set { go.tag = value; }
        }

        internal override string GetName()
        {
            return go == null ? base.GetName() : go.name;
        }

        internal override void SetName(string value)
        {
            if (go == null) base.SetName(value);
            else go.name = value;
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return go.GetComponent(type);
        }

        public Component GetComponent(string type)
        {
            return go.GetComponent(type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            return go.TryGetComponent(out component);
        }

        public T[] GetComponents<T>()
        {
            return go.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(go.GetComponents<T>());
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(go.GetComponentsInChildren<T>(includeInactive));
        }

        public T GetComponentInChildren<T>()
        {
            return go.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return go.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return go.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return go.GetComponentsInChildren<T>(includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return go.GetComponentsInChildren(type, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return go.GetComponentInParent<T>();
        }

        public T[] GetComponentsInParent<T>()
        {
            return go.GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            return go.GetComponentsInParent<T>(includeInactive);
        }

        public bool CompareTag(string value)
        {
            return go.CompareTag(value);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            go.SendMessage(methodName, value, options);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            go.BroadcastMessage(methodName, parameter, options);
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledFlag = true;
        // Whether the behaviour got OnEnable and no OnDisable since: each of them comes only when this changes.
        [NonSerialized] internal bool enableSent;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                EngineLoop.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && !isDestroyed && go != null && go.activeInHierarchy && awoken; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal bool started;
        [NonSerialized] readonly Dictionary<string, List<Coroutine>> invokes = new Dictionary<string, List<Coroutine>>();

        public bool useGUILayout { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            Coroutines.Start(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var routine = (IEnumerator)Messages.Invoke(this, methodName, value);
            return StartCoroutine(routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.Runs(routine)) co.Stop();
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.MethodName == methodName) co.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines.ToArray()) co.Stop();
        }

        public void Invoke(string methodName, float time)
        {
            StartInvoke(methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            StartInvoke(methodName, time, repeatRate);
        }

        void StartInvoke(string methodName, float time, float repeatRate)
        {
            var co = StartCoroutine(CoInvoke(methodName, time, repeatRate));
            if (co == null) return;
            if (!invokes.TryGetValue(methodName, out var list)) invokes[methodName] = list = new List<Coroutine>();
            list.Add(co);
        }

        IEnumerator CoInvoke(string methodName, float time, float repeatRate)
        {
            if (time > 0f) yield return new WaitForSeconds(time);
            else yield return null;
            while (true)
            {
                if (enabled) Messages.Invoke(this, methodName, null);
                if (repeatRate < 0f) yield break;
                yield return new WaitForSeconds(repeatRate);
            }
        }

        public void CancelInvoke()
        {
            foreach (var list in invokes.Values)
            {
                foreach (var co in list) co.Stop();
            }
            invokes.Clear();
        }

        public void CancelInvoke(string methodName)
        {
            if (!invokes.TryGetValue(methodName, out var list)) return;
            foreach (var co in list) co.Stop();
            invokes.Remove(methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return invokes.TryGetValue(methodName, out var list) && list.Exists(c => !c.IsDone);
        }

        public bool IsInvoking()
        {
            foreach (var list in invokes.Values)
            {
                if (list.Exists(c => !c.IsDone)) return true;
            }
            return false;
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
