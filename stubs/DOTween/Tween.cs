// Stand-in for DOTween's tweens (Demigiant DOTween): Tween, Tweener, TweenerCore and Sequence, with DOTween's timing, loops and callback order.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public float timeScale = 1f;
        internal object target;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool isIndependentUpdate;
        internal float delay;
        internal float elapsedDelay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease;
        internal bool autoKill = true;
        internal bool isPlaying = true;
        internal bool active = true;
        internal bool startupDone;
        internal bool playedOnce;
        internal bool isComplete;
        // Time played since the delay, loops included; position is the time within the current loop.
        internal float elapsed;
        internal float position;
        internal int completedLoops;
        internal Sequence parent;
        internal TweenCallback onStart;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;

        internal Tween(Ease ease)
        {
            this.ease = ease;
            DOTween.Register(this);
        }

        // Reads start values and the like; false when the target is gone.
        internal abstract bool Startup();

        // Applies the current position; true when the tween failed (its target is gone) and must be killed.
        internal abstract bool Apply(float prevPosition, int prevLoops, bool inverse, bool isUpdate);

        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
        }

        internal bool GotoFull(float full, bool isUpdate)
        {
            int toLoops;
            float toPosition;
            if (duration <= 0f)
            {
                toLoops = loops < 0 ? 1 : loops;
                toPosition = 0f;
            }
            else if (loops >= 0 && full >= duration * loops)
            {
                toLoops = loops;
                toPosition = duration;
            }
            else
            {
                toLoops = (int)(full / duration);
                toPosition = full - toLoops * duration;
            }
            return Goto(toPosition, toLoops, isUpdate);
        }

        // DOTween's DoGoto: moves to a loop and position and applies it, calling OnStart (on updates) and OnComplete.
        // Returns whether the tween must be killed now.
        internal bool Goto(float toPosition, int toLoops, bool isUpdate)
        {
            elapsed = Math.Min(toLoops * duration + toPosition, FullDuration);
            if (!startupDone)
            {
                if (!Startup()) return true;
                startupDone = true;
            }
            if (!playedOnce && isUpdate)
            {
                playedOnce = true;
                if (!Call(onStart)) return false;
            }
            var prevPosition = position;
            var prevLoops = completedLoops;
            var wasComplete = isComplete;
            completedLoops = toLoops;
            isComplete = loops >= 0 && completedLoops >= loops;
            position = toPosition > duration ? duration : toPosition;
            if (position <= 0f) position = completedLoops > 0 || isComplete ? duration : 0f;
            if (isComplete) isPlaying = false;
            var inverse = loopType == LoopType.Yoyo && (position < duration ? completedLoops % 2 != 0 : completedLoops % 2 == 0);
            if (Apply(prevPosition, prevLoops, inverse, isUpdate)) return true;
            if (!active) return false;
            if (isComplete && !wasComplete && !Call(onComplete)) return false;
            return autoKill && isComplete;
        }

        // Calls a callback as DOTween's safe mode does (errors are logged, not thrown); returns whether the tween is still alive.
        internal bool Call(TweenCallback callback)
        {
            if (callback == null) return active;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: an error inside a tween callback was taken care of > " + e);
            }
            return active;
        }

        // Kills the tween without completing it: OnKill, then its nested tweens.
        internal virtual void Despawn()
        {
            if (!active) return;
            active = false;
            isPlaying = false;
            Call(onKill);
        }

        internal void DoComplete()
        {
            if (!active || parent != null || loops < 0) return;
            elapsedDelay = delay;
            if (!isComplete && Goto(duration, loops, false)) Despawn();
        }

        internal void Rewind(bool includeDelay)
        {
            isPlaying = false;
            elapsedDelay = includeDelay ? 0f : delay;
            if ((position > 0f || completedLoops > 0 || !startupDone) && Goto(0f, 0, false)) Despawn();
        }

        // Settings that shape the timeline can't change once the tween has started or is nested, as in DOTween.
        internal bool Locked
        {
            get { return !active || startupDone || parent != null; }
        }

        internal bool TargetGone()
        {
            return target is UnityEngine.Object o && o == null;
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() : base(DOTween.DefaultEase)
        {
        }

        // Sets the start value (read from the target otherwise) and rewinds the tween to it.
        public abstract Tweener ChangeStartValue(object newStartValue, float newDuration = -1);
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;

            public float End
            {
                get { return tween == null ? start : start + tween.FullDuration; }
            }
        }

        readonly List<Item> items = new List<Item>();
        internal float lastInsertTime;
        // Where the nested tweens were last brought to, on the sequence's own timeline.
        float timeline;

        internal Sequence() : base(Ease.Linear)
        {
        }

        // DOTween's DoInsert: a nested tween loses its delay (added to its place), autokill and infinite loops.
        internal void DoInsert(float at, Tween t)
        {
            if (t == null || !t.active || t.parent != null || t == this) return;
            at += t.delay;
            t.delay = t.elapsedDelay = 0f;
            t.parent = this;
            t.autoKill = false;
            t.isPlaying = false;
            // Infinite loops are silently changed to 1 here. DOTween also logs a warning when it
            // makes this change.
            if (t.loops < 0) t.loops = 1;
            Add(new Item { start = at, tween = t });
            lastInsertTime = at;
            duration = Math.Max(duration, at + t.FullDuration);
        }

        internal void DoInsertCallback(float at, TweenCallback callback)
        {
            Add(new Item { start = at, callback = callback });
            lastInsertTime = at;
            duration = Math.Max(duration, at);
        }

        void Add(Item item)
        {
            var i = items.Count;
            while (i > 0 && items[i - 1].start > item.start) i--;
            items.Insert(i, item);
        }

        internal override bool Startup()
        {
            return true;
        }

        internal override void Despawn()
        {
            if (!active) return;
            base.Despawn();
            foreach (var item in items.ToArray())
            {
                if (item.tween != null) item.tween.Despawn();
            }
        }

        static int LoopIndex(float pos, int loops, float length)
        {
            return pos >= length && loops > 0 ? loops - 1 : loops;
        }

        internal override bool Apply(float prevPosition, int prevLoops, bool inverse, bool isUpdate)
        {
            var from = LoopIndex(prevPosition, prevLoops, duration);
            var to = LoopIndex(position, completedLoops, duration);
            // Finishes each loop that was passed over, and rewinds the nested tweens for the next one unless it goes back (yoyo).
            for (var i = from; i < to && i < from + 100; i++)
            {
                var yoyoBack = loopType == LoopType.Yoyo && i % 2 != 0;
                if (!Move(yoyoBack ? 0f : duration, isUpdate)) return false;
                if (loopType != LoopType.Yoyo)
                {
                    for (var k = items.Count - 1; k >= 0; k--)
                    {
                        var t = items[k].tween;
                        if (t != null && t.active && t.startupDone && t.Goto(0f, 0, false)) t.Despawn();
                    }
                    if (!active) return false;
                    timeline = 0f;
                }
            }
            var x = duration > 0f ? (inverse ? duration - position : position) / duration : 1f;
            Move(EaseManager.Evaluate(ease, x) * duration, isUpdate);
            return false;
        }

        // Brings the nested tweens to a place on the timeline; callbacks passed over fire on updates. False if the sequence was killed.
        bool Move(float to, bool isUpdate)
        {
            var from = timeline;
            timeline = to;
            var list = items.ToArray();
            if (to >= from)
            {
                foreach (var item in list)
                {
                    if (item.start > to) break;
                    if (item.tween == null)
                    {
                        if (isUpdate && (item.start > from || (item.start <= 0f && from <= 0f)) && !Call(item.callback)) return false;
                        continue;
                    }
                    if (!item.tween.active || item.End < from) continue;
                    if (item.tween.GotoFull(Math.Min(to - item.start, item.tween.FullDuration), isUpdate)) item.tween.Despawn();
                    if (!active) return false;
                }
            }
            else
            {
                for (var i = list.Length - 1; i >= 0; i--)
                {
                    var item = list[i];
                    if (item.start > from || item.End < to) continue;
                    if (item.tween == null)
                    {
                        if (isUpdate && item.start < from && !Call(item.callback)) return false;
                        continue;
                    }
                    if (!item.tween.active) continue;
                    if (item.tween.GotoFull(Math.Max(0f, to - item.start), isUpdate)) item.tween.Despawn();
                    if (!active) return false;
                }
            }
            return true;
        }
    }

    // What WaitForCompletion and WaitForKill return: the engine's coroutines wait on it.
    internal sealed class TweenWait : CustomYieldInstruction
    {
        readonly Tween tween;
        readonly bool untilKilled;

        internal TweenWait(Tween tween, bool untilKilled)
        {
            this.tween = tween;
            this.untilKilled = untilKilled;
        }

        public override bool keepWaiting
        {
            get { return tween.active && (untilKilled || !tween.isComplete); }
        }
    }
}

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal T2 startValue;
        internal T2 endValue;
        internal readonly DOGetter<T1> getter;
        internal readonly DOSetter<T1> setter;
        readonly Func<T1, T2> read;
        readonly Func<T2, T2, float, T1> lerp;
        bool hasManualStart;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2> read, Func<T2, T2, float, T1> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.read = read;
            this.lerp = lerp;
        }

        internal override bool Startup()
        {
            if (TargetGone()) return false;
            if (hasManualStart) return true;
            try
            {
                startValue = read(getter());
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: a tween's getter failed and the tween was killed > " + e);
                return false;
            }
        }

        internal override bool Apply(float prevPosition, int prevLoops, bool inverse, bool isUpdate)
        {
            if (TargetGone()) return true;
            var x = duration > 0f ? position / duration : 1f;
            if (inverse) x = 1f - x;
            try
            {
                setter(lerp(startValue, endValue, EaseManager.Evaluate(ease, x)));
                return false;
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: a tween's setter failed and the tween was killed > " + e);
                return true;
            }
        }

        public override Tweener ChangeStartValue(object newStartValue, float newDuration = -1)
        {
            if (!active || parent != null) return this;
            // A start value of the wrong type throws an InvalidCastException from this cast.
            // DOTween instead logs a warning and returns the tween unchanged.
            startValue = (T2)newStartValue;
            hasManualStart = true;
            if (newDuration > 0f) duration = newDuration;
            if (Goto(0f, 0, false)) Despawn();
            return this;
        }
    }
}
