/*
 * Light graph types whose nodes wrap component graph nodes with a 2D position and colour, whose
 * edges link two such nodes, and whose container keeps the lists it is given without copying.
 */
using System.Collections.Generic;

using Emgu.CV.Structure;
using Emgu.CV;
using MyGeometry;

namespace SmartArrangement
{
    /// <summary>
    /// graph for partial graph matching
    /// </summary>
    public class VisGraph
    {
        public List<VisGraphNode> nodes;
        public List<VisGraphEdge> edges;
        public VisGraph(List<VisGraphNode> _nodes, List<VisGraphEdge> _edges)
        { nodes = _nodes; edges = _edges; }
    }

    public class VisGraphNode
    {
        public System.Drawing.Color color = System.Drawing.Color.DarkGray; public Vector2d pos;  public Vector2d oldpos;
        public ComponentGraphNode gnode;
        /// <summary>
        /// pos and oldpos both start at the given point; color defaults to DarkGray.
        /// </summary>
        public VisGraphNode(ComponentGraphNode _node, Vector2d ps)
        { gnode = _node; oldpos = pos = ps; }
    }

    public class VisGraphEdge
    {
        public byte gray;
        public VisGraphNode start; public VisGraphNode end;
        public VisGraphEdge(VisGraphNode s, VisGraphNode t)
        { start = s; end = t; }
    }
}
