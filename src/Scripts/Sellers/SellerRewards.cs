/*
 * Picks three seller rewards at random from the reward types given at construction, drawing
 * without replacement so each list entry is used at most once. Each drawn type becomes a Reward
 * through the matching manager singleton. A separate static list answers which types are allowed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SellerRewards {
	/// <summary>
	/// Fixed set read only by IsRewardTypeAllowed; GenerateRewards draws from the constructor list
	/// instead.
	/// </summary>
	static readonly List<ChestPlace.ChestType> AllowedRewards = new List<ChestPlace.ChestType>() {
		ChestPlace.ChestType.Items,
		ChestPlace.ChestType.CarPart,
		ChestPlace.ChestType.Stamina,
		ChestPlace.ChestType.Pack,
	};

	readonly List<ChestPlace.ChestType> availableRewards;

	public SellerRewards(List<ChestPlace.ChestType> availableRewards) {
		this.availableRewards = availableRewards;
	}

	public static bool IsRewardTypeAllowed(ChestPlace.ChestType type) {
		return AllowedRewards.Contains(type);
	}

	public List<Reward> GenerateRewards() {
		var rewards = new List<Reward>(3);
		// Three draws without replacement need at least three entries, so a shorter list throws
		// instead of yielding fewer rewards.
		if (availableRewards.Count < 3) {
			var message = string.Format("Haven't enough items for generate seller reward. Need: {0}; Have {1}",
				3, availableRewards.Count);
			throw new System.Exception(message);
		}

		// Working copy, so removals leave the held list intact and every call starts from the full
		// set. Example: [Items, Items, Pack, Stamina] can give two Items rewards, because
		// duplicate entries are separate draws.
		var availableRewardsAfterRemoving = new List<ChestPlace.ChestType>(availableRewards);
		for (int i = 0; i < 3; ++i) {
			// Unity's integer Random.Range excludes the upper bound, so index stays valid as the
			// copy shrinks.
			int index = Random.Range(0, availableRewardsAfterRemoving.Count);
			var rewardType = availableRewardsAfterRemoving[index];
			availableRewardsAfterRemoving.RemoveAt(index);

			Reward newReward;

			switch (rewardType) {
				case ChestPlace.ChestType.Items: {
					// Items already picked earlier in this call; the query is lazy and reads
					// rewards as it stands when GetRandomItem enumerates it.
					var existingItems = rewards.Where(r => r.RewardType == ChestPlace.ChestType.Items).Select(r => r.Item);
					var item = ItemStorage.Instance.GetRandomItem(existingItems, false);
					newReward = new Reward(item);
					break;
				}
				case ChestPlace.ChestType.CarPart: {
					var existingParts = rewards.Where(r => r.RewardType == ChestPlace.ChestType.CarPart).Select(r => r.CarPart);
					CarPartId carPartId = CarPartsManager.Instance.GetRandomDetail(existingParts);
					var carPart = CarPartsManager.Instance.GetCarPartInfo(carPartId, true);
					newReward = new Reward(carPart);
					break;
				}
				case ChestPlace.ChestType.Stamina: {
					StaminaManager.StaminaDrop item = StaminaManager.Instance.GetRandomStaminaDrop();
					newReward = new Reward(item);
					break;
				}
				case ChestPlace.ChestType.Pack: {
					int count = 1;
					const string packName = "shop_box1";
					int packCost = SellerManager.Instance.PackCoinsCost;
					var packInfo = new Reward.PackRewardInfo(packName, count, packCost);
					newReward = new Reward(packInfo);
					break;
				}
				case ChestPlace.ChestType.Badges: {
					const InGameCurrencies currency = InGameCurrencies.Badges;
					const int count = 1;
					int cost = SellerManager.Instance.BadgesCoinsCost;
					var badgesInfo = new Reward.CurrencyRewardInfo(currency, count, cost);
					newReward = new Reward(badgesInfo);
					break;
				}
				default:
					throw new System.InvalidOperationException(rewardType.ToString());
			}

			rewards.Add(newReward);
		}
		return rewards;
	}
}
