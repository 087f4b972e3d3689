using System;
using System.Collections;

namespace MyGeometry
{
    // A Cylinder is the body of translation
    // It is centered around the origin, and the two ends are 2D shapes on XY plane
    // Mesh is formed by creating a 2D grid and wrapping up 2 edges
    public class Cylinder : Polyhedron
    {

        // Number of vertices in each column
        public int numrow = 0;

        // Number of vertices in each row
        public int numsec = 0;

        /// <summary>
        /// Rings copy MyElement.myCircle, so its sample count and radius set the cross-section.
        /// numrow + 1 rings span z from -0.5 to 0.5.
        /// </summary>
        public Cylinder(int level)
        {
            ArrayList v = new ArrayList();
            ArrayList f = new ArrayList();

            // Set numrow and numsec, the # of vertices on each side
            numrow = level * 3;
            numsec = MyElement.myCircle.nSamples;

            // For example, level 1 gives numrow 3 and h = 1/3.
            double h = 1.0 / numrow;
            double r = MyElement.myCircle.radius;
            double unitAngle = 2 * Math.PI / numsec;

            // Points on the cylinder wall
            double zPos = -0.5;
            int count = 0;
            int vNumber = numrow + 1;
            for (int i = 0; i < vNumber; i++)
            {
                for (int j = 0; j < numsec; j++)
                {
                    double posX = MyElement.myCircle.points[j].x;
                    double posY = MyElement.myCircle.points[j].y;
                    v.Add(new Vertex(posX, posY, zPos + i * h));
                    count++;
                }
                // Both end rings become key points. With level 1 and 16 samples, these are indices
                // 0..15 and 48..63.
                if (i == 0 || i == numrow)
                {
                    int startIndex = count - numsec;
                    for (int j = 0; j < numsec; j++)
                    {
                        keyPoints.Add(startIndex++);
                    }
                }
            }
            // The two centres are appended last, at v.Count - 2 (bottom) and v.Count - 1 (top).
            // The fans below depend on that position.
            v.Add(new Vertex(0, 0, zPos));
            v.Add(new Vertex(0, 0, zPos + 1));
            for (int i = 0; i < v.Count; i++)
            {
                ((Vertex)v[i]).Index = i;
            }

            // Store faces
            for (int i = 0; i < numrow; i++)
                for (int j = 0; j < numsec; j++)
                {
                    // Addressing by 2 * (i * numsec + j) needs f to be empty and filled in this
                    // order. The modulo wraps the last column to the first. Because the ring runs
                    // counter-clockwise, these triangles face outward.
                    f.Add(new Face());
                    f.Add(new Face());

                    ((Face)f[2 * (i * numsec + j)]).vList[0] = (Vertex)v[i * numsec + j];
                    ((Face)f[2 * (i * numsec + j)]).vList[1] = (Vertex)v[(i + 1) * numsec + (j + 1) % (numsec)];
                    ((Face)f[2 * (i * numsec + j)]).vList[2] = (Vertex)v[(i + 1) * numsec + (j)];

                    ((Face)f[2 * (i * numsec + j) + 1]).vList[0] = (Vertex)v[i * numsec + j];
                    ((Face)f[2 * (i * numsec + j) + 1]).vList[1] = (Vertex)v[i * numsec + (j + 1) % (numsec)];
                    ((Face)f[2 * (i * numsec + j) + 1]).vList[2] = (Vertex)v[(i + 1) * numsec + (j + 1) % (numsec)];
                }

            // Bottom and top fans
            // bottom: fan around the center of the first ring
            for (int i = 0; i < numsec; i++)
            {
                // The winding is reversed against the top fan so the bottom cap faces -z.
                f.Add(new Face());
                ((Face)f[f.Count - 1]).vList[0] = (Vertex)v[(i + 1) % (numsec)];
                ((Face)f[f.Count - 1]).vList[1] = (Vertex)v[i];
                ((Face)f[f.Count - 1]).vList[2] = (Vertex)v[v.Count - 2];
            }
            // top: fan around the center of the last ring
            for (int i = 0; i < numsec; i++)
            {
                f.Add(new Face());
                ((Face)f[f.Count - 1]).vList[0] = (Vertex)v[v.Count - 1];
                ((Face)f[f.Count - 1]).vList[1] = (Vertex)v[(numrow) * numsec + i];
                ((Face)f[f.Count - 1]).vList[2] = (Vertex)v[(numrow) * numsec + ((i + 1) % (numsec))];
            }

            // Copy vertices and faces
            vList = new Vertex[v.Count];
            fList = new Face[f.Count];

            for (int i = 0; i < v.Count; i++)
                vList[i] = (Vertex)v[i];
            for (int i = 0; i < f.Count; i++)
                fList[i] = (Face)f[i];


            // Key point 3D display or how we view the cylinder body as a wire frame
            int numLines = 32;
            // 200 entries: three unit circles of 32 segments at z = 0, 0.5 and 1, then four
            // vertical segments.
            lines = new Vector3d[2 * (3 * numLines + 4)];

            double totalAngle = 2 * Math.PI;
            double angleEachGap = totalAngle / numLines;
            for (int i = 0; i < numLines; i++)
            {
                lines[2 * i] = new Vector3d(Math.Cos(i * angleEachGap), Math.Sin(i * angleEachGap), 0);
                // (i + 1) % numLines closes each circle at exactly angle 0 rather than at a
                // rounded 2 pi.
                lines[2 * i + 1] = new Vector3d(Math.Cos((i + 1) % numLines * angleEachGap), Math.Sin((i + 1) % numLines * angleEachGap), 0);
            }
            for (int i = 0; i < numLines; i++)
            {
                lines[2 * (numLines + i)] = new Vector3d(Math.Cos(i * angleEachGap), Math.Sin(i * angleEachGap), 0.5);
                lines[2 * (numLines + i) + 1] = new Vector3d(Math.Cos((i + 1) % numLines * angleEachGap), Math.Sin((i + 1) % numLines * angleEachGap), 0.5);
            }
            for (int i = 0; i < numLines; i++)
            {
                lines[2 * (2 * numLines + i)] = new Vector3d(Math.Cos(i * angleEachGap), Math.Sin(i * angleEachGap), 1);
                lines[2 * (2 * numLines + i) + 1] = new Vector3d(Math.Cos((i + 1) % numLines * angleEachGap), Math.Sin((i + 1) % numLines * angleEachGap), 1);
            }

            // The vertical segments at 0, 90, 180 and 270 degrees fill the last 8 entries.
            lines[2 * (3 * numLines)] = new Vector3d(1, 0, 0);
            lines[2 * (3 * numLines) + 1] = new Vector3d(1, 0, 1);
            lines[2 * (3 * numLines + 1)] = new Vector3d(0, 1, 0);
            lines[2 * (3 * numLines + 1) + 1] = new Vector3d(0, 1, 1);
            lines[2 * (3 * numLines + 2)] = new Vector3d(-1, 0, 0);
            lines[2 * (3 * numLines + 2) + 1] = new Vector3d(-1, 0, 1);
            lines[2 * (3 * numLines + 3)] = new Vector3d(0, -1, 0);
            lines[2 * (3 * numLines + 3) + 1] = new Vector3d(0, -1, 1);


        }
    }
}
