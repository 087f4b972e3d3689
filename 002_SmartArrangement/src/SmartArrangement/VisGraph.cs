/*
 * Holds a drawable graph of 2D-positioned nodes, each linked to a ComponentGraphNode, and edges
 * joining pairs of them with a per-edge gray level.
 */
using System.Collections.Generic;
using System.Drawing;
using MyGeometry;

namespace SmartArrangement
{
    public class VisGraph
    {
        public List<VisGraphNode> nodes = null;
        public List<VisGraphEdge> edges = null;

        /// <summary>
        /// Leaves nodes and edges null until they are assigned.
        /// </summary>
        public VisGraph() { }

        public VisGraph(List<VisGraphNode> _nodes, List<VisGraphEdge> _edges)
        {
            this.nodes = _nodes;
            this.edges = _edges;
        }
    }
    public class VisGraphNode
    {
        public Vector2d pos;
        public Vector2d oldpos;
        public Color color = Color.DarkGray;

        public ComponentGraphNode gnode = null;

        public VisGraphNode(ComponentGraphNode _node, Vector2d ps)
        {
            this.gnode = _node;
            // Both positions start at the given point, so oldpos matches pos until pos is changed.
            this.oldpos = this.pos = ps;
        }
    }
    public class VisGraphEdge
    {
        /// <summary>
        /// Defaults to 0 unless set after construction.
        /// </summary>
        public byte gray;
        public VisGraphNode start;
        public VisGraphNode end;
        public VisGraphEdge(VisGraphNode s, VisGraphNode t)
        {
            this.start = s;
            this.end = t;
        }
    }
}
