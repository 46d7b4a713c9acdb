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
            return AxisMove(target, false, () => target.position, p => target.position = p, endValue, duration, snapping);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Targeted(new ValueTweener<Vector3>(() => target.localPosition,
                v => target.localPosition = Snap(v, snapping), endValue, duration, Lerps.Vector3), target);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return AxisMove(target, false, () => target.localPosition, p => target.localPosition = p, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return AxisMove(target, true, () => target.localPosition, p => target.localPosition = p, endValue, duration, snapping);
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

        // One axis (x, or y) of a position, the others left as they are at each step.
        internal static Tweener AxisMove(Transform target, bool y, System.Func<Vector3> get, System.Action<Vector3> set,
            float endValue, float duration, bool snapping)
        {
            return Targeted(new ValueTweener<float>(() => y ? get().y : get().x, a =>
            {
                Vector3 p = get();
                if (y) p.y = Lerps.Snap(a, snapping); else p.x = Lerps.Snap(a, snapping);
                set(p);
            }, endValue, duration, Lerps.Float), target);
        }

        // Kills the tweens made by a shortcut on this component (a transform's moves, a canvas group's fade).
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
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
