/*
 * Describes the edge between two parts by three angles taken from each cuboid's largest PCA axis:
 * the angle between the two axes (phi), and each axis's angle to +Z (theta1, theta2). Every angle
 * lies in 0..pi/2 because of the absolute values. Each pair is then scaled by 200 and offset by
 * 20. For example, two parallel vertical axes give (20,20); a vertical axis perpendicular to the
 * other gives (20, about 334.2).
 */
using System;
using MyGeometry;

namespace SmartArrangement
{
    public class PartPair
    {
        public int graphIndex = -1;
        public ComponentGraphNode start = null;
        public ComponentGraphNode end = null;
        public Vector2d descp_theta1_phi;
        public Vector2d descp_theta2_phi;

        public PartPair(ComponentGraphEdge e, int index)
        {
            ComponentGraphNode c1 = e.start;
            ComponentGraphNode c2 = e.end;
            CuboidMeshComponent cm1 = c1.cuboidMeshComponent;
            CuboidMeshComponent cm2 = c2.cuboidMeshComponent;

            // Taking the absolute value of the dot product ignores which way each axis points, so
            // opposite axes give phi 0, the same as parallel ones. acos expects the axes to be
            // unit length.
            double phi = Math.Abs(cm1.pcaLargestAxis.Dot(cm2.pcaLargestAxis));
            phi = Math.Acos(phi);
            Vector3d zaxis = new Vector3d(0, 0, 1);
            double theta1 = Math.Abs(zaxis.Dot(cm1.pcaLargestAxis));//[0,1]
            double theta2 = Math.Abs(zaxis.Dot(cm2.pcaLargestAxis));//[0,1]
            theta1 = Math.Acos(theta1);//[pi/2,0]
            theta2 = Math.Acos(theta2);//[pi/2,0]
            descp_theta1_phi = new Vector2d(theta1, phi);
            descp_theta2_phi = new Vector2d(theta2, phi);
            descp_theta1_phi *= 200;
            descp_theta2_phi *= 200;
            descp_theta1_phi += new Vector2d(20, 20);
            descp_theta2_phi += new Vector2d(20, 20);

            start = c1;
            end = c2;
            graphIndex = index;
        }
    }
}
