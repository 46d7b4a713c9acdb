/*
 * Holds one owned part's id and the car and slot it is fitted to, and converts it to and from the
 * space-separated text CarPartsManager saves.
 */
using System;
using UnityEngine;

public class OwnedPart
{

    /// <summary>
    /// Slot value for a part that has no slot; CarPartsManager compares slot ids against it.
    /// </summary>
    public const int NoSlot = -1;


    /// <summary>
    /// A new part starts off any car and slot through SetNoCar.
    /// </summary>
    public OwnedPart(CarPartId partId)
    {
        Id = partId;
        SetNoCar();
    }

    public CarPartId Id { get; private set; }
    public CarId UsedInCar { get; private set; }
    public int Slot_ID { get; private set; }

    public CarPartCategory Category { get { return CarPartsManager.GetCategory(Id); } }

    public CarPartsManager.CarPartInfo Info { get { return CarPartsManager.Instance.GetCarPartInfo(Id, false); } }

    /// <summary>
    /// Expects "Id UsedInCar Slot_ID", such as "BusWheels1 None -1". An unknown part id or a
    /// non-integer slot returns null so the entry is skipped, but an unknown car name becomes
    /// CarId.None.
    /// </summary>
    public static OwnedPart LoadFromString(string s)
    {
        string[] arr = s.Split(' ');
        CarPartId id;
        if (!CarPartsManager.ParsePart(arr[0], out id, true))
        {
            // log can flood after update cuz of saved variables are different
            Debug.LogError("Owned car part failed to parse CarPartId. String: " + arr[0] + ". Ignore this message if this part was removed.");
            return null;
        }

        CarId carId = CarUtils.GetCarIdFromString(arr[1]);
        int slotId = -1;
        try
        {
            slotId = Convert.ToInt32(arr[2]);
        }
        catch (Exception e)
        {
            // log can flood after update cuz of saved variables are different
            Debug.LogError("Failed to load owned car part (slot id expected): " + e.Message + "; Loaded string: " + s + ". Ignore this message on first load after slots logic added.");
            return null;
        }

        // The initializer overwrites the unfitted state set by the constructor.
        return new OwnedPart(id) {UsedInCar = carId, Slot_ID = slotId};
    }

    public override string ToString()
    {
        return string.Format("OwnedPart: {0}; UsedInCar: {1}; Slot_ID: {2}", Id, UsedInCar, Slot_ID);
    }

    /// <summary>
    /// Writes the same format that LoadFromString reads back.
    /// </summary>
    public string SaveToString()
    {
        return Id.ToString() + " " + UsedInCar.ToString() + " " + Slot_ID.ToString();
    }

    public void SetToCar(CarId car, int slot_id)
    {
        UsedInCar = car;
        Slot_ID = slot_id;
    }

    public void SetNoCar()
    {
        UsedInCar = CarId.None;
        Slot_ID = OwnedPart.NoSlot;
    }
}
