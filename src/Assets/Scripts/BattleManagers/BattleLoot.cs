/*
 * Spawns loot when right-team units die in campaign mode. Each kill in a battle in progress has a
 * 25% chance, and a drop is either water, paced by battle time, or an item drawn by weight from a
 * pool parsed in Awake from the mission's in-battle reward string. The kill event is hooked only
 * while the component is enabled, and the loot effect appears near the dead unit. The mission
 * reward computed by MissionsStorage is also stored here on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleLoot : MonoBehaviour
{
    public enum InBattleItemType
    {
        Fuel, //stamina
        Coins,
        Water,
        Rage
    }

    /// <summary>
    /// One reward kind: RemainingDropCount goes down on each pick, and at 0 the item leaves the
    /// draw.
    /// </summary>
    public class InBattleItem
    {
        public InBattleItemType Type { get; set; }
        public int RemainingDropCount { get; set; }
        public int AmountPerDrop { get; set; }
        public int ChanceWeight { get; set; }
    }

    public class InBattleItemsPool
    {
        private List<InBattleItem> pool = new List<InBattleItem>();

        /// <summary>
        /// Entries are separated by ';' and each is "name count amount weight" split on spaces;
        /// e.g. "coins 5 10 3;stamina 2 1 1" gives a coins item dropping 10 five times with weight
        /// 3, plus a stamina item. Only stamina, coins and water are matched, ignoring case. Any
        /// other name, a part count other than 4, or a non-integer field logs a warning and skips
        /// just that entry.
        /// </summary>
        public void Init(string inBattleRewardString)
        {
            // Clearing first makes a repeated Init replace the pool instead of extending it.
            pool.Clear();
            var rawRewards = inBattleRewardString.Split( new []{ ';' }, StringSplitOptions.RemoveEmptyEntries );
            foreach (var rawReward in rawRewards)
            {
                var values = rawReward.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length != 4)
                {
                    Debug.LogWarning("in battle reward parsing failed: " + rawReward);
                    continue;
                }
                
                var item = new InBattleItem();

                if (values[0].Equals("stamina", StringComparison.InvariantCultureIgnoreCase))
                {
                    item.Type = InBattleItemType.Fuel;
                }
                else if (values[0].Equals("coins", StringComparison.InvariantCultureIgnoreCase))
                {
                    item.Type = InBattleItemType.Coins;
                }
                else if (values[0].Equals("water", StringComparison.InvariantCultureIgnoreCase))
                {
                    item.Type = InBattleItemType.Water;
                }
                else
                {
                    Debug.LogWarning("in battle reward, unknown item: " + values[0]);
                    continue;
                }
                
                int remainingDropCount;
                if (!int.TryParse(values[1], out remainingDropCount))
                {
                    Debug.LogWarning("in battle reward parsing failed: " + rawReward);
                    continue;
                }
                
                int amountPerDrop;
                if (!int.TryParse(values[2], out amountPerDrop))
                {
                    Debug.LogWarning("in battle reward parsing failed: " + rawReward);
                    continue;
                }
                
                int chanceWeight;
                if (!int.TryParse(values[3], out chanceWeight))
                {
                    Debug.LogWarning("in battle reward parsing failed: " + rawReward);
                    continue;
                }

                item.RemainingDropCount = remainingDropCount;
                item.AmountPerDrop = amountPerDrop;
                item.ChanceWeight = chanceWeight;
                pool.Add(item);
            }
        }

        public void Clear()
        {
            pool.Clear();
        }

        public InBattleItem GetItem()
        {
            // Where is lazy and is enumerated twice below; counts do not change between the two
            // passes, so both see the same items.
            var availablePool = pool.Where(i => i.RemainingDropCount > 0);
            var weightSum = 0;
            foreach (var item in availablePool)
            {
                weightSum += item.ChanceWeight;
            }

            // Weighted pick: with weights 3 and 1 the sum is 4, and Range(0, 4) returns 0 to 3.
            // Values 0 to 2 pick the first item and 3 picks the second.
            var rnd = UnityEngine.Random.Range(0, weightSum);
            var temp = 0;
            foreach (var item in availablePool)
            {
                temp += item.ChanceWeight;
                if (rnd < temp)
                {
                    item.RemainingDropCount--;
                    return item;
                }
            }

            // Reached when no item has drops left or all weights are 0, since Range(0, 0) gives 0
            // and 0 < 0 fails.
            return null;
        }
    }

    /// <summary>
    /// Water drops given so far, compared with elapsed time in GetRandomInBattleItem.
    /// </summary>
    private int waterDropCount;
    private InBattleItemsPool inBattleItemsPool = new InBattleItemsPool();
    /// <summary> need for reusing water item</summary>
    private InBattleItem tempWaterItem = new InBattleItem();

    public MissionsStorage.ActualMissionReward ActualMissionItemsReward { get; private set; }

    private void Awake()
    {
        inBattleItemsPool.Init( GameController.Settings.Mission.InBattleReward );
    }

    private void OnEnable()
    {
        Events.Instance.UnitKilled += OnUnitKilled;
    }

    private void OnDisable()
    {
        Events.Instance.UnitKilled -= OnUnitKilled;
    }

    private void OnUnitKilled(CommonUnitBehaviour unit)
    {
        // Only right-team units killed in Campaign mode can drop loot.
        if (GameController.Settings.Mode == GameController.Mode.Campaign && unit.Team == UnitTeam.Right)
        {
            SpawnBattleLoot(unit);
        }
    }
    
    public void CalcActualMissionReward(MissionInfo mission)
    {
        ActualMissionItemsReward = MissionsStorage.Instance.CalcActualMissionReward(mission);
    }

    private void SpawnBattleLoot(CommonUnitBehaviour unit)
    {
        var controller = GameController.Instance;
        // Kills after the battle has left the InProgress state give nothing.
        if (controller.BattleState != GameController.BattleStateEnum.InProgress)
        {
            return;
        }
        
        var reward = GetRandomInBattleItem( unit );
        if (reward == null)
        {
            return;
        }
        
        var loot = Instantiate(controller.BattleEffects.FxLoot);
        loot.Init(reward.Type, reward.AmountPerDrop);
        // The offset is an integer from -8 to 7 on X and Z, because the int overload of Range
        // excludes its max.
        loot.transform.position = unit.XYZ + new Vector3(UnityEngine.Random.Range(-8, 8), 0, UnityEngine.Random.Range(-8, 8));
    }

    private InBattleItem GetRandomInBattleItem(CommonUnitBehaviour unit)
    {
        const int chance = 25;
        // Range(0, 100) gives 0 to 99, so 25 of 100 values pass and 75% of kills drop nothing.
        if(UnityEngine.Random.Range(0, 100) >= chance)
        {
            return null;
        }

        var mission = GameController.Settings.Mission;
        var battleDurationInSeconds = (int)GameController.Instance.BattleDuration;
        // Water needs the unit in the clickable zone, and elapsed whole seconds over
        // WaterDropInterval must be at least the water drops given so far. The first drop is
        // allowed at once, and with an interval of 30 the third needs 60 s.
        if (unit.InClickableZone && battleDurationInSeconds / mission.WaterDropInterval >= waterDropCount)
        {
            waterDropCount++;
            // The same instance is overwritten for every water drop; SpawnBattleLoot reads its
            // fields at once.
            tempWaterItem.Type = InBattleItemType.Water;
            tempWaterItem.AmountPerDrop = mission.WaterPerDrop;
            return tempWaterItem;
        }
        
        // Otherwise the weighted pool decides, and it can return null.
        return inBattleItemsPool.GetItem();
    }
}
