/*
 * Proxy fits a primitive shape (sphere, cylinder, cuboid or generalized cylinder) to a template
 * mesh. It builds a translate-rotate-scale matrix from the fit axes, centre and scale, applies it
 * to stored template positions, and writes the result into FitMesh. It then refreshes
 * feature-curve key points, per-vertex normals, local frames and encoding frames. DeformUpdate
 * copies FitMesh into OrigMesh and snapshots curve frames, scales, centroids, radii and the proxy
 * axes as the reference state. Handle curves mark key points in FitMesh.Flag, and
 * SymmetryCommunicate copies them to symmetric partner proxies. OrigMesh, FitMesh and
 * featuredCurves must exist before any Update call.
 */
using System;
using System.Collections.Generic;
using MyMesh = MyGeometry.Mesh;
using MyVector2 = MyGeometry.Vector2d;
using MyVector3 = MyGeometry.Vector3d;
using MyMatrix3 = MyGeometry.Matrix3d;
using MyMatrix4 = MyGeometry.Matrix4d;

namespace SmartArrangement
{
    /// <summary>
    /// Several methods cast this to CuboidProxy or GeneralizedCylinderProxy based on the type
    /// field, so type must match the runtime subclass.
    /// </summary>
    public class Proxy
    {
        /// <summary>
        /// The numeric values equal the integer ids accepted by WhatProxy, so an enum value cast to
        /// int round-trips through it.
        /// </summary>
        public enum ProxyType
        {
            Sphere = 0,
            Cylinder = 1,
            Cuboid = 2,
            Cone = 3,
            TruncatedCylinder = 4,
            TruncatedCuboid = 5,
            TruncatedCone = 6,
            GeneralizedCylinder = 7,
            None = 8
        }

        /// <summary>
        /// Maps ids 0 through 7 to the matching shape. Any other value, negative ones included,
        /// falls through to None; for example 7 gives GeneralizedCylinder and 9 gives None.
        /// </summary>
        public static ProxyType WhatProxy(int id)
        {
            ProxyType type = ProxyType.None;
            switch (id)
            {
                case 0: type = ProxyType.Sphere; break;
                case 1: type = ProxyType.Cylinder; break;
                case 2: type = ProxyType.Cuboid; break;
                case 3: type = ProxyType.Cone; break;
                case 4: type = ProxyType.TruncatedCylinder; break;
                case 5: type = ProxyType.TruncatedCuboid; break;
                case 6: type = ProxyType.TruncatedCone; break;
                case 7: type = ProxyType.GeneralizedCylinder; break;
                default: break;
            }
            return type;
        }

        /// <summary>
        /// Defaults to Sphere, and MakeProxy overwrites it with the requested type. Update,
        /// GetFeatureCurveScales, ComputeFeatureCurvesFrame and others branch on it.
        /// </summary>
        public ProxyType type = ProxyType.Sphere;
        public bool IsTopLevelProxy = false;
        public bool IsSelfReflective = false;
        public Proxy parent = null;
        public List<Proxy> children = null;
        public int colorIndex = -1;
        public List<Proxy> insideProxies = null;                             // Store other mesh inside this proxy
        public List<Proxy> closestNeighbors = null;
        /// <summary>
        /// For a cuboid, this limits the opposite-curve lookup, scale assignment, frame building
        /// and the truncation check to curve pair 0/1 instead of all six curves.
        /// </summary>
        public bool onedegreeFreedom = false;
        /// <summary>
        /// Together with transcated, this selects the enlarge branch of the long Update.
        /// SetHandleCurve sets it, SymmetryCommunicate copies it to partners, and
        /// CheckTranscatedState clears it.
        /// </summary>
        public bool AllowAxisEnlarge = false;
        public bool reflected = false;
        /// <summary>
        /// Set to true once a cylinder is rebuilt with separate top and bottom radii. While true,
        /// the long Update keeps using initialPosition instead of startPosition.
        /// </summary>
        public bool transcated = false;
        /// <summary>
        /// Set by ScaleLocalFrame after it has scaled the FitMesh local frames.
        /// </summary>
        public bool rescaled = false;
        /// <summary>
        /// While set, the long Update replaces the incoming x scale with the current FitScale.x, so
        /// that axis cannot change. The Y and Z flags below work the same way.
        /// </summary>
        public bool isFixingXScale = false;
        public bool isFixingYScale = false;
        public bool isFixingZScale = false;

        /// <summary>
        /// Makes sure each curve's initialScale is captured only once, on the first
        /// GetFeatureCurveScales call made while not truncated.
        /// </summary>
        private bool curveInitilScaleComputed = false;

        public bool tagged = false;                                         // temp tags
        public bool IsFixed = false;
        public bool Refitted = false;
        public bool editted = false;
        public bool optimized = false;
        public bool propagated = false;
        public int similarityGroupId = -1;                                  // -1 if it is not similar to any other proxies
        public List<byte> groupId = new List<byte>();                       // An ordered list of group id (0 for the top group, increasing with child levels)
        public int propagatorId = -1;
        public MyMatrix4 propagateMatrix = null;
        public MyMatrix4 storedTransformation = null;

        public List<ProxyRotationalSymmetry> rotationalSymmetries = new List<ProxyRotationalSymmetry>();
        public List<ProxyReflectiveSymmetry> reflectiveSymmetries = new List<ProxyReflectiveSymmetry>();

        public int oldId = -1;
        public int id = -1;

        // Fitting etc...
        public List<FeatureCurve> featuredCurves = null;            // main feature curves
        public List<FeatureCurve> childrenHandleCurves = null;
        public MyVector3 FitTranslate;                              // Translation instance used for mesh fitting
        /// <summary>
        /// PrinAxis1, PrinAxis2 and Axis form the proxy's local frame. The basic Update sets them,
        /// and ScaleLocalFrame, ComputeFeatureCurvesFrame and GetRotationMatrix read them.
        /// </summary>
        public MyVector3 PrinAxis1;
        public MyVector3 PrinAxis2;
        /// <summary>
        /// Always rebuilt as the normalized cross product of the two principal axes, so the frame
        /// is right-handed no matter which z the caller passed in.
        /// </summary>
        public MyVector3 Axis;
        public MyVector3 o;                         // Store initial center
        public MyVector3 x;                         // Store initial x axis
        public MyVector3 y;                         // Store initial y axis
        public MyVector3 z;                         // Store initial z axis
        public MyVector3 oldFitScale;               // Store the scale value of the last frame 
        public MyVector3 FitScale;                  // Scaling instance used for mesh fitting
        public MyVector3 FitRotateAxis;             // Rotation axis instance used for mesh fitting
        public double FitRotateAngle;               // Rotation axis angle
        public double fittingError = -1;
        /// <summary>
        /// Packed x,y,z triples, one per FitMesh vertex. The basic Update transforms these.
        /// </summary>
        public double[] startPosition = null;       // The original sampled points
        /// <summary>
        /// Same layout as startPosition. It is used by the enlarge branch of Update, and the
        /// UpdateInitPosition methods rewrite it as numrow+1 rings of numsec points followed by two
        /// axis points.
        /// </summary>
        public double[] initialPosition = null;
        public double[] fittedPosition = null;      // The fitted poisition (if no key point movement has occured this will be useless
        /// <summary>
        /// One frame per FitMesh vertex, allocated on the first UpdateEncodingFrame call.
        /// </summary>
        public LocalFrame[] encodingFrame = null;
        /// <summary>
        /// Vertex indices of the handle curve's key points. Each one is marked 1 in FitMesh.Flag.
        /// </summary>
        public List<int> handlePoints = new List<int>();            // Key points selected as handle
        public List<int> associatePts = null;
        public List<int> connectedNbrs = new List<int>();
        /// <summary>
        /// Mean position of handlePoints, written by FindHandleCenter.
        /// </summary>
        public MyVector3 handleCenter = new MyVector3();
        public MyVector3 oldHandleCenter = new MyVector3();
        public FeatureCurve handleCurve = null;
        public List<FeatureCurve> controlCurves = null;

        /// <summary>
        /// Cuboid rotation axis to generate flat parts
        /// </summary>
        public byte currRotationAxis = 2;

        public int index;

        /// <summary>
        /// numrow is the number of height steps and numsec the number of samples per ring in the
        /// template built by UpdateInitPosition. Both must be nonzero before those methods run,
        /// because each divides by them.
        /// </summary>
        public int numrow = 0;
        public int numsec = 0;
        public double xAxisYTopEnlarge = 1D;
        public double xAxisYBotEnlarge = 1D;
        public double xAxisZTopEnlarge = 1D;
        public double xAxisZBotEnlarge = 1D;
        public double xAxisEnlarge = 1D;

        public double yAxisXTopEnlarge = 1D;
        public double yAxisXBotEnlarge = 1D;
        public double yAxisZTopEnlarge = 1D;
        public double yAxisZBotEnlarge = 1D;
        public double yAxisEnlarge = 1D;

        public double zAxisXTopEnlarge = 1;
        public double zAxisXBotEnlarge = 1D;
        public double zAxisYTopEnlarge = 1D;
        public double zAxisYBotEnlarge = 1D;
        public double zAxisEnlarge = 1D;

        public double topXEnlarge = 1D;
        public double topYEnlarge = 1D;
        public double botXEnlarge = 1D;
        public double botYEnlarge = 1D;
        public double zEnlarge = 1D;

        public MyVector3 color = new MyVector3(1, 0, 0);

        /// <summary>
        /// Starts from an identity fit: unit scale, zero angle about z, zero translation. Both
        /// meshes start null and must be assigned before any Update.
        /// </summary>
        public Proxy()
        {
            FitScale = new MyGeometry.Vector3d(1, 1, 1);
            FitRotateAxis = new MyGeometry.Vector3d(0, 0, 1);
            FitRotateAngle = 0;
            FitTranslate = new MyGeometry.Vector3d(0, 0, 0);

            OrigMesh = null;
            FitMesh = null;
        }

        /// <summary>
        /// In T * R * S applied to a column vector, scale acts first, then rotation, then
        /// translation. Example: with scale (2,1,1), angle 0 and translation (0,0,5), the point
        /// (1,0,0) becomes (2,0,0) and then (2,0,5).
        /// </summary>
        public MyMatrix4 FittingMatrix()
        {
            MyMatrix4 T = MyGeometry.Matrix4d.TranslationMatrix(FitTranslate);
            MyMatrix4 R = MyGeometry.Matrix4d.RotationMatrix(FitRotateAxis, FitRotateAngle);
            MyMatrix4 S = MyGeometry.Matrix4d.ScalingMatrix(FitScale.x, FitScale.y, FitScale.z);

            MyMatrix4 trans = T * R * S;

            return trans;
        }

        /// <summary>
        /// Assuming that the resulting proxy is oriented up-right, get transformation matrix and update the resulting mesh
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="center"></param>
        /// <param name="scale"></param>
        public void Update(MyVector3 x, MyVector3 y, MyVector3 z, MyVector3 center, MyVector3 scale)
        {
            // z is replaced by x × y. reflected records whether the supplied z pointed the other
            // way. Example: x=(1,0,0), y=(0,1,0), z=(0,0,-1) gives vz=(0,0,1) with a dot of -1, so
            // reflected becomes true and the supplied z is dropped.
            MyVector3 vz = x.Cross(y).Normalize();
            if (vz.Dot(z) < 0)
            {
                reflected = true;
            }
            else
            {
                reflected = false;
            }
            z = vz;

            double r;

            // A sphere takes the largest of the three scales on every axis, so (1,3,2) becomes
            // (3,3,3). A cylinder sets x and y to the larger of the two and doubles z. A cuboid
            // only doubles z. Other types keep the scale as given.
            switch (type)
            {
                case ProxyType.Sphere:
                    r = scale.x > scale.y ? (scale.x > scale.z ? scale.x : scale.z) : (scale.y > scale.z ? scale.y : scale.z);
                    scale.x = scale.y = scale.z = r;
                    break;
                case ProxyType.Cylinder:
                    r = scale.x > scale.y ? scale.x : scale.y;
                    scale.x = scale.y = r;
                    scale.z *= 2;
                    break;
                case ProxyType.Cuboid:
                    scale.z *= 2;
                    break;
            }

            MyMatrix4 T = MyGeometry.Matrix4d.TranslationMatrix(center);
            MyMatrix4 S = MyGeometry.Matrix4d.ScalingMatrix(scale.x, scale.y, scale.z);
            // After building from the 3×3 axes, the corner is set to 1 so a point's w stays 1.
            // Otherwise T's translation would be multiplied by zero.
            MyMatrix4 R = new MyMatrix4(new MyMatrix3(x, y, z));
            R[3, 3] = 1;
            MyMatrix4 trans = T * R * S;

            // The orientation is stored in the three axis fields. FitRotateAngle is reset to 0, so
            // FittingMatrix applies no rotation afterwards.
            PrinAxis1 = x;
            PrinAxis2 = y;
            Axis = z;
            FitRotateAxis = x;
            FitRotateAngle = 0;
            FitTranslate = center;

            // Always starts from startPosition, so repeated calls do not compound earlier
            // transforms.
            UpdateFitMesh(trans, startPosition);
        }

        /// <summary>
        /// Get transformation matrix and update the resulting mesh
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="center"></param>
        /// <param name="scale"></param>
        /// <param name="topXEnlarge"></param>
        /// <param name="topYEnlarge"></param>
        /// <param name="botXEnlarge"></param>
        /// <param name="botYEnlarge"></param>
        /// <param name="zEnlarge"></param>
        /// <param name="whichAxis">
        /// 0-x axis
        /// 1-y axis
        /// 2-z axis
        /// </param>
        public void Update(MyVector3 x, MyVector3 y, MyVector3 z, MyVector3 center, MyVector3 scale, double topXEnlarge, double topYEnlarge, double botXEnlarge, double botYEnlarge, double zEnlarge, int whichAxis)
        {
            // Fixed axes keep their previous component. FitScale is then updated before branching,
            // so every path below sees the merged scale.
            if (isFixingXScale) scale.x = FitScale.x;
            if (isFixingYScale) scale.y = FitScale.y;
            if (isFixingZScale) scale.z = FitScale.z;

            FitScale = scale;

            // When neither enlargement nor truncation is active, the enlarge arguments are ignored
            // and the basic Update rebuilds from startPosition.
            if (!AllowAxisEnlarge && !transcated)
            {
                Update(x, y, z, center, scale);
            }
            else
            {
                // Cuboids hand orientation and shape to CuboidProxy using whichAxis. Only the
                // translation is stored here.
                if (type == ProxyType.Cuboid)
                {
                    FitTranslate = center;
                    ((CuboidProxy)this).UpdateCurveOrientation(whichAxis);
                    ((CuboidProxy)this).UpdateShape(whichAxis);
                }
                else
                {
                    // Same right-handed rebuild and reflection test as in the basic Update.
                    MyVector3 vz = x.Cross(y).Normalize();
                    if (vz.Dot(z) < 0)
                    {
                        reflected = true;
                    }
                    else
                    {
                        reflected = false;
                    }
                    z = vz;

                    // The scale for this branch lives in this local matrix rather than in a full
                    // scaling matrix. It stays identity unless the shape case below changes it.
                    MyMatrix4 localScaleMatrix = MyMatrix4.IdentityMatrix();
                    localScaleMatrix[3, 3] = 1;
                    switch (type)
                    {
                        case ProxyType.Cylinder:
                            // For a cylinder, the top and bottom x enlargements become ring radii
                            // and zEnlarge becomes the length, all baked into initialPosition. So
                            // the local matrix stays identity, and setting transcated keeps later
                            // calls on this branch.
                            UpdateInitPosition_Cylinder(topXEnlarge, botXEnlarge, zEnlarge);
                            transcated = true;
                            break;
                        case ProxyType.Sphere:
                            // For a sphere, scale.z is applied uniformly. Other non-cuboid types
                            // use initialPosition unscaled.
                            localScaleMatrix[0, 0] = localScaleMatrix[1, 1] = localScaleMatrix[2, 2] = scale.z;
                            break;
                        default:
                            break;
                    }

                    MyMatrix4 T = MyGeometry.Matrix4d.TranslationMatrix(center);
                    MyMatrix4 R = new MyMatrix4(new MyMatrix3(x, y, z));
                    R[3, 3] = 1;
                    MyMatrix4 trans = T * R * localScaleMatrix;

                    // Unlike the basic Update, PrinAxis1, PrinAxis2 and Axis are not reassigned on
                    // this path, so they keep their previous values.
                    FitRotateAxis = x;
                    FitRotateAngle = 0;
                    FitTranslate = center;

                    UpdateFitMesh(trans, initialPosition);
                }
            }
        }

        /// <summary>
        /// Given a transformation and update the corresponding fitmesh
        /// </summary>
        /// <param name="T"></param>
        public void UpdateFitMesh(MyMatrix4 T, double[] position)
        {
            // The loop runs over OrigMesh.VertexCount, so position and FitMesh.VertexPos must each
            // hold at least three doubles per OrigMesh vertex. Each triple is transformed as a
            // point with w=1.
            for (int i = 0, ind = 0; i < OrigMesh.VertexCount; i++, ind += 3)
            {
                MyVector3 pos = new MyVector3(position, ind);
                pos = (T * new MyGeometry.Vector4d(pos, 1)).XYZ();
                FitMesh.VertexPos[ind] = pos.x;
                FitMesh.VertexPos[ind + 1] = pos.y;
                FitMesh.VertexPos[ind + 2] = pos.z;
            }

            // Key points are refreshed from the new positions first. ResetLocalFrames then
            // recomputes normals, which UpdateEncodingFrame reads, so this order must be kept.
            AssignKeyPointsPos();
            ResetLocalFrames();
            UpdateEncodingFrame();
        }

        public void ResetLocalFrames()
        {
            // Init local frames per vertex
            FitMesh.ComputeNormals();
            // Normals are recomputed from the current positions before the per-vertex frames are
            // rebuilt.
            FitMesh.InitLocalFrames();
        }

        /// <summary>
        /// Scale local frames along with the fitmesh
        /// </summary>
        /// <param name="S"></param>
        public void ScaleLocalFrame(MyMatrix4 S)
        {
            // Rotation transform
            MyMatrix4 T = MyMatrix4.TranslationMatrix(FitTranslate);
            // The axes form R, and R_inv is its transpose. RT inverts that transpose back, so RT *
            // S * R_inv conjugates S by the axis rotation and applies the scale in the proxy's own
            // frame rather than world axes.
            MyMatrix4 R = new MyMatrix4(new MyMatrix3(PrinAxis1, PrinAxis2, Axis));
            R[3, 3] = 1;
            MyMatrix4 R_inv = R.Transpose();
            MyMatrix4 RT = R_inv.Inverse();

            MyMatrix4 RST = RT * S * R_inv;

            LocalFrame[] frames = FitMesh.local_frames;
            // Frame vectors are transformed with w=0, so translation has no effect. They are not
            // renormalized, so a nonuniform S leaves them non-unit. Example: with world-aligned
            // axes and S=diag(2,1,1), b1=(1,0,0) becomes (2,0,0).
            for (int i = 0; i < frames.Length; i++)
            {
                MyVector3 b1 = frames[i].b1;
                MyVector3 b2 = frames[i].b2;
                MyVector3 n = frames[i].N;

                b1 = (RST * new MyGeometry.Vector4d(b1, 0)).XYZ();
                b2 = (RST * new MyGeometry.Vector4d(b2, 0)).XYZ();
                n = (RST * new MyGeometry.Vector4d(n, 0)).XYZ();

                frames[i].b1 = b1;
                frames[i].b2 = b2;
                frames[i].N = n;
            }

            rescaled = true;
        }

        /// <summary>
        /// Updating information after done with the deformation
        /// </summary>
        public void DeformUpdate()
        {
            // Normals are refreshed first so the copy into OrigMesh carries current normals, face
            // normals and local frames.
            FitMesh.ComputeNormals();
            UpdateOrigMesh(this);

            // For every curve, Copy is called on its encoding frames and main frame, and oldScale
            // is set from the current scale, before the scales are recomputed below.
            // featuredCurves must be non-null.
            foreach (FeatureCurve c in featuredCurves)
            {
                foreach (LocalFrame a in c.encodingFrame) a.Copy();
                c.frame.Copy();
                c.oldScale = new MyGeometry.Vector3d(c.scale);
            }

            // Scales come from FitScale. Radius must follow centroid because
            // ComputeFeatureCurvesRadius measures distances from c.centroid.
            GetFeatureCurveScales();
            ComputeFeatureCurvesCentroid();
            ComputeFeatureCurvesRadius();

            // Old centres are updated before current ones, so the previous centres are recorded
            // before UpdateCenter runs.
            if (type == ProxyType.GeneralizedCylinder)
            {
                GeneralizedCylinderProxy gcp = (GeneralizedCylinderProxy)this;
                gcp.UpdateOldCenters();
                gcp.UpdateCenter();
            }

            // New vectors are built from the live fields. GetRotationMatrix and
            // GetTranslationMatrix measure later changes relative to these.
            o = new MyGeometry.Vector3d(FitTranslate);
            x = new MyGeometry.Vector3d(PrinAxis1);
            y = new MyGeometry.Vector3d(PrinAxis2);
            z = new MyGeometry.Vector3d(Axis);
            oldFitScale = new MyGeometry.Vector3d(FitScale);
        }

        /// <summary>
        /// whichAxis is a proxy axis (0 x, 1 y, 2 z), and any other value changes nothing. Cuboid
        /// curves store permuted scales: curves 2/3 hold (y,z,x) and curves 4/5 hold (z,x,y). So
        /// proxy x maps to x on curves 0/1, z on curves 2/3 and y on curves 4/5. The cuboid branch
        /// expects six curves.
        /// </summary>
        public void AssignFixScaleAxis(int whichAxis, bool fix)
        {
            if (type == ProxyType.Cuboid)
            {
                var c = featuredCurves;
                switch (whichAxis)
                {
                    case 0:
                        c[0].isFixingXScale = fix;
                        c[1].isFixingXScale = fix;
                        c[2].isFixingZScale = fix;
                        c[3].isFixingZScale = fix;
                        c[4].isFixingYScale = fix;
                        c[5].isFixingYScale = fix;
                        break;
                    case 1:
                        c[0].isFixingYScale = fix;
                        c[1].isFixingYScale = fix;
                        c[2].isFixingXScale = fix;
                        c[3].isFixingXScale = fix;
                        c[4].isFixingZScale = fix;
                        c[5].isFixingZScale = fix;
                        break;
                    case 2:
                        c[0].isFixingZScale = fix;
                        c[1].isFixingZScale = fix;
                        c[2].isFixingYScale = fix;
                        c[3].isFixingYScale = fix;
                        c[4].isFixingXScale = fix;
                        c[5].isFixingXScale = fix;
                        break;
                }
            }
            else
            {
                // For non-cuboids, every curve fixes the same component as the proxy axis.
                foreach (FeatureCurve c in featuredCurves)
                {
                    switch (whichAxis)
                    {
                        case 0:
                            c.isFixingXScale = fix;
                            break;
                        case 1:
                            c.isFixingYScale = fix;
                            break;
                        case 2:
                            c.isFixingZScale = fix;
                            break;
                    }
                }
            }
        }

        public void CheckTranscatedState()
        {
            Proxy proxy = this;

            // Truncation is dropped when the x or y scale differs by less than 10% relative between
            // paired curves. Example: scales 1.0 and 1.15 give 0.15/2.15, about 0.07, which is below the
            // limit.
            double eps = 0.1;
            // This runs only while truncated and with no handle curve. If x or y falls below the
            // limit, both the truncation and axis-enlarge flags are cleared. Zero scales on both
            // curves give 0/0, which is NaN, so the comparison fails and the flags stay set.
            if (proxy.transcated && proxy.handleCurve == null)
            {
                // A cylinder or single-degree proxy compares only curves 0 and 1.
                if (proxy.type == Proxy.ProxyType.Cylinder || proxy.onedegreeFreedom)
                {
                    MyVector3 s1 = proxy.featuredCurves[0].scale;
                    MyVector3 s2 = proxy.featuredCurves[1].scale;
                    double ddx = Math.Abs(s1.x - s2.x) / (s1.x + s2.x);
                    double ddy = Math.Abs(s1.y - s2.y) / (s1.y + s2.y);
                    double ddz = Math.Abs(s1.z - s2.z) / (s1.z + s2.z);
                    if (ddx < eps || ddy < eps)
                    {
                        proxy.transcated = false;
                        proxy.AllowAxisEnlarge = false;
                    }
                }
                else
                {
                    // A full cuboid checks the pairs (0,1), (2,3) and (4,5). The first pair under
                    // the limit clears the flags and stops the loop.
                    for (int j = 0; j < 6; j += 2)
                    {
                        MyVector3 s1 = proxy.featuredCurves[j].scale;
                        MyVector3 s2 = proxy.featuredCurves[j + 1].scale;
                        double ddx = Math.Abs(s1.x - s2.x) / (s1.x + s2.x);
                        double ddy = Math.Abs(s1.y - s2.y) / (s1.y + s2.y);
                        double ddz = Math.Abs(s1.z - s2.z) / (s1.z + s2.z);
                        if (ddx < eps || ddy < eps)
                        {
                            proxy.transcated = false;
                            proxy.AllowAxisEnlarge = false;
                            break;
                        }
                    }
                }
            }
        }

        public FeatureCurve GetOppositeCurve(FeatureCurve c)
        {
            // A curve that does not belong to this proxy gives null.
            int cid = featuredCurves.IndexOf(c);
            if (cid == -1) return null;

            int oppId = 1 - cid;
            if (type == ProxyType.Cuboid && !onedegreeFreedom)
            {
                // Full cuboid pairs are 0↔1, 2↔3 and 4↔5. For example, cid 3 gives 5-3=2 and cid 4
                // gives 9-4=5. Other proxies pair index 0 with 1.
                oppId = cid <= 1 ? 1 - cid : (cid <= 3 ? 5 - cid : 9 - cid);
            }

            return featuredCurves[oppId];
        }

        /// <summary>
        /// Order matters: centroids come before the frame and radius steps, which read c.centroid.
        /// </summary>
        public void ComputeCurveInfos()
        {
            GetFeatureCurveScales();
            ComputeFeatureCurvesCentroid();
            ComputeFeatureCurvesFrame();
            ComputeFeatureCurvesRadius();
        }

        /// <summary>
        /// Copy FitMesh Geometry information to OrigMesh
        /// </summary>
        /// <param name="proxy"></param>
        public static void UpdateOrigMesh(Proxy proxy)
        {
            // The position, normal and face-normal arrays are cloned, so later FitMesh edits do
            // not change OrigMesh through shared arrays.
            MyMesh origMesh = proxy.OrigMesh;

            // Copy information
            origMesh.VertexPos = proxy.FitMesh.VertexPos.Clone() as double[];
            origMesh.VertexNormal = proxy.FitMesh.VertexNormal.Clone() as double[];
            origMesh.FaceNormal = proxy.FitMesh.FaceNormal.Clone() as double[];

            LocalFrame[] local_frames = proxy.FitMesh.local_frames;

            // Creat new memory for old local_frames
            if (origMesh.local_frames == null)
            {
                // Frames are allocated once, sized from FitMesh. Later calls reuse them and assume
                // the same length.
                origMesh.local_frames = new LocalFrame[local_frames.Length];
                for (int i = 0; i < local_frames.Length; i++) origMesh.local_frames[i] = new LocalFrame();
            }
            LocalFrame[] old_frames = origMesh.local_frames;

            // Copy
            for (int i = 0; i < local_frames.Length; i++)
            {
                // Each component is copied into a new vector, followed by the same Copy call used
                // after every frame rebuild in this class.
                LocalFrame l = local_frames[i];

                old_frames[i].b1 = new MyGeometry.Vector3d(l.b1);
                old_frames[i].b2 = new MyGeometry.Vector3d(l.b2);
                old_frames[i].N = new MyGeometry.Vector3d(l.N);

                old_frames[i].Copy();
            }
        }

        /// <summary>
        /// Returns null when Create has no subclass for the type.
        /// </summary>
        public static Proxy MakeProxy(ProxyType type, MyVector3 pos, MyVector3 scale, MyVector3 x, MyVector3 y, MyVector3 z)
        {
            Proxy proxy = Create(type);
            if (proxy != null)
            {
                proxy.type = type;
                proxy.FitScale = scale;
                proxy.oldFitScale = new MyVector3(scale);
                // Update builds FitMesh from startPosition and already refreshes key points. The
                // repeated call below recomputes them before the curve data that depends on them.
                proxy.Update(x, y, z, pos, scale);
                proxy.AssignKeyPointsPos();

                // Centroid runs before radius and frame because both read it.
                proxy.ComputeFeatureCurvesCentroid();
                proxy.ComputeFeatureCurvesRadius();
                proxy.ComputeFeatureCurvesFrame();

                // The fitted FitMesh state is copied into OrigMesh as the reference for later
                // deformation.
                UpdateOrigMesh(proxy);

                // Unlike DeformUpdate, the snapshot fields are assigned the same vector values
                // directly rather than through the copy constructor.
                proxy.x = proxy.PrinAxis1;
                proxy.y = proxy.PrinAxis2;
                proxy.z = proxy.Axis;
                proxy.o = proxy.FitTranslate;
                // A cloned array, so later FitMesh edits leave this fitted state intact.
                proxy.fittedPosition = proxy.FitMesh.VertexPos.Clone() as double[];
            }
            return proxy;
        }

        /// <summary>
        /// Only Sphere, Cylinder and Cuboid create an object. Every other type returns null.
        /// </summary>
        public static Proxy Create(ProxyType type)
        {
            Proxy proxy = null;
            switch (type)
            {
                case ProxyType.Sphere:
                    proxy = new SphereProxy();
                    break;
                case ProxyType.Cylinder:
                    proxy = new CylinderProxy();
                    break;
                case ProxyType.Cuboid:
                    proxy = new CuboidProxy();
                    break;
                case ProxyType.Cone:
                    break;
                case ProxyType.TruncatedCylinder:
                    break;
                case ProxyType.TruncatedCuboid:
                    break;
                case ProxyType.TruncatedCone:
                    break;
            }
            return proxy;
        }

        /// <summary>
        /// update scale value of all feature curves
        /// </summary>
        public void GetFeatureCurveScales()
        {
            // While truncated, only z components are forced from FitScale; x and y come from each
            // curve's own shape. Types other than cylinder and cuboid change nothing in that case.
            MyVector3 s = FitScale;
            if (transcated)
            {
                if (type == Proxy.ProxyType.Cylinder)
                {
                    foreach (FeatureCurve c in featuredCurves)
                    {
                        c.oldScale.z = c.scale.z = s.z;
                    }
                }
                else
                    if (type == Proxy.ProxyType.Cuboid)
                    {
                        // Each cuboid curve first takes its scale from GetXYZScale at its
                        // centroid, so centroids should be current. Then only z is overwritten.
                        foreach (FeatureCurve c in featuredCurves)
                            c.scale = c.GetXYZScale(c.centroid);
                        if (!onedegreeFreedom)
                        {
                            featuredCurves[2].oldScale.z = featuredCurves[2].scale.z = s.x;
                            featuredCurves[3].oldScale.z = featuredCurves[3].scale.z = s.x;
                            featuredCurves[4].oldScale.z = featuredCurves[4].scale.z = s.y;
                            featuredCurves[5].oldScale.z = featuredCurves[5].scale.z = s.y;
                        }
                        // Curves 2/3 get FitScale.x and curves 4/5 get FitScale.y, matching the
                        // permutation used elsewhere. Curves 0/1 get FitScale.z on every truncated
                        // cuboid.
                        featuredCurves[0].oldScale.z = featuredCurves[0].scale.z = s.z;
                        featuredCurves[1].oldScale.z = featuredCurves[1].scale.z = s.z;
                    }
            }
            else
            {
                // Example with s=(1,2,3): curves 0/1 get (1,2,3), curves 2/3 get (2,3,1) and
                // curves 4/5 get (3,1,2). So each curve's z component holds the scale along that
                // curve's normal axis.
                if (type == ProxyType.Cuboid && !onedegreeFreedom)
                {
                    featuredCurves[0].scale = new MyVector3(s);
                    featuredCurves[1].scale = new MyVector3(s);
                    featuredCurves[0].oldScale = new MyVector3(s);
                    featuredCurves[1].oldScale = new MyVector3(s);

                    featuredCurves[2].scale = new MyVector3(s.y, s.z, s.x);
                    featuredCurves[3].scale = new MyVector3(s.y, s.z, s.x);
                    featuredCurves[2].oldScale = new MyVector3(s.y, s.z, s.x);
                    featuredCurves[3].oldScale = new MyVector3(s.y, s.z, s.x);

                    featuredCurves[4].scale = new MyVector3(s.z, s.x, s.y);
                    featuredCurves[5].scale = new MyVector3(s.z, s.x, s.y);
                    featuredCurves[4].oldScale = new MyVector3(s.z, s.x, s.y);
                    featuredCurves[5].oldScale = new MyVector3(s.z, s.x, s.y);
                }
                else
                {
                    // Every curve gets its own copy of FitScale, for scale and oldScale alike.
                    foreach (FeatureCurve c in featuredCurves)
                    {
                        c.scale = new MyVector3(s);
                        c.oldScale = new MyVector3(s);
                    }
                }
                // initialScale is recorded from the first non-truncated scales only. Later calls
                // leave it alone.
                if (!curveInitilScaleComputed)
                {
                    curveInitilScaleComputed = true;
                    foreach (FeatureCurve c in featuredCurves)
                        c.initialScale = new MyVector3(c.scale);
                }
            }
        }

        /// <summary>
        /// Each frame is built so that b1 × b2 = N, given right-handed proxy axes. Opposite curves
        /// get opposite normals.
        /// </summary>
        public void ComputeFeatureCurvesFrame()
        {
            switch (type)
            {
                // A sphere uses a single curve whose frame is the proxy axes.
                case ProxyType.Sphere:
                    {
                        FeatureCurve c = featuredCurves[0];
                        c.frame = new LocalFrame();
                        c.frame.b1 = new MyGeometry.Vector3d(PrinAxis1);
                        c.frame.b2 = new MyGeometry.Vector3d(PrinAxis2);
                        c.frame.N = new MyGeometry.Vector3d(Axis);
                        c.frame.Copy();
                        break;
                    }
                case ProxyType.Cylinder:
                case ProxyType.Cuboid:
                    {
                        // This loop runs once, with i = 0, covering curves 0 and 1. Curve 0
                        // negates b1 and N, since (-x) × y = -z. Curve 1 uses the axes as they
                        // are.
                        for (int i = 0; i < 1; i += 2)
                        {
                            FeatureCurve c1 = featuredCurves[i];
                            FeatureCurve c2 = featuredCurves[i + 1];
                            c1.frame = new LocalFrame();
                            c2.frame = new LocalFrame();
                            c1.frame.b1 = new MyVector3() - PrinAxis1;
                            c1.frame.b2 = new MyVector3(PrinAxis2);
                            c1.frame.N = new MyVector3() - Axis;
                            c2.frame.b1 = new MyVector3(PrinAxis1);
                            c2.frame.b2 = new MyVector3(PrinAxis2);
                            c2.frame.N = new MyVector3(Axis);
                            c1.frame.Copy();
                            c2.frame.Copy();
                        }

                        // Curves 2/3 use (y, z, x) with curve 3 negated, and curves 4/5 use (z, x,
                        // y) with curve 4 negated. Each keeps b1 × b2 = N.
                        if (type == ProxyType.Cuboid && !onedegreeFreedom)
                        {
                            {
                                FeatureCurve c1 = featuredCurves[3];
                                FeatureCurve c2 = featuredCurves[2];
                                c1.frame = new LocalFrame();
                                c2.frame = new LocalFrame();
                                c1.frame.b1 = new MyVector3() - PrinAxis2;
                                c1.frame.b2 = new MyVector3(Axis);
                                c1.frame.N = new MyVector3() - PrinAxis1;
                                c2.frame.b1 = new MyVector3(PrinAxis2);
                                c2.frame.b2 = new MyVector3(Axis);
                                c2.frame.N = new MyVector3(PrinAxis1);
                                c1.frame.Copy();
                                c2.frame.Copy();
                            }
                            {
                                FeatureCurve c1 = featuredCurves[4];
                                FeatureCurve c2 = featuredCurves[5];
                                c1.frame = new LocalFrame();
                                c2.frame = new LocalFrame();
                                c1.frame.b1 = new MyVector3() - Axis;
                                c1.frame.b2 = new MyVector3(PrinAxis1);
                                c1.frame.N = new MyVector3() - PrinAxis2;
                                c2.frame.b1 = new MyVector3(Axis);
                                c2.frame.b2 = new MyVector3(PrinAxis1);
                                c2.frame.N = new MyVector3(PrinAxis2);
                                c1.frame.Copy();
                                c2.frame.Copy();
                            }
                        }
                        // A truncated full cuboid tilts each curve frame to fit its key points.
                        // The plane normal comes from key points 0, count/4 and count/2, flipped
                        // to agree with the current N.
                        if (type == ProxyType.Cuboid && !onedegreeFreedom && transcated)
                        {
                            double[] pos = FitMesh.VertexPos;

                            foreach (FeatureCurve c in featuredCurves)
                            {
                                int num = c.keyPoints.Count;
                                MyVector3 a = c.keyPoints[0].pos;
                                MyVector3 b = c.keyPoints[num / 4].pos;
                                MyVector3 e = c.keyPoints[num / 2].pos;

                                MyVector3 n = (a - b).Cross(e - b).Normalize();
                                MyVector3 fn = c.frame.N.Normalize();
                                double dt = fn.Dot(n);
                                if (dt < 0)
                                {
                                    dt = -dt;
                                    n = new MyVector3() - n;
                                }

                                // If the dot exceeds HelperFunction.cos3, the frame is kept as it
                                // is.
                                if (dt > HelperFunction.cos3)
                                    continue;

                                MyVector3 rotaxis = fn.Cross(n).Normalize();
                                // Parallel normals give a zero cross product. Normalizing it
                                // yields NaN, and that curve is skipped.
                                if (double.IsNaN(rotaxis.x)) continue;

                                // b1 and b2 are rotated by the angle between the old and new
                                // normal about their common perpendicular. N is set directly to
                                // the fitted normal.
                                double rotangle = Math.Acos(dt);
                                MyMatrix4 rotmat = MyGeometry.Matrix4d.RotationMatrix(rotaxis, rotangle);
                                MyVector3 b1 = (rotmat * new MyGeometry.Vector4d(c.frame.b1, 0)).XYZ();
                                MyVector3 b2 = (rotmat * new MyGeometry.Vector4d(c.frame.b2, 0)).XYZ();
                                c.frame.b1 = b1;
                                c.frame.b2 = b2;
                                c.frame.N = n;
                                c.frame.Copy();
                            }
                        }
                        break;
                    }
                // Each end frame's b1 points from the curve's centroid to key point 0, N comes
                // from a cross product with the key point at count/4, and b2 = N × b1. Centroids
                // must already be computed.
                case ProxyType.GeneralizedCylinder:
                    {
                        FeatureCurve c1 = featuredCurves[0];
                        FeatureCurve c2 = featuredCurves[1];
                        c1.frame = new LocalFrame();
                        c2.frame = new LocalFrame();

                        // The key count comes from curve 0 and is reused for curve 1. Positions
                        // are read from curve 0's host proxy FitMesh.
                        int num = c1.keyPoints.Count;
                        int pt1 = c1.keyPoints[0].index;
                        int pt2 = c1.keyPoints[num / 4].index;
                        double[] pos = c1.hostProxy.FitMesh.VertexPos;
                        MyVector3 vec1 = new MyVector3(pos, pt1 * 3) - c1.centroid;
                        MyVector3 vec2 = new MyVector3(pos, pt2 * 3) - c1.centroid;

                        MyVector3 tn = vec2.Cross(vec1);
                        MyVector3 N = tn.Normalize();
                        MyVector3 b1 = vec1.Normalize();
                        tn = N.Cross(b1);
                        MyVector3 b2 = tn.Normalize();

                        c1.frame.b1 = b1;
                        c1.frame.b2 = b2;
                        c1.frame.N = N;

                        pt1 = c2.keyPoints[0].index;
                        pt2 = c2.keyPoints[num / 4].index;
                        MyVector3 vec1_2 = new MyVector3(pos, pt1 * 3) - c2.centroid;
                        MyVector3 vec2_2 = new MyVector3(pos, pt2 * 3) - c2.centroid;

                        // Curve 1 crosses its vectors in the reverse order from curve 0, which
                        // flips the winding of its normal.
                        tn = vec1_2.Cross(vec2_2);
                        MyVector3 N2 = tn.Normalize();
                        MyVector3 b1_2 = vec1_2.Normalize();
                        tn = N2.Cross(b1_2);
                        MyVector3 b2_2 = tn.Normalize();
                        c2.frame.b1 = b1_2;
                        c2.frame.b2 = b2_2;
                        c2.frame.N = N2;

                        c1.frame.Copy();
                        c2.frame.Copy();
                    }
                    break;
            }
        }

        /// <summary>
        /// Computa the centroid of each feature curves
        /// </summary>
        public void ComputeFeatureCurvesCentroid()
        {
            // Each centroid is the mean of the curve's key point positions, so every curve needs
            // at least one key point. oldCentroid is reset to a copy of the new centroid.
            foreach (FeatureCurve c in featuredCurves)
            {
                MyVector3 center = new MyVector3();

                foreach (KeyPoint k in c.keyPoints)
                {
                    MyVector3 pos = k.pos;
                    center += pos;
                }

                c.centroid = center / c.keyPoints.Count;
                c.oldCentroid = new MyVector3(c.centroid);
            }
        }

        /// <summary>
        /// Compute the balancing weight of each feature curve
        /// </summary>
        public void ComputeFeatureCurvesRadius()
        {
            foreach (FeatureCurve c in featuredCurves)
            {
                double r = 0;
                foreach (KeyPoint k in c.keyPoints)
                {
                    MyVector3 pos = k.pos;
                    r += (pos - c.centroid).Length();
                }
                // Mean distance from the key points to the centroid. Example: four key points each
                // 2 units from the centroid give a radius of 2.
                c.radius = r / c.keyPoints.Count;
            }
        }

        /// <summary>
        /// Compute encoding
        /// </summary>
        /// <param name="firsttime"></param>
        public void ComputeFeatureCurveEncodeFrames(bool firsttime)
        {
            // When firsttime is true, each curve's control frame is built after its encode frames.
            foreach (FeatureCurve c in featuredCurves)
            {
                c.ComputeEncodeFrames(firsttime);
                if (firsttime)
                {
                    c.ComputeControlFrame();
                }
            }
        }

        /// <summary>
        /// Assign each feature curve index, generate new a KeyPoint at the same time
        /// </summary>
        public void AssignKeyPointsPos()
        {
            // Delegates the refresh to each curve.
            foreach (FeatureCurve c in featuredCurves)
            {
                c.UpdateKeyPointsPos();
            }
        }

        /// <summary>
        /// The first neighbour in AdjVV serves as the reference direction, so every vertex needs at
        /// least one neighbour. VertexNormal must be current.
        /// </summary>
        public void UpdateEncodingFrame()
        {
            int vcount = FitMesh.VertexCount;
            bool recall = false;

            // Init local frames per vertex
            if (encodingFrame == null)
            {
                // Copy is called only when the frames are first allocated.
                recall = true;
                encodingFrame = new LocalFrame[vcount];
                for (int i = 0; i < vcount; i++) encodingFrame[i] = new LocalFrame();
            }

            var vn = FitMesh;

            for (int i = 0, ind = 0; i < vcount; i++, ind += 3)
            {
                // pick up one neighbor
                int nbr = (FitMesh.AdjVV[i])[0];
                MyVector3 normal = new MyVector3(vn.VertexNormal, ind);
                MyVector3 center = new MyVector3(vn.VertexPos, ind);
                MyVector3 nvect = new MyVector3(vn.VertexPos, nbr * 3);
                MyVector3 b1 = nvect - center;

                // The neighbour edge is projected onto the tangent plane, then b2 = N × b1.
                // Example: normal (0,0,1) and edge (1,0,1) give b1=(1,0,0) and b2=(0,1,0).
                MyVector3 basisx = (b1 - b1.Dot(normal) * normal).Normalize();
                encodingFrame[i].b1 = basisx;
                encodingFrame[i].N = normal.Normalize();
                encodingFrame[i].b2 = normal.Cross(basisx).Normalize();

                if (recall) encodingFrame[i].Copy();
            }
        }

        /// <summary>
        /// Sets the input feature curve as handle.
        /// </summary>
        /// <param name="curv">The input feature curve.</param>
        public void SetHandleCurve(FeatureCurve curv)
        {
            // Ignored for spheres and for proxies with a negative id.
            if (type == Proxy.ProxyType.Sphere || id < 0) return;

            AllowAxisEnlarge = true;
            handleCurve = curv;
            handlePoints.Clear();
            // Clears the flags on this curve's points before SetKeyPtAsHandle marks the handle
            // points.
            foreach (KeyPoint k in curv.keyPoints) FitMesh.Flag[k.index] = 0;

            SetKeyPtAsHandle();

            FindHandleCenter();
        }

        /// <summary>
        /// Copy handle indexes from list
        /// </summary>
        public void SetKeyPtAsHandle()
        {
            if (handleCurve == null) return;

            // Clears every curve's key-point flags first, so among key points only the handle
            // curve's are left flagged 1.
            ClearHandlePoints();

            foreach (KeyPoint k in handleCurve.keyPoints)
            {
                int kidx = k.index;
                handlePoints.Add(kidx);
                FitMesh.Flag[kidx] = 1;
            }
        }

        /// <summary>
        /// Only clear handle point data, attached feature curve remains
        /// </summary>
        public void ClearHandlePoints()
        {
            // Resets flags only on key-point vertices. Other vertices' flags are untouched, and
            // handleCurve is kept.
            handlePoints.Clear();
            foreach (FeatureCurve c in featuredCurves)
            {
                foreach (KeyPoint k in c.keyPoints) FitMesh.Flag[k.index] = 0;
            }
        }

        public void CopyHandlePoints(Proxy p)
        {
            // direction runs from the partner's stored centre to this proxy's centre.
            MyVector3 direction = (o - p.o).Normalize();

            // The partner's z is passed through ReflectionVector with that direction. The result's
            // sign against this proxy's z decides which end corresponds.
            MyVector3 reections = HelperFunction.ReflectionVector(p.z, direction);
            // With no partner handle, both the handle and the flags are cleared. SetKeyPtAsHandle
            // and FindHandleCenter then do nothing.
            if (p.handleCurve == null) { handleCurve = null; ClearHandlePoints(); }
            else
              if (reections.Dot(z) < 0)
            {
                // Opposed orientation picks the other end through 1 - index, which assumes handle
                // curves sit at index 0 or 1.
                handleCurve = featuredCurves[1 - p.handleCurve.inProxyIndex];
            }
            else handleCurve = featuredCurves[p.handleCurve.inProxyIndex];

            // Rebuilds handlePoints from the chosen curve and refreshes the handle centre.
            SetKeyPtAsHandle();
            foreach (int i in handlePoints) FitMesh.Flag[i] = 1;

            FindHandleCenter();
        }

        /// <summary>
        /// Averages the handle point positions and sets oldHandleCenter to a copy of the result.
        /// </summary>
        private void FindHandleCenter()
        {
            // Find handle center
            if (handlePoints.Count == 0)
            {
                // With no handle points, both centres keep their previous values.
                return;
            }
            double[] pos = FitMesh.VertexPos;

            MyVector3 center = new MyVector3();
            foreach (int i in handlePoints)
            {
                MyVector3 tmp = new MyVector3(pos, i * 3);
                center += tmp;
            }
            center /= handlePoints.Count;

            // Update handle center and corresponding handle points
            handleCenter = center;
            oldHandleCenter = new MyVector3(center);
        }

        /// <summary>
        /// Communicate handle points etc to other proxies that are in symmetric relationships
        /// </summary>
        public void
          SymmetryCommunicate()
        {
            // Copying goes out one level only: partners receive the handle, but their own
            // symmetries are not followed from here.
            if (reflectiveSymmetries != null)
            {
                foreach (ProxyReflectiveSymmetry reflectiveSymmetry in reflectiveSymmetries)
                {
                    // A reflective pair has two members, and the copy goes to whichever member is
                    // not this proxy.
                    Proxy p = (reflectiveSymmetry.member1 == this) ? reflectiveSymmetry.member2 : reflectiveSymmetry.member1;
                    p.AllowAxisEnlarge = AllowAxisEnlarge;
                    p.CopyHandlePoints(this);
                }
            }
            if (rotationalSymmetries != null)
            {
                foreach (ProxyRotationalSymmetry rotationalSymmetry in rotationalSymmetries)
                {
                    // Every other member of each rotational group gets the enlarge flag and the
                    // handle.
                    foreach (Proxy p in rotationalSymmetry.members)
                    {
                        if (p == this) continue;
                        p.AllowAxisEnlarge = AllowAxisEnlarge;
                        p.CopyHandlePoints(this);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the matrix that aligns local z-axis with current proxy's z-axis.
        /// </summary>
        /// <returns>
        /// The matrix that aligns local z-axis with current proxy's z-axis.
        /// </returns>
        public MyMatrix4 GetRotationMatrix()
        {
            // Compares the snapshot z from the last DeformUpdate or MakeProxy with the current
            // Axis.
            double cosine = z.Dot(Axis);
            // An angle under 1/36 radian, about 1.6 degrees, is treated as no rotation.
            if (cosine > Math.Cos(1.0 / 36))
                return MyMatrix4.IdentityMatrix();
            // Rotates about z × Axis by the angle between them.
            MyVector3 rotaxis = z.Cross(Axis).Normalize();
            double angle = Math.Acos(cosine);
            MyMatrix4 rotmat = MyMatrix4.RotationMatrix(rotaxis, angle);
            return rotmat;
        }

        /// <summary>
        /// Gets the matrix that translates local model to current proxy's plcement.
        /// </summary>
        /// <returns>
        /// The matrix that translates local model to current proxy's plcement.
        /// </returns>
        public MyMatrix4 GetTranslationMatrix()
        {
            // Example: with o=(0,0,0) and FitTranslate=(1,2,0), the matrix moves points by
            // (1,2,0).
            return MyMatrix4.TranslationMatrix(FitTranslate - o);
        }

        /// <summary>
        /// UpdateInitPosition_Cylinder
        /// </summary>
        /// <param name="topEnlarge"></param>
        /// <param name="botEnlarge"></param>
        /// <param name="zLength"></param>
        private void UpdateInitPosition_Cylinder(double topEnlarge, double botEnlarge, double zLength)
        {
            // Writes numrow+1 rings of numsec points, then two axis points. The array must hold
            // 3·((numrow+1)·numsec+2) doubles.
            double[] p = initialPosition;

            // z runs from -L/2 in steps of L/numrow and reaches +L/2 on the last ring.
            double botz = -zLength / 2;
            double topz = zLength / 2;
            double deltaZ = zLength / numrow;
            double enlarge = 1;
            double detlaTeta = 2 * Math.PI / numsec;

            int num = 0;
            int numrow1 = numrow + 1;
            for (int i = 0; i < numrow1; i++)
            {
                // The radius blends from topEnlarge toward botEnlarge as i grows. Example:
                // numrow=2, top=1, bot=4 gives ring radii 1, 2 and 3, so ring 0, which sits at
                // botz, takes the full top value.
                enlarge = topEnlarge * ((double)(numrow1 - i) / numrow1) + (double)(i) / numrow1 * botEnlarge;
                for (int j = 0; j < numsec; j++, num++)
                {
                    int ind = num * 3;
                    double vx = enlarge * Math.Cos(j * detlaTeta);
                    double vy = enlarge * Math.Sin(j * detlaTeta);
                    double vz = botz + i * deltaZ;
                    p[ind] = vx;
                    p[ind + 1] = vy;
                    p[ind + 2] = vz;
                }
            }

            // Only z is written for the two trailing axis points; their x and y keep whatever
            // values were there.
            int ind2 = num * 3;
            p[ind2 + 2] = botz;
            p[ind2 + 5] = topz;
        }

        /// <summary>
        /// Same ring layout as the cylinder, but the points lie on a square of half-width equal to
        /// the blended enlarge value.
        /// </summary>
        private void UpdateInitPosition_Cuboid(double topEnlarge, double botEnlarge, double zLength)
        {
            double[] p = initialPosition;

            double botz = -zLength / 2;
            double topz = zLength / 2;
            double deltaZ = zLength / numrow;
            double enlarge = 1;
            double border = 1;
            double detlaTeta = 2 * Math.PI / numsec;
            // Sampling starts at -45 degrees, so the first point of each ring is a corner.
            double preCeterAng = Math.PI * (-45) / 180;

            int num = 0;
            int numrow1 = numrow + 1;
            {
                for (int i = 0; i < numrow1; i++)
                {
                    enlarge = topEnlarge * ((double)(numrow1 - i) / numrow1) + (double)(i) / numrow1 * botEnlarge;
                    for (int j = 0; j < numsec; j++)
                    {
                        double teta = detlaTeta * j + preCeterAng;
                        double atn = teta;
                        // The angle is folded into the range 0 to π/4 from the nearest axis.
                        // Dividing by its cosine places the point on the square's edge. Example:
                        // enlarge 1 at 45 degrees gives border √2 and the point (1,1).
                        int portion = (int)(teta * 4 / Math.PI);
                        int quarter = (portion / 2) * 2;
                        teta -= (double)quarter * Math.PI / 4;
                        if (teta > Math.PI / 4)
                            teta = Math.PI / 2 - teta;
                        border = enlarge / Math.Cos(teta);

                        int ind = num * 3;
                        double vx = border * Math.Cos(atn);
                        double vy = border * Math.Sin(atn);
                        double vz = botz + i * deltaZ;
                        p[ind] = vx;
                        p[ind + 1] = vy;
                        p[ind + 2] = vz;
                        num++;
                    }
                }
            }
            // Both trailing points sit on the axis at the bottom and top z.
            int ind2 = num * 3;
            p[ind2] = 0;
            p[ind2 + 1] = 0;
            p[ind2 + 2] = botz;
            p[ind2 + 3] = 0;
            p[ind2 + 4] = 0;
            p[ind2 + 5] = topz;
        }

        /// <summary>
        /// Rebuilds the initial positions of a cuboid with separate top and bottom extents
        /// </summary>
        /// <param name="topXEnlarge"></param>
        /// <param name="topYEnlarge"></param>
        /// <param name="botXEnlarge"></param>
        /// <param name="botYEnlarge"></param>
        /// <param name="zLength"></param>
        private void UpdateInitPosition_Cuboid(double topXEnlarge, double topYEnlarge, double botXEnlarge, double botYEnlarge, double zLength)
        {
            // Each ring blends the top and bottom rectangles, then walks their four edges
            // counter-clockwise from (x,-y).
            double[] p = initialPosition;

            double botz = -zLength / 2;
            double topz = zLength / 2;
            double deltaZ = zLength / numrow;

            int num = 0;
            int numrow1 = numrow + 1;
            for (int i = 0; i < numrow1; i++)
            {
                // Each side gets numsec/4 points. If numsec is not a multiple of 4, each ring has
                // fewer than numsec samples.
                int numsecIn = numsec / 4;
                double detlatopX = topXEnlarge / numsecIn;
                double detlatopY = topYEnlarge / numsecIn;
                double detlabotX = botXEnlarge / numsecIn;
                double detlabotY = botYEnlarge / numsecIn;

                double topX = topXEnlarge;
                double topY = topYEnlarge;
                double botX = botXEnlarge;
                double botY = botYEnlarge;

                // Corners run in the order (x,-y), (x,y), (-x,y), (-x,-y), so edge l joins corner
                // l to corner l+1 mod 4.
                MyVector2[] poin1 = new MyVector2[4] { new MyVector2(topX, -topY), new MyVector2(topX, topY), new MyVector2(-topX, topY), new MyVector2(-topX, -topY) };
                MyVector2[] poin2 = new MyVector2[4] { new MyVector2(botX, -botY), new MyVector2(botX, botY), new MyVector2(-botX, botY), new MyVector2(-botX, -botY) };
                for (int l = 0; l < 4; l++)
                {
                    int l2 = (l + 1) % 4;

                    // Ring 0 uses the pure top rectangle, with weights shifting toward the bottom
                    // as i grows.
                    double dis = (double)(numrow1 - i) / numrow1;
                    MyVector2 ff1 = poin1[l] * dis + poin2[l] * (1 - dis);
                    MyVector2 ff2 = poin1[l2] * dis + poin2[l2] * (1 - dis);

                    int quar = l * numsecIn;
                    int quar2 = quar + numsecIn;
                    // Points are linear steps from the start corner, excluding the end corner.
                    // Example: numsec=8 and a unit top gives (1,-1), (1,0), (1,1), (0,1), (-1,1),
                    // (-1,0), (-1,-1), (0,-1).
                    for (int j = 0; j < numsecIn; j++)
                    {
                        int ind = num * 3;
                        double i2 = (double)j / numsecIn;
                        MyVector2 cc1 = ff2 * i2 + ff1 * (1 - i2);
                        p[ind] = cc1.x;
                        p[ind + 1] = cc1.y;
                        p[ind + 2] = botz + i * deltaZ;
                        num++;
                    }
                }
            }
            {
                // The trailing pair of points is the bottom and top centre on the axis.
                int ind2 = num * 3;
                p[ind2] = 0;
                p[ind2 + 1] = 0;
                p[ind2 + 2] = botz;
                p[ind2 + 3] = 0;
                p[ind2 + 4] = 0;
                p[ind2 + 5] = topz;
            }
        }

        #region MeshMembers

        /// <summary>
        /// Backing field for OrigMesh, the reference copy that UpdateOrigMesh refreshes from
        /// FitMesh.
        /// </summary>
        MyMesh origMesh;

        public MyMesh OrigMesh
        {
            get { return origMesh; }
            set { origMesh = value; }
        }

        /// <summary>
        /// Backing field for FitMesh, the mesh that UpdateFitMesh writes into.
        /// </summary>
        MyMesh fitMesh;

        public MyMesh FitMesh
        {
            get { return fitMesh; }
            set { fitMesh = value; }
        }

        #endregion

        /// <summary>
        /// Element of a priority queue
        /// </summary>
        private class VertexRecord : PriorityQueueElement
        {
            /// <summary>
            /// Stays -1 until a priority queue assigns a slot through PQIndex.
            /// </summary>
            private int pqIndex = -1;
            private int index = -1;
            /// <summary>
            /// Starts at MaxValue, so an unvisited vertex orders after any measured one.
            /// </summary>
            private double distance = double.MaxValue;

            public VertexRecord(int index)
            {
                this.index = index;
            }

            public int Index { get { return index; } }

            public double Distance
            {
                get { return distance; }
                set { distance = value; }
            }

            public int PQIndex { get { return pqIndex; } set { pqIndex = value; } }

            /// <summary>
            /// Smaller distance comes first, and equal distances compare as 0.
            /// </summary>
            public int CompareTo(PriorityQueueElement obj)
            {
                VertexRecord vr = obj as VertexRecord;
                if (distance < vr.distance) return -1;
                else if (distance > vr.distance) return 1;
                return 0;
            }
        }
    }
}
