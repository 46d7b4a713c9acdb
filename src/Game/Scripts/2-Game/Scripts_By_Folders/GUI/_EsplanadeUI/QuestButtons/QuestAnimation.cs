using DG.Tweening;
using UnityEngine;

// How a quest button comes onto its quest panel and goes away: it slides in from the panel's screen edge
// (left for the left panel, right for the right one) to its place, slides back out, or shakes in place.
// The sequences are made paused; the quests panel adds to them and plays them.
public class QuestAnimation : MonoBehaviour
{
    private const float HideDistanceX = 200f;
    private const float SlideDuration = 0.3f;

    private bool isLeftPanel;
    private Vector3 initialPosition;

    public void Init(bool isLeftPanel)
    {
        this.isLeftPanel = isLeftPanel;
    }

    // Takes the button's current place (after the panel's layout) as where it is shown, on the axes asked.
    public void SetInitialPosition(bool takeX, bool takeY)
    {
        Vector3 position = transform.localPosition;
        if (takeX)
        {
            initialPosition.x = position.x;
        }
        if (takeY)
        {
            initialPosition.y = position.y;
        }
        initialPosition.z = position.z;
    }

    // Puts the button out of sight beyond the panel's edge.
    public void HideToLeftImmediate()
    {
        Vector3 position = transform.localPosition;
        position.x = HiddenX;
        transform.localPosition = position;
    }

    public Sequence CreateSequenceAppear()
    {
        return DOTween.Sequence().Pause()
            .Append(transform.DOLocalMoveX(initialPosition.x, SlideDuration).SetEase(Ease.OutBack));
    }

    public Sequence CreateSequenceDisappear()
    {
        return DOTween.Sequence().Pause()
            .Append(transform.DOLocalMoveX(HiddenX, SlideDuration).SetEase(Ease.InBack));
    }

    public Sequence CreateSequenceShake()
    {
        return DOTween.Sequence().Pause()
            .Append(transform.DOScale(1.15f, 0.1f).SetEase(Ease.OutQuad))
            .Append(transform.DOScale(0.95f, 0.1f).SetEase(Ease.OutQuad))
            .Append(transform.DOScale(1f, 0.1f).SetEase(Ease.OutQuad));
    }

    private float HiddenX
    {
        get { return initialPosition.x + (isLeftPanel ? -HideDistanceX : HideDistanceX); }
    }
}
