/*
 * A singleton that reads, for six sets numbered 1 to 6, mission coordinates and permanently
 * blocked cell groups from Resources. From those it builds a CellCollection per set during
 * save-game loading and saves each collection back. It also loads tile rewards through the
 * CommonReader dictionary path. Init must run before ISaveable.OnLoad, and CleanupBeforeOnLoad
 * must run before it too, because OnLoad reads missionCoords and blockedGroups for every set and
 * adds into a freshly created cellCollections. The CellCollection property and the map-border and
 * free-tile helpers all work on the set that SetManager marks active.
 */
using System;
using SaveGame;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;

public class TilesStorage : CommonReader, ISaveable
    {
        /// <summary>
        /// Returned by GetRandomFreeCoord when no free cell exists in the searched square.
        /// </summary>
        public static readonly Vector2 FAILCOORD = new Vector2(-999, -999); 

        private static TilesStorage instance = new TilesStorage();
	        private TilesStorage()
	            : base(String.Empty) { }
        public static TilesStorage Instance { get { return instance; } }
	        /// <summary>
	        /// Throws if the active set has no collection, and fails while cellCollections is still
	        /// unassigned before the first CleanupBeforeOnLoad.
	        /// </summary>
	        public CellCollection CellCollection
	        {
	            get { return cellCollections[SetManager.Instance.ActiveSet]; }
	        }

	        private SortedList<int, CellCollection> cellCollections;

	        /// <summary>
	        /// Keyed by set id, then by mission id to the mission's map coordinate.
	        /// </summary>
	        private SortedList<int, SortedList<int, Vector2>> missionCoords = new SortedList<int, SortedList<int, Vector2>>(6);
	        private SortedList<int, List<PermanentlyBlockedCellGroup>> blockedGroups = new SortedList<int, List<PermanentlyBlockedCellGroup>>();

	        /// <summary>
	        /// Each loader returns early once its table has entries, so repeated calls do not
	        /// reload. A load that stopped partway is not retried either.
	        /// </summary>
	        public void Init()
	        {
	            LoadAllMissions();
	            LoadPermanentlyBlockedGroups();
	        }

	        /// <summary>
	        /// Searches the 7 by 7 square of cells from coord-3 to coord+3 around the mission's
	        /// coordinate, both ends inclusive.
	        /// </summary>
	        private Vector2 CreateTileCoords(Cell.Type tileType, int mission)
	        {
	            Vector2 coord;
	            CellCollection.GetCoordForMission(mission, out coord);

	            Vector2 xrange = new Vector2(coord.x - 3, coord.x + 3);
	            Vector2 yrange = new Vector2(coord.y - 3, coord.y + 3);
	            
	            return GetRandomFreeCoord(xrange, yrange);
	        }

	        #region Ported from Set class
	        public IEnumerable<int> GetMissions(int set)
	        {
	            return missionCoords[set].Keys;
	        }

	        /// <summary>
	        /// Expects collections for all six sets and throws if any is missing.
	        /// </summary>
	        void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	        {
	            for (int i = 1; i <= 6; i++)
	            {
	                var collection = cellCollections[i];
	                collection.OnSave(saverLocal, saverServer, i);
	            }
	        }

	        void ISaveable.CleanupBeforeOnLoad()
	        {
	            cellCollections = new SortedList<int, CellCollection>(6);
	        }

	        /// <summary>
	        /// Adds with SortedList.Add, so running it twice without CleanupBeforeOnLoad throws on
	        /// the duplicate set key.
	        /// </summary>
	        void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	        {
	            for (int i = 1; i <= 6; i++)
	            {
	                var newCollection = new CellCollection(i, missionCoords[i], blockedGroups[i]);
	                newCollection.OnLoad(loaderLocal, loaderServer, i);
	                cellCollections.Add(i, newCollection);
	            }
	        }
	        #endregion

	        /// <summary>
	        /// Map2RealCoords gives world x = (X - Y) * 80, so the extreme X - Y values among
	        /// coloured cells give the map's left and right world edges. For example, differences
	        /// from -4 to 6 give (-320, 480). Min throws when no cell has a colour.
	        /// </summary>
	        public Vector2 GetMapHorizontalBorders()
	        {
	            var cells = CellCollection.MainTiles;
	            var lowestCellXYDiff = (from cell in cells where cell.CellColor != Cell.Color.None select cell.X - cell.Y).Min();
	            var highestCellXYDiff = (from cell in cells where cell.CellColor != Cell.Color.None select cell.X - cell.Y).Max();

	            var minxyCell = cells.First(c => c.X - c.Y == lowestCellXYDiff);
	            var maxxyCell = cells.First(c => c.X - c.Y == highestCellXYDiff);  
	            
	            return new Vector2(minxyCell.X - minxyCell.Y, maxxyCell.X - maxxyCell.Y)*TileUtils.TileWidth/2;
	        }

	        /// <summary>
	        /// Map2RealCoords gives world y = (X + Y) * 40. The added 1 shifts each edge up by 40,
	        /// half a tile height. For example, sums from 2 to 10 give (120, 440).
	        /// </summary>
	        public Vector2 GetMapVerticalBorders()
	        {
	            var cells = CellCollection.MainTiles;
	            var lowestCellXYSum = (from cell in cells where cell.CellColor != Cell.Color.None select cell.X + cell.Y).Min();
	            var highestCellXYDiff = (from cell in cells where cell.CellColor != Cell.Color.None select cell.X + cell.Y).Max();

	            var minxyCell = cells.First(c => c.X + c.Y == lowestCellXYSum);
	            var maxxyCell = cells.First(c => c.X + c.Y == highestCellXYDiff);

	            return new Vector2(minxyCell.X + minxyCell.Y + 1, maxxyCell.X + maxxyCell.Y + 1)*TileUtils.TileHeight/2;
	        }

	        /// <summary>
	        /// Both ranges are inclusive. Random.Range with int bounds excludes the upper bound, so
	        /// every collected coordinate has an equal chance.
	        /// </summary>
	        private Vector2 GetRandomFreeCoord(Vector2 xrange, Vector2 yrange)
	        {
	            var failCoord = FAILCOORD;
	            var availableCoords = new List<Vector2>();
	            for (var x = (int)xrange.x; x <= xrange.y; x++)
	            {
	                for (var y = (int)yrange.x; y <= yrange.y; y++)
	                {
	                    var v = new Vector2(x, y);
	                    if (!IsFreeTile(v))
	                    {
	                        continue;
	                    }
	                    availableCoords.Add(v);
	                }
	            }
	            if (availableCoords.Count == 0)
	            {
	                return failCoord;
	            }
	            var index = UnityEngine.Random.Range(0, availableCoords.Count);
	            failCoord = availableCoords[index];
	            return failCoord;
	        }

	        /// <summary>
	        /// A cell counts as free only if it exists in the active collection and is not black.
	        /// </summary>
	        private bool IsFreeTile(Vector2 coord)
	        {
	            var foundCell = CellCollection.GetCell(coord);
	            if (foundCell == null)
	            {
	                return false;
	            }
	            if (foundCell.CellColor == Cell.Color.Black)
	            {
	                return false;
	            }
	            return true;
	        }

	        /// <summary>
	        /// Each file holds space-separated triples of mission id, x and y. For example, "3 10 4
	        /// 5 12 6" gives mission 3 at (10,4) and mission 5 at (12,6). A missing file stops the
	        /// loop, leaving later sets unloaded, and a repeated mission id throws from
	        /// SortedList.Add. An empty file logs an error and stores an empty table.
	        /// </summary>
	        private void LoadAllMissions()
	        {
	            if (missionCoords.Count > 0)
	            {
	                return;
	            }

	            for (int i = 1; i <= 6; i++)
	            {
	                var missions = new SortedList<int, Vector2>();
	                var file = Resources.Load(string.Format("Sets/{0}/missions", i)) as TextAsset;
	                if (file == null)
	                {
	                    UnityEngine.Debug.LogError("Cannot load missions file");
	                    return;
	                }

	                var data = file.text;
	                if (!string.IsNullOrEmpty(data))
	                {
	                    var lines = data.Split(' ');
	                    for (var j = 0; j < lines.Length; j += 3)
	                    {
	                        var mission = Convert.ToInt32(lines[j]);
	                        var xCoord = Convert.ToInt32(lines[j + 1]);
	                        var yCoord = Convert.ToInt32(lines[j + 2]);
	                        var coord = new Vector2(xCoord, yCoord);
	                        missions.Add(mission, coord);
	                    }
	                }
	                else
	                {
	                    UnityEngine.Debug.LogErrorFormat("No missions for set {0}", i);
	                }
	                missionCoords.Add(i, missions);
	            }
	        }

	        /// <summary>
	        /// Each group is a pair of lines: first the blocked cells, then the alive cells, each
	        /// as space-separated x y pairs. For example, "1 2 1 3" gives (1,2) and (1,3). A
	        /// missing file stops the loop the same way LoadAllMissions does.
	        /// </summary>
	        private void LoadPermanentlyBlockedGroups()
	        {
	            if (blockedGroups.Count > 0)
	            {
	                return;
	            }

	            for (int i = 1; i <= 6; i++)
	            {
	                var permanentlyBlockedGroups = new List<PermanentlyBlockedCellGroup>();
	                var file = Resources.Load(string.Format("Sets/{0}/blocked_groups", i)) as TextAsset;
	                if (file == null)
	                {
	                    UnityEngine.Debug.LogError("Cannot load info about permnently blocked groups");
	                    return;
	                }

	                var data = file.text;
	                if (!string.IsNullOrEmpty(data))
	                {
	                    using (var reader = new StringReader(data))
	                    {
	                        string missionsLine;
	                        // Reading ends at the first empty line or at the end of the text, so a
	                        // blank line hides every group after it.
	                        while (!string.IsNullOrEmpty(missionsLine = reader.ReadLine()))
	                        {
	                            // A group without a second line is skipped.
	                            var alivedIndexesLine = reader.ReadLine();
	                            if (string.IsNullOrEmpty(alivedIndexesLine))
	                            {
	                                continue;
	                            }

	                            var blockedMissionsCoords = new List<Vector2>();
	                            var alivedMissionsCoords = new List<Vector2>();

	                            var missions = missionsLine.Split(new [] { " " }, StringSplitOptions.RemoveEmptyEntries);
	                            var alivedIndexes = alivedIndexesLine.Split(new [] { " " }, StringSplitOptions.RemoveEmptyEntries);
	                            
	                            for (int j = 0; j < missions.Count(); j += 2)
	                            {
	                                blockedMissionsCoords.Add(new Vector2(Convert.ToInt32(missions[j]), Convert.ToInt32(missions[j + 1])));
	                            }

	                            for (int j = 0; j < alivedIndexes.Count(); j += 2)
	                            {
	                                alivedMissionsCoords.Add(new Vector2(Convert.ToInt32(alivedIndexes[j]), Convert.ToInt32(alivedIndexes[j + 1])));
	                            }

	                            permanentlyBlockedGroups.Add(new PermanentlyBlockedCellGroup(blockedMissionsCoords, alivedMissionsCoords));
	                        }
	                    }
	                }
	                blockedGroups.Add(i, permanentlyBlockedGroups);
	            }
	        }
	        
	        #region Clickable missions and helpers
	        /// <summary>
	        /// Merges the clickable missions of every available set, and the HashSet drops ids that
	        /// appear in more than one set. The elapsed time is logged as seconds and three-digit
	        /// milliseconds.
	        /// </summary>
	        public IEnumerable<int> FindClickableMissionIds()
		        {
		            var ids = new HashSet<int>();
		            
		            var stopwatch = Stopwatch.StartNew();
		            foreach (var setId in SetManager.Instance.AvailableSets)
		            {
		                ids.UnionWith(cellCollections[setId].FindClickableMissionIds());
		            }
		            stopwatch.Stop();
		            
		            var missionsStr = string.Join(", ", ids.Select(i => i.ToString()).ToArray());
		            UnityEngine.Debug.Log(string.Format("FindClickableMissionIds duration {0}.{1}. Missions: {2}",
		                    (int)stopwatch.Elapsed.TotalSeconds, stopwatch.Elapsed.Milliseconds.ToString("D3"),
		                    missionsStr));
		            return ids;
		        }
		        #endregion

		        #region Rewards
	        public class TileRewardData
	        {
	            public int Set { get; private set; }
	            public int X { get; private set; }
	            public int Y { get; private set; }
	            public string UnparsedQuestReward { get; private set; }

	            /// <summary>
	            /// Requires the keys set, position and reward, and throws naming the id when one is
	            /// missing or malformed. Position must split on "; " into two integers: "4; -2"
	            /// gives X 4 and Y -2, while "4;-2" is rejected.
	            /// </summary>
	            public static TileRewardData Parse(int id, Dictionary<string, object> values)
	            {
	                object set = null;
	                object position = null;
	                object reward = null;
	                if (!values.TryGetValue("set", out set))
	                {
	                    throw new Exception("TileRewardData: 'set' not found for id " + id);
	                }
	                if (!values.TryGetValue("position", out position))
	                {
	                    throw new Exception("TileRewardData: 'position' not found for id " + id);
	                }
	                if (!values.TryGetValue("reward", out reward))
	                {
	                    throw new Exception("TileRewardData: 'reward' not found for id " + id);
	                }

	                int resultSet;
	                if (!int.TryParse(set.ToString(), out resultSet))
	                {
	                    throw new Exception("TileRewardData: incorrect format for 'set': " + set.ToString());
	                }

	                int x, y;
	                var splitted = position.ToString().Split(new [] {"; "}, StringSplitOptions.RemoveEmptyEntries);
	                if (splitted.Length != 2 || !int.TryParse(splitted[0], out x) || !int.TryParse(splitted[1], out y))
	                {
	                    throw new Exception("TileRewardData: incorrect format for 'position': " + position.ToString());
	                }

	                return new TileRewardData()
	                {
	                    Set = resultSet,
	                    X = x,
	                    Y = y,
	                    UnparsedQuestReward = reward.ToString()
	                };
	            }
	        }

	        /// <summary>
	        /// Keyed by set id. LoadItems seeds an empty list for each id, and ClearLoadedItems
	        /// empties the dictionary.
	        /// </summary>
	        private Dictionary<int, List<TileRewardData>> tileRewards = new Dictionary<int, List<TileRewardData>>();

	        public override void ClearLoadedItems()
	        {
	            tileRewards.Clear();
	        }

	        /// <summary>
	        /// Throws for a set that LoadItems has not seeded.
	        /// </summary>
	        public List<TileRewardData> GetRewardsForSet(int setId)
	        {
	            if (!tileRewards.ContainsKey(setId))
	            {
	                throw new System.Exception("Failed to GetRewardsForSet " + setId);
	            }

	            return tileRewards[setId];
	        }

	        /// <summary>
	        /// Seeds a list for every set id, then reads tileReward_0, tileReward_1 and onward
	        /// until GetValues returns null, so a gap in the numbering ends the load. Calling again
	        /// without ClearLoadedItems throws on the duplicate set key, and a reward for a set
	        /// outside AllSetsIds throws when it is added.
	        /// </summary>
	        public override bool LoadItems(Dictionary<string, object> dict)
	        {
	            var idx = 0;

	            foreach (var setId in SetManager.Instance.AllSetsIds)
	            {
	                tileRewards.Add(setId, new List<TileRewardData>());
	            }
	            
	            while (true)
	            {
	                var values = GetValues(dict, "tileReward_" + idx, false);
	                if (values == null)
	                {
	                    break;
	                }

	                var newTileReward = TileRewardData.Parse(idx, values);
	                tileRewards[newTileReward.Set].Add(newTileReward);

	                ++idx;
	            }

	            return true;
	        }
		        #endregion
	    }
