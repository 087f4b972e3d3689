// Stand-in for the Jitter physics engine (v1 API): Jitter.LinearMath.JVector and JMatrix, only the members
// this program's callers use, plus the little arithmetic the stand-in engine needs for itself (internal).
// Matrices follow Jitter's row-vector convention: a local offset v becomes v * M in world space.
using System;

namespace Jitter.LinearMath
{
    public struct JVector
    {
        public float X;
        public float Y;
        public float Z;

        public JVector(float x, float y, float z)
        {
            X = x; Y = y; Z = z;
        }

        /// <summary>The unit x axis.</summary>
        public static JVector Right { get { return new JVector(1f, 0f, 0f); } }

        public static JVector operator +(JVector a, JVector b)
        {
            return new JVector(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        internal static JVector Sub(JVector a, JVector b)
        {
            return new JVector(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        internal static JVector Scale(JVector a, float s)
        {
            return new JVector(a.X * s, a.Y * s, a.Z * s);
        }

        internal static float Dot(JVector a, JVector b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        internal float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        internal float this[int axis]
        {
            get { return axis == 0 ? X : axis == 1 ? Y : Z; }
            set { if (axis == 0) X = value; else if (axis == 1) Y = value; else Z = value; }
        }

        /// <summary>v * m (row vector times matrix).</summary>
        internal static JVector Transform(JVector v, JMatrix m)
        {
            return new JVector(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
        }

        /// <summary>v * transpose(m): the inverse of Transform for a rotation.</summary>
        internal static JVector TransposedTransform(JVector v, JMatrix m)
        {
            return new JVector(
                v.X * m.M11 + v.Y * m.M12 + v.Z * m.M13,
                v.X * m.M21 + v.Y * m.M22 + v.Z * m.M23,
                v.X * m.M31 + v.Y * m.M32 + v.Z * m.M33);
        }
    }

    public struct JMatrix
    {
        public float M11, M12, M13;
        public float M21, M22, M23;
        public float M31, M32, M33;

        internal static JMatrix Identity
        {
            get { JMatrix m = new JMatrix(); m.M11 = 1f; m.M22 = 1f; m.M33 = 1f; return m; }
        }

        /// <summary>|M[row, col]|, used to turn a local box into a world axis-aligned box.</summary>
        internal float AbsAt(int row, int col)
        {
            float v;
            switch (row * 3 + col)
            {
                case 0: v = M11; break; case 1: v = M12; break; case 2: v = M13; break;
                case 3: v = M21; break; case 4: v = M22; break; case 5: v = M23; break;
                case 6: v = M31; break; case 7: v = M32; break; default: v = M33; break;
            }
            return Math.Abs(v);
        }
    }
}
