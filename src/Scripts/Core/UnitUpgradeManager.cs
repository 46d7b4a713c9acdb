/*
 * Tracks each human unit's upgrade rank and stat values, loads coin costs per rank from a config
 * dictionary, and persists the records through the save service. LoadItems builds one cost list
 * per human unit and PostLoadItems checks every list's length against the max player level. OnLoad
 * parses records from two parallel strings, then gives any human unit still without a record an
 * empty one. After the Loaded event, UpdateBonuses rebuilds each unit's BonusBattle and raises
 * BonusUpdated. Upgrade spends reserved items and coins, advances the rank, and refreshes that
 * unit's bonus. Init must run first so the Loaded handler is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoModel;
using UnityEngine;

public class UnitUpgradeManager : CommonReader, SaveGame.ISaveable
{
    /// <summary>
    /// Values index the int arrays in UnitUpgradeRecord and BonusVisual. Count is the array length
    /// and not a stat, so adding a type changes the saved record length that Parse checks.
    /// </summary>
    public enum UpgradeType : byte
    {
        Health = 0,
        Melee = 1,
        Ranged = 2,
        Speed = 3,
        Fortune = 4,
        Count = 5
    }

    /// <summary>
    /// Slots checked by HasItemsForLevelUp. GetUpgradeTypeForSlot maps indices 0 to 2 and throws
    /// for any other index.
    /// </summary>
    public const int UpgradeSlotCount = 3;

    /// <summary>
    /// One rank's price. UpgradeLevel is the rank it leads to, numbered from 1 by position in the
    /// config list, and UpgradeCost is the coins charged.
    /// </summary>
    public class UnitUpgradeRequirement
    {
        public UnitUpgradeRequirement(int upgLevel, int cost)
        {
            UpgradeLevel = upgLevel;
            UpgradeCost = cost;
        }

        public int UpgradeLevel { get; private set; }
        public int UpgradeCost { get; private set; }
    }

    /// <summary>
    /// Keyed by human unit type, with each list in ascending UpgradeLevel from 1. ClearLoadedItems
    /// recreates it.
    /// </summary>
    private Dictionary<CreatureTemplate.CreatureType, List<UnitUpgradeRequirement>> requirements;

    /// <summary>
    /// One shared all-zero instance for every unit without info, so changes to its settable
    /// properties show up in all such lookups.
    /// </summary>
    private static readonly BonusBattle EmptyBonusBattle = new BonusBattle();

    /// <summary>
    /// Pairs a unit's saved record with its derived battle bonus. The bonus stays stale until
    /// UpdateBonusBattle runs.
    /// </summary>
    private class UpgradeInfo
    {
        public UpgradeInfo(CreatureTemplate.CreatureType unitId)
        {
            UnitId = unitId;
            UpgradeRecord = new UnitUpgradeRecord();
            BonusBattle = new BonusBattle();
        }

        public CreatureTemplate.CreatureType UnitId { get; private set; }
        public UnitUpgradeRecord UpgradeRecord { get; set; }
        public BonusBattle BonusBattle { get; set; }

        public void UpdateBonusBattle()
        {
            BonusBattle.SetFromUpgradeRecord(UpgradeRecord);
        }
    }

    /// <summary>
    /// Holds a rank plus one absolute value per UpgradeType. GainNextRank replaces these values
    /// rather than adding to them.
    /// </summary>
    public class UnitUpgradeRecord
    {
        private int[] upgrades = new int[(int)UpgradeType.Count];

        public UnitUpgradeRecord()
        {
        }

        public int CurrentRank { get; private set; }
        /// <summary>
        /// Expects "rank v0 v1 v2 v3 v4". For example, "2 10 5 0 1 3" gives rank 2, Health 10,
        /// Melee 5, Ranged 0, Speed 1 and Fortune 3. An empty string throws
        /// IndexOutOfRangeException because values[0] is read before the length check. Non-numeric
        /// tokens make Convert.ToInt32 throw.
        /// </summary>
        public static UnitUpgradeRecord Parse(string s, int saverVersion)
        {
            var record = new UnitUpgradeRecord();
            var values = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            record.CurrentRank = Convert.ToInt32(values[0]);
            if (values.Length != 1 + (int)UpgradeType.Count)
                throw new InvalidOperationException(string.Format("UnitUpgradeRecord.Parse length mismatch, expected {0} but got {1} for version {2}, s: {3}", 
                    1 + (int)UpgradeType.Count, values.Length, saverVersion, s));
            for (int i = 0; i < (int)UpgradeType.Count; i++)
                record.upgrades[i] = Convert.ToInt32(values[i + 1]);
            return record;
        }

        public int GetUpgrade(UpgradeType type)
        {
            return upgrades[(byte)type];
        }

        /// <summary>
        /// Adds one to the rank and overwrites every stat with the combined rank-and-item total
        /// from bonusRankAndItems, which becomes the new stored value.
        /// </summary>
        public void GainNextRank(BonusVisual bonusRankAndItems)
        {
            CurrentRank++;
            for (int i = 0; i < upgrades.Length; i++)
            {
                upgrades[i] = bonusRankAndItems.GetValue((UpgradeType) (byte)i);
            }
        }

        /// <summary>
        /// Writes the format Parse reads, e.g. "2 10 5 0 1 3". It contains no '|', which OnSave
        /// uses to separate records.
        /// </summary>
        public string SaveToString()
        {
            return string.Format("{0} {1}", CurrentRank, string.Join(" ", upgrades.Select(u => u.ToString()).ToArray()));
        }

        /// <summary>
        /// Adds change to a single stat and leaves the rank untouched. A negative change lowers the
        /// stat.
        /// </summary>
        public void DebugChangeStat(RankStorage rankStorage, CreatureTemplate unit, UpgradeType upgradeType, int change)
        {
            upgrades[(byte) upgradeType] += change;
        }
    }

    /// <summary>
    /// Display totals per type. AddRecordBonus overwrites each slot with the record's value, so it
    /// acts as a reset, while AddItemBonus adds on top. Calling them in the other order loses the
    /// item values.
    /// </summary>
    public class BonusVisual
    {
        private int[] bonuses = new int[(int)UpgradeType.Count];

        public int GetValue(UpgradeType type)
        {
            return bonuses[(byte) type];
        }

        public void Clear()
        {
            for (int i = 0; i < bonuses.Length; i++)
                bonuses[i] = 0;
        }

        public void AddRecordBonus(UnitUpgradeRecord record)
        {
            for (int i = 0; i < bonuses.Length; i++)
                bonuses[i] = record.GetUpgrade((UpgradeType) (byte) i);
        }

        /// <summary>
        /// Indices follow UpgradeType: 0 Health, 1 Melee, 2 Ranged, 3 Speed, 4 Fortune.
        /// </summary>
        public void AddItemBonus(CollectableItem item)
        {
            bonuses[0] += item.HealthPoints;
            bonuses[1] += item.Damage;
            bonuses[2] += item.BulletDamage;
            bonuses[3] += item.MoveSpeed;
            bonuses[4] += item.Fortune;
        }
    }

    public class BonusBattle
    {
        public BonusBattle()
        {
        }

        public int Health { get; set; }
        public int MeleeDamage { get; set; }
        public int RangedDamage { get; set; }
        public int MoveSpeedVisual { get; set; }
        public int Agility { get; set; }
        public float MeleeDamageCritChance { get; set; }

        public void SetFromUpgradeRecord(UnitUpgradeRecord record)
        {
            Health = record.GetUpgrade(UpgradeType.Health);
            MeleeDamage = record.GetUpgrade(UpgradeType.Melee);
            RangedDamage = record.GetUpgrade(UpgradeType.Ranged);
            MoveSpeedVisual = record.GetUpgrade(UpgradeType.Speed);
            // Fortune feeds two stats: Agility is three per point and crit chance one percent per
            // point. For example, Fortune 4 gives Agility 12 and crit chance 0.04.
            Agility = record.GetUpgrade(UpgradeType.Fortune) * 3;
            MeleeDamageCritChance = record.GetUpgrade(UpgradeType.Fortune) * 0.01f;
        }
    }

    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check.
    /// </summary>
    public event Action<CreatureTemplate, UnitUpgradeRecord> BonusUpdated = (a, b) => { };

    private Dictionary<CreatureTemplate.CreatureType, UpgradeInfo> infos;

    /// <summary>
    /// Private, so the static instance below is the only one.
    /// </summary>
    private UnitUpgradeManager()
        : base(string.Empty)
    {
    }

    private static UnitUpgradeManager instance = new UnitUpgradeManager();
    public static UnitUpgradeManager Instance { get { return instance; } }

    public static bool UpgradeTypeBiggerIsBetter(UpgradeType type)
    {
        return true;
    }

    public static string GetUpgradeIconSpriteName(UpgradeType upgradeType)
    {
        switch (upgradeType)
        {
            case UpgradeType.Health:
                return "icon_health";
            case UpgradeType.Melee:
                return "icon_melee";
            case UpgradeType.Ranged:
                return "icon_ranged";
            case UpgradeType.Speed:
                return "icon_speed";
            case UpgradeType.Fortune:
                return "icon_fortune";
            default:
                throw new ArgumentException(upgradeType.ToString());
        }
    }

    /// <summary>
    /// Slot 0 is Health, slot 2 is Fortune, and slot 1 is Ranged when the creature has a weapon and
    /// Melee otherwise.
    /// </summary>
    public static UpgradeType GetUpgradeTypeForSlot(int slotIndex, CreatureTemplate creature)
    {
        switch (slotIndex)
        {
            case 0:
                return UpgradeType.Health;
            case 1:
                return creature.Weapon != null ? UpgradeType.Ranged : UpgradeType.Melee;
            case 2:
                return UpgradeType.Fortune;
            default:
                throw new ArgumentException("slotIndex is " + slotIndex);
        }
    }

    /// <summary>
    /// Subscribes to Loaded so bonuses are recomputed after loading. Each call adds another
    /// handler.
    /// </summary>
    public void Init()
    {
        SaveGame.SaveGameService.Instance.Loaded += OnSaveGameLoaded;
    }

    public override void ClearLoadedItems()
    {
        requirements = new Dictionary<CreatureTemplate.CreatureType, List<UnitUpgradeRequirement>>();
    }

    /// <summary>
    /// Needs requirements created by ClearLoadedItems first. Adds one entry per human unit, so a
    /// repeated unit id makes Add throw. For example, "100,250,500" gives levels 1, 2 and 3 costing
    /// 100, 250 and 500 coins. A missing key throws, and int.Parse throws on any empty or
    /// non-numeric entry.
    /// </summary>
    public override bool LoadItems(Dictionary<string, object> dict)
    {
        foreach (CreatureTemplate.CreatureType unitId in UnitsManager.Instance.HumanPeople.Select(t => t.UnitId))
        {
            var currentRequirements = new List<UnitUpgradeRequirement>();
            requirements.Add(unitId, currentRequirements);
            string upgCostWebConfigValue = (string)GetValue(dict, "upgCost_" + unitId.ToString(), null, true);
            if (upgCostWebConfigValue == null)
                throw new InvalidOperationException("Missing webconfig key upgCost_" + unitId);
            var values = Array.ConvertAll(upgCostWebConfigValue.ToString().Split(','), int.Parse);
            for (int i = 0; i < values.Length; i++)
            {
                currentRequirements.Add(new UnitUpgradeRequirement(i + 1, values[i]));
            }
        }
        return true;
    }
    
    /// <summary>
    /// Requiring exactly one cost per rank up to MaxPlayerLevel lets the lookups by CurrentRank + 1
    /// find every rank from 1 up to that level.
    /// </summary>
    public override void PostLoadItems()
    {
        var maxUpgradeLevel = RankStorage.Instance.MaxPlayerLevel;
        foreach (var reqs in requirements.Values)
        {
            if (reqs.Count != maxUpgradeLevel)
                throw new InvalidOperationException("unit upgrade costs length must be equal to " + maxUpgradeLevel);
        }
    }

    /// <summary>
    /// Keys and records come from the same dictionary enumeration, so the i-th key pairs with the
    /// i-th record on load. Only the server saver is written.
    /// </summary>
    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        var keys = string.Join(" ", infos.Keys.Select(k => k.ToString()).ToArray());
        var values = string.Join("|", infos.Values.Select(ui => ui.UpgradeRecord.SaveToString()).ToArray());
        saverServer.SaveItem("UnitUpgradeManager.recordsKeys", keys);
        saverServer.SaveItem("UnitUpgradeManager.recordsValues", values);
    }

    /// <summary>
    /// Must run before OnLoad, which adds into this dictionary.
    /// </summary>
    public void CleanupBeforeOnLoad()
    {
        infos = new Dictionary<CreatureTemplate.CreatureType, UpgradeInfo>();
    }

    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
            var keys = loaderServer.LoadItem("UnitUpgradeManager.recordsKeys", string.Empty).Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            var values = loaderServer.LoadItem("UnitUpgradeManager.recordsValues", string.Empty).Split(new[]{'|'}, StringSplitOptions.RemoveEmptyEntries);
            // Keys and values are matched by index, so a key that fails to parse or is not a human
            // person is skipped along with its value. Fewer values than keys makes values[i]
            // throw, and a repeated key makes Add throw.
            for (int i = 0; i < keys.Length; i++)
            {
                CreatureTemplate.CreatureType unitId;
                if (!CreatureTemplate.ParseUnit(keys[i], out unitId, true))
                    continue;
                if (!UnitsManager.IsHumanPerson(unitId))
                    continue;
                var info = new UpgradeInfo(unitId);
                info.UpgradeRecord = UnitUpgradeRecord.Parse(values[i], SyncManager.Instance.LoadedSaveGameVersion);
                infos.Add(unitId, info);
            }

            // Units absent from the save get rank 0 with all stats zero.
            foreach (var humanPerson in UnitsManager.Instance.HumanPeople)
            {
                if (!infos.ContainsKey(humanPerson.UnitId))
                    infos.Add(humanPerson.UnitId, new UpgradeInfo(humanPerson.UnitId));
            }
    }
    private void OnSaveGameLoaded()
    {
        UpdateBonuses();
    }
    
    /// <summary>
    /// Returns null for units without info. GetRequirement, GetNextRequirement and Upgrade use the
    /// result directly, so they need a unit that has info.
    /// </summary>
    public UnitUpgradeRecord GetRecord(CreatureTemplate.CreatureType unitId)
    {
            if (!infos.ContainsKey(unitId))
            {
                return null;
            }

            return infos[unitId].UpgradeRecord;
    }

    /// <summary>
    /// Maxed means no requirement exists for the next rank. With three costs, rank 3 looks for
    /// level 4, finds none and returns true. A unit with no record also counts as maxed.
    /// </summary>
    public bool IsMaxLevelReached(CreatureTemplate.CreatureType unitId)
    {
        var record = GetRecord(unitId);
        if (record == null)
            return true;
        return requirements[unitId].All(requirement => requirement.UpgradeLevel != record.CurrentRank + 1);
    }

    /// <summary>
    /// First throws when no next rank exists, so callers check IsMaxLevelReached beforehand, as
    /// HasResourcesForPersonUpgrade does.
    /// </summary>
    public UnitUpgradeRequirement GetRequirement(CreatureTemplate.CreatureType unitId)
    {
        var record = GetRecord(unitId);
        return requirements[unitId].First(i => i.UpgradeLevel == record.CurrentRank + 1);
    }

    /// <summary>
    /// Looks two ranks ahead and yields null past the last rank.
    /// </summary>
    public UnitUpgradeRequirement GetNextRequirement(CreatureTemplate.CreatureType unitId)
    {
        var record = GetRecord(unitId);
        return requirements[unitId].FirstOrDefault(i => i.UpgradeLevel == record.CurrentRank + 2);
    }

    /// <summary>
    /// Checks no coins, items or rank limit itself; HasResourcesForPersonUpgrade covers those. The
    /// requirement is found before GainNextRank raises CurrentRank. The items and visual totals are
    /// read before RemoveItems clears the reservation, which is why the items are copied with
    /// ToList.
    /// </summary>
    public void Upgrade(CreatureTemplate.CreatureType unitId, UnitReservedItems reservedItems)
    {
        var record = GetRecord(unitId);
        var requirement = requirements[unitId].First(i => i.UpgradeLevel == record.CurrentRank + 1);
        var items = reservedItems.GetItems(unitId).ToList();
        var bonusRankAndItems = reservedItems.GetBonusRankAndItemsVisual(unitId);
        record.GainNextRank(bonusRankAndItems);
        reservedItems.RemoveItems(unitId);

        foreach (var item in items.Where(i => i != null))
        {
            ItemStorage.Instance.RemoveItem(item.Id, 1);
        }
        MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, requirement.UpgradeCost);
        UpdateBonus(infos[unitId]);
        TutorialStorage.Instance.UpdateTutorial("tutorialUnitsUpgrade", 0);
    }

    private void UpdateBonuses()
    {
            foreach (var bonus in infos)
            {
                UpdateBonus(bonus.Value);
            }
    }

    /// <summary>
    /// Rebuilds the battle bonus from the record before notifying listeners, so handlers see
    /// current values.
    /// </summary>
    private void UpdateBonus(UpgradeInfo info)
    {
        CreatureTemplate creature = UnitsManager.Instance.GetCreature(info.UnitId);

        info.UpdateBonusBattle();
        BonusUpdated(creature, info.UpgradeRecord);
    }

    /// <summary>
    /// Adds the stored upgrade to the creature's base value. For example, base 100 with a stored 10
    /// gives 110. With no record the bonus is 0.
    /// </summary>
    public int GetRankValue(CreatureTemplate creature, UpgradeType upgradeType)
    {
        int baseValue = creature.GetUpgradeableValue(upgradeType);
        var record = GetRecord(creature.UnitId);
        int bonus = 0;
        if (record != null)
            bonus = record.GetUpgrade(upgradeType);
        return baseValue + bonus;
    }

    public BonusBattle GetBonusBattle(CreatureTemplate.CreatureType creatureType)
    {
        UpgradeInfo info;
        return infos.TryGetValue(creatureType, out info) ? info.BonusBattle : EmptyBonusBattle;
    }

    public void DebugChangeStat(CreatureTemplate.CreatureType unitId, UpgradeType upgradeType, int change)
    {
        UpgradeInfo info = infos[unitId];
        CreatureTemplate creature = UnitsManager.Instance.GetCreature(unitId);

        info.UpgradeRecord.DebugChangeStat(RankStorage.Instance, creature, upgradeType, change);
        UpdateBonus(info);
    }

    /// <summary>
    /// A slot passes if any inventory item has a nonzero value for that slot's type or an item is
    /// already reserved there. One inventory item can satisfy several slots.
    /// </summary>
    public bool HasItemsForLevelUp(CreatureTemplate.CreatureType unitId, ItemStorage itemStorage)
    {
        var allIventoryItems = itemStorage.AvailableInventory.ToList();
        CreatureTemplate creature = UnitsManager.Instance.GetCreature(unitId);

        for (int i = 0; i < UpgradeSlotCount; i++)
        {
            var upgradeType = GetUpgradeTypeForSlot(i, creature);
            bool hasItems = allIventoryItems.Any(item => item.Item.GetValue(upgradeType) != 0);
            if (!hasItems && itemStorage.UnitReservedItems.GetItem(unitId, i) == null)
                return false;
        }
        return true;
    }

    /// <summary>
    /// The rank-limit test comes first because GetRequirement throws when no next rank exists.
    /// After that the bus level must reach the next rank's level, coins must cover its cost, and
    /// every slot needs items.
    /// </summary>
    public bool HasResourcesForPersonUpgrade(CreatureTemplate.CreatureType unitId)
    {
        bool isMax = IsMaxLevelReached(unitId);
        if (isMax)
            return false;
        var requirement = GetRequirement(unitId);
        bool heroNotHighEnough = BusManager.Instance.Level < requirement.UpgradeLevel;
        if (heroNotHighEnough)
            return false;
        bool hasEnoughCoins = MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins) >= requirement.UpgradeCost;
        if (!hasEnoughCoins)
            return false;
        bool hasItems = HasItemsForLevelUp(unitId, ItemStorage.Instance);
        if (!hasItems)
            return false;
        return true;
    }
}
