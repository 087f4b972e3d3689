/*
 * Builds a deformable box proxy from a generated Cuboid mesh and keeps the mesh box-shaped while
 * it is edited. The constructor splits the cuboid's key points into six feature curves, two per
 * axis. It also builds, for each axis, an ordered list of vertex-index loops whose first and last
 * entries are the end loops. UpdateShape rebuilds every interior loop by linear interpolation
 * between the end loops for all three axes, starting with the edited axis, and then refreshes key
 * points, curve data, scale and frames. UpdateCurveOrientation separately tilts one curve pair so
 * that their frame normals line up with the axis between their centroids.
 */
using System;
using System.Collections.Generic;
using MyGeometry;
using System.Windows.Forms;

namespace SmartArrangement
{
    public class CuboidProxy : Proxy
    {
        /// <summary>
        /// For each axis, vertex-index loops ordered from one end to the other. UpdateRects pairs
        /// entries by position, so an interior loop must not be longer than the first and last
        /// loops.
        /// </summary>
        public List<List<int>> xRects;
        public List<List<int>> yRects;
        public List<List<int>> zRects;

        /// <summary>
        /// The constructor sets this to 8 before the mesh is built. All index arithmetic in the
        /// Get*Rects methods assumes this value matches the Cuboid mesh.
        /// </summary>
        public int level = -1;
        /// <summary>
        /// Axis last passed to UpdateShape: 0 is x, 1 is y, 2 is z, the same coding FindWhichAxis
        /// returns.
        /// </summary>
        public int whichAxisTranscated = 2;

        private double[] staticPosition;

        public CuboidProxy()
            : base()
        {
            this.level = 8;
            Cuboid cuboid = new Cuboid((byte)level);
            this.OrigMesh = cuboid.GetMesh();
            this.FitMesh = cuboid.GetMesh();
            this.type = ProxyType.Cuboid;
            this.startPosition = this.OrigMesh.VertexPos.Clone() as double[];
            this.initialPosition = this.OrigMesh.VertexPos.Clone() as double[];

            this.numrow = cuboid.numrow;
            this.numsec = cuboid.numsec;

            featuredCurves = new List<FeatureCurve>();

            // Each key-point list is split in half by integer division, so an odd count puts the
            // extra point in the second curve; 9 points give 4 to the first curve and 5 to the
            // second.
            int keyPointTotalCount = cuboid.zSideKeyPoints.Count;
            int keyPointZHalfCount = keyPointTotalCount / 2;
            // top side
            FeatureCurve topSide = new FeatureCurve(this, 0);
            int i;
            KeyPoint kp;
            for (i = 0; i < keyPointZHalfCount; i++)
            {
                kp = new KeyPoint(this, cuboid.zSideKeyPoints[i]);
                topSide.keyPoints.Add(kp);
            }
            FeatureCurve bottomSide = new FeatureCurve(this, 1);
            for (i = keyPointZHalfCount; i < keyPointTotalCount; i++)
            {
                kp = new KeyPoint(this, cuboid.zSideKeyPoints[i]);
                bottomSide.keyPoints.Add(kp);
            }

            keyPointTotalCount = cuboid.xSideKeyPoints.Count;
            int keyPointXHalfCount = keyPointTotalCount / 2;
            FeatureCurve curve1 = new FeatureCurve(this, 2);
            for (i = 0; i < keyPointXHalfCount; i++)
            {
                kp = new KeyPoint(this, cuboid.xSideKeyPoints[i]);
                curve1.keyPoints.Add(kp);
            }
            FeatureCurve curve2 = new FeatureCurve(this, 3);
            for (i = keyPointXHalfCount; i < keyPointTotalCount; i++)
            {
                kp = new KeyPoint(this, cuboid.xSideKeyPoints[i]);
                curve2.keyPoints.Add(kp);
            }
            keyPointTotalCount = cuboid.ySideKeyPoints.Count;
            int keyPointYHalfCount = keyPointTotalCount / 2;
            FeatureCurve curve3 = new FeatureCurve(this, 4);
            for (i = 0; i < keyPointYHalfCount; i++)
            {
                kp = new KeyPoint(this, cuboid.ySideKeyPoints[i]);
                curve3.keyPoints.Add(kp);
            }
            FeatureCurve curve4 = new FeatureCurve(this, 5);
            for (i = keyPointYHalfCount; i < keyPointTotalCount; i++)
            {
                kp = new KeyPoint(this, cuboid.ySideKeyPoints[i]);
                curve4.keyPoints.Add(kp);
            }

            // The add order fixes the curve indices: 0 and 1 come from the z-side points, 2 and 3
            // from x, and 4 and 5 from y. FindWhichAxis, FindFeatureCurve, UpdateScale and
            // UpdateCurveOrientation all rely on these positions.
            this.featuredCurves.Add(topSide);
            this.featuredCurves.Add(bottomSide);
            this.featuredCurves.Add(curve1);
            this.featuredCurves.Add(curve2);
            this.featuredCurves.Add(curve3);
            this.featuredCurves.Add(curve4);

            // The loop lists depend on numrow, numsec and level, so they can only be built after
            // those are set above.
            GetXYZRects();
            staticPosition = this.initialPosition.Clone() as double[];
        }

        /// <summary>
        /// With one degree of freedom this keeps only curves 0 and 1 (the z pair). After that, code
        /// that reads curves 2 to 5 has to be guarded, as UpdateScale is.
        /// </summary>
        public void UpdateFeatureCurves()
        {
            if (onedegreeFreedom == true)
            {
                List<FeatureCurve> designCurves = new List<FeatureCurve>();
                for (int j = 0; j < 2; j++)
                {
                    designCurves.Add(featuredCurves[j]);
                }
                featuredCurves = designCurves;
            }
        }

        public void GetXYZRects()
        {
            GetXRects();
            GetYRects();
            GetZRects();
        }

        /// <summary>
        /// The code indexes side vertex j of ring r as r * numsec + j, with cap vertices placed
        /// after all numrow + 1 rings. Loop 0 is ring 0 plus the first (level - 1)² cap vertices;
        /// with level 8 that block holds 49 vertices. The last loop is ring numrow plus the second
        /// cap block, and loops 1 to numrow - 1 are the plain rings. Because the middle rings are
        /// shorter, UpdateRects interpolates vertex j of ring r between vertex j of ring 0 and
        /// vertex j of ring numrow.
        /// </summary>
        public void GetZRects()
        {
            this.zRects = new List<List<int>>();

            List<int> topRect = new List<int>();
            List<int> bottomRect = new List<int>();
            int leveln = (level - 1) * (level - 1);
            for (int k = 0; k < 2; ++k)
            {
                int st = k == 0 ? 0 : numrow * numsec;
                List<int> rect = k == 0 ? bottomRect : topRect;
                int i;
                for (i = 0; i < numsec; ++i)
                {
                    rect.Add(i + st);
                }
                int j = k == 0 ? 0 : leveln;
                int offset = numsec * (numrow + 1) + j;
                for (i = 0; i < leveln; ++i)
                {
                    rect.Add(offset + i);
                }
            }
            zRects.Add(bottomRect);
            for (int i = 1; i < numrow; ++i)
            {
                List<int> rect = new List<int>();

                for (int j = 0; j < numsec; ++j)
                {
                    rect.Add(i * numsec + j);
                }
                zRects.Add(rect);
            }
            zRects.Add(topRect);

        }

        public void GetXRects_old()
        {
            this.xRects = new List<List<int>>();

            List<int> leftRect = new List<int>();
            List<int> rightRect = new List<int>();
            for (int k = 0; k < 2; ++k)
            {
                int offset = k == 0 ? level * 3 : level;
                List<int> rect = k == 0 ? rightRect : leftRect;
                for (int j = 0; j < level + 1; ++j)
                {
                    for (int i = 0; i < numrow + 1; ++i)
                    {
                        int temp = i * numsec;
                        rect.Add((offset + j) % numsec + temp);

                    }
                }
            }

            xRects.Add(rightRect);

            int zsideOffset = (numrow + 1) * numsec;
            int zOffset = zsideOffset - numsec;

            for (int k = 1; k < level; ++k)
            {
                List<int> rect = new List<int>();

                int offset = k;
                int DIFn = (level - 1);
                for (int i = 0; i < numrow + 1; ++i)
                {
                    rect.Add(i * numsec + offset);
                }
                offset = (k - 1) + zsideOffset + DIFn * DIFn;
                for (int i = 0; i < level - 1; ++i)
                {
                    rect.Add(offset + i * DIFn);
                }

                offset = level * 3 - k + zOffset;
                for (int i = 0; i < numrow + 1; ++i)
                {
                    rect.Add(offset - i * numsec);
                }
                offset = DIFn * (level - 2) + zsideOffset + k - 1;
                for (int i = 0; i < level - 1; ++i)
                {
                    rect.Add(offset - i * DIFn);
                }

                xRects.Add(rect);
            }

            xRects.Add(leftRect);
        }

        /// <summary>
        /// Builds level + 1 loops across x, each with 2 * numrow + 2 * level indices, so every
        /// entry pairs up in UpdateRects. With level 8 this gives 9 loops, and loop 3 is later
        /// placed 3/8 of the way from the first loop to the last.
        /// </summary>
        public void GetXRects()
        {
            this.xRects = new List<List<int>>();

            List<int> leftRect = new List<int>();
            List<int> rightRect = new List<int>();
            // Each end loop is a closed path on the side rings. It runs up one column through all
            // the rings, along ring numrow for level steps, back down another column to ring 0,
            // and along ring 0 for level - 1 steps toward its start. The first loop starts at
            // column 0 and walks backward; the second starts at column level and walks forward.
            for (int k = 0; k < 2; ++k)
            {
                int offset = k == 0 ? 0 : level;
                List<int> rect = k == 0 ? rightRect : leftRect;

                int lastId = offset;
                for (int i = 0; i < numrow + 1; ++i)
                {
                    rect.Add(i * numsec + offset);
                }
                // For k == 0 the last entry is numrow * numsec, and adding numsec gives (numrow +
                // 1) * numsec. Subtracting j from that lands on the last level columns of ring
                // numrow, which wraps the walk around the ring instead of stepping into ring
                // numrow - 1.
                lastId = k == 0 ? rect[rect.Count - 1] + numsec : rect[rect.Count - 1];
                if (k == 0)
                {
                    for (int j = 1; j <= level; ++j)
                    {
                        rect.Add(lastId - j);
                    }
                }
                else
                {
                    for (int j = 1; j <= level; ++j)
                    {
                        rect.Add(lastId + j);
                    }
                }
                lastId = rect[rect.Count - 1];
                for (int i = 1; i < numrow + 1; ++i)
                {
                    rect.Add(lastId - i * numsec);
                }
                lastId = rect[rect.Count - 1];
                if (k == 0)
                {
                    for (int j = 1; j < level; ++j)
                    {
                        rect.Add(lastId + j);
                    }
                }
                else
                {
                    for (int j = 1; j < level; ++j)
                    {
                        rect.Add(lastId - j);
                    }
                }
            }

            xRects.Add(rightRect);

            int offsetZOfZSide = (numrow + 1) * numsec;
            int offsetDiffN = offsetZOfZSide - numsec;

            // Interior loop k runs up column k and then through a column of the second cap block,
            // stepping by level - 1. It then comes back down column 3 * level - k from ring numrow
            // and ends with the matching cap column of the first block in reverse. That is (numrow
            // + 1) + (level - 1) entries, taken twice.
            for (int k = 1; k < level; ++k)
            {
                List<int> rect = new List<int>();

                int offset = k;
                int DIFn = (level - 1);
                for (int i = 0; i < numrow + 1; ++i)
                {
                    rect.Add(i * numsec + offset);
                }
                offset = (k - 1) + offsetZOfZSide + DIFn * DIFn;
                for (int i = 0; i < level - 1; ++i)
                {
                    rect.Add(offset + i * DIFn);
                }

                offset = level * 3 - k + offsetDiffN;
                for (int i = 0; i < numrow + 1; ++i)
                {
                    rect.Add(offset - i * numsec);
                }
                offset = DIFn * (level - 2) + offsetZOfZSide + k - 1;
                for (int i = 0; i < level - 1; ++i)
                {
                    rect.Add(offset - i * DIFn);
                }

                xRects.Add(rect);
            }

            xRects.Add(leftRect);
        }

        public void GetYRects_old()
        {
            this.yRects = new List<List<int>>();

            List<int> topRect = new List<int>();
            List<int> bottomRect = new List<int>();
            for (int k = 0; k < 2; ++k)
            {
                int offset = k == 0 ? level * 2 : 0;
                List<int> rect = k == 0 ? topRect : bottomRect;
                for (int j = 0; j < level + 1; ++j)
                {
                    for (int i = 0; i < numrow + 1; ++i)
                    {
                        int temp = i * numsec;
                        rect.Add(offset + j + temp);

                    }
                }
            }

            yRects.Add(topRect);

            int zsideOffset = (numrow + 1) * numsec;
            int zOffset = zsideOffset - numsec;

            for (int k = 1; k < level; ++k)
            {
                List<int> rect = new List<int>();

                int offset = level * 3 + k;
                int DIFn = level - 1;
                for (int i = 0; i < numrow + 1; ++i)
                {
                    rect.Add(i * numsec + offset);
                }
                offset = DIFn * (DIFn + DIFn - k) + zsideOffset;
                for (int i = 0; i < level - 1; ++i)
                {
                    rect.Add(offset + i);
                }

                offset = level * 2 - k + zOffset;
                for (int i = 0; i < numrow + 1; ++i)
                {
                    rect.Add(offset - i * numsec);
                }
                offset = zsideOffset + DIFn * (level - k) - 1;
                for (int i = 0; i < level - 1; ++i)
                {
                    rect.Add(offset - i);
                }

                yRects.Add(rect);
            }

            yRects.Add(bottomRect);
        }

        /// <summary>
        /// Builds the y loops with the same structure as GetXRects. The end loops start at columns
        /// 3 * level and 0. Interior loop k uses columns 3 * level + k and 2 * level - k, and it
        /// reads the cap rows as consecutive indices instead of stepping by level - 1. Every loop
        /// holds 2 * numrow + 2 * level indices, and there are level + 1 loops.
        /// </summary>
        public void GetYRects()
        {
            this.yRects = new List<List<int>>();

            List<int> topRect = new List<int>();
            List<int> bottomRect = new List<int>();
            for (int k = 0; k < 2; ++k)
            {
                int offset = k == 0 ? level * 3 : 0;
                List<int> rect = k == 0 ? topRect : bottomRect;
                int lastIndex = offset;
                for (int i = 0; i < numrow + 1; ++i)
                {
                    rect.Add(i * numsec + offset);
                }
                lastIndex = rect[rect.Count - 1];
                if (k == 0)
                {
                    for (int i = 1; i <= level; ++i)
                    {
                        rect.Add(lastIndex - i);
                    }
                }
                else
                {
                    for (int i = 1; i <= level; ++i)
                    {
                        rect.Add(lastIndex + i);
                    }
                }

                lastIndex = rect[rect.Count - 1];
                for (int i = 1; i < numrow + 1; ++i)
                {
                    rect.Add(lastIndex - i * numsec);
                }
                if (k == 0)
                {
                    lastIndex = rect[rect.Count - 1];
                    for (int i = 1; i < level; ++i)
                    {
                        rect.Add(lastIndex + i);
                    }
                }
                else
                {
                    lastIndex = rect[rect.Count - 1];
                    for (int i = 1; i < level; ++i)
                    {
                        rect.Add(lastIndex - i);
                    }
                }
            }

            yRects.Add(topRect);

            int offsetZForZSide = (numrow + 1) * numsec;
            int offsetDiff1 = offsetZForZSide - numsec;

            for (int k = 1; k < level; ++k)
            {
                List<int> rect = new List<int>();

                int offset = level * 3 + k;
                int DIFn = level - 1;
                for (int i = 0; i < numrow + 1; ++i)
                {
                    rect.Add(i * numsec + offset);
                }
                offset = DIFn * (DIFn + DIFn - k) + offsetZForZSide;
                for (int i = 0; i < level - 1; ++i)
                {
                    rect.Add(offset + i);
                }

                offset = level * 2 - k + offsetDiff1;
                for (int i = 0; i < numrow + 1; ++i)
                {
                    rect.Add(offset - i * numsec);
                }
                offset = offsetZForZSide + DIFn * (level - k) - 1;
                for (int i = 0; i < level - 1; ++i)
                {
                    rect.Add(offset - i);
                }

                yRects.Add(rect);
            }

            yRects.Add(bottomRect);
        }

        /// <summary>
        /// Maps the handle curve's position in featuredCurves to an axis: curves 0–1 give 2 (z),
        /// 2–3 give 0 (x) and 4–5 give 1 (y). With no handle it returns -1. A handle that is not in
        /// the list makes IndexOf return -1, so the method returns 2.
        /// </summary>
        public int FindWhichAxis()
        {
            if (handleCurve == null)
            {
                return -1;
            }
            int index = featuredCurves.IndexOf(handleCurve);
            if (index < 2)
            {
                return 2;
            }
            else if (index < 4)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns the feature curve that owns a mesh vertex. It returns null for an out-of-range
        /// id, and also when the chosen index is past the current curve count, as after
        /// UpdateFeatureCurves has cut the list to two.
        /// </summary>
        public FeatureCurve FindFeatureCurve(int vertexId)
        {
            int count = FitMesh.VertexCount;
            if (vertexId < 0 || vertexId >= count)
            {
                return null;
            }
            int index = -1;
            // The top ring and the top cap inner vertices belong to the top curve; ring 0 and the
            // bottom cap inner vertices belong to the bottom curve.
            int capStart = numsec * (numrow + 1);
            int capVerts = (level - 1) * (level - 1);
            if (vertexId >= numrow * numsec && vertexId < capStart || vertexId >= capStart + capVerts)
            {
                index = 1;
            }
            else if (vertexId < numsec || vertexId >= capStart)
            {
                index = 0;
            }
            else
            {
                // Vertices on the interior side rings are assigned by which quarter of the ring
                // their column falls in. With numsec 32, column 10 gives quarter 10 / 8 = 1 and so
                // curve 2. If numsec is not a multiple of 4, the last columns can give quarter 4;
                // index then stays -1 and the method returns null.
                int occurstart = vertexId % numsec;
                int occurIndex = occurstart / (numsec / 4);
                switch (occurIndex)
                {
                    case 0: index = 4; break;
                    case 1: index = 2; break;
                    case 2: index = 5; break;
                    case 3: index = 3; break;
                }
            }
            if (index != -1 && index < featuredCurves.Count)
            {
                return featuredCurves[index];
            }
            return null;
        }

        /// <summary>
        /// Rewrites every interior loop of the chosen axis in place in FitMesh.VertexPos; an axis
        /// other than 0, 1 or 2 does nothing. Loop i of N gets t = i / (N - 1), and each entry j
        /// becomes (1 - t) * first[j] + t * last[j] per coordinate. With 9 loops, for example, loop
        /// 2 uses t = 0.25. The first and last loops are only read, never written.
        /// </summary>
        public void UpdateRects(int whichAxis)
        {
            List<List<int>> labelRects = null;
            switch (whichAxis)
            {
                case 0: labelRects = xRects; break;
                case 1: labelRects = yRects; break;
                case 2: labelRects = zRects; break;
            }
            if (labelRects == null)
            {
                return;
            }

            int N = labelRects.Count;
            double[] vertexPosArray = FitMesh.VertexPos;
            List<int> bottomRect = labelRects[0];
            List<int> topRect = labelRects[N - 1];
            for (int i = 1; i < N - 1; i++)
            {
                List<int> rect = labelRects[i];
                double parameter = (double)i / (double)(N - 1);
                double oneMinusParameter = 1.0 - parameter;
                int j = 0;
                foreach (int index in rect)
                {
                    // Positions are stored as flat x, y, z triples, so vertex index times 3 is the
                    // x slot.
                    int bottomId = bottomRect[j] * 3;
                    int topId = topRect[j] * 3;
                    int thisId = index * 3;
                    vertexPosArray[thisId] = oneMinusParameter * vertexPosArray[bottomId] + parameter * vertexPosArray[topId];
                    vertexPosArray[thisId + 1] = oneMinusParameter * vertexPosArray[bottomId + 1] + parameter * vertexPosArray[topId + 1];
                    vertexPosArray[thisId + 2] = oneMinusParameter * vertexPosArray[bottomId + 2] + parameter * vertexPosArray[topId + 2];
                    j++;
                }
            }
        }

        /// <summary>
        /// The edited axis is interpolated first. The other axes' end loops contain vertices that
        /// lie in earlier axes' interior loops; for example, the x end-loop columns run through the
        /// z interior rings. Later passes therefore read positions that the earlier passes just
        /// rewrote, so the call order changes the result.
        /// </summary>
        public void UpdateShape(int whichAxis)
        {
            UpdateRects(whichAxis);
            UpdateRects((whichAxis + 1) % 3);
            UpdateRects((whichAxis + 2) % 3);

            transcated = true;
            whichAxisTranscated = whichAxis;

            // After the mesh moves, key points, curve info, scale and frames are refreshed in this
            // order. UpdateScale reads the curves' centroids, and it runs only after the key
            // points and curve info have been refreshed.
            AssignKeyPointsPos();

            ComputeCurveInfos();

            UpdateScale();

            ComputeFeatureCurveEncodeFrames(false);
        }

        /// <summary>
        /// Each scale component is half the distance between the centroids of one axis's two
        /// curves; centroids 4 apart give FitScale.z = 2. The x and y components are skipped with
        /// one degree of freedom, where only the z pair may remain after UpdateFeatureCurves.
        /// </summary>
        private void UpdateScale()
        {
            this.FitScale.z = (featuredCurves[1].centroid - featuredCurves[0].centroid).Length() / 2.0;

            if (!onedegreeFreedom)
            {
                this.FitScale.y = (featuredCurves[5].centroid - featuredCurves[4].centroid).Length() / 2.0;
                this.FitScale.x = (featuredCurves[3].centroid - featuredCurves[2].centroid).Length() / 2.0;
            }
        }

        /// <summary>
        /// Picks the curve pair for the axis: x uses 2 and 3, y uses 4 and 5, and z or any other
        /// value uses 0 and 1. The unit vector from the first curve's centroid to the second
        /// becomes the new axis and is passed to HelperFunction.UpdateProxyAxis. Each curve's key
        /// points are then rotated about its centroid so that its frame normal lines up with that
        /// axis. With whichAxis 0 or 1, all six curves must be present.
        /// </summary>
        public void UpdateCurveOrientation(int whichAxis)
        {
            int top = 0;
            int bottom = 1;
            Vector3d global_z_axis = z;

            switch (whichAxis)
            {
                case 0: top = 2; bottom = 3; break;
                case 1: top = 4; bottom = 5; break;
                case 2: top = 0; bottom = 1; break;
            }

            Vector3d bottom_top = featuredCurves[bottom].centroid - featuredCurves[top].centroid;
            global_z_axis = bottom_top.Normalize();

            featuredCurves[top].UpdateMeshPos();
            featuredCurves[bottom].UpdateMeshPos();

            HelperFunction.UpdateProxyAxis(this, global_z_axis, whichAxis);

            double[] v = FitMesh.VertexPos;
            for (int ind = 0; ind < 2; ++ind)
            {
                FeatureCurve F = ind == 0 ? featuredCurves[top] : featuredCurves[bottom];
                Vector3d frame_z_axis = F.frame.N.Normalize();
                double cosValueInit = frame_z_axis.Dot(global_z_axis);

                // Flipping the axis when the normal points away from it keeps the rotation at 90
                // degrees or less. The flip carries over to the second curve, whose dot product is
                // taken against the flipped axis.
                if (cosValueInit < 0)
                {
                    global_z_axis = new Vector3d(0, 0, 0) - global_z_axis;
                }
                cosValueInit = Math.Abs(cosValueInit);
                // Clamping keeps rounding error above 1 from making Math.Acos return NaN.
                if (cosValueInit > 1.0)
                {
                    cosValueInit = 1.0;
                }
                Vector3d rotation_xyz = F.frame.N.Cross(global_z_axis).Normalize();
                // This check catches a rotation axis that could not be normalized, as when the
                // normal is parallel to the axis and their cross product has zero length. The
                // return leaves the whole method, so if the first curve hits it, the second curve
                // is not rotated either.
                if (double.IsNaN(rotation_xyz.x))
                {
                    return;
                }
                double theta = Math.Acos(Math.Abs(cosValueInit));
                MyGeometry.Matrix4d m = Matrix4d.RotationMatrix(rotation_xyz, theta);
                Vector3d centroid = F.centroid;
                foreach (KeyPoint kp in F.keyPoints)
                {
                    int id = kp.index * 3;
                    var p = kp.pos;
                    // The offset from the centroid goes in with w = 0, so the matrix acts on it as
                    // a direction, and adding the centroid back rotates the point about the
                    // curve's centre. The key point and its mesh vertex are both written, which
                    // keeps them in step.
                    var pv = (m * new Vector4d((p - centroid), 0)).XYZ() + centroid;
                    kp.pos = pv;
                    v[id] = pv.x;
                    v[id + 1] = pv.y;
                    v[id + 2] = pv.z;
                }
            }
        }
    }

}
