// The cars the player can own. Pickup is the default value on purpose: CarPartsManager.AddDefaultParts
// walks the ids below 3 and skips None, the default and Pickup2, so only the bus gets its default wheels.
public enum CarId
{
    None = -1,
    Pickup = 0,
    Pickup2 = 1,
    Bus1 = 2,
}
