using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;

namespace ShapeGraph
{
    public class GraphGroup
    {

        /// <summary>
        /// Edges of the cut being grown in graph a. The recursive searches append an edge before
        /// each deeper call and remove it afterwards, so at a leaf it holds exactly the current
        /// path. Entry points replace it with a new list before each start edge, and SampleCuts and
        /// GetSymmetryCuts also use it.
        /// </summary>
        public List<ModelGraphEdge> a_route;
        /// <summary>
        /// Counterpart of a_route in graph b. In the paired searches the edge at position k here is
        /// the one accepted as equal to the k-th edge on the a side, so in DFSAnEdge, DFSAnEdge_old
        /// and DFSMatchedCutWithLevel both lists have the same length at every leaf.
        /// </summary>
        public List<ModelGraphEdge> b_route;

        /// <summary>
        /// Graphs in this group. The list constructor turns a graph's position here into its
        /// graphIndex, and CollectSubgraphs looks graphs up by that position.
        /// </summary>
        public List<ModelGraph> kidModelGraphs = null;
        public int nKidGraphs = 0;
        /// <summary>
        /// Node types that occur the same nonzero number of times in every graph of the group,
        /// filled by ExtractSharedComponents.
        /// </summary>
        public List<int> sharedComponents = new List<int>();
        /// <summary>
        /// Node types whose count takes at most two distinct values across the graphs, is not zero
        /// in all of them, and is not already in sharedComponents.
        /// </summary>
        public List<int> subSharedComponents = new List<int>();

        // for pre-processing "Subgraphs"
        public int numPreGroup = 0;
        public List<List<List<int>>> edgeArray2D = new List<List<List<int>>>();
        public List<int> preGroupTypes = new List<int>();

        //for sampling.
        private List<Subgraph> sampleSubgraphs = null;

        //for searching
        public int numCutThresh = 8;

        /// <summary>
        /// Candidate cuts in graph a gathered by DFSMatchedCutWithLevel and filtered in
        /// SearchReplaceableSubgraphsWithLevel. Entry k pairs with entry k of bEquCutPairs, so
        /// every removal in that method happens at the same index in both lists.
        /// </summary>
        private List<List<ModelGraphEdge>> aEquCutPairs = null;
        private List<List<ModelGraphEdge>> bEquCutPairs = null;

        //for post-processing
        public int minmumCutedges = 2;

        public GraphGroup()
        {
            kidModelGraphs = new List<ModelGraph>();
        }

        /// <summary>
        /// Keeps the passed list itself rather than a copy. It numbers each graph, and each node of
        /// that graph, with the graph's position, then classifies node types across all graphs.
        /// </summary>
        public GraphGroup(List<ModelGraph> graphs)
        {
            kidModelGraphs = graphs;
            for (int i = 0; i < graphs.Count; i++)
            {
                kidModelGraphs[i].graphIndex = i;
                foreach (ModelGraphNode mn in kidModelGraphs[i].graphNodes) mn.graphIdx = i;
            }
            nKidGraphs = graphs.Count;
            ExtractSharedComponents();
        }

        /// <summary>
        /// Pairs each region of unmatched nodes in a_mg with candidate regions in b_mg, then grows
        /// the two regions alternately, one node per step, until Subgraph.IsMatchedSubgraph accepts
        /// them or six steps pass. Accepted pairs are appended at the same index to both graphs'
        /// equSubgraphs and equCutpairs, with each region's outgoingEdges as its cut. Pairs still
        /// unmatched after six steps are dropped.
        /// </summary>
        public void FindMatchingSubgraphs(ModelGraph a_mg, ModelGraph b_mg)
        {
            List<Pair<Subgraph, Subgraph>> rois = FindPotentialMatchingROI(a_mg, b_mg);

            int nrois = rois.Count;

            // Earlier results on both graphs are discarded here, so this call replaces what other
            // searches stored rather than adding to it.
            a_mg.equSubgraphs = new List<Subgraph>();
            b_mg.equSubgraphs = new List<Subgraph>();
            a_mg.equCutpairs = new List<List<ModelGraphEdge>>();
            b_mg.equCutpairs = new List<List<ModelGraphEdge>>();
            int maxRegionGrowingIte = 6;
            for (int r = 0; r < nrois; r++)
            {
                Subgraph asg = rois[r].Item1;
                Subgraph bsg = rois[r].Item2;
                //正确的情况应该是asg，bsg是一样的。
                int i = 0;
                while (i < maxRegionGrowingIte)
                {
                    // On a match the pair's current subgraphs, grown or not, are stored, and the
                    // loop for this pair ends.
                    bool ismatched = asg.IsMatchedSubgraph(bsg);
                    if (ismatched)
                    {
                        a_mg.equSubgraphs.Add(asg);
                        b_mg.equSubgraphs.Add(bsg);
                        a_mg.equCutpairs.Add(asg.outgoingEdges);
                        b_mg.equCutpairs.Add(bsg.outgoingEdges);
                        break;
                    }
                    else
                    {
                        // Even steps grow the a region toward the b region's boundary types and
                        // odd steps grow the b region toward the a region, so each side gets at
                        // most three added nodes in six steps. The ref parameter lets the helper
                        // work on the local variable, which still refers to the Subgraph held in
                        // the pair.
                        if (i % 2 == 0)
                            RegionGrwoingSubgraph(ref asg, bsg);
                        else
                            RegionGrwoingSubgraph(ref bsg, asg);
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Adds at most one neighbour of sg's boundary (edgeNodes) to sg, chosen by node type in
        /// three passes of falling priority. The first pass looks for a type that ref_sg's boundary
        /// has and sg's lacks, the second for a type sg's boundary has and ref_sg's lacks, and the
        /// third for any type on ref_sg's boundary. Each pass stops at the first hit, so the order
        /// of sg.edgeNodes and of each node's adjNodes decides which node is added. If no pass
        /// hits, sg is unchanged.
        /// </summary>
        private void RegionGrwoingSubgraph(ref Subgraph sg, Subgraph ref_sg)
        {
            List<int> l1 = GetEdgeNodeTypes(sg);
            List<int> l2 = GetEdgeNodeTypes(ref_sg);

            // Except returns distinct values, so duplicates drop out. Example: sg boundary types
            // [2, 5, 5] and ref_sg boundary types [2, 7] give l3 = {7} and l4 = {5}, so a
            // neighbour of type 7 is tried first and one of type 5 second.
            var l3 = l2.Except(l1);
            var l4 = l1.Except(l2);

            // Distinct is lazy and is enumerated anew by each pass; a boundary node listed twice
            // is visited once per pass.
            var deupNodes = sg.edgeNodes.Distinct();
           
            IEnumerable<int> l5 = l3;
            bool isBreak = false;

            foreach (var mn in deupNodes)
            {
                ModelGraphNode visitingNode = mn;
                foreach (var adjnode in visitingNode.adjNodes)
                {
                    ModelGraphNode ad = adjnode;
                    if (l5.Contains((int)ad.nodeType))
                    {
                        AddNodeToSubgraph(ref sg, ad);
                        isBreak = true;
                        break;
                    }
                }
                if (isBreak) break;
            }

            // Return as soon as a node was added, so the lower-priority passes do not add a second
            // one.
            if (isBreak) return;

            foreach (var mn in deupNodes)
            {
                ModelGraphNode visitingNode = mn;
                foreach (var adjnode in visitingNode.adjNodes)
                {
                    ModelGraphNode ad = adjnode;
                    if (l4.Contains((int)ad.nodeType))
                    {
                        AddNodeToSubgraph(ref sg, ad);
                        isBreak = true;
                        break;
                    }
                }
                if (isBreak) break;
            }

            if (isBreak) return;

            // Last resort: any neighbour whose type occurs on ref_sg's boundary, including types
            // that both boundaries share.
            foreach (var mn in deupNodes)
            {
                ModelGraphNode visitingNode = mn;
                foreach (var adjnode in visitingNode.adjNodes)
                {
                    ModelGraphNode ad = adjnode;
                    if (l2.Contains((int)ad.nodeType))
                    {
                        AddNodeToSubgraph(ref sg, ad);
                        isBreak = true;
                        break;
                    }
                }
                if (isBreak) break;
            }
        }

        /// <summary>
        /// Moves node into sg and updates sg's edge lists. Node's edges that were outgoing become
        /// ingoing, and node's other edges are spliced into outgoingEdges where node's cut edges
        /// were. The splice relies on node.edges being in cyclic order around the node. It takes
        /// one run of non-cut edges, the run that starts right after the first block of cut edges
        /// met when scanning from index 0.
        /// </summary>
        private void AddNodeToSubgraph(ref Subgraph sg, ModelGraphNode node)
        {
            int nedges = node.edges.Count;
            bool[] visitededge = new bool[nedges];

            for (int i = 0; i < nedges; i++) visitededge[i] = false;


            // Mark which of node's edges are currently on sg's cut. Once node joins, those edges
            // lie inside sg, so they are also added to ingoingEdges. visitededge[i] lines up with
            // node.edges[i].
            for (int i = 0; i < nedges; i++)
            {

                ModelGraphEdge adjedge = node.edges[i];

                int index = sg.outgoingEdges.IndexOf(adjedge);

                if (index == -1) continue;

                visitededge[i] = true;
                sg.ingoingEdges.Add(adjedge);
            }



            // Find the start of the run to insert: skip unvisited edges until a cut edge has been
            // seen (countinous becomes true), then skip cut edges, and stop at the first unvisited
            // edge after them, wrapping with modulo. Example: with node.edges e0..e4 and e1, e2 on
            // the cut, the scan passes e0, e1 and e2 and stops at first = 3. The loop stops only
            // on such an edge, so node needs at least one cut edge and one non-cut edge.
            int first = 0;
            bool countinous = false;
            while (true)
            {
                ModelGraphEdge adjedge = node.edges[first];

                if (visitededge[first] || !countinous && !visitededge[first])
                {
                    if (visitededge[first]) countinous = true;

                    first = (first + 1) % nedges;
                    continue;
                }



                // last is the cut edge just before the run (e2 in the example). The run is
                // inserted at last's position in outgoingEdges, so the new edges take the place of
                // the cut edges that are removed below.
                int last = (first - 1 + nedges) % nedges;
                int insertIndex = sg.outgoingEdges.IndexOf(node.edges[last]);
                if (insertIndex == -1)
                {
                    Program.OutputText("Wrong order!",true);
                    break;
                }
                //逆时针的顺序。
                while (true)
                {
                    // Each edge of the run is inserted at the same index, which pushes the earlier
                    // ones back, so the run ends up in the reverse of node.edges order. Continuing
                    // the example, e3, then e4, then e0 (after wrapping) are inserted, giving ...
                    // e0, e4, e3, e2 .... The scan then stops at e1 because it is a cut edge.
                    adjedge = node.edges[first];
                    if (visitededge[first])
                    {
                        //first 就是blocks
                        break;
                    }
                    //first is not visited.
                    sg.outgoingEdges.Insert(insertIndex, adjedge);
                    first = (first + 1) % nedges;
                }
                break;
            }



            // Cut edges are removed only after the insertion, because the insert position was
            // found by looking up one of them; removing them earlier would lose that anchor.
            for (int i = 0; i < nedges; i++)
            {
                if (!visitededge[i]) continue;
                ModelGraphEdge e = node.edges[i];
                sg.outgoingEdges.Remove(e);

            }

            sg.nodeSets.Add(node);
        }

        /// <summary>
        /// Lists the node type of every boundary node in order, keeping duplicates. Callers use the
        /// result only with Except and Contains, which ignore duplicates.
        /// </summary>
        private List<int> GetEdgeNodeTypes(Subgraph sg)
        {
            List<int> l = new List<int>();
            foreach (var n in sg.edgeNodes)
                l.Add(n.nodeType);
            return l;
        }

        /// <summary>
        /// Collects the nodes in each graph that have no counterpart in the other
        /// (IdentifyUnmatchedNodes), grows them into connected regions, and pairs every a region
        /// with every b region that has all of its node types. Each returned pair holds new
        /// Subgraph objects built from the two regions.
        /// </summary>
        private List<Pair<Subgraph, Subgraph>> FindPotentialMatchingROI(ModelGraph a_mg, ModelGraph b_mg)
        {
            List<ModelGraphNode> a_unmatched_nodes;
            List<ModelGraphNode> b_unmatched_nodes;
            this.IdentifyUnmatchedNodes(a_mg, b_mg, out a_unmatched_nodes, out b_unmatched_nodes);

            List<Subgraph> a_rois = RegionGrowingROI(a_mg, a_unmatched_nodes);//Subgraph,all the rois of this node means that the subgraph is a consecutive graph
            List<Subgraph> b_rois = RegionGrowingROI(b_mg, b_unmatched_nodes);

            // Entry i will hold the distinct node types of region i, not counts. For example, a
            // region with nodes of types 3, 3 and 5 gives [3, 5].
            List<List<int>> a_roi_node_count = new List<List<int>>();
            List<List<int>> b_roi_node_count = new List<List<int>>();

            // extract node types for each roi. 
            //In this paper we only care the roi that have the same nodetypes.
            //These rois will be pair_wise matching
            for (int i = 0; i < a_rois.Count; i++)
            {
                List<int> node_count = new List<int>();
                foreach (var n in a_rois[i].nodeSets)
                {
                    ModelGraphNode mn = n;
                    if (!node_count.Contains(mn.nodeType))
                        node_count.Add(mn.nodeType);
                }
                a_roi_node_count.Add(node_count);
            }

            for (int i = 0; i < b_rois.Count; i++)
            {
                List<int> node_count = new List<int>();
                foreach (var n in b_rois[i].nodeSets)
                {
                    ModelGraphNode mn = n;
                    if (!node_count.Contains(mn.nodeType))
                        node_count.Add(mn.nodeType);
                }
                b_roi_node_count.Add(node_count);
            }

            List<Pair<Subgraph, Subgraph>> extractRois = new List<Pair<Subgraph, Subgraph>>();

            for (int i = 0; i < a_rois.Count; i++)
                for (int j = 0; j < b_rois.Count; j++)
                {
                    // A pair is admitted when every node type of the a region also occurs in the b
                    // region; the b region may have more types. Example: a types [3, 5] with b
                    // types [3, 5, 7] is admitted, while a types [3, 8] with the same b region is
                    // not.
                    if (a_roi_node_count[i].Except(b_roi_node_count[j]).Count() == 0
                        || a_roi_node_count[i].Except(b_roi_node_count[j]).Count() == 0)
                    {
                        // The same region can pair with several regions of the other graph, and
                        // FindMatchingSubgraphs grows each pair's subgraphs in place, so every
                        // pair gets its own new Subgraph objects.
                        Pair<Subgraph, Subgraph> p = new Pair<Subgraph, Subgraph>(new Subgraph(a_rois[i]), new Subgraph(b_rois[j]));
                        extractRois.Add(p);
                    }
                }

            return extractRois;
        }

        /// <summary>
        /// Groups unmatched nodes into connected regions by breadth-first search. Starting from
        /// each unmatched node not yet claimed, it walks to neighbours that are unmatched and not
        /// yet claimed, and also to matched neighbours that have at most one edge, so leaf nodes
        /// hanging off a region are pulled in. Example: unmatched A - B with a matched node C
        /// joined only to B gives the region {A, B, C}. Each region becomes a Subgraph through
        /// mg.GetSubgraph and then has OrderEdgeNodes applied.
        /// </summary>
        private List<Subgraph> RegionGrowingROI(ModelGraph mg, List<ModelGraphNode> unmatched_nodes)
        {
            List<Subgraph> roi = new List<Subgraph>();

            int nNodes = unmatched_nodes.Count;
            bool[] visitedNodes = new bool[nNodes];

            for (int i = 0; i < nNodes; i++) visitedNodes[i] = false;

            for (int i = 0; i < nNodes; i++)
            {
                if (visitedNodes[i]) continue;
                List<ModelGraphNode> l = new List<ModelGraphNode>();
                l.Add(unmatched_nodes[i]);
                int k = 0;
                // l serves as the queue. k walks forward while new nodes are appended, so the loop
                // ends when the rule below reaches no more nodes.
                while (k < l.Count)
                {
                    ModelGraphNode n = l[k++];
                    foreach (var an in n.adjNodes)
                    {
                        ModelGraphNode adjn = an;
                        int adjn_idx = unmatched_nodes.IndexOf(adjn);

                        if ((adjn_idx != -1 && visitedNodes[adjn_idx])
                            || (adjn_idx == -1 && adjn.edges.Count > 1)
                            ) continue;
                        l.Add(adjn);
                        // Only unmatched nodes are marked, through their index in unmatched_nodes;
                        // matched leaf nodes carry no mark.
                        if (adjn_idx != -1) visitedNodes[adjn_idx] = true;
                    }
                }
                Subgraph sg = mg.GetSubgraph(l);
                sg.OrderEdgeNodes();
                roi.Add(sg);
            }

            return roi;
        }

        // an unsupporting node can be used in different ROI matching.
        private void IdentifyUnmatchedNodes(ModelGraph a_mg, ModelGraph b_mg, out List<ModelGraphNode> a_unmatched_nodes, out List<ModelGraphNode> b_unmatched_nodes)
        {
            // A node of a_mg is unmatched when MatchingNodes accepts no node of b_mg for it.
            // unmatchedIndexOfB collects the b nodes that were the first accepted match of some a
            // node, and those are skipped in the second pass. Every other b node is unmatched when
            // no a node is accepted for it. Matches are not exclusive: one b node may be the match
            // of several a nodes.
            List<ModelGraphNode> unmatchedIndexOfB = new List<ModelGraphNode>();
            a_unmatched_nodes = new List<ModelGraphNode>();
            b_unmatched_nodes = new List<ModelGraphNode>();
            foreach (var n in a_mg.graphNodes)
            {
                ModelGraphNode visitingNode = n;
                bool found = false;

                foreach (var n2 in b_mg.graphNodes)
                {
                    ModelGraphNode visitingNode2 = n2;
                    if (MatchingNodes(visitingNode, visitingNode2))
                    {
                        found = true;
                        unmatchedIndexOfB.Add(visitingNode2);
                        break;
                    }
                }
                if (!found)
                    a_unmatched_nodes.Add(visitingNode);
            }


            // MatchingNodes gives the same answer in either argument order, so this pass differs
            // from the first only in which graph is looped over outside.
            foreach (var n2 in b_mg.graphNodes)
            {
                ModelGraphNode visitingNode2 = n2;
                if (unmatchedIndexOfB.Contains(visitingNode2)) continue;
                bool found = false;
                foreach (var n in a_mg.graphNodes)
                {
                    ModelGraphNode visitingNode = n;
                    if (MatchingNodes(visitingNode2, visitingNode))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) b_unmatched_nodes.Add(visitingNode2);
            }
        }

        /// <summary>
        /// Decides whether two nodes look alike locally. They need the same node type, the same
        /// number of edges, the same sets of node types above and below through support edges, and
        /// a compatible layout of neighbour types through non-support edges, judged by the
        /// direction codes from OrderEdgeByDir. All set comparisons use Except and so ignore
        /// multiplicity: [3, 3] and [3] count as equal. Layouts with no direction, or with more
        /// than three distinct directions, pass once the earlier checks pass.
        /// </summary>
        private bool MatchingNodes(ModelGraphNode mn1, ModelGraphNode mn2)
        {
            bool res = true;
            if (mn1.nodeType != mn2.nodeType) return false;
            if (mn1.edges.Count != mn2.edges.Count) return false;

            int numEdges = mn1.edges.Count;

            List<int> mn1UpNodes = new List<int>();
            List<int> mn1LowNodes = new List<int>();
            List<int> mn2UpNodes = new List<int>();
            List<int> mn2LowNodes = new List<int>();

            this.FindSupportNodes(mn1, out mn1UpNodes, out mn1LowNodes);
            this.FindSupportNodes(mn2, out mn2UpNodes, out mn2LowNodes);

            //check whether the upper nodes and lower nodes have the same type types.

            if (mn1UpNodes.Count != mn2UpNodes.Count || mn1LowNodes.Count != mn2LowNodes.Count) return false;

            if (mn1UpNodes.Except(mn2UpNodes).Count() > 0 || mn2UpNodes.Except(mn1UpNodes).Count() > 0) return false;
            if (mn1LowNodes.Except(mn2LowNodes).Count() > 0 || mn2LowNodes.Except(mn1LowNodes).Count() > 0) return false;

            List<int> part1_mn1_eorder;
            List<int> part1_mn1_conntypes;

            this.OrderEdgeByDir(mn1, out part1_mn1_eorder, out part1_mn1_conntypes);

            List<int> part1_mn2_eorder;
            List<int> part1_mn2_conntypes;

            this.OrderEdgeByDir(mn2, out part1_mn2_eorder, out part1_mn2_conntypes);


            var part1_distinct_mn1 = part1_mn1_eorder.Distinct();
            var part1_distinct_mn2 = part1_mn2_eorder.Distinct();

            // The number of distinct directions in use must match. For example, edges pointing in
            // directions 1 and 3 cannot match edges pointing in directions 1, 2 and 4.
            if (part1_distinct_mn1.Count() != part1_distinct_mn2.Count()) return false;


            switch (part1_distinct_mn1.Count())
            {
                // All neighbours lie in one direction, so only the sets of neighbour types are
                // compared.
                case 1:
                    {
                        var d = part1_mn1_conntypes.Except(part1_mn2_conntypes);
                        if (d.Count() > 0) return false;
                        d = part1_mn2_conntypes.Except(part1_mn1_conntypes);
                        if (d.Count() > 0) return false;
                        break;
                    }

                case 2:
                    {
                        // Two directions: the step between the two sorted direction codes must be
                        // equal on both nodes. Example: codes {1, 3} and {2, 4} both have step 2
                        // and pass, while {1, 2} against {1, 3} fails.
                        if (part1_distinct_mn1.ElementAt(1) - part1_distinct_mn1.ElementAt(0) != part1_distinct_mn2.ElementAt(1) - part1_distinct_mn2.ElementAt(0))
                            return false;

                        List<int> useless_edges1 = new List<int>();
                        List<int> useful_edges1 = new List<int>();
                        List<int> useless_edges2 = new List<int>();
                        List<int> useful_edges2 = new List<int>();

                        // Neighbour types are split by direction: those on the lower code go to
                        // useless_edges and the rest to useful_edges. The second test below
                        // accepts the two groups swapped, so the groups may correspond in either
                        // order.
                        for (int i = 0; i < part1_mn1_conntypes.Count; i++)
                        {
                            if (part1_mn1_eorder[i] == part1_distinct_mn1.First())
                                useless_edges1.Add(part1_mn1_conntypes[i]);
                            else
                                useful_edges1.Add(part1_mn1_conntypes[i]);

                        }

                        for (int i = 0; i < part1_mn2_conntypes.Count; i++)
                        {
                            if (part1_mn2_eorder[i] == part1_distinct_mn2.First())
                                useless_edges2.Add(part1_mn2_conntypes[i]);
                            else
                                useful_edges2.Add(part1_mn2_conntypes[i]);
                        }
                        if ((IsEqualSets(useless_edges1, useless_edges2) && IsEqualSets(useful_edges1, useful_edges2))
                            || (IsEqualSets(useless_edges1, useful_edges2) && IsEqualSets(useful_edges1, useless_edges2)))
                            res = true;
                        else
                            res = false;
                        break;
                    }
                // Three directions: after AlignAdjNodes rotates both lists into a consecutive run,
                // neighbour types are grouped by direction in run order. The middle group must
                // match, and the two outer groups may match straight or swapped.
                case 3:
                    {

                        AlignAdjNodes(part1_mn1_eorder, part1_mn1_conntypes);
                        AlignAdjNodes(part1_mn2_eorder, part1_mn2_conntypes);

                        List<List<int>> nodesets1 = new List<List<int>>();

                        List<List<int>> nodesets2 = new List<List<int>>();


                        for (int i = 0; i < 3; i++)
                        {
                            List<int> l = new List<int>();

                            nodesets1.Add(l);
                            l = new List<int>();
                            nodesets2.Add(l);
                        }


                        // Distinct keeps first-occurrence order, so after alignment index 0 is the
                        // first direction of the run and index 1 is the middle one.
                        var distincteorder1 = part1_mn1_eorder.Distinct();
                        var distincteorder2 = part1_mn2_eorder.Distinct();


                        for (int i = 0; i < part1_mn1_conntypes.Count; i++)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                if (part1_mn1_eorder[i] == distincteorder1.ElementAt(j))
                                    nodesets1[j].Add(part1_mn1_conntypes[i]);
                            }
                        }

                        for (int i = 0; i < part1_mn2_conntypes.Count; i++)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                if (part1_mn2_eorder[i] == distincteorder2.ElementAt(j))
                                    nodesets2[j].Add(part1_mn2_conntypes[i]);
                            }

                        }

                        if (!IsEqualSets(nodesets1[1], nodesets2[1])) return false;


                        if ((IsEqualSets(nodesets1[0], nodesets2[0]) && IsEqualSets(nodesets1[2], nodesets2[2]))
                            || (IsEqualSets(nodesets1[0], nodesets2[2]) && IsEqualSets(nodesets1[2], nodesets2[0])))
                            res = true;
                        else
                            res = false;

                        break;
                    }
            }




            return res;

        }

        /// <summary>
        /// For every non-support edge of mn, records the direction code of the face on mn's side
        /// together with the node type at the other end. faceIndex[0] is used when mn is the first
        /// connecting node and faceIndex[1] otherwise, mapped by MapXYZTOOrder. Both lists are then
        /// sorted by direction code, swapping entries in step so each type stays with its
        /// direction. Example: codes [4, 1] with types [7, 2] become [1, 4] with [2, 7].
        /// </summary>
        private void OrderEdgeByDir(ModelGraphNode mn, out List<int> eorder, out List<int> conntypes)
        {
            eorder = new List<int>();
            conntypes = new List<int>();

            foreach (var e in mn.edges)
            {
                ModelGraphEdge edge = e;
                if (edge.support) continue;

                if (edge.conntectingNodes[0] == mn)
                {
                    eorder.Add(MapXYZTOOrder(edge.faceIndex[0]));
                    conntypes.Add(edge.conntectingNodes[1].nodeType);
                }
                else
                {
                    eorder.Add(MapXYZTOOrder(edge.faceIndex[1]));
                    conntypes.Add(edge.conntectingNodes[0].nodeType);
                }
            }


            int numedges = eorder.Count;
            int i, j, tmp;

            // Exchange sort: every later entry smaller than position i is swapped into i, so after
            // pass i, position i holds the smallest remaining code.
            for (i = 0; i < numedges - 1; i++)
            {
                for (j = i + 1; j < numedges; j++)
                {
                    if (eorder[j] < eorder[i])
                    {
                        tmp = eorder[j];
                        eorder[j] = eorder[i];
                        eorder[i] = tmp;
                        tmp = conntypes[j];
                        conntypes[j] = conntypes[i];
                        conntypes[i] = tmp;

                    }
                }
            }

        }

        /// <summary>
        /// Splits the node types reached through support edges into two lists. A support edge whose
        /// faceIndex[0] is 1 and whose first connecting node is mn adds the second node's type to
        /// upper. Every other support edge adds the type of its first connecting node to lower.
        /// </summary>
        private void FindSupportNodes(ModelGraphNode mn, out List<int> upper, out List<int> lower)
        {
            upper = new List<int>();
            lower = new List<int>();

            foreach (var e in mn.edges)
            {
                ModelGraphEdge edge = e;
                if (!edge.support) continue;
                if (edge.faceIndex[0] == 1 && edge.conntectingNodes[0] == mn)
                {
                    upper.Add(edge.conntectingNodes[1].nodeType);
                }
                else
                {
                    lower.Add(edge.conntectingNodes[0].nodeType);
                }
            }
        }

        /// <summary>
        /// Rotates both lists left, a whole block of equal leading codes at a time, until each code
        /// is followed by (code + 1) % 4. Example: codes [1, 2, 4] fail at 2 -&gt; 4 and rotate to
        /// [2, 4, 1], fail again and rotate to [4, 1, 2], where 4 -&gt; 1 and 1 -&gt; 2 both pass.
        /// conntype is rotated with the same steps so each type stays with its direction.
        /// </summary>
        private void AlignAdjNodes(List<int> eorder,List<int> conntype)
        {
            bool finish = true;
            while (finish)
            {
                finish = false;
                for (int i = 0; i < eorder.Count - 1; i++)
                {
                    if ((eorder[i] + 1) % 4 != eorder[i + 1])
                    {
                        // The whole block of entries that share the first code moves to the end
                        // together, so the entries of one direction stay adjacent.
                        int first = eorder[0];
                        //left shift
                        while(eorder[0]==first)
                        {
                            eorder.RemoveAt(0);
                            eorder.Add(first);
                            int first_type = conntype[0];
                            conntype.RemoveAt(0);
                            conntype.Add(first_type);
                            
                        }

                        finish = true;
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Compares as sets, so order and repeats are ignored; for example [1, 1, 2] equals [2, 1].
        /// </summary>
        private bool IsEqualSets(List<int> set1, List<int> set2)
        {
            return set1.Except(set2).Count() == 0 && set2.Except(set1).Count() == 0;
        }

        /// <summary>
        /// Maps the axis codes to ranks: +1 -&gt; 1, -3 -&gt; 2, -1 -&gt; 3, +3 -&gt; 4, +2 -&gt; 5
        /// and -2 -&gt; 6; any other code gives -1. The ranks are what OrderEdgeByDir sorts by and
        /// what MatchingNodes and AlignAdjNodes compare.
        /// </summary>
        private int MapXYZTOOrder(int direction)
        {
            int order = -1;
            switch (direction)    // -1 here means the connectiong point's position is not aligned.
            {
                case 1:
                    order = 1;
                    break;
                case -1:
                    order = 3;
                    break;
                case 2:
                    order = 5;
                    break;
                case -2:
                    order = 6;
                    break;
                case 3:
                    order = 4;
                    break;
                case -3:    //up
                    order = 2;
                    break;
            }
            return order;
        }
       
        /// <summary>
        /// Classifies each node type by how its count varies over the graphs. Example with three
        /// graphs: counts 2, 2, 2 make the type shared, counts 0, 2, 2 (two distinct values) make
        /// it sub-shared, and counts 1, 2, 3 or 0, 0, 0 put it in neither list. Every graph's
        /// nodesByType needs an entry for each type below MAXNODETYPE.
        /// </summary>
        public void ExtractSharedComponents()
        {
            // With no graphs the previous lists are left as they were.
            if (kidModelGraphs == null || kidModelGraphs.Count == 0) return;
            sharedComponents = new List<int>();
            subSharedComponents = new List<int>();
            int[] sizes = new int[(int)MaxNumberNodeType.MAXNODETYPE];

            for (int ntype = 0; ntype < (int) MaxNumberNodeType.MAXNODETYPE; ntype++)
                sizes[ntype] = 0;

            for (int ntype = 0; ntype < (int)MaxNumberNodeType.MAXNODETYPE; ntype++)
            {
                List<int> l = new List<int>();

                foreach (ModelGraph mg in kidModelGraphs)
                {
                    int count = mg.nodesByType[ntype].Count;
                    if(!l.Contains(count)) l.Add(count);
                }

                if (l.Count == 1 && l[0]!=0)
                    sharedComponents.Add(ntype);
                else if (l.Count < 3 && !(l.Count == 1 && l[0] == 0))
                    subSharedComponents.Add(ntype);

            }

        }

        //we only consider the planar cuts.

        public int ISACut(ModelGraph mg, List<ModelGraphEdge> edges, int tag, out Subgraph sg)
        {
            // Checks whether removing the given edges cuts mg and, when tag is not 0, returns a
            // side of the cut in sg. The endpoints of the cut edges are grouped by which of them
            // reach each other over the remaining edges, and the return value is the number of
            // groups. With tag 0 only that count is produced and sg is null. Otherwise the first
            // group, in endpoint order, whose outgoing edges contain every cut edge is grown by
            // GetAllConnectedMCs into its whole connected region, and sg is that region's
            // Subgraph, or null if no group qualifies.
            int numSgs = 0;
            int nedgs = mg.graphEdges.Count;
            List<ModelGraphNode> ns = new List<ModelGraphNode>();

            int nodenum;

            // Here true marks an edge the walk may use and false marks a cut edge. Every cut edge
            // must be in mg.graphEdges, because its IndexOf position is used directly.
            bool[] isVisited = new bool[nedgs];
            for (int i = 0; i < nedgs; i++) isVisited[i] = true;

            for (int i = 0; i < edges.Count; i++)
            {
                ModelGraphNode n1 = edges[i].conntectingNodes[0];
                ModelGraphNode n2 = edges[i].conntectingNodes[1];

                int index = mg.graphEdges.IndexOf(edges[i]);
                isVisited[index] = false;

                if (!ns.Contains(n1))
                    ns.Add(n1);
                if (!ns.Contains(n2))
                    ns.Add(n2);
            }

            nodenum = ns.Count;
            bool[,] cnn = new bool[nodenum, nodenum];

            List<bool> isCylinder = new List<bool>();

            // reached is indexed by nodeIdx but sized by mg.meshComponents.Count, so every node's
            // nodeIdx must be below that count.
            int mcsize = mg.meshComponents.Count;

            bool[,] mc_adj = new bool[mcsize, mcsize];
            // Breadth-first walk from each endpoint over non-cut edges; reached[x] ends true for
            // every node x the walk reaches. The start node is marked only if the walk comes back
            // to it.
            for (int i = 0; i < nodenum; i++)
            {
                bool[] reached = new bool[mcsize];
                for (int j = 0; j < mg.meshComponents.Count; j++)
                    reached[j] = false;

                List<ModelGraphNode> traverseModelGraphNodes = new List<ModelGraphNode>();
                traverseModelGraphNodes.Add(ns[i]);

                while (traverseModelGraphNodes.Count > 0)
                {
                    ModelGraphNode n = traverseModelGraphNodes[0];
                    traverseModelGraphNodes.RemoveAt(0);
                    foreach (ModelGraphEdge ed in n.edges)
                    {
                        ModelGraphEdge adjEdge = ed;

                        ModelGraphNode closeMcN = null;

                        if (adjEdge.conntectingNodes[0] == n)
                            closeMcN = adjEdge.conntectingNodes[1];
                        else
                            closeMcN = adjEdge.conntectingNodes[0];


                        int index = mg.graphEdges.IndexOf(adjEdge);
                        if (!reached[closeMcN.nodeIdx] && isVisited[index])
                        {
                            traverseModelGraphNodes.Add(closeMcN);
                            reached[closeMcN.nodeIdx] = true;
                        }
                    }

                }

                // cnn[i, j] says whether endpoint j can be reached from endpoint i without
                // crossing a cut edge.
                cnn[i, i] = true;
                for (int j = 0; j < nodenum; j++)
                    cnn[i, j] = reached[ns[j].nodeIdx];

                for (int j = 0; j < mcsize; j++)
                    mc_adj[i, j] = reached[j];
            }


            List<ModelGraphNode> connectingNodes;

            bool[] visitedN = new bool[nodenum];
            for (int j = 0; j < nodenum; j++)
                visitedN[j] = false;

            List<List<ModelGraphNode>> conncomponets = new List<List<ModelGraphNode>>();

            // Group the endpoints: each group is a seed endpoint plus every still unassigned
            // endpoint that cnn marks as reachable from that seed. Example: in the cycle
            // A-B-C-D-A, cutting A-B and C-D leaves A connected to D and B connected to C, giving
            // the two groups {A, D} and {B, C}.
            for (int i = 0; i < nodenum; i++)
            {

                if (visitedN[i]) continue;

                visitedN[i] = true;
                connectingNodes = new List<ModelGraphNode>();
                connectingNodes.Add(ns[i]);

                List<ModelGraphNode> traversing = new List<ModelGraphNode>();
                traversing.Add(ns[i]);

                while (traversing.Count > 0)
                {
                    ModelGraphNode vn = traversing[0];
                    traversing.RemoveAt(0);

                    for (int j = 0; j < nodenum; j++)
                            if (!visitedN[j] && cnn[i, j])
                            {
                                visitedN[j] = true;
                                connectingNodes.Add(ns[j]);
                                traversing.Add(ns[j]);
                            }
                }
                conncomponets.Add(connectingNodes);
            }
            numSgs = conncomponets.Count;

            if (tag == 0)
            {
                sg = null;
                return numSgs;
            }

            List<Subgraph> sgs = new List<Subgraph>();
            int selected_idx = -1;

            // A group qualifies only when every cut edge is among the edges GetOutgoingEdges
            // returns for it.
            for (int i = 0; i < numSgs; i++)
            {
                List<ModelGraphEdge> ogedges = mg.GetOutgoingEdges(conncomponets[i]);

                //here we do not have outgoing edges that are op edges. 
                bool valid_subgraph = true;

                List<ModelGraphEdge> opedges = new List<ModelGraphEdge>();

                int j;

                for (j = 0; j < ogedges.Count; j++)
                {
                    opedges.Add(ogedges[j]);
                }


                foreach(ModelGraphEdge e in edges)
                {
                        if (!opedges.Contains(e))
                        {
                            valid_subgraph = false;
                            break;
                        }
                }

                if (!valid_subgraph) continue;

                List<ModelGraphEdge> icedges = mg.GetIngoingEdges(conncomponets[i]);
                Subgraph sgol = new Subgraph(mg.graphIndex, conncomponets[i], ogedges, icedges);

                sgs.Add(sgol);
                selected_idx = i;
            }

            // Only the first qualifying group is used. The group holds only cut endpoints, so
            // GetAllConnectedMCs extends it to everything connected to it without crossing a cut
            // edge before the Subgraph is rebuilt.
            if (sgs.Count > 0)
            {
                sg = sgs[0];
                List<ModelGraphNode> addcomponents = this.GetAllConnectedMCs(mg, edges, sg.nodeSets);

                List<ModelGraphEdge> ogedges = mg.GetOutgoingEdges(addcomponents);

                List<ModelGraphEdge> icedges = mg.GetIngoingEdges(addcomponents);

                sg = new Subgraph(mg.graphIndex, addcomponents, ogedges, icedges);
            }
            else
                sg = null;

            return numSgs;

        }

        //including add the other mesh components that are also connected.
        public List<ModelGraphNode> GetAllConnectedMCs(ModelGraph mg, List<ModelGraphEdge> edges, List<ModelGraphNode> Mcs)
        {
            // Grows the node list Mcs across every edge not in edges until a full pass over
            // mg.graphNodes adds nothing, then returns the grown list. A node joins when one of
            // its own edges outside the cut has exactly one end already in the list, which for its
            // own edge means the other end. Mcs itself is not changed, because its nodes are
            // copied into a new list first.
            List<ModelGraphNode> visited = new List<ModelGraphNode>();

            visited.AddRange(Mcs);
            int count = 0;

            while (true)
            {

                count = 0;

                foreach (ModelGraphNode n in mg.graphNodes)
                {
                    if (visited.Contains(n))
                        continue;

                    bool found = false;

                    if (n.edges == null) continue;


                    foreach (var e in n.edges)
                    {
                        ModelGraphEdge adjEdge = e;

                        if (edges.Contains(adjEdge)) continue;

                        ModelGraphNode mc1 = adjEdge.conntectingNodes[0];
                        ModelGraphNode mc2 = adjEdge.conntectingNodes[1];
                        if ((visited.Contains(mc1) && !visited.Contains(mc2))
                            || (visited.Contains(mc2) && !visited.Contains(mc1)))
                        {
                            found = true;
                            break;
                        }

                    }

                    if (found)
                    {
                        visited.Add(n);
                        count++;
                    }



                }

                if (count == 0) break;


            }
            return visited;
        }

        /// <summary>
        /// Turns the stored cut pairs of one graph into in-model replaceable subgraphs.
        /// mg.equCutpairs is read as consecutive pairs (i, i + 1), the two cuts that bound one
        /// region. A pair is dropped when its first cut has fewer than two edges or when ISACut
        /// finds no region bounded by both cuts together. Each kept region gets an orientation, its
        /// two cuts ordered as connEdges1 and connEdges2, and the inside endpoint of each cut edge
        /// in connNodes1 and connNodes2.
        /// </summary>
        public void CollectSubgraphs(int graphIDx)
        {
            //find the equal cuts.
            //allocating cut pair, avoiding two cut pairs confront each other.
            ModelGraph mg = this.kidModelGraphs[graphIDx];
            mg.inModelReplaceableSubgraphs = new List<Subgraph>();

            List<List<ModelGraphNode>> sameSubGraphs = new List<List<ModelGraphNode>>();


            for (int i = 0; i < mg.equCutpairs.Count; i += 2)
            {

                // Removing both entries and stepping i back by 2 makes the loop's i += 2 land on
                // the same index, which now holds the next pair.
                if (mg.equCutpairs[i].Count < 2)
                {
                    mg.equCutpairs.RemoveAt(i + 1);
                    mg.equCutpairs.RemoveAt(i);
                    i -= 2;
                    continue;
                }

                List<ModelGraphEdge> cutcandidate = new List<ModelGraphEdge>();

                cutcandidate.AddRange(mg.equCutpairs[i]);

                cutcandidate.AddRange(mg.equCutpairs[i + 1]);
                Subgraph sg;
                // Both cuts are passed as one edge set, so the region found must have all of their
                // edges among its outgoing edges.
                this.ISACut(mg, cutcandidate, 1, out sg);
                if (sg == null)
                {
                    mg.equCutpairs.RemoveAt(i + 1);
                    mg.equCutpairs.RemoveAt(i);
                    i -= 2;
                    continue;
                }
       
                // The orientation comes from the spread of the first cut's edge positions,
                // measured from its first edge. Example: edges at (0, 5) and (4, 5) give xdiff 4
                // and ydiff 0, so isvertical is set. A one-edge cut cannot reach this point,
                // because such pairs were dropped above.
                double xdiff = double.MinValue;
                double ydiff = double.MinValue;


                ModelGraphEdge e1 = mg.equCutpairs[i][0];

                for (int k = 1; k < mg.equCutpairs[i].Count; k++)
                {
                    ModelGraphEdge e2 = mg.equCutpairs[i][k];

                    xdiff = Math.Max(xdiff, Math.Abs(e2.pos.x - e1.pos.x));
                    ydiff = Math.Max(ydiff, Math.Abs(e2.pos.y - e1.pos.y));
                }

                if (xdiff > ydiff) sg.isvertical = true;



                //left cut pair, bottom cut pair


                if (sg.isvertical)
                {
                    // connEdges1 gets the cut whose first edge has the smaller y when isvertical
                    // is set, and the smaller x otherwise. Example: first edges at y = 5 and y = 1
                    // put the second cut in connEdges1.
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

                // For each cut edge the endpoint that lies in sg.nodeSets is recorded, so
                // connNodes1[k] pairs with connEdges1[k]. An edge with both ends or neither end in
                // the region prints a message and ends that loop, which leaves the node list
                // shorter than the edge list.
                sg.connNodes1 = new List<ModelGraphNode>();
                sg.connNodes2 = new List<ModelGraphNode>();
                foreach (ModelGraphEdge ce in sg.connEdges1)
                {
                    ModelGraphEdge adjE = ce;


                    ModelGraphNode mc1 = adjE.conntectingNodes[0];
                    ModelGraphNode mc2 = adjE.conntectingNodes[1];

                    int index1 = sg.nodeSets.IndexOf(mc1);
                    int index2 = sg.nodeSets.IndexOf(mc2);

                    if (index1 == -1 && index2 == -1 || index1 != -1 && index2 != -1)
                    {
                        Program.OutputText("Wrong!", true);
                        break;
                    }

                    if (index1 != -1)
                        sg.connNodes1.Add(mc1);
                    else if (index2 != -1)
                        sg.connNodes1.Add(mc2);
                }



                foreach (ModelGraphEdge ce in sg.connEdges2)
                {
                    ModelGraphEdge adjE = ce;


                    ModelGraphNode mc1 = adjE.conntectingNodes[0];
                    ModelGraphNode mc2 = adjE.conntectingNodes[1];

                    int index1 = sg.nodeSets.IndexOf(mc1);
                    int index2 = sg.nodeSets.IndexOf(mc2);

                    if (index1 == -1 && index2 == -1 || index1 != -1 && index2 != -1)
                    {
                        Program.OutputText("Wrong!", true);
                        break;
                    }

                    if (index1 != -1)
                        sg.connNodes2.Add(mc1);
                    else if (index2 != -1)
                        sg.connNodes2.Add(mc2);
                }
                sameSubGraphs.Add(sg.nodeSets);
            }



            // sgs and sameSubGraphs are local and index-aligned with inModelReplaceableSubgraphs;
            // the loops below prune both in step.
            List<Subgraph> sgs = new List<Subgraph>();

            foreach (Subgraph sg in mg.inModelReplaceableSubgraphs)
            {
                Subgraph visitedsg = sg;
                sgs.Add(visitedsg);
            }


            //for BH 
            for (int i = 0; i < sameSubGraphs.Count - 1; i++)
            {
                // For each pair where one region's node set contains the other's, the larger
                // region is removed from both local lists and the smaller one kept. Example: {A,
                // B, C} at i and {A, B} at j remove i, {A, B} at i and {A, B, C} at j remove j,
                // and equal sets at i and j remove j.
                bool finish1 = false;
                bool finish2 = false;
                for (int j = i + 1; j < sameSubGraphs.Count; j++)
                {
                    if (sameSubGraphs[i].Count > sameSubGraphs[j].Count)
                    {
                        finish1 = true;
                        foreach (ModelGraphNode n in sameSubGraphs[j])
                        {
                            ModelGraphNode mn = n;

                            if (!sameSubGraphs[i].Contains(mn))
                            {
                                finish1 = false;
                                break;
                            }

                        }

                        if (finish1)
                        {
                            // After removing i, i is stepped back and the j loop ends through
                            // finish1, so the outer loop resumes at the entry that moved into slot
                            // i.
                            sameSubGraphs.RemoveAt(i);
                            sgs.RemoveAt(i);
                            i--;
                        }


                    }
                    else
                    {
                        foreach (ModelGraphNode n in sameSubGraphs[i])
                        {
                            ModelGraphNode mn = n;

                            finish2 = true;

                            if (!sameSubGraphs[j].Contains(mn))
                            {

                                finish2 = false;
                                break;
                            }
                        }

                        if (finish2)
                        {
                            sameSubGraphs.RemoveAt(j);
                            sgs.RemoveAt(j);
                            j--;
                        }


                    }
                    if (finish1)
                        break;
                }


            }

        }

        /// <summary>
        /// For each in-model replaceable subgraph, computes its size, a movement limit and the
        /// average gap to its neighbours across each cut. It works along x (axis 0), or along y
        /// (axis 1) when isvertical is set. It needs connEdges1 and connEdges2 from
        /// CollectSubgraphs.
        /// </summary>
        public void Calspaces(ModelGraph mg)
        {
 
            foreach (Subgraph sg in mg.inModelReplaceableSubgraphs)
            {
                int axis = 0;
                if (sg.isvertical)
                    axis = 1;

                Vector3d min = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
                Vector3d max = new Vector3d(double.MinValue, double.MinValue, double.MinValue);

                double miny = 0;
                double maxy = 0;
                Vector3d minb = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
                Vector3d maxb = new Vector3d(double.MinValue, double.MinValue, double.MinValue);



                // min and max bound the mesh components of all nodes, while minb and maxb bound
                // only nodes of type below 8.
                foreach (ModelGraphNode n in sg.nodeSets)
                {
                    min = Vector3d.Min(min, n.meshComponent.MinCoord());
                    max = Vector3d.Max(max, n.meshComponent.MaxCoord());

                    miny += n.meshComponent.MinCoord()[axis];
                    maxy += n.meshComponent.MaxCoord()[axis];

                    if (n.nodeType < 8)
                    {
                        minb = Vector3d.Min(minb, n.meshComponent.MinCoord());
                        maxb = Vector3d.Max(maxb, n.meshComponent.MaxCoord());
                    }
                }
                sg.widheig[0] = max.x - min.x;
                sg.widheig[1] = max.y - min.y;

                // widheig holds the width and height of the box over nodes of type below 8.
                sg.widheig[0] = maxb.x - minb.x;
                sg.widheig[1] = maxb.y - minb.y;


                // moveLimit holds the upper x and y corner of the box over all nodes.
                sg.moveLimit[1] = max.y;
                sg.moveLimit[0] = max.x;

                double diff1 = 0;
                double diff2 = 0;
              
                // For each cut edge, d3 - d1 - d2 is the gap between the two end components along
                // the axis, and it is negative when their extents overlap. Example: extents [0, 2]
                // and [3, 6] give 6 - 2 - 3 = 1, while extents [0, 4] and [3, 6] give 6 - 4 - 3 =
                // -1.
                foreach (ModelGraphEdge e in sg.connEdges1)
                {
                    ModelGraphEdge ed = e;
                    ModelGraphNode n1 = ed.conntectingNodes[0];
                    ModelGraphNode n2 = ed.conntectingNodes[1];

                    double d1 = n1.meshComponent.MaxCoord()[axis] - n1.meshComponent.MinCoord()[axis];
                    double d2 = n2.meshComponent.MaxCoord()[axis] - n2.meshComponent.MinCoord()[axis];
                    double d3 = Math.Max(n1.meshComponent.MaxCoord()[axis], n2.meshComponent.MaxCoord()[axis])
                        - Math.Min(n1.meshComponent.MinCoord()[axis], n2.meshComponent.MinCoord()[axis]);

                    diff1 += (d3 - d1 - d2);
                }

                // Averaged over the cut's edges; an empty cut gives 0 / 0, which is NaN in double
                // arithmetic.
                diff1 /= (sg.connEdges1.Count);


                foreach (ModelGraphEdge e in sg.connEdges2)
                {
                    ModelGraphEdge ed = e;
                    ModelGraphNode n1 = ed.conntectingNodes[0];
                    ModelGraphNode n2 = ed.conntectingNodes[1];

                    double d1 = n1.meshComponent.MaxCoord()[axis] - n1.meshComponent.MinCoord()[axis];
                    double d2 = n2.meshComponent.MaxCoord()[axis] - n2.meshComponent.MinCoord()[axis];
                    double d3 = Math.Max(n1.meshComponent.MaxCoord()[axis], n2.meshComponent.MaxCoord()[axis])
                        - Math.Min(n1.meshComponent.MinCoord()[axis], n2.meshComponent.MinCoord()[axis]);

                    diff2 += (d3 - d1 - d2);
                }

                diff2 /= (sg.connEdges2.Count);

                // distToNeigs[0] belongs to connEdges1 and distToNeigs[1] to connEdges2.
                sg.distToNeigs[0] = diff1;
                sg.distToNeigs[1] = diff2;
            }
        }


        /// <summary>
        /// Enumerates small cuts of mg into sampleSubgraphs. Each edge starts a DFSCut, and
        /// duplicates with the same outgoing edges are removed. Each kept subgraph's outgoing edges
        /// are put in the order mg.OrderEdges gives, with connNodes and edgeNodes rebuilt to match.
        /// SearchReplaceableSubgraphs reads the result, and a_route is overwritten along the way.
        /// </summary>
        public void SampleCuts(ModelGraph mg)
        {
            sampleSubgraphs = new List<Subgraph>();

            foreach (var e in mg.graphEdges)
            {
                ModelGraphEdge edge = e;

                a_route = new List<ModelGraphEdge>();

                // All search flags are cleared for every start edge, because DFSCut marks edges
                // while it recurses.
                foreach (var ed in mg.graphEdges)
                    ed.visitedEdgeInSearch = false;

                // For PICTUREFRAME graphs only edges joining a node of type 9 to one of type 3 may
                // start a cut; DFSCut repeats the same filter for every extension.
                if ((int)mg.modelType == (int)ModelGraphType.PICTUREFRAME)
                {
                    List<int> tl = new List<int>();
                    tl.Add(edge.conntectingNodes[0].nodeType);
                    tl.Add(edge.conntectingNodes[1].nodeType);
                    if(!tl.Contains(9) || !tl.Contains(3))continue;
                }

                a_route.Add(edge);


                // Marking every edge up to the start edge's index bars lower-indexed edges from
                // this search, so a cut containing a lower-indexed edge is not grown from this
                // start. This treats edgeIdx as the position in graphEdges, which SetNodeIndex
                // establishes.
                for (int i = 0; i <= edge.edgeIdx; i++) mg.graphEdges[i].visitedEdgeInSearch = true;

                DFSCut(mg, edge);

            }

            //filter cut pairs
            for (int i = 0; i < sampleSubgraphs.Count - 1; i++)
            {
                // Later duplicates are removed and j is stepped back so that the entry shifted
                // into j is compared too. The comparison uses IsEqualCut, which ignores dummy
                // edges.
                for (int j = i + 1; j < sampleSubgraphs.Count; j++)
                {
                    if (this.IsEqualCut(sampleSubgraphs[i].outgoingEdges, sampleSubgraphs[j].outgoingEdges))
                    {
                        sampleSubgraphs.RemoveAt(j);
                        j--;
                        continue;
                    }
                }
            }


            for (int i = 0; i < sampleSubgraphs.Count; i++)
            {
                Subgraph sg = sampleSubgraphs[i];
                int nedges = sg.outgoingEdges.Count;
                List<ModelGraphEdge> orders;
                List<ModelGraphNode> ncs;
                mg.OrderEdges(sg.outgoingEdges, sg.connNodes, out orders, out ncs);
                sg.outgoingEdges = orders;
                sg.connNodes = ncs;
                sg.edgeNodes = new List<ModelGraphNode>();
                // edgeNodes[j] becomes the end of outgoingEdges[j] that is not connNodes[j].
                for (int j = 0; j < sg.outgoingEdges.Count; j++)
                {
                    ModelGraphEdge e = sg.outgoingEdges[j];
                    if (e.conntectingNodes[0] == sg.connNodes[j])
                        sg.edgeNodes.Add(e.conntectingNodes[1]);
                    else
                        sg.edgeNodes.Add(e.conntectingNodes[0]);
 
                }
            }

        }


        /// <summary>
        /// Depth-first growth of a_route from edge over adjEdges, recording cuts along the way. A
        /// route is evaluated when edge has no unvisited neighbour left, or when edge is adjacent
        /// to the route's first edge so that the route has closed. Evaluation keeps each part from
        /// HasAvalidSubgraph whose number of outgoing edges equals the route length and whose node
        /// count lies between 2 and half the graph. A closed route that still has unvisited
        /// neighbours keeps being extended.
        /// </summary>
        public void DFSCut(ModelGraph mg, ModelGraphEdge edge)
        {
            // Routes longer than numCutThresh (8) edges are abandoned, so recorded cuts have at
            // most 8 edges.
            if (a_route.Count > numCutThresh) return;

            List<ModelGraphEdge> aadjs = new List<ModelGraphEdge>();

            foreach (ModelGraphEdge e in edge.adjEdges)
            {
                if (!e.visitedEdgeInSearch)
                {
                    aadjs.Add(e);
                }
            }

            if (aadjs.Count == 0 || edge.adjEdges.Contains(a_route[0]))
            {
                List<Subgraph> subgraphs;
                int groups = HasAvalidSubgraph(mg, a_route, out subgraphs);
                if (groups > 1)
                {
                    for (int i = 0; i < subgraphs.Count; i++)
                    {
                        // Example: with 21 graph nodes, 21 / 2 is 10 in integer division, so kept
                        // parts have 2 to 9 nodes.
                        if (subgraphs[i].outgoingEdges.Count == a_route.Count && subgraphs[i].nodeSets.Count > 1 && subgraphs[i].nodeSets.Count < mg.graphNodes.Count / 2)
                        {
                           
                            sampleSubgraphs.Add(subgraphs[i]);
                        }

                    }
                }
                if (aadjs.Count == 0)
                return;
            }
           
            foreach (ModelGraphEdge e in aadjs)
            {
                if ((int)mg.modelType == (int)ModelGraphType.PICTUREFRAME)
                {
                    List<int> tl = new List<int>();
                    tl.Add(e.conntectingNodes[0].nodeType);
                    tl.Add(e.conntectingNodes[1].nodeType);
                    if (!tl.Contains(9) || !tl.Contains(3)) continue;
                }
                // Two edges that share more than one face are skipped. When they share exactly one
                // face, every still-unvisited edge of that face is marked, so the route cannot
                // pick another edge of that face later. These marks are recorded so they can be
                // undone.
                List<int> cycles = edge.cycleIndices.Intersect(e.cycleIndices).ToList(); // indices of the faces that both edge and e bound.
                if (cycles.Count() > 1) continue;   // volatile the prinicple of small face cycle.

                // to mark whether the current considered cycle has been visited.
                // if visited, then we can bypass them since we will come back.
                // If previous search in the other cycle is failed, it will be failed again on this cycle.
                // here we only prevent search inside on the same cycle
                List<int> visitedEdgesInCurrentCycle = new List<int>();

                if (cycles.Count() == 1)   // on the basis of cycles //flag the edges in the same cycle as visited.
                {

                    int cycleid = cycles[0];
                    foreach (ModelGraphEdge adjedge in mg.faceCycles[cycleid].edges)
                    {
                        if (adjedge.visitedEdgeInSearch) continue;
                        adjedge.visitedEdgeInSearch = true;
                        visitedEdgesInCurrentCycle.Add(adjedge.edgeIdx);
                    }

                }
                else
                {
                    // With no shared face, the candidate neighbours that belong to no face and
                    // whose trueAdjEdges flag is set are marked instead. The flag is read at the
                    // neighbour's position in edge.adjEdges, so trueAdjEdges must line up with
                    // adjEdges.
                    foreach (ModelGraphEdge n in aadjs)
                    {
                        ModelGraphEdge adjedge = n;
                        int index = edge.adjEdges.IndexOf(adjedge);
                        if (adjedge.cycleIndices.Count == 0 && edge.trueAdjEdges[index])
                        {
                            adjedge.visitedEdgeInSearch = true;
                            visitedEdgesInCurrentCycle.Add(adjedge.edgeIdx);
                        }
                    }
                }

                // Extend the route, recurse, then undo the route entry and every mark made for
                // this candidate, so sibling candidates see the same flags as before.
                a_route.Add(e);
                e.visitedEdgeInSearch = true;
                DFSCut(mg, e);
                e.visitedEdgeInSearch = false;
                a_route.Remove(e);

                for (int i = 0; i < visitedEdgesInCurrentCycle.Count; i++)
                    mg.graphEdges[visitedEdgesInCurrentCycle[i]].visitedEdgeInSearch = false;
            }
        }

        /// <summary>
        /// Looks for cuts made of all the edges of one endpoint-type class. For each class of a_mg
        /// edges (equal by IsEqualEdge) not handled yet, a_route takes every a edge of that class
        /// and b_route every equal edge of b_mg. When both routes split their graphs, each a part
        /// whose outgoing edges are exactly its route is paired with each such b part of the same
        /// first edge-node type. The complement of each part is stored right after as a second
        /// pair, so results come in the consecutive pairs that CollectSubgraphs reads.
        /// </summary>
        public void GetSymmetryCuts(ModelGraph a_mg, ModelGraph b_mg)
        {
            SetNodeIndex(a_mg);
            SetNodeIndex(b_mg);

            a_mg.equCutpairs = new List<List<ModelGraphEdge>>();
            b_mg.equCutpairs = new List<List<ModelGraphEdge>>();

            a_mg.equSubgraphs = new List<Subgraph>();
            b_mg.equSubgraphs = new List<Subgraph>();

            bool[] a_flag = new bool[a_mg.graphEdges.Count];
            bool[] b_flag = new bool[b_mg.graphEdges.Count];



            for (int i = 0; i < a_mg.graphEdges.Count; i++)
            {
                if (a_flag[i]) continue;

                ModelGraphEdge aedge = a_mg.graphEdges[i];

                a_route = new List<ModelGraphEdge>();

                a_route.Add(aedge);
                // Only later edges are added, because earlier edges of the same class were flagged
                // when their class was handled.
                for (int j = i + 1; j < a_mg.graphEdges.Count; j++)
                {
                    if (IsEqualEdge(a_mg.graphEdges[j], aedge))
                        a_route.Add(a_mg.graphEdges[j]);

                }

                b_route = new List<ModelGraphEdge>();

                for (int j = 0; j < b_mg.graphEdges.Count; j++)
                {
                    ModelGraphEdge bedge = b_mg.graphEdges[j];
                    if (IsEqualEdge(aedge, bedge))
                        b_route.Add(bedge);
                }


                List<Subgraph> a_subgraphs = null;
                List<Subgraph> b_subgraphs = null;

                int nseg1 = HasAvalidSubgraph(a_mg, a_route, out a_subgraphs);
                int nseg2 = HasAvalidSubgraph(b_mg, b_route, out b_subgraphs);

                // Every edge of both routes is flagged even when no cut results, so each class is
                // tried only once.
                foreach (ModelGraphEdge e in a_route)
                {
                    ModelGraphEdge ed = e;
                    a_flag[ed.edgeIdx] = true;
                }

                foreach (ModelGraphEdge e in b_route)
                {
                    ModelGraphEdge ed = e;
                    b_flag[ed.edgeIdx] = true;
                }

                if (nseg1 <= 1 || nseg2 <= 1)
                    continue;

                for (int i_sg1 = 0; i_sg1 < a_subgraphs.Count; i_sg1++)
                {
                    // A part qualifies only if its outgoing edges are exactly the route: the same
                    // count, with every route edge present.
                    if (a_subgraphs[i_sg1].outgoingEdges.Count != a_route.Count) continue;
                    bool match = true;
                    for (int i_c1 = 0; i_c1 < a_route.Count; i_c1++)
                    {
                        if (!a_subgraphs[i_sg1].outgoingEdges.Contains(a_route[i_c1]))
                        {
                            match = false;
                            break;
                        }
                    }
                    if (!match) continue;
                    int a_type = a_subgraphs[i_sg1].edgeNodes[0].nodeType;

                    for (int i_sg2 = 0; i_sg2 < b_subgraphs.Count; i_sg2++)
                    {
                        if (b_subgraphs[i_sg2].outgoingEdges.Count != b_route.Count) continue;
                        match = true;
                        for (int i_c1 = 0; i_c1 < b_route.Count; i_c1++)
                        {
                            if (!b_subgraphs[i_sg2].outgoingEdges.Contains(b_route[i_c1]))
                            {
                                match = false;
                                break;
                            }
                        }

                        if (!match) continue;
                        // A b part qualifies the same way and must also have the same first
                        // edge-node type as the a part.
                        if (b_subgraphs[i_sg2].edgeNodes[0].nodeType != a_type) continue;

                        a_mg.equSubgraphs.Add(a_subgraphs[i_sg1]);
                        b_mg.equSubgraphs.Add(b_subgraphs[i_sg2]);

                        a_mg.equCutpairs.Add(a_subgraphs[i_sg1].outgoingEdges);
                        b_mg.equCutpairs.Add(b_subgraphs[i_sg2].outgoingEdges);


                        // The complement holds every node outside the matched part and is rebuilt
                        // as a Subgraph with its own outgoing and ingoing edges.
                        Subgraph a_complementarysg = null, b_complementarysg = null;

                        List<ModelGraphNode> acn = new List<ModelGraphNode>(), bcn = new List<ModelGraphNode>();
                        foreach (ModelGraphNode n in a_mg.graphNodes)
                        {
                            ModelGraphNode mn = n;
                            if (!a_subgraphs[i_sg1].nodeSets.Contains(mn))
                                acn.Add(mn);
                        }
                        foreach (ModelGraphNode n in b_mg.graphNodes)
                        {
                            ModelGraphNode mn = n;
                            if (!b_subgraphs[i_sg2].nodeSets.Contains(mn))
                                bcn.Add(mn);
                        }

                        List<ModelGraphEdge> ogedges = a_mg.GetOutgoingEdges(acn);

                        List<ModelGraphEdge> icedges = a_mg.GetIngoingEdges(acn);


                        a_complementarysg = new Subgraph(a_mg.graphIndex, acn, ogedges, icedges);


                        ogedges = b_mg.GetOutgoingEdges(bcn);

                        icedges = b_mg.GetIngoingEdges(bcn);

                        b_complementarysg = new Subgraph(b_mg.graphIndex, bcn, ogedges, icedges);

                        a_mg.equSubgraphs.Add(a_complementarysg);
                        b_mg.equSubgraphs.Add(b_complementarysg);


                        a_mg.equCutpairs.Add(a_complementarysg.outgoingEdges);
                        b_mg.equCutpairs.Add(b_complementarysg.outgoingEdges);


                    }



                }
            }
        }
        /// <summary>
        /// Older search that adds temporary adjacency between edges up to maxdistanceOfdummyedges
        /// apart and runs DFSAnEdge_old across each such link; with distance 0 it runs
        /// SearchEqualCuts in its old mode instead. Each a edge is linked both ways to each edge in
        /// its ring, and each type-equal b edge to each type-equal edge in its own ring. Every
        /// type-equal pair of original neighbours then starts a search. All links are removed
        /// before moving on, and the results are filtered at the end.
        /// </summary>
        public void SearchReplaceableSubgraphs_old(ModelGraph a_mg, ModelGraph b_mg, int maxdistanceOfdummyedges)
        {
            SetNodeIndex(a_mg);
            SetNodeIndex(b_mg);

            a_mg.equCutpairs = new List<List<ModelGraphEdge>>();
            b_mg.equCutpairs = new List<List<ModelGraphEdge>>();

            a_mg.equSubgraphs = new List<Subgraph>();
            b_mg.equSubgraphs = new List<Subgraph>();

            if (maxdistanceOfdummyedges == 0)
            {
                SearchEqualCuts(a_mg, b_mg, true);
                return;
            }



            int a_idx, b_idx;

            for (int i = 0; i < a_mg.graphEdges.Count; i += 1)
            {
                ModelGraphEdge a_edge = a_mg.graphEdges[i];



                // The ring starts as the direct neighbours. Each round expands only the layer
                // added in the previous round (from idx2 to num), adding neighbours that are not
                // yet present and not direct neighbours of a_edge. Example: with distance 1 one
                // round adds edges two steps away, and with distance 2 a second round adds edges
                // three steps away. The direct neighbours are then removed from the front, leaving
                // only the farther edges.
                List<ModelGraphEdge> a_ring = new List<ModelGraphEdge>();

                a_idx = 0;


                int idx2 = 0;

                a_ring.AddRange(a_edge.adjEdges);

                int len = a_edge.adjEdges.Count;


                while (a_idx < maxdistanceOfdummyedges)
                {
                    int num = a_ring.Count;


                    for (int j = idx2; j < num; j++)
                    {

                        ModelGraphEdge e = a_ring[j];
                        foreach (var ce in e.adjEdges)
                        {
                            ModelGraphEdge adj_ce = ce;
                            if (!a_edge.adjEdges.Contains(adj_ce) && !a_ring.Contains(adj_ce))
                            {
                                a_ring.Add(adj_ce);
                            }
                        }
                    }
                    a_idx++;

                    idx2 = num;
                }

                for (int k = 0; k < len; k++)
                    a_ring.RemoveAt(0);



                int a_adj_num = a_ring.Count;




                for (int j = 0; j < a_adj_num; j++)
                {
                    ModelGraphEdge a_adjedge = a_ring[j];

                    // Snapshot of the original neighbours, taken before the temporary link is
                    // added, so the far end of the link is not used as a start.
                    List<ModelGraphEdge> addedNeig = new List<ModelGraphEdge>();

                    foreach (var e in a_edge.adjEdges)
                    {
                        ModelGraphEdge edge = e;
                        addedNeig.Add(edge);
                    }

                    // Temporary two-way link. trueAdjEdges gets true on the a side and false on
                    // the b side, each only when that list is in use, and the last entry is
                    // removed when the link is undone.
                    a_edge.adjEdges.Add(a_adjedge);
                    if (a_edge.trueAdjEdges != null && a_edge.trueAdjEdges.Count > 0)
                        a_edge.trueAdjEdges.Add(true);   //adding  neighbors with no edge inbetween.
                    a_adjedge.adjEdges.Add(a_edge);

                    for (b_idx = 0; b_idx < b_mg.graphEdges.Count; b_idx++)
                    {
                        ModelGraphEdge b_edge = b_mg.graphEdges[b_idx];
                        if (!IsEqualEdge(a_edge, b_edge)) continue;

                        List<ModelGraphEdge> b_ring = new List<ModelGraphEdge>();


                        a_idx = 0;


                        b_ring.AddRange(b_edge.adjEdges);

                        len = b_edge.adjEdges.Count;


                        idx2 = 0;


                        while (a_idx < maxdistanceOfdummyedges)
                        {
                            int num = b_ring.Count;


                            for (int j1 = idx2; j1 < num; j1++)
                            {

                                ModelGraphEdge e = b_ring[j1];
                                foreach (var ce in e.adjEdges)
                                {
                                    ModelGraphEdge adj_ce = ce;
                                    if (!b_edge.adjEdges.Contains(adj_ce) && !b_ring.Contains(adj_ce))
                                    {
                                        b_ring.Add(adj_ce);
                                    }
                                }

                            }
                            a_idx++;

                            idx2 = num;
                        }


                        for (int j1 = 0; j1 < len; j1++)
                            b_ring.RemoveAt(0);




                        int b_adj_num = b_ring.Count; ;



                        for (int j1 = 0; j1 < b_adj_num; j1++)
                        {
                            ModelGraphEdge b_adjedge = b_ring[j1];

                            if (!IsEqualEdge(a_adjedge, b_adjedge)) continue;

                            List<ModelGraphEdge> tmpNeig = new List<ModelGraphEdge>();
                            foreach (var e in b_edge.adjEdges)
                            {
                                ModelGraphEdge edge = e;
                                tmpNeig.Add(edge);
                            }


                            b_edge.adjEdges.Add(b_adjedge);
                            if (b_edge.trueAdjEdges != null && b_edge.trueAdjEdges.Count > 0) b_edge.trueAdjEdges.Add(false);   //adding  neighbors with no edge inbetween.
                            b_adjedge.adjEdges.Add(b_edge);

                            foreach (var ea in addedNeig)
                            {
                                ModelGraphEdge a_n = ea;
                                foreach (var eb in tmpNeig)
                                {
                                    ModelGraphEdge b_n = eb;
                                    if (IsEqualEdge(a_n, b_n))
                                    {
                                        // Each start resets both routes and all flags in both
                                        // graphs, then seeds the routes with the two neighbours.
                                        a_route = new List<ModelGraphEdge>();
                                        b_route = new List<ModelGraphEdge>();
                                        a_route.Add(a_n);
                                        b_route.Add(b_n);


                                        foreach (var e in a_mg.graphEdges) e.visitedEdgeInSearch = false;
                                        foreach (var e in b_mg.graphEdges) e.visitedEdgeInSearch = false;

                                        a_n.visitedEdgeInSearch = true;
                                        b_n.visitedEdgeInSearch = true;


                                        DFSAnEdge_old(a_mg, b_mg, a_n, b_n);
                                    }
                                }
                            }
                            // The b link is undone before the next b ring edge is tried, so links
                            // never accumulate.
                            b_edge.adjEdges.Remove(b_adjedge);
                            if (b_edge.trueAdjEdges != null && b_edge.trueAdjEdges.Count > 0)
                                b_edge.trueAdjEdges.RemoveAt(b_edge.trueAdjEdges.Count - 1);
                            b_adjedge.adjEdges.Remove(b_edge);
                        }

                    }
                    a_edge.adjEdges.Remove(a_adjedge);
                    if (a_edge.trueAdjEdges != null && a_edge.trueAdjEdges.Count > 0)
                        a_edge.trueAdjEdges.RemoveAt(a_edge.trueAdjEdges.Count - 1);
                    a_adjedge.adjEdges.Remove(a_edge);
                }




            }

            this.Filtersoultions(a_mg, b_mg);
        }

        /// <summary>
        /// Samples cuts in a_mg with SampleCuts. For each sampled part, DFSMatchedCut searches b_mg
        /// for a route whose edges match the part's outgoing edges one by one, starting from every
        /// b edge of the same type as the first. When maxdistanceOfdummyedges is positive, both
        /// graphs first get dummy edges from AddDummyEdgesBydistance. Results are filtered by
        /// Filtersoultions.
        /// </summary>
        public void SearchReplaceableSubgraphs(ModelGraph a_mg, ModelGraph b_mg, int maxdistanceOfdummyedges, bool isIterative)
        {
            this.SetNodeIndex(a_mg);
            this.SetNodeIndex(b_mg);

            a_route = new List<ModelGraphEdge>();
            b_route = new List<ModelGraphEdge>();

            a_mg.equCutpairs = new List<List<ModelGraphEdge>>();
            b_mg.equCutpairs = new List<List<ModelGraphEdge>>();

            a_mg.equSubgraphs = new List<Subgraph>();
            b_mg.equSubgraphs = new List<Subgraph>();



            List<List<ModelGraphEdge>> aCutPairs = new List<List<ModelGraphEdge>>();//easy to compare;



            if (maxdistanceOfdummyedges > 0)
                a_mg.AddDummyEdgesBydistance(maxdistanceOfdummyedges);
            if (maxdistanceOfdummyedges > 0)
                b_mg.AddDummyEdgesBydistance(maxdistanceOfdummyedges);

            // SampleCuts overwrites a_route and fills sampleSubgraphs, which the loop below reads.
            SampleCuts(a_mg);

            int nSubgraphs = sampleSubgraphs.Count;

            Subgraph sgol = null;
            for (int i = 0; i < nSubgraphs; i++)
            {
                sgol = sampleSubgraphs[i];

                int nedges = sgol.outgoingEdges.Count;

                foreach (ModelGraphEdge bedge in b_mg.graphEdges)
                {
                    //if in the same matching subgraph, i can not detect the equivalent cuts.
                    if (a_mg.graphIndex == b_mg.graphIndex && sgol.outgoingEdges[0].edgeIdx == bedge.edgeIdx)
                        continue;

                    // The match at position 0 is fixed here, and DFSMatchedCut starts at index 1.
                    if (!IsEqualEdge(sgol.outgoingEdges[0], bedge)) continue;

                    b_route = new List<ModelGraphEdge>();
                    b_route.Add(bedge);

                    // Only b_mg's flags are reset, because the a side is a fixed sampled part and
                    // only b edges are marked during the search.
                    foreach (ModelGraphEdge e in b_mg.graphEdges) e.visitedEdgeInSearch = false;

                    bedge.visitedEdgeInSearch = true;
                    this.DFSMatchedCut(a_mg, b_mg, sgol, 1, bedge, isIterative);
                }
            }


            Filtersoultions(a_mg, b_mg);
        }



        /// <summary>
        /// Removes every stored pair whose a part has more nodes than its b part; i steps back so
        /// the entry shifted into i is checked too.
        /// </summary>
        public void SelectExpandGraph(ModelGraph a_mg, ModelGraph b_mg)
        {
            for (int i = 0; i < a_mg.equSubgraphs.Count; i++)

            {

                //need design more advanced methods to pick up the graphs.
                //filter the repeat ones.
                if (a_mg.equSubgraphs[i].nodeSets.Count > b_mg.equSubgraphs[i].nodeSets.Count)
                {
                    Removesolution(a_mg, b_mg, i);
                    i--;
                }


            }

        }

        //assume that abdge i is in the and neigboring graph ID of b_mg
        public void SearchReplaceableSubgraphsWithLevel(ModelGraph a_mg, ModelGraph b_mg, bool useHeight)
        {
            // Searches pairs of matching cuts in which cut edges count as neighbours when they
            // bound a common face. It first replaces every edge's adjEdges in both graphs with the
            // edges sharing a face with it, which also changes those graphs for later searches.
            // DFSMatchedCutWithLevel then grows paired routes from every type-equal pair of start
            // edges. The pairs are de-duplicated and checked with HasAvalidSubgraph and
            // IsReplaceableSubgraph, and the stored results are filtered by cut size, level
            // direction, presence of level 0 and identical type counts.
            this.SetNodeIndex(a_mg);
            this.SetNodeIndex(b_mg);


            aEquCutPairs = new List<List<ModelGraphEdge>>();
            bEquCutPairs = new List<List<ModelGraphEdge>>();

            a_mg.equCutpairs = new List<List<ModelGraphEdge>>();
            b_mg.equCutpairs = new List<List<ModelGraphEdge>>();

            a_mg.equSubgraphs = new List<Subgraph>();
            b_mg.equSubgraphs = new List<Subgraph>();


            bool[] a_flag = new bool[a_mg.graphEdges.Count];
            bool[] b_flag = new bool[b_mg.graphEdges.Count];


            // Flags start true and are cleared for every edge on some face, so afterwards true
            // means the edge lies on no face.
            for (int e = 0; e < a_mg.graphEdges.Count; e++) a_flag[e] = true;
            for (int e = 0; e < b_mg.graphEdges.Count; e++) b_flag[e] = true;

            foreach (ModelGraphEdge e in a_mg.graphEdges)
            {

                e.adjEdges = new List<ModelGraphEdge>();
            }
            foreach (ModelGraphEdge e in b_mg.graphEdges) e.adjEdges = new List<ModelGraphEdge>();



            foreach (Face f in a_mg.faceCycles)
            {
                foreach (ModelGraphEdge e in f.edges)
                    a_flag[e.edgeIdx] = false;



                // Every two edges of one face become mutual neighbours.
                for (int i = 0; i < f.edges.Count - 1; i++)
                {

                    for (int j = i + 1; j < f.edges.Count; j++)
                    {
                        f.edges[i].adjEdges.Add(f.edges[j]);
                        f.edges[j].adjEdges.Add(f.edges[i]);
                    }
                }
            }

            foreach (Face f in b_mg.faceCycles)
            {
                foreach (ModelGraphEdge e in f.edges)
                    b_flag[e.edgeIdx] = false;


                for (int i = 0; i < f.edges.Count - 1; i++)
                {
                    for (int j = i + 1; j < f.edges.Count; j++)
                    {
                        f.edges[i].adjEdges.Add(f.edges[j]);
                        f.edges[j].adjEdges.Add(f.edges[i]);
                    }
                }
            }


            for (int i = 0; i < a_mg.graphEdges.Count; i++)
            {
                ModelGraphEdge aedge = a_mg.graphEdges[i];

                List<ModelGraphEdge> cutpair1 = new List<ModelGraphEdge>();
                cutpair1.Add(aedge);


                for (int j = 0; j < b_mg.graphEdges.Count; j++)
                {

                    ModelGraphEdge bedge = b_mg.graphEdges[j];


                    // When a_mg and b_mg are the same graph, an edge is not matched with itself.
                    if (a_mg.graphIndex == b_mg.graphIndex && aedge.edgeIdx == bedge.edgeIdx) continue;
                    if (!IsEqualEdge(aedge, bedge)) continue;

                    a_route = new List<ModelGraphEdge>();
                    b_route = new List<ModelGraphEdge>();


                    a_route.Add(aedge);
                    b_route.Add(bedge);
                    foreach (ModelGraphEdge e in a_mg.graphEdges) e.visitedEdgeInSearch = false;
                    foreach (ModelGraphEdge e in b_mg.graphEdges) e.visitedEdgeInSearch = false;

                    aedge.visitedEdgeInSearch = true;
                    bedge.visitedEdgeInSearch = true;
                    this.DFSMatchedCutWithLevel(a_mg, b_mg, aedge, bedge, useHeight);

                    List<ModelGraphEdge> cutpair2 = new List<ModelGraphEdge>();

                    cutpair2.Add(bedge);

                    // Edges on no face get no neighbours from the rebuild, so the search above
                    // cannot extend them; such a type-equal pair is stored here as a one-edge cut
                    // pair.
                    if (a_flag[i] && b_flag[j])
                    {
                        aEquCutPairs.Add(cutpair1);
                        bEquCutPairs.Add(cutpair2);
                    }
                }
            }


            // Two pairs are duplicates when both sides hold the same cuts, or when each side
            // equals the other pair's opposite side when compared by edgeIdx. The later entry is
            // removed and j steps back.
            for (int i = 0; i < aEquCutPairs.Count - 1; i++)
            {
                for (int j = i + 1; j < aEquCutPairs.Count; j++)
                {
                    //have already ordered.
                    bool equalcut_a = this.IsEqualCut(aEquCutPairs[i], aEquCutPairs[j]);
                    bool equalcut_b = this.IsEqualCut(bEquCutPairs[i], bEquCutPairs[j]);
                    if (equalcut_a && equalcut_b)
                    {
                        aEquCutPairs.RemoveAt(j);
                        bEquCutPairs.RemoveAt(j);
                        j--;
                        continue;
                    }
                    else
                    {
                        // cross matching
                        bool equalcut_a_cross = this.IsEqualCutPair(aEquCutPairs[i], bEquCutPairs[j]);
                        bool equalcut_b_cross = this.IsEqualCutPair(bEquCutPairs[i], aEquCutPairs[j]);
                        if (equalcut_a_cross && equalcut_b_cross)
                        {
                            aEquCutPairs.RemoveAt(j);
                            bEquCutPairs.RemoveAt(j);
                            j--;
                            continue;
                        }
                    }
                }
            }


            for (int i = 0; i < aEquCutPairs.Count; i++)
            {

                List<Subgraph> a_subgraphs = null;
                List<Subgraph> b_subgraphs = null;

                int nseg1 = HasAvalidSubgraph(a_mg, aEquCutPairs[i], out a_subgraphs);
                int nseg2 = HasAvalidSubgraph(b_mg, bEquCutPairs[i], out b_subgraphs);

                if (nseg1 > 1 && nseg2 > 1)
                {
                    // With exactly two parts on each side, the pair is skipped if any part has
                    // fewer than two nodes.
                    if (nseg1 == 2 && nseg2 == 2)
                    {
                        if (a_subgraphs[0].nodeSets.Count < 2 || b_subgraphs[0].nodeSets.Count < 2 || a_subgraphs[1].nodeSets.Count < 2 || b_subgraphs[1].nodeSets.Count < 2)
                        {


                            continue;
                        }
                    }

                    List<Subgraph> tmp_results = this.IsReplaceableSubgraph(a_mg, b_mg, a_subgraphs, b_subgraphs, aEquCutPairs[i].Count, false);//b_subgraphs, a_order control order the order of edges //here check whether the a_order matters.
                    if (tmp_results.Count > 0)
                    {
                        // IsReplaceableSubgraph returns matches as consecutive (a part, b part)
                        // entries, hence the step of 2.
                        for (int c = 0; c < tmp_results.Count; c += 2)

                        {

                            a_mg.equSubgraphs.Add(tmp_results[c]);
                            b_mg.equSubgraphs.Add(tmp_results[c + 1]);

                            a_mg.equCutpairs.Add(tmp_results[c].outgoingEdges);
                            b_mg.equCutpairs.Add(tmp_results[c + 1].outgoingEdges);
                        }
                    }
                }
                else
                {
                    // Pairs that do not cut both graphs are removed from the candidate lists, and
                    // i steps back to check the shifted entry.
                    aEquCutPairs.RemoveAt(i);
                    bEquCutPairs.RemoveAt(i);
                    i--;

                }
            }




            double len_ratio = 0.6;

            // Stored pairs are removed when they have too few cut edges, when either side has a
            // part with fewer than two nodes, when the level steps at the same cut position point
            // in opposite directions, or when level 0 is present on only one side.
            for (int i = 0; i < a_mg.equCutpairs.Count; i++)
            {
                bool filter = false;

                if (a_mg.equSubgraphs[i].outgoingEdges.Count < this.minmumCutedges || a_mg.equSubgraphs[i].nodeSets.Count < 2 || b_mg.equSubgraphs[i].nodeSets.Count < 2)
                    filter = true;


                if (!filter)
                {
                    for (int j = 0; j < a_mg.equSubgraphs[i].edgeNodes.Count; j++)
                    {
                        // Level step across cut position j on each side. Example: an a edge node
                        // at level 2 and conn node at level 1 give +1, b levels 0 and 1 give -1,
                        // and the product -1 removes the pair. A step of 0 on either side gives a
                        // product of 0 and passes.
                        int ll1 = a_mg.equSubgraphs[i].edgeNodes[j].level - a_mg.equSubgraphs[i].connNodes[j].level;
                        int ll2 = b_mg.equSubgraphs[i].edgeNodes[j].level - b_mg.equSubgraphs[i].connNodes[j].level;
                        if (ll1 * ll2 < 0)
                        {
                            filter = true;
                            break;
                        }
                    }

                }

                if (!filter)
                {
                    List<int> al = new List<int>();
                    List<int> bl = new List<int>();

                    for (int j = 0; j < a_mg.equSubgraphs[i].nodeSets.Count; j++)
                        al.Add(a_mg.equSubgraphs[i].nodeSets[j].level);

                    for (int j = 0; j < b_mg.equSubgraphs[i].nodeSets.Count; j++)
                        bl.Add(b_mg.equSubgraphs[i].nodeSets[j].level);


                    if ((al.Contains(0) && !(bl.Contains(0))) || (!al.Contains(0) && bl.Contains(0)))
                        filter = true;
                }

                if (filter)
                {
                    Removesolution(a_mg, b_mg, i);
                    i--;
                    continue;
                }



            }


            // Pairs whose two parts have the same node count and the same number of nodes of each
            // type are removed. Example: an a part with two type-1 nodes and one type-3 node,
            // paired with a b part of the same make-up, is removed. nodeType must be below
            // MAXNODETYPE to index the arrays.
            for (int i = 0; i < a_mg.equCutpairs.Count; i++)
            {
                int num = a_mg.equSubgraphs[i].nodeSets.Count;

                if (b_mg.equSubgraphs[i].nodeSets.Count != num) continue;

                int[] anum = new int[(int)MaxNumberNodeType.MAXNODETYPE];
                foreach (var n in a_mg.equSubgraphs[i].nodeSets)
                {
                    ModelGraphNode mn = n;

                    anum[mn.nodeType]++;

                }

                int[] bnum = new int[(int)MaxNumberNodeType.MAXNODETYPE];

                foreach (var n in b_mg.equSubgraphs[i].nodeSets)
                {
                    ModelGraphNode mn = n;

                    bnum[mn.nodeType]++;

                }

                int j = 0;
                for (; j < (int)MaxNumberNodeType.MAXNODETYPE; j++)
                {
                    if (anum[j] != bnum[j]) break;
                }

                //this is to filter some cuts with exact the same setting.
                if (j == (int)MaxNumberNodeType.MAXNODETYPE)
                {
                    Removesolution(a_mg, b_mg, i);
                    i--;
                }
            }
        }




        /// <summary>
        /// Runs a paired search from every pair of type-equal edges that are distinct objects,
        /// using DFSAnEdge_old when old is true and DFSAnEdge otherwise, then filters the stored
        /// results. It does not clear equCutpairs or equSubgraphs, so new results are added to what
        /// is already stored.
        /// </summary>
        public void SearchEqualCuts(ModelGraph a_mg, ModelGraph b_mg, bool old)
        {


            for (int i = 0; i < a_mg.graphEdges.Count; i++)
            {
                ModelGraphEdge aedge = a_mg.graphEdges[i];


                for (int j = 0; j < b_mg.graphEdges.Count; j++)
                {

                    ModelGraphEdge bedge = b_mg.graphEdges[j];


                    if (aedge == bedge) continue;
                    if (!IsEqualEdge(aedge, bedge))
                        continue;

                    a_route = new List<ModelGraphEdge>();
                    b_route = new List<ModelGraphEdge>();

                    a_route.Add(aedge);
                    b_route.Add(bedge);

                    foreach (ModelGraphEdge e in a_mg.graphEdges) e.visitedEdgeInSearch = false;
                    foreach (ModelGraphEdge e in b_mg.graphEdges) e.visitedEdgeInSearch = false;

                    aedge.visitedEdgeInSearch = true;
                    bedge.visitedEdgeInSearch = true;
                    if (old)
                        this.DFSAnEdge_old(a_mg, b_mg, aedge, bedge);
                    else
                        this.DFSAnEdge(a_mg, b_mg, aedge, bedge);
                }
            }

            Filtersoultions(a_mg, b_mg);

        }

        /// <summary>
        /// Prunes the parallel result lists in three passes. The first removes duplicates with the
        /// same cut on both sides, and the second removes pairs with small cuts or single-node
        /// parts. Except for TRIANGLEBRICKWALL graphs, the third removes pairs whose cut edges
        /// share inside or outside nodes in different patterns on the two sides. Every removal goes
        /// through Removesolution, so the four lists stay aligned.
        /// </summary>
        public void Filtersoultions(ModelGraph a_mg, ModelGraph b_mg)
        {
            for (int i = 0; i < a_mg.equCutpairs.Count - 1; i++)
            {
                for (int j = i + 1; j < a_mg.equCutpairs.Count; j++)
                {
                    bool equalcut_a = this.IsEqualCut(a_mg.equCutpairs[i], a_mg.equCutpairs[j]);
                    bool equalcut_b = this.IsEqualCut(b_mg.equCutpairs[i], b_mg.equCutpairs[j]);



                    // Of two duplicates, the one whose a part has fewer nodes is kept; on a tie
                    // the one whose b part has fewer nodes is kept, and on a full tie the earlier
                    // one. Example: a sizes 3 and 5 keep i, and equal a sizes with b sizes 6 and 4
                    // keep j.
                    if (equalcut_a && equalcut_b)
                    {
                        if (a_mg.equSubgraphs[i].nodeSets.Count < a_mg.equSubgraphs[j].nodeSets.Count)
                        {
                            Removesolution(a_mg, b_mg, j);
                            j--;
                        }
                        else if (a_mg.equSubgraphs[i].nodeSets.Count == a_mg.equSubgraphs[j].nodeSets.Count)
                        {
                            if (b_mg.equSubgraphs[i].nodeSets.Count <= b_mg.equSubgraphs[j].nodeSets.Count) //the node number of a_mg must be the same.
                            {
                                Removesolution(a_mg, b_mg, j);
                                j--;

                            }
                            else
                            {
                                // When i is removed, i steps back and the j loop ends, so the
                                // outer loop re-examines the entry that moved into slot i.
                                Removesolution(a_mg, b_mg, i);
                                i--;
                                break;
                            }
                        }
                        else
                        {
                            Removesolution(a_mg, b_mg, i);
                            i--;
                            break;
                        }

                    }
                }
            }

            //remove the ones that are small
            for (int i = 0; i < a_mg.equCutpairs.Count; )
            {
                // Cuts with fewer than minmumCutedges edges are removed for every model type, but
                // parts with fewer than two nodes are removed only for graphs that are not
                // BIRDHOUSE. The i-- and i++ together keep i in place after a removal.
                if (a_mg.equCutpairs[i].Count < this.minmumCutedges ||
                    (a_mg.modelType != (int) ModelGraphType.BIRDHOUSE 
                    && (a_mg.equSubgraphs[i].nodeSets.Count < 2 
                    || b_mg.equSubgraphs[i].nodeSets.Count < 2)))
                {
                    Removesolution(a_mg, b_mg, i);
                    i--;
                }
                i++;
            }
            
            //for CCC
            if (a_mg.modelType != (int)ModelGraphType.TRIANGLEBRICKWALL)
            {
                for (int i = 0; i < a_mg.equCutpairs.Count; i++)
                {
                    Subgraph a_sg = a_mg.equSubgraphs[i];
                    Subgraph b_sg = b_mg.equSubgraphs[i];

                    bool find = true;

                    for (int j = 0; j < a_sg.edgeNodes.Count - 1; j++)
                    {
                        for (int k = j + 1; k < a_sg.edgeNodes.Count; k++)
                        {

                            // The cut positions must share nodes in the same pattern on both
                            // sides. If positions j and k have the same conn node on one side but
                            // different ones on the other, or the same holds for edge nodes, the
                            // pair is removed. Example: a cut whose edges 0 and 1 both touch one
                            // node in a_sg but two different nodes in b_sg is removed.
                            if ((a_sg.connNodes[j] == a_sg.connNodes[k] && b_sg.connNodes[j] != b_sg.connNodes[k])
                                || (a_sg.edgeNodes[j] == a_sg.edgeNodes[k] && b_sg.edgeNodes[j] != b_sg.edgeNodes[k])
                                || (a_sg.connNodes[j] != a_sg.connNodes[k] && b_sg.connNodes[j] == b_sg.connNodes[k])
                                || (a_sg.edgeNodes[j] != a_sg.edgeNodes[k] && b_sg.edgeNodes[j] == b_sg.edgeNodes[k])
                                )
                            {
                                find = false;
                                break;
                            }



                        }
                        if (!find) break;
                    }

                    if (!find)
                    {
                        Removesolution(a_mg, b_mg, i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Removes index from all four parallel lists. Every pruning step uses this, so a_mg's
        /// entry k keeps matching b_mg's entry k.
        /// </summary>
        public void Removesolution(ModelGraph a_mg, ModelGraph b_mg, int index)
        {
            a_mg.equCutpairs.RemoveAt(index);
            a_mg.equSubgraphs.RemoveAt(index);

            b_mg.equCutpairs.RemoveAt(index);
            b_mg.equSubgraphs.RemoveAt(index);

        }
        /// <summary>
        /// Grows a_route and b_route in step. Each level takes the unvisited neighbours of the
        /// current a and b edges as candidates, and every a candidate is tried with every b
        /// candidate that matches it. The match uses IsEqualEdge, or IsEqualEdgeWithLevel relative
        /// to the current edges when useHeight is set. When either side has no candidate left, a
        /// route pair of at least minmumCutedges edges is copied into aEquCutPairs and
        /// bEquCutPairs.
        /// </summary>
        public void DFSMatchedCutWithLevel(ModelGraph a_mg, ModelGraph b_mg, ModelGraphEdge a_edge, ModelGraphEdge b_edge, bool useHeight)
        {
            List<ModelGraphEdge> a_adjedges = new List<ModelGraphEdge>();   // not visited neighbors
            List<ModelGraphEdge> b_adjedges = new List<ModelGraphEdge>();

            ModelGraphEdge e;


            // Candidates are marked as soon as they are collected, and this method never clears
            // the marks, so deeper calls and later branches never see these edges again. Only the
            // caller's reset before the next start pair clears them.
            foreach (var en in a_edge.adjEdges)
            {
                e = en;
                if (!e.visitedEdgeInSearch)
                {
                    a_adjedges.Add(e);
                    e.visitedEdgeInSearch = true;
                }

            }

            foreach (var en in b_edge.adjEdges)
            {
                e = en;
                if (!e.visitedEdgeInSearch)
                {
                    b_adjedges.Add(e);
                    e.visitedEdgeInSearch = true;
                }

            }


            if (a_adjedges.Count == 0 || b_adjedges.Count == 0)
            {
                if (a_route.Count < this.minmumCutedges || b_route.Count < this.minmumCutedges)
                    return;


                // Copies are stored because a_route and b_route keep changing as the search
                // backtracks.
                List<ModelGraphEdge> cutedge1 = new List<ModelGraphEdge>(a_route);

                List<ModelGraphEdge> cutedge2 = new List<ModelGraphEdge>(b_route);

                aEquCutPairs.Add(cutedge1);
                bEquCutPairs.Add(cutedge2);
                return;
            }



            foreach (var aen in a_adjedges)
            {
                ModelGraphEdge a_selected_adge = aen;

                a_route.Add(a_selected_adge);
                foreach (var ben in b_adjedges)
                {
                    ModelGraphEdge b_selected_adge = ben;
                    if ((!useHeight && IsEqualEdge(a_selected_adge, b_selected_adge)) || (useHeight && IsEqualEdgeWithLevel(a_selected_adge, b_selected_adge, a_edge, b_edge)))
                    {
                        b_route.Add(b_selected_adge);
                        this.DFSMatchedCutWithLevel(a_mg, b_mg, a_selected_adge, b_selected_adge, useHeight);
                        b_route.Remove(b_selected_adge);
                    }
                }

                a_route.Remove(a_selected_adge);

            }

        }



        //it is a post-processing stage to showcasing the problem.
        public void DFSAnEdge_old(ModelGraph a_mg, ModelGraph b_mg, ModelGraphEdge a_edge, ModelGraphEdge b_edge)
        {
            // Older paired search. It collects the unvisited neighbours of both current edges,
            // tests the routes directly as cuts at a leaf and stores matching parts, and clears
            // its marks on the way out. A leaf is reached when either side has no candidate or
            // a_route is longer than numCutThresh. For BIRDHOUSE graphs candidates are not marked
            // on collection. For BIRDHOUSE and model type 2, the current routes are also tested
            // after the children return, so cuts at inner steps are recorded too.
            List<ModelGraphEdge> a_adjedges = new List<ModelGraphEdge>();   // not visited neighbors
            List<ModelGraphEdge> b_adjedges = new List<ModelGraphEdge>();

            ModelGraphEdge e;


            foreach (var en in a_edge.adjEdges)
            {
                e = en;
                if (!e.visitedEdgeInSearch)
                {
                    a_adjedges.Add(e);
                    if (a_mg.modelType != (int)ModelGraphType.BIRDHOUSE)
                        e.visitedEdgeInSearch = true;

                }

            }

            foreach (var en in b_edge.adjEdges)
            {
                e = en;
                if (!e.visitedEdgeInSearch)
                {
                    b_adjedges.Add(e);

                    if (b_mg.modelType != (int)ModelGraphType.BIRDHOUSE)
                        e.visitedEdgeInSearch = true;
                }

            }



            if (a_adjedges.Count == 0 || b_adjedges.Count == 0 || a_route.Count > numCutThresh)
            {


                // Marks are cleared before evaluation, so returning from this leaf leaves the
                // flags as it found them.
                foreach (var en in a_adjedges)
                {
                    e = en;
                    e.visitedEdgeInSearch = false;

                }

                foreach (var en in b_adjedges)
                {
                    e = en;
                    e.visitedEdgeInSearch = false;

                }




                if (a_route.Count < minmumCutedges || b_route.Count < minmumCutedges)
                    return;


                List<Subgraph> a_subgraphs = null;
                List<Subgraph> b_subgraphs = null;

                int nseg1 = HasAvalidSubgraph(a_mg, a_route, out a_subgraphs);
                int nseg2 = HasAvalidSubgraph(b_mg, b_route, out b_subgraphs);

                //this is to avoid find the patterns for the dummy cuts
                if (nseg1 > 1 && nseg2 > 1)
                {
                    // For model types 2 and 9, route pairs that split both graphs into more than
                    // four parts are skipped.
                    if ((a_mg.modelType == 2 || a_mg.modelType == 9) && nseg1 > 4 && nseg2 > 4)
                        return;

                    List<Subgraph> tmp_results = this.IsReplaceableSubgraph(a_mg, b_mg, a_subgraphs, b_subgraphs, a_route.Count, false);//b_subgraphs, a_order control order the order of edges //here check whether the a_order matters.
                    if (tmp_results.Count > 0)
                    {
                        for (int c = 0; c < tmp_results.Count; c += 2)
                        {
                            // For TRIANGLEBRICKWALL graphs only parts whose cut is exactly the
                            // route length are kept.
                            if (a_mg.modelType == (int)ModelGraphType.TRIANGLEBRICKWALL && tmp_results[c].outgoingEdges.Count != a_route.Count)
                            {
                                continue;
                            }
                            a_mg.equSubgraphs.Add(tmp_results[c]);
                            b_mg.equSubgraphs.Add(tmp_results[c + 1]);

                            a_mg.equCutpairs.Add(tmp_results[c].outgoingEdges);
                            b_mg.equCutpairs.Add(tmp_results[c + 1].outgoingEdges);
                        }
                    }
                }

                return;
            }


            // Every a candidate is tried with every b candidate. The b edge is added and marked
            // before the type test and both are undone after it, so only type-equal pairs recurse.
            foreach (var aen in a_adjedges)
            {
                ModelGraphEdge aedge = aen;

                a_route.Add(aedge);
                aedge.visitedEdgeInSearch = true;
                // b_route is restored from last feasible cut between a_edge and b_edge
                foreach (var ben in b_adjedges)
                {
                    ModelGraphEdge bedge = ben;

                    b_route.Add(bedge);
                    bedge.visitedEdgeInSearch = true;
                    if (IsEqualEdge(aedge, bedge))
                    {
                        this.DFSAnEdge_old(a_mg, b_mg, aedge, bedge);
                    }
                    bedge.visitedEdgeInSearch = false;
                    b_route.Remove(bedge);
                }
                a_route.Remove(aedge);
                aedge.visitedEdgeInSearch = false;
            }

            // Clearing the candidate marks here restores the flags for the caller's next branch.
            foreach (var en in a_adjedges)
            {
                e = en;
                e.visitedEdgeInSearch = false;
            }

            foreach (var en in b_adjedges)
            {
                e = en;
                e.visitedEdgeInSearch = false;
            }





            if (a_mg.modelType == (int)ModelGraphType.BIRDHOUSE || a_mg.modelType == 2)
            {
                List<Subgraph> a_subgraphs = null;
                List<Subgraph> b_subgraphs = null;

                int nseg1 = HasAvalidSubgraph(a_mg, a_route, out a_subgraphs);
                int nseg2 = HasAvalidSubgraph(b_mg, b_route, out b_subgraphs);

                if (nseg1 > 1 && nseg2 > 1)
                {
                    List<Subgraph> tmp_results = this.IsReplaceableSubgraph(a_mg, b_mg, a_subgraphs, b_subgraphs, a_route.Count, false);
                    if (tmp_results.Count > 0)
                    {
                        for (int c = 0; c < tmp_results.Count; c += 2)
                        {

                            a_mg.equSubgraphs.Add(tmp_results[c]);
                            b_mg.equSubgraphs.Add(tmp_results[c + 1]);

                            a_mg.equCutpairs.Add(tmp_results[c].outgoingEdges);
                            b_mg.equCutpairs.Add(tmp_results[c + 1].outgoingEdges);
                        }
                    }
                }


            }



        }

        /// <summary>
        /// Paired depth-first cut search with face pruning. Routes grow through neighbours, a
        /// candidate that shares more than one face with the current edge is refused, and a
        /// candidate that shares exactly one face marks the rest of that face's edges for the
        /// deeper calls. A leaf is reached when either side has no unvisited neighbour. There,
        /// routes of at least minmumCutedges edges are tested as cuts, and matching parts whose cut
        /// equals the route length are stored.
        /// </summary>
        public void DFSAnEdge(ModelGraph a_mg, ModelGraph b_mg, ModelGraphEdge a_edge, ModelGraphEdge b_edge)
        {
            List<ModelGraphEdge> a_adjedges = new List<ModelGraphEdge>();   // not visited neighbors
            List<ModelGraphEdge> b_adjedges = new List<ModelGraphEdge>();

            ModelGraphEdge e;


            foreach (var en in a_edge.adjEdges)
            {
                e = en;
                if (!e.visitedEdgeInSearch)
                {
                    a_adjedges.Add(e);
                }

            }

            foreach (var en in b_edge.adjEdges)
            {
                e = en;
                if (!e.visitedEdgeInSearch)
                {
                    b_adjedges.Add(e);
                }
            }



            if (a_adjedges.Count == 0 || b_adjedges.Count == 0)
            {
                if (a_route.Count < minmumCutedges || b_route.Count < minmumCutedges)
                    return;


                List<Subgraph> a_subgraphs = null;
                List<Subgraph> b_subgraphs = null;

                int nseg1 = HasAvalidSubgraph(a_mg, a_route, out a_subgraphs);
                int nseg2 = HasAvalidSubgraph(b_mg, b_route, out b_subgraphs);

                //this is to avoid find the patterns for the dummy cuts
                if (nseg1 > 1 && nseg2 > 1)
                {
                    List<Subgraph> tmp_results = this.IsReplaceableSubgraph(a_mg, b_mg, a_subgraphs, b_subgraphs, a_route.Count, false);//b_subgraphs, a_order control order the order of edges //here check whether the a_order matters.
                    if (tmp_results.Count > 0)
                    {
                        for (int c = 0; c < tmp_results.Count; c += 2)
                        {
                            //for pivoting
                            if (tmp_results[c].outgoingEdges.Count != a_route.Count)
                                continue;

                            a_mg.equSubgraphs.Add(tmp_results[c]);
                            b_mg.equSubgraphs.Add(tmp_results[c + 1]);

                            a_mg.equCutpairs.Add(tmp_results[c].outgoingEdges);
                            b_mg.equCutpairs.Add(tmp_results[c + 1].outgoingEdges);
                        }
                    }
                }

                return;
            }




            List<int> commoncycles_a;
            List<int> changeEdges;

            foreach (var aen in a_adjedges)
            {
                ModelGraphEdge aedge = aen;

                commoncycles_a = a_edge.cycleIndices.Intersect(aedge.cycleIndices).ToList(); // indices of the faces that both edge and aedge bound.
                // On the a side, a candidate that shares more than one face with a_edge ends the
                // whole call, so later a candidates at this level are not tried; on the b side the
                // same case only skips that b candidate.
                if (commoncycles_a.Count() > 1) return;   // volatile the prinicple of small face cycle.

                a_route.Add(aedge);

                changeEdges = new List<int>();

                if (commoncycles_a.Count() == 1)   // if adding one edge causes only one face bounded, set the condition on that face.
                {
                    int cycleid = commoncycles_a[0];
                    foreach (ModelGraphEdge adjedge in a_mg.faceCycles[cycleid].edges)
                    {
                        if (adjedge.visitedEdgeInSearch) continue;
                        adjedge.visitedEdgeInSearch = true;
                        changeEdges.Add(adjedge.edgeIdx);
                    }
                    // adjedges in the current cycle are picked after the neighbors of this edge are pciked to prevent tracking back
                    // other cycles can be affected by this cycle, create thought: if the conditions in one cycle will influence other cycles

                }
                else
                {
                    //for face culling or increasing the speed/greedy method.
                    foreach (ModelGraphEdge n in a_adjedges)
                    {
                        // With no shared face, neighbours that lie on no face and whose
                        // trueAdjEdges entry is set are marked; trueAdjEdges[index] must line up
                        // with adjEdges[index].
                        ModelGraphEdge adjedge = n;
                        int index = a_edge.adjEdges.IndexOf(adjedge);
                        //find adjacent edges with no edge between.
                        if (adjedge.cycleIndices.Count == 0 && a_edge.trueAdjEdges[index])
                        {
                            adjedge.visitedEdgeInSearch = true;
                            changeEdges.Add(adjedge.edgeIdx);
                        }
                    }
                }

                foreach (var ben in b_adjedges)
                {
                    ModelGraphEdge bedge = ben;
                    if (IsEqualEdge(aedge, bedge))
                    {
                        commoncycles_a = b_edge.cycleIndices.Intersect(bedge.cycleIndices).ToList(); // indices of the faces that both edge and aedge bound.
                        if (commoncycles_a.Count() > 1) continue;   // volatile the prinicple of small face cycle.

                        List<int> changeEdges2 = new List<int>();

                        if (commoncycles_a.Count() == 1)   // if adding one edge causes only one face bounded, set the condition on that face.
                        {
                            int cycleid = commoncycles_a[0];
                            foreach (ModelGraphEdge adjedge in b_mg.faceCycles[cycleid].edges)
                            {
                                if (adjedge.visitedEdgeInSearch) continue;
                                adjedge.visitedEdgeInSearch = true;
                                changeEdges2.Add(adjedge.edgeIdx);
                            }
                            // adjedges in the current cycle are picked after the neighbors of this edge are pciked to prevent tracking back
                            // other cycles can be affected by this cycle, create thought: if the conditions in one cycle will influence other cycles

                        }
                        else
                        {
                            //for face culling or increasing the speed/greedy method.
                            foreach (ModelGraphEdge n in b_adjedges)
                            {
                                ModelGraphEdge adjedge = n;
                                int index = b_edge.adjEdges.IndexOf(adjedge);
                                //find adjacent edges with no edge between.
                                if (adjedge.cycleIndices.Count == 0 && b_edge.trueAdjEdges[index])
                                {
                                    adjedge.visitedEdgeInSearch = true;
                                    changeEdges2.Add(adjedge.edgeIdx);
                                }
                            }
                        }

                        // Recurse with the matched pair, then undo the b route entry and the b
                        // marks so the next b candidate starts from the same state. The a side is
                        // undone after all b candidates have been tried.
                        b_route.Add(bedge);
                        this.DFSAnEdge(a_mg, b_mg, aedge, bedge);
                        b_route.Remove(bedge);

                        for (int i = 0; i < changeEdges2.Count; i++)
                            b_mg.graphEdges[changeEdges2[i]].visitedEdgeInSearch = false;
                    }
                }




                a_route.Remove(aedge);

                for (int i = 0; i < changeEdges.Count; i++)
                    a_mg.graphEdges[changeEdges[i]].visitedEdgeInSearch = false;

            }





        }



        /// <summary>
        /// Searches b_mg for a route that matches the fixed outgoing edges of the sampled part aSG,
        /// one position at a time: index is the next position to match and b_route holds the
        /// matches so far. A b candidate must be an unvisited neighbour of b_edge, equal in types
        /// to aSG.outgoingEdges[index], and share at most one face with b_edge. It must also share
        /// nodes in the same pattern as aSG's cut so far and, unless isIterative is set, turn by a
        /// similar angle. A complete route is tested as a cut, and its matching parts are stored.
        /// </summary>
        public void DFSMatchedCut(ModelGraph a_mg, ModelGraph b_mg, Subgraph aSG, int index, ModelGraphEdge b_edge, bool isIterative)
        {


            List<ModelGraphEdge> b_adjedges = new List<ModelGraphEdge>();   // not visited neighbors

            foreach (var en in b_edge.adjEdges)
            {
                ModelGraphEdge e = en;
                if (!e.visitedEdgeInSearch)
                {
                    b_adjedges.Add(e);

                }


            }
            // Evaluation happens when every position is matched or when the search can go no
            // further; only a full-length route is tested.
            if (index >= aSG.outgoingEdges.Count || b_adjedges.Count == 0 || b_route.Count == aSG.outgoingEdges.Count)//maximal common sugraph
            {
                if (b_route.Count != aSG.outgoingEdges.Count)
                    return;

                List<Subgraph> e1l = new List<Subgraph>();

                List<Subgraph> e2l = null;

                e1l.Add(aSG);

                int nseg2 = HasAvalidSubgraph(b_mg, b_route, out e2l);


                if (nseg2 > 1)
                {
                    // a_order true keeps aSG's edge order as sampled, so the b parts are rotated
                    // to fit it.
                    List<Subgraph> tmp_results = this.IsReplaceableSubgraph(a_mg, b_mg, e1l, e2l, b_route.Count, true);
                    if (tmp_results.Count > 0)
                    {
                        for (int c = 0; c < tmp_results.Count; c += 2)
                        {

                            a_mg.equSubgraphs.Add(tmp_results[c]);
                            b_mg.equSubgraphs.Add(tmp_results[c + 1]);

                            a_mg.equCutpairs.Add(tmp_results[c].outgoingEdges);
                            b_mg.equCutpairs.Add(tmp_results[c + 1].outgoingEdges);
                        }
                    }
                }
                return;
            }
            ModelGraphEdge a_adjedge = aSG.outgoingEdges[index];

            foreach (var en in b_adjedges)
            {
                ModelGraphEdge b_adjedge = en;
                if (a_mg.graphIndex == b_mg.graphIndex && a_adjedge.edgeIdx == b_adjedge.edgeIdx) continue;

                if (!IsEqualEdge(a_adjedge, b_adjedge)) continue;


                List<int> commonCycles = b_edge.cycleIndices.Intersect(b_adjedge.cycleIndices).ToList();

                if (commonCycles.Count() > 1) continue;

                List<ModelGraphNode> cn1 = new List<ModelGraphNode>(), cn2 = new List<ModelGraphNode>();

                b_route.Add(b_adjedge);

                // For each matched position, cn2 gets the end of b_route[c] whose type equals that
                // of aSG.edgeNodes[c], and cn1 gets the other end, mirroring aSG.edgeNodes and
                // aSG.connNodes.
                for ( int c = 0; c < index + 1; c++)
                {
                    if (b_route[c].conntectingNodes[0].nodeType == aSG.edgeNodes[c].nodeType)
                    {
                        cn2.Add(b_route[c].conntectingNodes[0]);
                        cn1.Add(b_route[c].conntectingNodes[1]);
                    }
                    else
                    {
                        cn2.Add(b_route[c].conntectingNodes[1]);
                        cn1.Add(b_route[c].conntectingNodes[0]);
                    }
                }

                bool parallalballs = true;

                // Node sharing must agree: for every two positions, aSG's conn nodes are the same
                // exactly when cn1's are, and the same holds for edge nodes and cn2. Example: if
                // aSG's cut edges 0 and 1 leave from one edge node but b_route's edges 0 and 1
                // leave from two different nodes, the candidate is rejected.
                for (int c = 0; c < index; c++)
                    for (int i = c + 1; i < index + 1; i++)
                    {
                        if ((aSG.connNodes[c] == aSG.connNodes[i] && cn1[c] != cn1[i])
                            || (aSG.edgeNodes[c] == aSG.edgeNodes[i] && cn2[c] != cn2[i])
                            || (aSG.connNodes[c] != aSG.connNodes[i] && cn1[c] == cn1[i])
                            || (aSG.edgeNodes[c] != aSG.edgeNodes[i] && cn2[c] == cn2[i])
                            )
                        {
                            parallalballs = false;
                            break;
                        }
                        if (!parallalballs)
                            break;


                    }


                if (!parallalballs)
                {
                    b_route.Remove(b_adjedge);
                    continue;
                }

                // Compares, on each side, the cosine of the angle between the conn-to-edge-node
                // vectors at this position and at the previous one; a difference above 0.8 rejects
                // the candidate. Example: cosine 1.0 on a (parallel) against 0.0 on b
                // (perpendicular) differs by 1.0 and rejects, while 0.9 against 0.5 differs by 0.4
                // and passes. index is at least 1 here, so index - 1 is valid.
                if (!isIterative)
                {
                     Vector3d v1 = aSG.connNodes[index].meshComponent.boundingBox.center.pos - aSG.edgeNodes[index].meshComponent.boundingBox.center.pos;
                    Vector3d v2 = aSG.connNodes[index - 1].meshComponent.boundingBox.center.pos - aSG.edgeNodes[index - 1].meshComponent.boundingBox.center.pos;

                    double c1 = v1.Dot(v2) / (v1.Length() * v2.Length());

                    Vector3d v3 = cn1[index].meshComponent.boundingBox.center.pos - cn2[index].meshComponent.boundingBox.center.pos;
                    Vector3d v4 = cn1[index - 1].meshComponent.boundingBox.center.pos - cn2[index - 1].meshComponent.boundingBox.center.pos;

                    double c2 = v3.Dot(v4) / (v3.Length() * v4.Length());

                    double d1 = Math.Acos(c1);
                    double d2 = Math.Acos(c2);

                    double d3 = Math.Abs(c1 - c2);

                    if (d3 > 0.8) parallalballs = false;

                    if (!parallalballs)
                    {
                        b_route.Remove(b_adjedge);
                        continue;
                    }
                }

                List<int> changeEdges = new List<int>();

                if (commonCycles.Count() == 1)
                {
                    int cycleid = commonCycles[0];
                    foreach (ModelGraphEdge f_edge in b_mg.faceCycles[cycleid].edges)
                    {
                        if (!f_edge.visitedEdgeInSearch)
                        {
                            f_edge.visitedEdgeInSearch = true;
                            changeEdges.Add(f_edge.edgeIdx);
                        }
                    }

                }
                else
                {
                    //for face culling or increasing the speed/greedy method.
                    foreach (ModelGraphEdge n in b_adjedges)
                    {
                        ModelGraphEdge adjedge = n;

                        //find adjacent edges with no edge between.
                        int index1 = b_edge.adjEdges.IndexOf(adjedge);
                        if (adjedge.cycleIndices.Count == 0 && b_edge.trueAdjEdges[index1])
                        {
                            if (!adjedge.visitedEdgeInSearch)
                            {
                                adjedge.visitedEdgeInSearch = true;
                                changeEdges.Add(adjedge.edgeIdx);
                            }
                        }
                    }
                }


                b_adjedge.visitedEdgeInSearch = true;
                // The argument assigns index + 1 to index itself, so index-- after the call
                // restores it for the next candidate.
                this.DFSMatchedCut(a_mg, b_mg, aSG, index = index + 1, b_adjedge, isIterative);

                b_route.Remove(b_adjedge);
                b_adjedge.visitedEdgeInSearch = false;
                index--;

                for (int i = 0; i < changeEdges.Count; i++)
                    b_mg.graphEdges[changeEdges[i]].visitedEdgeInSearch = false;

            }


        }

        /// <summary>
        /// True when some edge in the list joins the same pair of node types as e, in either order,
        /// which is the same test IsEqualEdge applies.
        /// </summary>
        public bool IsExist(List<ModelGraphEdge> edges, ModelGraphEdge e)
        {
            bool exist = false;
            foreach (ModelGraphEdge e2 in edges)
            {
                if (e2.conntectingNodes[0].nodeType == e.conntectingNodes[0].nodeType && e2.conntectingNodes[1].nodeType == e.conntectingNodes[1].nodeType ||
                    e2.conntectingNodes[0].nodeType == e.conntectingNodes[1].nodeType && e2.conntectingNodes[1].nodeType == e.conntectingNodes[0].nodeType)
                {
                    exist = true;
                    break;
                }
            }
            return exist;
        }



        /// <summary>
        /// Numbers nodes and edges by their position in graphNodes and graphEdges. Many methods use
        /// nodeIdx and edgeIdx as array indices or look edges up again through
        /// mg.graphEdges[edgeIdx], so this must run after any change to those lists and before a
        /// search.
        /// </summary>
        public void SetNodeIndex(ModelGraph mg)
        {
            int index = 0;
            foreach (ModelGraphNode n in mg.graphNodes) n.nodeIdx = index++;
            int index2 = 0;
            foreach (ModelGraphEdge e in mg.graphEdges) e.edgeIdx = index2++;
        }

        //traverse the graph to check the Breath First Search is legal
        //if a subgraph's outgoing edges are same to edges, it is valid otherwise Is invalid. valid is return value
        //if it is valid, it returns subgragh1s
        public int HasAvalidSubgraph(ModelGraph mg, List<ModelGraphEdge> edges, out List<Subgraph> subgraphs)
        {
            // Tests whether removing the non-dummy edges of mg that are in edges splits mg, and
            // returns the parts. A part is a connected piece, over non-cut non-dummy edges, that
            // contains an endpoint of a cut edge. With fewer than two parts the count is returned
            // with an empty list. Otherwise each part becomes a Subgraph, and the result is 0 with
            // an empty list unless every cut edge appears among the parts' outgoing edges.
            // Example: in the cycle A-B-C-D-A, cutting A-B alone leaves one part and returns 1,
            // while cutting A-B and C-D gives the two parts {A, D} and {B, C}.
            int numSgs = 0;
            int nedgs = mg.graphEdges.Count;
            List<ModelGraphNode> ns = new List<ModelGraphNode>();

            int nodenum=0;

            bool[] isVisited = new bool[nedgs];

            // Here true means an edge the walk may cross; cut edges get false below.
            for (int i = 0; i < nedgs; i++) isVisited[i] = true;

            List<ModelGraphEdge> validEdges = new List<ModelGraphEdge>();


            for (int i = 0; i < mg.graphEdges.Count; i++)
            {
                //if don't belong to the set of edges, just skip it.
                if (!edges.Contains(mg.graphEdges[i]) || mg.graphEdges[i].isDummyEdge) continue;

                ModelGraphNode n1 = mg.graphEdges[i].conntectingNodes[0];
                ModelGraphNode n2 = mg.graphEdges[i].conntectingNodes[1];

                isVisited[i] = false;

                if (!ns.Contains(n1))
                    ns.Add(n1);

                if (!ns.Contains(n2))
                    ns.Add(n2);

                validEdges.Add(mg.graphEdges[i]);
            }

            nodenum = ns.Count;
            bool[,] cnn = new bool[nodenum, nodenum];

            List<bool> isCylinder = new List<bool>();

            int mcsize = mg.graphNodes.Count;

            bool[,] mc_adj = new bool[mcsize, mcsize];
            // Breadth-first walk from each cut endpoint. The mc_adj row at that endpoint's nodeIdx
            // records every node the walk reaches, while the rows of other nodes stay false.
            for (int i = 0; i < nodenum; i++)
            {
                bool[] reached = new bool[mcsize];
                for (int j = 0; j < mg.graphNodes.Count; j++)
                    reached[j] = false;

                List<ModelGraphNode> traverseModelGraphNodes = new List<ModelGraphNode>();
                traverseModelGraphNodes.Add(ns[i]);

                while (traverseModelGraphNodes.Count > 0)
                {
                    ModelGraphNode n = traverseModelGraphNodes[0];
                    traverseModelGraphNodes.RemoveAt(0);



                    foreach (ModelGraphEdge ed in n.edges)
                    {
                        ModelGraphEdge adjedge = ed;

                        int index = adjedge.edgeIdx;

                        // edges in the visited ring have not been visited yet.
                        if (isVisited[index]==false || adjedge.isDummyEdge) continue;

                        // if isvisited is false, this edge is within the edge list
                        ModelGraphNode closeN = null;
                        if (adjedge.conntectingNodes[0] == n)
                            closeN = adjedge.conntectingNodes[1];
                        else
                            closeN = adjedge.conntectingNodes[0];

                        if (!reached[closeN.nodeIdx])
                        {
                            traverseModelGraphNodes.Add(closeN);
                            reached[closeN.nodeIdx] = true;
                        }
                    }

                }

                cnn[i, i] = true;

                for (int j = 0; j < nodenum; j++)
                    cnn[i, j] = reached[ns[j].nodeIdx];
                for (int j = 0; j < mcsize; j++)
                    mc_adj[ns[i].nodeIdx, j] = reached[j];
            }


            List<ModelGraphNode> cluster = null; ;

            bool[] visitedN = new bool[mcsize];

            List<List<ModelGraphNode>> conncomponets = new List<List<ModelGraphNode>>();

            // Clusters start only at cut endpoints and grow through their mc_adj rows, so a
            // cluster is the seed plus everything it reaches. Other endpoints inside it are marked
            // and do not start clusters of their own. Components with no cut endpoint are not
            // returned.
            for (int i = 0; i < nodenum; i++)
            {
                int index = ns[i].nodeIdx;

                if (visitedN[index]) continue;

                visitedN[index] = true;
                cluster = new List<ModelGraphNode>();
                cluster.Add(ns[i]);

                List<ModelGraphNode> traversing = new List<ModelGraphNode>();
                traversing.Add(ns[i]);

                while (traversing.Count > 0)
                {
                    ModelGraphNode vn = traversing[0];
                    traversing.RemoveAt(0);

                    for (int j = 0; j < mcsize; j++)
                    {
                        if (!visitedN[j] && mc_adj[vn.nodeIdx, j])
                        {
                            visitedN[j] = true;
                            cluster.Add(mg.graphNodes[j]);
                            traversing.Add(mg.graphNodes[j]);
                        }
                    }
                }
                conncomponets.Add(cluster);
            }

            numSgs = conncomponets.Count;

            subgraphs = new List<Subgraph>();
            if (numSgs < 2) return numSgs;

            List<ModelGraphEdge> ogedges_total = new List<ModelGraphEdge>();

            for (int i = 0; i < numSgs; i++)
            {
                List<ModelGraphEdge> ogedges = mg.GetOutgoingEdges(conncomponets[i]);
                ogedges_total.AddRange(ogedges);
                List<ModelGraphEdge> icedges = mg.GetIngoingEdges(conncomponets[i]);
                Subgraph sgol = new Subgraph(mg.graphIndex, conncomponets[i], ogedges, icedges);
                subgraphs.Add(sgol);
         
            }

            // Every cut edge must be among the outgoing edges of some part; otherwise the route is
            // rejected with 0.
            bool valid_subgraph = true;
            
            foreach( var v in validEdges)
            {
                ModelGraphEdge e = v;
                if (!ogedges_total.Contains(e))
                {

                    valid_subgraph = false;
                    break;
                }
            }

            if (!valid_subgraph)
            {
                numSgs = 0;
                subgraphs = new List<Subgraph>();
            }
                


               
            return numSgs;
        }

        /// <summary>
        /// Set equality of two cuts by edge object, skipping dummy edges on both sides, so order
        /// and repeats do not matter. Example: [e1, e2, d] and [e2, e1] are equal when d is a dummy
        /// edge.
        /// </summary>
        public bool IsEqualCut(List<ModelGraphEdge> edges1, List<ModelGraphEdge> edges2)
        {
            // store tmp result
            bool b_equal = true;
            bool b1IncludeEdges2 = true;
            bool edges1IncludeB1 = true;

            foreach (var n in edges1)
            {
                ModelGraphEdge me = n;

                if (me.isDummyEdge) continue;
                if (!edges2.Contains(me))
                {
                    b1IncludeEdges2 = false;
                    break;
                }
            }

            foreach (var n in edges2)
            {
                ModelGraphEdge me = n;

                if (me.isDummyEdge) continue;
                if (!edges1.Contains(me))
                {
                    edges1IncludeB1 = false;
                    break;
                }
            }

            b_equal = (b1IncludeEdges2) && (edges1IncludeB1);
          
            return b_equal;
        }


        /// <summary>
        /// Same test as IsEqualCut, but on edgeIdx values and with dummy edges counted, so edges
        /// from two different graphs compare by position.
        /// </summary>
        public bool IsEqualCutPair(List<ModelGraphEdge> edges1, List<ModelGraphEdge> edges2)
        {
            // store tmp result
            bool b_equal = true;
            bool b1IncludeEdges2 = true;
            bool edges1IncludeB1 = true;



            List<int> a_cut_idices = new List<int>();
            List<int> b_cut_indices = new List<int>();

            foreach (var e in edges1)
            {
                ModelGraphEdge me = e;
                a_cut_idices.Add(me.edgeIdx);
            }

            foreach (var e in edges2)
            {
                ModelGraphEdge me = e;
                b_cut_indices.Add(me.edgeIdx);
            }

            for (int i = 0; i < a_cut_idices.Count; i++)
            {
                int u = a_cut_idices[i];
                if (!b_cut_indices.Contains(u))
                {
                    b1IncludeEdges2 = false;
                    break;
                }
            }


            for (int i = 0; i < b_cut_indices.Count; i++)
            {
                int u = b_cut_indices[i];
                if (!a_cut_idices.Contains(u))
                {
                    edges1IncludeB1 = false;
                    break;
                }
            }


            b_equal = (b1IncludeEdges2) && (edges1IncludeB1);

            return b_equal;
        }

        /// <summary>
        /// Tries every a part against every b part, both restricted to exactly edgeLength outgoing
        /// edges. Accepted pairs are returned as consecutive entries, the a part at an even
        /// position and its b part right after, and one part can appear in several pairs.
        /// IsMatchedSubgraph reorders the parts' lists in place, so each stored part keeps the
        /// order from its last test.
        /// </summary>
        public List<Subgraph> IsReplaceableSubgraph(ModelGraph a_mg, ModelGraph b_mg, List<Subgraph> a_sgs, List<Subgraph> b_sgs, int edgeLength, bool a_order)
        {
            List<Subgraph> results = new List<Subgraph>();
            for (int i = 0; i < a_sgs.Count; i++)
            {
                if (a_sgs[i].outgoingEdges.Count != edgeLength) continue;
                for (int j = 0; j < b_sgs.Count; j++)
                {
                    if (b_sgs[j].outgoingEdges.Count != edgeLength) continue;
                    bool tmpResult = this.IsMatchedSubgraph(a_mg, b_mg, a_sgs[i], b_sgs[j], a_order);
                    if (tmpResult)
                    {
                        results.Add(a_sgs[i]);
                        results.Add(b_sgs[j]);
                    }
                }
            }
            return results;
        }

        // a_order indicate whether the first subgraph goes over without changing its order 


        public bool IsMatchedSubgraph(ModelGraph a_mg, ModelGraph b_mg, Subgraph a_sg, Subgraph b_sg, bool a_order)
        {
            // Decides whether two parts match around their cuts, and rewrites b_sg's
            // outgoingEdges, connNodes and edgeNodes into the rotation that matches a_sg. With
            // more than two cut edges, the lists are first put into mg.OrderEdges order, a_sg's
            // only when a_order is false. Only cyclic shifts of b are tried, and a match needs
            // conn node type and edge node type to agree at every position.
            bool res;

            res = false;

            // The sizes must agree, and each side needs one conn node per outgoing edge.
            if (a_sg.connNodes.Count != b_sg.connNodes.Count ||
                a_sg.edgeNodes.Count != b_sg.edgeNodes.Count ||
                a_sg.outgoingEdges.Count != a_sg.connNodes.Count || b_sg.outgoingEdges.Count != b_sg.connNodes.Count
                ) return false;



            int nedges = a_sg.connNodes.Count;
            List<ModelGraphEdge> tmpIOEdges;
            List<ModelGraphNode> tmpNcNodes;


            //in model can be assessed so I can not rearange the subgraph order. 
            if (nedges > 2)
            {
                if (!a_order)
                {

                    a_mg.OrderEdges(a_sg.outgoingEdges, a_sg.connNodes, out tmpIOEdges, out tmpNcNodes);

                    a_sg.outgoingEdges = tmpIOEdges;
                    a_sg.connNodes = tmpNcNodes;

                    tmpIOEdges = null;
                    tmpNcNodes = null;
                }


                b_mg.OrderEdges(b_sg.outgoingEdges, b_sg.connNodes, out tmpIOEdges, out tmpNcNodes);
                b_sg.outgoingEdges = tmpIOEdges;
                b_sg.connNodes = tmpNcNodes;


            }

            //already ordered
            //update edgenodes
            if (!a_order)
            {
                // edgeNodes[i] is rebuilt as the end of outgoingEdges[i] that is not connNodes[i].
                a_sg.edgeNodes = new List<ModelGraphNode>();
                for (int i = 0; i < nedges; i++)
                {
                    ModelGraphEdge e = a_sg.outgoingEdges[i];
                    if (e.conntectingNodes[0] == a_sg.connNodes[i])
                        a_sg.edgeNodes.Add(e.conntectingNodes[1]);
                    else
                        a_sg.edgeNodes.Add(e.conntectingNodes[0]);
                }
            }

            //update b_sg edgenodes
            b_sg.edgeNodes = new List<ModelGraphNode>();
            for (int i = 0; i < nedges; i++)
            {
                ModelGraphEdge e = b_sg.outgoingEdges[i];
                if (e.conntectingNodes[0] == b_sg.connNodes[i])
                    b_sg.edgeNodes.Add(e.conntectingNodes[1]);
                else
                    b_sg.edgeNodes.Add(e.conntectingNodes[0]);
            }
            //find the first matched node pair, then 
            int startIdxOfB = 0;
            // Shifts of b are searched in increasing order from startIdxOfB. A shift j is tried
            // when b position j matches some a position by both types; a position i is then
            // compared with b position (j + i) % nedges. Example: a conn types [1, 2, 3] and b
            // conn types [3, 1, 2] with equal edge types: a[0] first matches b[1], and shift 1
            // compares 1-1, 2-2 and 3-3, so the match holds with startIdxOfB = 1.
            while (true)
            {
                res = false;
                int posFor1stFoundInB = -1;


                for (int i = 0; i < nedges; i++)
                {
                    for (int j = startIdxOfB; j < nedges; j++)
                    {
                        if (a_sg.connNodes[i].nodeType == b_sg.connNodes[j].nodeType &&
                            a_sg.edgeNodes[i].nodeType == b_sg.edgeNodes[j].nodeType)
                        {
                            posFor1stFoundInB = j;
                            break;
                        }
                    }
                    if (posFor1stFoundInB != -1) break;
                }

                if (posFor1stFoundInB == -1)
                    break;
                //find the second turn

                res = true;
                for (int i = 0; i < nedges; i++)
                {
                    if ((a_sg.connNodes[i % nedges].nodeType
                        != b_sg.connNodes[(posFor1stFoundInB + i) % nedges].nodeType) ||
                        (a_sg.edgeNodes[i % nedges].nodeType
                        != b_sg.edgeNodes[(posFor1stFoundInB + i) % nedges].nodeType))
                    {
                        res = false;
                        break;
                    }
                }

                startIdxOfB = posFor1stFoundInB;

                if (res == true) break;

                // A failed shift moves the search past it, and once every shift has been tried the
                // result stays false.
                startIdxOfB = posFor1stFoundInB + 1;

                if (startIdxOfB >= nedges) break;

            }

            if (!res) return false;


            List<ModelGraphEdge> tmpEdges = new List<ModelGraphEdge>();
            List<ModelGraphNode> tmpConNodes = new List<ModelGraphNode>();
            List<ModelGraphNode> tmpEdgeNodes = new List<ModelGraphNode>();


            // b's lists are rewritten starting at the matched shift. Here connNodes takes the end
            // outside b_sg.nodeSets and edgeNodes the end inside it, and an edge with neither end
            // in nodeSets is kept in outgoingEdges without node entries.
            for (int c = 0; c < b_sg.outgoingEdges.Count; c++)
            {
                ModelGraphEdge ed = b_sg.outgoingEdges[(startIdxOfB + c) % nedges];
                tmpEdges.Add(ed);

                if (b_sg.nodeSets.Contains(ed.conntectingNodes[0]))
                {
                    tmpConNodes.Add(ed.conntectingNodes[1]);
                    tmpEdgeNodes.Add(ed.conntectingNodes[0]);
                }
                else if (b_sg.nodeSets.Contains(ed.conntectingNodes[1]))
                {
                    tmpConNodes.Add(ed.conntectingNodes[0]);
                    tmpEdgeNodes.Add(ed.conntectingNodes[1]);
                }
            }

            b_sg.outgoingEdges = tmpEdges;
            b_sg.connNodes = tmpConNodes;
            b_sg.edgeNodes = tmpEdgeNodes;


            return res;
        }

        /// <summary>
        /// Equal when both edges join the same pair of node types in either order. Example: an edge
        /// between types 3 and 9 equals one between 9 and 3 but not one between 3 and 3.
        /// </summary>
        public bool IsEqualEdge(ModelGraphEdge e1, ModelGraphEdge e2)
        {
            bool result = false;
            if ((e1.conntectingNodes[0].nodeType == e2.conntectingNodes[0].nodeType && e1.conntectingNodes[1].nodeType == e2.conntectingNodes[1].nodeType) ||
                 (e1.conntectingNodes[0].nodeType == e2.conntectingNodes[1].nodeType && e1.conntectingNodes[1].nodeType == e2.conntectingNodes[0].nodeType))
                result = true;

            return result;
        }
        /// <summary>
        /// Like IsEqualEdge, but also requires the level step from the reference edge to be the
        /// same on both sides. Example: levels 3 and 2 on the a side and 5 and 4 on the b side both
        /// step by 1 and pass.
        /// </summary>
        public bool IsEqualEdgeWithLevel(ModelGraphEdge e1, ModelGraphEdge e2, ModelGraphEdge e10, ModelGraphEdge e20)
        {
            bool result = false;

            if (e1.level - e10.level != e2.level - e20.level)
                return false;


            if ((e1.conntectingNodes[0].nodeType == e2.conntectingNodes[0].nodeType && e1.conntectingNodes[1].nodeType == e2.conntectingNodes[1].nodeType) ||
                 (e1.conntectingNodes[0].nodeType == e2.conntectingNodes[1].nodeType && e1.conntectingNodes[1].nodeType == e2.conntectingNodes[0].nodeType))
                result = true;

            return result;
        }

    }
}
