/*
 * Sweeps a glow image across this rect in an endless loop at a fixed speed. Awake hides the glow
 * and derives the speed. OnEnable starts a coroutine that waits for a positive layout width, then
 * builds the looping move. OnDisable hides the glow, kills the tween and stops any pending
 * coroutine. RefreshWidth rebuilds the sweep for a new width only while one is running.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class GreenGlow : MonoBehaviour
{
    [SerializeField]
    private RectMask2D maskGlow;
    [SerializeField]
    private Image imageGlow;

    private Sequence tweenerGlow;
    private float velocity;
    private float baseDistance = 32f;
    private float defaultTime = 0.8f;

    private Coroutine coBeginMoving;

    private void Awake()
    {
        HideImage();
        // Speed is fixed by the minimum travel over the default time. With an image 64 wide, that
        // is (32 + 64) / 0.8 = 120 units per second.
        velocity = (baseDistance + imageGlow.rectTransform.rect.width) / defaultTime;
    }

    private void OnEnable()
    {
        coBeginMoving = StartCoroutine(CoBeginMoving());
    }

    private void OnDisable()
    {
        StopGlow();
    }

    private IEnumerator CoBeginMoving()
    {
        RectTransform rectTransform = (RectTransform)transform;
        // The width can still be 0 before layout has run, so the coroutine waits a frame at a
        // time.
        while (rectTransform.rect.width <= 0)
        {
            yield return null;
        }

        ShowImage();

        Vector3 pos = imageGlow.transform.localPosition;
        pos.x = 0;
        imageGlow.transform.localPosition = pos;

        // A running sweep must be killed before another is built. StopGlow and RefreshWidth null
        // the field for this.
        if (tweenerGlow != null)
        {
            throw new System.InvalidOperationException("tweenerGlow != null");
        }

        // Travel is at least baseDistance, so very narrow rects still get a visible sweep.
        float distance = rectTransform.rect.width;
        if (distance < baseDistance)
        {
            distance = baseDistance;
        }

        float endValue = distance + imageGlow.rectTransform.rect.width;
        var sender = GetType().Name + "_CoBeginMoving_" + GetInstanceID();
        FpsManager.Instance.PushHighFps(sender);
        // The duration scales with distance, keeping speed constant. For a rect 200 wide and an
        // image 64 wide, endValue is 264 and one pass takes 264 / 120 = 2.2 s. SetLoops(-1)
        // repeats it forever.
        tweenerGlow = DOTween.Sequence()
            .SetLoops(-1)
            .Append(
              imageGlow.transform.DOLocalMoveX(endValue, endValue / velocity, false)
              .SetEase(Ease.Linear)
            )
            .OnKill(() =>
            {
                FpsManager.Instance.PopFps(sender);
            });

        // Clearing the handle tells StopGlow there is no coroutine left to stop.
        coBeginMoving = null;
    }

    private void ShowImage()
    {
        // Both calls do nothing when no mask is assigned, leaving the image's active state
        // untouched.
        if (maskGlow != null)
        {
            maskGlow.enabled = true;
            imageGlow.gameObject.SetActive(true);
        }
    }

    private void HideImage()
    {
        if (maskGlow != null)
        {
            maskGlow.enabled = false;
            imageGlow.gameObject.SetActive(false);
        }
    }

    private void StopGlow()
    {
        HideImage();
        TweenUtils.KillAndNull(ref tweenerGlow);

        if (coBeginMoving != null)
        {
            StopCoroutine(coBeginMoving);
            coBeginMoving = null;
        }
    }

    public void RefreshWidth()
    {
        if (tweenerGlow != null)
        {
            // The tween is nulled before restarting, so the coroutine's guard does not throw.
            TweenUtils.KillAndNull(ref tweenerGlow);
            coBeginMoving = StartCoroutine(CoBeginMoving());
        }
    }
}
