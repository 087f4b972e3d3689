/*
 * Measures how stable pattern extraction is when graph nodes are randomly split, lays spatial part
 * arrangements out in 2D, and finds a pattern in one new graph by matching it against colored
 * arrangements from graphs already processed. EvaluateRobustness2Segmentation_RandomSplit
 * preprocesses a class of graphs and runs ExtractPattern on them. It then repeatedly clones the
 * graphs, splits nodes through RandomSplitGraphs and SplitGraph, and compares each new
 * meanConsistentArrangement with the first one. EmbedGraphs and EmbedMatrix fill embeddingPoints
 * in the same order as the global SPA indices. FindPattern reads currGraphs2Process and finalPAs,
 * so an earlier run must have set both. DistributeScore and DistributeColorScore recurse through
 * matching kid SPAs to spread one score over individual nodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tao.Platform.Windows;
using Tao.OpenGl;
using System.Windows.Forms;
using System.Drawing;
using MyGeometry;
using Emgu.CV.Structure;
using Jitter.LinearMath;
using Jitter.Dynamics;
using Jitter.Collision;
using Jitter.Collision.Shapes;
using Jitter.Dynamics.Constraints;
using Point = MyGeometry.Point3;
using MRFWrapper;
using Point2D = System.Drawing.Point;
using Accord.Statistics.Models.Markov.Learning;
using Accord.Statistics.Distributions.Multivariate;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using HeuristicLab.Analysis;
using HeuristicLab.Data;
namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Runs ExtractPattern once on the class's graphs as a baseline, then ten times on
        /// perturbed clones, recording each trial's ComputeMatchingError against the baseline and
        /// appending those errors to a per-class text file.
        /// </summary>
        public void EvaluateRobustness2Segmentation_RandomSplit(ClassName classname, int kclusters, int kconfig)
        {
            //store all component graphs that belong to the same class
            List<ComponentGraph> graphs = new List<ComponentGraph>();
            // Graph class names are compared as exact lowercase strings, so a graph only joins
            // when its classname equals the enum name lowercased.
            var clsName = classname.ToString().ToLower();
            foreach (var graph in spatialgraphs)
            {
                if (graph.classname == clsName)
                    graphs.Add(graph);
            }
            // Drops graphs from the end until at most NumModels2Test remain, keeping spatialgraphs
            // order; for example 12 matching graphs with NumModels2Test of 5 keep the first five,
            // while zero or less keeps all.
            if (opt.NumModels2Test > 0)//which means no insufficient number of models
            {
                while (graphs.Count > opt.NumModels2Test)
                    graphs.RemoveAt(graphs.Count - 1);
            }

            // The preprocessing runs in this order, and colors are reset both before and after
            // SimplifyGraphs so every node leaves it with DEFAULTCOLORINDEX before meshes, group
            // info and pattern extraction.
            GetCuboidComponents(graphs);
            ResetAllNodeColors(graphs);
            SimplifyGraphs(graphs);
            ResetAllNodeColors(graphs);
            LoadOriginalMeshComponents(graphs);
            LoadComponentGroupInfo();

            //extract the pattern of the graphs using  function
            ExtractPattern(graphs);

            // The baseline arrangement is held here, before any perturbation, as the reference
            // that every trial below is compared against.
            var D2ArrangementBeforePerturb = this.meanConsistentArrangement;
            // Both result lists are recreated so they hold only this evaluation's trial
            // arrangements and errors.
            meanConsistentArrangementList = new List<List<PolyProxy>>();
            consistentErrors = new List<double>();
            List<double> errors = new List<double>();
            // Each trial clones the unsplit graphs afresh, so splits never accumulate across
            // trials; the graphs in the outer list are never passed to RandomSplitGraphs.
            for (int k = 0; k < 10; k++)//test for robustness
            {
                //create a new set new graphs
                List<ComponentGraph> clones = new List<ComponentGraph>();
                foreach (var graph in graphs)
                    clones.Add(graph.Clone() as ComponentGraph);
                // SplitGraph walks node.adjnodes and edges, so adjacency is built on every clone
                // before any split.
                foreach (var cg in clones)
                    cg.BuildAdjacency();
                RandomSplitGraphs(clones);

                ExtractPattern(clones);
                var D2Arrangement = this.meanConsistentArrangement;
                meanConsistentArrangementList.Add(D2Arrangement);
                var error = ComputeMatchingError(D2ArrangementBeforePerturb, D2Arrangement);
                consistentErrors.Add(error);
                Program.OutputText("#  --------------------------------   iteration " + k + ":  error = " + error + "----------------------------", true);
                errors.Add(error);
            }
            #region output to file
            // The path is relative under res and the writer appends, so repeated runs add one
            // error per line instead of overwriting; the directory has to exist.
            var filename = ".\\res\\" + this.opt.ClassName.ToString().ToLower() + "_random_split.txt";
            StreamWriter sw = new StreamWriter(filename, true);
            foreach (var err in errors)
                sw.WriteLine(err.ToString());
            sw.Close();
            Program.OutputText("writed to file " + filename, true);
            #endregion
            // Requires at least one graph of the class, since graphs[0] is read here.
            if (!this.opt.VisualizeEmbeddingOnly)
                this.currentComponentGraph = graphs[0];
            currGraphs2Process = graphs;


        }
        /// <summary>
        /// Picks (int)(0.7 * count) distinct graphs by reservoir sampling and splits one uniformly
        /// chosen node in each; the cast truncates, so 10 graphs give 7 splits and 3 graphs give 2.
        /// </summary>
        public void RandomSplitGraphs(List<ComponentGraph> graphs)
        {
            int num = graphs.Count;
            int [] idx = new int[num];
            for (int i = 0; i < num; i++)
                idx[i] = i ;
            var selectedgIndexes = HelperFunction.ReservoirSampling(idx, (int)(num * 0.7));
            Random rnd = new Random();
            foreach (var index in selectedgIndexes)
            {
                var g = graphs[index];
                //select one random node
                int nodecount = g.nodes.Count;
                // Next(nodecount) yields an index in [0, nodecount), so every node of the graph is
                // equally likely.
                var randnodeid = rnd.Next(nodecount);
                //perform a split
                SplitGraph(g, g.nodes[randnodeid]);
            }
        }

        /// <summary>
        /// Replaces node with the two halves of its bounding box cut along the longest direction,
        /// reconnects each former neighbour to the half or halves it lies on, and joins the halves
        /// with one edge.
        /// </summary>
        public void SplitGraph(ComponentGraph g, ComponentGraphNode node)
        {
            // The neighbour list and box are read before the node is removed from g; the loop
            // below walks this list to reconnect the halves.
            var theAdjacentNodesOfNode = node.adjnodes;
            var boundingbox = node.boundingBox;
            var longestEdge = boundingbox.GetLongestDirection();
            var centerOfNode = boundingbox.center.pos;
            var halvesOfNode = boundingbox.Split(longestEdge);
            // Both halves share the original's kids and cuboid mesh, are flagged as split, get the
            // default color and keep referencenode pointing back at the node they came from.
            var nodeSmall = new ComponentGraphNode(0);
            nodeSmall.boundingBox = halvesOfNode[0];
            var nodeBig = new ComponentGraphNode(0);
            nodeBig.boundingBox = halvesOfNode[1];
            nodeSmall.issplitted = nodeBig.issplitted = true;
            nodeSmall.kids = node.kids;
            nodeBig.kids = node.kids;
            nodeSmall.cuboidMeshComponent = node.cuboidMeshComponent;
            nodeBig.cuboidMeshComponent = node.cuboidMeshComponent;
            nodeSmall.hostgraph = nodeBig.hostgraph = g;
            nodeSmall.colorIndex = nodeBig.colorIndex = DEFAULTCOLORINDEX;
            nodeSmall.referencenode = nodeBig.referencenode = node;
            //determine which part the small is
            var dirSmall = halvesOfNode[0].center.pos - centerOfNode;
            if (dirSmall.Dot(longestEdge) > 0)
            {
                var tmp = nodeSmall;
                nodeSmall = nodeBig;
                nodeBig = tmp;
            }

            this.RemoveNode(node, g);
            // Despite the name, this counts the former neighbours, not the kids.
            int kidsSize = theAdjacentNodesOfNode.Count;
            for (int i = 0; i < kidsSize; i++)
            {
                var adjnode = theAdjacentNodesOfNode[i];
                var adjbbox = adjnode.boundingBox;

                //establish relationship
                //determine which part they belong to
                var dir = adjbbox.points3[0].pos - centerOfNode;
                // A corner exactly on the cutting plane has sign 0; a product with it is never
                // negative, and if the first corner gives 0 the neighbour stays linked to both
                // halves.
                var flag = Math.Sign(dir.Dot(longestEdge));
                foreach (var pt in adjbbox.points3)
                {
                    var gg = pt.pos - centerOfNode;
                    var flag2 = Math.Sign(gg.Dot(longestEdge));
                    if (flag2 * flag < 0)
                    {
                        flag = 0; break;
                    }
                }
                // A straddling neighbour gets an edge to each half, and each edge is registered on
                // both endpoints and in g.edges.
                if (flag == 0)
                {
                    adjnode.AddAdjNode(nodeSmall);
                    adjnode.AddAdjNode(nodeBig);
                    nodeSmall.AddAdjNode(adjnode);
                    nodeBig.AddAdjNode(adjnode);
                    var edgeS = new ComponentGraphEdge(nodeSmall, adjnode, false);
                    var edgeB = new ComponentGraphEdge(nodeBig, adjnode, false);
                    adjnode.edges.Add(edgeS);
                    adjnode.edges.Add(edgeB);
                    nodeSmall.edges.Add(edgeS);
                    nodeBig.edges.Add(edgeB);
                    g.edges.Add(edgeS);
                    g.edges.Add(edgeB);
                }
                else if (flag == -1)
                {
                    nodeSmall.AddAdjNode(adjnode);
                    adjnode.AddAdjNode(nodeSmall);
                    var edgeS = new ComponentGraphEdge(nodeSmall, adjnode, false);
                    adjnode.edges.Add(edgeS);
                    nodeSmall.edges.Add(edgeS);
                    g.edges.Add(edgeS);
                }
                else
                {
                    nodeBig.AddAdjNode(adjnode);
                    adjnode.AddAdjNode(nodeBig);
                    var edgeB = new ComponentGraphEdge(nodeBig, adjnode, false);
                    adjnode.edges.Add(edgeB);
                    nodeBig.edges.Add(edgeB);
                    g.edges.Add(edgeB);
                }
            }
            //add small and big node to graph.and trake care of the new edges
            var edgeSB = new ComponentGraphEdge(nodeSmall, nodeBig, false);
            nodeSmall.edges.Add(edgeSB);
            nodeBig.edges.Add(edgeSB);
            nodeSmall.AddAdjNode(nodeBig);
            nodeBig.AddAdjNode(nodeSmall);
            g.edges.Add(edgeSB);
            g.nodes.Add(nodeSmall);
            g.nodes.Add(nodeBig);



        }
        public void ResetAllNodeColors(List<ComponentGraph> graphs)
        {
            foreach (var g in graphs)
                foreach (var node in g.nodes)
                    this.AssignColor2Node(node, DEFAULTCOLORINDEX);
        }

        /// <summary>
        /// Prints the mean node count of the processed graphs; an empty list divides 0.0 by 0 and
        /// prints NaN.
        /// </summary>
        public void OutputAvgNodeCount()
        {
            if (this.currGraphs2Process == null)
                return;
            double avg = 0;
            foreach (var g in currGraphs2Process)
                avg += g.nodes.Count;
            avg /= currGraphs2Process.Count;
            Program.OutputText("# of ndoes at average: " + avg, true);
        }

        /// <summary>
        /// Builds part and spatial part arrangements lazily, gives every SPA a global index across
        /// all graphs, computes D2 descriptors, fills a symmetric pairwise distance matrix and
        /// embeds it, so allSPAs[i] ends up with embeddingPoints[i].
        /// </summary>
        public void EmbedGraphs(List<ComponentGraph> graphs)
        {
            int cnt = 0;
            foreach (var g in graphs)
            {
                // Part arrangements are computed for every graph before any graph's spatial
                // arrangements are requested.
                if (g.allPAs == null)
                    g.GetAllPartArrangements();
            }

            var allSPAs = new List<SPA>();
            cnt = 0;
            foreach (var g in graphs)
            {
                if (g.allSPAs == null)
                    g.GetAllSpatialPartArrangements();
                allSPAs.AddRange(g.allSPAs);
                // This overwrites any earlier numbering, such as that from NumberElement, so
                // afterwards allSPAs[i].index equals i across all graphs.
                foreach (var spa in g.allSPAs)
                    spa.index = cnt++;
            }
            foreach (var spa in allSPAs)
                spa.ObtainD2Descriptor();
            // The diagonal stays 0 and only the upper triangle is computed and mirrored, so 4 SPAs
            // take 6 distance calls.
            double[,] matSPASimilarity = new double[cnt, cnt];
            for (int i = 0; i < cnt - 1; i++)
            {
                for (int j = i + 1; j < cnt; j++)
                {
                    var dist = ComputeDistance(allSPAs[i].idescriptor, allSPAs[j].idescriptor);
                    matSPASimilarity[j, i] = matSPASimilarity[i, j] = dist;
                }
            }
            EmbedMatrix(matSPASimilarity);
           
            //set the position of embedding points for spas
            for (int i = 0; i < cnt; i++)
                allSPAs[i].embeddingPoint = embeddingPoints[i];

        }

        /// <summary>
        /// Runs Kruskal-Shepard multidimensional scaling on the dissimilarity matrix, then shifts
        /// the first two columns so each minimum is 0 and scales both by one shared factor, which
        /// keeps the layout's aspect ratio.
        /// </summary>
        public void EmbedMatrix(double[,] simMat)
        {

            var embed = HeuristicLab.Analysis.MultidimensionalScaling.KruskalShepard((new DoubleMatrix(simMat)));
            double minx = double.MaxValue, miny = double.MaxValue;
            for (int i = 0; i < embed.Rows; i++)
            {
                if (minx > embed[i, 0])
                {
                    minx = embed[i, 0];
                }
                if (miny > embed[i, 1])
                {
                    miny = embed[i, 1];
                }
            }
            for (int i = 0; i < embed.Rows; i++)
            {
                embed[i, 0] = embed[i, 0] - minx;
                embed[i, 1] = embed[i, 1] - miny;
            }
            //make the embedded coordinates lie in th proper range, normalize
            double maxx = double.MinValue;
            double maxy = double.MinValue;
            for (int i = 0; i < embed.Rows; i++)
            {
                if (maxx < embed[i, 0])
                {
                    maxx = embed[i, 0];
                }
                if (maxy < embed[i, 1])
                {
                    maxy = embed[i, 1];
                }
            }
            embeddingPoints = new List<Vector2d>();
            // For example, viswindowsize 400 with maxx 3 and maxy 1 gives 400 / 4 * 2 = 200, so
            // the point (3, 1) lands at (620, 220) after the (20, 20) offset.
            double normalizer = this.viswindowsize / (maxx + maxy) * 2;
            for (int i = 0; i < embed.Rows; i++)
            {
                Vector2d embeddingpoint = new Vector2d(embed[i, 0], embed[i, 1]) * normalizer + new Vector2d(20, 20);
                embeddingPoints.Add(embeddingpoint);
            }

        }

        /// <summary>
        /// Colors the given graph by choosing, among candidate node labelings, the one closest to
        /// any of finalPAs, then returns the consistently colored PA; it returns null if no earlier
        /// run exists or no candidate passes the connectivity checks.
        /// </summary>
        public PA FindPattern(ComponentGraph graph)
        {
            if (this.currGraphs2Process == null || this.finalPAs == null)
            {
                Program.OutputText("run the algorithm on some data first ", true);
                return null;
            }
            Program.OutputText("supervised learning -> graph: " + graph.objfilename, true);
            if (graph.allPAs == null)
                graph.GetAllPartArrangements();

            if (graph.allSPAs == null)
                graph.GetAllSpatialPartArrangements();
            
            //we first filter out those spa which are not with a consistent coloring scheme
            List<SPA> allConsistencySPAs = new List<SPA>();
            foreach (var g in this.currGraphs2Process)
            {
                foreach (var allspa in g.allSPAs)
                {
                    bool flag1 = true;
                    int prevColor = -1;
                    foreach (var kidPA in allspa.parrs)
                    {
                        int color = kidPA.nodes[0].colorIndex;
                        if (color == DEFAULTCOLORINDEX || color == prevColor)
                        { flag1 = false; break; }
                        foreach (var node in kidPA.nodes)
                        {
                            if (node.colorIndex != color)
                            {
                                flag1 = false;
                                break;
                            }
                        }
                        if (!flag1) break;
                        prevColor = color;
                    }
                    if (flag1)
                        allConsistencySPAs.Add(allspa);
                }
            }
            // Indices are reset to list positions so they address SPADist rows and columns and
            // mathgramPot rows; the second call overwrites any earlier numbering of the pool SPAs.
            NumberElement(graph.allSPAs);
            NumberElement(allConsistencySPAs);
            NumberElement(graph.nodes);
            int[] matchidxmap = null;

            // Rows are the new graph's SPAs and columns the consistent SPAs from processed graphs.
            double[,] SPADist = new double[graph.allSPAs.Count, allConsistencySPAs.Count];
            foreach (var spa1 in graph.allSPAs)
                foreach (var spa2 in allConsistencySPAs)
                {
                    var dist = MatchSPAs(spa1, spa2, true, out matchidxmap);
                    SPADist[spa1.index, spa2.index] = dist;
                }

            //estimate the likelyhood 
            int numofnode = graph.nodes.Count;
            int numOfcolor = numFinalColors;
            double[,] mathgramPot = new double[numofnode, numOfcolor];

            foreach (var spa1 in graph.allSPAs)
                foreach (var spa2 in allConsistencySPAs)
                {
                    var val = GetConvolveScore(SPADist[spa1.index, spa2.index]);
                    // spa2 is indexed with spa1's kid count, so each pooled SPA needs at least as
                    // many kid PAs as spa1.
                    for (int i = 0; i < spa1.parrs.Count; i++)
                    {
                        var pa1 = spa1.parrs[i];
                        int colIndex = spa2.parrs[i].nodes[0].colorIndex;
                        foreach (var node in pa1.nodes)
                        {
                            mathgramPot[node.index, colIndex] += val / pa1.nodes.Count;
                        }
                    }
                }
            HelperFunction.NormalizeData(mathgramPot);

            // Every node's candidate list starts with DEFAULTCOLORINDEX, meaning the node stays
            // out of the pattern, followed by up to K colors with positive potential taken from
            // the end of the sorted list, last entry first.
            List<int>[] allTopKMap = new List<int>[numofnode];
            int K = 3;
            for (int i = 0; i < numofnode; i++)
            {
                allTopKMap[i] = new List<int>();
                allTopKMap[i].Add(DEFAULTCOLORINDEX);
                var pairs = new List<IndexValuePair>();
                for (int j = 0; j < numOfcolor; j++)
                {
                    double val = mathgramPot[i, j];
                    if (val > 0)
                        pairs.Add(new IndexValuePair(j, val));
                }
                pairs.Sort();
                int min = Math.Min(pairs.Count, K);
                for (int k = 0; k < min; k++)
                {
                    allTopKMap[i].Add(pairs[pairs.Count - 1 - k].index);
                }
            }


            //labelIndex
            int[] topKMap = new int[numofnode];
            // Each node has between one and K+1 choices, so with 5 nodes of 4 choices each the
            // enumeration below yields 4^5 = 1024 labelings, which grows exponentially with node
            // count.
            for (int i = 0; i < numofnode; i++)
            {
                topKMap[i] = allTopKMap[i].Count;
                if (topKMap[i] == 0) topKMap[i] = 1;// take care of old faucet with no hole
            }

            int[] label = new int[numofnode];
            int p = 0;
            List<int[]> alllist = new List<int[]>();
            // alllist is consumed below as index vectors, with one entry per node pointing into
            // that node's candidate list.
            HelperFunction.perms(label, topKMap, numofnode, p, alllist);
            //populate the spa distance matrix into simmat
            Convert2SimilarityMat(SPADist, this.opt.Sigma2);
            double minscore = double.MaxValue;
            PA findSPA = null;
            List<int> matchingIndexes = null;

            foreach (int[] indexes in alllist)
            {
                {
                    //try to compute the spa from the index array
                    List<ComponentGraphNode>[] allArrangementForThisMap = new List<ComponentGraphNode>[numFinalColors];
                    for (int i = 0; i < numFinalColors; i++)
                        allArrangementForThisMap[i] = new List<ComponentGraphNode>();
                    List<ComponentGraphNode> allusednodes = new List<ComponentGraphNode>();
                    List<int> allusedcolors = new List<int>();
                    //reset coloring scheme
                    foreach (var node in graph.nodes)
                        node.colorIndex = DEFAULTCOLORINDEX;
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        int idx = indexes[i];
                        idx = allTopKMap[i][idx];
                        if (allTopKMap[i].Count != 0 && idx != DEFAULTCOLORINDEX)
                        {
                            allArrangementForThisMap[idx].Add(graph.nodes[i]);
                            allusednodes.Add(graph.nodes[i]);
                            graph.nodes[i].colorIndex = idx;
                            allusedcolors.Add(idx);
                        }
                    }
                    //need to check whether each "group " is a connected components
                    bool flag = true;
                    foreach (var list in allArrangementForThisMap)
                        if (!ComponentGraph.IsAConnectedComponent(list))
                        {
                            flag = false;
                            break;
                        }
                    if (flag && ComponentGraph.IsAConnectedComponent(allusednodes) && allusednodes.Count >= 2)
                    {
                        var pa = new PA(graph, allusednodes);
                        double distmin = double.MaxValue;
                        // A candidate scores the lowest distance it reaches to any final PA; the
                        // strict comparison below keeps the earliest candidate on ties.
                        foreach (PA pafinal in finalPAs)//voting
                        {
                            double score = ComputeColoredPADistance(pa, pafinal, SPADist, numFinalColors);
                            if (distmin > score)
                            {
                                distmin = score;
                            }
                        }
                        if (distmin < minscore)
                        {
                            minscore = distmin;
                            findSPA = pa;
                            // allusedcolors is filled in the same node order as allusednodes, so
                            // matchingIndexes[count] colors findSPA.nodes[count] as long as PA
                            // keeps the order of nodes it is given.
                            matchingIndexes = allusedcolors;
                        }
                    }

                }


            }
            if (findSPA != null)
            {
                Program.OutputText("minscore = " + minscore, true);
                //restore the coloring 
                foreach (ComponentGraphNode node in graph.nodes)
                    node.colorIndex = DEFAULTCOLORINDEX;
                int count = 0;
                foreach (var node in findSPA.nodes)
                {
                    this.AssignColor2Node(node, matchingIndexes[count]);
                    count++;
                }
                return GetConsistentColoredPA(findSPA);
            }
            return null;//can't find any arrangement
        }

        /// <summary>
        /// Spreads val recursively down to single nodes: once either side is a single node, the
        /// other side's nodes share val by volume ratio in nodelikelyhood, with pa1's nodes as rows
        /// and pa2's as columns, and otherwise the call descends into the closest kid SPA pair.
        /// </summary>
        public void DistributeScore(PA pa1, PA pa2, double val, double[,] nodelikelyhood, double[,] matSPADist)
        {
            // When both sides are single nodes, the pa2 branch below applies and adds val times
            // the single ratio at [pa1 node, pa2 node].
            if (pa1.nodes.Count == 1 || pa2.nodes.Count == 1)
            {
                var pa = pa2;
                int idx = pa1.nodes[0].index;
                bool inverse = false;
                if (pa2.nodes.Count == 1)
                {
                    pa = pa1;
                    idx = pa2.nodes[0].index;
                    inverse = true;
                }
                var nodevol = ComputeVolumeRatios(pa);
                int kk = 0;
                foreach (var node in pa.nodes)
                {
                    var score = val * nodevol[kk++];
                    if (!inverse)
                        nodelikelyhood[idx, node.index] += score;
                    else
                        nodelikelyhood[node.index, idx] += score;

                }
            }
            else
            {
                //we have to determine the next distriubte steps
                //loop throught it's kid spas
                var minspadist = double.MaxValue;
                // Only strictly positive distances are considered, so if every kid pair has
                // distance 0 or no kids exist, nothing is distributed.
                SPA spa1 = null, spa2 = null;
                foreach (var s1 in pa1.kidSPAs)
                    foreach (var s2 in pa2.kidSPAs)
                    {
                        var dist = matSPADist[s1.index, s2.index];
                        if (minspadist > dist && dist > 0)
                        {
                            spa1 = s1; spa2 = s2; minspadist = dist;
                        }
                    }
                if (spa1 != null && spa2 != null)
                {
                    // val is divided equally among the kid PAs, so val 1 over an SPA of 2 kid PAs
                    // sends 0.5 into each recursive call.
                    for (int i = spa1.parrs.Count, k = 0; k < i; k++)
                    {
                        DistributeScore(spa1.parrs[k], spa2.parrs[k], val / i, nodelikelyhood, matSPADist);
                    }
                }
            }

        }

        /// <summary>
        /// Works like DistributeScore but accumulates into colorlikelyhood, always indexed by a pa1
        /// node and a color taken from the pa2 side.
        /// </summary>
        public void DistributeColorScore(PA pa1, PA pa2, double val, double[,] colorlikelyhood, double[,] matSPADist, int colIndex)
        {
            if (pa1.nodes.Count == 1 || pa2.nodes.Count == 1)
            {
                // With pa1 a single node, that node collects val times each pa2 node's volume
                // ratio under that pa2 node's color; this branch also takes the case where both
                // sides are single.
                if (pa1.nodes.Count == 1)
                {
                    var nodevol = ComputeVolumeRatios(pa2);
                    var kk = 0;
                    foreach (var node in pa2.nodes)
                    {
                        var ratio = nodevol[kk++];
                        colorlikelyhood[pa1.nodes[0].index, node.colorIndex] += val * ratio;
                    }
                }
                else
                {
                    // With pa2 a single node, each pa1 node gets its volume share of val under the
                    // color of pa2's only node.
                    var nodevol = ComputeVolumeRatios(pa1);
                    int kk = 0;
                    int idx = pa2.nodes[0].colorIndex;
                    foreach (var node in pa1.nodes)
                    {
                        var score = val * nodevol[kk++];
                        colorlikelyhood[node.index, idx] += score;
                    }
                }

            }
            else
            {
                //we have to determine the next distriubte steps
                //loop throught it's kid spas
                var minspadist = double.MaxValue;
                // Descends into the kid SPA pair with the smallest positive distance and splits
                // val evenly across its kid PAs, as in DistributeScore.
                SPA spa1 = null, spa2 = null;
                foreach (var s1 in pa1.kidSPAs)
                    foreach (var s2 in pa2.kidSPAs)
                    {
                        var dist = matSPADist[s1.index, s2.index];
                        if (minspadist > dist && dist > 0)
                        {
                            spa1 = s1; spa2 = s2; minspadist = dist;
                        }
                    }
                if (spa1 != null && spa2 != null)
                {
                    for (int i = spa1.parrs.Count, k = 0; k < i; k++)
                    {
                        DistributeColorScore(spa1.parrs[k], spa2.parrs[k], val / i, colorlikelyhood, matSPADist, colIndex);
                    }
                }
            }

        }

        /// <summary>
        /// Each NumberElement overload writes 0-based positions in list order, overwriting any
        /// earlier index.
        /// </summary>
        public void NumberElement(List<SPA> spas)
        {
            int cnt = 0;
            foreach (var spa in spas)
                spa.index = cnt++;
        }
        public void NumberElement(List<PA> pas)
        {
            int cnt = 0;
            foreach (var pa in pas)
                pa.index = cnt++;
        }
        public void NumberElement(List<ComponentGraphNode> nodes)
        {
            int cnt = 0;
            foreach (var node in nodes)
                node.index = cnt++;
        }

        /// <summary>
        /// Normalizes in place with HelperFunction, then maps each value d to exp(-d^2 / (2 *
        /// sigma2)); with sigma2 0.5, a distance of 0.5 becomes exp(-0.25), about 0.78.
        /// </summary>
        public void Convert2SimilarityMat(double[,] distanceMat, double sigma2)
        {
            HelperFunction.NormalizeData(distanceMat);
           
            int num1 = distanceMat.GetLength(0);
            int num2 = distanceMat.GetLength(1);
            for (int i = 0; i < num1; i++)
            {
                for (int j = 0; j < num2; j++)
                {
                    var dist = distanceMat[i, j];
                    distanceMat[i, j] = Math.Exp(-dist * dist / sigma2/2);
                }
            }

        }
        /// <summary>
        /// Linear variant that normalizes in place and then stores 1 - d, so a normalized distance
        /// of 0.3 becomes 0.7.
        /// </summary>
        public void Convert2SimilarityMat(double[,] distanceMat)
        {
            HelperFunction.NormalizeData(distanceMat);

            int num1 = distanceMat.GetLength(0);
            int num2 = distanceMat.GetLength(1);
            for (int i = 0; i < num1; i++)
            {
                for (int j = 0; j < num2; j++)
                {
                    var dist = distanceMat[i, j];
                    distanceMat[i, j] =1 - dist ;
                }
            }

        }

    }
}
