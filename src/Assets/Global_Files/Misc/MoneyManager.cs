/*
 * Tracks a balance per currency, part of which can sit in a stash: amounts already counted in the
 * total but not yet shown. CurrencyAmount, the visible balance, is the total minus the stash.
 * Adding, removing and releasing from the stash call the currency's CurrencyChanged handler with
 * the new visible amount and a delta. Init must run first, since it adds one handler per currency
 * and hooks the scene change that releases the stash.
 */
using SaveGame;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MoneyManager: ISaveable
{
    private static MoneyManager instance = new MoneyManager();
    private InGameCurrenciesList currencies = new InGameCurrenciesList();
    private InGameCurrenciesList currenciesStash = new InGameCurrenciesList();
    private SortedList<InGameCurrencies, Action<int, int>> currencyChangedEvents = new SortedList<InGameCurrencies, Action<int, int>>();

    private MoneyManager()
    {
    }

    public static MoneyManager Instance
    {
        get
        {
            return MoneyManager.instance;
        }
    }

    /// <summary>
    /// Yields each enum value from Coins up to, but not including, Count.
    /// </summary>
    public static IEnumerable<InGameCurrencies> AllCurrencies
    {
        get
        {
            InGameCurrencies i = InGameCurrencies.Coins;
            while (i < InGameCurrencies.Count)
            {
                yield return i;
                i = (InGameCurrencies)((int)i + 1);
            }
        }
    }

    public SortedList<InGameCurrencies, Action<int, int>> CurrencyChanged
    {
        get
        {
            return this.currencyChangedEvents;
        }
    }

    public int CurrencyAmount(InGameCurrencies currency)
    {
        return this.currencies[currency] - this.currenciesStash[currency];
    }

    public void Init()
    {
        Game.Instance.SceneControllerChanged += c =>
        {
            foreach (KeyValuePair<InGameCurrencies, int> keyValuePair in this.currenciesStash)
                this.AddCurrencyFromStash(keyValuePair.Key, keyValuePair.Value);
        };
        using (IEnumerator<InGameCurrencies> enumerator = MoneyManager.AllCurrencies.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                InGameCurrencies current = enumerator.Current;
                // No-op handlers are added so the handler lookups in the add and remove methods
                // find an entry for every currency. Callers replace or combine them through
                // CurrencyChanged.
                this.currencyChangedEvents.Add(current, (a, b) =>
                {
                });
            }
        }
    }

    void SaveGame.ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        foreach (InGameCurrencies allCurrency in MoneyManager.AllCurrencies)
            saverServer.SaveItem(string.Format("MoneyManager.{0}_acc", (object)allCurrency.ToString().ToLower()), this.currencies[allCurrency]);
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        this.currencies.Clear();
        this.currenciesStash.Clear();
    }

    void SaveGame.ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        foreach (InGameCurrencies allCurrency in MoneyManager.AllCurrencies)
            this.currencies[allCurrency] = loaderServer.LoadItem(string.Format("MoneyManager.{0}_acc", (object)allCurrency.ToString().ToLower()), 0);
    }

    public void AddCurrency(InGameCurrencies currency, int amount)
    {
        if (amount == 0)
            return;
        if (amount < 0)
            throw new InvalidOperationException();
        // Clamps so the total stops at int.MaxValue. With a total of 2,147,483,600, adding 100
        // adds only 47.
        if (amount > int.MaxValue - this.currencies[currency])
            amount = int.MaxValue - this.currencies[currency];
        this.currencies[currency] += amount;
        this.currencyChangedEvents[currency](this.CurrencyAmount(currency), amount);
    }

    public void RemoveCurrency(InGameCurrencies currency, int amount)
    {
        if (amount == 0)
            return;
        // The limit is the total, which includes stashed amounts, not the visible balance.
        if (amount < 0 || amount > this.currencies[currency])
            throw new InvalidOperationException();
        this.currencies[currency] -= amount;
        this.currencyChangedEvents[currency](this.CurrencyAmount(currency), -amount);
    }

    public void AddCurrencyToStash(InGameCurrencies currency, int amount)
    {
        if (amount > int.MaxValue - this.currencies[currency])
            amount = int.MaxValue - this.currencies[currency];
        // Raising total and stash together leaves the visible balance unchanged, so no handler is
        // called.
        this.currencies[currency] += amount;
        this.currenciesStash[currency] += amount;
    }

    public void AddCurrencyFromStash(InGameCurrencies currency, int amount)
    {
        if (amount == 0)
            return;
        // Releases at most what is stashed. With 50 stashed and 80 requested, a warning is logged,
        // the stash drops to 0 and the visible balance rises by 50, while the handler receives 80
        // as the delta.
        int num = Mathf.Min(this.currenciesStash[currency], amount);
        if (amount > this.currenciesStash[currency])
            Debug.LogWarning((object)string.Format("MoneyManager.AddCurrencyFromStash: not enough {0} in stash, requested {1}, in stash {2}", (object)currency, (object)amount, (object)this.currenciesStash[currency]));
        this.currenciesStash[currency] -= num;
        this.currencyChangedEvents[currency](this.CurrencyAmount(currency), amount);
    }
}
