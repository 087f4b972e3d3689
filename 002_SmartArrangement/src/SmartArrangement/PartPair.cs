/*
 * Turns a graph edge into two 2D descriptor points built from the largest PCA axes of the two
 * nodes' cuboid components, and keeps the edge's endpoints and a graph index alongside.
 */
using System;

using MyGeometry;

//the PartPair will replace the actual pa and contains detailed contact areas
namespace SmartArrangement
{
    public class PartPair
    {
        public Vector2d descp_theta1_phi;
        public Vector2d descp_theta2_phi;
        public ComponentGraphNode start = null;
        public ComponentGraphNode end = null;

        public int graphIndex = -1;

        public PartPair(ComponentGraphEdge e, int index)
        {
            ComponentGraphNode node1 = e.start;
            ComponentGraphNode node2 = e.end;
            CuboidMeshComponent cmc1 = node1.cuboidMeshComponent;
            CuboidMeshComponent cmc2 = node2.cuboidMeshComponent;

            // The absolute dot product folds opposite directions together, so phi, the angle
            // between the two axes, lies in 0 to π/2; theta1 and theta2 measure each axis against
            // world z in the same way.
            double dotproduct = Math.Abs(cmc1.pcaLargestAxis.Dot(cmc2.pcaLargestAxis));
            double phi = Math.Acos(dotproduct);

            Vector3d dir = new Vector3d(0.0, 0.0, 1.0);
            double dp1 = Math.Abs(dir.Dot(cmc1.pcaLargestAxis));
            double dp2 = Math.Abs(dir.Dot(cmc2.pcaLargestAxis));
            double theta1 = Math.Acos(dp1);
            double theta2 = Math.Acos(dp2);

            descp_theta1_phi = new Vector2d(theta1, phi);
            descp_theta2_phi = new Vector2d(theta2, phi);

            // Scaling by 200 and shifting by 20 maps each angle from 0..π/2 to 20..about 334.2.
            // With the first axis along x and the second along z, the first point is (334.2,
            // 334.2) and the second is (20, 334.2).
            descp_theta1_phi *= 200;
            descp_theta2_phi *= 200;

            descp_theta1_phi += new Vector2d(20, 20);
            descp_theta2_phi += new Vector2d(20, 20);

            start = node1;
            end = node2;
            graphIndex = index;
        }
    }
}
