using System.Collections.Generic;
using MyGeometry;

namespace SmartArrangement
{
    public enum Functionality
    {
        supportive,
        anti_supportive,
        upright,
        ground_touching,
        contacting,
        container,
        none
    }

    /// <summary>
    /// Contact Slot in the component graph. It is different from mesh contact in since it is an abstract tunnel connecting
    /// two nodes in the component graph, visualizing what kind of contact between two connected components.
    /// </summary>
    public class Slot
    {
        public ComponentGraphNode start, end;
        // set of contacting points belonging to start component
        public List<Vector3d> contactPoints;
        public List<Vector3d> oldContactPoints;
        public Vector3d center;
        public Vector3d oldcenter;
        // symmetry counterpart
        public Slot symmetry;
        public Slot clonned;
        // to avoid processing multiple times
        public bool modified, used;
        public int index = -1;
        public Functionality symmetrySupport = Functionality.none;

        public Slot(ComponentGraphNode node1, ComponentGraphNode node2, List<Vector3d> spoints, int index)
        {
            this.start = node1;
            this.end = node2;
            this.contactPoints = spoints;
            this.index = index;
            ComputeCenter();
            // The snapshot is a separate list, so Transform, which writes into contactPoints,
            // leaves it untouched for Reset.
            this.oldContactPoints = new List<Vector3d>();
            this.oldContactPoints.AddRange(spoints);
            this.oldcenter = this.center;
        }

        /// <summary>
        /// The center is the midpoint of the axis-aligned box around the contact points, not their
        /// mean; points (0,0,0), (1,0,0), (4,0,0) give (2,0,0). With no points the min and max
        /// never move, so the result is the average of double.MaxValue and double.MinValue.
        /// </summary>
        public void ComputeCenter()
        {
            Vector3d maxv = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            Vector3d minv = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            foreach (Vector3d pos in contactPoints)
            {
                maxv = Vector3d.Max(maxv, pos);
                minv = Vector3d.Min(minv, pos);
            }

            Vector3d pp = (minv + maxv) / 2.0;
            this.center = pp;
        }

        public void CopyCenter()
        {
            this.oldcenter = this.center;
        }

        public void Transform(Matrix4d tran)
        {
            // Points are treated as homogeneous with w = 1, so the translation in the matrix
            // applies; the w that results is dropped, not divided out.
            for (int i = 0; i < contactPoints.Count; i++)
            {
                Vector3d v = contactPoints[i];
                Vector4d vv = new Vector4d(v, 1.0);
                vv = tran * vv;
                contactPoints[i] = vv.XYZ();
            }
            // The center is rebuilt from the moved points because a box midpoint under rotation is
            // not the rotated old midpoint.
            ComputeCenter();
        }

        /// <summary>
        /// Restores the points captured at construction into a fresh list, so the list handed to
        /// the constructor is not refilled.
        /// </summary>
        public void Reset()
        {
            this.contactPoints = new List<Vector3d>();
            this.contactPoints.AddRange(oldContactPoints);
            this.center = this.oldcenter;
            this.used = false;
        }
    }
}
