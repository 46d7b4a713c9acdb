/*
 * Sorted map from currency to amount, filled with a zero entry for each currency in
 * MoneyManager.AllCurrencies.
 */
using System.Collections.Generic;

public class InGameCurrenciesList : SortedList<InGameCurrencies, int>
{
    public InGameCurrenciesList()
    {
        Clear();
    }

    /// <summary>
    /// Hides rather than overrides the base method, so Clear called through a SortedList reference
    /// empties the map without refilling it.
    /// </summary>
    public new void Clear()
    {
        base.Clear();
        foreach (InGameCurrencies key in MoneyManager.AllCurrencies)
        {
            Add(key, 0);
        }
    }
}
