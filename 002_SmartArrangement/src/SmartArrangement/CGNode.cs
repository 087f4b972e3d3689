/*
 * Pairs a cuboid's points with a ComponentGraphNode, which does the drawing.
 */
using MyGeometry;
using Tao.OpenGl;


namespace SmartArrangement
{
    public class CGNode
    {
        public Vector3d[] cuboidPoints;
        public ComponentGraphNode cgNode;
        public CGNode(Vector3d[] points)
        {
            this.cuboidPoints = points;
        }
        public CGNode(Vector3d[] points, ComponentGraphNode cgNode)
        {
            this.cuboidPoints = points;
            this.cgNode = cgNode;
        }

        /// <summary>
        /// Needs cgNode set: the one-point-array constructor leaves it null. The solid, alpha and
        /// wireframe flags pass straight to the node.
        /// </summary>
        public void Draw(bool solid, double alpha, bool wireFrame)
        {
            cgNode.DrawCuboidGraphNode(cuboidPoints, solid, alpha, wireFrame);
        }
    }
}
