/*
 * Shows a short warning that fades in while rising, holds, fades out and then deactivates its
 * GameObject. The tween sequence is built once, on the first Init, with auto-kill off, so later
 * calls restart it. While the warning is active it asks FpsManager for a high frame rate and
 * releases that request on disable.
 */
using DG.Tweening;
using UnityEngine;

public class WarningMessage : MonoBehaviour
{
    [SerializeField]
    private TextV2 message;

    [SerializeField]
    private CanvasGroup canvasGroup;

    private Tween tweener;

    public void Init(string txt)
    {
        gameObject.SetActive(true);
        message.text = txt;
        if (tweener == null)
        {
            canvasGroup.alpha = 0f;
            // The start height is captured once, so each restart rises to the same target, e.g. y
            // 40 moves to 66.
            float y = base.transform.localPosition.y;
            // Timeline: fade in over 0 to 0.2 s, rise over 0 to 0.5 s, hold until 1.0 s, then fade
            // out until 1.2 s.
            tweener = DOTween.@Sequence().SetAutoKill<Sequence>(autoKillOnCompletion: false).Append(canvasGroup.DOFade(1f, 0.2f)).Insert(0f, base.transform.DOLocalMoveY(y + 26f, 0.5f).SetEase(Ease.OutQuad))
                .AppendInterval(0.5f)
                .Append(canvasGroup.DOFade(0f, 0.2f))
                .OnComplete(delegate
                {
                    gameObject.SetActive(value: false);
                });
        }
        else
        {
            tweener.Restart();
        }
    }

    private void OnEnable()
    {
        FpsManager.Instance.PushHighFps(base.GetType().Name);
    }

    private void OnDisable()
    {
        FpsManager.Instance.PopFps(base.GetType().Name);
    }

    private void OnDestroy()
    {
        // Auto-kill is off, so the kept sequence has to be killed explicitly here.
        TweenUtils.KillAndNull(ref tweener);
    }
}
