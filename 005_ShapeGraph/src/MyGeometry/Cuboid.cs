/*
 * Builds closed triangle meshes of a box whose z runs from -0.5 to 0.5, in three ways. The int
 * constructor places ring points on a square of half-width 1 and closes the ends with fans to two
 * centre vertices. The byte constructor takes its ring outline from the shared MyElement.myRect
 * and closes the ends with gridded caps. The parameterless constructor writes a fixed box of eight
 * vertices and twelve triangles. Both gridded constructors store wall vertices ring by ring, so
 * ring i holds indices i*numsec to i*numsec+numsec-1, and then call GetXYSideKeyPoints, which
 * depends on that layout and on the final numrow and numsec.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace MyGeometry
{
    /// <summary>
    /// Besides the mesh, keeps lists of vertex indices that outline its faces; the parameterless
    /// constructor leaves these lists empty.
    /// </summary>
    public class Cuboid : Polyhedron
    {
        // Number of vertices in each column
        public int numrow = 0;

        // Number of vertices in each row
        public int numsec = 0;


        /// <summary>
        /// Two closed vertex loops around opposite wall faces, stored back to back and built from
        /// sideSeq rows 0 and 1.
        /// </summary>
        public List<int> xSideKeyPoints = new List<int>();
        /// <summary>
        /// The loops built from sideSeq rows 2 and 3, around the other two wall faces.
        /// </summary>
        public List<int> ySideKeyPoints = new List<int>();
        /// <summary>
        /// Every index of the first ring and then of the last ring, 2*numsec entries, added while
        /// the rings are built.
        /// </summary>
        public List<int> zSideKeyPoints = new List<int>();

        /// <summary>
        /// With level = 1 this gives 4 rings of 4 vertices plus 2 centres (18 vertices), and 3*4*2
        /// + 2*4 = 32 triangles.
        /// </summary>
        public Cuboid(int level)
        {
            ArrayList v = new ArrayList();
            ArrayList f = new ArrayList();

            // Set numrow and numsec, the # of vertices on each side
            numrow = level * 3;
            numsec = 4 * level;

            // Ring spacing along z, so the numrow+1 rings run from -0.5 up to 0.5.
            double h = 1.0 / numrow;
            double r = 1.0;

            double unitAngle = 2 * Math.PI / numsec;

            // Points on the cuboid wall
            double zPos = -0.5;
            // Running total of wall vertices, used to find where the ring just finished starts.
            int count = 0;
            int vNumber = numrow + 1;

            double distance = r;
            double baseAngle = -Math.PI / 4;

            for (int i = 0; i < vNumber; i++)
            {
                for (int j = 0; j < numsec; j++)
                {
                    // Angles start at -π/4, so vertex 0 of every ring is a corner; mirrorAngle
                    // keeps the unfolded angle for the final x and y.
                    double adjustAngle = unitAngle * j + baseAngle;
                    double mirrorAngle = adjustAngle;
                    // printedAngle/2*2 uses integer division that truncates toward zero and
                    // removes an even multiple of π/4. After the reflection below, adjustAngle
                    // lies in [-π/4, π/4], measured from the normal of the nearest square side.
                    int printedAngle = (int)(adjustAngle * 4 / Math.PI);
                    int signPrint = printedAngle / 2 * 2;
                    adjustAngle -= (signPrint) * Math.PI / 4.0;
                    adjustAngle = (adjustAngle > Math.PI / 4) ? Math.PI / 2 - adjustAngle : adjustAngle;
                    // Scaling the unit direction by 1/cos(adjustAngle) puts the point on the
                    // square |x| = 1 or |y| = 1. For example, j = 0 gives the angle -π/4, distance
                    // √2 and the vertex (1, -1).
                    distance = r / Math.Cos(adjustAngle);

                    double posX = distance * Math.Cos(mirrorAngle);
                    double posY = distance * Math.Sin(mirrorAngle);
                    v.Add(new Vertex(posX, posY, zPos + i * h));
                    count++;
                }
                // The first and last rings become z-side key points; count - numsec is the index
                // of the ring's first vertex.
                if (i == 0 || i == numrow)
                {
                    int startIndex = count - numsec;
                    for (int j = 0; j < numsec; j++)
                    {
                        zSideKeyPoints.Add(startIndex++);
                    }
                }
            }
            // After these two appends, v.Count-2 is the bottom centre and v.Count-1 the top
            // centre, as the fans below expect, so nothing may be appended in between.
            v.Add(new Vertex(0, 0, zPos));
            v.Add(new Vertex(0, 0, zPos + 1));
            // Index must equal the position in vList, because Polyhedron.GetMesh writes faces by
            // Index.
            for (int i = 0; i < v.Count; i++)
            {
                ((Vertex)v[i]).Index = i;
            }

            // Store faces
            for (int i = 0; i < numrow; i++)
                for (int j = 0; j < numsec; j++)
                {
                    // Each quad between rings i and i+1 becomes two triangles at positions
                    // 2*(i*numsec+j) and +1, so both are added before they are filled; (j+1) %
                    // numsec joins the last column to column 0.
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
                // Bottom fan triangles run (i+1, i, centre), the reverse of the top fan order, so
                // the two ends wind in opposite directions.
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


            // Must run after vList is set, since it indexes the rings through numrow and numsec.
            GetXYSideKeyPoints();
        }
        /// <summary>
        /// Chosen over the int overload only when the argument's static type is byte. numrow comes
        /// from MyElement.myRect.level rather than from the argument, and each ring reads outline
        /// points 0..4*level-1 of MyElement.myRect.points, so that array needs at least 4*level
        /// entries.
        /// </summary>
        public Cuboid(byte level)
        {
            ArrayList v = new ArrayList();
            ArrayList f = new ArrayList();

            // Set numrow and numsec, the # of vertices on each side
            numrow = MyElement.myRect.level;
            numsec = 4 * level;

            double h = 1.0 / numrow;

            // Points on the cuboid wall
            double zPos = -0.5;
            int count = 0;
            int vNumber = numrow + 1;
            // The shared rectangle's outline runs counterclockwise from corner (-width, -width),
            // with myRect.level points per side.
            double width = MyElement.myRect.width;

            for (int i = 0; i < vNumber; i++)
            {
                // Store the side walls first
                for (int j = 0; j < numsec; j++)
                {
                    int sec = j / level;
                    int percentage = j % level;

                    // Every ring copies the same outline points and differs only in z.
                    double posX = MyElement.myRect.points[j].x;
                    double posY = MyElement.myRect.points[j].y;
                    v.Add(new Vertex(posX, posY, zPos + i * h));
                    count++;
                }
                if (i == 0 || i == numrow)
                {
                    int startIndex = count - numsec;
                    for (int j = 0; j < numsec; j++)
                    {
                        zSideKeyPoints.Add(startIndex++);
                    }
                }
            }
            // Row step of the interior cap grid, equal to the outline spacing 2*width/level along
            // one side.
            double gap = 2 * width / level;

            // Appends (level-1)² interior vertices for the bottom cap (z = -0.5) and then as many
            // for the top cap, after all ring vertices. Each row is outline points 1..level-1
            // raised by row*gap; these points lie on the bottom side when myRect.level equals
            // level.
            for (int i = 0; i < 2; i++)
            {
                double facePos = (i == 0) ? -0.5 : 0.5;
                for (int row = 1; row < level; row++)
                {
                    for (int col = 1; col < level; col++)
                    {
                        double posX = MyElement.myRect.points[col].x;
                        double posY = MyElement.myRect.points[col].y;
                        Vector2d v2 = new Vector2d(posX, posY + gap * row);
                        v.Add(new Vertex(v2.x, v2.y, facePos));
                    }
                }
            }
            for (int i = 0; i < v.Count; i++)
            {
                ((Vertex)v[i]).Index = i;
            }

            // Store faces
            for (int i = 0; i < numrow; i++)
                for (int j = 0; j < numsec; j++)
                {
                    // Wall triangles use the same ring layout and seam rule as the int
                    // constructor.
                    f.Add(new Face());
                    f.Add(new Face());

                    ((Face)f[2 * (i * numsec + j)]).vList[0] = (Vertex)v[i * numsec + j];
                    ((Face)f[2 * (i * numsec + j)]).vList[1] = (Vertex)v[(i + 1) * numsec + (j + 1) % (numsec)];
                    ((Face)f[2 * (i * numsec + j)]).vList[2] = (Vertex)v[(i + 1) * numsec + (j)];

                    ((Face)f[2 * (i * numsec + j) + 1]).vList[0] = (Vertex)v[i * numsec + j];
                    ((Face)f[2 * (i * numsec + j) + 1]).vList[1] = (Vertex)v[i * numsec + (j + 1) % (numsec)];
                    ((Face)f[2 * (i * numsec + j) + 1]).vList[2] = (Vertex)v[(i + 1) * numsec + (j + 1) % (numsec)];
                }

            // For each cap, a (level+1)×(level+1) table of vertex indices, with rows rising in y
            // and columns rising in x; ring vertices form its border and grid vertices its inside,
            // and it is rebuilt for each cap.
            int[][] sideFaces = new int[level + 1][];

            for (int k = 0; k < 2; k++)
            {
                // The border indices come from the first ring (offset 0) for the bottom cap and
                // from the last ring (numrow*numsec) for the top cap.
                int start = k == 0 ? 0 : numrow * numsec;

                for (int row = 0; row < level + 1; row++)
                {
                    sideFaces[row] = new int[level + 1];

                    if (row == 0)
                    {
                        // Row 0 is ring indices 0..level, the bottom side including both of its
                        // corners.
                        for (int col = 0; col < level + 1; col++)
                        {
                            sideFaces[row][col] = col + start;
                        }
                    }
                    else if (row == level)
                    {
                        // The top row walks ring indices from 3*level down to 2*level, so its
                        // columns still rise in x.
                        int tt = 0;
                        for (int col = level * 3; col >= level * 2; col--, tt++)
                        {
                            sideFaces[row][tt] = col + start;
                        }
                    }
                    else
                    {
                        // The left border is index numsec - row and the right border is level +
                        // row. With level = 2, the bottom cap table is {0,1,2}, {7,g,3}, {6,5,4},
                        // where g = numsec*vNumber is the first interior vertex.
                        int start1 = numsec - row;
                        int start2 = level + row;
                        // Top-cap interior vertices come after the (level-1)² bottom ones.
                        int start3 = k == 0 ? 0 : (level - 1) * (level - 1);
                        int startIndex = numsec * vNumber + start3;
                        sideFaces[row][0] = start1 + start;
                        sideFaces[row][level] = start2 + start;
                        for (int col = 0; col < level - 1; col++)
                        {
                            // Column 0 is the left border, so interior vertex (row, col+1) sits at
                            // offset (row-1)*(level-1)+col within its cap block.
                            sideFaces[row][col + 1] = startIndex + (row - 1) * (level - 1) + col;
                        }
                    }
                }

                for (int row = 0; row < level; row++)
                {
                    for (int col = 0; col < level; col++)
                    {
                        int first = sideFaces[row][col];
                        int second = sideFaces[row][col + 1];
                        int third = sideFaces[row + 1][col];
                        int fourth = sideFaces[row + 1][col + 1];

                        Face f1 = new Face();
                        Face f2 = new Face();

                        // Columns rise in x and rows in y, so first, second, fourth runs
                        // counterclockwise seen from +z; the top cap uses that order and the
                        // bottom cap the reverse, so the two caps face opposite ways.
                        if (k == 1)
                        {
                            f1.vList[0] = (Vertex)v[first];
                            f1.vList[1] = (Vertex)v[second];
                            f1.vList[2] = (Vertex)v[fourth];

                            f2.vList[0] = (Vertex)v[first];
                            f2.vList[1] = (Vertex)v[fourth];
                            f2.vList[2] = (Vertex)v[third];
                        }
                        else
                        {
                            f1.vList[0] = (Vertex)v[first];
                            f1.vList[1] = (Vertex)v[fourth];
                            f1.vList[2] = (Vertex)v[second];

                            f2.vList[0] = (Vertex)v[first];
                            f2.vList[1] = (Vertex)v[third];
                            f2.vList[2] = (Vertex)v[fourth];
                        }


                        f.Add(f1);
                        f.Add(f2);
                    }
                }
            }

            // Copy vertices and faces
            vList = new Vertex[v.Count];
            fList = new Face[f.Count];

            for (int i = 0; i < v.Count; i++)
                vList[i] = (Vertex)v[i];
            for (int i = 0; i < f.Count; i++)
                fList[i] = (Face)f[i];

            GetXYSideKeyPoints();
        }




        /// <summary>
        /// Builds index lists for the twelve box edges and joins four at a time into a closed loop
        /// around one wall face. Two loops are appended to xSideKeyPoints and two to
        /// ySideKeyPoints. Both lists are cleared first, so repeated calls replace the loops. It
        /// needs numsec divisible by 4 and the ring-major layout. Each loop holds 2*level +
        /// 2*numrow distinct indices, for example 8 when level = 1 and numrow = 3.
        /// </summary>
        public void GetXYSideKeyPoints()
        {
            List<int>[] vertexOnSide = new List<int>[12];
            // Ring corners sit at indices 0, n, 2n and 3n, where n = numOnEachEdge.
            int numOnEachEdge = numsec / 4;
            int numOnTotalCylinderEdge = numrow + 1;
            for (int i = 0; i < 12; i++)
            {
                vertexOnSide[i] = new List<int>();
                // Entries 0-3 are the sides of the first ring and 8-11 the sides of the last ring,
                // each with n+1 indices from corner to corner. Entries 4-7 are the vertical edges
                // through corners 0, n, 2n and 3n, with one index per ring.
                if (i < 4 || i > 7)
                {
                    int start = (i < 4) ? i * numOnEachEdge : numrow * numsec + (i - 8) * numOnEachEdge;

                    for (int j = 0; j <= numOnEachEdge; j++)
                    {
                        int index = start + j;
                        // The last side of a ring ends at that ring's corner 0, so start+n wraps
                        // back by numsec; with numsec = 4, side 3 would reach 4 and becomes 0.
                        if ((i == 3 && j == numOnEachEdge) || (i == 11 && j == numOnEachEdge))
                        {
                            index -= numsec;
                        }
                        vertexOnSide[i].Add(index);
                    }
                }
                else
                {
                    int start = (i - 4) * numOnEachEdge;
                    for (int j = 0; j < numOnTotalCylinderEdge; j++)
                    {
                        vertexOnSide[i].Add(start + j * numsec);
                    }
                }
            }

            // Each row names the bottom, vertical, top and other vertical edge of one wall face.
            // Rows 0 and 1 cover the faces between corners n and 2n and between 3n and 0; rows 2
            // and 3 cover the faces between 0 and n and between 2n and 3n.
            int[][] sideSeq = { new int[]{ 1, 6, 9, 5 }, new int[] { 3, 4, 11, 7 }, new int[] { 5, 8, 4, 0 }, new int[] { 7, 10, 6, 2 } };

            List<int> xySide = null;
            xSideKeyPoints.Clear();
            ySideKeyPoints.Clear();

            for (int i = 0; i < 4; i++)
            {
                xySide = (i < 2) ? xSideKeyPoints : ySideKeyPoints;
                int first = sideSeq[i][0];
                int second = sideSeq[i][1];
                int third = sideSeq[i][2];
                int fourth = sideSeq[i][3];
                // Rows 0 and 1 take the bottom edge forward, the vertical edge upward without its
                // bottom corner, the top edge backward without the corner just added, and the
                // other vertical edge downward without either corner, so each corner appears once.
                if (i < 2)
                {
                    for (int j = 0; j < vertexOnSide[first].Count; j++)
                    {
                        xySide.Add(vertexOnSide[first][j]);
                    }
                    for (int j = 1; j < vertexOnSide[second].Count; j++)
                    {
                        xySide.Add(vertexOnSide[second][j]);
                    }
                    for (int j = vertexOnSide[third].Count - 2; j >= 0; j--)
                    {
                        xySide.Add(vertexOnSide[third][j]);
                    }
                    for (int j = vertexOnSide[fourth].Count - 2; j > 0; j--)
                    {
                        xySide.Add(vertexOnSide[fourth][j]);
                    }
                }
                else
                {
                    // Rows 2 and 3 go up one vertical edge, back along the top, down the other
                    // vertical edge, and then add only the inner points of the bottom edge, whose
                    // corners are already in the loop.
                    for (int j = 0; j < vertexOnSide[first].Count; j++)
                    {
                        xySide.Add(vertexOnSide[first][j]);
                    }
                    for (int j = vertexOnSide[second].Count - 2; j >= 0; j--)
                    {
                        xySide.Add(vertexOnSide[second][j]);
                    }
                    for (int j = vertexOnSide[third].Count - 2; j >= 0; j--)
                    {
                        xySide.Add(vertexOnSide[third][j]);
                    }
                    for (int j = 1; j < vertexOnSide[fourth].Count - 1; j++)
                    {
                        xySide.Add(vertexOnSide[fourth][j]);
                    }
                }
            }

        }




        /// <summary>
        /// Fixed box with x and y in [-1, 1]; vertices 0-3 form the bottom square counterclockwise
        /// from (1, 1), and 4-7 the top square. Only keyPoints is filled, with all eight indices.
        /// </summary>
        public Cuboid()
        {
            // 8 vertices
            vList = new Vertex[8];
            fList = new Face[12];

            double zMin = -0.5;
            double zMax = 0.5;

            // Vertices of the cube
            vList[0] = new Vertex(1.0, 1.0, zMin);
            vList[1] = new Vertex(-1.0, 1.0, zMin);
            vList[2] = new Vertex(-1.0, -1.0, zMin);
            vList[3] = new Vertex(1.0, -1.0, zMin);
            vList[4] = new Vertex(1.0, 1.0, zMax);
            vList[5] = new Vertex(-1.0, 1.0, zMax);
            vList[6] = new Vertex(-1.0, -1.0, zMax);
            vList[7] = new Vertex(1.0, -1.0, zMax);

            for (int i = 0; i < vList.Count(); i++)
            {
                vList[i].Index = i;
                keyPoints.Add(i);
            }


            // Faces of the cube
            fList[0] = new Face();
            // Faces 0-7 pair up on the four walls, 8-9 form the bottom and 10-11 the top, each
            // wound to face outward. For example, face 0 gives (v1-v0)×(v5-v0) = (-2,0,0)×(-2,0,1)
            // = (0,2,0), which faces +y.
            fList[0].vList[0] = vList[0]; fList[0].vList[1] = vList[1]; fList[0].vList[2] = vList[5];
            fList[1] = new Face();
            fList[1].vList[0] = vList[0]; fList[1].vList[1] = vList[5]; fList[1].vList[2] = vList[4];

            fList[2] = new Face();
            fList[2].vList[0] = vList[1]; fList[2].vList[1] = vList[2]; fList[2].vList[2] = vList[6];
            fList[3] = new Face();
            fList[3].vList[0] = vList[1]; fList[3].vList[1] = vList[6]; fList[3].vList[2] = vList[5];

            fList[4] = new Face();
            fList[4].vList[0] = vList[2]; fList[4].vList[1] = vList[3]; fList[4].vList[2] = vList[7];
            fList[5] = new Face();
            fList[5].vList[0] = vList[2]; fList[5].vList[1] = vList[7]; fList[5].vList[2] = vList[6];

            fList[6] = new Face();
            fList[6].vList[0] = vList[3]; fList[6].vList[1] = vList[0]; fList[6].vList[2] = vList[4];
            fList[7] = new Face();
            fList[7].vList[0] = vList[3]; fList[7].vList[1] = vList[4]; fList[7].vList[2] = vList[7];

            fList[8] = new Face();
            fList[8].vList[0] = vList[3]; fList[8].vList[1] = vList[1]; fList[8].vList[2] = vList[0];
            fList[9] = new Face();
            fList[9].vList[0] = vList[3]; fList[9].vList[1] = vList[2]; fList[9].vList[2] = vList[1];

            fList[10] = new Face();
            fList[10].vList[0] = vList[4]; fList[10].vList[1] = vList[5]; fList[10].vList[2] = vList[7];
            fList[11] = new Face();
            fList[11].vList[0] = vList[5]; fList[11].vList[1] = vList[6]; fList[11].vList[2] = vList[7];
        }

    }
}
