/// <summary>
/// Per-level bus stats set only by the constructor: durability, damage, upgrade cost, and the slot
/// names that level unlocks, or null when it adds none.
/// </summary>
public class BusCharacteristics
{
    public BusCharacteristics(int durability, int damage, int upgradeCost, string[] unlockedSlots)
    {
        Durability = durability;
        Damage = damage;
        UpgradeCost = upgradeCost;
        UnlockedSlots = unlockedSlots;
    }

    public int Durability { get; private set; }
    public int Damage { get; private set; }
    public int UpgradeCost { get; private set; }
    public string[] UnlockedSlots { get; private set; }
}
