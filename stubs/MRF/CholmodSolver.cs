// Stand-in for the native CHOLMOD wrapper MyCholmodSolver.CholmodSolver: only the members this program calls.
// Solves the (least-squares) system A x = b it is fed, through MathNet.Numerics (SVD pseudo-inverse).
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace MyCholmodSolver
{
    public unsafe class CholmodSolver
    {
        Matrix<double> a;
        Svd<double> svd;
        double[] b;
        int bColumns;

        /// <summary>Starts an all-zero rows x cols matrix A.</summary>
        public void InitializeMatrixA(int rows, int cols)
        {
            a = Matrix<double>.Build.Dense(rows, cols);
            svd = null;
        }

        /// <summary>Adds value to A[row, col].</summary>
        public void Add_Coef(int row, int col, double value)
        {
            a[row, col] += value;
        }

        /// <summary>Ends the assembly of A (nothing left to do here).</summary>
        public void InitializeSolver()
        {
            if (a == null) throw new InvalidOperationException("InitializeMatrixA was not called.");
        }

        /// <summary>Accepted; the result does not depend on it.</summary>
        public void SetFinalPack(int pack)
        {
        }

        /// <summary>Factorises A.</summary>
        public void Factorize()
        {
            if (a == null) throw new InvalidOperationException("InitializeMatrixA was not called.");
            svd = a.Svd(true);
        }

        /// <summary>Copies the right-hand side b (rows x cols, column after column) out of the pointer.</summary>
        public void InitializeMatrixB(double* values, int rows, int cols)
        {
            if (a != null && rows != a.RowCount) throw new ArgumentException("b has a different row count than A");
            b = new double[rows * cols];
            for (int i = 0; i < b.Length; i++) b[i] = values[i];
            bColumns = cols;
        }

        /// <summary>Writes the least-squares solution x of A x = b (A.ColumnCount entries per right-hand
        /// side column, column after column; minimum-norm where A is rank deficient). The flag is accepted
        /// and does not change the result.</summary>
        public void Linear_Solve(double* x, bool flag)
        {
            if (b == null) throw new InvalidOperationException("InitializeMatrixB was not called.");
            if (svd == null) Factorize();
            int m = a.RowCount, n = a.ColumnCount, k = Math.Min(m, n);
            var s = svd.S;
            double tol = Math.Max(m, n) * (k > 0 ? s[0] : 0) * 1e-15;
            for (int c = 0; c < bColumns; c++)
            {
                // x = V * diag(1/s) * U^T * b, small singular values dropped
                var coef = new double[k];
                for (int i = 0; i < k; i++)
                {
                    if (s[i] <= tol) continue;
                    double dot = 0;
                    for (int r = 0; r < m; r++) dot += svd.U[r, i] * b[c * m + r];
                    coef[i] = dot / s[i];
                }
                for (int j = 0; j < n; j++)
                {
                    double v = 0;
                    for (int i = 0; i < k; i++) v += svd.VT[i, j] * coef[i];
                    x[c * n + j] = v;
                }
            }
        }

        /// <summary>Frees the matrices.</summary>
        public void Release()
        {
            a = null;
            svd = null;
            b = null;
        }
    }
}
