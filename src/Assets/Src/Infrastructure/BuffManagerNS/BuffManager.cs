/*
 * Singleton that loads per-buff, per-level value tables from config, keeps a count of owned buffs
 * of each type, and writes those counts to the server save. LoadItems builds a BuffInfo for each
 * configured type, and queries read from it at the level BusManager reports. AddBuffToStorage
 * changes counts and raises BuffStorageChanged, or defers the event while suspended. Init
 * subscribes to save loading and to star changes, which unlock the feature once enough stars are
 * earned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;

using NJson = Newtonsoft.Json.Linq.JObject;

public class BuffManager : CommonReader, ISaveable
{
    /// <summary>
    /// None marks a failed parse; Count is a loop bound, not a buff.
    /// </summary>
    public enum Type
    {
        None = -1,
        EnhancedTeam,
        ImprovedGenerator,
        Count,
    }

    public enum RankDependentType
    {
        Value,
        CraftCountAtOnce,
        InGameDuration,
        Count,
    }

    private static BuffManager instance = new BuffManager();

    /// <summary>
    /// Owned count per buff type; types never added are absent rather than zero.
    /// </summary>
    private Dictionary<Type, int> buffStorage = new Dictionary<Type, int>();
    private Dictionary<Type, BuffInfo> buffInfos;
    /// <summary>
    /// While suspended, changes set the pending flag instead of firing, so a batch raises a single
    /// event on resume.
    /// </summary>
    private bool eventItemAddedIsSuspended;
    private bool eventItemAddedWillRaiseOnResume;

    /// <summary>
    /// Starts with an empty handler so it can be invoked without a null check.
    /// </summary>
    public event Action BuffStorageChanged = () => { };

    private BuffManager() : base("buff_")
    {
    }

    public static BuffManager Instance
    {
        get { return instance; }
    }


    public int TotalBuffCount
    {
        get { return BuffStorage.Sum(b => b.Value); }
    }

    public Dictionary<Type, int> BuffStorage
    {
        get { return buffStorage; }
    }

    public int Level
    {
        get { return BusManager.Instance.Level; }
    }

    public int MaxLevel
    {
        get { return BusManager.Instance.MaxLevel; }
    }

    public bool IsFeatureAvailable { get; private set; }

    public static Sprite GetBuffLight(Type type, SpriteHolder lightsHolder)
    {
        switch (type)
        {
            case Type.EnhancedTeam:
                return lightsHolder.GetSprite("Red");
            case Type.ImprovedGenerator:
                return lightsHolder.GetSprite("LightBlue");
            default:
                return null;
        }
    }

    /// <summary>
    /// The name match is case-sensitive; a failed parse sets None and returns false.
    /// </summary>
    public static bool ParseBuff(string s, out Type type, bool logWarning = false)
    {
        try
        {
            type = (Type)Enum.Parse(typeof(Type), s);
        }
        catch (ArgumentException)
        {
            if (logWarning)
                Debug.LogWarning("Can't parse buff: " + s);
            type = Type.None;
            return false;
        }

        return true;
    }

    public override void ClearLoadedItems()
    {
        buffInfos = new Dictionary<Type, BuffInfo>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // Types with no config section are skipped and get no BuffInfo, so lookups for them throw
        // KeyNotFoundException.
        for (Type t = 0; t < Type.Count; t++)
        {
            var values = GetValues(dict, ItemPrefix + t, false);

            if (values == null) //backwards compatibility
                continue;

            var buffInfo = new BuffInfo(t);

            for (var v = 0; v < (int)RankDependentType.Count; v++)
            {
                var type = (RankDependentType)v;
                object value;

                // Every RankDependentType must appear in a type's section, even if its value is an
                // empty string.
                if (!values.TryGetValue(type.ToString(), out value))
                    throw new Exception(string.Format("BuffManager.LoadItems missing value {0} {1}", t, type));

                var stringValue = value.ToString();
                var valueList = stringValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => 
                    float.Parse(s, CultureInfo.InvariantCulture)).ToList();
                var levelCount = MaxLevel;

                // Lists hold one value per level from 0 to MaxLevel: with MaxLevel 5, a non-empty
                // list needs 6 comma-separated invariant-culture floats. An empty list is
                // accepted.
                if (valueList.Count != levelCount + 1 && valueList.Count > 0)
                    throw new Exception(string.Format("BuffManager.LoadItems {0} {1}, list size is {2} but expected {3}", t, type,
                        valueList.Count, levelCount + 1));

                buffInfo.SetRankDependentValues(type, valueList);
            }

            buffInfos.Add(t, buffInfo);
        }

        return true;
    }

    /// <summary>
    /// Without this call, IsFeatureAvailable is never computed.
    /// </summary>
    public void Init()
    {
        SaveGameService.Instance.Loaded += OnSaveGameLoaded;
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
    }

    private void OnSaveGameLoaded()
    {
        UpdateIsFeatureAvailable(raiseEvent: false);
    }

    private void OnTotalEarnedStarsChanged(int oldTotalStars, int newTotalStars)
    {
        UpdateIsFeatureAvailable(raiseEvent: true);
    }

    private void UpdateIsFeatureAvailable(bool raiseEvent)
    {
        // Once the feature is unlocked, the flag is never recomputed, so it cannot turn back off.
        if (IsFeatureAvailable)
            return;

        var currentStars = MissionsStorage.Instance.GetTotalEarnedStars();
        var unlockStars = WebConfigParams.Instance.BuffUnlockStars;

        IsFeatureAvailable = currentStars >= unlockStars;
    }

    public BuffInfo GetBuffInfo(Type type)
    {
        return buffInfos[type];
    }

    public float GetBuffCoeff(Type type)
    {
        return buffInfos[type].Coeff;
    }

    public float GetBuffRankDependentValue(Type type, RankDependentType dependentType, int level = -1)
    {
        // A level of -1 means the current bus level.
        if (level == -1)
            level = Level;
        return buffInfos[type].GetRankDependentValue(dependentType, level);
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Only buff counts are written, and only to the server saver.
        saverServer.SaveItem(
            "BuffManager.JBuffCounts", NJson.FromObject(buffStorage)
        );
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        var jBuffCounts = loaderServer.LoadItem("BuffManager.JBuffCounts", new NJson());
        // Replaces the whole dictionary, so counts added before loading are dropped.
        buffStorage = jBuffCounts.ToObject<Dictionary<Type, int>>();

        // OnSave does not write JBuffs, but this reads it. Each entry that parses adds its
        // CraftCountAtOnce value at the buff's level, truncated to int: 2.7 at level 2 adds 2
        // buffs.
        var jBuffs = loaderServer.LoadItem("BuffManager.JBuffs", new NJson());

        var buffs = jBuffs.ToObject<Dictionary<Type, string>>()
                          .Select(p => new KeyValuePair<Type, Buff>(p.Key, Buff.Parse(p.Value)))
                          .Where(p => p.Value != null)
                          .ToDictionary(p => p.Key, p => p.Value);

        foreach (var buff in buffs)
        {
            var addValue = (int)GetBuffRankDependentValue(buff.Key, RankDependentType.CraftCountAtOnce, buff.Value.BuffLevel);
            AddBuffToStorage(buff.Key, addValue);
        }
    }

    public void CleanupBeforeOnLoad()
    {
        buffStorage.Clear();
    }

    public void AddBuffToStorage(Type type, int count = 1)
    {
        int currentValue;
        buffStorage.TryGetValue(type, out currentValue);
        // A negative count consumes buffs. Going below zero throws and leaves storage unchanged,
        // for example with 2 owned and -3 requested.
        if (currentValue + count < 0)
        {
            throw new InvalidOperationException("AddBuffToStorage: " +
                currentValue + " + " + count);
        }

        currentValue += count;

        buffStorage[type] = currentValue;

        if (eventItemAddedIsSuspended) eventItemAddedWillRaiseOnResume = true;
        else BuffStorageChanged();
    }

    public void SuspendEventItemAdded()
    {
        eventItemAddedIsSuspended = true;
    }

    public void ResumeEventItemAdded()
    {
        // Resuming when not suspended does nothing; otherwise one event is raised if any change
        // happened in the meantime.
        if (!eventItemAddedIsSuspended)
            return;

        eventItemAddedIsSuspended = false;
        if (eventItemAddedWillRaiseOnResume)
        {
            eventItemAddedWillRaiseOnResume = false;
            BuffStorageChanged();
        }
    }

    public int GetBuffCount(Type type)
    {
        int result;
        buffStorage.TryGetValue(type, out result);
        return result;
    }

    public Type GetRandomBuffType()
    {
        // Unity's integer Range excludes the upper bound, so this returns EnhancedTeam or
        // ImprovedGenerator.
        return (Type)(UnityEngine.Random.Range(0, 2));
    }
}
