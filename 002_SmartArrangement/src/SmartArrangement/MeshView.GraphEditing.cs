/*
 * Part of the MeshView control that edits component graphs and picks things on screen with the
 * mouse, using the view's shared state (selection fields, `gindex`, `currgraph`, `meshComponents`,
 * the graph lists and the `colorMall` palette). Mesh components become graph nodes in
 * `CreateComponentGraph`, and `AddComponentEdge` links them. `SimplifyGraph` then shrinks each
 * graph in a fixed order: drop nodes with no edges, group and collapse symmetric parts, absorb
 * small isolated parts, cap the node count and recompute per-node data. Every structural change
 * goes through the `MergeNodes` and `RemoveNode` primitives, which rewire edges and keep `g.nodes`
 * and `g.edges` in step. The picking methods choose the nearest projected point and drop the
 * choice when it lies more than 200 pixels from the mouse. Several passes use each node's `tag`
 * flag as a visited mark and clear it before and after their work.
 */
#region Includes

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using MyGeometry;

using Tao.OpenGl;
using Tao.Platform.Windows;

using Jitter.Dynamics;
using Jitter.Collision;
using Jitter.LinearMath;
#endregion

namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        #region Model Modification

        /// <summary>
        /// Splits the mesh under the selected node in two, using the rubber-band rectangle between
        /// the mouse-down and current mouse positions. The node must have exactly one kid carrying
        /// a cuboid component. That mesh is cut into its connected components, and each component
        /// is put in the selected set or the rest.
        /// </summary>
        private void SplitPANodeByRect()
        {
            if (selectedPANode == null) return;
            if (selectedPANode.kids.Count > 1)
            {
                Program.OutputText("can not split -- multiple nodes", true);
                return;
            }
            ComponentGraphNode childnode = selectedPANode.kids[0];
            if (childnode.cuboidMeshComponent == null)
            {
                Program.OutputText("can not split -- the node has no cuboidComponent", true);
                return;
            }
            Mesh newmesh = childnode.cuboidMeshComponent.mesh;

            // Min and Max normalise the drag, so dragging up-left gives the same rectangle as
            // dragging down-right, e.g. (300,200)→(100,50) gives x=100, y=50, width=200,
            // height=150.
            var xy1 = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d diff = Vector2d.Max(mouseDownPosition, currMousePosition) - xy1;
            Rectangle rect = new Rectangle((int)xy1.x, (int)xy1.y, (int)diff.x, (int)diff.y);
            Rectangle selectedRect = new Rectangle(0, 0, this.Width, this.Height);

            ObtainGLProjector();
            OpenGLProjector p = glProjector;
            // `selectedMeshComponents` is cleared and refilled here, so any earlier selection is
            // lost. A component counts as selected as soon as one of its projected bounding-box
            // corners that lies on screen falls inside the drag rectangle.
            var currMeshComponents = DividMeshIntoCompnents(newmesh);
            bool nowholecheck = true;
            double clickradius = this.depthTolerance;

            selectedMeshComponents.Clear();

            foreach (MeshComponent comp in currMeshComponents)
            {
                foreach (var v in comp.boundingBox.points3)
                {
                    var v2 = p.Project(v.pos);
                    if (selectedRect.Contains((int)v2.x, (int)v2.y))
                    {
                        bool visible = rect.Contains((int)v2.x, (int)v2.y);
                        visible = visible && (nowholecheck || p.GetDepthValue((int)v2.x, (int)v2.y) - v2.z >= clickradius);
                        if (visible)
                        {
                            selectedMeshComponents.Add(comp);
                            break;
                        }
                    }
                }
            }
            // When nothing falls in the rectangle the method returns without changes and leaves
            // `selectedPANode` set.
            if (selectedMeshComponents.Count > 0)
            {
                foreach (MeshComponent comp in selectedMeshComponents)
                {
                    currMeshComponents.Remove(comp);
                }

                // The unselected components and the selected components are each merged into one
                // component, giving two halves that both keep the old kid's index, colour and
                // cluster.
                var newmc = MergeComponents(currMeshComponents);
                var newmc2 = MergeComponents(selectedMeshComponents);

                var node1 = new ComponentGraphNode(childnode.index); // to be selected component
                var node2 = new ComponentGraphNode(childnode.index);

                node1.pos = newmc.boundingBox.center.pos;
                node1.scale = newmc.boundingBox.scale;
                node1.name = newmc.name;
                node1.colorIndex = childnode.colorIndex;
                node1.color = childnode.color;
                node1.clusterId = childnode.clusterId;

                node2.pos = newmc2.boundingBox.center.pos;
                node2.scale = newmc2.boundingBox.scale;
                node2.name = newmc2.name;
                node2.colorIndex = childnode.colorIndex;
                node2.color = childnode.color;
                node2.clusterId = childnode.clusterId;

                // Each half points back to its new node, so a later split can start from either
                // half.
                newmc.node = node1;// cuboidMeshComponent
                newmc2.node = node2;// cuboidMeshComponent for next round.

                node1.boundingBox = newmc.boundingBox;
                node2.boundingBox = newmc2.boundingBox;

                // add new node 2 the pa, remove old node 1
                PA pa = finalConsistentArrangements[gindex];
                pa.nodes.Add(node1);
                pa.nodes.Add(node2);
                pa.nodes.Remove(selectedPANode);                

                selectedPANode = null;
                fixselection = false;
                return;
            }
        }

        /// <summary>
        /// Returns the component with a bounding-box corner projected nearest to the mouse, or
        /// null. Each corner is projected to screen XY and its pixel distance to `mousepos` is
        /// compared. Example: nearest corner at 150 px gives that component; at 250 px the final
        /// check discards it.
        /// </summary>
        private MeshComponent SelectComponentsByPoint(Vector2d mousepos)
        {
            if (meshComponents == null) return null;
            Rectangle selectedRect = new Rectangle(0, 0, this.Width, this.Height);

            ObtainGLProjector();
            OpenGLProjector p = glProjector;

            List<MeshComponent> allMeshcomponents = meshComponents;
            double clickradius = this.depthTolerance;
            double minradi = double.MaxValue;
            MeshComponent selectedc = null;

            foreach (MeshComponent comp in allMeshcomponents)
            {
                foreach (var v in comp.boundingBox.points3)
                {
                    var v2 = p.Project(v.pos).XY();
                    var hitv = (v2 - mousepos).Length();
                    if (hitv < minradi)
                    {
                        if (hitv < 500)
                        {
                            selectedc = comp;
                            minradi = hitv;
                        }
                    }
                }
            }
            if(minradi >200) selectedc = null;
            return selectedc;
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Moves the loaded mesh vertically so its lowest vertex ends 0.5 units below y = 0.
        /// Example: if the lowest y is 2.0 the shift is 2.5, and that vertex lands at -0.5.
        /// </summary>
        public void LocateMesh2Ground()
        {
            if (this.MeshRecord == null) return;
            Mesh originalMesh = this.MeshRecord.Mesh;
            double miny = double.MaxValue;
            // `VertexPos` is a flat x,y,z array, so `j` steps by 3 and `j + 1` addresses the y
            // value.
            for (int i = 0, j = 0; i < originalMesh.VertexCount; i++, j += 3)
            {
                double vy = originalMesh.VertexPos[j + 1];
                if (vy < miny)
                {
                    miny = vy;
                }
            }
            miny += 0.5;
            for (int i = 0, j = 0; i < originalMesh.VertexCount; i++, j += 3)
            {
                originalMesh.VertexPos[j + 1] -= miny;
            }
            // The same shift is applied to component vertices, their box centres and corners, and
            // graph node positions so they stay aligned with the mesh.
            if (meshComponents != null)
            {
                foreach (var comp in meshComponents)
                {
                    for (int i = 0, j = 0; i < comp.vertexCount; i++, j += 3)
                    {
                        comp.vertexPos[j + 1] -= miny;
                    }
                    comp.boundingBox.center.pos.y -= miny;
                    foreach (Point3 p in comp.boundingBox.points3)
                        p.pos.y -= miny;
                }
            }
            if (componentGraph != null)
            {
                for (int i = 0; i < componentGraph.nodes.Count; i++)
                {
                    componentGraph.nodes[i].pos.y -= miny;
                }
            }
        }
        /// <summary>
        /// Toggles the displayed graph. The first call shows the graph at `gindex`, and a second
        /// call on the same graph clears `currgraph`.
        /// </summary>
        public void ShowGraph()
        {
            if (currGraphs2Process == null) return;
            if (!ReferenceEquals(currgraph, currGraphs2Process[gindex]))
            {
                currgraph = currGraphs2Process[gindex];
            }
            else currgraph = null;
        }
        /// <summary>
        /// Same toggle as `ShowGraph`, but for the `originalGraph` kept with the graph at `gindex`.
        /// </summary>
        public void ShowOriginalGraph()
        {
            if (currGraphs2Process == null) return;
            if (!ReferenceEquals(currgraph, currGraphs2Process[gindex].originalGraph))
            {
                currgraph = currGraphs2Process[gindex].originalGraph;
            }
            else currgraph = null;
        }
        /// <summary>
        /// Numbers components 0..n-1 in list order.
        /// </summary>
        public void AssignMeshComponnetIndex(List<MeshComponent> components)
        {
            int i = 0;
            foreach (MeshComponent mc in components)
            {
                mc.componentIndex = i++;
            }
        }
        /// <summary>
        /// Cycles palette indices in list order. Example with 3 palette entries: 0, 1, 2, 0, 1.
        /// </summary>
        public void AssignMeshComponnetColor(List<MeshComponent> components)
        {
            int i = 0;
            foreach (MeshComponent mc in components)
            {
                mc.colorIdx = i++ % colorMall.Length;
            }
        }
        /// <summary>
        /// Builds a new graph with one node per mesh component, in `meshComponents` order, and
        /// replaces any existing `componentGraph`. Each component's `node` field links back to its
        /// node.
        /// </summary>
        public void CreateComponentGraph()
        {
            this.componentGraph = new ComponentGraph();
            string fullname = this.meshRecord.Filename;
            // meshfile to be loaded...
            int k = fullname.LastIndexOfAny(new char[] { '\\', '/' });
            string shortname = fullname.Substring(k + 1, fullname.Length - k - 1);
            this.componentGraph.meshfile = ".\\data\\components\\" + shortname;
            // find out the prefix to write
            fullname = fullname.Substring(k + 1, fullname.Length - k - 5);
            fullname = ".\\data\\components\\" + fullname;
            int index = 0;
            int ni = 0;
            foreach (MeshComponent mc in this.meshComponents)
            {
                string specificname = fullname + "_" + (index++) + ".obj";
                ComponentGraphNode newnode = new ComponentGraphNode(ni++);
                newnode.pos = mc.boundingBox.center.pos;
                newnode.scale = mc.boundingBox.scale;
                newnode.meshfile = specificname;// file to be loaded ...
                newnode.name = mc.name;
                newnode.colorIndex = mc.colorIdx;
                mc.node = newnode;
                this.componentGraph.nodes.Add(newnode);
            }
        }

        // use type to distinguish
        public void AddComponentEdge(int s, int t, ComponentEdgeType type)
        {
            // Self-edges are ignored. No check is made for an existing edge between the pair, so
            // repeated calls add more edges.
            if (s == t) return;
            if (this.componentGraph == null)
                CreateComponentGraph();
            ComponentGraphNode sn = this.componentGraph.nodes[s];
            ComponentGraphNode tn = this.componentGraph.nodes[t];
            ComponentGraphEdge newedge = new ComponentGraphEdge(sn, tn, false);// directional = false
            ComponentGraphEdge oppedge = null;


            newedge.type = type;
            sn.edges.Add(newedge);


            // An Underneath edge becomes a directed pair: s→t stored on `s`, plus a reverse Upon
            // edge t→s stored on `t`. Any other type is one undirected edge object shared by both
            // nodes' lists.
            if (type == ComponentEdgeType.Underneath)
            {
                newedge.directional = true;
                oppedge = new ComponentGraphEdge(tn, sn, true);
                oppedge.type = ComponentEdgeType.Upon;
                tn.edges.Add(oppedge);
            }
            else
            {
                tn.edges.Add(newedge);
            }
            this.componentGraph.edges.Add(newedge);
            if (oppedge != null) this.componentGraph.edges.Add(oppedge);
        }

        #endregion
        /// <summary>
        /// Clears the per-node working state in every spatial graph: tag, replacement, cuboid
        /// component, compatible nodes and parent. This lets a new pass start from a clean state.
        /// </summary>
        public void ResetNodes()
        {
            foreach (var g in spatialgraphs)
            {
                foreach(var node in g.nodes)
                {
                    node.tag = false;
                    node.replace = null;
                    node.cuboidMeshComponent = null;
                    node.compatibleNodes.Clear();
                    node.parent = null;
                }
            }
        }
        public void ResetNodesParent()
        {
            foreach (var g in spatialgraphs)
            {
                foreach (var node in g.nodes)
                {
                    node.parent = null;
                }
            }
        }
        /// <summary>
        /// Resets every contact slot of every node in all spatial graphs.
        /// </summary>
        public void ResetNodesSlots()
        {
            foreach (var g in spatialgraphs)
            {
                foreach (var node in g.nodes)
                {
                    foreach (var slot in node.contactSlots)
                        slot.Reset();
                }
            }
        }
        /// <summary>
        /// Joins the meshes of all given components into one mesh and writes it as a new file.
        /// Returns false only when a sampled vertex coordinate is NaN. A null list writes nothing
        /// and returns true.
        /// </summary>
        public bool SaveCuboidComponents2Mesh(List<CuboidMeshComponent> mesh, string targetMeshFile)
        {
            if (mesh != null)
            {
                List<double> vertices = new List<double>();
                List<int> faceindex = new List<int>();
                var verticesmap = new Dictionary<int, int>();
                int count = 0;
                foreach (CuboidMeshComponent comp in mesh)
                {
                    vertices.AddRange(comp.mesh.VertexPos);
                    // Face indices are shifted by the number of vertices already appended.
                    // Example: if the first component has 8 vertices, the second component's face
                    // index 0 becomes 8.
                    foreach(int f in comp.mesh.FaceIndex)
                    {
                        faceindex.Add( f + count);
                    }
                    count += comp.mesh.VertexCount;
                }
                // Only every 100th coordinate (indices 0, 100, 200, …) is tested for NaN.
                for (int i=0;i<vertices.Count;i+=100)
                    if (double.IsNaN(vertices[i]))
                    {
                        Program.OutputText("invalid mesh", true);
                        return false;
                    }

                Mesh newmesh = new Mesh(vertices, faceindex);

                // The output name comes from the first component's node file: the part from the
                // last backslash through the last underscore, e.g. `\chair_` from
                // `...\chair_3.obj`. It therefore needs a non-empty list with `node.meshfile` set.
                string filename = mesh[0].node.meshfile;
                int k = filename.LastIndexOf('_');
                int j = filename.LastIndexOf('\\');
                filename = "D:\\Model_Mehses\\man_made\\res" + filename.Substring(j, k - j + 1);
                int l = 0;
                string ofilename = "";
                // A counter is tried from 0 upward until a file name is free, e.g.
                // `chair_0_res_<target>.obj`, then `chair_1_...`, so earlier results are not
                // overwritten.
                while (true)
                {
                    ofilename = filename + l++ + "_res_" + targetMeshFile + ".obj";
                    if (!File.Exists(ofilename))
                    {
                        break;
                    }
                }
                StreamWriter sw = new StreamWriter(ofilename);
                newmesh.Write(sw);
                sw.Close();
                Program.OutputText("saved file to " + ofilename, true);
            }

            return true;
        }
        /// <summary>
        /// Reads each node's mesh file and wraps it in a `CuboidMeshComponent` together with that
        /// node. Afterwards `g` becomes the displayed graph and the view takes its components from
        /// `g.meshComponents`.
        /// </summary>
        public void LoadComponentGraph2Mesh(ComponentGraph g)
        {
            List<CuboidMeshComponent> newcomps = new List<CuboidMeshComponent>();
            foreach (var node in g.nodes)
            {
                // load node.meshfile into mesh
                StreamReader infile = new StreamReader(node.meshfile);
                Mesh nmesh = new Mesh(infile, false);
                CuboidMeshComponent comp = new CuboidMeshComponent(node, nmesh);
                newcomps.Add(comp);
                infile.Close();
            }
            this.currgraph = g;
            this.meshComponents = g.meshComponents;
        }

        #region Geometry Modification

        /// <summary>
        /// Rotates the whole loaded mesh about the midpoint of the first two selected components'
        /// centroids. The rotation uses the angle and axis between the line joining those centroids
        /// and the +x axis. Fewer than two selected components means no change.
        /// </summary>
        public void RectifyModel()
        {
            if (selectedMeshComponents.Count < 2) return;
            MeshComponent A = selectedMeshComponents[0];
            MeshComponent B = selectedMeshComponents[1];
            double vx = 0.0, vy = 0.0, vz = 0.0;
            int i = 0, j = 0;
            for (; i < A.vertexCount; i++, j += 3)
            {
                vx += A.vertexPos[j];
                vy += A.vertexPos[j + 1];
                vz += A.vertexPos[j + 2];

            }
            vx /= (double)A.vertexCount;
            vy /= (double)A.vertexCount;
            vz /= (double)A.vertexCount;
            Vector3d CenterA = new Vector3d(vx, vy, vz);

            i = 0;
            j = 0;
            vx = 0; vy = 0; vz = 0;
            for (; i < B.vertexCount; i++, j += 3)
            {
                vx += B.vertexPos[j];
                vy += B.vertexPos[j + 1];
                vz += B.vertexPos[j + 2];

            }
            vx /= (double)B.vertexCount;
            vy /= (double)B.vertexCount;
            vz /= (double)B.vertexCount;
            Vector3d CenterB = new Vector3d(vx, vy, vz);
            Vector3d CenterMedian = (CenterA + CenterB) / 2.0;
            
            Vector3d prin1 = (CenterB - CenterA).Normalize();
            Vector3d refvec = new Vector3d(1.0, 0.0, 0.0);
            // The line is flipped to point toward +x, so the angle stays within 0..90 degrees.
            if (prin1.Dot(refvec) < 0.0)
            {
                prin1 = new Vector3d(0.0, 0.0, 0.0) - prin1;
            }
            double dotval = prin1.Dot(refvec);
            double rad = Math.Acos(dotval);
            // Example: for a line of (0.707, 0.707, 0), the angle is acos(0.707) = 45 degrees and
            // the cross product with +x is (0, 0, -0.707), so the axis is (0, 0, -1). A line
            // already along x has a zero cross product and the method returns early.
            Vector3d rot = prin1.Cross(refvec);
            if (rot.Length() == 0.0) return;
            Vector3d rotaxis = rot.Normalize();
            Matrix4d rm = Matrix4d.RotationMatrix(rotaxis, rad);

            this.meshRecord.Mesh.Transform(rm, CenterMedian);
            this.Refresh();
        }
        #endregion

        #region Graph Handling

        /// <summary>
        /// Classifies the axis along which a node's mirror lies: 1 for mainly x, 2 for mainly y, 3
        /// otherwise. The x test runs first, so (0.6, 0.8, 0) gives 1. `node.symmetry` must be set.
        /// </summary>
        public int GetSymmetryIndex(ComponentGraphNode node)
        {
            Vector3d dir = (node.symmetry.pos - node.pos).Normalize();
            if (Math.Abs(dir.x) > 0.5) return 1;
            if (Math.Abs(dir.y) > 0.5) return 2;
            return 3;
        }

        /// <summary>
        /// Cuts each graph's `layer_nodes` into consecutive ranges and checks each range of `g1`
        /// against the matching range of `g2`. Range `i` runs from `comb[i]` (0 when i = 0) up to
        /// `comb[i+1]`, or to the layer count for the last range. Example: comb {0, 2, 3} with 5
        /// layers gives ranges [0,2), [2,3) and [3,5). `comb2` needs at least as many entries as
        /// `comb1`.
        /// </summary>
        public bool IsCompatible(ComponentGraph g1, ComponentGraph g2, int[] comb1, int[] comb2)
        {
            var layer1 = g1.layer_nodes;
            var layer2 = g2.layer_nodes;
            for (int i = 0; i < comb1.Length; i++)
            {
                var subset1 = new List<ComponentGraphNode>();
                int start = i == 0 ? 0 : comb1[i];
                int end = i + 1 < comb1.Length ? comb1[i + 1] : layer1.Count;
                for (int j = start; j < end; j++)
                {
                    subset1.AddRange(layer1[j]);
                }

                var subset2 = new List<ComponentGraphNode>();
                start = i == 0 ? 0 : comb2[i];
                end = i + 1 < comb2.Length ? comb2[i + 1] : layer2.Count;
                for (int j = start; j < end; j++)
                {
                    subset2.AddRange(layer2[j]);
                }

                if (!IsCompatible(subset1, subset2))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when every node of `nodes1` that has symmetry functions shares at least one of them
        /// with some node of `nodes2`. Nodes without any impose nothing, and an empty `nodes1` is
        /// compatible. The test is one-sided, so swapping the arguments can change the result.
        /// </summary>
        public bool IsCompatible(List<ComponentGraphNode> nodes1, List<ComponentGraphNode> nodes2)
        {
            foreach (var node1 in nodes1)
            {
                if (node1.symmfuncs.Count > 0)
                {
                    bool found = false;
                    foreach (var node2 in nodes2)
                    {
                        var fs = node1.symmfuncs.Intersect(node2.symmfuncs);
                        if (fs.Count() > 0)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found) return false;
                }
            }
            return true;
        }
        #region Graph Simplification
        public void SimplifyGraphs(List<ComponentGraph> graphs)
        {
            foreach (ComponentGraph graph in graphs)
                SimplifyGraph(graph);
        }
        /// <summary>
        /// The order matters. Isolated nodes go first so symmetry grouping sees only connected
        /// parts. Indices and adjacency are rebuilt last, after all merges and removals have
        /// changed the node list.
        /// </summary>
        public void SimplifyGraph(ComponentGraph g)
        {
            RemoveDisconnectedNodes(g);
            GroupSymmetry(g);
            CollapseSymmetry(g);
            MergeSymmetryIsolatedParts(g);

            ReduceGraph(g);

            RecomputeFunctionalities(g);
            g.SetNodeIndex();
            g.GetNodeAdjacency();
        }
        /// <summary>
        /// Nodes with no edges are collected first and removed afterwards, because removing during
        /// the loop would change `g.nodes` while it is being enumerated.
        /// </summary>
        public void RemoveDisconnectedNodes(ComponentGraph g)
        {
            var copynodes = new List<ComponentGraphNode>();
            foreach (ComponentGraphNode node in g.nodes)
            {
                if(node.edges.Count <1) copynodes.Add(node);
            }
            foreach (ComponentGraphNode node in copynodes)
            {
                RemoveNode(node, g);
            }
        }
        public void GroupSymmetry(ComponentGraph g)
        {
            // Tag each node 
            foreach (var node in g.nodes)
                node.tag = false;

            // Each round does a breadth-first search from the first untagged node that has a
            // mirror. It follows non-symmetry edges to nodes that also have a mirror on the same
            // axis, excluding the current node's own mirror. The nodes found and their mirrors are
            // merged into two nodes that mirror each other. The loop ends when no round finds a
            // group larger than one.
            while (true)
            {
                var nodes = new List<ComponentGraphNode>();
                var symnodes = new List<ComponentGraphNode>();
                foreach (var node in g.nodes)
                {
                    if (node.tag) continue;
                    if (node.symmetry != null)
                    {
                        // compute adjacent list
                        int symIndex = GetSymmetryIndex(node);
                        var queue = new Queue<ComponentGraphNode>();
                        queue.Enqueue(node);
                        nodes.Add(node);

                        symnodes.Add(node.symmetry);
                        node.tag = true;
                        while (queue.Count > 0)
                        {
                            var n = queue.Dequeue();
                            foreach (var e in n.edges)
                            {
                                if (e.type == ComponentEdgeType.Symmetry) continue;
                                var o = (e.start == n) ? e.end : e.start;
                                if (!o.tag && o.symmetry != null && o != n.symmetry)
                                {
                                    if (GetSymmetryIndex(o) != symIndex) continue;
                                    queue.Enqueue(o);
                                    nodes.Add(o);
                                    symnodes.Add(o.symmetry);
                                    o.tag = true;
                                }
                            }
                        }
                        // Single-node groups are dropped but stay tagged, so the search does not
                        // start from them again in later rounds.
                        if (nodes.Count > 1)
                        {
                            break;
                        }
                        else
                        {
                            nodes.Clear();
                            symnodes.Clear();
                        }
                    }
                }
                if (nodes.Count > 1)
                {
                    // merge the nodes and symnodes
                    var merged = MergeNodes(nodes, g);
                    var mergedsym = MergeNodes(symnodes, g);

                    merged.issymmetrymerge = mergedsym.issymmetrymerge = true;

                    merged.symmetry = mergedsym;
                    mergedsym.symmetry = merged;
                }
                else
                {
                    break;
                }
            }
            foreach (var node in g.nodes)
                node.tag = false;

            // Merge symmetry triplets
            g.GetSymmetryTriplets();
            int count = g.symmtryTriplets.Count;
            var l_mergelist = new List<List<SymmetryTriplet>>();
            // For each triplet, all later triplets mergeable with it are gathered. Groups can
            // overlap, so one triplet may be listed in several groups.
            for (int j = 0; j < count - 1; j++)
            {
                
                var t1 = g.symmtryTriplets[j];
                var mergelist = new List<SymmetryTriplet>();
                mergelist.Add(t1);
                // check the rest triplets
                for (int k = j+1; k < count; k++)
                {
                    var t2 = g.symmtryTriplets[k];
                    if (IsMergeable(t1, t2))
                    {
                        mergelist.Add(t2);
                    }
                }
                if (mergelist.Count > 1)
                {
                    l_mergelist.Add(mergelist);
                }
            }
            foreach (var lt in l_mergelist)
            {
                var curr_tripletlist = lt;
                var n1 = new List<ComponentGraphNode>();
                var n2 = new List<ComponentGraphNode>();
                foreach (var tl in curr_tripletlist)
                {
                    var t1 = tl as SymmetryTriplet;
                    n1.Add(t1.nodes[0]);
                    n2.Add(t1.nodes[1]);
                }
                // When a node of a group was already merged away by an earlier group, the pairwise
                // merge returns null and that null carries through the rest of the fold. The
                // group's triplets are still removed, and the group is then skipped.
                var merged0 = MergeNodes(n1, g);
                var mergedsym0 = MergeNodes(n2, g);

                foreach (var tl in curr_tripletlist)
                {
                    var t1 = tl as SymmetryTriplet;
                    g.symmtryTriplets.Remove(t1);
                }

                if (merged0 == null || mergedsym0 == null) continue;
                var c1 = curr_tripletlist[0].nodes[2];

                merged0.symmetry = mergedsym0;
                mergedsym0.symmetry = merged0;

                // The merged pair gets a new triplet that keeps the first triplet's third node and
                // functionality. Triplets and symmetry functions are then recomputed from the
                // updated graph.
                var nt = new SymmetryTriplet(merged0, mergedsym0, c1, curr_tripletlist[0].functionality);
                g.symmtryTriplets.Add(nt);
            }

            g.GetSymmetryTriplets();
            g.FindNodeSymmfuncs();
        }
        /// <summary>
        /// Repeatedly merges a node with its mirror; the last node in list order that has a mirror
        /// is picked each time. The loop ends when no node has a mirror. If a merge fails because a
        /// partner is no longer in the graph, both links are cleared so the same pair is not picked
        /// again.
        /// </summary>
        public void CollapseSymmetry(ComponentGraph g)
        {
            while (true)
            {
                ComponentGraphNode one = null, sone = null;
                foreach (var node in g.nodes)
                {
                    if (node.symmetry != null)
                    {
                        one = node;
                        sone = node.symmetry;
                    }
                }
                ComponentGraphNode node2 = null;
                if (one != null && sone != null)
                {
                    node2 = MergeNodes(one, sone, g);
                }
                else
                {
                    break;
                }   
                if (null == node2)
                {
                    one.symmetry = null;
                    sone.symmetry = null;
                }
            }
        }
        /// <summary>
        /// While the graph has more nodes than `opt.ClusterNumber`, it finds the first untagged
        /// node whose non-symmetry edges all lead to one neighbour with non-null `kids`. It merges
        /// the two when `IsMergable` allows. Otherwise it tags the node so the search moves on. The
        /// loop ends when no candidate is left.
        /// </summary>
        public void MergeSymmetryIsolatedParts(ComponentGraph g)
        {
            foreach (var node in g.nodes)
            {
                node.tag = false;
            }
            while (g.nodes.Count > opt.ClusterNumber)
            {
                ComponentGraphNode one = null, isolatedOne = null;
                foreach (var node in g.nodes)
                {
                    if (node.tag) continue;
                    var neighbors = new List<ComponentGraphNode>();
                    foreach (var e in node.edges)
                    {
                        if (e.type == ComponentEdgeType.Symmetry) continue;
                        var n = (e.start == node) ? e.end : e.start;
                        neighbors.Add(n);
                    }
                    // `neighbors` counts edges, not distinct nodes, so two edges to the same
                    // neighbour count as two.
                    if (neighbors.Count == 1 && neighbors[0].kids != null)
                    {
                        one = node;
                        isolatedOne = neighbors[0];
                        break;
                    }
                }
                if (one != null && isolatedOne != null)
                {
                    if (IsMergable(one, isolatedOne))
                        MergeNodes(one, isolatedOne, g);
                    else
                        one.tag = true;
                }
                else
                {
                    break;
                }
            }
            foreach (var node in g.nodes)
            {
                node.tag = false;
            }
        }
        /// <summary>
        /// Removes the node with the smallest bounding-box volume until the graph holds at most
        /// `opt.MAXGRAPHNODESIZE` nodes. Example: with a limit of 10 and 13 nodes, the three
        /// smallest go, and each removal links that node's neighbours to one another.
        /// </summary>
        public void ReduceGraph(ComponentGraph g)
        {
            if (g.nodes.Count < opt.MAXGRAPHNODESIZE)
                return;

            int MAXSIZE = opt.MAXGRAPHNODESIZE;
            while (g.nodes.Count > MAXSIZE)
            {
                double minvol = double.MaxValue;
                ComponentGraphNode toremovenode = null;
                foreach (ComponentGraphNode node in g.nodes)
                {
                    double vol = node.boundingBox.GetVolume();
                    if (vol < minvol)
                    {
                        toremovenode = node;
                        minvol = vol;
                    }
                }
                if (toremovenode == null)
                {
                    break;
                }

                RemoveNode(toremovenode, g);
            }
            Program.OutputText("graph size reduced to ... " + g.nodes.Count, true);
        }

        /// <summary>
        /// Each node's functionalities are recomputed from that node alone, since earlier merges
        /// changed what each node covers.
        /// </summary>
        public void RecomputeFunctionalities(ComponentGraph g)
        {

            foreach (var node in g.nodes)
            {
                var nodes = new List<ComponentGraphNode>();
                nodes.Add(node);
                node.functionalities = ComponentGraph.GetFunctionalities(nodes);
            }
        }
        #endregion


        #region basic functions
        // Merge all nodes into one node ...
        public ComponentGraphNode MergeNodes(List<ComponentGraphNode> nodes, ComponentGraph g)
        {
            int count = nodes.Count;
            ComponentGraphNode node = nodes[0];
            for (int i = 1; i < count; i++)
            {
                var anothernode = nodes[i];
                node = MergeNodes(node, anothernode, g);
            }
            return node;
        }
        public ComponentGraphNode MergeNodes(ComponentGraphNode node1, ComponentGraphNode node2, ComponentGraph g)
        {
            // Both nodes must still be in `g`. Otherwise nothing changes and null is returned,
            // which callers use to detect parts that were already merged.
            if (!g.nodes.Contains(node1) || !g.nodes.Contains(node2)) return null;

            ComponentGraphNode newNode = new ComponentGraphNode(node1, node2);
            ComponentGraphEdge e;

            // Each edge of either node has whichever endpoint matched moved to the new node, so
            // neighbours now connect to the merged node.
            foreach (var v in node1.edges)
            {
                e = v as ComponentGraphEdge;
                if (e.start == node1)
                {
                    e.start = newNode;
                }
                else e.end = newNode;
            }

            foreach (var v in node2.edges)
            {
                e = v as ComponentGraphEdge;
                if (e.start == node2)
                {
                    e.start = newNode;
                }
                else e.end = newNode;
            }
            

            g.nodes.Remove(node1);
            g.nodes.Remove(node2);
            g.nodes.Add(newNode);

            // Only `node1`'s symmetry functions are added here.
            newNode.symmfuncs.AddRange(node1.symmfuncs);
            // Rewiring can leave equal edges. Example: A–C and B–C both become N–C after A and B
            // merge. Of each equal pair the earlier edge is kept and later copies are removed from
            // `g.edges`. This costs time quadratic in the edge count.
            int count = g.edges.Count;
            var deletededges = new List<ComponentGraphEdge>();
            for (int i = 0; i < count - 1; i++)
            {
                var e1 = g.edges[i];
                if (deletededges.Contains(e1)) continue;
                for (int j = i + 1; j < count; j++)
                {
                    var e2 = g.edges[j];
                    if (deletededges.Contains(e2)) continue;
                    // duplicate edges
                    if (e1.Equals(e2))
                    {
                        deletededges.Add(e2);
                    }
                }
            }
            foreach (var de in deletededges)
            {
                e = de as ComponentGraphEdge;
                g.edges.Remove(e);
            }
            g.BuildAdjacency();

            // color it
            newNode.color = node2.color;
            newNode.colorIndex = node2.colorIndex;
            newNode.AssignCuboidComponentsColor();
            return newNode;
        }
        /// <summary>
        /// Removes `node` from `g` and joins its former non-symmetry neighbours pairwise with
        /// Contact edges so the graph stays connected through them. Example: neighbours A, B, C
        /// gain A–B, A–C and B–C unless `g.edges` already contains an equal edge. Nodes not in `g`
        /// are ignored.
        /// </summary>
        public void RemoveNode(ComponentGraphNode node, ComponentGraph g)
        {
            if (!g.nodes.Contains(node)) return;
            // find connected nodes and make connection between every two adjacent ones
            var adjacentNodes = new List<ComponentGraphNode>();
            ComponentGraphEdge ne;
            foreach (var v in node.edges)
            {
                ne = v as ComponentGraphEdge;
                if (ne.type == ComponentEdgeType.Symmetry) continue;
                ComponentGraphNode neighbor = (ne.start == node) ? ne.end : ne.start;
                adjacentNodes.Add(neighbor);
            }

            g.nodes.Remove(node);
            foreach (var v in node.edges)
            {
                ne = v as ComponentGraphEdge;
                g.edges.Remove(ne);
            }

            // Each neighbour's edge list is rebuilt without edges touching the removed node.
            // Symmetry edges are skipped by this filter, so neighbours also lose their Symmetry
            // edges.
            foreach (var r in adjacentNodes)
            {
                var newlist = new List<ComponentGraphEdge>();
                foreach (var v in r.edges)
                {
                    ne = v as ComponentGraphEdge;
                    if (ne.type == ComponentEdgeType.Symmetry) continue;
                    if (ne.start != node && ne.end != node)
                    {
                        newlist.Add(ne);
                    }
                }
                r.edges = newlist;
            }

            int count = adjacentNodes.Count;
            for (int i = 0; i < count - 1; i++)
            {
                ComponentGraphNode n1 = adjacentNodes[i];
                for (int j = i + 1; j < count; j++)
                {
                    ComponentGraphNode n2 = adjacentNodes[j];
                    var me = new ComponentGraphEdge(n1, n2, false);
                    me.type = ComponentEdgeType.Contact;
                    if (!g.edges.Contains(me))
                    {
                        g.edges.Add(me);
                        n1.edges.Add(me);
                        n2.edges.Add(me);
                    }
                }
            }

            // make it no color
            node.color = colorMall[DEFAULTCOLORINDEX];
            node.colorIndex = DEFAULTCOLORINDEX;
            node.AssignCuboidComponentsColor();
        }

        #endregion

        #region 
        /// <summary>
        /// True when `tar`'s box takes up more than 95% of the box around both nodes, meaning `src`
        /// lies almost inside `tar`. Example: a target volume of 10 and a combined volume of 10.4
        /// give 0.96, which is mergeable. The test is one-sided.
        /// </summary>
        public bool IsMergable(ComponentGraphNode src, ComponentGraphNode tar)
        {
            var polyproxies = new List<PolyProxy>();
            polyproxies.Add(src.boundingBox);
            polyproxies.Add(tar.boundingBox);
            PolyProxy newproxy = HelperFunction.FindBoundingBox(polyproxies);
            double tarvol = tar.boundingBox.GetVolume();
            double srcplustarvol = newproxy.GetVolume();
            return (tarvol / srcplustarvol) > 0.95;
        }
        public bool IsMergeable(SymmetryTriplet t1, SymmetryTriplet t2)
        {
            // (1) Same pivot
            // (2) Scale similar 
            // (3) Trick: ground touching 
            // (4) Same type -- Friend X, Friend Y
            // (5) direction -- both are up or bottom
            bool b = (t1.functionality == t2.functionality
                && t1.nodes[2] == t2.nodes[2]
                && t1.isgroundtouching == t2.isgroundtouching
                && t1.isuptriangle == t2.isuptriangle);
            // Beyond equal flags and the same third node, the first nodes must have mirrors on the
            // same axis and similar surface areas. Example: areas 3 and 1 give 2/4 = 0.5, which is
            // mergeable. Areas 4 and 1 give 3/5 = 0.6, which is not. The small constant avoids
            // dividing by zero when both areas are zero.
            if (!b) return false;
            var n1 = t1.nodes[0];
            var n2 = t2.nodes[0];
            if (GetSymmetryIndex(n1) != GetSymmetryIndex(n2)) return false;
            double areaN1 = n1.meshSurfaceArea;
            double areaN2 = n2.meshSurfaceArea;
            double ratio = (Math.Abs(areaN1 - areaN2)) / Math.Abs(areaN1 + areaN2 + 0.000001);
            if (ratio > 0.5) return false;
            return true;
        }
        #endregion
        #endregion

        /// <summary>
        /// Uses the same layer ranges as `IsCompatible` and gives every leaf node in range `i` the
        /// palette colour `i`.
        /// </summary>
        public void AssignColor(ComponentGraph g, int[] comb)
        {
            var layer = g.layer_nodes;
            for (int i = 0; i < comb.Length; i++)
            {
                var sublayer = new List<ComponentGraphNode>();
                int start = i == 0 ? 0 : comb[i];
                int end = (i + 1 < comb.Length) ? comb[i + 1] : layer.Count;
                for (int j = start; j < end; j++)
                {
                    foreach(var node in layer[j])
                    {
                        sublayer.AddRange(node.GetLeafNodes());
                    }
                }
                // assign color
                foreach (var node in sublayer)
                {
                    node.cuboidMeshComponent.color = colorMall[i];
                }
            }
        }
        /// <summary>
        /// Colours the original nodes of every spatial graph by cycling through the palette in node
        /// order, so the result is the same on every run.
        /// </summary>
        public void AssignRandomColor()
        {
            foreach (var g in spatialgraphs)
            {
                // Only color original graph
                g.StoreOriginalNodes();
                int random = 0;
                foreach (var node in g.original_nodes)
                {
                    node.cuboidMeshComponent.color = colorMall[random++ % colorMall.Length];
                }
            }
        }

        /// <summary>
        /// Starts at palette entry 11 and wraps around. Example with 20 colours: 11, 12, …, 19, 0,
        /// 1.
        /// </summary>
        public void AssignColor2Graph(ComponentGraph g)
        {
            int random = 11;
            foreach (var node in g.nodes)
            {
                AssignColor2Node(node, random++ % colorMall.Length);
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
            if (currGraphs2Process == null) return;
            foreach (var g in currGraphs2Process)
                AssignColor2Graph(g);
        }
        /// <summary>
        /// Resets every node of the current graph to the default colour. Nothing happens when no
        /// graph is current.
        /// </summary>
        public void UncolorAllNodes()
        {
            if (currentComponentGraph != null)
            {
                foreach (var node in currentComponentGraph.nodes)
                {
                    AssignColor2Node(node, MeshView.DEFAULTCOLORINDEX);
                }
            }
        }

        /// <summary>
        /// Stores `numofsamples` uniform surface samples for each node's cuboid mesh. Every node
        /// needs a cuboid component.
        /// </summary>
        public void SampleParts(ComponentGraph g, int numofsamples)
        {
            foreach (var node in g.nodes)
            {
                var ss = new SurfaceSampler(node.cuboidMeshComponent.mesh);
                node.samplepoints = ss.GetUniformSampling(numofsamples);
            }
        }

        /// <summary>
        /// Picks the node whose embedding point is nearest the mouse across all processed graphs.
        /// Beyond 200 pixels `currPart` is cleared, but `currentComponentGraph` keeps the graph of
        /// the nearest node.
        /// </summary>
        public void SelectPart(Vector2d mousepos)
        {
            if (currGraphs2Process == null) return;
            double minv = double.MaxValue;
            foreach (var g in currGraphs2Process)
            {
                foreach (var node in g.nodes)
                {
                    var p = node.embeddingPoint;
                    var pt = p - mousepos;
                    double dist = pt.Length();
                    if (dist < minv)
                    {
                        currPart = node;
                        currentComponentGraph = g;
                        minv = dist;
                    }
                }
            }
            if (minv > 200) currPart = null;
        }
        /// <summary>
        /// Same nearest-point picking over the arrangements of the static spatial graphs. It also
        /// moves `gindex` to the chosen arrangement's graph, and `SplitPANodeByRect` later uses
        /// that index.
        /// </summary>
        public void SelectPArr(Vector2d mousepos)
        {
            double minv = double.MaxValue;
            foreach (var g in MeshView.spatialgraphs)
            {
                if (g.allPAs == null) continue;
                foreach (var pa in g.allPAs)
                {
                    var p = pa.embeddingPoint;
                    var pt = p - mousepos;
                    double dist = pt.Length();
                    if (dist < minv)
                    {
                        currPA = pa;
                        gindex = g.graphIndex;
                        minv = dist;
                    }
                }
            }
            if (minv > 200) currPA = null;
        }
        /// <summary>
        /// Same nearest-point picking over the processed graphs' `allSPAs`. A successful pick is
        /// coloured at once, and a miss beyond 200 pixels clears `currSPA`.
        /// </summary>
        public void SelectSPAbyPoint(Vector2d mousepos)
        {
            if (currGraphs2Process == null) return;
            double minv = double.MaxValue;
            foreach (var g in currGraphs2Process)
            {
                if (g.allSPAs == null) continue;
                foreach (var spa in g.allSPAs)
                {
                    var p = spa.embeddingPoint;
                    var pt = p - mousepos;
                    double dist = pt.Length();
                    if (dist < minv)
                    {
                        currSPA = spa;
                        currentComponentGraph = g;
                        minv = dist;
                    }
                }
            }
            if (minv > 200) currSPA = null;
            else
                ColorSPA(currSPA);
        }

    }
}
