/// <summary>
/// Item rarity, set explicitly to 0 for common and 1 for rare.
/// </summary>
public enum ItemType
{
    CommonItem = 0,
    RareItem = 1
}
