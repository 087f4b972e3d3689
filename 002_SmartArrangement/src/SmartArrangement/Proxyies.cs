/*
 * Builds deformable proxy shapes from sphere, cylinder and cuboid meshes. Each constructor copies
 * the mesh's vertex positions into the start and initial arrays and groups the mesh's key-point
 * vertex indices into feature curves. The cuboid also builds, for each axis, an ordered list of
 * index slices running from one end of the box to the other. UpdateShape rewrites every interior
 * slice as a straight blend of the two end slices, first for the chosen axis and then for the
 * other two, and then refreshes key points, curve data, the fit scale and the curve frames. The
 * cuboid's six curves are kept in a fixed order (z pair, x pair, y pair), and FindFeatureCurve,
 * FindWhichAxis, UpdateScale and UpdateCurveOrientation all index curves by that order.
 */
using MyGeometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Vector3d = MyGeometry.Vector3d;
using Matrix4d = MyGeometry.Matrix4d;

namespace SmartArrangement
{
    /// <summary>
    /// Sphere proxy with a single feature curve that holds every key point the sphere mesh reports.
    /// </summary>
    public class SphereProxy : Proxy
    {
        public int level = 16;
        public SphereProxy()
        {
            MyGeometry.Sphere sphere = new MyGeometry.Sphere(16);

            OrigMesh = sphere.GetMesh();
            FitMesh = sphere.GetMesh();
            type = Proxy.ProxyType.Sphere;

            // Clone gives each array its own copy, so later writes to one do not show in the other
            // or in the array VertexPos returned.
            startPosition = OrigMesh.VertexPos.Clone() as double[];
            initialPosition = OrigMesh.VertexPos.Clone() as double[];

            featuredCurves = new List<FeatureCurve>();
            // Curve 0 takes the sphere's key points in their list order, one KeyPoint per vertex
            // index.
            FeatureCurve curve = new FeatureCurve(this, 0);
            int len = sphere.keyPoints.Count;
            for (int i = 0; i < len; i++)
            {
                int vertexIndex = sphere.keyPoints[i];
                KeyPoint keypoint = new KeyPoint(this,vertexIndex);
                curve.keyPoints.Add(keypoint);
            }
            featuredCurves.Add(curve);
        }
    }

    /// <summary>
    /// Cylinder proxy whose key points are split into two end curves.
    /// </summary>
    public class CylinderProxy : Proxy
    {
        public CylinderProxy()
        {
            MyGeometry.Cylinder cyli = new MyGeometry.Cylinder(4);

            OrigMesh = cyli.GetMesh();
            FitMesh = cyli.GetMesh();
            type = Proxy.ProxyType.Cylinder;

            startPosition = OrigMesh.VertexPos.Clone() as double[];
            initialPosition = OrigMesh.VertexPos.Clone() as double[];

            // Ring count and ring size are copied from the generated cylinder so that index
            // arithmetic on the proxy matches the mesh layout.
            numrow = cyli.numrow;
            numsec = cyli.numsec;

            featuredCurves = new List<FeatureCurve>();

            int len = cyli.keyPoints.Count;
            // Integer halving gives any odd key point to the second curve: with 9 key points,
            // curve 0 gets indices 0..3 and curve 1 gets indices 4..8.
            int halfLen = len / 2;

            FeatureCurve curveTop = new FeatureCurve(this, 0);
            int i=0;
            KeyPoint keypoint;
            for(;i<halfLen;i++)
            {
                keypoint = new KeyPoint(this, cyli.keyPoints[i]);
                curveTop.keyPoints.Add(keypoint);
            }

            FeatureCurve curveBottom = new FeatureCurve(this, 1);
            i = halfLen;
            for (; i < len; i++)
            {
                keypoint = new KeyPoint(this, cyli.keyPoints[i]);
                curveBottom.keyPoints.Add(keypoint);
            }

            featuredCurves.Add(curveTop);
            featuredCurves.Add(curveBottom);
        }
    }

    /// <summary>
    /// Cuboid proxy with six end curves and per-axis vertex slices that let the box be stretched
    /// along one axis while the vertices in between stay evenly spaced.
    /// </summary>
    public class CuboidProxy : Proxy
    {
        /// <summary>
        /// Overwritten with 8 in the constructor, before the Cuboid is built and before any rect
        /// builder reads it.
        /// </summary>
        public int level = -1;
        /// <summary>
        /// Written by UpdateShape with the axis that was last passed in.
        /// </summary>
        public int whichAxisTranscated = 2;//0=x,1=y,2=z;
        /// <summary>
        /// each rect is a list of indices, starting from the rects at one end
        /// </summary>
        public List<List<int>> xRects = null;
        /// <summary>
        /// yRects and zRects stay null until GetXYZRects fills them in the constructor; UpdateRects
        /// returns without doing anything when the chosen list is null.
        /// </summary>
        public List<List<int>> yRects = null;
        public List<List<int>> zRects = null;

        /// <summary>
        /// Separate copy of the initial positions, taken once the rects are built.
        /// </summary>
        private double[] staticPosition = null;

        public CuboidProxy()
        {
            // The same level sets the cuboid's resolution and drives the index arithmetic in every
            // rect builder and in FindFeatureCurve, so all of them agree only while this value and
            // the mesh match.
            level = 8;
            MyGeometry.Cuboid cuboid = new MyGeometry.Cuboid((byte)level);

            OrigMesh = cuboid.GetMesh();
            FitMesh = cuboid.GetMesh();
            type = Proxy.ProxyType.Cuboid;

            startPosition = OrigMesh.VertexPos.Clone() as double[];
            initialPosition = OrigMesh.VertexPos.Clone() as double[];

            numrow = cuboid.numrow;
            numsec = cuboid.numsec;

            featuredCurves = new List<FeatureCurve>();

            // z-side key points form curves 0 and 1, split in half the same way as for the
            // cylinder.
            int len = cuboid.zSideKeyPoints.Count;
            int halfLen = len / 2;

            FeatureCurve curveTop = new FeatureCurve(this, 0);
            int i = 0;
            KeyPoint keypoint;
            for (; i < halfLen; i++)
            {
                keypoint = new KeyPoint(this, cuboid.zSideKeyPoints[i]);
                curveTop.keyPoints.Add(keypoint);
            }
            FeatureCurve curveBottom = new FeatureCurve(this, 1);
            i = halfLen;
            for (; i < len; i++)
            {
                keypoint = new KeyPoint(this, cuboid.zSideKeyPoints[i]);
                curveBottom.keyPoints.Add(keypoint);
            }

            // x-side key points form curves 2 and 3.
            len = cuboid.xSideKeyPoints.Count;
            halfLen = len / 2;
            FeatureCurve curveLeft = new FeatureCurve(this, 2);
            i = 0;
            for (; i < halfLen; i++)
            {
                keypoint = new KeyPoint(this, cuboid.xSideKeyPoints[i]);
                curveLeft.keyPoints.Add(keypoint);
            }
            FeatureCurve curveRight = new FeatureCurve(this, 3);
            i = halfLen;
            for (; i < len; i++)
            {
                keypoint = new KeyPoint(this, cuboid.xSideKeyPoints[i]);
                curveRight.keyPoints.Add(keypoint);
            }

            // y-side key points form curves 4 and 5.
            len = cuboid.ySideKeyPoints.Count;
            halfLen = len / 2;
            FeatureCurve curveFront = new FeatureCurve(this, 4);
            i = 0;
            for (; i < halfLen; i++)
            {
                keypoint = new KeyPoint(this, cuboid.ySideKeyPoints[i]);
                curveFront.keyPoints.Add(keypoint);
            }
            FeatureCurve curveBack = new FeatureCurve(this, 5);
            i = halfLen;
            for (; i < len; i++)
            {
                keypoint = new KeyPoint(this, cuboid.ySideKeyPoints[i]);
                curveBack.keyPoints.Add(keypoint);
            }

            // This order is relied on elsewhere: indices 0/1 mean z, 2/3 mean x and 4/5 mean y in
            // FindWhichAxis, UpdateScale and UpdateCurveOrientation.
            featuredCurves.Add(curveTop);
            featuredCurves.Add(curveBottom);
            featuredCurves.Add(curveLeft);
            featuredCurves.Add(curveRight);
            featuredCurves.Add(curveFront);
            featuredCurves.Add(curveBack);

            // Needs numrow, numsec and level to be set first, because every slice index is
            // computed from them.
            GetXYZRects();
            staticPosition = initialPosition.Clone() as double[];
        }

        /// <summary>
        /// In one-degree-of-freedom mode only the z pair (curves 0 and 1) is kept; afterwards
        /// FindFeatureCurve returns null for side vertices and UpdateScale updates only the z
        /// scale.
        /// </summary>
        public void UpdateFeatureCurves()
        {
            if (onedegreeFreedom)
            {
                List<FeatureCurve> updatedCurve = new List<FeatureCurve>();
                for (int i = 0; i < 2; i++)
                {
                    updatedCurve.Add(featuredCurves[i]);
                }
                featuredCurves = updatedCurve;
            }
        }

        /// <summary>
        /// x slices first, then y, then z; each builder replaces its own list and does not depend
        /// on the others.
        /// </summary>
        public void GetXYZRects()
        {
            GetXRects();
            GetYRects();
            GetZRects();
        }

        /// <summary>
        /// z slices are whole rings: rects[0] is ring 0 plus the inner bottom cap, the last entry
        /// is ring numrow plus the inner top cap, and each ring in between is a slice on its own.
        /// </summary>
        public void GetZRects()
        {
            zRects = new List<List<int>>();
            List<int> topVerts = new List<int>();
            List<int> bottomVerts = new List<int>();

            //first -- top and bottom verts
            int wallverts = (level - 1)*(level - 1);
            // With level 8, numsec 32 and numrow 8 the inner caps hold 49 vertices each; the
            // bottom slice is 0..31 plus 288..336, and the top slice is 256..287 plus 337..385.
            for (int j = 0; j < 2; j++)
            {
                int disT = j == 0 ? 0 : (numrow) * numsec;
                List<int> rectT = j == 0 ? bottomVerts : topVerts;
                for (int i = 0; i < numsec; i++)
                {
                    rectT.Add(i + disT);
                }

                int disBottom = j == 0 ? 0 : wallverts;
                // Inner cap vertices follow all (numrow+1)*numsec ring vertices, with the bottom
                // cap first and the top cap wallverts further on.
                int disBottom1 = numsec*(numrow+1) + disBottom;
                for(int i=0;i<wallverts;i++){
                    rectT.Add(disBottom1+i);
                }
            }

            zRects.Add(bottomVerts);
            // Middle slices hold only numsec ring vertices, fewer than the end slices, so
            // UpdateRects pairs them with just the leading ring part of each end slice, position
            // by position.
            for (int r = 1; r < numrow; r++)
            {
                List<int> temp = new List<int>();
                for (int i = 0; i < numsec; i++)
                {
                    temp.Add(r * numsec + i);
                }
                zRects.Add(temp);
            }
            zRects.Add(topVerts);
        }

        /// <summary>
        /// Variant builder for the x slices: each end slice is every ring vertex in level+1
        /// neighbouring columns, and the interior slices are built as in GetXRects.
        /// </summary>
        public void GetXRects_old(){
             xRects = new List<List<int>>();
            List<int> leftVerts = new List<int>();
            List<int> rightVerts = new List<int>();
            //first
            for (int i = 0; i < 2; i++)
            {
                int dis = i == 0 ? level*3 : level;
                List<int> temp = i == 0 ? rightVerts : leftVerts;
                for (int ss = 0; ss < level + 1; ss++)
                {
                    for (int rr = 0; rr < numrow + 1; rr++)
                    {
                        int ub = rr * numsec;
                        // The modulo wraps the column position past the ring seam, so columns
                        // 3*level..4*level reach back to position 0.
                        temp.Add((dis + ss) % numsec+ub );
                    }
                }
            }
            xRects.Add(rightVerts);
            int middleDis = (numrow + 1) * numsec;
            int middleDis2 = middleDis - numsec;
            for (int r = 1; r < level; r++)
            {
                List<int> rect = new List<int>();
                int verts = level - 1;
                //1st
                int dis = r;
                for (int i = 0; i < numrow + 1; i++)
                {
                    rect.Add(i*numsec + dis);
                }
                //2nd
                dis = (r - 1) + middleDis + verts * verts;
                for (int i = 0; i < level - 1; i++)
                {
                    rect.Add(dis + i*verts);
                }
                //3rd
                dis = level * 3 - r + middleDis2;
                for (int i = 0; i < numrow + 1; i++)
                {
                    rect.Add(dis - i * numsec);
                }
                //4th
                dis = verts * (level - 2) + middleDis + r - 1;
                for (int i = 0; i < level - 1; i++)
                {
                    rect.Add(dis - i * verts);
                }
                xRects.Add(rect);
            }

            xRects.Add(leftVerts);
        }

        /// <summary>
        /// Builds x slices as closed loops of equal length: one column up, across the top, one
        /// column down, across the bottom. Every loop must have the same length and start point
        /// because UpdateRects blends them position by position.
        /// </summary>
        public void GetXRects(){
                         xRects = new List<List<int>>();
            List<int> leftVerts = new List<int>();
            List<int> rightVerts = new List<int>();
            //first
            for (int i = 0; i < 2; i++)
            {
                // The right end slice starts at ring position 0 and the left end slice starts at
                // position level.
                int dis = i == 0 ? 0 : level;
                List<int> temp = i == 0 ? rightVerts : leftVerts;

                int lastIndex = dis;
                for (int rr = 0; rr < numrow + 1; rr++)
                    temp.Add(rr * numsec + dis);

                // For the right slice, adding numsec to the last column vertex moves one past the
                // top ring, so subtracting 1..level walks that ring backwards: with numsec 32,
                // numrow 8 and level 8 this adds 287 down to 280.
                lastIndex = i == 0 ? temp[temp.Count - 1]+numsec : temp[temp.Count - 1];
                if (i == 0)
                {
                    for (int s = 1; s <= level; s++)
                        temp.Add(lastIndex - s);
                }
                else{
                    for (int s = 1; s <= level; s++)
                        temp.Add(lastIndex + s);
                }

                lastIndex = temp[temp.Count - 1];
                // Walks back down the column at the far corner, for example 248, 216, ..., 24.
                for (int rr = 1; rr < numrow + 1; rr++)
                    temp.Add(lastIndex - rr * numsec);

                lastIndex = temp[temp.Count - 1];
                // Closes the loop along ring 0 without repeating the start column; the right slice
                // ends 25..31, giving 9+8+8+7 = 32 entries.
                if (i == 0)
                {
                    for (int s = 1; s < level; s++)
                        temp.Add(lastIndex + s);
                }
                else
                {
                    for (int s = 1; s < level; s++)
                        temp.Add(lastIndex - s);
                }
            }
            xRects.Add(rightVerts);
            int middleDis = (numrow + 1) * numsec;
            int middleDis2 = middleDis - numsec;
            // Interior slice r is the column at position r going up, then a line of the top cap,
            // then the column at 3*level - r going down, then a line of the bottom cap. With
            // numrow 8 and level 8 that is 9+7+9+7 = 32 entries, the same as each end loop.
            for (int r = 1; r < level; r++)
            {
                List<int> rect = new List<int>();
                int verts = level - 1;
                //1st
                int dis = r;
                for (int i = 0; i < numrow + 1; i++)
                {
                    rect.Add(i*numsec + dis);
                }
                //2nd
                dis = (r - 1) + middleDis + verts * verts;
                // Walks a column of the inner top cap grid in steps of level-1, beginning at
                // offset r-1 after the bottom cap's (level-1)^2 vertices.
                for (int i = 0; i < level - 1; i++)
                {
                    rect.Add(dis + i*verts);
                }
                //3rd
                dis = level * 3 - r + middleDis2;
                // Starts on the top ring at position 3*level - r and steps down one ring each
                // time.
                for (int i = 0; i < numrow + 1; i++)
                {
                    rect.Add(dis - i * numsec);
                }
                //4th
                dis = verts * (level - 2) + middleDis + r - 1;
                // Walks back across the inner bottom cap in steps of level-1, so the loop closes
                // at its start.
                for (int i = 0; i < level - 1; i++)
                {
                    rect.Add(dis - i * verts);
                }
                xRects.Add(rect);
            }

            xRects.Add(leftVerts);
        }

        /// <summary>
        /// Variant builder for the y slices: each end slice is every ring vertex in level+1
        /// neighbouring columns starting at 2*level or 0, and the interior slices are built as in
        /// GetYRects.
        /// </summary>
        public void GetYRects_old()
        {
            yRects = new List<List<int>>();
            List<int> frontVerts = new List<int>();
            List<int> backVerts = new List<int>();
            //first
            for (int i = 0; i < 2; i++)
            {
                int dis = i == 0 ? level*2 : 0;
                List<int> temp = i == 0 ? backVerts : frontVerts;
                for (int ss = 0; ss < level + 1; ss++)
                {
                    for (int rr = 0; rr < numrow + 1; rr++)
                    {
                        int ub = rr * numsec;
                        temp.Add( dis + ss+ub);
                    }
                }
            }
            yRects.Add(backVerts);

            int middleDis = (numrow + 1) * numsec;
            int middleDis2 = middleDis - numsec;
            for (int r = 1; r < level; r++)
            {
                List<int> rect = new List<int>();
                int verts = level - 1;
                //1st
                int dis = level*3 + r;
                for (int i = 0; i < numrow + 1; i++)
                {
                    rect.Add(i * numsec + dis);
                }
                //2nd
                dis = verts * (verts + verts - r) + middleDis;
                for (int i = 0; i < level - 1; i++)
                {
                    rect.Add(dis + i);
                }
                //3rd
                dis = level * 2 - r + middleDis2;
                for (int i = 0; i < numrow + 1; i++)
                {
                    rect.Add(dis - i * numsec);
                }
                //4th
                dis = middleDis + verts * (level - r) - 1;
                for (int i = 0; i < level - 1; i++)
                {
                    rect.Add(dis - i);
                }
                yRects.Add(rect);
            }
            yRects.Add(frontVerts);
        }

        /// <summary>
        /// Builds y slices as loops of the same shape as the x loops, but between ring positions
        /// 16..24 (back, first) and 0..8 (front, last) when level is 8.
        /// </summary>
        public void GetYRects(){
                         yRects = new List<List<int>>();
            List<int> frontVerts = new List<int>();
            List<int> backVerts = new List<int>();
            //first
            for (int i = 0; i < 2; i++)
            {
                // The back slice starts at column 3*level and the front slice starts at column 0.
                int dis = i == 0 ? level*3 : 0;
                List<int> temp = i == 0 ? backVerts : frontVerts;

                int lastIndex = dis;
                for (int rr = 0; rr < numrow + 1; rr++)
                    temp.Add(rr * numsec + dis);


                // Unlike GetXRects, no numsec is added here, so the back slice walks the top ring
                // downward from its own column: with level 8 the back slice gets 279..272 after
                // column 24's top vertex 280.
                lastIndex = temp[temp.Count - 1];
                if (i == 0)
                {
                    for (int s = 1; s <= level; s++)
                        temp.Add(lastIndex - s);
                }
                else{
                    for (int s = 1; s <= level; s++)
                        temp.Add(lastIndex + s);
                }

                lastIndex = temp[temp.Count - 1];
                for (int rr = 1; rr < numrow + 1; rr++)
                    temp.Add(lastIndex - rr * numsec);

                lastIndex = temp[temp.Count - 1];
                if (i == 0)
                {
                    for (int s = 1; s < level; s++)
                        temp.Add(lastIndex + s);
                }
                else
                {
                    for (int s = 1; s < level; s++)
                        temp.Add(lastIndex - s);
                }
            }

            yRects.Add(backVerts);


            int middleDis = (numrow + 1) * numsec;
            int middleDis2 = middleDis - numsec;
            // Interior slice r runs up the column at 3*level + r, along a top cap row, down the
            // column at 2*level - r and back along a bottom cap row.
            for (int r = 1; r < level; r++)
            {
                List<int> rect = new List<int>();
                int verts = level - 1;
                //1st
                int dis = level * 3 + r;
                for (int i = 0; i < numrow + 1; i++)
                {
                    rect.Add(i * numsec + dis);
                }
                //2nd
                dis = verts * (verts + verts - r) + middleDis;
                // Top cap row (level-1) - r, read left to right; the first verts*verts entries
                // after middleDis belong to the bottom cap.
                for (int i = 0; i < level - 1; i++)
                {
                    rect.Add(dis + i);
                }
                //3rd
                dis = level * 2 - r + middleDis2;
                for (int i = 0; i < numrow + 1; i++)
                {
                    rect.Add(dis - i * numsec);
                }
                //4th
                dis = middleDis + verts * (level - r) - 1;
                // Bottom cap row level-r-1, read from its last vertex back to its first, so the
                // loop returns to its starting column.
                for (int i = 0; i < level - 1; i++)
                {
                    rect.Add(dis - i);
                }

                yRects.Add(rect);
            }
            yRects.Add(frontVerts);
        }

        /// <summary>
        /// Maps a mesh vertex to the end curve it belongs to, or returns null for an index outside
        /// the mesh, for a side vertex after the curves were cut to two, or when no quarter
        /// matches.
        /// </summary>
        public FeatureCurve FindFeatureCurve(int vertexId)
        {
            int verts = FitMesh.VertexCount;
            if (vertexId < 0 || vertexId >= verts)
                return null;
            int isTop = -1;
            // The top ring and the top cap inner vertices count as top; the first ring and the
            // bottom cap inner vertices count as bottom; any other vertex is sorted into a side
            // curve by which quarter of its ring it falls in.
            int capStart = numsec * (numrow + 1);
            int wallverts = (level - 1) * (level - 1);
            if (vertexId >= numrow * numsec && vertexId < capStart || vertexId >= capStart + wallverts)
                isTop = 1;
            else if (vertexId < numsec || vertexId >= capStart)
                isTop = 0;
            else
            {
                // The ring position picks a quarter of the ring: with numsec 32, vertex 77 is at
                // position 13, and 13/8 = 1 selects curve 2. Quarters 0..3 map to curves 4, 2, 5
                // and 3, and any quotient outside 0..3 leaves -1.
                int tryit = vertexId % numsec;
                int four = numsec / 4;
                int four2 = tryit / four;
                switch (four2)
                {
                    case 0:
                         isTop = 4;
                        break;
                    case 1:
                        isTop = 2;
                        break;
                    case 2:
                         isTop = 5;
                        break;
                    case 3:
                        isTop = 3;
                        break;
                }
            }

            // Guards against side curves having been dropped by UpdateFeatureCurves.
            if(isTop!=-1 && isTop < featuredCurves.Count)
                return featuredCurves[isTop];

            return null;
        }

        /// <summary>
        /// Returns the axis the grabbed curve moves along: 2 (z) for curves 0 and 1, 0 (x) for
        /// curves 2 and 3, 1 (y) for curves 4 and 5, and -1 when there is no handle.
        /// </summary>
        public int FindWhichAxis()
        {
            if (handleCurve == null) return -1;
            // IndexOf gives -1 for a curve not in the list, which falls into the first test and
            // yields axis 2.
            int id = featuredCurves.IndexOf(handleCurve);
            if (id < 2) return 2;
            if (id < 4) return 0;
            return 1;
        }

        /// <summary>
        /// Edits FitMesh.VertexPos in place, keeping the first and last slices fixed and moving
        /// each vertex of every slice in between onto the straight line between its partners in the
        /// two end slices.
        /// </summary>
        public void UpdateRects(int whichAxis)
        {
            List<List<int>> rects = null;
            switch (whichAxis)
            {
                case 0:
                    rects = this.xRects;
                    break;
                case 1:
                    rects = this.yRects;
                    break;
                case 2:
                    rects = this.zRects;
                    break;
            }
            if (rects == null) return;
            int len = rects.Count;

            double[] vertpos = FitMesh.VertexPos;

            // Despite the names, rects[0] is the first slice of the list (for z, the bottom ring)
            // and rects[len-1] is the last.
            List<int> fromTopRect = rects[0];
            List<int> fromBottomRect = rects[len - 1];

            for (int r = 1; r < len-1; r++)
            {
                List<int> tempRect = rects[r];
                // The weight grows evenly with slice number: with 9 slices, slice 3 gets 5/8 of
                // rects[0] plus 3/8 of rects[8].
                double equlParam = r / (double)(len - 1);
                double oneminusequlparam = 1d - equlParam;
                int c = 0;
                // c pairs the c-th vertex of this slice with the c-th vertex of each end slice, so
                // an interior slice may not be longer than either end slice.
                foreach (int i in tempRect)
                {
                    int ti1 = fromTopRect[c] * 3;
                    int ti2 = fromBottomRect[c] * 3;
                    int it = i * 3;
                    vertpos[it] = oneminusequlparam * vertpos[ti1] + equlParam * vertpos[ti2];
                    vertpos[it + 1] = oneminusequlparam * vertpos[ti1 + 1] + equlParam * vertpos[ti2 + 1];
                    vertpos[it + 2] = oneminusequlparam * vertpos[ti1 + 2] + equlParam * vertpos[ti2 + 2];
                    c++;
                }
            }
        }

        /// <summary>
        /// Applies a stretch along whichAxis to the whole mesh and brings the proxy's derived data
        /// back in line with the moved vertices.
        /// </summary>
        public void UpdateShape(int whichAxis)
        {
            // Each pass writes into the same vertex array, so for a vertex that lies inside slices
            // of two axes, the later pass decides its final position.
            UpdateRects(whichAxis);
            UpdateRects((whichAxis+1)%3);
            UpdateRects((whichAxis + 2) % 3);
            transcated = true;
            whichAxisTranscated = whichAxis;
            AssignKeyPointsPos();
            ComputeCurveInfos();
            // UpdateScale reads each curve's centroid, so it runs after the calls that refresh
            // curve data from the edited mesh.
            UpdateScale();
            ComputeFeatureCurveEncodeFrames(false);
        }

        /// <summary>
        /// Sets each fit scale to half the distance between the centroids of the matching pair of
        /// curves.
        /// </summary>
        private void UpdateScale()
        {
            
            // Example: centroids at z = -1 and z = 1 are 2 apart, which gives FitScale.z = 1.
            FitScale.z = (featuredCurves[1].centroid - featuredCurves[0].centroid).Length() / 2d;
            // After UpdateFeatureCurves only two curves may remain, so indices 2..5 are read only
            // when both side pairs are present.
            if (!onedegreeFreedom)
            {
                FitScale.y = (featuredCurves[5].centroid - featuredCurves[4].centroid).Length() / 2d;
                FitScale.x = (featuredCurves[3].centroid - featuredCurves[2].centroid).Length() / 2d;
            }
        }

        /// <summary>
        /// 0=x,1=y,2=z;
        /// </summary>
        /// <param name="whichAxis"></param>
        public void UpdateCurveOrientation(int whichAxis)
        {
            // Picks the pair of curves that lie across whichAxis; any other value keeps the z
            // pair.
            int up = 0;
            int down = 1;
            Vector3d autoOrientation = z;
            switch(whichAxis)
            {
                case 0:
                    up =  2;
                    down =  3;
                    break;
                case 1:
                    up = 4;
                    down = 5;
                    break;
                case 2:
                    up = 0;
                    down =  1;
                    break;
            }
            
            // The direction from the first curve's centroid to the second's becomes the new axis
            // and is also handed to HelperFunction.UpdateProxyAxis.
            Vector3d toPoncare = featuredCurves[down].centroid - featuredCurves[up].centroid;
            autoOrientation = toPoncare.Normalize();
            featuredCurves[up].UpdateMeshPos();
            featuredCurves[down].UpdateMeshPos();
            HelperFunction.UpdateProxyAxis(this, autoOrientation, whichAxis);
            double[] verts = FitMesh.VertexPos;
            // Rotates each end curve's key points about that curve's centroid so that its frame
            // normal lines up with the new axis.
            for (int i = 0; i < 2; i++)
            {
                FeatureCurve cc = i == 0 ? featuredCurves[up] : featuredCurves[down];
                Vector3d curveNormal = cc.frame.N.Normalize();
                double dot1 = curveNormal.Dot(autoOrientation);
                // The flipped axis is kept for the second curve and for the cross product below.
                if (dot1 < 0)
                {
                    Vector3d no = new Vector3d();
                    autoOrientation = no - autoOrientation;
                }
                // Abs and the cap at 1 keep Acos in range when rounding pushes the dot product
                // just above 1.
                dot1 = Math.Abs(dot1);
                if (dot1 > 1) dot1 = 1;

                Vector3d ntheta = cc.frame.N.Cross(autoOrientation);
                Vector3d normalbitangent = ntheta.Normalize();
                // When the normalized cross product is NaN the method returns at once, so if this
                // happens for the first curve the second curve is not rotated either.
                if (double.IsNaN(normalbitangent.x)) return;
                double angDiff = Math.Acos(Math.Abs(dot1));
                Matrix4d mat = Matrix4d.RotationMatrix(normalbitangent, angDiff);
                Vector3d centroid = cc.centroid;
                foreach (KeyPoint k in cc.keyPoints)
                {
                    int id = k.index * 3;
                    Vector3d pos = k.pos;
                    // With w set to 0, the offset from the centroid is treated as a direction and
                    // only rotated; the centroid is added back afterwards.
                    Vector4d tt = mat * new Vector4d(pos - centroid, 0d);
                    Vector3d tpos = tt.XYZ() + centroid;
                    k.pos = tpos;
                    // The rotated position is written both to the KeyPoint and to its three slots
                    // in FitMesh.VertexPos, so the two stay equal.
                    verts[id] = tpos.x;
                    verts[id + 1] = tpos.y;
                    verts[id + 2] = tpos.z;
                }
            }
        }
    }
}
