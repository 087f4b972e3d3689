using System.Collections.Generic;
using System.Linq;
using MyGeometry;

namespace SmartArrangement
{
    /// <summary>
    /// slot represents the face that two nodes are contacted with.
    /// </summary>
    public class Slot
    {
        #region variables
        public ComponentGraphNode start = null;
        public ComponentGraphNode end = null;
        public List<MyGeometry.Vector3d> contactPoints = null;
        /// <summary>
        /// This is a separate list holding the same vectors, so in-place changes to contactPoints
        /// do not reach it.
        /// </summary>
        public List<MyGeometry.Vector3d> oldContactPoints = null; // old for reset
        public MyGeometry.Vector3d center;
        public MyGeometry.Vector3d oldcenter; // old for reset
        public int index = -1; // to construct Gabriel Graph
        public Slot symmetry = null;
        public Slot clonned = null;
        public bool modified = false; // is this slot modified by the user.
        public Functionality symmetrySupport = Functionality.none;
        public bool used = false;
        #endregion

        /// <param name="node1">one of two components of a contact</param>
        /// <param name="node2">another</param>
        /// <param name="spoints">contact points between two components</param>
        /// <param name="index">unique index</param>
        public Slot(ComponentGraphNode node1, ComponentGraphNode node2,
            List<MyGeometry.Vector3d> spoints, int index)
		{
            this.start = node1;
            this.end = node2;
            this.contactPoints = spoints;
            this.index = index;

            // The center is the midpoint of the points' bounding box, not their average.
            ComputeCenter();

            this.oldContactPoints = new List<Vector3d>();
            this.oldContactPoints.AddRange(spoints);
            // The reset state is captured at construction.
            this.oldcenter = this.center;
        }
        
        /// <summary>
        /// compute center of contact points
        /// </summary>
        public void ComputeCenter()
        {
            Vector3d maxV = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            Vector3d minV = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);

            // With no points the center comes out as (MinValue+MaxValue)/2 on each axis.
            foreach (MyGeometry.Vector3d cp in this.contactPoints)
            {
                maxV = MyGeometry.Vector3d.Max(maxV, cp);
                minV = MyGeometry.Vector3d.Min(minV, cp);
            }

            MyGeometry.Vector3d center = (minV + maxV) / 2.0;
            this.center = center;
        }

        public void CopyCenter()
        {
            // This moves the reset center to the current one but leaves oldContactPoints as they
            // are.
            this.oldcenter = this.center;
        }

        /// <summary>
        /// transform 
        /// </summary>
        /// <param name="tran"></param>
        public void Transform(MyGeometry.Matrix4d tran)
        {                       
            //transform contact points
            for (int i = 0; i < this.contactPoints.Count; i++)
            {
                Vector3d cp = this.contactPoints[i];

                // w = 1 so that the translation part of the matrix is applied. The w result is
                // dropped without dividing.
                Vector4d cp4d = new Vector4d(cp, 1.0);

                cp4d = tran * cp4d;

                this.contactPoints[i] = cp4d.XYZ();
            }                        

            // The center is recomputed from the moved points.
            ComputeCenter();
        }

        public void Reset()
        {
            // A fresh list is used so later transforms do not change oldContactPoints.
            this.contactPoints = new List<Vector3d>();
            this.contactPoints.AddRange(this.oldContactPoints);
            this.center = this.oldcenter;
            this.used = false;
        }
    }
}
