/*
 * DOTween helpers that kill or clear tween fields passed by ref.
 */
using DG.Tweening;

public static class TweenUtils {
    public static void KillAndNull<T>(ref T tween, bool complete = false) where T : Tween {
        if (tween != null) {
            var tmp = tween;
            // The field is cleared before Kill, so a kill or complete callback already sees it as
            // null.
            tween = null;
            tmp.Kill(complete);
        }
    }

    public static void SetToNull<T>(ref T source, ref T reference) where T : Tween {
        if (reference == source) {
            reference = null;
        }
        source = null;
    }
}
