/*
 * Counts down either a personal offer or the shop's active bundle, in HH:MM:SS, and shows its
 * discount. SetOffer and SetShopBundle choose the source and fill the discount text.
 * StartTimerCoroutine runs a per-frame polling coroutine only while the component is enabled and
 * the chosen source is usable. OnEnable restarts the coroutine, OnDisable stops it, and every
 * start stops the previous one first, so at most one coroutine polls at a time.
 */
using System.Collections;
using UnityEngine;

public class OfferTimer : MonoBehaviour
{
    private enum Mode
    {
        None,
        Offer,
        Bundle
    }

    [SerializeField]
    private TextV2 timer;

    [SerializeField]
    private TextV2 discount;
    
    private Mode CurrentMode { get; set; }

    private Offer offer;

    private Coroutine timerUpdate;

    /// <summary>
    /// Mirrors enabled state, so a source set while the object is inactive is stored and picked up
    /// by OnEnable.
    /// </summary>
    private bool isEnabled;

    // Чтобы каждый кадр не записывать в текст одно и то же.
    private int totalSeconds = -1;

    public void SetOffer(Offer offer)
    {
        CurrentMode = Mode.Offer;
        this.offer = offer;
        if (discount != null)
        {
            discount.text = offer.Config.Discount.ToString();
        }
        StartTimerCoroutine();
    }

    public void SetShopBundle()
    {
        CurrentMode = Mode.Bundle;
        offer = null;

        var bundle = Shop.Instance.GetShopBundleInfo(Shop.Instance.ActiveShopBundle);

        if (discount != null)
        {
            // A VisualDiscount of 30 shows as "30%".
            discount.text = string.Format("{0}%", bundle.VisualDiscount);
        }

        StartTimerCoroutine();
    }

    private void OnEnable()
    {
        isEnabled = true;
        StartTimerCoroutine();
    }
    
    private void OnDisable()
    {
        isEnabled = false;
        StopTimerCoroutine();
    }

    private void StartTimerCoroutine()
    {
        // Stopping first makes repeated calls replace the running coroutine instead of stacking a
        // second one.
        StopTimerCoroutine();

        if (!isEnabled)
        {
            return;
        }

        // Расчёт таймера по оффер-системе, но не успели назначить нужные значения.
        // Возможно, потому что таймер уже включён, но в качестве активного типа таймера
        // в него всё ещё записано значение по-умолчанию Offer. Последующие вызовы
        // StartTimerCoroutine, которые уже назначили оффер, обработают обновление
        // таймера.
        if (CurrentMode == Mode.Offer && offer == null)
        {
            return;
        }

        if (CurrentMode == Mode.None)
        {
            return;
        }

        timerUpdate = StartCoroutine(CoUpdateTimer());
    }

    private void StopTimerCoroutine()
    {
        if (timerUpdate == null)
        {
            return;
        }
        StopCoroutine(timerUpdate);
        timerUpdate = null;
    }

    private void SetTimerText(System.TimeSpan remainingTime)
    {
        // At zero the cache resets to the -1 sentinel and the last-chance text is written, but
        // only on a change from a counted value, so it is not rewritten every frame.
        if (remainingTime.Ticks == 0)
        {
            if (this.totalSeconds != -1)
            {
                this.totalSeconds = -1;
                timer.text = LocalizationManager.Instance.Get("offers.lastChance");
            }
            return;
        }

        // Compares whole seconds, so the text changes at most once per second.
        var totalSeconds = (int)remainingTime.TotalSeconds;
        if (totalSeconds == this.totalSeconds)
        {
            return;
        }

        this.totalSeconds = totalSeconds;
        // 2 h 5 min 9 s renders as "02:05:09".
        timer.text = string.Format("{0:D2}:{1:D2}:{2:D2}",
            remainingTime.Hours, // часы сбрасываются каждые 24 часа, TotalHours накапливает часы за всё время.
            remainingTime.Minutes,
            remainingTime.Seconds);
    }

    private IEnumerator CoUpdateTimer()
    {
        while (true)
        {
            // Each source is read fresh every frame, so the display follows changes to the offer's
            // or the bundle's remaining time.
            if (CurrentMode == Mode.Offer)
            {
                SetTimerText(offer.GetRemainingTime());
            }
            else if (CurrentMode == Mode.Bundle)
            {
                SetTimerText(Shop.Instance.ShopBundleTimeleft);
            }

            yield return null;
        }
    }
}
