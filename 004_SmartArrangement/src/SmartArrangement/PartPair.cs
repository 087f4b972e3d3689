/*
 * Turns a component graph edge into two 2D points built from angles between the components'
 * largest PCA axes, and supplies an index-value pair sortable by value.
 */
using System;
using MyGeometry;

namespace SmartArrangement
{
    public class PartPair
    {
        public int graphIndex = -1;
        public Vector2d descp_theta1_phi;//0，90
        public Vector2d descp_theta2_phi;

        public ComponentGraphNode start;
        public ComponentGraphNode end;
        public PartPair(ComponentGraphEdge e, int index)
        {
            ComponentGraphNode n1 = e.start, n2 = e.end;
            CuboidMeshComponent c1 = n1.cuboidMeshComponent;
            CuboidMeshComponent c2 = n2.cuboidMeshComponent;
            // The absolute cosine folds phi into 0 to π/2, so parallel axes give 0 whichever way
            // they point; theta1 and theta2 use the same fold against world z.
            double theta12 = Math.Abs(c1.pcaLargestAxis.Dot(c2.pcaLargestAxis));
            double phi = Math.Acos(theta12);

            Vector3d axis = new Vector3d(0, 0, 1);
            double theta1 = Math.Abs(axis.Dot(c1.pcaLargestAxis));
            double theta2 = Math.Abs(axis.Dot(c2.pcaLargestAxis));
            double theta1_ = Math.Acos(theta1);
            double theta2_ = Math.Acos(theta2);
            descp_theta1_phi = new Vector2d(theta1_, phi);
            descp_theta2_phi = new Vector2d(theta2_, phi);
            // Scaling by 200 and shifting by 20 maps each angle into about 20 to 334;
            // perpendicular axes give phi = 20 + 200 × π/2 ≈ 334.
            descp_theta1_phi *= 200; descp_theta2_phi *= 200;
            descp_theta1_phi += new Vector2d(20, 20);
            descp_theta2_phi += new Vector2d(20, 20);
            start = n1;
            end = n2;
            graphIndex = index;
        }
    }

    public struct IndexValuePair : IComparable<IndexValuePair>
    {
        public int index;
        public double value;
        public IndexValuePair(int idx, double value)
        {
            index = idx;
            this.value = value;
        }
        /// <summary>
        /// Orders ascending by value; equal values compare as 0.
        /// </summary>
        public int CompareTo(IndexValuePair other)
        {
           return Math.Sign(this.value - other.value);
        }
    }
}
