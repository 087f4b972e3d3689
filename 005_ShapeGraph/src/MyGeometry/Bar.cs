using System;
using System.Collections;
using System.Linq;

namespace MyGeometry
{
    // A Bar in our case is a grid wrapped around a square along the z axis
    public class Bar : Polyhedron
    {

        // Create a grid
        public Bar(int level)
        {
            // Builds an open square tube of side 1 around the z axis, from z = 0 to 1, with no end
            // caps. Level 2 gives 7 rings of 8 vertices and 96 faces.
            ArrayList v = new ArrayList();
            ArrayList f = new ArrayList();

            // Number of rows along z
            int vNumberEdge = level * 3;

            // Vertex number on each ring
            int eNumberEdge = level * 4;

            // distance between 2 nearby columns or rows
            double gap = 1.0 / vNumberEdge;
            // Spacing along one side. Each side gets level vertices and leaves out its end corner,
            // which is the first vertex of the next side.
            double quaterGap = 1.0 / level;

            // Start storing vertices from the top right corner
            // Sweep from z = 0 to z = 1
            for (int i = 0; i < vNumberEdge + 1; i++)
            {
                // Sweep counter clockwise
                for (int j = 0; j < level; j++)
                    v.Add(new Vertex(0.5 - j * quaterGap, 0.5, i * gap));
                for (int j = 0; j < level; j++)
                    v.Add(new Vertex(-0.5, 0.5 - j * quaterGap, i * gap));
                for (int j = 0; j < level; j++)
                    v.Add(new Vertex(-0.5 + j * quaterGap, -0.5, i * gap));
                for (int j = 0; j < level; j++)
                    v.Add(new Vertex(0.5, -0.5 + j * quaterGap, i * gap));
            }
            // Indices must be set before faces are built, because GetMesh reads them.
            for (int i = 0; i < v.Count; i++)
            {
                ((Vertex)v[i]).Index = i;
            }

            // Store faces
            for (int i = 0; i < vNumberEdge; i++)
                for (int j = 0; j < eNumberEdge; j++)
                {
                    // Faces are addressed as 2 * (i * eNumberEdge + j), which holds only while
                    // they are appended in exactly this loop order. The modulo joins the last
                    // column to the first to close the tube. Because the rings run
                    // counter-clockwise, both triangles face outward.
                    f.Add(new Face());
                    f.Add(new Face());

                    ((Face)f[2 * (i * eNumberEdge + j)]).vList[0] = (Vertex)v[i * eNumberEdge + j];
                    ((Face)f[2 * (i * eNumberEdge + j)]).vList[1] = (Vertex)v[(i + 1) * eNumberEdge + (j + 1) % (eNumberEdge)];
                    ((Face)f[2 * (i * eNumberEdge + j)]).vList[2] = (Vertex)v[(i + 1) * eNumberEdge + (j)];

                    ((Face)f[2 * (i * eNumberEdge + j) + 1]).vList[0] = (Vertex)v[i * eNumberEdge + j];
                    ((Face)f[2 * (i * eNumberEdge + j) + 1]).vList[1] = (Vertex)v[i * eNumberEdge + (j + 1) % (eNumberEdge)];
                    ((Face)f[2 * (i * eNumberEdge + j) + 1]).vList[2] = (Vertex)v[(i + 1) * eNumberEdge + (j + 1) % (eNumberEdge)];
                }

            // Copy vertices and faces
            vList = new Vertex[v.Count];
            fList = new Face[f.Count];

            for (int i = 0; i < v.Count; i++)
                vList[i] = (Vertex)v[i];
            for (int i = 0; i < f.Count; i++)
                fList[i] = (Face)f[i];
        }
    }
}
