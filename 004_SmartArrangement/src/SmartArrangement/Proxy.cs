/*
 * Models a fitted primitive around a part mesh and keeps its fit mesh, reference mesh and feature
 * curves consistent as the fit changes. Update builds a matrix T*R*S from a frame, a center and a
 * scale and passes it to UpdateFitMesh, which rewrites FitMesh vertices from startPosition or
 * initialPosition and then refreshes key points, local frames and per-vertex encoding frames.
 * DeformUpdate and UpdateOrigMesh copy FitMesh into OrigMesh and snapshot the curve frames,
 * scales, axes and origin (o, x, y, z, oldFitScale); GetRotationMatrix and GetTranslationMatrix
 * measure change against that snapshot. Handle methods mark the key-point vertices of one feature
 * curve in FitMesh.Flag, and SymmetryCommunicate mirrors that choice onto symmetric partner
 * proxies. MakeProxy creates a sphere, cylinder or cuboid subclass through Create; a full cuboid
 * has six feature curves in opposite pairs 0-1, 2-3 and 4-5.
 */
using System;
using System.Collections.Generic;
using MyGeometry;
using System.Windows.Forms;

namespace SmartArrangement
{
    /// <summary>
    /// Base of the shape-specific proxies; several methods branch on the type field and cast this
    /// to CuboidProxy or GeneralizedCylinderProxy, so type must match the concrete subclass.
    /// </summary>
    public class Proxy
    {
		#region Members
        /// <summary>
        /// Values take 0 to 8 in declaration order, with None last.
        /// </summary>
        public enum ProxyType : int
        {
            Sphere, Cylinder, Cuboid, Cone, TruncatedCylinder, TruncatedCuboid, TruncatedCone, GeneralizedCylinder, None
        };

        /// <summary>
        /// Maps an integer id to a shape; any id outside 0 to 7, such as -1 or 8, falls through the
        /// switch and yields None.
        /// </summary>
        public static ProxyType WhatProxy(int id)
        {
            ProxyType prox_type = ProxyType.None;

            switch (id)
            {
                case 0: prox_type = ProxyType.Sphere; break;
                case 1: prox_type = ProxyType.Cylinder; break;
                case 2: prox_type = ProxyType.Cuboid; break;
                case 3: prox_type = ProxyType.Cone; break;
                case 4: prox_type = ProxyType.TruncatedCylinder; break;
                case 5: prox_type = ProxyType.TruncatedCuboid; break;
                case 6: prox_type = ProxyType.TruncatedCone; break;
                case 7: prox_type = ProxyType.GeneralizedCylinder; break;
            }
            return prox_type;
        }

        public int colorIndex = -1;
        public int similarityGroupId=-1;
        public List<byte> groupId = new List<byte>();
        public int propagatorId=-1;

        public ProxyType type;

        /// <summary>
        /// UpdateFitMesh loops over OrigMesh.VertexCount but writes into FitMesh, so both meshes
        /// must hold the same number of vertices; UpdateOrigMesh later copies FitMesh arrays back
        /// into OrigMesh.
        /// </summary>
        public Mesh OrigMesh { get; set; }
        public Mesh FitMesh { get; set; }		        // points to mesh

        /// <summary>
        /// Read by SymmetryCommunicate to find the partner proxies that receive this proxy's handle
        /// choice.
        /// </summary>
        public List<ProxyRotationalSymmetry> rotationalSymmetries = new List<ProxyRotationalSymmetry>();
        public List<ProxyReflectiveSymmetry> reflectiveSymmetries = new List<ProxyReflectiveSymmetry>();

        public bool IsTopLevelProxy;
        public bool IsSelfReflective;
        public int oldId = -1;
        public int id = -1;
        public double fittingError = -1;
        public List<int> handlePoints = new List<int>();
        public List<int> connectedNbrs = new List<int>();
        /// <summary>
        /// On a cuboid, this makes GetOppositeCurve, GetFeatureCurveScales,
        /// ComputeFeatureCurvesFrame and CheckTranscatedState treat it like a two-curve proxy using
        /// only curves 0 and 1.
        /// </summary>
        public bool onedegreeFreedom;               //2010-11-9
        /// <summary>
        /// Set by SetHandleCurve and cleared by CheckTranscatedState; when both this and transcated
        /// are false, the enlarging Update falls back to the plain Update.
        /// </summary>
        public bool AllowAxisEnlarge;
        /// <summary>
        /// True after an Update whose given z pointed against the normalized cross product of x and
        /// y.
        /// </summary>
        public bool reflected;
        /// <summary>
        /// Set when a cylinder's template is rebuilt with end enlargements; it keeps later
        /// enlarging Updates off the plain path and switches GetFeatureCurveScales and the cuboid
        /// frame correction to their truncated branches.
        /// </summary>
        public bool transcated = false;
        /// <summary>
        /// Set by ScaleLocalFrame once the FitMesh local frames have been scaled.
        /// </summary>
        public bool rescaled = false;
        /// <summary>
        /// When set, the enlarging Update replaces that component of the incoming scale with the
        /// current FitScale component.
        /// </summary>
        public bool isFixingXScale = false;
        public bool isFixingYScale = false;
        public bool isFixingZScale = false;
        /// <summary>
        /// Guards the one-time capture of each curve's initialScale in GetFeatureCurveScales.
        /// </summary>
        private bool curveInitilScaleComputed = false;

        public Proxy parent;//parent proxy
        public List<Proxy> children;//child proxies
        public List<Proxy> insideProxies;
        public List<Proxy> closestNeighbors;

        public bool tagged = false;
        public bool IsFixed = false;
        public bool Refitted = false;
        public bool editted = false;
        public bool optimized = false;
        public bool propagated = false;
        public Matrix4d propagateMatrix;
        public Matrix4d storedTransformation;
        /// <summary>
        /// Index order carries meaning: a sphere uses curve 0, cylinders and generalized cylinders
        /// use curves 0 and 1, and a full cuboid uses curves 0 to 5 as opposite pairs.
        /// </summary>
        public List<FeatureCurve> featuredCurves;
        public List<FeatureCurve> childrenHandleCurves;
        /// <summary>
        /// Flat xyz arrays with three doubles per vertex; the plain Update transforms
        /// startPosition, while the enlarging Update transforms initialPosition, which the
        /// UpdateInitPosition methods rewrite in place.
        /// </summary>
        public double[] startPosition;           //the first position information to generate
        public double[] initialPosition;        //after the first mapping on the template
        public double[] fittedPosition;         //after the final deformation
        /// <summary>
        /// Allocated by UpdateEncodingFrame on its first call with one frame per FitMesh vertex.
        /// </summary>
        public LocalFrame[] encodingFrame;         //local frame for each point
        public FeatureCurve handleCurve = null;//used for hierarchy editing
        public List<int> associatePts;
        public List<FeatureCurve> controlCurves;
        /// <summary>
        /// Set to the given center by both Update overloads and compared with o by
        /// GetTranslationMatrix.
        /// </summary>
        public Vector3d FitTranslate;
        public Vector3d color = new Vector3d(1, 0, 0);

        /// <summary>
        /// Fitted frame written by Update; Axis holds the normalized cross product of PrinAxis1 and
        /// PrinAxis2 rather than the z passed in.
        /// </summary>
        public Vector3d PrinAxis1;
        public Vector3d PrinAxis2;
        public Vector3d Axis;

        /// <summary>
        /// Snapshot of FitTranslate and the three axes, taken by MakeProxy and DeformUpdate;
        /// CopyHandlePoints also reads o and z of both proxies.
        /// </summary>
        public Vector3d o, x, y, z;
        /// <summary>
        /// Copy of FitScale taken when the proxy is made and again on each DeformUpdate.
        /// </summary>
        public Vector3d oldFitScale;
        public Vector3d FitScale;
        /// <summary>
        /// Update sets the axis to x and the angle to 0 on every call.
        /// </summary>
        public Vector3d FitRotateAxis;
        public double FitRotateAngle;
        /// <summary>
        /// Template grid size used by the UpdateInitPosition methods: numrow + 1 rings of numsec
        /// vertices each, plus two cap vertices.
        /// </summary>
        public int numrow;
        public int numsec;

        public byte currRotationAxis = 2;//in x,y,z
        /// <summary>
        /// Enlargement factors start at 1, a neutral multiplier.
        /// </summary>
        public double xAxisYTopEnlarge = 1;
        public double xAxisYBotEnlarge = 1;
        public double xAxisZTopEnlarge = 1;
        public double xAxisZBotEnlarge = 1;
        public double xAxisEnlarge = 1;
        public double yAxisXTopEnlarge = 1;
        public double yAxisXBotEnlarge = 1;
        public double yAxisZTopEnlarge = 1;
        public double yAxisZBotEnlarge = 1;
        public double yAxisEnlarge = 1;
        public double zAxisXTopEnlarge = 1;
        public double zAxisXBotEnlarge = 1;
        public double zAxisYTopEnlarge = 1;
        public double zAxisYBotEnlarge = 1;
        public double zAxisEnlarge = 1;

        /// <summary>
        /// Also start at 1, a neutral multiplier.
        /// </summary>
        public double topXEnlarge = 1;
        public double topYEnlarge = 1;
        public double botXEnlarge = 1;
        public double botYEnlarge = 1;
        public double zEnlarge = 1;

        /// <summary>
        /// Filled by FindHandleCenter with the mean position of the handle vertices;
        /// oldHandleCenter keeps a copy taken at the same time.
        /// </summary>
        public Vector3d handleCenter = new Vector3d();//在公共handle时使用，只考慮了keypoints
        public Vector3d oldHandleCenter = new Vector3d();

        public int index;
        #endregion

        /// <summary>
        /// Starts from an identity fit with unit scale, zero translation and a zero angle about z;
        /// the meshes start null, so Update and UpdateFitMesh cannot run until both are assigned.
        /// </summary>
        public Proxy()
        {
            FitScale = new Vector3d(1.0, 1.0, 1.0);
            FitRotateAxis = new Vector3d(0.0, 0.0, 1.0);
            FitRotateAngle = 0.0;
            FitTranslate = new Vector3d(0.0, 0.0, 0.0);
            OrigMesh = null;
            FitMesh = null;
        }

        /// <summary>
        /// Points are multiplied as column vectors (as UpdateFitMesh does), so T*R*S scales first,
        /// then rotates about FitRotateAxis by FitRotateAngle, then translates. Example: scale
        /// (2,1,1), angle 0 and translation (0,0,5) take (1,0,0) to (2,0,5).
        /// </summary>
        public Matrix4d FittingMatrix()
        {
            Matrix4d T;                                 // build matrix
            T = Matrix4d.TranslationMatrix(FitTranslate);          // make the combination
            Matrix4d R;
            R = Matrix4d.RotationMatrix(FitRotateAxis, FitRotateAngle);

            Matrix4d S;
            S = Matrix4d.ScalingMatrix(FitScale.x, FitScale.y, FitScale.z);

            Matrix4d M;

            M = T * R * S;

            return M;
        }

        /// <summary>
        /// Priority-queue entry holding a vertex index and a distance that starts at
        /// Double.MaxValue, with PQIndex at -1 before insertion.
        /// </summary>
        private class VertexRecord : PriorityQueueElement
        {
            private int pqIndex = -1;
            private int index = -1;
            private double distance = Double.MaxValue;

            /// <summary>
            /// Orders by distance only, smaller first; two records with equal distance compare as 0
            /// whatever their indices.
            /// </summary>
            public int CompareTo(PriorityQueueElement obj)
            {
                VertexRecord rec = obj as VertexRecord;
                if (distance < rec.distance) return -1;
                if (distance > rec.distance) return +1;
                return 0;
            }

            public VertexRecord(int index)
            {
                this.index = index;
            }

            public int Index
            {
                get { return index; }
            }

            public double Distance
            {
                get { return distance; }
                set { distance = value; }
            }

            public int PQIndex
            {
                get { return pqIndex; }
                set { pqIndex = value; }
            }
        }

        /// <summary>
        /// Rebuilds the fit from a frame, a center and a scale. The scale passes through shape
        /// rules first, then M = T*R*S maps startPosition into FitMesh. x and y are used as given;
        /// only z is recomputed. FitScale is not written here, so callers that want it stored set
        /// it themselves, as MakeProxy and the enlarging Update do.
        /// </summary>
        public void Update(Vector3d x, Vector3d y, Vector3d z, Vector3d center, Vector3d scale)
        {
            // Replaces z with the unit cross product of x and y so the frame is right-handed
            // whichever way the caller's z pointed; reflected records a flip.
            Vector3d nz = (x.Cross(y)).Normalize();
            if (nz.Dot(z) < 0) reflected = true;
            else reflected = false;
            z = nz;

            switch (type)
            {
                // A sphere takes the largest component for all three axes; e.g. (1,3,2) becomes
                // (3,3,3).
                case ProxyType.Sphere:
                    {
                        double max = scale.x > scale.y ?
                         (scale.x > scale.z ? scale.x : scale.z) :
                         (scale.y > scale.z ? scale.y : scale.z);
                        scale.z = scale.y = scale.x = max;
                    }
                    break;
                // A cylinder gets a round section from the larger of x and y, and z is doubled;
                // e.g. (1,3,2) becomes (3,3,4).
                case ProxyType.Cylinder:
                    {
                        double max = scale.x > scale.y ?
                        scale.x : scale.y;
                        scale.y = scale.x = max;
                        scale.z = scale.z * 2;
                    }
                    break;
                // A cuboid keeps x and y and doubles z; other types keep the scale unchanged.
                case ProxyType.Cuboid:
                    {
                        scale.z = scale.z * 2;
                    }
                    break;
            }

            Matrix4d T;                                 // build matrix
            T = Matrix4d.TranslationMatrix(center);          // make the combination

            Matrix4d S;
            S = Matrix4d.ScalingMatrix(scale.x, scale.y, scale.z);

            Matrix4d R;

            Matrix3d rot = new Matrix3d(x, y, z);
            R = new Matrix4d(rot);
            // Sets the homogeneous corner so the w of transformed points passes through as 1.
            R[3, 3] = 1.0;

            Matrix4d M;

            // Scales the template, turns it into the fitted frame, then moves it to the center.
            M = T * R * S;

            PrinAxis1 = x;
            PrinAxis2 = y;

            Axis = z;
            FitRotateAxis = x;
            FitRotateAngle = 0.0;
            FitTranslate = center;

            // startPosition must hold three values for each OrigMesh vertex.
            UpdateFitMesh(M, startPosition);
        }

        /// <summary>
        /// Fit update that may reshape the template instead of scaling it uniformly. It applies
        /// per-axis fixing, stores FitScale, then either falls back to the plain Update, hands a
        /// cuboid to CuboidProxy, or builds T*R*S and applies it to initialPosition.
        /// </summary>
        public void Update(Vector3d x, Vector3d y, Vector3d z, Vector3d center, Vector3d scale, double topXEnlarge, double topYEnlarge
                                     , double botXEnlarge, double botYEnlarge, double zEnlarge, int whichAxis)
        {

            // Example: with only the y axis fixed, an incoming (2,5,3) and a FitScale of (1,1,1)
            // give (2,1,3).
            if (isFixingXScale)
            {
                scale.x = FitScale.x;
            }
            if (isFixingYScale)
            {
                scale.y = FitScale.y;
            }
            if (isFixingZScale)
            {
                scale.z = FitScale.z;
            }
            // Stored before the branch, so every path leaves FitScale at the clamped scale.
            FitScale = scale;                       // 记录拟合缩放
            //不考虑旋转和平移的情况
            if (!AllowAxisEnlarge && !transcated)
            {
                // Without enlargement or an existing truncation, this reduces to the plain fit
                // from startPosition.
                Update(x, y, z, center, scale);
                return;
            }

            // The casts below need the instance to be a CuboidProxy, which Create makes for this
            // type; only the translation is stored here and the rest is left to the cuboid for the
            // given axis.
            if (type == Proxy.ProxyType.Cuboid)
            {
                FitTranslate = center;
                ((CuboidProxy)this).UpdateCurveOrientation(whichAxis);
                ((CuboidProxy)this).UpdateShape(whichAxis);
            }
            else
            {
                // Same right-handed correction as the plain Update.
                Vector3d nz = (x.Cross(y)).Normalize();
                if (nz.Dot(z) < 0) reflected = true;
                else reflected = false;
                z = nz;

                Matrix4d S;
                S = Matrix4d.IdentityMatrix();
                S[3, 3] = 1;

                switch (type)
                {
                    // The cylinder's size comes from rebuilding initialPosition with the top and
                    // bottom radii and the length, so S stays identity; setting transcated keeps
                    // later calls on this path.
                    case ProxyType.Cylinder:
                        this.UpdateInitPosition_Cylinder(topXEnlarge, botXEnlarge, zEnlarge);
                        this.transcated = true;
                        break;
                    // A sphere scales uniformly by scale.z; any other non-cuboid type keeps S as
                    // identity.
                    case ProxyType.Sphere:
                        S[0, 0] = S[1, 1] = S[2, 2] = scale.z;
                        break;
                }

                Matrix4d T;                                 // build matrix
                T = Matrix4d.TranslationMatrix(center);          // make the combination

                Matrix4d R;

                Matrix3d rot = new Matrix3d(x, y, z);
                R = new Matrix4d(rot);
                R[3, 3] = 1.0;

                Matrix4d M;

                M = T * R * S;

                FitRotateAxis = x;
                FitRotateAngle = 0.0;
                FitTranslate = center;

                // initialPosition must hold three values for each OrigMesh vertex.
                UpdateFitMesh(M, initialPosition);
            }
        }

        /// <summary>
        /// Writes T applied to each template point into FitMesh, three doubles per vertex, then
        /// refreshes the data that depends on vertex positions. The order matters: key points
        /// first, then normals and local frames, then encoding frames, which read the normals just
        /// computed.
        /// </summary>
        public void UpdateFitMesh(Matrix4d T, double[] position)
        {
            for (int i = 0, t = 0; i < OrigMesh.VertexCount; i++, t += 3)
            {
                Vector3d temp = new Vector3d(position, t);

                // w = 1 treats the value as a point, so the translation part of T applies.
                temp = (T * new Vector4d(temp, 1.0)).XYZ();

                FitMesh.VertexPos[t] = temp.x;
                FitMesh.VertexPos[t + 1] = temp.y;
                FitMesh.VertexPos[t + 2] = temp.z;
            }

            // Refreshes the curves' key point positions after the vertices have moved.
            AssignKeyPointsPos();

            this.ResetLocalFrames();

            this.UpdateEncodingFrame();
        }

        /// <summary>
        /// Normals are recomputed before the local frames are initialised, so the frames follow the
        /// current geometry.
        /// </summary>
        public void ResetLocalFrames()
        {
            this.FitMesh.ComputeNormals();

            FitMesh.InitLocalFrames();
        }
        /// <summary>
        /// Scales the FitMesh local frame vectors in the proxy's own axes: R comes from PrinAxis1,
        /// PrinAxis2 and Axis, is transposed, and M = R⁻¹ S R is applied to b1, b2 and N. The
        /// vectors are not renormalised, so their lengths change with S. Example: with axes equal
        /// to world x, y and z, R is identity and M = S, so S = diag(2,1,1) turns b1 = (1,0,0) into
        /// (2,0,0).
        /// </summary>
        public void ScaleLocalFrame(Matrix4d S)
        {
            Matrix4d T = Matrix4d.TranslationMatrix(FitTranslate);          // make the combination

            Matrix3d rot = new Matrix3d(PrinAxis1, PrinAxis2, Axis);
            Matrix4d R = new Matrix4d(rot);
            R[3, 3] = 1.0;
            R = R.Transpose();
            Matrix4d M = R.Inverse() * S * R;

            LocalFrame[] localFrames = this.FitMesh.local_frames;
            for (int i = 0; i < localFrames.Length; i++)
            {
                Vector3d b1 = localFrames[i].b1;
                Vector3d b2 = localFrames[i].b2;
                Vector3d N = localFrames[i].N;

                // w = 0 treats the frame vectors as directions, so translation never affects them.
                Vector4d temp = M * new Vector4d(b1, 0);
                b1 = temp.XYZ();
                temp = M * new Vector4d(b2, 0);
                b2 = temp.XYZ();
                N = (M * new Vector4d(N, 0)).XYZ();

                localFrames[i].b1 = b1;
                localFrames[i].b2 = b2;
                localFrames[i].N = N;
            }

            this.rescaled = true;
        }

        /// <summary>
        /// Commits the current fit as the new reference. Normals are recomputed and FitMesh is
        /// copied into OrigMesh. Each curve has Copy called on its encoding and control frames and
        /// its scale stored as oldScale, before scales, centroids and radii are recomputed. Finally
        /// o, x, y, z and oldFitScale snapshot the present frame, translation and scale.
        /// </summary>
        public void DeformUpdate()
        {
            FitMesh.ComputeNormals();

            UpdateOrigMesh(this);
            foreach (FeatureCurve fc in featuredCurves)
            {
                foreach (LocalFrame l in fc.encodingFrame)
                {
                    l.Copy();
                }
                fc.frame.Copy();
                fc.oldScale = new Vector3d(fc.scale);
            }
            // Runs on the transcated branch with the centroids as they stand at this point,
            // because ComputeFeatureCurvesCentroid is called after it.
            GetFeatureCurveScales();
            ComputeFeatureCurvesCentroid();
            ComputeFeatureCurvesRadius();

            // The as-cast needs the instance to be a GeneralizedCylinderProxy when type says so.
            if (type == ProxyType.GeneralizedCylinder)
            {
                GeneralizedCylinderProxy prox = this as GeneralizedCylinderProxy;
                prox.UpdateOldCenters();
                prox.UpdateCenter();
            }

            // New reference for GetRotationMatrix and GetTranslationMatrix.
            o = new Vector3d(this.FitTranslate);
            x = new Vector3d(PrinAxis1);
            y = new Vector3d(PrinAxis2);
            z = new Vector3d(Axis);
            oldFitScale = new Vector3d(FitScale);
        }

        /// <summary>
        /// Fixes or frees one proxy axis on the feature curves. A cuboid's curve pairs store the
        /// proxy scale in rotated order, as (x,y,z) for 0-1, (y,z,x) for 2-3 and (z,x,y) for 4-5,
        /// so proxy x maps to curve z on pair 2-3 and curve y on pair 4-5. That branch indexes
        /// curves 0 to 5 even with onedegreeFreedom, so six curves must exist. Other types set the
        /// same component on every curve. A whichAxis outside 0 to 2 changes nothing.
        /// </summary>
        public void AssignFixScaleAxis(int whichAxis, bool fix)
        {
            if (this.type == ProxyType.Cuboid)
            {
                List<FeatureCurve> curves = this.featuredCurves;
                switch (whichAxis)
                {
                    case 0:
                        {
                            curves[0].isFixingXScale = fix;
                            curves[1].isFixingXScale = fix;
                            curves[2].isFixingZScale = fix;
                            curves[3].isFixingZScale = fix;
                            curves[4].isFixingYScale = fix;
                            curves[5].isFixingYScale = fix;
                        }
                        break;
                    case 1:
                        {
                            curves[0].isFixingYScale = fix;
                            curves[1].isFixingYScale = fix;
                            curves[2].isFixingXScale = fix;
                            curves[3].isFixingXScale = fix;
                            curves[4].isFixingZScale = fix;
                            curves[5].isFixingZScale = fix;
                        }
                        break;
                    case 2:
                        {
                            curves[0].isFixingZScale = fix;
                            curves[1].isFixingZScale = fix;
                            curves[2].isFixingYScale = fix;
                            curves[3].isFixingYScale = fix;
                            curves[4].isFixingXScale = fix;
                            curves[5].isFixingXScale = fix;
                        }
                        break;
                }
                return;
            }
            foreach (FeatureCurve f in this.featuredCurves)
            {
                switch (whichAxis)
                {
                    case 0:
                        f.isFixingXScale = fix;
                        break;
                    case 1:
                        f.isFixingYScale = fix;
                        break;
                    case 2:
                        f.isFixingZScale = fix;
                        break;
                }
            }
        }

        /// <summary>
        /// Clears truncation when the x or y scale differs by less than 10% between opposite curves,
        /// measured as |a-b|/(a+b). For example, 1.0 and 1.15 give 0.07. This is skipped while a
        /// handle curve is active.
        /// </summary>
        public void CheckTranscatedState()
        {
            // A cylinder or one-degree-of-freedom proxy compares curves 0 and 1; otherwise the
            // pairs (0,1), (2,3) and (4,5) are checked and the loop stops at the first pair that
            // qualifies. If both compared components are 0 the ratio is NaN and that test is
            // false.
            Proxy p = this;
            double thresh = 0.1;
            if (p.transcated && p.handleCurve == null)//拉动的轴上的数据重合
            {
                if (p.type == ProxyType.Cylinder || p.onedegreeFreedom)
                {
                    Vector3d firstDia = p.featuredCurves[0].scale;
                    Vector3d secondDia = p.featuredCurves[1].scale;

                    double propX = Math.Abs(firstDia.x - secondDia.x) / (firstDia.x + secondDia.x);
                    double propY = Math.Abs(firstDia.y - secondDia.y) / (firstDia.y + secondDia.y);
                    double propZ = Math.Abs(firstDia.z - secondDia.z) / (firstDia.z + secondDia.z);
                    if (propX < thresh || propY < thresh)
                    {
                        p.transcated = false;
                        p.AllowAxisEnlarge = false;
                    }
                }
                else
                {
                    for (int i = 0; i < 6; i += 2)
                    {
                        Vector3d firstDia = p.featuredCurves[i].scale;
                        Vector3d secondDia = p.featuredCurves[i + 1].scale;

                        double propX = Math.Abs(firstDia.x - secondDia.x) / (firstDia.x + secondDia.x);
                        double propY = Math.Abs(firstDia.y - secondDia.y) / (firstDia.y + secondDia.y);
                        double propZ = Math.Abs(firstDia.z - secondDia.z) / (firstDia.z + secondDia.z);
                        if (propX < thresh || propY < thresh)
                        {
                            p.transcated = false;
                            p.AllowAxisEnlarge = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when c is not in featuredCurves. Two-curve proxies pair 0 with 1. A full
        /// cuboid pairs 0 with 1, 2 with 3 and 4 with 5; e.g. index 3 gives 5 - 3 = 2, and index 4
        /// gives 9 - 4 = 5. Outside the full cuboid, c must sit at index 0 or 1.
        /// </summary>
        public FeatureCurve GetOppositeCurve(FeatureCurve c)
        {
            int index = this.featuredCurves.IndexOf(c);
            if (index == -1) return null;
            int op_index = 1 - index;
            if (type == ProxyType.Cuboid && onedegreeFreedom == false)
            {
                op_index = index <= 1 ? 1 - index : (index <= 3 ? 5 - index : 9 - index);
            }
            return this.featuredCurves[op_index];
        }

        /// <summary>
        /// The centroid comes before the frame and the radius because both read curv.centroid; the
        /// generalized cylinder frame uses it as the origin of its key point vectors.
        /// </summary>
        public void ComputeCurveInfos()
        {
            GetFeatureCurveScales();
            ComputeFeatureCurvesCentroid();
            ComputeFeatureCurvesFrame();
            ComputeFeatureCurvesRadius();
        }

        /// <summary>
        /// Makes OrigMesh a copy of FitMesh. Positions and both normal arrays are cloned into new
        /// arrays. OrigMesh's local frames are allocated once, with FitMesh's count, if missing.
        /// Each b1, b2 and N is copied into a new vector before Copy is called on the frame.
        /// FitMesh must already have local frames.
        /// </summary>
        public static void UpdateOrigMesh(Proxy proxy)
        {
            Mesh mesh = proxy.OrigMesh;
            mesh.VertexPos = proxy.FitMesh.VertexPos.Clone() as double[];
            mesh.VertexNormal = proxy.FitMesh.VertexNormal.Clone() as double[];
            mesh.FaceNormal = proxy.FitMesh.FaceNormal.Clone() as double[];
            LocalFrame[] local_frame_data = proxy.FitMesh.local_frames;
            if (mesh.local_frames == null)
            {
                mesh.local_frames = new LocalFrame[local_frame_data.Length];
                for (int i = 0; i < local_frame_data.Length; ++i)
                    mesh.local_frames[i] = new LocalFrame();
            }
            LocalFrame[] local_frame = mesh.local_frames;
            for (int i = 0; i < local_frame_data.Length; ++i)
            {
                LocalFrame data = local_frame_data[i];
                local_frame[i].b1 = new Vector3d(data.b1);
                local_frame[i].b2 = new Vector3d(data.b2);
                local_frame[i].N = new Vector3d(data.N);

                local_frame[i].Copy();
            }
        }

        /// <summary>
        /// Builds a ready proxy of the given type, or returns null when Create has no subclass for
        /// it. The subclass constructor must already supply the meshes, startPosition and
        /// featuredCurves that Update and the curve computations use. After fitting, the curve data
        /// is computed, OrigMesh is synced, and the frame, origin and vertex positions are backed
        /// up.
        /// </summary>
        public static Proxy MakeProxy(ProxyType type, MyGeometry.Vector3d pos, MyGeometry.Vector3d scale, MyGeometry.Vector3d x, MyGeometry.Vector3d y, MyGeometry.Vector3d z)
        {
            Proxy prox = Proxy.Create(type);
            if (prox != null)
            {
                prox.type = type;
                prox.FitScale = scale;
                prox.oldFitScale = new Vector3d(scale);
                prox.Update(x, y, z, pos, scale);

                prox.AssignKeyPointsPos();
                prox.ComputeFeatureCurvesCentroid();
                prox.ComputeFeatureCurvesRadius();
                prox.ComputeFeatureCurvesFrame();
                UpdateOrigMesh(prox);

                //back up
                prox.x = prox.PrinAxis1;
                prox.y = prox.PrinAxis2;
                prox.z = prox.Axis;
                prox.o = prox.FitTranslate;
                prox.fittedPosition = prox.FitMesh.VertexPos.Clone() as double[];
            }
            return prox;
        }

        /// <summary>
        /// Only Sphere, Cylinder and Cuboid produce an object. Cone and the truncated types break
        /// out with null, and GeneralizedCylinder and None return null through the default case.
        /// The type field is set by MakeProxy, not here.
        /// </summary>
        public static Proxy Create(ProxyType type)
        {
            Proxy prox = null;
            switch (type)
            {
                case ProxyType.Sphere: prox = new SphereProxy(); break;
                case ProxyType.Cylinder: prox = new CylinderProxy(); break;
                case ProxyType.Cuboid: prox = new CuboidProxy(); break;
                case ProxyType.Cone: break;
                case ProxyType.TruncatedCylinder: break;
                case ProxyType.TruncatedCuboid: break;
                case ProxyType.TruncatedCone: break;
                default: return null;
            }
            return prox;
        }

        /// <summary>
        /// Sets curve scales from FitScale. Without truncation, every curve gets FitScale, except
        /// that a full cuboid permutes it per pair; e.g. a fit of (1,2,3) gives (1,2,3) to curves
        /// 0-1, (2,3,1) to 2-3 and (3,1,2) to 4-5. initialScale is captured only once, on the first
        /// non-truncated call.
        /// </summary>
        public void GetFeatureCurveScales()
        {
            Vector3d fit = this.FitScale;
            // Truncated path: a cylinder updates only the z of each curve to fit.z, and other
            // types except the cuboid change nothing. The early return means initialScale is not
            // captured here.
            if (this.transcated)
            {
                if (this.type == ProxyType.Cylinder)
                {
                    foreach (FeatureCurve curv in this.featuredCurves)
                    {
                        curv.oldScale.z = curv.scale.z = fit.z;
                    }
                }
                else if (this.type == ProxyType.Cuboid)
                {
                    // Each cuboid curve's scale is remeasured around its current centroid, then
                    // its z is replaced by the fit extent along that pair's normal axis: fit.x for
                    // 2-3, fit.y for 4-5 and fit.z for 0-1.
                    foreach (FeatureCurve curv in this.featuredCurves)
                    {
                        curv.scale = curv.GetXYZScale(curv.centroid);
                    }
                    if (!this.onedegreeFreedom)
                    {
                        this.featuredCurves[2].oldScale.z = this.featuredCurves[2].scale.z = fit.x;
                        this.featuredCurves[3].oldScale.z = this.featuredCurves[3].scale.z = fit.x;
                        this.featuredCurves[4].oldScale.z = this.featuredCurves[4].scale.z = fit.y;
                        this.featuredCurves[5].oldScale.z = this.featuredCurves[5].scale.z = fit.y;
                    }
                    this.featuredCurves[0].oldScale.z = this.featuredCurves[0].scale.z = fit.z;
                    this.featuredCurves[1].oldScale.z = this.featuredCurves[1].scale.z = fit.z;
                }
                return;
            }
            if (this.type == ProxyType.Cuboid && !this.onedegreeFreedom)
            {
                this.featuredCurves[0].scale = new Vector3d(fit);
                this.featuredCurves[1].scale = new Vector3d(fit);

                this.featuredCurves[0].oldScale = new Vector3d(fit);
                this.featuredCurves[1].oldScale = new Vector3d(fit);

                this.featuredCurves[2].scale = new Vector3d(fit.y, fit.z, fit.x);
                this.featuredCurves[3].scale = new Vector3d(fit.y, fit.z, fit.x);

                this.featuredCurves[2].oldScale = new Vector3d(fit.y, fit.z, fit.x);
                this.featuredCurves[3].oldScale = new Vector3d(fit.y, fit.z, fit.x);

                this.featuredCurves[4].scale = new Vector3d(fit.z, fit.x, fit.y);
                this.featuredCurves[5].scale = new Vector3d(fit.z, fit.x, fit.y);

                this.featuredCurves[4].oldScale = new Vector3d(fit.z, fit.x, fit.y);
                this.featuredCurves[5].oldScale = new Vector3d(fit.z, fit.x, fit.y);
            }
            else
            {
                foreach (FeatureCurve curv in this.featuredCurves)
                {
                    curv.scale = new Vector3d(fit);
                    curv.oldScale = new Vector3d(fit);
                }
            }
            if (!this.curveInitilScaleComputed)
            {
                this.curveInitilScaleComputed = true;

                foreach (FeatureCurve curv in this.featuredCurves)
                {
                    curv.initialScale = new Vector3d(curv.scale);
                }
            }
        }
        /// <summary>
        /// 要按照顺序计算，x，y，z方向.
        /// </summary>
        public void ComputeFeatureCurvesFrame()
        {
            // Frames for a sphere copy the proxy axes. For cylinders and cuboids, curves 0 and 1
            // face opposite ways along Axis, with b1 negated on curve 0 so that b1 × b2 = N holds
            // on both ends, given that PrinAxis1 × PrinAxis2 = Axis.
            switch (type)
            {
                case ProxyType.Sphere:
                    {
                        FeatureCurve fc = this.featuredCurves[0];
                        fc.frame = new LocalFrame();
                        fc.frame.b1 = new Vector3d(PrinAxis1);
                        fc.frame.b2 = new Vector3d(PrinAxis2);
                        fc.frame.N = new Vector3d(Axis);
                        fc.frame.Copy();
                    }
                    break;
                case ProxyType.Cylinder:
                case ProxyType.Cuboid:
                    {
                        //first pair
                        FeatureCurve fc1 = this.featuredCurves[0];
                        FeatureCurve fc2 = this.featuredCurves[1];
                        fc1.frame = new LocalFrame();
                        fc2.frame = new LocalFrame();
                        fc1.frame.b1 = new Vector3d(-this.PrinAxis1);
                        fc1.frame.b2 = new Vector3d(this.PrinAxis2);
                        fc1.frame.N = new Vector3d(-this.Axis);
                        fc2.frame.b1 = new Vector3d(PrinAxis1);
                        fc2.frame.b2 = new Vector3d(PrinAxis2);
                        fc2.frame.N = new Vector3d(Axis);
                        fc1.frame.Copy();
                        fc2.frame.Copy();
                        //second pair
                        if (this.type == ProxyType.Cuboid && this.onedegreeFreedom == false)
                        {
                            fc1 = this.featuredCurves[3];
                            fc2 = this.featuredCurves[2];
                            fc1.frame = new LocalFrame();
                            fc2.frame = new LocalFrame();
                            fc1.frame.b1 = new Vector3d(-this.PrinAxis2);
                            fc1.frame.b2 = new Vector3d(this.Axis);
                            fc1.frame.N = new Vector3d(-this.PrinAxis1);
                            fc2.frame.b1 = new Vector3d(PrinAxis2);
                            fc2.frame.b2 = new Vector3d(Axis);
                            fc2.frame.N = new Vector3d(PrinAxis1);
                            fc1.frame.Copy();
                            fc2.frame.Copy();
                            //third pair
                            fc1 = this.featuredCurves[4];
                            fc2 = this.featuredCurves[5];
                            fc1.frame = new LocalFrame();
                            fc2.frame = new LocalFrame();
                            fc1.frame.b1 = new Vector3d(-this.Axis);
                            fc1.frame.b2 = new Vector3d(this.PrinAxis1);
                            fc1.frame.N = new Vector3d(-this.PrinAxis2);
                            fc2.frame.b1 = new Vector3d(Axis);
                            fc2.frame.b2 = new Vector3d(PrinAxis1);
                            fc2.frame.N = new Vector3d(PrinAxis2);
                            fc1.frame.Copy();
                            fc2.frame.Copy();
                        }
                        //---------2015.01.29addbegin,矫正座椅的参考框架
                        if (this.type == ProxyType.Cuboid && this.onedegreeFreedom == false)
                        {
                            // For a truncated full cuboid, each curve's normal is tilted to the
                            // plane through its key points at 0, count/4 and count/2 (e.g. 0, 2
                            // and 4 for eight points), flipped to the side of the current N.
                            // Curves already within HelperFunction.cos3 of that plane, or with a
                            // NaN rotation axis from parallel normals, are left as they are;
                            // otherwise b1 and b2 are rotated by the same angle.
                            if (this.transcated)
                            {
                                double[] oData = FitMesh.VertexPos;
                                foreach (FeatureCurve curv in featuredCurves)
                                {
                                    int num = curv.keyPoints.Count;
                                    Vector3d p1 = curv.keyPoints[0].pos;
                                    Vector3d p2 = curv.keyPoints[num / 4].pos;
                                    Vector3d p3 = curv.keyPoints[num / 2].pos;
                                    Vector3d n1 = (p1 - p2).Cross(p3 - p2).Normalize();
                                    Vector3d n2 = curv.frame.N.Normalize();
                                    double cos = n2.Dot(n1);
                                    if (cos < 0)
                                    {
                                        cos = -cos;
                                        n1 = -n1;
                                    }
                                    if (cos > HelperFunction.cos3)
                                        continue;
                                    Vector3d axis = n2.Cross(n1).Normalize();
                                    if (double.IsNaN(axis.x)) continue;
                                    double ang = Math.Acos(cos);
                                    Matrix4d mat = Matrix4d.RotationMatrix(axis, ang);
                                    Vector3d nb1 = (mat * new Vector4d(curv.frame.b1, 0.0)).XYZ();
                                    Vector3d nb2 = (mat * new Vector4d(curv.frame.b2, 0.0)).XYZ();
                                    curv.frame.b1 = nb1;
                                    curv.frame.b2 = nb2;
                                    curv.frame.N = n1;
                                    curv.frame.Copy();
                                }
                            }
                        }
                        //---------2015.01.29addend
                    }
                    break;
                // Frames come from geometry: p1 and p2 are the key points at 0 and count/4,
                // relative to the centroid and read from the host FitMesh by vertex index. N is p2
                // × p1 on curve 0 and p1 × p2 on curve 1, so with matching layouts the ends face
                // opposite ways. b1 lies along p1 and b2 = N × b1, which is orthonormal unless p1
                // and p2 are parallel.
                case ProxyType.GeneralizedCylinder:
                    {
                        FeatureCurve fc1 = this.featuredCurves[0];
                        FeatureCurve fc2 = this.featuredCurves[1];
                        fc1.frame = new LocalFrame();
                        fc2.frame = new LocalFrame();
                        int num = fc1.keyPoints.Count;
                        int index1 = fc1.keyPoints[0].index;
                        int index2 = fc1.keyPoints[num / 4].index;
                        double[] data = fc1.hostProxy.FitMesh.VertexPos;
                        Vector3d p1 = new Vector3d(data, index1 * 3) - fc1.centroid;
                        Vector3d p2 = new Vector3d(data, index2 * 3) - fc1.centroid;
                        Vector3d N = (p2.Cross(p1)).Normalize();
                        Vector3d b1 = p1.Normalize();
                        Vector3d b2 = (N.Cross(b1)).Normalize();
                        fc1.frame.b1 = b1;
                        fc1.frame.b2 = b2;
                        fc1.frame.N = N;

                        index1 = fc2.keyPoints[0].index;
                        index2 = fc2.keyPoints[num / 4].index;
                        p1 = new Vector3d(data, index1 * 3) - fc2.centroid;
                        p2 = new Vector3d(data, index2 * 3) - fc2.centroid;
                        N = (p1.Cross(p2)).Normalize();
                        b1 = p1.Normalize();
                        b2 = (N.Cross(b1)).Normalize();
                        fc2.frame.b1 = b1;
                        fc2.frame.b2 = b2;
                        fc2.frame.N = N;

                        fc1.frame.Copy();
                        fc2.frame.Copy();
                    }
                    break;
            }
        }

        /// <summary>
        /// Mean of the key point positions; oldCentroid gets its own copy of the same value.
        /// </summary>
        public void ComputeFeatureCurvesCentroid()
        {
            foreach (FeatureCurve curv in this.featuredCurves)
            {
                Vector3d centroid = new Vector3d(0.0);
                foreach (KeyPoint index in curv.keyPoints)
                {
                    Vector3d pos = index.pos;
                    centroid += pos;
                }
                centroid /= curv.keyPoints.Count;
                curv.centroid = centroid;
                curv.oldCentroid = new Vector3d(centroid);
            }
        }

        /// <summary>
        /// Mean distance from the key points to the centroid, so the centroid must be current; e.g.
        /// four points each 2 away give a radius of 2.
        /// </summary>
        public void ComputeFeatureCurvesRadius()
        {
            foreach (FeatureCurve curv in this.featuredCurves)
            {
                double r = 0.0;
                foreach (KeyPoint index in curv.keyPoints)
                {
                    Vector3d pos = index.pos;
                    r += (pos - curv.centroid).Length();
                }
                curv.radius = r / curv.keyPoints.Count;
            }
        }

        /// <summary>
        /// Encode frames are recomputed for every curve, and control frames only on the first call,
        /// when firsttime is true.
        /// </summary>
        public void ComputeFeatureCurveEncodeFrames(bool firsttime)
        {
            foreach (FeatureCurve curv in this.featuredCurves)
            {
                curv.ComputeEncodeFrames(firsttime);
                if (firsttime)
                {
                    curv.ComputeControlFrame();
                }
            }
        }

        /// <summary>
        /// Run after vertex positions change and before anything reads KeyPoint.pos.
        /// </summary>
        public void AssignKeyPointsPos()
        {
            foreach (FeatureCurve curv in this.featuredCurves)
            {
                curv.UpdateKeyPointsPos();
            }
        }

        /// <summary>
        /// Builds an orthonormal frame per FitMesh vertex. N is the vertex normal. b1 points to the
        /// first neighbour in AdjVV with the normal component removed. b2 = N × b1. Example: n =
        /// (0,0,1) and a neighbour offset of (1,0,1) give b1 = (1,0,0) and b2 = (0,1,0). Each
        /// vertex needs at least one neighbour. Copy is called only when the frames were just
        /// allocated.
        /// </summary>
        public void UpdateEncodingFrame()
        {
            int count = FitMesh.VertexCount;
            bool firsttime = false;
            if (encodingFrame == null)
            {
                firsttime = true;
                encodingFrame = new LocalFrame[count];
                for (int i = 0; i < count; i++)
                    encodingFrame[i] = new LocalFrame();
            }
            Mesh mesh = FitMesh;
            for (int i = 0, t = 0; i < count; i++, t += 3)
            {
                int index = FitMesh.AdjVV[i][0];

                Vector3d n = new Vector3d(mesh.VertexNormal, t);
                Vector3d pos = new Vector3d(mesh.VertexPos, t);
                Vector3d nbr = new Vector3d(mesh.VertexPos, index * 3);
                Vector3d b1 = nbr - pos;
                b1 = (b1 - b1.Dot(n) * n).Normalize();

                this.encodingFrame[i].b1 = b1;
                this.encodingFrame[i].N = n.Normalize();
                this.encodingFrame[i].b2 = (n.Cross(b1)).Normalize();

                if (firsttime)
                    encodingFrame[i].Copy();
            }
        }

        /// <summary>
        /// Ignored for spheres and for proxies with a negative id. Otherwise it enables axis
        /// enlargement, stores the curve, flags its key vertices as handles and records their mean
        /// position.
        /// </summary>
        public void SetHandleCurve(FeatureCurve curv)
        {
            if (type == ProxyType.Sphere || id < 0) return;
            this.AllowAxisEnlarge = true;
            handleCurve = curv;
            handlePoints.Clear();
            foreach (KeyPoint key in curv.keyPoints)
            {
                FitMesh.Flag[key.index] = 0;
            }

            SetKeyPtAsHandle();
            FindHandleCenter();
        }

        /// <summary>
        /// Does nothing without a handle curve. handlePoints ends up holding exactly the handle
        /// curve's vertex indices, flagged 1, while every other key point vertex is flagged 0.
        /// </summary>
        public void SetKeyPtAsHandle()
        {
            if (handleCurve == null) return;
            ClearHandlePoints();
            foreach (KeyPoint key in handleCurve.keyPoints)
            {
                int i = key.index;
                handlePoints.Add(i);
                FitMesh.Flag[i] = 1;
            }
        }

        /// <summary>
        /// Resets the flags of all feature curve key vertices to 0; flags on other vertices are
        /// untouched.
        /// </summary>
        public void ClearHandlePoints()
        {
            handlePoints.Clear();
            foreach (FeatureCurve curv in featuredCurves)
            {
                foreach (KeyPoint key in curv.keyPoints)
                {
                    FitMesh.Flag[key.index] = 0;
                }
            }
        }

        /// <summary>
        /// Mirrors partner p's handle onto this proxy. p.z is reflected with
        /// HelperFunction.ReflectionVector using the direction between the two origins. If the
        /// result points against this z, the curve at the other end (1 - index) is taken, otherwise
        /// the same index. Only indices 0 and 1 are mirrored this way. If p has no handle, handles
        /// are cleared.
        /// </summary>
        public void CopyHandlePoints(Proxy p)
        {
            Vector3d nor = (o - p.o).Normalize();
            Vector3d ref_z = HelperFunction.ReflectionVector(p.z, nor);
            if (p.handleCurve == null) { this.handleCurve = null; ClearHandlePoints(); }
            else if (ref_z.Dot(z) < 0)
                this.handleCurve = this.featuredCurves[1 - p.handleCurve.inProxyIndex];
            else this.handleCurve = this.featuredCurves[p.handleCurve.inProxyIndex];
            SetKeyPtAsHandle();
            foreach (int i in this.handlePoints)
            {
                FitMesh.Flag[i] = 1;
            }
            FindHandleCenter();
        }

        /// <summary>
        /// Returns early on an empty handle list, leaving the previous centers in place.
        /// </summary>
        private void FindHandleCenter()
        {
            if (handlePoints.Count == 0) return;
            double[] vertpos = FitMesh.VertexPos;
            Vector3d temp = new Vector3d(0.0);
            foreach (int i in handlePoints)
            {
                Vector3d pos = new Vector3d(vertpos, i * 3);
                temp += pos;
            }
            temp /= (double)handlePoints.Count;
            handleCenter = temp;
            oldHandleCenter = new Vector3d(temp);
        }

        /// <summary>
        /// Passes this proxy's handle state to its symmetric partners. For a reflective pair the
        /// other member is chosen by reference comparison. Every other member of a rotational group
        /// is updated. Each partner copies AllowAxisEnlarge and mirrors the handle curve through
        /// CopyHandlePoints.
        /// </summary>
        public void SymmetryCommunicate()
        {
            if (this.reflectiveSymmetries != null)
            {
                Proxy lhs;
                foreach (ProxyReflectiveSymmetry s
                    in this.reflectiveSymmetries)
                {
                    lhs = (object)s.member1 == (object)this ?
                        s.member2 : s.member1;
                    lhs.AllowAxisEnlarge = this.AllowAxisEnlarge;
                    lhs.CopyHandlePoints(this);
                }
            }
            if (rotationalSymmetries != null)
            {
                foreach (ProxyRotationalSymmetry s
                    in this.rotationalSymmetries)
                {
                    foreach (Proxy p in s.members)
                    {
                        if (p != this)
                        {
                            p.AllowAxisEnlarge = this.AllowAxisEnlarge;
                            p.CopyHandlePoints(this);
                        }
                    }
                }
            }
        }

        public Matrix4d GetRotationMatrix()
        {
            //find rotation matrix
            double c = z.Dot(Axis);
            // Returns identity while the snapshot z and the current Axis are closer than the fixed
            // cosine threshold, whose argument Math.Cos reads as radians. Otherwise it rotates
            // about their normalized cross product by the angle between them; both vectors are
            // expected to be unit length.
            if (c > Math.Cos(2.5 / 90.0)) return Matrix4d.IdentityMatrix();
            Vector3d axis = z.Cross(Axis).Normalize();
            double angle = Math.Acos(c);
            Matrix4d R = Matrix4d.RotationMatrix(axis, angle);
            return R;
        }

        /// <summary>
        /// Translation from the snapshot origin to the current fit; e.g. o = (0,0,0) and
        /// FitTranslate = (1,2,0) give a shift of (1,2,0).
        /// </summary>
        public Matrix4d GetTranslationMatrix()
        {
            return Matrix4d.TranslationMatrix(FitTranslate - o);
        }

        /// <summary>
        /// Rewrites initialPosition as a tapered tube along z. It has numrow + 1 rings of numsec
        /// points from z = -zLength/2 to +zLength/2, followed by two cap vertices. The array needs
        /// 3 × ((numrow + 1) × numsec + 2) values.
        /// </summary>
        void UpdateInitPosition_Cylinder(double topEnlarge, double botEnlarge, double zLength)
        {
            double[] initPos = initialPosition;
            double zCenter = -zLength / 2.0;
            double zR = zLength / 2.0;
            double zSection = zLength / numrow;
            double r = 1.0;
            double deltaTheta = Math.PI * 2.0 / numsec;
            int count = 0;
            for (int i = 0, row = numrow + 1; i < row; i++)
            {
                // The radius blends from topEnlarge at ring 0 with a divisor of numrow + 1; e.g.
                // numrow = 3 gives 0.25 × top + 0.75 × bottom on the last ring.
                r = topEnlarge * (double)(row - i) / (double)row + (double)i / (double)row * botEnlarge;
                for (int j = 0; j < numsec; j++)
                {
                    int t = count * 3;
                    double x = r * Math.Cos(j * deltaTheta);
                    double y = r * Math.Sin(j * deltaTheta);
                    // Equals zCenter + i × zSection; e.g. zLength = 2 and numrow = 4 give z = -1,
                    // -0.5, 0, 0.5 and 1.
                    double z = zCenter - ((-i) * zSection);
                    initPos[t + 0] = x;
                    initPos[t + 1] = y;
                    initPos[t + 2] = z;
                    count++;
                }
            }
            // Only the z of the two cap vertices is written, at -zLength/2 and +zLength/2; their x
            // and y keep earlier values.
            int index = count * 3;
            initPos[index + 2] = zCenter;
            initPos[index + 5] = zR;
        }


        /// <summary>
        /// Same ring layout as the cylinder, but each point sits on a square of half-width r.
        /// Angles start at -π/4, and the radius r / cos(local angle) reaches the square's edge.
        /// Both cap vertices are written in full.
        /// </summary>
        void UpdateInitPosition_Cuboid(double topEnlarge, double botEnlarge, double zLength)
        {
            double[] initPos = initialPosition;
            double zCenter = -zLength / 2.0;
            double zR = zLength / 2.0;
            double zSection = zLength / numrow;
            double r = 1.0;
            double deltaTheta = Math.PI * 2.0 / numsec;
            int count = 0;
            double along = Math.PI / 4.0;
            for (int i = 0, row = numrow + 1; i < row; i++)
            {
                r = topEnlarge * (double)(row - i) / (double)row + (double)i / (double)row * botEnlarge;
                for (int j = 0; j < numsec; j++)
                {
                    int t = count * 3;
                    double tempAngle = deltaTheta * j - along;
                    double z = zCenter - ((-i) * zSection);
                    double angle = tempAngle;
                    // Integer division truncates toward zero, so th is an even multiple of π/4.
                    // Example: angle π/3 gives temp 1 and th 0; the angle then folds to π/6, and
                    // the point lands at y = r. Angle -π/4 gives th 0 and radius r√2 at corner (r,
                    // -r).
                    int temp = (int)(tempAngle * 4.0 / Math.PI);
                    int th = (temp / 2) * 2;
                    tempAngle -= th * Math.PI / 4.0;
                    tempAngle = tempAngle > Math.PI / 4.0 ? ((Math.PI / 2.0) - tempAngle) : tempAngle;
                    double radius = r / Math.Cos(tempAngle);
                    double x = radius * Math.Cos(angle);
                    double y = radius * Math.Sin(angle);
                    initPos[t + 0] = x;
                    initPos[t + 1] = y;
                    initPos[t + 2] = z;
                    count++;
                }
            }
            int index = count * 3;
            initPos[index + 0] = 0.0;
            initPos[index + 1] = 0.0;
            initPos[index + 2] = zCenter;
            initPos[index + 3] = 0.0;
            initPos[index + 4] = 0.0;
            initPos[index + 5] = zR;
        }

        /// <summary>
        /// Rebuilds the template with a rectangular section whose half-extents blend from the top
        /// to the bottom values ring by ring. Each of the four edges gets numsec/4 points from one
        /// corner toward the next. Example: top extents 1 and 1 with numsec = 8 give ring 0 as
        /// (1,-1), (1,0), (1,1), (0,1), (-1,1), (-1,0), (-1,-1), (0,-1).
        /// </summary>
        void UpdateInitPosition_Cuboid(double topXEnlarge, double topYEnlarge, double botXEnlarge, double botYEnlarge, double zLength)
        {
            double[] initPos = initialPosition;
            double zCenter = -zLength / 2.0;
            double zR = zLength / 2.0;
            double zSection = zLength / numrow;
            int count = 0;
            for (int i = 0, row = numrow + 1; i < row; i++)
            {
                int halfnumsec = numsec / 4;
                double xOfOnePart = topXEnlarge / halfnumsec;
                double yOfOnePart = topYEnlarge / halfnumsec;
                double bXOfOnePart = botXEnlarge / halfnumsec;
                double bYOfOnePart = botYEnlarge / halfnumsec;
                double toper = topXEnlarge;
                double toph = topYEnlarge;
                double boteri = botXEnlarge;
                double both = botYEnlarge;
                Vector2d[] tempTopVertex = new Vector2d[4] { new Vector2d(toper, -toph), new Vector2d(toper, toph),
                    new Vector2d(-toper, toph), new Vector2d(-toper, -toph)};
                Vector2d[] tempBotVertex = new Vector2d[4] { new Vector2d(boteri, -both), new Vector2d(boteri, both),
                    new Vector2d(-boteri, both), new Vector2d(-boteri, -both)};
                for (int j = 0; j < 4; j++)
                {
                    // The next corner wraps from 3 back to 0, closing the loop.
                    int t = (j + 1) % 4;
                    // At ring 0 the weight is 1, pure top, and it drops by 1/(numrow + 1) on each
                    // later ring.
                    double propor = (double)(row - i) / (double)row;
                    Vector2d v1 = tempTopVertex[j] * propor + tempBotVertex[j] * (1 - propor);
                    Vector2d vBot = tempTopVertex[t] * propor + tempBotVertex[t] * (1 - propor);
                    int ini = j * halfnumsec;
                    for (int d = 0; d < halfnumsec; d++)
                    {
                        int s = count * 3;
                        double ldt = (double)d / (double)halfnumsec;
                        // Samples from the current corner toward the next, stopping before the
                        // next corner, so corners are not duplicated.
                        Vector2d v = vBot * ldt + v1 * (1 - ldt);
                        initPos[s + 0] = v.x;
                        initPos[s + 1] = v.y;
                        //计算高度
                        double z = zCenter + i * zSection;
                        initPos[s + 2] = z;
                        count++;
                    }
                }
            }

            // Cap vertices on the axis at both ends, placed right after the 4 × (numsec/4) points
            // of each ring.
            int index = count * 3;
            initPos[index + 0] = 0.0;
            initPos[index + 1] = 0.0;
            initPos[index + 2] = zCenter;
            initPos[index + 3] = 0.0;
            initPos[index + 4] = 0.0;
            initPos[index + 5] = zR;
        }

    }
}
