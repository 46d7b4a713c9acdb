/*
 * A single trader that opens once the player's total earned stars reach a configured threshold. It
 * offers three daily sell slots of rewards and buys inventory items and stack-free car parts from
 * the player, within the limits of the current rank. LoadItems fills in the reward types, percent
 * steps and costs from config. OnLoad restores the day's slots or generates new ones, and the date
 * hook added in Init regenerates them when the day changes. Each trade is recorded through
 * AddSellCount or AddSellerPurchase. These counters feed both the limit checks and the rising sell
 * prices or falling buy prices, and every regeneration resets them and marks the seller as new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class SellerManager : CommonReader, SaveGame.ISaveable
{
    /// <summary>
    /// Reward types parsed from the "itemDrop" config entry, keeping only those SellerRewards
    /// allows; the list is handed to SellerRewards when slots are generated. ClearLoadedItems must
    /// run before LoadItems, because parsing only appends to this list.
    /// </summary>
    private List<ChestPlace.ChestType> availableRewards;
    /// <summary>
    /// Percent taken off the price once for each earlier purchase of the same item name; used by
    /// GetBuyPrice.
    /// </summary>
    private int buyPercentStep;
    /// <summary>
    /// Percent added to a slot's price once for each earlier sale from that slot; used by
    /// GetSellPrice.
    /// </summary>
    private int sellPercentStep;

    /// <summary>
    /// The private constructor keeps the static instance as the only object of this class.
    /// </summary>
    private SellerManager() : base("seller_") {}

    public static SellerManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Falls back to int.MaxValue when the config has no entry, which keeps IsSellerUnlocked false.
    /// </summary>
    public int StarsToUnlock { get; private set; }
    public int PackCoinsCost { get { return packCoinsCost; } }
    public int BadgesCoinsCost { get { return badgesCoinsCost; } }

    /// <summary>
    /// Entries can be null after DeleteSellSlot clears a slot.
    /// </summary>
    public IEnumerable<Reward> SellSlots { get { return sellSlots; } }
    public bool IsNew { get; private set; }

    /// <summary>
    /// OnLoad forces this true whenever IsNew is false.
    /// </summary>
    public bool DidAppearOnQuestsPanel { get; set; }

    public bool IsSellerUnlocked
    {
        get
        {
            return MissionsStorage.Instance.GetTotalEarnedStars() >= StarsToUnlock;
        }
    }

    public IEnumerable<InventoryItem> ItemsForSellToSeller
    {
        get { return ItemStorage.Instance.AvailableInventory; }
    }

    public IDictionary<CarPartId, int> CarPartsForSellToSeller
    {
        get { return CarPartsManager.Instance.GetStackFreeParts(); }
    }

    public bool HaveTargetsForPlayerSell
    {
        get
        {
            return ItemsForSellToSeller.Count() > 0 || CarPartsForSellToSeller.Count > 0;
        }
    }

    /// <summary>
    /// True when no item or part has a buy price the seller could still accept. It is also true
    /// when both collections are empty, because Any returns false on an empty sequence.
    /// </summary>
    public bool AllTargetsToPlayerSellLockedByLimit
    {
        get
        {
            if(ItemsForSellToSeller.Any(item => !IsBuyLimitReachedForPrice(item.Item.BuyPrice)))
            {
                return false;
            }

            // Part info is looked up per part key, so the limit is checked against one part's
            // BuyPrice and not against the stacked count.
            var partToSellInfo = CarPartsForSellToSeller.Select(part => CarPartsManager.Instance.GetCarPartInfo(part.Key, true));
            if(partToSellInfo.Any(part => !IsBuyLimitReachedForPrice(part.BuyPrice)))
            {
                return false;
            }
            
            return true;
        }
    }

    public bool PlayerCanSellSomething
    {
        get
        {
            if (!IsSellerUnlocked)
            {
                return false;
            }
            
            if (!HaveTargetsForPlayerSell)
            {
                return false;
            }
            
            return !AllTargetsToPlayerSellLockedByLimit;
        }
    }

    /// <summary>
    /// Time left until the next midnight of the NTP date, when OnNTPDateChanged regenerates the
    /// slots. For example, at 22:30 this returns 1:30:00.
    /// </summary>
    public TimeSpan TimeRemainingUntilItemsRefresh
    {
        get
        {
            var currentDate = ConfigAndDateLoader.Instance.NTPBasedDate;
            var dayDate = currentDate.Date.AddDays(1);

            return dayDate - currentDate;
        }
    }

    /// <summary>
    /// Starting each event with an empty delegate lets them be invoked without a null check.
    /// </summary>
    public event Action ItemsChanged = delegate { };
    public event Action<bool> IsNewStateChanged = delegate { };
    public event Action TradesChanged = delegate { };

    public bool PlayerCanBuyCurrencyFromSeller(InGameCurrencies currency)
    {
        if(currency == InGameCurrencies.None)
        {
            return false;
        }
        
        if(!IsSellerUnlocked)
        {
            return false;
        }
        
        // Each reward is paired with its index so that the sell limit is checked for that same
        // slot.
        var rewardWithCurrencyToBuyIndex = sellSlots.Select((reward, index) => new { reward, index }).Any(x =>
                                                                x.reward.Currency != null && x.reward.Currency.Key == currency &&
                                                                !IsSellsLimitReached(x.index));
        if(rewardWithCurrencyToBuyIndex)
        {
            return true;
        }

        return false;
    }

    public void Init()
    {
        // Call once; every day change reported by ConfigAndDateLoader then goes to
        // OnNTPDateChanged.
        ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
    }

    public override void ClearLoadedItems()
    {
        availableRewards = new List<ChestPlace.ChestType>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        ParseConfigAvailableRewards(dict);

        StarsToUnlock = Convert.ToInt32(GetPrefixedValue(dict, "starsToUnlock", int.MaxValue));
        buyPercentStep = Convert.ToInt32(GetPrefixedValue(dict, "buyPercentStep", 0));
        sellPercentStep = Convert.ToInt32(GetPrefixedValue(dict, "sellPercentStep", 0));
        packCoinsCost = Convert.ToInt32(GetPrefixedValue(dict, "militaryKit", 0));
        badgesCoinsCost = Convert.ToInt32(GetPrefixedValue(dict, "badge", 0));

        return true;
    }

    private void ParseConfigAvailableRewards(Dictionary<string, object> dict)
    {
        // A semicolon-separated list of reward type names. Empty entries are dropped and parsing
        // ignores case, but an unknown name makes Enum.Parse throw ArgumentException.
        var itemsAvailableToGenerate = GetPrefixedValue(dict, "itemDrop", string.Empty).ToString();
        var itemTags = itemsAvailableToGenerate.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

        foreach(var itemTag in itemTags)
        {
            var rewardType = (ChestPlace.ChestType)Enum.Parse(typeof(ChestPlace.ChestType), itemTag, true);

            if(!SellerRewards.IsRewardTypeAllowed(rewardType))
            {
                Debug.LogWarning("Seller can not sell " + rewardType);
                continue;
            }
            
            availableRewards.Add(rewardType);
        }
    }
    
    #region ISaveable implementation

    /// <summary>
    /// All seller state goes to the server saver. The date is stored with ToBinary, and empty slots
    /// are stored as JSON null so slot positions are kept.
    /// </summary>
    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("Seller.Today", today.ToBinary());
        saverServer.SaveItem("Seller.SellSlots", JArray.FromObject(sellSlots.Select(i => i == null ? null : i.SaveToString()).ToArray()));
        saverServer.SaveItem("Seller.IsNew", IsNew);
        saverServer.SaveItem("Seller.DidAppearOnQuestsPanel", DidAppearOnQuestsPanel);
        saverServer.SaveItem("Seller.SellCounts", JArray.FromObject(sellCounts));
        saverServer.SaveItem("Seller.BuyCounts", JObject.FromObject(buyCounts));
        saverServer.SaveItem("Seller.MoneySpent", moneySpent);
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {}

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        IsNew = loaderServer.LoadItem("Seller.IsNew", true);
        // A seller that is no longer new counts as already shown on the quests panel.
        DidAppearOnQuestsPanel = !IsNew || loaderServer.LoadItem("Seller.DidAppearOnQuestsPanel", false);
        var ntpBasedDate = ConfigAndDateLoader.Instance.NTPBasedDate;

        // For saves older than version 12000, the stored seller data is ignored and fresh slots
        // are generated.
        if (SyncManager.Instance.LoadedSaveGameVersion < 12000)
        {
            GenerateSellSlots(ntpBasedDate);
            return;
        }

        // A missing entry yields DateTime.MinValue, which never equals today's date, so it leads
        // to regeneration.
        today = loaderServer.LoadItem("Seller.Today", DateTime.MinValue);

        if (today != ntpBasedDate.Date)
        {
            GenerateSellSlots(ntpBasedDate);
            return;
        }

        var json = loaderServer.LoadItem("Seller.SellSlots", new JArray());
        // A slot array of the wrong length is thrown away rather than partly loaded.
        if (json.Count != demandSlotsCount)
        {
            GenerateSellSlots(ntpBasedDate);
            return;
        }
        sellSlots = json.Select(token =>
                                        {
                                            if (token.Type == JTokenType.Null)
                                            {
                                                return null;
                                            }
                                            return Reward.Parse((string)token);
                                        }).ToArray();
        var sellCountsJson = loaderServer.LoadItem("Seller.SellCounts", new JArray());
        // Counts of the wrong length are replaced with zeros, so lookups by slot id stay in range.
        if (sellCountsJson.Count == demandSlotsCount)
        {
            sellCounts = sellCountsJson.ToObject<int[]>();
        }
        else
        {
            sellCounts = new int[demandSlotsCount];
        }
        
        var buyCountsJson = loaderServer.LoadItem("Seller.BuyCounts", new JObject());
        buyCounts = buyCountsJson.ToObject<SortedDictionary<string, int>>();
        moneySpent = loaderServer.LoadItem("Seller.MoneySpent", 0);
    }
    #endregion

    /// <summary>
    /// Sizes both sellSlots and sellCounts; GenerateSellSlots needs SellerRewards to return exactly
    /// this many rewards.
    /// </summary>
    private const int demandSlotsCount = 3;
    private DateTime today;
    private int[] sellCounts;
    private int moneySpent;
    private SortedDictionary<string, int> buyCounts;
    private static SellerManager instance = new SellerManager();
    /// <summary>
    /// Throws IndexOutOfRangeException for an id outside 0..2, and returns null for a deleted slot.
    /// </summary>
    public Reward GetSellSlotInfo(int id)
    {
        return sellSlots[id];
    }

    private Reward[] sellSlots;

    private int packCoinsCost;
    private int badgesCoinsCost;
    public const int SellerSlotsCount = 3;
    public const int StaminaCost = 20;

    private void ClearTradesAndSellSlots()
    {
        sellCounts = new int[demandSlotsCount];
        buyCounts = new SortedDictionary<string, int>();
        sellSlots = new Reward[demandSlotsCount];
        moneySpent = 0;
    }

    /// <summary>
    /// Deleting a slot that is already empty throws, so each filled slot can be deleted only once.
    /// </summary>
    public void DeleteSellSlot(int slotId)
    {
        if (sellSlots[slotId] == null)
        {
            throw new InvalidOperationException(string.Format("sell slot {0} is null", slotId));
        }
        sellSlots[slotId] = null;
    }

    /// <summary>
    /// The date is stored first so that later date checks match this day, and the counters are
    /// cleared before the slots are filled. If the pool returns a count other than three, this
    /// throws and the slots are left all null.
    /// </summary>
    private void GenerateSellSlots(DateTime ntpBasedDate)
    {
        today = ntpBasedDate.Date;
        ClearTradesAndSellSlots();

        var rewardsPool = new SellerRewards(availableRewards);
        var rewards = rewardsPool.GenerateRewards();
        if (rewards.Count != demandSlotsCount)
        {
            throw new InvalidOperationException();
        }

        for (int i = 0; i < demandSlotsCount; ++i)
        {
            sellSlots[i] = rewards[i];
        }
        SetIsNewState(true);
        ItemsChanged();
    }

    private void OnNTPDateChanged(DateTime ntpBasedDate)
    {
        // Regenerates only when the calendar date differs, so repeated events on the same day keep
        // the slots and counters.
        if (today != ntpBasedDate.Date)
        {
            GenerateSellSlots(ntpBasedDate);
        }
    }

    public void SetIsNewState(bool state)
    {
        // Skipping unchanged states keeps IsNewStateChanged from firing twice.
        if (IsNew == state)
        {
            return;
        }
        IsNew = state;
        IsNewStateChanged(state);
    }

    /// <summary>
    /// The limit counts as reached in three cases: the rank's item cap is not positive, the total
    /// purchases across all item names have reached the cap, or the price would push spent coins
    /// above CoinsForBuy. For example, with CoinsForBuy 500 and moneySpent 450, a price of 60 gives
    /// 510, so the limit is reached; a price of 50 gives exactly 500, which is allowed.
    /// </summary>
    public bool IsBuyLimitReachedForPrice(int price)
    {
        var level = SellerLimits.Instance.GetCurrentRankLimit();
        var maxCount = level.CountItemsForBuy;
        
        if(maxCount <= 0)
        {
            return true;
        }
        
        int count = buyCounts.Sum(c => c.Value);
        if(count >= maxCount)
        {
            return true;
        }

        if(level.CoinsForBuy < moneySpent + price)
        {
            return true;
        }
        return false;
    }

    public bool IsSellsLimitReached(int slotId)
    {
        // A cap that is not positive blocks every slot; otherwise slotId indexes sellCounts and
        // must be between 0 and 2.
        int maxCount = SellerLimits.Instance.GetCurrentRankLimit().CountItemsForSell;
        if (maxCount <= 0)
        {
            return true;
        }
        return sellCounts[slotId] >= maxCount;
    }

    public void AddSellCount(int slotId)
    {
        sellCounts[slotId] += 1;
        TradesChanged();
    }

    public void AddSellerPurchase(string itemName, int price)
    {
        int count;
        // For a new name, TryGetValue leaves count at 0, so the first purchase stores 1.
        buyCounts.TryGetValue(itemName, out count);
        buyCounts[itemName] = count + 1;
        moneySpent += price;
        TradesChanged();
    }

    /// <summary>
    /// The price compounds upward once per earlier sale from the slot, and each step is rounded up.
    /// For example, price 100 with step 10 after two sales gives 100+10=110, then 110+11=121.
    /// </summary>
    public int GetSellPrice(int slotId, int currentPrice)
    {
        int count = sellCounts[slotId];
        int sellPrice = currentPrice;
        
        for(int i = 1; i <= count; ++i)
        {
           sellPrice += Mathf.CeilToInt((float)sellPrice * (float)sellPercentStep / 100);
        }
        
        return sellPrice;
    }

    /// <summary>
    /// The price compounds downward once per earlier purchase of this name, and each cut is rounded
    /// up. For example, price 100 with step 10 after two purchases gives 100-10=90, then 90-9=81.
    /// </summary>
    public int GetBuyPrice(string itemName, int currentPrice)
    {
        int count;
        buyCounts.TryGetValue(itemName, out count);
        int buyPrice = currentPrice;

        for (int i = 1; i <= count; ++i)
        {
            buyPrice -= Mathf.CeilToInt((float)buyPrice * (float)buyPercentStep / 100);
        }

        return buyPrice;
    }

    /// <summary>
    /// Only collectable rewards in filled slots that still have sales left are passed to the
    /// filter.
    /// </summary>
    public bool HasItemToSell(Predicate<CollectableItem> filter)
    {
        for (int i = 0; i < sellSlots.Length; ++i)
        {
            Reward slot = sellSlots[i];
            if (slot != null && 
                slot.RewardType == ChestPlace.ChestType.Collectable && 
                !IsSellsLimitReached(i) && filter(slot.Item))
            {
                return true;
            }
        }

        return false;
    }
}
