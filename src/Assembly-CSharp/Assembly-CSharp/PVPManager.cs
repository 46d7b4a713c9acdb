/*
 * Holds the PvP opponents read from config entries with keys prefixed by "bot_", together with the
 * player's PvP deck kept in the server save. Each bot entry becomes a BotData whose deck string is
 * parsed into unit types. The player deck is saved as unit names joined by spaces and parsed back
 * on load. A battle can start only when the deck is non-empty and the selected bot id is in the
 * table. CleanupBeforeOnLoad creates the deck list, so it must run before OnLoad or the PlayerDeck
 * setter touches it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SaveGame;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PVPManager : CommonReader, ISaveable
{
	/// <summary>
	/// Read-only after construction; all fields come from one config entry.
	/// </summary>
	public class BotData
	{
		public BotData(int id, string name, int rank, string deckString, string car, int coins, int xp, string reward)
		{
			this.ID = id;
			this.Name = name;
			this.Rank = rank;
			this.Car = car;
			this.Coins = coins;
			this.Xp = xp;
			this.Reward = reward;
			// Tokens are separated by spaces, and repeated spaces produce no empty tokens. Tokens
			// that fail to parse, or that are not human persons, are dropped.
			string[] array = deckString.Split(new char[]
			{
				' '
			}, StringSplitOptions.RemoveEmptyEntries);
			this.Deck = new List<CreatureTemplate.CreatureType>(array.Length);
			for (int i = 0; i < array.Length; i++)
			{
				string token = array[i];
				CreatureTemplate.CreatureType item;
				if (CreatureTemplate.ParseUnit(token, out item, true) && UnitsManager.IsHumanPerson(item))
				{
					this.Deck.Add(item);
				}
			}
		}

		public int ID
		{
			get;
			private set;
		}

		public string Name
		{
			get;
			private set;
		}

		public int Rank
		{
			get;
			private set;
		}

		public List<CreatureTemplate.CreatureType> Deck
		{
			get;
			private set;
		}

		public string Car
		{
			get;
			private set;
		}

		public int Coins
		{
			get;
			private set;
		}

		public int Xp
		{
			get;
			private set;
		}

		public string Reward
		{
			get;
			private set;
		}
	}

	public const int MaxWater = 100;

	private static PVPManager instance = new PVPManager();

	private List<CreatureTemplate.CreatureType> playerDeck;

	/// <summary>
	/// Sorted by id, so ElementAt in GetRandomBot indexes bots in ascending id order.
	/// </summary>
	private SortedDictionary<int, PVPManager.BotData> botsData;

	public static PVPManager Instance
	{
		get
		{
			return PVPManager.instance;
		}
	}

	public IEnumerable<CreatureTemplate.CreatureType> PlayerDeck
	{
		get
		{
			return this.playerDeck;
		}
		set
		{
			// Replaces the contents of the existing list in place rather than swapping the list
			// instance.
			this.playerDeck.Clear();
			this.playerDeck.AddRange(value);
		}
	}

	public int SelectedBotID
	{
		get;
		set;
	}

	public bool CanStartPVPBattle
	{
		get
		{
			return this.playerDeck.Count > 0 && this.botsData.ContainsKey(this.SelectedBotID);
		}
	}

	public PVPManager() : base("bot_")
	{
	}

	public override void ClearLoadedItems()
	{
		this.botsData = new SortedDictionary<int, PVPManager.BotData>();
	}

	public override bool LoadItem(string unparsedKey, object value)
	{
		Dictionary<string, object> dictionary = (Dictionary<string, object>)value;
		// The key keeps its four-character prefix, so "bot_12" gives id 12. A missing field
		// throws, and a repeated id makes Add throw.
		int iD = int.Parse(unparsedKey.Substring(4));
		string name = (string)dictionary["Name"];
		int rank = Convert.ToInt32(dictionary["Rank"]);
		string deckString = (string)dictionary["Deck"];
		string car = (string)dictionary["Car"];
		int coins = Convert.ToInt32(dictionary["Coins"]);
		int xp = Convert.ToInt32(dictionary["Xp"]);
		string reward = (string)dictionary["PvpVictoryReward"];
		PVPManager.BotData value2 = new PVPManager.BotData(iD, name, rank, deckString, car, coins, xp, reward);
		this.botsData.Add(iD, value2);
		return true;
	}

	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		// A deck of h_naked and h_farmer is saved as "h_naked h_farmer".
		string value = string.Join(" ", (
			from c in this.playerDeck
			select c.ToString()).ToArray<string>());
		saverServer.SaveItem("PVPManager.PlayerDeck", value);
	}

	void ISaveable.CleanupBeforeOnLoad()
	{
		this.playerDeck = new List<CreatureTemplate.CreatureType>();
	}
    
	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		string input = loaderServer.LoadItem("PVPManager.PlayerDeck", string.Empty);
		string[] array = input.Split(new char[]
		{
			' '
		}, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < array.Length; i++)
		{
			string token = array[i];
			CreatureTemplate.CreatureType item;
			// Unparsable tokens are skipped. Unlike the bot decks, no human-person filter is
			// applied here.
			if (CreatureTemplate.ParseUnit(token, out item, true))
			{
				this.playerDeck.Add(item);
			}
		}
	}

	public PVPManager.BotData GetBot(int id)
	{
		PVPManager.BotData result;
		this.botsData.TryGetValue(id, out result);
		return result;
	}

	/// <summary>
	/// The default int.MinValue means no exclusion. When exceptID is in the table, the choice is
	/// uniform among the other ids, because Random.Range with ints excludes its upper bound.
	/// </summary>
	public PVPManager.BotData GetRandomBot(int exceptID = -2147483648)
	{
		if (this.botsData.ContainsKey(exceptID))
		{
			List<int> source = (
				from i in this.botsData.Keys
				where i != exceptID
				select i).ToList<int>();
			int index = UnityEngine.Random.Range(0, source.Count);
			int key = source[index];
			return this.botsData[key];
		}
		int index2 = UnityEngine.Random.Range(0, this.botsData.Count);
		return this.botsData.ElementAt(index2).Value;
	}

	public void StartDebugPVPBattle()
	{
		// Calls LoadPvP directly, without the CanStartPVPBattle check, using this id and an empty
		// deck.
		this.SelectedBotID = -2147483648;
		this.PlayerDeck = new List<CreatureTemplate.CreatureType>();
		MapController.Instance.LoadPvP();
	}

	public void Example()
	{
		UnityEngine.Debug.Log("PVPManager.Example");
		// Picks any bot except id 15, sets a two-unit deck, then goes through the checked start.
		PVPManager.BotData randomBot = this.GetRandomBot(15);
		this.SelectedBotID = randomBot.ID;
		List<CreatureTemplate.CreatureType> list = new List<CreatureTemplate.CreatureType>();
		list.Add(CreatureTemplate.CreatureType.h_naked);
		list.Add(CreatureTemplate.CreatureType.h_farmer);
		this.PlayerDeck = list;
		this.StartPVPBattle();
	}

	public void StartPVPBattle()
	{
		if (!this.CanStartPVPBattle)
		{
			// Throws when the deck is empty or the selected bot id is not in the table.
			throw new UnityException("Can not start PVP battle");
		}
		MapController.Instance.LoadPvP();
	}
}
