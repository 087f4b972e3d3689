// Stand-in for the Jitter physics engine (v1 API): the shapes of Jitter.Collision.Shapes that this program's
// callers build. Each shape gives the stand-in engine a local bounding box (relative to the body position,
// before orientation) and a volume for the body's mass; TerrainShape also answers height queries.
using System;
using Jitter.LinearMath;

namespace Jitter.Collision.Shapes
{
    public abstract class Shape
    {
        internal abstract JVector LocalMin { get; }
        internal abstract JVector LocalMax { get; }
        internal abstract float Volume { get; }
    }

    /// <summary>A box of the given full edge lengths, centred on the body position.</summary>
    public class BoxShape : Shape
    {
        readonly JVector size;

        public BoxShape(JVector size)
        {
            if (size.X < 0f || size.Y < 0f || size.Z < 0f) throw new ArgumentException("Box size must not be negative.", "size");
            this.size = size;
        }

        public BoxShape(float length, float height, float width) : this(new JVector(length, height, width)) { }

        internal override JVector LocalMin { get { return JVector.Scale(size, -0.5f); } }
        internal override JVector LocalMax { get { return JVector.Scale(size, 0.5f); } }
        internal override float Volume { get { return size.X * size.Y * size.Z; } }
    }

    public class SphereShape : Shape
    {
        readonly float radius;

        public SphereShape(float radius) { this.radius = radius; }

        internal override JVector LocalMin { get { return new JVector(-radius, -radius, -radius); } }
        internal override JVector LocalMax { get { return new JVector(radius, radius, radius); } }
        internal override float Volume { get { return 4f / 3f * (float)Math.PI * radius * radius * radius; } }
    }

    /// <summary>A capsule along the local y axis: a cylinder of the given length with a half sphere on each end.</summary>
    public class CapsuleShape : Shape
    {
        readonly float length, radius;

        public CapsuleShape(float length, float radius) { this.length = length; this.radius = radius; }

        internal override JVector LocalMin { get { return new JVector(-radius, -(0.5f * length + radius), -radius); } }
        internal override JVector LocalMax { get { return new JVector(radius, 0.5f * length + radius, radius); } }
        internal override float Volume
        {
            get { return (float)Math.PI * radius * radius * (length + 4f / 3f * radius); }
        }
    }

    /// <summary>A cylinder along the local y axis, so along its body's orientation.</summary>
    public class CylinderShape : Shape
    {
        readonly float height, radius;

        public CylinderShape(float height, float radius) { this.height = height; this.radius = radius; }

        /// <summary>Half the cylinder's world extent along a world axis at cosine cos to its own axis.</summary>
        internal float HalfExtent(float cos) { return 0.5f * height * cos + radius * (float)Math.Sqrt(Math.Max(0f, 1f - cos * cos)); }

        internal override JVector LocalMin { get { return new JVector(-radius, -0.5f * height, -radius); } }
        internal override JVector LocalMax { get { return new JVector(radius, 0.5f * height, radius); } }
        internal override float Volume { get { return (float)Math.PI * radius * radius * height; } }
    }

    /// <summary>
    /// A height field: heights[i, j] is the height at local (i * scaleX, j * scaleZ); the body position is the
    /// grid's corner (0, 0). The stand-in engine uses it only as a static floor (orientation is not applied).
    /// </summary>
    public class TerrainShape : Shape
    {
        readonly float[,] heights;
        readonly float scaleX, scaleZ;
        readonly float minHeight, maxHeight;

        public TerrainShape(float[,] heights, float scaleX, float scaleZ)
        {
            if (heights == null) throw new ArgumentNullException("heights");
            if (heights.GetLength(0) < 2 || heights.GetLength(1) < 2) throw new ArgumentException("A terrain needs at least 2 x 2 heights.", "heights");
            if (scaleX <= 0f || scaleZ <= 0f) throw new ArgumentException("Terrain scales must be positive.");
            this.heights = heights;
            this.scaleX = scaleX;
            this.scaleZ = scaleZ;
            minHeight = float.MaxValue;
            maxHeight = float.MinValue;
            foreach (float h in heights)
            {
                minHeight = Math.Min(minHeight, h);
                maxHeight = Math.Max(maxHeight, h);
            }
        }

        internal override JVector LocalMin { get { return new JVector(0f, minHeight, 0f); } }
        internal override JVector LocalMax
        {
            get { return new JVector((heights.GetLength(0) - 1) * scaleX, maxHeight, (heights.GetLength(1) - 1) * scaleZ); }
        }
        internal override float Volume { get { return 1f; } }

        /// <summary>Bilinear height at local (x, z); false outside the grid.</summary>
        internal bool TryGetHeight(float x, float z, out float height)
        {
            height = 0f;
            float gx = x / scaleX, gz = z / scaleZ;
            int nx = heights.GetLength(0), nz = heights.GetLength(1);
            if (gx < 0f || gz < 0f || gx > nx - 1 || gz > nz - 1) return false;
            int i = Math.Min((int)gx, nx - 2), j = Math.Min((int)gz, nz - 2);
            float fx = gx - i, fz = gz - j;
            float h0 = heights[i, j] * (1f - fx) + heights[i + 1, j] * fx;
            float h1 = heights[i, j + 1] * (1f - fx) + heights[i + 1, j + 1] * fx;
            height = h0 * (1f - fz) + h1 * fz;
            return true;
        }
    }
}
