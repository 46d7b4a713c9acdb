/*
 * Holds an inspector-assigned list of car part slots; GetSlot returns the first slot with a
 * matching Id, or null if none matches.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SlotStorage : MonoBehaviour {
    [SerializeField]
    private List<CarPartSlot> slots;
    public List<CarPartSlot> Slots {
        get {
            return slots;
        }
    }

    public CarPartSlot GetSlot(int id) {
        return slots.FirstOrDefault(slot => slot.Id == id);
    }
}
