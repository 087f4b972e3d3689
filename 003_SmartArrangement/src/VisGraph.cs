/*
 * Holds a drawable graph: 2D nodes that point back to component graph nodes, and edges that join
 * two of these nodes. Nodes keep pos and oldpos, both starting at the given point, and start
 * DarkGray. VisGraph stores the node and edge lists it is given without copying them.
 */
using System.Collections.Generic;
using MyGeometry;

namespace SmartArrangement
{
    public class VisGraph
    {
        public List<VisGraphNode> nodes = null;
        public List<VisGraphEdge> edges = null;

        public VisGraph(List<VisGraphNode> _nodes, List<VisGraphEdge> _edges)
        {
            nodes = _nodes;
            edges = _edges;
        }

    }

    public class VisGraphNode
    {
        public System.Drawing.Color color = System.Drawing.Color.DarkGray;
        public Vector2d pos;
        public Vector2d oldpos;
        public ComponentGraphNode gnode = null;

        public VisGraphNode(ComponentGraphNode _node, Vector2d ps)
        {
            gnode = _node;
            // oldpos and pos start equal; only code that moves the node can make them differ.
            oldpos = pos = ps;
        }

    }

   public class VisGraphEdge
    {
        public byte gray;
        public VisGraphNode start = null,end = null;
        public VisGraphEdge(VisGraphNode s, VisGraphNode t)
        {
            start = s;
            end = t;
        }
    }
}
