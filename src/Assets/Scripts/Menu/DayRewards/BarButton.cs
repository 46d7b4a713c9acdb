/*
 * A resource bar button that, on the map only, opens the assistant pack shop on a tab chosen by
 * the bar type and pulses its icon. The pulse animates a copy of the icon, created on first use
 * and parented under the original. The original is hidden while the copy scales to 1.5 and back;
 * then the copy is hidden and the original is re-enabled. MenuManager must exist before Awake, or
 * Awake throws.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BarButton : MonoBehaviour
{
    [SerializeField]
    private Button button;
    [SerializeField]
    private Image imageToScale;
    [SerializeField]
    private MenuManager.Bar barType;

    private Image scalingImage;
    private Tween tweenImageScale;

    private void Awake()
    {
        if(MenuManager.Instance == null)
        {
            throw new System.Exception("MenuManager must be assigned before BarButton.Awake()");
        }
        if (MenuManager.Instance.IsMap)
        {
            button.onClick.AddListener(OnBarButtonClick);
        }
    }

    private void PrepareScalingImage()
    {
        if(scalingImage == null)
        {
            // The copy is kept for later clicks, where only its scale is reset to one.
            scalingImage = Instantiate(CommonUIPrefabs.Instance.Image, imageToScale.transform);
            scalingImage.gameObject.name = imageToScale.gameObject.name + "_scale";
            scalingImage.sprite = imageToScale.sprite;
            scalingImage.SetNativeSize();
            scalingImage.gameObject.SetActive(true);
        }
        else
        {
            scalingImage.gameObject.SetActive(true);
            scalingImage.transform.localScale = Vector3.one;
        }
        imageToScale.enabled = false;
    }

    private void OnBarButtonClick()
    {
        // Killing any running pulse first makes rapid clicks restart the animation instead of
        // stacking tweens. OnKill clears the field once the tween ends.
        TweenUtils.KillAndNull(ref tweenImageScale);
        PrepareScalingImage();
        // Two yoyo loops of 0.1 s each scale the copy up to 1.5 and back, 0.2 s in total.
        tweenImageScale = scalingImage.rectTransform.DOScale(1.5f, 0.1f).SetEase(Ease.Linear).SetLoops(2, LoopType.Yoyo).OnComplete(TweenComplete)
            .OnKill(() => tweenImageScale = null);
        switch (barType)
        {
            case MenuManager.Bar.CoinsBar:
                MenuManager.Instance.Present<AssistantPackShopMenu>((m) => m.Init(AssistantPackShopMenu.OpenState.Bottom));
                break;
            case MenuManager.Bar.FuelBar:
            case MenuManager.Bar.BadgesBar:
                MenuManager.Instance.Present<AssistantPackShopMenu>((m) => m.Init(AssistantPackShopMenu.OpenState.Items));
                break;
            default:
                // Any other bar type throws, so a new bar needs its own case here.
                throw new System.Exception("Unexpected clicked bar type: " + barType);
        }
    }

    private void TweenComplete()
    {
        scalingImage.gameObject.SetActive(false);
        imageToScale.enabled = true;
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref tweenImageScale);
    }
}
