using System;
using UnityEngine;

// A car part put on the bus (spawned from the "busparts" bundle): the owned part it shows, the layer of
// the body it sits in and, for a part that takes hits (a window), its health; it breaks when that runs out.
public class CarPartBase : MonoBehaviour
{
    [SerializeField]
    private CarLayer.LayerType layer = CarLayer.LayerType.Front;

    public event Action<CarPartBase> Died = delegate { };

    public OwnedPart OwnedPart { get; private set; }

    public CarPartCategory Category { get { return OwnedPart.Category; } }

    public CarLayer.LayerType Layer { get { return layer; } }

    // null for a part that takes no hits
    public HealthPoints HP { get; private set; }

    public void Init(OwnedPart ownedPart)
    {
        OwnedPart = ownedPart;

        var info = ownedPart.Info;
        HP = info != null && info.Durability > 0 ? new HealthPoints(info.Durability, info.Shield) : null;
        if (HP != null)
        {
            HP.RestoreFullShield();
        }
    }

    // Takes the damage; true when the part broke.
    public bool Attacked(int damage)
    {
        if (HP == null || HP.IsEmpty)
        {
            return false;
        }

        HP.Subtract(damage);
        if (!HP.IsEmpty)
        {
            return false;
        }

        Died(this);
        Destroy(gameObject);
        return true;
    }
}
