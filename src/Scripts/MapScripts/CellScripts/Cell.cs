using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// A tile of the world map of a set. Its state (color, status, blocking) follows from the tiles the player
// has opened and is worked out by its CellCollection; the cell shows it through its CellViewer and, for a
// mission, its MissionPrefab.
public class Cell
{
    // How far the cell is revealed, from hidden to open; the order matters (Green is the highest).
    public enum Color
    {
        None,       // not shown
        Black,      // dark, next to the reachable tiles
        PreGreen,   // reachable: opened with stamina (or, for a mission, by opening a neighbour)
        Green,      // open; a green mission can be played
    }

    public enum Status
    {
        Shrouded,           // not open; a reachable one can be opened
        Closed = Shrouded,
        Blocked,            // reachable but locked by neighbouring missions that are not won yet
        Open,
    }

    public enum Type
    {
        None,
        Mission,
    }

    // The reward lying on the tile (from the config's tile rewards).
    public enum Reward
    {
        None,       // no reward here
        Locked,     // the tile isn't open yet
        Waiting,    // open: the reward can be claimed
        Collected,
    }

    private List<Cell> blockedBy = new List<Cell>();
    private List<Vector2> blockedByOffsets = new List<Vector2>();

    public Cell(Vector2 coord, int tileId, int missionId)
    {
        Coord = coord;
        TileId = tileId;
        MissionId = missionId;
    }

    public Vector2 Coord { get; private set; }
    public int X { get { return (int)Coord.x; } }
    public int Y { get { return (int)Coord.y; } }
    public int TileId { get; private set; }
    // 0 when there is no mission on the tile
    public int MissionId { get; private set; }

    public Type CellType { get { return MissionId != 0 ? Type.Mission : Type.None; } }

    // Opened by the player: a won mission or a tile bought with stamina.
    public bool IsTapped { get; set; }

    public Color CellColor { get; private set; }
    public Status CellStatus { get; private set; }
    public bool IsPermanentlyBlocked { get; private set; }

    // The neighbouring missions, not won yet, that keep this tile locked, and their offsets from it (clockwise).
    public IEnumerable<Cell> BlockedBy { get { return blockedBy; } }
    public IEnumerable<Vector2> BlockedByOffsets { get { return blockedByOffsets; } }

    public Reward RewardStatus { get; private set; }
    public QuestReward CellReward { get; private set; }

    public CellViewer Viewer { get; private set; }
    public MonoBehaviour MapObject { get; private set; }

    public void SetViewer(CellViewer viewer)
    {
        Viewer = viewer;
    }

    public void SetSpecialMapObject(MonoBehaviour mapObject)
    {
        DestroyMapObject();
        MapObject = mapObject;
    }

    public void DestroyMapObject()
    {
        if (MapObject != null)
        {
            Object.Destroy(MapObject.gameObject);
        }
        MapObject = null;
    }

    // Sets the color as it is (no working out) and shows it.
    public void ForceUpdateColor(Color color, CellCollection collection)
    {
        CellColor = color;
        UpdateView();
    }

    // Takes the state the cell will have (worked out on a clone of the collection) and shows it.
    public void Animate(Cell futureCell, CellCollection collection, bool jump)
    {
        CopyStateFrom(futureCell, collection);
        UpdateView();

        if (jump && Viewer != null)
        {
            Viewer.Jump(false);
        }
    }

    // The player tapped the tile.
    public void Tap()
    {
        if (Viewer != null)
        {
            Viewer.Jump(false);
        }
    }

    public void SetReward(QuestReward reward, bool isCollected)
    {
        CellReward = reward;
        RewardStatus = GetRewardStatus(isCollected);
        UpdateRewardIcon();
    }

    public void MarkAsRewardCollected()
    {
        RewardStatus = Reward.Collected;
        UpdateRewardIcon();
    }

    // Called by the collection when it has worked out the state.
    public void SetState(Color color, Status status, bool isPermanentlyBlocked, List<Cell> blockedByCells)
    {
        CellColor = color;
        CellStatus = status;
        IsPermanentlyBlocked = isPermanentlyBlocked;
        blockedBy = blockedByCells;
        blockedByOffsets = blockedByCells.Select(c => c.Coord - Coord).ToList();
        if (RewardStatus != Reward.None)
        {
            RewardStatus = GetRewardStatus(RewardStatus == Reward.Collected);
        }
    }

    public bool IsSameState(Cell other)
    {
        return CellColor == other.CellColor && CellStatus == other.CellStatus &&
               IsPermanentlyBlocked == other.IsPermanentlyBlocked && IsTapped == other.IsTapped &&
               RewardStatus == other.RewardStatus && blockedByOffsets.SequenceEqual(other.blockedByOffsets);
    }

    // A copy of the state without the viewer and map object, for a clone of the collection.
    public Cell CloneState()
    {
        var clone = new Cell(Coord, TileId, MissionId);
        clone.IsTapped = IsTapped;
        clone.CellColor = CellColor;
        clone.CellStatus = CellStatus;
        clone.IsPermanentlyBlocked = IsPermanentlyBlocked;
        clone.blockedByOffsets = new List<Vector2>(blockedByOffsets);
        clone.RewardStatus = RewardStatus;
        clone.CellReward = CellReward;
        return clone;
    }

    // The neighbours in blockedBy are cells of the collection given (the clone's cells stay in the clone).
    public void CopyStateFrom(Cell other, CellCollection collection)
    {
        IsTapped = other.IsTapped;
        CellColor = other.CellColor;
        CellStatus = other.CellStatus;
        IsPermanentlyBlocked = other.IsPermanentlyBlocked;
        blockedByOffsets = new List<Vector2>(other.blockedByOffsets);
        RewardStatus = other.RewardStatus;
        CellReward = other.CellReward;
        LinkBlockedBy(collection);
    }

    // Finds the blocking neighbours by their offsets among the cells of the collection.
    public void LinkBlockedBy(CellCollection collection)
    {
        blockedBy = blockedByOffsets.Select(offset => collection.GetCell(Coord + offset)).Where(c => c != null).ToList();
    }

    public void ResetState()
    {
        IsTapped = false;
        CellColor = Color.None;
        CellStatus = Status.Shrouded;
        IsPermanentlyBlocked = false;
        blockedBy = new List<Cell>();
        blockedByOffsets = new List<Vector2>();
        if (RewardStatus != Reward.None)
        {
            RewardStatus = GetRewardStatus(RewardStatus == Reward.Collected);
        }
    }

    // Shows the state on the viewer and the mission.
    public void UpdateView()
    {
        if (Viewer != null)
        {
            Viewer.UpdateColor();
            Viewer.UpdateLockedCover();
        }

        var mission = MapObject as MissionPrefab;
        if (mission != null)
        {
            mission.UpdateColor(CellColor);
        }

        UpdateRewardIcon();
    }

    private Reward GetRewardStatus(bool isCollected)
    {
        if (CellReward == null)
        {
            return Reward.None;
        }
        if (isCollected)
        {
            return Reward.Collected;
        }
        return CellColor == Color.Green ? Reward.Waiting : Reward.Locked;
    }

    private void UpdateRewardIcon()
    {
        if (Viewer != null)
        {
            bool shown = RewardStatus == Reward.Waiting || (RewardStatus == Reward.Locked && CellColor != Color.None);
            Viewer.UpdateRewardIcon(shown);
        }
    }
}
