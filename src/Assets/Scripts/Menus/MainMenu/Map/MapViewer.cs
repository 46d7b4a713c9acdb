/*
 * Turns taps on the scrolling tile map into actions and plays the reward animations that follow a
 * won mission. A tap becomes a map cell. By that cell's type, color and status, the tap passes or
 * opens a mission, shows a tile reward, spends stamina to open a shrouded tile, or just taps the
 * cell. After a first mission win, a clone of the cell collection with the last tapped tile marked
 * completed is compared with the live one. Each cell whose state would change is animated in waves
 * spreading out from that tile, and green non-mission cells fly experience to the HUD.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class MapViewer : MonoBehaviour
{
    [SerializeField]
    private ScrollMap scrollMap;

    [SerializeField]
    private MissionPrefab missionPrefab;

    [SerializeField]
    private Canvas mapBackgroundCanvas;

    [SerializeField]
    private Image mapBackground;

    /// <summary>
    /// Set true at the start of CoAnimateLastOpenedTile and cleared both at its end and on its
    /// early exit when the opened cell's viewer is gone.
    /// </summary>
    public bool IsAnimatingReward { get; set; }

    private void Awake()
    {
        // Starts false before any coroutine of this component can run.
        IsAnimatingReward = false;
    }

    private void Start()
    {
        // Dividing the pixel size by the scale factor gives the size in canvas units, so the
        // background fills the screen. For example, 1920x1080 at scale 2 becomes 960x540, which
        // the canvas scales back to full size.
        mapBackgroundCanvas.scaleFactor = MapController.Instance.ScaleFactor;
        mapBackground.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height) / mapBackgroundCanvas.scaleFactor;

        // Subscribed here and removed in OnDestroy, so the scroll map stops calling this handler
        // once the viewer is destroyed.
        scrollMap.Tapped += OnScrollMapTapped;
    }

    private void OnDestroy()
    {
        scrollMap.Tapped -= OnScrollMapTapped;
    }

    private void OnScrollMapTapped(Vector2 coord)
    {
        // Taps are ignored until the map loader has finished showing unlockables.
        if (!MapLoader.Instance.IsShowUnlockablesFinished)
            return;

        // The tap position is turned into map coordinates through the map's main camera. Taps
        // outside any cell end here.
        var cameraPos = TileUtils.RealCoordsToMap(MapController.Instance.MainCamera, coord);

        var cell = TilesStorage.Instance.CellCollection.GetCell(cameraPos);
        if (cell == null)
            return;

        // Only the forced mission pass and the stamina tile set this, so the scroll zone and
        // shadows are recalculated once, after the branch, and only when progress really changed.
        bool userProgressChanged = false;

        if (cell.CellType == Cell.Type.Mission)
        {
            var missionId = ((MissionPrefab)cell.MapObject).MissionId;

            // Colors are compared with >=, so Green and every later enum value count as reachable.
            // With the mission passer on, the mission is won at once without a battle.
            if (cell.CellColor >= Cell.Color.Green && Settings.Instance.LocalSave.IsMissionPasserOn)
            {
                ForceMissionPass(cell);
                userProgressChanged = true;
            }
            else if (cell.CellColor >= Cell.Color.Green &&
                    (!Settings.Instance.LocalSave.IsMissionPasserOn || MissionsStorage.Instance.IsMissionCompleted(missionId)))
            {
                // Reached only with the passer off, so every reachable mission plays its tap and
                // then opens the battle entry menu. Missions below Green only get a tap.
                TapCellAndDoAction(cell, () =>
                {
                    MenuManager.Instance.Present<EnterTheBattleMenu>(m => m.Init(MissionsStorage.Instance.Missions[missionId], false));
                });
            }
            else
                cell.Tap();
        }
        else if (cell.CellColor == Cell.Color.Green || cell.CellColor == Cell.Color.Black ||
                 cell.CellStatus == Cell.Status.Blocked || cell.IsPermanentlyBlocked)
        {
            // For green, black or blocked non-mission cells, only a green cell whose reward is
            // still waiting opens the reward menu. All the others just get a tap.
            if (cell.CellColor == Cell.Color.Green && cell.RewardStatus == Cell.Reward.Waiting)
            {
                TapCellAndDoAction(cell, () =>
                {
                    MenuManager.Instance.Present<TileRewardMenu>(m => m.Init(cell));
                });
            }
            else
                cell.Tap();
        }
        else if (cell.CellColor == Cell.Color.PreGreen && cell.CellStatus == Cell.Status.Shrouded)
        {
            // Opening a shrouded PreGreen tile costs the stamina amount from the web config. With
            // too little stamina, the stamina menu opens and nothing else changes.
            int staminaToSpend = WebConfigParams.Instance.StaminaSpendTile;

            if (StaminaManager.Instance.Stamina < staminaToSpend)
            {
                MenuManager.Instance.Present<StaminaMenu>();
            }
            else
            {
                StaminaManager.Instance.Remove(staminaToSpend);
                cell.Viewer.SpendStamina();

                // The coordinate is recorded as tapped before the tile animation coroutine starts.
                // That coroutine runs on the map loader, so its lifetime belongs to that object
                // and not to this viewer.
                TilesStorage.Instance.CellCollection.AddTappedTileByCoord(cell.Coord);
                MapLoader.Instance.StartCoroutine(MapLoader.Instance.CoAnimateLastOpenedNonMissionTile());
                cell.Tap();

                userProgressChanged = true;

                // Advances the stamina tile tutorial by one step, only when a tile was actually
                // paid for.
                TutorialStorage.Instance.UpdateTutorial("tutorialStaminaTile", 1);
            }
        }

        if (userProgressChanged)
        {
            MapController.Instance.MapScroller.ReqireScrollZoneUpdate();
            TilesStorage.Instance.CellCollection.UpdateShadows();
        }
    }

    private void TapCellAndDoAction(Cell cell, Action action)
    {
        // The coroutine runs on the map controller, so it is tied to that object's lifetime rather
        // than this component's.
        MapController.Instance.StartCoroutine(CoTapCellAndDoAction(cell, action));
    }

    /// <summary>
    /// The tap plays at once. When there is an action, the invisible UI blocker stays on for a 0.2
    /// second delay, and the action runs after the blocker is switched off.
    /// </summary>
    private IEnumerator CoTapCellAndDoAction(Cell cell, Action action)
    {
        cell.Tap();
        if (action == null)
            yield break;

        MapController.Instance.SetInvisibleUIBlockerActive(true);
        yield return new WaitForSeconds(0.2f);
        MapController.Instance.SetInvisibleUIBlockerActive(false);

        action();
    }

    public void DrawMissionsAndRewards()
    {
        // Old mission objects are destroyed before new ones are created, so redrawing does not
        // stack duplicates on a cell. Rewards are drawn afterwards.
        DestroyCellMapObjects(Cell.Type.Mission);
        InstantiateMissionTiles(missionPrefab);
        TilesStorage.Instance.CellCollection.DrawRewards();
    }

    private void DestroyCellMapObjects(Cell.Type cellType)
    {
        var cells = TilesStorage.Instance.CellCollection.MainTiles.Where(c => c.CellType == cellType);
        foreach (var cell in cells)
        {
            cell.DestroyMapObject();
        }
    }

    private void InstantiateMissionTiles(MissionPrefab prefab)
    {
        CellCollection cells = TilesStorage.Instance.CellCollection;

        // MissionCoords maps a mission id to a coordinate. Coordinates with no cell are skipped,
        // and each found cell gets its own new prefab instance.
        foreach (var pair in cells.MissionCoords)
        {
            Cell cell = cells.GetCell(pair.Value);

            if (cell != null)
            {
                MissionPrefab mp = Instantiate(prefab);
                cell.SetSpecialMapObject(mp);
                mp.InitMission(pair.Value, MapController.Instance.Map.Tiles, cell.CellColor, pair.Key);
            }
        }
    }

    public IEnumerator CoAnimateCompletedMission()
    {
        // The pending id is read and reset to 0 at once, so a second run cannot reward the same
        // mission again. An id of 0 means nothing is pending.
        int completedMissionId = MissionsStorage.Instance.MissionIdToGiveReward;
        MissionsStorage.Instance.MissionIdToGiveReward = 0;

        if (completedMissionId == 0)
            yield break;

        var missionData = MissionsStorage.Instance.GetMissionData(completedMissionId, false);
        if (missionData == null)
        {
            Debug.LogWarning("Mission data not found for id: " + completedMissionId);
            yield break;
        }

        // Wins == 1 marks a first win. Only then is the last tapped tile's viewer captured and the
        // tile wave played after the rewards.
        bool isFirstWin = missionData.Wins == 1;

        CellViewer cellViewer = null;

        if (isFirstWin)
        {
            CellCollection cells = TilesStorage.Instance.CellCollection;
            Cell missionCell = cells.GetCell(cells.TappedTiles.Last());
            cellViewer = missionCell.Viewer;
        }

        MissionInfo completedMission = MissionsStorage.Instance.GetMission(completedMissionId);

        if (completedMission != null)
            yield return StartCoroutine(CoAnimateAndGiveMissionReward(completedMission));

        if (isFirstWin)
        {
            // Unity's overloaded == also treats a viewer destroyed during the reward animation as
            // null, so the wave is skipped in that case.
            if (cellViewer == null)
                yield break;

            yield return StartCoroutine(CoAnimateLastOpenedTile());
        }
    }

    /// <summary>
    /// Pairs a live cell with its future state taken from the clone. int.MaxValue in Order means no
    /// wave order has been assigned yet.
    /// </summary>
    private class AnimatedCell
    {
        public AnimatedCell(Cell cell, Cell futureCell)
        {
            Cell = cell;
            FutureCell = futureCell;

            Order = int.MaxValue;
        }

        public Cell Cell { get; private set; }
        public Cell FutureCell { get; private set; }

        public int Order { get; set; }
    }

    /// <summary>
    /// A cell counts as changed when its color or permanent block flag differs from the clone.
    /// Failing that, its blocked-by offsets go through a HashSet, which drops duplicates, and are
    /// compared element by element in enumeration order with the clone's offsets. The last opened
    /// cell is left out because it is animated separately.
    /// </summary>
    private List<AnimatedCell> GetAnimatedCells(IEnumerable<Cell> mainTiles, CellCollection clone, Cell lastOpenedCell)
    {
        List<AnimatedCell> animatedCells = new List<AnimatedCell>();

        HashSet<Vector2> blockedByOffsets = new HashSet<Vector2>();

        foreach (var cell in mainTiles)
        {
            if (cell == lastOpenedCell)
                continue;

            var cloneCell = clone.GetCell(cell.Coord);

            bool isAnimated = cell.CellColor != cloneCell.CellColor ||
                              cell.IsPermanentlyBlocked != cloneCell.IsPermanentlyBlocked;
            if (!isAnimated)
            {
                // One set is reused for every cell, so it must be emptied first.
                blockedByOffsets.Clear();
                foreach (var blockedByOffset in cell.BlockedByOffsets)
                    blockedByOffsets.Add(blockedByOffset);

                isAnimated = !blockedByOffsets.SequenceEqual(cloneCell.BlockedByOffsets);
            }

            if (isAnimated)
                animatedCells.Add(new AnimatedCell(cell, cloneCell));
        }

        return animatedCells;
    }

    /// <summary>
    /// Marks the last tapped tile completed in a clone and animates that tile toward the clone's
    /// state first. Its experience flight is not counted or awaited. The other changed cells then
    /// animate in wave order.
    /// </summary>
    public IEnumerator CoAnimateLastOpenedTile()
    {
        IsAnimatingReward = true;

        var exp = SetManager.Instance.GetExpForOpenedTile(SetManager.Instance.ActiveSet);

        CellCollection cellCollection = TilesStorage.Instance.CellCollection;

        CellCollection clone = cellCollection.Clone();

        Cell lastOpenedCell = cellCollection.GetCell(cellCollection.TappedTiles.Last());
        clone.MakeCellCompleted(clone.TappedTiles.Last());
        lastOpenedCell.Animate(clone.GetCell(lastOpenedCell.Coord), cellCollection, false);

        StartCoroutine(AnimateExperienceFromTile(lastOpenedCell, exp, null));

        int jumpedCells = 0;

        var animatedCells = GetAnimatedCells(cellCollection.MainTiles, clone, lastOpenedCell);

        if (animatedCells.Count > 0)
        {
            var neighbours = animatedCells.Where(c => TileUtils.AreNeighbours(c.Cell.Coord, lastOpenedCell.Coord)).ToList();

            int firstAnimatedNeighbourIndex = FindNeighbourIndexToAnimateFirst(lastOpenedCell, neighbours);
            // The animated neighbours get orders 0..n-1 clockwise from the chosen start.
            // BeginOrdersWave spreads higher orders from them to all other animated cells.
            neighbours = SortNeighboursClockwise(lastOpenedCell, neighbours, firstAnimatedNeighbourIndex);

            BeginOrdersWave(animatedCells, neighbours);

            int prevOrder = int.MinValue;

            TimeSpan interval = TimeSpan.FromSeconds(0.2f);

            // Cells sharing an order start together. A 0.2 second wait comes before each new order
            // value, including the first. For example, orders 0, 1, 1, 3 give three waits. If the
            // opened cell's viewer disappears during a wait, the wave stops.
            foreach (var c in animatedCells.OrderBy(c => c.Order))
            {
                int order = c.Order;
                if (order != prevOrder)
                {
                    yield return new WaitForSeconds((float)interval.TotalSeconds);
                    if (lastOpenedCell.Viewer == null)
                    {
                        IsAnimatingReward = false;
                        yield break;
                    }
                    prevOrder = order;
                }

                c.Cell.Animate(c.FutureCell, cellCollection, true);

                StartCoroutine(AnimateExperienceFromTile(c.Cell, exp, () => jumpedCells++));
            }

            // Every AnimateExperienceFromTile call made in the loop invokes its callback exactly
            // once, at once for cells that give no experience. The count therefore reaches the
            // list size when all flights have ended.
            while (jumpedCells < animatedCells.Count)
                yield return null;
        }

        IsAnimatingReward = false;
    }

    /// <summary>
    /// Runs the same clone comparison as CoAnimateLastOpenedTile, without visuals. It adds
    /// experience to the stash for the last opened cell and for each changed cell whose future
    /// state qualifies.
    /// </summary>
    public void GiveExpFromOpenedTiles()
    {
        var exp = SetManager.Instance.GetExpForOpenedTile(SetManager.Instance.ActiveSet);

        CellCollection cellCollection = TilesStorage.Instance.CellCollection;

        CellCollection clone = cellCollection.Clone();

        Cell lastOpenedCell = cellCollection.GetCell(cellCollection.TappedTiles.Last());
        clone.MakeCellCompleted(clone.TappedTiles.Last());

        GiveExpFromOpenedTile(clone.GetCell(lastOpenedCell.Coord), exp);

        var animatedCells = GetAnimatedCells(cellCollection.MainTiles, clone, lastOpenedCell);
        foreach (var c in animatedCells)
            GiveExpFromOpenedTile(c.FutureCell, exp);
    }

    private void GiveExpFromOpenedTile(Cell cell, int expToAdd)
    {
        if (IsSuitableForGettingExp(cell))
            RankStorage.Instance.AddXPToStash(expToAdd);
    }

    private bool IsSuitableForGettingExp(Cell cell)
    {
        // Only green cells that are not missions give experience.
        return cell.CellType != Cell.Type.Mission && cell.CellColor == Cell.Color.Green;
    }

    private IEnumerator AnimateExperienceFromTile(Cell animatingCell, int expToAnimate, Action onFinish)
    {
        if (!IsSuitableForGettingExp(animatingCell))
        {
            if (onFinish != null)
                onFinish();
            yield break;
        }

        // The start point is half a cell (40 units) above the viewer. It goes from world to
        // viewport through the map camera, then to world through the HUD camera, so the flight
        // begins over the tile on the HUD canvas.
        const float cellHeight = 80f;

        Vector3 cellPos = animatingCell.Viewer.transform.position +
                          Vector3.up * cellHeight / 2f;

        Vector3 cellViewportPos = MapController.Instance.MainCamera.WorldToViewportPoint(cellPos);
        Vector3 screenPoint = MapController.Instance.CanvasHUD.worldCamera.ViewportToWorldPoint(cellViewportPos);

        QuestReward reward = new QuestReward();
        reward.XP = expToAnimate;
        Game.Instance.FlyingRewardAnimator.AnimateReward(reward,
            (rewardType, positions) =>
            {
                positions.StartPosition = new FlyingMoney.AnimPosition(screenPoint);
            },
            onFinish);
    }

    /// <summary>
    /// Rewards are granted before any animation plays. With the passer off, there is a 2.5 second
    /// pause. The stars are hidden, then animated while the total reward flies from 35 units above
    /// the mission object. The coroutine ends when the flight's callback fires.
    /// </summary>
    private IEnumerator CoAnimateAndGiveMissionReward(MissionInfo missionInfo)
    {
        int missionId = missionInfo.Id;

        CellCollection cellCollection = TilesStorage.Instance.CellCollection;
        Cell lastPlayedCell = cellCollection.GetCellByMission(missionId);
        if (lastPlayedCell == null)
        {
            Debug.LogWarning("Last played cell not found for mission: " + missionId);
            yield break;
        }

        MissionPrefab missionPrefab = (MissionPrefab)lastPlayedCell.MapObject;
        if (missionPrefab != null)
            missionPrefab.HideStars();
        // Called before the missionPrefab null check, so the rewards are granted even when no
        // animation follows.
        QuestReward totalReward = GiveAllRewardsForCompletedMission(missionInfo);

        if (!Settings.Instance.LocalSave.IsMissionPasserOn)
            yield return new WaitForSeconds(2.5f);

        if (missionPrefab == null)
            yield break;

        lastPlayedCell.Viewer.Jump(true);
        StartCoroutine(((MissionPrefab)lastPlayedCell.MapObject).AnimateStars());

        Cell cell = TilesStorage.Instance.CellCollection.GetCellByMission(missionId);
        // A mission id of 0 falls back to the main camera's position as the start point.
        Vector3 missionPos = missionId != 0
            ? cell.MapObject.transform.position
            : Camera.main.transform.position;
        missionPos.y += 35f;

        Vector3 missionViewportPos = MapController.Instance.MainCamera.WorldToViewportPoint(missionPos);
        Vector3 screenPoint = MapController.Instance.CanvasHUD.worldCamera.ViewportToWorldPoint(missionViewportPos);

        bool isAnimationCompleted = false;

        Game.Instance.FlyingRewardAnimator.AnimateReward(totalReward,
            (rewardType, positions) =>
            {
                positions.StartPosition = new FlyingMoney.AnimPosition(screenPoint);
            },
            () => { isAnimationCompleted = true; });

        while (!isAnimationCompleted)
            yield return null;
    }

    /// <summary>
    /// Force-passes every mission of the active set, one by one. ShowUnlockables runs once per
    /// mission.
    /// </summary>
    public void ForceOpenCurrentSet()
    {
        var missions = TilesStorage.Instance.GetMissions(SetManager.Instance.ActiveSet);
        foreach (var missionId in missions)
        {
            Cell missionCell = TilesStorage.Instance.CellCollection.GetCellByMission(missionId);
            ForceMissionPass(missionCell);
        }
    }

    /// <summary>
    /// Records a win with fixed values, computes the actual reward and stores its item indices and
    /// badges in the mission data. It also clears the extra car flag, marks the tile tapped and
    /// re-initializes the mission prefab so it reflects the new state.
    /// </summary>
    private void ForceMissionPass(Cell cell)
    {
        int missionId = TilesStorage.Instance.CellCollection.GetMissionIdByCoord(cell.Coord);

        MissionInfo missionInfo = MissionsStorage.Instance.GetMission(missionId);

        MissionsStorage.MissionData missionData = MissionsStorage.Instance.GetMissionData(missionId, true);

        MissionsStorage.Instance.AddMissionWin(missionId, 3, 100);

        var actualMissionReward = MissionsStorage.Instance.CalcActualMissionReward(missionInfo);
        actualMissionReward.SaveItemIndicesAndBadgesToGiveAfterMission(missionData);

        MissionsStorage.Instance.NeedGiveExtraCarReward = false;

        TilesStorage.Instance.CellCollection.AddTappedTileByMissionId(missionId);
        ((MissionPrefab)cell.MapObject).InitMission(cell.Coord, MapController.Instance.Map.Tiles, cell.CellColor, missionId);

        MapLoader.Instance.ShowUnlockables();
    }

    private QuestReward GiveAllRewardsForCompletedMission(MissionInfo missionInfo)
    {
        int missionId = missionInfo.Id;
        MissionsStorage.MissionData missionData = MissionsStorage.Instance.GetMissionData(missionId, true);
        // A first win also pays experience for every tile that the win opens.
        bool isFirstWin = missionData.Wins == 1;

        if (isFirstWin)
            GiveExpFromOpenedTiles();

        // give reward only for this successful race.
        QuestReward reward = missionInfo.GetReward(isFirstWin);

        List<int> itemIndicesToGive = MissionsStorage.Instance.ItemIndicesToGiveAfterMission;
        int badgeAmountToGive = MissionsStorage.Instance.BadgesAmountToGiveAfterMission;
        // Pending items are consumed once. The fields are reset before the reward is built, so a
        // repeat call adds nothing.
        if (itemIndicesToGive != null)
        {
            MissionsStorage.Instance.ItemIndicesToGiveAfterMission = null;
            MissionsStorage.Instance.BadgesAmountToGiveAfterMission = 0;

            var possibleMissionReward = new MissionsStorage.PossibleMissionReward(
                MissionsStorage.Instance.Missions[missionId].RewardItems,
                missionInfo.Badges,
                null);

            var rewardItemsToGive = new MissionsStorage.ActualMissionReward(
                possibleMissionReward, itemIndicesToGive, badgeAmountToGive);

            rewardItemsToGive.RegisterRewardItemsGiven(missionData);

            reward += rewardItemsToGive.Reward;
        }

        if (MissionsStorage.Instance.NeedGiveExtraCarReward)
        {
            // give extra reward for open new car if it needs.
            MissionsStorage.Instance.NeedGiveExtraCarReward = false;
            MissionsStorage.Instance.SetExtraCarOpen(missionId, missionInfo.ExtraCarInfo.Name);
            reward += QuestReward.Parse(missionInfo.ExtraCarInfo.ExtraReward);
        }

        // The victory video reward is added after this Give call. It is part of the returned total
        // used by the flying animation, but not of this call.
        reward.Give(true);

        // give victory reward if it should be claimed.
        if (SpecialQuestManager.Instance.VictoryVideo.IsWaitingForClaim)
            reward += SpecialQuestManager.Instance.VictoryVideo.ClaimReward(true);

        return reward;
    }

    /// <summary>
    /// When all eight neighbours changed, there is no gap in the ring, so the start is random.
    /// Otherwise it returns the first neighbour whose next counterclockwise position holds no
    /// animated neighbour. For three adjacent neighbours A, B, C in clockwise order, A is chosen.
    /// An empty list reaches the throw.
    /// </summary>
    private static int FindNeighbourIndexToAnimateFirst(Cell lastOpenedCell, List<AnimatedCell> neighbours)
    {
        if (neighbours.Count == 8)
            return Random.Range(0, neighbours.Count);

        for (int i = 0; i < neighbours.Count; i++)
        {
            AnimatedCell neighbour = neighbours[i];

            Vector2 offset = neighbour.Cell.Coord - lastOpenedCell.Coord;
            Vector2 nextOffset = TileUtils.GetNextCounterclockwiseOffset(offset);
            Vector2 nextCoord = lastOpenedCell.Coord + nextOffset;

            int nextNeighbourIndex = neighbours.FindIndex(n => n.Cell.Coord == nextCoord);
            if (nextNeighbourIndex == -1)
                return i;
        }

        throw new InvalidOperationException("firstAnimatedNeighbourIndex == -1");
    }

    private static List<AnimatedCell> SortNeighboursClockwise(Cell centerCell,
                                                              List<AnimatedCell> neighbours,
                                                              int firstNeighbourIndex)
    {
        List<AnimatedCell> sortedNeighbours = new List<AnimatedCell>();

        sortedNeighbours.Add(neighbours[firstNeighbourIndex]);

        // Walks the clockwise offset list from the first neighbour's offset, wrapping with the
        // modulo, and appends each neighbour present. With eight offsets and a start at index 6,
        // it visits 7, 0, 1, ... 5.
        int firstNeighbourOffsetIndex =
            TileUtils.NeighbourOffsetsClockwise.FindIndex(v => v == neighbours[firstNeighbourIndex].Cell.Coord - centerCell.Coord);

        for (int offsetOrder = 1; offsetOrder < TileUtils.NeighbourOffsetsClockwise.Count; offsetOrder++)
        {
            int neighbourOffsetIndex = (firstNeighbourOffsetIndex + offsetOrder) % TileUtils.NeighbourOffsetsClockwise.Count;
            Vector2 nextOffset = TileUtils.NeighbourOffsetsClockwise[neighbourOffsetIndex];

            Vector2 nextNeighbourCoord = centerCell.Coord + nextOffset;

            int neighbourIndex = neighbours.FindIndex(n => n.Cell.Coord == nextNeighbourCoord);
            if (neighbourIndex != -1)
                sortedNeighbours.Add(neighbours[neighbourIndex]);
        }

        return sortedNeighbours;
    }

    /// <summary>
    /// Seeds the neighbours with orders 0..k-1 and then relaxes outward. Each ordered cell offers
    /// its order +1 to side neighbours and +2 to diagonal ones. A cell whose order drops is
    /// appended again, so its own neighbours are rechecked. A neighbour at order 2 gives 3 to a
    /// side cell and 4 to a diagonal cell.
    /// </summary>
    private static void BeginOrdersWave(List<AnimatedCell> animatedCells, List<AnimatedCell> neighbours)
    {
        for (int i = 0; i < neighbours.Count; i++)
            neighbours[i].Order = i;

        var orderedCells = animatedCells.Where(c => c.Order != int.MaxValue).ToList();

        int ordersAssigned = 0;
        while (ordersAssigned < orderedCells.Count)
        {
            var currentCell = orderedCells[ordersAssigned];
            foreach (var c in animatedCells)
            {
                if (TileUtils.AreNeighbours(c.Cell.Coord, currentCell.Cell.Coord))
                {
                    int order;
                    if (TileUtils.AreSideNeighbours(c.Cell.Coord, currentCell.Cell.Coord))
                        order = currentCell.Order + 1;
                    else
                        order = currentCell.Order + 2;

                    if (order < c.Order)
                    {
                        c.Order = order;
                        orderedCells.Add(c);
                    }
                }
            }
            ordersAssigned++;
        }

        // Cells never reached from the seeded neighbours keep int.MaxValue, which raises this
        // exception.
        if (orderedCells.Count == ordersAssigned)
        {
            if (animatedCells.Any(c => c.Order == int.MaxValue))
                throw new InvalidOperationException("not all orders assigned");
        }
    }
}
