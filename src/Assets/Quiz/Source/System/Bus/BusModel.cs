/*
 * Exposes the bus's inspector-assigned car id and slot storage as read-only properties.
 */
using UnityEngine;

public class BusModel : MonoBehaviour
{
	[SerializeField]
	private CarId busId;
	[SerializeField]
	private SlotStorage slotStorage;

	public CarId Id { get { return busId; } }
	public SlotStorage SlotStorage { get { return slotStorage; } }
}
