/*
 * Builds and queries a contact graph over a model's mesh components: each component becomes a
 * node, and each pair whose bounding boxes intersect yields a contact placed at the average of the
 * overlapping box corners. FormGraph runs the build in order: it computes each component's
 * bounding box and principal axes, then calls FindEdges and then ConstructEdgeArray, which buckets
 * graphEdges by the unordered pair of node types. The query methods mark a node set in a boolean
 * array indexed by nodeIdx and then scan graphEdges or each node's edges. For this to work, each
 * node's nodeIdx must be a valid index into graphNodes and must match its position there. Clone
 * rebuilds the nodes and edges so that the copy's edges point at the copy's own nodes, and
 * MakeSelfCopy keeps such a copy in originalGraph.
 */
using System;
using System.Collections.Generic;
using MyGeometry;

namespace SmartArrangement
{
    /// <summary>
    /// Holds one model's graph. It implements ICloneable so a working graph can keep an independent
    /// node and edge structure in originalGraph.
    /// </summary>
    public class ModelGraph: ICloneable
    {
        public string classname = "";
        public string meshfile = "";
        public string objfilename = "";
        public int graphIndex = -1;
        public double ground_touch_ycoord = 0.0;

        public Mesh mesh = null;
        public ModelGraph originalGraph = null;
        public List<MeshComponent> meshComponents = null;
        public List<MeshComponent> metaComponents = null;
        public List<Contact> contacts = null;
        public double contactThreshold = 0.0;
        /// <summary>
        /// Starts at double.MinValue. Nothing in this class changes it.
        /// </summary>
        public double flipLimit = double.MinValue;
        
        /// <summary>
        /// Set to the number of components by InitializeNodes and FormGraph; it is not kept in step
        /// with later changes to graphNodes.
        /// </summary>
        public int nodeCount = 0;
        public List<ModelGraphNode> graphNodes = new List<ModelGraphNode>();
        public List<ModelGraphEdge> graphEdges = new List<ModelGraphEdge>();
        public List<Vector2d> nodePos = new List<Vector2d>();
        /// <summary>
        /// One entry per component, appended by FormGraph: the component's mainAxis after
        /// CalculatePCAxes has run.
        /// </summary>
        public List<int> stretchable = new List<int>();
        /// <summary>
        /// FormGraph appends one empty list per component without clearing earlier entries, so
        /// calling it twice leaves twice as many lists.
        /// </summary>
        public List<List<Tuple<int, int>>> neighborDirs = new List<List<Tuple<int, int>>>();
        public List<List<Subgraph>> inModelSubgraphs = new List<List<Subgraph>>();
        /// <summary>
        /// The constructor fills this with MAXNODETYPE empty lists, one per node type; Clone's copy
        /// gets the same empty lists.
        /// </summary>
        public List<List<ModelGraphNode>> nodesByType = null;
        /// <summary>
        /// Filled by ConstructEdgeArray. The bucket at index EdgeMap(e) holds the positions in
        /// graphEdges of every edge whose end nodes have that type pair.
        /// </summary>
        public List<List<int>> edgePairs = null;
        public List<List<Subgraph>> replaceableSubgraphs = null;
        public List<int> preGroupTypes = new List<int>();
        public List<List<Subgraph>> dynamicReplaceableSubgraphs = null;
        public List<ModelGraphNode> activeNodes = null;
        public List<DualEdge> dualEdges = null;
        public List<List<ModelGraphEdge>> equCutpairs = null;
        public List<Subgraph> inModelReplaceableSubgraphs = null;
        public double[] widheig = new double[2];
        public double[] oldwidheig = new double[2];
        /*===========records for learning============*/
        public List<Subgraph> reflectiveSubgraphs = null;
        /// <summary>
        /// Static and writable, so every graph shares it. The number of nodesByType lists and
        /// edgePairs buckets follows whatever value it has when those lists are built.
        /// </summary>
        public static int MAXNODETYPE = 14;

        public ModelGraph()
        {
            meshComponents = new List<MeshComponent>();
            nodePos = new List<Vector2d>();
            neighborDirs = new List<List<Tuple<int, int>>>();
            nodesByType = new List<List<ModelGraphNode>>();

            // Gives one empty bucket per node type, so indexing nodesByType by any type from 0 to
            // MAXNODETYPE-1 works straight away.
            for (int i = 0; i < MAXNODETYPE; i++)
            {
                List<ModelGraphNode> s = new List<ModelGraphNode>();
                nodesByType.Add(s);
            }
        }

        /// <summary>
        /// Rebuilds nodes from the given components without computing boxes or edges. Node i wraps
        /// mcs[i] and gets nodeIdx i, which keeps the index equal to the position in graphNodes, as
        /// the query methods require.
        /// </summary>
        public void InitializeNodes(List<MeshComponent> mcs)
        {
            meshComponents = new List<MeshComponent>();
            graphNodes = new List<ModelGraphNode>();
            int i = 0;
            foreach (MeshComponent m in mcs)
            {
                meshComponents.Add(m);
                graphNodes.Add(new ModelGraphNode(m, graphIndex, i++, -1));
            }
            nodeCount = mcs.Count;
        }

        /// <summary>
        /// Must be called after meshComponents is filled. The bounding boxes computed here are
        /// needed by FindEdges and later by SetNodePositions.
        /// </summary>
        public void FormGraph()
        {
            stretchable = new List<int>();

            Vector3d boundMin = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            Vector3d boundMax = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            int i = 0;
            graphNodes = new List<ModelGraphNode>();
            foreach (MeshComponent m in meshComponents)
            {
                List<Tuple<int, int>> tuples = new List<Tuple<int, int>>();
                neighborDirs.Add(tuples);
                m.FindBoundingBox();
                m.CalculatePCAxes();
                stretchable.Add(m.mainAxis);

                // Takes corner 0 of each box as its minimum corner and corner 6 as its maximum;
                // the resulting bounds stay local to this method.
                boundMin = Vector3d.Min(boundMin, m.boundingBox.points3[0].pos);
                boundMax = Vector3d.Max(boundMax, m.boundingBox.points3[6].pos);

                // Each node is added to graphNodes, which was just reset, in component order.
                ModelGraphNode pp = new ModelGraphNode(m, graphIndex, i++, -1);
                graphNodes.Add(pp);
            }
            // i equals the number of components here, so nodeCount matches graphNodes.Count.
            nodeCount = i;
            // FindEdges adds only to contacts. ConstructEdgeArray then buckets whatever graphEdges
            // already holds.
            FindEdges();
            ConstructEdgeArray();
        }

        /// <summary>
        /// Tests each unordered pair of components once (i &lt; j) and records one Contact per
        /// overlapping pair in the same pair order: (0,1), (0,2), … (1,2), …
        /// </summary>
        public void FindEdges()
        {
            contacts = new List<Contact>();
            int numMC = meshComponents.Count;
            int c = 0;
            for (int i = 0; i < numMC - 1; i++)
            {
                for (int j = i + 1; j < numMC; j++)
                {
                    MeshComponent m1 = meshComponents[i];
                    MeshComponent m2 = meshComponents[j];

                    // A result of 0 skips the pair. For 1, the corners of m1 that lie inside m2
                    // are gathered, and for 2, the corners of m2 that lie inside m1.
                    int intersetResult = m1.boundingBox.IntersectPoly(m2.boundingBox);
                    if (intersetResult == 0)
                        continue;
                    Vector3d edgePos = new Vector3d(0,0,0);
                    int intersectedPoints = 0;
                    if (intersetResult == 1)
                    {
                        foreach (Point3 p in m1.boundingBox.points3)
                        {
                            Point3 test = p;
                            if (m2.boundingBox.Contains(test.pos))
                            {
                                edgePos += test.pos;
                                intersectedPoints++;
                            }
                        }
                    }
                    else if (intersetResult == 2)
                    {
                        foreach (Point3 p in m2.boundingBox.points3)
                        {
                            Point3 test = p;
                            if (m1.boundingBox.Contains(test.pos))
                            {
                                edgePos += test.pos;
                                intersectedPoints++;
                            }
                        }
                    }

                    // Four contained corners means a whole box face lies inside the other box. Any
                    // other count only prints a message, and the average is still taken.
                    if(intersectedPoints != 4)
                    {
                        Program.OutputText("Wrong intersection?", true);
                    }
                    // Contact position is the centroid of the contained corners. For example,
                    // corners (0,0,0), (2,0,0), (0,2,0) and (2,2,0) give (1,1,0).
                    edgePos /= intersectedPoints;

                    ModelGraphEdge ge = new ModelGraphEdge(edgePos, graphIndex, c++);

                    //We need this to do any contact detection - generate bounding volumes around the graph edges
                    Contact cp = new Contact(edgePos);
                    cp.AddComponent(m1);
                    cp.AddComponent(m2);

                    contacts.Add(cp);
                }
            }
        }

        /// <summary>
        /// Rebuilds edgePairs from the current graphEdges, so it must run again after edges are
        /// added or node types change.
        /// </summary>
        public void ConstructEdgeArray()
        {
            // MAXNODETYPE: we assume there are MAXNODETYPE number of types of nodes. 
            int MAX_NODE_TYPE = MAXNODETYPE * (MAXNODETYPE + 1) / 2;
            int NUM_NODE_TYPE = MAXNODETYPE;
            edgePairs = new List<List<int>>();
            for (int l = 0; l < MAX_NODE_TYPE; l++)
            {
                List<int> sl = new List<int>();
                edgePairs.Add(sl);
            }
            for (int m = 0; m<graphEdges.Count; m++)
            {
                int n = EdgeMap(graphEdges[m]);
                // Stores the edge's position in graphEdges, not the edge itself.
                edgePairs[n].Add(m);
            }
        }

        /// <summary>
        /// Index of the unordered pair of node types of an edge in the upper triangle
        /// (diagonal included) of the type matrix, in row-major order.
        /// </summary>
        /// <param name="e">the edge</param>
        /// <returns></returns>
        public int EdgeMap(ModelGraphEdge e)
        {
            int j = -1;
            int nodeTypes = MAXNODETYPE;
            // The node indices are read but not used in the mapping.
            int nodeIndex0 = e.conntectingNodes[0].nodeIdx;
            int nodeIndex1 = e.conntectingNodes[1].nodeIdx;
            int nodeType0 = e.conntectingNodes[0].nodeType;
            int nodeType1 = e.conntectingNodes[1].nodeType;
            // Sorting the two types makes (a,b) and (b,a) map to the same bucket.
            if (nodeType1 < nodeType0)
            {
                int t = nodeType0;
                nodeType0 = nodeType1;
                nodeType1 = t;
            }
            // Row a begins at N·a − a(a−1)/2 and b−a is the offset within it. With N = 14:
            // (0,0)→0, (0,13)→13, (1,1)→14, (2,2)→27, (13,13)→182−78 = 104.
            j = nodeTypes * nodeType0 - nodeType0 * (nodeType0 - 1) / 2 + nodeType1 - nodeType0;
            return j;
        }

        //more make sense: generate groups
        public void ExtractEquNodes()
        {
            int nNodeNum = graphNodes.Count;
            bool[] visited = new bool[nNodeNum];
            for (int i = 0; i < nNodeNum; i++) visited[i] = false;
            for (int i = 0; i < nNodeNum; i++)
            {
                if (visited[i])
                    continue;
                List<ModelGraphNode> gs = new List<ModelGraphNode>();
                gs.Add(graphNodes[i]);
                // Each single-node subgraph carries its boundary edges and internal edges, which
                // IsMatched can use in the comparison.
                List<ModelGraphEdge> eg_out = GetOutgoingEdges(gs);
                List<ModelGraphEdge> eg_in = GetIngoingEdges(gs);
                Subgraph g = new Subgraph(graphIndex, gs , MAXNODETYPE, eg_out, eg_in);
                List<Subgraph> sungraphs = new List<Subgraph>();
                sungraphs.Add(g);

                for (int j = i + 1; j < nNodeNum; j++)
                {
                    if (visited[j])
                        continue;

                    List<ModelGraphNode> gsc = new List<ModelGraphNode>();
                    gsc.Add(graphNodes[j]);
                    List<ModelGraphEdge> eg_out_c = GetOutgoingEdges(gsc);
                    List<ModelGraphEdge> eg_in_c = GetIngoingEdges(gsc);
                    List<MeshComponent> components = new List<MeshComponent>();
                    components.Add(meshComponents[j]);
                    Subgraph gc = new Subgraph(graphIndex, gsc, MAXNODETYPE, eg_out_c, eg_in_c);
                    
                    if (g.IsMatched(gc))
                    {
                        sungraphs.Add(gc);
                        visited[j] = true;
                    }
                }
                visited[i] = true;
                // Groups with only their seed are dropped. Groups are appended without clearing
                // inModelSubgraphs, so repeated calls add the same groups again.
                if (sungraphs.Count > 1)
                {
                    inModelSubgraphs.Add(sungraphs);
                }
            }
        }

        /// <summary>
        /// Copied from GetOutgoingEdges and revised to get the node in the other side of the edge.
        /// </summary>
        public List<Tuple<ModelGraphNode, ModelGraphNode, ModelGraphEdge>> GetOutgoingEdgeDetails(List<ModelGraphNode> nodeSets)
        {
            // Each tuple holds the node inside the set, the node outside it, and the edge between
            // them, whichever end of the edge is inside.
            List<Tuple<ModelGraphNode, ModelGraphNode, ModelGraphEdge>> ogdtls = new List<Tuple<ModelGraphNode, ModelGraphNode, ModelGraphEdge>>();
            //1. first find the visited nodes
            bool[] visited = new bool[graphNodes.Count];
            for (int i = 0; i < graphNodes.Count; i++) visited[i] = false;
            for (int i = 0; i < nodeSets.Count; i++)
            {
                // The nodes in nodeSets must carry valid indices into graphNodes, or this indexing
                // throws.
                visited[nodeSets[i].nodeIdx] = true;
            }
            
            //2. find the edges travelling between visited and unvisited nodes
            for (int i = 0; i < graphEdges.Count; i++)
            {
                //if it is connected to a group node, I shouldn't record.
                //But I can't do this in the level of preliminary generation, because this is the final property.
                //Maybe we should take care of it for instantiation.
                ModelGraphNode node0 = graphEdges[i].conntectingNodes[0];
                ModelGraphNode node1 = graphEdges[i].conntectingNodes[1];
                int nodeType1 = node0.nodeType;
                int nodeType2 = node1.nodeType;
                // Edges with both ends inside or both outside the set match neither test and are
                // skipped.
                if (visited[node0.nodeIdx] && !visited[node1.nodeIdx])//visited -> unvisited
                    ogdtls.Add(new Tuple<ModelGraphNode, ModelGraphNode, ModelGraphEdge>(node0, node1, graphEdges[i]));
                if (visited[node1.nodeIdx] && !visited[node0.nodeIdx])//unvisited -> visited
                    ogdtls.Add(new Tuple<ModelGraphNode, ModelGraphNode, ModelGraphEdge>(node1, node0, graphEdges[i]));
            }
            return ogdtls;
        }

        /// <summary>
        /// the graph edges that connecting the node sets and nodes outside
        /// </summary>
        public List<ModelGraphEdge> GetOutgoingEdges(List<ModelGraphNode> nodeSets)
        {
            // Same boundary scan as GetOutgoingEdgeDetails, returning only the edges. Each
            // crossing edge is added once, since exactly one of the two tests can hold.
            List<ModelGraphEdge> outgoingEdges = new List<ModelGraphEdge>();
            //1. first find the visited nodes
            bool[] visited = new bool[graphNodes.Count];
            for (int i = 0; i < graphNodes.Count; i++) visited[i] = false;
            for(int i=0; i < nodeSets.Count; i++)
            {
                visited[nodeSets[i].nodeIdx] = true;
            }
            //2. find the edges travelling between visited and unvisited nodes
            for(int i=0;i<graphEdges.Count;i++)
            {
                //if it is connected to a group node, I shouldn't record.
                //But I can't do this in the level of preliminary generation, because this is the final property.
                //Maybe we should take care of it for instantiation.
                ModelGraphNode node0 = graphEdges[i].conntectingNodes[0];
                ModelGraphNode node1 = graphEdges[i].conntectingNodes[1];
                int nodeType1 = node0.nodeType;
                int nodeType2 = node1.nodeType;
                if (visited[node0.nodeIdx] && !visited[node1.nodeIdx])//visited -> unvisited
                    outgoingEdges.Add(graphEdges[i]);
                if (visited[node1.nodeIdx] && !visited[node0.nodeIdx])//unvisited -> visited
                    outgoingEdges.Add(graphEdges[i]);
            }
            return outgoingEdges;
        }

        /// <summary>
        /// Returns the edges whose two ends are both in nodeSets, that is, the internal edges of
        /// the set.
        /// </summary>
        public List<ModelGraphEdge> GetIngoingEdges(List<ModelGraphNode> nodeSets)
        {
            List<ModelGraphEdge> ingoingEdges = new List<ModelGraphEdge>();
            //1. first find the visited nodes
            bool[] visited = new bool[graphNodes.Count];
            for (int i = 0; i < graphNodes.Count; i++) visited[i] = false;
            for (int i = 0; i < nodeSets.Count; i++)
            {
                visited[nodeSets[i].nodeIdx] = true;
            }
            //2. find the edges whose both ends are visited nodes
            for (int i = 0; i < graphEdges.Count; i++)
            {
                int node0 = graphEdges[i].conntectingNodes[0].nodeIdx;
                int node1 = graphEdges[i].conntectingNodes[1].nodeIdx;
                if (visited[node0] && visited[node1])//visited -> visited
                    ingoingEdges.Add(graphEdges[i]);
            }
            return ingoingEdges;
        }

        /// <summary>
        /// Expands nodeSets by absorbing outside nodes that would be left hanging on the set. When
        /// the first node has type 1, it also grows outward through nodes of any type other than 2.
        /// It reads nodeSets[0], so nodeSets must not be empty.
        /// </summary>
        public List<ModelGraphNode> GetCompleteSubgraph(List<ModelGraphNode> nodeSets)
        {
            List<ModelGraphNode> completednodeSets = new List<ModelGraphNode>();
            completednodeSets.AddRange(nodeSets);

            bool[] visited = new bool[graphNodes.Count];
            for (int i = 0; i < graphNodes.Count; i++) visited[i] = false;
            for (int i = 0; i < nodeSets.Count; i++)
            {
                visited[nodeSets[i].nodeIdx] = true;
            }
            //---seeking for hinges which is a node connecting to one of the nodes to be replaced and can not be connected by any other nodes.
            for (int i = 0; i < graphNodes.Count; i++)
            {
                if (visited[i])
                    continue;

                bool fhinge = true;
                foreach (var gedg in graphNodes[i].edges)
                {
                    // Assumes every entry in a node's edges list is a ModelGraphEdge; any other
                    // entry leaves geg null.
                    var geg = gedg as ModelGraphEdge;

                    if(geg.conntectingNodes[0].nodeIdx == i)
                    {
                        if(!visited[geg.conntectingNodes[1].nodeIdx])
                        {
                            fhinge = false;
                            break;
                        }
                    }
                    else if(geg.conntectingNodes[1].nodeIdx == i)
                    {
                        if (!visited[geg.conntectingNodes[0].nodeIdx])
                        {
                            fhinge = false;
                            break;
                        }
                    }
                }
                //---dealing with unattached nodes
                if (fhinge)
                {
                    completednodeSets.Add(graphNodes[i]);
                    visited[i] = true;
                }
            }
            //second find
            if (nodeSets[0].nodeType == 1)//if it's a chain
            {
                int count = completednodeSets.Count;
                // Repeats full sweeps, adding every non-type-2 node with an edge to an inside
                // node. It stops when a sweep adds nothing, so the set grows by reachability
                // through nodes other than type 2.
                while (true)
                {
                    //---seeking for nodes attached to the visited nodes
                    for (int i = 0; i < graphNodes.Count; i++)
                    {
                        if (visited[i] || graphNodes[i].nodeType == 2)//chain can't go outside cube
                            continue;

                        bool fhinge = false;
                        foreach (var gedg in graphNodes[i].edges)
                        {
                            var geg = gedg as ModelGraphEdge;

                            if (geg.conntectingNodes[0].nodeIdx == i)
                            {
                                if (visited[geg.conntectingNodes[1].nodeIdx] && geg.conntectingNodes[0].nodeType != 2)
                                {
                                    fhinge = true;
                                    break;
                                }
                            }
                            else if (geg.conntectingNodes[1].nodeIdx == i)
                            {
                                if (visited[geg.conntectingNodes[0].nodeIdx] && geg.conntectingNodes[1].nodeType != 2)
                                {
                                    fhinge = true;
                                    break;
                                }
                            }
                        }
                        //---dealing with unattached nodes
                        if (fhinge)
                        {
                            completednodeSets.Add(graphNodes[i]);
                            visited[i] = true;
                        }
                    }
                    // Comparing with the count from before the sweep detects a sweep that added
                    // nothing.
                    if (completednodeSets.Count - count == 0)
                        break;
                    count = completednodeSets.Count;
                }
            }
            return completednodeSets;
        }

        /// <summary>
        /// Needs mesh and the components' bounding boxes, which FormGraph computes. Each node is
        /// placed at its box centre's x and y, scaled into width×height and mirrored on both axes.
        /// </summary>
        public void SetNodePositions(int width, int height)
        {
            Vector3d mincoord = mesh.MinCoord();
            Vector3d maxcoord = mesh.MaxCoord();

            // Scales so the mesh's x and y extent spans the target size. For example, x from 0 to
            // 2 with width 100 gives a scale of 50.
            double xScale = width / (maxcoord.x - mincoord.x);
            double yScale = height / (maxcoord.y - mincoord.y);
 
            nodePos.Clear();
            foreach (var msh in meshComponents)
            {
                Point3 pnt = msh.boundingBox.center;
                Vector2d eachPos = new Vector2d(pnt.pos.x, pnt.pos.y);
                eachPos = new Vector2d(xScale * (eachPos.x - mincoord.x), yScale * (eachPos.y - mincoord.y));
                // Mirrors both axes. Continuing the example, a centre x of 0.5 scales to 25 and
                // then becomes 100 − 25 = 75.
                eachPos = new Vector2d(width - eachPos.x, height - eachPos.y);
                nodePos.Add(eachPos);
            }
        }

        /// <summary>
        /// Copies the outer list of replaceableSubgraphs. The inner lists are shared, so changes
        /// inside them are seen through both fields. replaceableSubgraphs must not be null.
        /// </summary>
        public void SetDynamicReplaceableSubgraph()
        {
            dynamicReplaceableSubgraphs = new List<List<Subgraph>>();
            for(int i=0;i<replaceableSubgraphs.Count;i++)
            {
                dynamicReplaceableSubgraphs.Add(replaceableSubgraphs[i]);
            }
        }

        /// <summary>
        /// Fields not set below keep the constructor's values, so contacts, edgePairs,
        /// inModelSubgraphs and the other subgraph lists are not carried over.
        /// </summary>
        public object Clone()
        {
            ModelGraph mg = new ModelGraph();
            mg.classname = classname.Substring(0);
            mg.meshfile = meshfile.Substring(0);
            mg.graphIndex = graphIndex;
            mg.mesh = new Mesh(mesh);


            foreach(ModelGraphNode node in graphNodes)
            {
                ModelGraphNode m = node.Clone() as ModelGraphNode;
                mg.graphNodes.Add(m);
                // Nodes are cloned, but each mesh component is added by reference, so the copy and
                // the original share components.
                mg.meshComponents.Add(node.meshComponent);
            }
            
            mg.graphEdges = new List<ModelGraphEdge>();
            for(int i=0;i<graphEdges.Count;i++)
            {
                int index1 = graphEdges[i].conntectingNodes[0].nodeIdx;
                int index2 = graphEdges[i].conntectingNodes[1].nodeIdx;
                // Edge i takes its position from contacts[i], so contacts must have at least as
                // many entries as graphEdges.
                ModelGraphEdge e = new ModelGraphEdge(contacts[i].pos, graphIndex, i);
                // Ends are looked up by nodeIdx in the copy's node list, so the new edges link
                // cloned nodes and never the originals.
                e.AddNode(mg.graphNodes[index1]);
                e.AddNode(mg.graphNodes[index2]);
                mg.graphEdges.Add(e);
            }
            mg.nodeCount = nodeCount;
            mg.graphIndex = graphIndex;
            mg.preGroupTypes = new List<int>();
            mg.preGroupTypes.AddRange(preGroupTypes);
            mg.nodePos = new List<Vector2d>();
            mg.nodePos.AddRange(nodePos);
            mg.stretchable = new List<int>();
            mg.stretchable.AddRange(stretchable);
            return mg;
        }
        /// <summary>
        /// The stored copy has a null originalGraph of its own.
        /// </summary>
        public void MakeSelfCopy()
        {
            originalGraph = Clone() as ModelGraph;
        }

        /// <summary>
        /// Adds an edge only if Contains finds no equal one, using the edge type's equality, and
        /// creates the list first if it is null.
        /// </summary>
        public void AddEdge(ModelGraphEdge e)
        {
            if (graphEdges == null)
                graphEdges = new List<ModelGraphEdge>();
            if (!graphEdges.Contains(e))
            {
                graphEdges.Add(e);
            }     
        }
    }
}
