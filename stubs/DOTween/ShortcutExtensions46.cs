// Stand-in for DG.Tweening.ShortcutExtensions46 (DOTween's UI shortcuts): tweens on CanvasGroup, Graphic and RectTransform.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return ShortcutExtensions.Targeted(new ValueTweener<float>(() => target.alpha,
                a => target.alpha = a, endValue, duration, Lerps.Float), target);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.Targeted(new ValueTweener<float>(() => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, Lerps.Float), target);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return ShortcutExtensions.Targeted(new ValueTweener<Color>(() => target.color,
                c => target.color = c, endValue, duration, Lerps.Color), target);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Targeted(new ValueTweener<Vector2>(() => target.anchoredPosition, v =>
                target.anchoredPosition = snapping ? new Vector2(Lerps.Snap(v.x, true), Lerps.Snap(v.y, true)) : v,
                endValue, duration, Lerps.Vector2), target);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.AxisMove(target, false, () => target.anchoredPosition, p => target.anchoredPosition = p,
                endValue, duration, snapping);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.AxisMove(target, true, () => target.anchoredPosition, p => target.anchoredPosition = p,
                endValue, duration, snapping);
        }
    }
}
