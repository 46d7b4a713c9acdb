/// <summary>
/// Currency kinds; Count is 2, one past the last currency, Badges.
/// </summary>
public enum InGameCurrencies
{
    None = -1,
    Coins = 0,
    Badges,
            
    Count,
}
