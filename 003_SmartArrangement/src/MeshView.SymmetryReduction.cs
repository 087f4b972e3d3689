/*
 * Simplifies component graphs of segmented models and handles the view's coloring, picking and
 * error measurement. SimplifyGraph runs a fixed pipeline: it drops nodes without edges, merges
 * connected nodes whose symmetric partners lie along the same axis into paired nodes, merges every
 * remaining pair into one node, absorbs nearly enclosed single-neighbour nodes, trims the smallest
 * nodes down to a size cap, and recomputes functionalities, indices and adjacency. Every merge and
 * removal goes through MergeNodes and RemoveNode, which repoint or rebuild edges in place, and
 * several passes share the per-node tag flag, resetting it before and after use. The selection
 * methods pick the embedded item nearest a 2D mouse position within a fixed distance, and
 * ComputeMatchingError scores two sets of box corners by symmetric mean nearest-point distance.
 */
using MyGeometry;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Tao.Platform.Windows;
using Tao.OpenGl;
using System.IO;
using System.Linq;
using HeuristicLab.Data;
using HeuristicLab.Analysis;
using DataPoint = HeuristicLab.Analysis.DataPoint;

namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Rotates the whole mesh about the midpoint of the first two selected components'
        /// centroids so that the line joining the centroids is brought onto the x axis; with fewer
        /// than two selections nothing happens.
        /// </summary>
        public void RectifyModel()
        {
            if (selectedMeshComponents.Count < 2) return;

            var mc1 = selectedMeshComponents[0];
            var mc2 = selectedMeshComponents[1];
            var sum_x = 0.0;
            var sum_y = 0.0;
            var sum_z = 0.0;
            // Each centroid is the plain mean of the vertex positions, read from the flat xyz
            // array in strides of three; a component with zero vertices divides zero by zero and
            // yields NaN coordinates.
            for (int i = 0, v = 0; i < mc1.vertexCount; i++, v += 3)
            {
                sum_x += mc1.vertexPos[v];
                sum_y += mc1.vertexPos[v + 1];
                sum_z += mc1.vertexPos[v + 2];
            }
            sum_x /= mc1.vertexCount;
            sum_y /= mc1.vertexCount;
            sum_z /= mc1.vertexCount;
            var p1 = new Vector3d(sum_x, sum_y, sum_z);

            sum_x = 0.0;
            sum_y = 0.0;
            sum_z = 0.0;
            for (int i = 0, v = 0; i < mc2.vertexCount; i++, v += 3)
            {
                sum_x += mc2.vertexPos[v];
                sum_y += mc2.vertexPos[v + 1];
                sum_z += mc2.vertexPos[v + 2];
            }
            sum_x /= mc2.vertexCount;
            sum_y /= mc2.vertexCount;
            sum_z /= mc2.vertexCount;
            var p2 = new Vector3d(sum_x, sum_y, sum_z);

            // The rotation pivots on the midpoint so that both centroids stay symmetric about it
            // after the transform.
            var origin = 0.5 * (p1 + p2);

            var v1 = (p2 - p1).Normalize();
            var v2 = new Vector3d(1.0, 0.0, 0.0);
            // Flipping the direction into the +x half-space keeps the angle at or below 90
            // degrees, so a direction of (-1, 0, 0) needs no rotation rather than a half turn.
            if (v1.Dot(v2) < 0.0)
                v1 = new Vector3d() - v1;

            var cosValue = v1.Dot(v2);
            // Both vectors are unit length, so acos of their dot product is the angle between
            // them; for v1 = (0, 1, 0) this is π/2 and the cross product v1 × (1, 0, 0) is (0, 0,
            // -1).
            var a = Math.Acos(cosValue);
            var r = v1.Cross(v2);
            // A zero cross product means that the direction is already along x after the flip, so
            // the method returns early without transforming or refreshing.
            if (r.Length() == 0.0) return;
            var axis = r.Normalize();
            var rotMatrix = Matrix4d.RotationMatrix(axis, a);
            // The transform is applied to the entire mesh of the record, not only to the two
            // selected components.
            this.meshRecord.Mesh.Transform(rotMatrix, origin);

            this.Refresh();

        }



        #region symmetry reduction


        /// <summary>
        /// Classifies the offset from a node to its symmetric partner by the first dominant axis: 1
        /// when |x| exceeds 0.5, otherwise 2 when |y| does, otherwise 3. For a unit offset of (0.6,
        /// 0.8, 0) the result is 1 because x is tested first. The node must have a non-null
        /// symmetry partner.
        /// </summary>
        public int GetSymmetryIndex(ComponentGraphNode node)
        {
            var delta = node.symmetry.pos - node.pos;
            var dir = delta.Normalize();
            if (Math.Abs(dir.x) > 0.5) return 1;
            if (Math.Abs(dir.y) > 0.5) return 2;
            return 3;
        }

        /// <summary>
        /// comb1 and comb2 hold the starting layer index of each consecutive layer group. Group j
        /// covers the layers from comb[j] (0 for the first group, whatever comb[0] holds) up to
        /// comb[j+1], and the last group runs to the final layer; with comb = [0, 2, 5] and 7
        /// layers the groups are [0,2), [2,5) and [5,7). Groups with the same j are compared across
        /// the two graphs and one failure rejects the pair. comb2 is indexed using comb1's length,
        /// so it needs at least as many entries.
        /// </summary>
        public bool IsCompatible(ComponentGraph g1, ComponentGraph g2, int[] comb1, int[] comb2)
        {
            var layernodes1 = g1.layer_nodes;
            var layernodes2 = g2.layer_nodes;
            for (int j = 0; j < comb1.Length; j++)
            {
                var nodes1 = new List<ComponentGraphNode>();
                var start = j == 0 ? 0 : comb1[j];
                var end = j + 1 < comb1.Length ? comb1[j + 1] : layernodes1.Count;
                for (int k = start; k < end; k++)
                {
                    nodes1.AddRange(layernodes1[k]);
                }

                var nodes2 = new List<ComponentGraphNode>();
                start = j == 0 ? 0 : comb2[j];
                end = j + 1 < comb2.Length ? comb2[j + 1] : layernodes2.Count;
                for (int k = start; k < end; k++)
                {
                    nodes2.AddRange(layernodes2[k]);
                }

                if (!IsCompatible(nodes1, nodes2)) return false;
            }

            return true;
        }

        /// <summary>
        /// Every node in nodes1 that carries symmetry functions must share at least one of them
        /// with some node in nodes2, and nodes without functions are ignored. The test runs in one
        /// direction only, so swapping the lists can change the answer, and an empty nodes2 fails
        /// as soon as nodes1 holds such a node.
        /// </summary>
        public bool IsCompatible(List<ComponentGraphNode> nodes1, List<ComponentGraphNode> nodes2)
        {
            foreach (var mi in nodes1)
            {
                if (mi.symmfuncs.Count > 0)
                {
                    bool isCompatible = false;
                    foreach (var mi2 in nodes2)
                    {
                        var intersection = mi.symmfuncs.Intersect(mi2.symmfuncs);
                        if (intersection.Count() > 0)
                        {
                            isCompatible = true;
                            break;
                        }
                    }
                    if (!isCompatible) return false;
                }
            }

            return true;
        }

        public void SimplifyGraphs(List<ComponentGraph> graphs)
        {
            foreach (var graph in graphs)
                SimplifyGraph(graph);
        }

        /// <summary>
        /// Order matters here: grouping relies on the symmetry links that CollapseSymmetry then
        /// consumes, and node indices and adjacency are rebuilt last because every earlier step
        /// adds and removes nodes.
        /// </summary>
        public void SimplifyGraph(ComponentGraph g)
        {
            RemoveDisconnectedNodes(g);

            GroupSymmetry(g);
            CollapseSymmetry(g);
            //isolate merge (close to empty space)
            MergeSymmetryIsolatedParts(g);


            ReduceGraph(g);

            RecomputeFunctionalities(g);

            g.SetNodeIndex();
            g.GetNodeAdjacency();

        }

        /// <summary>
        /// Nodes are collected first and removed afterwards because RemoveNode edits g.nodes, which
        /// cannot change while the foreach is enumerating it.
        /// </summary>
        public void RemoveDisconnectedNodes(ComponentGraph g)
        {
            var torem = new List<ComponentGraphNode>();
            foreach(var node in g.nodes)
            {
                var curnode = node;
                if (curnode.edges.Count < 1)
                    torem.Add(curnode);
            }

            foreach(var i in torem)
            {
                var curnode = i;
                RemoveNode(curnode, g);
            }
        }

        /// <summary>
        /// Works in two phases. First it repeatedly finds a connected set of nodes joined by
        /// non-symmetry edges whose partners lie along the same axis, merges that set and
        /// separately the list of their partners, and links the two results as partners. Then it
        /// groups symmetry triplets that IsMergeable accepts and merges each group into one paired
        /// triplet.
        /// </summary>
        public void GroupSymmetry(ComponentGraph g)
        {
            ComponentGraphNode curnode;

            foreach (var node in g.nodes)
            {
                curnode = node;
                curnode.tag = false;
            }
            //merge nodes
            while (true)
            {
                var symm = new List<ComponentGraphNode>();
                var symm_symm = new List<ComponentGraphNode>();
                foreach (var node in g.nodes)
                {
                    curnode = node;
                    // The tag marks nodes already claimed by a search, so no node lands in two
                    // sets.
                    if (curnode.tag) continue;
                    if (curnode.symmetry == null) continue;
                    var symmIndex = GetSymmetryIndex(curnode);
                    var q = new Queue<ComponentGraphNode>();
                    q.Enqueue(curnode);
                    symm.Add(curnode);
                    symm_symm.Add(curnode.symmetry);
                    curnode.tag = true;
                    while (q.Count > 0)
                    {
                        var curr = q.Dequeue();
                        foreach (var edge in curr.edges)
                        {
                            if (edge.type == ComponentEdgeType.Symmetry) continue;
                            var adj = edge.start == curr ? edge.end : edge.start;

                            // A neighbour joins only if it is untagged, has its own partner, is
                            // not the current node's partner (which would put both halves of a
                            // pair on one side), and its partner lies along the same axis as the
                            // seed's.
                            if (!adj.tag && adj.symmetry != null && adj != curr.symmetry && GetSymmetryIndex(adj) == symmIndex)
                            {
                                q.Enqueue(adj);
                                symm.Add(adj);
                                symm_symm.Add(adj.symmetry);
                                adj.tag = true;
                            }
                        }
                    }
                    // A seed with no qualifying neighbour is discarded and the scan moves on; its
                    // tag stays set, so later scans in this loop skip it as well.
                    if (symm.Count > 1)
                        break;
                    else
                    {
                        symm.Clear();
                        symm_symm.Clear();
                    }

                }

                if (symm.Count > 1)
                {
                    // The set and the list of its partners are merged separately and then pointed
                    // at each other, so the pairing is kept at the coarser level.
                    var tmpnode = MergeNodes(symm, g);
                    var tmpnode2 = MergeNodes(symm_symm, g);
                    tmpnode.issymmetrymerge = tmpnode2.issymmetrymerge = true;
                    tmpnode.symmetry = tmpnode2;
                    tmpnode2.symmetry = tmpnode;
                }
                else
                    break;
            }

            foreach (var node in g.nodes)
            {
                curnode = node;
                curnode.tag = false;
            }
            // Triplets are rebuilt from the new partner links before they are grouped.
            g.GetSymmetryTriplets();
            //further group symmtry triplet
            var n = g.symmtryTriplets.Count;
            var triplets = new List<List<SymmetryTriplet>>();
            // Triplet i collects every later triplet that IsMergeable accepts against it, so one
            // triplet can appear in several groups; for example, if triplets 0, 1 and 2 all match,
            // the groups {0,1,2} and {1,2} are both formed.
            for (int i = 0; i < n - 1; i++)
            {
                var t1 = g.symmtryTriplets[i];
                var m_triplets = new List<SymmetryTriplet>();
                m_triplets.Add(t1);
                for (int j = i + 1; j < n; j++)
                {
                    var t2 = g.symmtryTriplets[j];
                    if (IsMergeable(t1, t2))
                    {
                        m_triplets.Add(t2);
                    }
                }
                if (m_triplets.Count > 1)
                    triplets.Add(m_triplets);
            }

            foreach (var tri in triplets)
            {
                var caretani = new List<ComponentGraphNode>();
                var caretani2 = new List<ComponentGraphNode>();
                foreach (var tri2 in tri)
                {
                    // The entries at index 0 and 1 are gathered into separate lists so that each
                    // side merges on its own; the entry at index 2 is identical across the group
                    // because IsMergeable requires it, and it is reused in the new triplet.
                    caretani.Add(tri2.nodes[0]);
                    caretani2.Add(tri2.nodes[1]);
                }
                var node1 = MergeNodes(caretani, g);
                var node2 = MergeNodes(caretani2, g);

                foreach (var tri2 in tri)
                {
                    g.symmtryTriplets.Remove(tri2);
                }
                // MergeNodes yields null when a node of the group is no longer in the graph, for
                // example after an earlier group merged it; the old triplets are still removed,
                // but no replacement is added.
                if (node1 == null || node2 == null) continue;
                var ground = tri[0].nodes[2];

                node1.symmetry = node2;
                node2.symmetry = node1;

                var newtri = new SymmetryTriplet(node1, node2, ground, tri[0].functionality);
                g.symmtryTriplets.Add(newtri);
            }
            // Triplets and per-node symmetry functions are recomputed so that later steps see the
            // merged nodes.
            g.GetSymmetryTriplets();
            g.FindNodeSymmfuncs();
        }

        /// <summary>
        /// Merges nodes with their partners, one pair per pass, until no node in the graph has a
        /// partner. Each scan keeps the last such node it finds. When MergeNodes refuses a pair,
        /// both links are cleared so the same pair is not chosen again.
        /// </summary>
        public void CollapseSymmetry(ComponentGraph g)
        {
            while (true)
            {
                ComponentGraphNode a = null;
                ComponentGraphNode b = null;
                foreach (var node in g.nodes)
                {
                    if (node.symmetry != null)
                    {
                        a = node;
                        b = node.symmetry;
                    }
                }
                ComponentGraphNode newnode = null;
                if (a != null && b != null)
                {
                    newnode = MergeNodes(a, b, g);
                }
                else
                {
                    break;
                }

                if (null == newnode)
                {
                    a.symmetry = null;
                    b.symmetry = null;
                }
            }
        }

        /// <summary>
        /// While the graph has more than opt.ClusterNumber nodes, finds the first untagged node
        /// that has exactly one non-symmetry neighbour with a non-null kids list, and merges the
        /// two if IsMergable accepts. Stops when no candidate remains.
        /// </summary>
        public void MergeSymmetryIsolatedParts(ComponentGraph g)
        {
            ComponentGraphNode curnode;

            foreach (var node in g.nodes)
            {
                curnode = node;
                curnode.tag = false;
            }
            while (g.nodes.Count > opt.ClusterNumber)
            {
                ComponentGraphNode src = null;
                ComponentGraphNode tar = null;
                foreach (var node in g.nodes)
                {
                    curnode = node;
                    if (curnode.tag) continue;
                    var neighbors = new List<ComponentGraphNode>();
                    foreach (var edge in curnode.edges)
                    {
                        if (edge.type == ComponentEdgeType.Symmetry) continue;
                        var cnode = edge.start == curnode ? edge.end : edge.start;
                        neighbors.Add(cnode);
                    }
                    // Neighbours are counted once per edge, so two edges to the same node count as
                    // two neighbours and disqualify the candidate.
                    if (neighbors.Count == 1 && neighbors[0].kids != null)
                    {
                        src = curnode;
                        tar = neighbors[0];
                        break;
                    }

                }
                if (src != null && tar != null)
                {
                    // A refused candidate is tagged so that the next scan moves past it instead of
                    // finding it again indefinitely.
                    if (IsMergable(src, tar))
                        MergeNodes(src, tar, g);
                    else
                        src.tag = true;
                }
                else
                {
                    break;
                }
            }

            foreach (var node in g.nodes)
            {
                curnode = node;
                curnode.tag = false;
            }
        }


        /// <summary>
        /// Removes the node with the smallest bounding-box volume, one at a time, until the count
        /// reaches opt.MAXGRAPHNODESIZE. A graph below the cap returns before logging; at exactly
        /// the cap no node is removed but the log line is still written.
        /// </summary>
        public void ReduceGraph(ComponentGraph g)
        {
            //make the graph smaller
            
            if (g.nodes.Count < opt.MAXGRAPHNODESIZE) return;
            int idealNumOfNodes = opt.MAXGRAPHNODESIZE;
            while (g.nodes.Count > idealNumOfNodes)
            {
                var minVol = double.MaxValue;
                ComponentGraphNode nodeToRemove = null;
                foreach (var node in g.nodes)
                {
                    var vol = node.boundingBox.GetVolume();
                    if (vol < minVol)
                    {
                        nodeToRemove = node;
                        minVol = vol;
                    }
                }
                // nodeToRemove stays null only when no volume compares below double.MaxValue, for
                // instance when all volumes are NaN, and breaking out then prevents an endless
                // loop.
                if (nodeToRemove == null) break;
                // RemoveNode links the removed node's neighbours to each other, so trimming keeps
                // the remaining nodes connected.
                RemoveNode(nodeToRemove, g);
            }

            Program.OutputText("graph size reduced to ... " + g.nodes.Count, true);
        }


        /// <summary>
        /// Each node's functionalities are computed from a one-element list, that is, as if the
        /// node stood alone.
        /// </summary>
        public void RecomputeFunctionalities(ComponentGraph g)
        {
            List<ComponentGraphNode> testlists;
            foreach (var node in g.nodes)
            {
                testlists = new List<ComponentGraphNode>();
                testlists.Add(node);
                node.functionalities = ComponentGraph.GetFunctionalities(testlists);
            }
        }

        /// <summary>
        /// Folds the list from left to right into one node. At least one element is required; a
        /// single-element list returns its node unchanged, and once any pairwise merge returns null
        /// the final result is null.
        /// </summary>
        public ComponentGraphNode MergeNodes(List<ComponentGraphNode> nodes, ComponentGraph g)
        {
            var n = nodes.Count;
            var retnode = nodes[0];
            for (int i = 1; i < n; i++)
            {
                var node = nodes[i];
                retnode = MergeNodes(retnode, node, g);
            }

            return retnode;
        }

        /// <summary>
        /// Replaces two graph nodes with a new combined node. Every edge of either node is
        /// repointed at the new node, the two originals are swapped out of g.nodes, and equal edges
        /// are dropped before adjacency is rebuilt. Returns null with no change when either node is
        /// not in the graph.
        /// </summary>
        public ComponentGraphNode MergeNodes(ComponentGraphNode node1, ComponentGraphNode node2, ComponentGraph g)
        {
            if (g.nodes.Contains(node1) == false || g.nodes.Contains(node2) == false)
                return null;

            //build a new node
            var newnode = new ComponentGraphNode(node1, node2);

            //adjust edges
            foreach (var edge1 in node1.edges)
            {
                // Edges are rewritten in place, so neighbours keep the same edge objects, which
                // now point at the new node; an edge held by both nodes ends up with the new node
                // at both ends.
                if (edge1.start == node1)
                {
                    edge1.start = newnode;
                }
                else edge1.end = newnode;
            }

            foreach (var edge2 in node2.edges)
            {
                if (edge2.start == node2)
                {
                    edge2.start = newnode;
                }
                else
                {
                    edge2.end = newnode;
                }
            }

            g.nodes.Remove(node1);
            g.nodes.Remove(node2);
            g.nodes.Add(newnode);

            newnode.symmfuncs.AddRange(node1.symmfuncs);
            // The pairwise scan keeps the first edge of each group that Equals reports as equal
            // and marks the rest for removal, which costs O(n²) comparisons plus the list lookups.
            var n = g.edges.Count;
            var toremove = new List<ComponentGraphEdge>();
            for (int i = 0; i < n - 1; i++)
            {
                var edge = g.edges[i];
                if (toremove.Contains(edge)) continue;
                for (int j = i + 1; j < n; j++)
                {
                    var otheredge = g.edges[j];
                    if (toremove.Contains(otheredge)) continue;
                    if (edge.Equals(otheredge))
                    {
                        toremove.Add(otheredge);
                    }
                }
            }
            foreach (var edge in toremove)
            {
                g.edges.Remove(edge);
            }

            //rebuild adjacency
            g.BuildAdjacency();

            //assign the color to the node

            newnode.color = node2.color; newnode.colorIndex = node2.colorIndex;
            // The new node takes node2's color, which is then pushed down to its cuboid
            // components.
            newnode.AssignCuboidComponentsColor();

            return newnode;
        }

        /// <summary>
        /// Deletes a node and joins its non-symmetry neighbours to each other with Contact edges,
        /// so that paths through it survive. A node that is not in the graph is ignored.
        /// </summary>
        public void RemoveNode(ComponentGraphNode node, ComponentGraph g)
        {
            if (!g.nodes.Contains(node)) return;
            var neighbors = new List<ComponentGraphNode>();

            // Neighbours are gathered before the node's edges are discarded, because afterwards
            // they can no longer be found.
            foreach (var edge in node.edges)
            {
                if (edge.type == ComponentEdgeType.Symmetry) continue;
                var neighbor = edge.start == node ? edge.end : edge.start;
                neighbors.Add(neighbor);
            }

            g.nodes.Remove(node);

            //remove edges
            foreach (var edge in node.edges)
            {
                // All of the node's edges, symmetry edges included, leave g.edges.
                g.edges.Remove(edge);
            }

            // Each neighbour's edge list is rebuilt, keeping only non-symmetry edges that do not
            // touch the removed node.
            foreach (var neighbor in neighbors)
            {
                var edgelist = new List<ComponentGraphEdge>();
                foreach (var edge in neighbor.edges)
                {
                    if (edge.type == ComponentEdgeType.Symmetry) continue;
                    if (edge.start != node && edge.end != node)
                        edgelist.Add(edge);
                }
                neighbor.edges = edgelist;
            }

            //add edge 
            var n = neighbors.Count;
            // Every pair of neighbours gets a Contact edge unless g.edges already contains an
            // equal one, so three neighbours A, B and C yield up to three edges: A–B, A–C and B–C.
            for (int i = 0; i < n - 1; i++)
            {
                var neighbor1 = neighbors[i];
                for (int j = i + 1; j < n; j++)
                {
                    var neighbor2 = neighbors[j];
                    var complementaryEdge = new ComponentGraphEdge(neighbor1, neighbor2, false);
                    complementaryEdge.type = ComponentEdgeType.Contact;
                    if (!g.edges.Contains(complementaryEdge))
                    {
                        g.edges.Add(complementaryEdge);
                        neighbor1.edges.Add(complementaryEdge);
                        neighbor2.edges.Add(complementaryEdge);
                    }
                }
            }

            //remove node color
            node.color = colorMall[DEFAULTCOLORINDEX];
            // The removed node is reset to the default color, so its cuboid components are drawn
            // in the default color.
            node.colorIndex = DEFAULTCOLORINDEX;
            node.AssignCuboidComponentsColor();
        }

        #endregion

        #region merge criteria


        /// <summary>
        /// Accepts when tar's box fills more than 95% of the box that bounds both, meaning src adds
        /// little outside tar. A tar volume of 10 with a joint volume of 10.4 gives 0.96 and is
        /// accepted; a joint volume of 11 gives about 0.91 and is refused. A zero joint volume
        /// gives NaN, which fails the comparison.
        /// </summary>
        public bool IsMergable(ComponentGraphNode src, ComponentGraphNode tar)
        {
            var nodes = new List<PolyProxy>();
            nodes.Add(src.boundingBox);
            nodes.Add(tar.boundingBox);

            var udbox = HelperFunction.FindBoundingBox(nodes);
            var tarvol = tar.boundingBox.GetVolume();
            var udvol = udbox.GetVolume();

            return tarvol / udvol > 0.95;
        }

        /// <summary>
        /// Triplets group only when they share functionality, the third node and both flags, when
        /// their first nodes have the same symmetry axis, and when those nodes' surface areas are
        /// close.
        /// </summary>
        public bool IsMergeable(SymmetryTriplet t1, SymmetryTriplet t2)
        {
            var isSameFunctionality = t1.functionality == t2.functionality
                                        &&
                                        t1.nodes[2] == t2.nodes[2] && t1.isgroundtouching == t2.isgroundtouching
                                        && t1.isuptriangle == t2.isuptriangle;

            if (!isSameFunctionality) return false;

            var node11 = t1.nodes[0];
            var node12 = t2.nodes[0];
            if (GetSymmetryIndex(node11) != GetSymmetryIndex(node12)) return false;

            var vol11 = node11.meshSurfaceArea;
            var vol12 = node12.meshSurfaceArea;
            // The relative difference |a−b|/(a+b) must be at most 0.5: areas of 3 and 1 give 0.5
            // and pass, while 4 and 1 give 0.6 and fail. The 1e-6 term keeps two zero areas from
            // dividing by zero.
            var r = Math.Abs(vol11 - vol12) / Math.Abs(vol11 + vol12 + 1.0e-6);
            if (r > 0.5) return false;

            return true;
        }

        #endregion


        #region assign color

        /// <summary>
        /// Colors leaf nodes by layer group, using the same comb layout as IsCompatible; group j
        /// gets colorMall[j], so comb cannot have more entries than colorMall has colors.
        /// </summary>
        public void AssignColor(ComponentGraph g, int[] comb)
        {
            //comb here reflects start index of nodes in layer
            var layernodes = g.layer_nodes;
            
            for (int j = 0; j < comb.Length; j++)
            {
                var nodes = new List<ComponentGraphNode>();
                var start = j == 0 ? 0 : comb[j];
                var end = j + 1 < comb.Length ? comb[j + 1] : layernodes.Count;
                for (int k = start; k < end; k++)
                {
                    foreach (var node in layernodes[k])
                    {
                        var curnode = node;
                        nodes.AddRange(curnode.GetLeafNodes());
                    }
                }

                foreach(var node in nodes)
                {
                    var curnode = node;
                    curnode.cuboidMeshComponent.color = colorMall[j];
                }
            }
        }

        /// <summary>
        /// StoreOriginalNodes runs first so that original_nodes is filled; colors then cycle
        /// through colorMall and restart at index 0 for every graph.
        /// </summary>
        public void AssignRandomColor()
        {
            foreach (var g in spatialgraphs)
            {
                g.StoreOriginalNodes();
                var count = 0;
                foreach (var node in g.original_nodes)
                {
                    node.cuboidMeshComponent.color = colorMall[(count++) % colorMall.Length];
                }
            }
        }

        /// <summary>
        /// Starts at palette index 11 and steps forward, wrapping with modulo; with 12 colors the
        /// sequence is 11, 0, 1, and so on, and it is the same for every graph in node order.
        /// </summary>
        public void AssignColor2Graph(ComponentGraph g)
        {
            var count = 11;
            foreach(var node in g.nodes)
            {
                AssignColor2Node(node, count++ % colorMall.Length);
            }
        }

        public void AssignColor2Graph(ComponentGraph g, int colorindex)
        {
            foreach (var node in g.nodes)
            {
                AssignColor2Node(node, colorindex);
            }
        }

        public void ReAssignGraphColors()
        {
            if(currGraphs2Process != null)
                foreach (var g in currGraphs2Process)
                    AssignColor2Graph(g);
        }

        public void UncolorAllNodes()
        {
            if (currentComponentGraph != null)
            {
                foreach (var node in currentComponentGraph.nodes)
                {
                    AssignColor2Node(node, DEFAULTCOLORINDEX);
                }
            }
        }


        #endregion

        #region graph match

        /// <summary>
        /// Replaces each node's sample points with numofsamples uniform samples taken from its
        /// cuboid component's mesh.
        /// </summary>
        public void SampleParts(ComponentGraph g, int numofsamples)
        {
            foreach(var node in g.nodes)
            {
                var sampler = new SurfaceSampler(node.cuboidMeshComponent.mesh);
                node.samplepoints = sampler.GetUniformSampling(numofsamples);
            }
        }

        #endregion

        #region selection handler
        /// <summary>
        /// Picks the node whose embeddingPoint is nearest the mouse across all processed graphs and
        /// makes its graph current. If the nearest node is farther than 200, the part selection is
        /// cleared, but currentComponentGraph keeps the graph set inside the loop.
        /// </summary>
        public void SelectPart(Vector2d mousepos)
        {
            if (currGraphs2Process == null) return;
            var mind = double.MaxValue;
            foreach(var g in currGraphs2Process)
            {
                foreach(var node in g.nodes)
                {
                    var d = (node.embeddingPoint - mousepos).Length();
                    if (d < mind)
                    {
                        this.currPart = node;
                        this.currentComponentGraph = g;
                        mind = d;
                    }
                }
            }
            if (mind > 200.0)
                this.currPart = null;
        }

        /// <summary>
        /// Same nearest-point search over every spatial graph's allPAs; graphs without that list
        /// are skipped, and gindex records the winning graph's index.
        /// </summary>
        public void SelectPArr(Vector2d mousepos)
        {
            var mind = double.MaxValue;
            foreach (var g in spatialgraphs)
            {
                if (g.allPAs == null) continue;
                foreach (var pa in g.allPAs)
                {
                    var d = (pa.embeddingPoint - mousepos).Length();
                    if (d < mind)
                    {
                        this.currPA = pa;
                        this.gindex = g.graphIndex;
                        mind = d;
                    }
                }
            }

            if (mind > 200.0)
                this.currPA = null;
        }

        /// <summary>
        /// Same search over allSPAs. A hit within 200 also recolors the host graph so that the
        /// chosen item's groups stand out.
        /// </summary>
        public void SelectSPAbyPoint(Vector2d mousepos)
        {
            if (currGraphs2Process == null) return;
            var mind = double.MaxValue;
            foreach (var g in currGraphs2Process)
            {
                if (g.allSPAs == null) continue;
                foreach (var spa in g.allSPAs)
                {
                    var d = (spa.embeddingPoint - mousepos).Length();
                    if (d < mind)
                    {
                        this.currSPA = spa;
                        this.currentComponentGraph = g;
                        mind = d;
                    }
                }
            }

            if (mind > 200.0)
                this.currSPA = null;
            else
            {
                ColorSPA(currSPA);
            }
        }

        /// <summary>
        /// Resets every node of the host graph to the default color, then gives each group in parrs
        /// its own palette index 0, 1, 2 and so on; a node that appears in two groups keeps the
        /// later group's color.
        /// </summary>
        public void ColorSPA(SPA spa)
        {
            if (spa == null) return;

            foreach (var node in spa.hostgraph.nodes)
            {
                var curnode = (ComponentGraphNode)node;
                AssignColor2Node(curnode, DEFAULTCOLORINDEX);
            }
            var colorindex = 0;
            foreach (var pa in spa.parrs)
            {
                foreach (var node in pa.nodes)
                {
                    var curnode = node;
                    AssignColor2Node(curnode, colorindex);
                }
                colorindex++;
            }
        }

        /// <summary>
        /// Nearest pair by embedding point, cleared beyond a distance of 200; with an empty list
        /// the distance stays at double.MaxValue, so the selection is cleared.
        /// </summary>
        public void SelectPAPair(Vector2d mousepos)
        {
            if (allPAPairs == null) return;
            var mind = double.MaxValue;
            foreach (var pair in allPAPairs)
            {
                var d = (pair.embeddingPoint - mousepos).Length();
                if (d < mind)
                {
                    this.currPAPair = pair;
                    mind = d;
                }
            }

            if (mind > 200.0)
                this.currPAPair = null;
        }


        /// <summary>
        /// Uses a tighter radius of 150 than the other pickers, and selecting a node also makes its
        /// host graph current.
        /// </summary>
        public void SelectVisGraphNode(Vector2d mousepos)
        {
            if (visgraph == null) return;
            var mind = double.MaxValue;
            foreach (var node in visgraph.nodes)
            {
                var d = (node.pos - mousepos).Length();
                if (d < mind)
                {
                    this.currSelectedVisNode = node;
                    this.currentComponentGraph = currSelectedVisNode.gnode.hostgraph;
                    mind = d;
                }
            }
            if (mind > 150.0)
                this.currSelectedVisNode = null;
        }

        /// <summary>
        /// The offset is measured from the stored mouseDownPosition and added to oldpos, so
        /// repeated calls during one drag set an absolute position instead of accumulating.
        /// </summary>
        public void MoveVisGraphNode(Vector2d mousedpos, Vector2d mousepos)
        {
            if (this.currSelectedVisNode == null) return;
            var d = mousepos - mouseDownPosition;
            this.currSelectedVisNode.pos = currSelectedVisNode.oldpos + d;
        }

        /// <summary>
        /// Commits the dragged position as the new base for the next drag.
        /// </summary>
        public void UpdateVisGraphNode()
        {
            if (this.currSelectedVisNode != null)
                this.currSelectedVisNode.oldpos = currSelectedVisNode.pos;
        }



        #endregion


        /// <summary>
        /// Selects the spatial graphs whose classname equals the lowercased enum name, then
        /// prepares, simplifies and colors them and loads their original components and group info.
        /// At least one graph must match, since the first one becomes current.
        /// </summary>
        public void GetGraphs(ClassName classname)
        {
            var tmpGraphs = new List<ComponentGraph>();
            var cn = classname.ToString().ToLower();
            foreach (var g in spatialgraphs)
            {
                if (g.classname == cn)
                {
                    tmpGraphs.Add(g);
                }
            }

            //for bike, only use best-look models
            var judgeGraphs = new List<ComponentGraph>();
            // For BIKE only the matches at positions 0, 6, 8 and 10 are kept, so at least 11
            // matching graphs are required.
            if (opt.ClassName == ClassName.BIKE)
            {
                judgeGraphs.Add(tmpGraphs[0]);
                judgeGraphs.Add(tmpGraphs[6]);
                judgeGraphs.Add(tmpGraphs[8]);
                judgeGraphs.Add(tmpGraphs[10]);
                tmpGraphs = judgeGraphs;
            }

            // A positive NumModels2Test trims graphs from the end of the list until the count
            // fits.
            if (opt.NumModels2Test > 0)
                while (tmpGraphs.Count > opt.NumModels2Test)
                    tmpGraphs.RemoveAt(tmpGraphs.Count - 1);
            
            currGraphs2Process = tmpGraphs;

            GetCuboidComponents(tmpGraphs);
            SimplifyGraphs(tmpGraphs);
            foreach (var g in tmpGraphs)
                AssignColor2Graph(g);
            currentComponentGraph = tmpGraphs[0];

            Program.OutputText("get original components ... ", true);
            var avgNodeNum = 0;
            foreach (var g in tmpGraphs)
            {
                LoadMeshComponentsforGraph(g);
                avgNodeNum += g.original_nodes.Count;
            }
            // Integer division truncates the average; for example, 7 + 8 segments over two graphs
            // reports 7.
            avgNodeNum /= tmpGraphs.Count;
            Program.OutputText("average segment count = " + avgNodeNum, true);

            //only load group info
            LoadComponentGroupInfo();
            OutputAvgNodeCount();

            Program.OutputText("done ... ", true);
        }

        /// <summary>
        /// Measures how stable the extracted arrangement is under subsampling. After all matching
        /// graphs are prepared and a pattern is extracted from every one of them, 20 rounds each
        /// pick n/2 graphs (rounded down) at random, extract again, and record the matching error
        /// against the full-set result. The errors go to a per-class text file.
        /// </summary>
        public void EvaluateRobustness2Segmentation_RandomSelection(ClassName classname, int kclusters, int kconfig)
        {
            var tmpGraphs = new List<ComponentGraph>();
            var cn = classname.ToString().ToLower();
            foreach (var g in spatialgraphs)
            {
                if (g.classname == cn)
                {
                    tmpGraphs.Add(g);
                }
            }
            if (opt.NumModels2Test > 0)
                while (tmpGraphs.Count > opt.NumModels2Test)
                    tmpGraphs.RemoveAt(tmpGraphs.Count - 1);

            var gresults = new List<ComponentGraph>();
            GetCuboidComponents(tmpGraphs);
            ResetAllNodeColors(tmpGraphs);
            SimplifyGraphs(tmpGraphs);
            ResetAllNodeColors(tmpGraphs);
            //save original node tag to compare difference
            LoadOriginalMeshComponents(tmpGraphs);
            LoadComponentGroupInfo();
            ExtractPattern(tmpGraphs);

            var intersectionSet = this.finalConsistentArrangements;
            // The baseline is read before the loop, while meanConsistentArrangement still holds
            // the result for all graphs; each round then reads the value that its own
            // ExtractPattern call left there.
            var baseline = this.meanConsistentArrangement;
            this.meanConsistentArrangementList = new List<List<PolyProxy>>();
            this.consistentErrors = new List<double>();
            var res = new List<double>();
            var nIters = 20;
            for( int iter = 0; iter < nIters; iter++)
            {
                var n = tmpGraphs.Count;
                var data = new int[n];
                for (int i = 0; i < n; i++) data[i] = i;
                var indices = HelperFunction.ReservoirSampling(data, n / 2);
                var sampledGraphs = new List<ComponentGraph>();
                foreach (var index in indices)
                    sampledGraphs.Add(tmpGraphs[index]);

                ExtractPattern(sampledGraphs);
                var consistentArrangement = this.meanConsistentArrangement;
                meanConsistentArrangementList.Add(consistentArrangement);
                var error = ComputeMatchingError(baseline, consistentArrangement);
                consistentErrors.Add(error);
                Program.OutputText("#  --------------------------------   iteration " + iter + ":  error = " + error + "----------------------------", true);
                res.Add(error);
            }


            //write error to file
            var fn = ".\\res\\" + this.opt.ClassName + "_random_select.txt";
            // The true argument opens the file for appending, so results accumulate across runs;
            // the res directory must already exist.
            var sw = new StreamWriter(fn, true);
            foreach (var error in res)
            {
                var r = (double)error;
                sw.WriteLine(r.ToString());
            }
            sw.Close();
            Program.OutputText("writed to file " + fn, true);

            // The current graph is switched only when more than the embedding is to be shown.
            if(!this.opt.VisualizeEmbeddingOnly)
                this.currentComponentGraph = tmpGraphs[0];
            this.currGraphs2Process = tmpGraphs;
        }


        /// <summary>
        /// Symmetric mean nearest-point distance between the bounding-box corner points of the two
        /// node sets: each src point's distance to its closest tar point is averaged, the same is
        /// done the other way, and the two means are averaged. For src {(0,0,0)} and tar
        /// {(1,0,0),(3,0,0)} the means are 1 and (1+3)/2 = 2, giving 1.5.
        /// </summary>
        public double ComputeMatchingError(PA src, PA tar)
        {
            var src_points = new List<Vector3d>();
            var tar_points = new List<Vector3d>();
            foreach(var node in src.nodes)
            {
                foreach(var pt in node.boundingBox.points3)
                {
                    var p = (Point3)pt;
                    src_points.Add(p.pos);
                }
            }
            foreach (var node in tar.nodes)
            {
                foreach (var pt in node.boundingBox.points3)
                {
                    var p = (Point3)pt;
                    tar_points.Add(p.pos);
                }
            }

            //src to tar
            var diff1 = 0.0;
            foreach(var p in src_points)
            {
                var curp = p;
                var mind = double.MaxValue;
                foreach (var cp in tar_points)
                {
                    var curcp = cp;
                    var d = (curcp - curp).Length();
                    if( d < mind)
                    {
                        mind = d;
                    }
                }
                diff1 += mind;
            }
            // If either side has no points, its zero sum is divided by a zero count and the result
            // is NaN.
            diff1 /= src_points.Count;

            var diff2 = 0.0;
            foreach (var p in tar_points)
            {
                var curp = p;
                var mind = double.MaxValue;
                foreach (var cp in src_points)
                {
                    var curcp = cp;
                    var d = (curcp - curp).Length();
                    if (d < mind)
                    {
                        mind = d;
                    }
                }
                diff2 += mind;
            }
            diff2 /= tar_points.Count;

            return (diff1 + diff2) * 0.5;
        }

        /// <summary>
        /// Same brute-force measure, O(|src|·|tar|), applied to lists of boxes directly; this
        /// overload scores each subsample against the baseline, and every points3 entry must be a
        /// Point3 for the cast to succeed.
        /// </summary>
        public double ComputeMatchingError(List<PolyProxy> src, List<PolyProxy> tar)
        {
            var src_points = new List<Vector3d>();
            var tar_points = new List<Vector3d>();
            foreach (var node in src)
            {
                foreach (var pt in node.points3)
                {
                    var p = (Point3)pt;
                    src_points.Add(p.pos);
                }
            }
            foreach (var node in tar)
            {
                foreach (var pt in node.points3)
                {
                    var p = (Point3)pt;
                    tar_points.Add(p.pos);
                }
            }

            //src to tar
            var diff1 = 0.0;
            foreach (var p in src_points)
            {
                var curp = p;
                var mind = double.MaxValue;
                foreach (var cp in tar_points)
                {
                    var curcp = cp;
                    var d = (curcp - curp).Length();
                    if (d < mind)
                    {
                        mind = d;
                    }
                }
                diff1 += mind;
            }
            diff1 /= src_points.Count;

            var diff2 = 0.0;
            foreach (var p in tar_points)
            {
                var curp = p;
                var mind = double.MaxValue;
                foreach (var cp in src_points)
                {
                    var curcp = cp;
                    var d = (curcp - curp).Length();
                    if (d < mind)
                    {
                        mind = d;
                    }
                }
                diff2 += mind;
            }
            diff2 /= tar_points.Count;

            return (diff1 + diff2) * 0.5;
        }
    }
}
