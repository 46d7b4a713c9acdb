/*
 * Keeps the shop's runtime state in one shared instance: chest weights for each cargo box and
 * bundle prices read from config by LoadItems, counts of unopened assistant packs keyed by box,
 * and the schedule of timed shop bundles. CheckActiveShopBundle drives the schedule as a cycle. A
 * bundle runs for a configured duration and ends on timeout or purchase. A cooldown picked by
 * CreateCooldown must then pass before GetNextActiveShopBundle chooses the next bundle from a
 * sequence rebuilt on each call. Coin bundles are drawn at random into that sequence only after
 * Starter, Swat and Circus have all been visited. Init must run first, and OnLoad restores the
 * schedule from the server loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SaveGame;
using UnityEngine;

/// <summary>
/// Inherits config reading from CommonReader through the LoadItems and ClearLoadedItems overrides,
/// and persistence from ISaveable; every persisted value goes through the server saver and loader.
/// </summary>
public class Shop : CommonReader, ISaveable
{
    /// <summary>
    /// Chest weights for one cargo box, built by LoadItems from a "shop_box&lt;N&gt;" config entry
    /// and stored in cargoInfos under that same key.
    /// </summary>
    public class CargoInfo
    {
        /// <summary>
        /// Holds one entry per allowed chest type; a type listed twice in one box's weights makes
        /// SortedList.Add throw during loading.
        /// </summary>
        public SortedList<ChestPlace.ChestType, int> Weights { get; private set; }

        public CargoInfo(SortedList<ChestPlace.ChestType, int> weights)
        {
            this.Weights = weights;
        }
    }

    /// <summary>
    /// Every value except None gets a ShopBundleInfo in LoadItems and a reward entry in
    /// ShopBundleRewards; the five CoinsBundle values form the random category.
    /// </summary>
    public enum ShopBundleType
    {
        None,
        Starter,
        Swat,
        Circus,

        CoinsBundle1,
        CoinsBundle2,
        CoinsBundle3,
        CoinsBundle4,
        CoinsBundle5,
    }

    /// <summary>
    /// GetShopBundleCategory returns RandomCoinsBundle for the coin bundles and None for every
    /// other type, None included.
    /// </summary>
    public enum ShopBundleCategory
    {
        None,
        RandomCoinsBundle,
    }

    /// <summary>
    /// Unlock lists referenced by ShopBundleRewards; GetUnitsUnlockingByShopBundle hands out these
    /// same array instances.
    /// </summary>
    private static readonly CreatureTemplate.CreatureType[] StarterUnits = { CreatureTemplate.CreatureType.h_jailer };
    private static readonly CreatureTemplate.CreatureType[] SwatUnits = { CreatureTemplate.CreatureType.h_flamethrower, CreatureTemplate.CreatureType.h_ballisticShielder, CreatureTemplate.CreatureType.h_soldierCap };
    private static readonly CreatureTemplate.CreatureType[] CircusUnits = { CreatureTemplate.CreatureType.h_saw };
    private static readonly PaintManager.Paint[] NoPaints = { };
    private static readonly CreatureTemplate.CreatureType[] NoUnits = { };

    /// <summary>
    /// A single reward with no units and no paints, shared by all five coin bundles so their reward
    /// lookups succeed and match nothing.
    /// </summary>
    private static readonly ShopBundleInfoReward EmptyBundleReward = new ShopBundleInfoReward(NoUnits, NoPaints);

    public class ShopBundleInfoReward
    {
        public ShopBundleInfoReward(CreatureTemplate.CreatureType[] creatures, PaintManager.Paint[] paints)
        {
            Creatures = creatures;
            Paints = paints;
        }

        public CreatureTemplate.CreatureType[] Creatures { get; private set; }
        public PaintManager.Paint[] Paints { get; private set; }
    }

    /// <summary>
    /// Keyed by every ShopBundleType except None, so indexing it with None, as
    /// GetUnitsUnlockingByShopBundle or BuyShopBundle would, throws KeyNotFoundException; the
    /// HaveShopBundleWith and BoughtByShopBundle queries scan these rewards.
    /// </summary>
    private static readonly Dictionary<ShopBundleType, ShopBundleInfoReward> ShopBundleRewards = new Dictionary<ShopBundleType, ShopBundleInfoReward>
    {
        {
            ShopBundleType.Starter, new ShopBundleInfoReward(
                creatures: StarterUnits,
                paints: new[]
                {
                    PaintManager.Paint.black
                }
                )
        },
        {
            ShopBundleType.Swat, new ShopBundleInfoReward(
                creatures: SwatUnits,
                paints: NoPaints
                )
        },
        {
            ShopBundleType.Circus, new ShopBundleInfoReward(
                creatures: CircusUnits,
                paints: new[]
                {
                    PaintManager.Paint.circus
                }
                )
        },

        { ShopBundleType.CoinsBundle1, EmptyBundleReward },
        { ShopBundleType.CoinsBundle2, EmptyBundleReward },
        { ShopBundleType.CoinsBundle3, EmptyBundleReward },
        { ShopBundleType.CoinsBundle4, EmptyBundleReward },
        { ShopBundleType.CoinsBundle5, EmptyBundleReward },
    };

    /// <summary>
    /// Config values for one bundle, read in LoadItems from "shopBundle_&lt;Type&gt;_&lt;field&gt;"
    /// keys; BuyShopBundle pays out Coins and Packs, GenerateRandomCoinsBundle uses Weight, and
    /// Image defaults to -1 when unset.
    /// </summary>
    public class ShopBundleInfo
    {
        public ShopBundleInfo(int coins, int packs, int visualDiscount, int weight, int image)
        {
            Coins = coins;
            Packs = packs;
            VisualDiscount = visualDiscount;
            Weight = weight;
            Image = image;
        }

        public int Coins { get; private set; }
        public int Packs { get; private set; }
        public int VisualDiscount { get; private set; }
        public int Weight { get; private set; }
        public int Image { get; private set; }
    }

    /// <summary>
    /// The bundles listed here are the ones GetShopBundleCategory reports as RandomCoinsBundle.
    /// </summary>
    private static readonly ShopBundleType[] RandomCoinsBundles = {
        ShopBundleType.CoinsBundle1,
        ShopBundleType.CoinsBundle2,
        ShopBundleType.CoinsBundle3,
        ShopBundleType.CoinsBundle4,
        ShopBundleType.CoinsBundle5
    };

    /// <summary>
    /// All three must be in visitedShopBundles before any coin bundle can be generated; their order
    /// here does not matter because the check uses All.
    /// </summary>
    private static readonly ShopBundleType[] BundlesBeforeAppearRandomBundles = {
        ShopBundleType.Starter,
        ShopBundleType.Swat,
        ShopBundleType.Circus,
    };

    /// <summary>
    /// Matches the key LoadItems gives the first cargo box, and is the key under which
    /// BuyShopBundle adds bundle packs.
    /// </summary>
    public const string DefaultBoxKey = "shop_box1";

    /// <summary>
    /// Each event starts with an empty handler so raising it with no subscribers does not throw.
    /// </summary>
    public event Action AssistantPacksCountChanged = () => { };
    public event Action<Billing.ProductId> CoinPacksBought = _ => { };
    public event Action<Billing.ProductId> AssistantPackBought = _ => { };
    public event Action<ShopBundleType, List<CreatureTemplate.CreatureType>> ShopBundleBought = (a, b) => { };
    public event Action NotificationUpdated = () => { };
    public event Action ActiveShopBundleChecked = () => { };

    /// <summary>
    /// Created during static initialization with an empty string passed to the base; config and
    /// save data arrive later through LoadItems and OnLoad.
    /// </summary>
    static Shop instance = new Shop();

    public static Shop Instance
    {
        get { return instance; }
    }

    public bool IsTutorialCompleted { get; private set; }
    /// <summary>
    /// True when any box key holds a positive count; zero or negative counts do not trigger the
    /// notification.
    /// </summary>
    private bool HasUnopenedAssistantPacks
    {
        get { return unopenedAssistantPacks.Any(p => p.Value > 0); }
    }
    public bool NeedNotification
    {
        get { return HasUnopenedAssistantPacks || notificationShopBundlesActive; }
    }
    public ShopBundleType ActiveShopBundle
    {
        get
        {
            return activeShopBundle;
        }
    }
    public bool IsAssistantPackShopPanelActive { get; set; }
    public bool IsViewedByShopButton
    {
        get { return isViewedByShopButton; }
    }
    public int BoughtShopBundlesCount
    {
        get
        {
            return boughtShopBundles.Count;
        }
    }
    public DateTime LastShopBundleEnd
    {
        get
        {
            return lastShopBundleEnd;
        }
    }
    public TimeSpan ShopBundleCurrentCooldown
    {
        get
        {
            return shopBundleCurrentCooldown;
        }
    }

    /// <summary>
    /// Example: if the bundle is expected to end 20 minutes after the NTP-based now, this returns
    /// 20 minutes; once now passes lastShopBundleExpectEnd it returns zero, even before
    /// CheckActiveShopBundle clears activeShopBundle.
    /// </summary>
    public TimeSpan ShopBundleTimeleft
    {
        get
        {
            if (activeShopBundle == ShopBundleType.None)
                return TimeSpan.Zero;

            var now = ConfigAndDateLoader.Instance.NTPBasedDate;
            var expectedEnd = lastShopBundleExpectEnd;
            if (now > expectedEnd)
                return TimeSpan.Zero;

            return expectedEnd - now;
        }
    }

    /// <summary>
    /// Maps a box key to its unopened pack count; CleanupBeforeOnLoad rebuilds it empty before each
    /// load.
    /// </summary>
    SortedDictionary<string, int> unopenedAssistantPacks;
    SortedDictionary<string, CargoInfo> cargoInfos;
    /// <summary>
    /// These two flags work as a pair for SuspendEventPacksChanged and ResumeEventPacksChanged.
    /// While suspended, count changes only set the second flag, and resume raises the delayed
    /// events once, however many changes happened.
    /// </summary>
    bool eventPacksChangedIsSuspended;
    bool eventPacksChangedWillRaiseOnResume;
    /// <summary>
    /// Set by NeedCheckActiveShopBundle when the save is not loaded yet; SaveLoaded consumes it and
    /// runs the check then.
    /// </summary>
    bool checkActiveShopBundleAtSaveLoaded;
    /// <summary>
    /// Mirrors the bundle part of NeedNotification; it is changed only through
    /// UpdateNotificationShopBundle, so NotificationUpdated fires only on real changes.
    /// </summary>
    bool notificationShopBundlesActive;
    bool isViewedByShopButton;

    Dictionary<ShopBundleType, ShopBundleInfo> shopBundlesInfos;
    /// <summary>
    /// A bought bundle is never offered again by GetNextActiveShopBundle; visitedShopBundles only
    /// grows and gates the coin bundles.
    /// </summary>
    List<ShopBundleType> boughtShopBundles;
    List<ShopBundleType> visitedShopBundles;
    /// <summary>
    /// Read in minutes from config. shopBundleDurationFirst applies only to the first Starter
    /// activation, shopBundleDurationCoins to coin bundles and shopBundleDurationCommon to all the
    /// rest.
    /// </summary>
    TimeSpan shopBundleDurationFirst;
    TimeSpan shopBundleDurationCommon;
    TimeSpan shopBundleCooldown;
    TimeSpan shopBundleCooldownBeforeCoins;
    TimeSpan shopBundleCooldownAfterCoins;
    TimeSpan shopBundleDurationCoins;
    /// <summary>
    /// The cooldown CreateCooldown chose when the last bundle ended; it is persisted so the wait
    /// survives reloads.
    /// </summary>
    TimeSpan shopBundleCurrentCooldown;

    ShopBundleType activeShopBundle;
    /// <summary>
    /// lastActivatedShopBundle is the last bundle started, coin bundles included, while
    /// lastActivatedNonRandomBundle keeps the last non-coin one; GetNextActiveShopBundle finds its
    /// place in the sequence from the latter.
    /// </summary>
    ShopBundleType lastActivatedShopBundle;
    ShopBundleType lastActivatedNonRandomBundle;
    /// <summary>
    /// lastShopBundleExpectEnd is the planned end. lastShopBundleEnd is the actual end: the planned
    /// end on timeout, or the purchase time in BuyShopBundle. The cooldown counts from
    /// lastShopBundleEnd.
    /// </summary>
    DateTime lastShopBundleStart;
    DateTime lastShopBundleEnd;
    DateTime lastShopBundleExpectEnd;

    /// <summary>
    /// Coin amounts for the in-app coin packs, indexed from zero although the config keys count
    /// from 1.
    /// </summary>
    int[] coinPacksAmounts;

    Shop() : base(string.Empty)
    {
    }

    static void Log(string msg)
    {
        Debug.Log("Shop: " + msg);
    }

    /// <summary>
    /// Example: CoinsBundle3 gives RandomCoinsBundle; Starter, Swat, Circus and None all give None.
    /// </summary>
    public static ShopBundleCategory GetShopBundleCategory(ShopBundleType bundle)
    {
        if (RandomCoinsBundles.Contains(bundle))
            return ShopBundleCategory.RandomCoinsBundle;

        return ShopBundleCategory.None;
    }

    /// <summary>
    /// Must run once before use. Pending pack-count events are released on every scene controller
    /// change, and save loading triggers any deferred bundle check.
    /// </summary>
    public void Init()
    {
        Game.Instance.SceneControllerChanged += (SceneController c) =>
        {
            ResumeEventPacksChanged();
        };
        SaveGameService.Instance.Loaded += SaveLoaded;
    }

    /// <summary>
    /// Runs the bundle check only if one was requested before the save finished loading, and clears
    /// the flag first so the check runs once.
    /// </summary>
    void SaveLoaded()
    {
        if (checkActiveShopBundleAtSaveLoaded)
        {
            checkActiveShopBundleAtSaveLoaded = false;
            CheckActiveShopBundle();
        }
    }

    /// <summary>
    /// Throws when LoadItems has not filled the table for this type, which is always the case for
    /// None.
    /// </summary>
    public ShopBundleInfo GetShopBundleInfo(ShopBundleType bundleType)
    {
        if (!shopBundlesInfos.ContainsKey(bundleType))
        {
            throw new Exception("Not found bundle info by type: " + bundleType);
        }
        return shopBundlesInfos[bundleType];
    }

    public CreatureTemplate.CreatureType[] GetUnitsUnlockingByShopBundle(ShopBundleType shopBundle)
    {
        return ShopBundleRewards[shopBundle].Creatures;
    }

    public bool IsShopBundleBought(ShopBundleType shopBundle)
    {
        return boughtShopBundles.Contains(shopBundle);
    }

    public PaintManager.Paint[] GetPaintsUnlockingByShopBundle(ShopBundleType shopBundle)
    {
        return ShopBundleRewards[shopBundle].Paints;
    }

    public bool HaveShopBundleWithUnit(CreatureTemplate.CreatureType unit)
    {
        return ShopBundleRewards.Any(c => c.Value.Creatures.Contains(unit));
    }

    public bool HaveShopBundleWithPaint(PaintManager.Paint paint)
    {
        return ShopBundleRewards.Any(c => c.Value.Paints.Contains(paint));
    }

    /// <summary>
    /// Scans the rewards of each bought bundle; bought coin bundles are harmless here because they
    /// map to the empty reward.
    /// </summary>
    public bool UnitBoughtByShopBundle(CreatureTemplate.CreatureType unit)
    {
        return boughtShopBundles.Any(c => ShopBundleRewards[c].Creatures.Contains(unit));
    }

    public bool PaintBoughtByShopBundle(PaintManager.Paint paint)
    {
        return boughtShopBundles.Any(c => ShopBundleRewards[c].Paints.Contains(paint));
    }

    public bool HasCargoInfo(string id)
    {
        return cargoInfos.ContainsKey(id);
    }

    public CargoInfo GetCargoInfo(string id)
    {
        return cargoInfos[id];
    }

    public void CompleteTutorial()
    {
        IsTutorialCompleted = true;
    }

    /// <summary>
    /// Counts accumulate and a missing key starts from 0, so adding 3 and then -1 to a new key
    /// leaves 2. A negative value means packs are being taken away, and it marks the tutorial
    /// completed.
    /// </summary>
    public void AddUnopenedPack(string key, int value)
    {
        if (value < 0)
        {
            CompleteTutorial();
        }
        int count;
        unopenedAssistantPacks.TryGetValue(key, out count);
        unopenedAssistantPacks[key] = count + value;

        // While suspended, the events are deferred to ResumeEventPacksChanged instead of being
        // dropped.
        if (eventPacksChangedIsSuspended)
        {
            eventPacksChangedWillRaiseOnResume = true;
        }
        else
        {
            AssistantPacksCountChanged();
            NotificationUpdated();
        }
    }

    /// <summary>
    /// Returns 0 for keys that were never added.
    /// </summary>
    public int GetUnopenedAssistantPacksCount(string key = DefaultBoxKey)
    {
        int count;
        unopenedAssistantPacks.TryGetValue(key, out count);
        return count;
    }


    /// <summary>
    /// Runs before LoadItems so that its Add calls start from empty tables; loading twice without
    /// this would throw on duplicate keys.
    /// </summary>
    public override void ClearLoadedItems()
    {
        cargoInfos = new SortedDictionary<string, CargoInfo>();
        shopBundlesInfos = new Dictionary<ShopBundleType, ShopBundleInfo>();
    }

    /// <summary>
    /// Reads the cargo boxes "shop_box1", "shop_box2" and onward until the first one missing. It
    /// then reads bundle info for every type, the bundle timings in minutes and the coin pack
    /// amounts.
    /// </summary>
    public override bool LoadItems(Dictionary<string, object> dict)
    {
        int i = 1;
        while (true)
        {
            SortedList<ChestPlace.ChestType, int> weights = new SortedList<ChestPlace.ChestType, int>();
            ChestPlace.ChestType chestType;
            int chance = 0;
            // The lookup for box 1 passes true as its last argument and later boxes pass false; a
            // null result ends the loop, so box numbering must have no gaps.
            object obj = GetValue(dict, "shop_box" + i, null, i == 1);
            if (obj == null)
                break;
            Dictionary<string, object> sub = (Dictionary<string, object>)obj;
            string weight = sub["weights"].ToString();
            // The weights string holds ";"-separated entries of the form "<chestType> <chance>",
            // and type names are matched case-insensitively.
            string[] weights1 = weight.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string sweight in weights1)
            {
                string[] tokens = sweight.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                // Example: "a 5 x" has three tokens and throws here; a lone type name with no
                // chance throws further down.
                if (tokens.Length > 2)
                    throw new InvalidOperationException("Too many tokens for " + tokens[0]);
                try
                {
                    chestType = (ChestPlace.ChestType)Enum.Parse(typeof(ChestPlace.ChestType), tokens[0], true);
                }
                catch (Exception)
                {
                    throw new InvalidOperationException("Unknown chest type found: " + tokens[0]);
                }
                if (tokens.Length == 2)
                    chance = Convert.ToInt32(tokens[1]);
                else
                {
                    throw new InvalidOperationException("Missing chance value for " + chestType);
                }
                // Disallowed types are logged and skipped rather than failing the load, so such a
                // box simply has fewer weights.
                if (false == PackRewards.IsRewardTypeAllowed(chestType))
                {
                    Debug.LogWarning("Reward type is not allowed for packs: " + chestType);
                    continue;	// do not let some types be added to packs lying in json
                }
                weights.Add(chestType, chance);
            }

            CargoInfo ci = new CargoInfo(weights);
            cargoInfos.Add("shop_box" + i, ci);
            i++;
        }

        // Every non-None type gets an entry even when config has no keys for it, with coins,
        // packs, discount and weight set to 0 and image set to -1.
        foreach (ShopBundleType bundleType in Enum.GetValues(typeof(ShopBundleType)))
        {
            if (bundleType == ShopBundleType.None)
            {
                continue;
            }

            var prefix = "shopBundle_" + bundleType + "_";
            var coins = Convert.ToInt32(GetValue(dict, prefix + "coins", "0", false));
            var packs = Convert.ToInt32(GetValue(dict, prefix + "packs", "0", false));
            var visualDiscount = Convert.ToInt32(GetValue(dict, prefix + "visualDiscount", "0", false));
            var weight = Convert.ToInt32(GetValue(dict, prefix + "weight", "0", false));
            var image = Convert.ToInt32(GetValue(dict, prefix + "image", "-1", false));

            var shopBundleInfo = new ShopBundleInfo(coins, packs, visualDiscount, weight, image);
            shopBundlesInfos.Add(bundleType, shopBundleInfo);
        }

        // Config values are minutes and may be fractional: 1.5 becomes 90 seconds.
        shopBundleDurationFirst = TimeSpan.FromMinutes(Convert.ToSingle(GetValue(dict, "shopBundle_1stDuration")));
        shopBundleDurationCommon = TimeSpan.FromMinutes(Convert.ToSingle(GetValue(dict, "shopBundle_duration")));
        shopBundleCooldown = TimeSpan.FromMinutes(Convert.ToSingle(GetValue(dict, "shopBundle_cooldown")));

        shopBundleCooldownBeforeCoins = TimeSpan.FromMinutes(Convert.ToSingle(GetValue(dict, "shopBundle_cooldownCoinsBefore")));
        shopBundleCooldownAfterCoins = TimeSpan.FromMinutes(Convert.ToSingle(GetValue(dict, "shopBundle_cooldownCoinsAfter")));
        shopBundleDurationCoins = TimeSpan.FromMinutes(Convert.ToSingle(GetValue(dict, "shopBundle_coinsDuration")));

        // Reads one amount per coin in-app product; a missing key defaults to 1.
        Billing.InAppUtils.CoinPacks coinPacksInfo = Billing.InAppUtils.CoinPacksInfo;

        coinPacksAmounts = new int[coinPacksInfo.IAPCount];
        for (int index = 0; index < coinPacksInfo.IAPCount; ++index)
        {
            int amount = Convert.ToInt32(GetValue(dict, "iap_coinsAmount" + (index + 1), 1));
            coinPacksAmounts[index] = amount;
        }
        return true;
    }

    /// <summary>
    /// Stores pack counts as "key count" pairs joined by ";" and bundle lists as type names joined
    /// by ";"; OnLoad parses these same formats.
    /// </summary>
    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        string data = string.Join(";", unopenedAssistantPacks.Select(p =>
                    p.Key + " " + p.Value
                    ).ToArray());
        saverServer.SaveItem("Shop.UnopenedAssistantPacks", data);
        saverServer.SaveItem("Shop.IsTutorialCompleted", IsTutorialCompleted);
        string data1 = string.Join(";", boughtShopBundles.Select(p => p.ToString()).ToArray());
        saverServer.SaveItem("Shop.boughtShopBundles", data1);
        string data2 = string.Join(";", visitedShopBundles.Select(p => p.ToString()).ToArray());
        saverServer.SaveItem("Shop.visitedShopBundles", data2);
        saverServer.SaveItem("Shop.activeShopBundle", activeShopBundle.ToString());
        saverServer.SaveItem("Shop.lastActivatedShopBundle", lastActivatedShopBundle.ToString());
        saverServer.SaveItem("Shop.lastActivatedNonRandomBundle", lastActivatedNonRandomBundle.ToString());
        saverServer.SaveItem("Shop.lastShopBundleStart", lastShopBundleStart);
        saverServer.SaveItem("Shop.lastShopBundleEnd", lastShopBundleEnd);
        saverServer.SaveItem("Shop.lastShopBundleExpectEnd", lastShopBundleExpectEnd);
        saverServer.SaveItem("Shop.notificationShopBundlesActive", notificationShopBundlesActive);
        saverServer.SaveItem("Shop.isViewedByShopButton", isViewedByShopButton);
        saverServer.SaveItem("Shop.shopBundleCurrentCooldown", shopBundleCurrentCooldown);
    }

    /// <summary>
    /// Gives OnLoad empty collections to add into; otherwise unopenedAssistantPacks.Add would throw
    /// on keys already present.
    /// </summary>
    void ISaveable.CleanupBeforeOnLoad()
    {
        unopenedAssistantPacks = new SortedDictionary<string, int>();
        boughtShopBundles = new List<ShopBundleType>();
        visitedShopBundles = new List<ShopBundleType>();
    }

    /// <summary>
    /// Restores the state written by OnSave, then makes it consistent: bought bundles become
    /// visited, and a missing lastActivatedNonRandomBundle is rebuilt.
    /// </summary>
    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        string data1 = loaderServer.LoadItem("Shop.UnopenedAssistantPacks", string.Empty);
        string[] packsCount = data1.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string str in packsCount)
        {
            string[] data = str.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            // Entries that do not split into exactly two tokens are skipped.
            if (data.Length == 2)
            {
                unopenedAssistantPacks.Add(data[0], Convert.ToInt32(data[1]));
            }
        }

        IsTutorialCompleted = loaderServer.LoadItem("Shop.IsTutorialCompleted", false);

        string data2 = loaderServer.LoadItem("Shop.boughtShopBundles", string.Empty);
        ParseBundleList(data2, boughtShopBundles);

        string data3 = loaderServer.LoadItem("Shop.visitedShopBundles", string.Empty);
        ParseBundleList(data3, visitedShopBundles);

        // Every bought bundle counts as visited, so buying a bundle also counts toward unlocking
        // coin bundles.
        foreach (var boughtShopBundle in boughtShopBundles)
        {
            if (!visitedShopBundles.Contains(boughtShopBundle))
            {
                visitedShopBundles.Add(boughtShopBundle);
            }
        }

        // A true "Shop.StarterPackWasBought" flag also marks Starter as bought, without adding a
        // second entry.
        var starterPackWasBought = loaderServer.LoadItem("Shop.StarterPackWasBought", false);
        if (starterPackWasBought && !boughtShopBundles.Contains(ShopBundleType.Starter))
        {
            boughtShopBundles.Add(ShopBundleType.Starter);
        }

        // Unlike ParseBundleList, an unknown name here makes Enum.Parse throw and aborts the load.
        var activeShopBundleName = loaderServer.LoadItem("Shop.activeShopBundle", ShopBundleType.None.ToString());
        activeShopBundle = (ShopBundleType)Enum.Parse(typeof(ShopBundleType), activeShopBundleName);

        var lastActivatedShopBundleName = loaderServer.LoadItem("Shop.lastActivatedShopBundle", ShopBundleType.None.ToString());
        lastActivatedShopBundle = (ShopBundleType)Enum.Parse(typeof(ShopBundleType), lastActivatedShopBundleName);

        var lastActivatedNonRandomBundleName = loaderServer.LoadItem("Shop.lastActivatedNonRandomBundle", ShopBundleType.None.ToString());
        lastActivatedNonRandomBundle = (ShopBundleType)Enum.Parse(typeof(ShopBundleType), lastActivatedNonRandomBundleName);

        // GetNextActiveShopBundle needs lastActivatedNonRandomBundle whenever a bundle has been
        // activated. It is filled from lastActivatedShopBundle when that is a non-coin bundle, and
        // the load fails when only a coin bundle is known.
        if (lastActivatedNonRandomBundle == ShopBundleType.None && lastActivatedShopBundle != ShopBundleType.None)
        {
            if (GetShopBundleCategory(lastActivatedShopBundle) != ShopBundleCategory.RandomCoinsBundle)
            {
                Debug.LogWarning("Assigning lastActivatedNonRandomBundle by lastActivatedShopBundle");
                lastActivatedNonRandomBundle = lastActivatedShopBundle;
            }
            else
            {
                throw new Exception("lastActivatedNonRandomBundle is none but lastActivatedShopBundle is random");
            }
        }

        // Missing dates default to DateTime.MinValue, so with a zero cooldown the cooldown check
        // in CheckActiveShopBundle passes at once.
        lastShopBundleStart = loaderServer.LoadItem("Shop.lastShopBundleStart", DateTime.MinValue);
        lastShopBundleEnd = loaderServer.LoadItem("Shop.lastShopBundleEnd", DateTime.MinValue);
        lastShopBundleExpectEnd = loaderServer.LoadItem("Shop.lastShopBundleExpectEnd", DateTime.MinValue);

        notificationShopBundlesActive = loaderServer.LoadItem("Shop.notificationShopBundlesActive", false);
        isViewedByShopButton = loaderServer.LoadItem("Shop.isViewedByShopButton", false);
        shopBundleCurrentCooldown = loaderServer.LoadItem("Shop.shopBundleCurrentCooldown", TimeSpan.Zero);
    }

    /// <summary>
    /// Parses ";"-separated type names into the list. Unknown names are logged and skipped, while
    /// None or a repeated name throws.
    /// </summary>
    void ParseBundleList(string data, List<ShopBundleType> listToAdd)
    {
        var array = data.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var boughtShopBundleName in array)
        {
            var bundle = ShopBundleType.None;
            try
            {
                bundle = (ShopBundleType)Enum.Parse(typeof(ShopBundleType), boughtShopBundleName);
            }
            catch (ArgumentException)
            {
                Debug.LogWarning("Failed to parse shop bundle type in Shop.ISaveable.OnLoad(): " + boughtShopBundleName);
                continue;
            }

            if (bundle == ShopBundleType.None)
            {
                throw new Exception("Detected ShopBundleType = None in Shop.ISaveable.OnLoad(): " + boughtShopBundleName);
            }

            if (listToAdd.Contains(bundle))
            {
                throw new Exception("Trying to add bought shop bundle more than once in Shop.ISaveable.OnLoad(): " + boughtShopBundleName);
            }

            listToAdd.Add(bundle);
        }
    }

    /// <summary>
    /// Setting the active bundle also records it as visited, which is what eventually enables coin
    /// bundles; passing None only clears it.
    /// </summary>
    void ActivateShopBundle(ShopBundleType primary)
    {
        Log("Activate " + primary);

        activeShopBundle = primary;
        AddCurrentBundleToVisited();
    }

    void AddCurrentBundleToVisited()
    {
        if (ActiveShopBundle != ShopBundleType.None && false == visitedShopBundles.Contains(ActiveShopBundle))
        {
            visitedShopBundles.Add(ActiveShopBundle);
        }
    }

    /// <summary>
    /// Chooses the wait before the next bundle from whether the last started bundle and the
    /// predicted next one are coin bundles. Example: a coin bundle followed by a non-coin one uses
    /// shopBundleCooldownAfterCoins, a non-coin followed by a coin bundle uses
    /// shopBundleCooldownBeforeCoins, and two of the same kind use shopBundleCooldown.
    /// </summary>
    void CreateCooldown()
    {
        bool isActivePrimaryBundleCoins;
        {   // active bundle
            isActivePrimaryBundleCoins = GetShopBundleCategory(lastActivatedShopBundle) == ShopBundleCategory.RandomCoinsBundle;
        }

        bool afterNextBundleIsCoins;
        {   // next
            // The prediction uses a freshly built sequence; CheckActiveShopBundle later calls
            // GetNextActiveShopBundle again, so its random coin slots can come out differently.
            var nextBundleType = GetNextActiveShopBundle();
            afterNextBundleIsCoins = GetShopBundleCategory(nextBundleType) == ShopBundleCategory.RandomCoinsBundle;
        }

        if (isActivePrimaryBundleCoins)
        {
            if (afterNextBundleIsCoins)
            {
                shopBundleCurrentCooldown = shopBundleCooldown;
            }
            else
            {
                shopBundleCurrentCooldown = shopBundleCooldownAfterCoins;
            }
        }
        else
        {
            if (afterNextBundleIsCoins)
            {
                shopBundleCurrentCooldown = shopBundleCooldownBeforeCoins;
            }
            else
            {
                shopBundleCurrentCooldown = shopBundleCooldown;
            }
        }

        Log("Created cooldown: " + shopBundleCurrentCooldown.TotalMinutes);
    }

    /// <summary>
    /// Drives the bundle cycle against NTP-based time. The first call with no history and Starter
    /// unbought starts Starter for the first-bundle duration. Otherwise an expired bundle is ended
    /// and a cooldown created, a running bundle is left alone, and once the cooldown has passed the
    /// next bundle is started. Every path raises ActiveShopBundleChecked.
    /// </summary>
    void CheckActiveShopBundle()
    {
        var currentTime = ConfigAndDateLoader.Instance.NTPBasedDate;

        var starterBundleName = ShopBundleType.Starter;

        if (lastActivatedShopBundle == ShopBundleType.None && !boughtShopBundles.Contains(starterBundleName))
        {   // If there are not shop bundles and starter pack is not bought activate starter

            ActivateShopBundle(starterBundleName);

            // for next time
            lastActivatedShopBundle = starterBundleName;
            lastActivatedNonRandomBundle = starterBundleName;
            lastShopBundleStart = currentTime;
            lastShopBundleExpectEnd = lastShopBundleStart + shopBundleDurationFirst;
            UpdateNotificationShopBundle(true);
            ActiveShopBundleChecked();

            Log("CheckActiveShopBundle. Starter.");
        }
        else
        {
            if (activeShopBundle != ShopBundleType.None)
            {   // active not none is active and we check end time

                if (currentTime > lastShopBundleExpectEnd)
                {   // time is over so reset current

                    ActivateShopBundle(ShopBundleType.None);
                    // Ending at the planned end rather than at the current time keeps the cooldown
                    // from being stretched when the check runs late.
                    lastShopBundleEnd = lastShopBundleExpectEnd;
                    UpdateNotificationShopBundle(false);

                    Log("CheckActiveShopBundle. Create cooldown.");
                    CreateCooldown();
                }
                else
                {   // active shop bundle has been bought
                    Log("CheckActiveShopBundle. In progress. " + ActiveShopBundle);
                    ActiveShopBundleChecked();
                    return;
                }
            }

            // Example: a bundle ended at time T with a 60-minute cooldown. A check 30 minutes
            // later stays idle; a check 61 minutes later goes on to select the next bundle.
            if (lastShopBundleEnd + shopBundleCurrentCooldown > currentTime)
            {   // last activated shop bundle is over but cooldown still exists
                ActivateShopBundle(ShopBundleType.None);
                Log("CheckActiveShopBundle. In cooldown. " + ActiveShopBundle);
                ActiveShopBundleChecked();
                return;
            }

            Log("CheckActiveShopBundle. Select next.");
            var nextShopBundle = GetNextActiveShopBundle();

            if (nextShopBundle == ShopBundleType.None)
            {
                Log("CheckActiveShopBundle. Nothing to start.");
                ActivateShopBundle(ShopBundleType.None);
                ActiveShopBundleChecked();
                return;
            }

            ActivateShopBundle(nextShopBundle);

            // for next time
            lastActivatedShopBundle = nextShopBundle;
            // Coin bundles do not move lastActivatedNonRandomBundle, so GetNextActiveShopBundle
            // can still find its place in the sequence around them.
            if (GetShopBundleCategory(nextShopBundle) != ShopBundleCategory.RandomCoinsBundle)
            {
                lastActivatedNonRandomBundle = nextShopBundle;
            }
            lastShopBundleStart = currentTime;

            // Coin bundles run for shopBundleDurationCoins and all others for
            // shopBundleDurationCommon.
            if (GetShopBundleCategory(nextShopBundle) == ShopBundleCategory.RandomCoinsBundle)
            {
                lastShopBundleExpectEnd = lastShopBundleStart + shopBundleDurationCoins;
            }
            else
            {
                lastShopBundleExpectEnd = lastShopBundleStart + shopBundleDurationCommon;
            }

            UpdateNotificationShopBundle(true);

            Log("CheckActiveShopBundle. Activated new. " + ActiveShopBundle);
            ActiveShopBundleChecked();
        }
    }

    private bool IsRandomCoinsBundlesAvailable()
    {
        return BundlesBeforeAppearRandomBundles.All(c => visitedShopBundles.Contains(c));
    }

    public void ShopContentViewed()
    {
        UpdateNotificationShopBundle(false);
    }

    public void MarkAsViewedByShopButton()
    {
        isViewedByShopButton = true;
    }

    /// <summary>
    /// Raises NotificationUpdated only when the flag actually changes.
    /// </summary>
    void UpdateNotificationShopBundle(bool isActive)
    {
        if(isActive == notificationShopBundlesActive)
        {
            return;
        }
        notificationShopBundlesActive = isActive;
        NotificationUpdated();
    }

    /// <summary>
    /// Builds Starter, Circus and Swat in that order, each followed by a freshly drawn coin bundle
    /// when coin bundles are available. The result has 3 entries before coin bundles unlock and up
    /// to 6 after. Each draw is independent, so one coin bundle can fill more than one slot.
    /// </summary>
    List<ShopBundleType> GetBundlesShowSequence()
    {
        var list = new List<ShopBundleType>();

        list.Add(ShopBundleType.Starter);
        TryAppendCoinBundle(list);

        list.Add(ShopBundleType.Circus);
        TryAppendCoinBundle(list);

        list.Add(ShopBundleType.Swat);
        TryAppendCoinBundle(list);

        return list;
    }

    void TryAppendCoinBundle(List<ShopBundleType> list)
    {
        var coinBundle = GenerateRandomCoinsBundle();
        if (coinBundle == ShopBundleType.None)
        {
            return;
        }
        list.Add(coinBundle);
    }

    /// <summary>
    /// Returns None until Starter, Swat and Circus have all been visited, or when every coin bundle
    /// is bought. Otherwise it picks among the unbought coin bundles, passing DropManager the
    /// count, an index-to-bundle function and each bundle's configured Weight.
    /// </summary>
    ShopBundleType GenerateRandomCoinsBundle()
    {
        if (false == IsRandomCoinsBundlesAvailable())
        {
            return ShopBundleType.None;
        }

        var available = new List<ShopBundleType>();
        foreach (var shopBundlesInfo in shopBundlesInfos)
        {
            if (boughtShopBundles.Contains(shopBundlesInfo.Key))
            {
                continue;
            }

            if (GetShopBundleCategory(shopBundlesInfo.Key) != ShopBundleCategory.RandomCoinsBundle)
            {
                continue;
            }

            available.Add(shopBundlesInfo.Key);
        }

        if (available.Count < 1)
        {
            return ShopBundleType.None;
        }

        var result = DropManager.GenerateDrop<ShopBundleType>(available.Count,
            (int c) =>
            {
                return available[c];
            }, (int c) =>
            {
                return shopBundlesInfos[available[c]].Weight;
            }
            );
        return result;
    }

    /// <summary>
    /// Walks the sequence from the position of lastActivatedNonRandomBundle, wrapping at the end
    /// and skipping bought bundles. Example: with all three visited and nothing bought, take the
    /// sequence Starter, C2, Circus, C4, Swat, C1. After Circus the walk starts at index 3 and
    /// returns C4. After C4, the shift below gives index 3; a non-coin bundle is still available,
    /// so coin slots are skipped and Swat at index 4 is returned.
    /// </summary>
    ShopBundleType GetNextActiveShopBundle()
    {
        Log("GetNextActiveShopBundle");

        var index = 0;
        var bundlesToSequentialIndex = new Dictionary<int, ShopBundleType>();

        var available = new List<ShopBundleType>();

        var bundlesSequence = GetBundlesShowSequence();

        foreach (var bundleType in bundlesSequence)
        {
            bundlesToSequentialIndex.Add(index, bundleType);

            if (!boughtShopBundles.Contains(bundleType))
            {
                available.Add(bundleType);
            }

            ++index;
        }

        {
            var info = "Sequence: ";
            foreach (var c in bundlesToSequentialIndex)
            {
                info += c.Value + " ";
            }

            info += ". Available: ";

            foreach (var c in available)
            {
                info += c + " ";
            }

            Log(info);
        }

        var itemsCount = index;

        if (available.Count < 1)
        {
            return ShopBundleType.None;
        }

        // With no history, the first unbought bundle in sequence order is returned.
        if (lastActivatedShopBundle == ShopBundleType.None)
        {
            return available[0];
        }

        // Throws when lastActivatedNonRandomBundle is absent from the sequence, and None is always
        // absent.
        if (false == bundlesToSequentialIndex.Any(c => c.Value == lastActivatedNonRandomBundle))
        {
            throw new Exception("GetNextActiveShopBundle: not found bundle: " + lastActivatedNonRandomBundle);
        }

        var indexOfLastActivated = bundlesToSequentialIndex.Where(c => c.Value == lastActivatedNonRandomBundle).FirstOrDefault().Key;
        bool placeholderNeeded = false;

        if (GetShopBundleCategory(lastActivatedShopBundle) == ShopBundleCategory.RandomCoinsBundle)
        {   // if last activated bundle is random we shift offset by 1 because lastActivatedNonRandomBundle already changed

            indexOfLastActivated += 1;

            // After a coin bundle, while any non-coin bundle is unbought, coin slots are skipped
            // so that two coin bundles do not start back to back.
            if (available.Any(c => GetShopBundleCategory(c) == ShopBundleCategory.None))
            {
                placeholderNeeded = true;
            }
        }

        if (indexOfLastActivated >= itemsCount)
        {   // if looped index back to 0, possibly used shifted variant on prev actions
            indexOfLastActivated = 0;
        }

        // The search begins one slot past the last position.
        var nextIndex = indexOfLastActivated + 1;
        // Count + 1 iterations visit every slot once, wrapping through index 0, and then the start
        // slot again; the throw after the loop is reached only when no slot qualifies.
        for (int i = 0; i <= bundlesToSequentialIndex.Count; ++i)
        {
            if (nextIndex >= itemsCount)
            {
                nextIndex = 0;
            }

            // skipTime is true for the coin slots while placeholderNeeded holds.
            bool skipTime = placeholderNeeded && GetShopBundleCategory(bundlesToSequentialIndex[nextIndex]) != ShopBundleCategory.None;
            if (!skipTime && available.Contains(bundlesToSequentialIndex[nextIndex]))
            {
                return bundlesToSequentialIndex[nextIndex];
            }

            ++nextIndex;
        }

        throw new Exception("GetNextActiveShopBundle: Failed to find last activated when search new active shop bundle: " + lastActivatedShopBundle);
    }

    /// <summary>
    /// The amount is the product's supply-pack count, added under the given box key, which raises
    /// or defers the pack events before AssistantPackBought fires.
    /// </summary>
    public void BuyAssistantPack(Billing.ProductId id, string assistantPackKey)
    {
        AddUnopenedPack(assistantPackKey, Billing.InAppUtils.SupplyPacksInfo.GetAmount(id));
        AssistantPackBought(id);
    }

    /// <summary>
    /// With the assistant-pack shop panel open the coins go to MoneyManager's stash; otherwise they
    /// go straight to the balance.
    /// </summary>
    public void BuyCoinPack(Billing.ProductId id)
    {
        int coins = Billing.InAppUtils.CoinPacksInfo.GetAmount(id);
        if (IsAssistantPackShopPanelActive)
        {
            MoneyManager.Instance.AddCurrencyToStash(InGameCurrencies.Coins, coins);
        }
        else
        {
            MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, coins);
        }
        CoinPacksBought(id);
    }

    /// <summary>
    /// Grants a bundle once: it records the bundle as bought, pays out its coins and packs, ends
    /// the active bundle now and creates a cooldown. It then raises ShopBundleBought with the units
    /// that were still locked. A second purchase of the same bundle only logs.
    /// </summary>
    public void BuyShopBundle(ShopBundleType shopBundle)
    {
        Log("Buy shop bundle: " + shopBundle);

        if (boughtShopBundles.Contains(shopBundle))
        {
            Log("WARNING bundle was bought more than 1 times: " + shopBundle);
            return;
        }

        // True when the map scene shows AssistantPackShopMenu. In that case coins stay in the
        // stash, pack events stay suspended, and paint events are suspended when the bundle has a
        // locked paint.
        var suspendActions = Game.Instance.SceneController is MapController && MenuManager.Instance != null && MenuManager.Instance.GetMenu<AssistantPackShopMenu>().IsShowing;

        var units = GetUnitsUnlockingByShopBundle(shopBundle);
        // The lock check runs before the bundle joins boughtShopBundles.
        List<CreatureTemplate.CreatureType> lockedUnitsOpenedByBundle = units.Where(
                u => UnitsManager.Instance.GetUnitUnlockInfo(u).IsLocked
            ).ToList();

        boughtShopBundles.Add(shopBundle);

        var info = shopBundlesInfos[shopBundle];

        {
            int coins = info.Coins;
            if (coins > 0)
            {
                MoneyManager.Instance.AddCurrencyToStash(InGameCurrencies.Coins, coins);

                if (!suspendActions)
                    MoneyManager.Instance.AddCurrencyFromStash(InGameCurrencies.Coins, coins);
            }
        }

        {
            int packs = info.Packs;
            if (packs > 0)
            {
                // Suspending first turns the AddUnopenedPack events into a deferred raise. They
                // fire here unless suspended actions keep them waiting for
                // ResumeEventPacksChanged, which the scene-change hook from Init also calls.
                SuspendEventPacksChanged();

                AddUnopenedPack(DefaultBoxKey, packs);

                if (!suspendActions)
                    ResumeEventPacksChanged();
            }
        }

        {
            bool needShowPaints = ShopBundleRewards[shopBundle].Paints.Any(p => !PaintManager.Instance.IsPaintUnlocked(p));
            if (needShowPaints && suspendActions)
            {
                PaintManager.Instance.SuspendEventPaintsChanged();
            }
        }

        // Clears the bundle directly rather than through ActivateShopBundle.
        // lastActivatedShopBundle stays, so CreateCooldown and later sequencing still see the
        // bought bundle as the last one started.
        activeShopBundle = ShopBundleType.None;
        lastShopBundleEnd = ConfigAndDateLoader.Instance.NTPBasedDate;

        CreateCooldown();
        ShopBundleBought(shopBundle, lockedUnitsOpenedByBundle);
    }

    public void SuspendEventPacksChanged()
    {
        eventPacksChangedIsSuspended = true;
    }

    /// <summary>
    /// Does nothing unless suspended; pending events are raised once and the pending flag is
    /// cleared.
    /// </summary>
    public void ResumeEventPacksChanged()
    {
        if (!eventPacksChangedIsSuspended)
            return;

        eventPacksChangedIsSuspended = false;
        if (eventPacksChangedWillRaiseOnResume)
        {
            eventPacksChangedWillRaiseOnResume = false;
            AssistantPacksCountChanged();
            NotificationUpdated();
        }
    }

    /// <summary>
    /// Defers the check to SaveLoaded when save data is not loaded yet, because the check reads the
    /// loaded schedule.
    /// </summary>
    public void NeedCheckActiveShopBundle()
    {
        if (SaveGameService.Instance.IsLoaded)
        {
            CheckActiveShopBundle();
        }
        else
        {
            checkActiveShopBundleAtSaveLoaded = true;
        }
    }

    /// <summary>
    /// Index 0 is the amount read from "iap_coinsAmount1"; an index at or beyond IAPCount throws.
    /// </summary>
    public int GetCoinPackAmount(int zeroBasedIndex)
    {
        return coinPacksAmounts[zeroBasedIndex];
    }
}
