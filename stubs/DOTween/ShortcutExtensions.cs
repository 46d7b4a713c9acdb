// Stand-in for DG.Tweening.ShortcutExtensions (DOTween): tween shortcuts on Transform.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Targeted(new ValueTweener<Vector3>(() => target.position,
                v => target.position = Snap(v, snapping), endValue, duration, Lerps.Vector3), target);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(new ValueTweener<float>(() => target.position.x, x =>
            {
                Vector3 p = target.position;
                p.x = Lerps.Snap(x, snapping);
                target.position = p;
            }, endValue, duration, Lerps.Float), target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Targeted(new ValueTweener<Vector3>(() => target.localPosition,
                v => target.localPosition = Snap(v, snapping), endValue, duration, Lerps.Vector3), target);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(new ValueTweener<float>(() => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                p.x = Lerps.Snap(x, snapping);
                target.localPosition = p;
            }, endValue, duration, Lerps.Float), target);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Targeted(new ValueTweener<float>(() => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                p.y = Lerps.Snap(y, snapping);
                target.localPosition = p;
            }, endValue, duration, Lerps.Float), target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Targeted(new ValueTweener<Vector3>(() => target.localScale,
                v => target.localScale = v, endValue, duration, Lerps.Vector3), target);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new RotationTweener(target, false, endValue, duration, mode);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new RotationTweener(target, true, endValue, duration, mode);
        }

        internal static Tweener Targeted(Tweener t, object target)
        {
            t.target = target;
            return t;
        }

        private static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Lerps.Snap(v.x, true), Lerps.Snap(v.y, true), Lerps.Snap(v.z, true)) : v;
        }
    }
}
