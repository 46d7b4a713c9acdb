using DG.Tweening;
using UnityEngine;

// Shakes a menu side to side, less and less, and leaves it where it was; a new shake replaces the running one.
public class ShakeAnimation
{
    private const float StepDuration = 0.05f;
    private static readonly float[] OffsetsX = { 8f, -8f, 5f, -5f, 2f, -2f, 0f };

    private Sequence sequence;

    public void Shake(Transform target, Vector3 initialLocalPosition, float strength = 1f)
    {
        if (sequence != null)
        {
            sequence.Kill();
        }

        target.localPosition = initialLocalPosition;
        var shake = DOTween.Sequence();
        foreach (var offsetX in OffsetsX)
        {
            shake.Append(target.DOLocalMove(initialLocalPosition + new Vector3(offsetX * strength, 0f, 0f), StepDuration).SetEase(Ease.OutQuad));
        }
        shake.OnKill(() =>
        {
            if (sequence == shake)
            {
                sequence = null;
            }
        });
        sequence = shake;
    }
}
