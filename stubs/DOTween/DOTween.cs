// Stand-in for DG.Tweening.DOTween (DOTween): the static entry point that creates tweens and sequences.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal const Ease DefaultEase = Ease.OutQuad;

        // Recycling and pool capacity are memory matters of the real library; safe mode is always on here.
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (logBehaviour.HasValue) TweenManager.logBehaviour = logBehaviour.Value;
            TweenManager.EnsureComponent();
        }

        /// <summary>
        /// Does nothing in this stub; DOTween sizes its tween pools here.
        /// </summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTweener<float>(getter, setter, endValue, duration, Lerps.Float);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new ValueTweener<int>(getter, setter, endValue, duration, Lerps.Int);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(getter, setter, endValue, duration, Lerps.Vector3);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new ValueTweener<Color>(getter, setter, endValue, duration, Lerps.Color);
        }

        // Tweens only the alpha of a color; the other channels stay what the getter says.
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return new ValueTweener<float>(() => getter().a, a =>
            {
                Color c = getter();
                c.a = a;
                setter(c);
            }, endValue, duration, Lerps.Float);
        }

        public static Tweener Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength,
            int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return new ShakeTweener(getter, setter, duration, strength, vibrato, randomness, fadeOut);
        }

        // Kills the tweens that work on the target (DOKill, SetTarget), completing them first if asked.
        public static int Kill(object targetOrId, bool complete = false)
        {
            return TweenManager.KillByTarget(targetOrId, complete);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }
    }
}
