// Stand-in for Unity's coroutines (Unity engine): Coroutine, the yield instructions, AsyncOperation, and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < until; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> doneCheck = () => true;
        public event Action<AsyncOperation> completed;

        public bool isDone
        {
            get { return doneCheck(); }
        }

        public float progress
        {
            // Only 0 or 1 here; Unity also reports the progress in between, and a scene load
            // waiting for allowSceneActivation stops at 0.9.
            get { return isDone ? 1f : 0f; }
        }

        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        internal void RaiseCompleted()
        {
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly IEnumerator root;
        internal readonly MonoBehaviour owner;
        // What the coroutine waits on before its next step: null resumes on the next frame.
        internal object waitingOn;
        internal float resumeTime;
        internal int steppedFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal string MethodName
        {
            get
            {
                // Compiler-generated iterators are named "<Method>d__N".
                var n = root.GetType().Name;
                var end = n.IndexOf('>');
                return n.StartsWith("<") && end > 0 ? n.Substring(1, end - 1) : n;
            }
        }

        internal bool IsDone { get; private set; }

        internal bool Runs(IEnumerator routine)
        {
            return ReferenceEquals(root, routine);
        }

        internal void Stop()
        {
            IsDone = true;
            stack.Clear();
            owner.coroutines.Remove(this);
        }

        // Runs the coroutine up to its next yield.
        internal void Step()
        {
            steppedFrame = Time.frameCount;
            while (!IsDone)
            {
                if (stack.Count == 0)
                {
                    Stop();
                    return;
                }
                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (IsDone) return;
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = current;
                if (current is WaitForSeconds w) resumeTime = Time.time + w.seconds;
                return;
            }
        }
    }

    // Runs the coroutines in the frame's phases as Unity does.
    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Reset()
        {
            running.Clear();
        }

        internal static void Start(Coroutine co)
        {
            co.Step();
            if (!co.IsDone) running.Add(co);
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            var w = co.waitingOn;
            if (phase == Phase.Update && co.steppedFrame == Time.frameCount) return false;
            switch (w)
            {
                case WaitForFixedUpdate _:
                    return phase == Phase.FixedUpdate;
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case WaitForSeconds _:
                    return phase == Phase.Update && Time.time >= co.resumeTime;
                case CustomYieldInstruction c:
                    return phase == Phase.Update && !c.keepWaiting;
                case Coroutine other:
                    return phase == Phase.Update && other.IsDone;
                case AsyncOperation op:
                    return phase == Phase.Update && op.isDone;
                default:
                    return phase == Phase.Update;
            }
        }

        internal enum Phase
        {
            FixedUpdate,
            Update,
            EndOfFrame
        }

        internal static void Run(Phase phase)
        {
            foreach (var co in running.ToArray())
            {
                if (co.IsDone || !Ready(co, phase)) continue;
                if (co.owner == null || !co.owner.go.activeInHierarchy)
                {
                    co.Stop();
                    continue;
                }
                co.Step();
            }
            running.RemoveAll(c => c.IsDone);
        }
    }
}
