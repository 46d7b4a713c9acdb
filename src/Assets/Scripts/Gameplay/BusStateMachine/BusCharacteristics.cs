/*
 * Loads bus upgrade levels from config sections named BusUpgrade_1, BusUpgrade_2 and so on into a
 * singleton table keyed by level. After loading, it checks that there is exactly one entry for
 * each player level up to RankStorage's MaxPlayerLevel.
 */
using System;
using System.Collections.Generic;

public class BusCharacteristicsStorage : CommonReader
{
    private static BusCharacteristicsStorage instance = new BusCharacteristicsStorage();

    private SortedList<int, BusCharacteristics> levels;

    public BusCharacteristicsStorage() : base(string.Empty)
    {
        levels = new SortedList<int, BusCharacteristics>();
    }

    public static BusCharacteristicsStorage Instance
    {
        get { return instance; }
    }

    public BusCharacteristics GetCharacteristics(int level)
    {
        if (levels.ContainsKey(level))
            return levels[level];

        // Unknown levels, including 0 and anything past the last loaded one, throw rather than
        // returning null.
        throw new Exception("Not found bus characteristics for level: " + level);
    }

    public override void ClearLoadedItems()
    {
        levels.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        int index = 1;

        // Reads consecutive indices until GetValues returns null, so a gap ends loading: with
        // sections 1, 2 and 4, only levels 1 and 2 load. The third argument is true only for the
        // first section.
        while(true)
        {
            var values = GetValues(dict, "BusUpgrade_" + index, index == 1);

            if (values == null)
                break;

            var durability = Convert.ToInt32(values["durability"]);
            var damage = Convert.ToInt32(values["damage"]);
            var upgradeCost = Convert.ToInt32(values["upgradeCost"]);
            string[] unlockedSlots = null;
            string unlockedSlotsStr = null;

            // SlotAdded is optional; a missing or empty value leaves UnlockedSlots null, while a
            // value of only spaces gives an empty array.
            if (values.ContainsKey("SlotAdded"))
            {
                unlockedSlotsStr = values["SlotAdded"].ToString();
            }

            if (!string.IsNullOrEmpty(unlockedSlotsStr))
            {
                unlockedSlots = unlockedSlotsStr.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            }

            var characteristics = new BusCharacteristics(durability, damage, upgradeCost, unlockedSlots);

            levels.Add(index, characteristics);
            index++;
        }

        return true;
    }

    public override void PostLoadItems()
    {
        var maxPlayerLevel = RankStorage.Instance.MaxPlayerLevel;

        // With MaxPlayerLevel 10, exactly BusUpgrade_1 to BusUpgrade_10 must have loaded.
        if (levels.Count != maxPlayerLevel)
            throw new InvalidOperationException("BusUpgrade levels length must be equal to " + maxPlayerLevel);
    } 
}
