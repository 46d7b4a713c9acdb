/*
 * Slides a top and a bottom UI stripe into or out of view using two prebuilt DOTween sequences
 * that ignore time scale. Each sequence moves both stripes over 0.3 s, and the hide sequence also
 * deactivates the object when it finishes. Show activates the object before it plays. OnEnable and
 * OnDisable keep TutorialManager.IsStripesAreShown equal to the object's active state.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Stripes : MonoBehaviour {
    private const float Height = 36f;
    private const float Duration = 0.3f;

    [SerializeField] Image topStripe;
    [SerializeField] Image bottomStripe;

    private Sequence sequenceShow;
    private Sequence sequenceHide;

    private void Awake()
    {
        // Both sequences are built once, paused and never auto-killed, so Restart and Complete can
        // replay them. Showing starts the top stripe 36 units up and the bottom stripe 36 units
        // down, then moves both to zero.
        sequenceShow = DOTween.Sequence().SetAutoKill(false).Pause().SetUpdate(true)
            .Insert(0, topStripe.rectTransform.DOAnchorPos(Vector2.zero, Duration).ChangeStartValue(new Vector2(0, Height)))
            .Insert(0, bottomStripe.rectTransform.DOAnchorPos(Vector2.zero, Duration).ChangeStartValue(new Vector2(0, -Height)))
            ;
            sequenceHide = DOTween.Sequence().SetAutoKill(false).Pause().SetUpdate(true)
            .Insert(0, topStripe.rectTransform.DOAnchorPos(new Vector2(0, Height), Duration).ChangeStartValue(Vector2.zero))
            .Insert(0, bottomStripe.rectTransform.DOAnchorPos(new Vector2(0, -Height), Duration).ChangeStartValue(Vector2.zero))
            .AppendCallback(() => gameObject.SetActive(false))
            ;
    }

    private void OnDestroy()
    {
        sequenceShow.Kill(false);
        sequenceHide.Kill(false);
    }

    private void StopTweens()
    {
        sequenceShow.Pause();
        sequenceHide.Pause();
    }

    public void Hide(bool animate) {
        StopTweens();
        if (animate) {
            sequenceHide.Restart();
        } else {
            sequenceHide.Complete();
        }
    }

    public void Show(bool animate) {
        gameObject.SetActive(true);
        // Both sequences are paused first so a hide still in progress cannot keep running against
        // the show.
        StopTweens();
        if (animate) {
            sequenceShow.Restart();
        } else {
            sequenceShow.Complete();
        }
    }

    void OnEnable()
    {
        TutorialManager.IsStripesAreShown = true;
    }

    void OnDisable()
    {
        TutorialManager.IsStripesAreShown = false;    
    }
}
