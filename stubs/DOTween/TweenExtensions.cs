// Stand-in for DG.Tweening.TweenExtensions (DOTween): controlling a tween (play, pause, restart, complete, kill, wait).
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        // Tweens inside a sequence are controlled through the sequence; these calls leave them alone.

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed || t.parent != null) return;
            if (complete) t.CompleteInternal();
            t.KillInternal();
        }

        public static void Complete(this Tween t)
        {
            if (t == null || t.killed || t.parent != null) return;
            t.CompleteInternal();
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && !t.killed && t.parent == null) t.isPlaying = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && !t.killed && t.parent == null && !t.isComplete) t.isPlaying = true;
            return t;
        }

        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t == null || t.killed || t.parent != null) return;
            t.Rewind(includeDelay);
            t.isPlaying = true;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && !t.killed && t.isPlaying;
        }

        // For a coroutine: yields until the tween completes or is killed.
        public static YieldInstruction WaitForCompletion(this Tween t)
        {
            return TweenManager.EnsureComponent().StartCoroutine(WaitUntilDone(t, false));
        }

        // For a coroutine: yields until the tween is killed.
        public static YieldInstruction WaitForKill(this Tween t)
        {
            return TweenManager.EnsureComponent().StartCoroutine(WaitUntilDone(t, true));
        }

        private static IEnumerator WaitUntilDone(Tween t, bool untilKilled)
        {
            while (t != null && !t.killed && (untilKilled || !t.isComplete)) yield return null;
        }
    }
}
