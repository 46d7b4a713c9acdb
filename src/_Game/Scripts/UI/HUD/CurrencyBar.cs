/*
 * Shows the amount of one serialized currency and follows MoneyManager's change event for that
 * currency. Changes of one or less are written at once. Larger jumps count the shown number toward
 * the new value over half a second.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyBar : MonoBehaviour
{
    [SerializeField]
    private TextV2 counter;

    [SerializeField]
    private Image icon;

    [SerializeField]
    private InGameCurrencies currency;

    private int displayValue;

    private Tweener tween;

    public Image Icon
    {
        get { return icon; }
    }

    private void Start()
    {
        MoneyManager.Instance.CurrencyChanged[currency] += OnCurrencyChanged;
        SetText(MoneyManager.Instance.CurrencyAmount(currency));
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref tween);
        MoneyManager.Instance.CurrencyChanged[currency] -= OnCurrencyChanged;
    }

    /// <summary>
    /// Any running count is killed first so that two tweens never write the text at once. For
    /// example, going from 100 to 250 tweens through the values in between with an OutCubic ease,
    /// while 100 to 101 sets the text directly.
    /// </summary>
    private void OnCurrencyChanged(int newValue, int delta)
    {
        TweenUtils.KillAndNull(ref tween);
        if (Mathf.Abs(newValue - displayValue) <= 1)
            SetText(newValue);
        else
            tween = DOTween.To(() => displayValue, v => SetText(v),
                newValue, 0.5f).SetEase(Ease.OutCubic).OnKill(() => tween = null);
    }

    private void SetText(int newValue)
    {
        // displayValue is the number currently on screen, and it is where the next tween starts
        // from.
        displayValue = newValue;
        counter.text = FxMoneyFormatter.FormatMoney(newValue, false);
    }
}
