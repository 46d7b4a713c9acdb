/*
 * Plays a short "-N" pop-up over a fuel bar: one paused DOTween sequence is built once in Awake,
 * reset and replayed on each call, and killed with the object.
 */
using UnityEngine;
using DG.Tweening;

public class FuelBarSubtract : MonoBehaviour
{
    [SerializeField]
    private TextV2 countToSubstract;
    [SerializeField]
    private CanvasGroup canvasGroup;

    private Vector3 initialPos;
    private Sequence subtractAnim;

    private void Awake()
    {
        initialPos = transform.localPosition;
        // The sequence is kept alive between plays and paused until first use; SetUpdate(true)
        // runs it regardless of Time.timeScale.
        subtractAnim = DOTween.Sequence().SetAutoKill(false).SetUpdate(true).Pause();
        subtractAnim.Insert(0f, transform.DOLocalMoveY(initialPos.y - 40f, 0.5f));
        // The fade starts halfway through the 0.5 s drop and lasts 0.4 s, so one play takes 0.65 s
        // in all.
        subtractAnim.Insert(0.25f, canvasGroup.DOFade(0f, 0.4f));
    }

    private void OnDestroy()
    {
        subtractAnim.Kill();
    }

    public void PlaySubtractAnimation(int count)
    {
        countToSubstract.text = "-" + count;

        // The start state is restored by hand, because Restart alone would not undo the alpha and
        // position left by the last play.
        canvasGroup.alpha = 1f;
        transform.localPosition = initialPos;

        subtractAnim.Restart(true);
    }
}
