// Stand-in for the Jitter demo's JitterDemo.Conversion helper (XNA <-> Jitter). Both libraries use row
// vectors, so the 3x3 rotation part is copied as it is.
using Jitter.LinearMath;
using Microsoft.Xna.Framework;

namespace JitterDemo
{
    public static class Conversion
    {
        public static JVector ToJitterVector(Vector3 vector)
        {
            return new JVector(vector.X, vector.Y, vector.Z);
        }

        public static JMatrix ToJitterMatrix(Matrix matrix)
        {
            return new JMatrix
            {
                M11 = matrix.M11, M12 = matrix.M12, M13 = matrix.M13,
                M21 = matrix.M21, M22 = matrix.M22, M23 = matrix.M23,
                M31 = matrix.M31, M32 = matrix.M32, M33 = matrix.M33
            };
        }
    }
}
