/*
 * Edits the current model graph's geometry and its lists of replaceable subgraphs, and is driven
 * through the shared fields modelGraph, graphGroup and the selection state. SplitGraph asks
 * graphGroup for cuts, sorts replicable subgraphs into two size-ordered stacks, measures the
 * model's extent, and adds clones of other graphs' subgraphs whose cuts dock with this graph's
 * cuts. The TransformSubgraph overloads scale and translate one node set's meshes, bounding boxes,
 * contacts or edges so that its bounding box fits another set's box.
 * SearchReplaceableSubgraphForSelectedSG and SplitGraph call them. ReflectSubgraphs mirrors a pair
 * of subgraphs and swaps their outside connections. The reset methods rebuild
 * dynamicReplaceableSubgraphs from clones, and RandomReplace picks a random candidate, swaps it
 * in, then calls UpdateReplaceableSubgraph to rebuild the candidate lists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MyGeometry;

namespace SmartArrangement
{
    public partial class MeshView
    {
        /// <summary>
        /// Split graph by a list of cuts
        /// </summary>
        public void SplitGraph()
        {
            // These three graphGroup calls run before the loops below, which read
            // modelGraph.equCutpairs and modelGraph.inModelReplaceableSubgraphs.
            graphGroup.BuildDualGraph(modelGraph.graphIndex);
            TraverseEdge();
            graphGroup.SearchEqualCuts(modelGraph.graphIndex);

            // cutSet starts empty each time. cutPairs receives the same list objects that
            // equCutpairs holds, so an edit to an inner list shows up in both.
            cutSet = new List<ModelGraphEdge>();
            cutPairs = new List<List<ModelGraphEdge>>();

            for (int i = 0; i < modelGraph.equCutpairs.Count; i++)
            {
                cutPairs.Add(modelGraph.equCutpairs[i]);
            }

            // Each stack entry is a one-element list. Subgraphs with isvertical set go to
            // subgraphStack_h, kept in ascending order of widheig[1]. All others go to
            // subgraphStack_w, ordered by widheig[0].
            subgraphStack_h = new List<List<Subgraph>>();
            subgraphStack_w = new List<List<Subgraph>>();

            for (int k = 0; k < modelGraph.inModelReplaceableSubgraphs.Count; k++)
            {
                Subgraph sg = modelGraph.inModelReplaceableSubgraphs[k];
                // Subgraphs that are not replicable are left out of both stacks.
                if (!sg.isReplicable) continue;

                List<Subgraph> sgg = new List<Subgraph>();
                sgg.Add(sg);
                if (sg.isvertical)
                {
                    int i;
                    // This is an insertion sort step. The new list goes before the first entry
                    // whose height is strictly larger, so equal heights keep arrival order. For
                    // example, with heights [2,5] a new 3 is inserted at index 1, giving [2,3,5],
                    // and a new 5 is appended after the existing 5.
                    for (i = 0; i < subgraphStack_h.Count; i++)
                    {
                        Subgraph sgcheck = subgraphStack_h[i][0];
                        if (sg.widheig[1] < sgcheck.widheig[1])
                        {
                            subgraphStack_h.Insert(i, sgg);
                            break;
                        }
                    }
                    // The loop only reaches i == Count when no break happened. After an Insert the
                    // break leaves i below the grown Count, so nothing is appended twice.
                    if (i >= subgraphStack_h.Count)
                        subgraphStack_h.Add(sgg);
                }
                else
                {
                    int i;
                    // Same insertion as the vertical case, but keyed on width (widheig[0]).
                    for (i = 0; i < subgraphStack_w.Count; i++)
                    {
                        Subgraph sgcheck = subgraphStack_w[i][0];
                        if (sg.widheig[0] < sgcheck.widheig[0])
                        {
                            subgraphStack_w.Insert(i, sgg);
                            break;
                        }
                    }
                    if (i >= subgraphStack_w.Count)
                        subgraphStack_w.Add(sgg);
                }
            }

            // Union of all component bounding boxes. If meshComponents is empty, the subtraction
            // double.MinValue - double.MaxValue overflows, and both extents become negative
            // infinity.
            Vector3d min = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            Vector3d max = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            foreach (MeshComponent mc in modelGraph.meshComponents)
            {
                min = Vector3d.Min(min, mc.mesh.MinCoord());
                max = Vector3d.Max(max, mc.mesh.MaxCoord());
            }
            modelGraph.widheig[1] = max.y - min.y;
            modelGraph.widheig[0] = max.x - min.x;
            // oldwidheig keeps a copy of the measured x extent (index 0) and y extent (index 1).
            modelGraph.oldwidheig[1] = modelGraph.widheig[1];
            modelGraph.oldwidheig[0] = modelGraph.widheig[0];

            // Every other kid graph is compared with this one. Cuts are read at index j*2 and k*2,
            // so each replaceable subgraph is treated as owning two consecutive entries in
            // equCutpairs, and only the first is compared. Both inner loops break, not continue,
            // at the first subgraph that has a reflectSubgraph, so only the subgraphs before it
            // are tried.
            for (int i = 0; i < graphGroup.kidModelGraphs.Count; i++)
            {
                if (i == modelGraph.graphIndex) continue;
                ModelGraph mg = graphGroup.kidModelGraphs[i];
                for (int j = 0; j < mg.inModelReplaceableSubgraphs.Count; j++)
                {
                    if (mg.inModelReplaceableSubgraphs[j].reflectSubgraph != null)
                        break;
                    List<ModelGraphEdge> subCut1 = mg.equCutpairs[j * 2];
                    for (int k = 0; k < modelGraph.inModelReplaceableSubgraphs.Count; k++)
                    {
                        if (modelGraph.inModelReplaceableSubgraphs[k].reflectSubgraph != null)
                            break;
                        List<ModelGraphEdge> subCut2 = modelGraph.equCutpairs[k * 2];
                        // Cuts with different edge counts can never dock, so the element-wise
                        // check is skipped.
                        if (subCut1.Count != subCut2.Count) continue;

                        bool find = true;
                        for (int l = 0; l < subCut1.Count; l++)
                        {
                            // Edges are compared position by position: the l-th edge of one cut
                            // against the l-th of the other. Two cuts holding the same edges in a
                            // different order therefore do not match.
                            if (!graphGroup.IsMatchedDock(subCut1[l], subCut2[l], 0)) { find = false; break; }
                        }
                        if (find)
                        {
                            Subgraph from = mg.inModelReplaceableSubgraphs[j];
                            // The clone, not the other graph's own subgraph, takes over this
                            // graph's connection edges and becomes the symmetric partner of sg0 in
                            // both directions.
                            Subgraph sg = from.Clone() as Subgraph;

                            Subgraph sg0 = modelGraph.inModelReplaceableSubgraphs[k];
                            sg.connEdges1 = sg0.connEdges1;
                            sg.connEdges2 = sg0.connEdges2;

                            sg.symSubgraph = sg0;
                            sg0.symSubgraph = sg;

                            // The clone's nodes are scaled only along the axis across the cut and
                            // centred on sg0's box. The widheig copy below records that fitted
                            // extent.
                            TransformSubgraph(sg.nodeSets, sg0.nodeSets, sg0.isvertical);

                            // A vertical subgraph is scaled in x, so its width now equals sg0's
                            // width. Otherwise y was scaled, and the height is copied.
                            if (sg0.isvertical)
                                sg.widheig[0] = sg0.widheig[0];
                            else
                                sg.widheig[1] = sg0.widheig[1];
                            // Matched clones are appended to the stack, not inserted in sorted
                            // order.
                            List<Subgraph> sgg = new List<Subgraph>();
                            sgg.Add(sg);
                            if (sg0.isvertical)
                                subgraphStack_h.Add(sgg);
                            else
                                subgraphStack_w.Add(sgg);
                            // Only the first matching subgraph k in this graph receives a clone of
                            // donor j.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the contact when selecting two connecting subgraph
        /// </summary>
        public void GetDock()
        {
            // At least two components must be selected, and only the first two are used. The lists
            // are created on the first call only, so later calls append and the results accumulate
            // across selections.
            MeshComponent mc1 = selectedMeshComponents[0];
            MeshComponent mc2 = selectedMeshComponents[1];
            if (selectedContacts == null)
            {
                selectedContacts = new List<Contact>();
                connIndices = new List<int>();
            }
            // Only the first contact of mc1 that also lists mc2 is recorded (break below). Its
            // position in modelGraph.contacts is added to connIndices.
            foreach (Contact ctc in mc1.contacts)
            {
                if (ctc.conntectingComponents.Contains(mc2))
                {
                    selectedContacts.Add(ctc);
                    for (int i = 0; i < modelGraph.contacts.Count; i++)
                    {
                        Contact ctc0 = modelGraph.contacts[i];
                        // Casting to object forces a reference comparison even if Contact defines
                        // its own == operator, so only the identical instance counts.
                        if ((object)ctc == (object)ctc0)
                        {
                            connIndices.Add(i);
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Replace the selected subgraph by the chosen subgraph, update the graph
        /// </summary>
        public void SearchReplaceableSubgraphForSelectedSG()
        {
            // Collects the graph nodes whose mesh component is currently selected.
            List<ModelGraphNode> selectedNodes = new List<ModelGraphNode>();
            foreach(ModelGraphNode node in modelGraph.graphNodes)
            {
                if (selectedMeshComponents.Contains(node.meshComponent))
                    selectedNodes.Add(node);
            }

            List<ModelGraphEdge> outgoing_edges =  modelGraph.GetOutgoingEdges(selectedNodes );
            List<ModelGraphEdge> ingoing_edges =modelGraph.GetIngoingEdges(selectedNodes);

            Subgraph inputSubgraph = new Subgraph(modelGraph.graphIndex,selectedNodes,14,outgoing_edges ,ingoing_edges);

            // repGIdx, repNodeSetInds and theNodeSetInds must already be set. They choose the
            // donor nodes in another kid graph and the nodes of the current graph to be replaced.
            replaceSubgraphNodeSet = new List<ModelGraphNode>();
            for (int i = 0; i < repNodeSetInds.Count; i++)
                replaceSubgraphNodeSet.Add(graphGroup.kidModelGraphs[repGIdx].graphNodes[repNodeSetInds[i]]);

            selectedSubgraphNodeSet = new List<ModelGraphNode>();
            for (int i = 0; i < theNodeSetInds.Count; i++)
                selectedSubgraphNodeSet.Add(modelGraph.graphNodes[theNodeSetInds[i]]);

            // The clones, not the donor graph's own nodes, are fitted and inserted into the
            // current graph.
            List<ModelGraphNode> clonedNodes = new List<ModelGraphNode>();
            foreach (ModelGraphNode node in replaceSubgraphNodeSet)
            {
                ModelGraphNode node0 = node.Clone() as ModelGraphNode;
                clonedNodes.Add(node0);
            }

            // The three-axis overload stretches the clones independently in x, y and z to fill the
            // bounding box of the nodes being replaced.
            TransformSubgraph(clonedNodes, selectedSubgraphNodeSet);

            // Indices are removed in descending order so that each removal leaves the smaller
            // indices still pointing at the same items. For example, to remove 2 and 5, removing 5
            // first keeps 2 valid, while removing 2 first would shift 5 to 4. nodeIdx is treated
            // as the position in both lists, so graphNodes and meshComponents must stay parallel.
            List<int> sortSet = new List<int>();
            for (int i = 0; i < selectedSubgraphNodeSet.Count; i++)
            {
                sortSet.Add(selectedSubgraphNodeSet[i].nodeIdx);
            }

            sortSet.Sort();
            sortSet.Reverse();

            for (int k = 0; k < sortSet.Count; k++)
            {
                modelGraph.meshComponents.RemoveAt(sortSet[k]);
                modelGraph.graphNodes.RemoveAt(sortSet[k]);
            }

            // Appending to both lists in the same order keeps graphNodes and meshComponents
            // parallel.
            foreach (ModelGraphNode node in clonedNodes)
            {
                ModelGraphNode node0 = node;
                modelGraph.graphNodes.Add(node0);
                modelGraph.meshComponents.Add(node0.meshComponent);
            }
            drawModelGraph = false;

            // Components are renumbered after the removals and appends. The view's meshComponents
            // then refers to the same list object as the graph.
            AssignMeshComponnetIndex(modelGraph.meshComponents);
            meshComponents = modelGraph.meshComponents;
        }

        /// <summary>
        ///  Transform one subgraph based on the other
        /// </summary>
        /// <param name="mcs"></param>
        /// <param name="mcs0"></param>
        public void TransformSubgraph(List<ModelGraphNode> mcs, List<ModelGraphNode> mcs0)
        {
            // The target box (last) comes from mcs0 and the box being changed (current) comes from
            // mcs. Only mcs is modified.
            Vector3d trans = new Vector3d(0, 0, 0);
            Vector3d lastMin = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue), lastMax = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            foreach (ModelGraphNode mcn in mcs0)
            {
                ModelGraphNode mc = mcn;
                lastMin = Vector3d.Min(lastMin, mc.meshComponent.mesh.MinCoord());
                lastMax = Vector3d.Max(lastMax, mc.meshComponent.mesh.MaxCoord());
            }

            Vector3d currentMin = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue), currentMax = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            foreach (ModelGraphNode mcn in mcs)
            {
                ModelGraphNode mc = mcn;
                currentMin = Vector3d.Min(currentMin, mc.meshComponent.mesh.MinCoord());
                currentMax = Vector3d.Max(currentMax, mc.meshComponent.mesh.MaxCoord());
            }

            Vector3d scale = new Vector3d(1, 1, 1);
            // Each axis gets its own ratio of target extent to current extent. For example, a
            // target 4 units wide and a current 2 units wide give scale 2. An axis where the
            // current set has zero extent divides by zero.
            for (int k = 0; k < 3; k++)
                scale[k] = (lastMax[k] - lastMin[k]) / (currentMax[k] - currentMin[k]);

            Matrix4d scalem = Matrix4d.ScalingMatrix(scale[0], scale[1], scale[2]);
            // Scaling is applied about the current box's centre. The centre therefore stays put,
            // and the later translation can be computed from the box measured before scaling.
            Vector3d center = (currentMax + currentMin) / 2;
            foreach (ModelGraphNode mcn in mcs)
            {
                ModelGraphNode mc = mcn;
                mc.meshComponent.mesh.TransformFromOld(scalem, center);
                mc.meshComponent.boundingBox.TransFromOld(scalem, center);
                mc.meshComponent.mesh.UpdateVertexPos();
                mc.meshComponent.boundingBox.Update();

                // A contact shared by two nodes of the set appears in both contact lists. The
                // updated flag makes sure it is scaled once. These contact flags are not cleared
                // in this method.
                if (mc.meshComponent.contacts != null)
                {
                    foreach (Contact ctc in mc.meshComponent.contacts)
                    {
                        if (!ctc.updated)
                        {
                            ctc.TransformCurrent(scalem, center);
                            ctc.updated = true;
                        }
                    }
                }
            }

            // Edge flags are cleared so the translation pass below can move each edge exactly
            // once.
            foreach (ModelGraphNode mcn in mcs)
            {
                ModelGraphNode mc = mcn;
                if (mc.edges != null)
                {
                    foreach (ModelGraphEdge medgn in mc.edges)
                    {
                        ModelGraphEdge medge = medgn;
                        medge.updated = false;
                    }
                }
            }

            // Moves the current box centre onto the target box centre. For example, centres
            // (1,0,0) and (3,0,0) give a translation of (2,0,0).
            trans = (lastMax + lastMin) / 2 - (currentMax + currentMin) / 2;
            Matrix4d transm = Matrix4d.TranslationMatrix(trans);

            foreach (ModelGraphNode mcn in mcs)
            {
                ModelGraphNode mc = mcn;
                mc.meshComponent.mesh.TransformFromOld(transm);
                mc.meshComponent.boundingBox.TransFromOld(transm);
                mc.meshComponent.mesh.UpdateVertexPos();
                mc.meshComponent.boundingBox.Update();
                if (mc.edges != null)
                {
                    foreach (ModelGraphEdge medgn in mc.edges)
                    {
                        ModelGraphEdge medge = medgn;
                        if (!medge.updated)
                        {
                            // Edges receive only the translation, once each, even when both end
                            // nodes are in the set.
                            medge.TransformFromCurrent(transm);
                            medge.updated = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  Transform one subgraph based on the other
        /// </summary>
        /// <param name="mcs"></param>
        /// <param name="mcs0"></param>
        public void TransformSubgraph(List<ModelGraphNode> mcs, List<ModelGraphNode> mcs0, bool isvertical)
        {
            Vector3d trans = new Vector3d(0, 0, 0);
            Vector3d lastMin = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue), lastMax = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            foreach (ModelGraphNode mcn in mcs0)
            {
                ModelGraphNode mc = mcn;
                lastMin = Vector3d.Min(lastMin, mc.meshComponent.mesh.MinCoord());
                lastMax = Vector3d.Max(lastMax, mc.meshComponent.mesh.MaxCoord());
            }

            Vector3d currentMin = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue), currentMax = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            foreach (ModelGraphNode mcn in mcs)
            {
                ModelGraphNode mc = mcn;
                currentMin = Vector3d.Min(currentMin, mc.meshComponent.mesh.MinCoord());
                currentMax = Vector3d.Max(currentMax, mc.meshComponent.mesh.MaxCoord());
            }

            // Only one axis is resized: x for vertical subgraphs, y otherwise. The other factors
            // stay 1, so the set keeps its original extent along the cut.
            Vector3d scale = new Vector3d(1, 1, 1);
            if (isvertical)
                scale[0] = (lastMax[0] - lastMin[0]) / (currentMax[0] - currentMin[0]);
            else
                scale[1] = (lastMax[1] - lastMin[1]) / (currentMax[1] - currentMin[1]);

            // This overload scales without a centre argument, unlike the three-axis version.
            Matrix4d scalem = Matrix4d.ScalingMatrix(scale[0], scale[1], scale[2]);
            foreach (ModelGraphNode mcn in mcs)
            {
                ModelGraphNode mc = mcn;
                mc.meshComponent.mesh.TransformFromOld(scalem);
                mc.meshComponent.boundingBox.TransFromOld(scalem);
                mc.meshComponent.mesh.UpdateVertexPos();
                mc.meshComponent.boundingBox.Update();

                if (mc.meshComponent.contacts != null)
                {
                    foreach (Contact ctc in mc.meshComponent.contacts)
                    {
                        if (!ctc.updated)
                        {
                            ctc.Transform(scalem);
                            ctc.updated = true;
                        }
                    }
                }
            }

            // Contact flags are cleared between the passes so each contact can take the
            // translation once. They are left set after the translation pass.
            foreach (ModelGraphNode mcn in mcs)
            {
                ModelGraphNode mc = mcn;
                if (mc.meshComponent.contacts != null)
                {
                    foreach (Contact ctc in mc.meshComponent.contacts)
                    {
                        ctc.updated = false;
                    }
                }
            }

            // The translation is computed from the centres of both boxes as measured before
            // scaling.
            trans = (lastMax + lastMin) / 2 - (currentMax + currentMin) / 2;
            Matrix4d transm = Matrix4d.TranslationMatrix(trans);

            foreach (ModelGraphNode mcn in mcs)
            {
                ModelGraphNode mc = mcn;
                mc.meshComponent.mesh.TransformFromOld(transm);
                mc.meshComponent.boundingBox.TransFromOld(transm);
                mc.meshComponent.mesh.UpdateVertexPos();
                mc.meshComponent.boundingBox.Update();
                if (mc.meshComponent.contacts != null)
                {
                    foreach (Contact ctcn in mc.meshComponent.contacts)
                    {
                        Contact ctc = ctcn;
                        if (!ctc.updated)
                        {
                            ctc.Transform(transm);
                            ctc.updated = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fits each component in mcs to the component at the same index in mcs0, one pair at a
        /// time. A count mismatch prints a message and returns before anything is changed.
        /// </summary>
        public void TransformSubgraphOneOne(List<MeshComponent> mcs, List<MeshComponent> mcs0, bool isvertical)
        {
            if (mcs.Count != mcs0.Count)
            {
                Program.OutputText("Wrong match!",true);
                return;
            }

            // scale is shared across iterations, but each pair writes the same component (x or y),
            // so it is refreshed for every pair.
            Vector3d scale = new Vector3d(1, 1, 1);
            for (int i = 0; i < mcs.Count; i++)
            {
                MeshComponent mc1 = mcs[i];
                MeshComponent mc2 = mcs0[i];

                if (isvertical)
                    scale[0] = (mc2.mesh.MaxCoord()[0] - mc2.mesh.MinCoord()[0]) / (mc1.mesh.MaxCoord()[0] - mc1.mesh.MinCoord()[0]);
                else
                    scale[1] = (mc2.mesh.MaxCoord()[1] - mc2.mesh.MinCoord()[1]) / (mc1.mesh.MaxCoord()[1] - mc1.mesh.MinCoord()[1]);

                Matrix4d scalem = Matrix4d.ScalingMatrix(scale[0], scale[1], scale[2]);

                mc1.mesh.TransformFromOld(scalem);
                mc1.boundingBox.TransFromOld(scalem);
                mc1.mesh.UpdateVertexPos();
                mc1.boundingBox.Update();

                // Within one component each contact is scaled once. The flags are then cleared so
                // the translation below can apply.
                if (mc1.contacts != null)
                {
                    foreach (Contact ctc in mc1.contacts)
                    {
                        if (!ctc.updated)
                        {
                            ctc.Transform(scalem);
                            ctc.updated = true;
                        }
                    }

                    foreach (Contact ctc in mc1.contacts)
                    {
                        ctc.updated = false;
                    }
                }

                // Centres are measured after scaling, so the translation also corrects any shift
                // the scaling caused. For example, if mc2 spans x in [0,4] and the scaled mc1
                // spans [1,5], mc1 moves by -1 in x.
                Vector3d centerP1 = (mc2.mesh.MaxCoord() + mc2.mesh.MinCoord()) / 2.0,
                    centerP2 = (mc1.mesh.MaxCoord() + mc1.mesh.MinCoord()) / 2.0;

                Matrix4d tranm = Matrix4d.TranslationMatrix(new Vector3d(centerP1 - centerP2));

                mc1.mesh.TransformFromOld(tranm);
                mc1.boundingBox.TransFromOld(tranm);
                mc1.mesh.UpdateVertexPos();
                mc1.boundingBox.Update();

                if (mc1.contacts != null)
                {
                    foreach (Contact ctc in mc1.contacts)
                    {
                        if (!ctc.updated)
                        {
                            ctc.Transform(tranm);
                            ctc.updated = true;
                        }
                    }

                    foreach (Contact ctc in mc1.contacts)
                    {
                        ctc.updated = false;
                    }
                }
            }

        }

        /// <summary>
        /// index picks the pair stored at 2*index and 2*index+1 in reflectiveSubgraphs. A negative
        /// index, a missing list, an out-of-range pair or a member without connEdges1 returns with
        /// nothing changed.
        /// </summary>
        public void ReflectSubgraphs(int index)
        {
            if (index < 0) return;
            if (modelGraph.reflectiveSubgraphs == null || 2 * index + 1 >= modelGraph.reflectiveSubgraphs.Count) return;
            double baseCoord = double.MinValue;

            List<Subgraph> symSubgraphs = new List<Subgraph>();
            symSubgraphs.Add(modelGraph.reflectiveSubgraphs[2 * index]);
            symSubgraphs.Add(modelGraph.reflectiveSubgraphs[2 * index + 1]);
            if (symSubgraphs[0].connEdges1 == null || symSubgraphs[1].connEdges1 == null) return;

            double mincoord = double.MaxValue, maxcoord = double.MinValue;
            foreach (ModelGraphNode mcn in modelGraph.graphNodes)
            {
                ModelGraphNode mc = mcn;
                baseCoord = Math.Max(mc.meshComponent.mesh.MaxCoord()[0], baseCoord);
            }

            // mincoord becomes the smallest right-hand (max) x of any node in the two subgraphs,
            // and maxcoord the largest left-hand (min) x. The min side is read from the component,
            // not from its mesh.
            foreach (Subgraph sgcheck0 in symSubgraphs)
            {
                Subgraph sgcheck = sgcheck0;
                foreach (ModelGraphNode mcn in sgcheck.nodeSets)
                {
                    ModelGraphNode mc = mcn;
                    mincoord = Math.Min(mincoord, mc.meshComponent.mesh.MaxCoord()[0]);
                    maxcoord = Math.Max(maxcoord, mc.meshComponent.MinCoord()[0]);
                }
            }

            // baseCoord is replaced by mincoord here. The mirror below uses only mincoord and
            // maxcoord.
            baseCoord = mincoord;
            foreach (Subgraph sgcheck0 in symSubgraphs)
            {
                Subgraph sgcheck = sgcheck0;
                foreach (ModelGraphNode mcn in sgcheck.nodeSets)
                {
                    ModelGraphNode mc = mcn;
                    Mesh m = mc.meshComponent.mesh;
                    // VertexPos is a flat x,y,z array, so j steps by 3 through the x values. x
                    // becomes maxcoord + mincoord - x, a reflection about x = (mincoord +
                    // maxcoord)/2. For example, with 2 and 6, x = 3 maps to 5.
                    for (int i = 0, j = 0; i < m.VertexCount; i++, j += 3)
                    {
                        double coord = m.VertexPos[j];
                        m.VertexPos[j] = maxcoord + baseCoord - coord;
                    }
                    // Normals and the bounding box are recomputed because the vertex positions
                    // were edited directly.
                    m.ComputeVertexNormal();
                    m.ComputeFaceNormal();
                    mc.meshComponent.FindBoundingBox();
                }
            }

            // The geometry is already mirrored at this point. If the two subgraphs have different
            // numbers of connection edges, the method returns without rewiring. Edges with the
            // same index in the two connEdges1 lists are treated as partners.
            int count = symSubgraphs[0].connEdges1.Count;
            if (symSubgraphs[1].connEdges1.Count != count) return;
            for (int i = 0; i < count; i++)
            {
                ModelGraphEdge medge1 = symSubgraphs[0].connEdges1[i],
                    medge2 = symSubgraphs[1].connEdges1[i];
                ModelGraphNode conn1 = null, conn2 = null;
                // conn1 and conn2 are the endpoints that lie outside their own subgraph, so they
                // are the neighbours each subgraph connects to.
                if (symSubgraphs[0].nodeSets.Contains(medge1.conntectingNodes[0]))
                    conn1 = medge1.conntectingNodes[1];
                else
                    conn1 = medge1.conntectingNodes[0];
                if (symSubgraphs[1].nodeSets.Contains(medge2.conntectingNodes[0]))
                    conn2 = medge2.conntectingNodes[1];
                else
                    conn2 = medge2.conntectingNodes[0];

                // The outside neighbours are exchanged. Each edge is detached from its old outside
                // node and attached to its partner's, so each mirrored subgraph now links to what
                // the other used to link to.
                conn1.edges.Remove(medge1);
                conn2.edges.Remove(medge2);
                medge1.conntectingNodes.Remove(conn1);
                medge2.conntectingNodes.Remove(conn2);

                medge1.AddNode(conn2);
                medge2.AddNode(conn1);
            }
        }

        /// <summary>
        /// First rebuilds graphIdx's dynamic lists as fresh clones of its replaceableSubgraphs,
        /// group by group. Any earlier dynamic entries are discarded.
        /// </summary>
        public void ResetDynamicReplacebleSubgraphs(int graphIdx)
        {
            ModelGraph mgg = graphGroup.kidModelGraphs[graphIdx];
            mgg.dynamicReplaceableSubgraphs = new List<List<Subgraph>>();
            for (int i = 0; i < graphGroup.kidModelGraphs[graphIdx].replaceableSubgraphs.Count; i++)
            {
                List<Subgraph> compset = new List<Subgraph>();
                for (int j = 0; j < mgg.replaceableSubgraphs[i].Count; j++)
                {
                    int gidx = mgg.replaceableSubgraphs[i][j].graphIdx;
                    ModelGraph mgraph = graphGroup.kidModelGraphs[gidx];
                    List<MeshComponent> mcmList = new List<MeshComponent>();
                    for (int k = 0; k < mgg.replaceableSubgraphs[i][j].nodeSets.Count; k++)
                    {
                        int cidx = mgg.replaceableSubgraphs[i][j].nodeSets[k].nodeIdx;
                        mcmList.Add(mgraph.meshComponents[cidx]);
                    }

                    // Each entry is a clone, so later edits to dynamic subgraphs do not touch the
                    // entries in replaceableSubgraphs.
                    Subgraph msg = mgg.replaceableSubgraphs[i][j].Clone() as Subgraph;
                    compset.Add(msg);
                }
                mgg.dynamicReplaceableSubgraphs.Add(compset);
            }

            // Other graphs keep their dynamic lists. Only entries that come from graph graphIdx
            // are overwritten in place with new clones. Each of those graphs'
            // dynamicReplaceableSubgraphs must have the same group and member layout as its
            // replaceableSubgraphs.
            for (int k = 0; k < graphGroup.kidModelGraphs.Count; k++)
            {
                if (k == graphIdx) continue;
                ModelGraph mKid = graphGroup.kidModelGraphs[k];
                for (int i = 0; i < mKid.replaceableSubgraphs.Count; i++)
                {
                    for (int j = 0; j < mKid.replaceableSubgraphs[i].Count; j++)
                    {
                        int gidx = mKid.replaceableSubgraphs[i][j].graphIdx;
                        if (gidx != graphIdx) continue;
                        ModelGraph mgraph = graphGroup.kidModelGraphs[gidx];
                        List<MeshComponent> mcmList = new List<MeshComponent>();
                        for (int kk = 0; kk < mKid.replaceableSubgraphs[i][j].nodeSets.Count; kk++)
                        {
                            int cidx = mKid.replaceableSubgraphs[i][j].nodeSets[kk].nodeIdx;
                            mcmList.Add(mgraph.meshComponents[cidx]);
                        }
                        mKid.dynamicReplaceableSubgraphs[i][j] = mKid.replaceableSubgraphs[i][j].Clone() as Subgraph;
                    }
                }
            }
        }

        /// <summary>
        /// For every kid graph, both lists are rebuilt. Each replaceableSubgraphs entry is replaced
        /// by its own clone, and the dynamic list receives a second, separate clone of that.
        /// </summary>
        public void ResetReplacebleSubgraphs()
        {
            for (int i = 0; i < graphGroup.kidModelGraphs.Count; i++)
            {
                ModelGraph mg = graphGroup.kidModelGraphs[i];
                mg.dynamicReplaceableSubgraphs = new List<List<Subgraph>>();
                for (int j = 0; j < mg.replaceableSubgraphs.Count; j++)
                {
                    List<Subgraph> Sgl = new List<Subgraph>();

                    for (int k = 0; k < mg.replaceableSubgraphs[j].Count; k++)
                    {
                        int gidx = mg.replaceableSubgraphs[j][k].graphIdx;
                        ModelGraph mgg = graphGroup.kidModelGraphs[gidx];

                        List<MeshComponent> mcmlist0 = new List<MeshComponent>();
                        List<MeshComponent> mcmlist = new List<MeshComponent>();
                        for (int l = 0; l < mg.replaceableSubgraphs[j][k].nodeSets.Count; l++)
                        {
                            // componentIndex is used to look up components in both the graph's
                            // original and current component lists. Every index must be valid in
                            // both.
                            int cidx = mg.replaceableSubgraphs[j][k].nodeSets[l].meshComponent.componentIndex;
                            mcmlist0.Add(mgg.originalGraph.meshComponents[cidx]);
                            mcmlist.Add(mgg.meshComponents[cidx]);
                        }

                        mg.replaceableSubgraphs[j][k] = mg.replaceableSubgraphs[j][k].Clone() as Subgraph;

                        Subgraph sg = mg.replaceableSubgraphs[j][k].Clone() as Subgraph;

                        Sgl.Add(sg);
                    }
                    mg.dynamicReplaceableSubgraphs.Add(Sgl);
                }
            }
        }

        public void RandomReplace()
        {
            // Picks a random group whose first entry is replaceable. At least one such group must
            // exist or the loop never ends, and an empty list makes the first indexing throw.
            Random rd = new Random();
            int lstCount = modelGraph.dynamicReplaceableSubgraphs.Count;
            int index = rd.Next(lstCount);
            while (!modelGraph.dynamicReplaceableSubgraphs[index][0].isReplaceable)
                index = rd.Next(lstCount);
            int subgCount = modelGraph.dynamicReplaceableSubgraphs[index].Count;
            int index1 = rd.Next(subgCount);
            Subgraph sg = modelGraph.dynamicReplaceableSubgraphs[index][index1];
            // Retries until the chosen member comes from a different graph and either it or the
            // group's first entry has nodes. A group with no such member keeps this loop running.
            while (true)
            {
                if (sg.graphIdx != modelGraph.graphIndex && (sg.nodeSets.Count != 0 || modelGraph.dynamicReplaceableSubgraphs[index][0].nodeSets.Count != 0))
                    break;
                index1 = rd.Next(subgCount);
                sg = modelGraph.dynamicReplaceableSubgraphs[index][index1];
            }

            // After the swap, candidate lists, ground contact and the per-axis precomputation
            // (axes 0, 1, 2) are rebuilt in that order. The view's component list and contact
            // points are then refreshed from the changed graph.
            ReplaceASubgraph(index, sg);
            UpdateReplaceableSubgraph(modelGraph.graphIndex, null);
            FindGroundTouching(modelGraph);
            PreComputerReplicableNodesXYZ(0);
            PreComputerReplicableNodesXYZ(1);
            PreComputerReplicableNodesXYZ(2);

            meshComponents = modelGraph.meshComponents;
            contactPnts = new List<Vector3d>();
            for (int i = 0; i < modelGraph.contacts.Count; i++)
                contactPnts.Add(modelGraph.contacts[i].pos);
            Program.GetFormMain().GetGraphView().Refresh();
        }

        public void UpdateReplaceableSubgraph(int graphIdx, List<Subgraph> replaceSubgraphs)
        {
            // preCount is the number of leading dynamic groups that survive. All later groups are
            // removed and rebuilt below.
            int preCount = modelGraph.preGroupTypes.Count;

            // update modelGraph's replaceable subgraph by the graphGroup (selected subsets)                       
            int replabSgCount = modelGraph.dynamicReplaceableSubgraphs.Count;
            // Twin sets are copies of graphGroup's semi-symmetric groups, with the member that
            // belongs here moved to the front.
            List<List<Subgraph>> twinSubgraphSetslist = new List<List<Subgraph>>();
            if (graphGroup.semiSymSubgraphs != null)
            {
                // With explicit replacements, a group is copied when one of its members has the
                // same graphIdx as a replacement and IsMatched accepts it. That member is swapped
                // out for the replacement. If several members match, the last one wins.
                if (replaceSubgraphs != null)
                {
                    for (int i = 0; i < replaceSubgraphs.Count; i++)
                    {
                        for (int j = 0; j < graphGroup.semiSymSubgraphs.Count; j++)
                        {
                            int what = -1;
                            List<Subgraph> semiSgg = new List<Subgraph>();
                            for (int k = 0; k < graphGroup.semiSymSubgraphs[j].Count; k++)
                            {
                                Subgraph ssg0 = graphGroup.semiSymSubgraphs[j][k];

                                semiSgg.Add(ssg0);
                                if (replaceSubgraphs[i].graphIdx != ssg0.graphIdx) continue;

                                if (replaceSubgraphs[i].IsMatched(ssg0))
                                    what = k;
                            }
                            if (what != -1)
                            {
                                semiSgg.RemoveAt(what);
                                semiSgg.Insert(0, replaceSubgraphs[i]);
                                twinSubgraphSetslist.Add(semiSgg);
                            }
                        }
                    }
                }
                else
                {
                    // Without replacements, the member belonging to the current graph's index is
                    // moved to the front of the copy. If several belong to that graph, the last
                    // one is chosen.
                    for (int j = 0; j < graphGroup.semiSymSubgraphs.Count; j++)
                    {
                        int what = -1;
                        List<Subgraph> semiSgg = new List<Subgraph>();
                        for (int k = 0; k < graphGroup.semiSymSubgraphs[j].Count; k++)
                        {
                            Subgraph ssg0 = graphGroup.semiSymSubgraphs[j][k];

                            semiSgg.Add(ssg0);
                            if (modelGraph.graphIndex == ssg0.graphIdx)
                                what = k;
                        }
                        if (what != -1)
                        {
                            Subgraph ssg = semiSgg[what];
                            semiSgg.RemoveAt(what);
                            semiSgg.Insert(0, ssg);
                            twinSubgraphSetslist.Add(semiSgg);
                        }
                    }
                }
            }
            // Removes from the end back to preCount so the indices still to be removed stay valid.
            // For example, with 7 groups and preCount 4, indices 6, 5 and 4 are removed.
            for (int i = replabSgCount - 1; i >= preCount; i--)
                graphGroup.kidModelGraphs[graphIdx].dynamicReplaceableSubgraphs.RemoveAt(i);
            graphGroup.FindPreGroupSubgraphs(graphGroup.kidModelGraphs[graphIdx]);

            // Active nodes are those whose type is not one of the pre-group types.
            modelGraph.activeNodes = new List<ModelGraphNode>();
            foreach (ModelGraphNode mn in modelGraph.graphNodes)
            {
                if (!modelGraph.preGroupTypes.Contains(mn.nodeType))
                    modelGraph.activeNodes.Add(mn);
            }

            // Symmetry sets for the CHAIR subtype are appended first, then the twin sets, after
            // the retained pre-group entries.
            List<List<Subgraph>> symSubgraphSets = graphGroup.SearchSymmetrySubgraphForOneGraph(graphIdx, SUBTYPES.CHAIR);
            modelGraph.dynamicReplaceableSubgraphs.AddRange(symSubgraphSets);
            modelGraph.dynamicReplaceableSubgraphs.AddRange(twinSubgraphSetslist);
        }
    }
}
