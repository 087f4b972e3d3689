/*
 * Keeps a graph of boundary points, where type 0 marks fixed points from the outer polygon and
 * type 1 marks free points inserted on its edges, and extracts closed point loops from it.
 * CreateOuterGraph builds the outer ring. GetOuterEdgePoint picks the nearest outer edge and a
 * point on it, and InsertOuterNode splits that remembered edge, so the two must be called in that
 * order. GetOutLoops returns loops built around chains of fixed nodes between free nodes, with the
 * full walked boundary as the last loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;
namespace SmartArrangement
{
    public class RegionGraph
    {
        public class RNode
        {
            public Point3 point = null;            
            public int type = 0; // FixedPoint:0, FreePoint:1
            public bool visited = false;

            public List<RNode> adjnodes = null;
            public RNode(Point3 p,int t)
            {
                type = t;
                point = p;
            }
            /// <summary>
            /// A duplicate is ignored, so creating two edges between the same nodes still leaves
            /// one adjacency entry each way.
            /// </summary>
            public void AddNeighbor(RNode another)
            {
                if (adjnodes == null)
                    adjnodes = new List<RNode>();
                if (!adjnodes.Contains(another))
                {
                    adjnodes.Add(another);
                }
            }
            public void RemoveNeighbor(RNode another)
            {
                adjnodes.Remove(another);
                
            }
        }
        public class REdge
        {
            public RNode node1 = null;
            public RNode node2 = null;
            /// <summary>
            /// Creating an edge links both nodes as each other's neighbours, and the RegionGraph
            /// remove methods unlink them again.
            /// </summary>
            public REdge(RNode n1,RNode n2)
            {
                node1 = n1;
                node2 = n2;
                node1.AddNeighbor(node2);
                node2.AddNeighbor(node1);
            }
        }
        public List<RNode> nodes = new List<RNode>();        
        public List<REdge> outeredges = new List<REdge>();
        public List<REdge> inneredges = new List<REdge>();
        public REdge selectededge = null;
        public RegionGraph()
        {
 
        }
        public void CreateNode(Point3 p, int t)
        {
            nodes.Add(new RNode(p,t));
        }
        public void CreateOuterEdge(RNode n1,RNode n2)
        {
            this.outeredges.Add(new REdge(n1, n2));
        }
        public void CreateInnerEdge(RNode n1, RNode n2)
        {
            inneredges.Add(new REdge(n1, n2));

        }
        public void RemoveOuterEdge(REdge e)
        {
            e.node1.RemoveNeighbor(e.node2);
            e.node2.RemoveNeighbor(e.node1);
            outeredges.Remove(e);
        }
        public void RemoveInnerEdge(REdge e)
        {

            e.node1.RemoveNeighbor(e.node2);
            e.node2.RemoveNeighbor(e.node1);
            inneredges.Remove(e);
            
        }
        /// <summary>
        /// Indexes nodes from 0, so the node list is expected to be empty. c points give c nodes
        /// and c edges, and the last edge joins point c-1 back to point 0.
        /// </summary>
        public void CreateOuterGraph(Polygon plg)
        {
           
            int c = plg.points3.Count;
            for (int i = 0; i < c; i++)
            {
                CreateNode(plg.points3[i], 0);
            }
            for (int i = 0; i < c; i++)
            {
                this.CreateOuterEdge(nodes[i], nodes[(i + 1) % c]);
            }

        }      
        public Point3 GetOuterEdgePoint(Vector3d p)
        {
            double d = double.MaxValue;
            Point3 selpt = null; 
            foreach (REdge edge in this.outeredges)
            {
                Vector3d p1 = edge.node1.point.pos;
                Vector3d p2 = edge.node2.point.pos;
                
                double l;
                // The out value l serves as the position along p1 to p2, where 0 gives p1 and 1
                // gives p2. Strict < keeps the first edge on a tie. The nearest edge is remembered
                // for InsertOuterNode, and with no outer edges the result is null.
                double t = HelperFunction.Distance2LineSegment( p,p1,p2, out l);
                if (t < d)
                {
                    selectededge = edge;
                    selpt = new Point3(p1*(1 - l) + p2 * l);
                    d = t;
                }
            }
            return selpt;
        }
        /// <summary>
        /// Replaces the selected edge with links from its ends to the new node, skipping any end
        /// that is already free. Splitting fixed A-B gives A-N and N-B, but if B were free only A-N
        /// remains. The selection is cleared, so each insert needs a fresh GetOuterEdgePoint.
        /// </summary>
        public void InsertOuterNode(RNode node)
        {
            if (selectededge == null) return;
            RNode n1 = selectededge.node1;
            RNode n2 = selectededge.node2;
            
            REdge edge = selectededge;
            node.type = 1;          // Mark as free node

            this.nodes.Add(node);
            RemoveOuterEdge(edge);
            if (n1.type != 1)
                this.CreateOuterEdge(n1, node);
            if (n2.type != 1)
                this.CreateOuterEdge(node, n2);

            selectededge = null;

        }
        
        public List<List<Point3>> GetOutLoops()
        {
            List<RNode> loop = new List<RNode>();
            RNode startNode,node,adjnode;
            foreach (RNode rn in nodes)
                rn.visited = false;
            // Phase one starts at the first free node in the list and follows one unvisited
            // neighbour at a time, putting the boundary in order in loop. The outer break stops
            // after that single walk, and with no free node loop stays empty.
            foreach( RNode dt in nodes)
            {
                startNode = dt;
                if (startNode.type == 1)
                {

                    Queue<RNode> todonodes = new Queue<RNode>();
                    
                    todonodes.Enqueue(startNode); 
                    startNode.visited = true;
                    loop.Add(startNode);

                    while (todonodes.Count > 0)
                    {
                        node = todonodes.Dequeue();
                        foreach (RNode dt1 in node.adjnodes)
                        {
                            adjnode = dt1;
                            if (!adjnode.visited)
                            {
                                todonodes.Enqueue(adjnode);
                                adjnode.visited = true;
                                loop.Add(adjnode); 
                                // Takes only the first unvisited neighbour, so the walk
                                // follows one chain.
                                break;
                            }
                        }
                    }
                    break;
                }
            }
            // Only loop nodes were marked in phase one, so clearing them resets every flag before
            // phase two.
            foreach (RNode dt2 in loop)
            {
                startNode = dt2;
                startNode.visited = false;
            }
            List<List<Point3>> outloops = new List<List<Point3>>();
            foreach (RNode dt3 in nodes)
            {
                if (dt3.type != 1)
                    continue;
                
                startNode = dt3;
                bool bvalid = false;
                // A free node starts a group only if it touches at least one fixed node.
                foreach (RNode dt in startNode.adjnodes)
                {
                    adjnode = dt;
                    if (adjnode.type != 1)
                    {
                        bvalid = true;
                        break;
                    }
                }
                if (!bvalid)
                    continue;

                Queue<RNode> todonodes = new Queue<RNode>();
                todonodes.Enqueue(startNode);
                List<RNode> tmpgroup = new List<RNode>();
                tmpgroup.Add(startNode);
                startNode.visited = true;
                bool bfinished = false;
                // Moves to the first unvisited fixed neighbour, or stops at a free neighbour once
                // at least one fixed node has been added. tmpgroup therefore reads: the free
                // start, then the fixed chain, then the free node that ends it, when one is
                // reached.
                while (todonodes.Count() > 0 && !bfinished)
                {
                    node = todonodes.Dequeue();

                    foreach (RNode dt1 in node.adjnodes)
                    {
                        adjnode = dt1;
                        if (adjnode.visited) continue;
                        if (adjnode.type == 0)
                        {
                            todonodes.Enqueue(adjnode);
                            tmpgroup.Add(adjnode);
                            adjnode.visited = true;
                            break;
                        }
                        else if (adjnode.type == 1 && tmpgroup.Count > 1)
                        {
                            bfinished = true;
                            tmpgroup.Add(adjnode);
                            break;
                        }
                    }
                }
                int count = loop.Count;
                int starti = loop.IndexOf(tmpgroup[0]);
                int endi = loop.IndexOf(tmpgroup[tmpgroup.Count - 1]);
                // Only the two ends are cleared. The fixed nodes of the chain stay visited, so
                // later groups in this call cannot walk the same chain.
                tmpgroup[0].visited = tmpgroup[tmpgroup.Count - 1].visited = false;
                List<List<RNode>> paths = new List<List<RNode>>();
                // Each direction walks loop from just past endi back to just before starti, and is
                // rejected if any free node lies on the way. For example, with count 6, starti 1
                // and endi 3, forward gives indices 4, 5, 0 and backward gives 2.
                for (int i = 0; i < 2 && starti >= 0 && endi >= 0; i++)
                {
                    int s = i == 0 ? 1 : -1;
                    bool exitfixednode = false;
                    for (int j = (endi + s + count) % count; j != starti; j = (j + s + count) % count)
                    {
                        if (loop[j].type == 1)
                        {
                            exitfixednode = true;
                            break;
                        }
                    }
                    if (exitfixednode)
                        continue;
                    List<RNode> newpath = new List<RNode>();
                    for (int j = (endi + s + count) % count; j != starti; j = (j + s + count) % count)
                    {                        
                            newpath.Add(loop[j]);
                    }
                    paths.Add(newpath);
                }
                List<RNode> selectedpath = null;
                int maxlen = 0;
                // The longer accepted path closes the group back toward its start, and groups
                // still under 3 nodes are dropped.
                foreach (List<RNode> path in paths)
                {
                    if (maxlen < path.Count)
                    {
                        selectedpath = path;
                        maxlen = path.Count;
                    }
                }
                if (selectedpath != null)
                    tmpgroup.AddRange(selectedpath);
                if (tmpgroup.Count < 3)
                    continue;                
                List<Point3> outloop = new List<Point3>();                              
                foreach (RNode d in tmpgroup)
                    outloop.Add(d.point);                
                outloops.Add(outloop);

            }
            // The whole walked boundary is appended as the last loop.
            List<Point3> outerloop = new List<Point3>();
            foreach (RNode dt in loop)
            {
                startNode = dt;
                outerloop.Add(startNode.point);                
            }
            outloops.Add(outerloop);
            return outloops;
        }        
    }
}
