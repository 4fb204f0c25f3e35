/*
 * Overlap length of two 1D segments; a negative result is the gap. For example, [0,5] and [3,10]
 * give 2, and [0,2] and [5,8] give -3.
 */
using UnityEngine;

public static class UnitMath
{
    public static float GetIntersectionSizeOf2Segments(float seg1left, float seg1right, float seg2left, float seg2right)
    {
        float left = Mathf.Max(seg1left, seg2left);
        float right = Mathf.Min(seg1right, seg2right);
        return right - left;
    }
}
