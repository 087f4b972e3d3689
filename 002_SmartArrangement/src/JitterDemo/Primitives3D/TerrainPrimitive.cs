/*
 * Builds a 100 by 100 terrain mesh by sampling a height function at integer grid points, placing
 * each vertex at (x, height, z) with a normal averaged from its neighbours, then joining the grid
 * into two triangles per cell. Heights are filled first because each normal reads the four
 * neighbouring heights. Vertices and indices go through AddVertex and AddIndex before
 * InitializePrimitive prepares them for drawing.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace JitterDemo.Primitives3D
{
    /// <summary>
    /// Define a flat polygonal grid (terrain) to use as the ground in the demo scene.
    /// </summary>
    public class TerrainPrimitive : GeometricPrimitive
    {
        /// <summary>
        /// Receives integer grid coordinates from 0 to 99; the result becomes the height stored at
        /// heights[coordX, coordZ].
        /// </summary>
        public delegate float TerrainFunction(int coordX, int coordZ);

        /// <summary>
        /// Indexed [x, z] in grid units, so heights[i, j] is the y of the vertex at (i, j).
        /// </summary>
        public float[,] heights;

        public TerrainPrimitive(GraphicsDevice device, TerrainFunction function)
        {
            heights = new float[100, 100];
            
            // define the grid's elevation
            for (int i = 0; i < 100; i++)
                for (int j = 0; j < 100; j++)
                    heights[i, j] = function(i, j);

            // Scratch space reused for every vertex, holding the positions of its four grid
            // neighbours rather than normals.
            Vector3[] normals = new Vector3[4];

            // create vertices
            for (int i = 0; i < 100; i++)
            {
                for (int j = 0; j < 100; j++)
                {
                    Vector3 top = new Vector3(i, heights[i, j], j);

                    // find the normals for this surface
                    if (i > 0) normals[0] = new Vector3(i - 1, heights[i - 1, j], j); else normals[0] = top;
                    // At an edge a missing neighbour is replaced by the vertex itself, so its
                    // difference from top is zero and every cross product using it drops out.
                    if (j > 0) normals[1] = new Vector3(i, heights[i, j - 1], j - 1); else normals[1] = top;
                    if (i < 99) normals[2] = new Vector3(i + 1, heights[i + 1, j], j); else normals[2] = top;
                    if (j < 99) normals[3] = new Vector3(i, heights[i, j + 1], j + 1); else normals[3] = top;

                    Vector3 normal = Vector3.Zero;

                    // Each term crosses edge vectors to two consecutive neighbours; on flat ground
                    // the first gives Cross((0,0,-1), (-1,0,0)) = (0,1,0), so the sum points up.
                    // At the corner (0,0) only the term using the +x and +z neighbours survives,
                    // which is still (0,1,0) there.
                    normal += Vector3.Cross(normals[1] - top, normals[0] - top);
                    normal += Vector3.Cross(normals[2] - top, normals[1] - top);
                    normal += Vector3.Cross(normals[3] - top, normals[2] - top);
                    normal += Vector3.Cross(normals[0] - top, normals[3] - top);

                    // The summed vector scales with how many terms survive, so normalizing gives
                    // unit length for edge and interior vertices alike.
                    normal.Normalize();

                    // Vertices are added with j varying fastest, so vertex (i, j) has index i *
                    // 100 + j.
                    AddVertex(new Vector3(i, heights[i, j], j), normal);
                }
            }

            // create index list
            for (int i = 1; i < 100; ++i)
            {
                for (int j = 1; j < 100; ++j)
                {
                    // Each cell with corners (i-1, j-1) to (i, j) gets two triangles; for i = 1, j
                    // = 1 they are (1, 100, 101) and (100, 1, 0).
                    AddIndex((i - 1) * 100 + j);
                    AddIndex(i * 100 + j - 1);
                    AddIndex(i * 100 + j);
                    AddIndex(i * 100 + j - 1);
                    AddIndex((i - 1) * 100 + j);
                    AddIndex((i - 1) * 100 + j - 1);
                }
            }

            // close and ready vertex and index arrays for renderings
            InitializePrimitive(device);
        }

    }
}
