/*
 * Runs a robustness experiment on pattern extraction, maps spatial part arrangements (SPAs) to 2D
 * points for display, and labels an unseen graph with part colors learned from colored training
 * graphs. The experiment filters the stored graphs by class and preprocesses them. It extracts a
 * baseline pattern, then repeatedly re-extracts it from copies in which random nodes are split in
 * two, and logs how far each result drifts. FindPattern reads state left by earlier runs:
 * currGraphs2Process, finalPAs and the node colors of the training graphs. It refuses to run until
 * the first two are set, and the experiment sets currGraphs2Process. Plain numbering helpers and
 * distance-to-similarity conversions support the matrix code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tao.OpenGl;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
    
using MyGeometry;
using PointSet;
using HelperClass;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Distributions.Fitting;
using GeometAPI;
using Clustering;
using MRFWrapper;
using HeuristicLab.Data;
using HeuristicLab.Analysis;
using CholmodSolver;  



namespace SmartArrangement
{

    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {

        // the key function of the paper
        public void EvaluateRobustness2Segmentation_RandomSplit(ClassName classname, int kclusters, int kconfig)
        {


            List<ComponentGraph> cgs = new List<ComponentGraph>();
            // Graph class names are compared in lower case, so the enum name is lowered to match.
            String cname = classname.ToString().ToLower();
            foreach (ComponentGraph cg in spatialgraphs)
            {
                if (cg.classname == cname)
                {
                    cgs.Add(cg);
                }
            }
            // A positive NumModels2Test keeps only the first that many matching graphs; zero or a
            // negative value keeps all of them.
            if (opt.NumModels2Test > 0)
                while (cgs.Count > opt.NumModels2Test)
                {
                    cgs.RemoveAt(cgs.Count - 1);
                }

            List<ComponentGraph> mgraphs = new List<ComponentGraph>();
            // Preprocessing resets colors twice, once after cuboid extraction and again after
            // simplification, so the pattern is extracted from uncolored graphs.
            GetCuboidComponents(cgs);
            ResetAllNodeColors(cgs);
            SimplifyGraphs(cgs);


            ResetAllNodeColors(cgs);
            LoadOriginalMeshComponents(cgs);
            LoadComponentGroupInfo();

            // ExtractPattern is read back through fields. The locals below capture the baseline
            // result from the full, unsplit data set.
            ExtractPattern(cgs);
            List<PA> finalConsistentArrangements = this.finalConsistentArrangements;
            // This local shadows the field of the same name. The error on each trial is measured
            // against this baseline reference, while the trial's own result is read from the field
            // after each ExtractPattern call.
            List<PolyProxy> meanConsistentArrangement = this.meanConsistentArrangement;

            ///****************************************************** experiment **********************************************************************

            this.meanConsistentArrangementList = new List<List<PolyProxy>>();
            // consistentErrors is kept as a field for later use, and errors is written to disk;
            // both receive the same value each trial.
            consistentErrors = new List<double>();
            List<double> errors = new List<double>();
            // Ten independent trials, each starting again from fresh clones, so splits never
            // accumulate across trials.
            int ntry = 10;
            for (int k = 0; k < ntry; k++)
            {
                List<ComponentGraph> cgratio = new List<ComponentGraph>();
                foreach (ComponentGraph cg in cgs)
                {
                    // Splitting rewires nodes and edges, so each trial works on clones to leave
                    // the baseline graphs intact.
                    cgratio.Add(cg.Clone() as ComponentGraph);
                }
                foreach (ComponentGraph cg in cgratio)
                {
                    // Adjacency is rebuilt on each clone before splitting, because SplitGraph
                    // walks node.adjnodes to reconnect neighbours.
                    cg.BuildAdjacency();
                }

                //**********split 70% graphs
                RandomSplitGraphs(cgratio);


                //***********extract new pattern
                ExtractPattern(cgratio);
                List<PolyProxy> currentArrangement = this.meanConsistentArrangement;

                meanConsistentArrangementList.Add(currentArrangement);

                // ***********compute errors
                double err = ComputeMatchingError(meanConsistentArrangement, currentArrangement);
                consistentErrors.Add(err);
                Program.OutputText("#  --------------------------------   iteration " + k + ":  error = " + err + "----------------------------", true);
                errors.Add(err);
            }
            //********** output errors to file

            string outfile = ".\\res\\" + opt.ClassName.ToString().ToLower() + "_random_split.txt";

            // The second argument opens the file in append mode, so each run adds its ten error
            // lines after those of earlier runs.
            StreamWriter sw = new StreamWriter(outfile, true);
            foreach (double err in errors)
            {
                sw.WriteLine(err.ToString());
            }
            sw.Close();
            Program.OutputText("writed to file " + outfile, true);

            // ******************************************** end of experiment ******************************************************


            //show pattern
            if (!opt.VisualizeEmbeddingOnly)
                currentComponentGraph = cgs[0];
            // The original, unsplit graphs remain the current working set after the experiment.
            currGraphs2Process = cgs;
        }



        /// <summary>
        /// Splits one random node in each of a random subset of graphs, in place. The subset size
        /// is the floor of 70% of the count. For example, 10 graphs give 7, 3 graphs give 2 (2.1
        /// truncated), and a single graph gives 0, so nothing is split.
        /// </summary>
        public void RandomSplitGraphs(List<ComponentGraph> graphs)
        {
            int n = graphs.Count;
            int[] indexes = new int[n];
            for (int k = 0; k < n; k++)
                indexes[k] = k;
            int ns = (int)(n * 0.7);

            // ReservoirSampling selects ns of the graph positions; only those graphs are modified.
            int[] inds = HelperFunction.ReservoirSampling(indexes, ns);


            Random random = new Random();

            foreach (int k in inds)
            {
                ComponentGraph g = graphs[k];
                int kn = g.nodes.Count;
                // Next(kn) returns a value in [0, kn), so any node of the graph can be chosen.
                int ind = random.Next(kn);
                SplitGraph(g, g.nodes[ind]);
            }
        }

        /// <summary>
        /// Replaces node by two nodes whose boxes are the halves of its bounding box, cut across
        /// its longest axis through the box centre. Each old neighbour is reconnected to the half
        /// or halves it lies beside, and the halves are joined to each other. Both halves share the
        /// original's kids and cuboidMeshComponent, and keep the original as referencenode.
        /// </summary>
        public void SplitGraph(ComponentGraph g, ComponentGraphNode node)
        {
            // The neighbour list is read before RemoveNode detaches the node from the graph.
            List<ComponentGraphNode> adjnodes = node.adjnodes;

            PolyProxy poly = node.boundingBox;

            Vector3d dir = poly.GetLongestDirection();
            Vector3d c = poly.center.pos;

            List<PolyProxy> subbounds = poly.Split(dir);

            ComponentGraphNode cgn1 = new ComponentGraphNode(0);
            cgn1.boundingBox = subbounds[0];
            ComponentGraphNode cgn2 = new ComponentGraphNode(0);
            cgn2.boundingBox = subbounds[1];

            cgn1.issplitted = cgn2.issplitted = true;
            cgn1.kids = node.kids;
            cgn2.kids = node.kids;
            cgn1.cuboidMeshComponent = node.cuboidMeshComponent;
            cgn2.cuboidMeshComponent = node.cuboidMeshComponent;


            cgn1.hostgraph = cgn2.hostgraph = g;
            cgn1.colorIndex = cgn2.colorIndex = DEFAULTCOLORINDEX;
            cgn1.referencenode = cgn2.referencenode = node;

            // After this swap, cgn1 is the half on the negative side of the cutting plane (centre
            // c, normal dir) and cgn2 is the half on the positive side. The neighbour tests below
            // rely on that orientation.
            if ((subbounds[0].center.pos - c).Dot(dir) > 0)
            {
                ComponentGraphNode tmp = cgn1;
                cgn1 = cgn2;
                cgn2 = tmp;
            }

            RemoveNode(node, g);

            int nadj = adjnodes.Count;
            for (int k = 0; k < nadj; k++)
            {
                ComponentGraphNode adjnode = adjnodes[k];
                PolyProxy adjpoly = adjnode.boundingBox;

                // The sign of each box corner relative to the cutting plane classifies a
                // neighbour: -1 means entirely on cgn1's side, +1 means entirely on cgn2's side,
                // and 0 means it straddles the plane.
                int sign = Math.Sign((adjpoly.points3[0].pos - c).Dot(dir));

                foreach (Point3 pt in adjpoly.points3)
                {
                    int signtmp = Math.Sign((pt.pos - c).Dot(dir));
                    // Only strictly opposite signs count as crossing, so a corner lying exactly on
                    // the plane (sign 0) does not. If the first corner itself lies on the plane,
                    // sign starts at 0 and stays 0, and the neighbour is joined to both halves.
                    if (signtmp * sign < 0)
                    {
                        sign = 0;
                        break;
                    }
                }

                if (sign == 0)
                {
                    // A straddling neighbour touches both halves, so it gets an adjacency link and
                    // an edge to each. Each edge is stored on both endpoints and on the graph.
                    adjnode.AddAdjNode(cgn1);
                    adjnode.AddAdjNode(cgn2);

                    cgn1.AddAdjNode(adjnode);
                    cgn2.AddAdjNode(adjnode);

                    // add two edges
                    ComponentGraphEdge edge1 = new ComponentGraphEdge(cgn1, adjnode, false);
                    ComponentGraphEdge edge2 = new ComponentGraphEdge(cgn2, adjnode, false);

                    adjnode.edges.Add(edge1);
                    adjnode.edges.Add(edge2);

                    cgn1.edges.Add(edge1);
                    cgn2.edges.Add(edge2);


                    g.edges.Add(edge1);
                    g.edges.Add(edge2);
                }
                else if (sign == -1)
                {
                    cgn1.AddAdjNode(adjnode);
                    adjnode.AddAdjNode(cgn1);

                    ComponentGraphEdge edge1 = new ComponentGraphEdge(cgn1, adjnode, false);

                    adjnode.edges.Add(edge1);
                    cgn1.edges.Add(edge1);

                    g.edges.Add(edge1);

                }
                else // sign == 1
                {
                    cgn2.AddAdjNode(adjnode);
                    adjnode.AddAdjNode(cgn2);

                    ComponentGraphEdge edge2 = new ComponentGraphEdge(cgn2, adjnode, false);

                    adjnode.edges.Add(edge2);
                    cgn2.edges.Add(edge2);

                    g.edges.Add(edge2);
                }


            }

            // add the middle edge
            ComponentGraphEdge ptedge = new ComponentGraphEdge(cgn1, cgn2, false);
            cgn1.edges.Add(ptedge);
            cgn2.edges.Add(ptedge);
            cgn1.AddAdjNode(cgn2);
            cgn2.AddAdjNode(cgn1);


            g.edges.Add(ptedge);


            // The halves are added after every edge is in place, and they take the removed node's
            // place in g.nodes, at the end of the list.
            g.nodes.Add(cgn1);
            g.nodes.Add(cgn2);
        }







        /// <summary>
        /// Applies the default color to every node of every graph through AssignColor2Node rather
        /// than writing colorIndex directly.
        /// </summary>
        public void ResetAllNodeColors(List<ComponentGraph> graphs)
        {
            foreach (ComponentGraph gh in graphs)
            {
                foreach (ComponentGraphNode node in gh.nodes)
                {
                    AssignColor2Node(node, DEFAULTCOLORINDEX);
                }
            }
        }


        /// <summary>
        /// Prints the mean node count per graph of the current working set. An empty list gives 0.0
        /// / 0, which prints NaN.
        /// </summary>
        public void OutputAvgNodeCount()
        {
            if (currGraphs2Process == null)
                return;
            double count = 0;
            foreach (ComponentGraph graph in currGraphs2Process)
            {
                count += graph.nodes.Count;
            }
            count /= currGraphs2Process.Count;

            Program.OutputText("# of ndoes at average: " + count, true);
        }

        /// <summary>
        /// Computes a D2 descriptor for every SPA across all graphs and fills a symmetric pairwise
        /// distance matrix. That matrix goes to MDS, and each SPA receives its 2D display point.
        /// Part and spatial arrangements are computed lazily, only when still null.
        /// </summary>
        public void EmbedGraphs(List<ComponentGraph> graphs)
        {
            int npa = 0;
            foreach (ComponentGraph graph in graphs)
            {
                if (graph.allPAs == null)
                    graph.GetAllPartArrangements();
            }

            List<SPA> allspas = new List<SPA>();
            npa = 0;
            // SPAs get one running index across all graphs. That index equals the SPA's position
            // in allspas, which is how the matrix rows and embeddingPoints line up with SPAs.
            foreach (ComponentGraph gp in graphs)
            {
                if (gp.allSPAs == null)
                    gp.GetAllSpatialPartArrangements();
                allspas.AddRange(gp.allSPAs);
                foreach (SPA spa in gp.allSPAs)
                {
                    spa.index = npa++;
                }
            }
            foreach (SPA spa in allspas)
            {
                spa.ObtainD2Descriptor();
            }

            // Only the upper triangle is computed and mirrored; the diagonal keeps the default 0,
            // the distance of a SPA to itself.
            double[,] simMat = new double[npa, npa];
            for (int i = 0; i < npa - 1; i++)
            {
                for (int j = i + 1; j < npa; j++)
                {
                    double dist = ComputeDistance(allspas[i].idescriptor, allspas[j].idescriptor);
                    simMat[j, i] = simMat[i, j] = dist;
                }
            }

            EmbedMatrix(simMat);

            for (int i = 0; i < npa; i++)
            {
                allspas[i].embeddingPoint = embeddingPoints[i];
            }
        }

        /// <summary>
        /// Runs Kruskal-Shepard multidimensional scaling on the distance matrix and uses the first
        /// two output columns as x and y. It shifts the points so both minimums become 0, then
        /// scales them by one shared factor, which keeps the aspect ratio. The result replaces
        /// embeddingPoints.
        /// </summary>
        public void EmbedMatrix(double[,] simMat)
        {
            HeuristicLab.Data.DoubleMatrix mtx = MultidimensionalScaling.KruskalShepard(new DoubleMatrix(simMat));

            double minx = double.MaxValue, miny = double.MaxValue;
            for (int i = 0; i < mtx.Rows; i++)
            {
                if (minx > mtx[i, 0])
                    minx = mtx[i, 0];
                if (miny > mtx[i, 1])
                    miny = mtx[i, 1];
            }
            for (int i = 0; i < mtx.Rows; i++)
            {
                mtx[i, 0] -= minx;
                mtx[i, 1] -= miny;
            }

            double maxx = double.MinValue, maxy = double.MinValue;

            for (int i = 0; i < mtx.Rows; i++)
            {
                if (maxx < mtx[i, 0])
                    maxx = mtx[i, 0];
                if (maxy < mtx[i, 1])
                    maxy = mtx[i, 1];
            }

            //****************** bind to the display range
            embeddingPoints = new List<Vector2d>();
            // The scale uses the sum of the two extents. For example, with viswindowsize 400, maxx
            // 3 and maxy 1, the scale is 400 / 4 * 2 = 200, and the point (3, 1) maps to (620,
            // 220) after the (20, 20) offset.
            double scale = viswindowsize / (maxx + maxy) * 2;
            for (int i = 0; i < mtx.Rows; i++)
            {
                Vector2d pt = new Vector2d(mtx[i, 0], mtx[i, 1]) * scale + new Vector2d(20, 20);
                embeddingPoints.Add(pt);
            }
        }



        /// <summary>
        /// Labels an unseen graph. Its SPAs are scored against training SPAs whose parts carry
        /// distinct colors, and those scores are turned into per-node color evidence. The method
        /// tries every combination of each node's top few colors, keeps the connected coloring
        /// closest to one of finalPAs, applies it to the nodes and returns its consistent PA. It
        /// returns null when no prior run exists or no candidate passes.
        /// </summary>
        public PA FindPattern(ComponentGraph graph)
        {

            if (currGraphs2Process == null || finalPAs == null)
            {
                Program.OutputText("run the algorithm on some data first ", true);
                return null;
            }
            Program.OutputText("supervised learning -> graph: " + graph.objfilename, true);

            if (graph.allPAs == null)
                graph.GetAllPartArrangements();

            // get Spatial Part Arrangements of graph
            if (graph.allSPAs == null)
                graph.GetAllSpatialPartArrangements();






            // ******************** filter whose spas with consistent structures and those pas that belongs to the class
            List<SPA> targetSPAs = new List<SPA>();
            // A training SPA qualifies as a target only if every part is colored a single
            // non-default color and no part has the same color as the part before it. For example,
            // [2,2],[5] passes; [2],[2] fails; [2,3] fails; [2],[5],[2] passes, because only
            // adjacent parts are compared.
            foreach (ComponentGraph graphobj in currGraphs2Process)
            {
                foreach (SPA srcspa in graphobj.allSPAs)
                {
                    SPA spa = srcspa;
                    bool isValid = true;
                    int colorindex = -1;
                    foreach (PA pa in spa.parrs)
                    {
                        PA part = pa;

                        int firstcolor = part.nodes[0].colorIndex;

                        if (firstcolor == DEFAULTCOLORINDEX || firstcolor == colorindex)
                        {
                            isValid = false;
                            break;
                        }
                        else
                        {
                            foreach (ComponentGraphNode node in part.nodes)
                            {
                                ComponentGraphNode node1 = node;
                                if (node1.colorIndex != firstcolor)
                                {
                                    isValid = false;
                                    break;
                                }
                            }

                            if (!isValid)
                            {
                                break;
                            }
                            colorindex = firstcolor;
                        }
                    }
                    if (isValid)
                    {
                        targetSPAs.Add(spa);
                    }
                }
            }

            // *********** order all spa and all parts
            NumberElement(graph.allSPAs);
            NumberElement(targetSPAs);
            NumberElement(graph.nodes);

            //compute spa to spas 
            double[,] simSPAMat = new double[graph.allSPAs.Count, targetSPAs.Count];

            foreach (SPA spa in graph.allSPAs)
            {
                foreach (SPA consistentSPA in targetSPAs)
                {
                    int[] matching;
                    // The matching output is discarded; only the score is stored.
                    double score = MatchSPAs(spa, consistentSPA, true, out matching);
                    simSPAMat[spa.index, consistentSPA.index] = score;
                }
            }

            // compute node-color simmat: evidence that each node belongs to certain colored part
            int nnode = graph.nodes.Count;
            int ncolor = numFinalColors;
            double[,] nodelikelyhood = new double[nnode, ncolor];
            foreach (SPA spa in graph.allSPAs)
            {
                foreach (SPA consisitent in targetSPAs)
                {
                    double v = simSPAMat[spa.index, consisitent.index]; // farm's similarity
                    // The raw score is used here, before simSPAMat is converted to similarities
                    // further down.
                    double valscore = GetConvolveScore(v);
                    int nparts = spa.parrs.Count;
                    for (int k = 0; k < nparts; k++)
                    {
                        PA part = spa.parrs[k];
                        // Parts are paired by position: part k of the graph's SPA takes the color
                        // of part k of the target SPA, read from its first node. This is valid
                        // because every target part is single-colored.
                        int colorIndex = consisitent.parrs[k].nodes[0].colorIndex;
                        foreach (ComponentGraphNode node in part.nodes)
                        {
                            // The score is split evenly over the part's nodes, so large parts do
                            // not gain weight from their node count. For example, valscore 0.6 on
                            // a 3-node part adds 0.2 to each node.
                            nodelikelyhood[node.index, colorIndex] += valscore / part.nodes.Count;
                        }
                    }
                }

            }
            HelperFunction.NormalizeData(nodelikelyhood);



            // *********************** for labeling use   ******************************

            //convert to matrix
            double[,] nodecolor = new double[nnode, ncolor + 1];
            for (int k = 0; k < nnode; k++)
            {
                for (int j = 0; j < ncolor; j++)
                {
                    nodecolor[k, j + 1] = nodelikelyhood[k, j];
                }
            }

            // ******************* build label info
            List<int>[] alllabels = new List<int>[nnode];
            // Each node's candidate labels are the default color first, then up to ncandidate
            // colors with positive evidence, from strongest to weakest. Each node therefore has 1
            // to 4 labels.
            int ncandidate = 3;
            for (int k = 0; k < nnode; k++)
            {
                alllabels[k] = new List<int>();
                alllabels[k].Add(DEFAULTCOLORINDEX);

                List<IndexValuePair> pvslist = new List<IndexValuePair>();

                for (int j = 0; j < ncolor; j++)
                {
                    double pv = nodelikelyhood[k, j];
                    if (pv > 0)
                        pvslist.Add(new IndexValuePair(j, pv));
                }
                pvslist.Sort();

                int minlen = Math.Min(pvslist.Count, ncandidate);
                for (int j = 0; j < minlen; j++)
                {
                    // The colors are taken from the end of the sorted list, so the highest
                    // likelihood comes first.
                    alllabels[k].Add(pvslist[pvslist.Count - 1 - j].index);
                }
            }


            // **************** generate all possible results ******************
            int[] ncomb = new int[nnode];
            for (int k = 0; k < nnode; k++)
            {
                ncomb[k] = alllabels[k].Count;
                if (ncomb[k] == 0)
                    ncomb[k] = 1;
            }
            int[] oneresult = new int[nnode];
            int index = 0;
            List<int[]> allresults = new List<int[]>();
            // Each generated result holds, for each node, an index into that node's own label
            // list, bounded by ncomb. For example, label counts of 4, 2 and 1 allow at most 8
            // distinct results.
            HelperFunction.perms(oneresult, ncomb, nnode, index, allresults);

            // ******************  run deformable matching *******************
            Convert2SimilarityMat(simSPAMat, opt.Sigma2);
            double minscore = double.MaxValue;
            PA bestpa = null;
            List<int> bestcolors = null;

            foreach (int[] res in allresults)
            {
                // reset color index to default
                foreach (ComponentGraphNode node in graph.nodes)
                {
                    node.colorIndex = DEFAULTCOLORINDEX;
                }
                //set color
                List<ComponentGraphNode>[] visnodes = new List<ComponentGraphNode>[numFinalColors];
                for (int k = 0; k < numFinalColors; k++)
                    visnodes[k] = new List<ComponentGraphNode>();

                List<ComponentGraphNode> overallnodes = new List<ComponentGraphNode>();
                // indexer records the chosen colors in the same order that nodes enter
                // overallnodes, which is the order passed to the PA constructor.
                List<int> indexer = new List<int>();

                for (int j = 0; j < res.Length; j++)
                {
                    int colorIndex = alllabels[j][res[j]];

                    if (alllabels[j].Count == 0 || colorIndex == DEFAULTCOLORINDEX)
                    {
                        continue;
                    }
                    visnodes[colorIndex].Add(graph.nodes[j]);
                    overallnodes.Add(graph.nodes[j]);
                    graph.nodes[j].colorIndex = colorIndex;
                    indexer.Add(colorIndex);
                }

                bool flag = true;
                foreach (List<ComponentGraphNode> nodelist in visnodes)
                {
                    // Every color must form one connected group of nodes, and all colored nodes
                    // together must be connected and number at least two. Otherwise the
                    // combination is skipped.
                    if (!ComponentGraph.IsAConnectedComponent(nodelist))
                    {
                        flag = false;
                        break;
                    }
                }
                if (!flag)
                    continue;

                if (!ComponentGraph.IsAConnectedComponent(overallnodes) || overallnodes.Count < 2)
                    continue;


                //***************************** compute distance to color pa
                PA currPA = new PA(graph, overallnodes);
                double avgminv = double.MaxValue;
                // A candidate's score is its distance to the nearest learned pattern, and the
                // lowest score over all combinations wins.
                foreach (PA pa in finalPAs)
                {
                    double dist = ComputeColoredPADistance(currPA, pa, simSPAMat, numFinalColors);
                    if (avgminv > dist)
                        avgminv = dist;
                }
                if (avgminv < minscore)
                {
                    minscore = avgminv;
                    bestcolors = indexer;
                    bestpa = currPA;
                }

            }

            if (bestpa != null)
            {
                Program.OutputText("minscore = " + minscore, true);
                // set the best result back
                foreach (ComponentGraphNode node in graph.nodes)
                {
                    node.colorIndex = DEFAULTCOLORINDEX;
                }
                int index2 = 0;
                foreach (ComponentGraphNode node in bestpa.nodes)
                {
                    // The winning colors are paired with bestpa.nodes by position, matching the
                    // order indexer and overallnodes were filled in.
                    AssignColor2Node(node, bestcolors[index2]);
                    index2++;
                }

                return GetConsistentColoredPA(bestpa);
            }

            return null;
        }

        


        /// <summary>
        /// Spreads a matching score val between two part arrangements into a node-by-node matrix,
        /// with rows from pa1's side and columns from pa2's side. When either side has one node,
        /// that node pairs with each node of the other side, weighted by volume ratio. Otherwise it
        /// recurses into the closest pair of child SPAs, splitting val evenly over their
        /// position-matched parts.
        /// </summary>
        public void DistributeScore(PA pa1, PA pa2, double val, double[,] nodelikelyhood, double[,] matSPADist)
        {
            if (pa1.nodes.Count == 1 || pa2.nodes.Count == 1)
            {
                // find vol of each and distribute into
                PA pa = pa2;
                int index = pa1.nodes[0].index;
                bool flag = false;
                // When both sides have a single node, this branch wins and the single volume ratio
                // of pa1 is used.
                if (pa2.nodes.Count == 1)
                {
                    pa = pa1;
                    index = pa2.nodes[0].index;
                    flag = true;
                }

                double[] vols = ComputeVolumeRatios(pa);
                int index1 = 0;
                foreach (ComponentGraphNode node in pa.nodes)
                {
                    double wval = val * vols[index1++];
                    if (!flag)
                        nodelikelyhood[index, node.index] += wval;
                    else
                        nodelikelyhood[node.index, index] += wval;
                }

            }
            else
            {
                // find best child spa pair
                double minval = double.MaxValue;
                SPA bestspa1 = null, bestspa2 = null;
                foreach (SPA spa1 in pa1.kidSPAs)
                    foreach (SPA spa2 in pa2.kidSPAs)
                    {
                        double dist = matSPADist[spa1.index, spa2.index];
                        // Zero distances are skipped, so only strictly positive entries can be
                        // chosen. If no pair has a positive distance, nothing is distributed at
                        // this level.
                        if (minval > dist && dist > 0)
                        {
                            bestspa1 = spa1;
                            bestspa2 = spa2;
                            minval = dist;
                        }
                    }

                if (bestspa1 != null && bestspa2 != null)
                {
                    // recursive call those corresponding parts
                    int nparts = bestspa1.parrs.Count;
                    for (int k = 0; k < nparts; k++)
                    {
                        // The value is divided equally among parts. For example, val 1 with 2
                        // parts gives 0.5 to each part pair, and deeper levels divide again.
                        DistributeScore(bestspa1.parrs[k], bestspa2.parrs[k], val / nparts, nodelikelyhood, matSPADist);
                    }

                }
            }
        }

        /// <summary>
        /// Follows the same recursion as DistributeScore, but accumulates evidence in a
        /// node-by-color matrix. A single node of pa1 gains weight at the color of each pa2 node.
        /// When pa2 is the single node, each pa1 node gains weight at that node's color.
        /// </summary>
        public void DistributeColorScore(PA pa1, PA pa2, double val, double[,] colorlikelyhood, double[,] matSPADist, int colIndex)
        {
            if (pa1.nodes.Count == 1 || pa2.nodes.Count == 1)
            {
                if (pa1.nodes.Count == 1)
                {
                    double[] vols = ComputeVolumeRatios(pa2);
                    int index1 = 0;
                    foreach (ComponentGraphNode node in pa2.nodes)
                    {
                        double wval = val * vols[index1++];
                        colorlikelyhood[pa1.nodes[0].index, node.colorIndex] += wval;
                    }
                }
                else
                {
                    double[] vols = ComputeVolumeRatios(pa1);
                    int index1 = 0;

                    int indexcolor = pa2.nodes[0].colorIndex;
                    foreach (ComponentGraphNode node in pa1.nodes)
                    {
                        double wval = val * vols[index1++];
                        colorlikelyhood[node.index, indexcolor] += wval;
                    }
                }

            }
            else
            {
                // find best child spa pair
                double minval = double.MaxValue;
                SPA bestspa1 = null, bestspa2 = null;
                foreach (SPA spa1 in pa1.kidSPAs)
                    foreach (SPA spa2 in pa2.kidSPAs)
                    {
                        double dist = matSPADist[spa1.index, spa2.index];
                        if (minval > dist && dist > 0)
                        {
                            bestspa1 = spa1;
                            bestspa2 = spa2;
                            minval = dist;
                        }
                    }

                if (bestspa1 != null && bestspa2 != null)
                {
                    // recursive call those corresponding parts
                    int nparts = bestspa1.parrs.Count;
                    for (int k = 0; k < nparts; k++)
                    {
                        DistributeColorScore(bestspa1.parrs[k], bestspa2.parrs[k], val / nparts, colorlikelyhood, matSPADist, colIndex);
                    }

                }
            }

        }




        //**************** utility functions
        public void NumberElement(List<SPA> spas)
        {
            // Sets index to the list position so it can address matrix rows or columns.
            int index = 0;
            foreach (SPA spa in spas)
                spa.index = index++;
        }

        public void NumberElement(List<PA> pas)
        {
            int index = 0;
            foreach (PA pa in pas)
                pa.index = index++;
        }
        public void NumberElement(List<ComponentGraphNode> nodes)
        {
            int index = 0;
            foreach (ComponentGraphNode node in nodes)
                node.index = index++;
        }



        /// <summary>
        /// Normalizes the matrix in place, then maps each distance d to exp(-d² / (2·sigma2)), so 0
        /// becomes 1 and larger distances fall toward 0. For example, sigma2 0.5 and d 1 give
        /// exp(-1) ≈ 0.368.
        /// </summary>
        public void Convert2SimilarityMat(double[,] distanceMat, double sigma2)
        {
            HelperFunction.NormalizeData(distanceMat);
            int r = distanceMat.GetLength(0), c = distanceMat.GetLength(1);
            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++)
                {
                    double d = distanceMat[i, j];
                    distanceMat[i, j] = Math.Exp(-d * d / sigma2 / 2);
                }
            }
        }

        /// <summary>
        /// Normalizes the matrix in place and maps each entry d to 1 - d, so smaller distances
        /// become larger similarities.
        /// </summary>
        public void Convert2SimilarityMat(double[,] distanceMat)
        {
            HelperFunction.NormalizeData(distanceMat);
            int r = distanceMat.GetLength(0), c = distanceMat.GetLength(1);
            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++)
                {
                    double d = distanceMat[i, j];
                    distanceMat[i, j] = 1 - d;
                }
            }
        }
    }
}
