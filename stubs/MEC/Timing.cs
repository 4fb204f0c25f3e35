// Stand-in for More Effective Coroutines (Trinary Software, MEC): Timing runs IEnumerator<float> coroutines from a hidden object; a yielded float is the time to resume at.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    public enum Segment
    {
        Invalid = -1,
        Update,
        FixedUpdate,
        LateUpdate,
        SlowUpdate,
        RealtimeUpdate,
        EditorUpdate,
        EditorSlowUpdate,
        EndOfFrame,
        ManualTimeframe
    }

    public struct CoroutineHandle
    {
        internal readonly int id;

        internal CoroutineHandle(int id)
        {
            this.id = id;
        }

        public bool IsRunning
        {
            get { return Timing.IsRunning(id); }
        }
    }

    public class Timing : MonoBehaviour
    {
        // Yielded to resume on the next frame.
        public const float WaitForFrame = float.NegativeInfinity;

        sealed class Routine
        {
            public int id;
            public IEnumerator<float> enumerator;
            public Segment segment;
            public float resumeAt;
            public Func<bool> until;
            public int steppedFrame;
            public bool done;
        }

        static readonly List<Routine> routines = new List<Routine>();
        static Timing instance;
        static int nextId = 1;
        static Segment currentSegment = Segment.Update;
        // What a coroutine that yields float.NaN waits for, set by WaitUntilDone during its step (MEC's ReplacementFunction).
        static Func<bool> replacement;

        // The clock of the running segment: the engine's time, or real time for RealtimeUpdate.
        public static float LocalTime
        {
            get { return Now(currentSegment); }
        }

        static float Now(Segment segment)
        {
            return segment == Segment.RealtimeUpdate ? Time.realtimeSinceStartup : Time.time;
        }

        // Starts a coroutine; its first step runs at once, as in MEC.
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            return RunCoroutine(coroutine, Segment.Update);
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment)
        {
            if (coroutine == null) return new CoroutineHandle(0);
            if (instance == null)
            {
                routines.Clear();
                var go = new GameObject("[MEC Timing]");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                instance = go.AddComponent<Timing>();
            }
            var r = new Routine { id = nextId++, enumerator = coroutine, segment = segment };
            routines.Add(r);
            Step(r);
            return new CoroutineHandle(r.id);
        }

        internal static bool IsRunning(int id)
        {
            return routines.Exists(r => r.id == id && !r.done);
        }

        public static float WaitForSeconds(float waitTime)
        {
            if (float.IsNaN(waitTime)) waitTime = 0f;
            return LocalTime + waitTime;
        }

        // Runs another coroutine and waits until it has finished.
        public static float WaitFor(IEnumerator<float> coroutine)
        {
            var handle = RunCoroutine(coroutine, currentSegment);
            replacement = () => !handle.IsRunning;
            return float.NaN;
        }

        public static float WaitUntilDone(AsyncOperation operation)
        {
            replacement = () => operation == null || operation.isDone;
            return float.NaN;
        }

        static void Step(Routine r)
        {
            var outer = currentSegment;
            currentSegment = r.segment;
            replacement = null;
            r.steppedFrame = Time.frameCount;
            bool moved;
            try
            {
                moved = r.enumerator.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                moved = false;
            }
            finally
            {
                currentSegment = outer;
            }
            if (!moved)
            {
                r.done = true;
            }
            else if (float.IsNaN(r.enumerator.Current))
            {
                r.until = replacement;
                r.resumeAt = float.NegativeInfinity;
            }
            else
            {
                r.until = null;
                r.resumeAt = r.enumerator.Current;
            }
            replacement = null;
        }

        static void Run(bool fixedPhase, bool latePhase)
        {
            foreach (var r in routines.ToArray())
            {
                // Only the FixedUpdate and LateUpdate segments get their own pass; every other
                // segment, SlowUpdate and EndOfFrame included, steps in the Update pass each frame
                // here. In MEC, SlowUpdate runs at a lower rate and EndOfFrame runs after
                // rendering.
                if (r.done || (r.segment == Segment.FixedUpdate) != fixedPhase || (r.segment == Segment.LateUpdate) != latePhase) continue;
                if (!fixedPhase && r.steppedFrame == Time.frameCount) continue;
                if (r.until != null)
                {
                    bool ready;
                    try
                    {
                        ready = r.until();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        r.done = true;
                        continue;
                    }
                    if (!ready) continue;
                    r.until = null;
                }
                else if (Now(r.segment) < r.resumeAt)
                {
                    continue;
                }
                Step(r);
            }
            routines.RemoveAll(r => r.done);
        }

        void Update()
        {
            Run(false, false);
        }

        void FixedUpdate()
        {
            Run(true, false);
        }

        void LateUpdate()
        {
            Run(false, true);
        }

        void OnDestroy()
        {
            if (instance != this) return;
            routines.Clear();
            instance = null;
        }
    }
}

namespace MovementEffects
{
    // MEC's older namespace; src only names it in using directives.
    public static class Timing
    {
    }
}

// MEC's extension methods, outside any namespace as in MEC.
public static class MECExtensionMethods1
{
    // Ends the coroutine once the object is destroyed or inactive.
    public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject)
    {
        while (gameObject != null && gameObject.activeInHierarchy && coroutine.MoveNext())
        {
            yield return coroutine.Current;
        }
    }
}
