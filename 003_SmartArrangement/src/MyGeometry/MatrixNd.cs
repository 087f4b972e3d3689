/*
 * Dense m-by-n matrix of doubles stored row-major in one array. It has constructors from sparse
 * matrices or from column vectors, matrix-vector and matrix-matrix products, a transpose, and
 * conversion of its top-left block to fixed 3x3 or 2x2 types.
 */
using System;
using System.Collections.Generic;
using MyGeometry;

namespace MyGeometry
{
    /// <summary>
    /// To support simple vector and matrix computations, useful in least square related operations
    /// </summary>
    public class MatrixNd
    {
        int m, n;
        /// <summary>
        /// e holds entry (row, column) at row * n + column, and the indexer relies on this layout.
        /// </summary>
        double[] e;
        public MatrixNd(int m, int n)
        {
            this.m = m;
            this.n = n;
            e = new double[m * n];
            for (int k = 0; k < m * n; k++) e[k] = 0;
        }

        /// <summary>
        /// Copies a sparse matrix. offset advances by n per row, so Rows must yield the rows in
        /// order from row 0, and each element's j must be below ColumnSize.
        /// </summary>
        public MatrixNd(SparseMatrix right) : this(right.RowSize, right.ColumnSize)
        {
            int offset = 0;
            foreach (List<SparseMatrix.Element> row in right.Rows)
            {
                foreach (SparseMatrix.Element v in row)
                    e[offset + v.j] = v.value;
                offset += n;
            }
        }

        /// <summary>
        /// Builds the transpose of a sparse matrix: each column of right becomes a row here, with
        /// the element's row index i as the column. The bool is never read and only selects this
        /// overload.
        /// </summary>
        public MatrixNd(SparseMatrix right, bool transpose) : this(right.ColumnSize, right.RowSize)
        {
            int offset = 0;
            foreach (List<SparseMatrix.Element> column in right.Columns)
            {
                foreach (SparseMatrix.Element v in column)
                    e[offset + v.i] = v.value;
                offset += n;
            }
        }

        /// <summary>
        /// Puts each vector in as a column of a 3-row matrix. Example: (1,2,3) and (4,5,6) give the
        /// rows [1,4], [2,5] and [3,6].
        /// </summary>
        public MatrixNd(Vector3d[] v)
        {
            m = 3;
            n = v.Length;
            e = new double[m * n];
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    this[i, j] = v[j][i];
                }
            }
        }

        public double this[int row, int column]
        {
            get { return e[row * n + column]; }
            set { e[row * n + column] = value; }
        }

        public int RowSize
        {
            get { return m; }
        }

        public int ColumnSize
        {
            get { return n; }
        }

        /// <summary>
        /// Computes xOut = this * xIn. Arrays longer than needed are accepted and their extra
        /// entries are ignored; shorter arrays throw ArgumentException.
        /// </summary>
        public void Multiply(double[] xIn, double[] xOut)
        {
            if (xIn.Length < n || xOut.Length < m)
                throw new ArgumentException();

            for (int i = 0, index = 0; i < m; i++, index += n)
            {
                double v = 0;
                for (int j = 0; j < n; j++)
                    v += e[index + j] * xIn[j];
                xOut[i] = v;
            }
        }

        /// <summary>
        /// Plain triple-loop product. The result starts zeroed by its constructor, so +=
        /// accumulates each dot product. Throws ArgumentException when the inner sizes differ.
        /// </summary>
        public MatrixNd Mul(MatrixNd right)
        {
            if (right.RowSize != ColumnSize)
                throw new ArgumentException();
            int nclm = right.ColumnSize;

            MatrixNd result = new MatrixNd(m, nclm);
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < nclm; j++)
                {
                    for (int k = 0; k < n; k++)
                    {
                        result[i, j] += this[i, k] * right[k, j];
                    }
                }
            }
            return result;
        }

        public MatrixNd Transpose()
        {
            MatrixNd result = new MatrixNd(n, m);
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    result[j, i] = this[i, j];
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the top-left 3x3 block in row-major order into res[0] to res[8]. The matrix needs
        /// at least 3 rows and 3 columns.
        /// </summary>
        public Matrix3d ToMatrix3D()
        {
            Matrix3d res = new Matrix3d();
            res[0] = this[0, 0];
            res[1] = this[0, 1];
            res[2] = this[0, 2];
            res[3] = this[1, 0];
            res[4] = this[1, 1];
            res[5] = this[1, 2];
            res[6] = this[2, 0];
            res[7] = this[2, 1];
            res[8] = this[2, 2];
            return res;
        }

        /// <summary>
        /// Same as ToMatrix3D for the top-left 2x2 block, so the matrix needs at least 2 rows and 2
        /// columns.
        /// </summary>
        public Matrix2d ToMatrix2D()
        {
            return new Matrix2d(this[0, 0], this[0, 1], this[1, 0], this[1, 1]);
        }
    }
}
