/*
 * Deforms a mesh proxy built as a chain of control circles, each owning a set of vertex indexes.
 * The update methods read rest positions from OrigMesh and write results into FitMesh. They move
 * each circle's vertices about that circle's oldCenter with a transform blended linearly from the
 * bottom circle (index 0) to the top one. The two end circles give featuredCurves[0] and [1].
 * After a change, key points, local frames and encode frames are rebuilt. The optimized flag makes
 * each update run only once until something clears it.
 */
using System;
using System.Collections.Generic;

using MyGeometry;
using HeuristicLab.Data;
using MRF;

namespace SmartArrangement
{
    public class GeneralizedCylinderProxy : Proxy
    {
        public ControlCircle[] controlCircles;
        public UserCurve cubicSpline;

        public MyGeometry.Matrix4d topTransform;
        public MyGeometry.Matrix4d botTransform;

        public double createdRadius = 1.0;    

        /// <summary>
        /// FitMesh starts as a copy of the original. Both position arrays are cloned, so later
        /// writes to OrigMesh do not reach them.
        /// </summary>
        public GeneralizedCylinderProxy(Mesh m)
        {
            this.OrigMesh = m;
            this.FitMesh = new Mesh(m);
            type = ProxyType.GeneralizedCylinder;

            UpdateEncodingFrame();

            this.startPosition = this.OrigMesh.VertexPos.Clone() as double[];
            this.initialPosition = this.OrigMesh.VertexPos.Clone() as double[];
        }

        /// <summary>
        /// Widens or narrows each circle within its own plane, in place on FitMesh, so repeated
        /// calls compound. The x/y scaling is conjugated by the circle's axis frame, so the axis
        /// direction is untouched. The offset from the center has w = 0, so the matrices carry no
        /// translation.
        /// </summary>
        public void UpdateRaiuds(double ratio)
        {
            // Taken from the first circle before the loop; for example, scale 0.5 and ratio 2 give
            // r0 = 1.
            var r0 = controlCircles[0].scale*ratio;
            for (int i = 0; i < controlCircles.Length; i++)
            {
                var c = controlCircles[i];
                var r = c.scale * ratio;
                c.scale = r;

                var T = Matrix4d.ScalingMatrix(ratio, ratio, 1);
                var C = new Matrix4d(new Matrix3d(c.xAxis, c.yAxis, c.zAxis).Transpose());
                var R = C.Inverse() * T * C;

                var center = c.center;
                var vertices = FitMesh.VertexPos;
                foreach (var vIndex in c.vertexIndexes)
                {
                    var k = vIndex * 3;
                    var v = new Vector3d(vertices, k);
                    var newV = (R * new Vector4d(v - center, 0)).XYZ() + center;
                    vertices[k] = newV.x; vertices[k + 1] = newV.y; vertices[k + 2] = newV.z;
                }
            }


            // The fit scale and both end curves all take the first circle's new radius.
            this.FitScale.x = this.FitScale.y = r0;
            featuredCurves[0].radius = r0;
            featuredCurves[0].scale.x = featuredCurves[0].scale.y = r0;
            featuredCurves[1].radius = r0;
            featuredCurves[1].scale.x = featuredCurves[1].scale.y = r0;
        }


        /// <summary>
        /// Treats the shape as a straight cylinder: polyline length through the circle centers
        /// times pi r squared, with r = FitScale.x. Centers at z = 0, 1, 3 with r = 1 give 3 pi; a
        /// single circle gives 0.
        /// </summary>
        public double GetVolume()
        {
            var iCount = controlCircles.Length;
            double totalLength = 0.0;
            for (int i = 0; i < iCount - 1; i++)
            {
                var Diff = controlCircles[i+1].center - controlCircles[i].center;
                totalLength += Diff.Length();
            }
            double radius = FitScale.x;

            var resultVolume = totalLength * Math.PI * radius * radius;

            return resultVolume;
        }



        /// <summary>
        /// Builds the two end curves from the end circles; AssignKeyPointsPos is then called to
        /// place the new key points.
        /// </summary>
        public void SetKeyPoints()
        {
            if (controlCircles == null)
            {
                Program.OutputText("Fail to set key points ...", true);
                return;
            }
            int circleCount = controlCircles.Length;

            var firCircle = controlCircles[0];   
            var sndCircle = controlCircles[circleCount - 1];

            featuredCurves = new List<FeatureCurve>();

            var firFeaturedCurve = new FeatureCurve(this,0);
            // The loop stops at Count - 1, so the last index in each end circle's list gets no key
            // point.
            for(int i=0; i<firCircle.vertexIndexes.Count-1; i++)
            {
                var vIndex = firCircle.vertexIndexes[i];
                var kp = new KeyPoint(this, vIndex);
                firFeaturedCurve.keyPoints.Add(kp);
            }

            var sndFeaturedCurve = new FeatureCurve( this,1);
            for (int i = 0; i < sndCircle.vertexIndexes.Count - 1; i++)
            {
                var vIndex = sndCircle.vertexIndexes[i];
                var kp = new KeyPoint(this, vIndex);
                sndFeaturedCurve.keyPoints.Add(kp);
            }
            // Insertion order matters: HandleUpdate treats curve 0 as the bottom end and curve 1
            // as the top end.
            featuredCurves.Add(firFeaturedCurve) ;
            featuredCurves.Add(sndFeaturedCurve);

            AssignKeyPointsPos();
        }

        /// <summary>
        /// Applies T to the end whose curve is being dragged and the identity to the other end. The
        /// inner call then spreads the change along the chain.
        /// </summary>
        public void HandleUpdate(Matrix4d T)
        {
            if (optimized)
                return;

            var identity = Matrix4d.IdentityMatrix();
            var botT = handleCurve.inProxyIndex == 0 ? T : identity;
            var topT = handleCurve.inProxyIndex == 0 ? identity : T;
            HandleUpdate(botT, topT);
            UpdateEncodingFrame();
            optimized = true;
        }

        public void HandleUpdate(Matrix4d Q1, Matrix4d Q2)
        {
            if (optimized)
                return;
            optimized = true;

            var verts1 = OrigMesh.VertexPos;
            var verts2 = FitMesh.VertexPos;
            var N = controlCircles.Length;

            for (int i = 0; i < N; i++)
            {
                // t runs from 0 at the bottom to 1 at the top; with 5 circles, circle 2 gets t =
                // 0.5, half of each matrix. The blend is entrywise, and N - 1 is the divisor, so
                // at least two circles are needed.
                double t = (double)i / (double)(N - 1);
                Matrix4d T = Q1 * (1 - t) + Q2 * t;
                var circle = controlCircles[i];
                var oldC = circle.oldCenter;
                foreach (var vIndex in circle.vertexIndexes)
                {
                    var k = vIndex * 3;
                    var v = new Vector3d(verts1, k);
                    // w = 1 so the translation part of T applies, measured from the rest center
                    // and the rest vertices.
                    var newV = (T * new Vector4d(v - oldC, 1)).XYZ() + oldC;
                    verts2[k] = newV.x;
                    verts2[k + 1] = newV.y;
                    verts2[k + 2] = newV.z;
                }
                circle.xAxis = (T * new Vector4d(circle.xAxis, 0)).XYZ();
                circle.yAxis = (T * new Vector4d(circle.yAxis, 0)).XYZ();
                circle.zAxis = (T * new Vector4d(circle.zAxis, 0)).XYZ();
                // The new center is the rest center plus the translation held in T.
                circle.center = (T * new Vector4d(new Vector3d(), 1)).XYZ() + oldC;
            }

            AssignKeyPointsPos();
            ResetLocalFrames();
            ComputeFeatureCurveEncodeFrames(true);
        }

        /// <summary>
        /// Fits the cylinder to edited end curves by scaling, tilting and moving each circle with
        /// blended bottom and top transforms. Vertices are rebuilt from the rest mesh each time.
        /// </summary>
        public void UserPropagateUpdate()
        {
            if (optimized)
                return;
            optimized = true;

            var verts2 = FitMesh.VertexPos;
            var verts1 = OrigMesh.VertexPos;
            var N = controlCircles.Length;

            var botCircle = controlCircles[0];
            var topCircle = controlCircles[N - 1];
            var botCurve = featuredCurves[0];
            var topCurve = featuredCurves[1];

            // Each translation carries an end circle's rest center onto its curve's centroid.
            Matrix4d botTranslate = Matrix4d.TranslationMatrix(botCurve.centroid - botCircle.oldCenter);
            Matrix4d topTranslate = Matrix4d.TranslationMatrix(topCurve.centroid - topCircle.oldCenter);

            double botRadius = botCurve.radius;
            double topRadius = topCurve.radius;
            double botRatio = botRadius;
            double topRatio = topRadius;
            // Without axis enlargement both ends use the mean radius. Each ratio is then taken
            // against the current fit scale: radii 2 and 4 with FitScale 1.5 give 3 / 1.5 = 2 at
            // both ends.
            if (!AllowAxisEnlarge)
                botRatio = topRatio = (botRadius + topRadius) / 2;
            botRatio /= FitScale.x;
            topRatio /= FitScale.y;

            Matrix4d botScale = Matrix4d.ScalingMatrix(botRatio, botRatio, botRatio);
            Matrix4d topScale = Matrix4d.ScalingMatrix(topRatio, topRatio, topRatio);

            var botNormal = botCurve.frame.N;
            var topNormal = topCurve.frame.N;
            var botAxis = botCircle.zAxis;
            var topAxis = topCircle.zAxis;

            Matrix4d botRotation = Matrix4d.IdentityMatrix();
            Matrix4d topRotation = botRotation;

            // A NaN normal means no usable frame, so no rotation. Otherwise the normal is flipped
            // toward the circle axis, and the end tilts only when the angle between them exceeds
            // 10 degrees.
            if (!double.IsNaN(botNormal.x))
            {
                var dot = botAxis.Dot(botNormal);
                if (dot < 0)
                    botNormal = new Vector3d() - botNormal;
                var absDot = Math.Abs(dot);
                if (absDot < Math.Cos(10.0 / 180.0 * Math.PI))
                {
                    var axis = botAxis.Cross(botNormal).Normalize();
                    var angle = Math.Acos(absDot);
                    botRotation = Matrix4d.RotationMatrix(axis, angle);
                }
            }

            if (!double.IsNaN(topNormal.x))
            {
                var dot = topAxis.Dot(topNormal);
                if (dot < 0)
                    topNormal = new Vector3d() - topNormal;
                var absDot = Math.Abs(dot);
                if (absDot < Math.Cos(10.0 / 180.0 * Math.PI))
                {
                    var axis = topAxis.Cross(topNormal).Normalize();
                    var angle = Math.Acos(absDot);
                    topRotation = Matrix4d.RotationMatrix(axis, angle);
                }
            }

            for (int i = 0; i < N; i++)
            {
                var circle = controlCircles[i];
                var C = new Matrix4d(new Matrix3d(circle.xAxis, circle.yAxis, circle.zAxis).Transpose());
                // Scale and tilt are blended by t like the handle update, then applied with w = 0
                // about the rest center.
                var botM = botRotation * C.Inverse() * botScale * C;
                var topM = topRotation * C.Inverse() * topScale * C;
                double t = (double)i / (double)(N - 1);
                Matrix4d M = botM * (1 - t) + topM * t;
                var oldC = circle.oldCenter;

                foreach (var vIndex in circle.vertexIndexes)
                {
                    var k = vIndex * 3;
                    var v = new Vector3d(verts1, k);
                    var newV = (M * new Vector4d(v - oldC, 0)).XYZ() + oldC;
                    verts2[k] = newV.x;
                    verts2[k + 1] = newV.y;
                    verts2[k + 2] = newV.z;
                }

                // Second pass: move the scaled vertices by the blended translation.
                M = botTranslate * (1 - t) + topTranslate * t;
                foreach (var vIndex in circle.vertexIndexes)
                {
                    var k = vIndex * 3;
                    var v = new Vector3d(verts2, k);
                    var newV = (M * new Vector4d(v, 1)).XYZ();
                    verts2[k] = newV.x;
                    verts2[k + 1] = newV.y;
                    verts2[k + 2] = newV.z;
                }

                // M now holds only the blended translation, so with w = 0 the axes keep their
                // directions and only the center moves.
                circle.xAxis = (M * new Vector4d(circle.xAxis, 0)).XYZ();
                circle.yAxis = (M * new Vector4d(circle.yAxis, 0)).XYZ();
                circle.zAxis = (M * new Vector4d(circle.zAxis, 0)).XYZ();
                circle.center = (M * new Vector4d(new Vector3d(), 1)).XYZ() + oldC;
            }

            // The end circles take the edited curve normals, when defined, directly as their axes.
            if (!double.IsNaN(botNormal.x))
                botCircle.zAxis = new Vector3d(botNormal);
            if (!double.IsNaN(topNormal.x))
                topCircle.zAxis = new Vector3d(topNormal);

            AssignKeyPointsPos();
            ResetLocalFrames();
            ComputeFeatureCurveEncodeFrames(true);
            UpdateEncodingFrame();
        }


        /// <summary>
        /// Records the current centers as the rest centers that the blended updates work from, each
        /// as its own new vector.
        /// </summary>
        public void UpdateOldCenters()
        {
            foreach (var item in controlCircles)
            {
                item.oldCenter = new Vector3d(item.center);
            }
        }

        /// <summary>
        /// Moves only the centers, from their rest positions; vertices stay where they are.
        /// </summary>
        public void UpdateControlCenters(Matrix4d T)
        {
            foreach (var item in controlCircles)
            {
                item.center = (T * new Vector4d(item.oldCenter,1)).XYZ();
            }
        }

        public void Fit2Curve(UserCurve target)
        {
            // The curve must have exactly one sample per circle; otherwise nothing changes.
            if (target == null || target.numofPoints != controlCircles.Length)
                return;

            var verts1 = OrigMesh.VertexPos;
            var verts2 = FitMesh.VertexPos;
            var N = controlCircles.Length;

            for (int i = 0; i < N; i++)
            {
                var circle = controlCircles[i];

                var c = circle.center;
                var n = circle.zAxis;
                var offset = target.samplePoints[i] - c;
                var tangent = target.pointsDerivatives[i];

                Matrix4d T = Matrix4d.TranslationMatrix(offset);
                Matrix4d R = Matrix4d.IdentityMatrix();
                var dot = Math.Abs(n.Dot(tangent) / n.Length() / tangent.Length());

                // The circle tilts toward the sample tangent only beyond the cos5 threshold. The
                // tangent is flipped to the circle's side, so the turn never exceeds 90 degrees.
                if (dot < HelperFunction.cos5)
                {
                    var angle = Math.Acos(dot);
                    var axis = n.Cross(n.Dot(tangent) < 0 ? new Vector3d() - tangent : tangent).Normalize();
                    R = Matrix4d.RotationMatrix(axis, angle);
                }

                // Rotates first, then translates, about the rest center. The center lands at
                // oldCenter + (sample - center), which is the sample point when center equals
                // oldCenter.
                var transform = T * R;
                #region apply transform
                T = transform;
                var oldC = circle.oldCenter;
                foreach (var vIndex in circle.vertexIndexes)
                {
                    var kOrig = vIndex * 3;
                    var v = new Vector3d(verts1, kOrig);
                    var newV = (T * new Vector4d(v - oldC, 1)).XYZ() + oldC;
                    verts2[kOrig] = newV.x;
                    verts2[kOrig + 1] = newV.y;
                    verts2[kOrig + 2] = newV.z;
                }

                circle.center = (T * new Vector4d(new Vector3d(), 1)).XYZ() + oldC;
                circle.zAxis = (T * new Vector4d(circle.zAxis, 0)).XYZ().Normalize();
                circle.xAxis = (T * new Vector4d(circle.xAxis, 0)).XYZ().Normalize();
                // Rebuilds y and then x from z so the three axes stay orthonormal after the turn.
                circle.yAxis = circle.zAxis.Cross(circle.xAxis).Normalize();
                circle.xAxis = circle.yAxis.Cross(circle.zAxis).Normalize();
                #endregion apply transform
                optimized = true;
            }


            // The frames depend on the moved circles and on each other, so they are rebuilt in
            // this order.
            UpdateControlCurveFrame();
            ComputeFeatureCurvesCentroid();
            ComputeFeatureCurvesRadius();
            ComputeFeatureCurvesFrame();
            ResetLocalFrames();


            ComputeFeatureCurveEncodeFrames(true);
        }
        /// <summary>
        /// create a featured curve for every control circle
        /// always affect by control circles
        /// </summary>
        public void CreateControlCurves()
        {
            // Each call appends one curve per circle. After a second call the counts differ and
            // UpdateControlCurveFrame does nothing.
            if (controlCurves == null)
                controlCurves = new List<FeatureCurve>();
            foreach (var cir in controlCircles)
            {
                var curve = new FeatureCurve(this, -1);
                foreach (var vIndex in cir.vertexIndexes)
                {
                    var kp = new KeyPoint(this, vIndex);
                    curve.keyPoints.Add(kp);
                }
                curve.frame = new LocalFrame();
                curve.frame.b1 = cir.xAxis;
                curve.frame.b2 = cir.yAxis;
                curve.frame.N = cir.zAxis;
                curve.centroid = cir.center;
                curve.oldCentroid = new Vector3d(curve.centroid);
                curve.controlFrame = new LocalFrame[cir.vertexIndexes.Count];
                for (int i = 0; i < cir.vertexIndexes.Count; i++)
                     curve.controlFrame[i] = new LocalFrame();
                curve.UpdateControlFrame();
                controlCurves.Add(curve);
            }
        }

        public void UpdateControlCurveFrame()
        {
            // Curves and circles are matched by position, so a count mismatch skips the update.
            if (controlCurves.Count != controlCircles.Length)
                return;
            var i = 0;
            foreach (var c in controlCurves)
            {
                c.frame.b1 = controlCircles[i].xAxis;
                c.frame.b2 = controlCircles[i].yAxis;
                c.frame.N = controlCircles[i++].zAxis;
                c.UpdateControlFrame();
            }
        }

        public void UpdateCenter()
        {
            var numOfCircles = controlCircles.Length;
            // Index N / 2 picks the middle circle, for example index 2 for 4 or 5 circles; its
            // center becomes the fit translation and o.
            var curve = controlCircles[numOfCircles / 2];
            var c = curve.center;
            FitTranslate = new Vector3d(c);
            o = new Vector3d(c);
        }
    }
}
