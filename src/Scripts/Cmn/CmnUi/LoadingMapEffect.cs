/*
 * Runs the map-entry transition. StartEffect activates the object, starts a coroutine that scales
 * and fades the mask image, and at the same time tweens the camera zoom back to the map's scale
 * factor while a black overlay fades out. Both paths end in Kill, which counts completions and
 * only on the second one invokes the callback and destroys the object. High frame rate is
 * requested for the object's whole life, keyed by the type name.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingMapEffect : MonoBehaviour
{
    [SerializeField]
    private float scale;
    [SerializeField]
    private float delay;
    [SerializeField]
    private float scaleDuration;
    [SerializeField]
    private float maskFadeDelay;
    [SerializeField]
    private float maskFadeDuration;
    [SerializeField]
    private float cameraDelta;
    [SerializeField]
    private float cameraScaleTime;
    [SerializeField]
    private float cameraDelay;
    [SerializeField]
    private float fadeTime;
    [SerializeField]
    private RawImage blackFade;

    private Image mask;

    private int coroutinesFinished;
    private Camera mainCamera;
    private float currentCameraScale;
    private float initialCameraScale;

    /// <summary>
    /// The scale is in screen pixels per world unit. With Screen.height 1080 and a value of 2,
    /// orthographicSize is 1080 / 4 = 270.
    /// </summary>
    private float CameraScale
    {
        get { return currentCameraScale; }
        set
        {
            if (value <= 0f)
            {
                // ignore a non-positive scale so the camera size never drops to 0
                return;
            }

            currentCameraScale = value;
            mainCamera.orthographicSize = Screen.height / (2f * value);
        }
    }

    private void Awake()
    {
        mask = GetComponent<Image>();

        FpsManager.Instance.PushHighFps(GetType().Name);
    }

    private void OnDestroy()
    {
        FpsManager.Instance.PopFps(GetType().Name);
    }

    public void StartEffect(Camera camera, Action onComplete)
    {
        gameObject.SetActive(true);
        mainCamera = camera;

        StartCoroutine(CoScaleImage(onComplete));

        // The camera starts zoomed away from the map's scale by cameraDelta and eases back to it.
        // With a scale of 1 and a delta of 0.2, it goes from 0.8 to 1.
        initialCameraScale = MapController.Instance.ScaleFactor;

        CameraScale = initialCameraScale - initialCameraScale * cameraDelta;

        // This tween's completion is one of the two Kill calls needed before onComplete runs.
        DOTween.To(() => CameraScale, x => CameraScale = x, initialCameraScale, cameraScaleTime)
            .OnComplete(() => Kill(onComplete))
            .SetEase(Ease.InOutQuad)
            .SetDelay(cameraDelay)
            .Play();

        blackFade.DOFade(0f, fadeTime)
            .SetEase(Ease.InQuart);
    }

    private IEnumerator CoScaleImage(Action onComplete)
    {
        var rt = (RectTransform)mask.transform;

        // At a scale factor of 1, a mask smaller than the camera is grown uniformly by the larger
        // ratio so it covers the view. For a 1920x1080 camera and a 1280x1080 mask the ratios are
        // 1.5 and 1, so the scale becomes 1.5.
        if (MapController.Instance.ScaleFactor == 1)
        {
            if (mainCamera.pixelWidth > rt.sizeDelta.x || mainCamera.pixelHeight > rt.sizeDelta.y)
            {
                var deltaX = mainCamera.pixelWidth / rt.sizeDelta.x;
                var deltaY = mainCamera.pixelHeight / rt.sizeDelta.y;

                var newScale = Vector3.one * (deltaX > deltaY ? deltaX : deltaY);

                mask.transform.localScale = newScale;
            }
        }

        yield return new WaitForSeconds(delay);

        SoundManager.Instance.EnterTheMap();

        var tween = mask.transform.DOScale(scale, scaleDuration)
            .SetEase(Ease.InOutQuart);

        // The mask is set to opaque black before fading, so the fade always starts from full
        // alpha.
        mask.color = Color.black;
        mask.DOFade(0f, maskFadeDuration)
            .SetDelay(maskFadeDelay)
            .SetEase(Ease.InQuart);

        yield return tween.WaitForCompletion();

        Kill(onComplete);
    }

    /// <summary>
    /// coroutinesFinished counts the finished paths, the coroutine and the camera tween. Only the
    /// call that brings it to exactly 2 fires onComplete and destroys the object.
    /// </summary>
    private void Kill(Action onComplete)
    {
        ++coroutinesFinished;

        if (coroutinesFinished == 2)
        {
            onComplete();
            Destroy(gameObject);
        }
    }
}
