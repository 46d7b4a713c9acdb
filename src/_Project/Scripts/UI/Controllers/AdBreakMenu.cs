/*
 * Shows a short ad-break notice around an ad. ShowMenu fades the text in over half a second, waits
 * half a real-time second, asks AdBreakManager to show the ad and fades the text out. MenuClosed
 * is raised when the manager reports the ad finished, but only while this menu is enabled and
 * subscribed.
 */
using DG.Tweening;
using UnityEngine;

public class AdBreakMenu : MonoBehaviour
{
    public event System.Action MenuClosed = () => { };

    [SerializeField]
    private TextV2 text;

    private void Awake()
    {
        text.text = LocalizationManager.Instance.Get("gui.menu.AdBreak.text");
    }

    private void OnEnable()
    {
        AdBreakManager.Instance.AdFinished += OnAdFinished;
    }

    private void OnDisable()
    {
        AdBreakManager.Instance.AdFinished -= OnAdFinished;
    }

    public void ShowMenu()
    {
        text.SetAlpha(0);
        // The ad starts only after the fade-in completes, through the tween's completion callback.
        text.DOFade(1, 0.5f).OnComplete(ShowAd);
    }

    private void ShowAd()
    {
        StartCoroutine(CoShowAd());
    }

    private System.Collections.IEnumerator CoShowAd()
    {
        // Real-time wait, so the pause is not affected by the time scale.
        yield return new WaitForSecondsRealtime(0.5f);
        
        AdBreakManager.Instance.ShowAd();

        text.DOFade(0, 0.5f);
    }

    private void OnAdFinished()
    {
        MenuClosed();
    }
}
