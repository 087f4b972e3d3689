/*
 * Compares part arrangements and turns the results into matrices, colours, cluster ids and solver
 * input for the MeshView view. An SPA holds an ordered list of PAs, and each PA holds
 * component-graph nodes with bounding boxes. Two SPAs are compared either by their stored
 * descriptors or by corner-to-corner distances between consecutive PA boxes, tried over several
 * orderings. Match values are spread into node-by-node matrices with FillMatrixEntry, which
 * descends through kid SPAs until it reaches single-node PAs. The remaining helpers colour and
 * label nodes, score PA pairs by colour group, write an MRF problem to a binary file, and build
 * and compare distance histograms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using HeuristicLab.Analysis;
using HeuristicLab.Data;
using System.Diagnostics;
using Tao.OpenGl;
using Accord.Statistics.Analysis;
using MyGeometry;
using MRF;
using System.Windows.Forms;

namespace SmartArrangement
{
    partial class MeshView
    {
        /// <summary>
        /// Matches two SPAs by their stored idescriptor arrays alone, with node order fixed. The
        /// result is the Euclidean distance from ComputeDistance, or double.MaxValue when the
        /// functionality filter rejects the pair.
        /// </summary>
        public double MatchSPAs(SPA p1, SPA p2, bool userFuncFilter)
        {
            int numNodes = p1.parrs.Count;
            int[] _defaultCorr = DefaultCorrespondence(numNodes);

            double minCost = double.MaxValue;

            bool flag = true;
            // With the filter on, the SPAs as a whole must pass IsFunctionalCompatible, and so
            // must each PA paired by position. This reads p2.parrs at every index of p1.parrs, so
            // p2 needs at least as many PAs.
            if (userFuncFilter)
            {
                if (!IsFunctionalCompatible(p1.functionalities, p2.functionalities))
                    return double.MaxValue;

                for (int i = 0; i < numNodes; ++i)
                {
                    PA _p1 = p1.parrs[i];
                    PA _p2 = p2.parrs[i];

                    if (!IsFunctionalCompatible(_p1.functionalities, _p2.functionalities))
                    {
                        flag = false;
                        break;
                    }
                }
            }

            if (!flag)
                return double.MaxValue;

            double[] descriptor1 = p1.idescriptor;
            double[] descriptor2 = p2.idescriptor;

            // ComputeDistance walks the length of descriptor1, so descriptor2 must be at least
            // that long.
            double cost = ComputeDistance(descriptor1, descriptor2);
            if (cost < minCost)
            {
                minCost = cost;
            }

            return minCost;
        }

        /// <summary>
        /// Tries orderings of p1's PAs against p2's fixed order and returns the lowest cost found.
        /// _perm receives the ordering that produced it, where perm[i] is the p1 PA paired with
        /// p2's i-th PA. If every ordering is filtered out, the result is double.MaxValue and _perm
        /// stays the identity.
        /// </summary>
        public double MatchSPAs(SPA p1, SPA p2, bool userFuncFilter, out int[] _perm)
        {
            int numNodes = p1.parrs.Count;
            int[] _defaultCorr = DefaultCorrespondence(numNodes);

            // _perm starts as the identity so the out value is set even when no ordering passes
            // the filter.
            _perm = _defaultCorr;

            List<int[]> indpermutation = new List<int[]>();
            // indpermutation is filled with the orderings to try, and the loop treats each entry
            // as a mapping from p2 positions to p1 indices.
            HelperFunction.permutation(_defaultCorr,0,indpermutation);

            double minCost = double.MaxValue;
            foreach (int[] perm in indpermutation)
            {
                bool flag = true;
                if (userFuncFilter)
                {
                    // This test uses neither perm nor any value that changes between orderings,
                    // so its result is the same on every pass.
                    if (!IsFunctionalCompatible(p1.functionalities, p2.functionalities))
                    return double.MaxValue;

                    for (int i = 0; i < numNodes; ++i)
                    {
                        // A single pair of positions failing the functionality test rejects the
                        // whole ordering, and the loop moves on to the next one.
                        PA _p1 = p1.parrs[perm[i]];
                        PA _p2 = p2.parrs[i];

                        if (!IsFunctionalCompatible(_p1.functionalities, _p2.functionalities))
                        {
                            flag = false;
                            break;
                        }
                    }
                }
                if (!flag) continue;

                List<double> dist1 = new List<double>();
                List<double> dist2 = new List<double>();                
                // Only consecutive PAs are compared, pair i with i+1, so n PAs give n-1 pairs. If
                // every box has m corner points, each pair adds m*m distances; with m corner
                // points and 3 PAs, each list gets 2*m*m entries.
                for (int i = 0; i < numNodes - 1; ++i)
                {
                    PA _p1 = p1.parrs[perm[i]];
                    PA _p2 = p2.parrs[i];

                    PA _p3 = p1.parrs[perm[i + 1]];
                    PA _p4 = p2.parrs[i + 1];

                    foreach (Point3 p in _p1.boundingBox.points3)
                        foreach (Point3 q in _p3.boundingBox.points3)
                        {
                            Vector3d diff = q.pos - p.pos;
                            double _dist = diff.Length();
                            dist1.Add(_dist);
                        }

                    foreach (Point3 p in _p2.boundingBox.points3)
                        foreach (Point3 q in _p4.boundingBox.points3)
                        {
                            Vector3d diff = q.pos - p.pos;
                            double _dist = diff.Length();
                            dist2.Add(_dist);
                        }
                }

                // The two lists are compared entry by entry, so the cost is meaningful only when
                // the matching box pairs in p1 and p2 yield lists of the same length and order.
                double[] distance1 = dist1.ToArray();
                double[] distance2 = dist2.ToArray();

                double vol1 = HelperFunction.NormalizeData(distance1);
                double vol2 = HelperFunction.NormalizeData(distance2);
                

                double volratio = Math.Abs(vol1 - vol2) / Math.Abs(vol1 + vol2);
                
                // The cost is the Euclidean distance between the two corner-distance lists. A
                // strictly smaller cost replaces the best one, so ties keep the earlier ordering.
                double cost = ComputeDistance(distance1, distance2);
              
                if (cost < minCost)
                {
                    _perm = perm;
                    minCost = cost;
                }
                

                // When useBestCorrespondence is false, only the first ordering is scored.
                if (!useBestCorrespondence)
                    break;
            }
           
            return minCost;
        }
        /// <summary>
        /// Takes a snapshot before the arrangement is changed. It keeps finalConsistentArrangements
        /// in tmpConsistentArrangements and each node's colorIndex in oldColorIndex, so
        /// AssignRecordedBestArrangement can restore them later.
        /// </summary>
        public void MakeRecordofBestArrangements()
        {
            // With no graphs loaded, nothing is recorded and tmpConsistentArrangements keeps its
            // previous value.
            if (currGraphs2Process == null) return;
            tmpConsistentArrangements = finalConsistentArrangements;

            int numClasses = currGraphs2Process.Count;
            foreach (ComponentGraph graph in currGraphs2Process)
            {
                foreach (ComponentGraphNode node in graph.nodes)
                    node.oldColorIndex = node.colorIndex;
            }
        }
        /// <summary>
        /// Restores what MakeRecordofBestArrangements saved. Each node's colour goes back through
        /// AssignColor2Node, so the leaves, reference nodes and meshes are recoloured too, not just
        /// the index.
        /// </summary>
        public void AssignRecordedBestArrangement()
        {
            if (currGraphs2Process == null) return;
            finalConsistentArrangements = tmpConsistentArrangements;

            int numClasses = currGraphs2Process.Count;
            foreach (ComponentGraph graph in currGraphs2Process)
            {
                foreach (ComponentGraphNode node in graph.nodes)
                    AssignColor2Node(node, node.oldColorIndex);
            }
        }

        /// <summary>
        /// A match score is good when it is positive and below the descriptor distance threshold
        /// </summary>
        /// <param name="score"></param>
        /// <returns></returns>
        public bool IsAGoodSPAMatchScore(double score)
        {
            // Both bounds are strict, so a score of exactly 0 or exactly the threshold counts as a
            // bad match.
            return score > 0 && score < opt.DescriptorDistanceThreshold;
        }
        /// <summary>
        /// Gaussian kernel of a distance
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double GetConvolveScore(double s)
        {
            // Gives 1 at s = 0 and falls off with distance. For example, when s*s equals 2*Sigma2
            // the score is e^-1, about 0.368.
            return Math.Exp(-s * s / (2 * opt.Sigma2));
        }
        /// <summary>
        /// Writes one matrix row per text line, with entries separated by spaces and a trailing
        /// space before each line break.
        /// </summary>
        public void SaveMatrix2File(double[,] mat, String file)
        {
            StreamWriter writer = new StreamWriter(file);
            int numRow = mat.GetLength(0);
            int numCol = mat.GetLength(1);
            for (int i = 0; i < numRow; ++i)
            {
                for (int j = 0; j < numCol; ++j)
                {
                    writer.Write(mat[i, j] + " ");
                }
                writer.WriteLine();
            }
            writer.Close();
        }
        public void PrintMatrix(double[,] mat)
        {
            int numRow = mat.GetLength(0);
            int numCol = mat.GetLength(1);
            // Prints a header with the matrix size, then each row on one line with every entry
            // rounded to two decimals.
            Program.OutputText("---------------------------------mat[" + numRow + ", " + numCol + "]---------------------"
                , true);
            for (int i = 0; i < numRow; ++i)
            {
                for (int j = 0; j < numCol; ++j)
                {
                    Program.OutputText(mat[i, j].ToString("#0.00") + " ", false);
                }
                Program.OutputText("", true);
            }
        }
        /// <summary>
        /// Select a density-biasing SPA for rendering
        /// </summary>
        /// <param name="spas"></param>
        public void FindSPASpaceCentriod(List<SPA> spas)
        {
            // Each SPA's density is the number of SPAs from other host graphs whose embedding
            // point lies inside a square of half-width windowSize around its own. Both axis
            // offsets must be strictly smaller than windowSize.
            int windowSize = this.opt.DensityWindowSize;

            int maxDensity = 0;
            SPA centerSPA = null;
            foreach (SPA spa in spas)
            {
                Vector2d embed1 = spa.embeddingPoint;
                int density = 0;
                foreach (SPA spa2 in spas)
                {
                    if (spa2 != spa && spa2.hostgraph != spa.hostgraph)
                    {
                        Vector2d embed2 = spa2.embeddingPoint;
                        Vector2d diff = embed2 - embed1;

                        if (Math.Abs(diff.x) < windowSize &&
                            Math.Abs(diff.y) < windowSize)
                            ++density;
                    }
                }
                // The first SPA with the strictly highest density wins. If every density is 0,
                // centerSPA stays null and the view is not changed.
                if (density > maxDensity)
                {
                    maxDensity = density;
                    centerSPA = spa;
                }
            }
            if (centerSPA != null)
            {
                Program.OutputText("spa space center = " + centerSPA.hostgraph.objfilename, true);
                Program.OutputText("- density = " + maxDensity, true);
                // The winning SPA's host graph becomes the displayed graph, and Refresh redraws
                // it.
                this.currentComponentGraph = centerSPA.hostgraph;
                this.Refresh();
            }
        }
        /// <summary>
        /// Uses parrs[0] as the anchor and adds parrValues[i]*weight between it and each later PA.
        /// parrValues[0] is never read, and parrs must not be empty.
        /// </summary>
        public void DistributeScore(List<PA> parrs, List<double> parrValues, double weight, double[,] mat)
        {
            int numPA = parrs.Count;

            PA pa1 = parrs[0];
            for (int i = 1; i < numPA; ++i)
            {
                PA pa2 = parrs[i];
                double value = parrValues[i] * weight;
                FillMatrixEntry(pa1, pa2, value, mat);
            }
        }
        /// <summary>
        /// Adds val symmetrically into mat between the nodes of two PAs. When one side is a single
        /// node, val is split over the other side's nodes by volume share. Otherwise the work is
        /// pushed down to the best matching pair of kid SPAs.
        /// </summary>
        public void FillMatrixEntry(PA pa1, PA pa2, double val, double[,] mat)
        {
            // If pa2 has a single node, that node becomes the source and pa1's nodes receive the
            // shares. If only pa1 is single, the roles are reversed. If both are single, pa1 is
            // treated as the receiving side and ComputeVolumeRatios returns [1], so the full val
            // is added in both directions.
            if (pa1.nodes.Count == 1 || pa2.nodes.Count == 1)
            {
                PA pa = pa2;
                int from = pa1.nodes[0].index;
                if (pa2.nodes.Count == 1)
                {
                    pa = pa1;
                    from = pa2.nodes[0].index;
                }

                double[] volRatios = ComputeVolumeRatios(pa);
                int j = 0;
                foreach (ComponentGraphNode node in pa.nodes)
                {
                    // The shares sum to 1 when the volume sum is usable, so the row total added
                    // equals val. For example, val 0.6 with ratios 2/3 and 1/3 adds 0.4 and 0.2.
                    double value = val * volRatios[j++];
                    mat[from, node.index] += value;
                    mat[node.index, from] += value;          
                }
            }
            else
            {
                double minVal = double.MaxValue;
                SPA spa1 = null;
                SPA spa2 = null;
                // Looks for the kid-SPA pair with the smallest strictly positive entry in M1. Zero
                // and negative entries are ignored, so if no pair has a positive entry, nothing is
                // added.
                foreach (SPA spa in pa1.kidSPAs)
                {
                    foreach (SPA spa_ in pa2.kidSPAs)
                    {
                        double iVal = M1[spa.index, spa_.index];
                        if (minVal > iVal && iVal > 0)
                        {
                            spa1 = spa;
                            spa2 = spa_;
                            minVal = iVal;
                        }
                    }
                }

                // Recurses over the two SPAs' PAs by position, with val split evenly. For example,
                // val 0.9 over 3 PAs passes 0.3 to each pair. The recursion stops at single-node
                // PAs, and spa2 must have at least as many PAs as spa1.
                if (spa1 != null && spa2 != null)
                {
                    int sizeParr1 = spa1.parrs.Count;
                    for (int i = 0; i < sizeParr1; ++i)
                        FillMatrixEntry(spa1.parrs[i], spa2.parrs[i], val / sizeParr1, mat);
                }                
            }
        }
        //Functions
        public double[] ComputeVolumeRatios(PA parr)
        {
            int numNodes = parr.nodes.Count;
            // Zero or one node returns the single weight [1].
            if (numNodes < 2) return new double[1] { 1 };

            double[] volRatios = new double[numNodes];
            double parrVol = parr.boundingBox.GetVolume();
            
            double sum_of_volume = 0;
            for(int i = 0; i < numNodes; ++i)
            {
                List<PolyProxy> boxes = new List<PolyProxy>();
                for (int j = 0; j < numNodes; ++j)
                {
                    if (j != i)
                        boxes.Add(parr.nodes[j].boundingBox);
                }
                
                double _nodeVol = HelperFunction.FindBoundingBox(boxes).GetVolume();
                volRatios[i] = 1.0 - _nodeVol / parrVol;
                sum_of_volume += volRatios[i];
            }
            // When every node's removal leaves the full box (sum near 0), each weight becomes 1
            // instead of being normalised. The weights then sum to the node count, not to 1.
            if (Math.Abs(sum_of_volume) < 1E-12)
            {
                Program.OutputText("error might happen: sum_of_volume close to 0!!!!!", true);
                for (int i = 0; i < numNodes; ++i)
                    volRatios[i] = 1;
            }
            else
                for (int i = 0; i < numNodes; ++i)
                    volRatios[i] /= sum_of_volume;
            
            return volRatios;
        }
        /// <summary>
        /// Weights each node by its own box volume divided by the sum of all node volumes. For
        /// example, volumes 2 and 6 give 0.25 and 0.75. It throws if the volume sum is below 1e-6.
        /// </summary>
        public double[] ComputeVolumeRatios2(PA parr)
        {
            int numNodes = parr.nodes.Count;
            if (numNodes < 2) return new double[1] { 1 };

            double[] volRatios = new double[numNodes];
            double sumVol = 0;
            for (int i = 0; i < numNodes; ++i)
            {
                double _nodeVol = parr.nodes[i].boundingBox.GetVolume();
                volRatios[i] = _nodeVol;
                sumVol += _nodeVol;
            }
            if (Math.Abs(sumVol) < 1e-6)
                throw (new ArgumentException("volume sum = 0!"));
           
            for (int i = 0; i < numNodes; ++i)
                volRatios[i] /= sumVol;

            return volRatios;
        }

        /// <summary>
        /// Assign color index 
        /// </summary>
        /// <param name="node"></param>
        /// <param name="colorIndex"></param>
        /// <returns></returns>
        public bool AssignColor2Node(ComponentGraphNode node, int colorIndex)
        {
            // colorIndex must be a valid index into colorMall.
            Color color = colorMall[colorIndex];
            node.colorIndex = colorIndex;
            node.color = color;
            bool nodesAssigned = false;
            // Three cases, checked in order. A node with kids colours all of its leaves and their
            // meshes. Otherwise a node with a reference node colours and tags that reference node.
            // Otherwise the node's own mesh is coloured and the node is tagged.
            if (node.kids != null)
            {
                List<ComponentGraphNode> leafNodes = node.GetLeafNodes();
                foreach (ComponentGraphNode leaf in leafNodes)
                {
                    leaf.cuboidMeshComponent.color = color;
                    leaf.colorIndex = colorIndex;
                    leaf.color = color;
                    nodesAssigned = true;
                }
            }
            else if (node.referencenode != null)
            {
                node.referencenode.color = color;
                node.referencenode.colorIndex = colorIndex;
                node.referencenode.tag = true;
                nodesAssigned = true;
            }
            else
            {
                node.cuboidMeshComponent.color = color;
                node.tag = true;
                nodesAssigned = true;
            }

            // The result is false only when the node has kids but GetLeafNodes returns no leaves.
            return nodesAssigned;
        }

        /// <summary>
        /// Assign ClassId to the node
        /// </summary>
        /// <param name="node"></param>
        /// <param name="classId"></param>
        public void AssignClassId2Node(ComponentGraphNode node, int classId)
        {
            // Writes the same cluster id to the node, to its reference node if it has one, and to
            // every leaf that GetLeafNodes returns.
            node.clusterId = classId;
            if (node.referencenode != null)
                node.referencenode.clusterId = classId;

            List<ComponentGraphNode> leafNodes = node.GetLeafNodes();
            foreach (ComponentGraphNode leaf in leafNodes)
            {
                leaf.clusterId = classId;
            }
        }

        /// <summary>
        /// Compute MRF cost of a labeling (from FastPD library)
        /// </summary>
        /// <param name="labels"></param>
        /// <param name="labelCost"></param>
        /// <param name="labelDist"></param>
        /// <param name="pairs"></param>
        /// <param name="npairs"></param>
        /// <param name="numlabels"></param>
        /// <param name="numnodes"></param>
        /// <returns></returns>
        public double ComputeMRFCost(int[] labels, double[] labelCost, double[] labelDist, int[] pairs, int npairs, int numlabels, int numnodes)
        {
            // Adds up the total energy of a labelling. Unary costs come from labelCost at index
            // node*numlabels+label; for example, with 3 labels, node 2 with label 1 reads entry 7.
            double ecost = 0.0;
            int i;
            //Node cost
            for (i = 0; i < numnodes; i++)// i-th node
            {
                int l = labels[i];//i-th node's label
                ecost += labelCost[i * numlabels + l];
            }
            //Pair cost
            int ii = 0;
            int j = 0;
            // pairs is a flat array holding two node indices per edge, so edge ii is stored at
            // positions 2*ii and 2*ii+1. Its cost is labelDist[l1*numlabels+l2].
            while (ii < npairs)
            {
                int l1 = labels[pairs[j]];
                int l2 = labels[pairs[j + 1]];
                double lc = labelDist[l1 * numlabels + l2];
                ecost += lc;
                ii++;
                j = j + 2;
            }
            return ecost;
        }

        /// <summary>
        /// Labeling nodes: save the label costs, node pairs, node similarities, edge weights and
        /// the initial labeling to a binary file for an external MRF solver
        /// </summary>
        /// <param name="parrs"></param>
        /// <param name="matNodeSimilarity"></param>
        /// <param name="numlables"></param>
        public void MRFNodeColorig(List<PA> parrs, double[,] matNodeSimilarity, int numlables)
        {
            // K: number of labels = #parrs
            // W: number of nodes
            int numNodes = 0;
            // Nodes are numbered by walking the PAs in order and each PA's nodes in order. The
            // same order fills nodeLabeling and the nodes list, so position i refers to the same
            // node in both.
            foreach (PA p in parrs)
                numNodes += p.nodes.Count;

            int NUMNODES = numNodes;
            // nodeLabeling[i]: i-th node's label
            int[] nodeLabeling = new int[NUMNODES];

            int colorIndex = 0, nodeIdx = 0;
            // The starting label of every node is the index of its PA, so numlables must be larger
            // than parrs.Count-1.
            foreach (PA pa in parrs)
            {
                foreach (ComponentGraphNode node in pa.nodes)
                    nodeLabeling[nodeIdx++] = colorIndex;
                colorIndex++;
            }          

            List<ComponentGraphNode> nodes = new List<ComponentGraphNode>();
            foreach (PA pa in parrs)
                nodes.AddRange(pa.nodes);

            //NUMLABELS = cluster number
            int NUMLABELS = numlables;

            //1. Label cost table
            //DataCost(label) = 1.0
            //size = numNodes * NUMLABEL
            double[] labelCost = new double[NUMLABELS * NUMNODES];
            // Every unary cost is 1, so the labelling is driven only by the pairwise terms.
            for (int i = 0; i < NUMNODES; ++i)
                for (int k = 0; k < NUMLABELS; ++k)
                    labelCost[i * NUMLABELS + k] = 1;

            //2. Pairwise potential: node similarity
            double[] nodeSim = new double[NUMNODES * NUMNODES];
            for (int i = 0; i < NUMNODES; ++i)
            {
                ComponentGraphNode node1 = nodes[i];
                for (int j = 0; j < NUMNODES; ++j)
                {
                    ComponentGraphNode node2 = nodes[j];
                    // The similarity table is indexed by solver node position, and each value is
                    // looked up through node.index in matNodeSimilarity.
                    nodeSim[i * NUMNODES + j] = matNodeSimilarity[node1.index, node2.index];
                }
            }

            //#edges
            int NEDGES = NUMNODES*(NUMNODES-1)/2;
            //pairs            
            int[] pairs = new int[NEDGES*2];
            int z1=0;
            for (int i=0;i<NUMNODES-1;++i)
                for (int j=i+1;j<NUMNODES;++j)
                {
                    pairs[z1] = i; pairs[z1 + 1] = j;
                    z1 += 2;
                }

            double[] weights = new double[NEDGES];
            for (int i=0;i<NEDGES;++i)
                weights[i] = 1;

            //3. Save to file
            string fileName = "test.bin";
            string trailname = @"D:\Code\FastPD_DemoVersion\src\" + fileName;
            // The output goes to a fixed path, and File.Open with FileMode.Create replaces any
            // existing file.
            BinaryWriter w = new BinaryWriter(File.Open(trailname, FileMode.Create));
            List<byte> buf = new List<byte>();
            // The layout is three int32 counts (nodes, edges, labels), then the unary doubles, the
            // pair ints, the NUMNODES*NUMNODES similarity doubles, the edge weight doubles and the
            // starting label ints. BitConverter uses the machine's byte order.
            buf.AddRange(BitConverter.GetBytes(NUMNODES));
            buf.AddRange(BitConverter.GetBytes(NEDGES));
            buf.AddRange(BitConverter.GetBytes(NUMLABELS));            
            
            foreach (double v in labelCost)
            {
                double val = (double)v;
                buf.AddRange(BitConverter.GetBytes(val));
            }
            foreach (int v in pairs)
                buf.AddRange(BitConverter.GetBytes(v));

            foreach (double v in nodeSim)
            {
                double val = (double)v;
                buf.AddRange(BitConverter.GetBytes(val));
            }
            foreach (double v in weights)
            {
                double w1 = (double)v;
                buf.AddRange(BitConverter.GetBytes(w1));
            }
            foreach (int v in nodeLabeling)
                buf.AddRange(BitConverter.GetBytes(v));

            w.Write(buf.ToArray());
            w.Close();
        }

        /// <summary>
        /// Kernel function for compute distance between two alignments
        /// </summary>
        /// <param name="p"></param>
        /// <param name="q"></param>
        /// <param name="matNodeSimilarity"></param>
        /// <returns></returns>
        public double ComputePADistance(PA p, PA q, double[,] matNodeSimilarity)
        {
            double dist = 0;
            //Forall nodes in each alignment, find the best distance to its counterpart
            foreach (ComponentGraphNode node1 in p.nodes)
            {
                double minDist = 0;
                int ct = 0;
                foreach (ComponentGraphNode node2 in q.nodes)
                {
                    if (node2.colorIndex == node1.colorIndex)
                    {
                        minDist += matNodeSimilarity[node1.index, node2.index];
                        ++ct;
                    }
                }
                if (ct > 0)
                    dist += minDist / ct;
            }

            // A total near 0 (no shared colours, or zero similarities) returns the fixed value
            // 100.
            if (Math.Abs(dist) < 1E-5)
                return 100;

            dist = 1.0 / (dist + 1e-8);
            return dist;
        }

        /// <summary>
        /// Compares the coloured sub-SPAs of two PAs, as returned by each host graph's
        /// GetColoredSPAs. Either list being null returns 100.
        /// </summary>
        public double ComputeColoredPADistance(PA p, PA q, double[,] matSPASimilarity, int numcolors)
        {
            double maxDist = 100;
            double tolerance = 1e-5;

            List<SPA> spas1 = p.hostgraph.GetColoredSPAs(p, numcolors);
            List<SPA> spas2 = q.hostgraph.GetColoredSPAs(q, numcolors);

            if (spas1 == null || spas2 == null) return maxDist;

            double dist = 0;
            foreach (SPA spa1 in spas1)
            {
                double minDist = 0;
                int nn = 0;
                foreach (SPA spa2 in spas2)
                {
                    if (IsComparable(spa1, spa2))
                    {
                        int size = spa1.nodes.Count + spa2.nodes.Count;

                        // Each comparable pair adds its similarity plus 1e-5 per node in both
                        // SPAs, so larger sub-graphs score a little higher.
                        minDist += matSPASimilarity[spa1.index, spa2.index]+size*tolerance;//Add tolerance to prefer big sub-graphs
                        ++nn;
                    }
                }
                if (nn > 0)
                    dist += minDist;
            }

            if (Math.Abs(dist) < 1e-5)
                return maxDist;

            // The summed value goes through exp(-dist^2/2), which falls as the sum grows. For
            // example, a sum of 1 gives about 0.607. A sum near 0 returns 100 instead.
            dist = Math.Exp(-dist * dist / (2));
            return dist;
        }
        //For SCGC kernel
        public double ComputePADistance(PA p, PA q, double[,] matNodeSimilarity, int kcluster)
        {

            double maxDist = 100;
            //K groups per PA
            List<ComponentGraphNode>[] list1 = new List<ComponentGraphNode>[kcluster];
            List<ComponentGraphNode>[] list2 = new List<ComponentGraphNode>[kcluster];

            for (int i = 0; i < kcluster; ++i)
            {
                list1[i] = new List<ComponentGraphNode>();
                list2[i] = new List<ComponentGraphNode>();
            }

            foreach (ComponentGraphNode node in p.nodes)
            {
                if (node.colorIndex != DEFAULTCOLORINDEX)
                    list1[node.colorIndex].Add(node);
            }
            foreach (ComponentGraphNode node in q.nodes)
            {
                if (node.colorIndex != DEFAULTCOLORINDEX)
                    list2[node.colorIndex].Add(node);
            }

            double dist = 0;
            //Forall nodes in each alignment, find the best distance to its counterpart
            for (int c = 0; c < kcluster; ++c)
            {
                // Only colours present in both PAs contribute. Colours missing from either side
                // are skipped.
                if (list1[c].Count == 0 || list2[c].Count == 0) continue;

                double tdist = 0;
                int ct = 0;
                // For each node on one side, takes its highest similarity to any node of the same
                // colour on the other side. This is done in both directions, and the values are
                // averaged over all the nodes of that colour on both sides.
                foreach (ComponentGraphNode node1 in list1[c])
                {
                    double minDist = double.MinValue;
                    foreach (ComponentGraphNode node2 in list2[c])
                    {
                        {
                            double val = matNodeSimilarity[node1.index, node2.index];
                            if (val > minDist)
                                minDist = val;
                        }
                    }
                    tdist += minDist;
                    ct++;
                }

                foreach (ComponentGraphNode node2 in list2[c])
                {
                    double minDist = double.MinValue;
                    foreach (ComponentGraphNode node1 in list1[c])
                    {
                        {
                            double val = matNodeSimilarity[node1.index, node2.index];
                            if (val > minDist)
                                minDist = val;
                        }
                    }
                    tdist += minDist;
                    ct++;
                }

                if (ct == 0)
                    throw (new System.Exception());

                tdist /= (ct);
                dist += tdist;
            }

            // The per-colour averages are summed, and the result is the reciprocal of that sum, so
            // higher similarity gives a smaller value. A sum near 0 returns 100.
            if (Math.Abs(dist) < 1E-5)
                return maxDist;

            dist = 1.0 / (dist + 1e-8);
            return dist;
        }

        public void ConvertDistanceMat2Similarity(double[,] matDist)
        {
            // Works in place. After HelperFunction.NormalizeData has processed the matrix, each
            // entry is replaced by its Gaussian score from GetConvolveScore.
            HelperFunction.NormalizeData(matDist);
            int numRows = matDist.GetLength(0);
            int numCols = matDist.GetLength(1);
            for (int i = 0; i < numRows; ++i)
            {
                for (int j = 0; j < numCols; ++j)
                {
                    double d = matDist[i, j];
                    matDist[i, j] = GetConvolveScore(d);
                }
            }
        }
        /// <summary>
        /// Two SPAs are comparable when the colorIndex of the first node of each PA gives the same
        /// sequence in the same order, with spa2 allowed extra entries at the end. For example,
        /// [1,2] against [1,2,3] is true, and [2,1] against [1,2] is false.
        /// </summary>
        public bool IsComparable(SPA spa1, SPA spa2)
        {
            List<int> indices1 = new List<int>();
            List<int> indices2 = new List<int>();
            foreach (PA p1 in spa1.parrs)
                indices1.Add(p1.nodes[0].colorIndex);

            foreach (PA p2 in spa2.parrs)
                indices2.Add(p2.nodes[0].colorIndex);

            // Intersect yields distinct values, so a colour repeated within spa1 makes the count
            // fall short and the pair is rejected. Passing this check also means spa2 has at least
            // as many entries as the loop below reads.
            int n = indices1.Intersect(indices2).Count();
            if (n != spa1.parrs.Count) return false;
            int size = indices1.Count;
            for (int i = 0; i < size; ++i)
            {
                if (indices1[i] != indices2[i]) return false;
            }
            return true;                
        }

        /// <summary>
        /// Returns true as soon as any non-branch edge joins a node of pa1 to a node of pa2. Branch
        /// edges never count.
        /// </summary>
        public bool IsConnected(PA pa1, PA pa2)
        {
            foreach (ComponentGraphNode node1 in pa1.nodes)
            {
                foreach (ComponentGraphEdge e in node1.edges)
                {
                    if (e.type != EDGE_TYPE.EDGE_BRANCH)
                    {
                        ComponentGraphNode node2 = (e.start == node1) ? e.end : e.start;
                        if (pa2.nodes.Contains(node2))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as the PA overload, applied to plain node lists.
        /// </summary>
        public bool IsConnected(List<ComponentGraphNode> nodes1, List<ComponentGraphNode> nodes2)
        {
            foreach (ComponentGraphNode node1 in nodes1)
            {
                foreach (ComponentGraphEdge e in node1.edges)
                {
                    if (e.type != EDGE_TYPE.EDGE_BRANCH)
                    {
                        ComponentGraphNode node2 = (e.start == node1) ? e.end : e.start;
                        if (nodes2.Contains(node2))
                            return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Functionality requirements
        /// </summary>
        /// <param name="funcs1"></param>
        /// <param name="funcs2"></param>
        /// <returns></returns>
        public bool IsFunctionalCompatible(List<Functionality> funcs1, List<Functionality> funcs2)
        {
            IEnumerable<Functionality> commons = funcs1.Intersect(funcs2);
            List<Functionality> dif = new List<Functionality>();
            dif.AddRange(funcs1);
            dif.AddRange(funcs2);
            foreach (Functionality func in commons)
                dif.RemoveAll(func1 => func1 == func);

            if (dif.Contains(Functionality.ground_touching)) return false;
     
            return true;
        }

        /// <summary>
        /// Returns the identity mapping 0..K-1.
        /// </summary>
        public int[] DefaultCorrespondence(int K)
        {
            int[] corr = new int[K];
            for (int i = 0; i < K; ++i)
                corr[i] = i;

            return corr;
        }

        /// <summary>
        /// Builds the inverse mapping, so that icorr[corr[j]] = j. For example, [2,0,1] gives
        /// [1,2,0]. A value missing from corr leaves its entry at 0.
        /// </summary>
        public int[] InverseCorrespodence(int[] corr)
        {
            int len = corr.Length;
            int[] icorr = new int[len];
            for (int i = 0; i < len; ++i)
            {
                for (int j = 0; j < len; ++j)
                {
                    if (corr[j] == i)
                    {
                        icorr[i] = j;
                        break;
                    }
                }
            }
            return icorr;
        }

        /// <summary>
        /// Starts the program with no window and blocks the caller until it exits.
        /// </summary>
        private static void ExecuteCommand(string exefile, string argument)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(exefile, argument);
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = true;
            Process proc = System.Diagnostics.Process.Start(startInfo);
            proc.WaitForExit();
            int exitCode = proc.ExitCode;
            proc.Close();
        }
        /// <summary>
        /// Builds a smoothed histogram of pairwise point distances. There are n(n-1)/2 distances,
        /// each divided by their mean, so the histogram does not depend on scale.
        /// </summary>
        public double[] ComputeShapeDistribution(List<Vector3d> samplepoints, int dim)
        {
            int numpoints = samplepoints.Count;
            List<double> dist = new List<double>();
            double sum = 0.0;
            for (int i = 0; i < numpoints - 1; ++i)
            {
                Vector3d p = samplepoints[i];

                for (int j = i + 1; j < numpoints; ++j)
                {
                    Vector3d q = samplepoints[j];
                    double _dist = (q - p).Length();
                    dist.Add(_dist);
                    sum += _dist;
                }
            }
            // With fewer than two points there are no distances, and the divisions give NaN.
            sum /= dist.Count;

            double[] distri = new double[dim];
            double sigma2 = 0.2 * 0.2 / 2;
            
            for (int i = 0; i < dim; ++i)
            {
                double val = 0;
                // Bin i is centred at 3*i/dim mean distances, so the bins cover 0 up to just below
                // 3. For example, dim = 30 gives centres 0, 0.1, …, 2.9.
                double normi = 3.0 * i / dim;
                foreach (double d in dist)
                {
                    double normj = d / sum;

                    double normdiff = (normi - normj);
                    normdiff *= normdiff;
                    
                    // Each distance adds exp(-diff^2/0.02) to each bin, and each bin is then
                    // divided by the number of distances.
                    double distVal = Math.Exp(-normdiff / sigma2);
                    val += distVal;
                }
                distri[i] = val / dist.Count;
            }
            return distri;
        }
        /// <summary>
        /// Same histogram as the single-set version, but built from all n1*n2 distances between the
        /// two point sets. Empty sets give NaN.
        /// </summary>
        public double[] ComputeShapeDistribution(List<Vector3d> samplepoints1, List<Vector3d> samplepoints2, int dim)
        {
            int numpoints1 = samplepoints1.Count;
            int numpoints2 = samplepoints2.Count;
            List<double> dist = new List<double>();
            double sum = 0.0;
            for (int i = 0; i < numpoints1; ++i)
            {
                Vector3d p = samplepoints1[i];

                for (int j = 0; j < numpoints2; ++j)
                {
                    Vector3d q = samplepoints2[j];
                    double _dist = (q - p).Length();
                    dist.Add(_dist);
                    sum += _dist;
                }
            }
            sum /= dist.Count;

            double[] distri = new double[dim];
            double sigma2 = 0.2 * 0.2 / 2;

            for (int i = 0; i < dim; ++i)
            {
                double val = 0;
                double normi = 3.0 * i / dim;
                foreach (double d in dist)
                {
                    double normj = d / sum;

                    double normdiff = (normi - normj);
                    normdiff *= normdiff;

                    double distVal = Math.Exp(-normdiff / sigma2);
                    val += distVal;
                }
                distri[i] = val / dist.Count;
            }
            return distri;
        }

        public double ComputeSimilarity(double[] distri1, double[] distri2)
        {
            int size = distri1.Length;
            
            double maxSim = 0;
            
            double sim = 0;            
            for (int i = 0; i < size; ++i)
            {
                // Each bin's score is 1 minus its relative difference. For example, 0.3 against
                // 0.1 gives 1 - 0.2/0.4 = 0.5. The 1e-6 keeps two zero bins from dividing by zero
                // and makes them score 1. The result is the root mean square of the bin scores.
                double _sim = 1 - Math.Abs(distri1[i] - distri2[i]) / (Math.Abs(distri1[i]) + Math.Abs(distri2[i]) + 1E-6);
                sim += _sim * _sim;
            }
          
            return Math.Sqrt(sim / size);
        }

        public double ComputeDistance(double[] distri1, double[] distri2)
        {
         
            // This is the Euclidean distance over the length of distri1, so distri2 must be at
            // least as long.
            int size = distri1.Length;
            double sum = 0;
            for (int i = 0; i < size; ++i)
            {
                double diff = Math.Abs(distri1[i] - distri2[i]);
                sum += diff * diff;
            }
            return Math.Sqrt(sum);
        }
        
        /// <summary>
        /// Multiplies together each entry's 1-minus-relative-difference. A single pair of opposite
        /// entries drives the product to 0, and two zero entries give 0/0, which is NaN.
        /// </summary>
        public double ComputeSimilarity_(double[] distri1, double[] distri2)
        {
            int size = distri1.Length;
            double sim = 1;
            
            for (int i = 0; i < size; ++i)
            {
                double _sim = 1 - Math.Abs(Math.Abs(distri1[i]) - Math.Abs(distri2[i])) / (Math.Abs(distri1[i]) + Math.Abs(distri2[i]));
                sim *= _sim;
            }

            return sim;
        }

        /// <summary>
        /// Distance for area/volume-similar measurement between two nodes
        /// </summary>
        /// <param name="node1"></param>
        /// <param name="node2"></param>
        /// <returns></returns>
        public double ComputeNodesDistance(ComponentGraphNode node1, ComponentGraphNode node2)
        {
            double[] descriptor1 = node1.descriptor;
            double[] descriptor2 = node2.descriptor;
            // The first three descriptor entries are compared by relative difference, and the
            // result is the product of (1+d) over the three. Equal entries give 1. For example,
            // widths 2 and 6 (d = 0.5) with the other two entries equal give 1.5.
            double _dif_w = Math.Abs(descriptor1[0] - descriptor2[0]) / (descriptor1[0] + descriptor2[0]);

            double _dif_h = Math.Abs(descriptor1[1] - descriptor2[1]) / (descriptor1[1] + descriptor2[1]);

            double _dif_l = Math.Abs(descriptor1[2] - descriptor2[2]) / (descriptor1[2] + descriptor2[2]);

            double dif_diagonal = (1 + _dif_w) * (1 + _dif_h) * (1 + _dif_l);

            return dif_diagonal;
            
        }
        
        //---Test
        private static void TESTS()
        {
            List<List<int[]>> sets = null;
            // Calls HelperFunction.division with 5 and 2, then prints how many groups came back in
            // sets.
            HelperFunction.division(5, 2, out sets);

            Program.OutputText("total groups = " + sets.Count, true);
        }

        /// <summary>
        /// Finds the PA in the current SPA with the smallest box volume (the first one on a tie)
        /// and stretches its box by 20% along the third axis about the box centre, then redraws.
        /// </summary>
        public void MakeBoxFatter()
        {
            if (currSPA != null)
            {
                PA minVolPA = null;
                double minValume = double.MaxValue;
                foreach (PA p in currSPA.parrs)
                {
                    double v = p.boundingBox.GetVolume();
                    if (v < minValume)
                    {
                        minValume = v;
                        minVolPA = p;
                    }
                }
                if (minVolPA != null)
                {
                    Matrix4d m = Matrix4d.ScalingMatrix(1,1,1.2);
                    minVolPA.boundingBox.Transform(m, minVolPA.boundingBox.center.pos);
                    this.Refresh();
                }
            }
            

        }
        /// <summary>
        /// Saves the boxes of the current arrangement.
        /// </summary>
        public void Test()
        {
            SaveCurrentArrangementBoxes();
        }
    }
}
