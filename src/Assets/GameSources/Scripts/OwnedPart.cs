// A bus part the player owns: mounted on a car at one of its positions, or free.
public class OwnedPart
{
    /// <summary>
    /// Marks a part that has no place on its car. A free part has both CarId.None and this value.
    /// </summary>
    public const int NoPosition = -1;

    public OwnedPart(CarPartId id, CarId usedInCar = CarId.None, int positionID = NoPosition, bool isNew = false)
    {
        Id = id;
        UsedInCar = usedInCar;
        PositionID = positionID;
        IsNew = isNew;
    }

    public CarPartId Id { get; private set; }

    public CarPartCategory Category
    {
        get { return CarPartsManager.GetCategory(Id); }
    }

    public CarPartsManager.CarPartInfo Info
    {
        // Looks the info up on every read; when config has none, it logs a warning and gives null.
        get { return CarPartsManager.Instance.GetCarPartInfo(Id, true); }
    }

    public CarId UsedInCar { get; private set; }

    public int PositionID { get; private set; }

    public bool IsNew { get; private set; }

    /// <summary>
    /// Mounting clears the new mark but raises no event; CarPartsManager.EquipPart raises
    /// PartsChanged after calling this.
    /// </summary>
    public void SetCar(CarId car, int positionID)
    {
        UsedInCar = car;
        PositionID = positionID;
        IsNew = false;
    }

    /// <summary>
    /// Unlike SetCar, freeing a part raises PartsChanged itself.
    /// </summary>
    public void SetNoCar()
    {
        UsedInCar = CarId.None;
        PositionID = NoPosition;
        CarPartsManager.Instance.RaisePartsChanged();
    }

    public void RenoveNew()
    {
        IsNew = false;
    }
}
