/*
 * Searches for interchangeable subgraphs between a source and a target model graph, applies one
 * chosen pair as a replacement, and records each step to files. The search runs through
 * graphGroup, and the pair is chosen by index into both graphs' equSubgraphs lists. That index is
 * kept in mcIdx, which the view, update and save methods read. InitializeGraphMatch sets the
 * sourceGraph and targetGraph fields that most methods read, so it has to run first. Each save
 * increments iterationIndex, which names the next set of files and switches later searches to
 * their edit-processing path. Reachability and track-shape checks and the rotation and translation
 * of cloned subgraph nodes support judging and placing a replacement.
 */
using System;
using System.Collections.Generic;
using Tao.Platform.Windows;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using MyGeometry;

namespace ShapeGraph
{
    public partial class MeshView:SimpleOpenGlControl
    {
        /// <summary>
        /// Picks one search routine by modelType (1, 3 or any other value) and by whether the two
        /// graphs are the same graph on the first iteration. Results are stored by graphGroup, not
        /// returned.
        /// </summary>
        public void SearchEquivalentSubgraph(int maxdistanceOfdummyedges, int mincut, bool sym, bool useHeight)
        {
            // Once a replacement has been saved, iterationIndex is above zero, so every later call
            // passes processEdits as true and skips the same-graph branch.
            bool processEdits = false;
            ModelGraph sourceGraph = this.sourceGraph;
            ModelGraph targetGraph = this.targetGraph;

            if (iterationIndex > 0)
                processEdits = true;

            // The minimum cut count is set on graphGroup before any search runs, so every branch
            // below sees it.
            graphGroup.minmumCutedges = mincut;
            // A graph matched against itself on the first iteration is searched with a dummy-edge
            // distance of 0. In this branch maxdistanceOfdummyedges and sym are ignored.
            if (sourceGraph.graphIndex == targetGraph.graphIndex && !processEdits)
            {
                if (sourceGraph.modelType == 3)
                {
                    graphGroup.SearchReplaceableSubgraphsWithLevel(sourceGraph, targetGraph, useHeight);
                }
                else if (sourceGraph.modelType == 1)
                {
                    graphGroup.SearchReplaceableSubgraphs(sourceGraph, targetGraph, 0, processEdits);
                }
                else
                    graphGroup.SearchReplaceableSubgraphs_old(sourceGraph, targetGraph, 0);
            }
            else
            {
                // Symmetry-cut detection takes this path for every modelType and ignores
                // maxdistanceOfdummyedges and useHeight.
                if (sym)
                {
                    //auto symmetry cut detection
                    graphGroup.GetSymmetryCuts(sourceGraph, targetGraph);
                }
                else
                {
                    if (sourceGraph != null && targetGraph != null)
                    {
                        if (sourceGraph.modelType == 1)
                        {
                            // The graph with fewer edges is passed first. For example, a source
                            // with 12 edges and a target with 8 puts the target first. With equal
                            // counts the source stays first.
                            if (targetGraph.graphEdges.Count < sourceGraph.graphEdges.Count)
                                graphGroup.SearchReplaceableSubgraphs(targetGraph, sourceGraph, maxdistanceOfdummyedges, processEdits);
                            else
                                graphGroup.SearchReplaceableSubgraphs(sourceGraph, targetGraph, maxdistanceOfdummyedges, processEdits);
                        }
                        else if (sourceGraph.modelType == 3)
                        {
                            // The level-based search keeps the given order whatever the edge
                            // counts, and it ignores the dummy-edge distance.
                            graphGroup.SearchReplaceableSubgraphsWithLevel(sourceGraph, targetGraph, useHeight);
                        }
                        else
                        {
                            if (targetGraph.graphEdges.Count < sourceGraph.graphEdges.Count)
                                graphGroup.SearchReplaceableSubgraphs_old(targetGraph, sourceGraph, maxdistanceOfdummyedges);
                            else
                                graphGroup.SearchReplaceableSubgraphs_old(sourceGraph, targetGraph, maxdistanceOfdummyedges);
                        }
                    }
                }
            }
        }

        //Save subgraph replacement information for model synthesis
        public void SaveCurrentSubgraphReplacementInfo(string folderName, int repGraph)
        {
            // These local copies come from the fields set by InitializeGraphMatch.
            ModelGraph sourceGraph = this.sourceGraph;
            ModelGraph targetGraph = this.targetGraph;
            // With repGraph equal to 1 the source graph receives the target's subgraph. Any other
            // value reverses the roles.
            if (repGraph == 1)
                SaveSubgraphSequnce(sourceGraph, targetGraph, mcIdx, iterationIndex, folderName);
            else
                SaveSubgraphSequnce(targetGraph, sourceGraph, mcIdx, iterationIndex, folderName);
            // The increment comes after saving, so the files just written use the old count plus
            // one. The next search call then takes the edit-processing path.
            iterationIndex++;
        }

        /// <summary>
        /// Writes a record of the subgraph pair, replaces a_mg's subgraph with b_mg's through
        /// ReplaceASubgraph, and writes the modified a_mg as a graph file. Both graphs need an
        /// entry at sgIndx, and a_mg, its file name and its node names are changed in place.
        /// </summary>
        public void SaveSubgraphSequnce(ModelGraph a_mg, ModelGraph b_mg, int sgIndx, int iterIndex, string folderName)
        {
            //save components of subgraph Diff for verification
            string names = "iter_" + (iterIndex + 1).ToString() + "_";
            // folderName is joined without a separator, so it must end with one. With iterIndex 0
            // the file is "iter_1_subgraph.subgraph" inside that folder.
            string subgraphFileName = folderName + names + "subgraph";
            subgraphFileName += ".subgraph";
            StreamWriter sw = new StreamWriter(subgraphFileName);


            List<ModelGraphNode> subgraphA = a_mg.equSubgraphs[sgIndx].nodeSets;
            sw.WriteLine("#" + a_mg.objfilename);
            sw.WriteLine("#Nodes in Subgraph 1");
            foreach (ModelGraphNode node in subgraphA)
            {
                ModelGraphNode v = node;
                sw.WriteLine(v.name);
            }
            sw.WriteLine("#Edges in Subgraph 1");
            // The edge count of subgraph A bounds both edge loops, so subgraph B's edgeNodes and
            // connNodes must hold at least that many entries.
            int edgenum = a_mg.equSubgraphs[sgIndx].edgeNodes.Count;

            // A length mismatch is only reported. Writing continues and pairs entries by position.
            if (a_mg.equSubgraphs[sgIndx].edgeNodes.Count != a_mg.equSubgraphs[sgIndx].connNodes.Count)
            {
                Program.OutputText("Not Matched Node Correspondence!", true);               
            }
            // Each line pairs edgeNodes[i] with connNodes[i] by position, separated by a space.
            for (int i = 0; i < edgenum; i++)
            {
                sw.Write(a_mg.equSubgraphs[sgIndx].edgeNodes[i].name);
                sw.Write(" ");
                sw.WriteLine(a_mg.equSubgraphs[sgIndx].connNodes[i].name);
            }


            List<ModelGraphNode> subgraphB = b_mg.equSubgraphs[sgIndx].nodeSets;
            sw.WriteLine("#" + b_mg.objfilename);
            sw.WriteLine("#Nodes in Subgraph 2");
            foreach (ModelGraphNode node in subgraphB)
            {
                ModelGraphNode v = node;
                sw.WriteLine(v.name);
            }
            sw.WriteLine("#Edges in Subgraph 2");
            if (b_mg.equSubgraphs[sgIndx].edgeNodes.Count != b_mg.equSubgraphs[sgIndx].connNodes.Count)
            {
                Program.OutputText("Not Matched Node Correspondence!", true);               
            }
            for (int i = 0; i < edgenum; i++)
            {
                sw.Write(b_mg.equSubgraphs[sgIndx].edgeNodes[i].name);
                sw.Write(" ");
                sw.WriteLine(b_mg.equSubgraphs[sgIndx].connNodes[i].name);
            }
            sw.Close();


            // The subgraph file is written before the replacement, so it lists the names as they
            // were. The graph file below reflects the graph after replacement.
            ReplaceASubgraph(a_mg, b_mg, a_mg.equSubgraphs[sgIndx], b_mg.equSubgraphs[sgIndx], false);

            // The prefix stays on objfilename. A later save therefore stacks another, for example
            // "iter_2_iter_1_" in front of the name.
            a_mg.objfilename = names + a_mg.objfilename;
            //save modified graph to file with iteration prefix
            string graphFileName = folderName + a_mg.objfilename;
            graphFileName += ".graph";
            sw = new StreamWriter(graphFileName);
            sw.WriteLine("#node number");
            sw.WriteLine(a_mg.graphNodes.Count);
            // Holds names already written so that a repeated name in the merged graph gets a
            // suffix.
            List<string> nameList = new List<string>();
            foreach (ModelGraphNode node in a_mg.graphNodes)
            {
                ModelGraphNode v = node;
                // Only first occurrences are added to nameList. Every later node with that name
                // gets "_graphB" appended.
                if (nameList.Contains(v.name))
                {
                    v.name = v.name + "_graphB";
                }
                else
                {
                    nameList.Add(v.name);
                }
                // The node's name is changed permanently, so names in the graph gain a new prefix
                // on every save.
                v.name = names + v.name;
                sw.WriteLine(v.name);
            }
            sw.WriteLine();
            sw.WriteLine("#edge number --- node 1/node 2");
            sw.WriteLine(a_mg.graphEdges.Count);
            foreach (ModelGraphEdge edge in a_mg.graphEdges)
            {

                // On an edge without exactly two nodes the method returns here, so the remaining
                // edges are not written and the save message is not logged.
                if (edge.conntectingNodes.Count != 2)
                {
                    MessageBox.Show("Wrong number of contacts components!");
                    return;
                }
                ModelGraphNode node1 = edge.conntectingNodes[0];
                ModelGraphNode node2 = edge.conntectingNodes[1];
                // Each edge line holds the two node names, each followed by a space.
                sw.Write(node1.name + " " + node2.name + " ");
                sw.WriteLine();
            }
            sw.Close();

            Program.OutputText("saved graph file to" + graphFileName, true);
        }

        /// <summary>
        /// Returns the index whose B subgraph has the most nodes more than its A counterpart, or -1
        /// if none is larger. For example, A sizes [2, 3] and B sizes [4, 3] give differences 2 and
        /// 0, so it returns 0.
        /// </summary>
        public int SelectMaxValidSubgraph(ModelGraph a_mg, ModelGraph b_mg)
        {
            //select max valid candidate subgraph to apply
            int mcIdx = -1;
            int max = 0;
            for (int i = 0; i < a_mg.equSubgraphs.Count; i++)
            {
                // The loop runs over A's candidate count, so b_mg must have at least as many
                // equSubgraphs entries.
                int diff = b_mg.equSubgraphs[i].nodeSets.Count - a_mg.equSubgraphs[i].nodeSets.Count;
                // The comparison is strict, so ties keep the earlier index and a difference of
                // zero or less is never chosen.
                if (diff > max)
                {
                    max = diff; mcIdx = i;
                }
            }
            return mcIdx;
        }

        /// <summary>
        /// Returns the index of the largest B subgraph whose node names differ from A's, or -1 when
        /// every candidate is skipped or empty.
        /// </summary>
        public int SelectMaxNodeSetsSubgraph(ModelGraph a_mg, ModelGraph b_mg)
        {
            //select max valid candidate subgraph to apply
            int mcIdx = -1;
            int max = 0;
            //iterate over subgraph to find the valid candidates
            for (int i = 0; i < a_mg.equSubgraphs.Count; i++)
            {
                // The size comes from B, but A's nodeSets is read with the same indices, so A's
                // subgraph needs at least that many nodes.
                int subgraphSizeA = b_mg.equSubgraphs[i].nodeSets.Count;

                List<string> nodeNamesA = new List<string>();
                List<string> nodeNamesB = new List<string>();

                for (int j = 0; j < subgraphSizeA; j++)
                {
                    nodeNamesA.Add(a_mg.equSubgraphs[i].nodeSets[j].name);
                    nodeNamesB.Add(b_mg.equSubgraphs[i].nodeSets[j].name);
                }
                bool validEqual = true;
                for (int j = 0; j < subgraphSizeA; j++)
                {
                    // A candidate is skipped when every A name appears among B's names. For
                    // example, A {leg, seat} against B {seat, leg} is skipped, because swapping
                    // them would change no names.
                    if (!nodeNamesB.Contains(nodeNamesA[j]))
                    {
                        validEqual = false; break;
                    }
                }
                if (validEqual)
                    continue;

                // The score is B's node count alone. The strict comparison below keeps the first
                // of equal sizes.
                int diff = subgraphSizeA;
                if (diff > max)
                {
                    max = diff; mcIdx = i;
                }
            }

            return mcIdx;
        }

        //remove dummy edges for better viewing
        public void RemoveDummyEdges()
        {            
            // The index is stepped back after each removal because the next edge moves into slot
            // i.
            for (int i = 0; i < modelGraph.graphEdges.Count; i++)
            {
                ModelGraphEdge edge = modelGraph.graphEdges[i];
                
                if(!edge.isDummyEdge)
                    continue;
                //remove dummy edge from model
                edge.conntectingNodes[0].edges.Remove(edge);
                // Each endpoint drops both the edge and the other endpoint from its lists, so
                // neither node still lists the removed link.
                edge.conntectingNodes[0].adjNodes.Remove(edge.conntectingNodes[1]);
                edge.conntectingNodes[1].edges.Remove(edge);
                edge.conntectingNodes[1].adjNodes.Remove(edge.conntectingNodes[0]);
                modelGraph.graphEdges.Remove(edge);
                i--;
            }
            //update trueAjdEdges
            foreach (ModelGraphEdge edge in modelGraph.graphEdges)
            {
                // trueAdjEdges is read as flags parallel to adjEdges. Edges without flags, or
                // whose lists differ in length, are skipped because the positions would not line
                // up.
                if (edge.trueAdjEdges == null || edge.adjEdges.Count != edge.trueAdjEdges.Count)
                    continue;
                for (int i = 0; i < edge.adjEdges.Count; i++)
                {
                    if (!edge.trueAdjEdges[i])
                    {
                        // The same position is removed from both lists to keep them aligned, and i
                        // is stepped back to recheck the entry that moves into it.
                        edge.trueAdjEdges.RemoveAt(i); edge.adjEdges.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        public void SetComponentView(int tag)
        {
            MeshView modelView = null;
            Mesh mesh = null;
            List<ModelGraphNode> subgraph = null;
            // tag 0 fills the source component view, and any other value fills the target view.
            if (tag == 0)
            {
                modelView = Program.GetFormMain().GetSourceComponentView();
                mesh = this.sourceGraph.mesh;
                if (mcIdx >= 0)
                    subgraph = this.sourceGraph.equSubgraphs[mcIdx].nodeSets;
            }
            else
            {
                modelView = Program.GetFormMain().GetTargetComponentView(); ;
                mesh = this.targetGraph.mesh;
                if (mcIdx >= 0)
                    subgraph = this.targetGraph.equSubgraphs[mcIdx].nodeSets;
            }
            //copy meshrecord from mainview
            modelView.meshRecord = new MeshRecord(mesh);

            //use component Idx to retrieve
            if (mcIdx >= 0)
            {
                // The view gets a clone of each subgraph node's mesh component. When mcIdx is
                // negative, only meshRecord is replaced and the view keeps its earlier components.
                modelView.meshComponents = new List<MeshComponent>();
                for (int j = 0; j < subgraph.Count; j++)
                {
                    modelView.meshComponents.Add(subgraph[j].meshComponent.Clone() as MeshComponent);
                } 
            } 

        }

        /// <summary>
        /// This must run before the search, save, view and update methods, which read these two
        /// fields.
        /// </summary>
        public void InitializeGraphMatch(ModelGraph sGraph, ModelGraph tGraph)
        {
            this.sourceGraph = sGraph;
            this.targetGraph = tGraph;
        }

        public void FindMatchingSubgraphs()
        {
            ModelGraph sourceGraph = this.sourceGraph;
            ModelGraph targetGraph = this.targetGraph;
            // graphGroup stores the result itself. Nothing is kept on this view.
            graphGroup.FindMatchingSubgraphs(sourceGraph, targetGraph);

        }

        
        /// <summary>
        /// Gives each edge of modelGraph a direction from lower to upper component by comparing
        /// corner 0 of one bounding box with the other box's center height.
        /// </summary>
        public void LocateContactFaces()
        {
            foreach (ModelGraphEdge edge in modelGraph.graphEdges)
            {
                ModelGraphNode v1 = edge.conntectingNodes[0];
                ModelGraphNode v2 = edge.conntectingNodes[1];
                // If v1's corner 0 lies above v2's center, v2 becomes start. If neither corner
                // lies above the other's center, start and end keep their earlier values.
                if (v1.meshComponent.boundingBox.points3[0].pos.y > v2.meshComponent.boundingBox.center.pos.y)
                {
                    edge.start = v2;
                    edge.end = v1;
                }
                else if (v2.meshComponent.boundingBox.points3[0].pos.y > v1.meshComponent.boundingBox.center.pos.y)
                {
                    edge.start = v1;
                    edge.end = v2;
                }

            }

        }

        //check the reachability of the given graph
        public bool VerifyPath(ModelGraph mg)
        {
            // Returns true when every entry node can reach every exit node. A graph with no
            // entries passes, and with no exits every entry passes.
            bool verified = true;
            List<ModelGraphNode> entries = new List<ModelGraphNode>();
            List<ModelGraphNode> exits = new List<ModelGraphNode>();

            int vsize = mg.graphNodes.Count;
            int[] exitIdx = new int[vsize];
            int idx = 0;
            for (int i = 0; i < vsize; i++)
            {
                exitIdx[i] = -1;
                // nodeIdx is overwritten with the node's position in graphNodes. The visited flags
                // and exitIdx both use these positions.
                mg.graphNodes[i].nodeIdx = idx++;
            }


            idx = 0;
            foreach (ModelGraphNode v in mg.graphNodes)
            {
                if (v.isEntry)
                    entries.Add(v);
                if (v.isExit)
                {
                    exits.Add(v);
                    // exitIdx maps a node position to its column in reachMatrix, for example the
                    // third exit found gets column 2. Non-exit nodes stay at -1.
                    exitIdx[v.nodeIdx] = idx++;
                }

            }
            int numEntry = entries.Count;
            int numExits = exits.Count;
            // Rows are entries and columns are exits. A cell set to 1 marks an exit reached from
            // that entry, and any other cell counts as unreached.
            MatrixNd reachMatrix = new MatrixNd(numEntry, numExits);
            for (int i = 0; i < numEntry; i++)
            {
                List<ModelGraphNode> searchQ = new List<ModelGraphNode>();
                searchQ.Add(entries[i]);
                bool[] visitedFlag = new bool[vsize];
                visitedFlag[searchQ[0].nodeIdx] = true;
                // Items are taken from the front and added at the back, so the search is
                // breadth-first from one entry.
                while (searchQ.Count > 0)
                {
                    ModelGraphNode curNode = searchQ[0];
                    searchQ.RemoveAt(0);
                    foreach (ModelGraphEdge edge in curNode.edges)
                    {
                        ModelGraphNode nextnode = edge.conntectingNodes[0] == curNode ? edge.conntectingNodes[1] : edge.conntectingNodes[0];
                        if (visitedFlag[nextnode.nodeIdx])
                            continue;
                        // Exit nodes end a path and are never queued, so no path passes through an
                        // exit to reach another node.
                        if (nextnode.isExit)
                        {
                            // An exit counts only when the edge starts at the current node, using
                            // the directions set by LocateContactFaces. An exit skipped here is
                            // not marked visited, so another edge can still reach it.
                            if (edge.start != curNode)//make sure that path must go through exit point
                                continue;
                            int idx2 = exitIdx[nextnode.nodeIdx];
                            reachMatrix[i, idx2] = 1;
                        }
                        else
                            searchQ.Add(nextnode);
                        visitedFlag[nextnode.nodeIdx] = true;
                    }
                }
                bool ifReach = true;
                // One missing exit fails this entry, and the outer loop stops at the first failing
                // entry.
                for (int jj = 0; jj < numExits; jj++)
                {
                    if (reachMatrix[i, jj] == 0)
                    {
                        ifReach = false; break;
                    }
                }
                if (!ifReach)
                {
                    //the component is spatially unreachable
                    verified = false;

                    break;
                }
            }
            return verified;
        }

        public void UpdateGraph(int tag)
        {
            // mcIdx must be a valid index into both graphs' equSubgraphs. tag 0 replaces in the
            // source graph using the target's subgraph, and any other value does the reverse.
            int idx = mcIdx;
            if (tag == 0)
            {
                
                ReplaceASubgraph(sourceGraph, targetGraph, sourceGraph.equSubgraphs[idx], targetGraph.equSubgraphs[idx], false);
            }
            else
            {
                ReplaceASubgraph(targetGraph, sourceGraph, targetGraph.equSubgraphs[idx], sourceGraph.equSubgraphs[idx], false);

            }

        }

        //verify whether or not the model being modified is a RaceTrack
        public int ValidateRaceTrack(ModelGraph mg)
        {
            // Returns 1 when, walking the nodes in order, no run of nodes named "arc" is longer
            // than four times the side planes before it. Otherwise returns -1. A side plane is a
            // node named with "plane" but not "up".
            int verified = 1;
            int planeNumBefore = 0; int arcsNumInBetween = 0;
            //find the first plane located at side
            int idx;
            // If no side plane exists, idx ends at Count, and the modulo below makes the walk
            // start at node 0.
            for (idx = 0; idx < mg.graphNodes.Count; idx++)
                if (mg.graphNodes[idx].name.Contains("plane") && !mg.graphNodes[idx].name.Contains("up"))
                    break;
            for (int iii = 0; iii < mg.graphNodes.Count; iii++)
            {
                // The walk is cyclic, starting at the first side plane and wrapping once through
                // all nodes.
                ModelGraphNode node = mg.graphNodes[(iii + idx) % (mg.graphNodes.Count)];
                if (node.name.Contains("plane") && !node.name.Contains("up"))
                {
                    // A side plane that follows arcs closes a run. For example, 2 planes then 9
                    // arcs fails because 9 > 8, while 8 arcs would pass.
                    if (arcsNumInBetween > 0)
                    {
                        if (arcsNumInBetween > planeNumBefore * 4)
                            return -1;
                        else
                        {
                            // Both counters are reset, and the increment below counts this plane
                            // as the first of the next run.
                            planeNumBefore = 0;
                            arcsNumInBetween = 0;
                        }
                    }
                    planeNumBefore++;
                }
                if (node.name.Contains("arc"))
                    arcsNumInBetween++;

            }
            // Arcs after the last side plane are checked here because the walk ends before it
            // comes back to the starting plane.
            if (planeNumBefore > 0 && arcsNumInBetween > planeNumBefore * 4)
                return -1;
            return verified;
        }

        /// <summary>
        /// Maps a face number from 1 to 6 to four corner indices of a bounding box's points3. Any
        /// other value returns four zeros.
        /// </summary>
        private int[] GetVertexIndices(int dir)
        {
            int[] vertIndices = new int[4];
            switch (dir)
            {
                case 1://y+ on model 0
                    vertIndices = new int[4] { 2, 6, 7, 3 };
                    break;
                case 2://z+ on model 0
                    vertIndices = new int[4] { 1, 2, 3, 0 };
                    break;
                case 3://x- on model 0
                    vertIndices = new int[4] { 5, 1, 0, 4 };
                    break;
                case 4://z- on model 0
                    vertIndices = new int[4] { 6, 5, 4, 7 };
                    break;
                case 5://x+ on model 0
                    vertIndices = new int[4] { 0, 3, 4, 7 };
                    break;
                case 6://y- on model 0
                    vertIndices = new int[4] { 2, 1, 6, 5 };
                    break;
            }
            return vertIndices;
        }

        private Matrix4d TranslationNodes(Subgraph tarSG, Subgraph srcSG, int eidx, int sfaceIdx, int tfaceIdx)
        {
            // Target vertices must lie within 0.01 of the reference plane, while source vertices
            // use the looser 0.03 below.
            double dblum = 0.01;
            int[] srcVertIndices = this.GetVertexIndices(sfaceIdx);
            int[] tarVertIndices = this.GetVertexIndices(tfaceIdx);
            // The compared axis comes from the source face alone: faces 1 and 3 use axis 0, 2 and
            // 4 use axis 2, and all others use axis 1. The target search uses the same axis.
            int diff = -1;
            if (sfaceIdx == 1 || sfaceIdx == 3)
                diff = 0;
            else if (sfaceIdx == 2 || sfaceIdx == 4)
                diff = 2;
            else
                diff = 1;
            // Each face's first listed corner supplies the reference coordinate on that axis.
            Vector3d srcv = srcSG.edgeNodes[eidx].meshComponent.boundingBox.points3[srcVertIndices[0]].pos;
            Vector3d tarv = tarSG.edgeNodes[eidx].meshComponent.boundingBox.points3[tarVertIndices[0]].pos;
            Vector3d srcpos = new Vector3d();
            Vector3d tarpos = new Vector3d();
            int count1 = 0, count2 = 0;
            int npoints = 20;
            // VertexPos is a flat x, y, z array, so idj advances by 3 for each vertex.
            for (int jj = 0, idj = 0; jj < srcSG.edgeNodes[eidx].meshComponent.mesh.VertexCount; jj++, idj += 3)
            {
                Vector3d pos = new Vector3d(srcSG.edgeNodes[eidx].meshComponent.mesh.VertexPos[idj],
                    srcSG.edgeNodes[eidx].meshComponent.mesh.VertexPos[idj + 1], srcSG.edgeNodes[eidx].meshComponent.mesh.VertexPos[idj + 2]);
                // The first 20 matching vertices in vertex order are summed and averaged, so the
                // result is a point on the face near those vertices.
                if (Math.Abs(pos[diff] - srcv[diff]) < 0.03)
                {
                    srcpos = srcpos + pos;
                    count1++;
                    if (count1 >= npoints)
                        break;
                }
            }
            // When no vertex matched, count1 is zero, and the average is replaced below.
            srcpos = srcpos / count1;

            for (int jj = 0, idj = 0; jj < tarSG.edgeNodes[eidx].meshComponent.mesh.VertexCount; jj++, idj += 3)
            {
                Vector3d pos = new Vector3d(tarSG.edgeNodes[eidx].meshComponent.mesh.VertexPos[idj],
                    tarSG.edgeNodes[eidx].meshComponent.mesh.VertexPos[idj + 1], tarSG.edgeNodes[eidx].meshComponent.mesh.VertexPos[idj + 2]);
                if (Math.Abs(pos[diff] - tarv[diff]) < (dblum))
                {
                    tarpos = tarpos + pos;
                    count2++;
                    if (count2 >= npoints)
                        break;
                }
            }
            tarpos = tarpos / count2;
            Matrix4d m = Matrix4d.TranslationMatrix(tarpos - srcpos);
            // If either side found no vertex, the translation falls back to the difference of the
            // two bounding-box centers.
            if (count1 == 0 || count2 == 0)
                m = Matrix4d.TranslationMatrix(tarSG.edgeNodes[eidx].meshComponent.boundingBox.center.pos - srcSG.edgeNodes[eidx].meshComponent.boundingBox.center.pos);                                     

            return m;
        }

        //align the subgraphB for modification to dest subgraph            
        private void TransformSubgraph(ModelGraph mg, Subgraph tarSG,
            ref Subgraph srcSG, out List<ModelGraphNode> editNodes, bool isThreeD)
        {
            // Builds rotated and translated clones of srcSG's nodes that line up with tarSG, and
            // remaps srcSG's ingoing edge faces to match. srcSG's nodes stay unchanged, but its
            // edges are changed in place.
            Matrix4d T = null;
            Matrix4d R2 = null;
            int dir = 0,dir1=0;
            //determine the orientation of subgraph  
            //search edge linking two subgraphs
            for (int i = 0; i < tarSG.outgoingEdges.Count; i++)
            {
                // dir is the face on tarSG.edgeNodes[i]'s side of outgoing edge i. dir1 is
                // compared against srcSG.edgeNodes[0] on every pass, and srcSG needs at least as
                // many outgoing edges.
                dir = tarSG.outgoingEdges[i].conntectingNodes[0] == tarSG.edgeNodes[i] ? tarSG.outgoingEdges[i].faceIndex[0] : tarSG.outgoingEdges[i].faceIndex[1];

                // If no pair has both faces below 5, the values from the last pair are kept. With
                // no outgoing edges both stay 0 and there is no rotation.
                dir1 = srcSG.outgoingEdges[i].conntectingNodes[0] == srcSG.edgeNodes[0] ?
                    srcSG.outgoingEdges[i].faceIndex[0] : srcSG.outgoingEdges[i].faceIndex[1];
                //make sure both faces are from adjacent components, not from ingoing/outgoing edges
                if (dir < 5 && dir1 < 5)
                    break; //find valid path 
            }

            //rotate around the y axis by quarter turns between the two faces
            int rotation = dir - dir1;
            // For example, dir 3 and dir1 1 give a rotation of 2, a half turn about the y axis. A
            // negative difference turns the other way.
            double angle = rotation * Math.PI / 2;
            R2 = Matrix4d.RotationMatrix(new Vector3d(0, 1, 0), angle);

            editNodes = new List<ModelGraphNode>();
            foreach (ModelGraphNode n1 in srcSG.nodeSets)
            {
                ModelGraphNode v = n1;
                // Clones are named with the iterIdx prefix, so the added nodes can be told apart
                // in later output.
                ModelGraphNode editNode = v.Clone() as ModelGraphNode;
                editNode.name = "iter_" + iterIdx.ToString() + "_" + v.name;//for record
                // The rotation is applied only when isThreeD is false. The translation below
                // applies in both cases.
                if (!isThreeD)
                {
                    editNode.meshComponent.mesh.Transform(R2);
                    editNode.meshComponent.boundingBox.Transform(R2);
                }
                editNode.pos3D = editNode.meshComponent.boundingBox.center.pos;
                // Clones start with an empty adjacency list. The caller must link them into the
                // graph.
                editNode.adjNodes = new List<ModelGraphNode>();
                editNodes.Add(editNode);
            }

            foreach (ModelGraphEdge edge in srcSG.ingoingEdges)
            {
                // Faces are shifted by the rotation and kept in 1 to 4, with 0 mapped to 4. For
                // example, face 3 with rotation 2 gives (3 + 2 + 4) % 4 = 1.
                edge.faceIndex[0] = (edge.faceIndex[0] + rotation + 4) % 4;
                if (edge.faceIndex[0] == 0) edge.faceIndex[0] = 4;
                edge.faceIndex[1] = (edge.faceIndex[1] + rotation + 4) % 4;
                if (edge.faceIndex[1] == 0) edge.faceIndex[1] = 4;
                if (srcSG.flip)
                {
                    // When the subgraph is flipped, faces 2 and 4 swap (6-2 = 4, 6-4 = 2),
                    // while faces 1 and 3 are kept.
                    if (edge.faceIndex[0] == 2 || edge.faceIndex[0] == 4)
                    {
                        edge.faceIndex[0] = 6 - edge.faceIndex[0];
                        if (edge.faceIndex[0] == 0) edge.faceIndex[0] = 4;
                    }
                    if (edge.faceIndex[1] == 2 || edge.faceIndex[1] == 4)
                    {
                        edge.faceIndex[1] = 6 - edge.faceIndex[1];
                        if (edge.faceIndex[1] == 0) edge.faceIndex[1] = 4;
                    }

                }
            }
            // The translation is computed from the rotated clone of the first source edge node
            // when that node is in the node set. It moves the clones so that the first edge
            // node's bounding-box center lands on the target's.
            int srcEdgeIdx = srcSG.nodeSets.IndexOf(srcSG.edgeNodes[0]);
            Vector3d srcCenter = srcEdgeIdx >= 0 ? editNodes[srcEdgeIdx].meshComponent.boundingBox.center.pos : srcSG.edgeNodes[0].meshComponent.boundingBox.center.pos;
            Vector3d translation = tarSG.edgeNodes[0].meshComponent.boundingBox.center.pos - srcCenter;
            T = Matrix4d.TranslationMatrix(translation);

            // The translation is applied after the rotation, so each clone's pos3D is refreshed
            // from its moved bounding-box center.
            foreach (ModelGraphNode editNode in editNodes)
            {                
                editNode.meshComponent.mesh.Transform(T);
                editNode.meshComponent.boundingBox.Transform(T);
                editNode.pos3D = editNode.meshComponent.boundingBox.center.pos;

            }

        }
    }
}
