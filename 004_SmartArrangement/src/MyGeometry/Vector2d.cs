/*
 * Value type with componentwise arithmetic, exact equality and componentwise bounds; operators
 * return new vectors and leave their operands unchanged.
 */
using System;

namespace MyGeometry
{
    /// <summary>
    /// A 2D vector with public components, used for screen positions and 2D outlines.
    /// </summary>
    public struct Vector2d
    {
        public double x, y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double this[int index]
        {
            // Any index other than 0 reads y, so index 2 or -1 does not throw.
            get { return index == 0 ? x : y; }
        }

        public double Length()
        {
            return Math.Sqrt(x * x + y * y);
        }

        public double Dot(Vector2d v)
        {
            return x * v.x + y * v.y;
        }

        public Vector2d Normalize()
        {
            // A zero vector divides 0 by 0 and comes back as (NaN, NaN).
            return this / Length();
        }

        public static Vector2d Min(Vector2d a, Vector2d b)
        {
            // Componentwise, so Min((1, 5), (3, 0)) is (1, 0), a corner equal to neither input.
            return new Vector2d(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        }

        public static Vector2d Max(Vector2d a, Vector2d b)
        {
            return new Vector2d(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        }

        public static Vector2d operator +(Vector2d a, Vector2d b) { return new Vector2d(a.x + b.x, a.y + b.y); }
        public static Vector2d operator -(Vector2d a, Vector2d b) { return new Vector2d(a.x - b.x, a.y - b.y); }
        public static Vector2d operator *(Vector2d a, double s) { return new Vector2d(a.x * s, a.y * s); }
        public static Vector2d operator *(double s, Vector2d a) { return new Vector2d(a.x * s, a.y * s); }
        public static Vector2d operator /(Vector2d a, double s) { return new Vector2d(a.x / s, a.y / s); }
        /// <summary>
        /// Exact comparison with no tolerance; Equals and GetHashCode follow it, so equal vectors
        /// hash alike in dictionaries and sets.
        /// </summary>
        public static bool operator ==(Vector2d a, Vector2d b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(Vector2d a, Vector2d b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            return obj is Vector2d && this == (Vector2d)obj;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() * 31);
        }

        public override string ToString()
        {
            // Space separated, with each number formatted in the current culture.
            return x + " " + y;
        }
    }
}
