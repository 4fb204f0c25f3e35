// The bus parts. The name of each part is its category followed by its number (CarPartsManager.GetCategory).
public enum CarPartId
{
    Wrong = 0,
    None,
    BusWheels1,
    BusWheels2,
    BusWheels3,
    Window1,
    Window2,
    Window3,
    Step1,
    Step2,
    Tube1,
    Tube2,
    TopPipe1,
    TopPipe2,
}
