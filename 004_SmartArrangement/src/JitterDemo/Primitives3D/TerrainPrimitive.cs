/*
 * Builds a height-field mesh on a fixed 100 by 100 grid. The delegate is sampled once per integer
 * (x, z), and each point becomes a vertex at (x, height, z) with a normal averaged from its
 * neighbours. Each cell becomes two triangles, after which InitializePrimitive runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JitterDemo.Primitives3D
{
    public class TerrainPrimitive : GeometricPrimitive
    {
        public float[,] heights;

        public TerrainPrimitive(GraphicsDevice device, TerrainFunction function)
        {
            heights = new float[100, 100];
            for (int x = 0; x < 100; x++)
            {
                for (int z = 0; z < 100; z++)
                {
                    heights[x, z] = function(x, z);
                }
            }

            // Neighbours are stored in the order x-1, z-1, x+1, z+1; a missing border neighbour is
            // replaced by the point itself, giving a zero vector whose cross products vanish.
            Vector3[] cluster = new Vector3[4];

            for (int x = 0; x < 100; x++)
            {
                for (int z = 0; z < 100; z++)
                {
                    Vector3 xz = new Vector3(x, heights[x, z], z);
                    if (x > 0)
                        cluster[0] = new Vector3(x - 1, heights[x - 1, z], z);
                    else
                        cluster[0] = xz;
                    if (z > 0)
                        cluster[1] = new Vector3(x, heights[x, z - 1], z - 1);
                    else
                        cluster[1] = xz;
                    if (x < 99)
                        cluster[2] = new Vector3(x + 1, heights[x + 1, z], z);
                    else
                        cluster[2] = xz;
                    if (z < 99)
                        cluster[3] = new Vector3(x, heights[x, z + 1], z + 1);
                    else
                        cluster[3] = xz;

                    Vector3 n = Vector3.Zero;

                    // For flat ground each term is (0, 1, 0), so the sum points up; at corner (0,
                    // 0) only the z+1 by x+1 term survives.
                    n += Vector3.Cross(cluster[1] - xz, cluster[0] - xz);
                    n += Vector3.Cross(cluster[2] - xz, cluster[1] - xz);
                    n += Vector3.Cross(cluster[3] - xz, cluster[2] - xz);
                    n += Vector3.Cross(cluster[0] - xz, cluster[3] - xz);

                    n.Normalize();

                    AddVertex(new Vector3(x, heights[x, z], z), n);
                }
            }

            for (int x = 1; x < 100; x++)
            {
                for (int z = 1; z < 100; z++)
                {
                    // Vertex (x, z) has index x*100 + z because vertices were added x-major; for x
                    // = 1, z = 1 the cell yields triangles 1, 100, 101 and 100, 1, 0.
                    AddIndex((x - 1) * 100 + z);
                    AddIndex((x) * 100 + (z - 1));
                    AddIndex((x) * 100 + z);

                    AddIndex((x) * 100 + (z - 1));
                    AddIndex((x - 1) * 100 + z);
                    AddIndex((x - 1) * 100 + (z - 1));
                }
            }

            InitializePrimitive(device);
        }

        public delegate float TerrainFunction(int coordX, int coordZ);
    }
}
