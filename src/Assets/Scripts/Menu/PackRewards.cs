/*
 * PackRewards builds the contents of a pack from the cargo's per-type weights. It draws four
 * rewards by weight, zeroing the weight of types that can't currently be given. It then makes sure
 * a rare item is among them and adds one common fuel reward. The five results are shuffled before
 * they are returned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PackRewards
{
    /// <summary>
    /// Five rewards in total: four drawn by weight plus the fuel reward added at the end.
    /// </summary>
    private const int RewardsCount = 5;

    private static readonly System.Collections.Generic.List<ChestPlace.ChestType> AllowedRewards =
        new System.Collections.Generic.List<ChestPlace.ChestType>
        {
            ChestPlace.ChestType.Items,
            ChestPlace.ChestType.CarPart,
            ChestPlace.ChestType.Paint,
            ChestPlace.ChestType.Buff,
            ChestPlace.ChestType.Stamina
        };

    private Shop.CargoInfo cargoInfo;

    public PackRewards(Shop.CargoInfo cargoInfo)
    {
        this.cargoInfo = cargoInfo;
    }

    public static bool IsRewardTypeAllowed(ChestPlace.ChestType type)
    {
        return AllowedRewards.Contains(type);
    }

    public List<Reward> GenerateRewards()
    {
        var rewards = new List<Reward>(RewardsCount);

        // A copy, so zeroing weights for unavailable types leaves cargoInfo.Weights unchanged.
        var info = new System.Collections.Generic.SortedList<ChestPlace.ChestType, int>(cargoInfo.Weights);
        if (!BuffManager.Instance.IsFeatureAvailable) {
            info[ChestPlace.ChestType.Buff] = 0;
        }
        if (!PaintManager.Instance.CanReservePaint()) {
            info[ChestPlace.ChestType.Paint] = 0;
        }

        for (int i = 0; i < 4; i++) {
            // Picks one type using the key and weight at each index of the sorted copy, so zeroed
            // types take part with weight 0.
            var chest = DropManager.GenerateDrop(info.Count, index => info.Keys[index], index => info.Values[index]);
            Reward reward;

            switch (chest)
            {
                case ChestPlace.ChestType.Buff:
                    var type = BuffManager.Instance.GetRandomBuffType();
                    reward = new Reward(BuffManager.Instance.GetBuffInfo(type));
                    break;
                case ChestPlace.ChestType.CarPart:
                    var part = CarPartsManager.Instance.GetRandomDetail();
                    reward = new Reward(CarPartsManager.Instance.GetCarPartInfo(part));
                    break;
                case ChestPlace.ChestType.Paint:
                    // Reserves one paint for this reward. Once no more can be reserved, later
                    // draws stop picking Paint. The reward carries Paint.none, which the Paint
                    // setter can later replace once.
                    PaintManager.Instance.TryReserveToUnlock(1);
                    if (!PaintManager.Instance.CanReservePaint()) {
                        info[ChestPlace.ChestType.Paint] = 0;
                    }
                    reward = new Reward(PaintManager.Paint.none);
                    break;
                case ChestPlace.ChestType.Items:
                    reward = new Reward(ItemStorage.Instance.GetRandomItem());
                    break;
                case ChestPlace.ChestType.Badges:
                    reward = GetBadgeReward();
                    break;
                default:
                    throw new System.InvalidOperationException(chest.ToString());
            }

            rewards.Add(reward);
        }

        // Runs on the four drawn rewards before fuel is added, which is what its RewardsCount - 1
        // check expects.
        EnsureRareItem(rewards);
        rewards.Add(GetFuelReward());

        // Sorting by random keys shuffles the order, so the fuel reward is not always last.
        return rewards.OrderBy(r => Random.Range(0, int.MaxValue)).ToList();
    }

    private Reward GetBadgeReward()
    {
        // The config value is read as "min-max". For example, "3-7" gives Random.Range(3, 8),
        // which is 3 to 7 inclusive because the integer upper bound is exclusive.
        var range = System.Array.ConvertAll(WebConfigParams.Instance.MilitaryPackBadgesCount.Split(new[] { '-' }, System.StringSplitOptions.RemoveEmptyEntries), int.Parse);
        int badgesCount = Random.Range(range[0], range[1] + 1);
        return new Reward(new Reward.CurrencyRewardInfo(InGameCurrencies.Badges, badgesCount, 1));
    }

    private Reward GetFuelReward()
    {
        return new Reward(StaminaManager.Instance.GetStaminaDrop(StaminaManager.StaminaDropType.Common));
    }

    /// <summary>
    /// If no rare item was drawn, one reward is swapped for a random rare item. It prefers an
    /// existing item reward, chosen at random if there are several. Only when there are no item
    /// rewards is any reward replaced.
    /// </summary>
    private void EnsureRareItem(List<Reward> rewards)
    {
        if (rewards.Count != RewardsCount - 1) {
            throw new System.Exception(string.Format("Rewards count is not {0}", RewardsCount));
        }

        bool hasRareItem = rewards.Any(r => r.RewardType == ChestPlace.ChestType.Items && r.Item.Type == ItemType.RareItem);

        if (hasRareItem) {
            return;
        }

        var itemReward = rewards.Where(r => r.RewardType == ChestPlace.ChestType.Items).ToList();

        Reward rewardToReplace;
        if (itemReward.Count == 0) {
            rewardToReplace = rewards[Random.Range(0, rewards.Count)];
        } else if (itemReward.Count == 1) {
            rewardToReplace = itemReward[0];
        } else {
            rewardToReplace = itemReward[Random.Range(0, itemReward.Count)];
        }

        var itemToAdd = new Reward(ItemStorage.Instance.GetRandomItem(null, true));

        ReplaceReward(rewards, rewardToReplace, itemToAdd);
    }

    private void ReplaceReward(List<Reward> rewards, Reward oldReward, Reward newReward)
    {
        var index = rewards.IndexOf(oldReward);

        // Replacing a Paint reward releases the one reservation taken when it was drawn.
        if (oldReward.RewardType == ChestPlace.ChestType.Paint) {
            PaintManager.Instance.CancelReserve(1);
        }

        Debug.LogFormat("Replaced reward type {0} with {1}", oldReward.RewardType, newReward.RewardType);
        rewards[index] = newReward;
    }
}
