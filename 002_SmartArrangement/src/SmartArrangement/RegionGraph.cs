/*
 * Keeps a graph of points in which type-0 nodes start as the corners of a polygon joined in a ring
 * of outer edges. GetOuterEdgePoint finds the nearest point on that ring and remembers its edge.
 * InsertOuterNode then splits that edge with a new type-1 node. Every REdge links its two nodes as
 * neighbours, and GetOutLoops walks those neighbour lists to cut the outline into loops between
 * type-1 nodes.
 */
using System.Collections.Generic;
using System.Linq;
using MyGeometry;

namespace SmartArrangement
{  
    public class RegionGraph
    {        
        public List<RNode> nodes = new List<RNode>();
        public List<REdge> outeredges = new List<REdge>();
        public List<REdge> inneredges = new List<REdge>();
        /// <summary>
        /// Set by GetOuterEdgePoint, then consumed and cleared by InsertOuterNode, so the two calls
        /// must come in that order.
        /// </summary>
        public REdge selectededge = null;
        public RegionGraph() {

        }
        public void CreateNode(Point3 p, int t) {
            nodes.Add(new RNode(p, t));
        }
        public void CreateOuterEdge(RNode n1, RNode n2) {
            outeredges.Add( new REdge(n1, n2));
        }
        public void CreateInnerEdge(RNode n1, RNode n2) {
            inneredges.Add(new REdge(n1, n2));
        }
        /// <summary>
        /// Also unlinks the endpoints from each other's neighbour lists, so later adjnodes walks no
        /// longer cross this edge.
        /// </summary>
        public void RemoveOuterEdge(REdge e) {
            e.node1.RemoveNeighbor(e.node2);
            e.node2.RemoveNeighbor(e.node1);
            outeredges.Remove(e);
        }
        public void RemoveInnerEdge(REdge e) {
            e.node1.RemoveNeighbor(e.node2);
            e.node2.RemoveNeighbor(e.node1);
            inneredges.Remove(e);
        }
        
        /// <summary>
        /// The nodes[i] lookups assume the graph was empty before the call; otherwise the edges
        /// would join earlier nodes.
        /// </summary>
        public void CreateOuterGraph(Polygon plg) {
            int n = plg.points3.Count;
            for (int i = 0; i < n; ++i) {
                CreateNode(plg.points3[i], 0);
            }
            for (int i = 0; i < n; ++i) {
                RNode n1 = nodes[i];
                // The modulo closes the ring: for n = 4 the last edge joins nodes[3] to nodes[0].
                RNode n2 = nodes[(i + 1) % n];
                CreateOuterEdge(n1,n2);
            }
        }
        /// <summary>
        /// Returns the point on the nearest outer edge, made by blending its endpoints with the
        /// segment parameter t. With no outer edges it returns null and leaves selectededge
        /// unchanged.
        /// </summary>
        public Point3 GetOuterEdgePoint(Vector3d p) {
            double mindis = double.MaxValue;
            Point3 retpoint= null;
            foreach (var e in outeredges) {
                var p1 = e.node1.point.pos;
                var p2 = e.node2.point.pos;
                double t;
                double dis = HelperFunction.Distance2LineSegment(p, p1, p2, out t);
                // Strict less-than keeps the earlier edge on a tie.
                if (dis < mindis) {
                    selectededge = e;
                    retpoint = new Point3(p1 * (1 - t) + p2 * t);
                    mindis = dis;
                }
            }
            return retpoint;
        }
        public void InsertOuterNode(RNode node) {
            if (selectededge == null)
                return;
            var oriedge = selectededge;
            node.type = 1;
            nodes.Add(node);
            RemoveOuterEdge(oriedge);
            // An endpoint that is itself type 1 is not reconnected, so two type-1 nodes never
            // share an outer edge. Splitting A–B with N1 gives A–N1 and N1–B; splitting A–N1 with
            // N2 then gives only A–N2.
            if (oriedge.node1.type != 1)
                CreateOuterEdge(oriedge.node1, node);
            if (oriedge.node2.type != 1)
                CreateOuterEdge(node, oriedge.node2);
            selectededge = null;
        }

        /// <summary>
        /// Returns one point list per region cut off between type-1 nodes, followed by the whole
        /// boundary walk as the last entry. That last entry is present but empty when there is no
        /// type-1 node.
        /// </summary>
        public List<List<Point3>> GetOutLoops() {
            //get out boundary indexes, and make curve
            List<RNode> boundarynodes=new List<RNode>();
            // Walks the boundary from the first type-1 node, taking only the first unvisited
            // neighbour each step, so boundarynodes is ordered along the outline. Only the first
            // type-1 node starts a walk.
            foreach (var rn in nodes) rn.visited = false;
            foreach(var node in nodes){
                var curnode = node;
                if (curnode.type == 1) { //boundary node
                    Queue<RNode> que = new Queue<RNode>();
                    que.Enqueue(curnode);
                    curnode.visited = true;
                    boundarynodes.Add(curnode);
                    while (que.Count > 0) {
                        var n = que.Dequeue();
                        foreach (var adj in n.adjnodes) {
                            var adjnode = adj;
                            if (!adjnode.visited) {
                                que.Enqueue(adjnode);
                                adjnode.visited = true;
                                boundarynodes.Add(adjnode);
                                break;
                            }
                        }
                    }
                    break;
                }
            }
            // Phase one marked exactly the nodes it added, so clearing them leaves every node
            // unvisited for the loop search.
            foreach (var node in boundarynodes) {
                node.visited = false;
            }
            List<List<Point3>> outloops = new List<List<Point3>>();
            foreach (var node in nodes) {
                var curnode = node;
                if (curnode.type != 1) {
                }
                else {
                    // Only a type-1 node with at least one neighbour of another type starts a
                    // loop.
                    bool flag = false;
                    foreach (var adj in curnode.adjnodes) {
                        var adjnode = adj;
                        if (adjnode.type != 1) {
                            flag = true;
                            break;
                        }
                    }
                    if (flag) {
                        Queue<RNode> que = new Queue<RNode>();
                        que.Enqueue(curnode);

                        List<RNode> retloops = new List<RNode>();
                        retloops.Add(curnode);
                        curnode.visited = true;
                        bool findboundaryflag = false;
                        // Follows one chain through unvisited type-0 nodes, taking the first such
                        // neighbour at each step. It stops at the first unvisited type-1 node
                        // reached after at least one type-0 node, so the start's own type-1
                        // neighbours cannot end it at once. Type-0 nodes stay visited, so each
                        // joins at most one chain.
                        while (que.Count() > 0 && findboundaryflag == false) {//find nodes of out loops
                            var n = que.Dequeue();
                            foreach (var adj in n.adjnodes) {
                                var adjnode = adj;
                                if (!adjnode.visited) {
                                    if (adjnode.type == 0) {
                                        que.Enqueue(adjnode);
                                        retloops.Add(adjnode);
                                        adjnode.visited = true;
                                        break;
                                    }
                                    else if (adjnode.type == 1 && retloops.Count > 1) {
                                        findboundaryflag = true;
                                        retloops.Add(adjnode);
                                        break;
                                    }
                                }
                            }
                        }

                        //get part of boundary
                        int num = boundarynodes.Count;
                        int start = boundarynodes.IndexOf(retloops[0]);
                        int end = boundarynodes.IndexOf(retloops[retloops.Count - 1]);
                        // Only the two ends are cleared, so one type-1 node can bound several
                        // loops.
                        retloops[0].visited = retloops[retloops.Count - 1].visited = false;
                        List<List<RNode>> subloops = new List<List<RNode>>();
                        // Tries both directions around the boundary from end back to start; a
                        // direction is kept only if it passes no other type-1 node. IndexOf
                        // returns -1 for a node off the boundary walk, and then none is tried.
                        for (int i = 0; i < 2 && start >= 0 && end >= 0; ++i) {
                            int add = i == 0 ? 1 : -1;
                            bool flagfind = false;
                            // Adding num keeps the index non-negative when stepping back from 0.
                            // With num = 6, start = 1 and end = 3, the forward pass visits 4, 5, 0
                            // and the backward pass visits 2. Both ends are left out because the
                            // chain already holds them.
                            for (int j = (end + add + num) % num; j != start; j = (j + add + num) % num) {
                                if (boundarynodes[j].type == 1) {
                                    flagfind = true;
                                    break;
                                }
                            }
                            if (flagfind == false) {
                                List<RNode> retsubloop = new List<RNode>();
                                for (int j = (end + add + num) % num; j != start; j = (j + add + num) % num) {
                                    retsubloop.Add(boundarynodes[j]);
                                }
                                subloops.Add(retsubloop);
                            }
                        }
                        // The longer direction wins, and the forward one is kept on equal lengths.
                        // An empty direction never wins because maxnum starts at 0.
                        List<RNode> retpath=null;
                        int maxnum=0;
                        foreach(var path in subloops){
                            if(maxnum<path.Count){
                                retpath=path;
                                maxnum=path.Count;
                            }
                        }
                        if(retpath!=null)
                            retloops.AddRange(retpath);
                        // Loops with fewer than three nodes are dropped, but their chain nodes
                        // stay visited.
                        if (retloops.Count < 3) {
                            continue;
                        }

                        List<Point3> retpoint = new List<Point3>();
                        foreach (var rn in retloops)
                            retpoint.Add(rn.point);
                        outloops.Add(retpoint);
                    }
                }
            }
            //get all boundary
            List<Point3> bdry = new List<Point3>();
            foreach (var bn in boundarynodes) {
                RNode curnode = bn;
                bdry.Add(curnode.point);
            }            
            outloops.Add(bdry);
            return outloops;
        }
        #region nodes and edges
        public class RNode {
            public Point3 point = null;
            public int type = 0;//0:INNER 1:OUTER
            public bool visited = false;
            /// <summary>
            /// Null until the first AddNeighbor. AddNeighbor skips duplicates, so two edges between
            /// the same pair leave one entry, and removing either edge unlinks the pair.
            /// </summary>
            public List<RNode> adjnodes = null;
            public void AddNeighbor(RNode another) {
                if (adjnodes == null)
                    adjnodes = new List<RNode>();
                if (!adjnodes.Contains(another)) {
                    adjnodes.Add(another);
                }
            }
            public void RemoveNeighbor(RNode another) {
                adjnodes.Remove(another);
            }
            public RNode(Point3 p,int t) {
                type = t;
                point = p;
            }
        }
        /// <summary>
        /// The constructor registers each node as the other's neighbour, so creating an REdge
        /// changes adjacency even before the edge is stored in a list.
        /// </summary>
        public class REdge {
            public RNode node1 = null;
            public RNode node2 = null;
            public REdge(RNode n1, RNode n2) {
                node1 = n1;
                node2 = n2;
                node1.AddNeighbor(node2);
                node2.AddNeighbor(node1);
            }
        }
        #endregion
    }
}
