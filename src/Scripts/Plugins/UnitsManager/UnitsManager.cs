/*
 * Loads creature templates from config dictionaries and tracks each human unit's progress: whether
 * it is claimed, how it was bought, and whether it has appeared on the quests panel. That progress
 * is saved and restored through ISaveable. The unlock state is never stored; GetUnitUnlockInfo
 * works it out on each call from that progress, Shop bundles, player rank and each template's
 * BuyCondition, and most list properties filter creatures by that result. Init must run once after
 * Shop exists. ClearLoadedItems, LoadItems and PostLoadItems fill the creature list, and
 * CleanupBeforeOnLoad must run before OnLoad. OnLoad builds humanUnitsData only for human units
 * already loaded, so unlock, claim and quest-panel lookups need creatures loaded before the save
 * is applied.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using SaveGame;

public class UnitsManager : CommonReader, ISaveable
{
    /// <summary>
    /// Each event starts with an empty handler so it can be raised directly without a null check.
    /// </summary>
    public event Action<CreatureTemplate.CreatureType> NewUnitCanBeHired = _ => { };
    public event Action<CreatureTemplate.CreatureType> UnitClaimed = _ => { };
	public event Action UnitCoinsCostChanged = () => { };
    /// <summary>
    /// Keyed by currency. Init adds a no-op entry for every currency in MoneyManager.AllCurrencies,
    /// and OnLevelGained indexes it directly, so a currency without an entry would throw there.
    /// </summary>
    private SortedList<InGameCurrencies, Action> newUnitCanBeBoughtForCurrencyEvents =
        new SortedList<InGameCurrencies, Action>();

    public UnitsManager()
        : base(string.Empty)
    {
    }

    /// <summary>
    /// Consulted by GetGender only after IsHumanPerson has passed.
    /// </summary>
    private static readonly CreatureTemplate.CreatureType[] Women =
    {
        CreatureTemplate.CreatureType.h_charlotte,
        CreatureTemplate.CreatureType.h_judi,
        CreatureTemplate.CreatureType.h_medic
    };

    /// <summary>
    /// Created eagerly with the class, but Init and the load calls still have to run before most
    /// members work.
    /// </summary>
    private static UnitsManager instance = new UnitsManager();

    /// <summary>
    /// Enforced by the UnitsSelectedForBattle getter and setter and again when the selection is
    /// loaded.
    /// </summary>
    public const int MaxUnitsForBattle = 6;

    public static UnitsManager Instance
    {
        get { return UnitsManager.instance; }
    }

    public SortedList<InGameCurrencies, Action> NewUnitCanBeBoughtForCurrency
    {
        get { return newUnitCanBeBoughtForCurrencyEvents; }
    }

    /// <summary>
    /// Locked means at least one UnitLockedFlags bit is set. NeedClaim means nothing blocks the
    /// unit but it has not been claimed. Unlocked means it has been claimed.
    /// </summary>
    public enum UnitUnlockState
    {
        Locked,
        NeedClaim,
        Unlocked
    }

    /// <summary>
    /// None means the unit was not bought individually. Bundle purchases are tracked by Shop, not
    /// here.
    /// </summary>
    public enum UnitBuyMethod
    {
        None,
        Coins,
        Badges,
        Heads,
    }

    /// <summary>
    /// Bits combine. A unit that needs both currency and a higher rank has the value 3
    /// (NeedSpendInGameCurrency | NeedPlayerRank).
    /// </summary>
    [Flags]
    public enum UnitLockedFlags
    {
        Zero = 0,
        NeedSpendInGameCurrency = 1 << 0,
        NeedPlayerRank = 1 << 1,
        NeedShopBundle = 1 << 2,
    }

    /// <summary>
    /// Immutable snapshot whose two constructors enforce that State is Locked exactly when
    /// LockedFlags is non-zero.
    /// </summary>
    public class UnlockInfo
    {
        /// <summary>
        /// Used only for NeedClaim and Unlocked, and forces the flags to Zero.
        /// </summary>
        public UnlockInfo(UnitUnlockState state)
        {
            if (state == UnitUnlockState.Locked)
            {
                throw new Exception("Unlock info constructor with UnitUnlockState argument do not expect locked state. Use UnitLockedFlags constructor.");
            }

            this.State = state;
            this.LockedFlags = UnitLockedFlags.Zero;
        }

        /// <summary>
        /// Any non-zero flag set makes the info Locked.
        /// </summary>
        public UnlockInfo(UnitLockedFlags flags)
        {
            if (flags == UnitLockedFlags.Zero)
            {
                throw new Exception("Haven't lock flags, so why UnlockInfo marked as locked?");
            }

            this.State = UnitUnlockState.Locked;
            this.LockedFlags = flags;
        }

        public UnitUnlockState State { get; private set; }
        public UnitLockedFlags LockedFlags { get; private set; }

        public bool IsLocked { get { return this.State == UnitUnlockState.Locked; } }

        /// <summary>
        /// True only when every bit of flags is set. With LockedFlags 3 and flags 1: 3 &amp; 1 ==
        /// 1, so true. Passing Zero always returns true.
        /// </summary>
        public bool IsAllCheckingFlagsLocked(UnitLockedFlags flags)
        {
            if ((this.LockedFlags & flags) == flags)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when at least one bit overlaps. Passing Zero always returns false.
        /// </summary>
        public bool IsAnyCheckingFlagsLocked(UnitLockedFlags flags)
        {
            if ((this.LockedFlags & flags) != UnitLockedFlags.Zero)
            {
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return "UnitsManager.UnlockInfo; State: " + this.State + "; Flags: " + this.LockedFlags;
        }
    }

    /// <summary>
    /// Per-unit progress restored from the save; it changes only through the Set methods below.
    /// </summary>
    private class CreatureData
    {
        public CreatureData(CreatureTemplate.CreatureType type, bool isClaimed, bool didAppearOnQuestsPanel, UnitBuyMethod buyMethod)
        {
            this.Type = type;
            this.IsClaimed = isClaimed;
            this.DidAppearOnQuestsPanel = didAppearOnQuestsPanel;
            this.BuyMethod = buyMethod;
        }

        public CreatureTemplate.CreatureType Type { get; private set; }
        public bool IsClaimed { get; private set; }
        public bool DidAppearOnQuestsPanel { get; private set; }
        public UnitBuyMethod BuyMethod { get; private set; }

        /// <summary>
        /// Reflects individual purchases only; GetUnitLockedFlags checks Shop separately for bundle
        /// purchases.
        /// </summary>
        public bool IsBought
        {
            get { return this.BuyMethod != UnitBuyMethod.None; }
        }

        public void SetClaimed()
        {
            this.IsClaimed = true;
        }

        public void SetAppearedOnQuestsPanel()
        {
            this.DidAppearOnQuestsPanel = true;
        }

        /// <summary>
        /// Cannot reset to None. Any existing method is overwritten here; SetUnitBought is what
        /// refuses a second purchase.
        /// </summary>
        public void SetBought(UnitBuyMethod buyMethod)
        {
            if (buyMethod == UnitBuyMethod.None)
            {
                throw new InvalidOperationException("buyMethod is None");
            }

            this.BuyMethod = buyMethod;
        }
    }

    /// <summary>
    /// Works as a latch: once it becomes true it stays true, and it is saved and loaded as is.
    /// </summary>
    private bool wasAnyBattleUnitRageable = false;
    /// <summary>
    /// Replaced by ClearLoadedItems, appended to by LoadItems, then filtered by PostLoadItems; kept
    /// sorted by PresentationOrderId.
    /// </summary>
    private List<CreatureTemplate> creatures;
    /// <summary>
    /// Backing list created in CleanupBeforeOnLoad; the UnitsSelectedForBattle getter may overwrite
    /// it.
    /// </summary>
    private List<CreatureTemplate.CreatureType> unitsSelectedForBattle;
    /// <summary>
    /// One entry per human unit present during OnLoad. Indexer lookups for any other id throw
    /// KeyNotFoundException.
    /// </summary>
    private SortedList<CreatureTemplate.CreatureType, CreatureData> humanUnitsData;

    // ----------------------------------
    // Units types
    // ----------------------------------

    public static bool IsHumanPerson(CreatureTemplate.CreatureType type)
    {
        // Both bounds are exclusive, so ids 1 through 25 qualify.
        return (int)type > 0 && (int)type < 26;
    }

    public static bool IsSpecialHuman(CreatureTemplate.CreatureType type)
    {
        // Exclusive bounds leave only ids 401 and 402.
        return (int)type > 400 && (int)type < 403;
    }

    public static bool IsUnCollectibleHuman(CreatureTemplate.CreatureType type)
    {
        // Exclusive bounds leave only id 501.
        return (int)type > 500 && (int)type < 502;
    }

    public static bool IsHumanItem(CreatureTemplate.CreatureType type)
    {
        // Ids 101 through 108.
        return (int)type > 100 && (int)type < 109;
    }

    public static bool IsZombie(CreatureTemplate.CreatureType type)
    {
        // Ids 201 through 237.
        return (int)type > 200 && (int)type < 238;
    }

    public static bool IsBandit(CreatureTemplate.CreatureType type)
    {
        // Ids 301 through 304.
        return (int)type > 300 && (int)type < 305;
    }

    public static bool IsBase(CreatureTemplate.CreatureType type)
    {
        return type == CreatureTemplate.CreatureType.h_base || type == CreatureTemplate.CreatureType.z_base;
    }

	public static bool IsUnitMakeGuaranteedBusDamage(CreatureTemplate.CreatureType type)
	{
		return type == CreatureTemplate.CreatureType.z_boss;
	}

    public static bool IsBoss(CreatureTemplate.CreatureType type)
    {
        return type == CreatureTemplate.CreatureType.z_boss || type == CreatureTemplate.CreatureType.z_megavolt;
    }

    public static bool IsUnitInvisibleForHumans( CreatureTemplate.CreatureType type)
    {
        return type == CreatureTemplate.CreatureType.z_freehugs;
    }

    public static bool IsStandingUnit(ICommonBehaviour unit)
    {
        // Support and Base units both count as standing.
        return unit.Type == UnitType.Support || unit.Type == UnitType.Base;
    }

    public static bool IsTeammatesDebuffer(CreatureTemplate.CreatureType creature)
    {
        return creature == CreatureTemplate.CreatureType.h_saw;
    }

    public static CreatureTemplate.CreatureGender GetGender(CreatureTemplate.CreatureType creature)
    {
        // Non-persons, items included, get None; persons not in Women are Male.
        if (!IsHumanPerson(creature))
        {
            return CreatureTemplate.CreatureGender.None;
        }

        if (Women.Contains(creature))
        {
            return CreatureTemplate.CreatureGender.Female;
        }

        return CreatureTemplate.CreatureGender.Male;
    }

    public IEnumerable<CreatureTemplate> Creatures
    {
        get { return this.creatures; }
    }

    /// <summary>
    /// These are lazy queries over creatures, re-run on every enumeration.
    /// </summary>
    public IEnumerable<CreatureTemplate> HumanPeople
    {
        get { return this.GetUnits(c => IsHumanPerson(c.UnitId)); }
    }

    public IEnumerable<CreatureTemplate> HumanItems
    {
        get { return this.GetUnits(c => IsHumanItem(c.UnitId)); }
    }

    public IEnumerable<CreatureTemplate> Zombies
    {
        get { return this.GetUnits(c => IsZombie(c.UnitId)); }
    }

    public IEnumerable<CreatureTemplate> Bandits
    {
        get { return this.GetUnits(c => IsBandit(c.UnitId)); }
    }

    // чисто юниты для экрана найма
    public IEnumerable<CreatureTemplate> HumanUnits
    {
        // Persons come first, then items, each group in presentation order.
        get { return this.HumanPeople.Concat(HumanItems); }
    }

    // чисто юниты для экрана найма
    public IEnumerable<CreatureTemplate> AvailableHumanPeople
    {
        // Available means not Locked, so NeedClaim units count as available. IsHumanUnitAvailable
        // throws for non-human units, and these sources contain only human units.
        get { return this.HumanPeople.Where(u => this.IsHumanUnitAvailable(u)); }
    }

    // чисто юниты для экрана найма
    public IEnumerable<CreatureTemplate> AvailableHumanItems
    {
        get { return this.HumanItems.Where(u => this.IsHumanUnitAvailable(u)); }
    }

    // чисто юниты для экрана найма
    public IEnumerable<CreatureTemplate> AvailableUnits
    {
        get { return this.HumanUnits.Where(u => this.IsHumanUnitAvailable(u)); }
    }

    // чисто юниты для экрана найма
    public IEnumerable<CreatureTemplate> UnavailableUnits
    {
        // Only units whose unlock state is Locked.
        get { return this.HumanUnits.Where(u => !this.IsHumanUnitAvailable(u)); }
    }

    public IEnumerable<CreatureTemplate.CreatureType> UnitsSelectedForBattle
    {
        get
        {
			// If six or fewer units are available, the stored selection is replaced by all of
			// them. If more are available and exactly six are stored, the stored list is returned
			// as is. Otherwise the first six available units are taken. For example, with 8
			// available and 4 stored, the result is the first 6 available. Reading this property
			// can therefore change saved state.
			var availableUnits = this.AvailableUnits.ToList();

		    if (availableUnits.Count <= MaxUnitsForBattle)
		    {
				this.unitsSelectedForBattle = availableUnits.Select(t => t.UnitId).ToList();
				return this.unitsSelectedForBattle;
		    }

		    if (this.unitsSelectedForBattle.Count == MaxUnitsForBattle)
		    {
			    return this.unitsSelectedForBattle;
		    }

		    this.unitsSelectedForBattle =
			    availableUnits.Take(MaxUnitsForBattle).Select(u => u.UnitId).ToList();
            return this.unitsSelectedForBattle;
        }
        set
        {
            // value is enumerated only after Clear. A lazy sequence built from this same list
            // would therefore see it empty, which is why ReplaceUnitSelectedForBattle calls ToList
            // first. Duplicates are dropped and the list is capped at six.
            this.unitsSelectedForBattle.Clear();
            this.unitsSelectedForBattle.AddRange(value.Distinct().Take(MaxUnitsForBattle));
        }
    }

    public IEnumerable<CreatureTemplate> UnitsCanBeBoughtForInGameCurrency
    {
        // Locked units that can be bought with currency right away, not blocked by rank.
        get { return this.UnavailableUnits.Where(u => this.CanGetLockedUnitByInGameCurrency(u)); }
    }

    public IEnumerable<CreatureTemplate> UnitsCanBeBoughtForBundle
    {
        get { return this.UnavailableUnits.Where(u => this.CanGetLockedUnitByBundle(u)); }
    }

    public bool CanBuyAnyUnitForInGameCurrency
    {
        // Also compares the discounted price with the player's current balance, unlike
        // UnitsCanBeBoughtForInGameCurrency.
        get { return this.HumanUnits.Any(u => this.CanBuyUnitForInGameCurrencyNow(u.UnitId)); }
    }

    public bool CanUpgradeAnyHumanPerson
    {
        get
        {
            return this.AvailableHumanPeople.Any(u => UnitUpgradeManager.Instance.HasResourcesForPersonUpgrade(u.UnitId));
        }
    }

    public bool CanUpgradeAnyHumanItem
    {
        get
        {
            return this.AvailableHumanItems.Any(u => BattleItemUpgradeManager.Instance.HasResourcesForBattleItemUpgrade(u.UnitId));
        }
    }

	public bool CanUpgradeAnyHumanUnit
	{
		get { return this.CanUpgradeAnyHumanPerson || this.CanUpgradeAnyHumanItem; }
	}

    public bool CanBuyAnyHumanPersonRankTaken
    {
        // Requires a person whose rank reward has been taken and who is affordable now.
        get { return this.HumanPeople.Any(u => this.CanBuyHumanPersonRankTaken(u.UnitId)); }
    }

    public bool WasAnyBattleUnitRageable
    {
        get
        {
            // Computed only while the flag is still false, so later changes to the team cannot
            // turn it back off.
            if ( ! this.wasAnyBattleUnitRageable )
            {
                this.wasAnyBattleUnitRageable = this.IsAnyBattleUnitRageable();
            }

            return this.wasAnyBattleUnitRageable;
        }
    }

    public void Init()
    {
        // Call once. A second call would subscribe every handler again and fail on the duplicate
        // currency keys added below.
        if (Shop.Instance == null)
        {
            throw new Exception("Shop must be inited before UnitsManager Init()");
        }

        RankStorage.Instance.LevelGained += this.OnLevelGained;
        Shop.Instance.ShopBundleBought += this.OnShopBundleBought;
        OffersManager.Instance.Changed += this.OnOffersChanged;
        MissionsStorage.Instance.MissionAttemptAdded += OnMissionAttemptAdded;
        SaveGame.SaveGameService.Instance.Loaded += this.OnSaveLoaded;

        foreach (var c in MoneyManager.AllCurrencies)
        {
            this.newUnitCanBeBoughtForCurrencyEvents.Add(c, () => { });
        }
    }

	public override void ClearLoadedItems()
	{
		// Must run before LoadItems, which only appends to this list.
		this.creatures = new List<CreatureTemplate>();
	}

	public override bool LoadItems(Dictionary<string, object> dict)
	{
		// Looks up the section "unit_" + the enum name for each id in CreatureTemplate.AllUnitIds.
		// Ids without a section are skipped. Missing required keys inside a section make
		// ParseJson2Creature throw.
		foreach (CreatureTemplate.CreatureType unit in CreatureTemplate.AllUnitIds)
		{
			Dictionary<string, object> values = this.GetValues(dict, "unit_" + unit, false);
			if (values == null)
			{
				continue;
			}

			var creature = new CreatureTemplate();
			this.ParseJson2Creature(creature, unit, values);

			this.creatures.Add(creature);
		}

		SortCreatures();

		return true;
	}

    public override void PostLoadItems()
    {
        // Keeps zombies, bandits, special humans, units sold in a Shop bundle, and anything with
        // PlayerRank 1 or higher. A human person with no PlayerRank key defaults to 0 and is
        // dropped unless a bundle contains it. Shop must already know its bundles.
        this.creatures = this.creatures.Where( c =>
        {
            if ( IsZombie(c.UnitId) || IsBandit(c.UnitId) || IsSpecialHuman(c.UnitId) || Shop.Instance.HaveShopBundleWithUnit( c.UnitId ) )
            {
                return true;
            }

            if ( c.PlayerRank >= 1 )
            {
                return true;
            }

            return false;
        } ).ToList();
    }

    private void OnOffersChanged()
    {
        // Discounts feed into GetCost, so an offer change is passed on as a cost change.
        this.UnitCoinsCostChanged();
    }

    public UnlockInfo GetUnitUnlockInfo(CreatureTemplate.CreatureType unitId)
    {
        // GetCreature returns null for an unknown id, which makes the overload below throw.
        return this.GetUnitUnlockInfo(this.GetCreature(unitId));
    }

    private bool IsAnyBattleUnitRageable()
    {
        // Reads the selection through its getter, which may rewrite it first.
        return this.UnitsSelectedForBattle.Any( unit => this.GetUnitCost( unit ).Rage > 0 );
    }

    public bool CanUnitReplaceSomeone(CreatureTemplate.CreatureType unitId)
    {
        // True only when the team is full and the unit is not already in it.
        return this.UnitsSelectedForBattle.Count() == MaxUnitsForBattle && ! this.UnitsSelectedForBattle.Contains(unitId);
    }

	public bool IsCreatureHaveWeapon(CreatureTemplate creature, Weapon.WeaponType type)
	{
		Weapon weapon = creature.Weapon;

		// Units without a weapon never match.
		if (weapon == null)
		{
			return false;
		}
		return (weapon.Type == type);
	}

    private UnitLockedFlags GetUnitLockedFlags(CreatureTemplate creature)
    {
        UnitLockedFlags flags = UnitLockedFlags.Zero;

        var unitId = creature.UnitId;

        // A unit bought either way gets no flags, even if its rank is still too low.
        bool unitBoughtByShopBundle = Shop.Instance.UnitBoughtByShopBundle(unitId);
        bool unitBoughtIndividually = this.humanUnitsData[unitId].IsBought;
        bool alreadyBought = unitBoughtByShopBundle || unitBoughtIndividually;

        if (alreadyBought)
        {
            return flags;
        }

        bool unlockingByBundle = Shop.Instance.HaveShopBundleWithUnit(unitId);
        bool unlockingByInGameCurrency = creature.BuyCondition != null;
        bool unlockingByRank = creature.PlayerRank > RankStorage.Instance.PlayerLevel;

        // The flags are independent. For example, a unit with a BuyCondition and PlayerRank 5 at
        // player level 3, not in any bundle, gets NeedSpendInGameCurrency | NeedPlayerRank. A unit
        // with no BuyCondition, no bundle and a reached rank gets Zero, which means NeedClaim.
        if (unlockingByBundle)
        {
            flags |= UnitLockedFlags.NeedShopBundle;
        }

        if (unlockingByInGameCurrency)
        {
            flags |= UnitLockedFlags.NeedSpendInGameCurrency;
        }

        if (unlockingByRank)
        {
            flags |= UnitLockedFlags.NeedPlayerRank;
        }

        return flags;
    }

    public UnlockInfo GetUnitUnlockInfo(CreatureTemplate creature)
    {
        if (creature == null)
        {
            throw new Exception("Can't get unlock state of null unit");
        }

        var unitId = creature.UnitId;

        // Claimed takes priority over everything, then any lock flags, then NeedClaim.
        var unitData = this.humanUnitsData[creature.UnitId];
        if (unitData.IsClaimed)
        {
            return new UnlockInfo(UnitUnlockState.Unlocked);
        }

        var lockedFlags = this.GetUnitLockedFlags(creature);
        if (lockedFlags != UnitLockedFlags.Zero)
        {
            return new UnlockInfo(lockedFlags);
        }

        return new UnlockInfo(UnitUnlockState.NeedClaim);
    }

    private void OnLevelGained()
    {
        // Counts, per currency, units whose PlayerRank equals the new level and that still need
        // currency. Each currency's callback is then invoked once, however many units matched. For
        // example, two coin units at rank 4 reached at level 4 give one coin callback. Units with
        // PlayerRank 1 or lower are skipped.
        var eventsToRaise = new InGameCurrenciesList();
        int curPlayerRank = RankStorage.Instance.PlayerLevel;

        foreach (CreatureTemplate creature in HumanUnits)
        {
            int unitPlayerRank = creature.PlayerRank;

            if (unitPlayerRank <= 1)
            {
                continue;
            }

            var unlockInfo = this.GetUnitUnlockInfo(creature);

            bool isNewUnlockUnit = unitPlayerRank == curPlayerRank;

            // A unit still locked only by rank at this level does not count.
            if (isNewUnlockUnit &&
                unlockInfo.IsAllCheckingFlagsLocked(UnitLockedFlags.NeedSpendInGameCurrency))
            {
                ++eventsToRaise[creature.BuyCondition.Currency];
            }
        }

        foreach (var currency in MoneyManager.AllCurrencies)
        {
            var events = eventsToRaise[currency];
            if (events > 0)
            {
                this.newUnitCanBeBoughtForCurrencyEvents[currency]();
            }
        }
    }

    private void OnShopBundleBought(Shop.ShopBundleType shopBundle, List<CreatureTemplate.CreatureType> unlockedUnits)
    {
        // Raised for every unit in the list, even ones that were already hireable.
        foreach (CreatureTemplate.CreatureType unit in unlockedUnits)
        {
            this.NewUnitCanBeHired(unit);
        }
    }

    // ISaveable

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Claimed and quest-panel units are written as space-separated integers, while the
        // selection and the bought lists use enum names. OnLoad parses each list in the matching
        // form. Only the server saver is used.
        string claimedUnits = string.Join(" ", this.humanUnitsData.Values
            .Where(d => d.IsClaimed)
            .Select(d => ((int)d.Type).ToString())
            .ToArray());

        saverServer.SaveItem("UnitsManager.ClaimedUnits", claimedUnits);

        // Writes the raw backing list, not the getter's possibly recomputed selection.
        string unitsSelectedForBattle = string.Join(" ", this.unitsSelectedForBattle.Select(t => t.ToString()).ToArray());

        saverServer.SaveItem("UnitsManager.UnitsSelectedForBattle", unitsSelectedForBattle);

        string unitsAppearedOnQuestsPanel = string.Join(" ", this.humanUnitsData.Values
            .Where(x => x.DidAppearOnQuestsPanel)
            .Select(d => ((int)d.Type).ToString())
            .ToArray());

        saverServer.SaveItem("UnitsManager.UnitsAppearedOnQuestsPanel", unitsAppearedOnQuestsPanel);

        saverServer.SaveItem("UnitsManager.WasAnyBattleUnitRageable", this.wasAnyBattleUnitRageable);

        // Only Coins and Heads purchases are written, and OnLoad reads back only those two lists.
        string boughtForCoinsUnits = string.Join(" ", this.humanUnitsData.Values
            .Where(x => x.BuyMethod == UnitBuyMethod.Coins)
            .Select(d => d.Type.ToString())
            .ToArray());

        // This key and the heads key use the "UnitManager." prefix, and OnLoad uses the same
        // spelling, so any rename has to change both places.
        saverServer.SaveItem("UnitManager.boughtForCoinsUnits", boughtForCoinsUnits);

        string boughtForHeadsUnits = string.Join(" ", this.humanUnitsData.Values
            .Where(x => x.BuyMethod == UnitBuyMethod.Heads)
            .Select(d => d.Type.ToString())
            .ToArray());

        // Omitted when empty; OnLoad's empty-string default reads a missing key as no heads
        // purchases.
        if (!string.IsNullOrEmpty(boughtForHeadsUnits))
        {
            saverServer.SaveItem("UnitManager.boughtForHeadsUnits", boughtForHeadsUnits);
        }
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
        // Must run before OnLoad, which uses Add on this list, and Add throws on a key that
        // already exists.
        this.humanUnitsData = new SortedList<CreatureTemplate.CreatureType, CreatureData>();
        this.unitsSelectedForBattle = new List<CreatureTemplate.CreatureType>();
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        var claimedUnits = loaderServer.LoadItem("UnitsManager.ClaimedUnits", string.Empty);
        // RemoveEmptyEntries makes an empty or missing value yield no ids; int.Parse throws on any
        // non-numeric token.
        var claimedUnitIds = claimedUnits.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
            .Select(s => int.Parse(s)).ToList();

        var unitsAppearedOnQuestsPanel = loaderServer.LoadItem("UnitsManager.UnitsAppearedOnQuestsPanel", string.Empty);
        var unitsAppearedOnQuestsPanelIds = unitsAppearedOnQuestsPanel.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
            .Select(s => int.Parse(s)).ToList();

        var boughtForCoinsUnits = loaderServer.LoadItem("UnitManager.boughtForCoinsUnits", string.Empty);
        var boughtForCoinsUnitIds = new List<CreatureTemplate.CreatureType>();

        // Tokens that ParseUnit rejects are skipped instead of failing the load.
        foreach (var id in boughtForCoinsUnits.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            CreatureTemplate.CreatureType unit;
            if (CreatureTemplate.ParseUnit(id, out unit, true))
            {
                boughtForCoinsUnitIds.Add(unit);
            }
        }

        var boughtForHeadsUnits = loaderServer.LoadItem("UnitManager.boughtForHeadsUnits", string.Empty);
        var boughtForHeadsUnitIds = new List<CreatureTemplate.CreatureType>();

        foreach (var id in boughtForHeadsUnits.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            CreatureTemplate.CreatureType unit;
            if (CreatureTemplate.ParseUnit(id, out unit, true))
            {
                boughtForHeadsUnitIds.Add(unit);
            }
        }

        // Every loaded human unit gets an entry even if the save does not mention it. Saved ids
        // for units that are not loaded are dropped.
        foreach (var creature in this.HumanUnits)
        {
            var unitId = creature.UnitId;

			var wasClaimed = claimedUnitIds.Contains((int)unitId);
            var didAppearOnQuestsPanel = unitsAppearedOnQuestsPanelIds.Contains((int)unitId);
            var boughtUnitForCoins = boughtForCoinsUnitIds.Contains(unitId);
            var boughtUnitForHeads = boughtForHeadsUnitIds.Contains(unitId);

            // Coins wins if a unit appears in both bought lists.
            UnitBuyMethod method = boughtUnitForCoins ? UnitBuyMethod.Coins : boughtUnitForHeads ? UnitBuyMethod.Heads : UnitBuyMethod.None;

            // h_naked is always claimed and never marked bought or seen, whatever the save says.
            if (unitId == CreatureTemplate.CreatureType.h_naked)
            {
                humanUnitsData.Add(unitId, new CreatureData(unitId, true, false, UnitBuyMethod.None));
            }
            else
            {
                humanUnitsData.Add(unitId, new CreatureData(unitId, wasClaimed, didAppearOnQuestsPanel, method));
            }
        }

        var selectedUnits = loaderServer.LoadItem("UnitsManager.UnitsSelectedForBattle", string.Empty);
        // Tokens that parse to None are dropped. The setter then removes duplicates and caps the
        // list at six.
        var selectedUnitIds = selectedUnits.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
            .Select(CreatureTemplate.ParseUnit).Where(u => u != CreatureTemplate.CreatureType.None).Take(MaxUnitsForBattle);

        UnitsSelectedForBattle = selectedUnitIds;

        // A missing key reads as false.
        wasAnyBattleUnitRageable = loaderServer.LoadItem("UnitsManager.WasAnyBattleUnitRageable", false);
    }

    // ---------------------------------
    // Public
    // ---------------------------------

	private void ParseJson2Creature(CreatureTemplate creature, CreatureTemplate.CreatureType unitId, Dictionary<string, object> dict)
	{
		// Keys read with the indexer are required and throw KeyNotFoundException if absent. Keys
		// read through TryGetValue or GetValue are optional.
		creature.UnitId = unitId;

		var cost = Convert.ToInt32(dict["cost"]);
		var rage = Convert.ToInt32(dict["rageCost"]);
	    creature.Cost = new CreatureTemplate.CostInfo(cost, rage);

		creature.Cooldown = TimeSpan.FromSeconds(Convert.ToInt32(dict["cooldown"]));

        object playerRank;
	    // A missing PlayerRank becomes 0, which PostLoadItems treats as a reason to drop a unit
	    // that is not a zombie, bandit, special human or bundle unit.
	    creature.PlayerRank = dict.TryGetValue("PlayerRank", out playerRank) ? Convert.ToInt32(playerRank) : 0;

	    // A null result means the unit cannot be bought with currency; GetUnitLockedFlags, GetCost
	    // and SetUnitBought all branch on that.
	    creature.BuyCondition = CreatureTemplate.UnitBuyCondition.Parse(dict);

        creature.PresentationOrderId = Convert.ToInt32(dict["presentationOrderId"]);

        creature.MaxHP = Convert.ToInt32(Convert.ToInt32(dict["healthPoints"]));

	    creature.MeleeDamage.LoadConfigDamage(Convert.ToInt32(dict["damage"]));
        creature.PoisonDamage.TryLoadConfigDamage(dict, "poison");

        // Commas become dots before an invariant-culture parse, so "0,25" and "0.25" both give
        // 0.25. The resist values and the weapon's float fields follow the same pattern.
        creature.MeleeDamage.LoadConfigCrit( Convert.ToSingle((dict["critChance"]).ToString().Replace(",", "."), CultureInfo.InvariantCulture) );
        creature.MoveSpeedVisual = Convert.ToInt32(dict["moveSpeed"].ToString());

		// Falls back to 0 when "push" is absent, converted to a string for PushInfo.
		creature.PushInfo = new PushInfo(GetValue(dict, "push", 0).ToString());

        creature.Freeze = Convert.ToInt32(GetValue(dict, "freezing", 0));
        creature.Agility = Convert.ToInt32(dict["agility"]);
        creature.Aggression = Convert.ToInt32(dict["aggression"]);

        creature.AoeRadius = Convert.ToSingle(dict["AoeX"]);
        creature.AoeHalfRadiusZ = Convert.ToSingle(dict["AoeHalfZ"]);
		
	    creature.DamageResist.SetResist(DamageType.Melee, Convert.ToSingle((dict["meleeResist"]).ToString().Replace(",", "."), CultureInfo.InvariantCulture));
	    creature.DamageResist.SetResist(DamageType.Range, Convert.ToSingle((dict["rangeResist"]).ToString().Replace(",", "."), CultureInfo.InvariantCulture));
        creature.DamageResist.SetResist(DamageType.Explosion,
            Convert.ToSingle((dict["explosionResist"]).ToString().Replace(",", "."), CultureInfo.InvariantCulture));
        creature.DamageResist.SetResist(DamageType.Fire, Convert.ToSingle((dict["fireResist"]).ToString().Replace(",", "."), CultureInfo.InvariantCulture));
        creature.DamageResist.SetResist(DamageType.Poison, Convert.ToSingle((dict["poisonResist"]).ToString().Replace(",", "."), CultureInfo.InvariantCulture));

        // The (int)(long) casts unbox, so these values must be stored as long; any other boxed
        // type throws InvalidCastException.
        creature.IdleCount = (int)(long)dict["IdleCount"];

        creature.MoraleV2.InitialMoral = (int)(long)dict["Moral"];
        creature.MoraleV2.BDMoral = (int)(long)dict["BDMoral"];
        creature.MoraleV2.MoralDistanceForward = (int)(long)dict["MoralDistanceForward"];
        creature.MoraleV2.MoralDistanceBack = (int)(long)dict["MoralDistanceBack"];
        creature.MoraleV2.AggressionPenalty = Convert.ToSingle(dict["AggressionPenalty"]);
        creature.MoraleV2.AgilityPenalty = Convert.ToSingle(dict["AgilityPenalty"]);

        object specialActionProbability;
        if (dict.TryGetValue("specialActionProbability", out specialActionProbability))
        {
            creature.SpecialActionProbability = Convert.ToInt32(specialActionProbability);
        }

	    object weaponName;
        // A Weapon exists only when WeaponName is present, and then its other keys become
        // required, except WeaponNoise.
        if (dict.TryGetValue("WeaponName", out weaponName))
		{
		    creature.Weapon = new Weapon();
		    creature.Weapon.Name = weaponName.ToString();
		    creature.Weapon.OffsetX = Convert.ToSingle(dict["BulletSpawnOffsetX"]);
			creature.Weapon.BulletMaxDist = Convert.ToSingle(dict["BulletMaxDist"]);

            object weaponNoise;
            if (dict.TryGetValue("WeaponNoise", out weaponNoise))
            {
                creature.Weapon.WeaponNoise = (int)(long)weaponNoise;
            }


			creature.Weapon.RangeRadius = Convert.ToSingle(dict["rangeRadius"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

            creature.Weapon.NeedAmmoToShoot = Convert.ToInt32(dict["needAmmoToShoot"]);

			creature.Weapon.Charges = Convert.ToInt32(dict["charges"]);

		    creature.Weapon.Damage.LoadConfigDamage(Convert.ToInt32(dict["bulletDamage"]));
			creature.Weapon.BulletSpeed = Convert.ToSingle(dict["bulletSpeed"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

		    creature.Weapon.Cage.LoadConfigAmmoOnReload(Convert.ToInt32(dict["ammoOnReload"]));

            creature.Weapon.FriendlyFireChance = (int)(long)dict["friendlyFireChance"];

            creature.Weapon.FriendlyFireMinDist = (int)(long)dict["friendlyFireMinDist"];

            creature.Weapon.ShootAngle = Convert.ToSingle(dict["ShootAngle"]);
		}

		object visRadius;
		// Targeting info is registered in DataReader under this unit id only when visRadius
		// exists. priorityTargets is a space-separated list of enum names parsed case-sensitively,
		// and Enum.Parse throws on an unknown name.
		if ( dict.TryGetValue( "visRadius", out visRadius) )
		{
		    int visionRadius = (int)(long)visRadius;

            object priorityTargetsValue;
            var priorityTargets = new List<CreatureTemplate.CreatureType>();
		    if ( dict.TryGetValue( "priorityTargets", out priorityTargetsValue ) )
		    {
                var priorityTargetsStr = (string)priorityTargetsValue;
                string[] priorityTargetsArr = priorityTargetsStr.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (var c in priorityTargetsArr)
                {
                    var priorityTarget = (CreatureTemplate.CreatureType)Enum.Parse(typeof(CreatureTemplate.CreatureType), c, false);
                    priorityTargets.Add(priorityTarget);
                }
		    }

            UnitTargetingInfo info = new UnitTargetingInfo(visionRadius, priorityTargets);
            DataReader.GetInstance().AddUnitTargetingInfo(creature.UnitId, info);
		}

		object noise;
        if (dict.TryGetValue("Noise", out noise))
		{
		    creature.Noise = (int)(long)noise;
		}

		creature.SpawnShift = Convert.ToInt32 (dict["spawnShift"]);
	}

    public CreatureTemplate GetCreature(CreatureTemplate.CreatureType type)
    {
        // Returns null when no loaded creature has this id.
        return this.creatures.Find(c => c.UnitId == type);
    }

	/// <summary>
	/// Deferred: the predicate runs during enumeration, in list order, over whatever list creatures
	/// holds at that moment.
	/// </summary>
	public IEnumerable<CreatureTemplate> GetUnits(Predicate<CreatureTemplate> pred)
    {
        foreach (CreatureTemplate creature in this.creatures)
        {
            if (pred(creature))
            {
                yield return creature;
            }
        }
    }

	public bool IsHumanUnitAvailable(CreatureTemplate creature)
	{
        // Throws for anything that is not a human person or item, so callers must pass only those.
        if (IsHumanPerson(creature.UnitId) || IsHumanItem(creature.UnitId))
        {
            return !this.GetUnitUnlockInfo(creature).IsLocked;
        }
        throw new InvalidOperationException("UnitsManager, unexpected unit: " + creature.UnitId);
	}

	public void UnlockAllUnits()
	{
		// Each unit not yet claimed raises UnitClaimed.
		foreach (CreatureTemplate hu in this.HumanUnits)
		{
			this.ClaimUnit(hu.UnitId);
		}
	}

    // При покупке юнита вызываем этот метод чтобы юнит стал доступен
    public void ClaimUnit(CreatureTemplate.CreatureType type, bool raiseEvent = true)
	{
        // Idempotent: UnitClaimed fires only on the first claim. Throws if the type has no entry
        // in humanUnitsData.
        if (!this.humanUnitsData[type].IsClaimed)
        {
            this.humanUnitsData[type].SetClaimed();

            if (raiseEvent)
            {
                this.UnitClaimed(type);
            }
        }
    }
    public void ClaimAndViewUnitsSelectedForBattle()
    {
		// Goes through the getter, so the selection may be recomputed before it is claimed.
		foreach (CreatureTemplate.CreatureType type in UnitsSelectedForBattle)
		{
			this.ClaimUnit(type);
		}
    }
    

    private void SortCreatures()
    {
        // LINQ OrderBy is stable, so units with equal PresentationOrderId keep their config order.
        this.creatures = this.creatures.OrderBy(c => c.PresentationOrderId).ToList();
    }

    private bool UnitAbleByRankCheckRewardTaken(CreatureTemplate.CreatureType unitType)
    {
        CreatureTemplate creature = this.GetCreature(unitType);
        return RankStorage.Instance.IsLevelReachedAndRewardTaken( creature.PlayerRank );
    }

    public bool CanBuyHumanPersonRankTaken(CreatureTemplate.CreatureType unitType)
    {
        // Short-circuits, so the rank and cost checks run only for human persons.
        return IsHumanPerson(unitType) && UnitAbleByRankCheckRewardTaken(unitType) && this.CanBuyUnitForInGameCurrencyNow(unitType);
    }

	public int GetCost(CreatureTemplate.CreatureType unitType)
	{
		CreatureTemplate creature = GetCreature(unitType);
        // Only units with a BuyCondition have a price; the check runs before the discount is
        // looked up.
        if (creature.BuyCondition == null)
        {
            throw new Exception("Can't get cost for: " + unitType);
        }
        
        int cost = creature.BuyCondition.Amount;
        var discount = OffersManager.Instance.GetDiscountInfo(unitType);

        if (discount == null)
        {
            return cost;
        }

        // Without a discount the base Amount is returned unchanged.
        int discountedCost = discount.Apply(cost);

		return discountedCost;
	}

    public bool CanBuyUnitForInGameCurrencyNow(CreatureTemplate.CreatureType unitType)
    {
        var creature = this.GetCreature(unitType);

        // Checked first: passing requires the NeedSpendInGameCurrency flag, which is set only when
        // BuyCondition is non-null, so GetCost below cannot throw.
        if ( ! this.CanGetLockedUnitByInGameCurrency(creature) )
        {
            return false;
        }

        // Compares the discounted price with the balance in the unit's own buy currency.
        return this.GetCost(unitType) <= MoneyManager.Instance.CurrencyAmount(creature.BuyCondition.Currency);
    }

    public bool DidUnitAppearOnQuestsPanel(CreatureTemplate.CreatureType unitId)
    {
        // Throws for units that have no entry in humanUnitsData.
        return this.humanUnitsData[unitId].DidAppearOnQuestsPanel;
    }

    public void SetUnitAppearedOnQuestsPanel(CreatureTemplate.CreatureType unitId)
    {
        this.humanUnitsData[unitId].SetAppearedOnQuestsPanel();
    }

    public CreatureTemplate.CostInfo GetUnitCost(CreatureTemplate.CreatureType unitId)
    {
        // Returns the CostInfo built from the "cost" and "rageCost" keys, which is separate from
        // the BuyCondition.Amount that GetCost prices.
        return this.GetCreature(unitId).Cost;
    }

    public void ReplaceUnitSelectedForBattle(CreatureTemplate.CreatureType unitToUse, CreatureTemplate.CreatureType unitToRemove)
    {
	    // If unitToRemove is not selected, nothing changes. If unitToUse is already selected, the
	    // setter's Distinct drops the copy, so [a,b,c] replacing c with a becomes [a,b].
	    var newUnitsSelectedForBattle = this.UnitsSelectedForBattle
		    .Select(u => u == unitToRemove ? unitToUse : u);

        // ToList fixes the sequence before the setter clears the backing list.
        UnitsSelectedForBattle = newUnitsSelectedForBattle.ToList();

        Analytics.Instance.LogEventTeamChanged();
    }

    public bool SetUnitBought(CreatureTemplate.CreatureType unitId, bool claimed, UnitBuyMethod method)
    {
        // Purchases through an unmapped currency arrive here as None from IGCToUBM and are
        // rejected.
        if (method == UnitBuyMethod.None)
        {
            throw new ArgumentException("method: " + method);
        }

        CreatureData data;
        if (!this.humanUnitsData.TryGetValue(unitId, out data))
        {
            Debug.LogWarning("SetUnitBought, ignoring unknown unit: " + unitId);
            return false;
        }

        // A second purchase of the same unit is ignored and returns false, whatever the method.
        if (data.BuyMethod != UnitBuyMethod.None)
        {
            Debug.LogWarningFormat("Unit {0} already bought by {1}", unitId, data.BuyMethod);
            return false;
        }

        CreatureTemplate creature = this.GetCreature(unitId);

        if (creature == null)
        {
            Debug.LogError("Creature not found: " + unitId);
            return false;
        }

        // Heads purchases need no BuyCondition; Coins and Badges do.
        if (method == UnitBuyMethod.Coins || method == UnitBuyMethod.Badges)
        {
            if (creature.BuyCondition == null)
            {
                throw new InvalidOperationException(string.Format("Can't buy unit {0}, no cost.", unitId));
            }
        }

        if (method == UnitBuyMethod.Coins)
        {
            Analytics.Instance.LogEventUnitPurchased(unitId, OffersManager.Instance.GetDiscountInfo(unitId) != null);
        }

        data.SetBought(method);

        if (claimed)
        {
            this.ClaimUnit(unitId);
        }

        // Raised for every successful purchase, whether or not the unit was claimed.
        this.NewUnitCanBeHired(unitId); // перемещаем юнит в список нанимаемых

        return true;
    }
    public UnitBuyMethod IGCToUBM(InGameCurrencies currency)
    {
        // Only Coins and Badges map to a buy method; any other currency gives None.
        switch (currency)
        {
            case InGameCurrencies.Coins: return UnitBuyMethod.Coins;
            case InGameCurrencies.Badges: return UnitBuyMethod.Badges;
            default: return UnitBuyMethod.None;
        }
    }

    public bool CanUpgradeHumanUnit(CreatureTemplate.CreatureType unitId)
    {
        // Everything that is not a human person is treated as a battle item.
        if (UnitsManager.IsHumanPerson(unitId))
        {
            return UnitUpgradeManager.Instance.HasResourcesForPersonUpgrade(unitId);
        }

        return BattleItemUpgradeManager.Instance.HasResourcesForBattleItemUpgrade(unitId);
    }

	public IEnumerable<CreatureTemplate> GetUnavailableUnitsLockedByAllFlags(UnitLockedFlags flags)
	{
		// Ordered by rank first, then presentation order; see
		// SortByPlayerRankAndPresentationOrderId.
		return this.UnavailableUnits
			.Where(c => this.GetUnitUnlockInfo(c).IsAllCheckingFlagsLocked(flags))
			.OrderBy(c => this.SortByPlayerRankAndPresentationOrderId(c));
	}

    public void GetLockedUnitsAvailableToHire(List<CreatureTemplate.CreatureType> listToFill)
    {
        listToFill.Clear();

        // Currency-buyable units come first, sorted by price. Bundle-buyable units follow in rank
        // order, minus any already listed, so no unit appears twice.
        var unitsCanBeBought =
            this.UnitsCanBeBoughtForInGameCurrency.OrderBy(this.SortByCoinsCost);
        var unitsUnlockedByBundle =
            this.UnitsCanBeBoughtForBundle.OrderBy(this.SortByPlayerRankAndPresentationOrderId);

        listToFill.AddRange(unitsCanBeBought.Select(t => t.UnitId));
        listToFill.AddRange(unitsUnlockedByBundle.Except(unitsCanBeBought).Select(t => t.UnitId));
    }

    public void GetUnavailableUnits_NeedPlayerRank(SortedList<int, List<CreatureTemplate.CreatureType>> listToFill)
    {
        listToFill.Clear();

        int playerLevel = RankStorage.Instance.PlayerLevel;
        int curRank = -1;
        List<CreatureTemplate.CreatureType> unitList = null;

        // Rank-locked units that cannot be obtained right now by currency or bundle, grouped into
        // one list per rank. This relies on the rank-first ordering; a rank lower than the
        // previous one throws instead of being grouped.
        var unavailableUnits = this.GetUnavailableUnitsLockedByAllFlags(UnitLockedFlags.NeedPlayerRank)
            .Where(c => ! this.CanGetLockedUnit(c));

        foreach (CreatureTemplate unit in unavailableUnits)
        {
            if (curRank != unit.PlayerRank)
            {
                if (unit.PlayerRank < curRank)
                {
                    throw new Exception(string.Format("unit.PlayerRank ({0}) < curRank ({1})", unit.PlayerRank, curRank));
                }

                // When the rank changes, a new list is added under that rank key.
                curRank = unit.PlayerRank;
                unitList = new List<CreatureTemplate.CreatureType>();
                listToFill.Add(curRank, unitList);
            }

            unitList.Add(unit.UnitId);
        }
    }

    public IEnumerable<CreatureTemplate.CreatureType> GetUnitsUnlockedAtPlayerRank(int playerRank)
    {
        // Only still-locked units; units already unlocked at that rank are left out.
        return this.UnavailableUnits
            .Where(t => t.PlayerRank == playerRank)
            .OrderBy(t => t.PresentationOrderId)
            .Select(t => t.UnitId);
    }


    public IEnumerable<CreatureTemplate.CreatureType> GetAvailableUnselectedUnits()
    {
        // Selected ids are mapped back to templates so Except can compare them with
        // AvailableUnits.
        var availableUnselectedUnits = this.AvailableUnits.Except(
            this.UnitsSelectedForBattle.Select(t => this.GetCreature(t)));

        return availableUnselectedUnits
            .OrderBy(this.SortByWaterAndRage)
            .Select(t => t.UnitId);
    }

	private int SortByPlayerRankAndPresentationOrderId(CreatureTemplate unit)
    {
        // Ranks dominate while PresentationOrderId stays below 1024. For example, rank 3 with
        // order 5 gives 3 * 1024 + 5 = 3077, which sorts before rank 4 with order 0 at 4096.
        return unit.PlayerRank * 1024 + unit.PresentationOrderId;
    }

    private int SortByCoinsCost(CreatureTemplate unit)
    {
        // Its only caller sorts UnitsCanBeBoughtForInGameCurrency, whose units all carry a
        // BuyCondition.
        if (unit.BuyCondition == null)
        {
            throw new Exception("Can't sort unit by coins, because cost coint is null: " + unit.UnitId);
        }

        return unit.BuyCondition.Amount * 1024 + unit.PresentationOrderId;
    }

    private int SortByWaterAndRage(CreatureTemplate unit)
    {
        // Same scheme, keyed on Cost.Amount instead of the purchase price.
        return unit.Cost.Amount * 1024 + unit.PresentationOrderId;
    }

    public bool CanGetLockedUnit(CreatureTemplate.CreatureType unitId)
    {
        return this.CanGetLockedUnit(this.GetCreature(unitId));
    }

    public bool CanGetLockedUnitByInGameCurrency(CreatureTemplate creature)
    {
        var unitId = creature.UnitId;

        var unlockInfo = this.GetUnitUnlockInfo(creature);

        // Unlocked and NeedClaim units need no purchase.
        if ( ! unlockInfo.IsLocked )
        {
            return false;
        }

        // Rank blocks currency purchase. A unit flagged both NeedPlayerRank and
        // NeedSpendInGameCurrency returns false until the rank is reached.
        if ( unlockInfo.IsAllCheckingFlagsLocked( UnitLockedFlags.NeedPlayerRank ) )
        {
            return false;
        }

        return unlockInfo.IsAllCheckingFlagsLocked(UnitLockedFlags.NeedSpendInGameCurrency);
    }

    public bool CanGetLockedUnitByBundle(CreatureTemplate creature)
    {
        var unitId = creature.UnitId;

        var unlockInfo = this.GetUnitUnlockInfo(creature);

        if ( ! unlockInfo.IsLocked )
        {
            return false;
        }

        bool isUnlockedByActiveBundle = false;
        bool checkingBundle = unlockInfo.IsAllCheckingFlagsLocked(UnitLockedFlags.NeedShopBundle);
        // Only the currently active bundle counts; a unit sold only in other bundles returns
        // false.
        if (checkingBundle && Shop.Instance.ActiveShopBundle != Shop.ShopBundleType.None)
        {
            var units = Shop.Instance.GetUnitsUnlockingByShopBundle(Shop.Instance.ActiveShopBundle);
            isUnlockedByActiveBundle = units.Contains(unitId);
        }

        if (isUnlockedByActiveBundle)
        {
            return true;
        }

        return false;
    }

    public bool CanGetLockedUnit(CreatureTemplate creature)
    {
		// Currency is checked first; the bundle check runs only if that fails.
		return this.CanGetLockedUnitByInGameCurrency(creature) || this.CanGetLockedUnitByBundle(creature);
    }


    private void OnMissionAttemptAdded(int missionId)
    {
        // A new attempt claims the unit and raises UnitClaimed; after a load, OnSaveLoaded claims
        // it silently.
        this.CheckUnlockingByMissionAttemptsUnits( true );
    }

    private void OnSaveLoaded()
    {
        this.CheckUnlockingByMissionAttemptsUnits( false );
    }

    private void CheckUnlockingByMissionAttemptsUnits( bool raiseEvent )
    {
		var mManager = MissionsStorage.Instance;
		var mData = mManager.GetMissionData(mManager.FirstMission.Id, true);

        // Once the first mission has at least one attempt, item_barrel is claimed; ClaimUnit
        // ignores repeat calls.
        if ( mData.Attempts > 0 )
        {
            this.ClaimUnit(CreatureTemplate.CreatureType.item_barrel, raiseEvent);
        }
    }
}
