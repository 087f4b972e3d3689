using MyGeometry;

namespace SmartArrangement
{
    /// <summary>
    /// component graph edge class. NOTE THIS: we have two kinds of edges.
    /// one is directed. another is not.
    /// </summary>
    public class ComponentGraphEdge
    {
        /// <summary>
        /// An edge between two graph nodes. Its direction flag does not affect equality.
        /// </summary>
        public ComponentEdgeType type = ComponentEdgeType.Contact;
        public int hostGraphIndex = -1;
        public ComponentGraphNode start = null;
        public ComponentGraphNode end = null;
        public bool directional = false;
        public double[] shape_distri = null; // shape_distri.

        public ComponentGraphEdge(ComponentGraphNode s, ComponentGraphNode t, bool direct)
		{
            this.start = s;
            this.end = t;
            this.directional = direct;
		}

        public override bool Equals(object obj)
        {
            ComponentGraphEdge e = obj as ComponentGraphEdge;
            if (e == null) return false;

            // Edges are equal if their endpoints match in either order, whatever their type or
            // direction. GetHashCode is not overridden to match.
            return (!(e.start != this.start || e.end != this.end)) || (e.end == this.start && e.start == this.end);
        }
    }

    

}
