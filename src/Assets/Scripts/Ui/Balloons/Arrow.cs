/*
 * Bobs an arrow icon endlessly. On Awake it tweens the icon down by ArrowShift units over 0.7
 * seconds and back, looping without end, and it kills the tween when the object is destroyed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Arrow : MonoBehaviour {

    public const float ArrowShift = 20f;

    [SerializeField] private Image arrowIcon;
    private Tween tween;

    private void Awake()
    {
        tween = arrowIcon.rectTransform.DOLocalMoveY(arrowIcon.rectTransform.localPosition.y - ArrowShift, 0.7f).
        SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref tween);
    }

}
