// Stand-in for DG.Tweening.TweenSettingsExtensions (DOTween): chained settings, callbacks and sequence building.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t != null) t.autoKill = autoKillOnCompletion;
            return t;
        }

        // The object the tween works on, by which DOTween.Kill finds it.
        public static T SetTarget<T>(this T t, object target) where T : Tweener
        {
            // In DOTween any tween, sequences included, can take a target, but this stub accepts
            // only tweeners, so no sequence is ever found by KillByTarget.
            if (t != null) t.target = target;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            return t.SetLoops(loops, t == null ? LoopType.Restart : t.loopType);
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || t.startedUp) return t;
            if (loops < 0) loops = t.parent != null ? 1 : -1;
            else if (loops == 0) loops = 1;
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null)
            {
                t.ease = ease;
                t.overshoot = EaseCurves.DefaultOvershoot;
            }
            return t;
        }

        // overshoot: how far Back eases go past their ends.
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t != null)
            {
                t.ease = ease;
                t.overshoot = overshoot;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.startedUp) t.delay = delay < 0f ? 0f : delay;
            return t;
        }

        // true: plays on unscaled time, unaffected by Time.timeScale.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null)
            {
                // DOTween sets DOTween.defaultUpdateType here, while this stub always sets Normal;
                // the two agree only while that default is left as Normal.
                t.updateType = UpdateType.Normal;
                t.isIndependentUpdate = isIndependentUpdate;
            }
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween
        {
            if (t != null)
            {
                t.updateType = updateType;
                t.isIndependentUpdate = false;
            }
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onKill = action;
            return t;
        }

        // Sequences: a tween put into a sequence leaves the update loop and plays on the sequence's timeline.

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && !s.killed) s.AddTween(s.AppendPosition, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s != null && !s.killed) s.AddTween(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && !s.killed) s.AddInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && !s.killed && callback != null) s.AddCallback(s.AppendPosition, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (s != null && !s.killed && callback != null) s.AddCallback(atPosition, callback);
            return s;
        }
    }
}
