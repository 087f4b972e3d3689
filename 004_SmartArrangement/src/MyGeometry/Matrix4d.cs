/*
 * A 4x4 double matrix stored flat in row-major order, acting on column vectors. It provides
 * scaling, translation and axis-angle rotation factories, a Gauss-Jordan inverse, products with
 * matrices, vectors and scalars, and conversion to and from Matrix3d.
 */
using System;

namespace MyGeometry
{
    /// <summary>
    /// A 4x4 matrix stored row by row; vectors multiply as columns, so translation lives in
    /// column 3. OpenGL wants column-major values: callers upload Transpose().ToArray().
    /// </summary>
    public class Matrix4d
    {
        /// <summary>
        /// Element (r, c) is e[r*4 + c], so translation occupies e[3], e[7] and e[11].
        /// </summary>
        private double[] e = new double[16];

        public Matrix4d() { }

        /// <summary>
        /// Embeds m in the upper-left 3x3; the rest stays zero.
        /// </summary>
        public Matrix4d(Matrix3d m)
        {
            // (3, 3) stays 0 too, so a point with w = 1 comes out with w = 0 unless the caller
            // sets it.
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    this[i, j] = m[i, j];
        }

        public double this[int row, int column]
        {
            get { return e[row * 4 + column]; }
            set { e[row * 4 + column] = value; }
        }

        public static Matrix4d IdentityMatrix()
        {
            return ScalingMatrix(1, 1, 1);
        }

        public static Matrix4d ScalingMatrix(double sx, double sy, double sz)
        {
            Matrix4d m = new Matrix4d();
            m[0, 0] = sx;
            m[1, 1] = sy;
            m[2, 2] = sz;
            m[3, 3] = 1;
            return m;
        }

        /// <summary>
        /// Because t sits in column 3, m * (x, y, z, 1) adds t, while a vector with w = 0 is not
        /// moved.
        /// </summary>
        public static Matrix4d TranslationMatrix(Vector3d t)
        {
            Matrix4d m = IdentityMatrix();
            m[0, 3] = t.x;
            m[1, 3] = t.y;
            m[2, 3] = t.z;
            return m;
        }

        /// <summary>
        /// Rotation by angle radians about the unit axis (right-hand rule).
        /// </summary>
        public static Matrix4d RotationMatrix(Vector3d axis, double angle)
        {
            // Rodrigues' formula with t = 1 - cos. For example, axis (0,0,1) and angle π/2 give
            // m[1,0] = 1 and m[0,1] = -1, mapping (1,0,0) to (0,1,0).
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = axis.x, y = axis.y, z = axis.z;
            Matrix4d m = IdentityMatrix();
            m[0, 0] = t * x * x + c; m[0, 1] = t * x * y - s * z; m[0, 2] = t * x * z + s * y;
            m[1, 0] = t * x * y + s * z; m[1, 1] = t * y * y + c; m[1, 2] = t * y * z - s * x;
            m[2, 0] = t * x * z - s * y; m[2, 1] = t * y * z + s * x; m[2, 2] = t * z * z + c;
            return m;
        }

        public double[] ToArray()
        {
            // Returns a copy in row-major order, so changes to it leave the matrix as it is.
            return (double[])e.Clone();
        }

        /// <summary>
        /// Keeps the upper-left 3x3 and drops translation and row 3.
        /// </summary>
        public Matrix3d ToMatrix3d()
        {
            Matrix3d m = new Matrix3d();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    m[i, j] = this[i, j];
            return m;
        }

        public Matrix4d Transpose()
        {
            Matrix4d m = new Matrix4d();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    m[i, j] = this[j, i];
            return m;
        }

        /// <summary>
        /// General inverse by Gauss-Jordan elimination with partial pivoting.
        /// </summary>
        public Matrix4d Inverse()
        {
            // Builds the augmented 4x8 matrix [A | I].
            double[,] a = new double[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                    a[i, j] = this[i, j];
                a[i, i + 4] = 1;
            }
            for (int col = 0; col < 4; col++)
            {
                // Partial pivoting: takes the largest |a[r,col]| at or below col and swaps whole
                // rows.
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
                        pivot = r;
                for (int j = 0; j < 8; j++)
                {
                    double tmp = a[col, j]; a[col, j] = a[pivot, j]; a[pivot, j] = tmp;
                }
                // For a singular matrix the pivot can be 0, and dividing then yields infinities or
                // NaN rather than an exception.
                double p = a[col, col];
                for (int j = 0; j < 8; j++)
                    a[col, j] /= p;
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    double f = a[r, col];
                    for (int j = 0; j < 8; j++)
                        a[r, j] -= f * a[col, j];
                }
            }
            Matrix4d m = new Matrix4d();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    m[i, j] = a[i, j + 4];
            return m;
        }

        /// <summary>
        /// With column vectors, (a * b) * v applies b first and then a.
        /// </summary>
        public static Matrix4d operator *(Matrix4d a, Matrix4d b)
        {
            Matrix4d m = new Matrix4d();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        m[i, j] += a[i, k] * b[k, j];
            return m;
        }

        /// <summary>
        /// w is passed through with no perspective divide.
        /// </summary>
        public static Vector4d operator *(Matrix4d m, Vector4d v)
        {
            double[] r = new double[4];
            for (int i = 0; i < 4; i++)
                r[i] = m[i, 0] * v.x + m[i, 1] * v.y + m[i, 2] * v.z + m[i, 3] * v.w;
            return new Vector4d(r[0], r[1], r[2], r[3]);
        }

        /// <summary>
        /// Scales every element, including row 3 and the translation column.
        /// </summary>
        public static Matrix4d operator *(Matrix4d a, double s)
        {
            Matrix4d m = new Matrix4d();
            for (int i = 0; i < 16; i++)
                m.e[i] = a.e[i] * s;
            return m;
        }

        public static Matrix4d operator +(Matrix4d a, Matrix4d b)
        {
            Matrix4d m = new Matrix4d();
            for (int i = 0; i < 16; i++)
                m.e[i] = a.e[i] + b.e[i];
            return m;
        }
    }
}
