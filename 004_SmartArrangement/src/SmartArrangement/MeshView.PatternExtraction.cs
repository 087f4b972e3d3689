/*
 * Finds arrangement patterns shared by several component graphs and clusters their nodes by those
 * patterns. Every spatial part arrangement (SPA), part arrangement (PA) and node gets a global
 * index. SPA pair scores (M1) are pushed down to PA pairs (M2) and then to node pairs (M3). M3 is
 * written as a weighted graph, partitioned by the external graclus tool for one or more cluster
 * counts K, and each K is optionally scored by an MRF that picks one PA per graph. The lowest-cost
 * K sets the final node colors, the chosen arrangements and their mean cuboids. M1, M2 and M3 are
 * shared fields that are rebuilt here on each call and released at the end.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using System.IO;

using Tao.OpenGl;
using Tao.Platform;
using Tao.Platform.Windows;

using MyGeometry;

namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Returns the lowest MRF cost over the tried K. It returns -1 in embedding-only mode, -1
        /// when K is tried without the MRF, and double.MaxValue when graclus produced no partition
        /// file.
        /// </summary>
        public double ExtractPattern(List<ComponentGraph> graphs)
        {
            // The matrices are rebuilt from scratch on each call, so earlier results are dropped
            // first.
            M1 = null;
            M2 = null;
            M3 = null;

            // processingIndex is the graph's position in the list; node colors below are picked
            // from it.
            int graphid = 0;
            foreach (ComponentGraph tg in graphs)
            {
                tg.processingIndex = graphid;
                graphid++;
            }

            Win32.HiPerfTimer m_timer = new Win32.HiPerfTimer();
            List<PA> allfpas = new List<PA>();
            int tcount = 0;
            foreach (ComponentGraph tg in graphs)
            {
                if (tg.allPAs == null)
                {
                    tg.GetAllPartArrangements();
                }

                allfpas.AddRange(tg.allPAs);

                foreach (PA pr in tg.allPAs)
                {
                    // The PA index is global across all graphs and equals the PA's position in
                    // allfpas, so it can address rows and columns of M2 directly.
                    pr.index = tcount;
                    tcount++;
                }
            }

            List<SPA> allfsparr = new List<SPA>();
            tcount = 0;
            foreach (ComponentGraph tg in graphs)
            {
                if (tg.allSPAs == null)
                {
                    tg.GetAllSpatialPartArrangements();
                }

                allfsparr.AddRange(tg.allSPAs);

                foreach (SPA ps in tg.allSPAs)
                {
                    // The SPA index equals the SPA's position in allfsparr, which lets M1[i, j]
                    // below be read by list position.
                    ps.index = tcount;
                    tcount++;
                }
            }

            // prepare for output
            foreach (ComponentGraph tg in graphs)
            {
                tg.ResetNodesTags();
            }

            List<ComponentGraphNode> allnodes = new List<ComponentGraphNode>();
            int nodecount = 0;
            foreach (ComponentGraph tg in graphs)
            {
                foreach (ComponentGraphNode tn in tg.nodes)
                {
                    allnodes.Add(tn);
                    // The node index is global across graphs, in the same order as allnodes, and
                    // gives the row and column of M3.
                    tn.index = nodecount++;
                }
            }

            int N = allfsparr.Count;

            Program.OutputText("computing M1 ...", false);

            m_timer.Start();
            // M1 is symmetric with a zero diagonal. Pairs from the same graph stay zero, as do
            // scores at or above 1000000, so zero means no match in the later passes.
            M1 = new double[N, N];
            int sl = allfsparr.Count;
            for (int i = 0; i < sl - 1; i++)
            {
                SPA sp = allfsparr[i];
                for (int j = i + 1; j < sl; j++)
                {
                    SPA ppp = allfsparr[j];
                    if (sp.hostgraph != ppp.hostgraph)
                    {
                        double score = MatchSPAs(sp, ppp, true);
                        if (score < 1000000)
                        {
                            M1[sp.index, ppp.index] = score;
                            M1[ppp.index, sp.index] = score;
                        }
                    }
                }
            }
            m_timer.Stop();
            Program.OutputText("time = " + m_timer.Duration, true);
            

            // Here every pair is scored, including pairs from the same graph. Good matches are
            // recorded as compatible on both SPAs, M1 is embedded, and the method returns -1
            // without clustering or writing files.
            if (opt.VisualizeEmbeddingOnly)
            {  // if we only want to visualize the embedding result (not output file) 

                for (int i = 0; i < sl - 1; i++)
                {
                    SPA sp = allfsparr[i];
                    for (int j = i + 1; j < sl; j++)
                    {
                        SPA ppp = allfsparr[j];
                        int[] parallelparrs = null;
                        double score = this.MatchSPAs(sp, ppp, false, out parallelparrs);
                        if (score < 1000000)
                        {
                            M1[sp.index, ppp.index] = score;
                            M1[ppp.index, sp.index] = score;

                            if (IsAGoodSPAMatchScore(score))
                            {
                                sp.AddCompatiblePATriplet(ppp);
                                ppp.AddCompatiblePATriplet(sp);
                            }
                        }
                        else
                        {
                            // Any score at or above 1000000 aborts the embedding path.
                            throw new System.Exception();
                        }

                    }
                }

                // embedding 
                EmbedMatrix(M1);
                
                // embeddingPoints is filled by EmbedMatrix and is read in the same order as
                // allfsparr.
                for (int i = 0; i < allfsparr.Count; i++)
                {
                    allfsparr[i].embeddingPoint = embeddingPoints[i];
                }

                FindSPASpaceCentriod(allfsparr);

                return -1;
            }
            
            // M2 is indexed by global PA index, so its size is the PA count, not the SPA count.
            N = allfpas.Count;
            
            Program.OutputText("computing M2 ...", false);
            m_timer.Start();
            M2 = new double[N, N];
            sl = allfsparr.Count;
            for (int i = 0; i < sl - 1; i++)
            {
                SPA spp = allfsparr[i];
                for (int j = i + 1; j < sl; j++)
                {
                    SPA spq = allfsparr[j];

                    double score = M1[i, j];

                    // Zero entries from M1 mark unmatched or same-graph pairs and contribute
                    // nothing.
                    if (System.Math.Abs(score) < 0.000001) continue;

                    double convolvescore = GetConvolveScore(score);

                    // The k-th PA of one SPA is paired with the k-th PA of the other. This relies
                    // on the order of parrs within an SPA matching across SPAs, and on spq having
                    // at least as many entries as spp.
                    for (int k = 0; k < spp.parrs.Count; k++)
                    {
                        PA ppi = spp.parrs[k];
                        PA ppj = spq.parrs[k];

                        int ppiid = ppi.index;
                        int ppjid = ppj.index;

                        // Contributions add up, so a PA pair that is shared by several matched SPA
                        // pairs gets the sum of their convolved scores.
                        M2[ppiid, ppjid] = M2[ppiid, ppjid] + convolvescore;
                        M2[ppjid, ppiid] = M2[ppjid, ppiid] + convolvescore;
                    }

                }
            }
            m_timer.Stop();
            Program.OutputText("time = " + m_timer.Duration, true);

            Program.OutputText("computing M3 ...", false);
            m_timer.Start();

            // Entries count as edges only when (int)(500 * value) > 0, meaning at least 0.002
            // after normalization. For example, 0.0019 * 500 = 0.95 truncates to 0 and the entry
            // is dropped.
            double scalefactor = 500;
            M3 = new double[allnodes.Count, allnodes.Count];

            #region fill M3, we don't need neighbor pafpa graph, since we can compute this afterwards
            sl = allfpas.Count;
            for (int i = 0; i < sl - 1; i++)
            {
                PA ppi = allfpas[i];
                for (int j = i + 1; j < sl; j++)
                {
                    PA ppj = allfpas[j];

                    double score = M2[i, j];
                    // Only PA pairs with positive accumulated support are spread onto node pairs.
                    if (score <= 0) continue;

                    FillMatrixEntry(ppi, ppj, score, M3);
                }
            }
            #endregion
            m_timer.Stop();
            Program.OutputText("time = " + m_timer.Duration, true);

            #region normalize M3 data
            HelperFunction.NormalizeData(M3);
            #endregion

            int N3 = allnodes.Count;

            List<VisGraphNode> visnodes = new List<VisGraphNode>();
            List<VisGraphEdge> visedges = new List<VisGraphEdge>();

            double radius = 150;
            // Nodes are laid out evenly on a circle of radius 150, shifted so that it sits in the
            // box from 20 to 320. For example, with 4 nodes, node 1 lies at angle π/2, at (170,
            // 320).
            double delAngle = 2.0 * System.Math.PI / N3;
            int colorbase = allnodes[0].hostgraph.processingIndex;
            for (int i = 0; i < N3; i++)
            {
                double angle = i * delAngle;
                double tx = radius * System.Math.Cos(angle) + radius + 20;
                double ty = radius * System.Math.Sin(angle) + radius + 20;
                VisGraphNode vgn = new VisGraphNode(allnodes[i], new Vector2d(tx, ty));
                // Colors are chosen relative to the first node's graph, so graph 0 of the list
                // gets colorMall[0], and the index wraps when there are more graphs than colors.
                vgn.color = colorMall[(allnodes[i].hostgraph.processingIndex - colorbase) % colorMall.Length];
                visnodes.Add(vgn);
            }

            for (int i = 0; i < N3 - 1; i++)
            {
                for (int j = i + 1; j < N3; j++)
                {
                    if ((int)(scalefactor * M3[i, j]) > 0)
                    {
                        VisGraphEdge nvge = new VisGraphEdge(visnodes[i], visnodes[j]);
                        // A stronger similarity gives a darker gray. For example, M3 = 0.9 gives
                        // (byte)(0.1 * 255) = 25, while M3 = 0.05 gives 242, which is capped to
                        // 220.
                        nvge.gray = (byte)((1.0 - M3[i, j]) * 255);
                        if (nvge.gray > 220) // do not use pure black color, since in matlab, 0
                            nvge.gray = 220;  // means unwanted color

                        visedges.Add(nvge);
                    }
                }
            }

            #region save visualization graph
            // The visualization graph keeps all nodes, including those that are dropped from M3
            // just below.
            visgraph = new VisGraph(visnodes, visedges);
            #endregion

            #region remove the null nodes

            {   // remove nodes with no edges
                // A node counts as connected if any entry in its row passes the threshold, the
                // diagonal included. ncount is then the size of the compacted matrix.
                bool[] NodesConnected = new bool[N3];
                int ncount = 0;
                for (int i = 0; i < N3; i++)
                {
                    NodesConnected[i] = false;
                    for (int j = 0; j < N3; j++)
                    {
                        if ((int)(scalefactor * M3[i, j]) > 0)
                        {
                            ncount++;
                            NodesConnected[i] = true;
                            break;
                        }
                    }
                }

                List<ComponentGraphNode> neweles = new List<ComponentGraphNode>();
                // Rows and columns of unconnected nodes are removed while keeping relative order,
                // so allnodes[i] still matches row i of the new M3.
                double[,] M3_new = new double[ncount, ncount];
                int curid = 0;
                for (int i = 0; i < N3; i++)
                {
                    if (NodesConnected[i])
                    {
                        neweles.Add(allnodes[i]);
                        int mycurid = 0;
                        for (int j = 0; j < N3; j++)
                        {
                            if (NodesConnected[j])
                            {
                                M3_new[curid, mycurid++] = M3[i, j];
                            }
                        }
                        curid++;
                    }
                }

                N3 = ncount;
                allnodes = neweles;
                M3 = M3_new;
            }

            int graphedgecount;

            {   // recompute graph edges #

                // Only the upper triangle is counted, so each undirected edge is counted once.
                // This is the edge count written in the file header.
                graphedgecount = 0;
                for (int i = 0; i < N3 - 1; i++)
                {
                    for (int j = i + 1; j < N3; j++)
                    {
                        if ((int)(scalefactor * M3[i, j]) > 0)
                        {
                            graphedgecount++;
                        }
                    }
                }
            }

            #endregion

            #region output to file
            double best_score = double.MaxValue;
            int[] best_labels = null;
            int[] best_kmeanlabels = null;

            // if there is no K specified, do grid search
            int start_k = opt.ClusterNumber;
            // The upper bound on K is the largest node count among the graphs.
            int end_k = -1;
            foreach (ComponentGraph tg in graphs)
            {
                if (end_k < tg.nodes.Count)
                    end_k = tg.nodes.Count;
            }

            int start_k2 = 2;
            // Without OptimizeK exactly one K, opt.ClusterNumber, is tried. With it, K runs from 2
            // to end_k.
            if (!opt.OptimizeK)
            {
                start_k2 = start_k;
                end_k = start_k;
            }

            // The file uses the METIS graph format: a header with the vertex count, edge count and
            // weight flag 1, then one line per node listing 1-based neighbor ids with integer
            // weights.
            StreamWriter m_output_file = new StreamWriter(@".\data\_mygraph");
            m_timer.Start();
            #region output data

            // output to file
            m_output_file.WriteLine(N3 + " " + graphedgecount + " 1");
            for (int i = 0; i < N3; i++)
            {
                for (int j = 0; j < N3; j++)
                {
                    // The weight is the normalized similarity scaled by 500 and truncated, using
                    // the same threshold as the edge count.
                    int v_ = (int)(scalefactor * M3[i, j]);
                    if (v_ > 0)
                    {
                        m_output_file.Write(j + 1 + " " + v_ + " ");
                    }
                }
                m_output_file.WriteLine();
            }
            #endregion

            m_output_file.Close();
            // start_k is reset here because the loop below starts from the value chosen by
            // OptimizeK.
            start_k = start_k2; 

            // M1 is turned into a normalized similarity matrix before it is passed to the MRF as
            // the SPA similarity.
            Convert2SimilarityMat(M1, opt.Sigma2);

            HelperFunction.NormalizeData(M1);

            this.numFinalColors = -1;
            for (int mm = start_k; mm <= end_k; mm++)
            {
                // graclus is run with the normalized-cut objective on the written graph for the
                // current K.
                ExecuteCommand(@".\data\graclus.exe", " -o ncut " + @".\data\_mygraph " + mm);
                // The partition result is read from the working directory, not from the data
                // folder, and is deleted after reading.
                string met_file = @"." + @"\_mygraph" + ".part." + mm;
                if (File.Exists(met_file))
                {
                    StreamReader rfile = new StreamReader(met_file);
                    char[] split_kar = new char[] { ' ', '\t' };
                    string cur_line = "";
                    List<int> all_datum = new List<int>();
                    int j = 0;
                    while (rfile.Peek() > -1)
                    {
                        cur_line = rfile.ReadLine();
                        string[] vals = cur_line.Split(split_kar);
                        // Line j holds the cluster label of compacted node j in its first field.
                        // The colors set here are overwritten later by the best K.
                        int v = int.Parse(vals[0]);
                        all_datum.Add(v);
                        this.AssignColor2Node(allnodes[j++], v);
                    }

                    rfile.Close();
                    File.Delete(met_file);

                    // Without DoMRF, tscore stays -1 for every K. The strict comparison below then
                    // keeps the first K whose partition file exists.
                    double tscore = -1;
                    int[] tlabels = null;
                    if (opt.DoMRF)
                    {
                        MRFExtractConsistentPA(graphs, allfpas, M1, mm, out tlabels, out tscore);
                    }

                    // select best supervoxel arrangement (matching shape interpretation)
                    if (best_score > tscore)
                    {
                        // The lowest cost wins, and ties keep the smaller K.
                        numFinalColors = mm;
                        best_labels = all_datum.ToArray();
                        best_score = tscore;
                        best_kmeanlabels = tlabels;
                    }
                }
            }

            Program.OutputText(" - min mrf cost = , " + best_score + " - final K = " + this.numFinalColors, true);
            m_timer.Stop();
            Program.OutputText("time = " + m_timer.Duration, true);

            if (best_labels != null)
            {
                this.finalConsistentArrangements = new List<PA>();
                this.finalPAs = new List<PA>();
                int jj = 0;
                foreach (int ooo in best_labels)
                {
                    // Colors and class ids are both offset by iCOLORINDEX.
                    AssignColor2Node(allnodes[jj], ooo + iCOLORINDEX);
                    AssignClassId2Node(allnodes[jj], ooo + iCOLORINDEX);        // set classification id as color index
                    jj++;
                }

                if (best_kmeanlabels != null)
                {
                    for (int i = 0; i < best_kmeanlabels.Length; i++)
                    {
                        // There is one MRF label per graph, and each label is a global PA index
                        // into allfpas.
                        int trid = best_kmeanlabels[i];   // input file trid, output file kmean results are trid

                        PA curpa = allfpas[trid];

                        ComponentGraph hostgraph = curpa.hostgraph;

                        this.finalPAs.Add(curpa);

                        foreach (ComponentGraphNode curchildnode in hostgraph.nodes)
                        {
                            // Nodes of the host graph that are outside the chosen PA are reset to
                            // the default color.
                            if (!curpa.nodes.Contains(curchildnode))
                            {
                                AssignColor2Node(curchildnode, DEFAULTCOLORINDEX);
                            }
                        }

                        // The colored copy groups the PA's nodes by their final color.
                        PA curcolormat = GetConsistentColoredPA(curpa);

                        finalConsistentArrangements.Add(curcolormat);
                    }
                }
            }
            #endregion

            #region find average position of graph node based on final consistent arrangement(colorMall)
            // FindMeanArrangement depends on finalConsistentArrangements and numFinalColors, which
            // are set above.
            this.FindMeanArrangement();
            #endregion

            // The large matrices are released and a collection is forced so that their memory is
            // returned before the method exits.
            if (M1 != null)
            {
                M1 = null;
            }
            if (M2 != null)
            {
                M2 = null;
            }
            if (M3 != null)
            {
                M3 = null;
            }

            System.GC.Collect();
            return (best_score);
        }

        /// <summary>
        /// Sets up an MRF with one site per graph, where each label is a global PA index. Unary
        /// costs restrict a site to its own graph's PAs, and pairwise costs are distances between
        /// colored PAs. The chosen PA index per graph is returned through outlabels.
        /// </summary>
        public unsafe void MRFExtractConsistentPA(List<ComponentGraph> graphs,
                                                                    List<PA> _allPAs,
                                                                    double[,] matSPASimilarity,
                                                                    int kcluster,
                                                             out int[] outlabels, out double _mrf_cost)
        {
            #region MRF::prepare unary cost and pairwise cost
            
            int numPA = _allPAs.Count;

            // This is a row-major numPA × numPA distance table. PAs from the same graph are set to
            // MRFBIGCONSTANT, and the diagonal stays 0.
            double[] _paDists = new double[numPA * numPA];

            for (int i = 0; i < numPA - 1; i++)
            {
                PA pi = _allPAs[i];
                for (int j = i + 1; j < numPA; j++)
                {
                    PA pj = _allPAs[j];

                    int ij = i * numPA + j;
                    int ji = j * numPA + i;

                    if (pi.hostgraph == pj.hostgraph)
                    {
                        _paDists[ij] = _paDists[ji] = MRFBIGCONSTANT;
                        continue;
                    }

                    _paDists[ij] = _paDists[ji] = ComputeColoredPADistance(pi, pj, matSPASimilarity, kcluster);
                }
            }

            int numGraphs = graphs.Count;
            // The data cost of graph g taking PA i is 1 when PA i belongs to g and MRFBIGCONSTANT
            // otherwise, so each site is pushed toward its own PAs.
            double[] _paFGGraphDatacost = new double[numPA * numGraphs];
            for (int igraph = 0; igraph < numGraphs; igraph++)
            {
                ComponentGraph tg = graphs[igraph];
                for (int i = 0; i < numPA; i++)
                {
                    PA pi = _allPAs[i];
                    if (pi.hostgraph != tg)
                    {
                        _paFGGraphDatacost[igraph * numPA + i] = MRFBIGCONSTANT;
                    }
                    else
                    {
                        _paFGGraphDatacost[igraph * numPA + i] = 1;
                    }
                }
            }

            // Every pair of graphs is an MRF edge. For example, 3 graphs give 3 edges, stored flat
            // as 0,1, 0,2, 1,2.
            int numEdge = numGraphs * (numGraphs - 1) / 2;

            int[] _paFGGraphNeighbors = new int[numEdge * 2];
            int c = 0;
            for (int igraph = 0; igraph < numGraphs - 1; igraph++)
            {
                for (int jgraph = igraph + 1; jgraph < numGraphs; jgraph++)
                {
                    _paFGGraphNeighbors[c] = igraph;
                    _paFGGraphNeighbors[c + 1] = jgraph;
                    c += 2;
                }
            }

            double[] _paFGGraphSmoothWeights = new double[numEdge];
            for (int i = 0; i < numEdge; i++)
            {
                _paFGGraphSmoothWeights[i] = 1;
            }

            // All labels start at 0. The same array is pinned and passed to the solver, and it is
            // returned as outlabels.
            int[] _paFGGraphInitialLabels = new int[numGraphs];
            int _paFGGraphNumIterates = 100;


            // This holds the last global PA index of each graph. For example, graphs with 3, 2 and
            // 4 PAs give 2, 4 and 8. It only matches when _allPAs is ordered graph by graph in the
            // same order as graphs, which is how ExtractPattern builds it.
            int[] _copyIndexEnd_c = new int[numGraphs];
            int allPACount = 0;
            for (int i = 0; i < numGraphs; i++)
            {
                allPACount += graphs[i].allPAs.Count;
                _copyIndexEnd_c[i] = allPACount - 1;
            }
            #endregion

            MRFWrapper.MarkovRandomField mrf = new MRFWrapper.MarkovRandomField();
            double mrfcost = 0;
            
            #region start MRF
            // The arrays are pinned so that their addresses stay valid during the native solver
            // call.
            fixed (int* _pneighbors = _paFGGraphNeighbors, _pvalIndexEnd = _copyIndexEnd_c, _pLabels = _paFGGraphInitialLabels)
            {
                fixed (double* _pdata = _paFGGraphDatacost, _pdist = _paDists, _pweights = _paFGGraphSmoothWeights)
                {
                    mrfcost = mrf.run(numGraphs,
                                numPA,
                                _pdata,
                                numEdge,
                                _pneighbors,
                                _pdist,
                                _paFGGraphNumIterates,
                                _pweights,
                                _pvalIndexEnd, _pLabels);
                }
            }
            #endregion

            //return result
            outlabels = _paFGGraphInitialLabels;
            // The returned cost is the solver's energy, which ExtractPattern compares across K.
            _mrf_cost = mrfcost;
        }

        /// <summary>
        /// compute final consistent arrangement
        /// </summary>
        public void FindMeanArrangement()
        {
            // Node colorIndex is used directly as the slot index, so it must lie in [0,
            // numFinalColors).
            if (finalConsistentArrangements == null || numFinalColors < 0) return;

            int colorscount = numFinalColors;
            Vector3d[] meanpos = new Vector3d[colorscount];
            Vector3d[] meanscale = new Vector3d[colorscount];
            int[] counts = new int[colorscount];
            for (int i = 0; i < colorscount; i++)
            {
                meanpos[i] = new Vector3d();
                meanscale[i] = new Vector3d();
            }

            foreach (PA v in finalConsistentArrangements)
            {
                foreach (ComponentGraphNode j in v.nodes)
                {
                    // Each node's bounding box center and scale are summed into the slot for its
                    // color, across all final arrangements.
                    int colorind = j.colorIndex;
                    meanpos[colorind] += j.boundingBox.center.pos;
                    meanscale[colorind] += j.boundingBox.scale;
                    counts[colorind]++;
                }
            }

            meanConsistentArrangement = new List<PolyProxy>();
            for (int i = 0; i < colorscount; i++)
            {
                if (counts[i] > 0)
                {
                    meanpos[i] /= counts[i];
                    meanscale[i] /= counts[i];

                    // The cuboid is built from half the mean scale. Colors with no nodes produce
                    // no cuboid, so the list can be shorter than numFinalColors.
                    PolyProxy tpolyproxy = PolyProxy.CreateCuboid(meanpos[i], meanscale[i] / 2.0);

                    meanConsistentArrangement.Add(tpolyproxy);
                }
            }
        }

        // color each node with its class color
        public PA GetConsistentColoredPA(PA pr)
        {
            // Builds a new PA on the same host graph. Nodes with the same color are grouped in
            // order of first appearance. For example, colors [2, 3, 2] give one group made of
            // nodes 0 and 2, then one group made of node 1.
            List<ComponentGraphNode> curFinalRes = new List<ComponentGraphNode>();

            int numnodes = pr.nodes.Count;
            bool[] nodesmark = new bool[numnodes];
            for (int i = 0; i < numnodes; i++)
            {
                if (!nodesmark[i])
                {
                    int curcolor = pr.nodes[i].colorIndex;
                    List<ComponentGraphNode> newnodes = new List<ComponentGraphNode>();
                    newnodes.Add(pr.nodes[i]);
                    nodesmark[i] = true;
                    // Later nodes of the same color are marked here so that they do not start
                    // groups of their own.
                    for (int j = i + 1; j < numnodes; j++)
                    {
                        int ncolor = pr.nodes[j].colorIndex;
                        if (ncolor == curcolor)
                        {
                            newnodes.Add(pr.nodes[j]);
                            nodesmark[j] = true;
                        }
                    }

                    List<ComponentGraphNode> symmetricparts = new List<ComponentGraphNode>();
                    for (int k = 0; k < newnodes.Count; k++)
                    {
                        ComponentGraphNode cn = newnodes[k];
                        if (cn.issymmetrymerge)
                        {
                            symmetricparts.Add(cn);
                            // Removing the node shifts the list left, so k is decremented so the
                            // next element is not skipped.
                            newnodes.Remove(cn);
                            k--;
                        }
                    }

                    foreach (ComponentGraphNode vd in symmetricparts)
                    {
                        // A symmetry-merged node is expanded into its leaf nodes, and each leaf is
                        // added on its own instead of being merged.
                        List<ComponentGraphNode> leafnodes = vd.GetLeafNodes();
                        curFinalRes.AddRange(leafnodes);
                    }

                    if (newnodes.Count > 0)
                    {
                        // The remaining nodes of the color are combined into one new node.
                        ComponentGraphNode tcn = new ComponentGraphNode(newnodes);
                        curFinalRes.Add(tcn);
                    }
                }
            }

            PA bestpa = new PA(pr.hostgraph, curFinalRes);
            return bestpa;
        }
    }
}
