/*
 * A 3x3 double matrix stored flat in row-major order, with element access by flat index or by
 * (row, column). It provides a transpose, a cofactor determinant, an adjugate inverse, a
 * matrix-vector product, a sum, and Jacobi iteration that finds the eigenvector of the smallest
 * eigenvalue of a symmetric matrix.
 */
using System;

namespace MyGeometry
{
    /// <summary>
    /// A 3x3 matrix stored row by row; the three-vector constructor takes columns.
    /// </summary>
    public class Matrix3d
    {
        /// <summary>
        /// Element (r, c) is e[r*3 + c]; for example, (1, 2) is e[5].
        /// </summary>
        private double[] e = new double[9];

        public Matrix3d() { }

        public Matrix3d(Matrix3d m)
        {
            // Copies the values, so the two matrices share no storage.
            m.e.CopyTo(e, 0);
        }

        /// <summary>
        /// Nine values row by row.
        /// </summary>
        public Matrix3d(double[] values)
        {
            // Array.Copy throws if values holds fewer than nine entries; any entries after the
            // ninth are ignored.
            Array.Copy(values, e, 9);
        }

        /// <summary>
        /// Each vector fills a column, so the matrix times (x, y, z) gives c0*x + c1*y + c2*z.
        /// </summary>
        public Matrix3d(Vector3d c0, Vector3d c1, Vector3d c2)
        {
            for (int i = 0; i < 3; i++)
            {
                this[i, 0] = c0[i];
                this[i, 1] = c1[i];
                this[i, 2] = c2[i];
            }
        }

        /// <summary>
        /// Flat row-major index from 0 to 8, as used by operator +.
        /// </summary>
        public double this[int index]
        {
            get { return e[index]; }
            set { e[index] = value; }
        }

        public double this[int row, int column]
        {
            get { return e[row * 3 + column]; }
            set { e[row * 3 + column] = value; }
        }

        public Matrix3d Transpose()
        {
            Matrix3d m = new Matrix3d();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    m[i, j] = this[j, i];
            return m;
        }

        /// <summary>
        /// Cofactor expansion along the first row; e[3..5] is the second row and e[6..8] the third.
        /// </summary>
        public double Determinant()
        {
            return e[0] * (e[4] * e[8] - e[5] * e[7])
                 - e[1] * (e[3] * e[8] - e[5] * e[6])
                 + e[2] * (e[3] * e[7] - e[4] * e[6]);
        }

        public Matrix3d Inverse()
        {
            double det = Determinant();
            Matrix3d m = new Matrix3d();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    int r0 = (j + 1) % 3, r1 = (j + 2) % 3, c0 = (i + 1) % 3, c1 = (i + 2) % 3;
                    // Adjugate over determinant. Entry (i, j) is the minor of rows j+1, j+2 and
                    // columns i+1, i+2, taken mod 3, and the cyclic order supplies the sign. For
                    // example, (0, 0) is (e[4]*e[8] - e[5]*e[7]) / det. A zero determinant gives
                    // infinite or NaN entries.
                    m[i, j] = (this[r0, c0] * this[r1, c1] - this[r0, c1] * this[r1, c0]) / det;
                }
            return m;
        }

        /// <summary>
        /// The eigenvector of the smallest eigenvalue of this symmetric matrix (Jacobi rotations).
        /// </summary>
        public Vector3d SmallestEigenVector()
        {
            // The array a is a working copy, and v starts as the identity and collects the
            // rotations.
            double[,] a = new double[3, 3];
            double[,] v = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                v[i, i] = 1;
                for (int j = 0; j < 3; j++)
                    a[i, j] = this[i, j];
            }
            // Runs at most 50 sweeps and stops once the absolute off-diagonal sum falls below
            // 1e-15.
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
                if (off < 1e-15)
                    break;
                // Visits the pairs (0,1), (0,2) and (1,2); only the upper triangle decides the
                // rotations.
                for (int p = 0; p < 2; p++)
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (a[p, q] == 0)
                            continue;
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        // t is the smaller-magnitude root of t² + 2·theta·t - 1 = 0, the rotation
                        // tangent that zeroes a[p,q]. Math.Sign(0) returns 0, so theta 0 is forced
                        // to t = 1, a 45° turn.
                        double t = Math.Sign(theta == 0 ? 1 : theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
                        // The column pass and then the row pass form Jᵀ·A·J, which keeps a
                        // symmetric.
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = c * akp - s * akq;
                            a[k, q] = s * akp + c * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = c * apk - s * aqk;
                            a[q, k] = s * apk + c * aqk;
                        }
                        // v receives the same column rotations, so its column k is the eigenvector
                        // belonging to a[k,k].
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = c * vkp - s * vkq;
                            v[k, q] = s * vkp + c * vkq;
                        }
                    }
            }
            // The smallest diagonal entry picks the column. It is unit length up to rounding,
            // because rotations keep v orthogonal.
            int min = 0;
            for (int i = 1; i < 3; i++)
                if (a[i, i] < a[min, min])
                    min = i;
            return new Vector3d(v[0, min], v[1, min], v[2, min]);
        }

        public static Vector3d operator *(Matrix3d m, Vector3d v)
        {
            return new Vector3d(
                m[0, 0] * v.x + m[0, 1] * v.y + m[0, 2] * v.z,
                m[1, 0] * v.x + m[1, 1] * v.y + m[1, 2] * v.z,
                m[2, 0] * v.x + m[2, 1] * v.y + m[2, 2] * v.z);
        }

        public static Matrix3d operator +(Matrix3d a, Matrix3d b)
        {
            Matrix3d m = new Matrix3d();
            for (int i = 0; i < 9; i++)
                m[i] = a[i] + b[i];
            return m;
        }
    }
}
