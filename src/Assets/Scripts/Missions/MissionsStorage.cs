/*
 * Loads mission definitions from config dictionaries into Missions, keeps each mission's progress
 * (stars, wins, attempts, opened extra cars, indices of reward items already given), persists that
 * progress through ISaveable, and builds mission rewards. LoadItem must have filled Missions
 * before ISaveable.OnLoad runs, because OnLoad drops saved progress for ids not in Missions,
 * creates empty progress for every loaded mission, and throws if the two collections end up with
 * different counts. Win, loss and exit calls update the progress, raise the events and request a
 * user-data save. Rewards are built in two steps: PossibleMissionReward parses the mission's
 * reward strings and leaves out indices already given, then ActualMissionReward rolls chances
 * against it or rebuilds it from saved indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;
using Random = UnityEngine.Random;

#pragma warning disable 109, 114


public class MissionsStorage : CommonReader, ISaveable
{
    /// <summary>
    /// stars is the count earned in this run; oldStarsRecord and newStarsRecord are the mission's
    /// best before and after the win.
    /// </summary>
    public delegate void MissionWonDelegate(int missionId, int stars, int oldStarsRecord, int newStarsRecord);

    public delegate void MissionAttemptAddedDelegate(int missionId);

    public delegate void TotalEarnedStarsChangedDelegate(int oldTotalStars, int newTotalStars);

    /// <summary>
    /// The constructor sets None, and it stays None until the first AddMissionWin, AddMissionLoss
    /// or AddMissionExit call.
    /// </summary>
    public enum MissionResult
    {
        None,
        Win,
        Loss,
        Exit,
    }

    /// <summary>
    /// Progress for one mission. The two lists are held as passed in and changed in place by
    /// SetOpenedCar and SetGivenRewardItem.
    /// </summary>
    public class MissionData
    {
        public MissionData(int id, int stars, int wins, int attempts, List<string> openedCars, List<int> givenRewardItems)
        {
            Id = id;
            Stars = stars;
            Wins = wins;
            Attempts = attempts;
            OpenedCars = openedCars;
            GivenRewardItems = givenRewardItems;
        }

        public int Id { get; private set; }
        public int Stars { get; private set; }
        public int Wins { get; private set; }
        public int Attempts { get; private set; }
        public List<string> OpenedCars { get; private set; }

        public List<int> GivenRewardItems { get; private set; }

        /// <summary>
        /// A win also counts as an attempt. Stars keeps only the best result: with Stars 2, a win
        /// with 1 star leaves Stars at 2 while Wins and Attempts each go up by one.
        /// </summary>
        public void AddWin(int stars)
        {
            Attempts++;
            Wins++;
            if (stars > Stars)
            {
                Stars = stars;
            }
        }

        public void AddAttempt()
        {
            Attempts++;
        }

        /// <summary>
        /// Null or empty names are ignored and a name already present is not added twice, so
        /// OpenedCars holds distinct entries.
        /// </summary>
        public void SetOpenedCar(string openedCar)
        {
            if (string.IsNullOrEmpty(openedCar))
            {
                return;
            }

            if (!OpenedCars.Contains(openedCar))
            {
                OpenedCars.Add(openedCar);
            }
        }

        /// <summary>
        /// The index refers to a position in the mission's reward item list. Repeats are ignored,
        /// so each index is stored at most once.
        /// </summary>
        public void SetGivenRewardItem(int index)
        {
            if (!GivenRewardItems.Contains(index))
            {
                GivenRewardItems.Add(index);
            }
        }
    }

    /// <summary>
    /// items has the form "id chance;id chance"; badges has the form "amount chance". An excluded
    /// index gets a null placeholder so that later entries keep their positions. An entry whose id
    /// ItemStorage does not accept is left out with no placeholder, so the entries after it move
    /// down one position.
    /// </summary>
    public class PossibleMissionReward
    {
        public PossibleMissionReward(string items, string badges, List<int> excludeIndices = null)
        {
            Items = new List<PossibleRewardItem>();
            Currencies = new List<PossibleRewardCurrency>();
            var itemNames = items.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries).ToList();
            for (int i = 0; i < itemNames.Count; i++)
            {
                if (excludeIndices != null && excludeIndices.Contains(i))
                {
                    Items.Add(null);
                    continue;
                }

                // Each entry needs at least two space-separated tokens. With fewer, indexing [1]
                // throws; a chance that is not numeric makes Convert.ToInt32 throw.
                var itemNameWithChance = itemNames[i].Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries).ToList();
                var itemName = itemNameWithChance[0];
                var chance = Convert.ToInt32(itemNameWithChance[1]);
                if (ItemStorage.Instance.IsValidItemId(itemName))
                {
                    var abstractItem = ItemStorage.Instance.GetAbstractItem(itemName, true);
                    Items.Add(new PossibleRewardItem(abstractItem, chance));
                }
            }

            // For example, "5 40" gives 5 badges with a chance of 40 out of StarsSecondBorder.
            if (!string.IsNullOrEmpty(badges))
            {
                var data = badges.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                Currencies.Add(new PossibleRewardCurrency(InGameCurrencies.Badges, int.Parse(data[0]), int.Parse(data[1])));
            }
        }

        public List<PossibleRewardItem> Items { get; private set; }
        public List<PossibleRewardCurrency> Currencies { get; private set; }

        public class PossibleRewardItem
        {
            public PossibleRewardItem(CollectableItem item, int chance)
            {
                Item = item;
                Chance = chance;
            }

            public CollectableItem Item { get; private set; }
            public int Chance { get; private set; }
        }

        public class PossibleRewardCurrency
        {
            public PossibleRewardCurrency(InGameCurrencies currency, int amount, int chance)
            {
                Currency = currency;
                Amount = amount;
                Chance = chance;
            }

            public InGameCurrencies Currency { get; private set; }
            public int Amount { get; private set; }
            public int Chance { get; private set; }
        }
    }

    /// <summary>
    /// items is aligned with possibleReward.Items: a position holds the item when it is granted and
    /// null when it is not, so an index here matches the index stored in
    /// MissionData.GivenRewardItems.
    /// </summary>
    public class ActualMissionReward
    {
        private InGameCurrenciesList currencies;
        private List<CollectableItem> items;
        private bool isGiven;

        /// <summary>
        /// With indicesToGive null, each item is rolled by chance. Otherwise exactly the listed
        /// indices are granted, which rebuilds an outcome saved earlier. The badges work the same
        /// way, based on badgesAmountToGive.
        /// </summary>
        public ActualMissionReward(PossibleMissionReward possibleReward, List<int> indicesToGive = null, int? badgesAmountToGive = null)
        {
            items = new List<CollectableItem>();
            currencies = new InGameCurrenciesList();
            for (int i = 0; i < possibleReward.Items.Count; i++)
            {
                var item = possibleReward.Items[i];
                if (item == null)
                {
                    items.Add(null);
                    continue;
                }

                if (indicesToGive == null)
                {
                    int chance = item.Chance;
                    // Random.Range with ints excludes the upper bound, so the roll is 0..99. An
                    // item with chance 30 is kept on rolls 0..29, which is 30 in 100. Chance 100
                    // always wins and chance 0 never does.
                    if (chance <= Random.Range(0, MissionsStorage.StarsSecondBorder))
                    {
                        items.Add(null);
                        continue;
                    }

                    items.Add(item.Item);
                    continue;
                }

                if (indicesToGive.Contains(i))
                {
                    items.Add(item.Item);
                    continue;
                }

                items.Add(null);
            }

            if (badgesAmountToGive == null)
            {
                foreach (var item in possibleReward.Currencies)
                {
                    // Uses the same 0..99 roll as the items. A winning roll sets the currency to
                    // Amount; it does not add to a value already there.
                    if (Random.Range(0, MissionsStorage.StarsSecondBorder) < item.Chance)
                    {
                        currencies[item.Currency] = item.Amount;
                    }
                }
            }
            else
            {
                // Reached only when badgesAmountToGive has a value, so this just unwraps it.
                currencies[InGameCurrencies.Badges] = badgesAmountToGive.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Counts repeats, skipping null slots. Two granted slots holding equal items give one key
        /// with the value 2.
        /// </summary>
        public Dictionary<CollectableItem, int> ItemsDictionary
        {
            get
            {
                Dictionary<CollectableItem, int> dictionary = new Dictionary<CollectableItem, int>();
                foreach (CollectableItem item in items.Where(i => i != null))
                {
                    int itemAmountToAddToDict;
                    dictionary.TryGetValue(item, out itemAmountToAddToDict);
                    itemAmountToAddToDict++;
                    dictionary[item] = itemAmountToAddToDict;
                }

                return dictionary;
            }
        }

        /// <summary>
        /// Only the Badges currency is copied into the QuestReward; any other currency in this
        /// reward is not carried over.
        /// </summary>
        public QuestReward Reward
        {
            get
            {
                return new QuestReward
                {
                    Items = ItemsDictionary,
                    Currencies = {[InGameCurrencies.Badges] = currencies[InGameCurrencies.Badges]}
                };
            }
        }

        /// <summary>
        /// Throws once RegisterRewardItemsGiven has run. Stores the granted indices and badge
        /// amount on the singleton, where OnSave persists them, so the constructor's indicesToGive
        /// and badgesAmountToGive can rebuild the same reward later.
        /// </summary>
        public void SaveItemIndicesAndBadgesToGiveAfterMission(MissionData missionData)
        {
            if (isGiven)
            {
                throw new InvalidOperationException();
            }

            List<int> indicesItemsToGiveAfterMission = new List<int>();
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] != null)
                {
                    indicesItemsToGiveAfterMission.Add(i);
                }
            }

            MissionsStorage.instance.ItemIndicesToGiveAfterMission = indicesItemsToGiveAfterMission;
            MissionsStorage.instance.BadgesAmountToGiveAfterMission = currencies[InGameCurrencies.Badges];
        }

        /// <summary>
        /// A second call throws. Each granted index is recorded in missionData.GivenRewardItems, so
        /// CalcPossibleMissionReward turns that slot into a null placeholder from then on and it
        /// cannot drop again.
        /// </summary>
        public void RegisterRewardItemsGiven(MissionData missionData)
        {
            if (isGiven)
            {
                throw new InvalidOperationException();
            }

            isGiven = true;
            List<int> indicesItemsToGiveAfterMission = new List<int>();
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] != null)
                {
                    missionData.SetGivenRewardItem(i);
                    indicesItemsToGiveAfterMission.Add(i);
                }
            }
        }
    }

    /// <summary>
    /// Each event starts with an empty handler, so it can be invoked without a null check even when
    /// nothing is subscribed.
    /// </summary>
    public event MissionWonDelegate MissionWon = delegate { };
    public event MissionAttemptAddedDelegate MissionAttemptAdded = delegate { };
    public event TotalEarnedStarsChangedDelegate TotalEarnedStarsChanged = delegate { };

    public const int MaxStars = 3;

    /// <summary>
    /// Bus HP percent thresholds for stars: at least StarsSecondBorder gives MaxStars, at least
    /// StarsFirstBorder gives 2. StarsSecondBorder is also the exclusive upper bound of the reward
    /// chance rolls.
    /// </summary>
    public const int StarsFirstBorder = 30;

    public const int StarsSecondBorder = 100;

    /// <summary>
    /// Created eagerly with the class; the private constructor makes this the only instance.
    /// </summary>
    private static MissionsStorage instance = new MissionsStorage();

    /// <summary>
    /// Keyed by mission id. SortedList iterates in ascending key order, and OnSave depends on that
    /// order.
    /// </summary>
    private SortedList<int, MissionData> missionsData;
    /// <summary>
    /// Keyed by set number. OnLoad fills keys 1..6, and -1 means no mission has been played in that
    /// set.
    /// </summary>
    private SortedList<int, int> lastPlayedMissionIds;
    /// <summary>
    /// Null until OnSaveGameLoaded runs; IsBossMission reads it.
    /// </summary>
    private List<int> bossMissions;

    public bool NeedGiveExtraCarReward { get; set; }
    public List<int> ItemIndicesToGiveAfterMission { get; set; }
    public int BadgesAmountToGiveAfterMission { get; set; }

    public int LastFirstWonMissionId { get; private set; }
    public int LastWonMissionId { get; private set; }

    /// <summary>
    /// The getter throws KeyNotFoundException when ActiveSet is not a key. The setter adds the key
    /// when it is missing.
    /// </summary>
    public int LastPlayedMissionId
    {
        get { return lastPlayedMissionIds[SetManager.Instance.ActiveSet]; }
        set { lastPlayedMissionIds[SetManager.Instance.ActiveSet] = value; }
    }

    public SortedList<int, MissionInfo> Missions { get; private set; }
    public MissionResult LastMissionResult { get; private set; }
    public int MissionIdToGiveReward { get; set; }

    /// <summary>
    /// Returns null when no mission with id 1 was loaded.
    /// </summary>
    public MissionInfo FirstMission
    {
        get { return GetMission(1); }
    }

    private MissionsStorage() : base("mission_")
    {
        LastMissionResult = MissionResult.None;
    }

    public static MissionsStorage Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// A missing key returns default(T), which is 0 for int. An InvalidCastException from the
    /// converter is logged and rethrown. Other exceptions, such as a FormatException from Convert,
    /// pass through without a log.
    /// </summary>
    private static T ParseConfigValue<T>(IDictionary<string, object> dictionary, string key, Func<object, T> converterFunc)
    {
        try
        {
            object value;
            if (dictionary.TryGetValue(key, out value))
            {
                return converterFunc(value);
            }
        }
        catch (InvalidCastException)
        {
            Debug.LogErrorFormat("MissionsStorage.TryParseConfigValue InvalidCastException for key {0}", key);
            throw;
        }

        return default(T);
    }

    /// <summary>
    /// Keys read with dict[...] are required: a missing one throws KeyNotFoundException, which the
    /// outer catch logs before returning false. The (string) casts need string values, and
    /// (int)(long) only unboxes a boxed long, so an int or double there throws
    /// InvalidCastException.
    /// </summary>
    public static bool ParseJson2Mission(MissionInfo info, Dictionary<string, object> dict)
    {
        try
        {
            info.IsAdditional = Convert.ToBoolean(dict["isAdditional"]);
            info.BackgroundName = dict["backgroundName"].ToString();
            info.ForegroundName = dict["foregroundName"].ToString();

            info.HP = (uint) Convert.ToInt32(dict["zombieBaseHp"]);

            info.IsEvent = Convert.ToBoolean(dict["isEvent"]);
            info.InBattleReward = (string) dict["inBattleReward"];
            info.MissionComplexity = ParseConfigValue<int>(dict, "missionComplexity", Convert.ToInt32);
            info.UnlockStars = ParseConfigValue<int>(dict, "unlock_stars", Convert.ToInt32);

            // Format "interval perDrop", for example "30 2". Any other token count logs an error
            // and keeps the defaults: interval int.MaxValue and 1 water per drop.
            string water = (string) dict["water"];
            string[] waterList = water.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            info.WaterDropInterval = int.MaxValue;
            info.WaterPerDrop = 1;
            if (waterList.Length == 2)
            {
                info.WaterDropInterval = int.Parse(waterList[0]);
                info.WaterPerDrop = int.Parse(waterList[1]);
            }
            else
            {
                Debug.LogError("parsing water drop failed");
            }

            // Format "first next". With only one token, NextCoins is left unchanged. XP below
            // follows the same rule.
            string coins = (string) dict["coins"];
            if (!string.IsNullOrEmpty(coins))
            {
                string[] coinsList = coins.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
                info.FirstCoins = Convert.ToInt32(coinsList[0]);
                if (coinsList.Length > 1)
                {
                    info.NextCoins = Convert.ToInt32(coinsList[1]);
                }
            }

            string xp = dict["xp"].ToString();
            if (!string.IsNullOrEmpty(xp))
            {
                string[] xpList = xp.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
                info.FirstXP = Convert.ToInt32(xpList[0]);
                if (xpList.Length > 1)
                {
                    info.NextXP = Convert.ToInt32(xpList[1]);
                }
            }

            // Optional keys default to empty strings. An empty RewardItems later yields a
            // PossibleMissionReward with no items.
            object badges;
            if (!dict.TryGetValue("badges", out badges))
            {
                badges = string.Empty;
            }

            info.Badges = (string)badges;

            object rewardItems;
            if (!dict.TryGetValue("rewardItems", out rewardItems))
            {
                rewardItems = string.Empty;
            }

            info.RewardItems = (string)rewardItems;

            object startWave;
            info.ZombieStartWave = dict.TryGetValue("startWave", out startWave) ? startWave.ToString() : string.Empty;

            object spawnUnderTheRoad;
            info.SpawnUnderTheRoad = dict.TryGetValue("spawnUnderTheRoad", out spawnUnderTheRoad) ? spawnUnderTheRoad.ToString() : string.Empty;

            object mainWave;
            info.ZombieMainWave = dict.TryGetValue("mainWave", out mainWave) ? mainWave.ToString() : string.Empty;

            info.MissionTimeSeconds = (int) (long) dict["missionTime"];
            object finalWave;
            info.ZombieFinalWave = dict.TryGetValue("finalWave", out finalWave) ? finalWave.ToString() : string.Empty;

            info.SetId = Convert.ToInt32(dict["set"]);
            info.ZombieSpawnDensity = dict["zombieSpawnDensity"].ToString();
            info.NoiseLevel = (int) (long) dict["noiseLevel"];
            info.NoiseDeck = dict["noiseWave"].ToString();
            object extraWave, extraReward;
            string extraWaveStr = dict.TryGetValue("extraWave", out extraWave) ? extraWave.ToString() : string.Empty;
            string extraRewardStr = dict.TryGetValue("extraReward", out extraReward) ? extraReward.ToString() : string.Empty;
            // Format "Name(x z;wave tokens);". For example, "Truck(10 20;a b);" splits into
            // "Truck" and "10 20;a b", which gives position (10, 0, 20) and ExtraWave "a b ".
            string[] cars = extraWaveStr.Split(new[] {");"}, StringSplitOptions.RemoveEmptyEntries);
            int counter = 0;
            foreach (string nextCar in cars)
            {
                // counter goes up only after an entry parses fully, so malformed entries are
                // skipped and the next one is tried. Only the first valid car is kept.
                if (counter > 0)
                {
                    Debug.LogWarning("Only 1 ExtraCar is allowed on level. Other cars will be skipped");
                    break;
                }

                string[] carInfo = nextCar.Split(new[] {'(', ')'}, StringSplitOptions.RemoveEmptyEntries);
                if (carInfo.Length != 2)
                {
                    Debug.LogWarning("Extra Car description parsing failed: expected 2 elems, found " + carInfo.Length);
                    continue;
                }

                Vector3 position = Vector3.zero;
                string carWaveStr = string.Empty; //отдельная волна с одним юнитом
                string[] waveInfoAr = carInfo[1].Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                if (waveInfoAr.Length < 1)
                {
                    Debug.LogWarning("Extra car description not found.");
                    continue;
                }

                if (!ParseExtraCarPosition(waveInfoAr[0], out position))
                {
                    continue;
                }

                // Each wave part after the position is appended followed by a space, so the result
                // ends with a trailing space.
                for (int j = 1; j < waveInfoAr.Length; j++)
                {
                    carWaveStr += waveInfoAr[j] + " ";
                }

                info.ExtraCarInfo.ExtraWave = carWaveStr;
                info.ExtraCarInfo.Position = position;
                info.ExtraCarInfo.Name = carInfo[0].Trim();

                counter++;
            }

            // Same "Name(items);" format. A reward for the car named in extraWave is attached to
            // that car. A different name replaces ExtraCarInfo.Name and leaves the Position and
            // ExtraWave from extraWave in place.
            cars = extraRewardStr.Split(new[] {");"}, StringSplitOptions.RemoveEmptyEntries);
            counter = 0;
            foreach (string nextCar in cars)
            {
                if (counter > 0)
                {
                    Debug.LogWarning("Only 1 ExtraCar is allowed on level. Other cars will be skipped");
                    break;
                }

                string[] carInfo = nextCar.Split(new[] {'(', ')'}, StringSplitOptions.RemoveEmptyEntries);
                if (carInfo.Length != 2)
                {
                    Debug.LogWarning("Extra Car description parsing failed: expected 2 elems, found " + carInfo.Length);
                    continue;
                }

                string rewardExtraCarName = carInfo[0].Trim();
                string rewardExtraCarItems = carInfo[1];
                if (string.Compare(rewardExtraCarName, info.ExtraCarInfo.Name, StringComparison.Ordinal) == 0)
                {
                    info.ExtraCarInfo.ExtraReward = rewardExtraCarItems;
                }
                else
                {
                    info.ExtraCarInfo.Name = rewardExtraCarName;
                    info.ExtraCarInfo.ExtraReward = rewardExtraCarItems;
                }

                counter++;
            }
        } catch (Exception e) {
            Debug.LogError("parseJson2Mission exception: " + e);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reads "x z" into the x and z components and leaves y at 0. A token that is not an integer
    /// throws, and that exception reaches ParseJson2Mission's catch, so the whole mission is
    /// rejected.
    /// </summary>
    private static bool ParseExtraCarPosition(string positionDescription, out Vector3 pos)
    {
        Vector3 position = Vector3.zero;
        string[] positionAr = positionDescription.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
        if (positionAr.Length != 2)
        {
            Debug.LogWarning("Extra car position parsing failed: expected 2 coordinates, found " + positionAr.Length);
            pos = Vector3.zero;
            return false;
        }

        position.x = Convert.ToInt32(positionAr[0]);
        position.z = Convert.ToInt32(positionAr[1]);
        pos = position;
        return true;
    }

    /// <summary>
    /// Must be called before the save game finishes loading, because bossMissions is built only in
    /// the Loaded handler.
    /// </summary>
    public void Init()
    {
        SaveGameService.Instance.Loaded += OnSaveGameLoaded;
    }

    void OnSaveGameLoaded()
    {
        string bossMissionsStr = WebConfigParams.Instance.BossMissions;
        // Space-separated mission ids; int.Parse throws on a token that is not numeric.
        bossMissions = bossMissionsStr.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
    }

    public override void ClearLoadedItems()
    {
        this.Missions = new SortedList<int, MissionInfo>();
    }

    public override bool LoadItem(string unparsedKey, object value)
    {
        MissionInfo tmpMission = new MissionInfo();

        // The id is the text after the first underscore: "mission_12" gives 12. A mission that
        // fails to parse is not added, and false is returned.
        tmpMission.Id = Convert.ToInt32(unparsedKey.Split('_')[1]);
        bool res = ParseJson2Mission(tmpMission, (Dictionary<string, object>)value);
        if (res)
        {
            // SortedList.Add throws when the id is already present.
            this.Missions.Add(tmpMission.Id, tmpMission);
        }

        return res;
    }

    /// <summary>
    /// Starts OnLoad with empty collections so that progress from an earlier load cannot remain.
    /// </summary>
    void ISaveable.CleanupBeforeOnLoad()
    {
        lastPlayedMissionIds = new SortedList<int, int>();
        missionsData = new SortedList<int, MissionData>();
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // Ensures mission 1 has progress even when it is not in the saved list; the loop below
        // overwrites it when it is.
        missionsData[1] = new MissionData(1, 0, 0, 0, new List<string>(), new List<int>());
        LastFirstWonMissionId = loaderServer.LoadItem("Missions.LastFirstWonMissionId", 0);
        LastWonMissionId = loaderServer.LoadItem("Missions.LastWonMissionId", 0);
        MissionIdToGiveReward = loaderServer.LoadItem("Missions.MissionIdToGiveReward", 0);
        NeedGiveExtraCarReward = loaderServer.LoadItem("Missions.NeedGiveExtraCarReward", false);
        // OnSave writes the badge amount under this same key, so the two stay paired.
        BadgesAmountToGiveAfterMission = loaderServer.LoadItem("Missions.BadgesIndicesToGiveAfterMission", 0);

        // Null when the key was never saved, which matches OnSave writing null when there is
        // nothing pending.
        JArray itemIndicesToGiveAfterMission = loaderServer.LoadItem("Missions.ItemIndicesToGiveAfterMission", (JArray)null);
        ItemIndicesToGiveAfterMission = itemIndicesToGiveAfterMission?.ToObject<List<int>>();

        string lastPlayedMissionIdsStr = loaderServer.LoadItem("Missions.LastPlayedMissionIds", string.Empty);
        // Sets 1..6 default to -1, then saved values fill them by position. For example, "5 -1 12"
        // gives set1=5, set2=-1, set3=12, and sets 4..6 stay -1.
        for (int i = 1; i <= 6; i++)
        {
            lastPlayedMissionIds.Add(i, -1);
        }

        string[] lastPlayedMissionIdsStrParts = lastPlayedMissionIdsStr.Split(new [] { " " }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < lastPlayedMissionIdsStrParts.Length; i++)
        {
            lastPlayedMissionIds[i + 1] = Convert.ToInt32(lastPlayedMissionIdsStrParts[i]);
        }

        string unlockedMissionsStr;
        loaderServer.LoadItem("Missions.IsUnlocked_lst", out unlockedMissionsStr, string.Empty);
        // A comma-separated list of ids. Ids not in Missions are skipped, so their progress is not
        // loaded and is not written back on the next save.
        IEnumerable<int> unlockedMissionIds = unlockedMissionsStr.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries).Select(s => Convert.ToInt32(s));
        foreach (int missionId in unlockedMissionIds) {
            if(!Missions.ContainsKey(missionId))
            {
                continue;
            }

            int stars = loaderServer.LoadItem("Missions.Stars." + missionId, 0);
            int wins = loaderServer.LoadItem("Missions.Wins." + missionId + "_acc", 0);
            int attempts = loaderServer.LoadItem("Missions.Attempts." + missionId + "_acc", 0);
            string openedCarsStr = loaderServer.LoadItem("Missions.OpenedCars." + missionId + "_lst", string.Empty);
            List<int> givenRewardItems = loaderServer.LoadItem("Missions.GivenRewardItems." + missionId, new JArray()).ToObject<List<int>>();
            MissionData md = new MissionData(missionId, stars, wins, attempts, openedCarsStr.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries).ToList(), givenRewardItems);
            missionsData[missionId] = md;
        }

        // Every loaded mission gets a progress entry, so indexer lookups such as
        // missionsData[missionId] in AddMissionWin succeed for any loaded id.
        for (int i = 0; i < Missions.Count; i++)
        {
            int key = Missions.Keys[i];
            if(!missionsData.ContainsKey(key))
            {
                MissionData md = new MissionData(key, 0, 0, 0, new List<string>(), new List<int>());
                missionsData[key] = md;
            }
        }

        // Every other entry comes from a key of Missions, so the counts differ only when the
        // forced entry for mission 1 has no matching loaded mission.
        if (Missions.Count != missionsData.Count)
        {
            string errorMessage = $"Missions.Count != missionsData.Count, {Missions.Count} != {missionsData.Count}";
            throw new UnityException(errorMessage);
        }
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem("Missions.LastFirstWonMissionId", LastFirstWonMissionId);
        saverServer.SaveItem("Missions.LastWonMissionId", LastWonMissionId);
        saverServer.SaveItem("Missions.MissionIdToGiveReward", MissionIdToGiveReward);
        saverServer.SaveItem("Missions.NeedGiveExtraCarReward", NeedGiveExtraCarReward);
        // Null is saved when nothing is pending.
        saverServer.SaveItem("Missions.ItemIndicesToGiveAfterMission", ItemIndicesToGiveAfterMission != null ? JArray.FromObject(ItemIndicesToGiveAfterMission) : null);
        saverServer.SaveItem("Missions.BadgesIndicesToGiveAfterMission", BadgesAmountToGiveAfterMission);
        // Values are written in ascending set order, which is the positional order OnLoad reads
        // back.
        saverServer.SaveItem("Missions.LastPlayedMissionIds", string.Join(" ", lastPlayedMissionIds.Select(x => x.Value.ToString()).ToArray()));
        string unlockedMissionIdsStr = string.Join(",", missionsData.Values.Select(i => i.Id.ToString()).ToArray()); // MissionIds, отсортированные по возрастанию
        saverServer.SaveItem("Missions.IsUnlocked_lst", unlockedMissionIdsStr);
        // Zero counts and empty lists are not written; OnLoad's defaults restore them as 0 or
        // empty.
        foreach (var kv in missionsData)
        {
            var missionId = kv.Key;
            var missionData = kv.Value;
            if (missionData.Stars != 0)
                saverServer.SaveItem("Missions.Stars." + missionId, missionData.Stars);

            if (missionData.Wins != 0)
                saverServer.SaveItem("Missions.Wins." + missionId + "_acc", missionData.Wins);

            if (missionData.Attempts != 0)
                saverServer.SaveItem("Missions.Attempts." + missionId + "_acc", missionData.Attempts);

            if (missionData.OpenedCars.Count != 0)
                saverServer.SaveItem("Missions.OpenedCars." + missionId + "_lst", string.Join(",", missionData.OpenedCars.ToArray()));

            if (missionData.GivenRewardItems.Count != 0)
                saverServer.SaveItem("Missions.GivenRewardItems." + missionId, JArray.FromObject(missionData.GivenRewardItems));
        }
    }

    /// <summary>
    /// Always returns at least 1. With borders 100 and 30: 100 gives 3, 50 gives 2, 29 gives 1.
    /// </summary>
    private int GetStars(int percent, int secondBorder, int firstBorder)
    {
        if (percent >= secondBorder)
        {
            return MissionsStorage.MaxStars;
        }

        if (percent >= firstBorder)
        {
            return 2;
        }

        return 1;
    }

    /// <summary>
    /// The percent is truncated to int. For missions with guaranteed bus damage both borders are 1,
    /// so any percent of 1 or more gives 3 stars and 0 gives 1.
    /// </summary>
    public int GetStarCountForBusHP(HealthPoints busHp, MissionInfo missionInfo)
    {
        int cBus = (int) busHp.CurrentInPercent;
        if (IsMissionWithGuaranteedBusDamage(missionInfo))
        {
            return GetStars(cBus, 1, 1);
        }

        return GetStars(cBus, MissionsStorage.StarsSecondBorder, MissionsStorage.StarsFirstBorder);
    }

    /// <summary>
    /// A mission is a boss mission when its id is in the configured list or its start wave contains
    /// a boss unit.
    /// </summary>
    public bool IsBossMission(MissionInfo missionInfo)
    {
        List<DeckItem> itemsStart = Spawner.ParseDeckFromString(missionInfo.ZombieStartWave);
        return
            bossMissions.Contains(missionInfo.Id) ||
                itemsStart.Any(item => UnitsManager.IsBoss(item.CreatureType));
    }

    public bool IsMissionWithGuaranteedBusDamage(MissionInfo missionInfo)
    {
        List<DeckItem> itemsStart = Spawner.ParseDeckFromString(missionInfo.ZombieStartWave);
        return itemsStart.Any(item => UnitsManager.IsUnitMakeGuaranteedBusDamage(item.CreatureType));
    }

    public void UpdateMissionToGiveRewardFromPVP(MissionInfo missionInfo)
    {
        MissionIdToGiveReward = missionInfo.Id;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an id without progress. The first-win check, savedStars and
    /// oldTotalStars are all read before AddWin changes the data, so their order matters.
    /// </summary>
    public void AddMissionWin(int missionId, int stars, int busHP)
    {
        LastMissionResult = MissionResult.Win;
        this.MissionIdToGiveReward = missionId;
        if (missionsData[missionId].Wins == 0)
        {
            LastFirstWonMissionId = missionId;
        }

        LastWonMissionId = missionId;
        var savedStars = missionsData[missionId].Stars;
        int oldTotalStars = GetTotalEarnedStars();
        missionsData[missionId].AddWin(stars);

        MissionAttemptAdded(missionId);

        int newStars = missionsData[missionId].Stars;

        // This is the new total, not a difference: an old total of 10, a saved record of 1 and a
        // new record of 3 give 12.
        int deltaStars = oldTotalStars - savedStars + newStars;
        TilesStorage.Instance.CellCollection.AddTappedTileByMissionId(missionId);
        Analytics.Instance.EndEventLevelAchieved(LastMissionResult, busHP);
        TutorialStorage.Instance.UpdateTutorial("tutorialStartMissin", missionId);

        // Raised only when the mission's record improved, with the old and new totals.
        if (newStars > savedStars)
        {
            TotalEarnedStarsChanged(oldTotalStars, deltaStars);
        }

        this.MissionWon(missionId, stars, savedStars, newStars);
        SaveGameService.Instance.SaveUserData("Mission Won");
    }

    public void AddMissionLoss(int missionId, int busHP)
    {
        AddMissionLossOrExit(missionId, false, busHP);
    }

    public void AddMissionExit(int missionId, int busHP)
    {
        AddMissionLossOrExit(missionId, true, busHP);
    }

    /// <summary>
    /// An attempt is added and MissionIdToGiveReward is reset to 0, so no reward is pending after a
    /// loss or exit.
    /// </summary>
    private void AddMissionLossOrExit(int missionId, bool isExit, int busHP)
    {
        LastMissionResult = isExit ? MissionResult.Exit : MissionResult.Loss;
        MissionIdToGiveReward = 0;
        missionsData[missionId].AddAttempt();

        MissionAttemptAdded(missionId);
        Analytics.Instance.EndEventLevelAchieved(LastMissionResult, (int)GameController.Instance.LeftTeam.Base.HealthPoints.CurrentInPercent);
        SaveGameService.Instance.SaveUserData("Mission Loss or Exit");
    }

    /// <summary>
    /// Throws InvalidOperationException for an unknown id.
    /// </summary>
    public int GetStarCount(int missionIndex)
    {
        if (!missionsData.ContainsKey(missionIndex))
        {
            throw new InvalidOperationException("Mission not found: " + missionIndex);
        }

        return missionsData[missionIndex].Stars;
    }

    /// <summary>
    /// missionsData's indexer throws for an id without progress.
    /// </summary>
    public bool IsExtraCarOpened(int missionIndex, string extraCar)
    {
        return missionsData[missionIndex].OpenedCars.Contains(extraCar);
    }

    public void SetExtraCarOpen(int missionIndex, string extraCar)
    {
        missionsData[missionIndex].SetOpenedCar(extraCar);
    }

    /// <summary>
    /// Returns false for an unknown id instead of throwing.
    /// </summary>
    public bool IsMissionCompleted(int missionId)
    {
        var found = missionsData.TryGetValue(missionId, out var missionData);
        return found && missionData.Wins > 0;
    }

    public MissionInfo GetMission(int id)
    {
        MissionInfo result;
        Missions.TryGetValue(id, out result);
        return result;
    }

    /// <summary>
    /// For a missing id, returns null when requireExist is false and throws otherwise.
    /// </summary>
    public MissionData GetMissionData(int missionId, bool requireExist = true)
    {
        if (!missionsData.ContainsKey(missionId))
        {
            if (!requireExist)
            {
                return null;
            }

            throw new Exception("Mission Data not found! Mission Id: " + missionId);
        }

        return missionsData[missionId];
    }

    public int GetMissionsWonCount()
    {
        return missionsData.Count(p => p.Value.Wins >= 1);
    }

    /// <summary>
    /// GetMissionData throws if the set lists an id without progress.
    /// </summary>
    public bool IsAllMissionsPassed(int set)
    {
        foreach (var missionId in TilesStorage.Instance.GetMissions(set))
        {
            if (GetMissionData(missionId).Wins == 0)
            {
                return false;
            }
        }
        return true;
    }

    public bool IsMissionLockedByStars(MissionInfo missionInfo)
    {
        return missionInfo.UnlockStars > this.GetTotalEarnedStars();
    }

    /// <summary>
    /// Outside production builds the locally saved cheat delta is added, and every star-lock check
    /// goes through this method.
    /// </summary>
    public int GetTotalEarnedStars()
    {
        int result = missionsData.Sum(p => p.Value.Stars);
        if (!Game.IsProduction)
        {
            result += Settings.Instance.LocalSave.CheatStarsDelta;
        }
        return result;
    }

    /// <summary>
    /// The event receives the cheat delta before and after the change: a delta of 0 plus 5 raises
    /// (0, 5).
    /// </summary>
    public void AddCheatStars(int starsToAdd)
    {
        int oldTotalStars = Settings.Instance.LocalSave.CheatStarsDelta;
        Settings.Instance.LocalSave.CheatStarsDelta += starsToAdd;
        int newTotalStars = Settings.Instance.LocalSave.CheatStarsDelta;
        TotalEarnedStarsChanged(oldTotalStars, newTotalStars);
    }

    public int GetEarnedStars(int set)
    {
        var missions = TilesStorage.Instance.GetMissions(set);
        int totalStars = 0;
        foreach (var mission in missions)
        {
            totalStars += GetStarCount(mission);
        }

        return totalStars;
    }

    /// <summary>
    /// Three stars per mission, the same value as MaxStars.
    /// </summary>
    public int GetMaxStars(int set)
    {
        var missions = TilesStorage.Instance.GetMissions(set);
        return missions.Count() * 3;
    }

    /// <summary>
    /// Returns the first clickable mission, in FindClickableMissionIds order, whose reward items
    /// not yet given contain one that matches. Null placeholders are skipped, and null is returned
    /// when nothing matches.
    /// </summary>
    public MissionInfo FindMissionForItemSearch(Predicate<CollectableItem> isItemFromBattleNeeded)
    {
        var clickableMissions = TilesStorage.Instance.FindClickableMissionIds();
        foreach (int clickableMissionId in clickableMissions)
        {
            var missionInfo = GetMission(clickableMissionId);
            var possibleMissionReward = CalcPossibleMissionReward(missionInfo);
            bool isMissionReward = possibleMissionReward.Items.Any(r => r != null && isItemFromBattleNeeded(r.Item));

            if (isMissionReward)
            {
                return missionInfo;
            }
        }

        return null;
    }

    /// <summary>
    /// Among won missions, picks the one with the highest amount of the currency. Because the
    /// comparison is strict, a tie keeps the lower id. Returns null when no amount is above 0.
    /// </summary>
    public MissionInfo FindCompletedMissionForLootCurrency(InGameCurrencies currency)
    {
        MissionInfo itemMission = null;
        int maxCurrency = 0;
        foreach (var missionData in missionsData.Values.Where(i => i.Wins >= 1))
        {
            var missionInfo = GetMission(missionData.Id);
            int curAmount = missionInfo.GetReward(false).Currencies[currency];
            if (curAmount > maxCurrency)
            {
                maxCurrency = curAmount;
                itemMission = missionInfo;
            }
        }

        return itemMission;
    }

    /// <summary>
    /// GivenRewardItems is passed as the excluded indices, so items already given show up as null
    /// slots.
    /// </summary>
    public PossibleMissionReward CalcPossibleMissionReward(MissionInfo mission)
    {
        var missionData = GetMissionData(mission.Id);
        var possibleMissionReward = new PossibleMissionReward(mission.RewardItems, mission.Badges, missionData.GivenRewardItems);
        return possibleMissionReward;
    }

    /// <summary>
    /// The chances are rolled again on each call, so two calls for the same mission can return
    /// different rewards.
    /// </summary>
    public ActualMissionReward CalcActualMissionReward(MissionInfo mission)
    {
        var possibleMissionReward = CalcPossibleMissionReward(mission);
        var actualMissionReward = new ActualMissionReward(possibleMissionReward);
        return actualMissionReward;
    }
}
