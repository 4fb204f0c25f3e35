/*
 * Vector helpers: quarter-turn rotations of a 2D vector, e.g. (1, 0) goes to (0, -1) clockwise and
 * (0, 1) counterclockwise, and parsing of space-separated text into a Vector3.
 */
using System.Globalization;
using UnityEngine;

public static class VectorExtensions
{
    public static Vector2 Rotate90DegreesClockwise(this Vector2 vector)
    {
        return new Vector2(vector.y, -vector.x);
    }

    public static Vector2 Rotate90DegreesCounterclockwise(this Vector2 vector)
    {
        return new Vector2(-vector.y, vector.x);
    }

    /// <summary>
    /// Reads the first three tokens with invariant culture, so "1.5 2 -3" parses on any locale;
    /// extra tokens are ignored, fewer than three throw.
    /// </summary>
    public static Vector3 Parse(string str)
    {
        var arr = str.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

        var x = System.Convert.ToSingle(arr[0], CultureInfo.InvariantCulture);
        var y = System.Convert.ToSingle(arr[1], CultureInfo.InvariantCulture);
        var z = System.Convert.ToSingle(arr[2], CultureInfo.InvariantCulture);

        return new Vector3(x, y, z);
    }
}
