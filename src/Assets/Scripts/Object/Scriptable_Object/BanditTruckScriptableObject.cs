/*
 * Asset that holds one serialized BanditTruckController reference and exposes it read-only.
 */
using UnityEngine;

public class BanditTruckScriptableObject : ScriptableObject
{

    [SerializeField] private BanditTruckController controller;
    public BanditTruckController Controller
    {
        get { return controller; }
    }
}
