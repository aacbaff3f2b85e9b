// Stand-in for Unity's coroutines: Coroutine, the yield instructions (WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, CustomYieldInstruction,
// AsyncOperation) and the scheduler EngineLoop.Frame runs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal Component owner;
        internal IEnumerator routine;
        internal bool done;
        internal bool nested;                 // started for a yielded IEnumerator: stops with its parent
        internal Coroutine child;             // the nested coroutine this one waits on
        internal List<Coroutine> waiters;     // coroutines waiting for this one to finish
        internal WaitKind kind;
        internal int frame;                   // frameCount (or end-of-frame pass) when the wait began
        internal double until;                // WaitForSeconds: game time to resume at
        internal object waitOn;

        internal Coroutine() { }
    }

    internal enum WaitKind { None, NextFrame, Seconds, EndOfFrame, Coroutine, Custom, Async }

    /// <summary>Resumes after this many seconds of scaled game time (Time.time).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A yield value that keeps the coroutine waiting while keepWaiting is true (checked each frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>Resumes after this many seconds of unscaled loop time (ignores Time.timeScale).</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_WaitUntil = -1;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0) m_WaitUntil = Time.s_realtime + waitTime;
                if (Time.s_realtime + 1e-9 < m_WaitUntil) return true;
                Reset();
                return false;
            }
        }

        public override void Reset() => m_WaitUntil = -1;
    }

    /// <summary>An operation a coroutine can wait on until isDone. Subclasses (UnityWebRequest's)
    /// override isDone or set it; InvokeCompleted fires the completed event.</summary>
    public class AsyncOperation : YieldInstruction
    {
        event Action<AsyncOperation> m_Completed;
        bool m_CompletedFired;

        public virtual bool isDone { get; protected set; }

        /// <summary>Raised once when done; a handler added after that runs at once.</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_CompletedFired || isDone) value?.Invoke(this);
                else m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        /// <summary>Stand-in helper: marks the operation done and raises completed.</summary>
        protected internal void SetDone()
        {
            isDone = true;
            InvokeCompleted();
        }

        protected internal void InvokeCompleted()
        {
            if (m_CompletedFired) return;
            m_CompletedFired = true;
            var h = m_Completed;
            m_Completed = null;
            h?.Invoke(this);
        }
    }

    /// <summary>Runs every coroutine; driven by EngineLoop.Frame.</summary>
    internal static class CoroutineScheduler
    {
        static readonly List<Coroutine> s_all = new List<Coroutine>();
        static int s_endOfFramePass;

        internal static void Clear()
        {
            foreach (var co in s_all) co.done = true;
            s_all.Clear();
        }

        internal static Coroutine Start(Component owner, IEnumerator routine, bool nested)
        {
            var co = new Coroutine { owner = owner, routine = routine, nested = nested };
            s_all.Add(co);
            Step(co);
            return co;
        }

        /// <summary>Moves the routine on until it waits for something or ends.</summary>
        static void Step(Coroutine co)
        {
            int immediate = 0;
            while (!co.done)
            {
                if (co.owner != null && co.owner._destroyed) { Kill(co); return; }
                bool moved;
                try
                {
                    moved = co.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.owner);
                    Finish(co);
                    return;
                }
                if (co.done) return;                 // stopped from inside its own body
                if (!moved) { Finish(co); return; }
                if (BeginWait(co, co.routine.Current)) return;
                if (++immediate >= 100000)
                {
                    co.kind = WaitKind.NextFrame;    // a loop of already-finished waits: go on next frame
                    return;
                }
            }
        }

        /// <summary>Records what the coroutine waits for; false = go on at once.</summary>
        static bool BeginWait(Coroutine co, object y)
        {
            co.frame = Time.frameCount;
            co.waitOn = null;
            switch (y)
            {
                case null:
                    co.kind = WaitKind.NextFrame;
                    return true;
                case WaitForSeconds w:
                    co.kind = WaitKind.Seconds;
                    co.until = Time.s_time + w.m_Seconds;
                    return true;
                case WaitForEndOfFrame _:
                    co.kind = WaitKind.EndOfFrame;
                    co.frame = s_endOfFramePass;
                    return true;
                case Coroutine other:
                    if (other.done) return false;
                    WaitFor(co, other);
                    return true;
                case CustomYieldInstruction custom:
                    if (!KeepWaiting(co, custom)) return false;
                    co.kind = WaitKind.Custom;
                    co.waitOn = custom;
                    return true;
                case AsyncOperation op:
                    if (op.isDone) return false;
                    co.kind = WaitKind.Async;
                    co.waitOn = op;
                    return true;
                case IEnumerator inner:
                    var child = Start(co.owner, inner, true);
                    if (child.done) return false;
                    co.child = child;
                    WaitFor(co, child);
                    return true;
                default:
                    co.kind = WaitKind.NextFrame;   // any other value: one frame
                    return true;
            }
        }

        static void WaitFor(Coroutine co, Coroutine other)
        {
            co.kind = WaitKind.Coroutine;
            co.waitOn = other;
            (other.waiters ??= new List<Coroutine>()).Add(co);
        }

        static bool KeepWaiting(Coroutine co, CustomYieldInstruction custom)
        {
            try { return custom.keepWaiting; }
            catch (Exception e) { Debug.LogException(e, co.owner); return false; }
        }

        static void Resume(Coroutine co)
        {
            co.kind = WaitKind.None;
            co.waitOn = null;
            co.child = null;
            Step(co);
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            if (co.waiters == null) return;
            var waiters = co.waiters.ToArray();
            co.waiters = null;
            foreach (var w in waiters)
                if (!w.done && w.kind == WaitKind.Coroutine && w.waitOn == co) Resume(w);
        }

        /// <summary>Stops without resuming waiters (as in Unity); nested children stop too.</summary>
        static void Kill(Coroutine co)
        {
            co.done = true;
            if (co.child != null && co.child.nested && !co.child.done) Kill(co.child);
        }

        internal static void StopAll(Component owner)
        {
            foreach (var co in s_all)
                if (co.owner == (object)owner) co.done = true;
        }

        /// <summary>The coroutine stage after Update: null, WaitForSeconds, custom and async waits.</summary>
        internal static void RunFrame()
        {
            int frame = Time.frameCount;
            foreach (var co in s_all.ToArray())
            {
                if (co.done) continue;
                if (co.owner != null && co.owner._destroyed) { Kill(co); continue; }
                bool ready;
                switch (co.kind)
                {
                    case WaitKind.NextFrame: ready = co.frame < frame; break;
                    case WaitKind.Seconds: ready = co.frame < frame && Time.s_time + 1e-9 >= co.until; break;
                    case WaitKind.Custom: ready = !KeepWaiting(co, (CustomYieldInstruction)co.waitOn); break;
                    case WaitKind.Async: ready = ((AsyncOperation)co.waitOn).isDone; break;
                    default: ready = false; break;
                }
                if (ready) Resume(co);
            }
            s_all.RemoveAll(c => c.done);
        }

        /// <summary>After LateUpdate: resumes what waited for WaitForEndOfFrame before this pass began.</summary>
        internal static void RunEndOfFrame()
        {
            int pass = s_endOfFramePass++;
            foreach (var co in s_all.ToArray())
                if (!co.done && co.kind == WaitKind.EndOfFrame && co.frame <= pass) Resume(co);
            s_all.RemoveAll(c => c.done);
        }
    }
}
