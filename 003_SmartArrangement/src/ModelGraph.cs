/*
 * Builds a graph of mesh parts: ModelGraphNode wraps one MeshComponent, and ModelGraphEdge joins
 * nodes and keeps a position it can transform and roll back. OrderEdges sorts a node's edges by
 * the angle of each neighbour's centre around the node in the XY plane. It then maps each angle to
 * one of MaxNumOfEdge angular slots and writes each edge's rank into edgeType on that node's side.
 * Subgraph groups nodes with their boundary and inner edges, counts the node types just outside
 * the group so two subgraphs can be matched, and clones itself by pairing nodes through
 * meshComponent.componentIndex. DualEdge and IndexValuePair are small helper records used
 * alongside these.
 */
using System;
using System.Collections.Generic;
using MyGeometry;

namespace SmartArrangement
{
    //The meshCompoenent are shared with the ComponentGraph in automatic_assembler
    public class ModelGraphNode
    {
        public int graphIdx = -1;
        public int nodeIdx = -1;
        public int nodeType = -1;
        public string name = "";
        public MeshComponent meshComponent = null;
        public bool handled = false;

        public bool isgroundcontact = false;
        public bool isReplicatable = false;
        public bool isStretchable = false;

        /// <summary>
        /// Filled by OrderEdges: index j is true while no edge has fallen into angular slot j, and
        /// false once one has.
        /// </summary>
        public List<bool> isDumyConnection = null;

        public Vector3d[] axes = new Vector3d[3];
        public int mainAxis = -1;

        public List<DualEdge> dualEdges = null; 

        public bool isAnchor = false;
        public bool isHandle = false;

        public List<ModelGraphNode> adjNodes = null;
        public List<ModelGraphEdge> edges = null;

        /// <summary>
        /// One slot number per edge, listed in the angle-sorted edge order that OrderEdges
        /// produces.
        /// </summary>
        public List<int> edgeOrders;

        public ModelGraphNode(MeshComponent mc, int gIDx, int nIdx, int nType)
        {
            meshComponent = mc;
            graphIdx = gIDx;
            nodeIdx = nIdx;
            nodeType = nType;
        }

        /// <summary>
        /// Ignores an edge already in the list, so calling this twice for the same edge (as
        /// ModelGraphEdge.AddNode may) leaves one entry.
        /// </summary>
        public void  AddEdge(ModelGraphEdge edge)
        {
            if (edges == null)
                edges = new List<ModelGraphEdge>();
            if (!edges.Contains(edge)) edges.Add(edge);
        }

        /// <summary>
        /// The copy gets the flags, axes, main axis and copies of the two lists, but no edges,
        /// adjNodes or dualEdges. isDumyConnection and edgeOrders must not be null, because the
        /// List copy constructor throws ArgumentNullException on null; in practice OrderEdges must
        /// have run first.
        /// </summary>
        public object Clone()
        {
            MeshComponent m1 = meshComponent.Clone() as MeshComponent;

            ModelGraphNode mn1 = new ModelGraphNode(m1, graphIdx, nodeIdx, nodeType);
            // This replaces m1, so the copy refers to the same MeshComponent object as this node.
            // Subgraph.Clone relies on the copy keeping the same componentIndex.
            mn1.meshComponent = meshComponent;
            mn1.isStretchable = isStretchable;
            mn1.isReplicatable = isReplicatable;
            mn1.isDumyConnection = new List<bool>(isDumyConnection);

            for (int i = 0; i < 3; i++)
                mn1.axes[i] = axes[i];

            mn1.mainAxis = mainAxis;

            mn1.isAnchor = isAnchor;
            mn1.isHandle = isHandle;
            mn1.edgeOrders = new List<int>(edgeOrders);

            return mn1;
        }

        /// <summary>
        /// Needs edges, adjNodes and meshComponent.adjComponents to be filled. Neighbour directions
        /// are taken from adjComponents, but the resulting permutation is applied to edges, so the
        /// two lists must have the same length and matching order. If the counts differ, or any
        /// angle falls outside every slot, the method logs a message and returns with edges
        /// unchanged, although isDumyConnection and edgeOrders have already been rebuilt.
        /// </summary>
        public void OrderEdges(ModelGraphNode startNeig, int MaxNumOfEdge)
        {
            int numEdges = edges.Count;
            List<Vector2d> directions = new List<Vector2d>();
            bool[] visited = new bool[numEdges];
            Vector2d referenceAxis = new Vector2d(double.MaxValue, double.MaxValue);
            int[] refaxis = new int[2] { 0, 1 };

            // 360 / MaxNumOfEdge is an integer division done before the result becomes a double.
            // For example, 4 slots give 90 and 7 give 51, not 51.43. A MaxNumOfEdge of 0 throws
            // DivideByZeroException.
            double perAngle = 360 / MaxNumOfEdge;

            isDumyConnection = new List<bool>();
            // This makes one flag per edge or per slot, whichever count is larger, so slot numbers
            // j up to MaxNumOfEdge-1 can index into it.
            for (int i = 0; i < Math.Max(numEdges, MaxNumOfEdge); i++) isDumyConnection.Add(true);

            Vector3d zaxis = new Vector3d(0, 0, 1);
            // Each neighbour direction is measured from this node's bounding-box centre to the
            // neighbour's bounding-box centre.
            Vector3d center = meshComponent.boundingBox.center.pos;
            zaxis = zaxis.Normalize();
            double centerZ = zaxis.Dot(center);
            double F = zaxis.SquareLength();
         
            List<Vector3d> adjDirections = new List<Vector3d>();

            // index tracks the neighbour whose centre has the largest y. It is used only when no
            // startNeig is given.
            int index = -1;
            double maxY = double.MinValue;
            foreach (MeshComponent mc in meshComponent.adjComponents)
            {
                Vector3d p = mc.boundingBox.center.pos;
                Vector3d direction = p; direction -= center;
                adjDirections.Add(direction);
                // The starting neighbour is the one with the largest y.
                if (p.y > maxY)
                {
                    maxY = p.y;
                    index = adjDirections.Count - 1;
                }
            }

            // startNeig must be one of adjNodes, because IndexOf returns -1 for any other node and
            // indexing adjDirections with -1 throws.
            Vector3d rayDir;
            if (startNeig != null)
            {
                int tempIdx = adjNodes.IndexOf(startNeig);
                rayDir = adjDirections[tempIdx];
            }
            else
            {
                rayDir = adjDirections[index];
            }

            rayDir.Normalize();
            Vector3d angleRef = zaxis.Cross(rayDir);
            angleRef.Normalize();

            rayDir = new Vector3d(1, 0, 0); //X axis
            angleRef = new Vector3d(0, 1, 0); //Y axis
            referenceAxis = new Vector2d(0, 1); //rotation constraint


            double epsilon = 0.00001;
            List<double> angles = new List<double>();
            // Each direction is projected onto X and Y, so its z part is ignored. The angle is
            // measured counterclockwise from +Y. The cos and cross-sign tests fold acos's 0..180
            // range out to 0..360. For example, direction (-1,0,z) gives cos 0 and cross +1, so
            // the angle is 90 degrees; direction (1,0,z) gives cross -1, so the angle is 360-90 =
            // 270 degrees.
            for (int i = 0; i < adjDirections.Count; i++)
            {
                Vector2d interDir = new Vector2d(adjDirections[i].Dot(rayDir), adjDirections[i].Dot(angleRef));
                interDir = interDir.Normalize();
                double tempCos = referenceAxis.Dot(interDir);
                double tempRad;
                if (Math.Abs(tempCos - 1) <= epsilon)//same with ref axis
                    tempRad = 0;
                else if (Math.Abs(tempCos + 1) <= epsilon)//same with ref axis but opposite
                    tempRad = Math.PI;
                else
                {
                    tempRad = Math.Acos(tempCos);
                    // With reference (0,1) this 2D cross product reduces to -interDir.x, so any
                    // neighbour lying on the +X side gets an angle above 180.
                    double crossValue = referenceAxis[refaxis[0]] * interDir[refaxis[1]] - referenceAxis[refaxis[1]] * interDir[refaxis[0]];
                    if (crossValue < 0)
                    {
                        tempRad = 2 * Math.PI - tempRad;
                    }
                }
                double tt = tempRad * 180.0 / Math.PI;
                angles.Add(tt);
            }

            // A swap sort puts angles in ascending order and swaps edgeOrder in step. Afterwards
            // edgeOrder[i] is the original position of the i-th smallest angle.
            List<int> edgeOrder = new List<int>();
            for (int i = 0; i < angles.Count; i++)
                edgeOrder.Add(i);

            for (int i = 0; i < angles.Count; i++)
            {
                for (int j = i + 1; j < angles.Count; j++)
                {
                    if (angles[j] < angles[i])
                    {
                        double t = angles[j];
                        angles[j] = angles[i];
                        angles[i] = t;
                        int tInt = edgeOrder[j];
                        edgeOrder[j] = edgeOrder[i];
                        edgeOrder[i] = tInt;
                    }

                }
            }

            // Each slot j covers j*perAngle plus or minus 45 degrees. When perAngle is below 90
            // the windows overlap, and the lowest matching j wins because of the break.
            double bound = 45;

            edgeOrders = new List<int>();
            // For example, with MaxNumOfEdge 4, 100 degrees falls in slot 1 (45..135) and 330
            // degrees falls in slot 0. Exactly 135 degrees matches no slot, because slots other
            // than 0 use open bounds. No entry is added for it, which triggers the count check
            // below.
            for (int i = 0; i < angles.Count; i++)
            {
                for (int j = 0; j < MaxNumOfEdge; j++)
                {
                    double minBound = j * perAngle - bound;
                    double maxBound = j * perAngle + bound;

                    if (j == 0)
                    {
                        // Slot 0 wraps around 0/360, so it takes the closed ranges 0..45 and
                        // 315..360.
                        if (angles[i] >= 0 && angles[i] <= maxBound || (angles[i] >= 360 - bound && angles[i] <= 360))
                        {
                            isDumyConnection[j] = false;
                            edgeOrders.Add(j);
                            break;
                        }
                    }
                    else
                    {
                        if (angles[i] > minBound && angles[i] < maxBound)
                        {
                            isDumyConnection[j] = false;
                            edgeOrders.Add(j);
                            break;
                        }
                    }

                }
            }


            // Catches both an edge list whose length differs from the neighbour count and an angle
            // that found no slot.
            if (edgeOrder.Count != edges.Count || edgeOrders.Count != angles.Count)
            {
                Program.OutputText("Wrong order!", true);
                return;
            }
            // Edges are rewritten in ascending angle order. The rank stored in edgeType is this
            // sorted position i, not the slot number held in edgeOrders.
            List<ModelGraphEdge> tedges = new List<ModelGraphEdge>();
            for (int i = 0; i < edgeOrder.Count; i++)
            {
                ModelGraphEdge edge = edges[edgeOrder[i]];
                tedges.Add(edge);
                // This identifies which end of the edge this node is by nodeIdx and updates only
                // that end's entry.
                if (edge.conntectingNodes[0].nodeIdx == nodeIdx)
                {
                    edge.edgeType[0] = new Tuple<int, int>(nodeType, i);
                }
                else
                {
                    edge.edgeType[1] = new Tuple<int, int>(nodeType, i);
                }
            }

            edges = tedges;
        }
    }

    /// <summary>
    /// The edge position has two copies: pos is the working value, and oldpos is the last committed
    /// value that transforms can start from again and that RestorePos goes back to.
    /// </summary>
    public class ModelGraphEdge
    {
        public Vector3d oldpos;
        public Vector3d pos;
        public int graphIdx = -1;
        public int edgeIdx = -1;
        public bool updated = false;

        public int edgePairType = -1;

        public List<ModelGraphNode> conntectingNodes = null;//global information
        /// <summary>
        /// Entry 0 goes with conntectingNodes[0] and entry 1 with conntectingNodes[1]. Each holds
        /// the node's type and this edge's rank in that node's angle-sorted edge list.
        /// </summary>
        public Tuple<int, int>[] edgeType = new Tuple<int, int>[2];//nodetype and order in the connected node

        public DualEdge[] dualEdges = new DualEdge[2];

        public List<ModelGraphEdge> adjEdges = null;

        public bool alabeled = false;
        public bool blabeled = false;
        public ModelGraphEdge(Vector3d _pos, int gIdx, int eIdx)
        { oldpos = pos = _pos; graphIdx = gIdx; edgeIdx = eIdx; }

        /// <summary>
        /// Adding a node also registers this edge in the node's own edge list. A node already
        /// present is skipped, so both lists stay free of duplicates.
        /// </summary>
        public void AddNode(ModelGraphNode node)
        {
            if (conntectingNodes == null)
            {
                conntectingNodes = new List<ModelGraphNode>();
            }

            if (!conntectingNodes.Contains(node))
            {
                conntectingNodes.Add(node);
                node.AddEdge(this);
            

            }
        }

        /// <summary>
        /// Commits the current position as the new base for TransformFromOld and RestorePos.
        /// </summary>
        public void UpdatePos()
        {
            oldpos = pos;
        }

        public void RestorePos()
        {
            pos = oldpos;
        }

        /// <summary>
        /// Always starts from oldpos, so calling it again with a different Q replaces the last
        /// result instead of stacking on it, until UpdatePos commits.
        /// </summary>
        public void TransformFromOld(Matrix4d Q)
        {
            Vector4d tempP = new Vector4d(oldpos, 1);
            pos = (Q * tempP).XYZ();
            updated = true;
        }

        /// <summary>
        /// Starts from the current pos, so repeated calls compose. For example, two translations by
        /// (1,0,0) move the point by (2,0,0).
        /// </summary>
        public void TransformFromCurrent(Matrix4d Q)
        {
            Vector4d tempP = new Vector4d(pos, 1);
            pos = (Q * tempP).XYZ();
            updated = true;
        }

        /// <summary>
        /// Applies Q about center by shifting to the origin, transforming and shifting back. Unlike
        /// the one-argument overloads, the two overloads with a center leave updated unchanged.
        /// </summary>
        public void TransformFromOld(Matrix4d Q, Vector3d center)
        {
            Vector4d tempP = new Vector4d(oldpos - center, 1);
            pos = (Q * tempP).XYZ() + center;
        }

        public void TransformFromCurrent(Matrix4d Q, Vector3d center)
        {
            Vector4d tempP = new Vector4d(pos - center, 1);
            pos = (Q * tempP).XYZ()+center;
        }
    }

    /// <summary>
    /// A directed edge from fromNode to toNode over edge. It has links to its reverse and to the
    /// previous and next directed edges; these are only stored here, through the constructor's
    /// argument order.
    /// </summary>
    public class DualEdge
    {
        public ModelGraphNode toNode = null, fromNode = null;
        public DualEdge inverseEdge = null, prevEdge = null, nextEdge = null;
        public ModelGraphEdge edge = null;
        public int edgeID = -1;
        public List<DualEdge> oneRingNeigs = null;

        public int dir = -1;

        public DualEdge(ModelGraphNode inND, ModelGraphNode outND, DualEdge prevND, 
            DualEdge nextND, DualEdge invEdge, ModelGraphEdge e)
        {toNode = inND; fromNode = outND; prevEdge = prevND; nextEdge = nextND;inverseEdge = invEdge; edge = e; }

        /// <summary>
        /// Compares only the types of the two end nodes, in direction, not the nodes themselves. An
        /// edge from type 1 to type 2 equals any other edge from type 1 to type 2, but not one from
        /// type 2 to type 1.
        /// </summary>
        public bool isEqual(DualEdge e)
        {
            bool res = false;
            if (e.fromNode.nodeType == this.fromNode.nodeType
                && e.toNode.nodeType == this.toNode.nodeType)
                res = true;
            return res;
        }
    }

    /// <summary>
    /// A node group with the edges leaving it (outgoingEdges) and the edges inside it
    /// (ingoingEdges). connNodeTypes counts the types of the outside nodes reached by outgoing
    /// edges, and IsMatched compares subgraphs by those counts.
    /// </summary>
    public class Subgraph
    {
        public int graphIdx = -1;
        public int subgraphIdx = -1;
        public List<ModelGraphNode> nodeSets;
        public List<ModelGraphEdge> outgoingEdges = new List<ModelGraphEdge>();
        public List<ModelGraphNode> connNodes = null;
        public List<ModelGraphEdge> ingoingEdges = new List<ModelGraphEdge>();

        public List<ModelGraphEdge> connEdges1 = null;
        public List<ModelGraphEdge> connEdges2 = null;
        public List<ModelGraphNode> connMNs1 = null;
        public List<ModelGraphNode> connMNs2 = null;

        public int[] connNodeTypes;
        public int maxNumNodeTypes = -1;
        public bool isReplaceable = true;
        public double width = 0;
        public double height = 0;

        public List<List<MeshComponent>> historyMCs = null;
        public bool isvertical = false;
        public double[] moveLimit = new double[2];
        public double[] widheig = new double[2];
        public double[] distToNeigs = new double[2];

        public Subgraph symSubgraph = null;
        public Subgraph reflectSubgraph = null; 
        public bool isReplicable = false;

        /// <summary>
        /// Every outside node's nodeType must lie in 0..numType-1, or the counting step throws
        /// IndexOutOfRangeException. The node and edge lists are copied into new lists, but the
        /// node and edge objects themselves are shared.
        /// </summary>
        public Subgraph(int gIdx, List<ModelGraphNode> nodes, int numType, List<ModelGraphEdge> outEdges, List<ModelGraphEdge> inEdges)
        {
            graphIdx = gIdx;
            nodeSets = new List<ModelGraphNode>();
            foreach (ModelGraphNode n in nodes)
                nodeSets.Add(n);
            maxNumNodeTypes = numType;
            
            connNodeTypes = new int[numType];
            outgoingEdges = new List<ModelGraphEdge>();
            if (outEdges != null)
            {
                if (connNodes == null) connNodes = new List<ModelGraphNode>();
                for (int i = 0; i < outEdges.Count; i++)
                {
                    outgoingEdges.Add(outEdges[i]);
                    // The end that belongs to the group is found by membership in nodes. The other
                    // end is recorded and its type counted. For example, an edge from a group node
                    // to a type-2 outside node adds that node to connNodes and raises
                    // connNodeTypes[2] by 1.
                    if (nodes.Contains(outEdges[i].conntectingNodes[0]))
                    {
                        connNodes.Add(outEdges[i].conntectingNodes[1]);
                        connNodeTypes[outEdges[i].conntectingNodes[1].nodeType]++;
                    }
                    else
                    {
                        connNodes.Add(outEdges[i].conntectingNodes[0]);
                        connNodeTypes[outEdges[i].conntectingNodes[0].nodeType]++;
                    }
                }
            }

            ingoingEdges = new List<ModelGraphEdge>();
            if (inEdges != null)
            {
                ingoingEdges.AddRange(inEdges);
            }
        }

        /// <summary>
        /// Two subgraphs match when they have the same number of outgoing edges and the same count
        /// for every outside node type. For example, counts [1,2,0] and [1,2,0] with three edges
        /// each match. another must have at least maxNumNodeTypes entries in connNodeTypes.
        /// </summary>
        public bool IsMatched(Subgraph another)
        {
            bool isMatched = true;
            if (outgoingEdges.Count != another.outgoingEdges.Count) return false;
            for (int i = 0; i < maxNumNodeTypes; i++)
            {
                if (connNodeTypes[i] != another.connNodeTypes[i])
                {
                    isMatched = false; break;
                }
            }
            return isMatched;
        }

        /// <summary>
        /// The nodes are cloned, and inner edges are rebuilt between the clones. Nodes are paired
        /// by meshComponent.componentIndex, which a clone shares with its source because
        /// ModelGraphNode.Clone keeps the same MeshComponent. touts stays empty, so the clone has
        /// no outgoing edges, an empty connNodes list and all-zero connNodeTypes.
        /// </summary>
        public object Clone()
        {
            List<ModelGraphNode> tnodes = new List<ModelGraphNode>();
            List<ModelGraphEdge> touts = new List<ModelGraphEdge>();
            List<ModelGraphEdge> tins = new List<ModelGraphEdge>();

            int count = outgoingEdges.Count;

            int[] arra = new int[maxNumNodeTypes];


            foreach (ModelGraphNode node in nodeSets)
            {
                ModelGraphNode t = node.Clone() as  ModelGraphNode;
                tnodes.Add(t);
            }


            // Both ends of every inner edge must have a clone with the same componentIndex.
            // Otherwise idx1 or idx2 stays -1 and tnodes[-1] throws.
            for (int i = 0; i < ingoingEdges.Count; i++)
            {
                ModelGraphEdge edge = ingoingEdges[i];
                ModelGraphNode n1 = edge.conntectingNodes[0];
                ModelGraphNode n2 = edge.conntectingNodes[1];

                int idx1 = -1;
                int idx2 = -1;
                for (int idx = 0; idx < tnodes.Count; idx++)
                {
                    if (n1.meshComponent.componentIndex == tnodes[idx].meshComponent.componentIndex)
                    {
                        idx1 = idx; break;
                    }
                }

                for (int idx = 0; idx < tnodes.Count; idx++)
                {
                    if (n2.meshComponent.componentIndex == tnodes[idx].meshComponent.componentIndex)
                    {
                        idx2 = idx; break;
                    }
                }

                // The new edge starts with oldpos equal to the source edge's current pos. AddNode
                // also attaches the edge to each cloned node's edge list.
                ModelGraphEdge redge = new ModelGraphEdge(edge.pos, edge.graphIdx, edge.edgeIdx);
                redge.AddNode(tnodes[idx1]);
                redge.AddNode(tnodes[idx2]);
                tins.Add(redge);
            }

            Subgraph newg = new Subgraph(graphIdx, tnodes, maxNumNodeTypes, touts, tins);

            newg.connMNs1 = new List<ModelGraphNode>();
            newg.connMNs2 = new List<ModelGraphNode>();
            // Each boundary node is swapped for the clone with the same componentIndex, so the
            // same rule holds: a missing match leaves idxn at -1 and throws.
            if (connMNs1 != null)
            {
                foreach (ModelGraphNode nn in connMNs1)
                {
                    ModelGraphNode tn = nn;
                    int idxn = -1;
                    for (int idx = 0; idx < newg.nodeSets.Count; idx++)
                    {
                        if (tn.meshComponent.componentIndex == newg.nodeSets[idx].meshComponent.componentIndex)
                        {
                            idxn = idx; break;
                        }
                    }
                    newg.connMNs1.Add(newg.nodeSets[idxn]);
                }
            }

            if (connMNs2 != null)
            {
                foreach (ModelGraphNode nn in connMNs2)
                {
                    ModelGraphNode tn = nn;
                    int idxn = -1;
                    for (int idx = 0; idx < newg.nodeSets.Count; idx++)
                    {
                        if (tn.meshComponent.componentIndex == newg.nodeSets[idx].meshComponent.componentIndex)
                        {
                            idxn = idx; break;
                        }
                    }
                    newg.connMNs2.Add(newg.nodeSets[idxn]);
                }
            }


            // Each boundary edge is copied with only its inside end, the node found in nodeSets,
            // now pointing at that node's clone. The outside end is left off.
            if (connEdges1 != null)
            {
                newg.connEdges1 = new List<ModelGraphEdge>();
                foreach (ModelGraphEdge ge in connEdges1)
                {
                    ModelGraphEdge e = ge;
                    // If neither end is in nodeSets, conntectingNodes[1] is used anyway, and the
                    // componentIndex search below decides whether it has a clone.
                    ModelGraphNode n = e.conntectingNodes[0];
                    if (!nodeSets.Contains(n)) n = e.conntectingNodes[1];
                    ModelGraphEdge newe = new ModelGraphEdge(e.pos, e.graphIdx, e.edgeIdx);

                    int idxn = -1;
                    for (int idx = 0; idx < newg.nodeSets.Count; idx++)
                    {
                        if (n.meshComponent.componentIndex == newg.nodeSets[idx].meshComponent.componentIndex)
                        {
                            idxn = idx; break;
                        }
                    }
                    // The first edge with no matching clone ends the copy, so that edge and every
                    // later one in the list are left out of connEdges2 or connEdges1.
                    if (idxn == -1)
                    {
                        break;
                    }

                    newe.conntectingNodes = new List<ModelGraphNode>();
                    newe.conntectingNodes.Add(newg.nodeSets[idxn]);

                    newg.connEdges1.Add(newe);
                }
            }

            if (connEdges2 != null)
            {
                newg.connEdges2 = new List<ModelGraphEdge>();
                foreach (ModelGraphEdge ge in connEdges2)
                {
                    ModelGraphEdge e = ge;
                    ModelGraphNode n = e.conntectingNodes[0];
                    if (!nodeSets.Contains(n)) n = e.conntectingNodes[1];
                    ModelGraphEdge newe = new ModelGraphEdge(e.pos, e.graphIdx, e.edgeIdx);

                    int idxn = -1;
                    for (int idx = 0; idx < newg.nodeSets.Count; idx++)
                    {
                        if (n.meshComponent.componentIndex == newg.nodeSets[idx].meshComponent.componentIndex)
                        {
                            idxn = idx; break;
                        }
                    }
                    if (idxn == -1)
                    {
                        break;
                    }

                    newe.conntectingNodes = new List<ModelGraphNode>();
                    newe.conntectingNodes.Add(newg.nodeSets[idxn]);

                    newg.connEdges2.Add(newe);
                }
            }

            newg.maxNumNodeTypes = maxNumNodeTypes;
            newg.isvertical = isvertical;
            newg.widheig = new double[2];
            newg.widheig[0] = widheig[0]; newg.widheig[1] = widheig[1];
            // distToNeigs is written into the array the constructor's field initialiser created,
            // while widheig gets a fresh array first; both end up as independent copies.
            newg.distToNeigs[0] = distToNeigs[0];
            newg.distToNeigs[1] = distToNeigs[1];
            newg.isReplaceable = isReplaceable;
            return newg;
        }
    }


    /// <summary>
    /// Pairs an index with a value, so sorting a list of these orders indices by ascending value.
    /// </summary>
    public struct IndexValuePair : IComparable<IndexValuePair>
    {
        public int index;
        public double value;

        public IndexValuePair(int idx, double value)
        {
            index = idx;
            this.value = value;
        }
        /// <summary>
        /// Returns the sign of the difference, so equal values compare as 0. If the difference is
        /// NaN, Math.Sign throws ArithmeticException, so a sort fails on any NaN value.
        /// </summary>
        public int CompareTo(IndexValuePair other)
        {
            return Math.Sign(value - other.value);
        }
    } 
}
