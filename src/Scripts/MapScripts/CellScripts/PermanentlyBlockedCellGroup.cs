/*
 * Holds the coordinates of one group of permanently blocked cells together with its neighbour
 * coordinates, keeping references to the given lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class PermanentlyBlockedCellGroup
{
    private List<Vector2> coords;
    private List<Vector2> neighbours;

    public PermanentlyBlockedCellGroup(List<Vector2> coords, List<Vector2> neighbours)
    {
        this.coords = coords;
        this.neighbours = neighbours;
    }

    public List<Vector2> Coords { get { return coords; } }
    public List<Vector2> Neighbours { get { return neighbours; } }
}
