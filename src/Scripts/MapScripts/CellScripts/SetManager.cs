/*
 * Keeps per-set configuration and the player's progress through sets as a singleton. LoadItems
 * reads stars needed, experience per opened tile and reward text for sets 1 to 6 into infos, which
 * ClearLoadedItems must create first. The active set and the shown, completion-menu-shown and
 * reward-claimed lists are saved through the server saver as underscore-joined strings.
 * CoChangeSet switches sets by clearing and regenerating the map, then raises SetChanged. After
 * Init, every loaded save also drops reward claims for sets that no longer have all their stars.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class SetManager : CommonReader, SaveGame.ISaveable
{
    /// <summary>
    /// Starts with an empty handler so the event can be raised without a null check.
    /// </summary>
    public event Action SetChanged = () => { };

    public const int SetCount = 6;
    public const int TutorialSetId = 2;

    private class SetInfo
    {
        public SetInfo(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }
        public int Stars { get; set; }
        public int OpenedTileExp { get; set; }
        public string RewardStr { get; set; }
    }

    /// <summary>
    /// Keyed by set id and filled by LoadItems.
    /// </summary>
    private SortedList<int, SetInfo> infos;

    private SetManager()
        : base(string.Empty)
    {
        showedSets = new List<int>();
    }

    private static SetManager instance = new SetManager();
    public static SetManager Instance
    {
        get { return SetManager.instance; }
    }

    private int activeSet;
    public int ActiveSet
    {
        get {
            // Zero means neither OnLoad nor CoChangeSet has assigned a set yet.
            if (activeSet == 0)
            {
                throw new InvalidOperationException("activeSet is 0");
            }
            return activeSet; 
        }
        private set { activeSet = value; }
    }

    public IEnumerable<int> AllSetsIds
    {
        get
        {
            for (int setId = 1; setId <= SetCount; setId++)
            {
                yield return setId;
            }
        }
    }

    public IEnumerable<int> AvailableSets
    {
        get
        {
            // Stars are read when enumeration starts. A set is listed once the total reaches its
            // threshold; for example, 12 stars with thresholds 0, 10 and 20 lists sets 1 and 2.
            var earnedStars = MissionsStorage.Instance.GetTotalEarnedStars();
            for (int setId = 1; setId <= SetCount; setId++)
            {
                if (earnedStars >= GetStarsNeeded(setId))
                {
                    yield return setId;
                }
            }
        }
    }

    public void Init()
    {
        SaveGame.SaveGameService.Instance.Loaded += OnSaveGameLoaded;
    }

    private void OnSaveGameLoaded()
    {
        CheckRewardClaimedState();
    }

    public override void ClearLoadedItems()
    {
        infos = new SortedList<int, SetInfo>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        for (int setId = 1; setId <= SetCount; setId++)
        {
            // Stops at the first missing set and reports failure, and any sets already read stay
            // in infos.
            var values = GetValues(dict, "set_" + setId, setId == 1);
            if (values == null)
            {
                Debug.LogErrorFormat("Failed to load set {0} from config", setId);
                return false;
            }
            var info = new SetInfo(setId);
            info.Stars = Convert.ToInt32(GetValue(values, "Stars", 0));
            info.OpenedTileExp = Convert.ToInt32(GetValue(values, "OpenedTileExp", 1));
            info.RewardStr = GetValue(values, "Reward", string.Empty).ToString();
            infos.Add(setId, info);
        }
        return true;
    }

    public int GetStarsNeeded(int set)
    {
        if (!infos.ContainsKey(set))
        {
            throw new Exception("GetStarsNeeded(). Set not found: " + set);
        }
        return infos[set].Stars;
    }

    public int GetExpForOpenedTile(int set)
    {
        if (!infos.ContainsKey(set))
        {
            throw new Exception("GetExpForOpenedTile(). Set not found: " + set);
        }
        return infos[set].OpenedTileExp;
    }

    public bool IsSetUnlocked(int set)
    {
        var needed = GetStarsNeeded(set);
        var current = MissionsStorage.Instance.GetTotalEarnedStars();
        return (current >= needed);
    }

    public int GetMaxUnlockedSet()
    {
        var unlocked = new List<int>();
        foreach (var setId in infos.Keys)
        {
            if (IsSetUnlocked(setId))
            {
                unlocked.Add(setId);
            }
        }
        // Max throws on an empty list, so at least one set must be unlocked. With 25 stars and
        // thresholds 0, 10 and 30, the result is 2.
        return unlocked.Max();
    }

    private string BuildString(List<int> list)
    {
        // Example: [1, 3, 5] becomes "1_3_5", and an empty list becomes an empty string.
        return string.Join("_", list.Select(i => i.ToString()).ToArray());
    }

    private void MakeList(out List<int> list, string list_str)
    {
        list = new List<int>();
        if (!string.IsNullOrEmpty(list_str))
        {
            char[] delimeter = new char[1] { '_' };
            // Empty pieces are dropped and unparsable ones are logged and skipped, so "1__x_4"
            // yields [1, 4].
            string[] strings = list_str.Split(delimeter, StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in strings)
            {
                try
                {
                    int id = Convert.ToInt32(str);
                    list.Add(id);
                }
                catch (Exception e)
                {
                    Debug.LogWarningFormat("Failed to MakeList, cant parse id: {0}; exception: {1}", str, e.Message);
                    continue;
                }
            }
        }
    }

    #region ISaveable implementation
    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // Only the server saver is written to, and the ActiveSet getter throws if no set was ever
        // assigned.
        saverServer.SaveItem("SetManager.ActiveSet", ActiveSet);
        saverServer.SaveItem("SetManager.ShowedSets", BuildString(showedSets));
        saverServer.SaveItem("SetManager.ShowedSetCompletedMenu", BuildString(showedSetCompletedMenu));
        saverServer.SaveItem("SetManager.ClaimedRewardSets", BuildString(claimedRewardSets));
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // A save without these keys starts on set 1 with all three lists empty.
        ActiveSet = loaderServer.LoadItem("SetManager.ActiveSet", 1);
        var showedSetsStr = loaderServer.LoadItem("SetManager.ShowedSets", String.Empty);
        var showedSetCompletedMenuStr = loaderServer.LoadItem("SetManager.ShowedSetCompletedMenu", String.Empty);
		var claimedRewardSetsStr = loaderServer.LoadItem("SetManager.ClaimedRewardSets", String.Empty);
        MakeList(out showedSets, showedSetsStr);
        MakeList(out showedSetCompletedMenu, showedSetCompletedMenuStr);
        MakeList(out claimedRewardSets, claimedRewardSetsStr);
    }
    #endregion

    /// <summary>
    /// Sets were marked as shown earlier, and is added into save, to be restored after app restart.
    /// </summary>
    List<int> showedSets;
    /// <summary>
    /// Like showedSets, the two lists below are saved. They are created only by OnLoad, so the
    /// methods using them need a load first.
    /// </summary>
    List<int> showedSetCompletedMenu;
    List<int> claimedRewardSets;

    /// <summary>
    /// Both Mark methods ignore duplicates, so each set appears at most once in its list.
    /// </summary>
    public void MarkSetCompletedMenuAsShowed(int set)
    {
        if (!showedSetCompletedMenu.Contains(set))
        {
            showedSetCompletedMenu.Add(set);
        }
    }

    public void MarkSetAsShowed(int setId)
    {
        if (!showedSets.Contains(setId))
        {
            showedSets.Add(setId);
        }
    }

    public bool WasSetCompletedMenuShowed(int set)
    {
        return showedSetCompletedMenu.Contains(set);
    }

    public void ChangeSet(int newSet, Action onComplete)
    {
        // The coroutine runs on MapController, because this class is not a MonoBehaviour.
        MapController.Instance.StartCoroutine(CoChangeSet(newSet, onComplete));
    }

    public IEnumerator<MapGenerator.DrawMapProgress> CoChangeSet(int newSet, Action onComplete, bool force = false)
    {
        // The set is marked as shown even when it does not change.
        MarkSetAsShowed(newSet);

        // если просим сменить сет, и писать не нужно, просто сообщаем о завершении
        if (!force && ActiveSet == newSet)
        {
            if (onComplete != null)
                onComplete();
            yield break;
        }

        // Old cells and the map are cleared before ActiveSet changes, and the tile asset bundle is
        // unloaded before drawing.
        TilesStorage.Instance.CellCollection.ClearCells();

        ActiveSet = newSet;
        MapController.Instance.Map.Clear();
        
        MapController.Instance.MapGenerator.gameObject.SetActive(true);
        MapController.Instance.MapGenerator.UnloadTilesAssetBundle();
        
        // Waits one frame after clearing before drawing starts.
        yield return null;
        
        var prevTime = Time.unscaledTime;
        var e = MapController.Instance.MapGenerator.DrawMap(TilesStorage.Instance.CellCollection, newSet);
        // Every DrawMap step runs, but progress goes to the caller only after more than 0.1 s of
        // unscaled time, so the steps between yields share a frame. With steps of 0.03 s, about
        // every fourth step yields.
        while (e.MoveNext())
        {
            var time = Time.unscaledTime;
            if (time - prevTime > 0.1f)
            {
                prevTime = time;
                yield return e.Current;
            }
        }

        MapController.Instance.MapViewer.DrawMissionsAndRewards();
        MapController.Instance.MapScroller.Init();


        // SetChanged and onComplete fire only after missions, rewards and the scroller are set up
        // for the new set.
        SetChanged();
        if (onComplete != null)
            onComplete();

    }

    public bool IsRequireNotification()
    {
        // True when some available set has never been passed to MarkSetAsShowed.
        return AvailableSets.Any(id => !showedSets.Contains(id));
    }

    public bool IsTutorialActive()
    {
        // The tutorial is active while set 2 is unlocked but not yet shown.
        return !showedSets.Contains(TutorialSetId) && AvailableSets.Contains(TutorialSetId);
    }

    private void CheckRewardClaimedState()
    {
        // A claim is kept only while its set still has all its stars, so a set that lost stars can
        // be claimed again once they are regained.
        claimedRewardSets.RemoveAll(setId => !IsSetHaveMaxEarnedStars(setId));
    }

    public bool IsSetRewardClaimed(int setId)
    {
        return claimedRewardSets.Contains(setId);
    }

    public bool IsSetHaveMaxEarnedStars(int setId)
    {
        var earnedStars = MissionsStorage.Instance.GetEarnedStars(setId);
        var maxStars = MissionsStorage.Instance.GetMaxStars(setId);
        // More earned than maximum stars throws instead of counting as complete.
        if (earnedStars > maxStars)
        {
            throw new Exception("Earned stars in set > than max stars: " + earnedStars + " > " + maxStars);
        }

        return earnedStars == maxStars;
    }

    public bool IsHaveRewardForClaimNow(int setId)
    {
        // Ids outside 1 to 6 throw before any star lookup.
        if (!AllSetsIds.Contains(setId))
            throw new Exception("Can't get reward for set, because set not found: " + setId);

        if (IsSetRewardClaimed(setId))
            return false;

        if (!IsSetHaveMaxEarnedStars(setId))
            return false;

        return true;
    }

    public QuestReward ExtractReward(int setId)
    {
        if (!AllSetsIds.Contains(setId))
            throw new Exception("Can't get reward for set, because set not found: " + setId);

        // Parsing the stored text does not mark the reward as claimed; ClaimReward does that.
        return QuestReward.Parse(infos[setId].RewardStr);
    }

    public void ClaimReward(int setId)
    {
        if (!IsHaveRewardForClaimNow(setId))
            throw new Exception("Haven't reward for claim from set id: " + setId);

        // The check above ensures the id is not in the list yet, so claims never repeat.
        claimedRewardSets.Add(setId);
    }
}
