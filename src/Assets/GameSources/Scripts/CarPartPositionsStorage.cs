/*
 * Holds a list of mount places and finds one by id. The static Default set is the bus layout, and
 * CarPartsManager reads it to mount the start wheels.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The places for parts on the bus: the eight windows along its side, the step, the tube, the top pipe and the wheels.
public class CarPartPositionsStorage
{
    /// <summary>
    /// Ids run from 2 to 13, one per place. The windows sit 32 units apart at height 22, from x
    /// -128 to 96.
    /// </summary>
    public static readonly CarPartPositionsStorage Default = new CarPartPositionsStorage(new[]
    {
        new CarPartPosition(2, CarPartCategory.Window, new Vector2(-128f, 22f)),
        new CarPartPosition(3, CarPartCategory.Window, new Vector2(-96f, 22f)),
        new CarPartPosition(4, CarPartCategory.Window, new Vector2(-64f, 22f)),
        new CarPartPosition(5, CarPartCategory.Window, new Vector2(-32f, 22f)),
        new CarPartPosition(6, CarPartCategory.Window, new Vector2(0f, 22f)),
        new CarPartPosition(7, CarPartCategory.Window, new Vector2(32f, 22f)),
        new CarPartPosition(8, CarPartCategory.Window, new Vector2(64f, 22f)),
        new CarPartPosition(9, CarPartCategory.Window, new Vector2(96f, 22f)),
        new CarPartPosition(10, CarPartCategory.Step, new Vector2(112f, -44f)),
        new CarPartPosition(11, CarPartCategory.Tube, new Vector2(-140f, -36f)),
        new CarPartPosition(12, CarPartCategory.TopPipe, new Vector2(-110f, 62f)),
        new CarPartPosition(13, CarPartCategory.BusWheels, new Vector2(0f, -52f)),
    });

    private readonly List<CarPartPosition> positions;

    public CarPartPositionsStorage(IEnumerable<CarPartPosition> positions)
    {
        // ToList copies the sequence, so later changes to the caller's collection don't reach the
        // storage.
        this.positions = positions.ToList();
    }

    public IEnumerable<CarPartPosition> Positions
    {
        get { return positions; }
    }

    public CarPartPosition GetPosition(int id)
    {
        // Gives null for an id that has no place; if ids repeat, the first one in the list wins.
        return positions.FirstOrDefault(p => p.Id == id);
    }
}
