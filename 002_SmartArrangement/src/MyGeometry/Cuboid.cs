/*
 * Builds box-shaped meshes in three ways: a ring-and-row tessellation of a 2 by 2 by 1 box, a
 * variant whose ring outline and cap grid come from MyElement.myRect, and a plain box of 8
 * vertices and 12 triangles. The two level-based constructors lay out side vertices ring by ring
 * and record the bottom and top rings in zSideKeyPoints. They then triangulate the side bands and
 * caps, copy the lists into vList and fList, and call GetXYSideKeyPoints. That method reads only
 * numrow and numsec, so these must be set and the rings laid out ring-major before it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ModMed;

namespace MyGeometry
{
    public class Cuboid : Polyhedron
    {
        /// <summary>
        /// Divide: 
        /// Top/Bottom          cycle:  by division and index
        /// Side                cycle:  by indices
        /// Left/Right/Front    height: by division and indices; width: by equation
        /// </summary>
        public int numrow = 0;
        /// <summary>
        /// numsec is the vertex count per ring and numrow the number of side bands, so side
        /// vertices fill indices 0 to (numrow+1)*numsec-1, with ring r starting at r*numsec.
        /// </summary>
        public int numsec = 0;
        /// <summary>
        /// Filled by GetXYSideKeyPoints: xSideKeyPoints and ySideKeyPoints each hold the outline
        /// loops of two opposite side faces, one loop after the other.
        /// </summary>
        public List<int> xSideKeyPoints = new List<int>();
        public List<int> ySideKeyPoints = new List<int>();
        /// <summary>
        /// Holds the bottom ring indices followed by the top ring indices, added only by the
        /// level-based constructors.
        /// </summary>
        public List<int> zSideKeyPoints = new List<int>();
                
        #region WinCube
        public Cuboid(int level) : base()
        {
            ArrayList vl = new ArrayList();
            ArrayList fl = new ArrayList();

            // Level 1 gives 3 bands and 4 vertices per ring, one at each corner of the square.
            numrow = 3 * level;
            numsec = 4 * level;

            #region Vertices
            double rowlen = 1.0f / numrow;
            double tmp_x = 1;

            //Side
            double secangle = Math.PI * 2 / numsec;
            // Height runs from z=-0.5 at row 0 to +0.5 at row numrow, in steps of rowlen.
            double z = -0.5f;
            //Vertex index
            int count = 0;
            double x = tmp_x, y = tmp_x;
            double initial_ang = -Math.PI / 4;
            int rowvertcounts = numrow + 1;
            for (int r = 0; r < rowvertcounts; ++r)
            {
                for (int i = 0; i < numsec; ++i)
                {
                    double ang = (secangle * i) + initial_ang;
                    double ang_orig = ang;
                    // The next steps push each ray out onto the square max(|x|,|y|)=1 by folding
                    // ang into a range where 1/cos gives the distance to the nearest edge.
                    // Example: ang_orig=3π/4 gives sign 3, mul 2 and ang π/4, so tmp_x is √2 and
                    // the point is (-1, 1). A negative sign gives mul 0, because integer division
                    // truncates toward zero.
                    int sign = (int)(ang * 4 / Math.PI);
                    int mul = sign / 2 * 2;
                    ang -= mul * Math.PI / 4.0f;
                    ang = ang > Math.PI / 4 ? Math.PI / 2.0f - ang : ang;
                    tmp_x = 1 / Math.Cos(ang);
                    x = tmp_x * Math.Cos(ang_orig);
                    y = tmp_x * Math.Sin(ang_orig);
                    vl.Add(new Vertex(x, y, (z + r * rowlen)));
                    ++count;
                }
                // The first and last rings become the bottom and top outlines. startindex is the
                // first index of the ring just added.
                if (r == 0 || r == numrow)
                {
                    int startindex = count - numsec;
                    for (int j = 0; j < numsec; ++j)
                    {
                        this.zSideKeyPoints.Add(startindex++);
                    }
                }
            }
            // The cap centres follow all ring vertices, at (numrow+1)*numsec and the next index.
            // The cap fans reach them as vl.Count-2 and vl.Count-1, so nothing may be appended
            // after them.
            vl.Add(new Vertex(0,0,z));
            vl.Add(new Vertex(0,0,z+1));
            #endregion
            #region Indices
            for (int h = 0; h < vl.Count; ++h)
            {
                ((Vertex)vl[h]).Index = h;
            }
            #endregion
            #region Faces
            // Each side cell (r, s) fills slots 2*(r*numsec+s) and the one after it. Both Faces
            // are therefore added before being filled. The modulo joins the last sector to sector
            // 0.
            for (int r = 0; r < numrow; ++r)
            {
                for (int s = 0; s < numsec; ++s)
                {
                    fl.Add(new Face());
                    fl.Add(new Face());
                    ((Face)fl[2 * (r * numsec + s)]).vList[0] = (Vertex)vl[r * numsec + s];
                    ((Face)fl[2 * (r * numsec + s)]).vList[1] = (Vertex)vl[(r + 1) * numsec + (s + 1) % numsec];
                    ((Face)fl[2 * (r * numsec + s)]).vList[2] = (Vertex)vl[(r + 1) * numsec + s];

                    ((Face)fl[2 * (r * numsec + s) + 1]).vList[0] = (Vertex)vl[r * numsec + s];
                    ((Face)fl[2 * (r * numsec + s) + 1]).vList[1] = (Vertex)vl[r * numsec + (s + 1) % numsec];
                    ((Face)fl[2 * (r * numsec + s) + 1]).vList[2] = (Vertex)vl[(r + 1) * numsec + (s + 1) % numsec];
                }
            }

            //Cover Bot & Top
            for (int d = 0; d < numsec; ++d)
            {
                // This is the bottom fan from ring-0 edge (d+1, d) to the bottom centre. The top
                // fan below lists its corners in the opposite order, so the two caps wind opposite
                // ways.
                fl.Add(new Face());
                ((Face)fl[fl.Count - 1]).vList[0] = (Vertex)vl[(d + 1) % numsec];
                ((Face)fl[fl.Count - 1]).vList[1] = (Vertex)vl[d];
                ((Face)fl[fl.Count - 1]).vList[2] = (Vertex)vl[vl.Count - 2];
            }
            for (int d = 0; d < numsec; ++d)
            {
                fl.Add(new Face());
                ((Face)fl[fl.Count - 1]).vList[0] = (Vertex)vl[vl.Count - 1];
                ((Face)fl[fl.Count - 1]).vList[1] = (Vertex)vl[numrow * numsec + d];
                ((Face)fl[fl.Count - 1]).vList[2] = (Vertex)vl[numrow * numsec + (d + 1) % numsec];
            }
            #endregion
            #region Add input

            //Add Vertex
            this.vList = new Vertex[vl.Count];
            this.fList = new Face[fl.Count];

            //Add input
            for (int index = 0; index < vl.Count; ++index)
                this.vList[index] = (Vertex)vl[index];

            //Add input
            for (int index = 0; index < fl.Count; ++index)
                this.fList[index] = (Face)fl[index];
            #endregion

            // Must follow the setup above, since the side outlines are derived from numrow, numsec
            // and the ring-major layout.
            GetXYSideKeyPoints();
        }
        #endregion
        /// <summary>
        /// This variant takes the ring outline from MyElement.myRect.points, numrow from
        /// myRect.level, and 4*level ring vertices from level. The cap grid below uses ring points
        /// 0..level as its first row, level+i as its right column, 3*level down to 2*level as its
        /// last row and numsec-i as its left column.
        /// </summary>
        public Cuboid(byte level)
            : base()
        {
            List<Vertex> vl = new List<Vertex>();
            List<Face> fl = new List<Face>();

            numrow = MyElement.myRect.level;
            numsec = (int)(4 * level);

            double rowlen = 1.0f / numrow;
            double z = -0.5f, x, y;
            int count = 0;
            int rows = numrow + 1;
            double disRect = MyElement.myRect.width;
            Vector2d point;
            for (int r = 0; r < rows; ++r)
            {
                for (int c = 0; c < numsec; ++c)
                {
                    x = MyElement.myRect.points[c].x;
                    y = MyElement.myRect.points[c].y;
                    vl.Add(new Vertex(x, y, (z + r * rowlen)));
                    ++count;
                }
                if (r == 0 || r == numrow)
                {
                    int startindex = count - numsec;
                    for (int j = 0; j < numsec; ++j)
                    {
                        this.zSideKeyPoints.Add(startindex++);
                    }
                }
            }
            #region Front/Back
            // disRect is the spacing 2*width/level. Each cap gets (level-1)² interior points, made
            // from ring points 1..level-1 shifted by i*disRect in y. The bottom-cap points
            // (z=-0.5) start at index numsec*rows, and the top-cap points follow them.
            disRect = 2 * MyElement.myRect.width / level;
            for (int side = 0; side < 2; ++side)
            {
                z = side == 0 ? -0.5 : +0.5;
                for (int i = 1; i < level; ++i)
                {
                    for (int j = 1; j < level; ++j)
                    {
                        x = MyElement.myRect.points[j].x;
                        y = MyElement.myRect.points[j].y;
                        point = new Vector2d(x, y + (disRect * i));
                        vl.Add(new Vertex(point.x, point.y, z));
                    }
                }
            }
            #endregion
            for (int h = 0; h < vl.Count; ++h)
            {
                vl[h].Index = h;
            }
            // Side bands use the same two-triangles-per-cell indexing as the other level-based
            // constructor.
            for (int r = 0; r < numrow; ++r)
            {
                for (int i = 0; i < numsec; ++i)
                {
                    fl.Add(new Face());
                    fl.Add(new Face());
                    fl[2 * (r * numsec + i)].vList[0] = vl[r * numsec + i];
                    fl[2 * (r * numsec + i)].vList[1] = vl[(r + 1) * numsec + (i + 1) % numsec];
                    fl[2 * (r * numsec + i)].vList[2] = vl[(r + 1) * numsec + i];

                    fl[2 * (r * numsec + i) + 1].vList[0] = vl[r * numsec + i];
                    fl[2 * (r * numsec + i) + 1].vList[1] = vl[r * numsec + (i + 1) % numsec];
                    fl[2 * (r * numsec + i) + 1].vList[2] = vl[(r + 1) * numsec + (i + 1) % numsec];
                }
            }
            #region Cover Bot & Top
            /*
             * Lower Left -> Right -> Up
             */
            int[][] ind = new int[level + 1][];
            // az 0 builds the bottom cap and az 1 the top. delta moves ring indices to the top
            // ring, and delta2 moves interior indices past the bottom cap's (level-1)² points.
            for(int az=0; az<2; ++az)            
            {
                int delta = az == 0 ? 0 : numrow * numsec;
                // ind[i][j] is the vertex index of grid point (row i, column j). Example for level
                // 2 on the bottom cap: row 0 is 0,1,2; row 1 is 7, the first interior index, then
                // 3; row 2 is 6,5,4.
                for (int i = 0; i < level + 1; ++i)
                {
                    ind[i] = new int[level + 1];
                    if (i == 0)
                    {
                        for (int j = 0; j < level + 1; ++j)
                        {
                            ind[i][j] = j + delta;
                        }
                    }
                    else if (i == level)
                    {
                        int index = 0;
                        // The last row reads ring indices from 3*level down to 2*level, so its
                        // columns run the same way as row 0.
                        for (int j = level * 3; j >= level * 2; --j)
                        {
                            ind[i][index++] = j + delta;
                        }
                    }
                    else
                    {
                        int index1 = numsec - i;
                        int index2 = level + i;
                        int delta2 = az == 0 ? 0 : (level - 1) * (level - 1);
                        int deltaIn = numsec * rows + delta2;
                        ind[i][0] = index1 + delta;
                        ind[i][level] = index2 + delta;
                        for (int j = 0; j < level - 1; ++j)
                        {
                            ind[i][j + 1] = deltaIn + (i - 1) * (level - 1) + j;
                        }
                    }
                }
                // Each grid cell becomes two triangles. The top cap orders them (id1,id2,id4) and
                // (id1,id4,id3), and the bottom cap reverses each, so the caps wind opposite ways.
                for (int r = 0; r < level; ++r)
                {
                    for (int c = 0; c < level; ++c)
                    {
                        int id1 = ind[r][c];
                        int id2 = ind[r][c + 1];
                        int id3 = ind[r + 1][c];
                        int id4 = ind[r + 1][c + 1];
                        Face face1 = new Face(),
                        face2 = new Face();
                        if (az == 1)
                        {
                            face1.vList[0] = vl[id1];
                            face1.vList[1] = vl[id2];
                            face1.vList[2] = vl[id4];
                            face2.vList[0] = vl[id1];
                            face2.vList[1] = vl[id4];
                            face2.vList[2] = vl[id3];
                        }
                        else
                        {
                            face1.vList[0] = vl[id1];
                            face1.vList[1] = vl[id4];
                            face1.vList[2] = vl[id2];
                            face2.vList[0] = vl[id1];
                            face2.vList[1] = vl[id3];
                            face2.vList[2] = vl[id4];
                        }
                        fl.Add(face1);
                        fl.Add(face2);
                    }
                }
            }
            #endregion

            //Add Vertex
            this.vList = new Vertex[vl.Count];
            this.fList = new Face[fl.Count];

            //Add input
            for (int index = 0; index < vl.Count; ++index)
                this.vList[index] = vl[index];

            //Add input
            for (int index = 0; index < fl.Count; ++index)
                this.fList[index] = fl[index];

            GetXYSideKeyPoints();
        }
        /// <summary>
        /// Splits the box outline into 12 edges, then chains four edges per side face into a closed
        /// loop of vertex indices. Edges 0-3 are bottom-ring segments of increment+1 indices
        /// starting at i*increment, and edges 8-11 are the same on the top ring. Edges 4-7 are
        /// vertical columns at ring index (i-4)*increment, with one index per ring.
        /// </summary>
        public void GetXYSideKeyPoints()
        {
            List<int>[] sideCorners = new List<int>[12];
            int increment = numsec / 4;
            int numSecMove = numrow + 1;
            for (int i = 0; i < 12; i++)
            {
                sideCorners[i] = new List<int>();
                if (i < 4 || i > 7)
                {
                    int init = i < 4 ? i * increment : numrow * numsec + (i - 8) * increment;
                    for (int j = 0; j <= increment; ++j)
                    {
                        int index = init + j;
                        // The last point of segments 3 and 11 is pulled back by numsec, which
                        // wraps it to the ring's first vertex. Level 1 (numsec 4, numrow 3) gives
                        // edge 3 = [3, 0] and edge 11 = [15, 12].
                        if (i == 3 && j == increment || i == 11 && j == increment)
                        {
                            index -= numsec;
                        }
                        sideCorners[i].Add(index);
                    }
                }
                else
                {
                    int init = (i - 4) * increment;
                    for (int j = 0; j < numSecMove; ++j)
                    {
                        sideCorners[i].Add(init + j * numsec);
                    }
                }
            }
            // Each row lists one face's edges in loop order. Rows 0-1 go to xSideKeyPoints and
            // rows 2-3 to ySideKeyPoints. With the first constructor's corners, rows 0-1 are the
            // y=±1 faces and rows 2-3 the x=±1 faces.
            int[][] cornerSeg = new int[4][];
            cornerSeg[0] = new int[4] {1, 6, 9, 5 };
            cornerSeg[1] = new int[4] {3, 4, 11, 7 };
            cornerSeg[2] = new int[4] { 5, 8, 4, 0 };
            cornerSeg[3] = new int[4] { 7, 10, 6, 2 };
            List<int> curSideCorner = null;
            this.xSideKeyPoints.Clear();
            this.ySideKeyPoints.Clear();
            for (int i = 0; i < 4; i++)
            {
                curSideCorner = i < 2 ? this.xSideKeyPoints : this.ySideKeyPoints;
                int u0 = cornerSeg[i][0],
                    u1 = cornerSeg[i][1],
                    u2 = cornerSeg[i][2],
                    u3 = cornerSeg[i][3];
                // The copy loops skip the first or last entry of an edge wherever that corner is
                // already in the loop, so each boundary index appears once. Level 1, row 0 gives
                // 1,2 then 6,10,14 then 13 then 9,5.
                if (i < 2)
                {
                    for (int j = 0; j < sideCorners[u0].Count; j++)
                    {
                        curSideCorner.Add(sideCorners[u0][j]);
                    }
                    for (int j = 1; j < sideCorners[u1].Count; j++)
                    {
                        curSideCorner.Add(sideCorners[u1][j]);
                    }
                    for (int j = sideCorners[u2].Count - 2; j >= 0; j--)
                    {
                        curSideCorner.Add(sideCorners[u2][j]);
                    }
                    for (int j = sideCorners[u3].Count - 2; j > 0; j--)
                    {
                        curSideCorner.Add(sideCorners[u3][j]);
                    }
                }
                else
                {
                    for (int j = 0; j < sideCorners[u0].Count; j++)
                    {
                        curSideCorner.Add(sideCorners[u0][j]);
                    }
                    for (int j = sideCorners[u1].Count - 2; j >= 0; j--)
                    {
                        curSideCorner.Add(sideCorners[u1][j]);
                    }
                    for (int j = sideCorners[u2].Count - 2; j >= 0; j--)
                    {
                        curSideCorner.Add(sideCorners[u2][j]);
                    }
                    for (int j = 1; j < sideCorners[u3].Count - 1; j++)
                    {
                        curSideCorner.Add(sideCorners[u3][j]);
                    }
                }
            }
        }
        #region Basic Cuboid
        /// <summary>
        /// Builds a minimal box with corners (±1, ±1) at z=-0.5 (vertices 0-3) and z=0.5 (vertices
        /// 4-7). Faces 0-7 are the sides, 8-9 the bottom and 10-11 the top. Each vertex index is
        /// also added to the inherited keyPoints.
        /// </summary>
        public Cuboid()
            : base()
        {
            vList = new Vertex[8];
            fList = new Face[6 * 2];

            double depth = -0.5, height = 0.5;

            vList[0] = new Vertex(1, 1, depth);
            vList[1] = new Vertex(-1, 1, depth);
            vList[2] = new Vertex(-1, -1, depth);
            vList[3] = new Vertex(1, -1, depth);
            vList[4] = new Vertex(1, 1, height);
            vList[5] = new Vertex(-1, 1, height);
            vList[6] = new Vertex(-1, -1, height);
            vList[7] = new Vertex(1, -1, height);

            for (int i = 0; i < vList.Count(); ++i)
            {
                vList[i].Index = i;
                this.keyPoints.Add(i);
            }

            //Add faces
            fList[0] = new Face();
            fList[0].vList[0] = vList[0];
            fList[0].vList[1] = vList[1];
            fList[0].vList[2] = vList[5];

            fList[1] = new Face();
            fList[1].vList[0] = vList[0];
            fList[1].vList[1] = vList[5];
            fList[1].vList[2] = vList[4];

            fList[2] = new Face();
            fList[2].vList[0] = vList[1];
            fList[2].vList[1] = vList[2];
            fList[2].vList[2] = vList[6];

            fList[3] = new Face();
            fList[3].vList[0] = vList[1];
            fList[3].vList[1] = vList[6];
            fList[3].vList[2] = vList[5];

            fList[4] = new Face();
            fList[4].vList[0] = vList[2];
            fList[4].vList[1] = vList[3];
            fList[4].vList[2] = vList[7];

            fList[5] = new Face();
            fList[5].vList[0] = vList[2];
            fList[5].vList[1] = vList[7];
            fList[5].vList[2] = vList[6];

            fList[6] = new Face();
            fList[6].vList[0] = vList[3];
            fList[6].vList[1] = vList[0];
            fList[6].vList[2] = vList[4];

            fList[7] = new Face();
            fList[7].vList[0] = vList[3];
            fList[7].vList[1] = vList[4];
            fList[7].vList[2] = vList[7];

            fList[8] = new Face();
            fList[8].vList[0] = vList[3];
            fList[8].vList[1] = vList[1];
            fList[8].vList[2] = vList[0];

            fList[9] = new Face();
            fList[9].vList[0] = vList[3];
            fList[9].vList[1] = vList[2];
            fList[9].vList[2] = vList[1];

            fList[10] = new Face();
            fList[10].vList[0] = vList[4];
            fList[10].vList[1] = vList[5];
            fList[10].vList[2] = vList[7];

            fList[11] = new Face();
            fList[11].vList[0] = vList[5];
            fList[11].vList[1] = vList[6];
            fList[11].vList[2] = vList[7];
        }
        #endregion
    }
}
