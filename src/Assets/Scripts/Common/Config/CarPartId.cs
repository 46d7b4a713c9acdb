// Car parts. The value ranges are the categories (CarPartsManager.GetCategory):
// below 100 pipes, below 200 windows, below 300 steps, below 600 top pipes, below 700 bus wheels.
// The *End members close each range and, like None, are meta ids that the config doesn't list
// (CarPartsManager.IsMetaPartId); every other member is read from the config as "carpart_<name>".
public enum CarPartId
{
    None = -1,
    // spellings of None used by older code
    none = None,
    Invalid = None,

    Pipe1 = 0,
    Pipe2,
    Pipe3,
    PipeEnd,

    Window1 = 100,
    Window2,
    Window3,
    WindowEnd,

    Step1 = 200,
    Step2,
    Step3,
    StepEnd,

    TopPipe1 = 300,
    TopPipe2,
    TopPipe3,
    TopPipeEnd,

    BusWheels1 = 600,
    BusWheels2,
    BusWheels3,
    BusWheelsEnd,
}
