/*
 * Holds the per-curve data used to rearrange shapes: key points on a proxy's fitted mesh, the
 * local frames around them, and the symmetry links between curves and between proxies. A
 * FeatureCurve reads positions from its host proxy's FitMesh.VertexPos, using each KeyPoint.index
 * times three as the offset of its x, y and z. It builds one control frame per key point, either
 * as a copy of its base frame or, for cuboid hosts when needPartialEnlarge is set, as four runs of
 * segment frames. It then rescales those frames from the ratio of scale to initialScale or from
 * measured edge lengths. UpdateKeyPointsPos and UpdateMeshPos copy positions between key points
 * and mesh in opposite directions. ComputeControlFrame has to run before the non-segment path of
 * UpdateControlFrame, which writes into the existing controlFrame array.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using LPARAM = System.IntPtr;
using HighLevelVisual;
using MyMathLib;
using MyGeometry;

namespace SmartArrangement
{
    // edge with opposite direction
    public class Edge
    {
        /// <summary>
        /// Endpoint indices and the host start at -1, and coordinates and cost start at zero, until
        /// other code sets them.
        /// </summary>
        public int i = -1;
        public int j = -1;
        public int prevI = -1;
        public int prevJ = -1;
        public int host = -1;
        public double coordx = 0;
        public double coordy = 0;
        public double coordz = 0;
        public double cost = 0;
        
        /// <summary>
        /// The previous endpoint pair starts equal to the current one, (s, t).
        /// </summary>
        public Edge(int s, int t)
        {
            prevI = i = s;
            prevJ = j = t;
        }
    }

    /// <summary>
    /// An orthogonal-style basis (b1, b2, N) with a saved copy of each axis in the old_* fields.
    /// </summary>
    public class LocalFrame : ICloneable
    {
        public Vector3d b1;
        public Vector3d b2;
        public Vector3d N;

        /// <summary>
        /// These snapshot vectors are created once and only ever have their components overwritten
        /// by Copy, so they never alias b1, b2 or N.
        /// </summary>
        public Vector3d old_b1 = new Vector3d();
        public Vector3d old_b2 = new Vector3d();
        public Vector3d old_N = new Vector3d();

        /// <summary>
        /// The clone gets new vectors built from this frame's axes, and its old_* fields are filled
        /// from those new axes rather than from this frame's old_* values.
        /// </summary>
        public object Clone()
        {
            LocalFrame frame = new LocalFrame();
            frame.b1 = new Vector3d(b1);
            frame.b2 = new Vector3d(b2);
            frame.N = new Vector3d(N);
            frame.Copy();
            return frame;
        }

        /// <summary>
        /// Copies component values, not references, so later in-place edits of b1, b2 or N leave
        /// the snapshot unchanged; b1, b2 and N must be non-null.
        /// </summary>
        public void Copy()
        {
            old_b1.x = b1.x;
            old_b1.y = b1.y;
            old_b1.z = b1.z;
            old_b2.x = b2.x;
            old_b2.y = b2.y;
            old_b2.z = b2.z;
            old_N.x = N.x;
            old_N.y = N.y;
            old_N.z = N.z;
        }

        /// <summary>
        /// Replaces each axis with its normalized result; the old_* snapshot is left as it was.
        /// </summary>
        public void Normalize()
        {
            b1 = b1.Normalize();
            b2 = b2.Normalize();
            N = N.Normalize();
        }
    }

    // Key Point on the curves

    public class KeyPoint
    {
        /// <summary>
        /// Used as a vertex number in the host's FitMesh: its coordinates start at index * 3 in
        /// VertexPos and fittedPosition.
        /// </summary>
        public int index = -1; // only for bridging use
        public int encodePointIndex = -1; // only for bridging use

        public Proxy hostProxy; // proxy containing this key point
        public FeatureCurve encodeCurve; // curvature of this proxy
        public Proxy encodeProxy;
        public Vector3d pos;
        public double a;
        public double b;
        public double r;

        /// <summary>
        /// Only the host proxy and the vertex index are set here; pos, the encoding links and a, b,
        /// r are filled in by other code.
        /// </summary>
        public KeyPoint(Proxy p, int i)
        {
            hostProxy = p;
            index = i;
        }
    }

    public class ControlCircle
    {
        /// <summary>
        /// Indices of the vertices this circle controls, kept as the list passed in.
        /// </summary>
        public List<int> vertexIndexes;
        public Vector3d oldCenter;
        public Vector3d center;
        public double scale = 1;
        public Vector3d xAxis;
        public Vector3d yAxis;
        public Vector3d zAxis;

        /// <summary>
        /// oldCenter is built as a separate vector from c, so it keeps the starting center when
        /// center is changed in place.
        /// </summary>
        public ControlCircle(List<int> ptIndexes, Vector3d c, double s, Vector3d x, Vector3d y, Vector3d z)
        {
            vertexIndexes = ptIndexes;
            center = c;
            oldCenter = new Vector3d(c);
            scale = s;
            xAxis = x;
            yAxis = y;
            zAxis = z;
        }

        public ControlCircle()
        {

        }
    }

    // Feature curve
    public class FeatureCurve
    {
        public static int currCurveIndex = 0;

        public int globalId = -1; // index in all curves
        /// <summary>
        /// Treated as a closed loop: the encoding frames and GetXYZScale wrap the last point back
        /// to the first, and cuboid code splits the list into quarters at n/4, n/2 and 3n/4.
        /// </summary>
        public List<KeyPoint> keyPoints = new List<KeyPoint>(); // uniformly sampled points on curve
        public List<FeatureCurve> orthogonalPartners;

		public Proxy hostProxy; // hosting proxy
        public bool hasCoplarnarRelations = false;

        public List<FeatureCurve> reflectivePartners = new List<FeatureCurve>();
        public List<FeatureCurve> rotationalPartners = new List<FeatureCurve>();

        public int inProxyIndex = -1; // index of segment this curve belongs to within one proxy, used for visualization

        public bool isFixed = false; // true in scale optimization, since control frame is fixed in global optimization
        public bool isFixingXScale = false;
        public bool isFixingYScale = false;
        public bool isFixingZScale = false;

        public int propagatorId = -1;
        public bool positionUpdated = false;

        public List<CurveReflectiveSymmetry> reflectiveSymmetries = new List<CurveReflectiveSymmetry>();
        public List<CurveRotationalSymmetry> rotationalSymmetries = new List<CurveRotationalSymmetry>();

        public int concentricGroupId = -1; // group id this curve belongs to
        public int coplanarGroupId = -1; // group id this curve belongs to
        public int parallelGroupId = -1; // group id this curve belongs to
        public int similarityGroupId = -1; // group id this curve belongs to

        /// <summary>
        /// Static, so one setting applies to every curve; when true and the host is a cuboid,
        /// control frames are built per segment instead of copied from frame.
        /// </summary>
        public static bool needPartialEnlarge = false;
        public double radius = -1; // just for extruder

        public bool propagated = false;
        public int propagateIndex = -1; // propagation order for scale optimization
        public bool visited = false; // for outer controller
        public bool bridged = false;

        public int index = -1; // index of curve
        public int oldId = -1;

        public Vector3d centroid;
        public Vector3d oldCentroid;
        /// <summary>
        /// UpdateControlFrame and the segment update divide scale by initialScale per axis, so
        /// initialScale must be set and its used components nonzero.
        /// </summary>
        public Vector3d scale;
        public Vector3d oldScale;
        public Vector3d initialScale;

        /// <summary>
        /// frame is the curve's base basis; controlFrame and encodingFrame hold one frame per key
        /// point, indexed like keyPoints.
        /// </summary>
        public LocalFrame frame;
        public LocalFrame[] controlFrame;
        public LocalFrame[] encodingFrame;

        /// <summary>
        /// bridge structure when needed
        /// </summary>
        public List<Edge> bridges;

        #region bridge stuff
        /// <summary>
        /// For each key point, b1 points along the chord to the next key point (the last wraps to
        /// the first), N is the normalized base normal, and b2 = N × b1.
        /// </summary>
        public void ComputeEncodeFrames(bool firsttime)
        {
            int numofPoints = keyPoints.Count;
            // Allocated only when null, so the array length is the key-point count at the first
            // call.
            if (encodingFrame == null)
            {
                encodingFrame = new LocalFrame[numofPoints];
                for (int i = 0; i < numofPoints; i++)
                    encodingFrame[i] = new LocalFrame();
            }

            for (int i = 0; i < numofPoints; i++)
            {
                // Adding numofPoints keeps the value non-negative: with 8 points, i = 0 gives (8 +
                // 0 - 1) % 8 = 7.
                int prev = (numofPoints + i - 1) % numofPoints;
                int next = (i + 1) % numofPoints;
                Vector3d prev_p = keyPoints[prev].pos;
                Vector3d curr_p = keyPoints[i].pos;
                Vector3d next_p = keyPoints[next].pos;

                Vector3d b1, b2, n;
                Vector3d currb1 = next_p - curr_p;
                b1 = currb1.Normalize();
                n = frame.N.Normalize();
                b2 = n.Cross(b1).Normalize();

                // Only the x components are tested; on NaN the frame at i keeps its previous axes
                // and an error naming the curve index is logged.
                if (double.IsNaN(b1.x) || double.IsNaN(b2.x) || double.IsNaN(n.x))
                {
                    Program.OutputText("Error in updating encoding frame! curve: " + index.ToString(), true);
                }
                else
                {
                    encodingFrame[i].b1 = b1;
                    encodingFrame[i].b2 = b2;
                    encodingFrame[i].N = n;
                }
                // On the first pass the snapshot is taken so old_* hold the starting encoding
                // frame for later comparison.
                if (firsttime)
                {
                    encodingFrame[i].Copy();
                }
            }
        }
        #endregion

        /// <summary>
        /// Outside the cuboid segment case, every key point gets its own frame with new vectors
        /// built from the base frame's axes, plus a snapshot of them.
        /// </summary>
        public void ComputeControlFrame()
        {
            // first time compute control frame
            // control frame is same for all control points
            // the number of control points doesn't change

            if (needPartialEnlarge && hostProxy.type == Proxy.ProxyType.Cuboid)
            {
                ComputeControlFrameBySegments();
                return;
            }

            // The array is reused when present, so its length must be at least the current
            // key-point count.
            int numofPoints = keyPoints.Count;
            if (controlFrame == null)
            {
                controlFrame = new LocalFrame[numofPoints];
            }

            for (int i = 0; i < numofPoints; i++)
            {
                controlFrame[i] = new LocalFrame();
                controlFrame[i].b1 = new Vector3d(frame.b1);
                controlFrame[i].b2 = new Vector3d(frame.b2);
                controlFrame[i].N = new Vector3d(frame.N);
                controlFrame[i].Copy();
            }
        }

        /// <summary>
        /// Only the host and the index within the host are set; key points, frames and scales are
        /// assigned later.
        /// </summary>
        public FeatureCurve(Proxy host, int id)
        {
            hostProxy = host;
            inProxyIndex = id;
        }

		// diliver non-propagated scale constraints to proxy
        public void DiliverSymmetryHandles()
        {
            // For a reflective pair the partner is whichever member is not this curve, and a
            // handle is set only when the partner lives on another proxy.
            foreach (CurveReflectiveSymmetry p in reflectiveSymmetries)
            {
                FeatureCurve q = p.member1 == this ? p.member2 : p.member1;
                // only set non-local handles on other proxies
                if (q.hostProxy != hostProxy)
                {
                    q.hostProxy.SetHandleCurve(q);
                }
            }

            // For a rotational group every other member gets a handle, even on this curve's own
            // proxy, and its host is also allowed to enlarge along its axis.
            foreach (CurveRotationalSymmetry p in rotationalSymmetries)
            {
                foreach (FeatureCurve q in p.members)
                {
                    if (q != this)
                    {
                        q.hostProxy.AllowAxisEnlarge = true;
                        q.hostProxy.SetHandleCurve(q);
                    }
                }
            }
        }

        /// <summary>
        /// Clearing first lets this be called again without piling up entries; a partner shared by
        /// several symmetries still appears once per symmetry.
        /// </summary>
        public void GetSymmetryPartners()
        {
            reflectivePartners.Clear();
            rotationalPartners.Clear();

            foreach (CurveReflectiveSymmetry p in reflectiveSymmetries)
            {
                FeatureCurve q = p.member1 == this ? p.member2 : p.member1;
                reflectivePartners.Add(q);
            }

            foreach (CurveRotationalSymmetry p in rotationalSymmetries)
            {
                foreach (FeatureCurve q in p.members)
                {
                    if (q != this)
                    {
                        rotationalPartners.Add(q);
                    }
                }
            }
        }

        #region Segmentation version of scale optimization
        /// <summary>
        /// The cuboid segment path rebuilds the segment frames from the current mesh first, so the
        /// scaling below acts on fresh frames rather than compounding on earlier results.
        /// </summary>
        public void UpdateControlFrame()
        {
            if (needPartialEnlarge && hostProxy.type == Proxy.ProxyType.Cuboid)
            {
                ComputeControlFrameBySegments();
                UpdateControlFrameBySegments();
                return;
            }

            // The ratios are measured against initialScale; this local name hides the oldScale
            // field.
            Vector3d oldScale = initialScale;

            double xScale = scale.x / oldScale.x;
            double yScale = scale.y / oldScale.y;
            double zScale = scale.z / oldScale.z; 

            // Spheres scale uniformly, so the x ratio is used on all three axes.
            if (hostProxy.type == Proxy.ProxyType.Sphere)
            {
                yScale = zScale = xScale;
            }

            double xDiff = Math.Abs(1 - xScale);
            double yDiff = Math.Abs(1 - yScale);
            double zDiff = Math.Abs(1 - zScale);
            double epsilon = 0.001; // try 1, 0.1, 0.01, 0.001

            // don't update is change too small
            Matrix4d S = Matrix4d.IdentityMatrix();
            Matrix4d T = Matrix4d.IdentityMatrix();
            Vector3d oldX = frame.b1.Normalize();
            Vector3d oldY = frame.b2.Normalize();
            Vector3d oldZ = frame.N.Normalize();

            // Re-orthogonalizes the base axes: Y = Z × X, then X = Y × Z, so the three axes are
            // mutually perpendicular with Z kept as the normal.
            Vector3d yAxis = oldZ.Cross(oldX);
            oldY = yAxis.Normalize();
            oldX = oldY.Cross(oldZ).Normalize();

            // A ratio counts only if it differs from 1 by more than 0.001: scale.x 3 over
            // initialScale.x 2 gives 1.5 and builds a transform, while a ratio of 1.0005 does not;
            // with no change T stays identity and the frame is only re-orthogonalized.
            if (xDiff > epsilon || yDiff > epsilon || zDiff > epsilon)
            {
                S = Matrix4d.ScalingMatrix(xScale, yScale, zScale);
                Matrix4d newF = new Matrix4d(new Matrix3d(oldX, oldY, oldZ));
                newF[3, 3] = 1;
                newF = newF.Transpose();
                T = newF.Inverse() * S * newF;
            }

            // T maps directions, so the axes enter with w = 0 and translation has no effect.
            LocalFrame newFrame = new LocalFrame();
            newFrame.b1 = (T * new Vector4d(oldX, 0)).XYZ();
            newFrame.b2 = (T * new Vector4d(oldY, 0)).XYZ();
            newFrame.N = (T * new Vector4d(oldZ, 0)).XYZ();

            // Every control frame ends up with the same axes, and because Clone snapshots its own
            // new axes, old_* no longer hold the previous control frame.
            for (int i = 0; i < controlFrame.Length; i++)
            {
                // Let to copy other than set if
                // otherwise, all control frames points to same object
                controlFrame[i] = newFrame.Clone() as LocalFrame;
            }
        }

        /// <summary>
        /// Always makes a new array, and gives each of the four quarter runs of key points one
        /// shared tangent taken from the mesh positions of the run's first key point and the next
        /// run's first key point.
        /// </summary>
        public void ComputeControlFrameBySegments()
        {
            int numofPoints = keyPoints.Count;
            controlFrame = new LocalFrame[numofPoints];

            // Run boundaries by integer division: with 10 points they are 0, 2, 5 and 7, so the
            // runs hold 2, 3, 2 and 3 points.
            int p1 = 0;
            int p2 = numofPoints / 4;
            int p3 = numofPoints / 2;
            int p4 = numofPoints * 3 / 4;

            double[] vert = hostProxy.FitMesh.VertexPos;
            Vector3d P1 = new Vector3d(vert, keyPoints[p1].index * 3);
            Vector3d P2 = new Vector3d(vert, keyPoints[p2].index * 3);
            Vector3d P3 = new Vector3d(vert, keyPoints[p3].index * 3);
            Vector3d P4 = new Vector3d(vert, keyPoints[p4].index * 3);

            // The fourth direction goes from the last corner back to the first, closing the loop.
            Vector3d v1 = (P2 - P1).Normalize();
            Vector3d v2 = (P3 - P2).Normalize();
            Vector3d v3 = (P4 - P3).Normalize();
            Vector3d v4 = (P1 - P4).Normalize();
            Vector3d n = frame.N.Normalize();

            // Within a run b1 follows that run's edge, N is the normalized base normal, and b2 = N
            // × b1, so frames differ only between runs.
            for (int i = 0; i < p2; i++)
            {
                LocalFrame f = new LocalFrame();
                f.b1 = v1;
                f.N = n;
                f.b2 = n.Cross(v1).Normalize();
                f.Copy();
                controlFrame[i] = f;
            }

            for (int i = p2; i < p3; i++)
            {
                LocalFrame f = new LocalFrame();
                f.b1 = v2;
                f.N = n;
                f.b2 = n.Cross(v2).Normalize();
                f.Copy();
                controlFrame[i] = f;
            }

            for (int i = p3; i < p4; i++)
            {
                LocalFrame f = new LocalFrame();
                f.b1 = v3;
                f.N = n;
                f.b2 = n.Cross(v3).Normalize();
                f.Copy();
                controlFrame[i] = f;
            }

            for (int i = p4; i < numofPoints; i++)
            {
                LocalFrame f = new LocalFrame();
                f.b1 = v4;
                f.N = n;
                f.b2 = n.Cross(v4).Normalize();
                f.Copy();
                controlFrame[i] = f;
            }
        }

        /// <summary>
        /// Scales each run's frames by how much its edges and cross distances have changed between
        /// the proxy's fittedPosition and the current FitMesh positions.
        /// </summary>
        public void UpdateControlFrameBySegments()
        {
            int numofPoints = keyPoints.Count;
            int[] ptIndexes = {0, numofPoints / 4, numofPoints / 2, numofPoints * 3 / 4 };

			// same as compute above
            double[] pos_initial = hostProxy.fittedPosition;
            double[] vert = hostProxy.FitMesh.VertexPos;

            Vector3d P1 = new Vector3d(vert, keyPoints[ptIndexes[0]].index * 3);
            Vector3d P2 = new Vector3d(vert, keyPoints[ptIndexes[1]].index * 3);
            Vector3d P3 = new Vector3d(vert, keyPoints[ptIndexes[2]].index * 3);
            Vector3d P4 = new Vector3d(vert, keyPoints[ptIndexes[3]].index * 3);

            Vector3d V1 = new Vector3d(pos_initial, keyPoints[ptIndexes[0]].index * 3);
            Vector3d V2 = new Vector3d(pos_initial, keyPoints[ptIndexes[1]].index * 3);
            Vector3d V3 = new Vector3d(pos_initial, keyPoints[ptIndexes[2]].index * 3);
            Vector3d V4 = new Vector3d(pos_initial, keyPoints[ptIndexes[3]].index * 3);

            #region Length Changes
            // compute rescaled length changes
            double xLengthChange1 = ((P2 - P1).Length() / (V2 - V1).Length());
            double xLengthChange2 = ((P3 - P2).Length() / (V3 - V2).Length());
            double xLengthChange3 = ((P4 - P3).Length() / (V4 - V3).Length());
            double xLengthChange4 = ((P1 - P4).Length() / (V1 - V4).Length());

            // Each ratio is the current corner-to-corner length over the fitted length: an edge
            // that was 4 and is now 5 gives 1.25.
            double[] xLengthChanges = { xLengthChange1, xLengthChange2, xLengthChange3, xLengthChange4 };
            double zScale = scale.z / initialScale.z;
            double epsilon = 0.001;
            // Ratios within 0.001 of 1 are snapped to exactly 1 so tiny noise does not rescale a
            // run.
            for (int i = 0; i < 4; i++)
            {
                if (Math.Abs(1 - xLengthChanges[i]) < epsilon)
                    xLengthChanges[i] = 1;
            }
            if (Math.Abs(1 - zScale) < epsilon)
                zScale = 1;
            #endregion

            // The opposite curve must have at least as many key points as this one, since it is
            // indexed by this curve's point indices below.
            FeatureCurve opp = hostProxy.GetOppositeCurve(this);

            // transform each local frame
            for (int f = 0; f < 4; f++)
            {
                // The last run ends at numofPoints instead of wrapping to index 0.
                int start = ptIndexes[f];
                int end = ptIndexes[(f + 1) % 4];
                if (f == 3)
                    end = numofPoints;

                #region Transform Matrix
                // The run's basis comes from the first control frame in the run, with the
                // normalized base normal as its third axis.
                Vector3d n = frame.N.Normalize();
                Vector3d x = controlFrame[start].b1;
                Vector3d y = controlFrame[start].b2;
                Matrix4d newF = new Matrix4d(new Matrix3d(x, y, n));
                newF[3, 3] = 1;
                newF = newF.Transpose();

                // only in width, scale x, compute changed length of opposite
                // remember originally it's the oppoiste point's position change
                // to compute the scaling transform
                Matrix4d S = Matrix4d.ScalingMatrix(xLengthChanges[f], 1, zScale);
                // Reference distances, both from fittedPosition: oppDist1 is from the run's first
                // point to its opposite point on this curve, and currDist1 is from that point to
                // the same-index point on the opposite curve.
                int oppIndex1 = GetOppositePointIndex(start);
                Vector3d d11 = (new Vector3d(pos_initial, keyPoints[start].index * 3) - new Vector3d(pos_initial, keyPoints[oppIndex1].index * 3));
                double oppDist1 = d11.Length();
                Vector3d d12 = (new Vector3d(pos_initial, keyPoints[start].index * 3) - new Vector3d(pos_initial, opp.keyPoints[start].index * 3));
                double currDist1 = d12.Length();
                Matrix4d T1 = newF.Inverse() * S * newF;
                #endregion
                // Each point measures the same two distances on the current mesh and divides by
                // the references to get its second and third scale factors.
                for (int i = start; i < end; i++)
                {
                    // S is rebuilt each time so an override made for a previous point does not
                    // carry into this one.
                    S = Matrix4d.ScalingMatrix(xLengthChanges[f], 1, zScale);
                    T1 = newF.Inverse() * S * newF;
                    int oppIndex2 = GetOppositePointIndex(i);
                    Vector3d d21 = (new Vector3d(vert, keyPoints[oppIndex2].index * 3) - new Vector3d(vert, keyPoints[i].index * 3));
                    double oppDist2 = d21.Length();
                    // With a reference of 2 and a current distance of 3, this gives 1.5 and
                    // replaces the second scale factor.
                    double yLengthChange = oppDist2 / oppDist1;
                    double d22 = (new Vector3d(vert, keyPoints[i].index * 3) - new Vector3d(vert, opp.keyPoints[i].index * 3)).Length();
                    double yLengthChanged = d22 / currDist1;
                    bool diff = false;
                    if (Math.Abs(1 - yLengthChange) > epsilon)
                    {
                        diff = true;
                        S[1, 1] = yLengthChange;
                    }
                    // When the distance to the opposite curve has changed, its ratio replaces
                    // zScale as the third scale factor.
                    if (Math.Abs(1 - yLengthChanged) > epsilon)
                    {
                        diff = true;
                        S[2, 2] = yLengthChanged;
                    }
                    if (diff)
                        T1 = newF.Inverse() * S * newF;
                                       
                    // The frame is changed in place through the array entry, so its old_* snapshot
                    // keeps the values from when the segments were built.
                    LocalFrame currFrame = controlFrame[i];
                    controlFrame[i].b1 = (T1 * new Vector4d(currFrame.b1, 0)).XYZ();
                    controlFrame[i].b2 = (T1 * new Vector4d(currFrame.b2, 0)).XYZ();
                    controlFrame[i].N = (T1 * new Vector4d(currFrame.N, 0)).XYZ();
                }
            }
        }

        /// <summary>
        /// Uses the same run layout and per-run basis as above, but scales every run with the
        /// whole-curve ratios of scale to initialScale.
        /// </summary>
        public void UpdateControlFrameBySegments_old()
        {
            int numofPoints = keyPoints.Count;
            int[] indexes = { 0, numofPoints / 4, numofPoints / 2, numofPoints * 3 / 4 };

            double[] pos_initial = hostProxy.fittedPosition;
            double[] points = hostProxy.FitMesh.VertexPos;

            int id0 = keyPoints[indexes[0]].index * 3;
            int id1 = keyPoints[indexes[1]].index * 3;
            int id2 = keyPoints[indexes[2]].index * 3;
            int id3 = keyPoints[indexes[3]].index * 3;
            Vector3d P1 = new Vector3d(points, id0);
            Vector3d P2 = new Vector3d(points, id1);
            Vector3d P3 = new Vector3d(points, id2);
            Vector3d P4 = new Vector3d(points, id3);


            Vector3d V1 = new Vector3d(pos_initial, id0);
            Vector3d V2 = new Vector3d(pos_initial, id1);
            Vector3d V3 = new Vector3d(pos_initial, id2);
            Vector3d V4 = new Vector3d(pos_initial, id3);

            #region Length Changes
            // compute rescaled length changes
            double xLengthChange1 = ((P2 - P1).Length() / (V2 - V1).Length());
            double xLengthChange2 = ((P3 - P2).Length() / (V3 - V2).Length());
            double xLengthChange3 = ((P4 - P3).Length() / (V4 - V3).Length());
            double xLengthChange4 = ((P1 - P4).Length() / (V1 - V4).Length());

            double[] xLengthChanges = { xLengthChange1, xLengthChange2, xLengthChange3, xLengthChange4 };
            double xScale = scale.x / initialScale.x;
            double yScale = scale.y / initialScale.y;
            double zScale = scale.z / initialScale.z;
            double epsilon = 0.001;
            for (int i = 0; i < 4; i++)
            {
                if (Math.Abs(1 - xLengthChanges[i]) < epsilon)
                    xLengthChanges[i] = 1;
            }
            #endregion

            // transform each local frame
            for (int f = 0; f < 4; f++)
            {
                int start = indexes[f];
                int end = indexes[(f + 1) % 4];
                if (f == 3)
                    end = numofPoints;

                #region Transform Matrix
                Vector3d n = frame.N.Normalize();
                Vector3d x = controlFrame[start].b1;
                Vector3d y = controlFrame[start].b2;
                Matrix4d newF = new Matrix4d(new Matrix3d(x, y, n));
                newF[3, 3] = 1;
                newF = newF.Transpose();

                // One transform per run, built once and applied to every frame in the run.
                Matrix4d S = Matrix4d.ScalingMatrix(xScale, yScale, zScale);
                Matrix4d T = newF.Inverse() * S * newF;
                #endregion
                for (int i = start; i < end; i++)
                {
                    // update frames
                    LocalFrame currFrame = controlFrame[i];
                    controlFrame[i].b1 = (T * new Vector4d(currFrame.b1, 0)).XYZ();
                    controlFrame[i].b2 = (T * new Vector4d(currFrame.b2, 0)).XYZ();
                    controlFrame[i].N = (T * new Vector4d(currFrame.N, 0)).XYZ();
                }
            }
        }

        /// <summary>
        /// Maps a key point index to a partner index on the same curve, using runs of n / 4 points;
        /// it needs at least four points, since fewer makes numofSegment zero and the division
        /// throws.
        /// </summary>
        int GetOppositePointIndex(int i)
        {
            int numofPoints = keyPoints.Count;
            int numofSegment = numofPoints / 4;
            int segIndex = i / numofSegment;
            // Worked for 8 points (segment size 2): 0 maps to 6, 1 to 5, 3 to (10 - 3) % 8 = 7, 4
            // to 2, and 7 to 3.
            if (segIndex % 2 == 0)
            {
                return numofSegment * 3 - i;
            }
            else
            {
                return (numofSegment * 5 - i) % numofPoints;
            }
        }
        #endregion

        /// <summary>
        /// Pulls positions from the mesh; each key point gets a new vector, so no key point shares
        /// storage with VertexPos.
        /// </summary>
        public void UpdateKeyPointsPos()
        {
            double[] points = hostProxy.FitMesh.VertexPos;
            foreach (KeyPoint pt in keyPoints)
            {
                pt.pos = new Vector3d(points, pt.index * 3);
            }
        }
        /// <summary>
        /// Writes key point positions back into the mesh array in place, so edits to pos reach the
        /// mesh only after this runs.
        /// </summary>
        public void UpdateMeshPos()
        {
            double[] points = hostProxy.FitMesh.VertexPos;
            foreach (KeyPoint pt in keyPoints)
            {
                int index = pt.index * 3;
                points[index] = pt.pos.x;
                points[index + 1] = pt.pos.y;
                points[index + 2] = pt.pos.z;
            }
        }

        /// <summary>
        /// For cuboids only the four run-start key points (at 0, n/4, n/2, 3n/4) are averaged;
        /// other hosts average every key point.
        /// </summary>
        public Vector3d GetCentroid()
        {
            Vector3d c = new Vector3d();
            int numofPoints = keyPoints.Count;
            if (hostProxy.type == Proxy.ProxyType.Cuboid)
            {
                int t = numofPoints / 4;
                for (int i = 0, j = 0; i < 4; i++, j += t)
                {
                    c = c + keyPoints[j].pos;
                }
                c = c / 4;
            }
            else
            {
                for (int i = 0; i < numofPoints; i++)
                {
                    c = c + keyPoints[i].pos;
                }
                c = c / numofPoints;
            }
            return c;
        }

        /// <summary>
        /// Averages the distance from center to the lines through consecutive key points, with runs
        /// 0 and 2 feeding one sum and runs 1 and 3 the other.
        /// </summary>
        public Vector3d GetXYZScale(Vector3d center)
        {
            int numofPoints = keyPoints.Count;
            int t = numofPoints / 4;
            double scaleX = 0;
            double scaleY = 0;

            // The last point of a run pairs with the first point of the next run: with 8 points, t
            // = 2 and i = 1 uses points 1 and 2.
            for (int i = 0; i < t; i++)
            {
                var p0 = keyPoints[i].pos;
                var p1 = keyPoints[i + 1].pos;
                var d = HelperFunction.Dist2Line(center, p0, p1);
                scaleX += d;
            }
            for (int i = t * 2; i < t * 3; i++)
            {
                var p0 = keyPoints[i].pos;
                var p1 = keyPoints[i + 1].pos;
                var d = HelperFunction.Dist2Line(center, p0, p1);
                scaleX += d;
            }
            // Integer division: with 8 points this divides by 4, the number of segment lines
            // summed for this pair of runs.
            scaleX /= numofPoints / 2;
            for (int i = t; i < t * 2; i++)
            {
                var p0 = keyPoints[i].pos;
                var p1 = keyPoints[i + 1].pos;
                var d = HelperFunction.Dist2Line(center, p0, p1);
                scaleY += d;
            }
            // The final segment wraps from the last key point back to point 0.
            for (int i = t * 3; i < numofPoints; i++)
            {
                var p0 = keyPoints[i].pos;
                var p1 = keyPoints[(i + 1) % numofPoints].pos;
                var d = HelperFunction.Dist2Line(center, p0, p1);
                scaleY += d;
            }
            scaleY /= numofPoints / 2;

            // The first-and-third-run average is returned as y and the second-and-fourth as x; z
            // is kept from the current scale.
            return new Vector3d(scaleY, scaleX, this.scale.z);
        }
    }

    /// <summary>
    /// A priority-queue entry pairing two curves, ordered by ascending distance.
    /// </summary>
    public class FeatureCurvePair : System.Collections.Generic.PriorityQueueElement, IComparable<PriorityQueueElement>
    {
        public FeatureCurve p;
        public FeatureCurve q;
        public double distance;
        public FeatureCurvePair(FeatureCurve i, FeatureCurve j, double dis)
        {
            p = i;
            q = j;
            distance = dis;
        }

        private int pqIndex = -1;
        /// <summary>
        /// Starts at -1; the value is read and written through this property only.
        /// </summary>
        public int PQIndex
        {
            get { return pqIndex; }
            set { pqIndex = value; }
        }
        /// <summary>
        /// The argument must be a FeatureCurvePair; any other element type leaves otherCurve null
        /// and throws when its distance is read.
        /// </summary>
        public int CompareTo(PriorityQueueElement obj)
        {
            FeatureCurvePair otherCurve = obj as FeatureCurvePair;
            if (distance < otherCurve.distance)
                return -1;
            else if (distance > otherCurve.distance)
                return 1;
            return 0;
        }
    }

    // We only allow certain curves to form a group, mainly for reflective symmetry
    public class FeatureCurveGroup
    {
        public bool propagated = false;
        public bool optimized = false;
        /// <summary>
        /// Starts as an empty list but is replaced by the list given to the constructor.
        /// </summary>
        public List<FeatureCurve> members = new List<FeatureCurve>(); // feature curves in this group
        public GroupStyle style = GroupStyle.None;
        public int id = -1;
        public Vector3d planeNormal;

        /// <summary>
        /// construct a curve group
        /// </summary>
        /// <param name="g">members</param>
        public FeatureCurveGroup(List<FeatureCurve> g, int _id)
        {
            // The list passed in becomes members itself, so later changes to that list show up in
            // the group.
            members = g;
            id = _id;
        }
    }

    /// <summary>
    /// Links two curves mirrored across a plane; FeatureCurve finds its partner by checking which
    /// member it is.
    /// </summary>
    public class CurveReflectiveSymmetry
    {
        public FeatureCurve member1;
        public FeatureCurve member2;

        public Vector3d planeCenter;
        public Vector3d planeNormal;

        public CurveReflectiveSymmetry()
        {
        }

        public CurveReflectiveSymmetry(FeatureCurve i, FeatureCurve j)
        {
            member1 = i;
            member2 = j;
        }

        public void SetMirror(Vector3d c, Vector3d n)
        {
            planeCenter = c;
            planeNormal = n;
        }
    }

    /// <summary>
    /// Links a set of curves related by rotation about an axis through a center by an angle; every
    /// member other than the caller is treated as a partner.
    /// </summary>
    public class CurveRotationalSymmetry
    {
        public List<FeatureCurve> members;
        public Vector3d rotCenter;
        public Vector3d rotAxis;
        public double rotAngle;

        public CurveRotationalSymmetry()
        {
        }

        public CurveRotationalSymmetry(List<FeatureCurve> membrs)
        {
            members = membrs;
        }

        public void SetRotInfos(Vector3d c, Vector3d axis, double angle)
        {
            rotCenter = c;
            rotAxis = axis;
            rotAngle = angle;
        }
    }

    /// <summary>
    /// The proxy-level version of the reflective link, holding two proxies and their mirror plane.
    /// </summary>
    public class ProxyReflectiveSymmetry
    {
        public Proxy member1;
        public Proxy member2;

        public Vector3d planeCenter;
        public Vector3d planeNormal;

        public ProxyReflectiveSymmetry()
        {
        }

        public ProxyReflectiveSymmetry(Proxy i, Proxy j)
        {
            member1 = i;
            member2 = j;
        }

        public void SetMirror(Vector3d c, Vector3d n)
        {
            planeCenter = c;
            planeNormal = n;
        }
    }

    /// <summary>
    /// The proxy-level version of the rotational link, holding a list of proxies with center, axis
    /// and angle.
    /// </summary>
    public class ProxyRotationalSymmetry
    {
        public List<Proxy> members;
        public Vector3d rotCenter;
        public Vector3d rotAxis;
        public double rotAngle;

        public ProxyRotationalSymmetry()
        {
        }

        public ProxyRotationalSymmetry(List<Proxy> membrs)
        {
            members = membrs;
        }

        public void SetRotInfos(Vector3d c, Vector3d axis, double angle)
        {
            rotCenter = c;
            rotAxis = axis;
            rotAngle = angle;
        }
    }

    public class UserCurve
    {
        public List<Vector3d> samplePoints;
        public List<Vector3d> pointsDerivatives;
        // added according to the paper
        public int numofPoints; // number of points
        public double depth;

        public UserCurve(List<Vector3d> samples, List<Vector3d> derivs)
        {
            samplePoints = samples;
            pointsDerivatives = derivs;
            // Both lists are kept by reference, and numofPoints is not updated if they later
            // change length.
            numofPoints = samples.Count;
        }

        /// <summary>
        /// Copies the arrays into new lists; derivs must be at least as long as samples or indexing
        /// it throws.
        /// </summary>
        public UserCurve(Vector3d[] samples, Vector3d[] derivs)
        {
            numofPoints = samples.Length;
            samplePoints = new List<Vector3d>();
            pointsDerivatives = new List<Vector3d>();
            for (int i = 0; i < numofPoints; i++)
            {
                samplePoints.Add(samples[i]);
                pointsDerivatives.Add(derivs[i]);
            }
        }
    }
}
