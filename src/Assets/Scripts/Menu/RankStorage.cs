/*
 * RankStorage is a singleton that tracks player experience, level and rank rewards. It loads rank
 * thresholds and reward strings from config as rank_1, rank_2 and so on. Experience can go
 * straight into xp, or into a stash that is counted in xp but hidden from XP until released.
 * Released stash raises the same gain and level events as AddXP. LevelToTakeReward marks the next
 * rank whose reward can be claimed; it and raw xp are saved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RankStorage : CommonReader, SaveGame.ISaveable
{
    private static RankStorage instance = new RankStorage();

    private int xp;
    /// <summary>
    /// The part of xp not yet shown. XP subtracts it, so level and events ignore stashed experience
    /// until AddXPFromStash releases it.
    /// </summary>
    private int stashXP;
    private SortedList<int, RankInfo> ranks;

    public event Action<int, int> ExpGained = (a, b) => { };
    public event Action LevelGained = () => { };
    public event Action RewardTaken = () => { };

    public class RankInfo
    {
        public RankInfo(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }
        public int RequiredXP { get; set; }
        public string Reward { get; set; }
    }

    public static RankStorage Instance
    {
        get
        {
            return instance;
        }
    }

    public int XP
    {
        get
        {
            return xp - stashXP;
        }
    }

    public int MaxXP
    {
        get
        {
            // Ranks are keyed 1 to Count, so this is the last rank's threshold.
            return ranks[MaxPlayerLevel].RequiredXP;
        }
    }

    public int PlayerLevel
    {
        get
        {
            return GetPlayerLevel(XP);
        }
    }

    public int MaxPlayerLevel
    {
        get
        {
            return ranks.Count;
        }
    }

    public QuestReward Reward
    {
        get
        {
            return QuestReward.Parse(ranks[LevelToTakeReward].Reward);
        }
    }

    public int LevelToTakeReward { get; private set; }

    public int RequiredXP
    {
        get
        {
            // The threshold of the next rank, or the current XP once at the top level.
            return PlayerLevel == MaxPlayerLevel ? XP : ranks[PlayerLevel + 1].RequiredXP;
        }
    }

    public float PlayerExpPercentToNextRank
    {
        get
        {
            int minExp = ranks[PlayerLevel].RequiredXP;
            // For example, with the current rank at 100, the next at 250 and XP 175, this gives 75
            // / 150 = 0.5.
            return (float)(Instance.XP - minExp) / (float)(Instance.RequiredXP - minExp);
        }
    }

    public bool NeedTakeReward
    {
        get
        {
            return LevelToTakeReward <= PlayerLevel;
        }
    }

    public void Init()
    {
        // instance is init when access.
        Game.Instance.SceneControllerChanged += (c) =>
        {
            // Every scene controller change releases the whole stash into visible XP.
            AddXPFromStash(stashXP);
        };
    }

    private RankStorage() : base(string.Empty)
    {
    }

    public override void ClearLoadedItems()
    {
        ranks = new SortedList<int, RankInfo>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // Reads rank_1, rank_2 and so on until one is missing. Keys are therefore 1 to N, which
        // makes MaxPlayerLevel equal N.
        int rankId = 1;
        while (true) {
            var rankDict = GetValues(dict, "rank_" + rankId, rankId == 1);
            if (rankDict == null) {
                break;
            }

            var r = new RankInfo(rankId);
            r.RequiredXP = Convert.ToInt32(GetValue(rankDict, "XP", string.Empty));
            r.Reward = (string)GetValue(rankDict, "reward", string.Empty, rankId != 1);

            ranks.Add(rankId, r);
            rankId++;
        }

        return true;
    }

    private int GetPlayerLevel(int valueXP)
    {
        // Scans from the highest rank down and returns the first whose threshold is reached. For
        // example, with thresholds 0, 100 and 250, 180 XP gives level 2. Below every threshold it
        // gives 1.
        for (int i = ranks.Count - 1; i >= 0; i--) {
            var v = ranks.Values[i];
            if (valueXP >= v.RequiredXP)
                return v.Id;
        }

        return 1;
    }

    public void AddXP(int value)
    {
        if (value <= 0) {
            return;
        }

        int levelBefore = PlayerLevel;
        // No experience is added once the top level is reached.
        if (levelBefore >= MaxPlayerLevel) {
            return;
        }

        xp += value;
        int levelAfter = PlayerLevel;

        bool levelGained = false;
        if (levelAfter > levelBefore) {
            levelGained = true;

            // The reported gain is cut to what reaches the cap. For example, with MaxXP 1000 and
            // xp 950, adding 100 makes xp 1050 and reports a gain of 50. xp itself is not cut.
            if (levelAfter == MaxPlayerLevel) {
                int delta = xp - MaxXP;
                value -= delta;
            }
        }

        ExpGained(XP, value);
        if (levelGained) {
            LevelGained();
        }
    }

    public void AddXPToStash(int value)
    {
        if (value == 0) {
            return;
        }

        // Caps the stash so xp does not pass MaxXP. For example, with MaxXP 1000 and xp 980, a
        // value of 50 becomes 20.
        if (value > MaxXP - xp) {
            value = MaxXP - xp;
        }

        xp += value;
        stashXP += value;
    }

    public void AddXPFromStash(int value)
    {
        if (value == 0) {
            return;
        }

        // Releases at most what is stashed. For example, asking for 30 with 20 stashed releases 20
        // and logs a warning. xp is unchanged because stashed experience is already in it.
        int actualValue = Mathf.Min(stashXP, value);
        if (value > stashXP) {
            Debug.LogWarning(string.Format("RankStorage.AddXPFromStash: not enough XP in stash, requested {0}, in stash {1}", value, stashXP));
        }

        int levelBefore = GetPlayerLevel(XP);
        stashXP -= actualValue;
        int levelAfter = GetPlayerLevel(XP);

        ExpGained(XP, actualValue);
        if (levelAfter > levelBefore) {
            LevelGained();
        }
    }

    public void TakeReward()
    {
        // Claims one rank at a time. Several reached ranks need repeated calls, each raising
        // RewardTaken.
        if (NeedTakeReward) {
            Analytics.Instance.LogEventRankClaimed(LevelToTakeReward);
            LevelToTakeReward++;
            RewardTaken();
        } else {
            throw new InvalidOperationException("Can not take reward for new rank");
        }
    }

    public bool IsLevelReachedAndRewardTaken(int level)
    {
        // While a reward is pending, only levels below the unclaimed one count. Otherwise every
        // level up to the current one counts.
        if (NeedTakeReward)
            return level < LevelToTakeReward;
        else
            return level <= PlayerLevel;
    }

    #region Storage

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // The saved xp still includes any stash. stashXP itself is not saved and is zeroed before
        // load.
        saverServer.SaveItem("RankStorage.xp", xp);
        saverServer.SaveItem("RankStorage.LevelToTakeReward", LevelToTakeReward);
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        stashXP = 0;
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        xp = loaderServer.LoadItem("RankStorage.xp", 0);
        // Defaults to 2 when nothing is saved, so the first claimable reward is rank 2's.
        LevelToTakeReward = loaderServer.LoadItem("RankStorage.LevelToTakeReward", 2);

        // Keeps the claim pointer at most one rank past the level reached. For example, xp at
        // level 3 with a saved value of 6 becomes 4.
        if (LevelToTakeReward > GetPlayerLevel(xp) + 1) {
            LevelToTakeReward = GetPlayerLevel(xp) + 1;
        }
    }

    #endregion
}
