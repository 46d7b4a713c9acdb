/*
 * Holds one quest reward as counts of XP, stamina, currencies, collectable items, car parts, packs
 * and buffs, plus counts of random items and buffs that are not yet chosen. Parse builds a reward
 * from a text spec, and the + and * operators combine or scale rewards into new instances. Give
 * first calls Resolve to turn the random counts into concrete entries. It then hands every amount
 * to the currency, rank, stamina, item, car part, shop and buff managers, and a given flag stops a
 * second Give.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

public partial class QuestReward
{
	/// <summary>
	/// Set by Give, after which another Give throws; a reward built by + or Clone starts with this
	/// flag false again.
	/// </summary>
	private bool given;

	public int XP
	{
		get;
		set;
	}

	public int Stamina
	{
		get;
		set;
	}

	public InGameCurrenciesList Currencies
	{
		get;
		set;
	}

	public Dictionary<CollectableItem, int> Items
	{
		get;
		set;
	}

	public Dictionary<CarPartId, int> CarParts
	{
		get;
		set;
	}

	public SortedDictionary<string, int> Packs
	{
		get;
		set;
	}

	public SortedDictionary<BuffManager.Type, int> Buffs
	{
		get;
		set;
	}

	/// <summary>
	/// Number of items still to be drawn at random; Resolve turns each into a concrete Items entry
	/// and then resets this to zero.
	/// </summary>
	public int RandomItems
	{
		get;
		private set;
	}

	public int RandomBuffs
	{
		get;
		private set;
	}

	/// <summary>
	/// Expands counts into repeats, so Items {A:2, B:1} yields A, A, B; a zero or negative count
	/// yields nothing for that key.
	/// </summary>
	public IEnumerable<CollectableItem> ItemsList
	{
		get
		{
            foreach (KeyValuePair<CollectableItem, int> pair in Items)
			{
				for (int i = 0; i < pair.Value; i++)
				{
					yield return pair.Key;
				}
			}
			yield break;
		}
	}

	/// <summary>
	/// Same expansion as ItemsList; Give passes this sequence to CarPartsManager.AddOwnedParts.
	/// </summary>
	public IEnumerable<CarPartId> CarPartsList
	{
		get
		{
            foreach (KeyValuePair<CarPartId, int> pair in CarParts)
			{
				for (int i = 0; i < pair.Value; i++)
				{
					yield return pair.Key;
				}
			}
			yield break;
		}
	}

	public IEnumerable<BuffManager.Type> BuffList
	{
		get
		{
            foreach (KeyValuePair<BuffManager.Type, int> pair in Buffs)
			{
				for (int i = 0; i < pair.Value; i++)
				{
					yield return pair.Key;
				}
			}
			yield break;
		}
	}

	/// <summary>
	/// Counts concrete items, car parts and unresolved RandomItems, but not packs, buffs or
	/// RandomBuffs; Items {A:2}, CarParts {P:1} and RandomItems 3 give 6.
	/// </summary>
	public int TotalItemsAndCarPartsCount
	{
		get
		{
			int count = 0;
			foreach (int itemCount in this.Items.Values)
			{
				count += itemCount;
			}
			foreach (int carPartCount in this.CarParts.Values)
			{
				count += carPartCount;
			}
			count += this.RandomItems;
			return count;
		}
	}

	/// <summary>
	/// Starts with empty collections so the operators, Resolve and Give can iterate without null
	/// checks.
	/// </summary>
	public QuestReward()
	{
		this.Currencies = new InGameCurrenciesList();
		this.Items = new Dictionary<CollectableItem, int>();
		this.CarParts = new Dictionary<CarPartId, int>();
		this.Packs = new SortedDictionary<string, int>();
		this.Buffs = new SortedDictionary<BuffManager.Type, int>();
	}

	/// <summary>
	/// Stores the passed collections as they are; Parse is the caller here and passes freshly built
	/// ones.
	/// </summary>
	private QuestReward(int xp, int stamina, InGameCurrenciesList currencies, Dictionary<CollectableItem, int> items, Dictionary<CarPartId, int> carParts, SortedDictionary<string, int> packs, SortedDictionary<BuffManager.Type, int> buffs, int randomItems, int randomBuffs)
	{
		this.XP = xp;
		this.Stamina = stamina;
		this.Currencies = currencies;
		this.Items = items;
		this.CarParts = carParts;
		this.Packs = packs;
		this.Buffs = buffs;
		this.RandomItems = randomItems;
		this.RandomBuffs = randomBuffs;
	}

	/// <summary>
	/// Reads entries separated by ';', each made of space-separated tokens, such as "xp 100;stamina
	/// 5;RandomItems"; null or empty input gives an empty reward, and a non-numeric amount makes
	/// Convert.ToInt32 throw out of the whole parse.
	/// </summary>
	public static QuestReward Parse(string s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return new QuestReward();
		}
		int xp = 0;
		int stamina = 0;
		InGameCurrenciesList currencies = new InGameCurrenciesList();
		SortedDictionary<string, int> packs = new SortedDictionary<string, int>();
		Dictionary<CollectableItem, int> items = new Dictionary<CollectableItem, int>();
		Dictionary<CarPartId, int> carParts = new Dictionary<CarPartId, int>();
		SortedDictionary<BuffManager.Type, int> buffs = new SortedDictionary<BuffManager.Type, int>();
		int randomItems = 0;
		int randomBuffs = 0;
		// RemoveEmptyEntries drops the empty pieces left by a trailing or doubled ';'.
		string[] entries = s.Split(new string[]
		{
			";"
		}, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < entries.Length; i++)
		{
			string entry = entries[i];
			string[] tokens = entry.Split(new string[]
			{
				" "
			}, StringSplitOptions.RemoveEmptyEntries);
			// An entry of only spaces splits into no tokens and is skipped.
			if (tokens.Length == 0)
			{
				continue;
			}
			// Three tokens are only valid as "buff <type> <count>"; any other first word is logged
			// and the entry ignored.
			if (tokens.Length == 3)
			{
				if (tokens[0].Equals("buff", StringComparison.InvariantCultureIgnoreCase))
				{
					BuffManager.Type buffType;
					if (BuffManager.ParseBuff(tokens[1], out buffType, false))
					{
						int buffCount = Convert.ToInt32(tokens[2]);
						// Add throws if the same buff type appears twice in one string, whereas
						// packs accumulate.
						buffs.Add(buffType, buffCount);
					}
					else
					{
						UnityEngine.Debug.LogWarning("Failed to parse buff type " + tokens[1]);
					}
				}
				else
				{
					UnityEngine.Debug.LogWarning("Unknown reward type " + tokens[0]);
				}
			}
			else
			{
				// One or two tokens mean a name with an optional amount; the name is tried as
				// currency, then xp, stamina, RandomItems, RandomBuffs, item id, pack name and
				// finally car part, so an earlier kind wins when a name fits several.
				if (tokens.Length <= 2)
				{
					bool isCurrency = false;
					// Currency names match the enum names case-insensitively; a currency with no
					// amount is logged but still marked as currency, so it is never tried as
					// another kind.
					if (MoneyManager.AllCurrencies.Any((InGameCurrencies c) => tokens[0].Equals(c.ToString(), StringComparison.InvariantCultureIgnoreCase)))
					{
						InGameCurrencies currency = MoneyManager.AllCurrencies.First((InGameCurrencies c) => tokens[0].Equals(c.ToString(), StringComparison.InvariantCultureIgnoreCase));
						if (tokens.Length == 2)
						{
							// Assignment, so a later entry for the same currency replaces an
							// earlier one.
							currencies[currency] = Convert.ToInt32(tokens[1]);
						}
						else
						{
							UnityEngine.Debug.LogWarning("Missing reward amount value for " + tokens[0]);
						}
						isCurrency = true;
					}
                    if (isCurrency)
                    {
                        continue;
                    }
                    else if (tokens[0].Equals("xp", StringComparison.InvariantCultureIgnoreCase))
					{
						if (tokens.Length == 2)
						{
							// Assigned rather than added, so the last xp entry wins.
							xp = Convert.ToInt32(tokens[1]);
						}
						else
						{
							UnityEngine.Debug.LogWarning("Missing reward amount value for " + tokens[0]);
						}
					}
					else if (tokens[0].Equals("stamina", StringComparison.InvariantCultureIgnoreCase))
					{
						if (tokens.Length == 2)
						{
							stamina = Convert.ToInt32(tokens[1]);
						}
						else
						{
							UnityEngine.Debug.LogWarning("Missing reward amount value for " + tokens[0]);
						}
					}
					else if (tokens[0].Equals("RandomItems", StringComparison.InvariantCultureIgnoreCase))
					{
						// Amount defaults to 1 and accumulates, so "RandomItems;RandomItems 2"
						// gives 3.
						int randomItemsCount = (tokens.Length == 2) ? Convert.ToInt32(tokens[1]) : 1;
						randomItems += randomItemsCount;
					}
					else if (tokens[0].Equals("RandomBuffs", StringComparison.InvariantCultureIgnoreCase))
					{
						int randomBuffsCount = (tokens.Length == 2) ? Convert.ToInt32(tokens[1]) : 1;
						randomBuffs += randomBuffsCount;
					}
					else if (ItemStorage.Instance.IsValidItemId(tokens[0]))
					{
						// A missing amount means one item; a repeated item id makes Add throw.
						int itemCount = (tokens.Length == 2) ? Convert.ToInt32(tokens[1]) : 1;
						CollectableItem abstractItem = ItemStorage.Instance.GetAbstractItem(tokens[0], true);
						items.Add(abstractItem, itemCount);
					}
					else if (Shop.Instance.HasCargoInfo(tokens[0]))
					{
						// Packs need an explicit amount, and repeated pack names are summed.
						if (tokens.Length == 2)
						{
							int packCount = Convert.ToInt32(tokens[1]);
							if (packs.ContainsKey(tokens[0]))
							{
								packs[tokens[0]] += packCount;
							}
							else
							{
								packs.Add(tokens[0], packCount);
							}
						}
						else
						{
							UnityEngine.Debug.LogWarning("Missing reward amount value for " + tokens[0]);
						}
					}
					else
					{
						// Last resort: anything not matched above must parse as a car part, and
						// CarPartId.none marks an unknown name.
						CarPartId carPartId = CarPartsManager.ParsePartFromJson(tokens[0]);
						if (carPartId != CarPartId.none)
						{
							int partCount = (tokens.Length == 2) ? Convert.ToInt32(tokens[1]) : 1;
							carParts.Add(carPartId, partCount);
						}
						else
						{
							UnityEngine.Debug.LogWarning("Mission reward parsing failed, unknown item: " + tokens[0]);
						}
					}
					continue;
				}
				// Only entries with four or more tokens get here.
				UnityEngine.Debug.LogWarning("Too many tokens for " + tokens[0]);
			}
		}
		return new QuestReward(xp, stamina, currencies, items, carParts, packs, buffs, randomItems, randomBuffs);
	}

	/// <summary>
	/// Builds a new reward whose scalar fields are sums and whose collections come from
	/// MergeDictionaries on both operands.
	/// </summary>
	public static QuestReward operator +(QuestReward r1, QuestReward r2)
	{
		return new QuestReward
		{
			XP = r1.XP + r2.XP,
			Stamina = r1.Stamina + r2.Stamina,
            Currencies = QuestReward.MergeDictionaries<InGameCurrenciesList, InGameCurrencies>(r1.Currencies, r2.Currencies),
			Items = QuestReward.MergeDictionaries<Dictionary<CollectableItem, int>, CollectableItem>(r1.Items, r2.Items),
			CarParts = QuestReward.MergeDictionaries<Dictionary<CarPartId, int>, CarPartId>(r1.CarParts, r2.CarParts),
			Packs = QuestReward.MergeDictionaries<SortedDictionary<string, int>, string>(r1.Packs, r2.Packs),
            Buffs = QuestReward.MergeDictionaries<SortedDictionary<BuffManager.Type, int>, BuffManager.Type>(r1.Buffs, r2.Buffs),
			RandomItems = r1.RandomItems + r2.RandomItems,
			RandomBuffs = r1.RandomBuffs + r2.RandomBuffs
		};
	}

	/// <summary>
	/// A zero multiplier returns an empty reward at once; otherwise every count is scaled, so XP 10
	/// times 3 gives 30.
	/// </summary>
	public static QuestReward operator *(QuestReward baseReward, int multiplier)
	{
		QuestReward result = new QuestReward();
		if (multiplier == 0)
		{
			return result;
		}
		result.XP = baseReward.XP * multiplier;
		result.Stamina = baseReward.Stamina * multiplier;
        result.Currencies = QuestReward.MultiplyDictionary<InGameCurrenciesList, InGameCurrencies>(baseReward.Currencies, multiplier);
		result.Items = QuestReward.MultiplyDictionary<Dictionary<CollectableItem, int>, CollectableItem>(baseReward.Items, multiplier);
		result.CarParts = QuestReward.MultiplyDictionary<Dictionary<CarPartId, int>, CarPartId>(baseReward.CarParts, multiplier);
		result.Packs = QuestReward.MultiplyDictionary<SortedDictionary<string, int>, string>(baseReward.Packs, multiplier);
		result.Buffs = QuestReward.MultiplyDictionary<SortedDictionary<BuffManager.Type, int>, BuffManager.Type>(baseReward.Buffs, multiplier);
		result.RandomItems = baseReward.RandomItems * multiplier;
		result.RandomBuffs = baseReward.RandomBuffs * multiplier;
		return result;
	}

	/// <summary>
	/// Copies by adding an empty reward, so the copy starts with given false.
	/// </summary>
	public QuestReward Clone()
	{
		return this + new QuestReward();
	}

	/// <summary>
	/// Draws one random item per RandomItems and one random buff per RandomBuffs. TryGetValue
	/// leaves the count at 0 for a new key, so its entry becomes 1, and two draws of the same item
	/// add 2. Both counters are reset so a second call draws nothing, and a negative counter draws
	/// nothing but is still cleared.
	/// </summary>
	public void Resolve()
	{
		if (this.RandomItems != 0)
		{
			for (int i = 0; i < this.RandomItems; i++)
			{
				CollectableItem randomItem = ItemStorage.Instance.GetRandomItem(null, false);
				int itemCount;
				this.Items.TryGetValue(randomItem, out itemCount);
				this.Items[randomItem] = itemCount + 1;
			}
			this.RandomItems = 0;
		}
		if (this.RandomBuffs != 0)
		{
			for (int j = 0; j < this.RandomBuffs; j++)
			{
				BuffManager.Type randomBuffType = BuffManager.Instance.GetRandomBuffType();
				int buffCount;
				this.Buffs.TryGetValue(randomBuffType, out buffCount);
				this.Buffs[randomBuffType] = buffCount + 1;
			}
			this.RandomBuffs = 0;
		}
	}

	/// <summary>
	/// Throws on a second call; with animate, currencies, XP and stamina go to the managers'
	/// stashes instead of being added directly.
	/// </summary>
	public void Give(bool animate = true)
	{
		if (this.given)
		{
			throw new InvalidOperationException("reward is already given");
		}
		if (this.RandomItems != 0 || this.RandomBuffs != 0)
		{
			this.Resolve();
		}
		// Set before any manager call, so if one of them throws, the reward still counts as given.
		this.given = true;
		if (animate)
		{
            // Each currency in AllCurrencies is passed, whatever its amount in Currencies.
            foreach (InGameCurrencies currency in MoneyManager.AllCurrencies)
            {
				MoneyManager.Instance.AddCurrencyToStash(currency, this.Currencies[currency]);
            }
			RankStorage.Instance.AddXPToStash(this.XP);
			StaminaManager.Instance.AddToStash(this.Stamina);
		}
		else
		{
            foreach (InGameCurrencies currency in MoneyManager.AllCurrencies)
            {
				MoneyManager.Instance.AddCurrency(currency, this.Currencies[currency]);
            }
			RankStorage.Instance.AddXP(this.XP);
			StaminaManager.Instance.Add(this.Stamina);
		}
		// With animate, each manager's change event is suspended before its batch of additions.
		if (animate)
		{
			ItemStorage.Instance.SuspendEventItemAdded();
		}
        foreach (KeyValuePair<CollectableItem, int> item in this.Items)
		{
			ItemStorage.Instance.AddItem(item.Key.Id, item.Value);
		}
		if (animate)
		{
			CarPartsManager.Instance.SuspendEventPartsChanged();
		}
		// Car parts go in as the expanded list, one element per owned copy.
		CarPartsManager.Instance.AddOwnedParts(this.CarPartsList);
		if (animate)
		{
			Shop.Instance.SuspendEventPacksChanged();
		}
        foreach (KeyValuePair<string, int> pack in this.Packs)
		{
            Shop.Instance.AddUnopenedPack(pack.Key, pack.Value);
		}
		if (animate)
		{
			BuffManager.Instance.SuspendEventItemAdded();
		}
        foreach (KeyValuePair<BuffManager.Type, int> buff in this.Buffs)
		{
            BuffManager.Instance.AddBuffToStorage(buff.Key, buff.Value);
		}
	}
}
