/*
 * Compares part arrangements (PA objects made of graph nodes) by distance and renders grids of
 * gray cells inside the MeshView control. The distance methods read a node or SPA similarity
 * matrix indexed by each element's own index field and reduce it to one number per pair of PAs, by
 * averaging or best matching within equal color indices. Except for the Gaussian variant, they
 * invert the sum so that higher similarity gives a smaller distance, and they return 100 when
 * nothing matched. The shape-distribution methods build kernel-smoothed histograms of point
 * distances for ComputeSimilarity and ComputeDistance to compare. VisualizeEmbedding and
 * VisualizeMatrix fill the shared embeddingRects and embeddingRectGrays fields, which
 * DrawEmbeddingRects reads, so one of them must run before any grid is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;

using Tao.Platform.Windows;
using Tao.OpenGl;
using MyGeometry;
using System.IO;


namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        #region functions to be called outside MeshView

        #region computation of distance
        #region Test MRF binary function

        /// <summary>
        /// Builds a fully connected pairwise labeling problem over every node of the given PAs and
        /// writes it to a binary file. Each node's starting label is the position of its PA in
        /// parrs. For example, PAs with 2 and 3 nodes give numNodes 5 and starting labels
        /// {0,0,1,1,1}.
        /// </summary>
        public void MRFNodeColorig(List<PA> parrs, double[,] matNodeSimilarity, int numlables)
        {
            //[1] collect all nodes
            int numNodes = 0;
            foreach (PA parr in parrs)
            {
                numNodes += parr.nodes.Count;
            }

            // Nodes get flat positions in the order they are met across parrs, so this loop and
            // the one filling the nodes list must walk parrs in the same order or labels and rows
            // fall out of step.
            int[] nodesColors = new int[numNodes];
            int parrIndex = 0;
            int nodeIndex = 0;
            foreach (PA parr in parrs)
            {
                foreach (ComponentGraphNode node in parr.nodes)
                    nodesColors[nodeIndex++] = parrIndex;

                parrIndex++;
            }

            List<ComponentGraphNode> nodes = new List<ComponentGraphNode>();
            foreach (PA parr in parrs) nodes.AddRange(parr.nodes);

            // D is row-major numNodes by numNodes, and it is filled from the global matrix through
            // each node's index field rather than its flat position.
            double[] D = new double[numNodes * numNodes];

            for (int i = 0; i < numNodes; i++)
            {
                var n1 = nodes[i];
                for (int j = 0; j < numNodes; j++)
                {
                    var n2 = nodes[j];
                    D[i * numNodes + j] = matNodeSimilarity[n1.index, n2.index];
                }
            }

            // Node-major layout, W_unaries[i * numlables + j]; every cost is 1, so no label is
            // favored by the unary terms.
            double[] W_unaries = new double[numlables * numNodes];
            for (int i = 0; i < numNodes; i++)
            {
                for (int j = 0; j < numlables; j++)
                {
                    W_unaries[i * numlables + j] = 1;
                }
            }

            // Complete graph: n(n-1)/2 edges stored as (i, j) pairs with i < j. For n = 5 that is
            // 10 edges and 20 ints.
            int numedges = numNodes * (numNodes - 1) / 2;
            int[] W_nebrs = new int[numedges * 2];
            int count = 0;
            for (int i = 0; i < numNodes - 1; i++)
            {
                for (int j = i + 1; j < numNodes; j++)
                {
                    W_nebrs[count] = i;
                    W_nebrs[count + 1] = j;
                    count += 2;
                }
            }


            double[] W_V = new double[numedges];
            for (int i = 0; i < numedges; i++)
            {
                W_V[i] = 1;
            }

            // File layout: three int32 counts (nodes, edges, labels), then unaries, edge pairs, D,
            // edge weights and starting labels, in that order, all in BitConverter's native byte
            // order. A reader must follow the same order.
            BinaryWriter bw = new BinaryWriter(
               File.Open("D:\\Code\\FastPD_DemoVersion\\src\\test.bin", FileMode.Create));
            List<byte> allbyte = new List<byte>();
            allbyte.AddRange(BitConverter.GetBytes(numNodes));
            allbyte.AddRange(BitConverter.GetBytes(numedges));
            allbyte.AddRange(BitConverter.GetBytes(numlables));

            foreach (double tem in W_unaries)
            {
                double tempvalue = (double)tem;
                allbyte.AddRange(BitConverter.GetBytes(tempvalue));
            }
            foreach (int tem in W_nebrs)
            {
                int tempvalue = (int)tem;
                allbyte.AddRange(BitConverter.GetBytes(tempvalue));
            }

            foreach (double tem in D)
            {
                double tempvalue = (double)tem;
                allbyte.AddRange(BitConverter.GetBytes(tempvalue));
            }
            foreach (double tem in W_V)
            {
                double tempvalue = (double)tem;
                allbyte.AddRange(BitConverter.GetBytes(tempvalue));
            }
            foreach (int tem in nodesColors)
            {
                int tempvalue = (int)tem;
                allbyte.AddRange(BitConverter.GetBytes(tempvalue));
            }

            // The whole buffer is built in memory and written in one call; Close flushes it and
            // releases the file.
            bw.Write(allbyte.ToArray());
            bw.Close();
        }

        /// <summary>
        /// For each node of p, averages its similarity to the nodes of q with the same colorIndex
        /// and adds these averages up. The result is the reciprocal of that sum. For example, two
        /// nodes averaging 0.5 each give a sum of 1.0 and a distance of about 1.0, while a sum of
        /// 2.0 gives 0.5.
        /// </summary>
        public double ComputePADistance(PA p, PA q, double[,] matNodeSimilarity)
        {
            double distance = 0;
            foreach (var n1 in p.nodes)
            {
                double valuesum = 0;
                int count = 0;
                foreach (var n2 in q.nodes)
                {
                    if (n2.colorIndex == n1.colorIndex)
                    {
                        valuesum += matNodeSimilarity[n1.index, n2.index];
                        count++;
                    }
                }
                if (count > 0)
                {
                    distance += valuesum / count;
                }
            }
            // A near-zero sum, including the case where no colors match, returns the fixed value
            // 100 instead of a huge reciprocal.
            if (Math.Abs(distance) < 0.00001) return 100;
            distance = 1.0 / (distance + 0.00000001);
            return distance;
        }

        /// <summary>
        /// Takes the colored SPAs of each PA from its host graph and adds the similarity of every
        /// comparable pair, plus a small per-node term. The total s becomes exp(-s²/2); for example
        /// s = 1 gives about 0.607 and s = 2 gives about 0.135. A null SPA list or a near-zero
        /// total returns 100.
        /// </summary>
        public double ComputeColoredPADistance(PA p, PA q, double[,] matSPASimilarity, int numcolors)
        {
            double distance = 100;
            double penaltyratio = 0.00001;
            var csp1 = p.hostgraph.GetColoredSPAs(p, numcolors);
            var csp2 = q.hostgraph.GetColoredSPAs(q, numcolors);
            if (csp1 == null || csp2 == null) return distance;

            double distancesum = 0;
            foreach (var spa1 in csp1)
            {
                double valuesum = 0;
                int count = 0;
                foreach (var spa2 in csp2)
                {
                    if (IsComparable(spa1, spa2))
                    {
                        int numnodes = spa1.nodes.Count + spa2.nodes.Count;
                        // The added term is 1e-5 per node in both SPAs; SPAs with 3 and 4 nodes
                        // add 7e-5.
                        valuesum += matSPASimilarity[spa1.index, spa2.index] + numnodes * penaltyratio;
                        count++;
                    }

                }
                // Unlike ComputePADistance, the matches are summed here, not averaged over count.
                if (count > 0)
                {
                    distancesum += valuesum;
                }
            }
            if (Math.Abs(distancesum) < 0.00001) return distance;
            distancesum = Math.Exp(-distancesum * distancesum / 2.0);
            return distancesum;
        }

        /// <summary>
        /// Splits each PA's nodes into kcluster buckets by colorIndex and skips DEFAULTCOLORINDEX,
        /// so every other colorIndex must lie in [0, kcluster). For each bucket filled on both
        /// sides, it adds the mean best-match similarity in both directions and returns the
        /// reciprocal of the total, or 100 when the total is near zero.
        /// </summary>
        public double ComputePADistance(PA p, PA q, double[,] matNodeSimilarity, int kcluster)
        {
            double distance = 100;
            List<ComponentGraphNode>[] clusters1 = new List<ComponentGraphNode>[kcluster];
            List<ComponentGraphNode>[] clusters2 = new List<ComponentGraphNode>[kcluster];
            for (int k = 0; k < kcluster; k++)
            {
                clusters1[k] = new List<ComponentGraphNode>();
                clusters2[k] = new List<ComponentGraphNode>();
            }

            foreach (var n in p.nodes)
            {
                if (n.colorIndex == DEFAULTCOLORINDEX) continue;
                clusters1[n.colorIndex].Add(n);
            }
            foreach (var n in q.nodes)
            {
                if (n.colorIndex == DEFAULTCOLORINDEX) continue;
                clusters2[n.colorIndex].Add(n);
            }

            double similaritySum = 0;
            //I want to compare chair against chair arm also as a node.
            for (int k = 0; k < kcluster; k++)
            {
                // A color present in only one PA adds nothing to the similarity.
                if (clusters1[k].Count == 0 || clusters2[k].Count == 0) continue;

                double maxSimilarity = 0;
                int count = 0;
                //first search for each node of p, the best match of p
                foreach (var n1 in clusters1[k])
                {
                    // Starting at MinValue lets any similarity, even a negative one, become the
                    // best match.
                    double value = double.MinValue;
                    foreach (var n2 in clusters2[k])
                    {
                        //find the shape similarity
                        double simv = matNodeSimilarity[n1.index, n2.index];
                        if (simv > value) { value = simv; }
                    }
                    maxSimilarity += value;
                    count++;

                }

                // The reverse pass makes the score symmetric while still indexing the matrix as
                // [p-node, q-node]. For example, with p = {a} and q = {b, c}, where a-b is 0.2 and
                // a-c is 0.8, the first pass adds 0.8 and this pass adds 0.2 and 0.8. That makes
                // count 3 and a mean of 0.6.
                foreach (var n1 in clusters2[k])
                {
                    double value = double.MinValue;
                    foreach (var n2 in clusters1[k])
                    {
                        //find the shape similarity
                        double simv = matNodeSimilarity[n2.index, n1.index];
                        if (simv > value) { value = simv; }
                    }
                    maxSimilarity += value;
                    count++;
                }

                // Both buckets are non-empty at this point, so count is at least 2.
                if (count == 0) throw new Exception();
                maxSimilarity /= count;
                similaritySum += maxSimilarity;
            }
            if (Math.Abs(similaritySum) < 0.00001) return distance;
            similaritySum = 1.0 / (similaritySum + 0.00000001);
            return similaritySum;
        }

        /// <summary>
        /// Works in place on the caller's matrix: HelperFunction.NormalizeData runs first, then
        /// each entry is replaced by GetConvolveScore of its normalized value.
        /// </summary>
        public void ConvertDistanceMat2Similarity(double[,] matDist)
        {
            HelperFunction.NormalizeData(matDist);
            int n = matDist.GetLength(0);
            int m = matDist.GetLength(1);
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < m; j++)
                {
                    double dist = matDist[i, j];
                    matDist[i, j] = GetConvolveScore(dist);
                }
            }
        }

        #endregion
        #endregion

        #region "Graph Matching Utility Functions"

        //Return if two SPAs are comparable.
        //the two SPAs will be comparable if their corresponding parralells have the same color
        public bool IsComparable(SPA spa1, SPA spa2)
        {
            // Each SPA is reduced to the colorIndex of the first node of each of its parallel
            // groups, kept in parrs order.
            List<int> corr1 = new List<int>();
            List<int> corr2 = new List<int>();
            foreach (var pair in spa1.parrs)
            {
                corr1.Add(pair.nodes[0].colorIndex);
            }
            foreach (var pair in spa2.parrs)
            {
                corr2.Add(pair.nodes[0].colorIndex);
            }

            // Intersect compares distinct values, so repeated colors in spa1 make the count fall
            // short and return false. Passing this check also means corr2 is at least as long as
            // corr1.
            if (corr1.Intersect(corr2).Count() != spa1.parrs.Count) return false;

            // The colors must also match position by position. For example, {1,2} against {2,1}
            // fails here, while {1,2} against {1,2,3} passes, because only corr1's length is
            // checked.
            for (int i = 0; i < corr1.Count; i++)
            {
                if (corr1[i] != corr2[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// True when any non-symmetry edge from a node of pa1 ends at a node of pa2. Parts linked
        /// only by symmetry edges count as unconnected.
        /// </summary>
        public bool IsConnected(PA pa1, PA pa2)
        {
            foreach (var n in pa1.nodes)
            {
                foreach (var e in n.edges)
                {
                    if (e.type == ComponentEdgeType.Symmetry) continue;
                    // An edge can list the node as either start or end, so the far endpoint is
                    // chosen by comparison.
                    var other = e.start == n ? e.end : e.start;
                    if (pa2.nodes.Contains(other)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as the PA overload, run on plain node lists.
        /// </summary>
        public bool IsConnected(List<ComponentGraphNode> nodes1, List<ComponentGraphNode> nodes2)
        {
            foreach (var n in nodes1)
            {
                foreach (var e in n.edges)
                {
                    if (e.type == ComponentEdgeType.Symmetry) continue;
                    var other = e.start == n ? e.end : e.start;
                    if (nodes2.Contains(other)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the symmetric difference: the union with duplicates, minus every copy of each
        /// shared item. The lists are incompatible only when ground_touching is in just one of
        /// them. For example, {ground_touching, X} against {ground_touching} is compatible, but
        /// {ground_touching} against {X} is not.
        /// </summary>
        public bool IsFunctionalCompatible(List<Functionality> funcs1, List<Functionality> funcs2)
        {
            var intersect = funcs1.Intersect(funcs2);
            List<Functionality> union = new List<Functionality>();
            union.AddRange(funcs1);
            union.AddRange(funcs2);
            foreach (var func in intersect)
            {
                union.RemoveAll(delegate(Functionality f) { return f == func; });
            }
            if (union.Contains(Functionality.ground_touching)) return false;
            return true;
        }


        #region Processing Correspondence
        /// <summary>
        /// Identity mapping: corr[j] = j for j in [0, K).
        /// </summary>
        public int[] DefaultCorrespondence(int K)
        {
            int[] corr = new int[K];
            for (int j = 0; j < K; j++) corr[j] = j;
            return corr;
        }

        /// <summary>
        /// For each i, finds the first j with corr[j] == i. For example, {2,0,1} inverts to
        /// {1,2,0}. A value missing from corr leaves its slot at 0, and with duplicates the first
        /// position wins. Runs in O(N²).
        /// </summary>
        public int[] InverseCorrespodence(int[] corr)
        {
            int N = corr.Length;
            int[] corrInverse = new int[N];
            for (int i = 0; i < N; i++)
            {
                for (int j = 0; j < N; j++)
                {
                    if (corr[j] == i)
                    {
                        corrInverse[i] = j;
                        break;
                    }
                }
            }
            return corrInverse;
        }

        /// <summary>
        /// Starts the program through the shell and blocks the calling thread until it exits.
        /// </summary>
        private static void ExecuteCommand(string exefile, string argument)
        {
            ProcessStartInfo start = new ProcessStartInfo(exefile, argument);
            start.CreateNoWindow = true;
            start.UseShellExecute = true;
            Process p = Process.Start(start);
            p.WaitForExit();
            int res = p.ExitCode;
            p.Close();
        }
        #endregion
        #endregion

        #region ShapeDistribution
        /// <summary>
        /// Histogram of all unordered pairwise distances among the points, scaled by the mean
        /// distance. Bin i is centred at 3i/dim, so the bins cover [0, 3) mean distances, and each
        /// bin averages a Gaussian kernel over every pair. Needs at least two points; with fewer
        /// the pair list is empty and the divisions give NaN.
        /// </summary>
        public double[] ComputeShapeDistribution(List<Vector3d> samplepoints, int dim)
        {
            //Step 1 sample some vertices
            int svsize = samplepoints.Count;

            List<double> distanceKeeper = new List<double>();
            double avgDist = 0;
            for (int i = 0; i < svsize - 1; i++)
            {
                var v1 = samplepoints[i];
                for (int j = i + 1; j < svsize; j++)
                {
                    var v2 = samplepoints[j];
                    var dist = (v2 - v1).Length();
                    distanceKeeper.Add(dist);
                    avgDist += dist;
                }
            }

            avgDist /= distanceKeeper.Count;

            double[] shapeDistri = new double[dim];

            // Kernel width 0.02: a pair 0.1 away from a bin centre adds exp(-0.01/0.02), about
            // 0.61, and one 0.3 away adds about 0.011.
            double norVarience = 0.2 * 0.1;
            for (int i = 0; i < dim; i++)
            {
                double sValue = 0;
                // With dim = 30, bin 10 sits at 1.0, the mean distance itself.
                double dValue = 3.0 * i / dim;
                foreach (var d in distanceKeeper)
                {
                    double distance = (double)d;
                    double delta = dValue - distance / avgDist;
                    delta *= delta;
                    double xvalue = Math.Exp(-delta / norVarience);
                    sValue += xvalue;
                }
                shapeDistri[i] = sValue / distanceKeeper.Count;
            }
            return shapeDistri;
        }

        /// <summary>
        /// Same histogram as the single-set overload, built from every cross pair between the two
        /// sets, svsize × dvsize distances in all.
        /// </summary>
        public double[] ComputeShapeDistribution(List<Vector3d> samplepoints1, List<Vector3d> samplepoints2, int dim)
        {
            //Step 1 sample some vertices
            int svsize = samplepoints1.Count;
            int dvsize = samplepoints2.Count;

            List<double> distanceKeeper = new List<double>();
            double avgDist = 0;
            for (int i = 0; i < svsize; i++)
            {
                var v1 = samplepoints1[i];
                for (int j = 0; j < dvsize; j++)
                {
                    var v2 = samplepoints2[j];
                    var dist = (v2 - v1).Length();
                    distanceKeeper.Add(dist);
                    avgDist += dist;
                }
            }
            avgDist /= distanceKeeper.Count;

            double[] shapeDistri = new double[dim];

            double norVarience = 0.2 * 0.1;
            for (int i = 0; i < dim; i++)
            {
                double sValue = 0;
                double dValue = 3.0 * i / dim;
                foreach (var d in distanceKeeper)
                {
                    double distance = (double)d;
                    double delta = dValue - distance / avgDist;
                    delta *= delta;
                    double xvalue = Math.Exp(-delta / norVarience);
                    sValue += xvalue;
                }
                shapeDistri[i] = sValue / distanceKeeper.Count;
            }
            return shapeDistri;
        }


        /// <summary>
        /// Per-bin score is 1 - |a-b|/(|a|+|b|+1e-6), and the result is the root mean square of
        /// these scores. For example, a = 0.3 and b = 0.1 score 0.5, and equal bins score about 1.
        /// Uses distri1's length, so distri2 must be at least as long.
        /// </summary>
        public double ComputeSimilarity(double[] distri1, double[] distri2)
        {
            int n = distri1.Length;
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                double dist = 1.0 - ((Math.Abs(distri1[i] - distri2[i])) / (Math.Abs(distri1[i]) + Math.Abs(distri2[i]) + 0.000001));
                sum += dist * dist;
            }
            return Math.Sqrt(sum / n);
        }

        /// <summary>
        /// Plain Euclidean distance between the two vectors.
        /// </summary>
        public double ComputeDistance(double[] distri1, double[] distri2)
        {
            int n = distri1.Length;
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                double dist = Math.Abs(distri1[i] - distri2[i]);
                sum += dist * dist;
            }
            return Math.Sqrt(sum);
        }

        /// <summary>
        /// Multiplies the per-bin ratio scores together, so a single bin that is zero on one side
        /// only makes the whole result 0. Without the epsilon of ComputeSimilarity, a bin that is
        /// zero on both sides gives 0/0.
        /// </summary>
        public double ComputeSimilarity_(double[] distri1, double[] distri2)
        {
            int n = distri1.Length;
            double sum = 1;
            for (int i = 0; i < n; i++)
            {
                double dist = 1.0 - (Math.Abs(Math.Abs(distri1[i]) - Math.Abs(distri2[i]))) / (Math.Abs(distri1[i]) + Math.Abs(distri2[i]));
                sum *= dist;
            }
            return sum;
        }
        /// <summary>
        /// Uses only the first three descriptor entries. Each entry gives the relative difference r
        /// = |a-b|/(a+b), and the result is the product of (1 + r). Identical descriptors give 1,
        /// and for positive values the result lies in [1, 8). For example, 2 against 6 gives r =
        /// 0.5 and a factor of 1.5.
        /// </summary>
        public double ComputeNodesDistance(ComponentGraphNode node1, ComponentGraphNode node2)
        {
            double[] f1 = node1.descriptor;
            double[] f2 = node2.descriptor;
            double ratio0 = (Math.Abs(f1[0] - f2[0])) / (f1[0] + f2[0]);
            double ratio1 = (Math.Abs(f1[1] - f2[1])) / (f1[1] + f2[1]);
            double ratio2 = (Math.Abs(f1[2] - f2[2])) / (f1[2] + f2[2]);
            double distance = (1.0 + ratio0) * (1.0 + ratio1) * (1.0 + ratio2);
            return distance;
        }

        #endregion

        #region Tests

        /// <summary>
        /// Prints how many groups HelperFunction.division returns for the arguments 5 and 2.
        /// </summary>
        static void TESTS()
        {
            List<List<int[]>> sets = null;
            HelperFunction.division(5, 2, out sets);
            Program.OutputText("total groups = " + sets.Count, true);
        }

        /// <summary>
        /// Finds the PA in currSPA with the smallest bounding-box volume, the first one on ties,
        /// and scales its box by 1.2 along z about the box centre before redrawing.
        /// </summary>
        public void MakeBoxFatter()
        {
            if (currSPA != null)
            {
                PA highpa = null;
                double minvol = double.MaxValue;
                foreach (PA pa in currSPA.parrs)
                {
                    double vol = pa.boundingBox.GetVolume();
                    if (vol < minvol)
                    {
                        minvol = vol;
                        highpa = pa;
                    }
                }
                if (highpa != null)
                {
                    Matrix4d mat = Matrix4d.ScalingMatrix(1, 1, 1.2);
                    highpa.boundingBox.Transform(mat, highpa.boundingBox.center.pos);
                    Refresh();
                }
            }
        }

        public void Test()
        {
            SaveCurrentArrangementBoxes();
        }

        //visualize an embedded point with nicie region
        public void VisualizeEmbedding()
        {
            // Needs both currGraphs2Process and embeddingPoints. If the options dialog is
            // accepted, it permanently removes random graphs, lays an NX by NY grid over the SPA
            // embedding points and counts, per cell, the distinct graphs with a point near the
            // cell centre. The counts become the grays drawn by DrawEmbeddingRects.
            if (currGraphs2Process == null || embeddingPoints == null) return;

            VisualizationOption opt = new VisualizationOption();
            FormInput fi = new FormInput(opt);
            if (fi.ShowDialog() == DialogResult.OK)
            {                
                RandomRemoveGraphs(opt.NumGrphas2Remove);

                // The bounding rectangle is computed once and kept, so later calls reuse it after
                // graphs are removed and grids from different calls line up.
                if (!bigRectangleExist)
                {
                    double minx = double.MaxValue; double miny = double.MaxValue;
                    double maxx = double.MinValue; double maxy = double.MinValue;
                    foreach (var graph in currGraphs2Process)
                    {
                        foreach (var spa in graph.allSPAs)
                        {
                            double xvalue = spa.embeddingPoint.x;
                            double yvalue = spa.embeddingPoint.y;
                            if (xvalue < minx) minx = xvalue;
                            if (xvalue > maxx) maxx = xvalue;
                            if (yvalue < miny) miny = yvalue;
                            if (yvalue > maxy) maxy = yvalue;
                        }
                    }
                    bigRect = new RectangleF((float)minx, (float)miny, (float)(maxx - minx), (float)(maxy - miny));
                    bigRectangleExist = true;
                }
                // The grid starts 10 units left of and below the rectangle. Cells are one unit
                // wider than an even split so together they cover the whole span; for example, a
                // width of 100 with NX = 8 gives cells of 13, covering 104.
                int startx = (int)bigRect.X - 10;
                int starty = (int)bigRect.Y - 10;
                int width = (int)(bigRect.Width + bigRect.X) + 20;
                int height = (int)(bigRect.Y + bigRect.Height) + 20;

                int numx = opt.NX;
                int numy = opt.NY;
                int width2 = (int)(bigRect.Width / numx) + 1;
                int height2 = (int)(bigRect.Height / numy) + 1;

                embeddingRects = new Rectangle[numx, numy];
                Vector2d[,] cornerPoints = new Vector2d[numx, numy];
                for (int i = 0; i < numx; i++)
                {
                    int xStart = startx + i * width2;
                    for (int j = 0; j < numy; j++)
                    {
                        int yStart = starty + height2 * j;
                        embeddingRects[i, j] = new Rectangle(xStart, yStart, width2, height2);
                        // The centre uses integer halves, so a 13-wide cell has its centre 6 units
                        // from its edge.
                        cornerPoints[i, j] = new Vector2d(xStart + width2 / 2, yStart + height2 / 2);
                    }
                }

                //then for each spa point, determine if it is in embedding rects
                Set<int>[,] carryingSet = new Set<int>[numx, numy];
                for (int i = 0; i < numx; i++) for (int j = 0; j < numy; j++) carryingSet[i, j] = new Set<int>();

                // Half-size of the square window around each centre. With blendRatio 1 the window
                // is as wide as a cell; above 1 neighbouring windows overlap and a point can count
                // in several cells. For example, width2 = 13 with blendRatio 2 gives 13.
                double DIST_THRESHOLD = width2 * opt.blendRatio / 2.0;
                foreach (var graph in currGraphs2Process)
                {
                    foreach (var spa in graph.allSPAs)
                    {
                        for (int i = 0; i < numx; i++)
                        {
                            for (int j = 0; j < numy; j++)
                            {
                                var diff = cornerPoints[i, j] - spa.embeddingPoint;
                                if (Math.Abs(diff.x) < DIST_THRESHOLD && Math.Abs(diff.y) < DIST_THRESHOLD)
                                {
                                    carryingSet[i, j].Add(graph.graphIndex);
                                }
                            }
                        }
                    }
                }
                embeddingRectGrays = new double[numx, numy];
                for (int i = 0; i < numx; i++)
                {
                    for (int j = 0; j < numy; j++)
                    {
                        embeddingRectGrays[i, j] = carryingSet[i, j].Count;
                    }
                }

                // DrawEmbeddingRects shades each cell with 1 minus its value, so cells reached by
                // more graphs draw darker.
                HelperFunction.NormalizeData(embeddingRectGrays);
            }
        }

        /// <summary>
        /// Removes up to numgraphs entries at random positions and stops early once the list is
        /// empty. The post-increment makes the loop run at most numgraphs times.
        /// </summary>
        public void RandomRemoveGraphs(int numgraphs)
        {
            var ori = currGraphs2Process.Count;
            Random rd = new Random();
            int k = 0;
            while (k++ < numgraphs && currGraphs2Process.Count > 0)
            {
                int index = Math.Abs(rd.Next() % currGraphs2Process.Count);
                currGraphs2Process.RemoveAt(index);
            }
            Program.OutputText("current # of graphs = " + currGraphs2Process.Count, true);
        }

        /// <summary>
        /// Draws the grid as a screen-space overlay: pushes both matrices, sets a pixel-aligned
        /// orthographic projection, fills each cell and then outlines it, and pops both matrices at
        /// the end. Every push needs its matching pop or later frames draw with the wrong matrices.
        /// </summary>
        private void DrawEmbeddingRects()
        {
            if (embeddingRects == null) return;

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, Width, 0, Height);  //align the screen coordinates to the OpenGL Position coordinates.
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);
            Gl.glDisable(Gl.GL_CULL_FACE);
            // With depth testing off, the grid draws over the mesh whatever the depth buffer
            // holds.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);
            int width = embeddingRects.GetLength(0);
            int height = embeddingRects.GetLength(1);
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    // A value of 1 gives black and 0 gives white.
                    double gray = 1 - embeddingRectGrays[i, j];
                    var rect = embeddingRects[i, j];
                    Gl.glColor3d(gray, gray, gray);
                    Gl.glRectd(rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
                }
            }
            //[2] draw the contour of all rectangles
            Gl.glColor3ub(0, 0, 0);
            // GL_LINES takes vertices in pairs, so each rectangle emits 8 vertices for its four
            // sides.
            Gl.glBegin(Gl.GL_LINES);
            foreach (var rect in embeddingRects)
            {
                Gl.glVertex2d(rect.X, rect.Y);
                Gl.glVertex2d(rect.X, rect.Y + rect.Height);
                Gl.glVertex2d(rect.X, rect.Y + rect.Height);
                Gl.glVertex2d(rect.X + rect.Width, rect.Y + rect.Height);
                Gl.glVertex2d(rect.X + rect.Width, rect.Y + rect.Height);
                Gl.glVertex2d(rect.X + rect.Width, rect.Y);
                Gl.glVertex2d(rect.X + rect.Width, rect.Y);
                Gl.glVertex2d(rect.X, rect.Y);
            }
            Gl.glEnd();

            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Lays out one cell per matrix entry inside rect, with the first matrix index running
        /// along x. The grays come from a normalized clone, so the caller's matrix is not changed.
        /// Replaces whatever VisualizeEmbedding stored in the shared fields.
        /// </summary>
        public void VisualizeMatrix(RectangleF rect, double[,] mat)
        {
            //visualize an embedded point with nicie region
            int startx = (int)rect.X - 10;
            int starty = (int)rect.Y - 10;
            int width = (int)(rect.Width + rect.X) + 20;
            int height = (int)(rect.Y + rect.Height) + 20;

            int numx = mat.GetLength(0);
            int numy = mat.GetLength(1);
            int width2 = (int)(rect.Width / numx) + 1;
            int height2 = (int)(rect.Height / numy) + 1;

            embeddingRects = new Rectangle[numx, numy];
            for (int i = 0; i < numx; i++)
            {
                int xStart = startx + i * width2;
                for (int j = 0; j < numy; j++)
                {
                    int yStart = starty + height2 * j;
                    embeddingRects[i, j] = new Rectangle(xStart, yStart, width2, height2);
                }
            }

            embeddingRectGrays = mat.Clone() as double[,];
            HelperFunction.NormalizeData(embeddingRectGrays);
        }

        /// <summary>
        /// Shows a fixed selection of rows and columns of M1Similarity with the diagonal set to 1
        /// and the rows flipped, in a 700 by 700 area.
        /// </summary>
        public void VisualizeMatrixM1()
        {
            if (M1 == null) return;
            int[] select = new int[] { 24, 6, 35, 23, 12, 30, 41 };
            double[,] sub = HelperFunction.GetSubMatrix(M1Similarity, select);
            for (int i = 0; i < select.Length; i++) sub[i, i] = 1;
            HelperFunction.FlipMatrixRows(sub);
            VisualizeMatrix(new RectangleF(20, 20, 700, 700), sub);
        }

        /// <summary>
        /// Same layout for M2 with the diagonal set to 0. The two entries set to 0.5 are written
        /// after the flip, so their indices refer to the flipped rows.
        /// </summary>
        public void VisualizeMatrixM2()
        {
            if (M2 == null) return;
            int[] select = new int[] { 16, 30, 1, 6, 7, 14, 28 };
            double[,] sub = HelperFunction.GetSubMatrix(M2, select);
            for (int i = 0; i < select.Length; i++) sub[i, i] = 0;
            HelperFunction.FlipMatrixRows(sub);
            sub[6, 1] = sub[5, 0] = 0.5;
            VisualizeMatrix(new RectangleF(20, 20, 700, 700), sub);
        }

        /// <summary>
        /// Same layout for M3. The two entries set to 0.7 are written after the flip, so their
        /// indices refer to the flipped rows.
        /// </summary>
        public void VisualizeMatrixM3()
        {
            if (M3 == null) return;
            int[] select = new int[] { 6, 2, 10, 4, 0, 1, 5 };
            double[,] sub = HelperFunction.GetSubMatrix(M3, select);
            HelperFunction.FlipMatrixRows(sub);
            sub[2, 5] = sub[1, 4] = 0.7;
            VisualizeMatrix(new RectangleF(20, 20, 700, 700), sub);
        }

        #endregion
        #endregion
    }
}
