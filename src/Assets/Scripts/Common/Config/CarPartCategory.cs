// Where a car part goes on a car; a slot (CarPartSlot) takes parts of one category.
public enum CarPartCategory
{
    Pipe,
    Window,
    Step,
    TopPipe,
    BusWheels,
}
