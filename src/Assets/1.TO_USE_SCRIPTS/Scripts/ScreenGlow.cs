/*
 * Fades an edge glow in and out with DOTween on a CanvasGroup, tinted from the buff's entry in
 * Colors.BuffColors. Every SetActive call stops any running fade first, so the last call wins;
 * fading in reactivates the object, and fading out ends by deactivating it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Glow along the screen's edges while a buff acts, in the buff's color.
/// </summary>
public class ScreenGlow : MonoBehaviour
{
    private const float FadeTime = 0.5f;

    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Image glow;

    private Tweener fadeTween;

    public bool IsActive { get; private set; }

    public void SetActive(bool active, BuffManager.Type buff)
    {
        // Killing first keeps a fade-in and a fade-out from running at once; each tween's OnKill
        // clears the field again.
        TweenUtils.KillAndNull(ref fadeTween);
        IsActive = active;

        if (active)
        {
            Color color;
            if (Colors.BuffColors.TryGetValue(buff, out color))
                glow.color = color;

            gameObject.SetActive(true);
            fadeTween = canvasGroup.DOFade(1f, FadeTime).OnKill(() => fadeTween = null);
        }
        else if (gameObject.activeSelf)
        {
            // Only an object that is still active fades out. It is deactivated once alpha reaches
            // 0, so a kill before then leaves it active.
            fadeTween = canvasGroup.DOFade(0f, FadeTime)
                .OnComplete(() => gameObject.SetActive(false))
                .OnKill(() => fadeTween = null);
        }
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref fadeTween);
    }
}
