// Stand-in for DG.Tweening.Tweener (DOTween): a tween of one value from its start to an end value, eased.
using System;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        internal float duration;
        internal object target;

        internal Tweener(float duration)
        {
            this.duration = duration < 0f ? 0f : duration;
        }

        internal override float LoopDuration { get { return duration; } }

        internal override bool HasDestroyedTarget()
        {
            UnityEngine.Object o = target as UnityEngine.Object;
            return (object)o != null && o == null;
        }

        internal override void ApplyLoop(int loopIndex, float pos)
        {
            float t = duration > 0f ? pos / duration : 1f;
            if (loopType == LoopType.Yoyo && (loopIndex & 1) == 1) t = 1f - t;
            float eased = EaseCurves.Evaluate(ease, t, overshoot);
            try
            {
                ApplyEased(eased);
            }
            catch (Exception e)
            {
                // Safe mode: a tween whose target went missing is killed instead of breaking the loop.
                TweenManager.ReportTargetError(e);
                Root.KillInternal();
            }
        }

        internal abstract void ApplyEased(float eased);

        internal abstract bool SetStartValue(object value);

        // Gives the tween a new start value and rewinds it (its play state stays as it is).
        public Tweener ChangeStartValue(object newStartValue, float newDuration = -1f)
        {
            // A tween nested in a sequence is changed here too; DOTween refuses that with a
            // warning.
            if (killed) return this;
            if (!SetStartValue(newStartValue))
            {
                UnityEngine.Debug.LogWarning("DOTween: ChangeStartValue got a value of the wrong type: " + (newStartValue == null ? "null" : newStartValue.GetType().Name));
                return this;
            }
            if (newDuration > 0f) duration = newDuration;
            bool playing = isPlaying;
            Rewind(false);
            isPlaying = playing;
            return this;
        }
    }

    // A tweener of a value read and written through a getter and a setter.
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly Func<T, T, float, T> lerp;
        private T startValue;
        private readonly T endValue;
        private bool startValueGiven;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
            : base(duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.lerp = lerp;
        }

        internal override void Startup()
        {
            if (startValueGiven) return;
            try
            {
                startValue = getter();
            }
            catch (Exception e)
            {
                TweenManager.ReportTargetError(e);
                Root.KillInternal();
            }
        }

        internal override void ApplyEased(float eased)
        {
            setter(lerp(startValue, endValue, eased));
        }

        internal override bool SetStartValue(object value)
        {
            if (!(value is T)) return false;
            startValue = (T)value;
            startValueGiven = true;
            return true;
        }
    }
}
