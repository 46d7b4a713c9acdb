using UnityEngine;

/// <summary>
/// Zone of the road taken by the bus: zombies that appear inside it fight only the bus' supports.
/// </summary>
public class BusZoneBehaviour : MonoBehaviour
{
    // right edge of the bus
    public const float BUS_AREA_SIZE_X = BusBehaviour.BusRight;
}
