using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace JitterDemo.Primitives3D
{
    public class CapsulePrimitive : GeometricPrimitive
    {
        public CapsulePrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1, 0.8f, 12)
        {
        }


        public CapsulePrimitive(GraphicsDevice graphicsDevice, float diameter, float length, int tessellation)
        {
            // Must be even so the middle ring lands on the equator. With 12, latitude ring 5 is at
            // 0.
            if (tessellation % 2 != 0) throw new ArgumentOutOfRangeException("tessellation should be even");
            int verticalSegments = tessellation;
            // 12 gives 24 vertices per ring. Total vertices are 2 + (v - 1)·h, e.g. 266.
            int horizontalSegments = tessellation * 2;

            float radius = diameter / 2;

            // Start with a single vertex at the bottom of the sphere.
            AddVertex(Vector3.Down * radius + Vector3.Down * 0.5f * length, Vector3.Down);

            // Create rings of vertices at progressively higher latitudes.
            for (int i = 0; i < verticalSegments - 1; i++)
            {
                float latitude = ((i + 1) * MathHelper.Pi /
                                            verticalSegments) - MathHelper.PiOver2;

                float dy = (float)Math.Sin(latitude);
                float dxz = (float)Math.Cos(latitude);

                bool top = false;
                // Rings above the equator shift up by length/2 and the rest shift down. With 12,
                // rings 0–5 go down and 6–10 up, and the triangles between rings 5 and 6 form the
                // straight side.
                if (i > (verticalSegments - 2) / 2)
                {
                    top = true;
                }
                // Create a single ring of vertices at this latitude.
                for (int j = 0; j < horizontalSegments; j++)
                {
                    float longitude = j * MathHelper.TwoPi / horizontalSegments;

                    float dx = (float)Math.Cos(longitude) * dxz;
                    float dz = (float)Math.Sin(longitude) * dxz;

                    Vector3 normal = new Vector3(dx, dy, dz);
                    Vector3 pos = normal * radius;
                    if(top)
                        pos += Vector3.Up * 0.5f * length;
                    else
                        pos += Vector3.Down * 0.5f * length;
                    AddVertex(pos, normal);
                }
            }

            // Finish with a single vertex at the top of the sphere.
            AddVertex(Vector3.Up * radius + Vector3.Up * 0.5f * length, Vector3.Up);

            // Create a fan connecting the bottom vertex to the bottom latitude ring.
            for (int i = 0; i < horizontalSegments; i++)
            {
                AddIndex(0);
                AddIndex(1 + (i + 1) % horizontalSegments);
                AddIndex(1 + i);
            }

            // Fill the sphere body with triangles joining each pair of latitude rings.
            for (int i = 0; i < verticalSegments - 2; i++)
            {
                for (int j = 0; j < horizontalSegments; j++)
                {
                    int nextI = i + 1;
                    int nextJ = (j + 1) % horizontalSegments;

                    // Ring i starts at 1 + i·horizontalSegments because vertex 0 is the bottom
                    // pole.
                    AddIndex(1 + i * horizontalSegments + j);
                    AddIndex(1 + i * horizontalSegments + nextJ);
                    AddIndex(1 + nextI * horizontalSegments + j);

                    AddIndex(1 + i * horizontalSegments + nextJ);
                    AddIndex(1 + nextI * horizontalSegments + nextJ);
                    AddIndex(1 + nextI * horizontalSegments + j);
                }
            }

            // Create a fan connecting the top vertex to the top latitude ring.
            for (int i = 0; i < horizontalSegments; i++)
            {
                // CurrentVertex - 1 is the top pole. The last ring is indexed backwards from
                // CurrentVertex - 2.
                AddIndex(CurrentVertex - 1);
                AddIndex(CurrentVertex - 2 - (i + 1) % horizontalSegments);
                AddIndex(CurrentVertex - 2 - i);
            }

            InitializePrimitive(graphicsDevice);
        }
    }
}
