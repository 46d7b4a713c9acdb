/*
 * Shows a price in one in-game currency and colors it by whether the player's balance covers it.
 * The component subscribes to the MoneyManager change event for that currency, and recolors on
 * every change. The subscribed flag pairs each subscription with exactly one removal, so repeated
 * SetCost calls and enable/disable cycles never double-subscribe. Unsubscribe reads
 * currentCurrency, so a currency switch must detach the old handler before the field is
 * overwritten.
 */
using UnityEngine;

public class CostNameplate : MonoBehaviour
{
    private TextV2 text;
    private int cost;
    private bool subscribed;

    /// <summary>
    /// None means no currency is set yet, and Subscribe and Unsubscribe do nothing while it holds.
    /// </summary>
    private InGameCurrencies currentCurrency = InGameCurrencies.None;

    public void SetCost(InGameCurrencies currency, int value)
    {
        if (currentCurrency != currency && currentCurrency != InGameCurrencies.None)
        {
            Unsubscribe();
        }

        currentCurrency = currency;
        Subscribe();

        this.cost = value;
        GetText().text = FxMoneyFormatter.FormatMoney(cost, false);

        // When disabled, no color is applied here; OnEnable only resubscribes, so the color is set
        // by the next currency change.
        if (enabled)
        {
            UpdateColor();
        }
    }

    private void OnEnable()
    {
        Subscribe();
    }

    private void OnDisable()
    {
        Unsubscribe();
    }

    private void OnDestroy()
    {
        Unsubscribe();
    }

    private void Subscribe()
    {
        if (this.currentCurrency != InGameCurrencies.None && !subscribed)
        {
            MoneyManager.Instance.CurrencyChanged[this.currentCurrency] += OnCurrencyChanged;
            subscribed = true;
        }
    }

    private void Unsubscribe()
    {
        if (this.currentCurrency != InGameCurrencies.None && subscribed)
        {
            MoneyManager.Instance.CurrencyChanged[this.currentCurrency] -= OnCurrencyChanged;
            subscribed = false;
        }
    }

    private TextV2 GetText()
    {
        // Looks up the TextV2 on this object once and reuses it.
        return text ?? (text = GetComponent<TextV2>());
    }

    private void OnCurrencyChanged(int current, int delta)
    {
        UpdateColor();
    }

    private void UpdateColor()
    {
        // The check is inclusive: a cost of 100 with a balance of 100 shows the currency's own
        // color, and a balance of 99 shows the insufficient color.
        var color = cost <= MoneyManager.Instance.CurrencyAmount(currentCurrency) ?
            Colors.InGameCurrenciesColors[this.currentCurrency] :
            Colors.MoneyTextInsufficient;

        GetText().color = color;
    }
}
