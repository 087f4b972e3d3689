/*
 * Stores a graph of mesh components whose typed edges (symmetry, contact, underneath, upon)
 * describe how parts relate, and derives part groupings from it. Setup methods rebuild per-node
 * edge lists, find symmetric pairs that share a neighbour and label nodes with functionalities.
 * GetAllPartArrangements lists every connected subset of nodes as a PA.
 * GetAllSpatialPartArrangements then pairs PAs into SPAs, links each SPA to the PA covering its
 * nodes and computes descriptors. PAs and SPAs are found through string keys built from sorted
 * indices, so node and PA ingraphIndex values must equal their list positions, and several methods
 * borrow node.tag as a visited flag.
 */
using System.Collections.Generic;
using System.Linq;

using MyGeometry;

namespace SmartArrangement
{
    
    /// <summary>
    /// Group of component graph
    /// </summary>
    public class ComponentGraph : System.ICloneable
    {

        

        #region Prop

       public double ground_touch_ycoord;

       public string classname = "", meshfile = "", objfilename = "";
       public int graphIndex = -1, processingIndex = -1;

        public Mesh mesh;
        /// <summary>
        /// Set by MakeSelfCopy to a clone that shares node objects with this graph, so later node
        /// changes show in both.
        /// </summary>
        public ComponentGraph originalGraph;

        public List<MeshComponent> metaComponents, meshComponents;
        public List<List<MeshComponent>> symmetry_components_groups;

        public List<Contact> contacts;
        /// <summary>
        /// Snapshot list from StoreOriginalNodes; it holds the same node objects, so only later
        /// list edits, not node edits, are kept out of it.
        /// </summary>
        public List<ComponentGraphNode> original_nodes = new List<ComponentGraphNode>();
        public List<ComponentGraphNode> nodes = new List<ComponentGraphNode>();
        public List<ComponentGraphEdge> edges = new List<ComponentGraphEdge>();

        public List<List<ComponentGraphNode>> layer_nodes;
        /// <summary>
        /// Filled by GetSymmetryTriplets; FindNodeSymmfuncs and ComputeNodeFunctionalities iterate
        /// it without a null check, so they must run after it.
        /// </summary>
        public List<SymmetryTriplet> symmtryTriplets;

        /// <summary>
        /// Every connected node subset, from GetAllPartArrangements; CreateSPADict turns each list
        /// position into PA.ingraphIndex.
        /// </summary>
        public List<PA> allPAs;
        public List<SPA> allSPAs;
        /// <summary>
        /// Key is Map of a PA's sorted node ingraphIndex values, e.g. nodes at positions 3, 0 and 2
        /// give "#0#2#3".
        /// </summary>
        public Dictionary<string, PA> parrDict;
        /// <summary>
        /// Key is Map of the sorted allPAs positions of an SPA's PAs, e.g. PAs 7 and 2 give "#2#7".
        /// </summary>
        public Dictionary<string, SPA> spaDict;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor one.
        /// </summary>
        /// <param name="_nodes">Nodes of the graph.</param>
        /// <param name="_edges">Edges of the graph.</param>
        public ComponentGraph(List<ComponentGraphNode> _nodes, List<ComponentGraphEdge> _edges)
        {
            // The lists are kept by reference, so later changes by the caller show in this graph
            // and the reverse.
            nodes = _nodes;
            edges = _edges;
        }

        /// <summary>
        /// Constructor two.
        /// </summary>
        public ComponentGraph()
        {
            nodes = new List<ComponentGraphNode>();
            edges = new List<ComponentGraphEdge>();
        }
        #endregion
        // store original nodes
        public void StoreOriginalNodes()
        {
            this.original_nodes = new List<ComponentGraphNode>();
            this.original_nodes.AddRange(nodes);
        }

        /// <summary>
        /// Clears every node's edge list, drops Upon edges from the graph for good, then registers
        /// each remaining edge on both endpoints. Traversals here read node.edges, so this must run
        /// again whenever edges change.
        /// </summary>
        public void BuildAdjacency()
        {
            foreach (ComponentGraphNode nn in nodes)
            {
                nn.edges.Clear();
            }

            #region prune upon edges
            List<ComponentGraphEdge> res = new List<ComponentGraphEdge>();
            foreach (ComponentGraphEdge ee in edges)
            {
                if (ee.type != ComponentEdgeType.Upon)
                {
                    res.Add(ee);
                }
            }
            edges = res;
            #endregion

            foreach (ComponentGraphEdge ee in edges)
            {
                ee.start.edges.Add(ee);
                ee.end.edges.Add(ee);
            }
        }

        /// <summary>
        /// For each symmetric pair, finds every neighbour of one member that is also adjacent to
        /// the other, giving a triplet whose functionality comes from the edge between the first
        /// member and that neighbour: Contact gives contacting, Underneath supportive, Upon
        /// anti_supportive, and a Symmetry edge gives no triplet. Each pair is handled once, from
        /// whichever member comes first in nodes.
        /// </summary>
        public void GetSymmetryTriplets()
        {
            if (nodes == null)
                return;
            #region find full symmetry triplet
            foreach (ComponentGraphNode node in nodes)
            {
                node.tag = false;
                // getSymmetry sets symmetry from a Symmetry edge in node.edges; nodes without one
                // stay null and are skipped below.
                if (node.symmetry == null)
                    node.getSymmetry();
            }
            this.symmtryTriplets = new List<SymmetryTriplet>();
            foreach (ComponentGraphNode ss in nodes)
            {
                if (!ss.tag && ss.symmetry != null)
                {
                    foreach (ComponentGraphEdge edge in ss.edges)
                    {
                        // Edges are walked as undirected here, so the other endpoint is taken
                        // whichever end ss is.
                        ComponentGraphNode adjnode = (edge.start == ss) ? edge.end : edge.start;
                        bool hassym = false;
                        foreach (ComponentGraphEdge adjedge in adjnode.edges)
                        {
                            ComponentGraphNode next = (adjedge.start == adjnode) ? adjedge.end : adjedge.start;
                            if (next == ss.symmetry)
                            {
                                hassym = true; break;
                            }
                        }
                        if (hassym)
                        {
                            switch (edge.type)
                            {
                                case ComponentEdgeType.Contact:
                                    SymmetryTriplet symtri = new SymmetryTriplet(
                                        ss, ss.symmetry, adjnode, Functionality.contacting);
                                    symmtryTriplets.Add(symtri);
                                    break;
                                case ComponentEdgeType.Underneath:
                                    SymmetryTriplet symtri1 = new SymmetryTriplet(
                                        ss, ss.symmetry, adjnode, Functionality.supportive);
                                    symmtryTriplets.Add(symtri1);
                                    break;
                                case ComponentEdgeType.Upon:
                                    SymmetryTriplet symtri2 = new SymmetryTriplet(
                                        ss, ss.symmetry, adjnode, Functionality.anti_supportive);
                                    symmtryTriplets.Add(symtri2);
                                    break;
                            }
                        }
                    }
                    // Marking the mirror node stops it from starting the same pair again; tags are
                    // cleared after the loop so other traversals start fresh.
                    ss.tag = ss.symmetry.tag = true;
                }
            }
            foreach (ComponentGraphNode node in nodes)
            {
                node.tag = false;
            }
            #endregion
        }

        /// <summary>
        /// Copies each triplet's functionality into symmfuncs of its first two nodes. Duplicates
        /// are checked on nodes[0] only, and nodes[1] receives the value whenever nodes[0] does.
        /// </summary>
        public void FindNodeSymmfuncs()
        {
            foreach (SymmetryTriplet sc in symmtryTriplets)
            {
                if (!sc.nodes[0].symmfuncs.Contains(sc.functionality))
                {
                    sc.nodes[0].symmfuncs.Add(sc.functionality);
                    sc.nodes[1].symmfuncs.Add(sc.functionality);
                }
            }
        }

        /// <summary>
        /// Compute functionalities among nodes
        /// By now, only two type of symmetry triplets are considered
        /// 1) placed on the other side the anchor node;
        /// 2) placed underneath the anchor node.
        /// </summary>
        public void ComputeNodeFunctionalities()
        {
            //initialize
            foreach (SymmetryTriplet sc in symmtryTriplets)
            {
                // Each visit recreates the node's list, so a node in several triplets keeps only
                // the functionality of the last one and the pairwise loop below adds the others
                // back. E.g. a node in a supportive triplet and then a contacting one starts as
                // [contacting] and gains supportive below.
                foreach (ComponentGraphNode node in sc.nodes)
                {
                    node.functionalities = new List<Functionality>();
                    node.AddFunctionality(sc.functionality);
                }
            }
            #region some functionality may be subsumed by others
            int c = symmtryTriplets.Count;
            //You are supportive, so you will not be contacting.
            for (int i = 0; i < c - 1; i++)
            {
                SymmetryTriplet sc1 = symmtryTriplets[i];
                for (int j = i + 1; j < c; j++)
                {
                    SymmetryTriplet sc2 = symmtryTriplets[j];
                    Functionality func1 = sc1.functionality;
                    Functionality func2 = sc2.functionality;
                    if (func1 != func2)
                    {
                        //This section of code did not consider the case when 
                        //two pairs of leaging and hanging legs share the same node                        
                        //Be attentied, your anti-supportive may be contacting at the same time
                        if (!(func1 == Functionality.anti_supportive && func2 == Functionality.contacting)
                            && !(func1 == Functionality.contacting && func2 == Functionality.anti_supportive)
                            )
                        {
                            // ComponentGraphNode does not override Equals, so shared nodes are
                            // matched by reference.
                            IEnumerable<ComponentGraphNode> intersection = sc1.nodes.Intersect(sc2.nodes);
                            foreach (ComponentGraphNode commonNode in intersection)
                            {
                                if (!(commonNode.functionalities.Contains(func1)))
                                {
                                    commonNode.AddFunctionality(func1);
                                }
                                if (!(commonNode.functionalities.Contains(func2)))
                                {
                                    commonNode.AddFunctionality(func2);
                                }
                            }
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Removes Symmetry edges from the graph list and from every node's list. Matches are
        /// collected first because removing from a List inside its foreach throws
        /// InvalidOperationException. List.Remove uses ComponentGraphEdge.Equals, which matches
        /// endpoints in either order, so it removes the first edge joining the same two nodes.
        /// </summary>
        public void RemoveSymmetryEdges()
        {
            List<ComponentGraphEdge> symedges = new List<ComponentGraphEdge>();
            foreach (ComponentGraphEdge edge in edges)
            {
                if (edge.type == ComponentEdgeType.Symmetry)
                    symedges.Add(edge);
            }
            foreach (ComponentGraphEdge edge in symedges)
            {
                edges.Remove(edge);
            }
            foreach (ComponentGraphNode node in nodes)
            {
                // The same scratch list is reused for each node.
                symedges.Clear();
                foreach (ComponentGraphEdge edge in node.edges)
                {
                    if (edge.type == ComponentEdgeType.Symmetry)
                        symedges.Add(edge);
                }
                foreach (ComponentGraphEdge edge in symedges)
                {
                    node.edges.Remove(edge);
                }
            }
        }

        #region methods

        /// <summary>
        /// Clone.
        /// </summary>
        /// <returns>Implement ICloneable.</returns>
        public object Clone()
        {
            // Shallow copy: classname, meshfile and graphIndex are copied, nodes are the same
            // objects, and edges are new objects pointing at those shared nodes. The nodes' own
            // edges lists still hold the original edges, and shape_distri arrays are shared.
            ComponentGraph newCG = new ComponentGraph();

            newCG.classname = this.classname;
            newCG.meshfile = this.meshfile;
            newCG.graphIndex = this.graphIndex;

            newCG.nodes = new List<ComponentGraphNode>();
            newCG.edges = new List<ComponentGraphEdge>();

            foreach (ComponentGraphNode node in nodes)
            {
                newCG.nodes.Add(node);
            }

            foreach (ComponentGraphEdge edge in edges)
            {
                ComponentGraphEdge newEdge = new ComponentGraphEdge(edge.start, edge.end, edge.directional);

                newEdge.type = edge.type;
                newEdge.hostGraphIndex = edge.hostGraphIndex;
                newEdge.shape_distri = edge.shape_distri;

                newCG.edges.Add(newEdge);
            }
            return newCG;
        }

        /// <summary>
        /// For each Contact edge, compares every vertex of one component mesh with every vertex of
        /// the other (VertexCount times VertexCount distance checks) and records the midpoint of
        /// the closest pair as a Contact holding both components. E.g. closest vertices (0,0,0) and
        /// (0,2,0) give a contact at (0,1,0). With strict &lt; the first closest pair found wins
        /// ties; if a mesh has no vertices the point stays the default Vector3d.
        /// </summary>
        public void ComputeContacts()
        {
            contacts = new List<Contact>();
            foreach (ComponentGraphEdge cpe in edges)
            {
                if (cpe.type == ComponentEdgeType.Contact)
                {
                    MeshComponent m1 = cpe.start.meshComponent;
                    MeshComponent m2 = cpe.end.meshComponent;
                    double mindist = double.MaxValue;
                    Vector3d minpoint = new Vector3d();
                    for (int i = 0; i < m1.mesh.VertexCount; i++)
                    {
                        // VertexPos is a flat coordinate array, so vertex i starts at offset i *
                        // 3.
                        Vector3d v1 = new Vector3d(m1.mesh.VertexPos, i * 3);
                        for (int j = 0; j < m2.mesh.VertexCount; j++)
                        {
                            Vector3d v2 = new Vector3d(m2.mesh.VertexPos, j * 3);
                            double d = (v2 - v1).Length();
                            if (d < mindist)
                            {
                                minpoint = (v1 + v2) / 2.0;
                                mindist = d;
                            }
                        }
                    }

                    Contact c = new Contact(minpoint);
                    c.AddComponent(m1);
                    c.AddComponent(m2);
                    contacts.Add(c);
                }
            }
        }

        /// <summary>
        /// Creates the list on first use and skips c when Contains already finds it.
        /// </summary>
        public void AddContact(Contact c)
        {
            if (contacts == null)
            {
                contacts = new List<Contact>();
            }
            if (!contacts.Contains(c))
            {
                contacts.Add(c);
            }
        }

        /// <summary>
        /// Adds one undirected Symmetry edge per symmetric pair to the graph's edge list only; node
        /// edge lists are not updated. Contains goes through ComponentGraphEdge.Equals, which
        /// ignores type, so a pair already joined by any edge gets no Symmetry edge.
        /// </summary>
        public void AddSymmetryEdges()
        {
            foreach (ComponentGraphNode node in nodes)
            {
                node.tag = false;
            }
            foreach (ComponentGraphNode node in nodes)
            {
                if (!node.tag && node.symmetry != null)
                {
                    ComponentGraphEdge edge = new ComponentGraphEdge(node, node.symmetry, false);
                    edge.type = ComponentEdgeType.Symmetry;
                    if (!edges.Contains(edge))
                        edges.Add(edge);
                    node.tag = node.symmetry.tag = true;
                }
            }
            foreach (ComponentGraphNode node in nodes)
            {
                node.tag = false;
            }
        }

        /// <summary>
        /// Sets both index and ingraphIndex to each node's position in nodes; the dictionary keys
        /// rely on ingraphIndex matching that position.
        /// </summary>
        public void SetNodeIndex()
        {
            int i = 0;
            foreach (ComponentGraphNode node in nodes)
            {
                node.index = i++;
            }

            int j = 0;
            foreach (ComponentGraphNode node in nodes)
            {
                node.ingraphIndex = j++;
            }
        }

        /// <summary>
        /// adjnodes takes neighbours over every edge type, Symmetry included.
        /// </summary>
        public void GetNodeAdjacency()
        {
            foreach (ComponentGraphNode node in nodes)
            {
                node.GetAdjNodes();
            }
        }

        public void MakeSelfCopy()
        {
            originalGraph = Clone() as ComponentGraph;
        }

        /// <summary>
        /// Clears tag on each node and, for compound nodes, on all their leaves.
        /// </summary>
        public void ResetNodesTags()
        {
            foreach (ComponentGraphNode node in nodes)
            {
                node.tag = false;
                if (node.kids != null)
                {
                    List<ComponentGraphNode> leaves = node.GetLeafNodes();
                    foreach (ComponentGraphNode leaf in leaves)
                    {
                        leaf.tag = false;
                    }
                }
            }
        }
        #endregion

        #region Complete an Entire arrangement with our algorithm

        /// <summary>
        /// Tries every node subset of every size from 1 to the node count and keeps those that form
        /// a connected component over non-Symmetry edges. The number of subsets is 2^n − 1, e.g. 10
        /// nodes give 1023 candidates. Each array from combs is used as indices into nodes, and
        /// that order is stored in nodeIndices.
        /// </summary>
        public void GetAllPartArrangements()
        {
            List<PA> result = new List<PA>();
            ComponentGraph graph = this;
            int count = graph.nodes.Count;

            for (int i = 1; i <= count; i++)
            {

                List<int[]> combinationSet = new List<int[]>();
                int[] l_list = new int[i];
                HelperFunction.combs(count, i, l_list, combinationSet);

                foreach (int[] combination in combinationSet)
                {
                    List<ComponentGraphNode> combinationNodes = new List<ComponentGraphNode>();
                    List<int> combinationNodesId = new List<int>();
                    foreach (var index in combination)
                    {
                        combinationNodesId.Add(index);
                        combinationNodes.Add(graph.nodes[index]);
                    }
                    if (IsAConnectedComponent(combinationNodes))
                    {
                        PA new_pa = new PA(graph, combinationNodes);
                        new_pa.nodeIndices = combinationNodesId.ToArray();
                        result.Add(new_pa);
                    }
                }
            }
            graph.allPAs = result;
        }


        /// <summary>
        /// Returns at once when the dictionary exists, so ClearAllPASPA is needed before a rebuild.
        /// Renumbers ingraphIndex to list positions before keying. Dictionary.Add throws
        /// ArgumentException if two PAs cover the same node set.
        /// </summary>
        private void CreateParrDict()
        {
            if (parrDict != null)
                return;
            // initialization to make sure ingraphIndices of nodes are correct
            int indexer_1 = 0;
            foreach (var node in this.nodes)
            {
                node.ingraphIndex = indexer_1++;
            }

            this.parrDict = new Dictionary<string, PA>();
            foreach (var pa in this.allPAs)
            {
                List<int> indices = new List<int>();
                foreach (var node in pa.nodes)
                {
                    indices.Add(node.ingraphIndex);
                }
                indices.Sort();
                this.parrDict.Add(Map(indices.ToArray()), pa);
            }
        }

        /// <summary>
        /// Builds SPAs as pairs of PAs (k = 2). For each group count i from 2 up to the node count,
        /// division yields groupings of node indices. A grouping is used only when every group is
        /// the exact key of a PA, meaning a connected subset written in the same ascending order.
        /// Every pair of its groups whose union is connected becomes an SPA. Repeated pairs are
        /// then removed, SPAs are linked to PAs and descriptors are computed.
        /// </summary>
        public void GetAllSpatialPartArrangements()
        {
            int k = 2;
            ComponentGraph graph = this;
            if (graph.allPAs == null)
            {
                graph.GetAllPartArrangements();
            }
            if (graph.parrDict == null)
            {
                graph.CreateParrDict();
            }

            List<SPA> result = new List<SPA>();
            int count = graph.nodes.Count;

            // With fewer than two nodes allSPAs is left as it was and no descriptors are computed.
            if (count < k) return;

            for (int i = k; i <= count; i++)
            {
                List<List<int[]>> hashset = null;
                HelperFunction.division(count, i, out hashset);
                foreach (var item in hashset)
                {
                    bool flag = true;
                    foreach (var arr in item)
                    {
                        string key = Map(arr);
                        if (!parrDict.ContainsKey(key))
                        {
                            flag = false; break;
                        }
                    }
                    if (flag)
                    {
                        List<PA> temp_parrs = new List<PA>();
                        foreach (var arr in item)
                        {
                            string key = Map(arr);
                            temp_parrs.Add(parrDict[key]);
                        }
                        int[] stub = new int[k];
                        List<int[]> ksets = new List<int[]>();
                        HelperFunction.combs(i, k, stub, ksets);
                        foreach (var ius in ksets)
                        {
                            List<PA> parr_pair = new List<PA>();
                            foreach (int iu in ius)
                            {
                                parr_pair.Add(temp_parrs[iu]);
                            }
                            // For a pair this checks that the two PAs' nodes together are
                            // connected.
                            if (IsValidPATriplet(parr_pair))
                            {
                                SPA temp = new SPA(graph, parr_pair);
                                List<ComponentGraphNode> spa_nodes = new List<ComponentGraphNode>();
                                foreach (PA pa in parr_pair)
                                {
                                    spa_nodes.AddRange(pa.nodes);
                                }
                                // Functionalities come from the edges leaving the combined node
                                // set.
                                temp.functionalities = GetFunctionalities(spa_nodes);
                                result.Add(temp);
                            }
                        }
                    }
                }
            }

            // identify unique SPAs
            int count_2 = result.Count;
            // SPA j is marked a repeat of an earlier i when all of i's PAs are in j. For two
            // distinct PAs this means the same pair, which can come from several groupings, and
            // the first occurrence is kept.
            bool[] spa_identity = new bool[count_2];
            for (int i = 0; i < count_2 - 1; i++)
            {
                SPA odd = result[i];
                for (int j = i + 1; j < count_2; j++)
                {
                    if (!spa_identity[j])
                    {
                        SPA even = result[j];
                        IEnumerable<PA> common_parrs = odd.parrs.Intersect(even.parrs);
                        if (common_parrs.Count() == odd.parrs.Count)
                        {
                            spa_identity[j] = true;
                        }
                    }
                }
            }

            graph.allSPAs = new List<SPA>();
            for (int i = 0; i < count_2; i++)
            {
                if (!spa_identity[i])
                {
                    graph.allSPAs.Add(result[i]);
                }
            }

            // Must follow the filling of allSPAs, since it builds spaDict from it.
            ConnectSPAsAndPAs();

            ComputeSPADescriptors();
        }

        public void ComputeSPADescriptors()
        {
            if (this.allSPAs == null)
                return;
            foreach (var spa in this.allSPAs)
            {
                spa.ComputeDescriptor();
            }
        }

        /// <summary>
        /// Numbers each PA by its position in allPAs, then keys each SPA by its PAs' sorted
        /// numbers. Like CreateParrDict, it builds only once until ClearAllPASPA and throws on a
        /// repeated key.
        /// </summary>
        private void CreateSPADict()
        {
            if (spaDict != null)
                return;
            // initialization to make sure ingraphIndices of nodes are correct
            int indexer_1 = 0;
            foreach (var pa in this.allPAs)
            {
                pa.ingraphIndex = indexer_1++;
            }

            this.spaDict = new Dictionary<string, SPA>();
            foreach (var spa in this.allSPAs)
            {
                List<int> indices = new List<int>();
                foreach (var pa in spa.parrs)
                {
                    // because we know pa.ingraphIndex is the order of PA's index in allPAs.
                    indices.Add(pa.ingraphIndex);
                }
                indices.Sort();
                this.spaDict.Add(Map(indices.ToArray()), spa);
            }
        }

        /// <summary>
        /// Registers each SPA as a kid of the PA that covers exactly the union of its nodes. The
        /// indexer throws KeyNotFoundException when no PA has that node set, e.g. when the two PAs
        /// share a node so its index appears twice.
        /// </summary>
        private void ConnectSPAsAndPAs()
        {
            if (allSPAs == null || allPAs == null)
                return;
            // create part arrangement dictionary if necessary
            CreateParrDict();
            // create spatial part arrangement if necessary
            CreateSPADict();

            foreach (var item in allSPAs)
            {
                List<int> indexer = new List<int>();
                foreach (var pA in item.parrs)
                {
                    foreach (var node in pA.nodes)
                    {
                        indexer.Add(node.ingraphIndex);
                    }
                }
                indexer.Sort();

                this.parrDict[Map(indexer.ToArray())].AddKidSPA(item);
            }
        }


        ///////////////////////////////// Utility functions /////////////////////////////////
        public static bool IsAConnectedComponent(List<ComponentGraphNode> parr_nodes)
        {
            List<ComponentGraphNode> nodes = parr_nodes;
            if (nodes.Count <= 1)
                return true;

            foreach (var node in nodes)
            {
                node.tag = false;
            }
            ComponentGraphNode start_node = nodes[0];
            Queue<ComponentGraphNode> queue = new Queue<ComponentGraphNode>();
            List<ComponentGraphNode> newnodes = new List<ComponentGraphNode>();

            queue.Enqueue(start_node);
            newnodes.Add(start_node);
            start_node.tag = true;
            while (queue.Count > 0)
            {
                ComponentGraphNode cur_node = queue.Dequeue();
                foreach (var edge in cur_node.edges)
                {
                    if (edge.type != ComponentEdgeType.Symmetry)
                    {
                        ComponentGraphNode next_node = (edge.start == cur_node) ? edge.end : edge.start;
                        if (!next_node.tag && nodes.Contains(next_node))
                        {
                            queue.Enqueue(next_node);
                            newnodes.Add(next_node);
                            next_node.tag = true;
                        }
                    }
                }
            }
            if (newnodes.Count != nodes.Count)
                return false;
            else return true;
        }

        //is ordered
        private static bool IsValidPATriplet(List<PA> parrs)
        {
            List<ComponentGraphNode> nodes = new List<ComponentGraphNode>();
            foreach (var pa in parrs)
            {
                nodes.AddRange(pa.nodes);
            }
            return IsAConnectedComponent(nodes);
        }

        /// <summary>
        /// Gives each integer a leading "#", e.g. [1, 23] gives "#1#23", which stays distinct from
        /// [12, 3].
        /// </summary>
        private string Map(int[] integers)
        {
            string key = "";
            foreach (var item in integers)
            {
                key += "#" + item;
            }
            return key;
        }

        /// <summary>
        /// Collects the distinct functionalities of edges that leave the node set, ignoring
        /// Symmetry edges. An Underneath edge gives supportive when the set's node is its start and
        /// anti_supportive when it is the end; Contact and any other type give contacting.
        /// ground_touching is appended once if any node touches the ground.
        /// </summary>
        public static List<Functionality> GetFunctionalities(List<ComponentGraphNode> nodes)
        {
            List<Functionality> funcs = new List<Functionality>();
            // enumerate contact edges
            foreach (var node in nodes)
            {
                foreach (var edge in node.edges)
                {
                    if (edge.type != ComponentEdgeType.Symmetry)
                    {
                        ComponentGraphNode op_node = (node == edge.start) ? edge.end : edge.start;
                        if (!nodes.Contains(op_node))
                        {
                            Functionality func = Functionality.contacting;
                            switch (edge.type)
                            {
                                case ComponentEdgeType.Underneath:
                                    if (edge.start == node)
                                    {
                                        func = Functionality.supportive;
                                    }
                                    else
                                    {
                                        func = Functionality.anti_supportive;
                                    }
                                    break;
                                case ComponentEdgeType.Contact:
                                    func = Functionality.contacting;
                                    break;
                                default:
                                    break;
                            }
                            if (!funcs.Contains(func))
                            {
                                funcs.Add(func);
                            }
                        }
                    }
                }
            }
            // ground touching
            foreach (var node in nodes)
            {
                if (node.isgroundcontact)
                {
                    funcs.Add(Functionality.ground_touching);
                    break;
                }
            }

            return funcs;
        }

        /// <summary>
        /// Return a list of graph nodes
        /// </summary>
        /// <param name="pa">Target part arrangement</param>
        /// <param name="kcolors">Number of colors to be assigned</param>
        /// <returns></returns>
        public List<SPA> GetColoredSPAs(PA pa, int kcolors)
        {
            // count nodes
            List<ComponentGraphNode>[] nodesArrayByColor = new List<ComponentGraphNode>[kcolors];
            // Buckets the PA's nodes by colorIndex, which must lie in 0 to kcolors − 1; a node
            // with the default color index makes the method return null. Each non-empty bucket
            // whose sorted key names a PA is kept, then each pair of kept PAs found in spaDict
            // gives an SPA. E.g. nodes 0 and 1 with color 0 and node 2 with color 1 look up "#0#1"
            // and "#2". parrDict and spaDict are read without null checks, so
            // GetAllSpatialPartArrangements must have run first.
            for (int i = 0; i < kcolors; i++)
            {
                nodesArrayByColor[i] = new List<ComponentGraphNode>();
            }
            foreach (var node in pa.nodes)
            {
                if (node.colorIndex == MeshView.DEFAULTCOLORINDEX)
                {
                    return null;
                }
                nodesArrayByColor[node.colorIndex].Add(node);
            }
            // vars
            List<PA> parrs = new List<PA>();
            foreach (var arr in nodesArrayByColor)
            {
                if (arr.Count > 0)
                {
                    List<int> indices = new List<int>();
                    foreach (var node in arr)
                    {
                        indices.Add(node.ingraphIndex);
                    }
                    indices.Sort();
                    string key = Map(indices.ToArray());
                    if (parrDict.ContainsKey(key))
                    {
                        parrs.Add(parrDict[key]);
                    }
                }
            }
            List<SPA> spas = new List<SPA>();
            int count = parrs.Count;
            for (int i = 0; i < count - 1; i++)
            {
                PA odd = parrs[i];
                for (int j = i + 1; j < count; j++)
                {
                    PA even = parrs[j];
                    List<int> indices = new List<int>();
                    // The pair key uses PA.ingraphIndex as set by CreateSPADict.
                    indices.Add(odd.ingraphIndex);
                    indices.Add(even.ingraphIndex);
                    indices.Sort();
                    string key = Map(indices.ToArray());
                    if (spaDict.ContainsKey(key))
                    {
                        spas.Add(spaDict[key]);
                    }
                }
            }
            return spas;
        }

        /// <summary>
        /// Nulling the dictionaries lets CreateParrDict and CreateSPADict rebuild them on the next
        /// run.
        /// </summary>
        public void ClearAllPASPA()
        {
            this.allSPAs = null;
            this.allPAs = null;
            this.parrDict = null;
            this.spaDict = null;
        }

        #endregion
    }
}
