/*
 * Drives a full-screen RawImage fade. It starts opaque, fades out over 0.5 s one frame after Start
 * and then hides itself; ShowFade later fades it back in over fadeDuration and calls back. Tweens
 * use SetUpdate(true), so they run even when the time scale is 0.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BattleFadeController : MonoBehaviour
{
    private const Ease FadeEase = Ease.OutQuad;

    [SerializeField] private float fadeDuration;

    private RawImage fade;
    private Color originalColor;

    public Color FadeColor
    {
        get { return fade.color; }
        set { fade.color = value; }
    }
    
    public Color OriginalColor
    {
        get { return originalColor; }
    }

    private void Awake()
    {
        fade = GetComponent<RawImage>();
        fade.SetAlpha(1);

        // OriginalColor is captured after alpha is forced to 1.
        originalColor = Colors.Clone(fade.color);
    }

    private void Start()
    {
        StartCoroutine(CoInitialFadeIn());
    }

    private IEnumerator CoInitialFadeIn()
    {
        yield return null;
        fade.DOFade(0, 0.5f).SetUpdate(true).OnComplete(InstantHideFade);
    }

    public void ShowFade(Action onComplete)
    {
        fade.gameObject.SetActive(true);
        fade.SetAlpha(0f);
        // The callback is invoked through a lambda when the tween ends, so a null onComplete
        // throws at that moment.
        StartCoroutine(CoShowFade(() => onComplete()));
    }

    private IEnumerator CoShowFade(TweenCallback onComplete)
    {
        yield return null;
        fade.DOFade(1, fadeDuration).SetUpdate(true).OnComplete(onComplete).SetEase(FadeEase);
    }
    
    public void InstantHideFade()
    {
        fade.gameObject.SetActive(false);
        fade.SetAlpha(0);
    }
}
