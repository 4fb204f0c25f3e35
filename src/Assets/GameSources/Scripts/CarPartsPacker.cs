// Packs a car part id into one byte, as the PVP server keeps a player's bus.
public static class CarPartsPacker
{
    public static byte PackCarPartIdToByte(CarPartId id)
    {
        return checked((byte)id);
    }
}
