using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

public partial class QuestReward
{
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

	public int TotalItemsAndCarPartsCount
	{
		get
		{
			int num = 0;
			foreach (int current in this.Items.Values)
			{
				num += current;
			}
			foreach (int current2 in this.CarParts.Values)
			{
				num += current2;
			}
			num += this.RandomItems;
			return num;
		}
	}

	public QuestReward()
	{
		this.Currencies = new InGameCurrenciesList();
		this.Items = new Dictionary<CollectableItem, int>();
		this.CarParts = new Dictionary<CarPartId, int>();
		this.Packs = new SortedDictionary<string, int>();
		this.Buffs = new SortedDictionary<BuffManager.Type, int>();
	}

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

	public static QuestReward Parse(string s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return new QuestReward();
		}
		int xp = 0;
		int stamina = 0;
		InGameCurrenciesList inGameCurrenciesList = new InGameCurrenciesList();
		SortedDictionary<string, int> sortedDictionary = new SortedDictionary<string, int>();
		Dictionary<CollectableItem, int> dictionary = new Dictionary<CollectableItem, int>();
		Dictionary<CarPartId, int> dictionary2 = new Dictionary<CarPartId, int>();
		SortedDictionary<BuffManager.Type, int> sortedDictionary2 = new SortedDictionary<BuffManager.Type, int>();
		int randomItems = 0;
		int randomBuffs = 0;
		string[] array = s.Split(new string[]
		{
			";"
		}, StringSplitOptions.RemoveEmptyEntries);
		string[] array2 = array;
		for (int i = 0; i < array2.Length; i++)
		{
			string text = array2[i];
			string[] array3 = text.Split(new string[]
			{
				" "
			}, StringSplitOptions.RemoveEmptyEntries);
			if (array3.Length == 0)
			{
				continue;
			}
			if (array3.Length == 3)
			{
				if (array3[0].Equals("buff", StringComparison.InvariantCultureIgnoreCase))
				{
					BuffManager.Type key;
					if (BuffManager.ParseBuff(array3[1], out key, false))
					{
						int value = Convert.ToInt32(array3[2]);
						sortedDictionary2.Add(key, value);
					}
					else
					{
						UnityEngine.Debug.LogWarning("Failed to parse buff type " + array3[1]);
					}
				}
				else
				{
					UnityEngine.Debug.LogWarning("Unknown reward type " + array3[0]);
				}
			}
			else
			{
				if (array3.Length <= 2)
				{
					bool flag = false;
					if (MoneyManager.AllCurrencies.Any((InGameCurrencies c) => array3[0].Equals(c.ToString(), StringComparison.InvariantCultureIgnoreCase)))
					{
						InGameCurrencies currency = MoneyManager.AllCurrencies.First((InGameCurrencies c) => array3[0].Equals(c.ToString(), StringComparison.InvariantCultureIgnoreCase));
						if (array3.Length == 2)
						{
							inGameCurrenciesList[currency] = Convert.ToInt32(array3[1]);
						}
						else
						{
							UnityEngine.Debug.LogWarning("Missing reward amount value for " + array3[0]);
						}
						flag = true;
					}
                    if (flag)
                    {
                        continue;
                    }
                    else if (array3[0].Equals("xp", StringComparison.InvariantCultureIgnoreCase))
					{
						if (array3.Length == 2)
						{
							xp = Convert.ToInt32(array3[1]);
						}
						else
						{
							UnityEngine.Debug.LogWarning("Missing reward amount value for " + array3[0]);
						}
					}
					else if (array3[0].Equals("stamina", StringComparison.InvariantCultureIgnoreCase))
					{
						if (array3.Length == 2)
						{
							stamina = Convert.ToInt32(array3[1]);
						}
						else
						{
							UnityEngine.Debug.LogWarning("Missing reward amount value for " + array3[0]);
						}
					}
					else if (array3[0].Equals("RandomItems", StringComparison.InvariantCultureIgnoreCase))
					{
						int num = (array3.Length == 2) ? Convert.ToInt32(array3[1]) : 1;
						randomItems += num;
					}
					else if (array3[0].Equals("RandomBuffs", StringComparison.InvariantCultureIgnoreCase))
					{
						int num2 = (array3.Length == 2) ? Convert.ToInt32(array3[1]) : 1;
						randomBuffs += num2;
					}
					else if (ItemStorage.Instance.IsValidItemId(array3[0]))
					{
						int value2 = (array3.Length == 2) ? Convert.ToInt32(array3[1]) : 1;
						CollectableItem abstractItem = ItemStorage.Instance.GetAbstractItem(array3[0], true);
						dictionary.Add(abstractItem, value2);
					}
					else if (Shop.Instance.HasCargoInfo(array3[0]))
					{
						if (array3.Length == 2)
						{
							int num3 = Convert.ToInt32(array3[1]);
							if (sortedDictionary.ContainsKey(array3[0]))
							{
								sortedDictionary[array3[0]] += num3;
							}
							else
							{
								sortedDictionary.Add(array3[0], num3);
							}
						}
						else
						{
							UnityEngine.Debug.LogWarning("Missing reward amount value for " + array3[0]);
						}
					}
					else
					{
						CarPartId carPartId = CarPartsManager.ParsePartFromJson(array3[0]);
						if (carPartId != CarPartId.none)
						{
							int value3 = (array3.Length == 2) ? Convert.ToInt32(array3[1]) : 1;
							dictionary2.Add(carPartId, value3);
						}
						else
						{
							UnityEngine.Debug.LogWarning("Mission reward parsing failed, unknown item: " + array3[0]);
						}
					}
					continue;
				}
				UnityEngine.Debug.LogWarning("Too many tokens for " + array3[0]);
			}
		}
		return new QuestReward(xp, stamina, inGameCurrenciesList, dictionary, dictionary2, sortedDictionary, sortedDictionary2, randomItems, randomBuffs);
	}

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

	public QuestReward Clone()
	{
		return this + new QuestReward();
	}

	public void Resolve()
	{
		if (this.RandomItems != 0)
		{
			for (int i = 0; i < this.RandomItems; i++)
			{
				CollectableItem randomItem = ItemStorage.Instance.GetRandomItem(null, false);
				int num;
				this.Items.TryGetValue(randomItem, out num);
				this.Items[randomItem] = num + 1;
			}
			this.RandomItems = 0;
		}
		if (this.RandomBuffs != 0)
		{
			for (int j = 0; j < this.RandomBuffs; j++)
			{
				BuffManager.Type randomBuffType = BuffManager.Instance.GetRandomBuffType();
				int num2;
				this.Buffs.TryGetValue(randomBuffType, out num2);
				this.Buffs[randomBuffType] = num2 + 1;
			}
			this.RandomBuffs = 0;
		}
	}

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
		this.given = true;
		if (animate)
		{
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
		if (animate)
		{
			ItemStorage.Instance.SuspendEventItemAdded();
		}
        foreach (KeyValuePair<CollectableItem, int> current in this.Items)
		{
			ItemStorage.Instance.AddItem(current.Key.Id, current.Value);
		}
		if (animate)
		{
			CarPartsManager.Instance.SuspendEventPartsChanged();
		}
		CarPartsManager.Instance.AddOwnedParts(this.CarPartsList);
		if (animate)
		{
			Shop.Instance.SuspendEventPacksChanged();
		}
        foreach (KeyValuePair<string, int> current3 in this.Packs)
		{
            Shop.Instance.AddUnopenedPack(current3.Key, current3.Value);
		}
		if (animate)
		{
			BuffManager.Instance.SuspendEventItemAdded();
		}
        foreach (KeyValuePair<BuffManager.Type, int> current4 in this.Buffs)
		{
            BuffManager.Instance.AddBuffToStorage(current4.Key, current4.Value);
		}
	}
}
