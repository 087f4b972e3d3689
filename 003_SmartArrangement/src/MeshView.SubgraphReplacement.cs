/*
 * Swaps parts of the current model graph for matching subgraphs from the other model graphs in
 * graphGroup, and rescales the swapped-in parts to fit. FindBestReplace selects the replaceable
 * groups whose boundary touches a stretchable node, keeps one group per shared node, and picks in
 * each group the alternative whose length along the deformation axis is closest. It then calls
 * ReplaceASubgraph for each pick, re-registers the new nodes as replaceable subgraphs, and
 * rebuilds the derived data. ReplaceASubgraph clones the candidate's nodes and aligns them with a
 * box-to-box transform. It rewires the edges, fits the clones to the nodes they replace, deletes
 * the old nodes, reindexes, and refreshes the view. ScaleComponent scales mesh components, their
 * boxes and their contacts about a center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Tao.Platform.Windows;
using Tao.OpenGl;
using MyGeometry;
using MeshDecompositionAndRecomposition;
using Accord.Statistics.Distributions.Univariate;



namespace SmartArrangement
{
    /// <summary>
    /// OpenGL output window
    /// </summary>
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Find the best model for deformation instead of edge replacement
        /// </summary>
        /// <param name="deformDIR">Deformation Direction</param>
        public void FindBestReplace(int deformDIR)
        {
            // The parameter picks the list of stretchable nodes: 0 selects xStretchable, and any
            // other value selects yStretchable.
            List<ModelGraphNode> stretchable;
            if (deformDIR == 0)
                stretchable = xStretchable;
            else
                stretchable = yStretchable;

            // Kept parallel to replaceablesubgraphs: entry k is the index, in
            // modelGraph.dynamicReplaceableSubgraphs, of the group that replaceablesubgraphs[k]
            // came from.
            List<int> removedSubgraphGroupIdx = new List<int>();

            List<Subgraph> replaceablesubgraphs = new List<Subgraph>();
            // Entry 0 of each group is the subgraph now in the model; later entries are
            // alternatives. A group qualifies when at least one of its boundary nodes (connNodes,
            // matched to outgoingEdges by position) is stretchable.
            for (int i = 0; i < modelGraph.dynamicReplaceableSubgraphs.Count; i++)//for each replacable
            {
                Subgraph subgraph = modelGraph.dynamicReplaceableSubgraphs[i][0];
                int count = 0;
                for (int jj = 0; jj < subgraph.outgoingEdges.Count; jj++)
                {
                    if (stretchable.Contains(subgraph.connNodes[jj]))
                    {
                        count++;
                    }
                }
                if (count > 0)
                {
                    replaceablesubgraphs.Add(subgraph);
                    removedSubgraphGroupIdx.Add(i);
                }
            }


            // When one graph node lies in several selected subgraphs, only the largest of them is
            // kept. For example, a node in subgraphs 1 (4 nodes) and 3 (6 nodes) keeps 3. On a
            // tie, the first subgraph with the largest count wins.
            foreach (ModelGraphNode node in modelGraph.graphNodes)
            {
                ModelGraphNode graphnode = node;
                List<int> duplicatedSubgraph = new List<int>();
                for (int i = 0; i < replaceablesubgraphs.Count; i++)
                {
                    if (replaceablesubgraphs[i].nodeSets.Contains(graphnode))
                    {
                        duplicatedSubgraph.Add(i);
                    }
                }
                int maxSubgraph = -1;
                int maxNodes = 0;
                if (duplicatedSubgraph.Count > 1)
                {
                    for (int i = 0; i < duplicatedSubgraph.Count; i++)
                    {
                        if (replaceablesubgraphs[duplicatedSubgraph[i]].nodeSets.Count > maxNodes)
                        {
                            maxSubgraph = duplicatedSubgraph[i];
                            maxNodes = replaceablesubgraphs[maxSubgraph].nodeSets.Count;
                        }
                    }
                    // duplicatedSubgraph is in ascending order, so removing from the back keeps
                    // the lower indices still to be visited valid. Both lists lose the same entry
                    // so they stay aligned.
                    for (int i = duplicatedSubgraph.Count - 1; i >= 0; i--)
                    {
                        int subindex = duplicatedSubgraph[i];
                        if (subindex == maxSubgraph)
                            continue;
                        else
                        {
                            replaceablesubgraphs.RemoveAt(subindex);
                            removedSubgraphGroupIdx.RemoveAt(subindex);
                        }
                    }
                }
            }

            List<Subgraph> subgraphReplaces = new List<Subgraph>();
            List<double> scales = new List<double>();
            // Picks the axis across the deformation from the field deformDir (not the parameter):
            // 0 gives 1, 1 gives 0, and 2 gives 0.
            int deformDIR2 = 1 - deformDir;
            if (deformDir == 2)
                deformDIR2 = 0;

            // Extent of the whole current mesh across the deformation. Each kid graph's extent on
            // that axis is scaled to match it.
            double oriLen = modelGraph.mesh.MaxCoord()[deformDIR2] - modelGraph.mesh.MinCoord()[deformDIR2];
            double oriDepth = modelGraph.mesh.MaxCoord()[deformDIR] - modelGraph.mesh.MinCoord()[deformDIR];
            // scales holds 1.0, then one factor per kid graph (oriLen over that graph's length),
            // then 1.0 again. For example, oriLen 10 and tarLen 5 give 2, so that graph's parts
            // count as twice their size.
            scales.Add(1.0);
            for (int i = 0; i < graphGroup.kidModelGraphs.Count; i++)
            {
                ModelGraph mc = graphGroup.kidModelGraphs[i];
                double tarLen = mc.mesh.MaxCoord()[deformDIR2] - mc.mesh.MinCoord()[deformDIR2];
                double scale = oriLen / tarLen;
                scales.Add(scale);
            }
            scales.Add(1.0);
            List<List<Contact>> allContacts = new List<List<Contact>>();
            List<List<Contact>> subgraphContacts = new List<List<Contact>>();
            // For each selected subgraph, the alternative whose scaled length along the
            // deformation axis is closest to the current subgraph's length is chosen.
            for (int i = 0; i < replaceablesubgraphs.Count; i++)
            {
                List<Contact> currContacts = new List<Contact>();
                List<Vector3d> currunionMINMAX = new List<Vector3d>();
                Vector3d modelUnionMin = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
                Vector3d modelUnionMax = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
                int subgraphlist = removedSubgraphGroupIdx[i];

                List<Contact> contactMin = new List<Contact>();
                List<Contact> contactMax = new List<Contact>();
                double modelLength = 0;

                Vector3d tempModelMin = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
                Vector3d tempModelMax = new Vector3d(double.MinValue, double.MinValue, double.MinValue);

                // Union box of the subgraph's nodes, taking points3[0] as each box's minimum
                // corner and points3[6] as its maximum.
                foreach (ModelGraphNode node in replaceablesubgraphs[i].nodeSets)
                {
                    ModelGraphNode tempNode = node;
                    tempModelMin = Vector3d.Min(tempNode.meshComponent.boundingBox.points3[0].pos, tempModelMin);
                    tempModelMax = Vector3d.Max(tempNode.meshComponent.boundingBox.points3[6].pos, tempModelMax);

                }

                // Length of the current subgraph on the deformation axis. The max uses the field
                // deformDir and the min uses the parameter deformDIR.
                modelLength = tempModelMax[deformDir] - tempModelMin[deformDIR];
                double rangeScale = double.MaxValue;
                Subgraph oneSubgraph = null;
                // j starts at 1 so the group's own entry 0, the subgraph being replaced, is never
                // a candidate.
                for (int j = 1; j < modelGraph.dynamicReplaceableSubgraphs[subgraphlist].Count; j++)
                {
                    List<Contact> currContacts1 = new List<Contact>();
                    List<Vector3d> currunionMINMAX1 = new List<Vector3d>();

                    Subgraph subgraphreplace = modelGraph.dynamicReplaceableSubgraphs[subgraphlist][j];

                    Vector3d newminps = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
                    Vector3d newmaxps = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
                    int scaleindex = subgraphreplace.graphIdx;
                    double replacelen = 0;
                    tempModelMin = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
                    tempModelMax = new Vector3d(double.MinValue, double.MinValue, double.MinValue);

                    foreach (ModelGraphNode node in subgraphreplace.nodeSets)
                    {
                        ModelGraphNode tempNode = node;
                        tempModelMin = Vector3d.Min(tempNode.meshComponent.boundingBox.points3[0].pos, tempModelMin);
                        tempModelMax = Vector3d.Max(tempNode.meshComponent.boundingBox.points3[6].pos, tempModelMax);

                    }
                    replacelen = tempModelMax[deformDir] - tempModelMin[deformDIR];
                    // The factor is taken by j, the candidate's position in its group. For
                    // example, modelLength 3 with candidates of scaled length 2.5 and 4 gives
                    // differences 0.5 and 1, so the first is chosen.
                    replacelen *= scales[j];

                    double tempScale = Math.Abs(replacelen - modelLength);
                    if (tempScale < rangeScale)
                    {
                        rangeScale = tempScale;
                        oneSubgraph = subgraphreplace;
                    }
                }
                // A group with no alternatives is dropped from both parallel lists. i is stepped
                // back so the entry that slides into slot i is not skipped. This keeps
                // subgraphReplaces aligned with the other two lists.
                if (oneSubgraph != null)
                {
                    subgraphReplaces.Add(oneSubgraph);
                }
                else
                {
                    replaceablesubgraphs.RemoveAt(i);
                    removedSubgraphGroupIdx.RemoveAt(i);
                    i--;
                }
            }
            List<Subgraph> bestsubs = new List<Subgraph>();
            for (int i = 0; i < subgraphReplaces.Count; i++)
            {
                // Candidates that already belong to the current graph are not applied.
                if (subgraphReplaces[i].graphIdx != modelGraph.graphIndex)
                {
                    // The new nodes' boundary and inner edges are looked up in the kid graph at
                    // the current graph's own index. They are wrapped into a Subgraph that the
                    // next call registers.
                    List<ModelGraphNode> deepNodes = ReplaceASubgraph(removedSubgraphGroupIdx[i], subgraphReplaces[i]);
                    int graphIndex = modelGraph.graphIndex;
                    List<ModelGraphEdge> outgoing = graphGroup.kidModelGraphs[graphIndex].GetOutgoingEdges(deepNodes);
                    List<ModelGraphEdge> ingoing = graphGroup.kidModelGraphs[graphIndex].GetIngoingEdges(deepNodes);
                    Subgraph graph = new Subgraph(graphIndex, deepNodes, MAXNODETYPE, outgoing, ingoing);
                    bestsubs.Add(graph);
                }
            }



            // The new subgraphs are stored as replaceable for the current graph. Ground contact
            // and the replicable nodes on all three axes are recomputed, because the node and edge
            // sets have changed.
            UpdateReplaceableSubgraph(modelGraph.graphIndex, bestsubs);

            FindGroundTouching(modelGraph);

            PreComputerReplicableNodesXYZ(0);
            PreComputerReplicableNodesXYZ(1);
            PreComputerReplicableNodesXYZ(2);


            // The view's component list is refreshed to the graph's list after the replacements.
            meshComponents = modelGraph.meshComponents;

            //Get all the dynamic subgraphs
            for (int i = modelGraph.preGroupTypes.Count; i < modelGraph.dynamicReplaceableSubgraphs.Count; i++)
            {
                // Groups from preGroupTypes.Count on are the dynamic ones. Each one is compared
                // with the dynamic groups of originalModelGraph, starting from the same offset.
                Subgraph dynSubgraph = modelGraph.dynamicReplaceableSubgraphs[i][0];
                for (int j = modelGraph.preGroupTypes.Count; j < originalModelGraph.dynamicReplaceableSubgraphs.Count; j++) //find the same subgraph
                {
                    
                    Subgraph oristatic = originalModelGraph.dynamicReplaceableSubgraphs[j][0];
                    // Two subgraphs match only when they have the same number of outgoing edges
                    // and the same edge at every position, compared with !=. A match appends the
                    // original's subgraph to the current group as one more alternative.
                    if (oristatic.outgoingEdges.Count != dynSubgraph.outgoingEdges.Count)
                        continue;
                    int k = 0;
                    for (; k < oristatic.outgoingEdges.Count; k++)
                    {
                        if (oristatic.outgoingEdges[k] != dynSubgraph.outgoingEdges[k])
                            break;
                    }
                    if (k >= oristatic.outgoingEdges.Count)
                        modelGraph.dynamicReplaceableSubgraphs[i] .Add(oristatic);
                }
            }


            // Contact points are rebuilt from the graph's contacts, since the replacements can
            // change them.
            contactPnts = new List<Vector3d>();
            for (int i = 0; i < modelGraph.contacts.Count; i++)
                contactPnts.Add(modelGraph.contacts[i].pos);

        }

        /// <summary>
        /// Replaces entry 0 of group subgraphGroupIdx with clones of candsubgraph inside
        /// modelGraph, and returns the clones. An empty candidate only deletes the old nodes and
        /// returns an empty list. An empty old subgraph only inserts the clones. Otherwise the
        /// clones are rewired and fitted in one of three ways, chosen by typeofDeform. Every path
        /// that completes reindexes the components and calls UpdateModel.
        /// </summary>
        public List<ModelGraphNode> ReplaceASubgraph(int subgraphGroupIdx, Subgraph candsubgraph)
        {
            int graphIdx = candsubgraph.graphIdx;
            List<ModelGraphNode> newNodes = new List<ModelGraphNode>();
            Subgraph removedSubgraph = modelGraph.dynamicReplaceableSubgraphs[subgraphGroupIdx][0];
            int allComponents = modelGraph.meshComponents.Count;
            // One flag per mesh component, indexed by nodeIdx. It is set for every removed node
            // below.
            bool[] checkConnections = new bool[allComponents];
            for (int i = 0; i < allComponents; i++)
                checkConnections[i] = false;
            // An empty candidate means pure removal: every edge with an endpoint in the old
            // subgraph is unlinked and dropped, and then its nodes are deleted.
            if (candsubgraph.nodeSets.Count == 0)
            {
                for (int i = 0; i < modelGraph.graphEdges.Count; i++)
                {
                    ModelGraphEdge edge = modelGraph.graphEdges[i];
                    bool transformed = false;
                    // The edge is detached from the endpoint that stays. When both endpoints are
                    // removed, the second Remove finds nothing, and i is still stepped back only
                    // once because of the flag.
                    if (removedSubgraph.nodeSets.Contains(edge.conntectingNodes[0]))
                    {
                        edge.conntectingNodes[1].edges.Remove(edge);
                        modelGraph.graphEdges.Remove(edge);
                        transformed = true;
                    }
                    if (removedSubgraph.nodeSets.Contains(edge.conntectingNodes[1]))
                    {
                        edge.conntectingNodes[0].edges.Remove(edge);
                        modelGraph.graphEdges.Remove(edge);
                        transformed = true;
                    }
                    // Removing from graphEdges shifts later edges down one slot, so i is stepped
                    // back to revisit the slot.
                    if (transformed)
                        i--;
                }

                foreach (ModelGraphNode node in removedSubgraph.nodeSets)
                {
                    modelGraph.graphNodes.Remove(node);
                }
                // Node removal changes positions in the lists, so the component indices are
                // reassigned. prevMousePosition is then synced to the current mouse position after
                // the model is refreshed.
                AssignMeshComponnetIndex(modelGraph.meshComponents);

                meshComponents = modelGraph.meshComponents;

                UpdateModel();
                prevMousePosition = currMousePosition;
                return newNodes;
            }

            Vector3d maxCoordOut = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            Vector3d minCoordOut = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            Vector3d maxCoordIn = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            Vector3d minCoordIn = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);


            // Box around every node mesh of the current graph.
            foreach (ModelGraphNode node in modelGraph.graphNodes)
            {
                maxCoordIn = Vector3d.Max(maxCoordIn, node.meshComponent.mesh.MaxCoord());
                minCoordIn = Vector3d.Min(minCoordIn, node.meshComponent.mesh.MinCoord());
            }

            // Box around the candidate's source graph. If graphIdx is past the kid list, the
            // current box is used, so the transform maps the box onto itself.
            if (candsubgraph.graphIdx < graphGroup.kidModelGraphs.Count)
            {
                foreach (ModelGraphNode node in graphGroup.kidModelGraphs[candsubgraph.graphIdx].graphNodes)
                {
                    maxCoordOut = Vector3d.Max(maxCoordOut, node.meshComponent.mesh.MaxCoord());
                    minCoordOut = Vector3d.Min(minCoordOut, node.meshComponent.mesh.MinCoord());
                }
            }
            else
            {
                maxCoordOut = maxCoordIn;
                minCoordOut = minCoordIn;
            }

            // The source graph's eight corners go in fourEdgesIn and the current graph's in
            // fourEdgesOut, in the same order, so corner k of one matches corner k of the other.
            // The order is min, then (min,max,min), (max,max,min), (max,min,min), the same four at
            // max z, and max.
            List<Vector3d> fourEdgesIn = new List<Vector3d>();
            List<Vector3d> fourEdgesOut = new List<Vector3d>();

            fourEdgesIn.Add(minCoordOut);
            fourEdgesIn.Add(new Vector3d(minCoordOut.x, maxCoordOut.y, minCoordOut.z));
            fourEdgesIn.Add(new Vector3d(maxCoordOut.x, maxCoordOut.y, minCoordOut.z));
            fourEdgesIn.Add(new Vector3d(maxCoordOut.x, minCoordOut.y, minCoordOut.z));
            fourEdgesIn.Add(new Vector3d(minCoordOut.x, minCoordOut.y, maxCoordOut.z));
            fourEdgesIn.Add(new Vector3d(minCoordOut.x, maxCoordOut.y, maxCoordOut.z));
            fourEdgesIn.Add(new Vector3d(maxCoordOut.x, minCoordOut.y, maxCoordOut.z));
            fourEdgesIn.Add(maxCoordOut);



            fourEdgesOut.Add(minCoordIn);
            fourEdgesOut.Add(new Vector3d(minCoordIn.x, maxCoordIn.y, minCoordIn.z));
            fourEdgesOut.Add(new Vector3d(maxCoordIn.x, maxCoordIn.y, minCoordIn.z));
            fourEdgesOut.Add(new Vector3d(maxCoordIn.x, minCoordIn.y, minCoordIn.z));
            fourEdgesOut.Add(new Vector3d(minCoordIn.x, minCoordIn.y, maxCoordIn.z));
            fourEdgesOut.Add(new Vector3d(minCoordIn.x, maxCoordIn.y, maxCoordIn.z));
            fourEdgesOut.Add(new Vector3d(maxCoordIn.x, minCoordIn.y, maxCoordIn.z));
            fourEdgesOut.Add(maxCoordIn);

            Matrix4d transR, transR2, transR3;

            transR = null;
            transR2 = null;
            transR3 = null;

            // Of the three matrices returned, only transR is used below. It maps the source
            // graph's space into the current graph's.
            FindBestTransform(fourEdgesIn, fourEdgesOut, out transR2, out transR3, out transR);



            // newNodes[k] is the clone of candsubgraph.nodeSets[k]. Later code finds a candidate
            // node's clone by searching nodeSets for its nodeIdx.
            for (int i = 0; i < candsubgraph.nodeSets.Count; i++)
            {
                int currNode = candsubgraph.nodeSets[i].nodeIdx;
                ModelGraphNode currComponent = (ModelGraphNode)candsubgraph.nodeSets[i].Clone();
                newNodes.Add(currComponent);
            }

            List<ModelGraphEdge> newOutEdges = new List<ModelGraphEdge>();

            // Each inner edge of the candidate (ingoingEdges) is recreated between the two
            // matching clones at the same position. It is tagged with the candidate's graphIdx and
            // -1.
            for (int i = 0; i < candsubgraph.ingoingEdges.Count; i++)
            {
                ModelGraphEdge edge = candsubgraph.ingoingEdges[i];
                ModelGraphNode node1 = edge.conntectingNodes[0];
                ModelGraphNode node2 = edge.conntectingNodes[1];

                int idx1 = -1, idx2 = -1;
                for (int j = 0; j < candsubgraph.nodeSets.Count; j++)
                {
                    if (node1.nodeIdx == candsubgraph.nodeSets[j].nodeIdx)
                    {
                        idx1 = j;
                        break;
                    }
                }

                for (int j = 0; j < candsubgraph.nodeSets.Count; j++)
                {
                    if (node2.nodeIdx == candsubgraph.nodeSets[j].nodeIdx)
                    {
                        idx2 = j;
                        break;
                    }
                }

                ModelGraphEdge newEdge = new ModelGraphEdge(edge.pos, graphIdx, -1);

                // newNodes is filled above in the order of nodeSets. Indexing it with idx1 and
                // idx2 assumes both endpoints were found among the candidate's nodes.
                newEdge.AddNode(newNodes[idx1]);
                newEdge.AddNode(newNodes[idx2]);

                modelGraph.AddEdge(newEdge);
                newOutEdges.Add(newEdge);

            }



            // Old nodes are fetched from graphNodes by using nodeIdx as a list position. They are
            // only collected here and deleted at the very end, after the rewiring below has used
            // them.
            List<ModelGraphNode> removedNodes = new List<ModelGraphNode>();
            for (int i = 0; i < removedSubgraph.nodeSets.Count; i++)
            {
                int currNode = removedSubgraph.nodeSets[i].nodeIdx;
                ModelGraphNode currComponent = modelGraph.graphNodes[currNode];
                checkConnections[currNode] = true;
                removedNodes.Add(currComponent);
            }

            // An empty old subgraph means insertion. Each boundary edge of the candidate becomes a
            // new edge from its clone to the nearest existing node of the same type.
            if (removedSubgraph.nodeSets.Count == 0)
            {
                // Nothing to insert either, so the clones (none) are returned and the graph is
                // left unchanged.
                int size = candsubgraph.nodeSets.Count;
                if (size == 0)
                {
                    Program.OutputText("Empty Node set!", true);
                    return newNodes;
                }
                bool[] checkConnection = new bool[size];
                for (int i = 0; i < size; i++)
                    checkConnection[i] = false;

                Vector3d center;


                center = (minCoordOut + maxCoordOut) / 2;



                List<ModelGraphEdge> outGoingEdges = new List<ModelGraphEdge>();

                // connNodes[i] is the candidate's node at the inner end of outgoingEdges[i]. Its
                // clone is found by position in nodeSets.
                for (int i = 0; i < candsubgraph.outgoingEdges.Count; i++)
                {
                    ModelGraphNode currNod = candsubgraph.connNodes[i];
                    int nodeIdex1 = -1;

                    for (int j = 0; j < candsubgraph.nodeSets.Count; j++)
                    {
                        if (candsubgraph.nodeSets[j].nodeIdx == currNod.nodeIdx)
                        {
                            nodeIdex1 = j;
                            break;
                        }
                    }

                    ModelGraphEdge newEdge;
                    ModelGraphEdge oldEdge;
                    ModelGraphNode currCompNew = newNodes[nodeIdex1];
                    oldEdge = candsubgraph.outgoingEdges[i];

                    ModelGraphNode newNode;
                    double minDist = double.MaxValue;

                    newEdge = null;
                    newEdge = new ModelGraphEdge(oldEdge.pos, graphIdx, -1);
                    // The edge is moved into the current graph's frame before the distance search,
                    // so it is compared with the current node boxes.
                    newEdge.TransformFromCurrent(transR);

                    int type1 = candsubgraph.connNodes[i].nodeType;
                    newNode = null;
                    minDist = double.MaxValue;
                    Vector3d foundPos = new Vector3d();

                    // Searches every current node whose nodeType equals the candidate boundary
                    // node's, over every point of its bounding box. The closest point wins, and on
                    // a tie the first found is kept.
                    foreach (ModelGraphNode node in modelGraph.graphNodes)
                    {
                        if (node.nodeType != type1)
                            continue;
                        for (int j = 0; j < node.meshComponent.boundingBox.points3.Count; j++)
                        {
                            double length = (node.meshComponent.boundingBox.points3[j].pos - newEdge.pos).Length();
                            if (length < minDist)
                            {
                                minDist = length;
                                newNode = node;
                                foundPos = node.meshComponent.boundingBox.points3[j].pos;
                            }
                        }
                    }
                   
                    newEdge.AddNode(newNode);
                    newEdge.AddNode(currCompNew);//newly added
                    // updated marks edges already moved by transR, so the loop below does not
                    // transform them a second time.
                    newEdge.updated = true;
                    modelGraph.graphEdges.Add(newEdge);
                    outGoingEdges.Add(newEdge);
                }

                // The clones' remaining edges, such as the recreated inner edges, are moved into
                // the current frame exactly once.
                foreach (ModelGraphNode node in newNodes)
                {
                    foreach (ModelGraphEdge edge in node.edges)
                    {
                        if (!edge.updated)
                        {
                            edge.TransformFromCurrent(transR);
                            edge.updated = true;
                        }
                    }
                }
            }


            // Clones join the graph in both the insertion and the replacement paths.
            for (int i = 0; i < newNodes.Count; i++)
            {
                modelGraph.graphNodes.Add(newNodes[i]);
            }

            // Insertion ends here: nothing to delete, so the model is reindexed and refreshed.
            if (removedSubgraph.nodeSets.Count == 0)
            {
                AssignMeshComponnetIndex(modelGraph.meshComponents);
                meshComponents = modelGraph.meshComponents;
                UpdateModel();
                prevMousePosition = currMousePosition;
                return newNodes;
            }

            List<ModelGraphEdge> crossingEdges = new List<ModelGraphEdge>();
            List<Vector3d> crossingLocation = new List<Vector3d>();
            List<ModelGraphNode> boundaryNewNodes = new List<ModelGraphNode>();
            List<ModelGraphNode> boundaryOldNodes = new List<ModelGraphNode>();

            // outEdges starts with the candidate's boundary edges; the second path appends the old
            // boundary edges and deletes them all. outEdges1 holds the old subgraph's inner edges,
            // which are deleted after the fitting.
            List<ModelGraphEdge> outEdges = new List<ModelGraphEdge>();
            List<ModelGraphEdge> outEdges1 = new List<ModelGraphEdge>();
            for (int i = 0; i < candsubgraph.outgoingEdges.Count; i++)
            {
                outEdges.Add(candsubgraph.outgoingEdges[i]);
            }
            for (int i = 0; i < removedSubgraph.ingoingEdges.Count; i++)
            {
                outEdges1.Add(removedSubgraph.ingoingEdges[i]);
            }
            int typeofDeform = -1;

            // Type 1 (same number of boundary edges) or 2 (different) applies to a dynamic group,
            // to differing node counts, or to a predefined group above index 1 with differing
            // boundary counts. For example, a dynamic group with equal boundary counts gives 1. If
            // the condition fails, the index must be below preGroupTypes.Count, so the result is
            // always 1, 2 or 3.
            if ((subgraphGroupIdx >= modelGraph.preGroupTypes.Count) ||
                (removedSubgraph.nodeSets.Count != newNodes.Count) ||
                (subgraphGroupIdx < modelGraph.preGroupTypes.Count && subgraphGroupIdx > 1 && removedSubgraph.outgoingEdges.Count != candsubgraph.outgoingEdges.Count))
            {
                if (removedSubgraph.outgoingEdges.Count == candsubgraph.outgoingEdges.Count)
                    typeofDeform = 1;
                else
                    typeofDeform = 2;
            }
            else if (subgraphGroupIdx < modelGraph.preGroupTypes.Count)
                typeofDeform = 3;


            //vertical deformation
            if (typeofDeform == 1)
            {
                // Type 1 reuses the old boundary edges. The i-th edge loses its old inner node and
                // gains the clone of the candidate's i-th boundary node, so the pairing relies on
                // both lists being in matching order.
                for (int i = 0; i < removedSubgraph.outgoingEdges.Count; i++)
                {
                    ModelGraphEdge oldEdge = removedSubgraph.outgoingEdges[i];
                    ModelGraphNode oldNode = removedSubgraph.connNodes[i];
                    oldEdge.conntectingNodes.Remove(oldNode);
                    ModelGraphNode oldNewNode = candsubgraph.connNodes[i];
                    int nodeIdex1 = -1;

                    //find the ndoe index
                    for (int j = 0; j < candsubgraph.nodeSets.Count; j++)
                    {
                        if (candsubgraph.nodeSets[j].nodeIdx == oldNewNode.nodeIdx)
                        {
                            nodeIdex1 = j;
                            break;
                        }
                    }
                    oldEdge.AddNode(newNodes[nodeIdex1]);
                    // The reused edge, the candidate's boundary position, and the new/old boundary
                    // node pair are recorded. The second phase fits each new boundary node to its
                    // old partner.
                    crossingEdges.Add(oldEdge);
                    crossingLocation.Add(candsubgraph.outgoingEdges[i].pos);

                    boundaryNewNodes.Add(newNodes[nodeIdex1]);
                    boundaryOldNodes.Add(oldNode);

                }

            }
            else if (typeofDeform == 2)
            {
                // Type 2 rebuilds the boundary instead. The recreated inner edges are first moved
                // into the current frame.
                foreach (ModelGraphEdge edge in newOutEdges)
                {
                    edge.TransformFromCurrent(transR);
                }

                // The old boundary edges are unlinked from both endpoints and queued with the
                // candidate's own boundary edges for deletion from graphEdges.
                for (int i = 0; i < removedSubgraph.outgoingEdges.Count; i++)
                {
                    ModelGraphEdge edge = removedSubgraph.outgoingEdges[i];
                    edge.conntectingNodes[0].edges.Remove(edge);
                    edge.conntectingNodes[1].edges.Remove(edge);
                    outEdges.Add(edge);
                }

                foreach (ModelGraphEdge edge in outEdges)
                {
                    modelGraph.graphEdges.Remove(edge);
                }

                List<ModelGraphNode> boundaryOldComponents = new List<ModelGraphNode>();
               

                //for scale the outgoing edge node 
                Vector3d scaleV = new Vector3d(1, 1, 1);
                // With exactly one node and one boundary edge, scaleV is the per-axis ratio of the
                // node box's diagonal after transR to before. For example, an x extent of 2 that
                // becomes 3 gives 1.5. Otherwise scaleV stays (1,1,1).
                if (candsubgraph.nodeSets.Count == 1 && candsubgraph.outgoingEdges.Count == 1)
                {
                    Vector3d oriMinPoint = candsubgraph.nodeSets[0].meshComponent.boundingBox.points3[0].pos;
                    Vector3d oriMaxPoint = candsubgraph.nodeSets[0].meshComponent.boundingBox.points3[6].pos;

                    Vector4d oriTMIN = transR * new Vector4d(oriMinPoint, 1);
                    Vector4d oriTMAX = transR * new Vector4d(oriMaxPoint, 1);

                    Vector3d oriTMINv = new Vector3d(oriTMIN.x, oriTMIN.y, oriTMIN.z);
                    Vector3d oriTMAXv = new Vector3d(oriTMAX.x, oriTMAX.y, oriTMAX.z);

                    for (int i = 0; i < 3; i++)
                        scaleV[i] = (oriTMAXv[i] - oriTMINv[i]) / (oriMaxPoint[i] - oriMinPoint[i]);

                }

                Matrix4d scaleR = Matrix4d.ScalingMatrix(scaleV[0], scaleV[1], scaleV[2]);

                for (int i = 0; i < candsubgraph.outgoingEdges.Count; i++)
                {
                    ModelGraphNode oldNewNode = candsubgraph.connNodes[i];
                    int nodeIdex1 = -1;

                    for (int j = 0; j < candsubgraph.nodeSets.Count; j++)
                    {
                        if (candsubgraph.nodeSets[j].nodeIdx == oldNewNode.nodeIdx)
                        {
                            nodeIdex1 = j;
                            break;
                        }
                    }

                    //find the position
                    Vector3d oldCrossPos = candsubgraph.outgoingEdges[i].pos;
                    // Each new boundary edge starts at the candidate edge's position. It is scaled
                    // about the origin first and then mapped by transR, matching the scaling the
                    // clones receive below.
                    ModelGraphEdge newEdge = new ModelGraphEdge(oldCrossPos, graphIdx, -1);
                    ModelGraphNode newNewNode = newNodes[nodeIdex1];
                    double distBetween = double.MaxValue;

                    //point out of the bounding box
                    if (!newNewNode.meshComponent.boundingBox.Contains(newEdge.pos))
                    {
                        int index = -1;

                        for (int j = 0; j < 8; j++)
                        {
                            double length = (newEdge.pos - newNewNode.meshComponent.boundingBox.points3[j].pos).Length();
                            if (length < distBetween)
                            {
                                distBetween = length;
                                index = j;
                            }
                        }
                    }
                    newEdge.TransformFromCurrent(scaleR);
                    newEdge.TransformFromCurrent(transR);
                    newEdge.AddNode(newNewNode);

                    ModelGraphNode newNodesOutsidenode = null;
                    // The outer end is the first node in graphNodes with the boundary node's type,
                    // not the nearest one. graphNodes already holds the clones at this point, so a
                    // clone can be picked.
                    foreach (ModelGraphNode node in modelGraph.graphNodes)
                    {
                        if (node.nodeType == candsubgraph.connNodes[i].nodeType)
                        {
                            newNodesOutsidenode = node;
                            break;
                        }

                    }

                    // This return leaves the clones added and the old nodes and inner edges still
                    // in the graph, with no reindexing or refresh.
                    if (newNodesOutsidenode == null)
                    {
                        Program.OutputText("No type matched!", true);
                        return newNodes;
                    }
                    newEdge.AddNode(newNodesOutsidenode);
                    modelGraph.graphEdges.Add(newEdge);
                    if (!boundaryOldComponents.Contains(newNewNode))
                        boundaryOldComponents.Add(newNewNode);
                }

                // Every clone's mesh and box are scaled by scaleR about the origin. The mesh uses
                // the variant without update.
                foreach (ModelGraphNode node in newNodes)
                {
                    node.meshComponent.mesh.TransformWithoutUpdate(scaleR);
                    node.meshComponent.boundingBox.Transform(scaleR);
                }


            }
            else if (typeofDeform == 3)
            {
                // Type 3 pairs nodes by position: old nodeSets[i] with newNodes[i], the clone of
                // candidate nodeSets[i]. Node counts are equal on this path.
                for (int i = 0; i < removedSubgraph.nodeSets.Count; i++)
                {
                    ModelGraphNode oldNewNode = removedSubgraph.nodeSets[i];
                    ModelGraphNode node = newNodes[i];
                    for (int j = 0; j < oldNewNode.edges.Count; j++)
                    {
                        // Each edge of the old node is moved over to its clone.
                        oldNewNode.edges[j].conntectingNodes.Remove(oldNewNode);
                        oldNewNode.edges[j].AddNode(node);

                        // The clone is scaled about its box center by old extent over new extent,
                        // then moved so the box centers coincide. For example, an old x extent of
                        // 4 and a new one of 2 give 2. This runs once per edge; later passes find
                        // ratios near 1, and a node with no edges is not fitted.
                        Vector3d scaleV = new Vector3d(1, 1, 1);
                        Vector3d oMax = oldNewNode.meshComponent.mesh.MaxCoord();
                        Vector3d oMin = oldNewNode.meshComponent.mesh.MinCoord();
                        Vector3d nMax = node.meshComponent.mesh.MaxCoord();
                        Vector3d nMin = node.meshComponent.mesh.MinCoord();

                        for (int k = 0; k < 3; k++)
                            scaleV[k] = (oMax[k] - oMin[k]) / (nMax[k] - nMin[k]);
                        Matrix4d scaleR = Matrix4d.ScalingMatrix(scaleV[0], scaleV[1], scaleV[2]);
                        node.meshComponent.mesh.Transform(scaleR, node.meshComponent.boundingBox.center.pos);
                        node.meshComponent.boundingBox.Transform(scaleR, node.meshComponent.boundingBox.center.pos);

                        //move
                        Vector3d disV = oldNewNode.meshComponent.boundingBox.center.pos - node.meshComponent.boundingBox.center.pos;
                        Matrix4d disMat = Matrix4d.TranslationMatrix(disV);
                        node.meshComponent.mesh.Transform(disMat);
                        node.meshComponent.boundingBox.Transform(disMat);

                        node.meshComponent.mesh.UpdateVertexPos();
                        node.meshComponent.boundingBox.Update();

                    }
                }

            }

            // The old subgraph's inner edges are dropped from the graph.
            for (int i = 0; i < outEdges1.Count; i++)
            {
                modelGraph.graphEdges.Remove(outEdges1[i]);
            }




            // Second phase of type 1: each new boundary node is fitted onto the box of the old
            // node it replaced, and the fit is passed on to its cloned neighbours.
            if (typeofDeform == 1)
            {
                int indexNew = 0;
                foreach (ModelGraphNode node in boundaryNewNodes)
                {
                    // Nodes already fitted through an earlier neighbour are skipped, but indexNew
                    // still advances so boundaryOldNodes[indexNew] stays paired with node.
                    if (node.handled)
                    {
                        indexNew++;
                        continue;
                    }
                    //find correct edges 
                    List<ModelGraphEdge> newCrossEdges = new List<ModelGraphEdge>();
                    List<Vector3d> newCrossLocations = new List<Vector3d>();

                    Vector3d minallPos = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
                    Vector3d maxallPos = new Vector3d(double.MinValue, double.MinValue, double.MinValue);

                    Vector3d minallPosCross = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
                    Vector3d maxallPosCross = new Vector3d(double.MinValue, double.MinValue, double.MinValue);

                    foreach (ModelGraphEdge edge in node.edges)
                    {
                        int idx = crossingEdges.IndexOf(edge);
                        if (idx >= 0 && idx < crossingEdges.Count)
                        {
                            newCrossEdges.Add(edge);
                            newCrossLocations.Add(crossingLocation[idx]);

                            minallPos = Vector3d.Min(minallPos, edge.pos);
                            maxallPos = Vector3d.Max(maxallPos, edge.pos);

                            minallPosCross = Vector3d.Min(minallPosCross, crossingLocation[idx]);
                            maxallPosCross = Vector3d.Max(maxallPosCross, crossingLocation[idx]);
                        }
                    }
                    //transform the model component
                    int axisType = node.mainAxis;
                    if (axisType == 3) // DiagAxis
                        axisType = 1;
                    Vector3d scaleV = new Vector3d(1, 1, 1);

                    // Per-axis scale is the old mesh extent over the new one. For example, 4 over
                    // 2 gives 2.
                    Vector3d minPosOld = boundaryOldNodes[indexNew].meshComponent.mesh.MinCoord();
                    Vector3d maxPosOld = boundaryOldNodes[indexNew].meshComponent.mesh.MaxCoord();
                    Vector3d minPosNew = node.meshComponent.mesh.MinCoord();
                    Vector3d maxPosNew = node.meshComponent.mesh.MaxCoord();

                    for (int i = 0; i < 3; i++)
                        scaleV[i] = (maxPosOld[i] - minPosOld[i]) / (maxPosNew[i] - minPosNew[i]);

                    // Shift between the two meshes' box centers. The node is scaled about its own
                    // box center first and then moved by this amount. For example, centers (5,0,0)
                    // and (1,0,0) give a move of (4,0,0).
                    Vector3d movePos = (maxPosOld + minPosOld) / 2 - (maxPosNew + minPosNew) / 2;
                    Matrix4d scaleR = Matrix4d.ScalingMatrix(scaleV[0], scaleV[1], scaleV[2]);

                    Vector3d nodeCenter = node.meshComponent.boundingBox.center.pos;

                    node.meshComponent.mesh.TransformWithoutUpdate(scaleR, nodeCenter);
                    node.meshComponent.boundingBox.Transform(scaleR, nodeCenter);


                    Matrix4d moveR = Matrix4d.TranslationMatrix(movePos);
                    node.meshComponent.mesh.Transform(moveR);
                    node.meshComponent.boundingBox.Transform(moveR);

                    node.handled = true;


                    // Clones one edge away that are not yet handled get the same scale, about
                    // their own centers, and the same move. They are then marked so they are not
                    // fitted again. Nodes that are not clones are ignored.
                    foreach (ModelGraphEdge edge in node.edges)
                    {
                        foreach (ModelGraphNode n in edge.conntectingNodes)
                        {
                            if (n.handled)
                                continue;
                            int idx = newNodes.IndexOf(n);
                            if (idx < 0 || idx >= newNodes.Count)
                                continue;
                            //transform the nodes
                            n.meshComponent.mesh.TransformWithoutUpdate(scaleR, n.meshComponent.boundingBox.center.pos);
                            n.meshComponent.boundingBox.Transform(scaleR, n.meshComponent.boundingBox.center.pos);

                            n.meshComponent.mesh.TransformWithoutUpdate(moveR);
                            n.meshComponent.boundingBox.Transform(moveR);

                            n.handled = true;
                        }
                    }

                    indexNew++;
                }
            }

            // Old nodes are deleted last, after all rewiring and fitting that read them. Then
            // indices are reassigned and the view refreshed.
            for (int i = 0; i < removedNodes.Count; i++)
            {
                modelGraph.graphNodes.Remove(removedNodes[i]);
            }

            AssignMeshComponnetIndex(modelGraph.meshComponents);
            meshComponents = modelGraph.meshComponents;
            UpdateModel();
            prevMousePosition = currMousePosition;

            return newNodes;

        }

        /// <summary>
        /// Scales every component about center, together with its bounding box and contacts.
        /// Nothing happens for an empty list.
        /// </summary>
        public void ScaleComponent(Vector3d scale, List<MeshComponent> mcs, Vector3d center)
        {
            
            // An empty list returns at once, before any matrix is built.
            if (mcs.Count < 1)
                return;

            foreach (MeshComponent mc in mcs)
            {
                Matrix4d scaleMatrix = Matrix4d.ScalingMatrix(scale[0], scale[1], scale[2]);
                // The mesh and box are scaled about center through their FromOld variants, then
                // their positions are refreshed.
                mc.mesh.TransformFromOld(scaleMatrix, center);
                mc.boundingBox.TransFromOld(scaleMatrix, center);

                mc.mesh.UpdateVertexPos();
                mc.boundingBox.Update();
                // Components without contacts skip the contact step.
                if (mc.contacts == null)
                {
                    continue;
                }

                foreach (Contact p in mc.contacts)
                {
                    // The contact matrix translates by -center, scales, then translates back,
                    // which scales about center. For example, center (1,0,0), scale 2 and point
                    // (2,0,0) give (3,0,0).
                    p.Transform(Matrix4d.TranslationMatrix(center) * scaleMatrix * Matrix4d.TranslationMatrix(new Vector3d() - center));
                }

            }
        }
    }
}
