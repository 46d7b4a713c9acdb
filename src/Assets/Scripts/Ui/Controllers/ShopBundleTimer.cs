/*
 * Shows the time left on the shop's active bundle, updated every frame while enabled, and reports
 * when it runs out. On reaching zero it writes the end text, raises SetAsBundleEnded once and ends
 * the coroutine. Buying a bundle sets a freeze flag that stops further text writes and suppresses
 * the end event. Only the purchase handler writes that flag, so it stays set for the life of the
 * component.
 */
using System.Collections;
using UnityEngine;

public class ShopBundleTimer : MonoBehaviour
{
    /// <summary>
    /// Starts with an empty handler, so raising it needs no null check.
    /// </summary>
    public event System.Action SetAsBundleEnded = () => { };

    [SerializeField]
    private TextV2 timer;

    private Coroutine updateCoroutine;
    
    /// <summary>
    /// When true, the localized prefix is left out and the timer is blanked at the end instead of
    /// showing the last-chance text.
    /// </summary>
    public bool EmptyText { get; set; }

    private string timerText;
    private bool freezeTimer;

    private void OnEnable()
    {
        updateCoroutine = StartCoroutine(this.UpdateTimer());
        // The localized prefix is cached with a trailing space and prepended to each duration.
        this.timerText = LocalizationManager.Instance.Get("gui.menu.shop.content.timerText") + " ";
        Shop.Instance.ShopBundleBought += this.OnShopBundleBought;
    }

    private void OnShopBundleBought(Shop.ShopBundleType bundle, System.Collections.Generic.List<CreatureTemplate.CreatureType> unlockedUnits)
    {
        this.freezeTimer = true;
    }

    private void OnDisable()
    {
        if (this.updateCoroutine != null)
        {
            this.StopCoroutine(this.updateCoroutine);
        }
    }

    private IEnumerator UpdateTimer()
    {
        while (true)
        {
            var timeleft = Shop.Instance.ShopBundleTimeleft;
            if (timeleft.Ticks == 0)
            {
                if (!this.freezeTimer)
                {
                    if (this.EmptyText)
                    {
                        timer.text = string.Empty;
                    }
                    else
                    {
                        timer.text = LocalizationManager.Instance.Get("gui.menu.shop.content.timer.lastChance");
                    }

                    this.SetAsBundleEnded();
                }

                // Clears the handle before ending, so OnDisable does not stop a finished
                // coroutine.
                this.updateCoroutine = null;
                yield break;
            }

            if (!this.freezeTimer)
            {
                if (this.EmptyText)
                {
                    // Duration text is built from the time left with the argument 2.
                    timer.text = TimeUtils.GetDurationText(timeleft, 2);
                }
                else
                {
                    timer.text = this.timerText + TimeUtils.GetDurationText(timeleft, 2);
                }
            }

            yield return null;
        }
    }
}
