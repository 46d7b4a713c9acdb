using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Where a bought assistant pack ("shop_box1") is opened: the pack's rewards (PackRewards) come out as
// loot items (FxLootPackItem, which grant them with the counters held back); the player taps each one and
// its reward flies to its counter. When all are tapped the place reports it; SendAllRewards flies what is left.
public class ChestPlace : MonoBehaviour
{
    // What a chest, a pack slot or a seller slot gives.
    public enum ChestType
    {
        Items,
        CarPart,
        Stamina,
        Paint,
        Buff,
        Pack,
        Coins,
        Badges,
        Collectable,
    }

    private const string PackName = "shop_box1";
    private const float ItemAppearInterval = 0.15f;
    private const float ItemFadeInDuration = 0.2f;

    [SerializeField]
    private FxLootPackItem itemPrefab;

    [SerializeField]
    private Transform itemsHolder;

    private readonly List<FxLootPackItem> items = new List<FxLootPackItem>();
    private readonly List<Reward> rewardsToSend = new List<Reward>();
    private int openedCount;

    public event Action AllChestsOpened = delegate { };

    // Opens one pack: its rewards appear one after another.
    public void Animate()
    {
        ClearItems();

        var rewards = new PackRewards(Shop.Instance.GetCargoInfo(PackName)).GenerateRewards();
        foreach (var reward in rewards)
        {
            var item = Instantiate(itemPrefab, itemsHolder, false);
            item.gameObject.SetActive(true);
            item.CanvasGroup.alpha = 0f;
            item.Init(reward);
            item.Clicked += OnItemClicked;
            items.Add(item);
            rewardsToSend.Add(reward);
        }

        StartCoroutine(CoShowItems());
    }

    // Flies the rewards not sent yet to their counters and lets the held back events go.
    public void SendAllRewards()
    {
        foreach (var reward in rewardsToSend.ToArray())
        {
            SendReward(reward, transform.position);
        }
        PaintManager.Instance.ResumeEventPaintsChanged();
    }

    private IEnumerator CoShowItems()
    {
        foreach (var item in items.ToArray())
        {
            if (item == null)
            {
                continue;
            }
            item.CanvasGroup.alpha = 1f;
            item.DoBubble();
            SoundManager.Instance.RewardGained();
            yield return new WaitForSeconds(ItemAppearInterval);
        }
    }

    private void OnItemClicked(FxLootPackItem item)
    {
        item.Clicked -= OnItemClicked;
        SendReward(item.Reward, item.transform.position);

        openedCount++;
        if (openedCount == items.Count)
        {
            AllChestsOpened();
        }
    }

    private void SendReward(Reward reward, Vector3 fromWorldPosition)
    {
        if (!rewardsToSend.Remove(reward))
        {
            return;
        }

        var questReward = ToQuestReward(reward);
        var startPosition = new FlyingMoney.AnimPosition(fromWorldPosition);
        Game.Instance.FlyingRewardAnimator.AnimateReward(questReward,
            (rewardType, positions) => { positions.StartPosition = startPosition; });
    }

    // What the loot item granted, as the flying reward animation counts it.
    private static QuestReward ToQuestReward(Reward reward)
    {
        var questReward = new QuestReward();
        switch (reward.RewardType)
        {
            case ChestType.Items:
                questReward.Items.Add(reward.Item, 1);
                break;
            case ChestType.CarPart:
                questReward.CarParts.Add(reward.CarPart.Id, 1);
                break;
            case ChestType.Buff:
                var type = reward.Buff.BuffType;
                questReward.Buffs.Add(type, (int)BuffManager.Instance.GetBuffRankDependentValue(type, BuffManager.RankDependentType.CraftCountAtOnce));
                break;
            case ChestType.Badges:
                questReward.Currencies[InGameCurrencies.Badges] = reward.Currency.Count;
                break;
            case ChestType.Stamina:
                questReward.Stamina = reward.StaminaDrop.Count;
                break;
        }
        return questReward;
    }

    private void ClearItems()
    {
        StopAllCoroutines();
        foreach (var item in items)
        {
            if (item != null)
            {
                item.Clicked -= OnItemClicked;
                Destroy(item.gameObject);
            }
        }
        items.Clear();
        rewardsToSend.Clear();
        openedCount = 0;
    }
}
