/*
 * These members of the partial MeshView class compare part arrangements (PA) and their groupings
 * (SPA), and draw a gray-level grid over the view. The PA distances sum node similarities into a
 * quality score and return its reciprocal, or 100 when the quality is near zero. The colored
 * variant instead maps a summed SPA similarity through a Gaussian. MRFNodeColorig flattens the
 * nodes of several PAs into one fully connected labeling problem and writes it to a binary file.
 * Shape distributions are histograms of pairwise point distances, which ComputeSimilarity and
 * ComputeDistance compare. VisualizeEmbedding and VisualizeMatrix fill the shared embeddingRects
 * and embeddingRectGrays fields, which DrawEmbeddingRects later renders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using MyGeometry;

using Tao.Platform.Windows;
using Tao.OpenGl;

using HeuristicLab.Data;
using HeuristicLab.Analysis;


namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        #region graphics

        public void MRFNodeColorig(List<PA> parrs, double[,] matNodeSimilarity, int numlables)
        {
            // The total node count over all PAs sizes every array below. Nodes get a global number
            // in the order of parrs, then by each PA's node list.
            int numAllNodes = 0;
            foreach (var pa in parrs)
            {
                numAllNodes += pa.nodes.Count;
            }

            // node to pa index
            int[] node2paIndex = new int[numAllNodes];
            
            // curPAindex is the PA position and paIndex the global node position. For example, PAs
            // with 2 and 3 nodes give node2paIndex = {0,0,1,1,1}.
            int curPAindex = 0;
            int paIndex = 0;
        
            foreach (var pa in parrs)
            {
                foreach (var node in pa.nodes)
                    node2paIndex[paIndex++] = curPAindex;
                curPAindex++;
            }


            // get all nodes
            List<ComponentGraphNode> allnodes = new List<ComponentGraphNode>();
            // allnodes[i] is the node with global number i, in the same order as node2paIndex.
            foreach (var pa in parrs)
            {
                allnodes.AddRange(pa.nodes);
            }

            // build node similarity matrix
            double[] nodeSimlMat = new double[numAllNodes * numAllNodes];
            // Builds a dense row-major N×N copy of the similarities. Lookups use each node's own
            // index into matNodeSimilarity, so that matrix is indexed by node.index and not by the
            // global order.
            for (int i = 0; i < numAllNodes; i++)
            {
                var node1 = allnodes[i];
                for (int j = 0; j < numAllNodes; j++)
                {
                    var node2 = allnodes[j];
                    nodeSimlMat[i * numAllNodes + j] = matNodeSimilarity[node1.index, node2.index];
                }
            }

            // build label cost matrix
            double[] labelcosts = new double[numlables * numAllNodes];

            // Every node gets unary cost 1.0 for every label, stored node-major: node i, label j
            // sits at i*numlables+j.
            for (int i = 0; i < numAllNodes; i++)
            {
                for (int j = 0; j < numlables; j++)
                {
                    labelcosts[i * numlables + j] = 1.0;
                }
            }

            // edges
            int totalbonds = numAllNodes * (numAllNodes - 1) / 2;
            // The graph is complete, so each unordered pair i<j is one edge, giving N(N-1)/2
            // edges. For N=4 that is 6 edges, stored as 12 ints.
            int[] edge4Graph = new int[totalbonds*2];
            
            int curEdgeLenght = 0;
            // Pairs come out in row order (0,1),(0,2),…,(1,2),…, so the endpoints of edge k are at
            // positions 2k and 2k+1.
            for (int i = 0; i < numAllNodes - 1; i++)
            {
                for (int j = i + 1; j < numAllNodes; j++)
                {
                    edge4Graph[curEdgeLenght] = i;
                    edge4Graph[curEdgeLenght+1] = j;
                    curEdgeLenght += 2;
                }
            }

            // add Pairwise Potentials
            double[] PairwisePotentials = new double[totalbonds];
            // Each edge weight is 1.0, indexed in the same edge order as edge4Graph.
            for (int i = 0; i < totalbonds; i++)
            {
                PairwisePotentials[i] = 1.0;
            }

            #region save to a binary file
            // File.Open with FileMode.Create creates the file or overwrites an existing one at
            // this fixed path.
            BinaryWriter bw = new BinaryWriter(File.Open(@"D:\Code\FastPD_DemoVersion\src\test.bin", FileMode.Create));
            List<byte> bytelist = new List<byte>();

            // The layout is three 32-bit ints (node count, edge count, label count), then label
            // costs as doubles, edge endpoints as ints, the N×N similarity matrix as doubles, edge
            // weights as doubles, and last the node-to-PA map as ints. Byte order is the platform
            // order that BitConverter uses.
            bytelist.AddRange(BitConverter.GetBytes(numAllNodes));
            bytelist.AddRange(BitConverter.GetBytes(totalbonds));
            bytelist.AddRange(BitConverter.GetBytes(numlables));

            foreach (var item in labelcosts)
            {
                double value = item;
                bytelist.AddRange(BitConverter.GetBytes(value));
            }

            foreach (var item in edge4Graph)
            {
                int index = item;
                bytelist.AddRange(BitConverter.GetBytes(index));
            }



            foreach (var item in nodeSimlMat)
            {
                double value = item;
                bytelist.AddRange(BitConverter.GetBytes(value));
            }

            foreach (var item in PairwisePotentials)
            {
                double value = item;
                bytelist.AddRange(BitConverter.GetBytes(value));
            }

            foreach (var item in node2paIndex)
            {
                int index = item;
                bytelist.AddRange(BitConverter.GetBytes(index));
            }

            // The whole buffer is written in one call, and closing the writer flushes it to disk.
            bw.Write(bytelist.ToArray());
            bw.Close();

            #endregion
        }



        /// <summary>
        /// For each node of p, averages its similarity to the nodes of q that share its colorIndex,
        /// and sums these averages into a quality. A node with no same-colored partner adds
        /// nothing. The distance is the reciprocal of the quality, so more similar arrangements
        /// come out closer. For example, averages of 0.5 and 0.25 give quality 0.75 and distance
        /// about 1.333. Swapping p and q can change the result.
        /// </summary>
        public double ComputePADistance(PA p, PA q, double[,] matNodeSimilarity)
        {
            double quality = 0;

            foreach (var pn in p.nodes)
            {
                double score = 0;
                int sameCount = 0;

                foreach (var qn in q.nodes)
                {
                    if (qn.colorIndex == pn.colorIndex)
                    {
                        score += matNodeSimilarity[pn.index, qn.index];
                        sameCount++;
                    }
                }

                if (sameCount > 0)
                {
                    quality += score /sameCount;
                }

            }

            // A quality near zero, from no shared colors or from cancelling values, returns the
            // cap 100 instead of a huge reciprocal.
            if (Math.Abs(quality) < 0.00001)
                return 100;
            
            // The tiny offset keeps the division finite when the quality is just above the
            // threshold.
            double distance = 1.0 / (quality + 0.00000001);
            return distance;
        }

        /// <summary>
        /// Compares the colored SPAs that each PA's host graph produces. Every comparable SPA pair
        /// adds its similarity plus a bonus of 0.00001 per node in the two SPAs, so larger groups
        /// weigh slightly more. The summed score s is mapped to exp(-s²/2), which lies in (0,1] and
        /// falls as |s| grows; s = 1 gives about 0.607. If either SPA list is null, or the total is
        /// near zero, the method returns 100.
        /// </summary>
        public double ComputeColoredPADistance(PA p, PA q, double[,] matSPASimilarity, int numcolors)
        {
            double maxDistance = 100;
            double constTerm = 0.00001;

            List<SPA> colorSPAs1 = p.hostgraph.GetColoredSPAs(p, numcolors);
            List<SPA> colorSPAs2 = q.hostgraph.GetColoredSPAs(q, numcolors);

            if (colorSPAs1 == null || colorSPAs2 == null)
                return maxDistance;

            double totalScore = 0.0;

            foreach (var spa1 in colorSPAs1)
            {
                double score = 0.0;
                int sameCount = 0;
                foreach (var spa2 in colorSPAs2)
                {
                    if (IsComparable(spa1, spa2))
                    {
                        // Example: SPAs of 3 and 4 nodes add 7 × 0.00001 = 0.00007 on top of their
                        // similarity.
                        int constFactor = spa1.nodes.Count + spa2.nodes.Count;
                        score += matSPASimilarity[spa1.index, spa2.index] + constFactor * constTerm;
                        sameCount++;
                    }
                }

                if (sameCount > 0)
                {
                    totalScore += score;
                }
            }

            if (Math.Abs(totalScore) < 0.00001)
                return maxDistance;


            totalScore = Math.Exp(-totalScore * totalScore/2.0);

            return totalScore;
        }

        /// <summary>
        /// Sorts each PA's nodes into kcluster buckets by colorIndex, skipping nodes with
        /// DEFAULTCOLORINDEX. For each color present in both PAs, every node takes its best
        /// similarity to the other PA's same-color bucket, and the mean over both directions is
        /// that color's score. The color scores add up to a quality, whose reciprocal is the
        /// distance, with 100 returned near zero.
        /// </summary>
        public double ComputePADistance(PA p, PA q, double[,] matNodeSimilarity, int kcluster)
        {
            double maxDistance = 100;

            // cluster the nodes in each pa
            List<ComponentGraphNode>[] p_clusters = new List<ComponentGraphNode>[kcluster];
            List<ComponentGraphNode>[] q_clusters = new List<ComponentGraphNode>[kcluster];

            for (int i = 0; i < kcluster; i++)
            {
                p_clusters[i] = new List<ComponentGraphNode>();
                q_clusters[i] = new List<ComponentGraphNode>();
            }

            foreach (var node in p.nodes)
            {
                // A non-default colorIndex must lie in [0, kcluster), or the array index throws.
                if (node.colorIndex != DEFAULTCOLORINDEX)
                    p_clusters[node.colorIndex].Add(node);
            }
            foreach (var node in q.nodes)
            {
                if (node.colorIndex != DEFAULTCOLORINDEX)
                    q_clusters[node.colorIndex].Add(node);
            }

            double quality = 0.0;

            for (int clusterID = 0; clusterID < kcluster; clusterID++)
            {
                // A color missing from either side adds nothing. This also keeps the max loops
                // below from running against an empty list, which would leave similar at
                // double.MinValue.
                if (p_clusters[clusterID].Count == 0 || q_clusters[clusterID].Count == 0)
                {
                    continue;
                }
 

                // (symmetry)
                double score = 0.0;
                int count = 0;
                // First direction: each p node takes its maximum over its row matNodeSimilarity[p,
                // q].
                foreach (var pitem in p_clusters[clusterID])
                {
                    var n1 = pitem;
                    double similar = double.MinValue;
                    foreach (var qitem in q_clusters[clusterID])
                    {
                        var n2 = qitem;
                        double val = matNodeSimilarity[n1.index, n2.index];
                        if (val > similar)
                        {
                            similar = val;
                        }
                    }
                    score += similar;
                    count++;
                }
                // Second direction: each q node takes its maximum over its column, still reading
                // the matrix as [p, q]. Example: p bucket {a}, q bucket {b, c}, with sim(a,b) =
                // 0.2 and sim(a,c) = 0.6. Then a gives 0.6, b gives 0.2 and c gives 0.6, so the
                // score is 1.4/3 ≈ 0.467.
                foreach (var qitem in q_clusters[clusterID])
                {
                    var n1 = qitem;
                    double similar = double.MinValue;
                    foreach (var pitem in p_clusters[clusterID])
                    {
                        var n2 = pitem;
                        double val = matNodeSimilarity[n2.index, n1.index];
                        if (val > similar)
                        {
                            similar = val;
                        }
                    }
                    score += similar;
                    count++;
                }

                if (count == 0)
                    throw new Exception();

                score /= count;
                quality += score;
            }

            if (Math.Abs(quality) < 0.00001)
                return maxDistance;
            // distance is the reverse of the quality
            double distance = 1.0 / (quality + 0.00000001);
            return distance;
        }

        /// <summary>
        /// Rewrites the matrix in place: it is normalized by HelperFunction.NormalizeData, then
        /// every entry goes through GetConvolveScore. The caller's distance values are gone after
        /// the call.
        /// </summary>
        public void ConvertDistanceMat2Similarity(double[,] matDist)
        {
            HelperFunction.NormalizeData(matDist);

            int numRow = matDist.GetLength(0);
            int numCol = matDist.GetLength(1);

            for (int i = 0; i < numRow; i++)
            {
                for (int j = 0; j < numCol; j++)
                {
                    double dist = matDist[i, j];
                    matDist[i, j] = GetConvolveScore(dist);
                }
            }
        }

        /// <summary>
        /// Reduces each SPA to the colorIndex of the first node of each of its PAs, in PA order, so
        /// every PA needs at least one node. The pair is comparable only if the distinct shared
        /// colors number as many as spa1 has PAs, and the two lists match position by position. An
        /// spa1 with a repeated color therefore never passes. {1,2} against {2,1} passes the set
        /// test but fails the ordered one.
        /// </summary>
        public bool IsComparable(SPA spa1, SPA spa2)
        {
            // color index has to be the same!!
            List<int> colorlist1 = new List<int>();
            List<int> colorlist2 = new List<int>();

            foreach (PA pa in spa1.parrs)
            {
                colorlist1.Add(pa.nodes[0].colorIndex);
            }

            foreach (PA pa in spa2.parrs)
            {
                colorlist2.Add(pa.nodes[0].colorIndex);
            }

            if (colorlist1.Intersect(colorlist2).Count() != spa1.parrs.Count)
                return false;

            for (int i = 0; i < colorlist1.Count; i++)
            {
                if (colorlist1[i] != colorlist2[i])
                    return false;
            }


            return true;
        }
   
        /// <summary>
        /// Returns true when some non-Symmetry edge of a node in pa1 ends at a node of pa2. PAs
        /// linked only by symmetry edges count as unconnected. Contains scans pa2's list, so the
        /// cost grows with the edges of pa1 times the nodes of pa2.
        /// </summary>
        public bool IsConnected(PA pa1, PA pa2)
        {
            foreach (var node in pa1.nodes)
            {
                foreach (var edge in node.edges)
                {
                    if (edge.type != ComponentEdgeType.Symmetry)
                    {
                        // The edge may list this node as start or as end, so coNode is whichever
                        // endpoint is the other one.
                        var coNode = edge.start == node ? edge.end : edge.start;
                        if (pa2.nodes.Contains(coNode))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the same non-symmetry adjacency test as the PA overload, on plain node lists.
        /// </summary>
        public bool IsConnected(List<ComponentGraphNode> nodes1, List<ComponentGraphNode> nodes2)
        {
            foreach (var node in nodes1)
            {
                foreach (var edge in node.edges)
                {
                    if (edge.type != ComponentEdgeType.Symmetry)
                    {
                        var coNode = edge.start == node ? edge.end : edge.start;
                        if (nodes2.Contains(coNode))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the symmetric difference of the two lists: all items of both, minus every value
        /// they share. The pair is rejected only if ground_touching is in it, meaning exactly one
        /// side has it. Both sides having it, or neither, counts as compatible.
        /// </summary>
        public bool IsFunctionalCompatible(List<Functionality> funcs1, List<Functionality> funcs2)
        {
            var intersection = funcs1.Intersect(funcs2);

            var diffset = new List<Functionality>();
            diffset.AddRange(funcs1);
            diffset.AddRange(funcs2);

            foreach (var func in intersection)
            {
                // RemoveAll drops every copy of a shared value, including repeats within one list.
                diffset.RemoveAll(item => item == func);
            }

            if (diffset.Contains(Functionality.ground_touching))
                return false;

            return true;
        }


        public int[] DefaultCorrespondence(int K)
        {
            // Returns the identity mapping; K = 3 gives {0,1,2}.
            int[] corr = new int[K];
            for (int i = 0; i < K; i++)
                corr[i] = i;

            return corr;
        }


        // p -> q [], q-> p []
        public int[] InverseCorrespodence(int[] corr)
        {
            // For each target i, finds the first j with corr[j] == i and sets invCorr[i] = j. For
            // example, {2,0,1} inverts to {1,2,0}. A target no j maps to stays 0, and the search
            // takes K² steps.
            int K = corr.Length;
            int[] invCorr = new int[K];

            for (int i = 0; i < K; i++)
            {
                for (int j = 0; j < K; j++)
                {
                    if (corr[j] == i)
                    {
                        invCorr[i] = j;
                        break;
                    }
                }
            }
            return invCorr;
        }

        #region tools

        private static void ExecuteCommand(string exefile, string argument)
        {
            // Starts exefile with argument through the shell, with no window, and blocks the
            // calling thread until the process exits.
            ProcessStartInfo startinfo = new ProcessStartInfo(exefile, argument);

            startinfo.CreateNoWindow = true;
            startinfo.UseShellExecute = true;
            Process p = Process.Start(startinfo);
            p.WaitForExit();
            int ExitCode = p.ExitCode;
            p.Close();
        }

        // compute the shape disribution of one mesh
        public double[] ComputeShapeDistribution(List<Vector3d> samplepoints, int dim)
        {
            // Collects the distances of all unordered point pairs, n(n-1)/2 values, and their
            // mean. Dividing by the mean makes the histogram independent of the model's scale.
            int numSamplep = samplepoints.Count;

            List<double> distList = new List<double>();

            double avgDist = 0.0;
            for (int i = 0; i < numSamplep - 1; i++)
            {
                Vector3d p1 = samplepoints[i];
                for (int j = i + 1; j < numSamplep; j++)
                {
                    Vector3d p2 = samplepoints[j];
                    double dist = (p2 - p1).Length();
                    distList.Add(dist);
                    avgDist += dist;
                }
            }
            avgDist /= distList.Count;

            double[] distri = new double[dim];

            double sigma = 0.020000000000000004;
            // Each of the dim bins sits at r = 3k/dim, covering normalized distances from 0 to
            // just under 3. Every distance adds a Gaussian weight exp(-(r - d/avg)²/sigma), and
            // each bin is averaged over the pairs. With dim = 30, bin 10 is at r = 1.0, so a pair
            // at exactly the mean distance adds 1 to it.
            for (int k = 0; k < dim; k++)
            {
                double sum = 0.0;

                double r = 3.0 * k / dim;
                foreach (var item in distList)
                {
                    double distance = item;
                    double diff = r - distance / avgDist;
                    diff *= diff;
                    double calDist = Math.Exp(-diff / sigma);
                    sum += calDist;
                }

                distri[k] = sum / distList.Count;
            }

            return distri;
        }

        // compute the shape disribution of two meshes
        public double[] ComputeShapeDistribution(List<Vector3d> samplepoints1, List<Vector3d> samplepoints2, int dim)
        {
            // Builds the same histogram as the one-set overload, but over all n1·n2 cross pairs
            // between the two sets, normalized by the mean of those distances.
            int numSamplep1 = samplepoints1.Count;
            int numSamplep2 = samplepoints2.Count;

            List<double> distList = new List<double>();

            double avgDist = 0.0;
            for (int i = 0; i < numSamplep1; i++)
            {
                Vector3d p1 = samplepoints1[i];
                for (int j = 0; j < numSamplep2; j++)
                {
                    Vector3d p2 = samplepoints2[j];
                    double dist = (p2 - p1).Length();
                    distList.Add(dist);
                    avgDist += dist;
                }
            }
            avgDist /= distList.Count;

            double[] distri = new double[dim];

            double sigma = 0.020000000000000004;
            for (int k = 0; k < dim; k++)
            {
                double sum = 0.0;

                double r = 3.0 * k / dim;
                foreach (var item in distList)
                {
                    double distance = item;
                    double diff = r - distance / avgDist;
                    diff *= diff;
                    double calDist = Math.Exp(-diff / sigma);
                    sum += calDist;
                }

                distri[k] = sum / distList.Count;
            }

            return distri;
        }



        public double ComputeSimilarity(double[] distri1, double[] distri2)
        {
            // Per bin, takes 1 minus the relative difference |a-b|/(|a|+|b|+1e-6), which is 1 for
            // equal bins and near 0 when only one is nonzero. The result is the root-mean-square
            // of these values. Bins 0.2 and 0.6 give 1 - 0.4/0.8 = 0.5, which adds 0.25 before
            // averaging. The loop length comes from distri1.
            int dim = distri1.Length;
            double sim = 0;

            for (int i = 0; i < dim; i++)
            {
                double diff = 1.0 - Math.Abs(distri1[i] - distri2[i]) / (Math.Abs(distri1[i]) + Math.Abs(distri2[i]) + 0.000001);
                sim += (diff * diff);
            }

            return Math.Sqrt(sim / dim);
        }

        public double ComputeDistance(double[] distri1, double[] distri2)
        {
            // Plain Euclidean distance between the two vectors, over distri1's length.
            int dim = distri1.Length;
            double dist = 0;

            for (int i = 0; i < dim; i++)
            {
                double diff = Math.Abs(distri1[i] - distri2[i]);

                dist += diff * diff;
            }


            return Math.Sqrt(dist);
        }

        public double ComputeSimilarity_(double[] distri1, double[] distri2)
        {
            // Multiplies the per-bin values 1 - relative difference, with no epsilon. Any bin
            // where one value is zero and the other is not makes the product 0.
            int dim = distri1.Length;
            double sim = 1.0;

            for (int i = 0; i < dim; i++)
            {
                double diff = 1.0 - Math.Abs(Math.Abs(distri1[i]) - Math.Abs(distri2[i])) / (Math.Abs(distri1[i]) + Math.Abs(distri2[i]));
                sim *= diff;
            }

            return sim;
        }

        // compute the distance beteen two nodes
        public double ComputeNodesDistance(ComponentGraphNode node1, ComponentGraphNode node2)
        {
            // Uses the first three descriptor entries. For non-negative entries each relative
            // difference |a-b|/(a+b) lies in [0,1]. The product (1+d1)(1+d2)(1+d3) is then 1 for
            // identical nodes and at most 8. Entries 2 and 6 give 0.5, a factor of 1.5.
            double[] descriptor1 = node1.descriptor;
            double[] descriptor2 = node2.descriptor;

            double diff1 = Math.Abs(descriptor1[0] - descriptor2[0]) / (descriptor1[0] + descriptor2[0]);
            double diff2 = Math.Abs(descriptor1[1] - descriptor2[1]) / (descriptor1[1] + descriptor2[1]);
            double diff3 = Math.Abs(descriptor1[2] - descriptor2[2]) / (descriptor1[2] + descriptor2[2]);

            double dist = (1 + diff1) * (1 + diff2) * (1 + diff3);

            return dist;
        }

        #endregion


        // tests
        static void TESTS()
        {
            // Calls HelperFunction.division(5, 2) and prints how many groups it returns.
            List<List<int[]>> outresult = null;
            HelperFunction.division(5, 2, out outresult);
            Program.OutputText("total groups = " + outresult.Count, true);
        }

        public void MakeBoxFatter()
        {
            // In the current SPA, picks the PA with the smallest bounding-box volume, the first
            // one on ties. Its box is scaled by 1.2 along z about its center, then the view
            // redraws. Nothing changes if there is no current SPA or it has no PAs.
            if (currSPA != null)
            {
                PA bestPA = null;
                double minVol = double.MaxValue;
                foreach (var pa in currSPA.parrs)
                {
                    double vol = pa.boundingBox.GetVolume();
                    if (vol < minVol)
                    {
                        minVol = vol;
                        bestPA = pa;
                    }
                }
                if (bestPA != null)
                { 
                    // change the height
                    Matrix4d mat = Matrix4d.ScalingMatrix(1.0, 1.0, 1.2);
                    bestPA.boundingBox.Transform(mat, bestPA.boundingBox.center.pos);
                    this.Refresh();
                }
            }

        }


        public void Test()
        {
            // constrained deformation
            if (selectedMeshComponents != null)
            {
                // Uses the first selected component, so the list must not be empty. The height
                // target lies 1.5 times as far above bottomPoint as the proxy center: with
                // bottomPoint.y = 0 and a center at 0.4, it is 0.6.
                MeshComponent compo = selectedMeshComponents[0];
                double height = 1.5 * (compo.proxy.center.pos.y - bottomPoint.y) + bottomPoint.y;
                List<ErgonomicConstraint> constraints = new List<ErgonomicConstraint>();

                ErgonomicConstraint constraint = new ErgonomicConstraint(compo, null, ErgonomicConstraintType.Height,
                    height);
                // sign and refvector are out values filled by findBoxAlignedAxis for the x
                // direction. They are reused for both constraints, which each copy them right
                // away.
                int sign = 0;
                Vector3d refvector;
                constraint.refidnex = findBoxAlignedAxis(compo.proxy, new Vector3d(1, 0, 0), out sign, out refvector);
                constraint.sign = sign;
                constraint.refvector = refvector;
                constraints.Add(constraint);

                ErgonomicConstraint constraint1 = new ErgonomicConstraint(compo, null, ErgonomicConstraintType.Width, 0.5);
                constraint1.refidnex = findBoxAlignedAxis(compo.proxy, new Vector3d(1, 0, 0), out sign, out refvector);
                constraint1.sign = sign;
                constraint1.refvector = refvector;
                constraints.Add(constraint1);

                // Both constraints, height and a width of 0.5, are applied in one deformation
                // before the redraw.
                DeformObjectWithConstraints(constraints);

                Refresh();
            }
        }


        public void VisualizeEmbedding()
        {

            // Once the user confirms the options, removes some graphs at random. It then shades
            // each cell of an NX×NY grid by how many distinct graphs have an SPA embedding point
            // near the cell center. The results land in embeddingRects and embeddingRectGrays for
            // DrawEmbeddingRects.
            if (currGraphs2Process == null || embeddingPoints == null)
                return;

            VisualizationOption option = new VisualizationOption();
            FormInput fi = new FormInput(option);
            if (fi.ShowDialog() == DialogResult.OK)
            {
                RandomRemoveGraphs(option.NumGrphas2Remove);
                // bounding box of the embedding
                if (bigRectangleExist == false)
                {
                    // The bounding rectangle of all embedding points is computed once and cached
                    // in bigRect. Later calls reuse it, even after graphs have been removed.
                    double minx = double.MaxValue;
                    double miny = double.MaxValue;
                    double maxx = double.MinValue;
                    double maxy = double.MinValue;
                    foreach (var g in currGraphs2Process)
                    {
                        foreach (var s in g.allSPAs)
                        {
                            double x = s.embeddingPoint.x;
                            double y = s.embeddingPoint.y;
                            if (x < minx)
                                minx = x;
                            if (x > maxx)
                                maxx = x;
                            if (y < miny)
                                miny = y;
                            if (y > maxy)
                                maxy = y;
                        }
                    }
                    bigRect = new RectangleF((float)minx, (float)miny, (float)(maxx - minx), (float)(maxy - miny));
                    bigRectangleExist = true;
                }
    

                // The grid origin sits 10 units left of and below the embedding rectangle.
                int autoMinx = (int)bigRect.X - 10;
                int autoMiny = (int)bigRect.Y - 10;
                int autoMaxx = (int)(bigRect.Width + bigRect.X) + 20;
                int autoMaxy = (int)(bigRect.Y + bigRect.Height) + 20;
                int XCount = option.NX;
                int YCount = option.NY;

                // Cell size is the span divided by the count, truncated, plus 1. A width of 95
                // with NX = 10 gives 10-unit cells.
                int xdelta = (int)(bigRect.Width / XCount) + 1;
                int ydelta = (int)(bigRect.Height / YCount) + 1;

                embeddingRects = new Rectangle[XCount, YCount];
                
                Vector2d[,] rectCenter = new Vector2d[XCount, YCount];

                for (int i = 0; i < XCount; i++)
                {
                    int xbase = autoMinx + i * xdelta;

                    for (int j = 0; j < YCount; j++)
                    {
                        int ybase = autoMiny + ydelta * j;
                        embeddingRects[i, j] = new Rectangle(xbase, ybase, xdelta, ydelta);
                        rectCenter[i, j] = new Vector2d(xbase + xdelta/2 , ybase + ydelta/2);
                    }
                }

                // Each cell keeps a set of graph indices, so a graph with many SPAs near one cell
                // counts once.
                Set<int>[,] containSet = new Set<int>[XCount, YCount];
                for (int i = 0; i < XCount; i++)
                {
                    for (int j = 0; j < YCount; j++)
                    {
                        containSet[i, j] = new Set<int>();
                    }
                }

                // A point belongs to a cell when it lies inside a square of half-width range
                // around the cell center. The x-based range is used for y too. With xdelta 10 and
                // blendRatio 1, range is 5, exactly half a cell; larger ratios let neighboring
                // cells share points.
                double range = xdelta * option.blendRatio/2;

                foreach (var g in currGraphs2Process)
                {
                    foreach (var s in g.allSPAs)
                    {
                        for (int i = 0; i < XCount; i++)
                        {
                            for (int j = 0; j < YCount; j++)
                            {
                                Vector2d diff = rectCenter[i, j] - s.embeddingPoint;
                                if (Math.Abs(diff.x) < range && Math.Abs(diff.y) < range)
                                {
                                    containSet[i, j].Add(g.graphIndex);
                                }
                            }
                        }
                    }
                }

                embeddingRectGrays = new double[XCount, YCount];
                for (int i = 0; i < XCount; i++)
                {
                    for (int j = 0; j < YCount; j++)
                    {
                        embeddingRectGrays[i, j] = containSet[i, j].Count;
                    }
                }

                // The counts are normalized by HelperFunction.NormalizeData before drawing.
                HelperFunction.NormalizeData(embeddingRectGrays);
            }
        }

        // visualize Matrix
        public void VisualizeMatrix(RectangleF rect, double[,] mat)
        {
            // Lays out one rectangle per matrix entry, starting 10 units before rect's corner;
            // entry [i,j] is column i, row j. The grays are a normalized copy, so mat itself is
            // left as it is.
            int autoMinx = (int)rect.X - 10;
            int autoMiny = (int)rect.Y - 10;
            int autoMaxx = (int)(rect.Width + rect.X) + 20;
            int autoMaxy = (int)(rect.Y + rect.Height) + 20;

            int XCount = mat.GetLength(0);
            int YCount = mat.GetLength(1);
            int deltax = (int)(rect.Width / XCount) + 1;
            int deltay = (int)(rect.Height / YCount) + 1;

            embeddingRects = new Rectangle[XCount, YCount];


            for (int i = 0; i < XCount; i++)
            {
                int base_x = autoMinx + i * deltax;

                for (int j = 0; j < YCount; j++)
                {
                    int base_y = autoMiny + deltay * j;
                    embeddingRects[i, j] = new Rectangle(base_x, base_y, deltax, deltay);
                }
            }


            embeddingRectGrays = mat.Clone() as double[,];
            HelperFunction.NormalizeData(embeddingRectGrays);
        }


        public void VisualizeMatrixM1()
        {
            if (M1 == null)
                return;

            // Shows a fixed set of rows and columns of M1Similarity with the diagonal set to 1,
            // rows flipped by HelperFunction.FlipMatrixRows, in a 700×700 area.
            int[] selectedNum = new int[] { 24, 6, 35, 23, 12, 30, 41 };

            double[,] tmpMat = HelperFunction.GetSubMatrix(M1Similarity, selectedNum);

            // reset the diagonal
            for (int i = 0; i < selectedNum.Length; i++)
                tmpMat[i, i] = 1.0;

            HelperFunction.FlipMatrixRows(tmpMat);

            VisualizeMatrix(new RectangleF(20, 20, 700, 700), tmpMat);
        }

        public void VisualizeMatrixM2()
        {
            if (M2 == null)
                return;
            // Same display for M2, but the diagonal is set to 0, and after the flip two entries
            // are set to 0.5 by hand.
            int[] selectedNum = new int[] { 16, 30, 1, 6, 7, 14, 28 };

            double[,] tmpMat = HelperFunction.GetSubMatrix(M2, selectedNum);

            for (int i = 0; i < selectedNum.Length; i++)
                tmpMat[i, i] = 0.0;

            HelperFunction.FlipMatrixRows(tmpMat);
            tmpMat[5, 0] = tmpMat[6, 1] = 0.5;

            VisualizeMatrix(new RectangleF(20, 20, 700, 700), tmpMat);
        }

        public void VisualizeMatrixM3()
        {
            if (M3 == null)
                return;
            // Same display for M3, with the diagonal kept as it is; after the flip two entries are
            // set to 0.7.
            int[] selectedNum = new int[] { 6, 2, 10, 4, 0, 1, 5 };

            double[,] tmpMat = HelperFunction.GetSubMatrix(M3, selectedNum);

            HelperFunction.FlipMatrixRows(tmpMat);
            tmpMat[1, 4] = tmpMat[2, 5] = 0.7;
            VisualizeMatrix(new RectangleF(20, 20, 700, 700), tmpMat);
        }


        // random remove graph ...
        public void RandomRemoveGraphs(int numgraphs)
        {
            // Removes up to numgraphs graphs at random positions, stopping early once the list is
            // empty. ran.Next() % Count gives an index in [0, Count).
            int oldcount = currGraphs2Process.Count;
            Random ran = new Random();
            
            int count = 0;
            while (count++ < numgraphs && currGraphs2Process.Count > 0)
            {
                int index = ran.Next() % currGraphs2Process.Count;
                currGraphs2Process.RemoveAt(index);
            }
            
            Program.OutputText("current # of graphs = " + currGraphs2Process.Count, true);
        }

        private void DrawEmbeddingRects()
        {
            // Draws the grid in window pixel coordinates. Both matrices are pushed and replaced,
            // then popped at the end, so the 3D camera is unchanged. Lighting stays disabled
            // afterwards, while culling and depth testing are turned back on.
            if (embeddingRects == null)
                return;

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            // gluOrtho2D with the control's size puts y = 0 at the bottom, so row j = 0 of the
            // grid draws lowest.
            Glu.gluOrtho2D(0, Width, 0, Height);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            // draw
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            int XCount = embeddingRects.GetLength(0);
            int YCount = embeddingRects.GetLength(1);

            for (int i = 0; i < XCount; i++)
            {
                for (int j = 0; j < YCount; j++)
                {
                    // Higher normalized values draw darker. embeddingRectGrays must have the same
                    // dimensions as embeddingRects; the visualize methods set both together.
                    double color = 1 - embeddingRectGrays[i, j];
                    Rectangle rect = embeddingRects[i, j];

                    Gl.glColor3d(color, color, color);
                    Gl.glRectd(rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
                }
            }

            // draw wireframe
            Gl.glColor3ub(0, 0, 0);
            Gl.glBegin(Gl.GL_LINES);

            // GL_LINES takes vertices in pairs, so each rectangle is sent as four segments, eight
            // vertices in all.
            foreach (Rectangle rect in embeddingRects)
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

            //restore
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }
        #endregion
    }
}
