// Stand-in for DOTween's ease evaluation: the standard easing formulas for the eases the game uses.
using System;

namespace DG.Tweening
{
    internal static class EaseCurves
    {
        public const float DefaultOvershoot = 1.70158f;

        // t runs 0..1; the result is 0 at t = 0 and 1 at t = 1 (Back and Elastic leave 0..1 on the way).
        public static float Evaluate(Ease ease, float t, float overshoot)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI * 0.5);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - Pow(-2f * t + 2f, 2) * 0.5f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Pow(1f - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Pow(-2f * t + 2f, 3) * 0.5f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.InOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - Pow(-2f * t + 2f, 4) * 0.5f;
                case Ease.OutQuint: return 1f - Pow(1f - t, 5);
                case Ease.OutExpo: return 1f - (float)Math.Pow(2.0, -10.0 * t);
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1.0 - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1.0 - (t - 1f) * (t - 1f));
                // The overshoot argument is ignored here, so this curve never changes; in DOTween,
                // the amplitude and period given to SetEase shape the elastic eases.
                case Ease.OutElastic:
                {
                    // period 0.3, amplitude 1
                    const double period = 0.3;
                    double s = period / 4.0;
                    return (float)(Math.Pow(2.0, -10.0 * t) * Math.Sin((t - s) * (2.0 * Math.PI) / period) + 1.0);
                }
                case Ease.InBack: return (overshoot + 1f) * t * t * t - overshoot * t * t;
                case Ease.OutBack:
                {
                    float u = t - 1f;
                    return 1f + (overshoot + 1f) * u * u * u + overshoot * u * u;
                }
                // Any other Ease value, such as a number not listed in this stub's Ease, also
                // plays as OutQuad here, whereas DOTween gives each of its eases its own curve.
                default: // Unset: the default ease
                    return Evaluate(DOTween.DefaultEase, t, overshoot);
            }
        }

        private static float Pow(float v, int n)
        {
            float r = 1f;
            for (int i = 0; i < n; i++) r *= v;
            return r;
        }
    }
}
