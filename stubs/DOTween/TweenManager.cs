// Stand-in for DOTween's tween manager and its hidden update component (DOTween): advances the live tweens every frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        private static readonly List<Tween> live = new List<Tween>();
        private static DOTweenComponent component;

        internal static LogBehaviour logBehaviour = LogBehaviour.Default;

        internal static void Add(Tween t)
        {
            EnsureComponent();
            live.Add(t);
        }

        internal static void Remove(Tween t)
        {
            live.Remove(t);
        }

        internal static DOTweenComponent EnsureComponent()
        {
            if (component == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                component = go.AddComponent<DOTweenComponent>();
            }
            return component;
        }

        internal static void Update(UpdateType type, float dt, float unscaledDt)
        {
            if (live.Count == 0) return;
            Tween[] now = live.ToArray();
            foreach (Tween t in now)
            {
                if (t.killed || t.parent != null || t.updateType != type) continue;
                if (t.HasDestroyedTarget())
                {
                    t.KillInternal();
                    continue;
                }
                if (!t.isPlaying) continue;
                t.Advance(t.isIndependentUpdate ? unscaledDt : dt);
            }
        }

        // Kills (completing first, if asked) the live top-level tweens that work on the target; returns how many.
        internal static int KillByTarget(object target, bool complete)
        {
            int count = 0;
            foreach (Tween t in live.ToArray())
            {
                Tweener tweener = t as Tweener;
                if (tweener == null || tweener.killed || tweener.parent != null || !Equals(tweener.target, target)) continue;
                tweener.Kill(complete);
                count++;
            }
            return count;
        }

        internal static void ReportCallbackError(Exception e)
        {
            Debug.LogWarning("DOTween: an error inside a tween callback was caught: " + e);
        }

        internal static void ReportTargetError(Exception e)
        {
            if (logBehaviour != LogBehaviour.ErrorsOnly) Debug.LogWarning("DOTween: a tween's target or value failed, the tween is killed: " + e);
        }
    }

    // The hidden object DOTween keeps in the scene: its Update moves the tweens on.
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            // Unlike DOTween, whose component also has a LateUpdate for Late tweens and multiplies
            // both deltas by DOTween.timeScale, this stub has only Update and FixedUpdate and
            // passes Unity's deltas on unchanged.
            TweenManager.Update(UpdateType.Normal, Time.deltaTime, Time.unscaledDeltaTime);
        }

        private void FixedUpdate()
        {
            TweenManager.Update(UpdateType.Fixed, Time.fixedDeltaTime, Time.fixedDeltaTime);
        }
    }
}
