using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JitterDemo.Primitives3D
{
    /// <summary>
    /// Geometric primitive class for drawing cones.
    /// </summary>
    public class ConePrimitive : GeometricPrimitive
    {
        #region Constructors

        /// <summary>
        /// Constructs a new cone primitive, using default settings.
        /// </summary>
        public ConePrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1, 1, 32)
        { }

        /// <summary>
        /// Constructs a new cone primitive,
        /// with the specified size and tessellation level.
        /// </summary>
        public ConePrimitive(GraphicsDevice graphicsDevice,
            float height, float radius, int tessellation)
        {
            // Approximate the cone's side with a triangle fan around the apex
            AddVertex(Vector3.Up * (2f / 3f) * height, Vector3.Up);
            // The apex is vertex 0 at +2h/3 and the rim is at -h/3, so the total height is h and
            // the origin sits h/3 above the base. Rim vertex i has index i + 1.
            for (int i = 0; i < tessellation; i++)
            {
                Vector3 circleVector = GetCircleVector(i, tessellation);

                AddVertex(circleVector * radius + 1f / 3f * height * Vector3.Down,
                    circleVector);

                AddIndex(0);
                AddIndex(i);
                AddIndex(i + 1);
            }
            // This closing triangle joins the last rim vertex back to the first one.
            AddIndex(0);
            AddIndex(tessellation);
            AddIndex(1);

            // The base cap is a separate ring of vertices with a downward normal, so it shades
            // flat instead of sharing the side normals.
            CreateCap(tessellation, 1f / 3f * height, radius, Vector3.Down);

            InitializePrimitive(graphicsDevice);
        }
        #endregion

        #region Utility methods


        /// <summary>
        /// Creates a cone cap, ie the horizontal ring at the base.
        /// </summary>
        void CreateCap(int tessellation, float height, float radius, Vector3 normal)
        {
            // This is a fan of tessellation - 2 triangles from the first cap vertex. It indexes
            // from CurrentVertex before the cap vertices are added, so this loop must run before
            // the vertex loop below.
            for (int i = 0; i < tessellation - 2; i++)
            {
                // The winding is reversed for a downward normal, so the cap faces outward from the
                // cone.
                if (normal.Y > 0)
                {
                    AddIndex(CurrentVertex);
                    AddIndex(CurrentVertex + (i + 1) % tessellation);
                    AddIndex(CurrentVertex + (i + 2) % tessellation);
                }
                else
                {
                    AddIndex(CurrentVertex);
                    AddIndex(CurrentVertex + (i + 2) % tessellation);
                    AddIndex(CurrentVertex + (i + 1) % tessellation);

                }
            }

            // Create cap vertices.
            for (int i = 0; i < tessellation; i++)
            {
                Vector3 circleVector = GetCircleVector(i, tessellation);

                Vector3 position = circleVector * radius + normal * height;

                AddVertex(position, normal);
            }
        }

        #endregion
        /// <summary>
        /// Helper computes the position of a vertex on the rim of the cone.
        /// </summary>
        static Vector3 GetCircleVector(int i, int tessellation)
        {
            // With tessellation = 4 and i = 1, the angle is pi/2, which gives (0, 0, 1).
            float angle = i * MathHelper.TwoPi / tessellation;

            float dx = (float)Math.Cos(angle);
            float dz = (float)Math.Sin(angle);

            return new Vector3(dx, 0, dz);
        }
    }
}
