/*
 * Builds a graph whose nodes are mesh components and whose edges join components with intersecting
 * bounding boxes, then searches it for pairs of similar subgraphs that could replace each other.
 * Construction runs through the component constructor and FormGraph; edge adjacency is then filled
 * by CompleteAdjEdgesByCycles, BuildDualGraph, AddDummyEdgesBydistance or AddIsoAdjEdges, and
 * CalculateNodeLvelByDirections gives nodes and edges a height level. SearchMatchingsubgraphs
 * finds pairs of edge cuts whose sides match by node types, face directions and levels, and leaves
 * them pairwise in equSubgraphs and equCutpairs. Most methods look nodes up by nodeIdx and edges
 * by edgeIdx, so both must equal list positions, which AssignIndex and SetNodeIndex restore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry; using Accord.Statistics;

namespace ShapeGraph
{
    /// <summary>
    /// Clone gives a new graph with its own nodes, edges, components, mesh and face cycles; search
    /// results, dual edges and edge type buckets are left out of the copy.
    /// </summary>
    public class ModelGraph : ICloneable
    {
        // mesh data
        public string classname = "";
        /// <summary>
        /// Checked by substring in SearchMatchingsubgraphs, which takes the type-bucket search when
        /// it contains "race" or "pentagon", and in Filtersoultions, which lifts the side-size
        /// limit when it contains "playground" or "pentagon".
        /// </summary>
        public string meshfile = "";
        public string objfilename = "";

        // graph properties
        public int graphIndex = -1;
        /// <summary>
        /// Selects behavior in several methods: 0 takes the one-ring path in AddDummyEdges, 9
        /// lowers the vertex share needed to merge cycles in GetCycles from 0.8 to 0.2, and
        /// ModelType.MT_LAMP fixes the projection axes in OrderEdges to x and z.
        /// </summary>
        public int modelType = -1;

        public double ground_touch_ycoord = 0;

        public Mesh mesh = null;
        /// <summary>
        /// Snapshot made by MakeSelfCopy; ResetGraph reads it and needs it set first.
        /// </summary>
        public ModelGraph originalGraph = null;

        /// <summary>
        /// Kept parallel to graphNodes: FindEdges tests meshComponents[i] but links graphNodes[i],
        /// and SetNodePositions yields one nodePos entry per component in this order.
        /// </summary>
        public List<MeshComponent> meshComponents = null;
        public List<MeshComponent> metaComponents = null;

        // analysis parameters
        public double contactThreshold = 0;
        public double flipLimit = double.MinValue;

        // graph structure
        public int nodeCount = 0;
        /// <summary>
        /// Each node's nodeIdx must equal its position here, since Clone, ResetGraph,
        /// GetAllAccessibleNodes and DFSCycle look nodes up or index arrays by nodeIdx.
        /// </summary>
        public List<ModelGraphNode> graphNodes = new List<ModelGraphNode>();
        /// <summary>
        /// An edge's edgeIdx must equal its position, since Clone rebuilds face cycles through
        /// graphEdges[edgeIdx] and the cut search indexes its label arrays, sized by edge count,
        /// with edgeIdx. Dummy edges from AddDummyEdges are appended with edgeIdx set to the count
        /// at that moment, which keeps the rule.
        /// </summary>
        public List<ModelGraphEdge> graphEdges = new List<ModelGraphEdge>();
        /// <summary>
        /// Screen positions, one per mesh component, written by SetNodePositions and copied by
        /// Clone and ResetGraph.
        /// </summary>
        public List<Vector2d> nodePos = new List<Vector2d>();
        public List<List<Tuple<int, int>>> neighborDirs = new List<List<Tuple<int, int>>>();
        /// <summary>
        /// Groups found by ExtractEquNodes: each inner list holds at least two single-node
        /// subgraphs that roughly match its first one.
        /// </summary>
        public List<List<Subgraph>> inModelSubgraphs = new List<List<Subgraph>>();
        /// <summary>
        /// One empty list per node type, created by InitModelGraph.
        /// </summary>
        public List<List<ModelGraphNode>> nodesByType = null;
        /// <summary>
        /// One bucket per unordered pair of node types, indexed by EdgeMap, holding positions in
        /// graphEdges.
        /// </summary>
        public List<List<int>> edgePairs = null;
        /// <summary>
        /// When set, MakeSelfCopy copies it into the snapshot with fresh nodes that carry only
        /// index, type and name.
        /// </summary>
        public List<List<Subgraph>> replaceableSubgraphs = null;
        public List<int> preGroupTypes = new List<int>();
        public List<ModelGraphNode> activeNodes = null;
        /// <summary>
        /// Half-edges built by BuildDualGraph, two per graph edge, stored in creation order so a
        /// half-edge's edgeID equals its position here.
        /// </summary>
        public List<DualEdge> dualEdges = null;
        /// <summary>
        /// Parallel to equSubgraphs: slot i holds the cut edges of equSubgraphs[i], and the two
        /// sides of solution k sit at slots 2k and 2k+1. Removesolution removes from both lists so
        /// they stay aligned.
        /// </summary>
        public List<List<ModelGraphEdge>> equCutpairs = null;
        public List<Subgraph> equSubgraphs = null;
        public List<Subgraph> inModelReplaceableSubgraphs = null;
        public double[] widheig = new double[2];
        public double[] oldwidheig = new double[2];
        public List<Subgraph> reflectiveSubgraphs = null;
        /// <summary>
        /// Cycles found by GetCycles and stored by CompleteAdjEdgesByCycles; an edge's cycleIndices
        /// hold positions in this list, and Clone rebuilds it node by node and edge by edge.
        /// </summary>
        public List<Face> faceCycles = null;
        /// <summary>
        /// Highest node level seen by CalculateNodeLvelByDirections, which raises it without
        /// resetting it first, so repeated calls keep the largest value of any call.
        /// </summary>
        public int maxLevel = -1;

        // temp variables
        private int minPrime = -1;
        /// <summary>
        /// Maps each edge to the code max(type)·minPrime + min(type) built in CollectEdgeMap, where
        /// minPrime is the prime base chosen there.
        /// </summary>
        private Dictionary<ModelGraphEdge, int> edgeMap = null;
        /// <summary>
        /// Buckets of edges indexed by that code; slots for codes no edge has stay null.
        /// </summary>
        private List<ModelGraphEdge>[] edgeClass = null;
        /// <summary>
        /// The distinct codes in ascending order, so the type-bucket search visits only filled
        /// buckets.
        /// </summary>
        private List<int> edgeMapRealIndices = null;

        /// <summary>
        /// State of DFSCycle: nodes on the current path, the tree of explored paths for the current
        /// root, and the cycles found across all roots.
        /// </summary>
        private bool[] nodeVisited = null;
        private List<TreeNode> nodePropogationTree = null;
        private List<Face> cycles = null;

        /// <summary>
        /// Candidate cut pairs from DFSMatchedCutWithLevel; entry i of the a list pairs with entry
        /// i of the b list, and the dedupe step removes from both at the same index.
        /// </summary>
        private List<List<ModelGraphEdge>> aEquCutPairs = null;
        private List<List<ModelGraphEdge>> bEquCutPairs = null;
        /// <summary>
        /// Edges on the current matched routes; DFSMatchedCutWithLevel appends before recursing and
        /// removes after, and copies them whenever it records a candidate.
        /// </summary>
        private List<ModelGraphEdge> a_route;
        private List<ModelGraphEdge> b_route;
        /// <summary>
        /// Marks edges already claimed on each route, indexed by edgeIdx and cleared for every new
        /// start pair.
        /// </summary>
        private bool[] a_labeled = null;
        private bool[] b_labeled = null;

        /// <summary>
        /// A route with fewer edges than this is not recorded as a cut; with 1, any nonempty route
        /// qualifies.
        /// </summary>
        public int minmumCutedges = 1; 

        /// <summary>
        /// Leaves nodesByType, meshComponents and the other null fields unset; Clone calls
        /// InitModelGraph itself after using this constructor.
        /// </summary>
        public ModelGraph()
        {
        }

        /// <summary>
        /// Makes one node per component in list order, with nodeIdx equal to position and node type
        /// -1, and links each component back to its node. graphIndex is still -1 from its field
        /// initializer here, so the nodes carry that value; no edges exist until FormGraph runs.
        /// </summary>
        public ModelGraph(List<MeshComponent> mcs)
        {
            this.InitModelGraph();
            int nodeIdx = 0;
            this.meshComponents = new List<MeshComponent>();
            this.graphNodes = new List<ModelGraphNode>();
            foreach (MeshComponent mc in mcs)
            {
                this.meshComponents.Add(mc);
                ModelGraphNode node = new ModelGraphNode(mc, this.graphIndex, nodeIdx++, -1); ;
                mc.graphNode = node;
                node.name = mc.name.Clone() as string;
                this.graphNodes.Add(node);
            }

            this.nodeCount = mcs.Count;
        }

        /// <summary>
        /// Resets only the 2D positions, neighbor directions and per-type node lists; nodes, edges
        /// and search results are left as they are.
        /// </summary>
        public void InitModelGraph()
        {
            this.nodePos = new List<Vector2d>();
            this.neighborDirs = new List<List<Tuple<int, int>>>();

            this.nodesByType = new List<List<ModelGraphNode>>();
            for (int i = 0; i < MaxNumberNodeType.MAXNODETYPE; i++)
            {
                List<ModelGraphNode> innode = new List<ModelGraphNode>();
                this.nodesByType.Add(innode);
            }
        }

        // form type/node/edge arrays
        public void FormGraph()
        {
            // Order matters: nodeCount must be set before FindEdges, which loops over it, and
            // per-node edge ordering runs last so each node sees all its edges. ConstructEdgeArray
            // needs every node type inside 0..MAXNODETYPE-1, so node types must be assigned before
            // this call.
            this.nodeCount = this.graphNodes.Count;
            // Find Edges
            this.FindEdges();
            // Edge/Index Array
            this.ConstructEdgeArray();
            foreach (ModelGraphNode node in this.graphNodes)
                node.OrderEdges(0);
        }

        /// <summary>
        /// Tests every unordered pair of components once, so n components cost n(n-1)/2
        /// bounding-box tests, and creates one edge per intersecting pair with edgeIdx equal to its
        /// position. With three components where only A–B and B–C intersect, the edges are 0:(A,B)
        /// and 1:(B,C).
        /// </summary>
        public void FindEdges()
        {
            this.graphEdges = new List<ModelGraphEdge>();
            int edgeIdx = 0;
            for (int i = 0; i < this.nodeCount - 1; i++)
            {
                int j = i + 1;
                while (j < this.nodeCount)
                {
                    MeshComponent comp1 = this.meshComponents[i];
                    MeshComponent comp2 = this.meshComponents[j];
                    int intersected = comp1.boundingBox.IntersectPoly(comp2.boundingBox);
                    // Any nonzero result counts as contact; only 0 skips the pair.
                    if (intersected == 0) { ++j; continue; }
                    // The edge sits halfway between the two bounding-box centers.
                    Vector3d pos = (comp1.boundingBox.center.pos + comp2.boundingBox.center.pos) / 2.0;
                    ModelGraphEdge gEdge = new ModelGraphEdge(pos, this.graphIndex, edgeIdx++);
                    gEdge.AddConnectingNode(this.graphNodes[i]);
                    gEdge.AddConnectingNode(this.graphNodes[j]);
                    this.graphEdges.Add(gEdge);                    
                    ++j;
                }
            }
        }

        public void ConstructEdgeArray()
        {
            // Count of unordered type pairs including a type with itself, T(T+1)/2: 10 buckets for
            // T = 4.
            int typeDim = MaxNumberNodeType.MAXNODETYPE * (MaxNumberNodeType.MAXNODETYPE + 1) / 2;
            int stepSize = MaxNumberNodeType.MAXNODETYPE;
            this.edgePairs = new List<List<int>>();
            for (int i = 0; i < typeDim; i++)
            {
                List<int> innner = new List<int>();
                this.edgePairs.Add(innner);
            }
            for (int i = 0; i < this.graphEdges.Count; i++)
            {
                int index = this.EdgeMap(this.graphEdges[i]);
                this.edgePairs[index].Add(i);
            }
        }

        /// <summary>
        /// Maps an unordered pair of node types to a row-major index into the upper triangle of a
        /// T×T table, after swapping so type1 ≤ type2. With T = 4, (0,0)→0, (0,3)→3, (1,1)→4,
        /// (1,2)→5, (2,2)→7 and (3,3)→9, so indices run 0..T(T+1)/2−1 as ConstructEdgeArray
        /// expects, and endpoint order does not matter.
        /// </summary>
        public int EdgeMap(ModelGraphEdge e)
        {
            int i = -1;
            int j = MaxNumberNodeType.MAXNODETYPE;
            int node1 = e.conntectingNodes[0].nodeIdx;
            int node2 = e.conntectingNodes[1].nodeIdx;
            int type1 = e.conntectingNodes[0].nodeType, type2 = e.conntectingNodes[1].nodeType;
            if (type2 < type1)
            {
                int tmp = type1;
                type1 = type2;
                type2 = tmp;
            }
            i = j * type1 - type1 * (type1 - 1) / 2 + type2 - type1;
            return i;
        }

        /// <summary>
        /// Makes two edges adjacent when they share an endpoint, replacing all earlier adjacency,
        /// so cycle-based, dual-graph or dummy links are dropped.
        /// </summary>
        public void CollectNeighborEdges()
        {
            foreach (ModelGraphEdge e in this.graphEdges)
                e.adjEdges = new List<ModelGraphEdge>();
            foreach (ModelGraphNode node in this.graphNodes)
            {
                int numEdges = node.edges.Count;
                for (int i = 0; i < numEdges - 1; i++)
                {
                    ModelGraphEdge si = node.edges[i];
                    for (int j = i + 1; j < numEdges; j++)
                    {
                        ModelGraphEdge sj = node.edges[j];
                        // Two edges sharing both endpoints would otherwise be paired at each of
                        // their nodes; the check keeps one link.
                        if (si.adjEdges.Contains(sj) == true) continue;
                        si.adjEdges.Add(sj);
                        sj.adjEdges.Add(si);
                    }
                }
            }
        }

        // equivalent spins
        public void ExtractEquNodes()
        {
            // Greedy grouping: each node not yet grouped seeds a group, and later ungrouped nodes
            // join when their one-node subgraph roughly matches the seed's, compared only with the
            // seed, not with other members. Only groups of two or more are kept, appended to
            // inModelSubgraphs without clearing it first. Each comparison builds edge lists by
            // scanning all edges, so the cost grows with nodes squared times edges.
            bool[] visited = new bool[this.nodeCount];
            for (int i = 0; i < this.nodeCount; ++i)
                visited[i] = false;

            int startNodeIndex = 0;
            while (startNodeIndex < this.nodeCount)
            {
                if (visited[startNodeIndex] == true) { ++startNodeIndex; continue; }
                List<ModelGraphNode> si_spin = new List<ModelGraphNode>(); si_spin.Add(this.graphNodes[startNodeIndex]);
                List<ModelGraphEdge> outgoing = this.GetOutgoingEdges(si_spin);
                List<ModelGraphEdge> ingoing = this.GetIngoingEdges(si_spin);
                Subgraph sub = new Subgraph(this.graphIndex, si_spin, outgoing, ingoing);
                List<Subgraph> eqPairs = new List<Subgraph>(); eqPairs.Add(sub);
                for (int sj = startNodeIndex + 1; sj < this.nodeCount; ++sj)
                {
                    if (visited[sj] == true) continue;
                    List<ModelGraphNode> sj_spin = new List<ModelGraphNode>(); sj_spin.Add(this.graphNodes[sj]);
                    List<ModelGraphEdge> outgoing_sj = this.GetOutgoingEdges(sj_spin);
                    List<ModelGraphEdge> ingoing_sj = this.GetIngoingEdges(sj_spin);
                    var sj_comps = new List<MeshComponent>();
                    sj_comps.Add(this.meshComponents[sj]);
                    Subgraph subj = new Subgraph(this.graphIndex, sj_spin, outgoing_sj, ingoing_sj);
                    if (sub.IsRoughlyMatched(subj))
                    {
                        eqPairs.Add(subj);
                        visited[sj] = true;
                    }
                }
                // The seed is marked after its scan; members were marked as they joined, so no
                // node starts or joins a second group.
                visited[startNodeIndex] = true;
                if (eqPairs.Count > 1)
                {
                    this.inModelSubgraphs.Add(eqPairs);
                }
                ++startNodeIndex;
            }
        }

        /// <summary>
        /// Wraps a node set as a subgraph together with its boundary edges and inner edges.
        /// </summary>
        public Subgraph GetSubgraph(List<ModelGraphNode> nodeSets)
        {
            Subgraph sub;
            List<ModelGraphEdge> outgoing = this.GetOutgoingEdges(nodeSets);
            List<ModelGraphEdge> ingoing = this.GetIngoingEdges(nodeSets);
            sub = new Subgraph(this.graphIndex, nodeSets, outgoing, ingoing);
            return sub;
        }

        // computing outgoing/ingoing edges for subgraph nodesets
        public List<ModelGraphEdge> GetOutgoingEdges(List<ModelGraphNode> nodeSets)
        {
            // Collects the non-dummy edges with exactly one endpoint in the set, in graphEdges
            // order; List.Contains makes each test linear in the set size. In the path A–B–C, set
            // {B} gives both edges and set {A,B} gives only B–C.
            List<ModelGraphEdge> outgoingEdges = new List<ModelGraphEdge>();
            for (int ei = 0; ei < this.graphEdges.Count; ++ei)
            {
                if (this.graphEdges[ei].isDummyEdge) continue;
                ModelGraphNode node0 = this.graphEdges[ei].conntectingNodes[0],
                    node1 = this.graphEdges[ei].conntectingNodes[1];
                int nodeType0 = node0.nodeType, nodeType1 = node1.nodeType;
                if (nodeSets.Contains(node0) == true && nodeSets.Contains(node1) == false ||
                    nodeSets.Contains(node1) == true && nodeSets.Contains(node0) == false)
                    outgoingEdges.Add(this.graphEdges[ei]);
            }
            return outgoingEdges;
        }

        /// <summary>
        /// Non-dummy edges with both endpoints in the set; for {A,B} in the path A–B–C it returns
        /// only A–B.
        /// </summary>
        public List<ModelGraphEdge> GetIngoingEdges(List<ModelGraphNode> nodeSets)
        {
            List<ModelGraphEdge> ingoingEdges = new List<ModelGraphEdge>();
            for (int ei = 0; ei < this.graphEdges.Count; ++ei)
            {
                if (this.graphEdges[ei].isDummyEdge) continue;
                ModelGraphNode node0 = this.graphEdges[ei].conntectingNodes[0],
                    node1 = this.graphEdges[ei].conntectingNodes[1];
                if (nodeSets.Contains(node0) == true && nodeSets.Contains(node1) == true)
                    ingoingEdges.Add(this.graphEdges[ei]);
            }
            return ingoingEdges;
        }

        /// <summary>
        /// Adds every outside node whose neighbors all lie in the original set, such as a leaf
        /// hanging off it; a node with no edges passes the test and is added too. Each test looks
        /// at nodeSets rather than the growing result, so no node is pulled in through another node
        /// added here.
        /// </summary>
        public List<ModelGraphNode> GetCompleteSubgraphNodeSets(List<ModelGraphNode> nodeSets)
        {
            List<ModelGraphNode> completeSet = new List<ModelGraphNode>();
            completeSet.AddRange(nodeSets);
            bool allConnected;
            foreach (ModelGraphNode mNode in this.graphNodes)
            {
                if (completeSet.Contains(mNode) == true) continue;
                allConnected = true;
                foreach (ModelGraphEdge e in mNode.edges)
                {
                    if ((e.conntectingNodes[0] == mNode && nodeSets.Contains(e.conntectingNodes[1]) == false) ||
                        (e.conntectingNodes[1] == mNode && nodeSets.Contains(e.conntectingNodes[0]) == false))
                    {
                        allConnected = false;
                        break;
                    }
                }
                if (allConnected) { completeSet.Add(mNode); }
            }
            return completeSet;
        }

        // get node positions in 2d
        public void SetNodePositions(int width, int height)
        {
            // Maps each component's bounding-box center x and y into a width×height box, then
            // mirrors both axes. With min x 0, max x 2 and width 200, a center at x = 0.5 scales
            // to 50 and is stored as 150. A mesh flat in x or y divides by zero and gives infinite
            // or NaN positions.
            Vector3d min = this.mesh.MinCoord(), max = this.mesh.MaxCoord();
            double xscale = width / (max.x - min.x);
            double zscale = height / (max.y - min.y);
            this.nodePos.Clear();
            foreach (MeshComponent mc in this.meshComponents)
            {
                Point3 center = mc.boundingBox.center;
                Vector2d pos2 = new Vector2d(center.pos.x, center.pos.y);
                pos2 = new Vector2d(xscale * (pos2.x - min.x), zscale * (pos2.y - min.y));
                pos2 = new Vector2d(width - pos2.x, height - pos2.y);
                this.nodePos.Add(pos2);
            }
        }


        // clone function
        public object Clone()
        {
            // Copies nodes with cloned components, keeping nodeIdx and type, then rebuilds edges
            // by finding endpoints through nodeIdx, so nodeIdx must equal list position. Face
            // cycles are rebuilt the same way through edgeIdx and refill each new edge's
            // cycleIndices. Edge adjacency is recomputed from shared endpoints only, so cycle,
            // dual-graph and distance links are not carried over.
            ModelGraph newgraph = new ModelGraph();
            newgraph.InitModelGraph();
            newgraph.graphNodes = new List<ModelGraphNode>();
            newgraph.meshComponents = new List<MeshComponent>();
            newgraph.objfilename = this.objfilename.Clone() as string;
            foreach (ModelGraphNode node in this.graphNodes)
            {
                ModelGraphNode oldNode = node;
                MeshComponent mc = oldNode.meshComponent.Clone() as MeshComponent;
                newgraph.meshComponents.Add(mc);
                // The copied component is colored by its node's type.
                mc.colorIdx = oldNode.nodeType;
                ModelGraphNode newNode = new ModelGraphNode(mc, this.graphIndex, oldNode.nodeIdx, oldNode.nodeType);
                newNode.pos3D = oldNode.pos3D;
                newNode.name = oldNode.name.Clone() as string;
                mc.graphNode = newNode;
                newNode.level = oldNode.level;
                newNode.isgroundcontact = oldNode.isgroundcontact;
                newgraph.graphNodes.Add(newNode);
            }

            newgraph.modelType = this.modelType;
            newgraph.classname = (this.classname.Substring(0));
            newgraph.meshfile = this.meshfile.Clone() as string;
            newgraph.graphIndex = this.graphIndex;
            newgraph.mesh = new Mesh(this.mesh);
            newgraph.objfilename = this.objfilename.Clone() as string;

            newgraph.graphEdges = new List<ModelGraphEdge>();
            for (int i = 0; i < this.graphEdges.Count; i++)
            {
                int n1Index = this.graphEdges[i].conntectingNodes[0].nodeIdx, n2Index = this.graphEdges[i].conntectingNodes[1].nodeIdx;
                // The source edgeIdx is kept so the face-cycle rebuild below can use it as a
                // position in the new edge list.
                ModelGraphEdge edge = new ModelGraphEdge(this.graphEdges[i].pos, newgraph.graphIndex, this.graphEdges[i].edgeIdx);
                edge.AddConnectingNode(newgraph.graphNodes[n1Index]);
                edge.AddConnectingNode(newgraph.graphNodes[n2Index]);
                edge.faceIndex[0] = this.graphEdges[i].faceIndex[0];
                edge.faceIndex[1] = this.graphEdges[i].faceIndex[1];
                edge.support = this.graphEdges[i].support;
                edge.level = this.graphEdges[i].level;
                // Starts empty so it lists only the cycles copied below.
                edge.cycleIndices = new List<int>();
                newgraph.graphEdges.Add(edge);
            }

            newgraph.faceCycles = new List<Face>();
            if (this.faceCycles != null)
            {
                int cindex = 0;
                foreach (Face cycle in this.faceCycles)
                {
                    Face newCycle = new Face();
                    foreach (ModelGraphNode node2 in cycle.vertices)
                    {
                        ModelGraphNode oldNode = node2;
                        int nodeIndex = oldNode.nodeIdx;
                        newCycle.vertices.Add(newgraph.graphNodes[nodeIndex]);
                    }
                    foreach (ModelGraphEdge edge2 in cycle.edges)
                    {
                        int edgeIndex = edge2.edgeIdx;
                        newCycle.edges.Add(newgraph.graphEdges[edgeIndex]);
                        newgraph.graphEdges[edgeIndex].cycleIndices.Add(cindex);
                    }
                    newgraph.faceCycles.Add(newCycle);
                    cindex++;
                }
            }

            // The new nodes' edges are ordered once all copied edges exist.
            foreach (ModelGraphNode node3 in newgraph.graphNodes)
            {
                ModelGraphNode oldNode = node3;
                oldNode.OrderEdges(0);
            }

            newgraph.CollectNeighborEdges();
            newgraph.nodeCount = this.nodeCount;
            newgraph.graphIndex = this.graphIndex;
            newgraph.preGroupTypes = new List<int>();
            newgraph.preGroupTypes.AddRange(this.preGroupTypes);
            newgraph.nodePos = new List<Vector2d>();
            newgraph.nodePos.AddRange(this.nodePos);
            return newgraph;
        }

        public void MakeSelfCopy()
        {
            // The snapshot comes from Clone, with its own nodes and components; the subgraph lists
            // are copied by hand below because Clone leaves them out.
            this.originalGraph = this.Clone() as ModelGraph;
            if (this.replaceableSubgraphs != null)
            {
                this.originalGraph.replaceableSubgraphs = new List<List<Subgraph>>();
                foreach (List<Subgraph> subs in this.replaceableSubgraphs)
                {
                    List<Subgraph> newSubs = new List<Subgraph>();
                    foreach (Subgraph sub in subs)
                    {
                        Subgraph oldSub = sub;
                        // Each copy keeps only the graph index and node set, and every node in it
                        // is a fresh node with no mesh component, identified only by index, type
                        // and name, so these sets share no node objects with either graph.
                        Subgraph newSub = new Subgraph();
                        newSub.graphIdx = oldSub.graphIdx;
                        newSub.nodeSets = new List<ModelGraphNode>();
                        foreach (ModelGraphNode node in oldSub.nodeSets)
                        {
                            ModelGraphNode oldnode = node;
                            ModelGraphNode newnode = new ModelGraphNode(null, oldnode.graphIdx, oldnode.nodeIdx, oldnode.nodeType);
                            newnode.name = oldnode.name;
                            newSub.nodeSets.Add(newnode);
                        }
                        newSubs.Add(newSub);
                    }
                    this.originalGraph.replaceableSubgraphs.Add(newSubs);
                }
            }

            if (this.inModelReplaceableSubgraphs != null)
            {
                this.originalGraph.inModelReplaceableSubgraphs = new List<Subgraph>();
                foreach (Subgraph sub in this.inModelReplaceableSubgraphs)
                {
                    Subgraph oldSub = sub;
                    Subgraph newSub = new Subgraph();
                    newSub.graphIdx = oldSub.graphIdx;
                    newSub.nodeSets = new List<ModelGraphNode>();
                    foreach (ModelGraphNode node in oldSub.nodeSets)
                    {
                        ModelGraphNode oldnode = node;
                        // Unlike the list above, these node copies carry no name.
                        ModelGraphNode newnode = new ModelGraphNode(null, oldnode.graphIdx, oldnode.nodeIdx, oldnode.nodeType);
                        newSub.nodeSets.Add(newnode);
                    }
                    
                    this.originalGraph.inModelReplaceableSubgraphs.Add(newSub);
                }
            }
        }

        public void ResetGraph()
        {
            // Rebuilds nodes, edges and mesh from the snapshot, numbering nodes 0.. in snapshot
            // order and giving each edge its position as edgeIdx; endpoints are found through the
            // snapshot's nodeIdx, which Clone kept equal to position. Edge faceIndex, support and
            // level, node levels and ground flags, edge ordering, adjacency and face cycles are
            // not restored here.
            this.InitModelGraph();

            int nodeIdx = 0;
            this.graphNodes = new List<ModelGraphNode>();
            this.meshComponents = new List<MeshComponent>();
            foreach (ModelGraphNode node in this.originalGraph.graphNodes)
            {
                MeshComponent mc = node.meshComponent.Clone() as MeshComponent;
                this.meshComponents.Add(mc);
                mc.colorIdx = node.nodeType;
                ModelGraphNode newNode = new ModelGraphNode(mc, this.graphIndex, nodeIdx++, node.nodeType);
                mc.graphNode = newNode;
                newNode.name = node.name.Clone() as string;
                this.graphNodes.Add(newNode);
            }

            this.mesh = new Mesh(this.originalGraph.mesh);

            this.graphEdges = new List<ModelGraphEdge>();
            for (int i = 0; i < this.originalGraph.graphEdges.Count; i++)
            {
                int n1Index = this.originalGraph.graphEdges[i].conntectingNodes[0].nodeIdx, n2Index = this.originalGraph.graphEdges[i].conntectingNodes[1].nodeIdx;
                // Edges take the snapshot's graph index while nodes take this graph's.
                ModelGraphEdge edge = new ModelGraphEdge(this.originalGraph.graphEdges[i].pos, this.originalGraph.graphIndex, i);
                edge.AddConnectingNode(this.graphNodes[n1Index]);
                edge.AddConnectingNode(this.graphNodes[n2Index]);
                this.graphEdges.Add(edge);
            }
            this.nodeCount = originalGraph.nodeCount;
            this.preGroupTypes = new List<int>();
            this.preGroupTypes.AddRange(this.originalGraph.preGroupTypes);
            this.nodePos = new List<Vector2d>();
            this.nodePos.AddRange(this.originalGraph.nodePos);
        }

        public void AddEdge(ModelGraphEdge e)
        {
            // Adds by reference only when not present; it neither attaches the edge to its nodes
            // nor sets its edgeIdx.
            if (graphEdges == null) graphEdges = new List<ModelGraphEdge>();
            if (graphEdges.Contains(e) == false) { graphEdges.Add(e); }
        }

        public void AddDummyEdges()
        {
            // With modelType 0, adjacency is cleared and each node's one-ring traversal is run;
            // any other value takes the dual-graph path that links boundary nodes with dummy
            // edges.
            if (this.modelType == 0)
            {
                foreach (ModelGraphEdge e in this.graphEdges)
                    e.adjEdges = new List<ModelGraphEdge>();
                foreach (ModelGraphNode node in this.graphNodes)
                {
                    List<ModelGraphEdge> embed1Ring = node.OneRingTraversal(false);
                }
            }
            else
            {
                // Walks face loops of the dual graph and keeps the first loop with more than six
                // half-edges; if none has that many, nodeSet holds the last loop walked. A
                // triangle loop gives three half-edges: the start plus the two added before the
                // walk reaches the start node again.
                this.BuildDualGraph(1);
                List<ModelGraphNode> nodeSet = new List<ModelGraphNode>();
                List<DualEdge> dEdgeSet = new List<DualEdge>();
                for (int i = 0; i < this.dualEdges.Count; i++)
                {
                    DualEdge de = dualEdges[i];
                    ModelGraphNode beginNode = de.fromNode;
                    DualEdge nextEdge = de.nextEdge;
                    dEdgeSet = new List<DualEdge>();
                    dEdgeSet.Add(de);
                    nodeSet = new List<ModelGraphNode>();
                    nodeSet.Add(de.fromNode);
                    nodeSet.Add(de.toNode);
                    while (true)
                    {
                        dEdgeSet.Add(nextEdge);                        
                        if(nodeSet.Contains(nextEdge.toNode) == false)
                            nodeSet.Add(nextEdge.toNode);
                        if (nextEdge.toNode == beginNode) { break; }
                        nextEdge = nextEdge.nextEdge;
                    }
                    if (dEdgeSet.Count > 6) { break; }
                }
                // Bounding box of the components on that loop.
                Vector3d localMax = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
                Vector3d localMin = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
                foreach (ModelGraphNode node in nodeSet)
                {
                    ModelGraphNode node0 = node;
                    localMax = Vector3d.Max(localMax, node0.meshComponent.MaxCoord());
                    localMin = Vector3d.Min(localMin, node0.meshComponent.MinCoord());
                }
                List<ModelGraphNode> ymaxList = new List<ModelGraphNode>();
                List<ModelGraphNode> yminList = new List<ModelGraphNode>();
                List<ModelGraphNode> xminList = new List<ModelGraphNode>();
                List<ModelGraphNode> xmaxList = new List<ModelGraphNode>();
                // Band width is one sixth of the extent. With x from 0 to 12 the band is 2, so a
                // component whose max x is 10.5 joins xmaxList; the y bands use the y extent the
                // same way.
                double range_y = (localMax.x - localMin.x) / 6;
                double range_z = (localMax.y - localMin.y) / 6;
                foreach (ModelGraphNode node in nodeSet)
                {
                    ModelGraphNode node0 = node;
                    if (Math.Abs(node0.meshComponent.MaxCoord().x - localMax.x) < range_y)
                    {
                        xmaxList.Add(node0);
                    }
                    if (Math.Abs(node0.meshComponent.MaxCoord().y - localMax.y) < range_z)
                    {
                        ymaxList.Add(node0);
                    }
                    if (Math.Abs(node0.meshComponent.MinCoord().x - localMin.x) < range_y)
                    {
                        xminList.Add(node0);
                    }
                    if (Math.Abs(node0.meshComponent.MinCoord().y - localMin.y) < range_z)
                    {
                        yminList.Add(node0);
                    }
                }
                List<List<ModelGraphNode>> withinBandNodes = new List<List<ModelGraphNode>>();
                withinBandNodes.Add(ymaxList);
                withinBandNodes.Add(yminList);
                // Inside the max-y and min-y bands, the component with the smallest min x also
                // joins xminList and the one with the largest max x joins xmaxList. The inner scan
                // reaches the end only when no other band member lies strictly further out.
                for (int o = 0; o < 2; o++)
                {
                    for (int n = 0; n < withinBandNodes[o].Count; n++)
                    {
                        int m = 0;
                        for (; m < withinBandNodes[o].Count; m++)
                        {
                            if (n == m) { continue; }                           
                            else if(withinBandNodes[o][m].meshComponent.MinCoord().x < withinBandNodes[o][n].meshComponent.MinCoord().x) { 
                                break; }
                        }
                        if (m >= withinBandNodes[o].Count)
                        {
                            if (!xminList.Contains(withinBandNodes[o][n]))
                                xminList.Add(withinBandNodes[o][n]);
                        }
                        for (m = 0; m < withinBandNodes[o].Count; m++)
                        {
                            if (n == m) { continue; }
                            else if (withinBandNodes[o][m].meshComponent.MaxCoord().x > withinBandNodes[o][n].meshComponent.MaxCoord().x) { break; }
                        }
                        if (m >= withinBandNodes[o].Count)
                        {
                            if (!xmaxList.Contains(withinBandNodes[o][n]))
                                xmaxList.Add(withinBandNodes[o][n]);
                        }
                    }
                }
                // The four side lists are processed in the order max y, min x, min y, max x; a
                // node in two lists is handled in each.
                List<List<ModelGraphNode>> offsetNodes = new List<List<ModelGraphNode>>();
                offsetNodes.Add(ymaxList);
                offsetNodes.Add(xminList);
                offsetNodes.Add(yminList);
                offsetNodes.Add(xmaxList);
                List<ModelGraphEdge> selectedEedge = new List<ModelGraphEdge>();
                for (int s = 0; s < 4; s++)
                {
                    for (int n = 0; n < offsetNodes[s].Count; n++)
                    {
                        ModelGraphNode uNode = offsetNodes[s][n];
                        int old_zij = -1;
                        List<ModelGraphEdge> shortestEdge = new List<ModelGraphEdge>();
                        // Collects u's non-dummy edges whose neighbor at the same position in
                        // adjNodes belongs to this side list and which no earlier node has
                        // selected.
                        for (int w = 0; w < uNode.edges.Count; w++)
                        {
                            if (uNode.edges[w].isDummyEdge) { continue; }                           
                            if (offsetNodes[s].Contains(uNode.adjNodes[w]))
                            {
                                old_zij = w;
                                if (!selectedEedge.Contains(uNode.edges[old_zij]))
                                {
                                    shortestEdge.Add(uNode.edges[old_zij]);
                                }                                
                            }
                        }
                        if (shortestEdge.Count == 0) { continue; }
                        else
                        {
                            for (int we = 0; we < shortestEdge.Count; we++)
                            {
                                ModelGraphEdge existEdge = shortestEdge[we];
                                // Each selected edge is linked to u's connections toward every
                                // other node on the same side: a new dummy edge when u and w are
                                // not yet neighbors, otherwise the existing edge to w.
                                selectedEedge.Add(existEdge);
                                for (int w = 0; w < offsetNodes[s].Count; w++)
                                {
                                    if (n == w) { continue; }
                                    ModelGraphNode wNode = offsetNodes[s][w];
                                    if (!uNode.adjNodes.Contains(wNode))
                                    {
                                        // The dummy edge sits at the midpoint of the two node
                                        // positions, is appended with edgeIdx equal to the current
                                        // count and starts adjacent only to the selected edge;
                                        // recording u and w as neighbors makes later passes take
                                        // the other branch for this pair.
                                        Vector3d pos = (uNode.pos3D + wNode.pos3D) / 2;
                                        ModelGraphEdge newEdge = new ModelGraphEdge(pos, this.graphIndex, this.graphEdges.Count);
                                        newEdge.isDummyEdge = true;
                                        newEdge.AddConnectingNode(uNode);
                                        newEdge.AddConnectingNode(wNode);
                                        uNode.adjNodes.Add(wNode); wNode.adjNodes.Add(uNode);
                                        this.graphEdges.Add(newEdge);
                                        existEdge.adjEdges.Add(newEdge);
                                        newEdge.adjEdges = new List<ModelGraphEdge>();
                                        newEdge.adjEdges.Add(existEdge);
                                    }
                                    else 
                                    {
                                        // Already neighbors: the edge found at w's position in u's
                                        // lists is made adjacent to the selected edge in both
                                        // directions.
                                        int idx = uNode.adjNodes.IndexOf(wNode);
                                        uNode.edges[idx].adjEdges.Add(existEdge);
                                        existEdge.adjEdges.Add(uNode.edges[idx]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds half-edges on the embedding given by each node's edge order and links edges that
        /// bound small faces. Each graph edge gets one half-edge at each endpoint, paired as
        /// inverses; a half-edge's next is the entry before its inverse in its toNode's list, so
        /// following next walks around a face. Faces of three or four half-edges make their graph
        /// edges mutually adjacent.
        /// </summary>
        public bool BuildDualGraph(int tag)
        {
            bool legalDualGraphBuilt = true;
            Vector3d viewAt = new Vector3d(0.0, 0.0, 1.0); // viewing direction
            List<Tuple<ModelGraphNode, ModelGraphNode>> visitedDirectEdges = new List<Tuple<ModelGraphNode, ModelGraphNode>>();
            List<DualEdge> visitedDualEdges = new List<DualEdge>(); this.dualEdges = new List<DualEdge>();
            int edgeID = 0;
            foreach (ModelGraphNode node1 in this.graphNodes)
            {
                ModelGraphNode node = node1;
                // Clears state from earlier runs: node half-edge lists, each edge's two half-edge
                // slots and its adjacency, which below is refilled only from small faces.
                node.dualEdges = null;
            }
            foreach (ModelGraphEdge e in this.graphEdges)
            {
                ModelGraphEdge edge = e;
                edge.dualEdges = new DualEdge[2];
                edge.adjEdges = new List<ModelGraphEdge>();
            }
            foreach (ModelGraphNode node1 in this.graphNodes)
            {
                ModelGraphNode node = node1;
                if (node.edges == null) continue;
                // Neighbor lists are rebuilt from each node's current edges.
                node.adjNodes = new List<ModelGraphNode>();
                foreach (ModelGraphEdge e in node.edges)
                {
                    ModelGraphEdge edge = e;
                    if (edge.conntectingNodes[0] == node)
                        node.adjNodes.Add(edge.conntectingNodes[1]);
                    else
                        node.adjNodes.Add(edge.conntectingNodes[0]);
                }
            }
            foreach (ModelGraphNode node1 in this.graphNodes)
            {
                ModelGraphNode node = node1;
                if (node.edges == null || node.edges.Count == 0) continue;
                // Edges are ordered before half-edges are made, since each node's half-edge list
                // follows this order and the next pointers depend on it.
                node.OrderEdges((ModelGraphNode)null, 4);
                node.dualEdges = new List<DualEdge>();

                for (int i = 0; i < node.edges.Count; i++)
                {
                    ModelGraphEdge edge = node.edges[i];
                    ModelGraphNode otherNode = null;
                    if (edge.conntectingNodes[0] == node)
                        otherNode = edge.conntectingNodes[1];
                    else
                        otherNode = edge.conntectingNodes[0];
                    // Below, each half-edge's inverse is looked up in its toNode's list, so the
                    // half-edge made here at node must have otherNode as its toNode.
                    DualEdge dEdge = new DualEdge(otherNode, node, null, null, null, edge);
                    // Tuple equality compares both nodes, and both orders are tried, so the second
                    // half-edge of an edge finds the first one registered and the two become
                    // inverses.
                    int index = visitedDirectEdges.IndexOf(new Tuple<ModelGraphNode, ModelGraphNode>(node, otherNode));

                    if (index == -1) index = visitedDirectEdges.IndexOf(new Tuple<ModelGraphNode, ModelGraphNode>(otherNode, node));
                    if (index != -1)
                    {
                        DualEdge dedge0 = visitedDualEdges[index];
                        dedge0.inverseEdge = dEdge;
                        dEdge.inverseEdge = dedge0;
                    }
                    else
                    {
                        visitedDirectEdges.Add(new Tuple<ModelGraphNode, ModelGraphNode>(node, otherNode));
                        visitedDualEdges.Add(dEdge);
                    }
                    dEdge.edgeID = edgeID++;
                    // Each edge has room for two half-edges; a third for the same edge prints a
                    // message and stops this node's loop.
                    if (edge.dualEdges[0] == null)
                        edge.dualEdges[0] = dEdge;
                    else if (edge.dualEdges[1] == null)
                        edge.dualEdges[1] = dEdge;
                    else
                    {
                        Program.OutputText("wrong dual-edge table!", true);
                        break;
                    }
                    dEdge.oneRingNeigs = new List<DualEdge>();
                    node.dualEdges.Add(dEdge);
                    this.dualEdges.Add(dEdge);
                }
            }

            foreach (DualEdge e in this.dualEdges)
            {
                DualEdge de = e;
                ModelGraphNode toNode = de.toNode;
                int idx = toNode.dualEdges.IndexOf(de.inverseEdge);
                if (idx == -1)
                {
                    Program.OutputText("wrong dual-edge table!", true);
                    break;
                }
                int numDedgesForToNode = toNode.dualEdges.Count;
                // next is the cyclic predecessor of the inverse: with three half-edges at toNode
                // and the inverse at index 0, (0 − 1 + 3) mod 3 = 2 picks the last entry.
                int prevEdgeIdx = (idx - 1 + numDedgesForToNode) % numDedgesForToNode;
                de.nextEdge = toNode.dualEdges[prevEdgeIdx];
                toNode.dualEdges[prevEdgeIdx].prevEdge = de;
            }

            // edgeID ended as the half-edge count, and each half-edge's edgeID is its position in
            // dualEdges, so it can index visited.
            bool[] visited = new bool[edgeID];
            bool[,] sameFace = new bool[edgeID, edgeID];

            for (int i = 0; i < edgeID; i++) visited[i] = false;
            for (int i = 0; i < edgeID; i++)
            {
                if (visited[i] == true) continue;
                DualEdge de = this.dualEdges[i];
                ModelGraphNode beginNode = de.fromNode;
                DualEdge nextEdge = de.nextEdge;
                visited[i] = true;
                List<DualEdge> visitedEdge = new List<DualEdge>();
                bool foundCycle = false;
                visitedEdge.Add(de);
                List<ModelGraphNode> visitedNode = new List<ModelGraphNode>();
                visitedNode.Add(de.fromNode);
                visitedNode.Add(de.toNode);
                // Follows next pointers, marking each half-edge so every face is walked once, and
                // stops at the first half-edge that ends at the start node.
                while (true)
                {
                    visitedEdge.Add(nextEdge);
                    if (visitedNode.Contains(nextEdge.toNode) == false)
                        visitedNode.Add(nextEdge.toNode);
                    visited[nextEdge.edgeID] = true;
                    if (nextEdge.toNode == beginNode)
                    {
                        foundCycle = true;
                        break;
                    }
                    nextEdge = nextEdge.nextEdge;
                }
                if (!foundCycle)
                {
                    continue;
                }
                // Faces with more than four half-edges are skipped; only triangles and quads link
                // their edges.
                if (visitedEdge.Count > 4)
                {
                    continue;
                }
                // All pairs on a small face become one-ring neighbors and their graph edges
                // adjacent; the Contains checks stop duplicates when two faces share a pair of
                // edges.
                for (int s = 0; s < visitedEdge.Count - 1; s++)
                {
                    for (int es = s + 1; es < visitedEdge.Count; es++)
                    {
                        visitedEdge[s].oneRingNeigs.Add(visitedEdge[es]);
                        visitedEdge[es].oneRingNeigs.Add(visitedEdge[s]);
                        if (!visitedEdge[s].edge.adjEdges.Contains(visitedEdge[es].edge))
                            visitedEdge[s].edge.adjEdges.Add(visitedEdge[es].edge);
                        if (!visitedEdge[es].edge.adjEdges.Contains(visitedEdge[s].edge))
                            visitedEdge[es].edge.adjEdges.Add(visitedEdge[s].edge);
                    }
                }
            }

            return legalDualGraphBuilt;
        }

        /// <summary>
        /// Renumbers nodes and edges by list position, restoring the index rule other methods rely
        /// on after insertions or removals.
        /// </summary>
        public void AssignIndex()
        {
            int count = 0;
            foreach (ModelGraphNode node in this.graphNodes)
                node.nodeIdx = count++;
            count = 0;
            foreach (ModelGraphEdge edge in this.graphEdges)
                edge.edgeIdx = count++;
        }

        /// <summary>
        /// Collects faces by a breadth-first search from each edge over directed slots: slot
        /// 2·edgeIdx means leaving an edge from its first endpoint and the next slot from its
        /// second, and edges at odd positions start in reverse. A face closes when the search
        /// returns to the start node, from a tree node at depth two or more, by an edge other than
        /// the start edge; the parent chain gives its vertices, faces under three vertices are
        /// dropped, and faces included in an earlier one are not added.
        /// </summary>
        public List<Face> GetAllFaces()
        {
            List<Face> spaceFaces = new List<Face>();
            int numEdges = this.graphEdges.Count;
            bool[] virtualTable = new bool[numEdges * 2];

            // Starts at every position of graphEdges, while virtualTable is indexed by
            // edgeIdx*2 (+1 for the reverse direction).
            for (int i = 0; i < numEdges; i++)
            {
                // expand edges:   (*) -> (0) -> (1) -> (2)
                ModelGraphEdge currentEdge = this.graphEdges[i];
                ModelGraphNode fromNode = currentEdge.conntectingNodes[0];
                ModelGraphNode toNode = currentEdge.conntectingNodes[1];
                if (i % 2 == 1) 
                {
                    fromNode = currentEdge.conntectingNodes[1];
                    toNode = currentEdge.conntectingNodes[0];
                }
                // Marks this start slot for all later searches, which then skip it as an expansion
                // step.
                virtualTable[i * 2] = true;
                // Slots reached in this search only, so one start explores each direction at most
                // once.
                bool[] currentVirutalTable = new bool[numEdges * 2];
                TreeNode root = new TreeNode(currentEdge.edgeIdx, i, null);
                List<TreeNode> leaves = new List<TreeNode>();
                leaves.Add(root);
                TreeNode rootCore = root;
                ModelGraphNode coreNode = fromNode;
                currentVirutalTable[i] = true;
                while (leaves.Count > 0)
                {
                    TreeNode curNode = leaves[0];
                    ModelGraphEdge curEdge = this.graphEdges[leaves[0].index];
                    int indexNew = leaves[0].eindex;
                    fromNode = curEdge.conntectingNodes[1];
                    if (curNode.eindex % 2 == 1)
                        fromNode = curEdge.conntectingNodes[0];
                    if (curNode.index == 15)
                        currentVirutalTable[indexNew] = true;
                    currentVirutalTable[indexNew] = true;
                    leaves.RemoveAt(0);
                    foreach (ModelGraphEdge e in fromNode.edges)
                    {
                        if (e == curEdge) continue;
                        if (e.edgeIdx == 3)
                        {
                            indexNew = 0;

                        }
                        toNode = e.conntectingNodes[0] == fromNode ? e.conntectingNodes[1] : e.conntectingNodes[0];
                        indexNew = e.edgeIdx * 2;
                        if (e.conntectingNodes[1] == fromNode)
                            indexNew++;
                        // A slot already used as a start or reached in this search is not expanded
                        // again.
                        if (virtualTable[indexNew] == true || currentVirutalTable[indexNew] == true)
                        {
                            continue;
                        }
                        currentVirutalTable[indexNew] = true;
                        if (toNode == coreNode && curNode.parent != rootCore && e.edgeIdx != rootCore.index)
                        {
                            Face newFace = new Face();
                            ModelGraphNode cNode = fromNode;
                            newFace.AddElement(cNode, e);
                            root = curNode;
                            // Walks from the current tree node up to the root, adding each tree
                            // edge with its far endpoint, so the face is listed from the closing
                            // edge back to the start.
                            while (root != null)
                            {
                                ModelGraphEdge edge0 = this.graphEdges[root.index];
                                ModelGraphNode node0 = edge0.conntectingNodes[0];
                                if (node0 == cNode) node0 = edge0.conntectingNodes[1];              
                                newFace.AddElement(node0, edge0);
                                root = root.parent;
                                cNode = node0;
                            }
                            if (newFace.vertices.Count < 3) continue;
                            bool included = false;
                            foreach (Face f0 in spaceFaces)
                            {
                                if (newFace.Included(f0) == true) 
                                { 
                                    included = true; break;
                                }
                            }
                            if(!included)
                            spaceFaces.Add(newFace);
                            // Once a face closes, the remaining edges at this node are not
                            // expanded.
                            break;
                        }
                        root = new TreeNode(e.edgeIdx, indexNew, curNode);
                        curNode.children.Add(root);
                        leaves.Add(root);
                    }
                }

            }
            return spaceFaces;
        }

        /// <summary>
        /// Depth-first search over simple paths from root, recursing through unvisited neighbors
        /// and unmarking each on return so every simple path is tried; the cost can grow
        /// exponentially with graph density. A path ends as soon as a node at depth two or more
        /// neighbors root, so loops that run past such a node are not found from this root. Tree
        /// node indices are used as graphNodes positions, so nodeIdx must equal position.
        /// </summary>
        public bool DFSCycle(TreeNode treenode, ModelGraphNode root)
        {
            TreeNode newTreeNode = null;
            if (treenode.parent != null && treenode.parent.index != root.nodeIdx &&
                this.graphNodes[treenode.index].adjNodes.Contains(root))
            {
                Face face = new Face();
                TreeNode ancester = treenode;
                ModelGraphNode childNode = root;
                // Walks from the closing node back to root, pairing each node with the first of
                // its edges that touches the node after it, starting with the edge back to root;
                // with parallel edges the first listed one is used.
                while (ancester != null)
                {
                    ModelGraphNode node = this.graphNodes[ancester.index];
                    ModelGraphEdge cEdge = null;
                    foreach (ModelGraphEdge e in node.edges)
                    {
                        if (e.conntectingNodes.Contains(childNode))
                        {
                            cEdge = e; break;
                        }
                    }
                    face.AddElement(node, cEdge);
                    ancester = ancester.parent;
                    childNode = node;
                }
                // Only faces of three or more vertices are kept; a cycle through root is met once
                // per direction, and the repeats are pruned by GetCycles.
                if (face.vertices.Count > 2)
                    this.cycles.Add(face);
                return true;
            }
            else
            {
                foreach (ModelGraphNode anode in this.graphNodes[treenode.index].adjNodes)
                {
                    if (this.nodeVisited[anode.nodeIdx] == true) continue;
                    else
                    {
                        newTreeNode = new TreeNode(anode.nodeIdx, anode.nodeIdx, treenode);
                        this.nodePropogationTree.Add(newTreeNode);

                        treenode.children.Add(newTreeNode);
                        this.nodeVisited[anode.nodeIdx] = true;
                        this.DFSCycle(newTreeNode, root);
                        this.nodeVisited[anode.nodeIdx] = false;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Runs DFSCycle from every node with fresh state, so each cycle is found several times,
        /// then prunes: of two faces where the smaller shares enough vertices with the larger, the
        /// larger is removed. Equal sizes count as the first being larger, so of two faces with the
        /// same vertices only the later survives.
        /// </summary>
        public void GetCycles()
        {
            int numNodes = this.graphNodes.Count;
            this.cycles = new List<Face>();
            foreach (ModelGraphNode root in this.graphNodes)
            {
                this.nodeVisited = new bool[numNodes];
                this.nodePropogationTree = new List<TreeNode>();
                TreeNode newTreeNode = new TreeNode(root.nodeIdx, root.nodeIdx, null);
                this.nodePropogationTree.Add(newTreeNode);
                this.nodeVisited[root.nodeIdx] = true;
                DFSCycle(newTreeNode, root);
            }
            for (int i = 0; i < this.cycles.Count - 1; i++)
            {
                Face fi = this.cycles[i];
                for (int j = i + 1; j < this.cycles.Count; j++)
                {
                    Face fj = this.cycles[j];
                    // A four-vertex smaller face needs ceil(3.2) = 4 shared vertices at 0.8 but
                    // ceil(0.8) = 1 at 0.2; a triangle needs all three either way.
                    double at = 0.8;
                    if (this.modelType == 9)
                        at = 0.2;
                    int flag = this.Included(fi, fj, at);
                    if (flag == 1)
                    {
                        // Removing fi and stepping i back keeps the next face at this position,
                        // and the break restarts comparisons from the face after it.
                        this.cycles.RemoveAt(i); --i;
                        break;
                    }
                    else if (flag == 2)
                    {
                        // Removing fj shifts the next face into slot j, so j steps back to test
                        // it.
                        this.cycles.RemoveAt(j--);
                    }
                }
            }
        }

        /// <summary>
        /// Counts how many vertices of the smaller face the larger holds and needs ceil(size ×
        /// thresh) of them, or all three for a triangle. Returns 1 when f1 is at least as large and
        /// passes, 2 when f2 is larger and passes, and 0 otherwise; a 5-vertex f1 and a triangle f2
        /// sharing 3 vertices give 1.
        /// </summary>
        public int Included(Face f1, Face f2, double thresh)
        {
            if (f1.vertices.Count >= f2.vertices.Count)
            {
                int minAgree = (int)Math.Ceiling(f2.vertices.Count * thresh);
                if (f2.vertices.Count == 3) minAgree = 3;
                int numMatched = 0;
                foreach (ModelGraphNode v2 in f2.vertices)
                {
                    ModelGraphNode node2 = v2;
                    if (f1.vertices.Contains(node2)) numMatched++;
                }
                if (numMatched >= minAgree) return 1;
                else return 0;
            }
            else
            {
                int minAgree = (int)Math.Ceiling(f1.vertices.Count * thresh);
                if (f1.vertices.Count == 3) minAgree = 3;
                int numMatched = 0;
                foreach (ModelGraphNode v1 in f1.vertices)
                {
                    ModelGraphNode node1 = v1;
                    if (f2.vertices.Contains(node1)) numMatched++;
                }
                if (numMatched >= minAgree) return 2;
                else return 0;
            }
        }

        /// <summary>
        /// Strict containment: 1 when f1 is at least as large and holds every vertex of f2, 2 when
        /// f2 is larger and holds every vertex of f1, else 0; vertex order is ignored.
        /// </summary>
        public int Included(Face f1, Face f2)
        {
            if (f1.vertices.Count >= f2.vertices.Count)
            {
                foreach (ModelGraphNode n2 in f2.vertices)
                {
                    ModelGraphNode node2 = n2 ;
                    if (!f1.vertices.Contains(node2)) return 0;
                }
                return 1;
            }
            else
            {
                foreach (ModelGraphNode n1 in f1.vertices)
                {
                    ModelGraphNode node1 = n1;
                    if (!f2.vertices.Contains(node1)) return 0;
                }
                return 2;
            }
        }

        /// <summary>
        /// Rebuilds edge adjacency from scratch: renumbers, lets each node add adjacency among its
        /// own edges, then with withcycle makes all edges of each cycle adjacent and records cycle
        /// positions in cycleIndices. trueAdjEdges then gets one true per adjacency, so it runs
        /// parallel to adjEdges and later additions append false. Without withcycle the method
        /// returns before trueAdjEdges is rebuilt.
        /// </summary>
        public void CompleteAdjEdgesByCycles(bool withcycle)
        {
            foreach (ModelGraphEdge edge in this.graphEdges)
            {
                ModelGraphEdge edge2 = edge;
                edge2.adjEdges = new List<ModelGraphEdge>();
                edge2.cycleIndices = new List<int>();
            }
            
            this.AssignIndex();
            foreach (ModelGraphNode node in this.graphNodes)
                node.AddAdjEdges();
            
            if (!withcycle) return;
            this.GetCycles();
            // faceCycles and the cycle list of GetCycles become the same list object.
            this.faceCycles = this.cycles;
            int index = 0;
            foreach (Face face in this.faceCycles)
            {
                int n = face.edges.Count;
                for (int i = 0; i < n - 1; i++)
                {
                    ModelGraphEdge ei = face.edges[i];
                    for (int j = i + 1; j < n; j++)
                    {
                        ModelGraphEdge ej = face.edges[j];
                        if (!ei.adjEdges.Contains(ej) && ei != ej)
                        {
                            ei.adjEdges.Add(ej);
                            ej.adjEdges.Add(ei);
                        }
                    }
                }
                foreach (ModelGraphEdge e in face.edges)
                {
                    ModelGraphEdge edge = e;
                    edge.cycleIndices.Add(index);
                }
                index++;
            }
            foreach (ModelGraphEdge e in this.graphEdges)
            {
                ModelGraphEdge edge = e;
                edge.trueAdjEdges = new List<bool>();
                foreach (ModelGraphEdge e0 in edge.adjEdges)
                {
                    ModelGraphEdge edge0 = e0;
                    edge.trueAdjEdges.Add(true);
                }
            }
        }

        /// <summary>
        /// Adds adjacency between edges within a given number of extra adjacency steps, marked
        /// false in trueAdjEdges, which must exist beforehand. All expansion lists are built before
        /// any link is added, so new links do not widen other edges' searches. For edges linked
        /// e0–e1–e2–e3 and maxdistance 1, e0 starts from [e1], the first level reaches e2, and
        /// after dropping direct neighbors e0 gains e2; e3 needs maxdistance 2, and maxdistance 0
        /// adds nothing.
        /// </summary>
        public void AddDummyEdgesBydistance(int maxdistance)
        {
            int[] numTrueAdjEdges = new int[this.graphEdges.Count];
            for (int i = 0; i < this.graphEdges.Count; i++) numTrueAdjEdges[i] = graphEdges[i].adjEdges.Count;
            List<List<ModelGraphEdge>> expandEdges = new List<List<ModelGraphEdge>>();

            foreach (ModelGraphEdge e in this.graphEdges)
            {
                ModelGraphEdge edge = e;
                List<ModelGraphEdge> oneRingEdge = new List<ModelGraphEdge>();
                int level = 0, preBegin = 0;
                oneRingEdge.AddRange(edge.adjEdges);
                int numDum = edge.adjEdges.Count;
                // Each level expands only the range added by the previous one, a breadth-first
                // search that never re-adds a direct neighbor or the edge itself.
                while (level < maxdistance)
                {
                    int end = oneRingEdge.Count;
                    for (int i = preBegin; i < end; i++)
                    {
                        ModelGraphEdge ring0 = oneRingEdge[i];
                        foreach (ModelGraphEdge e0 in ring0.adjEdges)
                        {
                            ModelGraphEdge edge0 = e0;
                            if (edge.adjEdges.Contains(edge0) == false && oneRingEdge.Contains(edge0) == false && edge0 != edge)
                            {
                                oneRingEdge.Add(edge0);
                            }
                        }
                    }
                    // The next level starts where this level's range ended.
                    level++; preBegin = end;
                }
                // The direct neighbors fill the first numDum slots, since the list was seeded with
                // them and only new edges were appended after.
                for (int i = 0; i < numDum; i++)
                {
                    oneRingEdge.RemoveAt(0); 
                }
                expandEdges.Add(oneRingEdge);
            }
            for (int k = 0; k < this.graphEdges.Count; k++)
            {
                ModelGraphEdge edge = graphEdges[k];
                List<ModelGraphEdge> oneRingEdge = expandEdges[k];
                foreach (ModelGraphEdge r in oneRingEdge) 
                {
                    ModelGraphEdge re = r;
                    // The pair may already be linked from the other edge's turn; the check keeps
                    // one link each way.
                    if (edge.adjEdges.Contains(re) == false)
                    {
                        edge.adjEdges.Add(re);
                        re.adjEdges.Add(edge);
                        edge.trueAdjEdges.Add(false);
                        re.trueAdjEdges.Add(false);
                    }
                }
            }
        }

        /// <summary>
        /// Links the ends of hanging chains into a ring: from each single-edge node a walk moves
        /// inward and keeps its last edge with the node on its near side. When more than two ends
        /// exist they are ordered around their centroid by OrderEdges and each is made adjacent to
        /// the next, cyclically, marked false in trueAdjEdges where that list exists. The walk
        /// reads adjNodes, so neighbor lists must be filled beforehand.
        /// </summary>
        public void AddIsoAdjEdges()
        {
            List<ModelGraphEdge> sedges = new List<ModelGraphEdge>();
            List<ModelGraphEdge> orderedEdges = null;
            List<ModelGraphNode> snodes = new List<ModelGraphNode>();
            List<ModelGraphNode> orderedNodes = null;

            foreach (ModelGraphNode node in this.graphNodes)
            {
                if (node.edges.Count == 1)
                {
                    sedges.Add(node.edges[0]);
                    snodes.Add(node);
                }
            }
            for (int i = 0; i < sedges.Count; i++)
            {
                ModelGraphNode cur = snodes[i];
                ModelGraphEdge ei = sedges[i];
                ModelGraphNode next = (cur.edges[0].conntectingNodes[0] == cur) ? cur.edges[0].conntectingNodes[1] : cur.edges[0].conntectingNodes[0];
                while (true)
                {
                    // From each leaf node, walk along the chain until a node with more than two
                    // neighbours is reached through an edge that lies on no cycle, or the chain
                    // ends at another single-edge node.
                    if (next.adjNodes.Count > 2 && (ei.cycleIndices == null || ei.cycleIndices.Count == 0)) break;
                    // A next node with fewer than two edges is the far end of the chain.
                    if (next.edges.Count < 2) break;
                    ei = (next.edges[0] == ei) ? next.edges[1] : next.edges[0];
                    cur = next;
                    next = (ei.conntectingNodes[0] == next) ? ei.conntectingNodes[1] : ei.conntectingNodes[0];
                }
                // The entry is replaced in place, so the two lists stay paired by position.
                sedges.RemoveAt(i); snodes.RemoveAt(i);
                sedges.Insert(i, ei); snodes.Insert(i, cur);
            }
            // A ring needs at least three ends.
            if (sedges.Count > 2)
            {
                this.OrderEdges(sedges, snodes, out orderedEdges, out orderedNodes);
                for (int i = 0; i < orderedEdges.Count; i++)
                {
                    ModelGraphEdge curEdge = orderedEdges[i], nextEdge = orderedEdges[(i + 1) % orderedEdges.Count];
                    if (!curEdge.adjEdges.Contains(nextEdge))
                    {
                        curEdge.adjEdges.Add(nextEdge); if (curEdge.trueAdjEdges != null) curEdge.trueAdjEdges.Add(false);
                        nextEdge.adjEdges.Add(curEdge); if (nextEdge.trueAdjEdges != null) nextEdge.trueAdjEdges.Add(false);
                    }
                }
            }
        }

        public void CalculateNodeLvelByDirections()
        {
            // Level 0 goes to nodes whose bounding-box center y lies within 5% of the height range
            // of the lowest center; a breadth-first search from each then raises levels along
            // straight runs, and leftover nodes take the highest level of a neighbor. When all
            // centers share one y the band is zero wide and every node is level 0.
            double min = double.MaxValue, max = double.MinValue;
            foreach (ModelGraphNode node in this.graphNodes)
            {
                double y = node.meshComponent.boundingBox.center.pos.y;
                if (y < min) min = y;
                if (y > max) max = y;
                node.level = -1;
            }
            foreach (ModelGraphEdge e in this.graphEdges)
                e.level = -1;
            // With centers from y 0 to 10 the band is 0.5, so nodes centered at y ≤ 0.5 become
            // roots.
            double thresh_z = (max - min) * 0.05;
            List<List<ModelGraphNode>> levelNodes = new List<List<ModelGraphNode>>();
            foreach (ModelGraphNode node in this.graphNodes)
            {
                double y = node.meshComponent.boundingBox.center.pos.y;
                if (Math.Abs(y - min) <= thresh_z)
                {
                    List<ModelGraphNode> first = new List<ModelGraphNode>();
                    first.Add(node); levelNodes.Add(first);
                    node.level = 0;
                }
            }
            // Each root seeds its own search; nodes already leveled by an earlier root are not
            // revisited.
            for (int i = 0; i < levelNodes.Count; i++)
            {
                List<ModelGraphNode> nodeQueue = new List<ModelGraphNode>();
                List<int> prevIndex = new List<int>();
                ModelGraphNode root = levelNodes[i][0];
                nodeQueue.Add(root); prevIndex.Add(-1);
                ModelGraphNode current = root;
                ModelGraphNode previous = null;
                for (int j = 0; j < nodeQueue.Count; j++)
                {
                    current = nodeQueue[j];
                    // The node that discovered the current one; a root has none, so its neighbors
                    // skip the direction test.
                    if (prevIndex[j] != -1) previous = nodeQueue[prevIndex[j]];
                    foreach (ModelGraphEdge e in current.edges)
                    {
                        ModelGraphEdge edge = e;
                        ModelGraphNode adj = (edge.conntectingNodes[0] == current) ? edge.conntectingNodes[1] : edge.conntectingNodes[0];
                        if (adj.level != -1) continue;
                        Vector3d dirCurAdj = adj.meshComponent.boundingBox.center.pos - current.meshComponent.boundingBox.center.pos;
                        dirCurAdj = dirCurAdj.Normalize();
                        if (previous != null)
                        {
                            Vector3d dirPrevCur = current.meshComponent.boundingBox.center.pos - previous.meshComponent.boundingBox.center.pos;
                            dirPrevCur = dirPrevCur.Normalize();
                            double dot = dirCurAdj.Dot(dirPrevCur);
                            // Directions within 60° of the incoming one, forward or backward,
                            // pass: a 45° step gives |dot| ≈ 0.71 and is kept, a right-angle turn
                            // gives 0 and is skipped, leaving that neighbor to another path or the
                            // fill pass.
                            if (Math.Abs(dot) < 0.5) continue;
                        }
                        // Nodes whose name holds one of these words get no level from the search,
                        // only from the fill pass.
                        if (adj.name.Contains("bridge") || adj.name.Contains("connector") ||
                            adj.name.Contains("ladder") || adj.name.Contains("slider")) 
                        { 
                            continue; 
                        }    
                        adj.level = current.level + 1;
                        nodeQueue.Add(adj);
                        prevIndex.Add(j);
                    }
                }
            }
            bool finished = true;
            // Nodes without a level take the highest level among their neighbours. The loop
            // repeats until none remain or a pass assigns no level; parts with no leveled part
            // anywhere in their connected part keep level -1.
            while (true)
            {
                 finished = true;
                bool changed = false;
                foreach (ModelGraphNode node in this.graphNodes)
                {
                    ModelGraphNode node0 = node;
                    // Nodes later in the list see levels assigned earlier in the same pass, so
                    // results can depend on list order.
                    this.maxLevel = this.maxLevel > node0.level ? this.maxLevel : node0.level;
                    if (node0.level != -1) continue;
                    int maxLevel = -1;
                    foreach (ModelGraphEdge e in node0.edges)
                    {
                        ModelGraphEdge edge = e;
                        ModelGraphNode adjNode = (edge.conntectingNodes[0] == node0) ? edge.conntectingNodes[1] : edge.conntectingNodes[0];
                        maxLevel = (maxLevel > adjNode.level) ? maxLevel : adjNode.level;
                    }
                    node0.level = maxLevel;
                    this.maxLevel = this.maxLevel > node0.level ? this.maxLevel : node0.level;
                    if (maxLevel == -1) finished = false;
                    else changed = true;
                }
                // Stops when no unleveled node remains or a pass levels nothing, which happens
                // once the remaining nodes touch no leveled node.
                if (finished || !changed) break;
            }
            foreach (ModelGraphEdge e in this.graphEdges)
            {
                ModelGraphEdge edge = e;
                // An edge takes the higher endpoint level, so an edge with one unleveled end still
                // gets the other end's level.
                edge.level = Math.Max(edge.conntectingNodes[0].level, edge.conntectingNodes[1].level);
            }
        }

        /// <summary>
        /// Orders edges by the angle of their paired nodes around the nodes' center, with edges[i]
        /// paired with nodes[i], so both lists need the same length. Positions are projected onto
        /// the first two principal axes, or onto x and z when modelType equals ModelType.MT_LAMP,
        /// then centered. Starting from entry 0, each step takes, among unvisited points on the
        /// cross.z &gt; 0 side of the last point, the one at the smallest angle, or failing that
        /// the largest-angle point on the other side.
        /// </summary>
        public void OrderEdges(List<ModelGraphEdge> edges, List<ModelGraphNode> nodes, out List<ModelGraphEdge> orderedEdges, out List<ModelGraphNode> orderedNodes)
        {
            int numEdges = edges.Count;
            double[,] valueMatrix = new double[numEdges, 3];
            Vector3d centerPos = new Vector3d();
            for (int i = 0; i < nodes.Count; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    valueMatrix[i, j] = nodes[i].pos3D[j];
                    centerPos[j] += valueMatrix[i, j];
                }
            }
            centerPos /= numEdges;
            // Standardize has Accord analyse centered, scaled columns; the resulting eigenvectors
            // are then applied to the raw positions.
            Accord.Statistics.Analysis.PrincipalComponentAnalysis pca = new Accord.Statistics.Analysis.PrincipalComponentAnalysis(valueMatrix, Accord.Statistics.Analysis.AnalysisMethod.Standardize);
            pca.Compute();
            Vector3d[] principleAxes = new Vector3d[2];
            principleAxes[0] = new Vector3d(pca.Components[0].Eigenvector).Normalize();
            principleAxes[1] = new Vector3d(pca.Components[1].Eigenvector).Normalize();
            if (this.modelType == ModelType.MT_LAMP)
            {
                principleAxes[0] = new Vector3d(1.0, 0.0, 0.0);
                principleAxes[1] = new Vector3d(0, 0.0, 1.0);
            }
            Vector2d[] projectNodes = new Vector2d[numEdges];
            Vector2d localCenter = new Vector2d();
            for (int i = 0; i < numEdges; i++)
            {
                double x = nodes[i].pos3D.Dot(principleAxes[0]);
                double y = nodes[i].pos3D.Dot(principleAxes[1]);
                projectNodes[i] = new Vector2d(x, y);
                localCenter += projectNodes[i];
            }
            localCenter /= numEdges;
            for (int i = 0; i < numEdges; i++)
                projectNodes[i] -= localCenter;
            bool[] visited = new bool[numEdges];
            visited[0] = true;
            List<int> indexEdges = new List<int>();
            indexEdges.Add(0);
            while (true)
            {
                Vector2d local = projectNodes[indexEdges[indexEdges.Count - 1]];
                Vector3d local_v3 = new Vector3d(local);
                double minRingAngle = 0.0;
                double oldAngle = 2 * Math.PI;
                double newAngle = -1.0;
                int rightEdge = -1, leftEdge = -1;
                double minTolera = 0.01;
                for (int i = 0; i < numEdges; i++)
                {
                    if (visited[i]) continue;
                    Vector3d rv3 = new Vector3d(projectNodes[i]);
                    // Angles within 0.01 of parallel snap to 0 or π, and a point within 0.01 of
                    // the center gets angle 0 whatever cosTheta is.
                    double cosTheta = (projectNodes[i].Dot(local)) / (projectNodes[i].Length() * local.Length());
                    if (local.Length() < minTolera || projectNodes[i].Length() < minTolera) minRingAngle = 0.0;
                    else if (Math.Abs(Math.Abs(cosTheta) - 1.0) < minTolera)
                    {
                        if (cosTheta > 0.0) minRingAngle = 0.0;
                        else minRingAngle = Math.PI;
                    }
                    else
                        minRingAngle = Math.Acos(cosTheta);
                    Vector3d cross = rv3.Cross(local_v3);
                    // From a point at 0° with others at 90°, 180° and 270°, the 90° and 270°
                    // points lie on opposite sides at 90°, and the one on the cross.z > 0 side is
                    // taken before the 180° point.
                    if (cross.z > 0 && minRingAngle < oldAngle)
                    {
                        oldAngle = minRingAngle;
                        rightEdge = i;
                    }
                    else if (cross.z <= 0 && minRingAngle > newAngle)
                    {
                        newAngle = minRingAngle;
                        leftEdge = i;
                    }
                }
                // Every unvisited point is a candidate on one side, so one is added each pass.
                if (rightEdge != -1) { indexEdges.Add(rightEdge); visited[rightEdge] = true; }
                else if (leftEdge != -1) { indexEdges.Add(leftEdge); visited[leftEdge] = true; }
                if (indexEdges.Count == numEdges)
                    break;
            }
            orderedEdges = new List<ModelGraphEdge>();
            orderedNodes = new List<ModelGraphNode>();
            for (int i = 0; i < numEdges; i++)
            {
                orderedEdges.Add(edges[indexEdges[i]]);
                orderedNodes.Add(nodes[indexEdges[i]]);
            }
        }


        public void SearchMatchingsubgraphs(int maxSearchNum)
        {
            // Single edges are marked first because both searches skip cuts that use them.
            this.LabelSingleEdge();
            // Only the type-bucket search reads maxSearchNum; the other search ignores it.
            if(this.meshfile.Contains("race")|| this.meshfile.Contains("pentagon"))
                this.SearchMatchingsubgraphs1D(maxSearchNum);
            else
                this.SearchMatchingsubgraphs3D(maxSearchNum);
        }

        public void SearchMatchingsubgraphs1D(int maxSearchNum)
        {            
            // The type buckets must exist before the enumeration reads edgeClass and
            // edgeMapRealIndices.
            this.CollectEdgeMap();
            this.EnumerateMatchingEdgePair1D(maxSearchNum);
        }

        public void SearchMatchingsubgraphs3D(int maxSearchNum)
        {
            // The steps run in order: ground contacts, candidate search by level, removal of
            // duplicate and unsuitable pairs, then ranking, which rebuilds equCutpairs from the
            // kept subgraphs. The search reads edge levels from CalculateNodeLvelByDirections.
            this.FindGroundTouchingNodes();
            this.SearchReplaceableSubgraphsWithHeight(true);
            this.Filtersoultions();
            this.RankSolutions();
        }

        /// <summary>
        /// Gives every edge the code max(type)·p + min(type), where p is the smallest prime above
        /// maxNodeType + 1; since min(type) &lt; p, distinct type pairs get distinct codes. With
        /// maxNodeType 4, p = 7 and an edge joining types 4 and 2 gets 30 in a table of 49 buckets.
        /// Edges are grouped by code and the distinct codes kept sorted.
        /// </summary>
        private void CollectEdgeMap()
        {
            // With no nodes the maps keep whatever they held.
            if (this.graphNodes == null || this.graphNodes.Count == 0) return;
            int maxNodeType = 0, numNodes = this.graphNodes.Count;
            foreach (ModelGraphNode node in this.graphNodes)
            {
                maxNodeType = maxNodeType > node.nodeType ? maxNodeType : node.nodeType;
            }
            this.minPrime = this.minPrimeThanNumber(maxNodeType + 1);
            this.edgeClass = new List<ModelGraphEdge>[minPrime * minPrime];
            this.edgeMap = new Dictionary<ModelGraphEdge, int>();
            this.edgeMapRealIndices = new List<int>();
            foreach (ModelGraphEdge edge in this.graphEdges)
            {
                int nodeType0 = edge.conntectingNodes[0].nodeType, nodeType1 = edge.conntectingNodes[1].nodeType;
                this.edgeMap.Add(edge, Math.Max(nodeType0, nodeType1) * this.minPrime + Math.Min(nodeType0, nodeType1));
                int index = this.edgeMap[edge];
                if (index > this.edgeClass.Length) { Program.OutputText("Wrong map index!", true); break; }
                if (this.edgeClass[index] == null)
                    this.edgeClass[index] = new List<ModelGraphEdge>();
                this.edgeClass[index].Add(edge);
                int i = 0;
                bool flag = false;
                // Keeps the code list sorted: a new code goes before the first larger one, is
                // skipped when equal, and is appended when larger than all.
                for (; i < this.edgeMapRealIndices.Count; i++)
                {
                    if (index < this.edgeMapRealIndices[i]) { this.edgeMapRealIndices.Insert(i, index); break; }
                    else if (index == this.edgeMapRealIndices[i]) { flag = true; break; }
                }
                if (flag) continue;
                if (i >= this.edgeMapRealIndices.Count) this.edgeMapRealIndices.Add(index);
            }
        }

        /// <summary>
        /// Returns the smallest prime strictly greater than number, by trial division from 2:
        /// number 5 starts at 6 and gives 7; number 1 starts at 2, whose inner loop does not run,
        /// giving 2.
        /// </summary>
        private int minPrimeThanNumber(int number)
        {
            int i = number + 1;
            while (true)
            {
                int j = 2;
                while (j < i)
                {
                    int k = i / j;
                    // An exact division by some j < i shows i is composite.
                    if (i == j * k) break;
                    j++;
                }
                if (j >= i) break;
                i++;
            }
            return i;
        }

        /// <summary>
        /// Marks the only edge of each leaf node; flags set by earlier calls are not cleared.
        /// </summary>
        private void LabelSingleEdge()
        {
            foreach (ModelGraphNode node in this.graphNodes)
            {
                if (node.edges.Count == 1)
                {
                    node.edges[0].singleEdge = true;
                }
            }
        }

        /// <summary>
        /// Rewrites both faceIndex entries of every edge through MapEdgeDir; the mapping is not its
        /// own inverse, so a second call changes values again, e.g. 3 becomes 4 and then -1.
        /// </summary>
        public void ReDefEdgeDir()
        {
            foreach (ModelGraphEdge e in this.graphEdges)
            {
                e.faceIndex[0] = MapEdgeDir(e.faceIndex[0]);
                e.faceIndex[1] = MapEdgeDir(e.faceIndex[1]);
            }
        }
        /// <summary>
        /// Maps 1→1, -1→3, 2→6, -2→5, 3→4 and -3→2; any other value, including 0, gives -1.
        /// </summary>
        private int MapEdgeDir(int direction)
        {
            int newDir = -1;
            switch (direction)
            {
                case 1:
                    newDir = 1;
                    break;
                case -1:
                    newDir = 3;
                    break;
                case 2:
                    newDir = 6;
                    break;
                case -2:
                    newDir = 5;
                    break;
                case 3:
                    newDir = 4;
                    break;
                case -3:
                    newDir = 2;
                    break;
            }
            return newDir;
        }
        /// <summary>
        /// Enumerates pairs of two-edge cuts {edge0, edge2} and {edge1, edge3}, where edge0 and
        /// edge1 share one type bucket and edge2 and edge3 share the same or a later bucket, so
        /// both cuts hold the same type pairs. Single edges are skipped, and within one bucket the
        /// later indices start past j so no edge repeats. A pair is kept when each cut splits the
        /// graph into exactly two components; the search stops once more than maxSearchNum pairs
        /// are stored, or runs through every combination when it is -1.
        /// </summary>
        private void EnumerateMatchingEdgePair1D(int maxSearchNum)
        {
            int indexNum = this.edgeMapRealIndices.Count;
            this.equSubgraphs = new List<Subgraph>();
            this.equCutpairs = new List<List<ModelGraphEdge>>();
            for (int k = 0; k < indexNum; k++)
            {
                int index = this.edgeMapRealIndices[k];
                for (int i = 0; i < this.edgeClass[index].Count - 1; i++)
                {
                    ModelGraphEdge edge0 = this.edgeClass[index][i];
                    if (edge0.singleEdge == true) continue;
                    for (int j = i + 1; j < this.edgeClass[index].Count; j++)
                    {
                        ModelGraphEdge edge1 = this.edgeClass[index][j];
                        if (edge1.singleEdge == true) continue;
                        for (int u = k; u < indexNum; u++)
                        {
                            int index2 = this.edgeMapRealIndices[u];
                            int o = (k == u) ? j + 1 : 0;
                            for (; o < this.edgeClass[index2].Count - 1; o++)
                            {
                                if (k == u && (o == i || o == j)) continue;
                                ModelGraphEdge edge2 = this.edgeClass[index2][o];
                                if (edge2.singleEdge == true) continue;
                                List<ModelGraphEdge> cutL = new List<ModelGraphEdge>();
                                cutL.Add(edge0); cutL.Add(edge2);
                                for (int v = o + 1; v < this.edgeClass[index2].Count; v++)
                                {
                                    if (k == u && (v == i || v == j || v == o)) continue;
                                    ModelGraphEdge edge3 = this.edgeClass[index2][v];
                                    if (edge3.singleEdge == true) continue;
                                    List<ModelGraphEdge> cutR = new List<ModelGraphEdge>();
                                    cutR.Add(edge1); cutR.Add(edge3);
                                    List<Subgraph> subgraphL = null, subgraphR = null;
                                    int res1 = this.GetCutSets(cutL, out subgraphL);
                                    int res2 = this.GetCutSets(cutR, out subgraphR);
                                    // A result of 1 means the edges do not disconnect the graph.
                                    if (res1 != res2 || res1 != 2) continue;
                                    else
                                    {
                                        this.AddMatchSubgraphs(subgraphL, subgraphR);
                                        // equCutpairs holds two lists per stored pair, so Count /
                                        // 2 is the number of pairs.
                                        if (maxSearchNum != -1 && this.equCutpairs.Count / 2 > maxSearchNum) return;
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Removes the cut edges and finds the components holding a cut endpoint by a breadth-first
        /// search from each endpoint not yet reached, returning their count. If one component holds
        /// every node, 1 is returned with no subgraphs. Otherwise each component whose boundary
        /// equals the cut becomes a subgraph, with the cut list itself passed as its outgoing
        /// edges. On the path A–B–C–D, cut {A–B, C–D} gives {A}, {B,C}, {D}: the count is 3 but
        /// only {B,C} becomes a subgraph.
        /// </summary>
        public int GetCutSets(List<ModelGraphEdge> cut, out List<Subgraph> subgraphs)
        {
            int n_edges = this.graphEdges.Count, n_nodes = this.graphNodes.Count;
            List<ModelGraphNode> vvcut = new List<ModelGraphNode>();
            bool[] avaliable = new bool[n_edges];
            for (int i = 0; i < n_edges; i++) avaliable[i] = true;
            for (int i = 0; i < cut.Count; i++)
            {
                if (!vvcut.Contains(cut[i].conntectingNodes[0]))
                    vvcut.Add(cut[i].conntectingNodes[0]);
                if (!vvcut.Contains(cut[i].conntectingNodes[1]))
                    vvcut.Add(cut[i].conntectingNodes[1]);
            }
            int n_cutvvs = vvcut.Count;
            bool[,] connectOrNot = new bool[n_cutvvs, n_cutvvs];
            List<bool> cutCross = new List<bool>();
            List<List<ModelGraphNode>> subnodes = new List<List<ModelGraphNode>>();
            bool[] search_node_status = new bool[n_cutvvs];
            for (int i = 0; i < n_cutvvs; i++)
            {
                if (search_node_status[i]) continue;
                List<ModelGraphNode> vvs = this.GetAllAccessibleNodes(cut, vvcut[i]);
                subnodes.Add(vvs);
                foreach (ModelGraphNode tempn in vvs)
                {
                    int index = vvcut.IndexOf(tempn);
                    if (index != -1) search_node_status[index] = true;
                }
                // A component with every node means nothing is separated, so the scan stops.
                if (vvs.Count == n_nodes )
                {
                    break;
                }    
            }
            subgraphs = new List<Subgraph>();
            int numsub = subnodes.Count;
            // With fewer than two components the returned list stays empty.
            if (numsub < 2) return numsub;
            for (int i = 0; i < numsub; i++)
            {
                List<ModelGraphEdge> outgoingEdges = this.GetOutgoingEdges(subnodes[i]);
                // A component whose boundary differs from the cut in size or edges is not one of
                // its sides.
                if (cut.Count != outgoingEdges.Count) continue;
                IEnumerable<ModelGraphEdge> temp = cut.Except(outgoingEdges);
                if (temp.Count() > 0) { continue; }
                List<ModelGraphEdge> ingoingEdges = this.GetIngoingEdges(subnodes[i]);
                Subgraph sub = new Subgraph(this.graphIndex, subnodes[i], cut, ingoingEdges);
                subgraphs.Add(sub);
            }
            return numsub;
        }

        /// <summary>
        /// Breadth-first search from node that never crosses a cut edge, returning reached nodes in
        /// visit order with node first; visited is sized by node count and indexed by nodeIdx.
        /// </summary>
        public List<ModelGraphNode> GetAllAccessibleNodes(List<ModelGraphEdge> cut, ModelGraphNode node)
        {
            List<ModelGraphNode> nodeQueue = new List <ModelGraphNode>();
            nodeQueue.Add(node);
            bool[] visited = new bool[graphNodes.Count];
            visited[node.nodeIdx] = true;
            for (int i = 0; i < nodeQueue.Count; i++)
            {
                ModelGraphNode current = nodeQueue[i];
                foreach (ModelGraphEdge e in current.edges)
                {
                    ModelGraphEdge edge = e;                    
                    if (cut.Contains(edge)) continue;
                    ModelGraphNode adj = (edge.conntectingNodes[0] == current) ? edge.conntectingNodes[1] : edge.conntectingNodes[0];
                    if (visited[adj.nodeIdx]) continue;
                    nodeQueue.Add(adj); visited[adj.nodeIdx] = true;
                }
            }
            return nodeQueue;
        }

        /// <summary>
        /// Same renumbering as AssignIndex.
        /// </summary>
        public void SetNodeIndex()
        {
            int idx = 0;
            foreach (ModelGraphNode node in graphNodes) node.nodeIdx = idx++;
            idx = 0;
            foreach (ModelGraphEdge e in graphEdges) e.edgeIdx = idx++;
        }

        /// <summary>
        /// Finds the lowest polygon center y over every component's bounding-box polygons, then
        /// flags each component with any polygon center within 0.015625 of it, an absolute distance
        /// in mesh units, as touching the ground. Flags are only set here, never cleared, and with
        /// no polygons nothing is flagged.
        /// </summary>
        private void FindGroundTouchingNodes()
        {
            if (this.graphNodes == null) return;
            double min = double.MaxValue;
            Polygon groundPoly = null;
            foreach (ModelGraphNode node1 in this.graphNodes)
            {
                ModelGraphNode node = node1;
                foreach (Polygon p in node.meshComponent.boundingBox.polygons)
                {
                    Polygon poly = p;
                    double z = poly.center.pos.y;
                    if (z < min)
                    {
                        min = z;
                        groundPoly = poly;
                    }
                }
            }
            double ground_thresh = 0.015625;
            foreach (ModelGraphNode node1 in this.graphNodes)
            {
                ModelGraphNode node2 = node1;
                foreach (Polygon p in node2.meshComponent.boundingBox.polygons)
                {
                    Polygon poly = p;
                    double z = poly.center.pos.y;
                    if (Math.Abs(z - min) < ground_thresh)
                    {
                        node2.isgroundcontact = true;
                        break;
                    }
                }
            }
        }

        public void SearchReplaceableSubgraphsWithHeight(bool useHeight)
        {
            // All result lists are replaced, so each call starts with no candidates.
            this.aEquCutPairs = new List<List<ModelGraphEdge>>();
            this.bEquCutPairs = new List<List<ModelGraphEdge>>();
            this.equCutpairs = new List<List<ModelGraphEdge>>();
            this.equSubgraphs = new List<Subgraph>();
            this.AssignIndex();
            List<bool> labelEdges = Enumerable.ToList(Enumerable.Repeat(true, this.graphEdges.Count));
            // Adjacency is rebuilt here from shared endpoints plus shared face cycles, so links
            // from dummy or distance steps do not steer this search.
            foreach (ModelGraphEdge e in this.graphEdges)
            {
                ModelGraphEdge edge = e;
                edge.adjEdges = new List<ModelGraphEdge>();
            }
            foreach (ModelGraphNode node in this.graphNodes)
            {
                for (int i = 0; i < node.edges.Count - 1; i++)
                {
                    for (int j = i + 1; j < node.edges.Count; j++)
                    {
                        if (!node.edges[i].adjEdges.Contains(node.edges[j]))
                            node.edges[i].adjEdges.Add(node.edges[j]);
                        if (!node.edges[j].adjEdges.Contains(node.edges[i]))
                            node.edges[j].adjEdges.Add(node.edges[i]);
                    }
                }
            }
            if (this.faceCycles != null)
            {
                foreach (Face f in this.faceCycles)
                {
                    for (int i = 0; i < f.edges.Count - 1; i++)
                    {
                        for (int j = i + 1; j < f.edges.Count; j++)
                        {
                            if (!f.edges[i].adjEdges.Contains(f.edges[j]))
                                f.edges[i].adjEdges.Add(f.edges[j]);
                            if (!f.edges[j].adjEdges.Contains(f.edges[i]))
                                f.edges[j].adjEdges.Add(f.edges[i]);
                        }
                    }
                    bool containGround = false;
                    foreach (ModelGraphNode node in f.vertices)
                        if (node.isgroundcontact == true)
                        {
                            containGround = true; break;
                        }
                    if (!containGround)
                    {
                        foreach (ModelGraphEdge e in f.edges)
                        {
                            ModelGraphEdge edge = e;
                            labelEdges[edge.edgeIdx] = false;
                        }
                    }
                }
            }

            this.a_labeled = new bool[this.graphEdges.Count];
            this.b_labeled = new bool[this.graphEdges.Count];

            // Every pair of non-single edges with matching endpoint types starts a paired search;
            // with no parent edges the level test is skipped for the start pair. Labels are
            // cleared per pair so each search begins unclaimed.
            for (int i = 0; i < this.graphEdges.Count - 1; i++)
            {
                ModelGraphEdge si = this.graphEdges[i];
                if (si.singleEdge == true) continue;
                List<ModelGraphEdge> aCut = new List<ModelGraphEdge>();
                aCut.Add(si);
                for (int u = i + 1; u < this.graphEdges.Count; u++)
                {
                    if (u == i) continue;
                    ModelGraphEdge sj = this.graphEdges[u];
                    if (sj.singleEdge == true) continue;
                    List<ModelGraphEdge> bCut = new List<ModelGraphEdge>();
                    bCut.Add(sj);
                    if (this.IsEqualEdgeWithHeight(si, sj, null, null, useHeight))
                    {
                        this.a_route = new List<ModelGraphEdge>();
                        this.b_route = new List<ModelGraphEdge>();
                        this.a_route.Add(si);
                        this.b_route.Add(sj);
                        for (int j = 0; j < this.graphEdges.Count; j++)
                        {
                            this.a_labeled[j] = false;
                            this.b_labeled[j] = false;
                        }
                        this.a_labeled[si.edgeIdx] = true; this.b_labeled[sj.edgeIdx] = true;
                        this.DFSMatchedCutWithLevel(si, sj, useHeight);
                    }
                }
            }
            // Removes later candidates whose a cut and b cut both equal an earlier one's, cutting
            // both lists at the same index to keep them paired; j steps back to test the entry
            // that moved in.
            for (int i = 0; i < this.aEquCutPairs.Count - 1; i++)
            {
                for (int j = i + 1; j < this.aEquCutPairs.Count; j++)
                {
                    bool flagA = this.IsEqualCut(this.aEquCutPairs[i], this.aEquCutPairs[j]);
                    bool flagB = this.IsEqualCut(this.bEquCutPairs[i], this.bEquCutPairs[j]);
                    if (flagA && flagB) 
                    { 
                        this.aEquCutPairs.RemoveAt(j);
                        this.bEquCutPairs.RemoveAt(j); j--;
                    }
                }
            }
            bool outputinfo = false;
            for (int i = 0; i < this.aEquCutPairs.Count; i++)
            {
                List<Subgraph> aSubgraphs = null, bSubgraphs = null;
                int aCutedgeNum = this.GetCutSets(this.aEquCutPairs[i], out aSubgraphs);
                int bCutedgeNum = this.GetCutSets(this.bEquCutPairs[i], out bSubgraphs);
                // Each cut must split the graph into at least two components before its sides are
                // compared.
                if (aCutedgeNum < 2 || bCutedgeNum < 2) 
                {
                    continue; 
                }
                this.AddMatchSubgraphs(aSubgraphs, bSubgraphs);
            }
        }    

        /// <summary>
        /// Scores each pair: one point when its cut has more than one edge, plus the side-size
        /// difference divided by five in integer division when that difference is under a quarter
        /// of the node count. With 40 nodes the limit is 10; sides of 3 and 11 give 8 / 5 = 1, so a
        /// two-edge cut scores 2. Pairs are sorted high to low by swapping, which need not keep the
        /// order of ties, and equCutpairs is rebuilt from the reordered subgraphs.
        /// </summary>
        private void RankSolutions()
        {
            int solutionNum = this.equSubgraphs.Count / 2;
            int[] distRank = new int[solutionNum];
            int thresh = this.graphNodes.Count / 4;
            for (int i = 0; i < solutionNum; i++)
            {
                distRank[i] = 0;
                if (this.equCutpairs[2 * i].Count > 1) distRank[i] += 1;
                int dist = Math.Abs(this.equSubgraphs[2 * i].nodeSets.Count - this.equSubgraphs[2 * i + 1].nodeSets.Count);
                if (dist < thresh)
                    distRank[i] = distRank[i] + dist / 5;
            }
            int[] index = new int[solutionNum];
            for (int i = 0; i < solutionNum; i++) index[i] = i;
            for (int i = 0; i < solutionNum - 1; i++)
            {
                for (int j = i + 1; j < solutionNum; j++)
                {
                    if (distRank[j] > distRank[i])
                    {
                        int temp = distRank[j];
                        distRank[j] = distRank[i];
                        distRank[i] = temp;
                        temp = index[j];
                        index[j] = index[i];
                        index[i] = temp;
                    }
                }
            }
            List<Subgraph> newEqSubs = new List<Subgraph>();
            for (int i = 0; i < solutionNum; i++)
            {
                newEqSubs.Add(this.equSubgraphs[index[i] * 2]);
                newEqSubs.Add(this.equSubgraphs[index[i] * 2 + 1]);
            }
            this.equSubgraphs = new List<Subgraph>(newEqSubs);
            this.equCutpairs = new List<List<ModelGraphEdge>>();
            foreach (Subgraph sub in this.equSubgraphs)
                this.equCutpairs.Add(sub.outgoingEdges);
        }

        /// <summary>
        /// Tests every a side against every b side position by position: boundary nodes must have
        /// the same type, and the face direction stored at that node's end of the matching outgoing
        /// edge must agree, so the b side needs at least as many boundary nodes. Pairs of two
        /// one-node sides are skipped. A full match is stored smaller side first, a first on equal
        /// size, with each side's outgoing edges as its cut entry, and FlipBoundary then aligns it.
        /// </summary>
        private void AddMatchSubgraphs(List<Subgraph> a_outsgs, List<Subgraph> b_outsgs)
        {
            for(int i=0;i<a_outsgs.Count;i++)
                for (int j = 0; j < b_outsgs.Count; j++)
                {
                    int k = 0;
                    for (; k < a_outsgs[i].edgeNodes.Count; k++)
                    {
                        if (a_outsgs[i].edgeNodes[k].nodeType != b_outsgs[j].edgeNodes[k].nodeType)
                        {
                            break;
                        }
                        // Reads faceIndex[0] when the boundary node is the edge's first endpoint
                        // and faceIndex[1] otherwise.
                        int aDir = a_outsgs[i].outgoingEdges[k].conntectingNodes[0] == a_outsgs[i].edgeNodes[k] ?
                            a_outsgs[i].outgoingEdges[k].faceIndex[0] : a_outsgs[i].outgoingEdges[k].faceIndex[1];
                        int bDir = b_outsgs[j].outgoingEdges[k].conntectingNodes[0] == b_outsgs[j].edgeNodes[k] ?
                            b_outsgs[j].outgoingEdges[k].faceIndex[0] : b_outsgs[j].outgoingEdges[k].faceIndex[1];
                        if (aDir != bDir)
                        {
                            break;
                        }
                    }

                    if (a_outsgs[i].nodeSets.Count == b_outsgs[j].nodeSets.Count && a_outsgs[i].nodeSets.Count == 1) continue;
                    if (k >= a_outsgs[i].edgeNodes.Count)
                    {
                        if (a_outsgs[i].nodeSets.Count > b_outsgs[j].nodeSets.Count) 
                        {
                            this.equSubgraphs.Add(b_outsgs[j]); this.equSubgraphs.Add(a_outsgs[i]);
                            this.equCutpairs.Add(b_outsgs[j].outgoingEdges); this.equCutpairs.Add(a_outsgs[i].outgoingEdges);
                        }
                        else 
                        {
                            this.equSubgraphs.Add(a_outsgs[i]); this.equSubgraphs.Add(b_outsgs[j]);
                            this.equCutpairs.Add(a_outsgs[i].outgoingEdges); this.equCutpairs.Add(b_outsgs[j].outgoingEdges);
                        }
                        this.FlipBoundary(this.equSubgraphs.Count - 2);
                    }
                }
        }
        
        /// <summary>
        /// For a two-edge pair at slots i and i+1, takes for each boundary edge the vector from
        /// edgeNodes[k] to connNodes[k] on both sides. When the first side's first edge matches the
        /// partner's second in type, and the vectors neither give a positive product of dot
        /// products nor cross products with a positive dot, the first side's outgoing edges,
        /// connNodes and edgeNodes are swapped so its edges pair the other way. equCutpairs was
        /// given this same outgoingEdges list, so it sees the swap.
        /// </summary>
        private void FlipBoundary(int i)
        {
            if (this.equSubgraphs[i].outgoingEdges.Count != 2) return;
            if (!this.IsEqualEdgeType(this.equSubgraphs[i].outgoingEdges[0], this.equSubgraphs[i + 1].outgoingEdges[1])) return;
            Vector3d dir1 = this.equSubgraphs[i].connNodes[0].meshComponent.boundingBox.center.pos - this.equSubgraphs[i].edgeNodes[0].meshComponent.boundingBox.center.pos;
            Vector3d dir2 = this.equSubgraphs[i].connNodes[1].meshComponent.boundingBox.center.pos - this.equSubgraphs[i].edgeNodes[1].meshComponent.boundingBox.center.pos;
            Vector3d dir3 = this.equSubgraphs[i + 1].connNodes[0].meshComponent.boundingBox.center.pos - this.equSubgraphs[i + 1].edgeNodes[0].meshComponent.boundingBox.center.pos;
            Vector3d dir4 = this.equSubgraphs[i + 1].connNodes[1].meshComponent.boundingBox.center.pos - this.equSubgraphs[i + 1].edgeNodes[1].meshComponent.boundingBox.center.pos;
            double dot0 = dir1.Dot(dir3), dot1 = dir2.Dot(dir4);
            Vector3d cross0 = dir1.Cross(dir3), cross1 = dir2.Cross(dir4);
            double valu = cross0.Dot(cross1);
            if (dot0 * dot1 > 0 || valu > 0) return;
            ModelGraphEdge tempedge = this.equSubgraphs[i].outgoingEdges[0];
            this.equSubgraphs[i].outgoingEdges.RemoveAt(0);
            this.equSubgraphs[i].outgoingEdges.Add(tempedge);
            ModelGraphNode tempNode = this.equSubgraphs[i].connNodes[0];
            this.equSubgraphs[i].connNodes.RemoveAt(0);
            this.equSubgraphs[i].connNodes.Add(tempNode);
            tempNode = this.equSubgraphs[i].edgeNodes[0];
            this.equSubgraphs[i].edgeNodes.RemoveAt(0);
            this.equSubgraphs[i].edgeNodes.Add(tempNode);
        }

        /// <summary>
        /// True when the endpoint types agree in either order, e.g. (2,5) and (5,2).
        /// </summary>
        private bool IsEqualEdgeType(ModelGraphEdge e1, ModelGraphEdge e2)
        {
            if ((e1.conntectingNodes[0].nodeType == e2.conntectingNodes[0].nodeType && e1.conntectingNodes[1].nodeType == e2.conntectingNodes[1].nodeType) ||
                 (e1.conntectingNodes[0].nodeType == e2.conntectingNodes[1].nodeType && e1.conntectingNodes[1].nodeType == e2.conntectingNodes[0].nodeType))
                return true;
            else
                return false;
        }

        /// <summary>
        /// First removes later pairs with the same two cuts, in the same or swapped order, and
        /// matching side sizes. Then removes pairs whose sides are equal in size, where a side has
        /// more than 60% of the nodes (truncated, so 13 of 23; the full count for "playground" or
        /// "pentagon" meshes), whose sides point opposite ways horizontally, or whose cut-edge
        /// distances differ. Each removal steps the index back two so the pair that moved in is
        /// tested.
        /// </summary>
        private void Filtersoultions()
        {
            bool reverseValid = false;
            for (int i = 0; i < equCutpairs.Count - 1; i=i+2)
            {
                for (int j = i + 2; j < equCutpairs.Count; j = j + 2)
                {
                    List<ModelGraphEdge> ei0 = this.equCutpairs[i], ei1 = this.equCutpairs[i + 1];
                    List<ModelGraphEdge> ej0 = this.equCutpairs[j], ej1 = this.equCutpairs[j + 1];
                    if ((this.equSubgraphs[i].nodeSets.Count == this.equSubgraphs[j].nodeSets.Count &&
                        this.equSubgraphs[i + 1].nodeSets.Count == this.equSubgraphs[j + 1].nodeSets.Count && 
                        this.IsEqualCut(ei0, ej0) && this.IsEqualCut(ei1, ej1)) 
                        ||
                        (this.equSubgraphs[i].nodeSets.Count == this.equSubgraphs[j + 1].nodeSets.Count &&
                        this.equSubgraphs[i + 1].nodeSets.Count == this.equSubgraphs[j].nodeSets.Count && 
                            this.IsEqualCut(ei0, ej1) && this.IsEqualCut(ei1, ej0)))
                    {
                        if (this.equCutpairs[j].Count == 1) reverseValid = false;
                        this.Removesolution(j + 1);
                        this.Removesolution(j);
                        reverseValid = true;
                        j -= 2;
                    }
                }
            }
            if (reverseValid) reverseValid = false;
            int nodeNumLess = 1;
            int nodePropor = (int)(this.graphNodes.Count * 0.6);
            if(this.meshfile.Contains("playground")||this.meshfile.Contains("pentagon")) nodePropor = this.graphNodes.Count;
            for (int i = 0; i < equSubgraphs.Count - 1; i = i + 2)
            {
                // nodeNumLess is 1, so only exactly equal sizes fail the difference test.
                if (Math.Abs(this.equSubgraphs[i].nodeSets.Count - this.equSubgraphs[i + 1].nodeSets.Count) < nodeNumLess ||
                    this.equSubgraphs[i].nodeSets.Count > nodePropor || this.equSubgraphs[i + 1].nodeSets.Count > nodePropor)
                {
                    this.Removesolution(i + 1);
                    this.Removesolution(i);
                    i -= 2;
                    continue;
                }
                if (this.ReverseSupport(this.equSubgraphs[i], this.equSubgraphs[i + 1]))
                {
                    this.Removesolution(i + 1);
                    this.Removesolution(i);
                    i -= 2;
                    continue;
                }
                List<int> distance0 = this.CalEdgeDist(equSubgraphs[i]), distance1 = this.CalEdgeDist(equSubgraphs[i + 1]);
                for (int j = 0; j < distance0.Count; j++)
                {
                    if (distance0[j] != distance1[j])
                    {
                        this.Removesolution(i + 1); this.Removesolution(i);
                        i -= 2;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// For each boundary position, takes the vector from the edgeNodes center to the connNodes
        /// center on both sides; when both have a y component under 0.3 in absolute value and point
        /// opposite ways, the pair counts as reversed. The vectors are not normalized, so 0.3 is a
        /// height difference in mesh units. Example: (1, 0.1, 0) against (−2, 0, 0) gives dot −2
        /// and returns true.
        /// </summary>
        private bool ReverseSupport(Subgraph sg1, Subgraph sg2)
        {
            Vector3d groundNormal = new Vector3d(0, 1, 0);
            double thres = 0.3;
            for (int i = 0; i < sg1.outgoingEdges.Count; i++)
            {
                Vector3d dir1 = sg1.connNodes[i].meshComponent.boundingBox.center.pos - sg1.edgeNodes[i].meshComponent.boundingBox.center.pos;
                Vector3d dir2 = sg2.connNodes[i].meshComponent.boundingBox.center.pos - sg2.edgeNodes[i].meshComponent.boundingBox.center.pos;
                if (Math.Abs(dir1.Dot(groundNormal))<thres&& Math.Abs(dir2.Dot(groundNormal)) < thres)
                {
                    if (dir1.Dot(dir2) < 0) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For each outgoing edge and the next one, cyclically, counts breadth-first layers over
        /// edges joined at shared nodes until an edge in the layer touches a node holding the next
        /// edge; 1 means they share a node. The search spans the whole graph, not only the
        /// subgraph. A one-edge cut gives [0], a two-edge cut two entries, there and back; if the
        /// next edge is never reached, the layer count at exhaustion is stored.
        /// </summary>
        private List<int> CalEdgeDist(Subgraph sg)
        {
            List<int> distvalues = new List<int>();
            if (sg.outgoingEdges.Count == 1) { distvalues.Add(0); return distvalues; }
            for (int i = 0; i < sg.outgoingEdges.Count; i++)
            {
                ModelGraphEdge ei = sg.outgoingEdges[i];
                ModelGraphEdge ej = sg.outgoingEdges[(i + 1) % sg.outgoingEdges.Count];
                int distvalue = 0, begin = 0, end = 1;
                List<ModelGraphEdge> queue = new List<ModelGraphEdge>();
                queue.Add(ei);
                bool findValue = false;
                while (begin < end)
                {
                    ++distvalue; findValue = false;
                    for (int j = begin; j < end; j++)
                    {
                        ModelGraphEdge curEdge = queue[j];
                        for (int v = 0; v < curEdge.conntectingNodes.Count; v++)
                        {
                            if (curEdge.conntectingNodes[v].edges.Contains(ej))
                            {
                                distvalues.Add(distvalue); findValue = true; break;
                            }
                            else
                            {
                                foreach (ModelGraphEdge e in curEdge.conntectingNodes[v].edges)
                                {
                                    if (!queue.Contains(e)) queue.Add(e);
                                }
                            }
                        }
                        if (findValue) break;
                    }
                    begin = end; end = queue.Count;
                    if (findValue) break;
                }
                if (!findValue) distvalues.Add(distvalue);
            }
            return distvalues;
        }


        /// <summary>
        /// Equal when the counts match and every edge of aEdges appears in bEdges, ignoring order:
        /// {e1,e2} equals {e2,e1} but not {e1,e3}.
        /// </summary>
        private bool IsEqualCut(List<ModelGraphEdge> aEdges, List<ModelGraphEdge> bEdges)
        {
            if (aEdges.Count != bEdges.Count) return false;
            IEnumerable<ModelGraphEdge> difference = aEdges.Except(bEdges);
            if (difference.Count() == 0) return true;
            else return false;
        }

        /// <summary>
        /// Removes the same slot from both lists; callers remove i+1 before i so that i still names
        /// the first side.
        /// </summary>
        private void Removesolution(int index)
        {
            this.equCutpairs.RemoveAt(index);
            this.equSubgraphs.RemoveAt(index);
        }

        /// <summary>
        /// Grows two matched routes one level at a time: the unclaimed adjacent edges of a_edge and
        /// of b_edge are claimed, then every pair of distinct candidates with matching types, and
        /// matching level step when useHeight, extends the routes for a recursive call that is
        /// undone afterward. When either side has no candidates the routes are recorded if both
        /// reach minmumCutedges; after the loops they are recorded again when either side had at
        /// least that many candidates. SearchReplaceableSubgraphsWithHeight later drops repeated
        /// records.
        /// </summary>
        public void DFSMatchedCutWithLevel(ModelGraphEdge a_edge, ModelGraphEdge b_edge, bool useHeight)
        {
            List<ModelGraphEdge> nextAsubs = new List<ModelGraphEdge>();
            List<ModelGraphEdge> nextBsubs = new List<ModelGraphEdge>();
            foreach (ModelGraphEdge e in a_edge.adjEdges)
            {
                ModelGraphEdge edge = e;
                if (this.a_labeled[edge.edgeIdx] == false)
                {
                    nextAsubs.Add(edge);
                    // Claiming all candidates before recursing keeps deeper steps from taking
                    // siblings at this level.
                    this.a_labeled[edge.edgeIdx] = true;
                }
            }
            foreach (ModelGraphEdge e in b_edge.adjEdges)
            {
                ModelGraphEdge edge = e;
                if (this.b_labeled[edge.edgeIdx] == false)
                {
                    nextBsubs.Add(edge);
                    this.b_labeled[edge.edgeIdx] = true;
                }
            }
            if (nextAsubs.Count == 0 || nextBsubs.Count == 0)
            {
                if (this.a_route.Count < this.minmumCutedges || this.b_route.Count < this.minmumCutedges) 
                    return;
                // The routes keep changing, so copies are stored.
                List<ModelGraphEdge> ao_edges = new List<ModelGraphEdge>(this.a_route);
                List<ModelGraphEdge> bo_edges = new List<ModelGraphEdge>(this.b_route);
                this.aEquCutPairs.Add(ao_edges);
                this.bEquCutPairs.Add(bo_edges);
            }
            foreach (ModelGraphEdge e in nextAsubs)
            {
                ModelGraphEdge nextAsub = e;
                this.a_route.Add(nextAsub);
                this.a_labeled[nextAsub.edgeIdx] = true;
                foreach (ModelGraphEdge ee in nextBsubs)
                {
                    ModelGraphEdge nextBsub = ee;
                    if (nextBsub == nextAsub) continue;
                    if (this.IsEqualEdgeWithHeight(nextAsub, nextBsub, a_edge, b_edge, useHeight))
                    {
                        this.b_route.Add(nextBsub);
                        this.b_labeled[nextBsub.edgeIdx] = true;
                        this.DFSMatchedCutWithLevel(nextAsub, nextBsub, useHeight);
                        // Unclaimed after the recursive call so the candidate can pair with
                        // another a edge.
                        this.b_labeled[nextBsub.edgeIdx] = false;
                        this.b_route.Remove(nextBsub);
                    }
                }
                this.a_labeled[nextAsub.edgeIdx] = false;
                this.a_route.Remove(nextAsub);
            }
            if (nextAsubs.Count >= this.minmumCutedges || nextBsubs.Count >= this.minmumCutedges)
            {
                List<ModelGraphEdge> ao_edges = new List<ModelGraphEdge>(this.a_route);
                List<ModelGraphEdge> bo_edges = new List<ModelGraphEdge>(this.b_route);
                this.aEquCutPairs.Add(ao_edges);
                this.bEquCutPairs.Add(bo_edges);
            }
        }
        /// <summary>
        /// Matches two edges by endpoint types in either order and, when useHeight and both parent
        /// edges are given, by level change from the parent.
        /// </summary>
        public bool IsEqualEdgeWithHeight(ModelGraphEdge e1, ModelGraphEdge e2, ModelGraphEdge e10, ModelGraphEdge e20, bool useHeight)
        {
            bool flag = false;
            // Parent level 1 to 2 (+1) on one side against 3 to 3 (0) on the other fails here
            // before types are compared.
            if (useHeight && e10 != null && e20 != null && (e1.level - e10.level) != (e2.level - e20.level)) return false;
            if ((e1.conntectingNodes[0].nodeType == e2.conntectingNodes[0].nodeType && e1.conntectingNodes[1].nodeType == e2.conntectingNodes[1].nodeType) ||
                (e1.conntectingNodes[0].nodeType == e2.conntectingNodes[1].nodeType && e1.conntectingNodes[1].nodeType == e2.conntectingNodes[0].nodeType)) 
            flag = true;
            return flag;
        }
    }
}
