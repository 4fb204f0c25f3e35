/*
 * Converts between isometric map coordinates and world positions for 160 by 80 tiles, and answers
 * neighbour questions on the map grid. The static constructor stores the eight neighbour offsets
 * in a fixed rotational order, and the clockwise and counterclockwise helpers step through that
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class TileUtils
{
    public const int TileHeight = 80;
    public const int TileWidth = 160;
    public static readonly List<Vector2> NeighbourOffsetsClockwise;

    public static Vector2 Map2RealCoords(Vector2 coord)
    {
        // Example: map (1,0) gives x = 1*160/2 = 80, y = 1*80/2 = 40, and (1,1) gives (0, 80), so
        // raising either map axis moves up the screen.
        float x = (coord.x - coord.y) * TileWidth / 2;
        float y = (coord.x + coord.y) * TileHeight / 2;
        return new Vector2(x, y);
    }

    public static Vector2 RealCoordsToMap(Camera mainCamera, Vector2 screenPos)
    {
        var wp = mainCamera.ScreenToWorldPoint(screenPos);
        // Inverse of Map2RealCoords, dividing by full tile sizes: world (80,40) gives ix = 0.5 +
        // 0.5 = 1 and iy = 0.5 - 0.5 = 0.
        float ym2 = wp.y / TileHeight;
        float xd2 = wp.x / TileWidth;
        float ix = ym2 + xd2;
        float iy = ym2 - xd2;
        // The int cast truncates toward zero, so negative values are lowered by one first; -0.3
        // becomes -1.3 and then -1 instead of 0.
        if (ix < 0)
            ix--;
        if (iy < 0)
            iy--;
        return new Vector2((int) ix, (int) iy);
    }

    public static Vector2 GetUpLeftCoord(Vector2 fromCoord)
    {
        return fromCoord + new Vector2(0, +1);
    }

    public static Vector2 GetUpRightCoord(Vector2 fromCoord)
    {
        return fromCoord + new Vector2(+1, 0);
    }

    public static Vector2 GetDownLeftCoord(Vector2 fromCoord)
    {
        return fromCoord + new Vector2(-1, 0);
    }

    public static Vector2 GetDownRightCoord(Vector2 fromCoord)
    {
        return fromCoord + new Vector2(0, -1);
    }

    static TileUtils()
    {
        var neighbour = new List<Vector2>();
        neighbour.Add(new Vector2(+1, 0));
        neighbour.Add(new Vector2(+1, -1));
        neighbour.Add(new Vector2(0, -1));
        neighbour.Add(new Vector2(-1, -1));
        neighbour.Add(new Vector2(-1, 0));
        neighbour.Add(new Vector2(-1, +1));
        neighbour.Add(new Vector2(0, +1));
        neighbour.Add(new Vector2(+1, +1));

        NeighbourOffsetsClockwise = neighbour;
    }

    public static Vector2 GetNextClockwiseOffset(Vector2 offset)
    {
        return GetNextOffset(offset, true);
    }

    public static Vector2 GetNextCounterclockwiseOffset(Vector2 offset)
    {
        return GetNextOffset(offset, false);
    }

    private static Vector2 GetNextOffset(Vector2 offset, bool isClockwise)
    {
        // Only the eight offsets with components in -1..1, other than zero, are accepted; anything
        // else throws.
        if (offset == Vector2.zero || Math.Abs(offset.x) > 1 || Math.Abs(offset.y) > 1)
            throw new InvalidOperationException();

        int index = NeighbourOffsetsClockwise.FindIndex(v => v == offset);
        int nextIndex;
        if (isClockwise)
            nextIndex = (index + 1) % NeighbourOffsetsClockwise.Count;
        else
            nextIndex = index == 0 ? NeighbourOffsetsClockwise.Count - 1 : index - 1;

        return NeighbourOffsetsClockwise[nextIndex];
    }

    public static bool AreSideNeighbours(Vector2 coord1, Vector2 coord2)
    {
        if (coord1 == coord2)
            return false;
        // Exactly one step on exactly one axis: (2,3) and (3,3) qualify, the diagonal (3,4) sums
        // to 2 and does not.
        return Math.Abs(coord1.x - coord2.x) + Math.Abs(coord1.y - coord2.y) == 1;
    }

    public static bool AreNeighbours(Vector2 coord1, Vector2 coord2)
    {
        if (coord1 == coord2)
            return false;
        // Diagonals count as well: any other cell within one step on both axes.
        return Math.Abs(coord1.x - coord2.x) <= 1 && Math.Abs(coord1.y - coord2.y) <= 1;
    }
}
