/*
 * Scales and adds Unity Matrix4x4 values element by element and returns new matrices.
 */
using UnityEngine;

/// <summary>
/// Class for operations with Unity's Matrix4x4
/// </summary>
public static class MatrixUtils
{
    public static Matrix4x4 Mul(float k, Matrix4x4 matrix)
    {
        Matrix4x4 res = new Matrix4x4();
        // The single-index indexer covers all 16 elements, so the order of rows and columns
        // doesn't matter here.
        for (int i = 0; i < 16; i++)
        {
            res[i] = matrix[i] * k;
        }

        return res;
    }

    public static Matrix4x4 Sum(Matrix4x4 m1, Matrix4x4 m2)
    {
        Matrix4x4 res = new Matrix4x4();
        for (int i = 0; i < 16; i++)
        {
            res[i] = m1[i] + m2[i];
        }

        return res;
    }
}
