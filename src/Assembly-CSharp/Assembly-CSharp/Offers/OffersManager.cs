/*
 * Keeps the offers built from config and reports their combined state through one Changed event.
 * Init creates the unlocker table (one shared instance per name) and the offers dictionary, so it
 * must run before LoadItems, which reads the offer id list and defaults, builds an Offer per id
 * and subscribes to its ActiveChanged. When a save loads or the network time changes, offers
 * recheck their activity while events are buffered, so any number of state changes raise Changed
 * at most once. Saving writes every non-null offer save record as one JSON array, and loading
 * hands each record back to the offer with the same id.
 */
using Newtonsoft.Json.Linq;
using SaveGame;
using System;
using System.Collections.Generic;
using System.Linq;

public class OffersManager : CommonReader, ISaveable
{
	public static readonly OffersManager Instance = new OffersManager();
	private Dictionary<string, OfferUnlocker> unlockers;
	private Dictionary<int, Offer> offers;
	/// <summary>
	/// While true, OfferStateChanged only records that a change happened; FlushEvents clears this
	/// flag and raises Changed once if isEventPending was set.
	/// </summary>
	private bool isBufferingEvents;
	private bool isEventPending;
	/// <summary>
	/// Starts with an empty handler so Changed can be invoked without a null check even when nobody
	/// has subscribed.
	/// </summary>
	public event Action Changed = delegate
	{
	};
	private OffersManager() : base(string.Empty)
	{
	}
	public bool DenyDeactivationByTime
	{
		get;
		set;
	}
	/// <summary>
	/// Config times are given in minutes, e.g. 90.5 becomes 1 hour 30 minutes 30 seconds.
	/// </summary>
	public static TimeSpan ParseConfigTime(float minutes)
	{
		return TimeSpan.FromMinutes((double)minutes);
	}
	public void Init()
	{
		this.unlockers = new Dictionary<string, OfferUnlocker>
		{

			{
				"rank",
				new OfferUnlockerRank()
			},

			{
				"once",
				new OfferUnlockerOnce()
			},

			{
				"after",
				new OfferUnlockerAfter()
			},

			{
				"cooldown",
				new OfferUnlockerCooldown()
			},

			{
				"noCoinsBundle",
				new OfferUnlockerNoCoinsBundle()
			}
		};
		this.offers = new Dictionary<int, Offer>();
		ConfigAndDateLoader.Instance.NTPDateChanged += new Action<DateTime>(this.OnNtpDateChanged);
		SaveGameService.Instance.Loaded += new Action(this.SaveLoaded);
	}
	private void SaveLoaded()
	{
		this.isBufferingEvents = true;
		foreach (KeyValuePair<int, Offer> current in this.offers)
		{
			current.Value.UpdateActiveCheckAll();
		}
		this.FlushEvents();
	}
	private void OnNtpDateChanged(DateTime ntpTime)
	{
		this.isBufferingEvents = true;
		foreach (KeyValuePair<int, Offer> current in this.offers)
		{
			// Offers with a cooldown unlocker get the full recheck; all others only recheck their
			// duration against the new time.
			if (current.Value.HaveUnlocker<OfferUnlockerCooldown>())
			{
				current.Value.UpdateActiveCheckAll();
			}
			else
			{
				current.Value.UpdateActiveCheckDuration();
			}
		}
		this.FlushEvents();
	}
	public Offer GetActiveOffer()
	{
		// Takes the first active offer in dictionary enumeration order, or null when none is
		// active.
		return this.offers.Values.FirstOrDefault((Offer c) => c.Active);
	}
	public DateTime GetLastPassedTime()
	{
		// Stays DateTime.MinValue when no offer has passed, so callers can compare against it.
		DateTime result = DateTime.MinValue;
		foreach (KeyValuePair<int, Offer> current in this.offers)
		{
			Offer value = current.Value;
			if (value.IsPassed() && value.Save.LastPassedTime > result)
			{
				result = value.Save.LastPassedTime;
			}
		}
		return result;
	}
	public bool IsOfferPassed(int offerId)
	{
		if (!this.offers.ContainsKey(offerId))
		{
			return false;
		}
		return this.offers[offerId].IsPassed();
	}
	public bool IsOfferTargetsInPlayerCollection(int offerId)
	{
		if (!this.offers.ContainsKey(offerId))
		{
			return false;
		}
		Offer offer = this.offers[offerId];
		List<CreatureTemplate.CreatureType> units = (
			from c in UnitsManager.Instance.AvailableUnits
			select c.UnitId).ToList<CreatureTemplate.CreatureType>();
		// Random targets always count as owned; every other target is resolved from the units
		// available for offers and must be among the player's available units.
		return offer.Config.Targets.All((CoinsCreatureInfo c) => c.Random || units.Contains(c.Get(this.GetUnitsAvailableForOffers())));
	}
	public override void ClearLoadedItems()
	{
		foreach (KeyValuePair<int, Offer> current in this.offers)
		{
			current.Value.ActiveChanged -= new Action<Offer>(this.OfferStateChanged);
			current.Value.Unsubscribe();
		}
		this.offers.Clear();
	}
	public override bool LoadItems(Dictionary<string, object> dict)
	{
		// Missing keys fall back to 0 or an empty list; an offer_list of "3,7,,12" yields ids 3, 7
		// and 12 because empty entries are dropped.
		int defaultDiscount = Convert.ToInt32(base.GetValue(dict, "offer_default_discount", 0, true));
		TimeSpan defaultDuration = OffersManager.ParseConfigTime(Convert.ToSingle(base.GetValue(dict, "offer_default_duration", 0, true)));
		string[] array = base.GetValue(dict, "offer_list", string.Empty, true).ToString().Split(new char[]
		{
			','
		}, StringSplitOptions.RemoveEmptyEntries);
		IEnumerable<int> enumerable = 
			from idString in array
			select Convert.ToInt32(idString);
		using (IEnumerator<int> enumerator = enumerable.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				int current = enumerator.Current;
				Offer offer = new Offer(this, dict, current, this.unlockers, defaultDiscount, defaultDuration);
				// A repeated id in offer_list makes Add throw, and a non-numeric entry makes
				// Convert.ToInt32 throw.
				this.offers.Add(current, offer);
				offer.ActiveChanged += new Action<Offer>(this.OfferStateChanged);
			}
		}
		return false;
	}
	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		List<Offer.SaveInfo> list = new List<Offer.SaveInfo>();
		foreach (KeyValuePair<int, Offer> current in this.offers)
		{
			// Offers without a save record are left out of the saved array.
			if (current.Value.Save != null)
			{
				list.Add(current.Value.Save);
			}
		}
		saverServer.SaveItem("OffersManager.offersData", JArray.FromObject(list));
	}
	void ISaveable.CleanupBeforeOnLoad()
	{
		foreach (KeyValuePair<int, Offer> current in this.offers)
		{
			current.Value.CleanSave();
		}
	}
	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		// A missing key loads as an empty array, and records whose id is no longer in the config
		// are ignored.
		JArray jArray = loaderServer.LoadItem("OffersManager.offersData", new JArray());
		List<Offer.SaveInfo> list = jArray.ToObject<List<Offer.SaveInfo>>();
		foreach (Offer.SaveInfo current in list)
		{
			if (this.offers.ContainsKey(current.Id))
			{
				this.offers[current.Id].LoadSave(current);
			}
		}
	}
	public Offer GetById(int id)
	{
		Offer result;
		// Returns null for an unknown id.
		this.offers.TryGetValue(id, out result);
		return result;
	}
	private void OfferStateChanged(Offer offer)
	{
		this.isEventPending = true;
		if (this.isBufferingEvents)
		{
			return;
		}
		this.FlushEvents();
	}
	private void FlushEvents()
	{
		this.isBufferingEvents = false;
		if (!this.isEventPending)
		{
			return;
		}
		this.isEventPending = false;
		this.Changed();
	}
	public IEnumerable<CreatureTemplate> GetUnitsAvailableForOffers()
	{
		IEnumerable<CreatureTemplate> unitsCanBeBoughtForInGameCurrency = UnitsManager.Instance.UnitsCanBeBoughtForInGameCurrency;
		// The query is lazy, so the shop bundle check runs against the shop state at the moment
		// the result is enumerated.
		return 
			from c in unitsCanBeBoughtForInGameCurrency
			where !Shop.Instance.HaveShopBundleWithUnit(c.UnitId)
			select c;
	}
	public bool HaveAnyDiscount()
	{
		IEnumerable<CreatureTemplate> availableUnits = this.GetUnitsAvailableForOffers();
		// The available-unit query is built once and handed to every offer; each offer that
		// enumerates it re-runs the shop check.
		return this.offers.Any((KeyValuePair<int, Offer> pair) => pair.Value.HaveAnyDiscount(availableUnits));
	}
	public DiscountInfo GetDiscountInfo(CreatureTemplate.CreatureType unitType)
	{
		IEnumerable<CreatureTemplate.CreatureType> source = 
			from u in this.GetUnitsAvailableForOffers()
			select u.UnitId;
		// Units that cannot be offered get no discount; otherwise the first offer in dictionary
		// order that returns info wins.
		if (!source.Contains(unitType))
		{
			return null;
		}
		foreach (KeyValuePair<int, Offer> current in this.offers)
		{
			DiscountInfo discountInfo = current.Value.GetDiscountInfo(unitType);
			if (discountInfo != null)
			{
				return discountInfo;
			}
		}
		return null;
	}
}
