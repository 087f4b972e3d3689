/*
 * Deforms a proxy shaped like a generalized cylinder, modelled as a chain of control rings
 * (controlCircles), each holding vertex indices, a center, an axis frame and a scale. Most edits
 * read positions from OrigMesh and write them into FitMesh, transforming each ring's vertices
 * about its oldCenter, so UpdateOldCenters sets the reference that later edits start from.
 * End-driven edits blend a transform for the first ring with one for the last, weighted by the
 * ring's fraction i/(num-1) along the chain. SetKeyPoints builds the two end FeatureCurves that
 * UpdateRaiuds and UserPropagateUpdate read, and CreateControlCurves builds one curve per ring for
 * UpdateControlCurveFrame. HandleUpdate and UserPropagateUpdate return early once the inherited
 * optimized flag is set; Fit2Curve sets it without checking.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Jitter.Collision.Shapes;
using Jitter.Collision;
using Jitter.Dynamics;
using Jitter.LinearMath;
using MyGeometry;

namespace SmartArrangement
{
    public class GeneralizedCylinderProxy : Proxy
    {
        public double createdRadius = 1;
        /// <summary>
        /// Rings are ordered along the cylinder: index 0 is the end used for featuredCurves[0] and
        /// the last index the end used for featuredCurves[1].
        /// </summary>
        public ControlCircle[] controlCircles = null;
        public UserCurve cubicSpline = null;
        /// <summary>
        /// Translations last built by UserPropagateUpdate for the first and last ring; nothing else
        /// here assigns them.
        /// </summary>
        public Matrix4d topTransform = null;
        public Matrix4d botTransform = null;
        /// <summary>
        /// FitMesh starts as a copy of m, and both position arrays are clones of the original
        /// vertices, so later writes to FitMesh leave them as they were.
        /// </summary>
        public GeneralizedCylinderProxy(Mesh m)
        {
            OrigMesh = m;
            FitMesh = new Mesh(m);
            type = ProxyType.GeneralizedCylinder;
            UpdateEncodingFrame();
            startPosition = OrigMesh.VertexPos.Clone() as double[];
            initialPosition = OrigMesh.VertexPos.Clone() as double[];
        }
        /// <summary>
        /// Scales every ring radially by ratio about its own center, reading current FitMesh
        /// positions, so repeated calls compound. The radius written to FitScale and both end
        /// curves is ring 0's scale after scaling, e.g. scale 0.5 with ratio 2 gives 1.0.
        /// featuredCurves must already hold two curves, as SetKeyPoints makes.
        /// </summary>
        public void UpdateRaiuds(double ratio)
        {
            double previousRadius = controlCircles[0].scale * ratio;
            for(int i = 0; i < controlCircles.Length; i++)
            {
                ControlCircle curCircle = controlCircles[i];
                double radius = curCircle.scale * ratio;
                curCircle.scale = radius;
                Matrix4d scaleMat = Matrix4d.ScalingMatrix(ratio, ratio, 1);
                Matrix4d tMat = new Matrix4d(new Matrix3d(curCircle.xAxis, curCircle.yAxis, curCircle.zAxis).Transpose());
                // Q conjugates the scale (ratio, ratio, 1) by the ring's axis frame, so vertices
                // spread within the ring's plane while their offset along zAxis keeps its length.
                Matrix4d Q = tMat.Inverse() * scaleMat * tMat;
                Vector3d center = curCircle.center;
                double[] verts = FitMesh.VertexPos;
                foreach(int vi in curCircle.vertexIndexes)
                {
                    int vdi = vi * 3;
                    Vector3d curPos = new Vector3d(verts, vdi);
                    // w = 0 keeps any translation out, so only the offset is scaled and the center
                    // stays put.
                    Vector3d finalPos = (Q * new Vector4d(curPos - center, 0)).XYZ() + center;
                    verts[vdi] = finalPos.x;
                    verts[vdi + 1] = finalPos.y;
                    verts[vdi + 2] = finalPos.z;
                }
            }
            FitScale.x = FitScale.y = previousRadius;
            featuredCurves[0].radius = previousRadius;
            featuredCurves[0].scale.x = featuredCurves[0].scale.y = previousRadius;
            featuredCurves[1].radius = previousRadius;
            featuredCurves[1].scale.x = featuredCurves[1].scale.y = previousRadius;
        }
        /// <summary>
        /// Treats the proxy as one cylinder: height is the polyline length through the ring centers
        /// and the radius is FitScale.x. Centers spaced 1 and 2 apart with FitScale.x 0.5 give
        /// 3·π·0.25 ≈ 2.36; a single ring gives 0.
        /// </summary>
        public double GetVolume()
        {
            int num = controlCircles.Length;
            double height = 0;
            for (int i = 0; i < num - 1; i++)
            {
                Vector3d dis = controlCircles[i + 1].center - controlCircles[i].center;
                height += dis.Length();
            }
            double scale = FitScale.x;
            return (height*Math.PI*scale*scale);
        }

        /// <summary>
        /// Replaces featuredCurves with curve 0 from the first ring and curve 1 from the last, each
        /// taking its ring's vertex indices except the last one listed, then places the key points.
        /// With no rings it only logs.
        /// </summary>
        public void SetKeyPoints()
        {
            if (controlCircles == null)
            {
                Program.OutputText("Fail to set key points ...", true);
                return;
            }
            int num = controlCircles.Length;
            ControlCircle circle0 = controlCircles[0];
            ControlCircle circleN = controlCircles[num - 1];
            featuredCurves = new List<FeatureCurve>();
            FeatureCurve fc0 = new FeatureCurve(this, 0);
            for (int i = 0; i < circle0.vertexIndexes.Count - 1; i++)
            {
                int vertIndex = circle0.vertexIndexes[i];
                KeyPoint kp = new KeyPoint(this, vertIndex);
                fc0.keyPoints.Add(kp);
            }
            FeatureCurve fcN = new FeatureCurve(this, 1);
            for (int i = 0; i < circleN.vertexIndexes.Count - 1; i++)
            {
                int vertIndex = circleN.vertexIndexes[i];
                KeyPoint kp = new KeyPoint(this, vertIndex);
                fcN.keyPoints.Add(kp);
            }
            featuredCurves.Add(fc0);
            featuredCurves.Add(fcN);
            AssignKeyPointsPos();
        }
        /// <summary>
        /// Applies T fully at the end the handle curve belongs to and identity at the other, so
        /// inner rings receive a fraction of T. The two-matrix overload sets optimized itself; the
        /// encoding frame is refreshed after it.
        /// </summary>
        public void HandleUpdate(Matrix4d T)
        {
            if (optimized) return;
            double[] origPos = OrigMesh.VertexPos;
            double[] fitPos = FitMesh.VertexPos;
            Matrix4d identityMat = Matrix4d.IdentityMatrix();
            Matrix4d Q1 = handleCurve.inProxyIndex == 0 ? T : identityMat;
            Matrix4d Q2 = handleCurve.inProxyIndex == 0 ? identityMat : T;
            HandleUpdate(Q1, Q2);
            UpdateEncodingFrame();
            optimized = true;
        }
        /// <summary>
        /// Blends Q1 (first ring) and Q2 (last ring) entry by entry with x = i/(num-1): five rings
        /// weight Q2 by 0, 0.25, 0.5, 0.75 and 1. At least two rings keep the divisor nonzero.
        /// </summary>
        public void HandleUpdate(Matrix4d Q1, Matrix4d Q2)
        {
            if (optimized) return;
            optimized = true;
            double[] origPos = OrigMesh.VertexPos;
            double[] fitPos = FitMesh.VertexPos;
            int num = controlCircles.Length;
            for (int i = 0; i < num; i++ )
            {
                double x = (double)i / (num - 1);
                Matrix4d T = Q1 * (1 - x) + Q2 * x;
                ControlCircle circle = controlCircles[i];
                Vector3d oldCenter = circle.oldCenter;
                foreach (int vi in circle.vertexIndexes)
                {
                    int vdi = vi * 3;
                    Vector3d oldPos = new Vector3d(origPos, vdi);
                    // Vertices come from OrigMesh relative to oldCenter with w = 1, so T's
                    // translation applies and earlier fits do not accumulate; the axes below are
                    // instead transformed from their current values.
                    Vector3d newPos = (T * new Vector4d(oldPos - oldCenter, 1)).XYZ() + oldCenter;
                    fitPos[vdi] = newPos.x;
                    fitPos[vdi + 1] = newPos.y;
                    fitPos[vdi + 2] = newPos.z;
                }
                circle.xAxis = (T * new Vector4d(circle.xAxis, 0)).XYZ();
                circle.yAxis = (T * new Vector4d(circle.yAxis, 0)).XYZ();
                circle.zAxis = (T * new Vector4d(circle.zAxis, 0)).XYZ();
                // The center becomes oldCenter plus T's translation, where the ring's own origin
                // lands.
                circle.center = (T * new Vector4d(new Vector3d(), 1)).XYZ() + oldCenter;
            }
            AssignKeyPointsPos();
            ResetLocalFrames();
            ComputeFeatureCurveEncodeFrames(true);
        }
        /// <summary>
        /// Fits the mesh to the end feature curves: each end ring moves onto its curve's centroid,
        /// is scaled toward its curve's radius and tilted toward its curve's normal, and inner
        /// rings blend the two ends by position. Scaling and tilt act on OrigMesh about oldCenter;
        /// translation follows as a second pass on those results.
        /// </summary>
        public void UserPropagateUpdate()
        {
            if (optimized) return;
            optimized = true;
            double[] fitPos = FitMesh.VertexPos;
            double[] origPos = OrigMesh.VertexPos;
            int keyNum = featuredCurves[0].keyPoints.Count;
            int num = controlCircles.Length;
            ControlCircle topCircle = controlCircles[0];
            ControlCircle bottomCircle = controlCircles[num - 1];
            FeatureCurve topCurve = featuredCurves[0];
            FeatureCurve lowerCurve = featuredCurves[1];
            Vector3d centroidTop = topCurve.centroid;
            Vector3d centroidLower = lowerCurve.centroid;
            Vector3d oldCenterTop = topCircle.oldCenter;
            Vector3d oldCenterLower = bottomCircle.oldCenter;
            Matrix4d topTranslationMat = Matrix4d.TranslationMatrix(centroidTop - oldCenterTop);
            Matrix4d bottomTranslationMat = Matrix4d.TranslationMatrix(centroidLower - oldCenterLower);
            double radiusTop = topCurve.radius;
            double radiusLower = lowerCurve.radius;
            double radiusTopX = radiusTop;
            double radiusTopY = radiusTop;
            double radiusTopZ = radiusTop;
            double radiusLowerX = radiusLower;
            double radiusLowerY = radiusLower;
            double radiusLowerZ = radiusLower;
            // Without axis enlargement both ends use the mean radius, so 1.2 and 0.8 both become
            // 1.0.
            if (!AllowAxisEnlarge)
            {
                radiusTopX = radiusTopY = radiusTopZ = (radiusTop + radiusLower) / 2;
                radiusLowerX = radiusLowerY = radiusLowerZ = radiusTopZ;
            }
            // Radii become factors relative to the fitted size: the first two axes divide by
            // FitScale.x, the third by FitScale.y, so radius 1.0 with FitScale (0.5, 2) gives 2, 2
            // and 0.5.
            double scaleX = FitScale.x;
            double scaleY = FitScale.y;
            radiusTopX /= scaleX;
            radiusTopY /= scaleX;
            radiusTopZ /= scaleY;
            radiusLowerX /= scaleX;
            radiusLowerY /= scaleX;
            radiusLowerZ /= scaleY;
            Matrix4d topScaleMat = Matrix4d.ScalingMatrix(radiusTopX, radiusTopY, radiusTopZ);
            Matrix4d bottomScaleMat = Matrix4d.ScalingMatrix(radiusLowerX, radiusLowerY, radiusLowerZ);
            Vector3d dirTop = topCurve.frame.N;
            Vector3d dirLower = lowerCurve.frame.N;
            Vector3d topNormal = topCircle.zAxis;
            Vector3d bottomNormal = bottomCircle.zAxis;
            Matrix4d topRotationMat = Matrix4d.IdentityMatrix();
            Matrix4d bottomRotationMat = topRotationMat;
            // A NaN normal skips the tilt. The curve normal is flipped to the ring's side, and
            // only a gap over 10 degrees yields a rotation about their cross product by the angle
            // between them; the lower end repeats this test.
            if (!double.IsNaN(dirTop.x))
            {
                double cosA = topNormal.Dot(dirTop);
                if (cosA < 0)
                {
                    dirTop = new Vector3d() - dirTop;
                }
                cosA = Math.Abs(cosA);
                if (cosA < Math.Cos(10 * Math.PI / 180))
                {
                    Vector3d rot = (topNormal.Cross(dirTop)).Normalize();
                    double cosValue = Math.Acos(cosA);
                    topRotationMat = Matrix4d.RotationMatrix(rot, cosValue);
                }
            }
            if (!double.IsNaN(dirLower.x))
            {
                double cosA = bottomNormal.Dot(dirLower);
                if (cosA < 0)
                {
                    dirLower = new Vector3d() - dirLower;
                }
                cosA = Math.Abs(cosA);
                if (cosA < Math.Cos(10 * Math.PI / 180))
                {
                    Vector3d rot = (bottomNormal.Cross(dirLower)).Normalize();
                    double cosValue = Math.Acos(cosA);
                    bottomRotationMat = Matrix4d.RotationMatrix(rot, cosValue);
                }
            }
            
            Matrix4d Q1 = topTranslationMat;
            Matrix4d Q2 = bottomTranslationMat;
            this.topTransform = Q1;
            this.botTransform = Q2;
            for (int i = 0; i < num; i++)
            {
                ControlCircle circle = controlCircles[i];
                Matrix4d tMat = new Matrix4d(new Matrix3d(circle.xAxis, circle.yAxis, circle.zAxis).Transpose());
                // Scaling happens in each ring's own axis frame with the end tilt applied after
                // it, and the top and bottom versions share the blend weight x used for the
                // translations.
                Matrix4d Q1_ = topRotationMat * tMat.Inverse() * topScaleMat * tMat;
                Matrix4d Q2_ = bottomRotationMat * tMat.Inverse() * bottomScaleMat * tMat;
                double x = (double)i / (num - 1);
                Matrix4d T = Q1_ * (1 - x) + Q2_ * x;
                Vector3d oldCenter = circle.oldCenter;
                foreach (int vi in circle.vertexIndexes)
                {
                    int ki = vi;
                    int vdi = ki * 3;
                    Vector3d curPos = new Vector3d(origPos, vdi);
                    // w = 0 drops translation, so this pass only rotates and scales about
                    // oldCenter.
                    Vector3d finalPos = (T * new Vector4d(curPos - oldCenter, 0)).XYZ() + oldCenter;
                    fitPos[vdi] = finalPos.x;
                    fitPos[vdi + 1] = finalPos.y;
                    fitPos[vdi + 2] = finalPos.z;
                }

                // A blend of two translations is still a translation, so this pass only shifts
                // points and leaves axis directions unchanged; with end offsets (0,1,0) and
                // (0,0,0), the middle of three rings moves by (0,0.5,0).
                T = Q1 * (1 - x) + Q2 * x;
                foreach (int vi in circle.vertexIndexes)
                {
                    int ki = vi;
                    int vdi = ki * 3;
                    Vector3d curPos = new Vector3d(fitPos, vdi);
                    Vector3d newPos = (T * new Vector4d(curPos, 1)).XYZ();
                    fitPos[vdi] = newPos.x;
                    fitPos[vdi + 1] = newPos.y;
                    fitPos[vdi + 2] = newPos.z;
                }

                circle.xAxis = (T * new Vector4d(circle.xAxis, 0)).XYZ();
                circle.yAxis = (T * new Vector4d(circle.yAxis, 0)).XYZ();
                circle.zAxis = (T * new Vector4d(circle.zAxis, 0)).XYZ();
                circle.center = (T * new Vector4d(new Vector3d(), 1)).XYZ() + oldCenter;
            }
            // Only the end rings take the possibly flipped curve normals as zAxis; their xAxis and
            // yAxis keep their values.
            controlCircles[0].zAxis = new Vector3d(dirTop);
            controlCircles[num - 1].zAxis = new Vector3d(dirLower);
            AssignKeyPointsPos();
            ResetLocalFrames();
            ComputeFeatureCurveEncodeFrames(true);
            UpdateEncodingFrame();
        }
        /// <summary>
        /// Copies each center, making the current centers the base that later edits and
        /// UpdateControlCenters transform from.
        /// </summary>
        public void UpdateOldCenters()
        {
            foreach(ControlCircle c in controlCircles)
            {
                c.oldCenter = new Vector3d(c.center);
            }
        }
        /// <summary>
        /// Each center becomes T applied to its oldCenter as a point, so calls do not accumulate.
        /// </summary>
        public void UpdateControlCenters(Matrix4d T)
        {
            foreach (ControlCircle c in controlCircles)
            {
                c.center = (T * new Vector4d(c.oldCenter, 1.0)).XYZ();
            }
        }
        /// <summary>
        /// Moves each ring onto the matching sample of target and turns its zAxis toward that
        /// sample's derivative, rebuilding vertices from OrigMesh about oldCenter; a sample count
        /// unequal to the ring count changes nothing.
        /// </summary>
        public void Fit2Curve(UserCurve target)
        {
            if (target == null || target.numofPoints != controlCircles.Length)
                return;
            double[] origPos = OrigMesh.VertexPos;
            double[] fitPos = FitMesh.VertexPos;
            int num = controlCircles.Length;
            for (int i = 0; i < num; i++ )
            {
                ControlCircle circle = controlCircles[i];
                Vector3d center = circle.center;
                Vector3d oldNormal = circle.zAxis;
                // t is measured from the current center but applied from oldCenter, so a ring
                // lands on its sample only when the two agree, as right after UpdateOldCenters.
                Vector3d t = target.samplePoints[i] - center;
                Vector3d newNormal = target.pointsDerivatives[i];
                Matrix4d translationMat = Matrix4d.TranslationMatrix(t);
                Matrix4d rotationMat = Matrix4d.IdentityMatrix();
                // An opposite-facing tangent is flipped to the ring normal's side. Below the
                // HelperFunction.cos5 threshold no rotation is made.
                double cosA = oldNormal.Dot(newNormal) / oldNormal.Length() / newNormal.Length();
                if (cosA < 0)
                {
                    newNormal = new Vector3d() - newNormal;
                }
                cosA = Math.Abs(cosA);
                if (cosA < HelperFunction.cos5)
                {
                    double angle = Math.Acos(cosA);
                    Vector3d w = oldNormal.Cross(newNormal);
                    Vector3d axis = w.Normalize();
                    rotationMat = Matrix4d.RotationMatrix(axis, angle);
                }
                // Rotation comes before translation, so the ring turns about oldCenter and then
                // shifts by t.
                Matrix4d T = translationMat * rotationMat;
                Vector3d oldCenter = circle.oldCenter;
                foreach (int vi in circle.vertexIndexes)
                {
                    int j = vi * 3;
                    Vector3d curPos = new Vector3d(origPos, j);
                    Vector3d finalPos = (T * new Vector4d(curPos - oldCenter, 1)).XYZ() + oldCenter;
                    fitPos[j] = finalPos.x;
                    fitPos[j + 1] = finalPos.y;
                    fitPos[j + 2] = finalPos.z;
                }
                controlCircles[i].center = (T * new Vector4d(new Vector3d(), 1)).XYZ() + oldCenter;
                controlCircles[i].zAxis = (T * new Vector4d(controlCircles[i].zAxis, 0)).XYZ().Normalize();
                controlCircles[i].xAxis = (T * new Vector4d(controlCircles[i].xAxis, 0)).XYZ().Normalize();
                // Taking yAxis = z×x and then xAxis = y×z restores an orthonormal right-handed
                // frame.
                controlCircles[i].yAxis = controlCircles[i].zAxis.Cross(controlCircles[i].xAxis).Normalize();
                controlCircles[i].xAxis = controlCircles[i].yAxis.Cross(controlCircles[i].zAxis).Normalize();
                optimized = true;
            }
            UpdateControlCurveFrame();
            ComputeFeatureCurvesCentroid();
            ComputeFeatureCurvesRadius();
            ComputeFeatureCurvesFrame();
            ResetLocalFrames();
            ComputeFeatureCurveEncodeFrames(true);
        }
        /// <summary>
        /// Builds one curve per ring, with index -1, using every vertex index as a key point, the
        /// ring's axes as frame and one control frame per key point. Each call appends, so a second
        /// call doubles the list and UpdateControlCurveFrame then stops at its count check.
        /// </summary>
        public void CreateControlCurves()
        {
            if (controlCurves == null)
                controlCurves = new List<FeatureCurve>();
            foreach(ControlCircle circle in controlCircles)
            {
                FeatureCurve curve = new FeatureCurve(this, -1);
                foreach(int vi in circle.vertexIndexes)
                {
                    KeyPoint kp = new KeyPoint(this, vi);
                    curve.keyPoints.Add(kp);
                }
                curve.frame = new LocalFrame();
                curve.frame.b1 = circle.xAxis;
                curve.frame.b2 = circle.yAxis;
                curve.frame.N = circle.zAxis;
                curve.centroid = circle.center;
                curve.oldCentroid = new Vector3d(curve.centroid);
                curve.controlFrame = new LocalFrame[circle.vertexIndexes.Count];
                for (int i = 0; i < circle.vertexIndexes.Count; i++ )
                {
                    curve.controlFrame[i] = new LocalFrame();
                }
                curve.UpdateControlFrame();
                controlCurves.Add(curve);
            }
        }
        /// <summary>
        /// Pairs curves and rings by position, copying axes and refreshing control frames; it
        /// returns unchanged when the counts differ.
        /// </summary>
        public void UpdateControlCurveFrame()
        {
            if (controlCurves.Count != controlCircles.Length)
                return;
            int i = 0;
            foreach(FeatureCurve curve in controlCurves)
            {
                curve.frame.b1 = controlCircles[i].xAxis;
                curve.frame.b2 = controlCircles[i].yAxis;
                curve.frame.N = controlCircles[i++].zAxis;
                curve.UpdateControlFrame();
            }
        }
        /// <summary>
        /// The ring at num/2 sets the proxy's position: index 2 for both 4 and 5 rings.
        /// </summary>
        public void UpdateCenter()
        {
            int num = controlCircles.Length;
            Vector3d center = controlCircles[num / 2].center;
            FitTranslate = new Vector3d(center);
            o = new Vector3d(center);
        }
    }  
}
