// Stand-in for DOTween's shake tweens (DOTween.Shake): random offsets around the start value, back to it at the end.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    internal sealed class ShakeTweener : Tweener
    {
        private readonly DOGetter<Vector3> getter;
        private readonly DOSetter<Vector3> setter;
        private readonly Vector3 strength;
        private readonly int vibrato;
        private readonly float randomness;
        private readonly bool fadeOut;
        private Vector3 startValue;
        private bool startValueGiven;
        private Vector3[] points;       // offsets to pass through, evenly spaced in time; the last is zero

        internal ShakeTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength,
            int vibrato, float randomness, bool fadeOut)
            : base(duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.strength = strength;
            this.vibrato = vibrato;
            this.randomness = randomness;
            this.fadeOut = fadeOut;
            ease = Ease.Linear;
        }

        internal override void Startup()
        {
            if (!startValueGiven)
            {
                try
                {
                    startValue = getter();
                }
                catch (Exception e)
                {
                    TweenManager.ReportTargetError(e);
                    Root.KillInternal();
                    return;
                }
            }
            int count = (int)(vibrato * duration);
            if (count < 2) count = 2;
            points = new Vector3[count];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < count - 1; i++)
            {
                float fade = fadeOut ? 1f - (float)i / count : 1f;
                double rad = angle * Math.PI / 180.0;
                points[i] = new Vector3(
                    (float)Math.Cos(rad) * strength.x * fade,
                    (float)Math.Sin(rad) * strength.y * fade,
                    UnityEngine.Random.Range(-1f, 1f) * strength.z * fade);
                // swing to the other side, off by up to 'randomness' degrees
                angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
            }
            points[count - 1] = new Vector3(0f, 0f, 0f);
        }

        internal override void ApplyEased(float eased)
        {
            if (points == null) return;
            float f = eased * points.Length;
            int i = (int)f;
            Vector3 offset;
            if (i >= points.Length) offset = points[points.Length - 1];
            else
            {
                Vector3 from = i == 0 ? new Vector3(0f, 0f, 0f) : points[i - 1];
                offset = Lerps.Vector3(from, points[i], f - i);
            }
            setter(new Vector3(startValue.x + offset.x, startValue.y + offset.y, startValue.z + offset.z));
        }

        internal override bool SetStartValue(object value)
        {
            if (!(value is Vector3)) return false;
            startValue = (Vector3)value;
            startValueGiven = true;
            return true;
        }
    }
}
