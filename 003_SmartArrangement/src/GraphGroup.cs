/*
 * Finds subgraphs that can stand in for one another, either across the group's ModelGraphs or
 * repeated inside a single graph. Construction stamps graph indices, keeps each graph's edges by
 * type, and sorts node types into shared and sub-shared lists by how many nodes of each type every
 * graph holds. SearchSubgraphCandidates turns those types, plus type 1, into per-graph replaceable
 * lists, then adds cross-graph matches of single-type node sets. BuildDualGraph must run on a
 * graph before SearchEqualCuts: cut matching reads the dual edges and adjEdges it fills in, and
 * then CollectSubgraphs, Calspaces and FindReflectiveSubgraph run in that order on the result. The
 * combination generators, a_route/b_route and replaceable are shared working fields that each
 * search overwrites.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MyGeometry;

namespace SmartArrangement
{
    public class GraphGroup
    {
        /// <summary>
        /// Number of node-type slots. FindPreGroupSubgraphs builds exactly this many nodesByType
        /// lists, so every nodeType must be below it, and it sizes the per-type arrays and the
        /// Subgraph constructor argument.
        /// </summary>
        public static int MAXNODETYPE = 14;

        /// <summary>
        /// The graphs being compared. After ConstructGroup, each graph's graphIndex equals its
        /// position here, and the other per-graph lists (edgeArray2D, nodesInSearch) are indexed
        /// the same way.
        /// </summary>
        public List<ModelGraph> kidModelGraphs = null;

        // shared modules
        public List<Tuple<int, int>> sharedComponents = new List<Tuple<int, int>>(); // one is the representative graph the other is the component type
        /// <summary>
        /// Node types whose count agrees among the graphs that contain them but which are missing
        /// from some graph. Item1 is the first graph that holds the type, and Item2 is the type.
        /// </summary>
        public List<Tuple<int, int>> subSharedComponents = new List<Tuple<int, int>>();

        /// <summary>
        /// The two parallel edge paths that the three-argument DFSAnEdge grows in lockstep.
        /// SearchEqualCuts resets them for each seed pair, and a copy of them is stored whenever a
        /// pair is accepted.
        /// </summary>
        public List<ModelGraphEdge> a_route, b_route;

        // prepare for pre-group 
        public int numPreGroup = 0;
        /// <summary>
        /// One entry per graph, taken from that graph's edgePairs: for each edge-type slot, a list
        /// of positions in that graph's graphEdges. SearchReplaceableSubgraphsByEdges picks edges
        /// from these lists by graph index.
        /// </summary>
        public List<List<List<int>>> edgeArray2D = new List<List<List<int>>>(); // a map from a type of edges to all the edges
        /// <summary>
        /// Length of the per-graph edge-type count array: one slot per unordered pair of node
        /// types, the range of ModelGraph.EdgeMap.
        /// </summary>
        int edgeArray2DCount = MAXNODETYPE * (MAXNODETYPE + 1) / 2;
        /// <summary>
        /// Pre-group node types, in the order SearchSubgraphCandidates creates them. Position j
        /// here lines up with replaceableSubgraphs[j] in every graph and with the node name "group"
        /// + j.
        /// </summary>
        public List<int> preGroupTypes = new List<int>();

        // identify symmetry subgraphs
        public List<List<Subgraph>> semiSymSubgraphs = null;

        // equivalent cuts
        public List<ModelGraphEdge> replaceable = null;

        // for reduce time consumption: pre-calculation
        public List<List<int>> nodeCombination = new List<List<int>>();
        /// <summary>
        /// NodeCombination pushes and pops indices on nodeCombinator, and nodeCombination collects
        /// every finished index set. Callers reset both before a run.
        /// </summary>
        public List<int> nodeCombinator = new List<int>();
        /// <summary>
        /// EdgeCombination uses the same pattern; edgecombinations receives each finished set of
        /// positions.
        /// </summary>
        public List<List<int>> edgecombinations = new List<List<int>>();
        public List<int> edgecombinator = new List<int>();

        /// <summary>
        /// The list starts empty, so ConstructGroup returns at once until graphs are added.
        /// </summary>
        public GraphGroup()
        {
            kidModelGraphs = new List<ModelGraph>();
        }

        /// <summary>
        /// Keeps the caller's list object rather than a copy, then numbers the graphs and builds
        /// the group straight away.
        /// </summary>
        public GraphGroup(List<ModelGraph> graphs)
        {
            kidModelGraphs = graphs;
            for (int i = 0; i < graphs.Count; i++) kidModelGraphs[i].graphIndex = i;
            ConstructGroup();
        }

        /// <summary>
        /// Stamps each graph and its nodes with their graph index and keeps its edges by type in
        /// edgeArray2D, then sorts node types into shared and sub-shared lists. Graph 0's type
        /// count defines how many types are checked, so every graph needs at least that many type
        /// lists.
        /// </summary>
        public void ConstructGroup() 
        {            
            // With no graphs there is no graph 0 to read type counts from, so nothing is built.
            if (kidModelGraphs == null || kidModelGraphs.Count == 0)
                return;

            int gri = 0;
            foreach (ModelGraph mg in kidModelGraphs)
            {
                mg.graphIndex = gri;
                foreach (ModelGraphNode mn in mg.graphNodes)
                    mn.graphIdx = gri;
                // Appended in graph order, so edgeArray2D[g] belongs to kidModelGraphs[g].
                edgeArray2D.Add(mg.edgePairs);
                gri++;
            }

            // search shared modules in all the input graphs
            sharedComponents = new List<Tuple<int, int>>();
            subSharedComponents = new List<Tuple<int, int>>();
            // Every graph's nodesByType must already be filled, with at least as many type lists
            // as graph 0.
            int totalTypes = kidModelGraphs[0].nodesByType.Count;
            int[] isAppeared = new int[totalTypes];
            int ti, gi, numType;
            bool sharable;
            int emptyGraphIdx, numInEachType;


            for (ti = 0; ti < totalTypes; ti++)
            {
                isAppeared[ti] = 0;
            }

            // Worked cases for three graphs with type counts [2,2,2]: shared. [0,3,3]: the count
            // is picked up from graph 1, so this is sub-shared with Item1 = 1. [2,0,2]: sub-shared
            // with Item1 = 0. [2,3,2]: the loop breaks on the mismatch and the type is skipped.
            // [1,0,1]: neither, because a single node is never sub-shared.
            for (ti = 0; ti < totalTypes; ti++)
            {
                numType = kidModelGraphs[0].nodesByType[ti].Count; // the length of that type

                sharable = true;
                gi = 1;
                emptyGraphIdx = 0;

                // isAppeared counts how many graphs hold at least one node of this type.
                if (numType > 0)
                    isAppeared[ti] += 1;

                for (; gi < kidModelGraphs.Count; gi++)
                {
                    numInEachType = kidModelGraphs[gi].nodesByType[ti].Count;
                    // A graph without the type makes it not shared, but the scan continues so that
                    // sub-sharing can still be found.
                    if (numInEachType == 0 && numType != 0)
                        sharable = false;
                    // Graph 0 lacks the type, so the first graph that has it sets the reference
                    // count and becomes Item1.
                    if (numType == 0 && numInEachType > 0)
                    {
                        numType = numInEachType;
                        sharable = false;
                        emptyGraphIdx = gi;
                    }
                    if (numInEachType > 0 && numInEachType != numType)
                    {
                        break;
                    }
                    if (numInEachType > 0)
                        isAppeared[ti] += 1;
                }

                // Reached only when the scan ran through every graph without a count mismatch and
                // some graph holds the type.
                if (numType != 0 && gi >= kidModelGraphs.Count)
                {
                    // Shared means every graph has the same non-zero count, and Item1 is then 0.
                    if (sharable)
                        sharedComponents.Add(new Tuple<int, int>(emptyGraphIdx, ti));
                    else
                    {
                        // Sub-shared needs more than one node per holding graph and at least two
                        // holding graphs.
                        if (numType > 1 && isAppeared[ti] > 1)
                            subSharedComponents.Add(new Tuple<int, int>(emptyGraphIdx, ti));
                    }
                }
            }
        }

        /// <summary>
        /// Returns [major, minor] axis indices (0 = x, 1 = y, 2 = z) ranked by each axis's largest
        /// pairwise distance among the points. The minor axis is -1 when its spread is under a
        /// tenth of the major one. Fewer than two points leave every spread at MinValue, which
        /// gives [0, -1].
        /// </summary>
        public int[] FindComponentsProjDir(List<Vector3d> nodes)
        {
            double[] maxStretch = new double[3];
            int i = 0;
            for (; i < 3; i++)
                maxStretch[i] = double.MinValue;
            // The largest pairwise difference per axis equals that axis's max minus min. This is
            // computed over all pairs, so the cost grows with the square of the point count.
            for (int ni1 = 0; ni1 < nodes.Count - 1; ni1++)
            {
                int ni2 = ni1 + 1;
                for (; ni2 < nodes.Count; ni2++)
                {
                    i = 0;
                    for (; i < 3; i++)
                    {
                        double sta = Math.Abs(nodes[ni1][i] - nodes[ni2][i]);
                        if (sta > maxStretch[i])
                            maxStretch[i] = sta;
                    }
                }
            }

            // Example: spreads (10, 3, 0.5). i = 1 makes dims [0, 1] with maxi [10, 3], and i = 2
            // changes nothing. Because 3 ≥ 1, the result is [0, 1].
            int[] dims;
            double[] maxi;
            dims = new int[]{0,-1};
            maxi = new double[]{maxStretch[0], double.MinValue};
            i = 1;
            for (; i < 3; i++)
            {
                // A new largest spread pushes the previous major axis down to minor.
                if (maxStretch[i] > maxi[0])
                {
                    dims[1] = dims[0];
                    maxi[1] = maxi[0];
                    dims[0] = i;
                    maxi[0] = maxStretch[i];
                }
                else if (maxStretch[i] > maxi[1])
                {
                    dims[1] = i;
                    maxi[1] = maxStretch[i];
                }
            }

            // Example: spreads (10, 0.5, 0.2) give [0, 1] first, but 0.5 < 1, so the result is [0,
            // -1] and callers use a one-dimensional sort.
            if (maxi[1] < maxi[0] * 0.1)
                dims[1] = -1;

            return dims;
        }

        /// <summary>
        /// Rebuilds nodesByType from graphNodes, then refreshes slot 0 of each pre-group's
        /// dynamicReplaceableSubgraphs list with this graph's current nodes of that type. Each
        /// dynamicReplaceableSubgraphs[ti] must already hold at least one entry, and
        /// replaceableSubgraphs[ti] must exist for every pre-group index.
        /// </summary>
        public void FindPreGroupSubgraphs(ModelGraph mg)
        {
            int num = mg.preGroupTypes.Count;

            // Creates all MAXNODETYPE lists so that any nodeType below it can be indexed, even for
            // types the graph lacks.
            mg.nodesByType = new List<List<ModelGraphNode>>();
            int ni = 0;
            for (; ni < MAXNODETYPE; ni++)
            {
                List<ModelGraphNode> type = new List<ModelGraphNode>();
                mg.nodesByType.Add(type);
            }
            ni = 0;
            for (; ni < mg.graphNodes.Count; ni++)
            {
                int type = mg.graphNodes[ni].nodeType;
                mg.nodesByType[type].Add(mg.graphNodes[ni]);
            }

            // ti follows the order of mg.preGroupTypes, which SearchSubgraphCandidates fills in
            // the same order as the group's pre-groups.
            for (int ti = 0; ti < num; ti++)
            {
                int t = mg.preGroupTypes[ti];
                List<ModelGraphNode> nodeset = mg.nodesByType[t];
                List<ModelGraphEdge> outgoings = null, ingoings = null;
                int numNodes;

                if (nodeset.Count == 0)
                {
                    outgoings = new List<ModelGraphEdge>();
                    ingoings = new List<ModelGraphEdge>();
                }
                else
                {
                    numNodes = nodeset.Count;
                    // Only pre-group indices past sharedComponents.Count, and only type-1 sets or
                    // sets with more than one node, are widened by the graph's own
                    // GetCompleteSubgraph, matching the rule used in SearchSubgraphCandidates.
                    if (ti > sharedComponents.Count && (nodeset.Count > 1 || t == 1))
                    {
                        List<ModelGraphNode> compset = mg.GetCompleteSubgraph(nodeset);
                        nodeset = compset;
                    }
                    outgoings = mg.GetOutgoingEdges(nodeset);
                    ingoings = mg.GetIngoingEdges(nodeset);
                }

                // An empty node set still gets a Subgraph with empty edge lists, so slot 0 always
                // exists for this graph.
                Subgraph sg = new Subgraph(mg.graphIndex, nodeset, MAXNODETYPE, outgoings, ingoings);

                // Replaces the entry in place so that slot 0 stays this graph's own subgraph.
                mg.dynamicReplaceableSubgraphs[ti].RemoveAt(0);
                mg.dynamicReplaceableSubgraphs[ti].Insert(0, sg);

                // With no nodes of this type, the graph can only take one in from elsewhere. It is
                // marked not replaceable if it lacks any node type that the first non-empty
                // subgraph of another graph connects to.
                if (nodeset.Count == 0)
                {
                    // Starts at 1 because slot 0 of replaceableSubgraphs is this graph's own
                    // entry. Only the first non-empty entry is examined, and then the loop stops.
                    for (ni = 1; ni < mg.replaceableSubgraphs[ti].Count; ni++)
                    {
                        Subgraph replaceable = mg.replaceableSubgraphs[ti][ni];
                        if (replaceable.nodeSets.Count != 0)
                        {
                            List<int> conNodeTypes = new List<int>();
                            int j = 0;
                            for (; j < replaceable.connNodes.Count; j++)
                            {
                                if (!conNodeTypes.Contains(replaceable.connNodes[j].nodeType))
                                    conNodeTypes.Add(replaceable.connNodes[j].nodeType);
                            }
                            j = 0;
                            for (; j < conNodeTypes.Count; j++)
                            {
                                // One missing connecting type is enough to refuse replacement.
                                if (mg.nodesByType[conNodeTypes[j]].Count == 0)
                                {
                                    mg.dynamicReplaceableSubgraphs[ti][0].isReplaceable = false;
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets every graph's activeNodes and replaceableSubgraphs, then builds one replaceable
        /// list per pre-group type, and then one per cross-graph symmetric match. After this, each
        /// graph's own subgraph is the first entry of each of its lists. Each graph's nodesByType
        /// must be filled before this runs.
        /// </summary>
        public void SearchSubgraphCandidates()
        {
            int graphNum = kidModelGraphs.Count;

            int groupIdx = 0;

            // activeNodes starts as every node, and each node that joins a pre-group is removed
            // below.
            int gi = 0;
            for (; gi < graphNum; gi++)
            {
                kidModelGraphs[gi].activeNodes = new List<ModelGraphNode>();
                kidModelGraphs[gi].activeNodes.AddRange(kidModelGraphs[gi].graphNodes);

                kidModelGraphs[gi].replaceableSubgraphs = new List<List<Subgraph>>();
            }

            // Order is shared types, then sub-shared types, then type 1. This fixes the pre-group
            // index j used everywhere else.
            List<Tuple<int, int>> duplicatedNodes = new List<Tuple<int, int>>();
            duplicatedNodes.AddRange(sharedComponents);
            duplicatedNodes.AddRange(subSharedComponents);
            // Type 1 of graph 0 is always added as the last pre-group, whether or not it already
            // appears in the lists above.
            duplicatedNodes.Add(new Tuple<int, int>(0, 1)); // this is important, the second module the master graph has

            string gname = "group";
            preGroupTypes = new List<int>();

            // For each pre-group, every graph contributes exactly one Subgraph, which may be
            // empty, so replaceables ends with graphNum entries, one per graph in index order.
            for (int j = 0; j < duplicatedNodes.Count; j++)
            {
                int t = duplicatedNodes[j].Item2;
                preGroupTypes.Add(t);

                string name = gname + j.ToString();
                List<Subgraph> replaceables = new List<Subgraph>();
                List<int> conNodeTypes = new List<int>();
                gi = 0;
                for (; gi < graphNum; gi++)
                {
                    // Graph gi's nodes of the pre-group type.
                    List<ModelGraphNode> nodeset = kidModelGraphs[gi].nodesByType[t];
                    List<ModelGraphEdge> outgoings = null, ingoings = null;
                    if (nodeset.Count == 0)
                    {
                        outgoings = new List<ModelGraphEdge>();
                        ingoings = new List<ModelGraphEdge>();
                    }
                    else
                    {
                        int numNodes = nodeset.Count;
                        // Same widening rule as in FindPreGroupSubgraphs: only for pre-group
                        // indices past sharedComponents.Count, and only for type-1 sets or sets of
                        // more than one node.
                        if (j > sharedComponents.Count && (nodeset.Count > 1 || t == 1))
                        {
                            List<ModelGraphNode> compset = kidModelGraphs[gi].GetCompleteSubgraph(nodeset);
                            nodeset = compset;
                        }
                        outgoings = kidModelGraphs[gi].GetOutgoingEdges(nodeset);
                        ingoings = kidModelGraphs[gi].GetIngoingEdges(nodeset);
                    }
                    Subgraph sg = new Subgraph(gi, nodeset, MAXNODETYPE, outgoings, ingoings);
                    // conNodeTypes is taken once, from the first graph with a non-empty set, and
                    // later judges whether graphs lacking the type can receive it.
                    if (nodeset.Count != 0)
                    {
                        if (conNodeTypes.Count == 0)
                        {
                            int i = 0;
                            for (; i < sg.connNodes.Count; i++)
                            {
                                if (!conNodeTypes.Contains(sg.connNodes[i].nodeType))
                                    conNodeTypes.Add(sg.connNodes[i].nodeType);
                            }
                        }
                    }
                    // Every graph's subgraph for this pre-group shares the same subgraphIdx, which
                    // equals j.
                    sg.subgraphIdx = groupIdx;
                    replaceables.Add(sg);

                    // Nodes are taken out of activeNodes so that
                    // SearchCandidateSubgraphReplacementForOneGraph does not enumerate them again,
                    // and they are named "group" + j.
                    int k = 0;
                    for (; k < nodeset.Count; k++)
                    {
                        kidModelGraphs[gi].activeNodes.Remove(nodeset[k]);
                        nodeset[k].name = name;
                    }
                    // Appended, not reset, so a graph's preGroupTypes lines up with the group's
                    // list only when this runs once.
                    kidModelGraphs[gi].preGroupTypes.Add(t);
                }
                groupIdx++;

                // Builds each graph's view of the pre-group: its own subgraph first, then the
                // other graphs' subgraphs in index order. The lists share the same Subgraph
                // objects, so a flag set through one graph's list shows in the others.
                gi = 0;
                for (; gi < graphNum; gi++)
                {
                    List<ModelGraphNode> nodeset = kidModelGraphs[gi].nodesByType[t];
                    List<Subgraph> orderedReplaceables = new List<Subgraph>();
                    int firstGi = -1;
                    int i = 0;
                    for (; i < replaceables.Count; i++)
                    {
                        if (replaceables[i].graphIdx == gi)
                        {
                            orderedReplaceables.Add(replaceables[i]);
                            firstGi = gi;
                            break;
                        }
                    }

                    // Skips only the entry already placed first; every other graph's entry follows
                    // in its original order.
                    i = 0;
                    for (; i < replaceables.Count; i++)
                    {
                        if (replaceables[i].graphIdx != firstGi)
                            orderedReplaceables.Add(replaceables[i]);
                    }
                    // A graph without the type can take the module in only if it has at least one
                    // node of every connecting type. An empty conNodeTypes leaves it replaceable.
                    if (nodeset.Count == 0)
                    {
                        bool repl = true;
                        i = 0;
                        for (; i < conNodeTypes.Count; i++)
                        {
                            if (kidModelGraphs[gi].nodesByType[conNodeTypes[i]].Count == 0)
                            {
                                repl = false;
                                break;
                            }
                        }
                        orderedReplaceables[0].isReplaceable = repl;
                    }

                    // Index j of each graph's replaceableSubgraphs now holds pre-group j.
                    kidModelGraphs[gi].replaceableSubgraphs.Add(orderedReplaceables);
                }
            }


            // Runs only after all pre-groups have been named and removed from activeNodes.
            gi = 0;
            for (; gi < graphNum; gi++)
                kidModelGraphs[gi].ExtractEquNodes();


            // search symmetrical parts in a group
            semiSymSubgraphs = new List<List<Subgraph>>();
            // tag 1 compares each graph only with later graphs, so each cross-graph match is found
            // once, from its lowest graph index.
            for (int ki = 0; ki < graphNum; ki++)
            {
                // Each returned list starts with a subgraph of graph ki, followed by the subgraphs
                // from later graphs that matched it; one graph may appear several times.
                List<List<Subgraph>> symSubgraphs = SearchSymmetrySubgraphForOneGraph(ki, 1);
                if (symSubgraphs.Count > 0)
                {
                    int ti = 0;
                    for (; ti < symSubgraphs.Count; ti++)
                    {
                        List<int> matchedGraphsIndices = new List<int>(); // record whose graph matched to this symSubgraph
                        // Both arrays together keep, for each graph in the list, the first
                        // position where that graph appears.
                        int[] matchedGraphsIndex = new int[graphNum];       // record which Subgraph if there are multiple symmetrical details
                        for (int mi = 0; mi < graphNum; mi++)
                            matchedGraphsIndex[mi] = -1;

                        // Example: entries from graphs [0, 2, 2, 3] give matchedGraphsIndices [0,
                        // 2, 3] with positions 0, 1 and 3.
                        int vi = 0;
                        for (; vi < symSubgraphs[ti].Count; vi++)
                        {
                            int graphID = symSubgraphs[ti][vi].graphIdx;
                            if (!matchedGraphsIndices.Contains(graphID))
                            {
                                matchedGraphsIndices.Add(graphID);
                                matchedGraphsIndex[graphID] = vi;
                            }
                        }

                        // Each graph in the match gets its own copy of the list, with its first
                        // entry moved to the front, following the own-first rule used for
                        // pre-groups.
                        gi = 0;
                        for (; gi < matchedGraphsIndices.Count; gi++)
                        {
                            List<Subgraph> replaceables = new List<Subgraph>();
                            int graphIdx = matchedGraphsIndices[gi];
                            replaceables.Add(symSubgraphs[ti][matchedGraphsIndex[graphIdx]]);

                            // Reads nodeSets[0], so every subgraph here must be non-empty, which
                            // holds for subgraphs built from node-type lists.
                            bool wholeSubgraphMatch = true;
                            vi = 0;
                            for (; vi < symSubgraphs[ti].Count; vi++)
                            {
                                if (vi != matchedGraphsIndex[graphIdx])
                                {
                                    replaceables.Add(symSubgraphs[ti][vi]);
                                    // Checked only until the first mixed-type member is found.
                                    if (wholeSubgraphMatch)
                                    {
                                        Subgraph s = symSubgraphs[ti][vi];
                                        int nodeType = s.nodeSets[0].nodeType;
                                        foreach (ModelGraphNode node in s.nodeSets)
                                        {
                                            if (node.nodeType != nodeType)
                                            {
                                                wholeSubgraphMatch = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            // Added after the pre-group lists, so pre-group indices keep their
                            // positions.
                            kidModelGraphs[matchedGraphsIndices[gi]].replaceableSubgraphs.Add(replaceables);

                            // Lists with a member whose nodes span more than one type are also
                            // recorded as semi-symmetric.
                            if (!wholeSubgraphMatch)
                            {
                                semiSymSubgraphs.Add(replaceables);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For graph graphIdx, builds one candidate list per node of each non-pre-group type, plus
        /// one for the whole type when it has more than one node, and collects matching subgraphs
        /// of the same type from other graphs. Only lists that gained at least one match are
        /// returned, each headed by graphIdx's subgraph. tag 1 searches later graphs only, tag 2
        /// searches every other graph, and any other tag searches none.
        /// </summary>
        public List<List<Subgraph>> SearchSymmetrySubgraphForOneGraph(int graphIdx, int tag)
        {
            int numGraphs = kidModelGraphs.Count;
            List<int> candGraphs = new List<int>();
            int t;
            if (tag == 1)
            {
                t = graphIdx + 1;
                for (; t < numGraphs; t++)
                    candGraphs.Add(t);
            }
            else if (tag == 2)
            {
                t = 0;
                for (; t < numGraphs; t++)
                    if (t != graphIdx)
                        candGraphs.Add(t);
            }
            nodeCombination = new List<List<int>>();

            ModelGraph mg = kidModelGraphs[graphIdx];

            List<List<Subgraph>> replaceableSubgraphs = new List<List<Subgraph>>();

            int numModules = mg.meshComponents.Count;
            List<List<ModelGraphNode>> activeNodeTypes = new List<List<ModelGraphNode>>();
            List<int> Types = new List<int>();

            // Pre-group types are skipped because SearchSubgraphCandidates already handles them.
            for (t = 0; t < MAXNODETYPE; t++)
            {
                if (mg.preGroupTypes.Contains(t))
                    continue;

                List<ModelGraphNode> nodeset = mg.nodesByType[t];

                if (nodeset.Count == 0)
                {
                    continue;
                }
                activeNodeTypes.Add(nodeset);
                Types.Add(t);
                List<List<Subgraph>> replaceables = new List<List<Subgraph>>();
                // One single-node candidate per node of this type, with outgoing edges ordered so
                // that IsMatched compares them in a stable sequence.
                foreach (ModelGraphNode node in nodeset)
                {
                    ModelGraphNode mn = node;
                    List<ModelGraphNode> nodes = new List<ModelGraphNode>();
                    nodes.Add(mn);
                    List<ModelGraphEdge> outgoings = mg.GetOutgoingEdges(nodes);
                    List<ModelGraphEdge> ingoings = mg.GetIngoingEdges(nodes);
                    Subgraph sg = new Subgraph(graphIdx, nodes, MAXNODETYPE, outgoings, ingoings);
                    List<Subgraph> rs = new List<Subgraph>();
                    OrderEdges(sg);
                    rs.Add(sg);
                    replaceables.Add(rs);
                }

                // The whole-type candidate is always the last list for this type.
                if (nodeset.Count > 1)
                {
                    List<ModelGraphEdge> outgoings = mg.GetOutgoingEdges(nodeset);
                    List<ModelGraphEdge> ingoings = mg.GetIngoingEdges(nodeset);
                    Subgraph sg = new Subgraph(graphIdx, nodeset, MAXNODETYPE, outgoings, ingoings);
                    List<Subgraph> rs = new List<Subgraph>();
                    OrderEdges(sg);
                    rs.Add(sg);
                    replaceables.Add(rs);
                }

                // Each candidate graph contributes nodes of the same type t only.
                for (int cgi = 0; cgi < candGraphs.Count; cgi++)
                {
                    int cgid = candGraphs[cgi];
                    List<ModelGraphNode> candNodes = kidModelGraphs[cgid].nodesByType[t];

                    if (candNodes.Count == 0)
                        continue;

                    List<ModelGraphEdge> outgoings = null;
                    List<ModelGraphEdge> ingoings = null;
                    Subgraph sg = null;
                    // Each foreign single node is tested against every list head, so one node can
                    // join several lists.
                    foreach (ModelGraphNode candNode in candNodes)
                    {
                        ModelGraphNode mn = candNode;
                        List<ModelGraphNode> nodes = new List<ModelGraphNode>();
                        nodes.Add(mn);
                        outgoings = kidModelGraphs[cgid].GetOutgoingEdges(nodes);
                        ingoings = kidModelGraphs[cgid].GetIngoingEdges(nodes);
                        sg = new Subgraph(cgid, nodes, MAXNODETYPE, outgoings, ingoings);
                        OrderEdges(sg);
                        int ini = 0;
                        // Example: graph 0 has type-5 nodes a and b, and graph 1 has c and d. The
                        // lists start as [a], [b] and [a,b]; c and d may join [a] or [b], and the
                        // set {c,d} is tested only against [a,b].
                        for (; ini < replaceables.Count; ini++)
                        {
                            if (replaceables[ini][0].IsMatched(sg))
                                replaceables[ini].Add(sg);
                        }
                    }

                    // Whole-type sets are compared only when both graphs have more than one node.
                    // The last list is then the whole-type one.
                    if (candNodes.Count > 1 && nodeset.Count > 1)
                    {                        
                        outgoings = kidModelGraphs[cgid].GetOutgoingEdges(candNodes);
                        ingoings = kidModelGraphs[cgid].GetIngoingEdges(candNodes);
                        sg = new Subgraph(cgid, candNodes, MAXNODETYPE, outgoings, ingoings);
                        OrderEdges(sg);
                        if (replaceables[replaceables.Count - 1][0].IsMatched(sg))
                            replaceables[replaceables.Count - 1].Add(sg);
                    }

                }

                // Removes lists that found no match. ci-- keeps the index on the element that
                // moved into the removed slot.
                int ci = 0;
                for(;ci < replaceables.Count; ci++)
                {
                    if (replaceables[ci].Count <= 1)
                    {
                        replaceables.RemoveAt(ci);
                        ci--;
                    }
                }

                if (replaceables.Count > 0)
                    replaceableSubgraphs.AddRange(replaceables);
            }

            // Sizes 1 to n give 2^n − 1 combinations. For example, 3 active types give 3 + 3 + 1 =
            // 7 index sets over activeNodeTypes.
            nodeCombination = new List<List<int>>();
            for (int i = 0; i < activeNodeTypes.Count; i++)
            {
                nodeCombinator = new List<int>();
                NodeCombination(0, i + 1, activeNodeTypes.Count);
            }

            // Builds a subgraph from the union of each chosen combination of types and orders its
            // outgoing edges.
            for (int i = 0; i < nodeCombination.Count; i++)
            {
                List<ModelGraphNode> comboNodes = new List<ModelGraphNode>();
                
                int j = 0;
                // Takes all nodes of each type list chosen by combination i.
                for (; j < nodeCombination[i].Count; j++)
                    comboNodes.AddRange(activeNodeTypes[nodeCombination[i][j]]);

                List<ModelGraphEdge> outg = mg.GetOutgoingEdges(comboNodes);
                List<ModelGraphEdge> ingo = mg.GetIngoingEdges(comboNodes);
                Subgraph sg = new Subgraph(graphIdx, comboNodes, MAXNODETYPE, outg, ingo);
                OrderEdges(sg);
            }

            return replaceableSubgraphs;
        }

        /// <summary>
        /// Enumerates every non-empty subset of graphIdx's activeNodes as a focus subgraph, then
        /// asks each candidate graph for a subgraph with the same outgoing edge-type counts that
        /// also passes IsMatched. Lists with at least one match are returned, focus first. The
        /// subset count is 2^n − 1 for n active nodes, so cost grows exponentially.
        /// </summary>
        public List<List<Subgraph>> SearchCandidateSubgraphReplacementForOneGraph(int graphIdx, int tag)
        {
            int numGraphs = kidModelGraphs.Count;
            ModelGraph mg = kidModelGraphs[graphIdx];

            List<int> candGraphs = new List<int>();
            int t;
            if (tag == 1)
            {
                t = graphIdx + 1;
                for (; t < numGraphs; t++)
                    candGraphs.Add(t);
            }
            else if (tag == 2)
            {
                t = 0;
                for (; t < numGraphs; t++)
                    if (t != graphIdx)
                        candGraphs.Add(t);
            }

            // nodeCombination is shared state, so it is cleared here before any subset sizes are
            // generated.
            nodeCombination = new List<List<int>>();
            int i = 0;
            for (; i < kidModelGraphs[graphIdx].activeNodes.Count; i++)
            {
                nodeCombinator = new List<int>();
                NodeCombination(0, i + 1, kidModelGraphs[graphIdx].activeNodes.Count);
            }

            List<List<Subgraph>> replaceableSubgraphs = new List<List<Subgraph>>();

            // Combination indices refer to positions in mg.activeNodes.
            int ci = 0;
            for (; ci < nodeCombination.Count; ci++)
            {
                List<ModelGraphNode> nodes = new List<ModelGraphNode>();
                i = 0;
                for (; i < nodeCombination[ci].Count; i++)
                    nodes.Add(mg.activeNodes[nodeCombination[ci][i]]);
                List<ModelGraphEdge> outgoings = mg.GetOutgoingEdges(nodes);
                List<ModelGraphEdge> ingoings = mg.GetIngoingEdges(nodes);
                // FocusG's outgoing edges supply the edge-type profile that the other graph must
                // reproduce.
                Subgraph FocusG = new Subgraph(graphIdx, nodes, MAXNODETYPE, outgoings, ingoings);

                List<int> allConnEdgeTypes = new List<int>();
                // EdgeMap must return a slot below edgeArray2DCount for every outgoing edge.
                int[] connEdgeTypesCount = new int[edgeArray2DCount];
                i = 0;
                for (; i < edgeArray2DCount; i++)
                    connEdgeTypesCount[i] = 0;

                i = 0;
                // Example: outgoing edges of types 7, 7 and 12 give counts slot7 = 2 and slot12 =
                // 1, and connEdgeTypes [(7,2), (12,1)].
                for (; i < FocusG.outgoingEdges.Count; i++)
                {
                    ModelGraphEdge ed = FocusG.outgoingEdges[i];
                    int typeIdx = mg.EdgeMap(ed);
                    connEdgeTypesCount[typeIdx]++;
                    allConnEdgeTypes.Add(typeIdx);
                }

                // Only non-zero types are kept, in ascending slot order, and this order also sets
                // the order of the combination odometer.
                List<Tuple<int, int>> connEdgeTypes = new List<Tuple<int, int>>();
                i = 0;
                for (; i < edgeArray2DCount; i++)
                {
                    if (connEdgeTypesCount[i] > 0)
                        connEdgeTypes.Add(new Tuple<int, int>(i, connEdgeTypesCount[i]));
                }

                List<Subgraph> rps = new List<Subgraph>();
                rps.Add(FocusG);
                i = 0;
                // At most one replacement is taken from each candidate graph: the first
                // combination that matches.
                for (; i < candGraphs.Count; i++)
                {
                    int ki = candGraphs[i];
                    Subgraph ms = SearchReplaceableSubgraphsByEdges(FocusG, connEdgeTypes, ki);

                    if (ms != null)
                    {
                        rps.Add(ms);
                        OrderEdges(ms);
                    }
                }

                // The focus subgraph's edges are ordered only when it is kept.
                if (rps.Count > 1)
                {
                    OrderEdges(FocusG);
                    replaceableSubgraphs.Add(rps);
                }
            }

            return replaceableSubgraphs;
        }

        /// <summary>
        /// Builds a dual-edge structure for one graph. Each graph edge gets two dual edges, one
        /// from each endpoint, the two are linked as inverses, and each gets a next/prev link
        /// around the faces. Every edge that belongs to a face of at most four dual edges then
        /// records the other edges of that face in adjEdges, which the cut searches later walk.
        /// </summary>
        public void BuildDualGraph(int graphIdx)
        {
            ModelGraph mg = kidModelGraphs[graphIdx];
            Vector3d NormalDir = new Vector3d(0d, 0d, 1d);
            List<Tuple<ModelGraphNode, ModelGraphNode>> pairs = new List<Tuple<ModelGraphNode, ModelGraphNode>>();

            List<DualEdge> dualEdges = new List<DualEdge>();

            mg.dualEdges = new List<DualEdge>();
            int edgeID = 0;
            // Clears per-node dual lists, so nodes without edges keep dualEdges null.
            foreach (ModelGraphNode nd in mg.graphNodes)
            {
                var curNode = nd;
                curNode.dualEdges = null;
            }

            // Each edge can take exactly two dual edges, one per endpoint.
            foreach (ModelGraphEdge edge in mg.graphEdges)
            {
                var curEdge = edge;
                curEdge.dualEdges = new DualEdge[2];
                curEdge.adjEdges = new List<ModelGraphEdge>();
            }
            // Fills adjNodes with the far end of each edge. This pass also clears adjEdges again
            // before the face pass fills them.
            foreach (ModelGraphNode nd in mg.graphNodes)
            {
                var curNode = nd;
                if (curNode.edges == null)
                    continue;
                curNode.adjNodes = new List<ModelGraphNode>();
                foreach (ModelGraphEdge edge in curNode.edges)
                {
                    var curEdge = edge;
                    if (curEdge.conntectingNodes[0] == curNode)
                        curNode.adjNodes.Add(curEdge.conntectingNodes[1]);
                    else
                        curNode.adjNodes.Add(curEdge.conntectingNodes[0]);
                    curEdge.adjEdges = new List<ModelGraphEdge>();
                }
            }

            // Nodes without edges are skipped here, as in the pass above.
            foreach (ModelGraphNode nd in mg.graphNodes)
            {
                var curNode = nd;
                if (curNode.edges == null)
                    continue;
                curNode.OrderEdges(null, 4);
                curNode.dualEdges = new List<DualEdge>();
                for (int i = 0; i < curNode.edges.Count; i++)
                {
                    ModelGraphEdge edge = curNode.edges[i];
                    ModelGraphNode toNode = null;
                    if (edge.conntectingNodes[0] == curNode)
                        toNode = edge.conntectingNodes[1];
                    else
                        toNode = edge.conntectingNodes[0];

                    // The dual edge for this edge as seen from curNode.
                    DualEdge dualEdge = new DualEdge(toNode, curNode, null, null, null, edge);
                    // Tuple equality compares its items with Equals, so the pair is found in
                    // either orientation. pairs and dualEdges are appended together, so their
                    // indices line up.
                    int index = pairs.IndexOf(new Tuple<ModelGraphNode, ModelGraphNode>(curNode, toNode));
                    if (index == -1)
                        index = pairs.IndexOf(new Tuple<ModelGraphNode, ModelGraphNode>(toNode, curNode));
                    // The second side of an edge finds the first side here and links both as
                    // inverses.
                    if (index != -1)
                    {
                        DualEdge inverseEdge = dualEdges[index];
                        inverseEdge.inverseEdge = dualEdge;
                        dualEdge.inverseEdge = inverseEdge;
                    }
                    else
                    {
                        pairs.Add(new Tuple<ModelGraphNode, ModelGraphNode>(curNode, toNode));
                        dualEdges.Add(dualEdge);
                    }
                    dualEdge.edgeID = edgeID++;
                    // Fills slot 0 from the first endpoint visited and slot 1 from the second. A
                    // third dual edge is reported and stops this node's loop.
                    if (edge.dualEdges[0] == null)
                        edge.dualEdges[0] = dualEdge;
                    else if (edge.dualEdges[1] == null)
                        edge.dualEdges[1] = dualEdge;
                    else 
                    {
                        Program.OutputText("wrong dual-edge table!", true);
                        break;
                    }

                    dualEdge.oneRingNeigs = new List<DualEdge>();
                    curNode.dualEdges.Add(dualEdge);
                    mg.dualEdges.Add(dualEdge);
                }
            }

            // Each dual edge's inverse must sit in its toNode's ordered list, and the next edge is
            // the entry just before that inverse.
            foreach (DualEdge dualEdge in mg.dualEdges)
            {
                DualEdge curEdge = dualEdge;
                ModelGraphNode node = curEdge.toNode;
                int idx = node.dualEdges.IndexOf(curEdge.inverseEdge);
                if (idx == -1)
                {
                    Program.OutputText("wrong dual-edge table!", true);
                    break;
                }
                int count = node.dualEdges.Count;
                // Cyclic step back: with count = 4 and idx = 0, prevIdx is 3.
                int prevIdx = (idx - 1 + count) % count;
                curEdge.nextEdge = node.dualEdges[prevIdx];
                node.dualEdges[prevIdx].prevEdge = curEdge;
            }

            bool[] labeled = new bool[edgeID];
            bool[,] adjacent = new bool[edgeID, edgeID];

            for (int i = 0; i < edgeID; i++)
            {
                labeled[i] = false;
            }

            // Follows next links from each dual edge not yet labeled to trace one face, labeling
            // every edge on the way so that each face is traced once.
            for (int i = 0; i < edgeID; i++)
            {
                if (labeled[i])
                    continue;

                DualEdge curEdge = mg.dualEdges[i];
                ModelGraphNode nd = curEdge.fromNode;
                DualEdge tmpEdge = curEdge.nextEdge;

                labeled[i] = true;
                List<DualEdge> oneRing = new List<DualEdge>();
                bool oneRingFount = false;
                oneRing.Add(curEdge);

                // Stops when a dual edge arrives back at the starting edge's fromNode. A triangle
                // gives 3 entries and a quadrilateral gives 4.
                while (true)
                {
                    oneRing.Add(tmpEdge);
                    labeled[tmpEdge.edgeID] = true;
                    if (tmpEdge.toNode == nd)
                    {
                        oneRingFount = true;
                        break;
                    }
                    tmpEdge = tmpEdge.nextEdge;
                }

                if (!oneRingFount)
                    continue;

                // Larger faces are still labeled but do not add adjacency.
                if (oneRing.Count > 4)               
                    continue;               

                // Every pair in a small face becomes mutual neighbours. For example, each edge of
                // a square face gets the other three as adjEdges, with duplicates avoided.
                for (int j = 0; j < oneRing.Count - 1; j++)
                {
                    for (int k = j + 1; k < oneRing.Count; k++)
                    {
                        oneRing[j].oneRingNeigs.Add(oneRing[k]);
                        oneRing[k].oneRingNeigs.Add(oneRing[j]);
                        if (!oneRing[j].edge.adjEdges.Contains(oneRing[k].edge))
                            oneRing[j].edge.adjEdges.Add(oneRing[k].edge);
                        if (!oneRing[k].edge.adjEdges.Contains(oneRing[j].edge))
                            oneRing[k].edge.adjEdges.Add(oneRing[j].edge);
                    }
                }
            }
        }

        /// <summary>
        /// Finds pairs of parallel edge routes in one graph that dock the same way, keeps them as
        /// alternating entries of equCutpairs (pair k at 2k and 2k+1), removes duplicate pairs, and
        /// then derives in-graph replicable subgraphs. BuildDualGraph must already have run on this
        /// graph.
        /// </summary>
        public void SearchEqualCuts(int graphIdx)
        {
            ModelGraph mg = kidModelGraphs[graphIdx];

            List<ModelGraphNode> conNodes = new List<ModelGraphNode>();
            int[] degrees = new int[MAXNODETYPE];
            int tid = 0;
            for (; tid < MAXNODETYPE; tid++)
                degrees[tid] = 0;
            // Nodes with null edges are skipped. conNodes collects nodes with at least one dummy
            // connection.
            foreach (ModelGraphNode individualNode in mg.graphNodes)
            {
                if (individualNode.edges == null)
                    continue;

                degrees[individualNode.nodeType] = Math.Max(degrees[individualNode.nodeType], individualNode.edges.Count);
                if (individualNode.isDumyConnection.Contains(true))
                    conNodes.Add(individualNode);
            }

            // A free edge touches a node that has a dummy connection or is stretchable. Only free
            // edges can start a route.
            List<ModelGraphEdge> freeEdges = new List<ModelGraphEdge>();
            foreach (ModelGraphEdge modelEdge in mg.graphEdges)
            {
                ModelGraphNode nodeA = modelEdge.conntectingNodes[0];
                ModelGraphNode nodeB = modelEdge.conntectingNodes[1];
                bool isFree = false;
                // The dummy test and the stretchable test are independent; either one is enough.
                if (nodeA.isDumyConnection.Contains(true) || nodeB.isDumyConnection.Contains(true))
                    isFree = true;
                if (nodeA.isStretchable || nodeB.isStretchable)
                    isFree = true;
                if (isFree)
                    freeEdges.Add(modelEdge);
            }

            int numFreeEdges = freeEdges.Count;

            // Cleared for each call, so results always reflect this call.
            kidModelGraphs[graphIdx].equCutpairs = new List<List<ModelGraphEdge>>();

            int i, j;
            // Every unordered pair of distinct free edges is tested once as a seed.
            for (i = 0; i < numFreeEdges; i++)
            {
                for (j = i + 1; j < numFreeEdges; j++)
                {
                    ModelGraphEdge freeEdgeA = freeEdges[i];
                    ModelGraphEdge freeEdgeB = freeEdges[j];
                    // tag 0 is passed through, and in the branch of IsMatchedDock that runs, the
                    // two seed edges still have to satisfy its type and flag tests.
                    if (IsMatchedDock(freeEdgeA, freeEdgeB, 0))
                    {
                        a_route = new List<ModelGraphEdge>();
                        b_route = new List<ModelGraphEdge>();
                        a_route.Add(freeEdgeA);
                        b_route.Add(freeEdgeB);

                        // alabeled and blabeled are separate flags, so route A and route B can
                        // each claim an edge independently. They are cleared for each seed pair.
                        foreach (ModelGraphEdge modelEdge in mg.graphEdges)
                        {
                            modelEdge.alabeled = false;
                            modelEdge.blabeled = false;
                        }
                        freeEdgeA.alabeled = true;
                        freeEdgeB.blabeled = true;
                        // The search records any completed pair straight into equCutpairs.
                        DFSAnEdge(graphIdx, freeEdgeA, freeEdgeB);
                    }
                }
            }

            // Steps by two because each pair fills two entries.
            i = 0;
            for (; i < kidModelGraphs[graphIdx].equCutpairs.Count; i += 2)
            {
                int jnn = i + 2;
                for (; jnn < kidModelGraphs[graphIdx].equCutpairs.Count; jnn += 2)
                {
                    bool m = ISIdenticalCut(graphIdx, kidModelGraphs[graphIdx].equCutpairs[i], kidModelGraphs[graphIdx].equCutpairs[jnn]);
                    bool n = ISIdenticalCut(graphIdx, kidModelGraphs[graphIdx].equCutpairs[i + 1], kidModelGraphs[graphIdx].equCutpairs[jnn + 1]);
                    // ISIdenticalCut ignores order, and the pairs are compared both straight and
                    // crossed, so (A,B) and (B',A') count as the same pair.
                    if (!m || !n)
                    {
                        m = ISIdenticalCut(graphIdx, kidModelGraphs[graphIdx].equCutpairs[i + 1], kidModelGraphs[graphIdx].equCutpairs[jnn]);
                        n = ISIdenticalCut(graphIdx, kidModelGraphs[graphIdx].equCutpairs[i], kidModelGraphs[graphIdx].equCutpairs[jnn + 1]);
                    }
                    // The later duplicate pair is removed. jnn -= 2 cancels the loop's += 2, so
                    // the entry that moved into that slot is checked next.
                    if (m && n)
                    {
                        kidModelGraphs[graphIdx].equCutpairs.RemoveAt(jnn + 1);
                        kidModelGraphs[graphIdx].equCutpairs.RemoveAt(jnn);
                        jnn -= 2;
                    }
                }
            }

            CollectSubgraphs(graphIdx);
            Calspaces(mg);
            FindReflectiveSubgraph(mg);
        }

        /// <summary>
        /// Looks in graph graphIdx for an edge route with the same endpoint-type sequence as cuts,
        /// starting from each edge that matches cuts[0] and extending through adjEdges. The first
        /// complete route that ISACut turns into a subgraph wins, and that subgraph is returned
        /// with the route as connEdges1. It returns null when no full-length route is found.
        /// </summary>
        public Subgraph SearchEqualCuts(int graphIdx, ModelGraph mg, List<ModelGraphEdge> cuts)
        {
            ModelGraph curModel = kidModelGraphs[graphIdx];
            Subgraph equsg = null;
            replaceable = new List<ModelGraphEdge>();
            int numCut = cuts.Count;

            // Each graph edge is tried as the start of a route.
            for (int i = 0; i < curModel.graphEdges.Count; i++)
            {
                ModelGraphEdge medge = curModel.graphEdges[i];
                int t1 = medge.conntectingNodes[0].nodeType;
                int t2 = medge.conntectingNodes[1].nodeType;
                int o1 = cuts[0].conntectingNodes[0].nodeType;
                int o2 = cuts[0].conntectingNodes[1].nodeType;
                // Endpoint types are compared unordered: an edge with types (3,5) matches a cut
                // edge with types (5,3).
                if ((t1 == o1 && t2 == o2) || (t2 == o1 && t1 == o2))
                {
                    // search matched cut edges by dfs
                    foreach (ModelGraphEdge orgedges in curModel.graphEdges)
                        orgedges.alabeled = false;
                    // The shared replaceable field holds the route under construction, and the DFS
                    // below extends it.
                    replaceable = new List<ModelGraphEdge>();
                    replaceable.Add(medge);
                    medge.alabeled = true;
                    // The search starts at index 1 because cuts[0] has already been matched by
                    // this edge.
                    DFSAnEdge(graphIdx, curModel.graphEdges[i], numCut, cuts, 1);
                    // Only a route exactly as long as cuts is checked as a cut.
                    if (replaceable.Count == numCut)
                    {
                        ISACut(graphIdx, replaceable, 1, out equsg);
                        if (equsg != null)
                        {
                            equsg.connEdges1 = replaceable;
                            break;
                        }
                    }
                }
            }

            // With no full-length route, the result is null even if an earlier start left a
            // partial route.
            if (replaceable.Count != numCut)
                return null;

            return equsg;
        }

        /// <summary>
        /// Backtracking extension of the replaceable route. It takes each unlabeled neighbour of ic
        /// whose endpoint types match cuts[index], appends it and recurses, keeping the route once
        /// it reaches num edges and ISACut finds a subgraph. Otherwise it removes the edge and
        /// unlabels it again. Example: cut types [(3,5),(3,5),(5,7)] need a (3,5) neighbour at
        /// index 1, then a (5,7) neighbour at index 2.
        /// </summary>
        public void DFSAnEdge(int graphIdx, ModelGraphEdge ic, int num, List<ModelGraphEdge> cuts, int index)
        {
            List<ModelGraphEdge> curedges = new List<ModelGraphEdge>();
            // adjEdges exists only after BuildDualGraph, and a null list ends this branch.
            if (ic.adjEdges != null)
            {
                foreach (ModelGraphEdge adjNode in ic.adjEdges)
                {
                    var ingnode = adjNode;
                    if (!ingnode.alabeled)
                    {
                        curedges.Add(ingnode);
                    }
                }
            }

            // With no unlabeled neighbours, the route cannot grow from here.
            if (curedges.Count == 0)
                return;          

            // index is a value parameter. It is raised before the recursive call and lowered
            // afterwards, so each candidate tries the same cuts position.
            foreach (ModelGraphEdge e in curedges)
            {
                int t1 = e.conntectingNodes[0].nodeType;
                int t2 = e.conntectingNodes[1].nodeType;
                int o1 = cuts[index].conntectingNodes[0].nodeType;
                int o2 = cuts[index].conntectingNodes[1].nodeType;
                if ((t1 == o1 && t2 == o2) || (t2 == o1 && t1 == o2))
                {               
                    replaceable.Add(e);
                    e.alabeled = true;
                    // The deepest call returns as soon as the route reaches num, leaving its edge
                    // in place for the caller to check.
                    if (replaceable.Count == num || index >= num)
                        return;                                              

                    index++;
                    DFSAnEdge(graphIdx, e, num, cuts, index);

                    // A full-length route is kept only if ISACut finds a subgraph bounded by it.
                    // If it does, the method returns at once with labels and route left as they
                    // are.
                    if (replaceable.Count == num)
                    {
                       if (replaceable.Count == num)
                       {
                            // localized equCuts
                            Subgraph equsg = null;
                            ISACut(graphIdx, replaceable, 1, out equsg);
                            if (equsg != null)
                                return;
                       }
                             
                    }

                    // Undoes this candidate before trying the next sibling.
                    replaceable.Remove(e);
                    e.alabeled = false;
                    index--;
                }
            }

            // Clears labels on all candidates so that other branches of the search can use these
            // edges.
            foreach (ModelGraphEdge e in curedges)
            {
                ModelGraphEdge ingnode = e;
                ingnode.alabeled = false;
            }
            return;
        }

        /// <summary>
        /// Grows routes A and B in lockstep from edges ic and jc. Unlabeled neighbours are claimed
        /// on each side, and every A × B neighbour pair that docks like the seed is tried
        /// recursively. When both sides run out together, the pair is stored if each route's end
        /// nodes form exactly two groups and the routes share no edge.
        /// </summary>
        public void DFSAnEdge(int graphIdx, ModelGraphEdge ic, ModelGraphEdge jc)
        {
            List<ModelGraphEdge> aedges = new List<ModelGraphEdge>();
            List<ModelGraphEdge> bedges = new List<ModelGraphEdge>();

            // Claiming neighbours here keeps deeper calls from walking back across them while this
            // level is active.
            foreach (ModelGraphEdge adjNode in ic.adjEdges)
            {
                ModelGraphEdge ingnode = adjNode;
                if (!ingnode.alabeled)
                {
                    aedges.Add(ingnode);
                    ingnode.alabeled = true;
                }
            }
            foreach (ModelGraphEdge adjNode in jc.adjEdges)
            {
                ModelGraphEdge ingnode = adjNode;
                if (!ingnode.blabeled)
                {
                    bedges.Add(ingnode);
                    ingnode.blabeled = true;
                }
            }

            // A dead end on both sides at once is the only place a pair is recorded. If just one
            // side is exhausted, the nested loops below have nothing to pair, and nothing is
            // stored.
            if (aedges.Count == 0 && bedges.Count == 0)
            {
                Subgraph equsg = null;
                // tag 0 only counts groups; a value of 2 means the route's end nodes fall into two
                // groups once the route's edges are removed.
                int signA = ISACut(graphIdx, a_route, 0, out equsg);
                int signB = ISACut(graphIdx, b_route, 0, out equsg);
                foreach (ModelGraphEdge ingnode in aedges)
                {
                    ModelGraphEdge inode = ingnode;
                    inode.alabeled = false;
                }
                foreach (ModelGraphEdge ingnode in bedges)
                {
                    ModelGraphEdge inode = ingnode;
                    inode.blabeled = false;
                }

                // Both routes must split their end nodes in two.
                if (signA == 2 && signB == 2)
                {
                    // Routes that overlap are rejected.
                    foreach (ModelGraphEdge ingnode in a_route)
                    {
                        ModelGraphEdge inode = ingnode;
                        if (b_route.Contains(inode))
                        {
                            return;
                        }
                    }

                    // Copies are stored because a_route and b_route keep changing as the search
                    // backtracks.
                    List<ModelGraphEdge> abEquCut1 = new List<ModelGraphEdge>();
                    abEquCut1.AddRange(a_route);
                    kidModelGraphs[graphIdx].equCutpairs.Add(abEquCut1);
                    List<ModelGraphEdge> abEquCut2 = new List<ModelGraphEdge>();
                    abEquCut2.AddRange(b_route);
                    kidModelGraphs[graphIdx].equCutpairs.Add(abEquCut2);
                }
                else
                    return;
            }

            // Every A candidate is paired with every B candidate, and a pair continues only if it
            // docks like the seed.
            foreach (ModelGraphEdge aedge in aedges)
            {
                a_route.Add(aedge);
                foreach (ModelGraphEdge bedge in bedges)
                {
                    b_route.Add(bedge);
                    // tag 0 again, so the extended edges must pass the same docking test as the
                    // seed pair.
                    if (IsMatchedDock(aedge, bedge, 0))
                    {
                        DFSAnEdge(graphIdx, aedge, bedge);                       
                    }
                    b_route.Remove(bedge);
                }
                a_route.Remove(aedge);
            }

            // Releases this level's claims before returning to the caller.
            foreach (ModelGraphEdge aedge in aedges)
            {
                ModelGraphEdge e = aedge;
                e.alabeled = false;
            }
            foreach (ModelGraphEdge bedge in bedges)
            {
                ModelGraphEdge e = bedge;
                e.blabeled = false;
            }

        }

        /// <summary>
        /// Decides whether two distinct edges dock the same way, judged by their dual edges' dir
        /// values and by the node types and dummy-connection flags at their ends. Both edges must
        /// already have two dual edges from BuildDualGraph.
        /// </summary>
        public bool IsMatchedDock(ModelGraphEdge c1, ModelGraphEdge c2, int tag)
        {
            // An edge never docks with itself.
            if (c1 == c2)
                return false;

            // Slots 0 and 1 hold the dual edges from the two endpoints, filled in the order
            // BuildDualGraph visited them.
            DualEdge A1 = c1.dualEdges[0];
            DualEdge A2 = c1.dualEdges[1];
            DualEdge B1 = c2.dualEdges[0];
            DualEdge B2 = c2.dualEdges[1];

            bool isMatched = false;

            int isSymDock = 1;

            if (isSymDock == 0)
            {
                if (A1.dir == B1.dir && A2.dir == B2.dir)
                {
                    ModelGraphNode tnA = null, tnB = null;
                    if (A1.toNode.nodeType == B1.toNode.nodeType && !ISSymetryNode(A1.fromNode, B1.fromNode))
                    {
                        tnA = A1.toNode;
                        tnB = B1.toNode;
                        isMatched = true;
                    }
                    else if (A1.fromNode.nodeType == B1.fromNode.nodeType && !ISSymetryNode(A1.toNode, B1.toNode))
                    {
                        tnA = A1.fromNode;
                        tnB = B1.fromNode;
                        isMatched = true;
                    }
                    if (isMatched && tag == 0)
                    {
                        if (tnA == tnB)
                            return false;
                        for (int i = 0; i < tnA.isDumyConnection.Count; i++)
                        {
                            if (tnA.isDumyConnection[i] != tnB.isDumyConnection[i])
                            {
                                isMatched = false;
                                break;
                            }
                        }
                    }
                }
                else if (A1.dir == B2.dir && A2.dir == B1.dir)
                {
                    ModelGraphNode tnA = null, tnB = null;
                    if (A1.toNode.nodeType == B2.toNode.nodeType && !ISSymetryNode(A1.fromNode, B2.fromNode))
                    {
                        tnA = A1.toNode;
                        tnB = B2.toNode;
                        isMatched = true;
                    }
                    else if (A1.fromNode.nodeType == B2.fromNode.nodeType && !ISSymetryNode(A1.toNode, B2.toNode))
                    {
                        tnA = A1.fromNode;
                        tnB = B2.fromNode;
                        isMatched = true;
                    }
                    if (isMatched && tag == 0)
                    {
                        if (tnA == tnB)
                            return false;
                        for (int i = 0; i < tnA.isDumyConnection.Count; i++)
                        {
                            if (tnA.isDumyConnection[i] != tnB.isDumyConnection[i])
                            {
                                isMatched = false;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // When dir values agree slot by slot, A1 is compared with B2. The first test
                // matches the toNode types with non-symmetric fromNodes, and the fallback test
                // matches the fromNode types with non-symmetric toNodes.
                if (A1.dir == B1.dir && A2.dir == B2.dir)
                {
                    ModelGraphNode tnA = null, tnB = null;
                    // ISSymetryNode returning false means the two other ends differ in type or in
                    // dummy flags.
                    if (A1.toNode.nodeType == B2.toNode.nodeType && !ISSymetryNode(A1.fromNode, B2.fromNode))
                    {
                        tnA = A1.toNode;
                        tnB = B2.toNode;
                        isMatched = true;
                    }
                    else if (A1.fromNode.nodeType == B2.fromNode.nodeType && !ISSymetryNode(A1.toNode, B2.toNode))
                    {
                        tnA = A1.fromNode;
                        tnB = B2.fromNode;
                        isMatched = true;
                    }
                    // The chosen matched ends must also carry identical dummy-connection flags.
                    // tnB needs at least as many flags as tnA.
                    if (isMatched)
                    {
                        for (int i = 0; i < tnA.isDumyConnection.Count; i++)
                        {
                            if (tnA.isDumyConnection[i] != tnB.isDumyConnection[i])
                            {
                                isMatched = false;
                                break;
                            }
                        }
                    }
                }
                else if (A1.dir == B2.dir && A2.dir == B1.dir)
                {
                    ModelGraphNode tnA = null, tnB = null;
                    // When dir values agree crosswise, A1 is compared with B1 instead, under the
                    // same two tests.
                    if (A1.toNode.nodeType == B1.toNode.nodeType && !ISSymetryNode(A1.fromNode, B1.fromNode))
                    {
                        tnA = A1.toNode;
                        tnB = B1.toNode;
                        isMatched = true;
                    }
                    else if (A1.fromNode.nodeType == B1.fromNode.nodeType && !ISSymetryNode(A1.toNode, B1.toNode))
                    {
                        tnA = A1.fromNode;
                        tnB = B1.fromNode;
                        isMatched = true;
                    }
                    if (isMatched)
                    {
                        for (int i = 0; i < tnA.isDumyConnection.Count; i++)
                        {
                            if (tnA.isDumyConnection[i] != tnB.isDumyConnection[i])
                            {
                                isMatched = false;
                                break;
                            }
                        }
                    }
                }
            }
            return isMatched;
        }

        /// <summary>
        /// Two nodes count as symmetric when they have the same type and the same dummy-connection
        /// flags position by position. mn2 must have at least as many flags as mn1.
        /// </summary>
        public bool ISSymetryNode(ModelGraphNode mn1, ModelGraphNode mn2)
        {
            bool isSym = true;

            if (mn1.nodeType != mn2.nodeType)
                return false;

            for (int i = 0; i < mn1.isDumyConnection.Count; i++)
            {
                if (mn1.isDumyConnection[i] != mn2.isDumyConnection[i])
                {
                    isSym = false;
                    break;
                }
            }
            return isSym;
        }

        /// <summary>
        /// Two nodes count as reflections when their dummy-connection flags have the same length
        /// and the same number of true values, with slots 0 and 2 equal and slots 1 and 3 swapped.
        /// At least four flags are needed.
        /// </summary>
        public bool ISReflectNode(ModelGraphNode mn1, ModelGraphNode mn2)
        {
            bool isReflect = false;
            int edgenum = mn1.isDumyConnection.Count;
            if (edgenum != mn2.isDumyConnection.Count)
            {
                return false;
            }

            int cg1 = 0;
            int cg2 = 0;

            // Example: [T,F,F,T] against [T,T,F,F]: both have two trues, slots 0 and 2 match, and
            // slot 1 F equals slot 3 F while slot 3 T equals slot 1 T, so the result is true.
            for (int i = 0; i < edgenum; i++)
            {
                if (mn1.isDumyConnection[i] == true)
                    cg1++;
                if (mn2.isDumyConnection[i] == true)
                    cg2++;

            }

            if (cg1 != cg2)
            {
                return false;
            }

            // Equal true counts alone are not enough; the slot pattern below decides.
            if (mn1.isDumyConnection[0] == mn2.isDumyConnection[0] && mn1.isDumyConnection[2] == mn2.isDumyConnection[2]
                && mn1.isDumyConnection[1] == mn2.isDumyConnection[3] && mn1.isDumyConnection[3] == mn2.isDumyConnection[1])
                isReflect = true;

            return isReflect;
        }

        /// <summary>
        /// Set equality by mutual containment. Order and repeats are ignored, so [e1,e1,e2] equals
        /// [e2,e1].
        /// </summary>
        public bool ISIdenticalCut(int graphIdx, List<ModelGraphEdge> contacts1, List<ModelGraphEdge> contacts2)
        {
            bool isIdentical = true;

            bool label2 = true;
            bool label3 = true;

            foreach (ModelGraphEdge context1 in contacts1)
            {
                if (!contacts2.Contains(context1))
                {
                    label2 = false;
                    break;
                }
            }
            foreach (ModelGraphEdge context1 in contacts2)
            {
                if (!contacts1.Contains(context1))
                {
                    label3 = false;
                    break;
                }
            }

            // Both directions of containment must hold.
            isIdentical = label2 && label3 ? true : false;
            return isIdentical;
        }

        #region found replaceable subgraphs locally
        /// <summary>
        /// Removes the given edges, then groups their end nodes by whether they can still reach
        /// each other, and returns the number of groups: a clean two-sided cut gives 2. With tag 1,
        /// sg also receives the full side grown from the first group whose outgoing edges include
        /// every given edge, or null if no group qualifies. Every given edge must be in
        /// curModel.graphEdges.
        /// </summary>
        public int ISACut(int graphIdx, List<ModelGraphEdge> edges, int tag, out Subgraph sg)
        {
            int ACutNum = 0;    // 0: I'm not sure, 1: not cut, 2: cut

            ModelGraph curModel = kidModelGraphs[graphIdx];
            int numAllEdges = curModel.graphEdges.Count;
            List<ModelGraphNode> activeNodeSet = new List<ModelGraphNode>();

            int numActiveNodes;
            bool[] activeEdges = new bool[numAllEdges];

            int ai = 0;
            for (; ai < numAllEdges; ai++)
                activeEdges[ai] = true;

            // Example: cut edges a–b and c–d give the end nodes [a, b, c, d], and both edges are
            // marked inactive.
            ai = 0;
            for (; ai < edges.Count; ai++)
            {
                ModelGraphNode node1 = edges[ai].conntectingNodes[0];
                ModelGraphNode node2 = edges[ai].conntectingNodes[1];
                // IndexOf does a linear search, so each lookup costs the edge count.
                int io = curModel.graphEdges.IndexOf(edges[ai]);
                activeEdges[io] = false;
                if (!activeNodeSet.Contains(node1))
                    activeNodeSet.Add(node1);
                if (!activeNodeSet.Contains(node2))
                    activeNodeSet.Add(node2);
            }

            numActiveNodes = activeNodeSet.Count;
            bool[,] adjacentForNodes = new bool[numActiveNodes, numActiveNodes];
            List<bool> keyNodeMatched = new List<bool>();

            int numMeshComponents = curModel.meshComponents.Count;
            bool[,] adjMCs = new bool[numMeshComponents, numMeshComponents];

            int mi;
            bool[] mlabel;
            List<ModelGraphNode> neigNodes;
            ModelGraphNode cmn;

            // A breadth-first search from each end node over the remaining edges. mlabel is
            // indexed by nodeIdx but sized by the mesh component count, so node indices must stay
            // below that count.
            for (mi = 0; mi < numActiveNodes; mi++)
            {
                mlabel = new bool[numMeshComponents];
                ai = 0;
                for (; ai < curModel.meshComponents.Count; ai++)
                    mlabel[ai] = false;

                neigNodes = new List<ModelGraphNode>();
                neigNodes.Add(activeNodeSet[mi]);
                // Each node enters the queue once, because it is labeled when queued.
                while (neigNodes.Count > 0)
                {
                    cmn = neigNodes[0];
                    neigNodes.RemoveAt(0);
                    foreach (ModelGraphEdge medge in cmn.edges)
                    {
                        ModelGraphNode adjN = null;
                        if (medge.conntectingNodes[0] == cmn)
                            adjN = medge.conntectingNodes[1];
                        else
                            adjN = medge.conntectingNodes[0];
                        int io = curModel.graphEdges.IndexOf(medge);
                        // Removed cut edges are never crossed.
                        if (!mlabel[adjN.nodeIdx] && activeEdges[io])
                        {
                            neigNodes.Add(adjN);
                            mlabel[adjN.nodeIdx] = true;
                        }
                    }
                }

                // A node always counts as reaching itself, even if its search never returned to
                // it.
                adjacentForNodes[mi, mi] = true;
                ai = 0;
                for (; ai < numActiveNodes; ai++)
                    adjacentForNodes[mi, ai] = mlabel[activeNodeSet[ai].nodeIdx];

                ai = 0;
                for (; ai < numMeshComponents; ai++)
                    adjMCs[mi, ai] = mlabel[ai];
            }

            List<ModelGraphNode> set1, set2;
            bool[] Rlabel = new bool[numActiveNodes];
            ai = 0;
            for (; ai < numActiveNodes; ai++)
            {
                Rlabel[ai] = false;
            }

            List<List<ModelGraphNode>> keyNodeSets = new List<List<ModelGraphNode>>();

            ai = 0;
            List<int> queueIdxNode;
            int neIdx;

            // Joins end nodes that reach one another into groups. Example: if a reaches c and b
            // reaches d, the groups are {a,c} and {b,d}, so the result is 2.
            for (; ai < numActiveNodes; ai++)
            {
                if (Rlabel[ai])
                    continue;

                Rlabel[ai] = true;

                set1 = new List<ModelGraphNode>();
                set1.Add(activeNodeSet[ai]);
                set2 = new List<ModelGraphNode>();
                set2.Add(activeNodeSet[ai]);

                queueIdxNode = new List<int>();
                queueIdxNode.Add(ai);

                // A breadth-first search over the reachability matrix, so groups are transitive.
                while (queueIdxNode.Count > 0)
                {
                    neIdx = queueIdxNode[0];
                    queueIdxNode.RemoveAt(0);

                    int ii = 0;
                    for (; ii < numActiveNodes; ii++)
                    {
                        if (!Rlabel[ii] && adjacentForNodes[neIdx, ii])
                        {
                            Rlabel[ii] = true;
                            set1.Add(activeNodeSet[ii]);
                            queueIdxNode.Add(ii);
                        }
                    }
                }
                keyNodeSets.Add(set1);
            }

            // One more group than expected means the edges do not cut cleanly into two sides.
            ACutNum = keyNodeSets.Count;

            // Counting callers stop here, and sg is always null for them.
            if (tag == 0)
            {
                sg = null;
                return ACutNum;
            }

            List<Subgraph> candACuts = new List<Subgraph>();

            int lastRlabeled = -1;
            ai = 0;
            // A group qualifies only if every given edge leaves it, which means the group lies
            // wholly on one side of the cut.
            for (; ai < ACutNum; ai++)
            {
                List<ModelGraphEdge> allConnEdges = curModel.GetOutgoingEdges(keyNodeSets[ai]);

                bool validACut = true;
                List<ModelGraphEdge> join = new List<ModelGraphEdge>();

                int aj = 0;
                for (; aj < allConnEdges.Count; aj++)
                {
                    join.Add(allConnEdges[aj]);
                }

                // Each given edge is checked against the group's outgoing edges.
                foreach (ModelGraphEdge ct in edges)
                {
                    if (!join.Contains(ct))
                    {
                        validACut = false;
                        break;
                    }
                }

                if (!validACut)
                    continue;

                List<ModelGraphEdge> ingoings = curModel.GetIngoingEdges(keyNodeSets[ai]);
                // 14 is passed in the MAXNODETYPE position.
                Subgraph mainSubgraph = new Subgraph(graphIdx, keyNodeSets[ai], 14, allConnEdges, ingoings);

                candACuts.Add(mainSubgraph);
                lastRlabeled = ai;
            }

            // Only the first qualifying group is used, and it is widened to its whole side.
            if (candACuts.Count > 0)
            {
                sg = candACuts[0];
                // Grows the group across every edge except the cut edges, so sg becomes the
                // complete component bounded by the cut.
                List<ModelGraphNode> mcs = GetAllConnectedMCs(curModel, edges, sg.nodeSets);
                List<ModelGraphEdge> outgoings = curModel.GetOutgoingEdges(mcs);
                List<ModelGraphEdge> ingoings = curModel.GetIngoingEdges(mcs);
                sg = new Subgraph(graphIdx, mcs, 14, outgoings, ingoings);
            }
            else
                sg = null;

            return ACutNum;
        }

        /// <summary>
        /// Returns the seed nodes plus every node reachable from them without crossing an excluded
        /// edge. It adds nodes in repeated passes until a pass adds none. Nodes added during a pass
        /// are visible to later nodes in the same pass. The seed list is copied, not changed.
        /// </summary>
        public List<ModelGraphNode> GetAllConnectedMCs(ModelGraph mg, List<ModelGraphEdge> edges, List<ModelGraphNode> Mcs)
        {
            List<ModelGraphNode> subset = new List<ModelGraphNode>();
            subset.AddRange(Mcs);
            int incrementalNum = 0;
            // Each pass costs nodes × degree × subset size, and passes repeat until nothing grows.
            while (true)
            {
                incrementalNum = 0;
                foreach (ModelGraphNode mn in mg.graphNodes)
                {
                    if (subset.Contains(mn))
                        continue;

                    bool isConn = false;

                    if (mn.edges == null)
                        continue;

                    foreach (ModelGraphEdge ed in mn.edges)
                    {
                        // Excluded edges are the cut boundary, so growth never crosses them.
                        if (edges.Contains(ed))
                            continue;
                        ModelGraphNode node1 = ed.conntectingNodes[0];
                        ModelGraphNode node2 = ed.conntectingNodes[1];
                        // mn is outside the subset, so this holds exactly when the other end of
                        // the edge is inside.
                        if ((subset.Contains(node1) && !subset.Contains(node2)) || (subset.Contains(node2) && !subset.Contains(node1)))
                        {
                            isConn = true;
                            break;
                        }
                    }
                    if (isConn)
                    {
                        subset.Add(mn);
                        incrementalNum++;
                    }
                }
                // A pass with no additions means the subset is closed.
                if (incrementalNum == 0)
                    break;
            }

            return subset;
        }

        /// <summary>
        /// Turns each stored route pair into a subgraph bounded by both routes, orients it, and
        /// records its boundary edges and boundary nodes. Nested results are then pruned, and the
        /// survivors are marked replicable. Pairs that fail are removed from equCutpairs, keeping
        /// the pair layout at even and odd indices.
        /// </summary>
        public void CollectSubgraphs(int graphIDx)
        {
            ModelGraph mg = kidModelGraphs[graphIDx];
            mg.inModelReplaceableSubgraphs = new List<Subgraph>();
            List<List<ModelGraphNode>> subsets = new List<List<ModelGraphNode>>();
            int i = 0;
            for (; i < mg.equCutpairs.Count; i += 2)
            {
                // A route of fewer than two edges is dropped together with its partner. i -= 2
                // keeps i on the pair that moved into this slot.
                if (mg.equCutpairs[i].Count < 2)
                {
                    mg.equCutpairs.RemoveAt(i + 1);
                    mg.equCutpairs.RemoveAt(i);
                    i -= 2;
                    continue;
                }
                List<ModelGraphEdge> cuts = new List<ModelGraphEdge>();
                cuts.AddRange(mg.equCutpairs[i]);
                cuts.AddRange(mg.equCutpairs[i + 1]);
                Subgraph sg = null;
                // Both routes together must enclose a region; the first qualifying side becomes
                // sg.
                ISACut(graphIDx, cuts, 1, out sg);
                if (sg == null)
                {
                    mg.equCutpairs.RemoveAt(i + 1);
                    mg.equCutpairs.RemoveAt(i);
                    i -= 2;
                    continue;
                }

                // Measures how far route i's edges spread from its first edge along x and along y.
                double projdir1 = Double.MinValue, projdir2 = Double.MinValue;

                ModelGraphEdge cmn1 = mg.equCutpairs[i][0];
                int j = 1;
                for (; j < mg.equCutpairs[i].Count; j++)
                {
                    ModelGraphEdge mn = mg.equCutpairs[i][j];
                    projdir1 = Math.Max(projdir1, Math.Abs(mn.pos.x - cmn1.pos.x));
                    projdir2 = Math.Max(projdir2, Math.Abs(mn.pos.y - cmn1.pos.y));
                }

                // Example: route edges at x 0, 5, 10 and y 2, 2, 3 give projdir1 10 > projdir2 1,
                // so isvertical is set and the routes are then sorted by y.
                if (projdir1 > projdir2)
                    sg.isvertical = true;

                // connEdges1 is the route whose first edge has the smaller y when isvertical is
                // set, and the smaller x otherwise.
                if (sg.isvertical)
                {
                    if (mg.equCutpairs[i][0].pos.y < mg.equCutpairs[i + 1][0].pos.y)
                    {
                        sg.connEdges1 = mg.equCutpairs[i];
                        sg.connEdges2 = mg.equCutpairs[i + 1];
                    }
                    else
                    {
                        sg.connEdges1 = mg.equCutpairs[i + 1];
                        sg.connEdges2 = mg.equCutpairs[i];
                    }
                }
                else
                {
                    if (mg.equCutpairs[i][0].pos.x < mg.equCutpairs[i + 1][0].pos.x)
                    {
                        sg.connEdges1 = mg.equCutpairs[i];
                        sg.connEdges2 = mg.equCutpairs[i + 1];
                    }
                    else
                    {
                        sg.connEdges1 = mg.equCutpairs[i + 1];
                        sg.connEdges2 = mg.equCutpairs[i];
                    }
                }

                mg.inModelReplaceableSubgraphs.Add(sg);

                // For each boundary edge, the endpoint inside sg is recorded in the same order as
                // the edges.
                sg.connMNs1 = new List<ModelGraphNode>();
                sg.connMNs2 = new List<ModelGraphNode>();
                foreach (ModelGraphEdge medge in sg.connEdges1)
                {
                    ModelGraphEdge mn = medge;
                    ModelGraphNode mn1 = mn.conntectingNodes[0];
                    ModelGraphNode mn2 = mn.conntectingNodes[1];
                    int io1 = sg.nodeSets.IndexOf(mn1);
                    int io2 = sg.nodeSets.IndexOf(mn2);
                    // Each boundary edge must have exactly one endpoint inside sg. Otherwise
                    // "Wrong!" is printed and that side's loop stops early.
                    if ((io1 == -1 && io2 == -1) || (io1 != -1 && io2 != -1))
                    {
                        Program.OutputText("Wrong!", true);
                        break;
                    }

                    // The inside end becomes the connecting node.
                    if (io1 != -1)
                        sg.connMNs1.Add(mn1);
                    else if (io2 != -1)
                        sg.connMNs1.Add(mn2);
                }

                foreach (ModelGraphEdge medge in sg.connEdges2)
                {
                    ModelGraphEdge mn = medge;
                    ModelGraphNode mn1 = mn.conntectingNodes[0];
                    ModelGraphNode mn2 = mn.conntectingNodes[1];
                    int io1 = sg.nodeSets.IndexOf(mn1);
                    int io2 = sg.nodeSets.IndexOf(mn2);
                    if ((io1 == -1 && io2 == -1) || (io1 != -1 && io2 != -1))
                    {
                        Program.OutputText("Wrong!", true);
                        break;
                    }

                    if (io1 != -1)
                        sg.connMNs2.Add(mn1);
                    else if (io2 != -1)
                        sg.connMNs2.Add(mn2);
                }


                List<ModelGraphNode> set = new List<ModelGraphNode>();
                foreach (ModelGraphEdge ecut in mg.equCutpairs[i])
                {
                    ModelGraphEdge mn = ecut;
                    ModelGraphNode mn1 = mn.conntectingNodes[0];
                    ModelGraphNode mn2 = mn.conntectingNodes[1];
                    ModelGraphNode conMN = null;
                    if (sg.connMNs1.Contains(mn1))
                        conMN = mn2;
                    else
                        conMN = mn1;

                    if (!set.Contains(conMN))
                        set.Add(conMN);
                }         
                // subsets stays index-aligned with inModelReplaceableSubgraphs and with
                // ofinalReplacebles.
                subsets.Add(sg.nodeSets);
            }

            List<Subgraph> ofinalReplacebles = new List<Subgraph>();
            foreach (Subgraph sgs in mg.inModelReplaceableSubgraphs)
            {
                Subgraph sg = sgs;
                ofinalReplacebles.Add(sg);
            }

            // Prunes nested results, keeping the smaller of two nested node sets. Both lists are
            // removed from together so that they stay aligned.
            i = 0;
            for (; i < subsets.Count - 1; i++)
            {
                bool isInclude = false;
                bool isEqual = false;
                int j = i + 1;
                for (; j < subsets.Count; j++)
                {
                    // If set i is larger and contains set j, set i is dropped. i-- with break
                    // restarts the scan at the element that moved into slot i.
                    if (subsets[i].Count > subsets[j].Count)
                    {
                        isInclude = true;
                        foreach (ModelGraphNode node in subsets[j])
                        {
                            ModelGraphNode candNode = node;
                            if (!subsets[i].Contains(candNode))
                            {
                                isInclude = false;
                                break;
                            }
                        }
                        // Example: set A with 6 nodes contains set B with 3 nodes, so A is removed
                        // and B survives.
                        if (isInclude)
                        {
                            subsets.RemoveAt(i);
                            ofinalReplacebles.RemoveAt(i);
                            i--;
                            break;
                        }
                    }
                    else
                    {
                        // If set i is no larger than set j and lies inside it, set j is dropped
                        // instead. Equal sets also lose the later copy.
                        foreach (ModelGraphNode node in subsets[i])
                        {
                            ModelGraphNode candNode = node;
                            isEqual = true;
                            if (!subsets[j].Contains(candNode))
                            {
                                isEqual = false;
                                break;
                            }
                        }

                        // j-- keeps the scan on the element that moved into slot j.
                        if (isEqual)
                        {
                            subsets.RemoveAt(j);
                            ofinalReplacebles.RemoveAt(j);
                            j--;
                        }
                    }
                }
            }

            // Only survivors are marked replicable. Pruned subgraphs stay in
            // inModelReplaceableSubgraphs without the flag.
            foreach (Subgraph sgs in ofinalReplacebles)
            {
                Subgraph sg = sgs;
                sg.isReplicable = true;
            }
        }

        /// <summary>
        /// For each in-graph replaceable subgraph, fills widheig and moveLimit from node bounding
        /// boxes, and distToNeigs from the average gap along the subgraph's axis across each
        /// boundary route. Each subgraph needs connEdges1 and connEdges2 from CollectSubgraphs.
        /// </summary>
        public void Calspaces(ModelGraph mg)
        {
            foreach (Subgraph csg in mg.inModelReplaceableSubgraphs)
            {
                // The measuring axis is y for vertical subgraphs and x otherwise.
                int heightOrWidth = 0;
                if (csg.isvertical)
                    heightOrWidth = 1;

                Vector3d bmin = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
                Vector3d bmax = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
                double hmin = 0.0, hmax = 0.0;

                Vector3d gbmin = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
                Vector3d gbmax = new Vector3d(double.MinValue, double.MinValue, double.MinValue);

                // bmin/bmax span all of the subgraph's nodes, while gbmin/gbmax span only nodes
                // whose type is below 8.
                foreach (ModelGraphNode node in csg.nodeSets)
                {
                    bmin = Vector3d.Min(bmin, node.meshComponent.MinCoord());
                    bmax = Vector3d.Max(bmax, node.meshComponent.MaxCoord());
                    hmin += node.meshComponent.MinCoord()[heightOrWidth];
                    hmax += node.meshComponent.MaxCoord()[heightOrWidth];
                    if (node.nodeType < 8)
                    {
                        gbmin = Vector3d.Min(gbmin, node.meshComponent.MinCoord());
                        gbmax = Vector3d.Max(gbmax, node.meshComponent.MaxCoord());
                    }
                }

                csg.widheig[0] = bmax.x - bmin.x;
                csg.widheig[1] = bmax.y - bmin.y;

                csg.widheig[0] = gbmax.x - gbmin.x;
                csg.widheig[1] = gbmax.y - gbmin.y;

                // moveLimit holds the upper x and y of the whole subgraph's box.
                csg.moveLimit[1] = bmax.y;
                csg.moveLimit[0] = bmax.x;

                // For each boundary edge, the gap between its two components along the axis is
                // their combined extent minus both lengths.
                double subspace = 0.0;
                foreach (ModelGraphEdge medge in csg.connEdges1)
                {
                    ModelGraphNode mn1 = medge.conntectingNodes[0];
                    ModelGraphNode mn2 = medge.conntectingNodes[1];

                    double m1l = mn1.meshComponent.MaxCoord()[heightOrWidth] - mn1.meshComponent.MinCoord()[heightOrWidth];
                    double m2l = mn2.meshComponent.MaxCoord()[heightOrWidth] - mn2.meshComponent.MinCoord()[heightOrWidth];

                    // Example: components spanning 0..4 and 6..9 give l = 9, with lengths 4 and 3,
                    // so the gap is 2. Spans 0..4 and 3..9 give 9 − 4 − 6 = −1, an overlap.
                    double l = Math.Max(mn1.meshComponent.MaxCoord()[heightOrWidth], mn2.meshComponent.MaxCoord()[heightOrWidth]) -
                        Math.Min(mn1.meshComponent.MinCoord()[heightOrWidth], mn2.meshComponent.MinCoord()[heightOrWidth]);

                    // Gaps are summed here and divided below to give an average per edge.
                    subspace += l - m1l - m2l;
                }
                subspace /= csg.connEdges1.Count;

                double subspace2 = 0.0;
                foreach (ModelGraphEdge medge in csg.connEdges2)
                {
                    ModelGraphNode mn1 = medge.conntectingNodes[0];
                    ModelGraphNode mn2 = medge.conntectingNodes[1];

                    double m1l = mn1.meshComponent.MaxCoord()[heightOrWidth] - mn1.meshComponent.MinCoord()[heightOrWidth];
                    double m2l = mn2.meshComponent.MaxCoord()[heightOrWidth] - mn2.meshComponent.MinCoord()[heightOrWidth];

                    double l = Math.Max(mn1.meshComponent.MaxCoord()[heightOrWidth], mn2.meshComponent.MaxCoord()[heightOrWidth]) -
                        Math.Min(mn1.meshComponent.MinCoord()[heightOrWidth], mn2.meshComponent.MinCoord()[heightOrWidth]);

                    subspace2 += l - m1l - m2l;
                }
                subspace2 /= csg.connEdges1.Count;

                // Index 0 is the connEdges1 side and index 1 is the connEdges2 side.
                csg.distToNeigs[0] = subspace;
                csg.distToNeigs[1] = subspace2;
            }
        }

        /// <summary>
        /// For each non-vertical in-graph subgraph, takes the regions outside its two boundary
        /// routes and pairs them as mirror images when their boundary nodes match one to one under
        /// ISReflectNode. Each accepted subgraph adds two linked Subgraphs to reflectiveSubgraphs.
        /// </summary>
        public void FindReflectiveSubgraph(ModelGraph mg)
        {
            int numSubGraph = mg.inModelReplaceableSubgraphs.Count;
            mg.reflectiveSubgraphs = new List<Subgraph>();

            for (int i = 0; i < numSubGraph; i++)
            {
                Subgraph cursg = mg.inModelReplaceableSubgraphs[i];

                // Only subgraphs without isvertical set are tested.
                if ( cursg.isvertical)
                    continue;

                int numConnect = cursg.connEdges1.Count;
                if (!(numConnect == cursg.connEdges1.Count))
                    continue;

                List<ModelGraphEdge> connedges = new List<ModelGraphEdge>();
                List<ModelGraphNode> connnodes1 = new List<ModelGraphNode>(), connnodes2 = new List<ModelGraphNode>();
                bool ifk = true;

                // Collects the node just outside each connEdges1 edge. A repeated outside node
                // rejects the subgraph.
                foreach (ModelGraphEdge me in cursg.connEdges1)
                {
                    ModelGraphEdge adjn = me;
                    connedges.Add(adjn);
                    ModelGraphNode adjnode = null;
                    if (cursg.nodeSets.Contains(adjn.conntectingNodes[0]))
                        adjnode = adjn.conntectingNodes[1];
                    else
                        adjnode = adjn.conntectingNodes[0];
                    // Outside nodes must be distinct, so each boundary edge leads to its own node.
                    if (connnodes1.Contains(adjnode))
                    {
                        ifk = false;
                        break;
                    }
                    else
                        connnodes1.Add(adjnode);
                }

                if (!ifk)
                    continue;

                // Grows the side beyond connEdges1 without crossing those edges.
                List<ModelGraphNode> comps1 = GetAllConnectedMCs(mg, connedges, connnodes1);

                connedges = new List<ModelGraphEdge>();
                foreach (ModelGraphEdge mce in cursg.connEdges2)
                {
                    ModelGraphEdge medge = mce;
                    connedges.Add(medge);
                    if (cursg.nodeSets.Contains(medge.conntectingNodes[0]))
                        connnodes2.Add(medge.conntectingNodes[1]);
                    else
                        connnodes2.Add(medge.conntectingNodes[0]);
                }

                List<ModelGraphNode> comps2 = GetAllConnectedMCs(mg, connedges, connnodes2);

                // Outside nodes are paired by position, so connnodes2 must have at least as many
                // entries as connnodes1.
                bool ifReflect = true;
                for (int j = 0; j < connnodes1.Count; j++)
                {
                    if (!ISReflectNode(connnodes1[j], connnodes2[j]))
                    {
                        ifReflect = false;
                        break;
                    }
                }

                if (!ifReflect)
                    continue;

                // No edge lists are passed in. Each region keeps its own boundary route as
                // connEdges1, and each links to the other as its reflection.
                Subgraph sg1 = new Subgraph(mg.graphIndex, comps1, GraphGroup.MAXNODETYPE, null, null);
                sg1.connEdges1 = cursg.connEdges1;
                Subgraph sg2 = new Subgraph(mg.graphIndex, comps2, GraphGroup.MAXNODETYPE, null, null);
                sg2.connEdges1 = cursg.connEdges2;
                sg1.reflectSubgraph = sg2;
                sg2.reflectSubgraph = sg1;
                mg.reflectiveSubgraphs.Add(sg1);
                mg.reflectiveSubgraphs.Add(sg2);
            }
        }
        #endregion

        /// <summary>
        /// Walks chains of edges that share a type, starting from nodes that have dummy
        /// connections, and marks the edges it takes as updated. Every node must have a non-null
        /// edges list, because this method reads it without a null check.
        /// </summary>
        public void SearchMatchedCuts(int graphIdx)
        {
            ModelGraph mg = kidModelGraphs[graphIdx];

            int[] degrees = new int[MAXNODETYPE];
            int ti = 0;
            for (; ti < MAXNODETYPE; ti++)
                degrees[ti] = 0;

            List<ModelGraphNode> conNodes = new List<ModelGraphNode>();
            // adjNodes is rebuilt here from the far ends of each node's edges.
            foreach (ModelGraphNode node in mg.graphNodes)
            {
                ModelGraphNode mn = node;
                degrees[mn.nodeType] = Math.Max(degrees[mn.nodeType], mn.edges.Count);
                if (mn.isDumyConnection.Contains(true))
                    conNodes.Add(mn);
                mn.adjNodes = new List<ModelGraphNode>();
                foreach (ModelGraphEdge adj in mn.edges)
                {
                    ModelGraphEdge me = adj;
                    if (me.conntectingNodes[0] == mn)
                        mn.adjNodes.Add(me.conntectingNodes[1]);
                    else
                        mn.adjNodes.Add(me.conntectingNodes[0]);
                }
            }

            // updated marks edges already taken into a chain, and it is cleared before the walk.
            ti = 0;
            for (; ti < mg.graphEdges.Count; ti++)
                mg.graphEdges[ti].updated = false;

            List<List<ModelGraphEdge>> cuts = new List<List<ModelGraphEdge>>();
            List<List<Subgraph>> replaceables = new List<List<Subgraph>>();
            int cond = 0;
            bool[] labeled = new bool[conNodes.Count];
            int degreeNo = 0;

            // cond moves through conNodes. degreeNo is shared across start nodes, so the k-th
            // start node begins with its k-th edge, and the walk stops once a start node has fewer
            // edges than that.
            while (true)
            {
                if (cond >= conNodes.Count)
                    break;
                if (labeled[cond])
                    continue;
                ModelGraphNode node = conNodes[cond++];

                List<ModelGraphEdge> cut = new List<ModelGraphEdge>();
                if (degreeNo >= node.edges.Count)
                    break;
                cut.Add(node.edges[degreeNo++]);
                cut[0].updated = true;

                // type is the edgeType entry for the start node's own side of its first edge, and
                // it is swapped when the node is that edge's second endpoint.
                Tuple<int, int> type = node.edges[0].edgeType[0];
                Tuple<int, int> toup = node.edges[0].edgeType[1];
                if (node.edges[0].conntectingNodes[1] == node)
                {
                    type = node.edges[0].edgeType[1];
                    toup = node.edges[0].edgeType[0];
                }

                bool ifCont = false;

                List<Subgraph> repNodeSubgraph = new List<Subgraph>();

                // Each node passed is marked handled so that later steps do not return to it.
                ModelGraphNode nodeInter = node;
                nodeInter.handled = true;
                while (true)
                {
                    ifCont = false;
                    // Takes the first unhandled neighbour that has a free edge of the same type,
                    // then moves across that edge.
                    foreach (ModelGraphNode ad in nodeInter.adjNodes)
                    {
                        ModelGraphNode mn = ad;
                        if (mn.handled)
                            continue;

                        foreach (ModelGraphEdge adj in mn.edges)
                        {
                            ModelGraphEdge me = adj;
                            // An edge joins the chain if it has not been taken yet and its
                            // edgeType list contains the start type.
                            if (!me.updated && me.edgeType.Contains(type))
                            {
                                cut.Add(me);
                                me.updated = true;
                                ifCont = true;
                                if (me.conntectingNodes[0] == mn)
                                    nodeInter = me.conntectingNodes[1];
                                else
                                    nodeInter = me.conntectingNodes[0];
                            }
                            if (ifCont)
                                break;
                        }

                        // Stretchable nodes are never marked handled, so later walks can pass
                        // through them again.
                        if (!mn.isStretchable) // may have some problems for spiral graph
                            mn.handled = true;
                        if (!ifCont)
                            break;
                    }
                    if (!ifCont)
                        break;
                }
            }
        }

        /// <summary>
        /// Reorders sg.outgoingEdges by position. With one dominant axis, edges are sorted by that
        /// coordinate. With two axes, they are swept by angle around their centroid, starting from
        /// the edge nearest the lower corner of the bounding box. An empty edge list stays empty.
        /// </summary>
        public void OrderEdges(Subgraph sg)
        {
            int graphidx = sg.graphIdx;
            int num = sg.outgoingEdges.Count;
            List<Vector3d> points = new List<Vector3d>();
            for (int i = 0; i < num; i++)
            {
                ModelGraphEdge edge = sg.outgoingEdges[i];
                Vector3d pos = edge.pos;
                points.Add(pos);
            }

            // Edge positions decide the projection axes.
            int[] dims = FindComponentsProjDir(points);
            if (dims[1] != -1)
            {
                // Each axis pair is put into a fixed order, (x,y), (z,x) or (y,z), so a plane
                // always gets the same orientation whichever axis spreads more. This keeps the
                // cross-product sign below consistent.
                if ((dims[0] == 0 && dims[1] == 1) || (dims[0] == 1 && dims[1] == 0))
                {
                    dims[0] = 0;
                    dims[1] = 1;
                }
                if ((dims[0] == 0 && dims[1] == 2) || (dims[0] == 2 && dims[1] == 0))
                {
                    dims[0] = 2;
                    dims[1] = 0;
                }
                if ((dims[0] == 1 && dims[1] == 2) || (dims[0] == 2 && dims[1] == 1))
                {
                    dims[0] = 1;
                    dims[1] = 2;
                }
            }

            List<int> sequence = new List<int>();

            // One-dimensional case: an insertion sort, stable for ties because an equal coordinate
            // goes after the existing ones.
            if (dims[1] == -1)
            {
                int idx = dims[0];
                List<double> mindis = new List<double>();
                // The first sort key is taken from this subgraph's first edge, paired with local
                // index 0.
                mindis.Add(num > 0 ? sg.outgoingEdges[0].pos[idx] : 0.0); // default  one for the start point
                sequence.Add(0);
                for (int i = 1; i < num; i++)
                {
                    ModelGraphEdge edge = sg.outgoingEdges[i];
                    Vector3d pos = edge.pos;
                    int j = 0;
                    for (; j < mindis.Count; j++)
                    {
                        // Example: coordinates 5, 2, 8 give the order [1, 0, 2], with 2 inserted
                        // before 5 and 8 appended.
                        if (pos[idx] < mindis[j])
                        {
                            mindis.Insert(j, pos[idx]);
                            sequence.Insert(j, i);
                            break;
                        }
                    }
                    if (j >= mindis.Count)
                    {
                        mindis.Add(pos[idx]);
                        sequence.Add(i);
                    }
                }
            }
            else
            {
                // Two-dimensional case, using the chosen pair of axes.
                List<Vector2d> pedges = new List<Vector2d>();
                bool[] childrenEdgesLabel = new bool[num];
                Vector2d center = new Vector2d(); // it is very important!
                Vector2d minboundbox = new Vector2d(double.MaxValue, double.MaxValue);
                for (int i = 0; i < num; i++)
                {
                    ModelGraphEdge edge = sg.outgoingEdges[i];
                    Vector3d pos = edge.pos;
                    Vector2d v = new Vector2d(pos[dims[0]], pos[dims[1]]);
                    pedges.Add(v);
                    center += v;
                    childrenEdgesLabel[i] = false;
                    minboundbox = Vector2d.Min(minboundbox, v);
                }
                // The centroid is the origin for the angle comparisons.
                center /= num;
                // The start is the point closest to the box's minimum corner, so similar layouts
                // start at the same place.
                int xi = -1;
                double mind2 = double.MaxValue;
                for (int i = 0; i < pedges.Count; i++)
                {
                    double d2 = (pedges[i] - minboundbox).Length();
                    if (d2 < mind2)
                    {
                        mind2 = d2;
                        xi = i;
                    }
                }
                // The start edge is fixed, and each later step goes from the most recently chosen
                // vector.
                sequence.Add(xi);
                childrenEdgesLabel[xi] = true;

                // curIdx points at the last chosen entry, since each step advances it once.
                int curIdx = 0;
                List<Vector2d> fmes = new List<Vector2d>();
                for (int i = 0; i < num; i++)
                    fmes.Add(pedges[i] - center);

                bool fail = false;
                // Each step picks the unchosen vector with the smallest angle from the current
                // one, preferring those with a positive z cross product, that is,
                // counter-clockwise. The loop ends when every edge is placed.
                while (true)
                {
                    Vector2d v1 = fmes[sequence[curIdx++]];
                    double ang = double.MaxValue, m = 0;

                    Vector3d xv1 = new Vector3d(v1[0], v1[1], 0.0);

                    int chooseIdx = -1;
                    for (int i = 0; i < num; i++)
                    {
                        if (childrenEdgesLabel[i])
                            continue;

                        // The angle is taken between the directions of the two vectors.
                        double e = AngleBetween(v1, fmes[i]);

                        Vector3d v2 = new Vector3d(fmes[i][0], fmes[i][1], 0.0);
                        Vector3d crossr = xv1.Cross(v2);

                        if (!fail)
                        {
                            // The counter-clockwise test applies only until the first step that
                            // finds no candidate.
                            if (crossr[2] > 0.0 && e < ang)
                            {
                                ang = e;
                                chooseIdx = i;
                            }
                        }
                        else
                        {
                            if (e < ang)
                            {
                                ang = e;
                                chooseIdx = i;
                            }
                        }
                    }
                    // With no counter-clockwise candidate, fail is set and the same step is
                    // repeated with direction ignored. fail stays set for the rest of the sweep.
                    if (chooseIdx == -1)
                    {
                        fail = true;
                        curIdx--;
                        continue;
                    }
                    else
                    {
                        sequence.Add(chooseIdx);
                        childrenEdgesLabel[chooseIdx] = true;
                        if (sequence.Count == num)
                            break;
                    }
                }
            }
            // sequence holds original positions in the new order.
            List<ModelGraphEdge> outgoings = new List<ModelGraphEdge>();
            for (int i = 0; i < num; i++)
                outgoings.Add(sg.outgoingEdges[sequence[i]]);
            sg.outgoingEdges = outgoings;
        }

        /// <summary>
        /// Returns the nodes ordered by their bounding-box centers, using the same one-dimensional
        /// sort or counter-clockwise sweep as OrderEdges. The input list is left unchanged, and it
        /// must not be empty, because the first node's center seeds the sort.
        /// </summary>
        public List<ModelGraphNode> OrderComponents(List<ModelGraphNode> nodes)
        {
            int num = nodes.Count;
            List<Vector3d> points = new List<Vector3d>();
            for (int i = 0; i < num; i++)
            {
                Vector3d pos = nodes[i].meshComponent.boundingBox.center.pos;
                points.Add(pos);
            }

            // Axis choice and the fixed pair orientation follow OrderEdges.
            int[] dims = FindComponentsProjDir(points);
            if (dims[1] != -1)
            {
                if ((dims[0] == 0 && dims[1] == 1) || (dims[0] == 1 && dims[1] == 0))
                {
                    dims[0] = 0;
                    dims[1] = 1;
                }
                if ((dims[0] == 0 && dims[1] == 2) || (dims[0] == 2 && dims[1] == 0))
                {
                    dims[0] = 2;
                    dims[1] = 0;
                }
                if ((dims[0] == 1 && dims[1] == 2) || (dims[0] == 2 && dims[1] == 1))
                {
                    dims[0] = 1;
                    dims[1] = 2;
                }
            }

            List<int> sequence = new List<int>();

            if (dims[1] == -1)
            {
                int idx = dims[0];
                List<double> mindis = new List<double>();
                // Node 0 starts the sorted list.
                mindis.Add(nodes[0].meshComponent.boundingBox.center.pos[idx]); // default  one for the start point
                sequence.Add(0);
                for (int i = 1; i < num; i++)
                {
                    Vector3d pos = nodes[i].meshComponent.boundingBox.center.pos;
                    int j = 0;
                    for (; j < mindis.Count; j++)
                    {
                        if (pos[idx] < mindis[j])
                        {
                            mindis.Insert(j, pos[idx]);
                            sequence.Insert(j, i);
                            break;
                        }
                    }
                    if (j >= mindis.Count)
                    {
                        mindis.Add(pos[idx]);
                        sequence.Add(i);
                    }
                }
            }
            else
            {
                // The sweep works as in OrderEdges: start near the lower corner, then take the
                // smallest counter-clockwise angle around the centroid.
                List<Vector2d> pedges = new List<Vector2d>();
                bool[] childrenEdgesLabel = new bool[num];
                Vector2d center = new Vector2d(); // it is very important!
                Vector2d minboundbox = new Vector2d(double.MaxValue, double.MaxValue);
                for (int i = 0; i < num; i++)
                {
                    Vector3d pos = nodes[i].meshComponent.boundingBox.center.pos;
                    Vector2d v = new Vector2d(pos[dims[0]], pos[dims[1]]);
                    pedges.Add(v);
                    center += v;
                    childrenEdgesLabel[i] = false;
                    minboundbox = Vector2d.Min(minboundbox, v);
                }
                center /= num;
                int xi = -1;
                double mind2 = double.MaxValue;
                for (int i = 0; i < pedges.Count; i++)
                {
                    double d2 = (pedges[i] - minboundbox).Length();
                    if (d2 < mind2)
                    {
                        mind2 = d2;
                        xi = i;
                    }
                }
                sequence.Add(xi);
                childrenEdgesLabel[xi] = true;

                int curIdx = 0;
                List<Vector2d> fmes = new List<Vector2d>();
                for (int i = 0; i < num; i++)
                    fmes.Add(pedges[i] - center);

                bool fail = false;//False, works for the center one!
                while (true)
                {
                    Vector2d v1 = fmes[sequence[curIdx++]];
                    double ang = double.MaxValue, m = 0;

                    Vector3d xv1 = new Vector3d(v1[0], v1[1], 0.0);

                    int chooseIdx = -1;
                    for (int i = 0; i < num; i++)
                    {
                        if (childrenEdgesLabel[i])
                            continue;

                        double e = AngleBetween(v1, fmes[i]);

                        Vector3d v2 = new Vector3d(fmes[i][0], fmes[i][1], 0.0);
                        Vector3d crossr = xv1.Cross(v2);

                        if (!fail)
                        {
                            if (crossr[2] > 0.0 && e < ang)
                            {
                                ang = e;
                                chooseIdx = i;
                            }
                        }
                        else
                        {
                            if (e < ang)
                            {
                                ang = e;
                                chooseIdx = i;
                            }
                        }
                    }
                    if (chooseIdx == -1)
                    {
                        fail = true;
                        curIdx--;
                        continue;
                    }
                    else
                    {
                        sequence.Add(chooseIdx);
                        childrenEdgesLabel[chooseIdx] = true;
                        if (sequence.Count == num)
                            break;
                    }
                }
            }

            // A new list is built, so the caller's order is not changed.
            List<ModelGraphNode> orderedNodes = new List<ModelGraphNode>();
            for (int i = 0; i < num; i++)
                orderedNodes.Add(nodes[sequence[i]]);

            return orderedNodes;
        }

        /// <summary>
        /// Unsigned angle between two 2D vectors, in radians from 0 to π. A zero-length vector
        /// gives π/2.
        /// </summary>
        private static double AngleBetween(Vector2d a, Vector2d b)
        {
            double len = a.Length() * b.Length();
            // Clamping keeps Acos from returning NaN when rounding pushes the cosine just past ±1.
            double c = len > 0.0 ? a.Dot(b) / len : 0.0;
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, c)));
        }

        /// <summary>
        /// Appends to nodeCombination every ascending set of num indices chosen from start up to
        /// Count − 1. Example: (0, 2, 3) adds [0,1], [0,2] and [1,2]. nodeCombinator must be empty
        /// at the outer call.
        /// </summary>
        public void NodeCombination(int start, int num, int Count)
        {
            if (num == 0)
            {
                List<int> combin = new List<int>();
                combin.AddRange(nodeCombinator);
                nodeCombination.Add(combin);
            }
            else
            {
                // The upper bound Count − num leaves enough indices for the remaining picks.
                for (int i = start; i <= Count - num; i++)
                {
                    nodeCombinator.Add(i);
                    NodeCombination(i + 1, num - 1, Count);
                    nodeCombinator.RemoveAt(nodeCombinator.Count - 1);
                }
            }
        }

        /// <summary>
        /// Looks in graph graphIdx for a subgraph whose boundary uses exactly the required number
        /// of edges of each type and that activeSg accepts through IsMatched. It tries every choice
        /// of edges per type, in odometer order, and returns the first match or null.
        /// givenEdgeTypes must not be empty, because the odometer reads its last slot.
        /// </summary>
        public Subgraph SearchReplaceableSubgraphsByEdges(Subgraph activeSg, List<Tuple<int, int>> givenEdgeTypes, int graphIdx)
        {
            Subgraph subgraph = null;
            List<List<int>> edges = edgeArray2D[graphIdx];
            bool atLeast = true;
            List<List<int>> appearedEdges = new List<List<int>>();

            // If any type has fewer edges than required, the graph is rejected at once.
            int j = 0;
            for (; j < givenEdgeTypes.Count; j++)
            {
                int type = givenEdgeTypes[j].Item1;
                int num = givenEdgeTypes[j].Item2;
                List<int> edgeSet = edges[type];
                if (edgeSet.Count < num)
                {
                    atLeast = false;
                    break;
                }
                appearedEdges.Add(edgeSet);
            }

            if (!atLeast)
            {
                return null;
            }

            // combos[type][choice] is a list of graphEdges positions. A type with n edges that
            // needs k of them has C(n,k) choices.
            List<List<List<int>>> combos = new List<List<List<int>>>(); // first-> edgetypes, second->combinations, third->edges

            j = 0;
            for (; j < appearedEdges.Count; j++)
            {
                // The shared edge combination fields are reset for each type.
                edgecombinations = new List<List<int>>();
                edgecombinator = new List<int>();
                int num = givenEdgeTypes[j].Item2;
                EdgeCombination(0, num, appearedEdges[j].Count);
                List<List<int>> typecombo = new List<List<int>>();
                int jt = 0;
                for (; jt < edgecombinations.Count; jt++)
                {
                    List<int> edgeIds = new List<int>();
                    int jj = 0;
                    for (; jj < edgecombinations[jt].Count; jj++)
                        edgeIds.Add(appearedEdges[j][edgecombinations[jt][jj]]);

                    typecombo.Add(edgeIds);
                }
                combos.Add(typecombo);
            }

            int[] ComboIndicator = new int[appearedEdges.Count];
            List<int> Traverse = new List<int>();

            j = 0;
            for (; j < appearedEdges.Count; j++)
            {
                ComboIndicator[j] = 0;
                Traverse.Add(0);
            }

            // The last type's choice changes fastest.
            int LastIdx = Traverse.Count - 1;

            // Example: two types with 3 and 2 choices visit [0,0], [0,1], [1,0], [1,1], [2,0],
            // [2,1], then carry past the first slot and stop.
            while (true)
            {
                List<int> totalEdges = new List<int>();
                j = 0;
                for (; j < Traverse.Count; j++)
                    totalEdges.AddRange(combos[j][Traverse[j]]);

                // The chosen edges are treated as the boundary, and null means no node lies wholly
                // inside it.
                Subgraph tmp = FormSubgraphFromEdges(graphIdx, totalEdges);
                if (tmp != null)
                {
                    if (activeSg.IsMatched(tmp))
                    {
                        subgraph = tmp;
                        break;
                    }
                }

                // Advances the odometer; an overflowing slot resets to 0 and carries into the one
                // before it.
                Traverse[LastIdx]++;
                int loopNo = 0;
                bool outOfLoopI = false;
                while (!(Traverse[LastIdx - loopNo] < combos[LastIdx - loopNo].Count))
                {
                    Traverse[LastIdx - loopNo] = 0;
                    loopNo++;
                    if (loopNo >= Traverse.Count)
                    {
                        outOfLoopI = true;
                        break;
                    }
                    Traverse[LastIdx - loopNo]++;
                }
                if (outOfLoopI)
                    break;
            }

            return subgraph;
        }

        /// <summary>
        /// Builds a subgraph from a set of boundary edges. It marks their endpoints, adds nodes
        /// that touch no marked node, and then drops every marked node that has an edge outside the
        /// given set. A node survives only if none of its edges lies outside the given edges. Node
        /// indices must equal positions in graphNodes and stay below nodeCount.
        /// </summary>
        public Subgraph FormSubgraphFromEdges(int graphIdx, List<ModelGraphEdge> edges)
        {
            Subgraph subgraph = null;
            List<ModelGraphNode> nodeSets = new List<ModelGraphNode>();
            ModelGraph mg = kidModelGraphs[graphIdx];
            bool[] nodeCurActiveInSg = new bool[mg.nodeCount];
            int i;

            // Endpoints of the given edges start marked, and the given edges are flagged as not
            // active.
            i = 0;
            for (; i < mg.nodeCount; i++)
                nodeCurActiveInSg[i] = false;
            bool[] edgeCurActiveInSg = new bool[mg.graphEdges.Count];
            i = 0;
            for (; i < mg.graphEdges.Count; i++)
                edgeCurActiveInSg[i] = true;

            int nodeIdx1, nodeIdx2;

            // Every given edge must be in graphEdges for IndexOf to find it.
            i = 0;
            for (; i < edges.Count; i++)
            {
                nodeIdx1 = edges[i].conntectingNodes[0].nodeIdx;
                nodeIdx2 = edges[i].conntectingNodes[1].nodeIdx;
                nodeCurActiveInSg[nodeIdx1] = true;
                nodeCurActiveInSg[nodeIdx2] = true;
                int edgeIdx = mg.graphEdges.IndexOf(edges[i]);
                edgeCurActiveInSg[edgeIdx] = false;
            }

            // Visits nodes in index order, so nodes marked earlier in this pass affect later ones.
            // Nodes with a null edges list are skipped.
            i = 0;
            while (i < mg.graphNodes.Count)
            {
                bool toAdd = true;
                if (mg.graphNodes[i].edges == null)
                {
                    i++;
                    continue;
                }

                for (int j = 0; j < mg.graphNodes[i].edges.Count; j++)
                {
                    nodeIdx1 = mg.graphNodes[i].edges[j].conntectingNodes[0].nodeIdx;
                    nodeIdx2 = mg.graphNodes[i].edges[j].conntectingNodes[1].nodeIdx;
                    if ((nodeIdx1 == i && nodeCurActiveInSg[nodeIdx2]) || (nodeIdx2 == i && nodeCurActiveInSg[nodeIdx1]))
                    {
                        toAdd = false;
                        break;
                    }
                }
                if (toAdd)
                    nodeCurActiveInSg[i] = true;
                i++;
            }

            // Collects every marked node before the filtering step.
            i = 0;
            for (; i < mg.graphNodes.Count; i++)
            {
                if (nodeCurActiveInSg[i])
                    nodeSets.Add(mg.graphNodes[i]);
            }

            // Any marked node incident to an edge outside the given set is removed.
            i = 0;
            while (i < mg.graphEdges.Count)
            {
                if (!edgeCurActiveInSg[i])
                {
                    i++;
                    continue;
                }
                ModelGraphNode node1 = mg.graphEdges[i].conntectingNodes[0];
                ModelGraphNode node2 = mg.graphEdges[i].conntectingNodes[1];
                if (nodeCurActiveInSg[node1.nodeIdx])
                    nodeSets.Remove(node1);
                if (nodeCurActiveInSg[node2.nodeIdx])
                    nodeSets.Remove(node2);
                i++;
            }

            // An empty result means these edges enclose nothing, and null is returned.
            if (nodeSets.Count == 0)
                return null;

            List<ModelGraphEdge> outgoings = mg.GetOutgoingEdges(nodeSets);
            List<ModelGraphEdge> ingoings = mg.GetIngoingEdges(nodeSets);
            subgraph = new Subgraph(graphIdx, nodeSets, MAXNODETYPE, outgoings, ingoings);

            return subgraph;
        }

        /// <summary>
        /// Same procedure as the overload above, but edges are given as positions in graphEdges, as
        /// stored in edgeArray2D.
        /// </summary>
        public Subgraph FormSubgraphFromEdges(int graphIdx, List<int> edgeIdxs)
        {
            Subgraph subgraph = null;
            List<ModelGraphNode> nodeSets = new List<ModelGraphNode>();
            ModelGraph mg = kidModelGraphs[graphIdx];
            bool[] nodeCurActiveInSg = new bool[mg.nodeCount];
            int i;

            i = 0;
            for (; i < mg.nodeCount; i++)
                nodeCurActiveInSg[i] = false;

            bool[] edgeCurActiveInSg = new bool[mg.graphEdges.Count];
            i = 0;
            for (; i < mg.graphEdges.Count; i++)
                edgeCurActiveInSg[i] = true;

            int nodeIdx1, nodeIdx2;

            i = 0;
            for (; i < edgeIdxs.Count; i++)
            {
                nodeIdx1 = mg.graphEdges[edgeIdxs[i]].conntectingNodes[0].nodeIdx;
                nodeIdx2 = mg.graphEdges[edgeIdxs[i]].conntectingNodes[1].nodeIdx;
                nodeCurActiveInSg[nodeIdx1] = true;
                nodeCurActiveInSg[nodeIdx2] = true;
                edgeCurActiveInSg[edgeIdxs[i]] = false;
            }

            // The marking pass runs over meshComponents.Count while indexing graphNodes, so
            // graphNodes must have at least that many entries.
            i = 0;
            while (i < mg.meshComponents.Count)
            {
                bool toAdd = true;
                if (mg.graphNodes[i].edges == null)
                {
                    i++;
                    continue;
                }
                for (int j = 0; j < mg.graphNodes[i].edges.Count; j++)
                {
                    nodeIdx1 = mg.graphNodes[i].edges[j].conntectingNodes[0].nodeIdx;
                    nodeIdx2 = mg.graphNodes[i].edges[j].conntectingNodes[1].nodeIdx;
                    if ((nodeIdx1 == i && nodeCurActiveInSg[nodeIdx2]) || (nodeIdx2 == i && nodeCurActiveInSg[nodeIdx1]))
                    {
                        toAdd = false;
                        break;
                    }
                }
                if (toAdd)
                    nodeCurActiveInSg[i] = true;
                i++;
            }

            i = 0;
            for (; i < mg.graphNodes.Count; i++)
            {
                if (nodeCurActiveInSg[i])
                    nodeSets.Add(mg.graphNodes[i]);
            }

            i = 0;
            while (i < mg.graphEdges.Count)
            {
                if (!edgeCurActiveInSg[i])
                {
                    i++;
                    continue;
                }
                ModelGraphNode node1 = mg.graphEdges[i].conntectingNodes[0];
                ModelGraphNode node2 = mg.graphEdges[i].conntectingNodes[1];
                if (nodeCurActiveInSg[node1.nodeIdx])
                    nodeSets.Remove(node1);
                if (nodeCurActiveInSg[node2.nodeIdx])
                    nodeSets.Remove(node2);
                i++;
            }

            if (nodeSets.Count == 0)
                return null;

            List<ModelGraphEdge> outgoings = mg.GetOutgoingEdges(nodeSets);
            List<ModelGraphEdge> ingoings = mg.GetIngoingEdges(nodeSets);
            subgraph = new Subgraph(graphIdx, nodeSets, MAXNODETYPE, outgoings, ingoings);

            return subgraph;
        }

        /// <summary>
        /// Same recursion as NodeCombination, writing to edgecombinator and edgecombinations.
        /// Example: (0, 2, 3) adds [0,1], [0,2] and [1,2].
        /// </summary>
        public void EdgeCombination(int start, int num, int Count)
        {
            if (num == 0)
            {
                List<int> comb = new List<int>();
                comb.AddRange(edgecombinator);
                edgecombinations.Add(comb);
            }
            else
            {
                for (int i = start; i <= Count - num; i++)
                {
                    edgecombinator.Add(i);
                    EdgeCombination(i + 1, num - 1, Count);
                    edgecombinator.RemoveAt(edgecombinator.Count - 1);
                }
            }
        }

        #region identifying Replaceable Subgraphs for group
        /// <summary>
        /// For each graph other than activeSubgraph's, tests growing prefixes of that graph's
        /// listed node indices and keeps every prefix subgraph that activeSubgraph accepts.
        /// nodesInSearch needs one entry per graph. Example: indices [4, 7, 9] test {4}, then {4,
        /// 7}, then {4, 7, 9}.
        /// </summary>
        public List<Subgraph> SearchReplaceableSubgraphs(Subgraph activeSubgraph, List<List<int>> nodesInSearch)
        {
            List<Subgraph> subgraphs = new List<Subgraph>();
            int aGraphID = activeSubgraph.graphIdx;
            int numGivenEdges = activeSubgraph.outgoingEdges.Count;

            int i = 0;
            while (i < kidModelGraphs.Count)
            {
                if (i == aGraphID)
                {
                    i++;
                    continue;
                }
                // Entries in nodesInSearch are positions in that graph's graphNodes.
                int num = nodesInSearch[i].Count;
                List<ModelGraphNode> nodes = new List<ModelGraphNode>();
                int j = 0;
                // Nodes are appended one at a time, so only prefixes in the listed order are
                // tested, not every subset.
                while (true)
                {
                    if (j >= num)
                        break;
                    nodes.Add(kidModelGraphs[i].graphNodes[nodesInSearch[i][j++]]);
                    List<ModelGraphEdge> edges = kidModelGraphs[i].GetOutgoingEdges(nodes);
                    List<ModelGraphEdge> ingoings = kidModelGraphs[i].GetIngoingEdges(nodes);
                    Subgraph subgraph = new Subgraph(i, nodes, MAXNODETYPE, edges, ingoings);
                    if (activeSubgraph.IsMatched(subgraph))
                        subgraphs.Add(subgraph);
                }
                i++;
            }
            return subgraphs;
        }
        #endregion

        #region acceleration, avoid repeat calculation
        /// <summary>
        /// Widens a node set of graph graphIdx. In a single index-order pass, it first adds every
        /// outside node whose neighbours are all already in the set. If the first given node has
        /// type 1, it then keeps adding any node that is not type 2 and is adjacent to the set,
        /// until nothing changes. Every node's edges list must be non-null, and nodeSets must not
        /// be empty.
        /// </summary>
        public List<ModelGraphNode> GetCompleteSubgraph(int graphIdx, List<ModelGraphNode> nodeSets)
        {
            List<ModelGraphNode> subnodes = new List<ModelGraphNode>();
            subnodes.AddRange(nodeSets);
            ModelGraph mg = kidModelGraphs[graphIdx];
            bool[] nodeLabel = new bool[mg.graphNodes.Count];
            int i = 0;
            for (; i < mg.graphNodes.Count; i++)
                nodeLabel[i] = false;
            i = 0;
            for (; i < nodeSets.Count; i++)
                nodeLabel[nodeSets[i].nodeIdx] = true;
            // A node with an empty edge list has no outside neighbour, so it is added here.
            i = 0;
            bool toAdd;
            ModelGraphEdge cmn;
            for (; i < mg.graphNodes.Count; i++)
            {
                if (nodeLabel[i])
                    continue;
                toAdd = true;
                foreach (ModelGraphEdge me in mg.graphNodes[i].edges)
                {
                    cmn = me;
                    if ((cmn.conntectingNodes[0].nodeIdx == i && !nodeLabel[cmn.conntectingNodes[1].nodeIdx])
                        || (cmn.conntectingNodes[1].nodeIdx == i && !nodeLabel[cmn.conntectingNodes[0].nodeIdx]))
                    {
                        toAdd = false;
                        break;
                    }
                }
                if (toAdd)
                {
                    subnodes.Add(mg.graphNodes[i]);
                    nodeLabel[i] = true;
                }
            }

            // Example: seed {a} of type 1, with edges a–b (type 3), b–c (type 2) and b–d (type 4).
            // A pass adds b, a later pass adds d, and c is never added.
            if (nodeSets[0].nodeType == 1)
            {
                int count = subnodes.Count;
                while (true)
                {
                    i = 0;
                    for (; i < mg.graphNodes.Count; i++)
                    {
                        // Type-2 nodes are never added, so growth cannot pass through them.
                        if (nodeLabel[i] || mg.graphNodes[i].nodeType == 2)
                            continue;
                        toAdd = false;
                        foreach (ModelGraphEdge me in mg.graphNodes[i].edges)
                        {
                            cmn = me;
                            if ((cmn.conntectingNodes[0].nodeIdx == i && nodeLabel[cmn.conntectingNodes[1].nodeIdx] && cmn.conntectingNodes[0].nodeType != 2)
                                || (cmn.conntectingNodes[1].nodeIdx == i && nodeLabel[cmn.conntectingNodes[0].nodeIdx] && cmn.conntectingNodes[1].nodeType != 2))
                            {
                                toAdd = true;
                                break;
                            }
                        }
                        if (toAdd)
                        {
                            subnodes.Add(mg.graphNodes[i]);
                            nodeLabel[i] = true;
                        }
                    }
                    if (subnodes.Count - count == 0)
                        break;
                    else
                        count = subnodes.Count;
                }
            }
            return subnodes;
        }

        /// <summary>
        /// Same widening as the overload above, working on node indices and returning indices. The
        /// result starts with the given indices in their original order.
        /// </summary>
        public List<int> GetCompleteSubgraph(int graphIdx, List<int> nodeSets)
        {
            List<int> subnodes = new List<int>();
            subnodes.AddRange(nodeSets);
            ModelGraph mg = kidModelGraphs[graphIdx];
            bool[] nodeLabel = new bool[mg.graphNodes.Count];
            int i = 0;
            for (; i < mg.graphNodes.Count; i++)
                nodeLabel[i] = false;
            i = 0;
            for (; i < nodeSets.Count; i++)
                nodeLabel[nodeSets[i]] = true;
            i = 0;
            bool toAdd;
            ModelGraphEdge cmn;
            for (; i < mg.graphNodes.Count; i++)
            {
                if (nodeLabel[i])
                    continue;
                toAdd = true;
                foreach (ModelGraphEdge me in mg.graphNodes[i].edges)
                {
                    cmn = me;
                    if ((cmn.conntectingNodes[0].nodeIdx == i && !nodeLabel[cmn.conntectingNodes[1].nodeIdx])
                        || (cmn.conntectingNodes[1].nodeIdx == i && !nodeLabel[cmn.conntectingNodes[0].nodeIdx]))
                    {
                        toAdd = false;
                        break;
                    }
                }
                if (toAdd)
                {
                    subnodes.Add(i);
                    nodeLabel[i] = true;
                }
            }

            if (mg.graphNodes[nodeSets[0]].nodeType == 1)
            {
                int count = subnodes.Count;
                while (true)
                {
                    i = 0;
                    for (; i < mg.graphNodes.Count; i++)
                    {
                        if (nodeLabel[i] || mg.graphNodes[i].nodeType == 2)
                            continue;
                        toAdd = false;
                        foreach (ModelGraphEdge me in mg.graphNodes[i].edges)
                        {
                            cmn = me;
                            if ((cmn.conntectingNodes[0].nodeIdx == i && nodeLabel[cmn.conntectingNodes[1].nodeIdx] && cmn.conntectingNodes[0].nodeType != 2)
                                || (cmn.conntectingNodes[1].nodeIdx == i && nodeLabel[cmn.conntectingNodes[0].nodeIdx] && cmn.conntectingNodes[1].nodeType != 2))
                            {
                                toAdd = true;
                                break;
                            }
                        }
                        if (toAdd)
                        {
                            subnodes.Add(i);
                            nodeLabel[i] = true;
                        }
                    }
                    if (subnodes.Count - count == 0)
                        break;
                    else
                        count = subnodes.Count;
                }
            }
            return subnodes;
        }
        #endregion
    }

}
