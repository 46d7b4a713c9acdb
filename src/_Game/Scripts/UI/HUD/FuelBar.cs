/*
 * Shows stamina as "current/max" text and a filled image, plus an hh:mm:ss countdown to the next
 * refill. All live bars share one timer. A static counter tracks how many bars exist, and the
 * first Awake starts one coroutine on Game that fires the static OnTimerUpdate event once per real
 * second. That loop ends at its next check after the count reaches zero. Stamina changes of one or
 * less update at once; larger ones count toward the new value over half a second on unscaled time,
 * and a drop also plays the subtract animation.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FuelBar : MonoBehaviour
{
    [SerializeField]
    private TextV2 fuelCount;

    [SerializeField]
    private FuelBarSubtract subtract;

    [SerializeField]
    private Image filledBg;

    [SerializeField]
    private TextV2 timer;

    [SerializeField]
    private Image icon;

    private int displayValue;

    private Tweener tween;
    
    /// <summary>
    /// This starts with an empty handler, so the coroutine can invoke the event even when no bar is
    /// subscribed.
    /// </summary>
    private static event Action OnTimerUpdate = () => { };
    
    private static int timersCount = 0;

    public Image Icon
    {
        get { return icon; }
    }

    private static IEnumerator CoUpdateTimer()
    {
        while (timersCount > 0)
        {
            OnTimerUpdate();
            yield return new WaitForSecondsRealtime(1f);
        }
    }

    private void Awake()
    {
        OnTimerUpdate += UpdateTimer;
        StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
        SetTextAndFill(StaminaManager.Instance.Stamina);
        
        // Only the bar that moves the count up from zero starts the coroutine; later bars just
        // subscribe to the shared event.
        bool needStart = timersCount == 0;
        ++timersCount;
        
        if (needStart)
        {
            Game.Instance.StartCoroutine(CoUpdateTimer());
        }
    }
    
    private void OnDestroy()
    {
        if (tween != null)
        {
            tween.Kill();
        }

        StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
        OnTimerUpdate -= UpdateTimer;
        --timersCount;
    }

    private void UpdateTimer()
    {
        // At full stamina the countdown text is blank. Otherwise it shows the remaining time; for
        // example, 1 h 5 min 3 s shows "01:05:03".
        if (StaminaManager.Instance.Stamina >= StaminaManager.Instance.MaxStamina)
            timer.text = string.Empty;
        else
        {
            var time = StaminaManager.Instance.RemainingTime;
            timer.text = string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
        }
    }

    private void OnStaminaChanged(int newValue)
    {
        // Only drops animate, and they show the size of the loss; for example, 10 to 7 plays the
        // animation for 3.
        if (subtract != null && displayValue > newValue)
        {
            subtract.PlaySubtractAnimation(displayValue - newValue);
        }

        if (tween != null)
        {
            tween.Kill();
            tween = null;
        }

        if (Mathf.Abs(newValue - displayValue) <= 1)
            SetTextAndFill(newValue);
        else
            tween = DOTween.To(() => displayValue, v => SetTextAndFill(v),
                newValue, 0.5f).SetEase(Ease.OutCubic).SetUpdate(true)
                .OnKill(() => tween = null);
    }

    private void SetTextAndFill(int newValue)
    {
        displayValue = newValue;
        fuelCount.text = newValue.ToString() + "/" + StaminaManager.Instance.MaxStamina;
        // The fill is the stamina fraction; for example, 7 of 20 gives "7/20" and a fill of 0.35.
        // The timer is refreshed at once instead of waiting for the next shared tick.
        filledBg.fillAmount = (float)newValue / (float)StaminaManager.Instance.MaxStamina;
        UpdateTimer();
    }
}
