using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;


namespace SmartArrangement {
    /// <summary>
    /// A contact region between two graph nodes, holding its current points and a saved copy that
    /// Reset restores.
    /// </summary>
    public class Slot {
        public Vector3d center;// fitting center
        public Vector3d oldcenter; // old fitting center
        public ComponentGraphNode start = null; // starting component
        public ComponentGraphNode end = null; // ending component
        public List<Vector3d> contactPoints = null; // contacting points
        public List<Vector3d> oldContactPoints = null; // old contacting points
        public int index = -1; // index for contact slot 
        public Slot symmetry = null; // symmetry slot
        public Slot clonned = null; // cloned slot
        public bool modified = false;
        public Functionality symmetrySupport = Functionality.none; // types of func 
        // indicates slots in CVD
        public bool used = false;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="node1"></param>
        /// <param name="node2"></param>
        /// <param name="spoints"></param>
        /// <param name="index"></param>
        public Slot(ComponentGraphNode node1, ComponentGraphNode node2, List<Vector3d> spoints, int index) {
            start = node1;
            end = node2;
            contactPoints = spoints;
            this.index = index;
            ComputeCenter();
            // A separate copy, so transforming contactPoints in place leaves the saved points
            // alone; contactPoints itself is the caller's list and is not copied.
            oldContactPoints = new List<Vector3d>();
            oldContactPoints.AddRange(spoints);
            oldcenter = center;
        }

        /// <summary>
        /// Compute slot center
        /// </summary>
        public void ComputeCenter() {
            // The centre is the midpoint of the points' bounding box, not their mean; for an empty
            // list it is the average of the two infinite-range starting values.
            Vector3d MaxCoord = new Vector3d(Double.MinValue, Double.MinValue, Double.MinValue);
            Vector3d MinCoord = new Vector3d(Double.MaxValue, Double.MaxValue, Double.MaxValue);
            foreach (Vector3d p in contactPoints) {
                MaxCoord = Vector3d.Max(MaxCoord, p);
                MinCoord = Vector3d.Min(MinCoord, p);
            }
            Vector3d c = (MinCoord + MaxCoord) / 2;
            center = c;
        }
        /// <summary>
        /// Copy the center
        /// </summary>
        public void CopyCenter() {
            oldcenter = center;
        }
        /// <summary>
        /// Transform the contact points
        /// </summary>
        /// <param name="tran"></param>
        public void Transform(Matrix4d tran) {
            for (int i = 0; i < contactPoints.Count; i++) {
                Vector3d v = contactPoints[i];
                Vector4d vv = new Vector4d(v, 1.0);
                // Points are lifted to w = 1 so the matrix's translation applies.
                vv = tran * vv;
                contactPoints[i] = vv.XYZ();
            }
            ComputeCenter();
        }
        /// <summary>
        /// Reset the slot
        /// </summary>
        public void Reset() {
            // A new list, so later in-place transforms leave oldContactPoints unchanged.
            contactPoints = new List<Vector3d>();
            contactPoints.AddRange(oldContactPoints);
            center = oldcenter;
            used = false;
        }
    }
}
