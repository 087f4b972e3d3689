/*
 * Builds new shapes by swapping symmetric parts of one component graph for matching parts of other
 * graphs, then saves the results as meshes. Parts are grouped into symmetry triplets, and each
 * source triplet is paired with target triplets that have the same functionality and topple.
 * TripletsGraphReshuffle tries every pairing and node subset in one call. It keeps only results
 * with a new replacement pattern, storing each in synthesizedCuboidMeshComponents alongside a name
 * in synthesisTargetsFiles. PrepareGraphReshuffle, FindCurrentIterationNodes2Replace and
 * StepTripletsGraphReshuffle do the same one node per call, keeping their progress in the
 * underscore fields and the prepared flag. Throughout, a node's tag marks it as fixed or already
 * placed, and its replace field names the node whose geometry it takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tao.OpenGl;
using MyGeometry;
using Tao.Platform.Windows;
using Emgu.CV;
using Emgu.CV.Structure;

namespace IsolineSegmentation
{
    public partial class MeshView
    {
        #region Triplets Reshuffle preview
       
        /// <summary>
        /// Batch reshuffle of g against all target graphs. It returns at once, adding nothing, when
        /// g is null, there are no targets, or g has no symmetry triplets. Otherwise it runs every
        /// combination of partner choice and node-subset choice, and appends each distinct result
        /// to synthesizedCuboidMeshComponents.
        /// </summary>
        public void TripletsGraphReshuffle(ComponentGraph g, List<ComponentGraph> targetgraphs)
        {
            if (g == null || targetgraphs.Count == 0)
            {
                return;
            }

            Program.OutputText("--------------------------------------------", true);
            Program.OutputText("performing triplets reshuffle ... ", true);
            // The name written next to each result is the first target's file name, without its
            // folder and its last four characters. For example, "dir\\chair.obj" gives lastdot = 3
            // and length 13, so Substring(4, 5) = "chair".
            string meshname = targetgraphs[0].meshfile;
            int lastdot = meshname.LastIndexOf('\\');
            meshname = meshname.Substring(lastdot + 1, meshname.Length - 5 - lastdot);
            // Cuts synthesisTargetsFiles back to the length of synthesizedCuboidMeshComponents.
            // ClearCurrentSynthesizedMeshes empties only the component list, and
            // SaveCurrentSynthesizedMeshes pairs the two lists by index.
            if (synthesisTargetsFiles.Count > synthesizedCuboidMeshComponents.Count)
            {
                synthesisTargetsFiles.RemoveRange(synthesizedCuboidMeshComponents.Count, synthesisTargetsFiles.Count - synthesizedCuboidMeshComponents.Count);
            }

            // Triplets are computed lazily and reused on later calls.
            if (g.symmtryTriplets == null)
            {
                g.GetSymmetryTriplets();
            }

            foreach (ComponentGraph targetg in targetgraphs)
            {
                if (targetg.symmtryTriplets == null)
                {
                    targetg.GetSymmetryTriplets();
                }
            }

            if (g.symmtryTriplets == null || g.symmtryTriplets.Count == 0)
            {
                Program.OutputText("no symmetry triplets, degraded to general graph matching", true);
                return;
            }

            // Each source triplet's partner list is rebuilt from scratch across all target graphs,
            // so partners from an earlier call do not linger.
            foreach (SymmetryTriplet tri1 in g.symmtryTriplets)
            {
                tri1.compatibleTriplets.Clear();
                foreach (ComponentGraph targetg in targetgraphs)
                {
                    // Refreshes the compatibleNodes links between g and this target. The call
                    // repeats for every source triplet, although its inputs do not change within
                    // the loop.
                    FindSymmetryNodesCompatible(g, targetg);
                    foreach (SymmetryTriplet tri2 in targetg.symmtryTriplets)
                    {
                        if (IsCompatible(tri1, tri2))
                        {
                            tri1.compatibleTriplets.Add(tri2);
                        }
                    }
                }
            }

            #region permutation of compatible triplets

            // Triplets without partners are dropped, and ground-touching ones are placed first.
            // This order fixes which position of each permutation vector belongs to which triplet,
            // and the order in which triplets are handled below.
            List<SymmetryTriplet> temp_sym_triplets = new List<SymmetryTriplet>();
            List<SymmetryTriplet> temp_sym_triplets2 = new List<SymmetryTriplet>();
            foreach (SymmetryTriplet t in g.symmtryTriplets)
            {
                if (t.compatibleTriplets.Count == 0)
                {
                    continue;
                }

                if (t.isgroundtouching)
                {
                    temp_sym_triplets.Add(t);
                }
                else
                {
                    temp_sym_triplets2.Add(t);
                }
            }
            temp_sym_triplets.AddRange(temp_sym_triplets2);

            int N = temp_sym_triplets.Count;

            // Every distinct node of the kept triplets. These are the only nodes that can take
            // geometry from a target graph.
            List<ComponentGraphNode> nodes2_tobe_replaceable = new List<ComponentGraphNode>();
            List<CuboidMeshComponent> unchanged_cmcs = new List<CuboidMeshComponent>();
            
            foreach (SymmetryTriplet t in temp_sym_triplets)
            {
                foreach (ComponentGraphNode node in t.nodes)
                {
                    if (!nodes2_tobe_replaceable.Contains(node))
                    {
                        nodes2_tobe_replaceable.Add(node);
                    }
                }
            }

            // Nodes that IsNondeContained rejects against the replaceable list keep their own
            // geometry. They are tagged, made to replace themselves, and their component is shared
            // by every candidate.
            foreach (ComponentGraphNode node in g.nodes)
            {
                if (!IsNondeContained(node, nodes2_tobe_replaceable))
                {
                    CuboidMeshComponent c = new CuboidMeshComponent(node, node.meshfile);
                    node.tag = true;
                    SetNodeReplace(node, node);
                    unchanged_cmcs.Add(c);
                }
            }

            // num[i] is the number of partners of triplet i. Each vector from Perms is read below
            // as one partner index per triplet, so perm[rn] must stay below num[rn].
            int[] num = new int[N];
            for (int i = 0; i < N; i++)
            {
                num[i] = temp_sym_triplets[i].compatibleTriplets.Count;
            }
            int[] seq = new int[N];
            List<int[]> permutations = new List<int[]>();
            Perms(seq, num, N, 0, permutations);

            List<int[]> triplet_node_permutations = new List<int[]>();
            // A second set of vectors with four choices per triplet. Each entry picks which nodes
            // of that triplet keep their own geometry (see the switch below).
            num = new int[N];
            seq = new int[N];
            for (int i = 0; i < N; i++)
            {
                num[i] = 4;
            }
            Perms(seq, num, N, 0, triplet_node_permutations);

            List<ComponentGraphNode[]> mesh_replace_nodes = new List<ComponentGraphNode[]>();
            // Every pair of vectors is a candidate. The work is permutations.Count ×
            // triplet_node_permutations.Count rounds, each running a full replacement.
            for (int j = 0; j < permutations.Count; j++)
            {
                for (int k = 0; k < triplet_node_permutations.Count; k++)
                {
                    int[] perm = permutations[j];
                    int[] triplet_node_perm = triplet_node_permutations[k];

                    // Each candidate starts from the shared unchanged components and then adds its
                    // own.
                    List<CuboidMeshComponent> cmcdynamic = new List<CuboidMeshComponent>();
                    cmcdynamic.AddRange(unchanged_cmcs);

                    // initialize nodes status
                    foreach (ComponentGraph targetg in targetgraphs)
                    {
                        foreach (ComponentGraphNode node in targetg.nodes)
                        {
                            SetNodeTag(node, false);
                            SetNodeReplace(node, null);
                            node.cuboidMeshComponent = null;
                            foreach (Slot slot in node.contactSlots)
                            {
                                slot.Reset();
                            }
                        }
                    }

                    foreach (ComponentGraphNode node in nodes2_tobe_replaceable)
                    {
                        SetNodeTag(node, false);
                        SetNodeReplace(node, null);
                        node.cuboidMeshComponent = null;
                    }

                    foreach (ComponentGraphNode node in g.nodes)
                    {
                        foreach (Slot slot in node.contactSlots)
                        {
                            slot.Reset();
                        }
                    }

                    // replace compatible nodes
                    int rn = 0;
                    // First pass: a node whose partner at the same index lacks its functionality,
                    // or whose in-triplet slot has a different number of contact points, keeps its
                    // own geometry for this candidate.
                    foreach (SymmetryTriplet tri_1 in temp_sym_triplets)
                    {
                        // rn walks temp_sym_triplets in the same order used to build num, so
                        // perm[rn] indexes this triplet's partner list.
                        SymmetryTriplet tri_2 = tri_1.compatibleTriplets[perm[rn]];
                        for (int i = 0; i < 3; i++)
                        {
                            if (!IsNodesFunctionalCompatible(tri_1.nodes[i], tri_2.nodes[i]) ||
                                !IsNodesSlotsFunctionalCompatible(tri_1.nodes[i], tri_2.nodes[i], tri_1, tri_2))
                            {
                                ComponentGraphNode node_g2 = tri_1.nodes[i];
                                List<CuboidMeshComponent> temp = CreateCuboidComponent(node_g2);
                                cmcdynamic.AddRange(temp);
                                SetNodeTag(node_g2, true);
                                SetNodeReplace(node_g2, node_g2);
                            }
                        }

                        rn++;
                    }


                    // store all the nodes should be replaced in current iteration, and the map between them
                    List<ComponentGraphNode> currNodes2Replace = new List<ComponentGraphNode>();
                    Dictionary<ComponentGraphNode, ComponentGraphNode> currNodesMap = new Dictionary<ComponentGraphNode, ComponentGraphNode>();
                    rn = 0;
                    foreach (SymmetryTriplet tri_1 in temp_sym_triplets)
                    {
                        SymmetryTriplet tri_2 = tri_1.compatibleTriplets[perm[rn]];
                        List<ComponentGraphNode> temp_nodes = new List<ComponentGraphNode>();
                        // Case 1 keeps nodes 0 and 1, case 2 keeps node 2, and case 3 keeps all
                        // three. Any other value, such as 0, keeps none, so the whole triplet is
                        // swapped.
                        int ptn = triplet_node_perm[rn];
                        switch (ptn)
                        {
                            case 1:
                                temp_nodes.Add(tri_1.nodes[0]);
                                temp_nodes.Add(tri_1.nodes[1]);
                                break;
                            case 2:
                                temp_nodes.Add(tri_1.nodes[2]);
                                break;
                            case 3:
                                temp_nodes.AddRange(tri_1.nodes);
                                break;
                        }

                        //save. create cuboids
                        foreach (ComponentGraphNode node in temp_nodes)
                        {
                            // A node already fixed by the first pass, or already mapped through an
                            // earlier triplet, gets no second component.
                            if (!node.tag && !currNodesMap.ContainsKey(node))
                            {
                                cmcdynamic.AddRange(CreateCuboidComponent(node));
                                SetNodeTag(node, true);
                                SetNodeReplace(node, node);
                            }
                        }


                        // Every node still untagged is mapped to the node at the same index in the
                        // chosen partner. The ContainsKey check stops Dictionary.Add from throwing
                        // when a node belongs to two triplets; the first mapping wins.
                        int jj = 0;
                        foreach (ComponentGraphNode node in tri_1.nodes)
                        {
                            if (!node.tag && !currNodesMap.ContainsKey(node))
                            {
                                currNodes2Replace.Add(node);
                                currNodesMap.Add(node, tri_2.nodes[jj]);
                            }
                            jj++;
                        }

                        rn++;
                    }

                    // perform replacing
                    ReplaceNodes(currNodes2Replace, currNodesMap, cmcdynamic);


                    // A candidate is discarded, with nothing stored, when IsCompleteReplacing or
                    // IsSelfCloning reports true for g.
                    if (IsCompleteReplacing(g) || IsSelfCloning(g))
                    {
                        continue;
                    }

                    // The candidate's signature: for each node of g, in order, the node it finally
                    // takes geometry from.
                    int g1_node_num = g.nodes.Count;
                    ComponentGraphNode[] r_nodes = new ComponentGraphNode[g1_node_num];
                    for (int g1n = 0; g1n < g1_node_num; g1n++)
                    {
                        r_nodes[g1n] = g.nodes[g1n].replace;
                    }

                    // Two candidates are the same when every signature entry is the same node
                    // reference. The loop reaching g1_node_num means no entry differed.
                    bool exist = false;
                    foreach (ComponentGraphNode[] r_ns in mesh_replace_nodes)
                    {
                        int c_node;
                        for (c_node = 0; c_node < g1_node_num; c_node++)
                        {
                            if (r_nodes[c_node] != r_ns[c_node])
                            {
                                break;
                            }
                        }
                        if (c_node == g1_node_num)
                        {
                            exist = true;
                            break;
                        }
                    }

                    // New signatures are stored. Each new mesh also appends meshname, so the two
                    // synthesis lists grow together.
                    if (!exist)
                    {
                        mesh_replace_nodes.Add(r_nodes);
                        
                        Program.OutputText("-- adding new mesh -- ", true);
                        synthesizedCuboidMeshComponents.Add(cmcdynamic);
                        synthesisTargetsFiles.Add(meshname);
                    }
                }
            }
            Program.OutputText("total mesh generated: " + synthesizedCuboidMeshComponents.Count, true);
            Program.OutputText("--------------------------------------------", true);
            #endregion

            
        }

        /// <summary>
        /// Reorders nodes so that each one, where possible, comes after a connected neighbour that
        /// is already placed. It starts from nodes with a connected neighbour whose replace is set,
        /// or else from the first node. Neighbours outside the list count as placed when their tag
        /// is true, and edges of type no_connection are ignored. Seed nodes are removed from the
        /// list passed in before nodes is pointed at the new list, so any other reference to the
        /// old list sees it without them.
        /// </summary>
        public void SortNodesWithReplaceOrder(ref List<ComponentGraphNode> nodes)
        {
            if (nodes.Count == 0)
            {
                return;
            }

            //use kernal nodes to guide the order
            List<ComponentGraphNode> ordered_nodes = new List<ComponentGraphNode>();
            foreach (ComponentGraphNode node in nodes)
            {
                foreach (ComponentGraphEdge edge in node.edges)
                {
                    if (edge.type == ConnectionType.no_connection)
                    {
                        continue;
                    }
                    ComponentGraphNode temp = (edge.start == node ? edge.end : edge.start);
                    if (temp.replace != null)
                    {
                        ordered_nodes.Add(node);
                        break;
                    }
                }
            }

            // If no node touches a replaced neighbour, the first node seeds the order, so the
            // result always has at least one entry.
            if (ordered_nodes.Count == 0)
            {
                ordered_nodes.Add(nodes[0]);
            }


            foreach (ComponentGraphNode node in ordered_nodes)
            {
                nodes.Remove(node);
            }

            // A node that has no placed neighbour yet is queued again at the back. If none of the
            // remaining nodes connect to the placed set, the next one is placed as a new seed.
            Queue<ComponentGraphNode> q = new Queue<ComponentGraphNode>();
            foreach (ComponentGraphNode node in nodes)
            {
                q.Enqueue(node);
            }

            // Seeds are tagged so their neighbours can be placed after them. Every ordered node is
            // untagged again at the end.
            foreach (ComponentGraphNode node in ordered_nodes)
            {
                node.tag = true;
            }
            // stalled counts back-to-back requeues. When it exceeds the queue length, every
            // waiting node has been tried with no placed neighbour, so the current one is placed
            // anyway. Trace with unconnected a and b: a and b are requeued (stalled = 2), then a
            // is forced in; b is requeued once more and then forced in.
            int stalled = 0;
            while (q.Count() > 0)
            {
                ComponentGraphNode curr = q.Dequeue();
                bool ortered = false;
                foreach (ComponentGraphEdge edge in curr.edges)
                {
                    if (edge.type == ConnectionType.no_connection)
                    {
                        continue;
                    }
                    ComponentGraphNode temp_node = (edge.start == curr ? edge.end : edge.start);
                    if (temp_node.tag)
                    {
                        ordered_nodes.Add(curr);
                        curr.tag = true;
                        ortered = true;
                        break;
                    }
                }
                if (!ortered && stalled > q.Count())
                {
                    ordered_nodes.Add(curr);
                    curr.tag = true;
                    ortered = true;
                }
                if (!ortered)
                {
                    q.Enqueue(curr);
                    stalled++;
                }
                else
                {
                    stalled = 0;
                }
            }
            foreach (ComponentGraphNode node in ordered_nodes)
            {
                node.tag = false;
            }
            nodes = ordered_nodes;
        }

        /// <summary>
        /// Replaces each listed node with its mapped target in neighbour-first order and appends
        /// all components this produces to cmcs. Every node in nodes must be a key in map, or the
        /// lookup throws.
        /// </summary>
        public void ReplaceNodes(List<ComponentGraphNode> nodes, Dictionary<ComponentGraphNode, ComponentGraphNode> map, List<CuboidMeshComponent> cmcs)
        {
            if (nodes.Count == 0)
            {
                Program.OutputText("no nodes to repalce!", true);
                return;
            }

            SortNodesWithReplaceOrder(ref nodes);

            foreach (ComponentGraphNode n in nodes)
            {
                // A node whose tag is already set when it is reached is skipped.
                if (n.tag)
                {
                    continue;
                }
                List<CuboidMeshComponent> newc = null;
                List<CuboidMeshComponent> newc_final = null;
                ReplaceNode(n, map[n], out newc, out newc_final);
                if (newc != null)
                {
                    cmcs.AddRange(newc);
                }
                if (newc_final != null)
                {
                    cmcs.AddRange(newc_final);
                }
            }
        }
        #endregion

        #region Shape Replacement
        /// <summary>
        /// symmetry related nodes correspondence, according to position and normal direction
        /// </summary>
        public void FindSymmetryNodesCompatible(ComponentGraph g1, ComponentGraph g2)
        {
            // Links each symmetric node of g1 to the nearest node of g2 whose offset from its own
            // symmetry partner points the same general way. A unit-vector dot product of at least
            // 0.5 means an angle of 60° or less. The node's partner is linked to that match's
            // partner.
            foreach (ComponentGraphNode n in g1.nodes)
            {
                n.tag = false;
            }

            foreach (ComponentGraphNode n in g1.nodes)
            {
                // Tagging both nodes of a matched pair keeps the partner from being processed
                // again, which would clear the link just set. Tags are reset before and after the
                // loop.
                if (n.tag || n.symmetry == null)
                {
                    continue;
                }
                n.compatibleNodes.Clear();
                n.symmetry.compatibleNodes.Clear();

                Vector3d n_nd = n.pos - n.symmetry.pos;
                Vector3d n_nd_normalize = n_nd.Normalize();
                double mm_dis = double.MaxValue;
                ComponentGraphNode min_node = null;
                foreach (ComponentGraphNode n2 in g2.nodes)
                {
                    if (n2.symmetry == null)
                    {
                        continue;
                    }
                    Vector3d n_nd2 = n2.pos - n2.symmetry.pos;
                    Vector3d n_nd_normalize2 = n_nd2.Normalize();

                    double ddd = n_nd_normalize.Dot(n_nd_normalize2);
                    if (ddd < 0.5)
                    {
                        continue;
                    }

                    double dd = (n2.pos - n.pos).Length();
                    if (dd < mm_dis)
                    {
                        mm_dis = dd;
                        min_node = n2;
                    }
                }

                // When no g2 node passes the direction test, both lists stay empty after the clear
                // above.
                if (min_node != null)
                {
                    n.compatibleNodes.Add(min_node);
                    n.symmetry.compatibleNodes.Add(min_node.symmetry);
                    n.tag = n.symmetry.tag = true;
                }
            }

            foreach (ComponentGraphNode n in g1.nodes)
            {
                n.tag = false;
            }
        }

        /// <summary>
        /// Triplets pair only when both functionality and topple are equal. Geometry is scored
        /// separately by ComputeCompatibility.
        /// </summary>
        public bool IsCompatible(SymmetryTriplet t1, SymmetryTriplet t2)
        {
            if (t1.functionality != t2.functionality || t1.topple != t2.topple)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides from the shared functionalities whether node2 can stand in for node1. There are
        /// four ways to pass. All of node1's functionalities are shared. Both supportive and
        /// anti_supportive are shared. Supportive is shared and node1 lacks anti_supportive. Or
        /// anti_supportive is shared and node1 lacks supportive. Example: node1 {supportive,
        /// anti_supportive} and node2 {supportive} share only supportive, and node1 has
        /// anti_supportive, so the result is false.
        /// </summary>
        public bool IsNodesFunctionalCompatible(ComponentGraphNode node1, ComponentGraphNode node2)
        {
            IEnumerable<Functionality> intersection = node1.functionalities.Intersect(node2.functionalities);
            int temp = intersection.Count();
            if (temp == node1.functionalities.Count)
            {
                return true;
            }
            else if (intersection.Contains(Functionality.supportive) && intersection.Contains(Functionality.anti_supportive))
            {
                return true;
            }
            else if (intersection.Contains(Functionality.supportive) && !node1.functionalities.Contains(Functionality.anti_supportive))
            {
                return true;
            }
            else if (intersection.Contains(Functionality.anti_supportive) && !node1.functionalities.Contains(Functionality.supportive))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes, for each node, the first contact slot that leads to another node of its own
        /// triplet. The nodes count as compatible when those slots have the same number of contact
        /// points.
        /// </summary>
        public bool IsNodesSlotsFunctionalCompatible(ComponentGraphNode node1, ComponentGraphNode node2, SymmetryTriplet tri1, SymmetryTriplet tri2)
        {
            Slot slot1 = null;
            foreach (Slot s in node1.contactSlots)
            {
                ComponentGraphNode temp = s.start == node1 ? s.end : s.start;
                if (tri1.nodes.Contains(temp))
                {
                    slot1 = s;
                    break;
                }
            }

            Slot slot2 = null;
            foreach (Slot s in node2.contactSlots)
            {
                ComponentGraphNode temp = s.start == node2 ? s.end : s.start;
                if (tri2.nodes.Contains(temp))
                {
                    slot2 = s;
                    break;
                }
            }

            return slot1.contactPoints.Count == slot2.contactPoints.Count;
        }

        /// <summary>
        /// Scores how alike two triplets look; identical triplets score exactly 1. Per axis, the
        /// scales of end nodes 0 and 2 differ by |a−b|/(a+b), which lies in [0, 1] for positive
        /// scales. Each difference adds a factor of (1 + diff). For example, 2 against 1 gives 1/3
        /// and a factor of 4/3. The layout adds factors for the angle between the 0→2 and 2→1
        /// vectors and for the 0→2 length.
        /// </summary>
        public double ComputeCompatibility(SymmetryTriplet t1, SymmetryTriplet t2)
        {
            ComponentGraphNode node1l = t1.nodes[0];
            ComponentGraphNode node1r = t1.nodes[2];
            ComponentGraphNode node2l = t2.nodes[0];
            ComponentGraphNode node2r = t2.nodes[2];
            double x_dif = Math.Abs(node1l.scale.x - node2l.scale.x) / (node1l.scale.x + node2l.scale.x);
            double y_dif = Math.Abs(node1l.scale.y - node2l.scale.y) / (node1l.scale.y + node2l.scale.y);
            double z_dif = Math.Abs(node1l.scale.z - node2l.scale.z) / (node1l.scale.z + node2l.scale.z);
            double dif = (1 + x_dif) * (1 + y_dif) * (1 + z_dif);
            x_dif = Math.Abs(node1r.scale.x - node2r.scale.x) / (node1r.scale.x + node2r.scale.x);
            y_dif = Math.Abs(node1r.scale.y - node2r.scale.y) / (node1r.scale.y + node2r.scale.y);
            z_dif = Math.Abs(node1r.scale.z - node2r.scale.z) / (node1r.scale.z + node2r.scale.z);
            dif *= (1 + x_dif) * (1 + y_dif) * (1 + z_dif);

            Vector3d p1l = node1l.pos;
            Vector3d p1r = node1r.pos;
            Vector3d p1 = t1.nodes[1].pos;
            Vector3d p2l = node2l.pos;
            Vector3d p2r = node2r.pos;
            Vector3d p2 = t2.nodes[1].pos;

            Vector3d d1 = p1r - p1l;
            Vector3d d1_2 = p1 - p1r;
            Vector3d d2 = p2r - p2l;
            Vector3d d2_2 = p2 - p2r;
            double len1 = d1.Length() * 2 + d1.Length();
            double len2 = d2.Length() * 2 + d2.Length();
            double dot1 = d1.Dot(d1_2) / (d1.Length() * d1_2.Length());
            double dot2 = d2.Dot(d2_2) / (d2.Length() * d2_2.Length());
            double ang1 = Math.Acos(dot1);
            double ang2 = Math.Acos(dot2);
            double ang_dif = Math.Abs(ang1 - ang2) / (ang1 + ang2);
            double leng_dif = Math.Abs(len1 - len2) / (len1 + len2);

            return dif * (1 + ang_dif) * (1 + leng_dif);
        }

        /// <summary>
        /// Sets up the step-by-step reshuffle of g1 against one graph g2 and stores the plan in
        /// fields. Unlike the batch method, it drops partners whose ComputeCompatibility score is
        /// 30 or more. It then fixes nodes for the current partner vector, builds the replacement
        /// map and sets prepared.
        /// </summary>
        public void PrepareGraphReshuffle(ComponentGraph g1, ComponentGraph g2)
        {
            if (g1 == null || g2 == null)
            {
                Program.OutputText("graph not exist ... ", true);
                return;
            }

            Program.OutputText("--------------------------------------------", true);
            Program.OutputText("performing triplets reshuffle ... ", true);

            if (g1.symmtryTriplets == null)
            {
                g1.GetSymmetryTriplets();
            }
            if (g2.symmtryTriplets == null)
            {
                g2.GetSymmetryTriplets();
            }
            // Node links are computed once here, since there is only one target graph.
            FindSymmetryNodesCompatible(g1, g2);
            foreach (SymmetryTriplet tri1 in g1.symmtryTriplets)
            {
                tri1.compatibleTriplets.Clear();
                foreach (SymmetryTriplet tri2 in g2.symmtryTriplets)
                {
                    if (IsCompatible(tri1, tri2))
                    {
                        tri1.compatibleTriplets.Add(tri2);
                    }
                }
            }


            #region permutation of compatible triplets
            // remove non-compatible triplet pairs first
            List<SymmetryTriplet> temp_sym_triplets = new List<SymmetryTriplet>();
            List<SymmetryTriplet> temp_sym_triplets2 = new List<SymmetryTriplet>();
            foreach (SymmetryTriplet t in g1.symmtryTriplets)
            {
                if (t.compatibleTriplets.Count == 0)
                {
                    continue;
                }

                if (t.isgroundtouching)
                {
                    temp_sym_triplets.Add(t);
                }
                else
                {
                    temp_sym_triplets2.Add(t);
                }
            }
            temp_sym_triplets.AddRange(temp_sym_triplets2);

            int N = temp_sym_triplets.Count;
            // Partners scoring 30 or more are dropped. A triplet left with no partners is removed
            // from the replaceable list.
            double compatibility_threshold = 30;
            for (int i = 0; i < temp_sym_triplets.Count; i++)
            {
                SymmetryTriplet t1 = temp_sym_triplets[i];
                List<SymmetryTriplet> ctpls = new List<SymmetryTriplet>();
                foreach (SymmetryTriplet t2 in t1.compatibleTriplets)
                {
                    double com = ComputeCompatibility(t1, t2);
                    Program.OutputText("compatibility = " + com, true);
                    if (com < compatibility_threshold)
                    {
                        ctpls.Add(t2);
                    }
                }
                t1.compatibleTriplets = ctpls;
            }
            temp_sym_triplets.RemoveAll(t => t.compatibleTriplets.Count == 0);
            N = temp_sym_triplets.Count;
            // The field lists are rebuilt on each preparation. _cmcsstatic holds the components of
            // nodes outside every kept triplet, which keep their own geometry.
            _nodesstatic = new List<ComponentGraphNode>();
            _nodes2replace = new List<ComponentGraphNode>();
            _cmcsstatic = new List<CuboidMeshComponent>();
            foreach (SymmetryTriplet t in temp_sym_triplets)
            {
                foreach (ComponentGraphNode node in t.nodes)
                {
                    if (!_nodes2replace.Contains(node))
                    {
                        _nodes2replace.Add(node);
                    }
                }
            }
            // add cmc's for unchanged nodes
            foreach (ComponentGraphNode node in g1.nodes)
            {
                if (!_nodes2replace.Contains(node))
                {
                    CuboidMeshComponent c = new CuboidMeshComponent(node, node.meshfile);
                    node.tag = true;
                    node.replace = node;
                    _cmcsstatic.Add(c);
                }
            }

            // Same two vector sets as in the batch method, kept as fields so that
            // StepTripletsGraphReshuffle can move through them across calls.
            _perms = new List<int[]>();
            int[] num = new int[N];
            for (int i = 0; i < N; i++)
            {
                num[i] = temp_sym_triplets[i].compatibleTriplets.Count;
            }
            int[] seq = new int[N];
            Perms(seq, num, N, 0, _perms);

            _perms_triplets = new List<int[]>();
            num = new int[N];
            seq = new int[N];
            for (int i = 0; i < N; i++)
            {
                num[i] = 4;
            }
            Perms(seq, num, N, 0, _perms_triplets);

            Program.OutputText("total meshes to generat: " + _perms.Count, true);
            Program.OutputText("--------------------------------------------", true);

            // _cmcsdynamic starts from the fixed components. The first pass below and each later
            // step append to it.
            _replaceableTriplets = temp_sym_triplets;
            _cmcsdynamic = new List<CuboidMeshComponent>();
            _cmcsdynamic.AddRange(_cmcsstatic);
            #endregion


            #region determine replaceable nodes
            // initialize nodes status
            foreach (ComponentGraphNode node in g2.nodes)
            {
                node.tag = false;
                node.replace = null;
                node.cuboidMeshComponent = null;
                foreach (Slot slot in node.contactSlots)
                {
                    slot.Reset();
                }
            }

            foreach (ComponentGraphNode node in _nodes2replace)
            {
                node.tag = false;
                node.replace = null;
                node.cuboidMeshComponent = null;
            }

            foreach (ComponentGraphNode node in g1.nodes)
            {
                foreach (Slot slot in node.contactSlots)
                {
                    slot.Reset();
                }
            }

            // _currPermIndex is wrapped here as well, since _perms may have been rebuilt with fewer
            // entries.
            _currPermIndex %= _perms.Count;
            // perm picks one partner per replaceable triplet, in _replaceableTriplets order.
            int[] perm = _perms[_currPermIndex];
            int currTripletCounter = 0;
            // First pass, as in the batch method: a node that fails either compatibility test
            // keeps its own geometry.
            foreach (SymmetryTriplet tri_1 in _replaceableTriplets)
            {
                SymmetryTriplet tri_2 = tri_1.compatibleTriplets[perm[currTripletCounter++]];

                for (int i = 0; i < 3; i++)
                {
                    if (!IsNodesFunctionalCompatible(tri_1.nodes[i], tri_2.nodes[i]) ||
                        !IsNodesSlotsFunctionalCompatible(tri_1.nodes[i], tri_2.nodes[i], tri_1, tri_2))
                    {
                        ComponentGraphNode node_g2 = tri_1.nodes[i];
                        CuboidMeshComponent c = new CuboidMeshComponent(node_g2, node_g2.meshfile);
                        _cmcsdynamic.Add(c);
                        node_g2.tag = true;
                        node_g2.replace = node_g2;
                    }
                }
            }

            FindCurrentIterationNodes2Replace();
            #endregion

            // prepared being true makes the next StepTripletsGraphReshuffle call replace a node
            // instead of preparing again.
            prepared = true;
        }

        /// <summary>
        /// Uses the current partner vector and node-subset vector to mark which nodes keep their
        /// geometry and to map the rest onto the partner's nodes. It then sorts the list for
        /// replacement. It reads the fields that PrepareGraphReshuffle fills, and
        /// _curr_perm_triplet_index must already be below _perms_triplets.Count.
        /// </summary>
        public void FindCurrentIterationNodes2Replace()
        {
            #region determine replaceable nodes
            _currPermIndex %= _perms.Count;
            int[] perm = _perms[_currPermIndex];

            int[] triplet_node_perm = _perms_triplets[_curr_perm_triplet_index];
            _currNodes2Replace = new List<ComponentGraphNode>();
            _currNodesMap = new Dictionary<ComponentGraphNode, ComponentGraphNode>();
            int nnn = 0;
            foreach (SymmetryTriplet tri_1 in _replaceableTriplets)
            {
                SymmetryTriplet tri_2 = tri_1.compatibleTriplets[perm[nnn]];
                List<ComponentGraphNode> temp_nodes = new List<ComponentGraphNode>();
                int ptn = triplet_node_perm[nnn];
                // Case 1 keeps nodes 0 and 1, case 2 keeps node 2, and case 3 keeps all three. Any
                // other value keeps none.
                switch (ptn)
                {
                    case 1:
                        temp_nodes.Add(tri_1.nodes[0]);
                        temp_nodes.Add(tri_1.nodes[1]);
                        break;
                    case 2:
                        temp_nodes.Add(tri_1.nodes[2]);
                        break;
                    case 3:
                        temp_nodes.AddRange(tri_1.nodes);
                        break;
                }

                //save. create cuboids
                foreach (ComponentGraphNode node in temp_nodes)
                {
                    if (!node.tag && !_currNodesMap.ContainsKey(node))
                    {
                        CuboidMeshComponent c = new CuboidMeshComponent(node, node.meshfile);
                        _cmcsdynamic.Add(c);
                        node.tag = true;
                        node.replace = node;
                    }
                }

                // j matches each source node with the node at the same index in the partner
                // triplet. Already-mapped nodes are skipped, so Dictionary.Add never sees a
                // duplicate key.
                int j = 0;
                foreach (ComponentGraphNode node in tri_1.nodes)
                {
                    if (!node.tag && !_currNodesMap.ContainsKey(node))
                    {
                        _currNodes2Replace.Add(node);
                        _currNodesMap.Add(node, tri_2.nodes[j]);
                    }
                    j++;
                }

                nnn++;
            }
            SortNodesWithReplaceOrder(ref _currNodes2Replace);
            #endregion
        }

        /// <summary>
        /// Each call makes one visible step. If the state is not prepared, it only prepares and
        /// redraws. Otherwise it replaces the first untagged node in _currNodes2Replace and adds
        /// the resulting components. Once every node there is tagged, it moves to the next
        /// combination and clears prepared, so the next call prepares again.
        /// </summary>
        public void StepTripletsGraphReshuffle(ComponentGraph g, ComponentGraph targetgraph)
        {
            if (!prepared)
            {
                PrepareGraphReshuffle(g, targetgraph);
                this.Refresh();
                return;
            }

            ComponentGraphNode currNode = null;
            foreach (ComponentGraphNode node in _currNodes2Replace)
            {
                if (!node.tag)
                {
                    currNode = node;
                    break;
                }
            }

            if (currNode != null)
            {
                List<CuboidMeshComponent> newc = null;
                List<CuboidMeshComponent> newc_final = null;
                // testPoints is cleared so that only points from this replacement are shown.
                testPoints.Clear();
                ReplaceNode(currNode, _currNodesMap[currNode], out newc, out newc_final);
                if (newc != null)
                {
                    _cmcsdynamic.AddRange(newc);
                }
                if (newc_final != null)
                {
                    _cmcsdynamic.AddRange(newc_final);
                }
            }

            // The round is over when no node in _currNodes2Replace is untagged. An empty list ends
            // it on the first step.
            bool ended = true;
            foreach (ComponentGraphNode node in _currNodes2Replace)
            {
                if (!node.tag)
                {
                    ended = false;
                    break;
                }
            }

            // Indices advance like an odometer: the node-subset index is the inner digit and the
            // partner index the outer. For example, with 16 subset vectors, partner vector 0 runs
            // 16 rounds before vector 1 starts, and the last partner vector wraps back to 0.
            if (ended)
            {
                _curr_replacenode_index = 0;
                _curr_perm_triplet_index++;
                if (_curr_perm_triplet_index == _perms_triplets.Count)
                {
                    _curr_replacenode_index = 0;
                    _curr_perm_triplet_index = 0;
                    _currPermIndex++;
                    if (_currPermIndex == _perms.Count)
                    {
                        _currPermIndex = 0;
                    }
                }

                prepared = false;
            }

            Program.OutputText("perm = " + _currPermIndex + ", perm_triplet = " + _curr_perm_triplet_index, true);

            this.Refresh();
        }

        /// <summary>
        /// Builds preview lists: a component for every node of g in original, and one in replacer
        /// for each node with a replace set. replacer can therefore be shorter than original and is
        /// not aligned with it by index.
        /// </summary>
        public void LoadComponentsPreview(ComponentGraph g)
        {
            original = new List<CuboidMeshComponent>();
            replacer = new List<CuboidMeshComponent>();
            foreach (ComponentGraphNode n in g.nodes)
            {
                CuboidMeshComponent c = new CuboidMeshComponent(n, n.meshfile);
                original.Add(c);

                if (n.replace != null)
                {
                    CuboidMeshComponent c2 = new CuboidMeshComponent(n.replace, n.replace.meshfile);
                    replacer.Add(c2);
                }
            }

            ResetNodesSlots();
            this.Refresh();
        }
        
        /// <summary>
        /// Saves each stored result under the target name at the same index. A false return from a
        /// save is ignored, and the loop goes on to the next result.
        /// </summary>
        public void SaveCurrentSynthesizedMeshes()
        {
            int i = 0;
            foreach (List<CuboidMeshComponent> cmcs in synthesizedCuboidMeshComponents)
            {
                SaveCuboidComponents2Mesh(cmcs, synthesisTargetsFiles[i++]);
            }
        }
        /// <summary>
        /// Merges the components into one mesh and writes it as a new .obj file. A null list writes
        /// nothing and returns true. A sampled NaN coordinate returns false without writing.
        /// </summary>
        public bool SaveCuboidComponents2Mesh(List<CuboidMeshComponent> mesh, string targetMeshFile)
        {
            if (mesh != null)
            {
                List<double> points = new List<double>();
                List<int> faces = new List<int>();
                int id = 0;
                foreach (CuboidMeshComponent c in mesh)
                {
                    points.AddRange(c.mesh.VertexPos);
                    foreach (int index in c.mesh.FaceIndex)
                    {
                        // Face indices are shifted by the vertices already added. For example,
                        // after an 8-vertex first component, index 0 of the second becomes 8.
                        faces.Add(index + id);
                    }

                    id += c.mesh.VertexCount;
                }

                // Only every 100th coordinate is checked, starting at the first.
                for (int i = 0; i < points.Count; i += 100)
                {
                    if (double.IsNaN(points[i]))
                    {
                        Program.OutputText("invalid mesh", true);
                        return false;
                    }
                }

                MyGeometry.Mesh m = new MyGeometry.Mesh(points, faces);
                // The file prefix takes the first component's source file name from its last
                // backslash through its last underscore. For example, "x\\chair_3.obj" gives
                // "\\chair_", which is placed under a fixed output folder.
                string binggan = mesh[0].node.meshfile;
                int lastunderline = binggan.LastIndexOf('_');
                int lastslash = binggan.LastIndexOf('\\');
                binggan = "D:\\Model_Mehses\\man_made\\res" + binggan.Substring(lastslash, lastunderline - lastslash + 1);
                int cnt = 0;
                string meshfile = "";
                // cnt counts up from 0 until the name "<prefix><cnt>_res_<target>.obj" does not
                // exist yet, so existing files are never overwritten.
                do
                {
                    meshfile = binggan + cnt++ + "_res_" + targetMeshFile + ".obj";
                }
                while (System.IO.File.Exists(meshfile));
                System.IO.StreamWriter sw = new System.IO.StreamWriter(meshfile);
                m.Write(sw);
                sw.Close();
                Program.OutputText("saved file to " + meshfile, true);
            }

            return true;
        }

        /// <summary>
        /// Only the component list and display index are reset. synthesisTargetsFiles is trimmed to
        /// match at the start of the next TripletsGraphReshuffle.
        /// </summary>
        public void ClearCurrentSynthesizedMeshes()
        {
            synthesizedCuboidMeshComponents.Clear();
            _curr_mesh_displayindex = 0;
        }
        #endregion
    }
}
