using UnityEngine;

// A layer of a car's body (its sprites back to front); parts and roof items name the layer they belong to.
public class CarLayer : MonoBehaviour
{
    public enum LayerType
    {
        Back,
        Middle,
        Front,
    }
}
