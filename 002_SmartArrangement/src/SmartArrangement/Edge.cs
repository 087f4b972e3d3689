/*
 * Edge between indices i and j that keeps its starting indices in prevI and prevJ, plus
 * coordinates, a cost and a host, where −1 means unset.
 */
using MyGeometry;
using Jitter.LinearMath;

using Jitter.Collision.Shapes;

namespace SmartArrangement
{
    public class Edge
    {
        public int i = -1, j = -1;
        public int prevI = -1, prevJ = -1;

        public double coordx = 0;
        public double coordy = 0;
        public double coordz = 0;

        public double cost = 0;
        public int host = -1;

        public Edge(int s, int t)
        {
            prevI = i = s;
            prevJ = j = t;
        }
    }
}
