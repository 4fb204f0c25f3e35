// Stand-in for UnityEngine.Animator (Unity engine): each layer plays one state whose time advances each frame by
// Time.deltaTime * speed (normalizedTime reaches 1 when the state ends); a state's length is its clip's, or a default second
// for blank art, and its clip's AnimationEvents are sent to the animator's GameObject as the time passes them. Parameters are
// kept; there are no transitions (the controller's graph has no data). An animator without a controller plays as if blank.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal int m_Tag;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        internal bool m_Loop;

        public bool IsName(string name)
        {
            var hash = Animator.StringToHash(name);
            return hash == m_FullPath || hash == m_Name;
        }

        public bool IsTag(string tag)
        {
            return Animator.StringToHash(tag) == m_Tag;
        }

        public int fullPathHash
        {
            get { return m_FullPath; }
        }

        public int nameHash
        {
            get { return m_FullPath; }
        }

        public int shortNameHash
        {
            get { return m_Name; }
        }

        public int tagHash
        {
            get { return m_Tag; }
        }

        public float normalizedTime
        {
            get { return m_NormalizedTime; }
        }

        public float length
        {
            get { return m_Length; }
        }

        public float speed
        {
            get { return m_Speed; }
        }

        public float speedMultiplier
        {
            // This stub always gives 1 here; Unity gives the state's speed multiplier, which can
            // be driven by a parameter.
            get { return 1f; }
        }

        public bool loop
        {
            get { return m_Loop; }
        }
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        internal float m_Weight;

        public AnimationClip clip
        {
            get { return m_Clip; }
        }

        public float weight
        {
            get { return m_Weight; }
        }
    }

    public class Animator : Behaviour, IBlankArt
    {
        // The length of a state that has no clip with a length (blank art).
        internal const float DefaultStateLength = 1f;

        static readonly List<Animator> live = new List<Animator>();
        static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();
        static readonly uint[] crcTable = MakeCrcTable();

        class LayerState
        {
            public string stateName = "";
            public int shortHash;
            public int fullHash;
            public AnimationClip clip;
            public float length = DefaultStateLength;
            public bool loop;
            public float time;
            // Just entered: events at the entry time fire on the next evaluation.
            public bool fresh = true;
            public int version;
        }

        [SerializeField] RuntimeAnimatorController controller;
        [SerializeField] float speedValue = 1f;
        [SerializeField] bool keepStateOnDisable;
        [SerializeField] AnimatorUpdateMode updateModeValue;
        [SerializeField] AnimatorCullingMode cullingModeValue;
        [SerializeField] bool applyRootMotionValue;

        [NonSerialized] Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();
        [NonSerialized] Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        [NonSerialized] Dictionary<int, float> floats = new Dictionary<int, float>();
        [NonSerialized] Dictionary<int, int> ints = new Dictionary<int, int>();
        [NonSerialized] Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [NonSerialized] HashSet<int> triggers = new HashSet<int>();

        static Animator()
        {
            EngineLoop.EngineUpdate += UpdateAll;
        }

        public Animator()
        {
            lock (live) live.Add(this);
        }

        void IBlankArt.FillBlankArt()
        {
            if (controller == null) controller = (RuntimeAnimatorController)Assets.Blank(typeof(RuntimeAnimatorController), name);
        }

        // Advances every live, active and enabled animator once per frame.
        static void UpdateAll()
        {
            Animator[] animators;
            lock (live)
            {
                live.RemoveAll(a => a == null);
                animators = live.ToArray();
            }
            foreach (var a in animators)
            {
                if (a == null || a.go == null || a.go.isPrefabAsset || !a.isActiveAndEnabled) continue;
                // Only UnscaledTime changes the step here. AnimatePhysics still advances once per
                // frame by Time.deltaTime, whereas Unity steps such animators with the physics
                // updates.
                var dt = a.updateModeValue == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                a.Advance(dt * a.speedValue);
            }
        }

        void OnDisable()
        {
            if (!keepStateOnDisable) ResetState();
        }

        void ResetState()
        {
            layers.Clear();
            floats.Clear();
            ints.Clear();
            bools.Clear();
            triggers.Clear();
        }

        public static int StringToHash(string name)
        {
            var bytes = Encoding.UTF8.GetBytes(name ?? "");
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            var hash = (int)~crc;
            lock (hashNames) hashNames[hash] = name ?? "";
            return hash;
        }

        static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                var c = i;
                for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set
            {
                if (ReferenceEquals(controller, value)) return;
                controller = value;
                ResetState();
            }
        }

        public float speed
        {
            get { return speedValue; }
            set { speedValue = value; }
        }

        public bool keepAnimatorControllerStateOnDisable
        {
            get { return keepStateOnDisable; }
            set { keepStateOnDisable = value; }
        }

        public AnimatorUpdateMode updateMode
        {
            get { return updateModeValue; }
            set { updateModeValue = value; }
        }

        public AnimatorCullingMode cullingMode
        {
            get { return cullingModeValue; }
            set { cullingModeValue = value; }
        }

        public bool applyRootMotion
        {
            get { return applyRootMotionValue; }
            // cullingMode and applyRootMotion are only stored in this stub: with no curves, no
            // transform is moved or culled, unlike Unity.
            set { applyRootMotionValue = value; }
        }

        public bool isInitialized
        {
            get { return go != null && go.activeInHierarchy; }
        }

        public int layerCount
        {
            // The count comes from the layers touched so far (for example, the highest layer index
            // queried plus one), not from the controller's layers as in Unity.
            get { return layers.Count == 0 ? 1 : Math.Max(1, layers.Keys.Max() + 1); }
        }

        static string LayerName(int layer)
        {
            // These names are made up from the index; Unity returns the name each layer has in the
            // controller.
            return layer == 0 ? "Base Layer" : "Layer " + layer;
        }

        public string GetLayerName(int layerIndex)
        {
            return LayerName(layerIndex);
        }

        public float GetLayerWeight(int layerIndex)
        {
            return layerWeights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            layerWeights[layerIndex] = weight;
        }

        bool Blank
        {
            get { return controller == null || controller.IsBlank; }
        }

        // Finds the state a hash names: a clip of the controller (by short name or layer path), or any state of a blank controller.
        bool Resolve(int layer, int hash, out string stateName, out AnimationClip clip)
        {
            clip = null;
            stateName = null;
            if (!Blank)
            {
                foreach (var c in controller.clips)
                {
                    if (StringToHash(c.name) == hash || StringToHash(LayerName(layer) + "." + c.name) == hash)
                    {
                        clip = c;
                        stateName = c.name;
                        return true;
                    }
                }
                return false;
            }
            // With a blank controller, every hash resolves to a state. Unity warns and plays
            // nothing for a state its controller lacks.
            string known;
            lock (hashNames)
            {
                if (!hashNames.TryGetValue(hash, out known)) known = "";
            }
            var prefix = LayerName(layer) + ".";
            stateName = known.StartsWith(prefix) ? known.Substring(prefix.Length) : known;
            return true;
        }

        LayerState Layer(int layer)
        {
            if (layers.TryGetValue(layer, out var state)) return state;
            state = new LayerState();
            // The default state: the controller's first clip, or a blank state.
            if (layer == 0 && !Blank) Enter(state, layer, controller.clips[0].name, controller.clips[0], 0);
            else Enter(state, layer, "", null, 0);
            layers[layer] = state;
            return state;
        }

        // Enters a state; a state whose name is unknown keeps the hash it was played by.
        static void Enter(LayerState state, int layer, string stateName, AnimationClip clip, int hash)
        {
            state.stateName = stateName;
            state.shortHash = stateName.Length == 0 ? hash : StringToHash(stateName);
            state.fullHash = stateName.Length == 0 ? hash : StringToHash(LayerName(layer) + "." + stateName);
            state.clip = clip;
            state.length = clip != null && clip.length > 0f ? clip.length : DefaultStateLength;
            state.loop = clip != null && clip.isLooping;
            state.time = 0f;
            state.fresh = true;
            state.version++;
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return Resolve(layerIndex, stateID, out _, out _);
        }

        public void Play(string stateName)
        {
            Play(StringToHash(stateName), -1, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer)
        {
            Play(StringToHash(stateName), layer, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash)
        {
            Play(stateNameHash, -1, float.NegativeInfinity);
        }

        public void Play(int stateNameHash, int layer)
        {
            Play(stateNameHash, layer, float.NegativeInfinity);
        }

        // normalizedTime -infinity: keep the state's time if it is already playing, else start it from the beginning.
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            if (!Resolve(layer, stateNameHash, out var stateName, out var clip))
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            var state = Layer(layer);
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (state.stateName == stateName && (stateName.Length > 0 || state.shortHash == stateNameHash)) return;
                Enter(state, layer, stateName, clip, stateNameHash);
                return;
            }
            Enter(state, layer, stateName, clip, stateNameHash);
            state.time = normalizedTime * state.length;
        }

        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            PlayInFixedTime(StringToHash(stateName), layer, fixedTime);
        }

        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            Play(stateNameHash, layer, float.NegativeInfinity);
            if (!float.IsNegativeInfinity(fixedTime)) Layer(layer < 0 ? 0 : layer).time = fixedTime;
        }

        // Transitions are not blended: a cross-fade goes to the state at once.
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTimeOffset);
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Play(stateHashName, layer, normalizedTimeOffset);
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            PlayInFixedTime(StringToHash(stateName), layer, fixedTimeOffset);
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            PlayInFixedTime(stateHashName, layer, fixedTimeOffset);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var state = Layer(layerIndex);
            return new AnimatorStateInfo
            {
                m_FullPath = state.fullHash,
                m_Name = state.shortHash,
                m_NormalizedTime = state.length > 0f ? state.time / state.length : 0f,
                m_Length = state.length,
                m_Speed = 1f,
                m_Loop = state.loop
            };
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            // With no transitions, this always gives an empty state here, and IsInTransition is
            // always false. In Unity, both describe a running transition.
            return default(AnimatorStateInfo);
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var state = Layer(layerIndex);
            return state.clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { m_Clip = state.clip, m_Weight = 1f } };
        }

        public int GetCurrentAnimatorClipInfoCount(int layerIndex)
        {
            return Layer(layerIndex).clip == null ? 0 : 1;
        }

        // Evaluates the animator now, advancing its states by deltaTime * speed.
        public void Update(float deltaTime)
        {
            Advance(deltaTime * speedValue);
        }

        public void Rebind()
        {
            ResetState();
        }

        /// <summary>
        /// StartPlayback and StopPlayback do nothing in this stub; Unity switches the animator into
        /// and out of playing back recorded frames.
        /// </summary>
        public void StartPlayback()
        {
        }

        public void StopPlayback()
        {
        }

        void Advance(float dt)
        {
            if (layers.Count == 0) Layer(0);
            foreach (var pair in layers.ToArray())
            {
                var state = pair.Value;
                var from = state.time;
                var fresh = state.fresh;
                state.time = Math.Max(0f, state.time + dt);
                state.fresh = false;
                if (dt >= 0f) FireEvents(pair.Key, state, from, state.time, fresh);
            }
        }

        // Sends the events of the state's clip whose time lies in (from, to] ([from, to] when the state has just started).
        void FireEvents(int layer, LayerState state, float from, float to, bool inclusive)
        {
            var clip = state.clip;
            if (clip == null || clip.SortedEvents.Length == 0 || go == null) return;
            var length = clip.length > 0f ? clip.length : state.length;
            var version = state.version;
            var firstCycle = state.loop ? (int)Math.Floor(from / length) : 0;
            var lastCycle = state.loop ? (int)Math.Floor(to / length) : 0;
            if (lastCycle - firstCycle > 1000) firstCycle = lastCycle - 1000;
            for (var cycle = firstCycle; cycle <= lastCycle; cycle++)
            {
                foreach (var e in clip.SortedEvents)
                {
                    var at = cycle * length + e.time;
                    if (at > to || at < from || (at == from && !inclusive)) continue;
                    if (!state.loop && e.time > length) continue;
                    Send(e, clip, layer);
                    if (state.version != version || !isActiveAndEnabled) return;
                }
            }
        }

        // Calls the event's function on every script of the GameObject, with the parameter its signature asks for.
        void Send(AnimationEvent e, AnimationClip clip, int layer)
        {
            var fired = e.Copy();
            fired.animatorStateInfo = GetCurrentAnimatorStateInfo(layer);
            fired.animatorClipInfo = new AnimatorClipInfo { m_Clip = clip, m_Weight = 1f };
            fired.isFiredByAnimator = true;
            var received = false;
            foreach (var c in go.GetComponents<MonoBehaviour>())
            {
                var m = Messages.Find(c.GetType(), e.functionName);
                if (m == null) continue;
                var parameters = m.GetParameters();
                object arg = null;
                if (parameters.Length == 1)
                {
                    var type = parameters[0].ParameterType;
                    if (type == typeof(float)) arg = e.floatParameter;
                    else if (type == typeof(int)) arg = e.intParameter;
                    else if (type == typeof(string)) arg = e.stringParameter;
                    else if (type == typeof(AnimationEvent)) arg = fired;
                    else if (typeof(Object).IsAssignableFrom(type)) arg = e.objectReferenceParameter;
                }
                received |= Messages.Send(c, e.functionName, arg);
            }
            if (!received && e.messageOptions == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("AnimationEvent '" + e.functionName + "' on animation '" + clip.name + "' has no receiver! Are you missing a component?");
            }
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        public void SetTrigger(int id)
        {
            // No transition consumes a trigger here, so it stays set until ResetTrigger or a state
            // reset, unlike Unity, where a transition that uses it clears it.
            triggers.Add(id);
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            triggers.Remove(id);
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            // Any id is stored here, even one the controller has no parameter for; Unity logs a
            // warning for a parameter that does not exist and ignores the call.
            bools[id] = value;
        }

        public bool GetBool(string name)
        {
            return GetBool(StringToHash(name));
        }

        public bool GetBool(int id)
        {
            return bools.TryGetValue(id, out var v) ? v : triggers.Contains(id);
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(StringToHash(name), value);
        }

        public void SetFloat(int id, float value)
        {
            floats[id] = value;
        }

        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            return floats.TryGetValue(id, out var v) ? v : 0f;
        }

        public void SetInteger(string name, int value)
        {
            SetInteger(StringToHash(name), value);
        }

        public void SetInteger(int id, int value)
        {
            ints[id] = value;
        }

        public int GetInteger(string name)
        {
            return GetInteger(StringToHash(name));
        }

        public int GetInteger(int id)
        {
            return ints.TryGetValue(id, out var v) ? v : 0;
        }
    }
}
