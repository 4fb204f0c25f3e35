using UnityEngine;

// A place on the bus where a part of one category is mounted, at its coordinates in the bus skin.
public class CarPartPosition
{
    public CarPartPosition(int id, CarPartCategory category, Vector2 coords)
    {
        Id = id;
        Category = category;
        Coords = coords;
    }

    public int Id { get; private set; }

    public CarPartCategory Category { get; private set; }

    public Vector2 Coords { get; private set; }
}
