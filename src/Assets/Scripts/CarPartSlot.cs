using UnityEngine;

// A place on a bus model for one car part of a category; where it stands is where the part goes.
public class CarPartSlot : MonoBehaviour
{
    [SerializeField]
    private int id;

    [SerializeField]
    private CarPartCategory category;

    public int Id { get { return id; } }
    public CarPartCategory Category { get { return category; } }
}
