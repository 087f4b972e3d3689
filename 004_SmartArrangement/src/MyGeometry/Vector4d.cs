/*
 * Four-component value type whose + and - also combine w, so point minus point (w 1 - 1) gives a
 * direction with w 0, and point plus direction keeps w 1.
 */
namespace MyGeometry
{
    /// <summary>
    /// A homogeneous 4D vector: w = 1 for points, w = 0 for directions.
    /// </summary>
    public struct Vector4d
    {
        public double x, y, z, w;

        public Vector4d(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public Vector4d(Vector3d v, double w) : this(v.x, v.y, v.z, w) { }

        public Vector3d XYZ()
        {
            // Drops w without dividing by it.
            return new Vector3d(x, y, z);
        }

        public static Vector4d operator +(Vector4d a, Vector4d b) { return new Vector4d(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
        public static Vector4d operator -(Vector4d a, Vector4d b) { return new Vector4d(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w); }
    }
}
