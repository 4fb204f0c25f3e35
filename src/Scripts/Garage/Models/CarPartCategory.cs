/// <summary>
/// Categories of car parts, with None as the zero value.
/// </summary>
public enum CarPartCategory
{
    None,
    BusWheels,
    Window,
    Step,
    Tube,
    TopPipe,
}
