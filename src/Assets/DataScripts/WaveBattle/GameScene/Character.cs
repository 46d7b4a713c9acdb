/*
 * Drives a UI character's show and hide animation through a small state machine. BeginAppearing
 * activates the object and runs a coroutine that slides the image in from the left while
 * unrotating it, then fires CharacterAppeared. BeginDisappearing slides the image back out,
 * deactivates the object and fires the start and end events. Both coroutines share one tween
 * handle, and tweens ignore time scale via SetUpdate(true). Disabling the object kills the tween
 * and resets the state to None.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Character : MonoBehaviour
{
    /// <summary>
    /// Events start as empty delegates so they can be invoked without a null check.
    /// </summary>
    public event Action CharacterAppeared = () => { };
    public event Action CharacterStartedDisappearing = () => { };
    public event Action CharacterDisappeared = () => { };

    protected State CurrentState { get; set; }

    public enum State
    {
        None,
        Appearing,
        Active,
        Hiding
    }

    private const float AppearShift = 76f;

    [SerializeField]
    private Image characterImg;

    [SerializeField]
    private RawImage fade;

    /// <summary>
    /// Rest position captured in Awake; both animations move to or from an offset of this point.
    /// </summary>
    private Vector2 startPos;
    private Tween activeTween;

    private void Awake()
    {
        startPos = characterImg.rectTransform.anchoredPosition;
    }

    private void OnDisable()
    {
        // Kills without completing, so the image is left where it is rather than snapped to the
        // tween's end.
        StopTweens(complete: false);

        // необходимо когда возникает необходимость прервать анимацию появления
        gameObject.SetActive(false);
        CurrentState = State.None;
    }

    private void StopTweens(bool complete)
    {
        TweenUtils.KillAndNull(ref activeTween, complete);
    }

    public void BeginAppearing()
    {
        if (CurrentState != State.None)
        {
            Debug.LogWarningFormat("Character.BeginAppearing state is {0}", CurrentState);
            return;
        }
        if (gameObject.activeSelf)
        {
            Debug.LogWarningFormat("Character object is active");
            return;
        }
        gameObject.SetActive(true);
        StartCoroutine(CoBeginAppearing());
    }

    protected virtual void OnBeginAppearing()
    {

    }

    private IEnumerator CoBeginAppearing()
    {
        CurrentState = State.Appearing;
        OnBeginAppearing();

        if (fade != null)
        {
            fade.gameObject.SetActive(true);
            fade.DOFade(.6f, 0.3f).SetUpdate(true);
        }

        StopTweens(complete: true);
        // Start pose: with startPos.x = 100 the image begins at x = 24. Rotate is relative, so the
        // start angle is 20 degrees only if the image was at zero rotation.
        characterImg.rectTransform.SetAnchoredPosX(startPos.x - AppearShift);
        characterImg.rectTransform.Rotate(new Vector3(0, 0, 20));

        activeTween = DOTween.Sequence().SetUpdate(true).OnKill(() => activeTween = null)
            .Insert(0f, characterImg.rectTransform.DOAnchorPosX(startPos.x, 0.85f).SetEase(Ease.OutElastic))
            .Insert(0f, characterImg.rectTransform.DORotate(Vector3.zero, 0.85f, RotateMode.Fast).SetEase(Ease.OutElastic));

        yield return activeTween.WaitForCompletion();
        // If BeginDisappearing ran during the slide-in, completing the sequence, the state is
        // Hiding and the Appeared event is skipped.
        if (CurrentState != State.Appearing)
            yield break;
        CurrentState = State.Active;
        CharacterAppeared();
    }

    public void BeginDisappearing()
    {
        // Appearing is accepted so a slide-in can be interrupted.
        if (CurrentState != State.Active && CurrentState != State.Appearing)
        {
            Debug.LogWarningFormat("Character.BeginDisappearing state is {0}", CurrentState);
            return;
        }
        if (gameObject.activeSelf == false)
        {
            Debug.LogWarningFormat("Character object is inactive");
            return;
        }
        StartCoroutine(CoBeginDisappearing());
    }

    protected virtual void OnBeginDisappearing()
    {

    }

    private IEnumerator CoBeginDisappearing()
    {
        CurrentState = State.Hiding;
        OnBeginDisappearing();

        if (fade != null)
            fade.DOFade(0f, 0.1f).SetUpdate(true).OnComplete(() => fade.gameObject.SetActive(false));

        StopTweens(complete: true);

        activeTween = characterImg.rectTransform.DOAnchorPosX(startPos.x - AppearShift, 0.1f).SetEase(Ease.InQuad)
            .SetUpdate(true).OnKill(() => activeTween = null);

        CharacterStartedDisappearing();

        yield return activeTween.WaitForCompletion();
        // Deactivation triggers OnDisable, which resets the state to None so BeginAppearing can
        // run again.
        gameObject.SetActive(false);
        CharacterDisappeared();
    }
}
