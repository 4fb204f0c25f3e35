// Stand-in for UnityEngine.AnimationClip, AnimationEvent and RuntimeAnimatorController (Unity engine): clips are a length,
// a frame rate and their events (no curves); a controller is its list of clips. Art with no data is blank: a blank clip has
// length 0 and no events, a blank controller no clips (its animator then plays any state for a default second).
using System;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public sealed class AnimationEvent
    {
        public string functionName = "";
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
        public float time;
        public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;

        public AnimatorStateInfo animatorStateInfo { get; internal set; }
        public AnimatorClipInfo animatorClipInfo { get; internal set; }
        public bool isFiredByAnimator { get; internal set; }

        internal AnimationEvent Copy()
        {
            return (AnimationEvent)MemberwiseClone();
        }
    }

    public sealed class AnimationClip : Object
    {
        internal float clipLength;
        AnimationEvent[] clipEvents = new AnimationEvent[0];

        public AnimationClip()
        {
        }

        // Computed from the curves in Unity; here it is given by the host (Headless.Art) and is 0 for a blank clip.
        public float length
        {
            get { return clipLength; }
        }

        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }

        public bool isLooping
        {
            get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; }
        }

        public bool empty
        {
            get { return clipLength <= 0f; }
        }

        public AnimationEvent[] events
        {
            get { return clipEvents.Select(e => e.Copy()).ToArray(); }
            set { clipEvents = (value ?? new AnimationEvent[0]).Select(e => e.Copy()).OrderBy(e => e.time).ToArray(); }
        }

        // The events in time order, as the animator fires them.
        internal AnimationEvent[] SortedEvents
        {
            get { return clipEvents; }
        }

        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null) throw new ArgumentNullException(nameof(evt));
            clipEvents = clipEvents.Concat(new[] { evt.Copy() }).OrderBy(e => e.time).ToArray();
        }

        internal override Object CloneAsset()
        {
            var copy = (AnimationClip)base.CloneAsset();
            copy.clipEvents = clipEvents.Select(e => e.Copy()).ToArray();
            return copy;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        internal AnimationClip[] clips = new AnimationClip[0];

        // A blank controller (the engine's placeholder for art with no data).
        protected RuntimeAnimatorController()
        {
        }

        internal static RuntimeAnimatorController Make(string name, AnimationClip[] clips)
        {
            var controller = new RuntimeAnimatorController();
            controller.name = name;
            controller.clips = (clips ?? new AnimationClip[0]).Where(c => c != null).ToArray();
            return controller;
        }

        public AnimationClip[] animationClips
        {
            get { return (AnimationClip[])clips.Clone(); }
        }

        internal bool IsBlank
        {
            get { return clips.Length == 0; }
        }
    }
}
