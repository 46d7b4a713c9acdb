/*
 * Converts between isometric map indices and world positions, and answers neighbour questions on
 * the tile grid. Map2RealCoords and RealCoordsToMap apply the same 160 by 80 diamond projection in
 * opposite directions. The neighbour helpers treat a coordinate as its eight surrounding cells and
 * step through them using one fixed clockwise order.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public static class TileUtils
    {
        public const int TileHeight = 80;
        public const int TileWidth = 160;

        /// <summary>
        /// Starts at (1,0) and goes clockwise. GetNextOffset finds the next or previous neighbour
        /// by position in this list, so changing the order changes which neighbour is returned.
        /// </summary>
        public static readonly List<Vector2> NeighbourOffsetsClockwise = new List<Vector2>()
        {
            new Vector2(1, 0),
            new Vector2(1, -1),
            new Vector2(0, -1),
            new Vector2(-1, -1),
            new Vector2(-1, 0),
            new Vector2(-1, 1),
            new Vector2(0, 1),
            new Vector2(1, 1)
        };

        /// <summary>
        /// Projects a map index into world space: x = (cx - cy) * 80 and y = (cx + cy) * 40. For
        /// example, (1,0) maps to (80,40) and (2,3) maps to (-80,200).
        /// </summary>
        public static Vector2 Map2RealCoords(Vector2 coord)
        {
            var x = (coord.x - coord.y) * (TileWidth / 2f);
            var y = (coord.x + coord.y) * (TileHeight / 2f);
            return new Vector2(x, y);
        }

        /// <summary>
        /// Inverts Map2RealCoords on the world point under the screen position. For example, world
        /// (80,40) gives xindex 40/80 + 80/160 = 1 and yindex 0.5 - 0.5 = 0, which is map (1,0).
        /// </summary>
        public static Vector2 RealCoordsToMap(Camera mainCamera, Vector2 screenPos)
        {
            var p = mainCamera.ScreenToWorldPoint(screenPos);

            var xindex = p.y / TileHeight + p.x / TileWidth;
            var yindex = p.y / TileHeight - p.x / TileWidth;

            // The int cast truncates toward zero. Subtracting one from negative values keeps cells
            // left of or below the origin from merging into index 0; for example, -0.5 becomes
            // -1.5 and then -1.
            if (xindex < 0)
            {
                xindex--;
            }
            if (yindex < 0)
            {
                yindex--;
            }

            return new Vector2((int)xindex, (int)yindex);
        }

		        #region Neighbours
		        public static Vector2 GetUpLeftCoord(Vector2 fromCoord)
		        {
		            return fromCoord + new Vector2(0, 1);
		        }

		        public static Vector2 GetUpRightCoord(Vector2 fromCoord)
		        {
		            return fromCoord + new Vector2(1, 0);
		        }

		        public static Vector2 GetDownLeftCoord(Vector2 fromCoord)
		        {
		            return fromCoord + new Vector2(-1, 0);
		        }

		        public static Vector2 GetDownRightCoord(Vector2 fromCoord)
		        {
		            return fromCoord + new Vector2(0, -1);
		        }

		        public static Vector2 GetNextClockwiseOffset(Vector2 offset)
		        {
		            return GetNextOffset(offset, true);
		        }

		        public static Vector2 GetNextCounterclockwiseOffset(Vector2 offset)
		        {
		            return GetNextOffset(offset, false);
		        }

		        /// <summary>
		        /// Throws for the zero offset and for any component outside -1..1. The next index
		        /// wraps at both ends, so clockwise from (1,1) gives (1,0), and counterclockwise
		        /// from (1,0) gives (1,1).
		        /// </summary>
		        private static Vector2 GetNextOffset(Vector2 offset, bool isClockwise)
		        {
		            if (offset == Vector2.zero || System.Math.Abs(offset.x) > 1 || System.Math.Abs(offset.y) > 1)
		            {
		                throw new InvalidOperationException();
		            }
		            var index = NeighbourOffsetsClockwise.FindIndex(v => v == offset);
		            if (isClockwise)
		            {
		                var nextCwIndex = (index + 1) % NeighbourOffsetsClockwise.Count;
		                return NeighbourOffsetsClockwise[nextCwIndex];
		                
		            }
		            else
		            {
		                var nextCCwIndex = (index == 0) ? (NeighbourOffsetsClockwise.Count - 1) : (index - 1);
		                return NeighbourOffsetsClockwise[nextCCwIndex];
		            }
		        }

		        /// <summary>
		        /// Counts only the four edge-sharing cells, which sit at Manhattan distance 1.
		        /// AreNeighbours below also counts diagonals. Both methods return false for the
		        /// same cell.
		        /// </summary>
		        public static bool AreSideNeighbours(Vector2 coord1, Vector2 coord2)
		        {
		            if (coord1 == coord2)
		            {
		                return false;
		            }
		            return (System.Math.Abs(coord1.x - coord2.x) + System.Math.Abs(coord1.y - coord2.y)) == 1;
		        }

		        public static bool AreNeighbours(Vector2 coord1, Vector2 coord2)
		        {
		            if (coord1 == coord2)
		            {
		                return false;
		            }
		            return System.Math.Abs(coord1.x - coord2.x) <= 1 && System.Math.Abs(coord1.y - coord2.y) <= 1;
		        }
		        #endregion
	}
