/*
 * Moves, refreshes, draws and analyses the model graph held by MeshView.
 * PreComputerReplicableNodesXYZ does the main work for one axis. It collects stretchable nodes and
 * finds nodes that sit between exactly two neighbours on that axis. It groups them by that
 * neighbour pair, measures a spacing unit per group and stores everything in the x, y or z fields.
 * UpdateInterval later recomputes those units from mesh components and contacts, and
 * UpdateContactPoint sets each graph edge to the centre of one face of an endpoint's bounding box
 * before rebuilding contactPnts. All methods read or write shared MeshView state such as
 * modelGraph, the per-axis lists, deformTime and the selection, so modelGraph must be loaded
 * before any of them runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Tao.OpenGl;
using Tao.Platform.Windows;
using MyGeometry;

namespace SmartArrangement
{
    /// <summary>
    /// This class inherits from <b>SimpleOpenGlControl</b> which is a window control for rendering OpenGL graphics.
    /// </summary>
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Method to translate the mesh according to the translation vector.
        /// </summary>
        /// <param name="trans">Translation vector</param>
        /// <param name="mcs">Mesh components need to update with the translation matrix.</param>
        public void TranslateComponent(Vector3d trans, List<MeshComponent> mcs)
        {
            // With no components there is nothing to move, so the method returns before building
            // any matrix.
            if (mcs.Count < 1)
                return;

            // Records contacts already moved in this call. A contact listed by two of the given
            // components would otherwise be translated twice and end up two offsets away from
            // where it started.
            HashSet<Contact> movedContacts = new HashSet<Contact>();
            // Each component is moved by the same offset, so their relative layout is kept.
            foreach (MeshComponent mc in mcs)
            {
                // The matrix is rebuilt from trans for every component, but it is the same
                // translation each time.
                Matrix4d translate = Matrix4d.TranslationMatrix(trans);

                // Mesh and bounding box are transformed first; UpdateVertexPos and Update run
                // after that, on the transformed state.
                mc.mesh.TransformWithoutUpdate(translate);
                mc.boundingBox.Transform(translate);
                // Update nodes in mesh according to the transformation matrix.
                mc.mesh.UpdateVertexPos();
                mc.boundingBox.Update();

                // A component without contacts is still moved; only the contact step is skipped.
                if (mc.contacts == null)
                    continue;

                // Update its contacts
                foreach (Contact ct in mc.contacts)
                {
                    // Contacts shared by two listed components receive the translation only once.
                    if (movedContacts.Add(ct))
                        ct.Transform(translate);
                }
            }
        }

        /// <summary>
        /// For combinatorial controls matching, we use local control which means we only control one component at a time.
        /// This method is to get the extended direction according to the mouse movement.
        /// </summary>
        public void GetDeformationDirection()
        {
            // Only the mouse delta since the previous position matters, and its dominant screen
            // axis picks the direction.
            double diffX = currMousePosition.x - prevMousePosition.x;
            double diffY = currMousePosition.y - prevMousePosition.y;

            // deformDir is 0 only when horizontal motion is strictly larger. A tie such as a move
            // of (3, 3), or no motion at all, gives 1.
            if (Math.Abs(diffY) < Math.Abs(diffX))
                deformDir = 0;
            else
                deformDir = 1;
        }

        /// <summary>
        /// Main entrance to begin deformation
        /// </summary>
        public void BeginDeformation()
        {
            // Deformation direction
            double diffX = currMousePosition.x - prevMousePosition.x;
            double diffY = currMousePosition.y - prevMousePosition.y;

            // The model's overall coordinate extent is projected to screen space so it can be
            // compared with the cursor.
            Vector3d minC = modelGraph.mesh.MinCoord();
            Vector3d maxC = modelGraph.mesh.MaxCoord();

            // ObtainGLProjector runs first because glProjector is read right after it and used for
            // both projections.
            ObtainGLProjector();
            OpenGLProjector p = glProjector;
            Vector3d projectedMin = p.Project(minC);
            Vector3d projectedMax = p.Project(maxC);

            // With sensitive at 50, the method returns unless the cursor is at least 50 screen
            // units past the projected minimum corner on both x and y. For example, a projected
            // minimum x of 100 needs a cursor x of at least 150.
            int sensitive = 50;

            // If the mouse position is out of the object box.
            if (projectedMin.x > currMousePosition.x - sensitive || projectedMin.y > currMousePosition.y - sensitive)
                return;

            // Initialize the width and height
            double unitT = 1.0;
        }

        /// <summary>
        /// Method to compute the center of a set of mesh components
        /// </summary>
        /// <param name="mcs"></param>
        /// <returns></returns>
        public Vector3d CalCenter(List<MeshComponent> mcs)
        {
            Vector3d center = new Vector3d(0, 0, 0);
            foreach (MeshComponent mc in mcs)
            {
                // Sums bounding-box centres rather than mesh vertices, so each component counts
                // once whatever its size.
                center += mc.boundingBox.center.pos;
            }
            // Dividing by the count gives the plain average: centres (0,0,0) and (2,4,0) give
            // (1,2,0). An empty list divides by zero, so callers should pass at least one
            // component.
            center /= mcs.Count;
            return center;
        }

        /// <summary>
        /// Method to return the mesh component by index value (find it in the list)
        /// </summary>
        /// <param name="mcs"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public MeshComponent MCMap(List<MeshComponent> mcs, int index)
        {
            MeshComponent result = null;

            // Linear search by componentIndex rather than by list position, so the list need not
            // be ordered. The first match wins, and null means no component has that index.
            foreach (MeshComponent mc in mcs)
            {
                if (mc.componentIndex == index)
                {
                    result = mc;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Method to update the meshes, bounding boxes and contacts of the model.
        /// </summary>
        public void UpdateModel()
        {
            // Refreshes every component in the graph, not only those that moved, and clears
            // handled and updated so the next pass starts with all flags false.
            foreach (MeshComponent mc in modelGraph.meshComponents)
            {
                // Update nodes in mesh according to the transformation matrix.
                mc.mesh.UpdateVertexPos();

                // The box is updated after the mesh, so it follows the refreshed vertex positions.
                mc.boundingBox.Update();
                mc.handled = false;

                if (mc.contacts == null)
                    continue;

                // Update its contacts
                foreach (Contact ct in mc.contacts)
                {
                    // Each contact is refreshed from every component that lists it. A shared
                    // contact is therefore updated more than once, and each time its updated flag
                    // is cleared again.
                    ct.UpdatePos();
                    ct.updated = false;
                }
            }
        }

        /// <summary>
        /// For x, y, z, three axises.
        /// </summary>
        public void PreComputerReplicableNodesXYZ(int axisIdx) 
        {
            // Find all the matched begin and end
            // Since case where # of replicable = # of stretchable = 1 is excluded.
            // no problem here.

            // store the stretchable nodes and output
            List<ModelGraphNode> stretchable = new List<ModelGraphNode>();
            // stretchable goes to the per-axis field just below. replicable, the groups, units and
            // subgraphs are stored at the end. An axisIdx other than 0, 1 or 2 computes everything
            // but stores none of it.
            List<ModelGraphNode> replicable = new List<ModelGraphNode>();
            // Type 8 nodes are left out of the stretchable list only; the dual-node pass below
            // does not skip them.
            for (int i = 0; i < modelGraph.graphNodes.Count; i++)
            {
                // avoid the subgraph node
                if (modelGraph.graphNodes[i].nodeType == 8)
                    continue;

                // A node counts as stretchable along this axis when its main axis matches it.
                if (modelGraph.graphNodes[i].mainAxis == axisIdx)
                    stretchable.Add(modelGraph.graphNodes[i]);
                // && binds tighter than ||, so this means one of two cases. Either it is a type 1
                // node that is the only type 1 node and the axis is 0 or 1, or it is any type 2
                // node and the axis is 0 or 2. A node whose main axis also matches is added a
                // second time.
                if ((axisIdx == 0 || axisIdx == 1) && (modelGraph.graphNodes[i].nodeType == 1 && modelGraph.nodesByType[1].Count == 1)
                    || (axisIdx == 0 || axisIdx == 2) && modelGraph.graphNodes[i].nodeType == 2)
                    stretchable.Add(modelGraph.graphNodes[i]);
            }
            if (axisIdx == 0)
                xStretchable = stretchable;
            else if (axisIdx == 1)
                yStretchable = stretchable;
            else if (axisIdx == 2)
                zStretchable = stretchable;

            // store dual node and its adjacent nodes.
            List<ModelGraphNode> dualNodes = new List<ModelGraphNode>();
            List<List<ModelGraphNode>> dualNeighbors = new List<List<ModelGraphNode>>();
            // Second pass: a node off this axis whose edges reach exactly two nodes on this axis
            // is a dual node. It is recorded with those two neighbours and also becomes
            // replicable.
            for (int i = 0; i < modelGraph.graphNodes.Count; i++)
            {
                ModelGraphNode curMGN = modelGraph.graphNodes[i];
                if (curMGN.mainAxis == axisIdx)
                    continue;
                List<ModelGraphNode> tmpNeighbors = new List<ModelGraphNode>();
                // Each edge joins two nodes, and whichever end is not the current node (compared
                // by nodeIdx) is the neighbour being tested.
                foreach (ModelGraphEdge mge in curMGN.edges)
                {
                    if (mge.conntectingNodes[0].nodeIdx == curMGN.nodeIdx)
                    {
                        if (mge.conntectingNodes[1].mainAxis == axisIdx)
                            tmpNeighbors.Add(mge.conntectingNodes[1]);
                    }
                    else
                    {
                        if (mge.conntectingNodes[0].mainAxis == axisIdx)
                            tmpNeighbors.Add(mge.conntectingNodes[0]);
                    }
                }
                // Exactly two matching neighbours are needed; a node with one or three such
                // neighbours is ignored for this axis.
                if (tmpNeighbors.Count == 2)
                {
                    dualNodes.Add(curMGN);
                    dualNeighbors.Add(tmpNeighbors);
                    replicable.Add(curMGN);
                }
            }

            // inFrom and linkableNodes are parallel lists: entry k of inFrom is a neighbour pair,
            // and entry k of linkableNodes holds every dual node found between that pair.
            List<Tuple<int, int>> inFrom = new List<Tuple<int, int>>();
            List<List<ModelGraphNode>> linkableNodes = new List<List<ModelGraphNode>>();

            // Each repConns entry will hold the pair's two node indices plus the spacing unit
            // measured for its group.
            List<Tuple<int, int, double>> repConns = new List<Tuple<int, int, double>>();

            for (int i = 0; i < dualNeighbors.Count; i++)
            {
                Tuple<int, int> tmpInFrom;
                if (dualNeighbors[i].Count == 1)
                    tmpInFrom = new Tuple<int, int>(dualNeighbors[i][0].nodeIdx, -1);
                else
                {
                    // The pair is stored with the smaller index first, so neighbours found as (5,
                    // 3) and (3, 5) fall into one group.
                    tmpInFrom = new Tuple<int, int>(dualNeighbors[i][0].nodeIdx, dualNeighbors[i][1].nodeIdx);
                    // For the case where the tuple is like (0, 1); (1, 0)
                    int tminIdx = Math.Min(tmpInFrom.Item1, tmpInFrom.Item2);
                    int tmaxIdx = Math.Max(tmpInFrom.Item1, tmpInFrom.Item2);
                    tmpInFrom = new Tuple<int, int>(tminIdx, tmaxIdx);                    
                }

                // Contains and IndexOf compare Tuple values, not references, so an equal pair
                // found again joins the existing group.
                if (!inFrom.Contains(tmpInFrom))
                {
                    inFrom.Add(tmpInFrom);
                    List<ModelGraphNode> tmpLinkableNodes = new List<ModelGraphNode>();
                    tmpLinkableNodes.Add(dualNodes[i]);
                    linkableNodes.Add(tmpLinkableNodes);
                }
                else
                {
                    int curIdx = inFrom.IndexOf(tmpInFrom);
                    linkableNodes[curIdx].Add(dualNodes[i]);
                }
            }

            // Set all axises to min.
            for (int i = 0; i < inFrom.Count; i++)
            {
                double unit = 0;
                // Indices from inFrom are used as positions in graphNodes, so this relies on each
                // node's nodeIdx matching its place in that list.
                ModelGraphNode from = modelGraph.graphNodes[inFrom[i].Item1];
                ModelGraphNode to = null;
                List<ModelGraphNode> ingoingMGNs = new List<ModelGraphNode>();
                ModelGraphNode tmpMGN = null;

                ingoingMGNs.Add(from);
                // A second index of -1 marks a pair with one neighbour; then only from is searched
                // in the single-node case.
                if (!(inFrom[i].Item2 == -1))
                {
                    to = modelGraph.graphNodes[inFrom[i].Item2];
                    // Don't alter to! We still need to preserve it for later use!
                    ingoingMGNs.Add(to);
                }

                // Exchange sort of the group by bounding-box centre along the axis, ascending. It
                // works in place, so the stored linkableNodes lists keep the sorted order too.
                for (int u = 0; u < linkableNodes[i].Count - 1; u++)
                {
                    for (int v = u + 1; v < linkableNodes[i].Count; v++)
                    {
                        if (linkableNodes[i][v].meshComponent.boundingBox.center.pos[axisIdx]
                            < linkableNodes[i][u].meshComponent.boundingBox.center.pos[axisIdx])
                        {
                            tmpMGN = linkableNodes[i][v];
                            linkableNodes[i][v] = linkableNodes[i][u];
                            linkableNodes[i][u] = tmpMGN;
                        }
                    }
                }
                for (int u = 0; u < linkableNodes[i].Count - 1; u++)
                {
                    // This adds the gap between neighbours once sorting is done, and the sum
                    // is then averaged. For example, centres 1, 3 and 6 give gaps 2 and 3, a sum
                    // of 5, and a unit of 2.5.
                    if(linkableNodes[i].Count > 1)
                        unit += linkableNodes[i][u + 1].meshComponent.boundingBox.center.pos[axisIdx] - linkableNodes[i][u].meshComponent.boundingBox.center.pos[axisIdx];
                }
                // !!! Don't remove this!! This means the average unit, because the distance between behind one and 
                // the original one is lost in the loop.
                if (linkableNodes[i].Count > 1)
                    unit /= linkableNodes[i].Count - 1;

                // After sorting, the last node lies furthest along the axis. It is the reference
                // for the single-node search and for the ground-contact rule.
                tmpMGN = linkableNodes[i][linkableNodes[i].Count - 1];

                // if it's simply a linked chain
                // Find the node farest from mainAxis projection center at the axis
                if (linkableNodes[i].Count == 1)
                {
                    // Starts at double.MaxValue so that any qualifying edge lowers it. If none
                    // qualifies, it stays there and unit becomes very large before the floor below
                    // is applied.
                    double closest = double.MaxValue;
                    // Worked trace: the last node spans 3 to 4 on the axis, the nearest qualifying
                    // edge is at 7 and the extent is 1, so unit is 7 - 4 = 3 and the floor max(3,
                    // 2) keeps 3. An edge at 4.5 gives 0.5, which the floor raises to 2.
                    for (int u = 0; u < ingoingMGNs.Count; u++)
                    {
                        // obtain the ending edges from ingoingMGNs
                        foreach (ModelGraphEdge tmpEachUse in ingoingMGNs[u].edges)
                        {
                            // Walks to the nodes one edge away from from or to, then looks at
                            // those nodes' own edges.
                            foreach (ModelGraphNode tempNode in tmpEachUse.conntectingNodes)
                            {
                                foreach (ModelGraphEdge tmpEdge in tempNode.edges)
                                {
                                    // Only the first edge of each such node that does not touch
                                    // the reference node is examined. The break below ends the
                                    // scan of that node's edges whether or not the edge qualified.
                                    if (!tmpEdge.conntectingNodes.Contains(tmpMGN))
                                    {
                                        // An edge qualifies when its position along the axis lies
                                        // beyond the reference node's points3[6] corner by more
                                        // than 0.001; the nearest such position is kept.
                                        if (tmpEdge.pos[axisIdx] > tmpMGN.meshComponent.boundingBox.points3[6].pos[axisIdx]
                                            && Math.Abs(tmpEdge.pos[axisIdx] - tmpMGN.meshComponent.boundingBox.points3[6].pos[axisIdx]) > 0.001)
                                            closest = Math.Min(closest, tmpEdge.pos[axisIdx]);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // update dist
                    unit = closest - tmpMGN.meshComponent.boundingBox.points3[6].pos[axisIdx];

                    // the distance between the maximum replicable bounding edge and 
                    // the begin of the last edge
                    double preUnit = tmpMGN.meshComponent.boundingBox.points3[6].pos[axisIdx]
                        - tmpMGN.meshComponent.boundingBox.points3[0].pos[axisIdx];

                    // If the distance between the replicable bounding edge and its original
                    // position is too close, give it a little more.
                    if (unit < 0.000001)
                        unit = preUnit * 2;

                    // at least preUnit...
                    unit = Math.Max(unit, preUnit * 2);
                }

                // For the case where the first node is substitutable (one substitutable, one not)
                if (from.isgroundcontact)
                {
                    // When from touches the ground, unit is raised to at least the reference
                    // node's points3[0] coordinate on the axis. That is a position rather than a
                    // gap: a gap of 0.5 with that corner at 1.2 becomes 1.2.
                    unit = Math.Max(unit, tmpMGN.meshComponent.boundingBox.points3[0].pos[axisIdx]);
                }

                // Taking the absolute value keeps every stored unit non-negative.
                unit = Math.Abs(unit);
                // The pair indices are kept exactly as grouped, including a -1, with the unit as
                // the third item.
                repConns.Add(new Tuple<int, int, double>(inFrom[i].Item1, inFrom[i].Item2, unit));
            }

            // Find Can Bounds for subgraphes
            List<Subgraph> subs = new List<Subgraph>();
            // nodes with replicable edges, avoid them
            List<ModelGraphNode> containeds = new List<ModelGraphNode>();
            // Every dual node in any group goes into containeds, so the subgraph search below
            // passes over all of them.
            for (int i = 0; i < linkableNodes.Count; i++)
                containeds.AddRange(linkableNodes[i]);

            for (int i = 0; i < linkableNodes.Count; i++)
            {
                // Each group's subgraph is sought among nodes of the same type as its first
                // member, the one lowest along the axis.
                int curType = linkableNodes[i][0].nodeType;
                Subgraph tempSubGraph = null;
                // This node list is created once per group and keeps growing across every matching
                // node, while the hinge box restarts for each node. tempSubGraph is rebuilt each
                // time, so the kept one has the last node's box over the accumulated list.
                List<ModelGraphNode> tmpSubMGN = new List<ModelGraphNode>();
                foreach (ModelGraphNode curNode in modelGraph.graphNodes)
                {
                    // Only nodes of the group's type that are not dual nodes of any group can
                    // anchor a subgraph.
                    if (curNode.nodeType != curType || containeds.Contains(curNode))
                        continue;
                    Vector3d hingeMin = curNode.meshComponent.boundingBox.points3[0].pos;
                    Vector3d hingeMax = curNode.meshComponent.boundingBox.points3[6].pos;

                    // search for the adjacent nodes
                    foreach (ModelGraphEdge mge in curNode.edges)
                    {
                        ModelGraphEdge tmpMGE = mge;
                        // Edges touching either node of the group's pair are ignored. The other
                        // end of each remaining edge joins the subgraph and widens the hinge box
                        // with its corners points3[0] and points3[6].
                        if (!tmpMGE.conntectingNodes.Contains(modelGraph.graphNodes[inFrom[i].Item1])
                            && !tmpMGE.conntectingNodes.Contains(modelGraph.graphNodes[inFrom[i].Item2]))
                        {
                            if (tmpMGE.conntectingNodes[0] == curNode)
                            {
                                tmpSubMGN.Add(tmpMGE.conntectingNodes[1]);
                                hingeMin = Vector3d.Min(hingeMin, 
                                    tmpMGE.conntectingNodes[1].meshComponent.boundingBox.points3[0].pos);
                                hingeMax = Vector3d.Max(hingeMax,
                                    tmpMGE.conntectingNodes[1].meshComponent.boundingBox.points3[6].pos);
                            }
                            else
                            {
                                tmpSubMGN.Add(tmpMGE.conntectingNodes[0]);
                                hingeMin = Vector3d.Min(hingeMin,
                                    tmpMGE.conntectingNodes[0].meshComponent.boundingBox.points3[0].pos);
                                hingeMax = Vector3d.Max(hingeMax,
                                    tmpMGE.conntectingNodes[0].meshComponent.boundingBox.points3[6].pos);
                            }
                        }
                    }

                    List<ModelGraphEdge> ingoingEdges = modelGraph.GetOutgoingEdges(tmpSubMGN);
                    List<ModelGraphEdge> outgoingEdges = modelGraph.GetIngoingEdges(tmpSubMGN);
                    // The Subgraph is built from the accumulated node list, the two edge lists
                    // taken from modelGraph for it, and MAXNODETYPE.
                    tempSubGraph = new Subgraph(modelGraph.graphIndex, tmpSubMGN, MAXNODETYPE, ingoingEdges, outgoingEdges);
                    // Width and height come from x and y of the hinge box whatever axisIdx is: a
                    // box from (0,0,0) to (2,1,3) gives width 2 and height 1.
                    tempSubGraph.width = hingeMax.x - hingeMin.x;
                    tempSubGraph.height = hingeMax.y - hingeMin.y;
                }
                // A group with no matching node adds null, which keeps subs index-aligned with
                // linkableNodes and repConns.
                subs.Add(tempSubGraph);
            }

            // Results replace the stored lists for this axis, so a later call for the same axis
            // overwrites them.
            if (axisIdx == 0)
            {
                linkableNodesX = linkableNodes;
                repConnsX = repConns;
                xReplicables = replicable;
                linkableSubgraphX = subs;
            }
            else if (axisIdx == 1)
            {
                linkableNodesY = linkableNodes;
                repConnsY = repConns;
                yReplicables = replicable;
                linkableSubgraphY = subs;
            }
            else if (axisIdx == 2)
            { 
                linkableNodesZ = linkableNodes;
                repConnsZ = repConns;
                zReplicables = replicable;
                linkableSubgraphZ = subs;
            }

            // store the first time, for the following usage. (avoid non-linear deformation.)
            if (deformTime == 0)
            {
                // The snapshot keys each unit by the node types of the pair rather than by node
                // indices. Calls made once deformTime is non-zero leave the snapshot untouched.
                if (axisIdx == 0)
                {
                    staticRPX = new List<Tuple<int, int, double>>();
                    for (int i = 0; i < repConnsX.Count; i++)
                    {
                        int fromType = modelGraph.graphNodes[repConnsX[i].Item1].nodeType;
                        int toType = modelGraph.graphNodes[repConnsX[i].Item2].nodeType;
                        staticRPX.Add(new Tuple<int, int, double>(fromType, toType, repConnsX[i].Item3));
                    }
                }
                else if (axisIdx == 1)
                {
                    staticRPY = new List<Tuple<int, int, double>>();
                    for (int i = 0; i < repConnsY.Count; i++)
                    {
                        int fromType = modelGraph.graphNodes[repConnsY[i].Item1].nodeType;
                        int toType = modelGraph.graphNodes[repConnsY[i].Item2].nodeType;
                        staticRPY.Add(new Tuple<int, int, double>(fromType, toType, repConnsY[i].Item3));
                    }
                }
                else if (axisIdx == 2)
                {
                    staticRPZ = new List<Tuple<int, int, double>>();
                    for (int i = 0; i < repConnsZ.Count; i++)
                    {
                        int fromType = modelGraph.graphNodes[repConnsZ[i].Item1].nodeType;
                        int toType = modelGraph.graphNodes[repConnsZ[i].Item2].nodeType;
                        staticRPZ.Add(new Tuple<int, int, double>(fromType, toType, repConnsZ[i].Item3));
                    }
                }
            }

            // deformTime advances only on axis-1 calls. Every call made before the first axis-1
            // call finishes still sees 0 and takes its snapshot; after that no axis takes a new
            // one.
            if (axisIdx == 1) 
                deformTime++;
        }

        /// <summary>
        /// Recomputes the unit of each repConns entry from current component positions and writes
        /// it back in place. repConns and linkableNodes must be index-aligned, with
        /// linkableNodes[i] holding group i's components. Each inner list is sorted in place along
        /// the axis as a side effect.
        /// </summary>
        public void UpdateInterval(List<Tuple<int, int, double>> repConns, List<List<MeshComponent>> linkableNodes, int axisIdx)
        {
            for (int i = 0; i < repConns.Count; i++)
            {
                double unit = 0;
                // Same ascending exchange sort by box centre as in PreComputerReplicableNodesXYZ,
                // so the last element is the furthest along the axis.
                for (int u = 0; u < linkableNodes[i].Count - 1; u++)
                {
                    for (int v = u + 1; v < linkableNodes[i].Count; v++)
                    {
                        if (linkableNodes[i][v].boundingBox.center.pos[axisIdx]
                            < linkableNodes[i][u].boundingBox.center.pos[axisIdx])
                        {
                            MeshComponent tmpMGN = linkableNodes[i][v];
                            linkableNodes[i][v] = linkableNodes[i][u];
                            linkableNodes[i][u] = tmpMGN;
                        }
                    }
                }
                // Average gap between neighbouring centres after sorting: centres 1, 3 and 6 give
                // gaps 2 and 3 and a unit of 2.5.
                for (int u = 0; u < linkableNodes[i].Count - 1; u++)
                {
                    if (linkableNodes[i].Count > 1)
                        unit += linkableNodes[i][u + 1].boundingBox.center.pos[axisIdx] - linkableNodes[i][u].boundingBox.center.pos[axisIdx];
                }
                if (linkableNodes[i].Count > 1)
                    unit /= linkableNodes[i].Count - 1;

                // If it's chained linkage
                if (linkableNodes[i].Count == 1)
                {
                    // Pair indices are used as positions in modelGraph.meshComponents, so
                    // component k must belong to graph node k.
                    MeshComponent fromMC = modelGraph.meshComponents[repConns[i].Item1];
                    MeshComponent toMC = null;
                    List<MeshComponent> ingoingMCs = new List<MeshComponent>();

                    ingoingMCs.Add(fromMC);
                    if (!(repConns[i].Item2 == -1))
                    {
                        toMC = modelGraph.meshComponents[repConns[i].Item2];
                        ingoingMCs.Add(toMC);
                    }

                    // The last sorted component is the reference. The search walks contacts and
                    // their components here instead of graph edges and nodes.
                    MeshComponent tmpMGN = linkableNodes[i][linkableNodes[i].Count - 1];
                    // Find the node farest from mainAxis projection center at the axis
                    double closest = double.MaxValue;
                    for (int u = 0; u < ingoingMCs.Count; u++)
                    {
                        // obtain the ending edges from ingoingMGNs
                        foreach (Contact mce in ingoingMCs[u].contacts)
                        {
                            foreach (MeshComponent tempMC in mce.conntectingComponents)
                            {
                                foreach (Contact tmpEdge in tempMC.contacts)
                                {
                                    if (!tmpEdge.conntectingComponents.Contains(tmpMGN))
                                    {
                                        if (tmpEdge.pos[axisIdx] > tmpMGN.boundingBox.points3[6].pos[axisIdx]
                                            && Math.Abs(tmpEdge.pos[axisIdx] - tmpMGN.boundingBox.points3[6].pos[axisIdx]) > 0.001)
                                            closest = Math.Min(closest, tmpEdge.pos[axisIdx]);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // update dist
                    unit = closest - tmpMGN.boundingBox.points3[6].pos[axisIdx];

                    // preUnit is the component's extent along the axis, from corner points3[0] to
                    // corner points3[6].
                    double preUnit = tmpMGN.boundingBox.points3[6].pos[axisIdx]
                        - tmpMGN.boundingBox.points3[0].pos[axisIdx];

                    if (unit < 0.000001)
                    {
                        unit = preUnit * 4;
                    }

                    // The floor here is four times the extent rather than the two used when the
                    // units were first computed: an extent of 1 with a gap of 3 gives 4.
                    unit = Math.Max(unit, preUnit * 4);
                }

                unit = Math.Abs(unit);
                // Tuples are immutable, so the entry is replaced by a new one with the same
                // indices and the new unit. No ground-contact adjustment is made here.
                repConns[i] = new Tuple<int, int, double>(repConns[i].Item1, repConns[i].Item2, unit);
            }
        }
        /// <summary>
        /// Method to draw model graph, different types have different colors.
        /// </summary>
        public void DrawModelGraph()
        {
            // Nothing is drawn when the graph has no contacts, even if it has components.
            if (modelGraph.contacts == null || modelGraph.contacts.Count == 0)
                return;

            // Lighting is off while drawing so that glColor3ub sets the drawn colour directly; it
            // is switched back on at the end.
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            // R is the circle radius in the units of nodePos. The angle loop runs from 0 up to pi,
            // about one full turn, in steps of delta.
            float R = 6;
            int points = 100;
            float pi = 6.2832f;
            float delta = pi / points;

            // Draw nodes
            Gl.glPointSize(2);

            foreach (MeshComponent mc in modelGraph.meshComponents)
            {
                Point3 nodePos = mc.boundingBox.center;
                Color c = colorMall[mc.colorIdx];
                // Each node is drawn at its 2D layout position from nodePos, looked up by
                // componentIndex, not at its 3D box centre.
                Vector2d p = modelGraph.nodePos[mc.componentIndex];

                Gl.glColor3ub(c.R, c.G, c.B);

                // Draw a circle instead of points.
                Gl.glBegin(Gl.GL_POLYGON);
                // With delta at pi / 100, each filled circle has about 100 vertices.
                for (float i = 0; i < pi; i += delta)
                {
                    Gl.glVertex2d(p.x + R * Math.Cos(i), p.y + R * Math.Sin(i));
                }
                Gl.glEnd();
            }
            Color lineColor = System.Drawing.Color.DimGray;
            Gl.glColor3ub(lineColor.R, lineColor.G, lineColor.B);

            // Draw edges
            Gl.glLineWidth(2);
            Gl.glBegin(Gl.GL_LINES);
            // Each contact becomes one segment between the layout positions of its first two
            // components, all inside a single GL_LINES batch.
            for (int i = 0; i < modelGraph.contacts.Count; i++)
            {
                MeshComponent from = modelGraph.contacts[i].conntectingComponents[0];
                MeshComponent to = modelGraph.contacts[i].conntectingComponents[1];

                Vector2d fromP = modelGraph.nodePos[from.componentIndex];
                Vector2d toP = modelGraph.nodePos[to.componentIndex];

                Gl.glVertex2d(fromP.x, fromP.y);
                Gl.glVertex2d(toP.x, toP.y);
            }
            Gl.glEnd();

            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws the graph in model space: a sphere at each node's box centre and a line for each
        /// graph edge. tag 1 gives thinner lines (2 instead of 4) and larger spheres (0.03 instead
        /// of 0.02).
        /// </summary>
        public void DrawModelGraph3D(int tag)
        {
            if (modelGraph.contacts == null || modelGraph.contacts.Count == 0)
                return;

            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            // Draw node
            double R = 0.02;
            if (tag == 1)
                R = 0.03;
            // One quadric serves every sphere and is deleted after the loop.
            Glu.GLUquadric obj = Glu.gluNewQuadric();
            foreach (ModelGraphNode mgn in modelGraph.graphNodes)
            {
                Point3 nodePos = mgn.meshComponent.boundingBox.center;
                // Node colour is chosen by node type; a node without a type takes colour 0.
                Color c = colorMall[mgn.nodeType < 0 ? 0 : mgn.nodeType];

                Gl.glColor3ub(c.R, c.G, c.B);

                // Draw a sphere instead of points.
                Gl.glPushMatrix();
                // Push and pop keep each translation local to its own sphere.
                Gl.glTranslated(nodePos.pos.x, nodePos.pos.y, nodePos.pos.z);
                Glu.gluSphere(obj, R, 40, 40);
                Gl.glPopMatrix();
            }
            Glu.gluDeleteQuadric(obj);

            Color lineColor = Color.Black;
            Gl.glColor3ub(lineColor.R, lineColor.G, lineColor.B);

            Gl.glLineWidth(4);
            if (tag == 1)
                Gl.glLineWidth(2);
            Gl.glBegin(Gl.GL_LINES);

            DualEdge dualEdge = null;
            ModelGraphEdge cutEdge = null;

            foreach (ModelGraphEdge mge in modelGraph.graphEdges)
            {
                // Edges in cutSet are skipped entirely rather than drawn in another colour.
                if (cutSet != null && cutSet.Contains(mge))
                    continue;

                ModelGraphNode from = mge.conntectingNodes[0];
                ModelGraphNode to = mge.conntectingNodes[1];

                Point3 fromP = from.meshComponent.boundingBox.center;
                Point3 toP = to.meshComponent.boundingBox.center;

                // The edge at position mcIdx in graphEdges is drawn red when mcIdx is
                // non-negative. Every other edge sets black again, since one edge's colour would
                // otherwise carry over to the next.
                if (mge == cutEdge || (mcIdx >= 0 && mge == modelGraph.graphEdges[mcIdx]))
                {
                    Gl.glColor3ub(255, 0, 0);
                }
                else
                    Gl.glColor3ub(lineColor.R, lineColor.G, lineColor.B);

                Gl.glVertex3d(fromP.pos.x, fromP.pos.y, fromP.pos.z);
                Gl.glVertex3d(toP.pos.x, toP.pos.y, toP.pos.z);
            }
            Gl.glEnd();
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Builds orderDEs by starting from each dual edge in turn and following nextEdge until an
        /// edge ends at the start's fromNode. For a loop a→b→c, starting at a adds a, b, c. Each
        /// start adds its whole loop, so a shared loop appears once per start, and every chain must
        /// lead back to its start node for the loop to end.
        /// </summary>
        public void TraverseEdge()
        {
            orderDEs = new List<DualEdge>();
            // Each component must have a group of dual edges crossing it.
            for (int i = 0; i < modelGraph.dualEdges.Count; i++)
            {
                DualEdge currentEdge = modelGraph.dualEdges[i];
                ModelGraphNode currentNode = currentEdge.fromNode;
                orderDEs.Add(currentEdge);

                while(true)
                {
                    DualEdge nextEdge = currentEdge.nextEdge;
                    orderDEs.Add(nextEdge);
                    if (nextEdge.toNode == currentNode)
                        break;
                    else
                        currentEdge = nextEdge;
                }
            }
        }

        /// <summary>
        /// Assigns typeIdx to every graph node whose mesh component is currently selected; other
        /// nodes keep their type.
        /// </summary>
        public void SetNodeType(int typeIdx)
        {
            foreach (ModelGraphNode mgn in modelGraph.graphNodes)
            {
                if(selectedMeshComponents.Contains(mgn.meshComponent))
                mgn.nodeType = typeIdx;
            }
        }

        /// <summary>
        /// Method to update contact points.
        /// </summary>
        public void UpdateContactPoint()
        {
            // Each edge's contact point is worked out in turn and written straight to its pos, so
            // an early return leaves the earlier edges already updated.
            foreach (ModelGraphEdge mge in modelGraph.graphEdges)
            {
                ModelGraphEdge tmpMGE = mge;

                ModelGraphNode fromNode = tmpMGE.conntectingNodes[0];
                ModelGraphNode toNode = tmpMGE.conntectingNodes[1];

                int fromType = fromNode.nodeType;
                int toType = toNode.nodeType;

                // match is the endpoint whose box supplies the face. It is set only together with
                // faceIdx, so faceIdx -1 means nothing is chosen yet.
                ModelGraphNode match = null;
                // Match case.
                // 0. right top, 1. right bottom 2. top left 3. bottom left 4. front face 5. back face.
                int faceIdx = -1;

                // The first switch tests the from node's type against the to node's type.
                switch (fromType)
                {
                    // Horizontal
                    case 0:
                        // Vertical
                        if (toType == 1)
                        {
                            // A type 0 node meets type 1 only when its points3[6] corner is lower
                            // in y. Then the larger centre x gives face 1, otherwise face 3. Tops
                            // at y 0.5 and 1.2 with centres at x 2 and 1 give face 1.
                            if (fromNode.meshComponent.boundingBox.points3[6].pos.y < toNode.meshComponent.boundingBox.points3[6].pos.y)
                            {
                                match = fromNode;
                                if (fromNode.meshComponent.boundingBox.center.pos.x > toNode.meshComponent.boundingBox.center.pos.x)
                                    faceIdx = 1;
                                else
                                    faceIdx = 3;
                            }
                        }
                        break;

                    // Type 1 takes face 4 against type 2 with no position test. Against type 0 it
                    // takes face 5 only when its top is lower in y.
                    case 1:
                        // Vertical
                        if (toType == 2)
                        {
                            match = fromNode;
                            faceIdx = 4;
                        }
                        else if (toType == 0 && fromNode.meshComponent.boundingBox.points3[6].pos.y < toNode.meshComponent.boundingBox.points3[6].pos.y)
                        {
                            match = fromNode;
                            faceIdx = 5;
                        }

                        break;
                    // A from node of type 2 never matches here; only the swapped pass below can
                    // pair it.
                    case 2:
                        //Horizonal
                        break;
                    case 3:
                        if (toType == 2)
                        {
                            match = fromNode;
                            faceIdx = 5;
                        }

                        break;
                    case 4:
                        if (toType == 0)
                        {
                            match = fromNode;
                            faceIdx = 5;
                        }
                        else if (toType == 5)
                        {
                            match = fromNode;
                            faceIdx = 4;
                        }
                        break;
                    // Types 5, 7 and 10 compare centre x, and types 6 and 9 compare centre z. The
                    // smaller side gets face 3 or 2 and the larger face 1 or 0. Equal coordinates
                    // satisfy neither strict test and leave faceIdx at -1.
                    case 5:
                        if (toType == 1 && fromNode.meshComponent.boundingBox.center.pos.x < toNode.meshComponent.boundingBox.center.pos.x)
                        {
                            match = fromNode;
                            faceIdx = 3;
                        }
                        else if (toType == 1 && fromNode.meshComponent.boundingBox.center.pos.x > toNode.meshComponent.boundingBox.center.pos.x)
                        {
                            match = fromNode;
                            faceIdx = 1;
                        }
                        break;

                    case 6:
                        if (toType == 3 && fromNode.meshComponent.boundingBox.center.pos.z < toNode.meshComponent.boundingBox.center.pos.z)
                        {
                            match = fromNode;
                            faceIdx = 2;
                        }
                        else if (toType == 3 && fromNode.meshComponent.boundingBox.center.pos.z > toNode.meshComponent.boundingBox.center.pos.z)
                        {
                            match = fromNode;
                            faceIdx = 0;
                        }
                        break;

                    case 7:
                        if (toType == 3 && fromNode.meshComponent.boundingBox.center.pos.x < toNode.meshComponent.boundingBox.center.pos.x)
                        {
                            match = fromNode;
                            faceIdx = 3;
                        }
                        else if (toType == 3 && fromNode.meshComponent.boundingBox.center.pos.x > toNode.meshComponent.boundingBox.center.pos.x)
                        {
                            match = fromNode;
                            faceIdx = 1;
                        }
                        break;

                    // Type 8 pairs with type 1 on face 0 and with type 2 on face 4, with no
                    // position test.
                    case 8:
                        if (toType == 1)
                        {
                            match = fromNode;
                            faceIdx = 0;
                        }
                        else if (toType == 2)
                        {
                            match = fromNode;
                            faceIdx = 4;
                        }
                        break;

                    case 9:
                        if (toType == 7 && fromNode.meshComponent.boundingBox.center.pos.z < toNode.meshComponent.boundingBox.center.pos.z)
                        {
                            match = fromNode;
                            faceIdx = 2;
                        }
                        else if (toType == 7 && fromNode.meshComponent.boundingBox.center.pos.z > toNode.meshComponent.boundingBox.center.pos.z)
                        {
                            match = fromNode;
                            faceIdx = 0;
                        }
                        break;

                    case 10:
                        if (toType == 6 && fromNode.meshComponent.boundingBox.center.pos.x < toNode.meshComponent.boundingBox.center.pos.x)
                        {
                            match = fromNode;
                            faceIdx = 3;
                        }
                        else if (toType == 6 && fromNode.meshComponent.boundingBox.center.pos.x > toNode.meshComponent.boundingBox.center.pos.x)
                        {
                            match = fromNode;
                            faceIdx = 1;
                        }                        
                        break;
                }

                // Only if the from side found nothing are the same rules retried with roles
                // swapped, so the to node may become the match.
                if (faceIdx == -1)
                {
                    switch (toType)
                    {
                        // Horizontal
                        case 0:
                            // Vertical
                            if (fromType == 1)
                            {
                                if (toNode.meshComponent.boundingBox.points3[6].pos.y < fromNode.meshComponent.boundingBox.points3[6].pos.y)
                                {
                                    match = toNode;
                                    if (toNode.meshComponent.boundingBox.center.pos.x > fromNode.meshComponent.boundingBox.center.pos.x)
                                        faceIdx = 1;
                                    else
                                        faceIdx = 3;
                                }
                            }
                            break;

                        case 1:
                            // Vertical
                            if (fromType == 2)
                            {
                                match = toNode;
                                faceIdx = 4;
                            }
                            else if (fromType == 0 && toNode.meshComponent.boundingBox.points3[6].pos.y < fromNode.meshComponent.boundingBox.points3[6].pos.y)
                            {
                                match = toNode;
                                faceIdx = 5;
                            }

                            break;
                        case 2:
                            //Horizonal
                            break;
                        case 3:
                            if (fromType == 2)
                            {
                                match = toNode;
                                faceIdx = 5;
                            }

                            break;
                        case 4:
                            if (fromType == 0)
                            {
                                match = toNode;
                                faceIdx = 5;
                            }
                            else if (fromType == 5)
                            {
                                match = toNode;
                                faceIdx = 4;
                            }
                            break;
                        case 5:
                            if (fromType == 1 && toNode.meshComponent.boundingBox.center.pos.x < fromNode.meshComponent.boundingBox.center.pos.x)
                            {
                                match = toNode;
                                faceIdx = 3;
                            }
                            else if (fromType == 1 && toNode.meshComponent.boundingBox.center.pos.x > fromNode.meshComponent.boundingBox.center.pos.x)
                            {
                                match = toNode;
                                faceIdx = 1;
                            }
                            break;

                        case 6:
                            if (fromType == 3 && toNode.meshComponent.boundingBox.center.pos.z < fromNode.meshComponent.boundingBox.center.pos.z)
                            {
                                match = toNode;
                                faceIdx = 2;
                            }
                            else if (fromType == 3 && toNode.meshComponent.boundingBox.center.pos.z > fromNode.meshComponent.boundingBox.center.pos.z)
                            {
                                match = toNode;
                                faceIdx = 0;
                            }
                            break;

                        case 7:
                            if (fromType == 3 && toNode.meshComponent.boundingBox.center.pos.x < fromNode.meshComponent.boundingBox.center.pos.x)
                            {
                                match = toNode;
                                faceIdx = 3;
                            }
                            else if (fromType == 3 && toNode.meshComponent.boundingBox.center.pos.x > fromNode.meshComponent.boundingBox.center.pos.x)
                            {
                                match = toNode;
                                faceIdx = 1;
                            }
                            break;

                        case 8:
                            if (fromType == 1)
                            {
                                match = toNode;
                                faceIdx = 0;
                            }
                            else if (fromType == 2)
                            {
                                match = toNode;
                                faceIdx = 4;
                            }
                            break;

                        case 9:
                            if (fromType == 7 && toNode.meshComponent.boundingBox.center.pos.z < fromNode.meshComponent.boundingBox.center.pos.z)
                            {
                                match = toNode;
                                faceIdx = 2;
                            }
                            else if (fromType == 7 && toNode.meshComponent.boundingBox.center.pos.z > fromNode.meshComponent.boundingBox.center.pos.z)
                            {
                                match = toNode;
                                faceIdx = 0;
                            }
                            break;

                        case 10:
                            if (fromType == 6 && toNode.meshComponent.boundingBox.center.pos.x < fromNode.meshComponent.boundingBox.center.pos.x)
                            {
                                match = toNode;
                                faceIdx = 3;
                            }
                            else if (fromType == 6 && toNode.meshComponent.boundingBox.center.pos.x > fromNode.meshComponent.boundingBox.center.pos.x)
                            {
                                match = toNode;
                                faceIdx = 1;
                            } 
                            break;
                    }
                }

                // When neither side matches, a message is printed and the method returns at once.
                // Edges not yet reached keep their old pos, and contactPnts is not rebuilt.
                if (match == null)
                {
                    Program.OutputText("Wrong match!", true);
                    return;
                }

                // Sums the four box corners that the chosen face uses; for corners at x 0, 0, 2
                // and 2 the summed x is 4.
                Vector3d tempPos = new Vector3d(0, 0, 0);
                // Set temporal contact positoin.
                switch (faceIdx)
                {
                    case 0:
                        tempPos += match.meshComponent.boundingBox.points3[0].pos;
                        tempPos += match.meshComponent.boundingBox.points3[1].pos;
                        tempPos += match.meshComponent.boundingBox.points3[2].pos;
                        tempPos += match.meshComponent.boundingBox.points3[3].pos;
                        break;
                    case 1:
                        tempPos += match.meshComponent.boundingBox.points3[0].pos;
                        tempPos += match.meshComponent.boundingBox.points3[1].pos;
                        tempPos += match.meshComponent.boundingBox.points3[5].pos;
                        tempPos += match.meshComponent.boundingBox.points3[4].pos;
                        break;
                    case 2:
                        tempPos += match.meshComponent.boundingBox.points3[4].pos;
                        tempPos += match.meshComponent.boundingBox.points3[5].pos;
                        tempPos += match.meshComponent.boundingBox.points3[6].pos;
                        tempPos += match.meshComponent.boundingBox.points3[7].pos;
                        break;
                    case 3:
                        tempPos += match.meshComponent.boundingBox.points3[2].pos;
                        tempPos += match.meshComponent.boundingBox.points3[3].pos;
                        tempPos += match.meshComponent.boundingBox.points3[6].pos;
                        tempPos += match.meshComponent.boundingBox.points3[7].pos;
                        break;
                    case 4:
                        tempPos += match.meshComponent.boundingBox.points3[0].pos;
                        tempPos += match.meshComponent.boundingBox.points3[4].pos;
                        tempPos += match.meshComponent.boundingBox.points3[3].pos;
                        tempPos += match.meshComponent.boundingBox.points3[7].pos;
                        break;
                    case 5:
                        tempPos += match.meshComponent.boundingBox.points3[1].pos;
                        tempPos += match.meshComponent.boundingBox.points3[2].pos;
                        tempPos += match.meshComponent.boundingBox.points3[5].pos;
                        tempPos += match.meshComponent.boundingBox.points3[6].pos;
                        break;
                }
                // Dividing by 4 turns the sum into the centre of those corners, giving x 1 in the
                // example above, and that becomes the edge's contact position.
                tempPos /= 4;
                mge.pos = tempPos;
            }

            // Update contactPnts
            contactPnts = new List<Vector3d>();
            // contactPnts is rebuilt from scratch with one entry per graph edge, in graphEdges
            // order.
            foreach (ModelGraphEdge mge in modelGraph.graphEdges)
            {
                ModelGraphEdge tmpMGE = mge;

                contactPnts.Add(mge.pos);
            }
        }
    }
}
