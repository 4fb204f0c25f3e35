/*
 * Holds a copy of another bounds moved by a shift: x moves Left and Right, y moves Front and Back,
 * so Left 5 with shift (3, 1) gives 8.
 */
using UnityEngine;

public class BoundsDummy : IBounds
{
    public BoundsDummy()
    {
        
    }

    public float Left { get; private set; }
    public float Right { get; private set; }
    public float Front { get; private set; }
    public float Back { get; private set; }

    public void Set(IBounds copyFrom, Vector2 shift)
    {
        Left = copyFrom.Left + shift.x;
        Right = copyFrom.Right + shift.x;

        Front = copyFrom.Front + shift.y;
        Back = copyFrom.Back + shift.y;
    }
}
