using Jitter.LinearMath;
using MyGeometry;

namespace SmartArrangement
{
    /// <summary>
    /// Converts between the physics engine's types and MyGeometry's. Jitter multiplies row
    /// vectors (v * M) and MyGeometry column vectors (M * v), so matrices cross transposed.
    /// </summary>
    public static class ZConversion
    {
        public static JVector ToJitterVector(Vector3d v)
        {
            return new JVector((float)v.x, (float)v.y, (float)v.z);
        }

        public static Vector3d JVectorToVector3d(JVector v)
        {
            return new Vector3d(v.X, v.Y, v.Z);
        }

        public static JMatrix ToJitterMatrix(Matrix3d m)
        {
            JMatrix j = new JMatrix();
            j.M11 = (float)m[0, 0]; j.M12 = (float)m[1, 0]; j.M13 = (float)m[2, 0];
            j.M21 = (float)m[0, 1]; j.M22 = (float)m[1, 1]; j.M23 = (float)m[2, 1];
            j.M31 = (float)m[0, 2]; j.M32 = (float)m[1, 2]; j.M33 = (float)m[2, 2];
            return j;
        }

        public static Matrix4d JMatrixToMatrix4d(JMatrix j)
        {
            Matrix4d m = Matrix4d.IdentityMatrix();
            m[0, 0] = j.M11; m[1, 0] = j.M12; m[2, 0] = j.M13;
            m[0, 1] = j.M21; m[1, 1] = j.M22; m[2, 1] = j.M23;
            m[0, 2] = j.M31; m[1, 2] = j.M32; m[2, 2] = j.M33;
            return m;
        }
    }
}
