/*
 * Shows a localized tip. In the "loading" context it picks one of two fixed loading tips at
 * random. Otherwise it shows the tip TipsManager gives for hintContext with a short fade-in, or
 * hides the panel when there is none. ShowTip and HideTip switch the panel on or off directly.
 */
using DG.Tweening;
using UnityEngine;


public class HintPanel : MonoBehaviour
{
    private const float AppearDuration = 0.1f;

    [SerializeField] private string hintContext;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private TextV2 hintText;
    [SerializeField] private CommonMenu menu;

    private void OnEnable()
    {
        if(hintContext == "loading")
        {
            // The integer Random.Range excludes 101, so 51 of the 101 values pick tip 2. This
            // branch sets no fade or alpha.
            hintText.text = LocalizationManager.Instance.Get(Random.Range(0, 101) <= 50 ? "tip.loading.2" : "tip.loading.1");
            return;
        }
        var tipId = TipsManager.Instance.GetTipId(hintContext);
        if (string.IsNullOrEmpty(tipId))
        {
            gameObject.SetActive(false);
            return; // No tips
        }
        hintText.text = LocalizationManager.Instance.Get(tipId);
        gameObject.SetActive(true);
        // Alpha is reset on each enable so the 0.1 s fade starts from invisible.
        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1, AppearDuration);
    }
    public void ShowTip()
    {
        gameObject.SetActive(true);
        canvasGroup.alpha = 1;
    }
    public void HideTip()
    {
        gameObject.SetActive(false);
    }
}
