/*
 * Shows a buff's coloured gradient and light glow, fading both in over 0.1 s. With autoDestroy it
 * fades them out after one second and destroys the object. Init starts everything, and Type
 * records which buff is shown.
 */
using DG.Tweening;
using UnityEngine;

public class FxBuff : MonoBehaviour
{
    const float MaxGradientAlpha = 0.39f;
    const float LifeTime = 1f;
    const float GlowFadeOutTime = 1f;
    const float GradientFadeOutTime = 0.6f;
    const float FadeInTime = 0.1f;

    [SerializeField] SpriteRenderer glow;
    [SerializeField] SpriteRenderer gradient;
    [SerializeField] Animator animator;
    [SerializeField] SpriteHolder lightsHolder;

    public BuffManager.Type Type { get; private set; }

    public void Init(BuffManager.Type type, bool autoDestroy = true, float fadeGlow = 1f)
    {
        Type = type;
        gradient.color = Colors.BuffColors[Type];
        glow.sprite = BuffManager.GetBuffLight(type, lightsHolder);
        var seq = DOTween.Sequence();
        // fadeGlow is the glow's target alpha; the gradient always reaches MaxGradientAlpha.
        seq.Insert(0, DOTween.ToAlpha(() => glow.color, x => glow.color = x, fadeGlow, FadeInTime));
        seq.Insert(0, DOTween.ToAlpha(() => gradient.color, x => gradient.color = x, MaxGradientAlpha, FadeInTime));

        // Without autoDestroy both stay visible until something else destroys the object.
        if (autoDestroy)
        {
            // Both fade-outs begin at 1.1 s; the glow ends at 2.1 s and the gradient at 1.7 s, so
            // OnComplete runs at 2.1 s.
            seq.Insert(LifeTime + FadeInTime, DOTween.ToAlpha(() => glow.color, x => glow.color = x, 0, GlowFadeOutTime));
            seq.Insert(LifeTime + FadeInTime, DOTween.ToAlpha(() => gradient.color, x => gradient.color = x, 0, GradientFadeOutTime));

            seq.OnComplete(OnComplete);
        }
    }

    void OnComplete()
    {
        Destroy(gameObject);
    }
}
