// Stand-in for Unity's coroutines (Unity engine): Coroutine, YieldInstruction, WaitForSeconds, WaitForSecondsRealtime,
// WaitForFixedUpdate, CustomYieldInstruction, AsyncOperation, and the scheduler that resumes them on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Coroutines.Wait wait;
        internal int frame;
        internal double until;
        internal AsyncOperation operation;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float seconds;
        private double until = -1;

        public WaitForSecondsRealtime(float time) { seconds = time; }

        public override bool keepWaiting
        {
            get
            {
                // The deadline is set on the first check against Time.realtime, which the frame
                // loop here advances by a fixed 1/60 s per simulated frame rather than by the wall
                // clock that Unity's WaitForSecondsRealtime counts.
                if (until < 0) until = Time.realtime + seconds;
                if (Time.realtime < until) return true;
                until = -1;
                return false;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// In this stub isDone is true unless a subclass overrides it, so progress is only ever 0
        /// or 1, and a yielded operation resumes at the next Update pass; Unity's AsyncOperation
        /// reports the real operation's state and its progress as it advances.
        /// </summary>
        public virtual bool isDone { get { return true; } }

        public virtual float progress { get { return isDone ? 1f : 0f; } }
    }

    internal static class Coroutines
    {
        internal enum Wait { None, Frame, Seconds, Fixed, EndOfFrame, Coroutine, Operation }

        internal enum Phase { Fixed, Update, EndOfFrame }

        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.isDestroyed || owner.owner == null || !owner.owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine co)
        {
            if (co == null || co.owner != owner) return;
            Finish(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.ToArray())
                if (!co.done && co.owner == owner) Finish(co);
        }

        private static void Finish(Coroutine co)
        {
            if (co.done) return;
            co.done = true;
            co.stack.Clear();
            foreach (Coroutine w in co.waiters.ToArray())
                if (!w.done && w.wait == Wait.Coroutine) { w.wait = Wait.None; Step(w); }
            co.waiters.Clear();
        }

        // Runs the coroutine up to its next yield and records what it waits for.
        private static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                co.frame = Time.frame;
                if (y is WaitForSeconds)
                {
                    co.wait = Wait.Seconds;
                    co.until = (Time.inFixedStep ? Time.fixedTimeExact : Time.timeExact) + ((WaitForSeconds)y).seconds;
                    return;
                }
                if (y is WaitForFixedUpdate) { co.wait = Wait.Fixed; return; }
                if (y is WaitForEndOfFrame) { co.wait = Wait.EndOfFrame; return; }
                Coroutine other = y as Coroutine;
                if (other != null)
                {
                    if (other.done) continue;
                    co.wait = Wait.Coroutine;
                    other.waiters.Add(co);
                    return;
                }
                AsyncOperation op = y as AsyncOperation;
                if (op != null) { co.wait = Wait.Operation; co.operation = op; return; }
                IEnumerator nested = y as IEnumerator;
                if (nested != null) { co.stack.Push(nested); continue; }
                co.wait = Wait.Frame;
                return;
            }
        }

        internal static void Resume(Phase phase)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done) continue;
                if (co.owner.isDestroyed || !co.owner.owner.activeInHierarchy) { Finish(co); continue; }
                bool ready;
                switch (co.wait)
                {
                    case Wait.Frame: ready = phase == Phase.Update && Time.frame > co.frame; break;
                    case Wait.Seconds: ready = phase == Phase.Update && Time.frame > co.frame && Time.timeExact >= co.until - 1e-6; break;
                    case Wait.Fixed: ready = phase == Phase.Fixed; break;
                    case Wait.EndOfFrame: ready = phase == Phase.EndOfFrame; break;
                    case Wait.Operation: ready = phase == Phase.Update && co.operation.isDone; break;
                    default: ready = false; break;
                }
                if (!ready) continue;
                co.wait = Wait.None;
                co.operation = null;
                Step(co);
            }
        }

        internal static void Compact() { running.RemoveAll(co => co.done); }
    }
}
