/*
 * Splits a polygon-shaped region into loops. RegionGraph keeps free nodes on the outline and fixed
 * nodes inserted onto it. GetOutLoops returns each sub-loop running from a fixed node through free
 * nodes to another fixed node, and the whole outline last. Callers build the outline with
 * CreateOuterGraph, then for each fixed node call GetOuterEdgePoint, which records the nearest
 * outer edge, before InsertOuterNode splits that edge. Catmull-Rom cubic and bicubic interpolators
 * over 4 and 4x4 samples follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using X = MyGeometry;

namespace SmartArrangement
{
    /// <summary>
    /// Region Graph to Divide circular points
    /// </summary>
    public class RegionGraph
    {
        public class RNode
        {
            public Point3 point;
            public int type; //0==>free node, 1==>fixed node
            /// <summary>
            /// Scratch mark for the walks in GetOutLoops.
            /// </summary>
            public bool visited = false;
            public List<RNode> adjnodes;

            /// <summary>
            /// The list stays null until the first neighbour, and a second edge between the same
            /// two nodes adds no second entry.
            /// </summary>
            public void AddNeighbor(RNode another)
            {
                if (adjnodes == null) { adjnodes = new List<RNode>(); }
                if (!adjnodes.Contains(another)) { adjnodes.Add(another); }
            }

            public void RemoveNeighbor(RNode another)
            {
                adjnodes.Remove(another);
            }

            public RNode(Point3 p, int t)
            {
                this.type = t;
                this.point = p;
            }

        }

        public class REdge
        {
            public RNode node1, node2;
            /// <summary>
            /// Each edge links both nodes as neighbours, so the adjnodes lists mirror every REdge
            /// built.
            /// </summary>
            public REdge(RNode n1, RNode n2)
            {
                node1 = n1; node2 = n2;
                node1.AddNeighbor(node2);
                node2.AddNeighbor(node1);
            }
        }

        public List<RNode> nodes = new List<RNode>();
        public List<REdge> outeredges = new List<REdge>();
        public List<REdge> inneredges = new List<REdge>();


        /// <summary>
        /// Nearest outer edge found by the last GetOuterEdgePoint call, which InsertOuterNode
        /// consumes and clears.
        /// </summary>
        public REdge selectededge = null;
        public RegionGraph()
        { }

        public void CreateNode(Point3 p, int t)
        {
            nodes.Add(new RNode(p, t));
        }


        public void CreateOuterEdge(RNode n1, RNode n2)
        {
            outeredges.Add(new REdge(n1, n2));

        }

        public void CreateInnerEdge(RNode n1, RNode n2)
        {
            inneredges.Add(new REdge(n1, n2));

        }

        #region  remove node and edge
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


        #endregion

        /// <summary>
        /// Edges are taken from nodes[i] by index, so the graph must be empty first. Vertex i joins
        /// i+1, and the last vertex joins the first, closing the ring.
        /// </summary>
        public void CreateOuterGraph(Polygon plg)
        {
            int num = plg.points3.Count;
            for (int i = 0; i < num; i++)
            {
                CreateNode(plg.points3[i], 0);
            }
            for (int i = 0; i < num; i++)
            {
                RNode n1 = nodes[i];
                RNode n2 = nodes[(i + 1) % num];
                CreateOuterEdge(n1, n2);
            }

        }

        /// <summary>
        /// Projects p onto each outer edge and keeps the nearest, with the first edge winning ties.
        /// d is the position along that edge: d = 0 gives node1, and d = 0.5 gives the midpoint.
        /// Returns null and leaves selectededge unchanged when there are no outer edges.
        /// </summary>
        public Point3 GetOuterEdgePoint(X.Vector3d p)
        {
            double mindis = double.MaxValue;
            Point3 newpoint = null;
            foreach (REdge e in outeredges)
            {

                X.Vector3d p1 = e.node1.point.pos;
                X.Vector3d p2 = e.node2.point.pos;
                double d;
                double dist = HelperFunction.Distance2LineSegment(p, p1, p2, out d);
                if (dist < mindis)
                {
                    this.selectededge = e;
                    newpoint = new Point3(p1 * (1 - d) + p2 * d);
                    mindis = dist;
                }

            }
            return newpoint;
        }

        /// <summary>
        /// The picked edge is replaced by edges from each of its ends to node. An end that is
        /// itself fixed gets no edge, so this method never joins two fixed nodes: inserting F on
        /// A–B with A fixed leaves only F–B.
        /// </summary>
        public void InsertOuterNode(RNode node)
        {
            if (selectededge == null) return;
            REdge e = selectededge;
            node.type = 1;
            nodes.Add(node);

            RemoveOuterEdge(e);

            if (e.node1.type != 1) { CreateOuterEdge(e.node1, node); }
            if (e.node2.type != 1) { CreateOuterEdge(node, e.node2); }

            selectededge = null;

        }

        /// <summary>
        /// As there are directions and anchors for inner metaphors,
        /// we output those possible loops
        /// This function is developed for dividing among two loops!
        /// </summary>
        /// <returns></returns>
        public List<List<Point3>> GetOutLoops()
        {
            // Receives the outline in walk order from the first fixed node. With no fixed node it
            // stays empty, and so does the final big loop.
            List<RNode> outernodes = new List<RNode>();

            #region  find outerloop nodes

            foreach (RNode rn in nodes)
                rn.visited = false;
            foreach (RNode node in nodes)
            {
                if (node.type == 1)
                {
                    // Breath first search;
                    Queue<RNode> queue = new Queue<RNode>();
                    // Only the first fixed node seeds this search, because of the break after the
                    // loop. Each dequeue follows just one unvisited neighbour, so the
                    // result is a single path rather than a full search.
                    queue.Enqueue(node);
                    node.visited = true;
                    outernodes.Add(node);
                    while (queue.Count > 0)
                    {
                        RNode n = queue.Dequeue();
                        foreach (RNode adjn in n.adjnodes)
                        {
                            if (!adjn.visited)
                            {
                                queue.Enqueue(adjn);
                                adjn.visited = true;
                                outernodes.Add(adjn);
                                break;
                            }
                        }
                    }

                    break;
                }
            }
            foreach (RNode node in outernodes)
            {
                node.visited = false;
            }
            #endregion

            

#region  find loop nodes
            List<List<Point3>> loops = new List<List<Point3>>();
            foreach(RNode node in nodes)
            {
                if (node.type == 1)
                {
                    bool existfreenode = false;
                    foreach(RNode node2 in node.adjnodes)
                    {
                        if (node2.type != 1) { existfreenode = true; break; }
                    }

                    // Only fixed nodes with at least one free neighbour start a sub-loop.
                    if (existfreenode)
                    {
                        // bread first search, all points from node to a fixed node
                        //                     start from the node
                        Queue<RNode> queue = new Queue<RNode>();
                        queue.Enqueue(node);
                        List<RNode> loopnodes = new List<RNode>();
                        loopnodes.Add(node);
                        node.visited = true;

                        bool find = false;
                            
                        // Each step follows only the first unvisited free neighbour, giving a
                        // single path. The path stops at a fixed node, which counts only once it
                        // holds more than the start node. Free nodes stay marked, so each free
                        // chain joins at most one loop.
                        while(queue.Count()>0 && !find)
                        {

                            RNode n = queue.Dequeue();
                            foreach(RNode adjn in n.adjnodes)
                            {
                                if(!adjn.visited)
                                {
                                    // ignore those are visited, this is different from graph algorithm
                                    if(adjn.type == 0)
                                    {
                                            queue.Enqueue(adjn);
                                            loopnodes.Add(adjn);
                                            adjn.visited = true;
                                            break;
                                    }
                                    else if(adjn.type==1 && loopnodes.Count>1)
                                    {
                                            // find the end point
                                            // find == true if you have gone over this loop
                                            find = true;
                                            loopnodes.Add(adjn);
                                            break;
                                    }
                                }
                            }

                        }

                        // extract the best loop.

                        // implementation in order of outer nodes
                        int total1 = outernodes.Count;

                        int pos1 = outernodes.IndexOf(loopnodes[0]);
                        int pos2 = outernodes.IndexOf(loopnodes[loopnodes.Count-1]);

                        // Only the path's two ends are unmarked, so those fixed nodes can start or
                        // end later loops.
                        loopnodes[0].visited=loopnodes[loopnodes.Count-1].visited = false;

                        List<List<RNode>> anothernodeslist = new List<List<RNode>>();
                        // From the path's end pos2, each direction of the outline is walked
                        // towards pos1, and an arc counts only if it meets no fixed node. With 6
                        // outer nodes, pos1 = 0 and pos2 = 3, step +1 visits 4 and 5, and step -1
                        // visits 2 and 1. An end that is off the outline adds no arc.
                        for (int i = 0; i < 2 && pos1 >= 0 && pos2 >= 0; i++)
                        {
                            int step = i == 0 ? 1 : -1;

                            bool sepfind = false;
                            int pos = (pos2 + step + total1) % total1;
                            while (pos != pos1)
                            {
                                if (outernodes[pos].type == 1)
                                { sepfind = true; break; }
                                pos = (pos + step + total1) % total1;
                            }

                            if (!sepfind)
                            {
                                // include this part of loop
                                List<RNode> loopin = new List<RNode>();

                                int pos22 = (pos2 + step + total1) % total1;
                                while (pos22 != pos1)
                                {
                                    loopin.Add(outernodes[pos22]);
                                    pos22 = (pos22 + step + total1) % total1;
                                }

                                anothernodeslist.Add(loopin);
                                   
                            }
                        }


                        // The longer qualifying arc is appended after the path, and on a tie the
                        // +1 direction wins.
                        List<RNode> anotherlist = null;
                        int maxnum = 0;
                        foreach (List<RNode> list in anothernodeslist)
                        {
                            if (maxnum < list.Count) { anotherlist = list; maxnum = list.Count; }
                        }
                        if (anotherlist != null) { loopnodes.AddRange(anotherlist); }

                        // Fewer than three points cannot bound an area, so shorter loops are
                        // dropped.
                        if (loopnodes.Count >= 3)
                        {
                            // output the loop nodes as loop

                            List<Point3> loop = new List<Point3>();
                            foreach(RNode nn in loopnodes)
                            {
                                loop.Add(nn.point);
                            }

                            loops.Add(loop);
                        }
                    }
                }
            }
#endregion


            // the whole region is a big loop
            List<Point3> bigloop = new List<Point3>();
            foreach (RNode node in outernodes)
            {
                bigloop.Add(node.point);
            }
            loops.Add(bigloop);


            return loops;
           
        }

    }

   

    #region NEW
    #region Matrix and vector math tools
    /// <summary>
    /// This class provides operation about interoplation.
    /// </summary>
    public class CubicInterpolator
    {
        /// <summary>
        /// Catmull-Rom cubic through p[1] at x = 0 and p[2] at x = 1, with p[0] and p[3] shaping
        /// the slopes. For p = {0,1,2,3} and x = 0.5 it gives 1.5, so evenly spaced data is
        /// reproduced.
        /// </summary>
        public static double getValue(double[] p, double x)
        {
            return p[1] + 0.5 * x * (p[2] - p[0] + x * (2.0 * p[0] - 5.0 * p[1] + 4.0 * p[2] - p[3] + x * (3.0 * (p[1] - p[2]) + p[3] - p[0])));
        }
    }

    public class BicubicInterpolator : CubicInterpolator
    {
        /// <summary>
        /// Scratch buffer that every call overwrites.
        /// </summary>
        double[] arr = new double[4];

        /// <summary>
        /// Each row p[i] is interpolated at y, then the four results at x, so x runs across rows
        /// (the first index) and y runs along each row.
        /// </summary>
        public double getValue(double[][] p, double x, double y)
        {
            arr[0] = getValue(p[0], y);
            arr[1] = getValue(p[1], y);
            arr[2] = getValue(p[2], y);
            arr[3] = getValue(p[3], y);
            return getValue(arr, x);
        }
    }

    /// <summary>
    /// The Catmull-Rom bicubic expanded into 16 coefficients, so updateCoefficients handles a 4x4
    /// patch once and each getValue only evaluates a polynomial. The coefficients start at zero, so
    /// getValue returns 0 until updateCoefficients runs.
    /// </summary>
    public class CachedBicubicInterpolator
    {
        double a00, a01, a02, a03;
        double a10, a11, a12, a13;
        double a20, a21, a22, a23;
        double a30, a31, a32, a33;

        public void updateCoefficients(double[][] p)
        {

            // aij multiplies x^i y^j, and a00 is the value at x = y = 0, taken from p[1][1].
            a00 = p[1][1];
            a01 = -0.5 * p[1][0] + 0.5 * p[1][2];
            a02 = p[1][0] - 2.5 * p[1][1] + 2.0 * p[1][2] - 0.5 * p[1][3];
            a03 = -0.5 * p[1][0] + 1.5 * p[1][1] - 1.5 * p[1][2] + 0.5 * p[1][3];

            a10 = -0.5 * p[0][1] + 0.5 * p[2][1];
            a11 = 0.25 * p[0][0] - 0.25 * p[0][2] - 0.25 * p[2][0] + 0.25 * p[2][2];
            a12 = -0.5 * p[0][0] + 1.25 * p[0][1] - p[0][2] + 0.25 * p[0][3] + 0.5 * p[2][0] - 1.25 * p[2][1] + p[2][2] - 0.25 * p[2][3];
            a13 = 0.25 * p[0][0] - 0.75 * p[0][1] + 0.75 * p[0][2] - 0.25 * p[0][3] - 0.25 * p[2][0] + 0.75 * p[2][1] - 0.75 * p[2][2] + 0.25 * p[2][3];

            a20 = p[0][1] - 2.5 * p[1][1] + 2.0 * p[2][1] - 0.5 * p[3][1];
            a21 = -0.5 * p[0][0] + 0.5 * p[0][2] + 1.25 * p[1][0] - 1.25 * p[1][2] - p[2][0] + p[2][2] + 0.25 * p[3][0] - 0.25 * p[3][2];
            a22 = p[0][0] - 2.5 * p[0][1] + 2.0 * p[0][2] - 0.5 * p[0][3] - 2.5 * p[1][0] + 6.25 * p[1][1] - 5.0 * p[1][2] + 1.25 * p[1][3] + 2.0 * p[2][0] - 5.0 * p[2][1] + 4.0 * p[2][2] - p[2][3] - 0.5 * p[3][0] + 1.25 * p[3][1] - p[3][2] + 0.25 * p[3][3];
            a23 = -0.5 * p[0][0] + 1.5 * p[0][1] - 1.5 * p[0][2] + 0.5 * p[0][3] + 1.25 * p[1][0] - 3.75 * p[1][1] + 3.75 * p[1][2] - 1.25 * p[1][3] - p[2][0] + 3.0 * p[2][1] - 3.0 * p[2][2] + p[2][3] + 0.25 * p[3][0] - 0.75 * p[3][1] + 0.75 * p[3][2] - 0.25 * p[3][3];

            a30 = -0.5 * p[0][1] + 1.5 * p[1][1] - 1.5 * p[2][1] + 0.5 * p[3][1];
            a31 = 0.25 * p[0][0] - 0.25 * p[0][2] - 0.75 * p[1][0] + 0.75 * p[1][2] + 0.75 * p[2][0] - 0.75 * p[2][2] - 0.25 * p[3][0] + 0.25 * p[3][2];
            a32 = -0.5 * p[0][0] + 1.25 * p[0][1] - p[0][2] + 0.25 * p[0][3] + 1.5 * p[1][0] - 3.75 * p[1][1] + 3.0 * p[1][2] - 0.75 * p[1][3] - 1.5 * p[2][0] + 3.75 * p[2][1] - 3.0 * p[2][2] + 0.75 * p[2][3] + 0.5 * p[3][0] - 1.25 * p[3][1] + p[3][2] - 0.25 * p[3][3];
            a33 = 0.25 * p[0][0] - 0.75 * p[0][1] + 0.75 * p[0][2] - 0.25 * p[0][3] - 0.75 * p[1][0] + 2.25 * p[1][1] - 2.25 * p[1][2] + 0.75 * p[1][3] + 0.75 * p[2][0] - 2.25 * p[2][1] + 2.25 * p[2][2] - 0.75 * p[2][3] - 0.25 * p[3][0] + 0.75 * p[3][1] - 0.75 * p[3][2] + 0.25 * p[3][3];
        }

        /// <summary>
        /// Powers of y are grouped inside each power of x, and at (1, 1) the result is p[2][2].
        /// </summary>
        public double getValue(double x, double y)
        {
            double x2 = x * x;
            double x3 = x2 * x;
            double y2 = y * y;
            double y3 = y2 * y;

            return a00 + a01 * y + a02 * y2 + a03 * y3 +
            (a10 + a11 * y + a12 * y2 + a13 * y3) * x +
            (a20 + a21 * y + a22 * y2 + a23 * y3) * x2 +
            (a30 + a31 * y + a32 * y2 + a33 * y3) * x3;
        }
    }

    #endregion
    #endregion
}
