// Stand-in for DG.Tweening.Tween (DOTween): timing, loops, delay, play state and callbacks shared by tweeners and sequences.
using System;

namespace DG.Tweening
{
    public abstract class Tween
    {
        // settings
        internal float delay;
        internal int loops = 1;                    // -1: infinite
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.Unset;
        internal float overshoot = EaseCurves.DefaultOvershoot;
        internal bool autoKill = true;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool isIndependentUpdate;
        internal TweenCallback onStart, onUpdate, onComplete, onKill;

        // state
        internal Sequence parent;                   // set when nested in a sequence: the sequence drives it
        internal bool isPlaying = true;
        internal bool killed;
        internal bool startedUp;                    // start values taken
        internal bool onStartFired;
        internal bool isComplete;
        internal float elapsedDelay;
        internal double elapsed;                    // time played after the delay, all loops together
        internal int completedLoops;

        internal Tween()
        {
            TweenManager.Add(this);
        }

        internal bool IsActiveTween { get { return !killed; } }

        // One loop's length.
        internal abstract float LoopDuration { get; }

        // Every loop together (a nested tween with endless loops plays one).
        internal float TotalDuration
        {
            get { return LoopDuration * (loops < 0 ? 1 : loops); }
        }

        internal Tween Root
        {
            get
            {
                Tween t = this;
                while (t.parent != null) t = t.parent;
                return t;
            }
        }

        // Takes start values (tweeners) the first time the tween plays.
        internal virtual void Startup() { }

        // Puts the animated values where loop number loopIndex is at position pos (0..LoopDuration).
        internal abstract void ApplyLoop(int loopIndex, float pos);

        // A Unity object the tween works on that has been destroyed.
        internal abstract bool HasDestroyedTarget();

        // One frame of the update loop for a top-level tween.
        internal void Advance(float dt)
        {
            if (killed || !isPlaying) return;
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            GotoElapsed(elapsed + dt);
        }

        // Moves the tween to a time after its delay, firing its callbacks on the way forward.
        internal void GotoElapsed(double target)
        {
            if (killed) return;
            if (!startedUp)
            {
                startedUp = true;
                Startup();
                if (killed) return;
                if (!onStartFired)
                {
                    onStartFired = true;
                    Fire(onStart);
                    if (killed) return;
                }
            }

            float loopDur = LoopDuration;
            bool infinite = loops < 0 && parent == null;
            int loopCount = loops < 0 ? 1 : loops;
            double total = infinite ? double.PositiveInfinity : (double)loopDur * loopCount;
            if (target > total) target = total;
            if (target < 0) target = 0;

            int newLoops;
            float newPos;
            if (!infinite && target >= total)
            {
                newLoops = loopCount;
                newPos = loopDur;
            }
            else if (loopDur <= 0f)
            {
                newLoops = completedLoops;
                newPos = 0f;
            }
            else
            {
                newLoops = (int)Math.Floor(target / loopDur);
                newPos = (float)(target - (double)newLoops * loopDur);
            }

            if (target < elapsed)
            {
                // backwards (rewind): values only, no callbacks
                completedLoops = newLoops;
                elapsed = target;
                if (target < total) isComplete = false;
                if (newLoops < loopCount || infinite) ApplyLoop(newLoops, newPos);
                else ApplyLoop(loopCount - 1, loopDur);
                return;
            }

            int steps = 0;
            int from = completedLoops;
            if (newLoops - from > 2) from = newLoops - 2; // a huge step: only the last loops matter for the values
            for (int l = from; l < newLoops && !killed; l++)
            {
                ApplyLoop(l, loopDur);
                steps++;
                if (!killed && (infinite || l + 1 < loopCount)) ApplyLoop(l + 1, 0f);
            }
            if (killed) return;

            completedLoops = newLoops;
            elapsed = target;
            bool complete = !infinite && newLoops >= loopCount;
            if (!complete) ApplyLoop(newLoops, newPos);
            if (killed) return;

            Fire(onUpdate);
            if (killed) return;
            if (complete && !isComplete)
            {
                isComplete = true;
                if (parent == null) isPlaying = false;
                Fire(onComplete);
                if (!killed && autoKill && parent == null) KillInternal();
            }
        }

        // Back to the start (values at position 0 when the tween has already run).
        internal void Rewind(bool includeDelay)
        {
            if (killed) return;
            if (startedUp) GotoElapsed(0);
            elapsed = 0;
            completedLoops = 0;
            isComplete = false;
            if (includeDelay) elapsedDelay = 0f;
        }

        internal void CompleteInternal()
        {
            if (killed || parent != null || loops < 0) return;
            elapsedDelay = delay;
            GotoElapsed(double.MaxValue);
        }

        internal void KillInternal()
        {
            if (killed) return;
            killed = true;
            isPlaying = false;
            TweenManager.Remove(this);
            Fire(onKill);
            OnKilled();
        }

        internal virtual void OnKilled() { }

        // Safe mode: a callback's exception is reported and the tween goes on.
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                TweenManager.ReportCallbackError(e);
            }
        }
    }
}
