/*
 * Builds the cells from a text resource plus any mission with no tile there, then keeps one list
 * of opened tiles (TappedTileInfo) as the saved record of progress. Recording a tile and opening
 * it are separate steps: AddTappedTile only records, while MakeCellCompleted and OpenAll set the
 * cells' IsTapped flags and call Recalculate. Recalculate works out every cell's color and status
 * from those flags, pushes them through Cell.SetState and redraws only the cells whose state
 * changed. Clone gives a copy without views, so FindClickableMissionIds can open every recorded
 * tile without touching the shown map. After ClearCells, InitStartingCell has to be called again
 * before the starting tile counts as open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SaveGame;
using UnityEngine;

// The world map of one set: its cells (Resources "Sets/<set>/tiles": "x y tileId" triples), its missions and
// permanently blocked groups, and what the player opened on it (saved). The state of every cell follows
// from the opened tiles:
// - open (green): the opened tiles and the starting tile (the set's first mission); the plain tiles next to a
//   won mission; the missions next to open plain tiles or won missions - a green mission can be played;
// - reachable (pre-green): the tiles next to an open one; locked (Blocked) while a neighbouring mission isn't won;
// - dark (black): next to a reachable one; the rest is hidden.
// A tile of a permanently blocked group opens no other way while any of the group's neighbours isn't opened.
public class CellCollection
{
    // A tile the player opened, in the order of opening (saved as "x,y,missionId").
    public class TappedTileInfo
    {
        public TappedTileInfo(Vector2 coord, int missionId)
        {
            Coord = coord;
            MissionId = missionId;
        }

        public Vector2 Coord { get; private set; }
        // 0 for a tile opened with stamina
        public int MissionId { get; private set; }

        /// <summary>
        /// Coordinates are cast to int, and the result is what Parse reads back; for example, tile
        /// (3,-2) with mission 12 gives "3,-2,12".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0},{1},{2}", (int)Coord.x, (int)Coord.y, MissionId);
        }

        /// <summary>
        /// int.Parse also throws FormatException on a part that is not a number, so OnLoad's catch
        /// logs and skips such entries too.
        /// </summary>
        public static TappedTileInfo Parse(string s)
        {
            var parts = s.Split(',');
            if (parts.Length != 3)
            {
                throw new FormatException("Tapped tile expected as x,y,missionId: " + s);
            }
            return new TappedTileInfo(new Vector2(int.Parse(parts[0]), int.Parse(parts[1])), int.Parse(parts[2]));
        }
    }

    private readonly int setId;
    /// <summary>
    /// Keyed by mission id and sorted, so Values[0] is the lowest id (see StartingTile); clones
    /// share this same instance.
    /// </summary>
    private readonly SortedList<int, Vector2> missionCoords;
    private readonly List<PermanentlyBlockedCellGroup> blockedGroups;
    /// <summary>
    /// Filled together with mainTiles by AddCell: this dictionary gives lookup by packed
    /// coordinate, and mainTiles keeps the order the cells were added for iteration.
    /// </summary>
    private readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
    private readonly List<Cell> mainTiles = new List<Cell>();
    /// <summary>
    /// Holds at most one entry per coordinate, because AddTappedTile drops repeats.
    /// </summary>
    private readonly List<TappedTileInfo> tappedTiles = new List<TappedTileInfo>();
    private readonly List<Vector2> collectedRewardCoords = new List<Vector2>();
    /// <summary>
    /// Recalculate counts the starting tile as open only while this is set; InitStartingCell and
    /// OpenAll set it, and ClearCells clears it.
    /// </summary>
    private bool isStartingCellOpen;
    private bool isMapGenerating;

    public CellCollection(int setId, SortedList<int, Vector2> missionCoords, List<PermanentlyBlockedCellGroup> blockedGroups)
    {
        this.setId = setId;
        this.missionCoords = missionCoords;
        this.blockedGroups = blockedGroups;

        // Runs after missionCoords is assigned, so tiles from the file get their mission ids; a
        // mission missing from the file then gets its own cell with tile id 0.
        LoadTiles();

        foreach (var pair in missionCoords)
        {
            var cell = GetCell(pair.Value);
            if (cell == null)
            {
                AddCell(new Cell(pair.Value, 0, pair.Key));
            }
        }
    }

    /// <summary>
    /// Cells are copied without viewer or map object, and blockedBy is linked only after all cells
    /// exist, because LinkBlockedBy finds neighbours by offset among this collection's own cells.
    /// </summary>
    private CellCollection(CellCollection source)
    {
        setId = source.setId;
        missionCoords = source.missionCoords;
        blockedGroups = source.blockedGroups;
        foreach (var cell in source.mainTiles)
        {
            AddCell(cell.CloneState());
        }
        tappedTiles.AddRange(source.tappedTiles);
        collectedRewardCoords.AddRange(source.collectedRewardCoords);
        isStartingCellOpen = source.isStartingCellOpen;
        foreach (var cell in mainTiles)
        {
            cell.LinkBlockedBy(this);
        }
    }

    public IEnumerable<Cell> MainTiles { get { return mainTiles; } }

    public IEnumerable<KeyValuePair<int, Vector2>> MissionCoords { get { return missionCoords; } }

    // The first mission of the set: open from the start.
    public Vector2 StartingTile
    {
        // With no missions this falls back to (0,0); Recalculate opens nothing if no cell is
        // there.
        get { return missionCoords.Count > 0 ? missionCoords.Values[0] : Vector2.zero; }
    }

    public IEnumerable<TappedTileInfo> RawTappedTiles { get { return tappedTiles; } }

    public IEnumerable<Vector2> TappedTiles { get { return tappedTiles.Select(t => t.Coord); } }

    // While the map is drawn the cells are shown step by step; when it ends they show their final look.
    public bool IsMapGenerating
    {
        get { return isMapGenerating; }
        // Only setting false has an effect beyond storing the value: it tells every viewer drawing
        // is done and recomputes the shadows.
        set
        {
            isMapGenerating = value;
            if (!value)
            {
                foreach (var cell in mainTiles.Where(c => c.Viewer != null))
                {
                    cell.Viewer.MapDrawingFinished();
                }
                UpdateShadows();
            }
        }
    }

    public Cell GetCell(Vector2 coord)
    {
        Cell cell;
        return cells.TryGetValue(Key(coord), out cell) ? cell : null;
    }

    public Cell GetCellByMission(int missionId)
    {
        Vector2 coord;
        return GetCoordForMission(missionId, out coord) ? GetCell(coord) : null;
    }

    public bool GetCoordForMission(int missionId, out Vector2 coord)
    {
        return missionCoords.TryGetValue(missionId, out coord);
    }

    // 0 when there is no mission at the coordinate
    public int GetMissionIdByCoord(Vector2 coord)
    {
        // A linear search by Vector2 equality over all missions.
        int index = missionCoords.IndexOfValue(coord);
        return index >= 0 ? missionCoords.Keys[index] : 0;
    }

    public bool IsCellVisible(Vector2 coord)
    {
        var cell = GetCell(coord);
        return cell != null && cell.CellColor != Cell.Color.None;
    }

    public CellCollection Clone()
    {
        return new CellCollection(this);
    }

    #region Opening tiles

    /// <summary>
    /// Only records the tile; its cell stays unchanged until MakeCellCompleted or OpenAll.
    /// </summary>
    public void AddTappedTileByCoord(Vector2 coord)
    {
        AddTappedTile(new TappedTileInfo(coord, GetMissionIdByCoord(coord)));
    }

    public void AddTappedTileByMissionId(int missionId)
    {
        Vector2 coord;
        if (!GetCoordForMission(missionId, out coord))
        {
            Debug.LogWarningFormat("CellCollection: mission {0} is not in set {1}", missionId, setId);
            return;
        }
        AddTappedTile(new TappedTileInfo(coord, missionId));
    }

    /// <summary>
    /// Unknown coordinates are logged and dropped; for a coordinate already recorded the first
    /// entry wins, even if the mission id differs.
    /// </summary>
    private void AddTappedTile(TappedTileInfo tile)
    {
        if (GetCell(tile.Coord) == null)
        {
            Debug.LogWarningFormat("CellCollection: no tile at {0} in set {1}", tile.Coord, setId);
            return;
        }
        if (tappedTiles.Any(t => t.Coord == tile.Coord))
        {
            return;
        }
        tappedTiles.Add(tile);
    }

    public void AddCollectedRewardTileCoord(Vector2 coord)
    {
        if (!collectedRewardCoords.Contains(coord))
        {
            collectedRewardCoords.Add(coord);
        }
    }

    // Opens the starting tile (after ClearCells).
    public void InitStartingCell()
    {
        isStartingCellOpen = true;
        Recalculate();
    }

    // Opens a tile and shows what follows from it.
    public void MakeCellCompleted(Vector2 coord)
    {
        var cell = GetCell(coord);
        if (cell == null)
        {
            Debug.LogWarningFormat("CellCollection.MakeCellCompleted: no tile at {0} in set {1}", coord, setId);
            return;
        }
        // Sets only the cell's flag; recording the tile for saving is AddTappedTile's job.
        cell.IsTapped = true;
        Recalculate();
    }

    public void MakeCellCompleted(TappedTileInfo tappedTile)
    {
        MakeCellCompleted(tappedTile.Coord);
    }

    // Back to a blank map without viewers; drawing the map opens the tiles again.
    public void ClearCells()
    {
        // tappedTiles and collectedRewardCoords are kept, so the recorded progress can be opened
        // again afterwards.
        foreach (var cell in mainTiles)
        {
            cell.DestroyMapObject();
            if (cell.Viewer != null)
            {
                cell.Viewer.Destroy();
            }
            cell.SetViewer(null);
            cell.ResetState();
        }
        isStartingCellOpen = false;
    }

    #endregion

    // The missions that can be played now: the green missions of the set with all its opened tiles.
    public IEnumerable<int> FindClickableMissionIds()
    {
        // Opening happens on a clone, so these cells and views keep their state; there, every
        // recorded tile counts as opened even if it was never completed here.
        var full = Clone();
        full.OpenAll();
        return full.mainTiles
            .Where(c => c.CellType == Cell.Type.Mission && c.CellColor == Cell.Color.Green && !c.IsPermanentlyBlocked)
            .Select(c => c.MissionId)
            .ToList();
    }

    // Puts the config's tile rewards of this set on their tiles.
    public void DrawRewards()
    {
        foreach (var rewardData in TilesStorage.Instance.GetRewardsForSet(setId))
        {
            var coord = new Vector2(rewardData.X, rewardData.Y);
            var cell = GetCell(coord);
            if (cell == null)
            {
                Debug.LogWarningFormat("CellCollection.DrawRewards: no tile at {0} in set {1}", coord, setId);
                continue;
            }
            // The cell decides Waiting or Locked from its current color, so this gives the right
            // icons only after the state has been worked out.
            cell.SetReward(QuestReward.Parse(rewardData.UnparsedQuestReward), collectedRewardCoords.Contains(coord));
        }
    }

    // A shown tile casts its edge shadow where the tile above it is hidden.
    public void UpdateShadows()
    {
        foreach (var cell in mainTiles)
        {
            if (cell.Viewer == null)
            {
                continue;
            }
            // The first argument picks the edge: true goes with the up-left neighbour and false
            // with the up-right one.
            bool isVisible = cell.CellColor != Cell.Color.None;
            cell.Viewer.SetShadowEnabled(true, isVisible && !IsCellVisible(TileUtils.GetUpLeftCoord(cell.Coord)));
            cell.Viewer.SetShadowEnabled(false, isVisible && !IsCellVisible(TileUtils.GetUpRightCoord(cell.Coord)));
        }
    }

    #region Save

    private string TappedTilesKey(int set) { return string.Format("TilesStorage.Set{0}.TappedTiles", set); }
    private string CollectedRewardsKey(int set) { return string.Format("TilesStorage.Set{0}.CollectedRewards", set); }

    public void OnSave(ISaver saverLocal, ISaver saverServer, int set)
    {
        // Only the server saver is written. Tiles are joined with ';' as "x,y,missionId" (for
        // example "0,0,1;1,0,0"), and collected rewards as "x,y".
        saverServer.SaveItem(TappedTilesKey(set), string.Join(";", tappedTiles.Select(t => t.ToString()).ToArray()));
        saverServer.SaveItem(CollectedRewardsKey(set),
            string.Join(";", collectedRewardCoords.Select(c => string.Format("{0},{1}", (int)c.x, (int)c.y)).ToArray()));
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer, int set)
    {
        tappedTiles.Clear();
        collectedRewardCoords.Clear();

        // A missing key loads as an empty string, which Split turns into no entries.
        foreach (var s in Split(loaderServer.LoadItem(TappedTilesKey(set), string.Empty)))
        {
            try
            {
                AddTappedTile(TappedTileInfo.Parse(s));
            }
            catch (FormatException e)
            {
                Debug.LogWarning("CellCollection.OnLoad: " + e.Message);
            }
        }

        foreach (var s in Split(loaderServer.LoadItem(CollectedRewardsKey(set), string.Empty)))
        {
            var parts = s.Split(',');
            int x, y;
            if (parts.Length == 2 && int.TryParse(parts[0], out x) && int.TryParse(parts[1], out y))
            {
                AddCollectedRewardTileCoord(new Vector2(x, y));
            }
            else
            {
                Debug.LogWarning("CellCollection.OnLoad: bad collected reward tile " + s);
            }
        }

        // ResetState clears IsTapped, so tiles missing from the loaded list close again before
        // OpenAll reopens the ones that are listed.
        foreach (var cell in mainTiles)
        {
            cell.ResetState();
        }
        OpenAll();
    }

    private static string[] Split(string s)
    {
        // Empty entries are dropped, so an empty save or a trailing ';' yields nothing to parse.
        return s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
    }

    #endregion

    #region Working out the state

    private void OpenAll()
    {
        isStartingCellOpen = true;
        foreach (var tile in tappedTiles)
        {
            var cell = GetCell(tile.Coord);
            if (cell != null)
            {
                cell.IsTapped = true;
            }
        }
        Recalculate();
    }

    private bool IsOpened(Vector2 coord)
    {
        var cell = GetCell(coord);
        return cell != null && cell.IsTapped;
    }

    private bool IsPermanentlyBlocked(Cell cell)
    {
        // A cell is blocked if any group holding it still has an unopened neighbour; a group with
        // no neighbours never blocks, since All over an empty set is true.
        return blockedGroups.Any(g => g.Coords.Contains(cell.Coord) && !g.Neighbours.All(IsOpened));
    }

    private IEnumerable<Cell> GetNeighbours(Cell cell)
    {
        // The order of these offsets sets the order of blockedBy and its offsets, which
        // IsSameState compares as a sequence.
        foreach (var offset in TileUtils.NeighbourOffsetsClockwise)
        {
            var neighbour = GetCell(cell.Coord + offset);
            if (neighbour != null)
            {
                yield return neighbour;
            }
        }
    }

    private void Recalculate()
    {
        var permanentlyBlocked = new HashSet<Cell>(mainTiles.Where(IsPermanentlyBlocked));

        // Opened tiles are open even when permanently blocked; the blocking only keeps tiles from
        // turning green through a neighbour.
        var open = new HashSet<Cell>(mainTiles.Where(c => c.IsTapped));
        if (isStartingCellOpen)
        {
            var start = GetCell(StartingTile);
            if (start != null)
            {
                open.Add(start);
            }
        }

        var green = new HashSet<Cell>(open);
        // Only tapped missions spread here. The starting mission, while untapped, is open but
        // makes no neighbour green, so its plain neighbours become reachable instead.
        foreach (var won in open.Where(c => c.IsTapped && c.CellType == Cell.Type.Mission).ToList())
        {
            foreach (var neighbour in GetNeighbours(won))
            {
                if (neighbour.CellType == Cell.Type.None && !permanentlyBlocked.Contains(neighbour))
                {
                    green.Add(neighbour);
                }
            }
        }
        // missions next to open ground or to a won mission can be played
        foreach (var cell in green.Where(c => c.CellType == Cell.Type.None || c.IsTapped).ToList())
        {
            foreach (var neighbour in GetNeighbours(cell))
            {
                // The outer loop works on a snapshot, so missions added here do not spread further
                // in the same pass.
                if (neighbour.CellType == Cell.Type.Mission && !permanentlyBlocked.Contains(neighbour))
                {
                    green.Add(neighbour);
                }
            }
        }

        // Reachable means not green but next to a green tile, and dark means next to a reachable
        // one; permanently blocked tiles can still get either color.
        var preGreen = new HashSet<Cell>(mainTiles.Where(c => !green.Contains(c) && GetNeighbours(c).Any(green.Contains)));
        var black = new HashSet<Cell>(mainTiles.Where(c => !green.Contains(c) && !preGreen.Contains(c) && GetNeighbours(c).Any(preGreen.Contains)));

        foreach (var cell in mainTiles)
        {
            // A snapshot of the state before, so only cells whose state actually changes are
            // redrawn.
            var before = cell.CloneState();

            Cell.Color color;
            Cell.Status status = Cell.Status.Shrouded;
            var blockedBy = new List<Cell>();

            if (green.Contains(cell))
            {
                color = Cell.Color.Green;
                status = Cell.Status.Open;
            }
            else if (preGreen.Contains(cell))
            {
                color = Cell.Color.PreGreen;
                // Every unwon neighbouring mission locks the tile; with none, the tile stays
                // Shrouded, so it can be opened with stamina.
                blockedBy = GetNeighbours(cell).Where(n => n.CellType == Cell.Type.Mission && !n.IsTapped).ToList();
                if (blockedBy.Count > 0)
                {
                    status = Cell.Status.Blocked;
                }
            }
            else if (black.Contains(cell))
            {
                color = Cell.Color.Black;
            }
            else
            {
                color = Cell.Color.None;
            }

            // SetState also works the reward status out again from the new color, for example
            // Locked turns to Waiting when the tile goes green.
            cell.SetState(color, status, permanentlyBlocked.Contains(cell), blockedBy);

            if (!cell.IsSameState(before))
            {
                cell.UpdateView();
            }
        }
    }

    #endregion

    private void LoadTiles()
    {
        var path = string.Format("Sets/{0}/tiles", setId);
        var file = Resources.Load(path) as TextAsset;
        if (file == null)
        {
            Debug.LogError("Cannot load map tiles " + path);
            return;
        }

        // Values are split on any whitespace and read in threes; one or two values left over at
        // the end are ignored.
        var values = file.text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i + 2 < values.Length; i += 3)
        {
            var coord = new Vector2(Convert.ToInt32(values[i]), Convert.ToInt32(values[i + 1]));
            int tileId = Convert.ToInt32(values[i + 2]);
            // When a coordinate appears twice, the first line's tile is kept.
            if (GetCell(coord) != null)
            {
                Debug.LogWarningFormat("Map tiles {0}: tile {1} twice", path, coord);
                continue;
            }
            AddCell(new Cell(coord, tileId, GetMissionIdByCoord(coord)));
        }
    }

    private void AddCell(Cell cell)
    {
        // Dictionary.Add throws on a repeated key, which is why both callers check GetCell first.
        cells.Add(Key(cell.Coord), cell);
        mainTiles.Add(cell);
    }

    private static long Key(Vector2 coord)
    {
        // x goes in the high 32 bits and y, cast to uint, in the low ones, so a negative y does
        // not spill into x: (1,-1) gives 0x00000001FFFFFFFF.
        return ((long)Mathf.RoundToInt(coord.x) << 32) | (uint)Mathf.RoundToInt(coord.y);
    }
}
