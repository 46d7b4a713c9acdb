/*
 * Adds two 4x4 matrices element by element and scales each element of one by a factor; both return
 * a new matrix and leave their arguments unchanged, as Matrix4x4 is passed by value.
 */
using UnityEngine;

// Element-wise matrix arithmetic that Matrix4x4 lacks (HueShader builds its rotation matrices with it).
public static class MatrixUtils
{
    public static Matrix4x4 Sum(Matrix4x4 a, Matrix4x4 b)
    {
        // Starts all zeros; the loops overwrite all sixteen elements.
        var result = new Matrix4x4();
        for (int row = 0; row < 4; row++)
        {
            for (int column = 0; column < 4; column++)
            {
                result[row, column] = a[row, column] + b[row, column];
            }
        }
        return result;
    }

    public static Matrix4x4 Mul(float factor, Matrix4x4 m)
    {
        var result = new Matrix4x4();
        for (int row = 0; row < 4; row++)
        {
            for (int column = 0; column < 4; column++)
            {
                result[row, column] = factor * m[row, column];
            }
        }
        return result;
    }
}
