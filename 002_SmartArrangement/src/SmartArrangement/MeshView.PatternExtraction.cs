/*
 * Finds a part arrangement pattern shared by several component graphs and marks it on their nodes.
 * Spatial part arrangements (SPAs) from different graphs are scored against each other into M1.
 * These scores become votes between part arrangements (PAs) in M2, and then node-to-node weights
 * in M3. M3 is clustered with the external graclus tool for one or more cluster counts. An
 * optional MRF solver then picks one PA per graph, and the cheapest count is kept. The index
 * fields set on PAs, SPAs and nodes at the start address all three matrices. M1 must be filled
 * before M3, because FillMatrixEntry reads it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;



using Tao.Platform.Windows;
using Tao.OpenGl;

using MyGeometry;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;


using MRFWrapper;


/*
 * This scripts contains all functionalities about multi-way matching
 * and clustering.
 * */
namespace SmartArrangement
{
    public partial class MeshView: SimpleOpenGlControl
    {

        #region ///extract pattern with multi-way matching
        /// <summary>
        /// Runs the whole pipeline and returns the chosen MRF cost. It returns -1 early in
        /// embedding-only mode, and also when DoMRF is off and some cluster count produced output.
        /// It returns double.MaxValue when no graclus result file was found. The matrices are built
        /// in the order M1, M2, M3 because each one is read by index while building the next.
        /// </summary>
        public double ExtractPattern(List<ComponentGraph> graphs)
        {
            // Clears the matrices left from a previous call.
            M1 = M2 = M3 = null;

            //0) collect all part-arrangements from different graphs
            int cnt = 0;
            // processingIndex follows list order and later selects each graph's color offset in
            // the visualization graph.
            foreach (ComponentGraph grr in graphs)
                grr.processingIndex = cnt++;


            Win32.HiPerfTimer timer = new Win32.HiPerfTimer();
            //1) prepare all PAs and set a unique index
            List<PA> allPAs = new List<PA>();
            // Each PA's index equals its position in allPAs, and the PAs of one graph are
            // contiguous in graph order. M2 is read by position, and MRFExtractConsistentPA relies
            // on that contiguity for its per-graph PA ranges.
            int index = 0;
            foreach (ComponentGraph graph in graphs)
            {
                // Arrangements are built lazily and cached on the graph, so a later call reuses
                // them.
                if (graph.allPAs == null) graph.GetAllPartArrangements();
                allPAs.AddRange(graph.allPAs);
                foreach (PA pr in graph.allPAs)
                {
                    pr.index = index;
                    index++;
                }
            }

            //2) prepare all spatial-PAs and set a unique index
            List<SPA> allSPAs = new List<SPA>();
            // SPA indices restart from 0 and likewise equal positions in allSPAs, which are the
            // rows and columns of M1.
            index = 0;
            foreach (ComponentGraph graph in graphs)
            {
                if (graph.allSPAs == null) graph.GetAllSpatialPartArrangements();
                allSPAs.AddRange(graph.allSPAs);
                foreach (SPA pr in graph.allSPAs)
                {
                    pr.index = index;
                    index++;
                }
            }

            //3) make sure the matching-tag=0
            foreach (ComponentGraph graph in graphs)
            {
                graph.ResetNodesTags();
            }

            //4) combine all graph nodes and set unique index
            List<ComponentGraphNode> allGraphNodes = new List<ComponentGraphNode>();
            cnt = 0;
            foreach (ComponentGraph graph in graphs)
            {
                foreach (ComponentGraphNode node in graph.nodes)
                {
                    allGraphNodes.Add(node);
                    // cnt ends as the total node count over all graphs and becomes the size of M3.
                    // Each node.index is that node's row in M3.
                    node.index = cnt++;
                }
            }
            
            
            //-----------------------------------------------
            //5) compute M1
            //3.1) for each component-graph
            index = allSPAs.Count;
            Program.OutputText("computing M1 ...", false);
            timer.Start();
            this.M1 = new double[index, index];
            int spaCount = allSPAs.Count;
            // Only the upper triangle is scored and then mirrored, and pairs from the same graph
            // are skipped. M1 is therefore symmetric, with zeros on the diagonal and inside each
            // graph's own block.
            for (int ii = 0; ii < spaCount - 1; ii++)
            {
                SPA preSPA = allSPAs[ii];
                for (int jj = ii + 1; jj < spaCount; jj++)
                {
                    SPA folSPA = allSPAs[jj];
                    ///////////**** requirement 3: no reflection
                    if (preSPA.hostgraph == folSPA.hostgraph) continue;

                    // With the functional filter on, incompatible pairs come back as
                    // double.MaxValue.
                    double matchscorescore = MatchSPAs(preSPA, folSPA, true);

                    // Scores of 1e6 or more, including the MaxValue rejection, leave the entry at
                    // 0, and the M2 step reads 0 as no match. A descriptor distance of exactly 0
                    // is treated the same way there.
                    if (matchscorescore < 1e6)
                    {
                        this.M1[preSPA.index, folSPA.index] = matchscorescore;
                        this.M1[folSPA.index, preSPA.index] = matchscorescore;
                    }
                }
            }
            timer.Stop();
            Program.OutputText("time = " + timer.Duration, true);

            // In embedding-only mode every SPA pair is rescored, same-graph pairs included, using
            // the permutation-searching overload without the functional filter. M1 is then
            // embedded in 2D and the densest SPA is found. The method returns -1 without building
            // M2 or M3, and M1 stays set.
            if (opt.VisualizeEmbeddingOnly)
            {
                for (int ii = 0; ii < spaCount - 1; ii++)
                {
                    SPA preSPA = allSPAs[ii];
                    for (int jj = ii + 1; jj < spaCount; jj++)
                    {
                        SPA folSPA = allSPAs[jj];

                        int[] perm = null;
                        double matchscorescore = MatchSPAs(preSPA, folSPA, false, out perm);

                        if (matchscorescore < 1e6)
                        {
                            this.M1[preSPA.index, folSPA.index] = matchscorescore;
                            this.M1[folSPA.index, preSPA.index] = matchscorescore;
                            // Only scores strictly between 0 and DescriptorDistanceThreshold link
                            // the two SPAs as compatible, and the link is recorded in both
                            // directions.
                            if (IsAGoodSPAMatchScore(matchscorescore))
                            {
                                preSPA.AddCompatiblePATriplet(folSPA);
                                folSPA.AddCompatiblePATriplet(preSPA);
                            }
                        }
                        else throw new Exception();
                    }
                }

                EmbedMatrix(M1);

                // embeddingPoints is read by SPA position, so its order follows allSPAs.
                for (int ii = 0; ii < allSPAs.Count; ii++)
                    allSPAs[ii].embeddingPoint = embeddingPoints[ii];

                FindSPASpaceCentriod(allSPAs);

                return -1;
            }

            Program.OutputText("computing M2 ...", false);
            timer.Start();

            //-----------------------------------
            index = allPAs.Count;
            // M2 is a PA-by-PA matrix. Each matched SPA pair votes for every pair of part
            // arrangements that sit in the same slot.
            this.M2 = new double[index, index];

            spaCount = allSPAs.Count;
            for (int ii = 0; ii < spaCount - 1; ii++)
            {
                SPA preSPA = allSPAs[ii];
                for (int jj = ii + 1; jj < spaCount; jj++)
                {
                    SPA folSPA = allSPAs[jj];

                    double matchscorescore = M1[ii, jj];
                    // Zero entries, which stand for same-graph or rejected pairs, add nothing.
                    if (Math.Abs(matchscorescore)<1e-6) continue;
                    // Turns the distance into a similarity in (0, 1]; see GetConvolveScore.
                    double convolveScore = GetConvolveScore(matchscorescore);

                    // Slot k of preSPA is paired with slot k of folSPA, so folSPA must hold at
                    // least as many PAs as preSPA. Example: two SPAs of three PAs each with
                    // convolve score 0.6 add 0.6 to three PA pairs, in both directions.
                    int SPAPACount = preSPA.parrs.Count;
                    for (int k = 0; k < SPAPACount; k++)
                    {
                        int k_i = preSPA.parrs[k].index;
                        int k_j = folSPA.parrs[k].index;

                        //It should admit more than 100% compatibility between is and js.
                        this.M2[k_i, k_j] += convolveScore;
                        this.M2[k_j, k_i] += convolveScore;
                    }
                }
            }

            timer.Stop();
            Program.OutputText("time = " + timer.Duration, true);


            Program.OutputText("computing M3 ...", false);
            timer.Start();

            // Scales normalized M3 weights to integers for graclus: a weight w becomes
            // (int)(500*w), so any w below 0.002 counts as no edge.
            double threshold = 500;
            // M3 is node-by-node over all graphs and is sized by the node count cnt from step 4.
            this.M3 = new double[cnt, cnt];

            int allpaCount = allPAs.Count;
            for (int ii = 0; ii < allpaCount - 1; ii++)
            {
                PA preSPA = allPAs[ii];
                for (int jj = ii + 1; jj < allpaCount; jj++)
                {
                    PA folSPA = allPAs[jj];

                    // ii and jj are positions in allPAs, which equal PA.index, so this reads the
                    // entry M2 built for the pair.
                    double matchscore = this.M2[ii, jj];

                    if (matchscore<= 0) continue;
                    // Spreads the PA-level score onto node pairs of M3. For PAs with several nodes
                    // this recurses through child SPAs using M1.
                    FillMatrixEntry(preSPA, folSPA, matchscore, this.M3);
                }
            }
            timer.Stop();
            Program.OutputText("time = " + timer.Duration, true);
            //-----------------------------------------------
            
            //graclus matching
            HelperFunction.NormalizeData(this.M3);
            double[,] initM = ((double[,])this.M3.Clone());

            //5) confirm consistent-all quadruples
            //5.1) construct the SPA map
            int numM3 = cnt;
            Random rand = new Random();
            VisGraph jviz = new VisGraph();
            List<VisGraphNode> jnodes = new List<VisGraphNode>();
            List<VisGraphEdge> jedges = new List<VisGraphEdge>();
            //5.1.1) init the visgraph nodes positions
            double myradius = 150;
            // Places the nodes evenly on a circle of radius 150 centred at (170, 170). For
            // example, with 4 nodes, node 1 sits at angle pi/2, at position (170, 320).
            double _yitaa = 2.0 * Math.PI / numM3;
            int firsthostgraphIndex = allGraphNodes[0].hostgraph.processingIndex;
            for (int i = 0; i < numM3; i++)
            {
                double elem = i * _yitaa;
                double x = myradius * Math.Cos(elem) + myradius + 20;
                double y = myradius * Math.Sin(elem) + myradius + 20;
                VisGraphNode node = new VisGraphNode(allGraphNodes[i], new Vector2d(x, y));
                // Colors cycle per source graph, offset so that the first graph's nodes get
                // colorMall[0].
                node.color = colorMall[(allGraphNodes[i].hostgraph.processingIndex - firsthostgraphIndex) % colorMall.Length];
                jnodes.Add(node);
            }
            //5.1.2) buid edgemap
            for (int i = 0; i < numM3 - 1; i++)
                for (int j = i + 1; j < numM3; j++)
                {
                    int preSIndex = i, folSIndex = j;

                    // Uses the same integer test as the graclus file below, so the drawn edges and
                    // the written edges agree.
                    if ((int)(threshold * this.M3[preSIndex, folSIndex]) > 0)
                    {
                        VisGraphEdge edge = new VisGraphEdge(jnodes[i], jnodes[j]);
                        // Stronger links are drawn darker: weight 0.5 gives gray 127, and light
                        // edges are capped at 220.
                        edge.gray = (byte)((1 - this.M3[preSIndex, folSIndex]) * 255);
                        if (edge.gray > 220) edge.gray = 220;
                        jedges.Add(edge);
                    }
                }
            this.visgraph = new VisGraph(jnodes, jedges);


            //------output the final M3 as input to graclus --------            
            bool duplicated = false;
            // A node is kept only if some entry in its row, diagonal included, passes the
            // threshold. Isolated nodes are removed before clustering.
            bool[] labeled = new bool[numM3];
            // find all labeled nodes
            int radius_numnodes = 0;
            for (int i = 0; i < numM3; i++)
            {
                labeled[i] = false;
                for (int j = 0; j < numM3; j++)
                {
                    if ((int) (threshold*M3[i,j])>0)
                    {
                        radius_numnodes++;
                        labeled[i] = true;
                        break;
                    }
                }
            }

            List<ComponentGraphNode> nnodes = new List<ComponentGraphNode>();
            // Builds the compacted matrix by copying the rows and columns of kept nodes in their
            // original order.
            double[,] nmat = new double[radius_numnodes, radius_numnodes];
            int _si = 0;
            for (int i = 0; i < numM3; i++){
                if (labeled[i])
                {
                    nnodes.Add(allGraphNodes[i]);
                    int _sj=0;
                    for (int j = 0; j < numM3; j++)
                    {
                        if (labeled[j])
                        {
                            nmat[_si,_sj++] = M3[i,j];
                        }
                    }
                    _si++;
                }
                
            }
            numM3 = radius_numnodes;
            // From here on, allGraphNodes and M3 refer to the compacted node list, so graclus
            // output line i maps to nnodes[i].
            allGraphNodes = nnodes;
            M3 = nmat;

            int numedges = 0;
            // Counts each undirected edge once, as the header of the graclus file requires.
            for (int i = 0; i < numM3 - 1; i++)
            {
                for (int j = i + 1; j < numM3; j++)
                {
                    if ((int) (threshold*M3[i,j])>0)
                        numedges++;
                }
            }

            double minnGra = double.MaxValue;
            int[] pairsGra = null;
            int[] labelsGra = null;
            int minK = opt.ClusterNumber;
            int maxK = -1;
            foreach (ComponentGraph grr in graphs)
                if (maxK < grr.nodes.Count) maxK = grr.nodes.Count;
            // With OptimizeK, K runs from 2 up to one less than the largest node count of any
            // graph. Otherwise only ClusterNumber is tried, through the range [ClusterNumber,
            // ClusterNumber + 1).
            int startK = 2;
            if (!opt.OptimizeK) {
                startK = minK;
                maxK = minK + 1;
            }

            //------------------------------graclus
            StreamWriter outfile = new StreamWriter(".\\data\\_mygraph");
            timer.Start();
            outfile.WriteLine(numM3 + " " + numedges + " 1");
            for (int i = 0; i < numM3; i++)
            {
                for (int j = 0; j < numM3; j++)
                {
                    int costj = (int) (threshold * M3[i, j]);
                    if (costj > 0)
                    {
                        outfile.Write((j + 1) + " " + costj + " ");
                    }
                }
                outfile.WriteLine();
            }
            outfile.Close();

            // Converts M1 to similarities with Sigma2 and normalizes it, so MRFExtractConsistentPA
            // receives it as its SPA similarity matrix. FillMatrixEntry has already used the raw
            // scores by this point.
            Convert2SimilarityMat(M1, opt.Sigma2);
            HelperFunction.NormalizeData(M1);
            // -1 marks that no K has produced a result yet; FindMeanArrangement checks it.
            numFinalColors = -1;
            for (int currentK = startK; currentK < maxK; currentK++)
            {
                // MONO_IOMAP maps no arguments, and Mono's command line takes a backslash for an escape: the path has slashes.
                ExecuteCommand(".\\data\\graclus.exe", " -o ncut ./data/_mygraph " + currentK);
                // graclus writes its partition to the working directory as the input name plus
                // ".part." and K. If that file is missing, this K is skipped.
                string resultfile = ".\\_mygraph.part." + currentK;
                if (File.Exists(resultfile) == false) continue;

                StreamReader reader = new StreamReader(resultfile);
                char[] split = { ' ', '\t' };
                string str = "";
                List<int> _labels = new List<int>();
                int iii = 0;
                while (reader.Peek() > -1)
                {
                    str = reader.ReadLine();
                    string[] vir = str.Split(split);
                    // Each line holds, as its first token, the cluster id of the node at the same
                    // position.
                    int iivir = int.Parse(vir[0]);
                    _labels.Add(iivir);
                    AssignColor2Node(allGraphNodes[iii++], iivir);
                }
                reader.Close();
                // Deleting the result keeps a stale file from being read for the same K on a later
                // run.
                File.Delete(resultfile);

                // Without MRF the cost stays -1 for every K, and only a strictly lower cost
                // replaces the best, so the first K with a result file wins. Example: K=2 gives -1
                // < MaxValue and is kept; K=3 gives -1 again, which is not lower, so it is
                // ignored.
                double _mrf_cost = -1;
                int[] _MRFLabeling = null;
                if(opt.DoMRF)
                    MRFExtractConsistentPA(graphs, allPAs, M1, currentK, out _MRFLabeling, out _mrf_cost);

                // With MRF on, the K whose labeling has the lowest MRF cost is kept, together with
                // its graclus labels and its chosen PAs.
                if (minnGra > _mrf_cost)
                {
                    numFinalColors = currentK;//number of colors used
                    labelsGra = _labels.ToArray();
                    minnGra = _mrf_cost;
                    pairsGra = _MRFLabeling;
                }
            }
            Program.OutputText(" - min mrf cost = , " + minnGra + " - final K = " + numFinalColors, true);
            timer.Stop();
            Program.OutputText("time = " + timer.Duration, true);

            // Node colors from the last K tried are overwritten here with the labels of the chosen
            // K, shifted by iCOLORINDEX into the color table.
            if (labelsGra != null)
            {
                //static color clamping
                finalConsistentArrangements = new List<PA>();
                finalPAs = new List<PA>();
                int ggg = 0;
                foreach (int cid in labelsGra)
                {
                    AssignColor2Node(allGraphNodes[ggg], cid + iCOLORINDEX);
                    AssignClassId2Node(allGraphNodes[ggg], cid + iCOLORINDEX);
                    ggg++;
                }

                // pairsGra holds one label per graph, chosen by the MRF; it is null when DoMRF is
                // off.
                if (pairsGra != null)
                {
                    for (int i0 = 0; i0 < pairsGra.Length; i0++)
                    {
                        // Each label is a position in allPAs.
                        int jindex = pairsGra[i0];
                        PA myPr = allPAs[jindex];

                        //--------------------------
                        //-zero: make a note on this graph by clearing colors
                        var gx = myPr.hostgraph;
                        finalPAs.Add(myPr);
                        foreach (ComponentGraphNode _node in gx.nodes)
                        {
                            // Host-graph nodes outside the chosen PA are reset to the default
                            // color, so only the chosen arrangement keeps its cluster colors.
                            if (myPr.nodes.Contains(_node) == false) AssignColor2Node(_node, DEFAULTCOLORINDEX);// default color
                        }

                        //--------------------------
                        //first: identify the part group, only the consistent nodes will left
                        PA myConsistentPR = GetConsistentColoredPA(myPr);

                        // GetConsistentColoredPA has merged the PA's nodes by cluster color,
                        // giving one node per color.
                        finalConsistentArrangements.Add(myConsistentPR);
                    }
                }
            }

            //find the mean arrangement
            FindMeanArrangement();

            //confirm memory
            M1 = null;
            // Releases the matrices before returning; nothing reads them after this call.
            M2 = null;
            M3 = null;
            GC.Collect();

            return minnGra;
        }
        #endregion

        /// <summary>
        /// Picks one part arrangement per graph by solving a fully connected MRF. Each graph is a
        /// site, and every PA across all graphs is a label. The labeling and its cost come back
        /// through the out parameters.
        /// </summary>
        public unsafe void MRFExtractConsistentPA(List<ComponentGraph> graphs, List<PA> _allPAs, double[,] matSPASimilarity, int kcluster, out int[] outlabels, out double _mrf_cost) 
        {
            int numPA = _allPAs.Count;
            double[] costMat = new double[numPA * numPA];
            // costMat is a row-major numPA x numPA table of label-to-label costs, and its diagonal
            // stays 0.
            for (int i = 0; i < numPA - 1; i++)
            {
                PA paI = _allPAs[i];
                for (int j = i + 1; j < numPA; j++)
                {
                    PA paJ = _allPAs[j];
                    int ix = i * numPA + j;
                    int jx = j * numPA + i;

                    // Two PAs from the same graph get MRFBIGCONSTANT as their pairwise cost.
                    if (paI.hostgraph == paJ.hostgraph)
                    {
                        costMat[jx] = costMat[ix] = MRFBIGCONSTANT; 
                        continue;
                    }

                    costMat[jx] = costMat[ix] = ComputeColoredPADistance(paI,paJ,matSPASimilarity, kcluster);
                }
            }

            int numGraph = graphs.Count;
            // labelCost is row-major by site. Entry i*numPA+j costs 1 if PA j belongs to graph i
            // and MRFBIGCONSTANT otherwise, which confines each graph to its own PAs.
            double[] labelCost = new double[numPA * numGraph];
            for (int i = 0; i < numGraph; i++)
            {
                ComponentGraph g = graphs[i];
                for (int j = 0; j < numPA; j++)
                {
                    PA pr = _allPAs[j];
                    if (pr.hostgraph != g)
                    {
                        labelCost[i * numPA + j] = MRFBIGCONSTANT;
                        continue;
                    }
                    labelCost[i * numPA + j] = 1;
                }
            }

            // Every pair of graphs is an MRF edge. For example, 4 graphs give 6 pairs, stored flat
            // as 0,1 0,2 0,3 1,2 1,3 2,3; a single graph gives none.
            int numPairs = (numGraph * (numGraph - 1)) / 2;
            int[] pairCost = new int[numPairs*2];
            int ppp = 0;
            for (int i = 0; i < numGraph - 1; i++)
                for (int j = i + 1; j < numGraph; j++)
                {
                    pairCost[ppp] = i;
                    pairCost[ppp + 1] = j;
                    ppp += 2;
                }
            double[] pairWeight = new double[numPairs];
            for (int i = 0; i < numPairs; i++)
            {
                pairWeight[i] = 1;                
            }

            int[] _mrf_labeling = new int[numGraph];
            int mrfiteration = 100;
            // graphEnd holds the last PA index of each graph; for example, PA counts 3 and 2 give
            // [2, 4]. This assumes _allPAs lists each graph's PAs contiguously in graph order.
            int[] graphEnd = new int[numGraph];
            int _sumePA = 0;
            for (int i = 0; i < numGraph; i++)
            {
                _sumePA += graphs[i].allPAs.Count;
                graphEnd[i] = _sumePA - 1;
            }
            MarkovRandomField mrf = new MarkovRandomField();
            double mrfCostFinal = 0;
            // fixed pins the managed arrays so the garbage collector cannot move them while the
            // native solver reads them and writes the labeling into _mrf_labeling.
            fixed (int* __init_pairs = pairCost, __prstarts=graphEnd, __final_labeling = _mrf_labeling)
            {
                fixed (double* __labelcost = labelCost, __labeldist= costMat, __pairweights= pairWeight)
                {
                    // Runs 100 iterations, and the returned value is taken as the cost of the
                    // final labeling.
                    double tmpCost = mrf.run(numGraph, numPA, __labelcost, numPairs, __init_pairs, __labeldist, mrfiteration, __pairweights, __prstarts, __final_labeling);
                    mrfCostFinal = tmpCost;
                }
            }
            outlabels = _mrf_labeling;
            _mrf_cost = mrfCostFinal;
        }

        /// <summary>
        /// Averages the bounding-box centers and scales of all nodes in the final consistent
        /// arrangements, per cluster color, and builds one cuboid for each color that has nodes.
        /// Each node's colorIndex must lie in 0..numFinalColors-1, because it indexes the arrays
        /// directly.
        /// </summary>
        public void FindMeanArrangement()
        {
            // Nothing is built when no K produced a result or no arrangements have been extracted
            // yet.
            if (finalConsistentArrangements==null || numFinalColors < 0) return;

            int numColorHits = numFinalColors;
            Vector3d[] cps = new Vector3d[numColorHits];
            Vector3d[] scales = new Vector3d[numColorHits];
            int[] nums = new int[numColorHits];
            for (int i = 0; i < numColorHits; i++)
            {
                cps[i] = new Vector3d();
                scales[i] = new Vector3d();
            }
            
            foreach (PA p in finalConsistentArrangements)
            {
                foreach(ComponentGraphNode n in p.nodes)
                {
                    int c = n.colorIndex;
                    cps[c] += n.boundingBox.center.pos;
                    scales[c] += n.boundingBox.scale;
                    nums[c] += 1;
                }
            }

            this.meanConsistentArrangement = new List<PolyProxy>();
            for (int i = 0; i < numColorHits; i++)
            {
                if (nums[i] > 0)
                {
                    // Example: two nodes of one color centred at (0,0,0) and (2,0,0) average to
                    // (1,0,0).
                    cps[i] /= nums[i];
                    scales[i] /= nums[i];
                    // Half of the averaged scale is passed to CreateCuboid.
                    PolyProxy tmp = PolyProxy.CreateCuboid(cps[i], scales[i] / 2);
                    this.meanConsistentArrangement.Add(tmp);
                }
            }
        }

        /// <summary>
        /// Groups the PA's nodes by colorIndex and returns a new PA on the same host graph, with
        /// one newly built node per color. Symmetry-merged nodes are not merged; their leaf nodes
        /// are added instead. Example: colors [2, 3, 2] give one merged node for the two color-2
        /// nodes and one for the color-3 node.
        /// </summary>
        public PA GetConsistentColoredPA(PA pr)
        {
            List<ComponentGraphNode> _polycuboids_P = new List<ComponentGraphNode>();
            int nnn = pr.nodes.Count;
            bool[] visited = new bool[nnn];
            for (int j = 0; j < nnn; j++)
            {
                // visited marks nodes already placed in an earlier color group, so each color is
                // grouped once.
                if (visited[j]) continue;
                int jcolor = pr.nodes[j].colorIndex;

                List<ComponentGraphNode> sameColorCuboids = new List<ComponentGraphNode>();
                sameColorCuboids.Add(pr.nodes[j]);
                visited[j] = true;
                for (int _jj = j + 1; _jj < nnn; _jj++)
                {
                    int _jjcolor = pr.nodes[_jj].colorIndex;
                    if (_jjcolor == jcolor)
                    {
                        sameColorCuboids.Add(pr.nodes[_jj]);
                        visited[_jj] = true;
                    }
                }

                //check merged-symmetry cuboids
                List<ComponentGraphNode> tobecheckysym = new List<ComponentGraphNode>();
                // Removing inside the loop shifts the list, so i0 steps back to revisit the same
                // position.
                for (int i0 = 0; i0 < sameColorCuboids.Count; i0++)
                {
                    var tmp = sameColorCuboids[i0];
                    if (tmp.issymmetrymerge)
                    {
                        tobecheckysym.Add(tmp);
                        sameColorCuboids.Remove(tmp);
                        i0--;
                    }
                }
                foreach (var tmp in tobecheckysym)
                {
                    ComponentGraphNode node1 = tmp;
                    List<ComponentGraphNode> symleaves = node1.GetLeafNodes();
                    _polycuboids_P.AddRange(symleaves);
                }

                // A group made only of symmetry-merged nodes adds no merged node.
                if (sameColorCuboids.Count > 0)
                {
                    //set up the merged bounding-box
                    ComponentGraphNode mergedGraphNode = new ComponentGraphNode(sameColorCuboids);
                    _polycuboids_P.Add(mergedGraphNode);
                }
            }
            PA _myConsistentPR = new PA(pr.hostgraph, _polycuboids_P);
            return _myConsistentPR;
        }


        #region ///////////////functional function

        /*
         * Higher-level matching function
         *  - do not have reflection matching
         *  - should has the spatial descriptor less than the threshold
         *  */
        #region ----------matchAPairPartArrangement-------------
        public double MatchSPAs(SPA p1, SPA p2, bool userFuncFilter)
        {
            // Scores two SPAs by the distance between their idescriptor arrays, keeping parts in
            // their stored order. With userFuncFilter, a functional mismatch of the whole SPAs or
            // of any same-slot PA pair returns double.MaxValue. p2 must hold at least as many PAs
            // as p1.
            int pNum = p1.parrs.Count;
            int[] corrspondence = DefaultCorrespondence(pNum);
            double score = double.MaxValue;
            bool validCorrespondence = true;

            if (userFuncFilter)
            {
                if (!IsFunctionalCompatible(p1.functionalities, p2.functionalities))
                    return double.MaxValue;
                for (int jj = 0; jj < pNum; jj++)
                {
                    PA pr1 = p1.parrs[jj];
                    PA pr2 = p2.parrs[jj];
                    if (!IsFunctionalCompatible(pr1.functionalities, pr2.functionalities))
                    {
                        validCorrespondence = false;
                        break;
                    }
                }
            }

            if (!validCorrespondence)
            {
                return double.MaxValue;
            }

            double[] d1 = p1.idescriptor;
            double[] d2 = p2.idescriptor;
            // Smaller is better; ExtractPattern stores only values below 1e6 in M1.
            double currentCost = ComputeDistance(d1, d2);
            if (currentCost < score)
            {
                score = currentCost;
            }

            return score;
        }

        /// <summary>
        /// Tries every ordering of p1's parts against p2's fixed order and returns the lowest cost,
        /// with the winning ordering in _perm. If no ordering passes the filter, _perm stays the
        /// default correspondence and the score is double.MaxValue.
        /// </summary>
        public double MatchSPAs(SPA p1, SPA p2, bool userFuncFilter, out int[] _perm)
        {
            //p1 is the predicate
            int pNum = p1.parrs.Count;
            int[] corrspondence = DefaultCorrespondence(pNum);
            _perm = corrspondence;

            //permute the correspondence
            List<int[]> permutation = new List<int[]>();
            // n parts give n! orderings (3 parts give 6), so the work grows quickly with the part
            // count.
            HelperFunction.permutation(corrspondence, 0, permutation);

            double score = Double.MaxValue;
            foreach (var iv in permutation)
            {
                bool validCorrespondence = true;
                if (userFuncFilter)
                {
                    // This whole-SPA test does not depend on the ordering; a mismatch ends the
                    // search at once.
                    if (!IsFunctionalCompatible(p1.functionalities, p2.functionalities))
                        return double.MaxValue;
                    for (int jj = 0; jj < pNum; jj++)
                    {
                        PA pr1 = p1.parrs[iv[jj]];
                        PA pr2 = p2.parrs[jj];
                        if (!IsFunctionalCompatible(pr1.functionalities, pr2.functionalities))
                        {
                            validCorrespondence = false;
                            break;
                        }
                    }
                }

                if (!validCorrespondence)
                {
                    continue;
                }

                // For each consecutive pair of parts, collects the distance between every point of
                // one bounding box and every point of the next. This is done once for p1 in
                // permuted order and once for p2. With a single part, both lists stay empty.
                List<double> bbDis1 = new List<double>();
                List<double> bbDis2 = new List<double>();
                for (int jj = 0; jj < pNum - 1; jj++)
                {
                    PA pr1 = p1.parrs[iv[jj]];
                    PA pr2 = p2.parrs[jj];
                    PA pr1_ = p1.parrs[iv[jj+1]];
                    PA pr2_ = p2.parrs[jj+1];
                    
                    foreach (Point3 d1 in pr1.boundingBox.points3)
                    {
                        Point3 t1 = d1;
                        foreach (Point3 d2 in pr1_.boundingBox.points3)
                        {
                            Point3 t2 = d2;
                            double distance = (t2.pos - t1.pos).Length();                            
                            bbDis1.Add(distance);
                        }
                    }
                    
                    foreach (Point3 d1 in pr2.boundingBox.points3)
                    {
                        Point3 t1 = d1;
                        foreach (Point3 d2 in pr2_.boundingBox.points3)
                        {
                            Point3 t2 = d2;
                            double distance = (t2.pos - t1.pos).Length();
                            bbDis2.Add(distance);
                        }
                    }
                }

                double[] bb1 = bbDis1.ToArray();
                double[] bb2 = bbDis2.ToArray();
                double nor1 = HelperFunction.NormalizeData(bb1);
                double nor2 = HelperFunction.NormalizeData(bb2);
                double ratio = Math.Abs(nor1-nor2) / Math.Abs(nor1+nor2);

                // Keeps the lowest cost and its ordering; on a tie, the earlier ordering stays.
                double currentCost = ComputeDistance(bb1, bb2);
                if (currentCost < score)
                {
                    _perm = iv;
                    score = currentCost;
                }

                // Without useBestCorrespondence, the first ordering that passes the filter decides
                // the score.
                if (!useBestCorrespondence) break;
            }
            return score;
        }

        #endregion

        #region ---------------- Record best PA-------------

        /// <summary>
        /// Snapshots the current color of every node in the graphs being processed into
        /// oldColorIndex, and keeps the current consistent arrangements. The list is shared, not
        /// copied. AssignRecordedBestArrangement restores both.
        /// </summary>
        public void MakeRecordofBestArrangements()
        {
            if (currGraphs2Process == null) return;

            tmpConsistentArrangements = finalConsistentArrangements;
            int gnum = currGraphs2Process.Count;
            //find all the colored PARs
            foreach (ComponentGraph _ggg in currGraphs2Process)
            {
                foreach (ComponentGraphNode _node in _ggg.nodes)
                    _node.oldColorIndex = _node.colorIndex;
            }
        }

        /// <summary>
        /// Restores the snapshot through AssignColor2Node, so leaves, reference nodes and mesh
        /// components are recolored as well.
        /// </summary>
        public void AssignRecordedBestArrangement()
        {
            if (currGraphs2Process == null) return;

            finalConsistentArrangements = tmpConsistentArrangements;
            int gnum = currGraphs2Process.Count;
            //find all the colored PARs
            foreach (ComponentGraph _ggg in currGraphs2Process)
            {
                foreach (ComponentGraphNode _node in _ggg.nodes)
                {
                    AssignColor2Node(_node, _node.oldColorIndex);
                }
            }
        }

        #endregion

        #region ---------convert score functions----
        
        /// <summary>
        /// Accepts only scores strictly between 0 and DescriptorDistanceThreshold, so a distance of
        /// exactly 0 does not count as a good match.
        /// </summary>
        public bool IsAGoodSPAMatchScore(double score)
        {
            return  score > 0 && score< opt.DescriptorDistanceThreshold;
        }

        #endregion

        /*
         * Mid-level function
         * */
        #region ---------spatial matching score convolution
        public double GetConvolveScore(double s)
        {
            // Applies a Gaussian kernel exp(-s^2 / (2*Sigma2)) with Sigma2 used as the variance.
            // s=0 gives 1, and s=1 with Sigma2=0.5 gives exp(-1), about 0.37.
            double score;
            score = Math.Exp(-s * s / (2 * opt.Sigma2));

            return score;
        }
        #endregion

        #region ---------M1 operations--------------

        public void SaveMatrix2File(double[,] mat, string file)
        {
            // Writes one matrix row per line, with entries separated by spaces and a trailing
            // space.
            StreamWriter outw = new StreamWriter(file);
            int rows = mat.GetLength(0);
            int cols = mat.GetLength(1);
            for (int j = 0; j < rows; j++)
            {
                for (int k = 0; k < cols; k++)
                {
                    outw.Write(mat[j, k] + " ");
                }
                outw.WriteLine();
            }
            outw.Close();
        }

        public void PrintMatrix(double[,] mat)
        {
            int rows = mat.GetLength(0);
            int cols = mat.GetLength(1);
            Program.OutputText("---------------------------------mat[" + rows + ", " + cols + "]---------------------", true);
            for (int j = 0; j < rows; j++)
            {
                for (int k = 0; k < cols; k++)
                {
                    // Prints each entry to two decimals; the empty call after the row ends the
                    // line.
                    Program.OutputText(mat[j, k].ToString("#0.00") + " ", false);
                }
                Program.OutputText("", true);
            }
        }

        //spatial descriptor density
        public void FindSPASpaceCentriod(List<SPA> spas)
        {
            // Finds the SPA whose 2D embedding point has the most neighbors from other graphs
            // inside a square window of half-width DensityWindowSize, then shows that SPA's host
            // graph. Because the comparisons are strict, ties keep the first SPA found, and counts
            // of 0 everywhere select nothing.
            int distance = opt.DensityWindowSize;

            int maxCounter = 0;
            SPA maxSPA = null;
            foreach (SPA spai in spas)
            {
                Vector2d ptj = spai.embeddingPoint;
                int counter = 0;
                foreach (SPA spaj in spas)
                {
                    // SPAs from the same graph are not counted as neighbors.
                    if (spaj == spai || spaj.hostgraph == spai.hostgraph) continue;
                    Vector2d ptk = spaj.embeddingPoint;
                    Vector2d diff = ptk - ptj;
                    if (Math.Abs(diff.x) < distance && Math.Abs(diff.y) < distance)
                        counter++;
                }

                if (counter > maxCounter)
                {
                    maxCounter = counter;
                    maxSPA = spai;
                }

            }

            if (maxSPA != null)
            {
                Program.OutputText("spa space center = " + maxSPA.hostgraph.objfilename, true);
                Program.OutputText("- density = " + maxCounter, true);
                // Makes the densest SPA's graph the current one and redraws.
                this.currentComponentGraph = maxSPA.hostgraph;
                this.Refresh();
            }
        }

        public void DistributeScore(List<PA> parrs, List<double> parrValues, double weight, double[,] mat)
        {
            // Pairs the first PA with each other PA and adds that PA's value times weight.
            // parrValues[0] is not used, and parrs must not be empty.
            int parrNumber = parrs.Count;
            PA min_pa = parrs[0];
            for (int jj = 1; jj < parrNumber; jj++)
            {
                PA cur_pr = parrs[jj];
                double distributeValue = parrValues[jj] * weight;
                FillMatrixEntry(min_pa, cur_pr, distributeValue, mat);
            }
        }


        /// <summary>
        /// Adds val to the node-level matrix for a PA pair, symmetrically. If either PA has one
        /// node, val is split over the other PA's nodes by ComputeVolumeRatios; otherwise the pair
        /// is refined through child SPAs and recursed. Example: a one-node PA against a PA with
        /// ratios 0.75 and 0.25, with val 0.8, adds 0.6 and 0.2.
        /// </summary>
        public void FillMatrixEntry(PA pa1, PA pa2, double val, double[,] mat)
        {
            if (pa1.nodes.Count == 1 || pa2.nodes.Count == 1)
            {
                PA prTarget = pa2;
                int ind = pa1.nodes[0].index;
                // When both PAs have one node, this branch applies and the single node pair
                // receives all of val.
                if (pa2.nodes.Count == 1)
                {
                    prTarget = pa1;
                    ind = pa2.nodes[0].index;
                }
                double[] volumeRatios = ComputeVolumeRatios(prTarget);
                int incountert = 0;
                foreach (ComponentGraphNode ele in prTarget.nodes)
                {
                    double _add = val * volumeRatios[incountert++];
                    mat[ind, ele.index] += _add;
                    mat[ele.index, ind] += _add;
                }
            }
            else // complicated
            {
                // Picks the child SPA pair with the smallest positive score in the M1 field,
                // skipping zero entries, which mean no match. ExtractPattern calls this while M1
                // still holds raw scores, before converting it to similarities.
                double tmpmin = double.MaxValue;
                SPA kidSPA1 = null;
                SPA kidSPA2 = null;
                foreach (SPA kid1 in pa1.kidSPAs)
                {
                    foreach (SPA kid2 in pa2.kidSPAs)
                    {
                        double kvalue = M1[kid1.index, kid2.index];
                        if (tmpmin > kvalue && kvalue > 0)
                        {
                            kidSPA1 = kid1;
                            kidSPA2 = kid2;
                            tmpmin = kvalue;
                        }
                    }
                }

                // If no child pair has a positive score, nothing is added.
                if (kidSPA1 != null && kidSPA2 != null)
                {   
                    int pcountert = kidSPA1.parrs.Count;
                    for (int prindex = 0; prindex < pcountert; prindex++)
                    {
                        // Splits val evenly across the aligned part pairs; for example, 0.9 over 3
                        // slots gives 0.3 each. Each pair then recurses until a one-node PA is
                        // reached.
                        FillMatrixEntry(kidSPA1.parrs[prindex], kidSPA2.parrs[prindex], val / pcountert, mat);
                    }
                }
            }
        }

        /// <summary>
        /// Weights each node by how much the arrangement's bounding box shrinks when that node is
        /// left out, then normalizes the weights to sum to 1. Example: a box of volume 8 that
        /// shrinks to 6 without node 0 and stays 8 without node 1 gives raw values 0.25 and 0, and
        /// final weights 1 and 0.
        /// </summary>
        public double[] ComputeVolumeRatios(PA parr)
        {
            int num = parr.nodes.Count;
            // A single node takes the whole weight.
            if (num < 2) return new double[] { 1 };

            double[] val = new double[num];
            //the bounding-box of a part-arrangement
            double volume = parr.boundingBox.GetVolume();
            double sum_of_volume = 0;
            for (int i = 0; i < num; i++)
            {
                //delete one cuboid and compute a new merged bounding-box
                List<PolyProxy> allcuboids = new List<PolyProxy>();
                for (int j = 0; j < num; j++)
                {
                    if (j != i)
                    {
                        allcuboids.Add(parr.nodes[j].boundingBox);
                    }
                }
                double minus_volume = HelperFunction.FindBoundingBox(allcuboids).GetVolume();

                val[i] = 1.0 - minus_volume / volume;
                sum_of_volume += val[i];
            }

            // If no node changes the box, every weight is set to 1 instead of being normalized.
            if (Math.Abs(sum_of_volume) < 1e-12)
            {
                Program.OutputText("error might happen: sum_of_volume close to 0!!!!!", true);
                for (int i = 0; i < num; i++)
                {
                    val[i] = 1;
                }
            }
            else
            {
                for (int i = 0; i < num; i++)
                {
                    val[i] /= sum_of_volume;
                }
            }
            return val;
        }

        /// <summary>
        /// Weights nodes by their share of the summed node volumes; for example, volumes 1 and 3
        /// give 0.25 and 0.75. Throws when the volumes sum to less than 1e-6.
        /// </summary>
        public double[] ComputeVolumeRatios2(PA parr)
        {
            int num = parr.nodes.Count;
            if (num < 2) return new double[] { 1 };

            double[] val = new double[num];
            double sum_of_volume = 0;
            for (int i = 0; i < num; i++)
            {
                double volumei = parr.nodes[i].boundingBox.GetVolume();
                val[i] = volumei;
                sum_of_volume += volumei;
            }

            if (Math.Abs(sum_of_volume) < 1e-6)
                throw new ArgumentException("volume sum = 0!");
            for (int i = 0; i < num; i++)
            {
                val[i] /= sum_of_volume;
            }
            return val;
        }

        /// <summary>
        /// Sets a node's colorIndex and its color from colorMall, then passes the color on. A node
        /// with kids passes it to every leaf and each leaf's mesh component; otherwise it goes to
        /// the reference node if one exists, else to the node's own mesh component. Returns false
        /// only for a node with kids but no leaf nodes. colorIndex must be a valid position in
        /// colorMall.
        /// </summary>
        public bool AssignColor2Node(ComponentGraphNode node, int colorIndex)
        {
            Color color = colorMall[colorIndex];
            node.colorIndex = colorIndex;
            node.color = color;

            bool changeColor = false; 
            if (node.kids != null)
            {
                List<ComponentGraphNode> leafNodes = node.GetLeafNodes();
                foreach (ComponentGraphNode kidNode in leafNodes)
                {
                    kidNode.cuboidMeshComponent.color = color;
                    kidNode.colorIndex = colorIndex;
                    kidNode.color = color;
                    changeColor = true;
                }
            }
            else
            {
                if (node.referencenode != null)
                {
                    node.referencenode.color = color;
                    node.referencenode.colorIndex = colorIndex;
                    // tag is set on the node that takes the color.
                    node.referencenode.tag = true;
                    changeColor = true;
                }
                else
                {
                    node.cuboidMeshComponent.color = color;
                    node.tag = true;
                    changeColor = true;
                }
            }
            return changeColor;
        }

        //for visualize the segments, from 0 to kids.size
        public void AssignClassId2Node(ComponentGraphNode node, int classId)
        {
            // The same cluster id is given to the node, its reference node and all its leaf nodes.
            node.clusterId = classId;
            //reference nodes
            if (node.referencenode != null)
                node.referencenode.clusterId = classId;
            List<ComponentGraphNode> leaf_nodes = node.GetLeafNodes();
            foreach (ComponentGraphNode tmp_node in leaf_nodes)
            {
                tmp_node.clusterId = classId;
            }
        }

        #endregion
        #endregion


        #region ------------mrf functions , mostly for debug use ----------------
        /// <summary>
        /// Recomputes the cost of an MRF labeling using the same flat layouts
        /// MRFExtractConsistentPA passes to the solver. It sums each site's unary label cost plus,
        /// for every pair, the label-to-label cost; pair weights are not applied. Example: with 4
        /// labels, labels [0, 3] add labelCost[0] and labelCost[7], plus labelDist[3] for the pair
        /// (0, 1).
        /// </summary>
        public double ComputeMRFCost(int[] labels, double[] labelCost, double[] labelDist, int[] pairs, int npairs, int numlabels, int numnodes)
        {
            double totalCost = 0;
            int i = 0;
            int l;
            for (; i < numnodes; i++)
            {
                l = labels[i];
                totalCost += labelCost[i * numlabels + l];
            }

            i = 0;
            int k = 0;
            for (; i < npairs; i++, k += 2)
            {
                int l1 = labels[pairs[k]];
                int l2 = labels[pairs[k + 1]];
                double c = labelDist[l1 * numlabels + l2];
                totalCost += c;
            }

            return totalCost;
        }
        #endregion
    }
}
