/*
 * Stores a float matrix, inverts it by Gauss-Jordan elimination in double precision, and applies
 * it to a vector with Transform. This lets A x = b be solved as A.Inverse().Transform(b).
 */
using System;

// Square float matrix for the closed spline system of natural_spline_t.
public class Matrix
{
    float[,] m;

    public int Rows { get { return m.GetLength(0); } }
    public int Cols { get { return m.GetLength(1); } }

    public Matrix(int rows, int cols)
    {
        m = new float[rows, cols];
    }

    public float this[int row, int col]
    {
        get { return m[row, col]; }
        set { m[row, col] = value; }
    }

    // Gauss-Jordan elimination with partial pivoting.
    public Matrix Inverse()
    {
        int n = Rows;
        // The identity is placed in the right half. Once the left half is reduced to the identity,
        // the right half holds the inverse: for [[2]], the row [2 | 1] becomes [1 | 0.5]. Only
        // Rows is read, so the matrix is treated as square.
        double[,] a = new double[n, 2 * n];
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < n; j++)
                a[i, j] = m[i, j];
            a[i, n + i] = 1.0;
        }
        for (int c = 0; c < n; c++)
        {
            // The row with the largest absolute value in column c becomes the pivot, which keeps
            // rounding small. An exact zero there means every remaining entry in the column is
            // zero, so there is no inverse.
            int p = c;
            for (int r = c + 1; r < n; r++)
                if (Math.Abs(a[r, c]) > Math.Abs(a[p, c]))
                    p = r;
            if (a[p, c] == 0.0)
                throw new InvalidOperationException("Matrix is singular");
            for (int j = 0; j < 2 * n; j++)
            {
                double tmp = a[c, j]; a[c, j] = a[p, j]; a[p, j] = tmp;
            }
            double d = a[c, c];
            for (int j = 0; j < 2 * n; j++)
                a[c, j] /= d;
            for (int r = 0; r < n; r++)
            {
                if (r == c || a[r, c] == 0.0)
                    continue;
                double f = a[r, c];
                for (int j = 0; j < 2 * n; j++)
                    a[r, j] -= f * a[c, j];
            }
        }
        Matrix inv = new Matrix(n, n);
        for (int i = 0; i < n; i++)
            for (int j = 0; j < n; j++)
                inv[i, j] = (float)a[i, n + j];
        return inv;
    }

    public float[] Transform(float[] v)
    {
        float[] r = new float[Rows];
        for (int i = 0; i < Rows; i++)
            for (int j = 0; j < Cols; j++)
                r[i] += m[i, j] * v[j];
        return r;
    }
}
