/*
 * Represents a line in slope-intercept form, built from two points or from a point and a slope. It
 * tells whether a point is above, below or on the line by comparing the point's y with K * x + B.
 */
using UnityEngine;

/// <summary>
/// Описывает линию по формуле y = kx + b;
/// </summary>
public struct LineEquation
{
    public float K { get; private set; }
    public float B { get; private set; }

    public static LineEquation FromTwoPoints(Vector2 point1, Vector2 point2)
    {
        LineEquation lineEquation = new LineEquation();
        // Slope is rise over run. For (0,1) and (2,5), K = 4 / 2 = 2. If both points have the same
        // x, the float division by zero gives infinity or NaN.
        lineEquation.K = (point2.y - point1.y) / (point2.x - point1.x);
        // Solving y = Kx + B at point1 gives the intercept. In the example, 1 - 2 * 0 = 1.
        lineEquation.B = point1.y - lineEquation.K * point1.x;

        return lineEquation;
    }

    public static LineEquation FromPointAndAngleTangent(Vector2 point, float angleTangent)
    {
        LineEquation lineEquation = new LineEquation();
        lineEquation.K = angleTangent;
        lineEquation.B = point.y - lineEquation.K * point.x;

        return lineEquation;
    }

    public bool IsPointBelow(Vector2 point)
    {
        // The comparison is strict, so a point exactly on the line counts as neither below nor
        // above. The OrOnLine variants include it.
        return point.y < K * point.x + B;
    }

    public bool IsPointBelowOrOnLine(Vector2 point)
    {
        return point.y <= K * point.x + B;
    }

    public bool IsPointAbove(Vector2 point)
    {
        return point.y > K * point.x + B;
    }

    public bool IsPointAboveOrOnLine(Vector2 point)
    {
        return point.y >= K * point.x + B;
    }
}
