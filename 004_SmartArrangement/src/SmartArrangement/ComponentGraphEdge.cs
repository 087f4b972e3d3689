namespace SmartArrangement
{
    /// <summary>
    /// Edge between two connected nodes in the component graph.
    /// 
    /// @currently an edge implies a contact and a vertex maps to a component (mesh).
    /// A contact maps to a list of contact slots that connects start and end component
    /// </summary>
    public class ComponentGraphEdge
    {
        public ComponentGraphNode start;
        public ComponentGraphNode end;
        public ComponentEdgeType type = ComponentEdgeType.Contact;
        /// <summary>
        /// whether this edge has direction, i.e., whether there is a support relationship indicated by the edge
        /// </summary>
        public bool directional;
        // index of its hosting graph
        public int hostGraphIndex = -1;
        public double[] shape_distri;

        public ComponentGraphEdge(ComponentGraphNode s, ComponentGraphNode t, bool direct)
        {
            start = s;
            end = t;
            directional = direct;
        }

        // For undirected graph only
        public override bool Equals(object obj)
        {
            ComponentGraphEdge the_other = obj as ComponentGraphEdge;
            return (the_other.start == start && the_other.end == end)
                || (the_other.end == start && the_other.start == end);
        }

    }
}
