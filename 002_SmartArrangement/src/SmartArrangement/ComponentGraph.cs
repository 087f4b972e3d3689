using System;
using System.Collections.Generic;
using System.Linq;


using Emgu.CV.Structure;

using MyGeometry;

namespace SmartArrangement
{
    /// <summary>
    /// Graph of mesh parts: nodes are parts, edges are contact, support or symmetry relations. Part
    /// arrangements (PA) are connected node subsets; SPAs are valid pairs of them.
    /// </summary>
    public class ComponentGraph:ICloneable
    {
        //these 2 tags are for identifying the graph after it got modified. for example, due to symmetry groups modification, it will split into several graphs each with a name indicating its origin, which is important because we can generate apriori by studying them
        public string classname = ""; //there are a few samples in a class which share the same apriori
        public string meshfile = "";

        public string objfilename = "";
        //as each graph is an example with respect to an apriori, each pair comp/graph is unique, therefore the top level graph is unique also. 
        //its index is used to identify it
        public int graphIndex = -1;
        public int processingIndex = -1; //this is the index of a graph that needs to be processed, aka, either setup apriori model, or answer queries

        //this is the y-ccord value of the point whiich is the average of all y(min) in vertices, which should reveal the ground-contact surface
        public double ground_touch_ycoord = 0.0;

        public Mesh mesh = null; //this mesh contains a an object from a generic class . so all mehses are aligned into a certian direction

        public ComponentGraph originalGraph=null; //use for template selection algorithm. making deep copy, so the original graph is totally separated from the modified one.
        public List<MeshComponent> metaComponents=null;
        public List<MeshComponent> meshComponents=null;
        public List<List<MeshComponent>> symmetry_components_groups = null;

        public List<Contact> contacts=null; //a shared face between two mesh-components def 3.3
        //notice the symmetry edges are also not in the build model list. it is added during the algoritm for computing ss-pagg

        public List<List<ComponentGraphNode>> layer_nodes = null;

        public List<ComponentGraphNode> original_nodes = new List<ComponentGraphNode>(); //original node are always there. that is, when we process symmetry edges and further separate the graph, we still have the original graph, to which the user was required to 
        //give the supports
        public List<ComponentGraphNode> nodes = new List<ComponentGraphNode>();
        public List<ComponentGraphEdge> edges = new List<ComponentGraphEdge>();
        public List<SymmetryTriplet> symmtryTriplets = null;
        public List<PA> allPAs = null;    //must be in certain order
        public List<SPA> allSPAs = null;
        public Dictionary<string, PA> parrDict=null;
        public Dictionary<string, SPA> spaDict=null;

        /// <summary>
        /// The lists are taken as given, not copied, so the caller and this graph share them.
        /// </summary>
        public ComponentGraph(List<ComponentGraphNode> _nodes, List<ComponentGraphEdge> _edges)
        {
            nodes = _nodes;
            edges = _edges;
        }
        public ComponentGraph()
        {
            nodes = new List<ComponentGraphNode>();
            edges = new List<ComponentGraphEdge>();
        }

        /// <summary>
        /// Takes a snapshot of the node list; later changes to nodes do not alter it, though the
        /// node objects themselves are shared.
        /// </summary>
        public void StoreOriginalNodes()
        {
            original_nodes = new List<ComponentGraphNode>();
            original_nodes.AddRange(nodes);
        }

        /// <summary>
        /// Rebuilds each node's edge list from the graph edges. Upon edges are dropped from the
        /// graph for good, so each support relation is kept once, as an Underneath edge whose start
        /// is the supporting node.
        /// </summary>
        public void BuildAdjacency() //called in many other classes
        {
            foreach (ComponentGraphNode node in nodes)
                node.edges.Clear();

            List<ComponentGraphEdge> removeedges = new List<ComponentGraphEdge>();
            foreach (ComponentGraphEdge e in edges)
                if (e.type != ComponentEdgeType.Upon) removeedges.Add(e);

            // The name is misleading: this list holds the edges that are kept, not the ones
            // removed.
            edges = removeedges;

            foreach (ComponentGraphEdge e in edges)
            {
                e.start.edges.Add(e);
                e.end.edges.Add(e);
            }
        }

        //function deals with two cases: whether the node symmetry has been gotten
        public void GetSymmetryTriplets()
        {
            if (nodes == null) return;

            foreach (ComponentGraphNode node in nodes)
            {
                node.tag = false;
                if (node.symmetry == null)
                    node.getSymmetry();
            }
            symmtryTriplets = new List<SymmetryTriplet>();
            foreach (ComponentGraphNode node1 in nodes) //the Order in which the enumeration proceeds is undefinded
            {
                // The partner of an earlier node is skipped, so each symmetric pair gives its
                // triplets only once.
                if (node1.tag) continue;
                if (node1.symmetry != null)
                {
                    foreach (ComponentGraphEdge e in node1.edges)
                    {
                        ComponentGraphNode node3 = e.start == node1 ? e.end : e.start;
                        bool f = false;
                        foreach (ComponentGraphEdge ee in node3.edges)
                        {
                            ComponentGraphNode node4 = ee.start == node3 ? ee.end : ee.start;
                            if (node4 == node1.symmetry)
                            {
                                f = true;
                                break;
                            }
                        }

                        // Only neighbours that also touch the symmetric node form a triplet.
                        if (!f) continue; //b is already a singleton

                        // Symmetry edges, and any other type not listed here, never produce a
                        // triplet.
                        switch (e.type)
                        {
                            case ComponentEdgeType.Contact:
                                SymmetryTriplet triple1 = new SymmetryTriplet(node1, node1.symmetry, node3, Functionality.contacting);
                                symmtryTriplets.Add(triple1);
                                break;
                            case ComponentEdgeType.Underneath:
                                SymmetryTriplet triple2 = new SymmetryTriplet(node1, node1.symmetry, node3, Functionality.supportive);
                                symmtryTriplets.Add(triple2);
                                break;
                            case ComponentEdgeType.Upon:
                                SymmetryTriplet triple3 = new SymmetryTriplet(node1, node1.symmetry, node3, Functionality.anti_supportive);
                                symmtryTriplets.Add(triple3);
                                break;
                        }
                    }
                    // This assumes symmetry is mutual. If the partner is not in nodes, its tag
                    // stays set after the final reset.
                    node1.tag = node1.symmetry.tag = true;
                }
            }

            foreach (ComponentGraphNode node in nodes)
            {
                node.tag = false;
            }
        }
        //map node with all triplets belonging to this node/component, and coversely map triplet with all nodes/components belonging to this triplet
        public void FindNodeSymmfuncs()
        {
            foreach (SymmetryTriplet triplet in this.symmtryTriplets)
            {
                if (!triplet.nodes[0].symmfuncs.Contains(triplet.functionality))
                {
                    triplet.nodes[0].symmfuncs.Add(triplet.functionality);
                    triplet.nodes[1].symmfuncs.Add(triplet.functionality);
                }
            }
        }
        /// <summary>
        /// The symmetry triplets must already be computed. A node in several triplets has its list
        /// reset by each one, so only the last triplet's functionality survives this first pass.
        /// </summary>
        public void ComputeNodeFunctionalities()
        {
            foreach (SymmetryTriplet triplet in this.symmtryTriplets)
            {
                foreach (ComponentGraphNode node in triplet.nodes)
                {
                    node.functionalities = new List<Functionality>();
                    node.AddFunctionality(triplet.functionality);
                }
            }

            int count = this.symmtryTriplets.Count;
            for (int i = 0; i < count; ++i)
            {
                var triplet1 = this.symmtryTriplets[i];
                for (int j = i + 1; j < count; ++j)
                {
                    var triplet2 = this.symmtryTriplets[j];

                    Functionality f1 = triplet1.functionality;
                    Functionality f2 = triplet2.functionality;

                    // Equal functionalities add nothing. The contacting and anti_supportive pair
                    // is also skipped, so only pairs that involve supportive, or other values,
                    // merge into shared nodes.
                    if (f1 == f2 || (f1 == Functionality.anti_supportive && f2 == Functionality.contacting) || (f1 == Functionality.contacting && f2 == Functionality.anti_supportive))
                        continue;

                    IEnumerable<ComponentGraphNode> inter = triplet1.nodes.Intersect(triplet2.nodes);
                    foreach (ComponentGraphNode node in inter)
                    {
                        if (!node.functionalities.Contains(f1))
                        {
                            node.AddFunctionality(f1);
                        }

                        if (!node.functionalities.Contains(f2))
                        {
                            node.AddFunctionality(f2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Symmetry edges must be removed from both the graph list and every node's list, or
        /// connectivity tests would still see them.
        /// </summary>
        public void RemoveSymmetryEdges()
        {
            List<ComponentGraphEdge> removeEdges = new List<ComponentGraphEdge>();
            foreach (ComponentGraphEdge e in this.edges)
            {
                if (e.type == ComponentEdgeType.Symmetry)
                    removeEdges.Add(e);
            }

            foreach (ComponentGraphEdge e in removeEdges)
            {
                this.edges.Remove(e);
            }

            foreach (ComponentGraphNode node in this.nodes)
            {
                removeEdges.Clear();
                foreach (ComponentGraphEdge e in node.edges)
                {
                    if (e.type == ComponentEdgeType.Symmetry)
                        removeEdges.Add(e);
                }

                foreach (ComponentGraphEdge e in removeEdges)
                {
                    node.edges.Remove(e);
                }
            }
        }

        /// <summary>
        /// The clone is shallow. Node objects are shared with the original, while edges are new
        /// objects that still point at the shared nodes. Node edge lists still refer to the old
        /// edges, so BuildAdjacency is needed on the clone.
        /// </summary>
        public object Clone()
        {
            ComponentGraph g = new ComponentGraph();
            g.classname = classname;
            g.meshfile = meshfile;
            g.graphIndex = graphIndex;

            g.nodes = new List<ComponentGraphNode>();
            g.edges = new List<ComponentGraphEdge>();

            foreach (ComponentGraphNode n in nodes)
            {
                g.nodes.Add(n);
            }

            foreach (ComponentGraphEdge e in edges)
            { 
                ComponentGraphEdge ne = new ComponentGraphEdge(e.start,e.end,e.directional);
                ne.type = e.type; ne.hostGraphIndex = e.hostGraphIndex; ne.shape_distri = e.shape_distri;
                g.edges.Add(ne); 
            }

            return g;
        }

        /// <summary>
        /// For each contact edge, the contact point is the midpoint of the closest vertex pair
        /// between the two meshes. The search is O(n*m) in vertex counts. If either mesh has no
        /// vertices, the point stays at the default vector.
        /// </summary>
        public void ComputeContacts()
        {
            contacts = new List<Contact>();
            foreach (ComponentGraphEdge e in edges)
            {
                if (e.type == ComponentEdgeType.Contact)
                {
                    MeshComponent mc1 = e.start.meshComponent;
                    MeshComponent mc2 = e.end.meshComponent;
                    double minv = double.MaxValue;
                    Vector3d best_point = new Vector3d();
                    for (int i = 0; i < mc1.mesh.VertexCount; i++)
                    {
                        Vector3d p1 = new Vector3d(mc1.mesh.VertexPos, i * 3);
                        for(int j=0; j<mc2.mesh.VertexCount; j++)
                        {
                            Vector3d p2 = new Vector3d(mc2.mesh.VertexPos, j * 3);
                            double v = (p2 - p1).Length();
                            if(v < minv)
                            {
                                best_point = (p1 + p2) / 2;
                                minv = v;
                            }
                        }
                    }

                    Contact c = new Contact(best_point);
                    c.AddComponent(mc1);
                    c.AddComponent(mc2);
                    contacts.Add(c);
                }
            }
        }

        public void AddContact(Contact c)
        {
            if (contacts == null) contacts = new List<Contact>();
            if (!contacts.Contains(c))
            {
                contacts.Add(c);
            }
        }

        public void AddSymmetryEdges()
        {
            foreach (ComponentGraphNode node in nodes)
            {
                node.tag = false;
            }

            foreach (ComponentGraphNode node in nodes)
            {
                if (node.tag) continue;

                if (node.symmetry != null)
                {
                    // Contains uses ComponentGraphEdge's own equality, so duplicates are caught
                    // only if that type compares by its ends.
                    ComponentGraphEdge e = new ComponentGraphEdge(node, node.symmetry, false);
                    e.type = ComponentEdgeType.Symmetry;
                    if (!edges.Contains(e))
                    {
                        edges.Add(e);
                    }
                    node.tag = node.symmetry.tag = true;
                }
            }
            //this is necessary because algorithms differs
            foreach (ComponentGraphNode node in nodes)
            {
                node.tag = false;
            }
        }

        /// <summary>
        /// index and ingraphIndex both get the position in the current node list. CreateParrDict
        /// relies on ingraphIndex matching that position.
        /// </summary>
        public void SetNodeIndex()
        {
            int nodeIndex = 0;
            foreach (ComponentGraphNode node in this.nodes)
                node.index = nodeIndex++;

            int nodeIndex2 = 0;
            foreach (ComponentGraphNode node in this.nodes)
                node.ingraphIndex = nodeIndex2++;
        }

        public void GetNodeAdjacency()
        {
            foreach (ComponentGraphNode node in nodes)
                node.GetAdjNodes();
        }

        public void MakeSelfCopy()
        {
            originalGraph = this.Clone() as ComponentGraph;
        }

        public void ResetNodesTags()
        {
            foreach (ComponentGraphNode node in nodes)
            {
                node.tag = false;
                if (node.kids != null)
                {
                    List<ComponentGraphNode> leaf = node.GetLeafNodes();
                    foreach (ComponentGraphNode l in leaf)
                        l.tag = false;
                }
            }
        }
        //try to explain the order of nodes in temporares: seems as an enumrate order, beginning with index 0
        //all pas are computed based on the indices we have from 0 to size-1. compare triplets with pairs, we identity on the indices, a value not object.
        public void GetAllPartArrangements() //this actually works as a preprocess for updating all slot information
        {        
            var pas = new List<PA>();
            var graph = this;
            int num = graph.nodes.Count; //it is impossible not to find a feasible arrangement. only when num=0, there is no pa found

            for (int size = 1; size <= num; size++)
            {
                var temporares = new List<int[]>();
                int[] temporare = new int[size];
                HelperFunction.combs(num, size, temporare, temporares);

                foreach (int[] comb in temporares)
                {
                    var parr = new List<ComponentGraphNode>();
                    var indices = new List<int>();

                    foreach (int ind in comb)
                    {
                        indices.Add(ind);
                        parr.Add(graph.nodes[ind]);
                    }

                    if (IsAConnectedComponent(parr))
                    {
                        var pa2 = new PA(graph, parr);
                        pa2.nodeIndices = indices.ToArray();
                        pas.Add(pa2);
                    }
                }
            }

            graph.allPAs = pas;
        }

        /// <summary>
        /// Keys are sorted node positions joined by "#". For nodes 2 and 0 the key is "#0#2". The
        /// dictionary is built only once, so it becomes stale if nodes change, unless parrDict is
        /// set back to null first.
        /// </summary>
        private void CreateParrDict()
        {
            if (parrDict != null)
                return;

            int ind = 0;
            foreach (ComponentGraphNode node in nodes)
            {
                node.ingraphIndex = ind++;
            }

            this.parrDict = new Dictionary<string, PA>(); //this dict stores the pa only, and use the pa-node-index to represent an unique key value
            foreach (PA pa in this.allPAs)
            {
                List<int> indexList = new List<int>();
                foreach (ComponentGraphNode node in pa.nodes)
                {
                    indexList.Add(node.ingraphIndex);
                }
                indexList.Sort();
                this.parrDict.Add(Map(indexList.ToArray()), pa);
            }
        }

        /// <summary>
        /// Splits the nodes into k blocks. A split counts only if every block is a known PA. Each
        /// connected pair of blocks then becomes an SPA. Pairs found in different splits are
        /// removed as duplicates.
        /// </summary>
        public void GetAllSpatialPartArrangements()
        { 
            const int minTripleSize = 2;
            var graph = this;
            if (graph.allPAs == null) graph.GetAllPartArrangements();
            if (graph.parrDict == null) graph.CreateParrDict();

            var allSpas = new List<SPA>();
            int num = graph.nodes.Count;

            // With fewer than 2 nodes, allSPAs is left unchanged, and no dictionaries or
            // descriptors are built.
            if (num < minTripleSize) return;

            for (int k = minTripleSize; k <= num; k++)
            {
                List<List<int[]>> divisions = null;
                HelperFunction.division(num, k, out divisions);

                foreach (List<int[]> div in divisions)
                {
                    bool validdiv = true;
                    foreach (int[] parr_ind in div)
                    {
                        string mapkey = Map(parr_ind);
                        if (!parrDict.ContainsKey(mapkey))
                        {
                            validdiv = false; //we have an invalid division!
                            break;
                        }
                    }

                    if (validdiv)  //traverse all kCs comb of division and check their validity
                    {
                        List<PA> spas = new List<PA>();
                        foreach (int[] parr_ind in div)
                        {
                            string mapkey = Map(parr_ind);
                            spas.Add(parrDict[mapkey]);                          
                        }

                        int[] tri = new int[minTripleSize];
                        List<int[]> temporares = new List<int[]>();
                        HelperFunction.combs(k, minTripleSize, tri, temporares);

                        foreach (int[] comb in temporares)
                        {
                            List<PA> parrs = new List<PA>();
                            foreach (int combind in comb)
                            {
                                parrs.Add(spas[combind]);
                            }

                            if (IsValidPATriplet(parrs))
                            {
                                var spa = new SPA(graph, parrs);
                                //compute spa's functionality
                                var tnodes = new List<ComponentGraphNode>();
                                foreach (PA pa in parrs)
                                {
                                    tnodes.AddRange(pa.nodes);
                                }
                                spa.functionalities = GetFunctionalities(tnodes);
                                allSpas.Add(spa);
                            }
                        }
                    }
                }              
            }

            int spanum = allSpas.Count;
            bool[] dup_flags = new bool[spanum];

            for (int i = 0; i < spanum - 1; i++)
            {
                SPA spa1 = allSpas[i];
                for (int j = i + 1; j < spanum; j++)
                {
                    if (dup_flags[j]) continue;

                    SPA spa2 = allSpas[j];
                    var inter = spa1.parrs.Intersect(spa2.parrs);

                    // Both SPAs hold exactly two PAs, so a full overlap means they are the same
                    // pair.
                    if (inter.Count() == spa1.parrs.Count) //they are the same
                    {
                        dup_flags[j] = true;
                    }
                }
            }

            graph.allSPAs = new List<SPA>();
            for (int i = 0; i < spanum; i++)
                if(!dup_flags[i]) graph.allSPAs.Add(allSpas[i]);

            ConnectSPAsAndPAs();
            ComputeSPADescriptors();
        }

        public void ComputeSPADescriptors()
        {
            if (allSPAs == null) return;
            foreach (SPA tri in allSPAs)
            {
                (tri as SPA).ComputeDescriptor();
            }
        }

        /// <summary>
        /// Gives each PA its position in allPAs. The SPA key is the sorted pair of those positions,
        /// for example "#3#7".
        /// </summary>
        private void CreateSPADict()
        {
            if (spaDict != null)
                return;

            int ind = 0;
            foreach (PA parr in allPAs)
            {
                parr.ingraphIndex = ind++;
            }

            this.spaDict = new Dictionary<string, SPA>(); //this dict stores the pa only, and use the pa-node-index to represent an unique key value
            foreach (SPA spa in this.allSPAs)
            {
                List<int> indexList = new List<int>();
                foreach (PA parr in spa.parrs)
                {
                    indexList.Add(parr.ingraphIndex);
                }
                indexList.Sort();
                this.spaDict.Add(Map(indexList.ToArray()), spa);
            }
        }

        private void ConnectSPAsAndPAs()
        {
            if (allSPAs == null || allPAs == null) return;

            CreateParrDict();
            CreateSPADict();

            foreach (SPA tri in allSPAs)
            {
                List<int> indexList = new List<int>();
                foreach (PA pa in tri.parrs)
                {
                    foreach (ComponentGraphNode n in pa.nodes)
                    {
                        indexList.Add(n.ingraphIndex);
                    }
                }
                indexList.Sort();
                // Each SPA is attached to the PA made of all its nodes. This assumes that union is
                // connected and is itself a PA, which IsValidPATriplet checks. If it is missing,
                // the indexer throws.
                this.parrDict[Map(indexList.ToArray())].AddKidSPA(tri);
            }       
        }
        //for recursive algorithm, its much easier using 1-N representation than using matrix based representation. using nodes to represent connectivity can only handle k>=2. for single part, you must compute adjacency as well
        public static bool IsAConnectedComponent(List<ComponentGraphNode> parr_nodes)
        {
            List<ComponentGraphNode> nodes = parr_nodes;

            if (nodes.Count <= 1) return true;

            foreach (ComponentGraphNode n in nodes)
                n.tag = false;

            ComponentGraphNode start = nodes[0];
            Queue<ComponentGraphNode> que = new Queue<ComponentGraphNode>();
            List<ComponentGraphNode> visited = new List<ComponentGraphNode>();

            que.Enqueue(start);
            visited.Add(start);
            start.tag = true;
            while (que.Count > 0)
            {
                ComponentGraphNode n = que.Dequeue();

                foreach (ComponentGraphEdge e in n.edges)
                {
                    if (e.type == ComponentEdgeType.Symmetry) continue;

                    ComponentGraphNode oppNode = e.start == n ? e.end : e.start;
                    if (!oppNode.tag && nodes.Contains(oppNode))
                    {
                        que.Enqueue(oppNode);
                        visited.Add(oppNode);
                        oppNode.tag = true;
                    }
                }
            }

            if (visited.Count != nodes.Count) return false;
            else return true;
        }
                
        private static bool IsValidPATriplet(List<PA> parrs)
        {
            List<ComponentGraphNode> nodes = new List<ComponentGraphNode>();
            foreach (PA p in parrs)
            {
                nodes.AddRange(p.nodes);
            }

            return IsAConnectedComponent(nodes);
        }

        /// <summary>
        /// Relies on sorted input, so the same set always gives the same key.
        /// </summary>
        private string Map(int[] integers)
        {
            string res = "";
            foreach (int n in integers)
                res += "#" + n;

            return res;
        }

        /// <summary>
        /// Each edge that leaves the set adds one functionality. Underneath gives supportive when
        /// this node is the start and anti_supportive otherwise. Contact gives contacting, and so
        /// does any other type. ground_touching is added at most once.
        /// </summary>
        public static List<Functionality> GetFunctionalities(List<ComponentGraphNode> nodes)
        {
            List<Functionality> funcs = new List<Functionality>();

            foreach (ComponentGraphNode node in nodes) //based on my contact-edge process model, i know each contact edge here has a recored contact. if contact is not empty(or null?), then we have the semantic of contact-touch
            {
                foreach (ComponentGraphEdge e in node.edges)
                {
                    if (e.type == ComponentEdgeType.Symmetry) continue;

                    ComponentGraphNode oppnode = e.start == node ? e.end : e.start;

                    if (!nodes.Contains(oppnode))
                    {
                        Functionality f = Functionality.contacting;
                        switch (e.type)
                        {
                            case ComponentEdgeType.Underneath:
                                if (e.start == node)
                                    f = Functionality.supportive;
                                else
                                    f = Functionality.anti_supportive;
                                break;
                            case ComponentEdgeType.Contact:
                                f = Functionality.contacting;
                                break;
                        }
                        if (!funcs.Contains(f))
                        {
                            funcs.Add(f);
                        }
                    }
                }
            }

            foreach (ComponentGraphNode node in nodes)
            {
                if (node.isgroundcontact)
                {
                    funcs.Add(Functionality.ground_touching);
                    break;
                }
            }

            return funcs;
        }
        
        // Get the ss-pagg that is patially covered by the proposed coloring in mesh view
        //1. apply the tag information onto node2 first
        //2. find the pa in the ss-par, and save its index
        //3. loop through all spa, find the ones containing spa-par index, thus they are colored already.
        public List<SPA> GetColoredSPAs(PA pa, int kcolors)
        {
            List<ComponentGraphNode>[] colornodes = new List<ComponentGraphNode>[kcolors];
            for (int i = 0; i < kcolors; i++)
            {
                colornodes[i] = new List<ComponentGraphNode>();
            }

            ComponentGraphNode node;
            foreach (ComponentGraphNode n in pa.nodes)
            {
                node = n;
                if (node.colorIndex == MeshView.DEFAULTCOLORINDEX)
                    return null; // if there is a node uncolored, we dont get color spas yet
                colornodes[node.colorIndex].Add(node); // get spas with pure color.
            }

            List<PA> parrs = new List<PA>();
            foreach (List<ComponentGraphNode> nodes in colornodes)
            {
                if (nodes.Count > 0)
                {
                    //Computing Part Arrangements
                    List<int> indexList = new List<int>();
                    foreach (ComponentGraphNode n in nodes)
                    {
                        node = n;
                        indexList.Add(node.ingraphIndex);
                    }
                    indexList.Sort();

                    string mapkey = Map(indexList.ToArray());
                    if (parrDict.ContainsKey(mapkey))
                        parrs.Add(parrDict[mapkey]);
                }
            }

            List<SPA> spas = new List<SPA>(); //no dup
            int size = parrs.Count;
            for (int i = 0; i < size - 1; i++)
            {
                PA pa1 = parrs[i];
                for (int j = i + 1; j < size; j++)
                {
                    PA pa2 = parrs[j];
                    List<int> indexList = new List<int>();
                    indexList.Add(pa1.ingraphIndex);
                    indexList.Add(pa2.ingraphIndex);

                    indexList.Sort();

                    string mapkey = Map(indexList.ToArray());
                    if (spaDict.ContainsKey(mapkey))
                    {
                        SPA spa = spaDict[mapkey];
                        spas.Add(spa); //no dup will arise
                    }
                }
            }
            return spas;
        }

        /// <summary>
        /// The dictionaries are cleared too, so the arrangements are rebuilt from scratch.
        /// </summary>
        public void ClearAllPASPA()
        {
            allSPAs = null;
            allPAs = null;
            parrDict = null;
            spaDict = null;
        }
    }
}
