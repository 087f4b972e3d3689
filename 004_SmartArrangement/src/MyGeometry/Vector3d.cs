/*
 * Value type for 3D math: products, lengths, componentwise bounds, and conversions to and from 2D
 * vectors and arrays. Operators return new vectors, while the indexer setter and
 * HomogenousNormalize change the variable they are called on.
 */
using System;

namespace MyGeometry
{
    /// <summary>
    /// A 3D vector with public components; points, directions and colours all use it.
    /// </summary>
    public struct Vector3d
    {
        public double x, y, z;

        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3d(Vector3d v) : this(v.x, v.y, v.z) { }

        /// <summary>
        /// The 2D point is placed at z = 0.
        /// </summary>
        public Vector3d(Vector2d v) : this(v.x, v.y, 0) { }

        public Vector3d(Vector2d v, double z) : this(v.x, v.y, z) { }

        /// <summary>
        /// Reads arr[index], arr[index+1], arr[index+2]; index is a raw offset (3*i for vertex i).
        /// </summary>
        public Vector3d(double[] arr, int index) : this(arr[index], arr[index + 1], arr[index + 2]) { }

        public double this[int index]
        {
            // Indices other than 0 and 1 read and write z, so index 3 does not throw.
            get { return index == 0 ? x : (index == 1 ? y : z); }
            set
            {
                if (index == 0) x = value;
                else if (index == 1) y = value;
                else z = value;
            }
        }

        public double Dot(Vector3d v)
        {
            return x * v.x + y * v.y + z * v.z;
        }

        public Vector3d Cross(Vector3d v)
        {
            // Right-handed: (1, 0, 0) crossed with (0, 1, 0) gives (0, 0, 1), and swapping the
            // operands flips the sign.
            return new Vector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
        }

        public double Length()
        {
            return Math.Sqrt(SquareLength());
        }

        public double SquareLength()
        {
            return x * x + y * y + z * z;
        }

        public Vector3d Normalize()
        {
            // A zero vector comes back with all components NaN.
            return this / Length();
        }

        /// <summary>
        /// Divides by z in place and returns the result.
        /// </summary>
        public Vector3d HomogenousNormalize()
        {
            // For example, (4, 6, 2) becomes (2, 3, 1); a z of zero leaves infinite or NaN
            // components.
            x /= z;
            y /= z;
            z = 1;
            return this;
        }

        /// <summary>
        /// The outer product this * v^T.
        /// </summary>
        public Matrix3d OuterCross(Vector3d v)
        {
            Matrix3d m = new Matrix3d();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    m[i, j] = this[i] * v[j];
            return m;
        }

        public Vector2d ToVector2d()
        {
            // Drops z without dividing by it; XY gives the same result.
            return new Vector2d(x, y);
        }

        public Vector2d XY()
        {
            return new Vector2d(x, y);
        }

        public double[] ToArray()
        {
            // A new three-element array is made on each call, so changing it leaves the vector
            // alone.
            return new double[] { x, y, z };
        }

        public static Vector3d Min(Vector3d a, Vector3d b)
        {
            // Componentwise: Min((1, 5, 2), (3, 0, 4)) is (1, 0, 2).
            return new Vector3d(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        }

        public static Vector3d Max(Vector3d a, Vector3d b)
        {
            return new Vector3d(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.x, -a.y, -a.z); }
        public static Vector3d operator *(Vector3d a, double s) { return new Vector3d(a.x * s, a.y * s, a.z * s); }
        public static Vector3d operator *(double s, Vector3d a) { return new Vector3d(a.x * s, a.y * s, a.z * s); }
        public static Vector3d operator /(Vector3d a, double s) { return new Vector3d(a.x / s, a.y / s, a.z / s); }

        public override string ToString()
        {
            return x + " " + y + " " + z;
        }
    }
}
