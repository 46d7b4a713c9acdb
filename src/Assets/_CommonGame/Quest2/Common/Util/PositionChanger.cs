/*
 * Moves the object between preset local positions by index. Reading the index finds the current
 * position in the list and gives 0 when none matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class PositionChanger : MonoBehaviour
{
    [SerializeField] private List<Vector3> positions;

    public int PositionIndex
    {
        get
        {
            var pos = transform.localPosition;
            int index = positions.FindIndex(v => v == pos);
            return index >= 0 ? index : 0;
        }
        set
        {
            // An index outside the list throws; nothing is clamped.
            transform.localPosition = positions[value];
        }
    }
}
