/// <summary>
/// Tutorial step the bus driver (DriverMoveFromBus) plays his replics for.
/// </summary>
public enum DriverState
{
    None,
    Tutorial1,
    Tutorial2,
    Tutorial3,
    Tutorial4,
}
