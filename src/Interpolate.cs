/*
 * Ease returns one of the private functions. Each one turns the elapsed time into a progress t
 * from 0 to 1 through Progress, so the result stays at start + distance once elapsedTime reaches
 * duration.
 */
using UnityEngine;

// Easing functions picked by name in the inspector (FlyingMoney eases the wobble of flying coins with one).
public static class Interpolate
{
    public enum EaseType
    {
        Linear,
        EaseInQuad,
        EaseOutQuad,
        EaseInOutQuad,
    }

    // The value at elapsedTime of a move from start by distance lasting duration.
    public delegate float Function(float start, float distance, float elapsedTime, float duration);

    public static Function Ease(EaseType type)
    {
        switch (type)
        {
            case EaseType.EaseInQuad:
                return EaseInQuad;
            case EaseType.EaseOutQuad:
                return EaseOutQuad;
            case EaseType.EaseInOutQuad:
                return EaseInOutQuad;
            // Linear also covers any EaseType value not listed above.
            default:
                return Linear;
        }
    }

    private static float Progress(float elapsedTime, float duration)
    {
        // A zero or negative duration counts as finished, which avoids dividing by zero.
        if (duration <= 0f)
        {
            return 1f;
        }
        return Mathf.Clamp01(elapsedTime / duration);
    }

    private static float Linear(float start, float distance, float elapsedTime, float duration)
    {
        return start + distance * Progress(elapsedTime, duration);
    }

    private static float EaseInQuad(float start, float distance, float elapsedTime, float duration)
    {
        float t = Progress(elapsedTime, duration);
        return start + distance * t * t;
    }

    private static float EaseOutQuad(float start, float distance, float elapsedTime, float duration)
    {
        float t = Progress(elapsedTime, duration);
        // Example: t = 0.5 gives start - distance * 0.5 * (-1.5), which is start + 0.75 *
        // distance.
        return start - distance * t * (t - 2f);
    }

    private static float EaseInOutQuad(float start, float distance, float elapsedTime, float duration)
    {
        float t = Progress(elapsedTime, duration) * 2f;
        if (t < 1f)
        {
            return start + distance / 2f * t * t;
        }
        t -= 1f;
        // The second half mirrors the first. At progress 0.75, t is 0.5 here, so the result is
        // start - distance / 2 * (-1.75), which is start + 0.875 * distance.
        return start - distance / 2f * (t * (t - 2f) - 1f);
    }
}
