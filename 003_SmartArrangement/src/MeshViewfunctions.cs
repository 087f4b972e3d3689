/*
 * Finds a shared part structure across a set of component graphs. It first scores how well spatial
 * part arrangements (SPAs) from different graphs match (M1), then spreads those scores onto part
 * arrangements (M2) and onto graph nodes (M3). The node graph is written to a file and partitioned
 * by the external graclus tool for one or more cluster counts K. An optional Markov random field
 * then picks one arrangement per graph, and the best result colors the nodes and yields mean
 * cuboids per color. The M1, M2 and M3 fields and the index fields set on arrangements and nodes
 * are shared by these steps, so FillMatrixEntry only works while M1 is filled.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.IO;
using System.IO.MemoryMappedFiles;
using TaoOpenGl = Tao.OpenGl.Gl;
using Tao.Platform.Windows;
using TaoGlu = Tao.OpenGl.Glu;
using Accord.Math;
using Accord.Statistics.Analysis;

using MyGeometry;

namespace SmartArrangement
{
	public partial class MeshView : SimpleOpenGlControl
	{
		/// <summary>
		/// Set by FindSPASpaceCentriod to the host graph of the SPA with the densest neighbourhood
		/// in the embedding.
		/// </summary>
		public ComponentGraph currentComponentGraph = null;
		/// <summary>
		/// Returns -1 in embedding-only mode. Otherwise it returns the lowest MRF cost found, or -1
		/// when MRF is off and some K was partitioned. It returns double.MaxValue when no partition
		/// file was produced for any K.
		/// </summary>
		public double ExtractPattern(List<ComponentGraph> graphs)
		{
			M1 = null;
			M2 = null;
			M3 = null;

			int graph_index = 0;
			foreach (ComponentGraph graph in graphs)
			{
				// processingIndex orders graphs for coloring in the visual graph below.
				graph.processingIndex = graph_index++;
			}

			Win32.HiPerfTimer timer = new Win32.HiPerfTimer();

			#region collect_SPA_and_PA
			List<PA> allpas = new List<PA>();
			int spa_index = 0;
			foreach (ComponentGraph graph in graphs)
			{
				if (graph.allPAs == null) graph.GetAllPartArrangements();
				allpas.AddRange(graph.allPAs);

				foreach (PA pa in graph.allPAs)
				{
					// spa_index is reused here to number PAs. pa.index is the PA's position in
					// allpas, and M2 rows and MRF labels rely on that.
					pa.index = spa_index++;
				}
			}

			List<SPA> allspas = new List<SPA>();
			spa_index = 0;
			foreach (ComponentGraph graph in graphs)
			{
				if (graph.allSPAs == null) graph.GetAllSpatialPartArrangements();
				allspas.AddRange(graph.allSPAs);

				foreach (SPA spa in graph.allSPAs)
				{
					// spa.index equals the SPA's position in allspas, so M1[i, j] can be read with
					// loop positions later.
					spa.index = spa_index++;
				}
			}

			foreach (ComponentGraph graph in graphs)
			{
				graph.ResetNodesTags();
			}
			#endregion

			#region enumerate the nodes
			List<ComponentGraphNode> graphNodes = new List<ComponentGraphNode>();
			int graphNodeIndex = 0;
			foreach (ComponentGraph graph in graphs)
			{
				foreach (ComponentGraphNode node in graph.nodes)
				{
					graphNodes.Add(node);
					// node.index is the node's row in M3, used by FillMatrixEntry through
					// nodes[0].index.
					node.index = graphNodeIndex++;
				}
			}
			#endregion

			int n;

			#region compute M1
			n = allspas.Count;
			Program.OutputText("computing M1 ...", false);
			timer.Start();

			M1 = new double[n, n];
			int _n = allspas.Count;
			for (int i = 0; i < _n - 1; ++i)
			{
				SPA spa1 = allspas[i];
				for (int j = i + 1; j < _n; ++j)
				{
					SPA spa2 = allspas[j];

					// Pairs from the same graph are left at 0. Zero means "no match" downstream:
					// M2 skips near-zero entries and FillMatrixEntry only takes positive ones.
					if (spa1.hostgraph == spa2.hostgraph) continue;
					double score = this.MatchSPAs(spa1, spa2, true);
					// A filtered pair comes back as double.MaxValue and is dropped by this bound,
					// leaving the entry at 0.
					if (score < 1e6)
					{
						M1[spa1.index, spa2.index] = score;
						M1[spa2.index, spa1.index] = score;
					}
				}
			}

			timer.Stop();
			Program.OutputText("time = " + timer.Duration, true);
			#endregion

			// This mode rescores every pair, including same-graph ones, with no functional filter
			// and with a search over PA permutations. Any pair scoring 1e6 or more throws. Pairs
			// under DescriptorDistanceThreshold are linked as compatible.
			if (opt.VisualizeEmbeddingOnly)
			{
				#region only visualization
				_n = allspas.Count;
				for (int i = 0; i < _n - 1; ++i)
				{
					SPA spa1 = allspas[i];
					for (int j = i + 1; j < _n; ++j)
					{
						SPA spa2 = allspas[j];

						int[] perm;
						double score = this.MatchSPAs(spa1, spa2, false, out perm);
						if (score < 1e6)
						{
							
							M1[spa1.index, spa2.index] = score;
							M1[spa2.index, spa1.index] = score;
							if(IsAGoodSPAMatchScore(score))
							{
								spa1.AddCompatiblePATriplet(spa2);
								spa2.AddCompatiblePATriplet(spa1);
							}
						}
						else
						{
							throw new Exception();
						}
					}
				}

				// embeddingPoints is read after EmbedMatrix, one point per row of M1, in allspas
				// order.
				EmbedMatrix(M1);
				for (int i = 0; i < allspas.Count; ++i)
					allspas[i].embeddingPoint = embeddingPoints[i];

				FindSPASpaceCentriod(allspas);
				return -1;
				#endregion
			}
		
			#region compute M2				
			Program.OutputText("computing M2 ...", false);
			timer.Start();
			n = allpas.Count;
			M2 = new double[n, n];
			_n = allspas.Count;
			for (int i = 0; i < _n - 1; ++i)
			{
				SPA spa1 = allspas[i];
				for (int j = i + 1; j < _n; ++j)
				{
					SPA spa2 = allspas[j];
					double w = M1[i, j];
					// Skips SPA pairs with no M1 score, such as same-graph or filtered pairs.
					if (Math.Abs(w) < 1e-6) continue;
					// Turns the distance into a weight. For example, with Sigma2 = 2 and w = 2, v
					// = exp(-4/4) ≈ 0.37.
					double v = GetConvolveScore(w);

					// The q-th PA of spa1 is paired with the q-th PA of spa2. A PA pair shared by
					// several SPA pairs accumulates the sum of their weights.
					for (int q = 0; q < spa1.parrs.Count; ++q)
					{
						int ii = spa1.parrs[q].index;
						int jj = spa2.parrs[q].index;
						M2[ii, jj] += v;
						M2[jj, ii] += v;
					}
				}
			}

			timer.Stop();
			Program.OutputText("time = " + timer.Duration, true);
			#endregion
			

			#region compute M3
			Program.OutputText("computing M3 ...", false);
			timer.Start();

			// Entries are turned into integer edge weights by (int)(param * x). With param 500,
			// any value below 1/500 = 0.002 counts as no edge here and in the filter and export
			// below.
			double param = 500;
			n = graphNodes.Count;
			M3 = new double[n, n];
			int _m = allpas.Count;
			// Only the upper triangle is visited; FillMatrixEntry writes both (i, j) and (j, i).
			for (int q = 0; q < _m - 1; ++q)
			{
				PA pa1 = allpas[q];
				for (int q1 = q + 1; q1 < _m; ++q1)
				{
					PA pa2 = allpas[q1];
					double p12 = M2[q, q1];
					if (p12 > 0)
					{
						this.FillMatrixEntry(pa1, pa2, p12, M3);
					}
				}
			}

			timer.Stop();
			Program.OutputText("time = " + timer.Duration, true);
			#endregion

			HelperFunction.NormalizeData(M3);

			#region VGraph developing
			double[,] M3copy = (M3.Clone() as double[,]);

			int M3N = n;
			Random rand = new Random();

			List<VisGraphNode> vnodes = new List<VisGraphNode>();
			List<VisGraphEdge> vedges = new List<VisGraphEdge>();

			// Nodes are laid out on a circle of radius 150 centred at (170, 170). For example,
			// with 4 nodes, node 1 sits at angle π/2, which is (170, 320).
			double radius = 150;
			double theta_step = 2 * Math.PI / M3N;
			int minid = graphNodes[0].hostgraph.processingIndex;
			for (int i = 0; i < M3N; ++i)
			{
				double curr_theta = i * theta_step;
				double x = radius * Math.Cos(curr_theta) + radius + 20;
				double y = radius * Math.Sin(curr_theta) + radius + 20;

				VisGraphNode node = new VisGraphNode(graphNodes[i], new Vector2d(x, y));
				// Colors are chosen by graph order relative to the first node's graph, wrapping
				// around colorMall.
				node.color = colorMall[(graphNodes[i].hostgraph.processingIndex - minid) % colorMall.Length];
				vnodes.Add(node);
			}

			for (int i = 0; i < M3N - 1; ++i)
			{
				for (int j = i + 1; j < M3N; ++j)
				{
					if ((int)(param * M3[i, j]) > 0)
					{
						VisGraphEdge edge = new VisGraphEdge(vnodes[i], vnodes[j]);
						// Stronger links are drawn darker. For example, 0.5 gives gray 127. The
						// cap at 220 keeps the weakest edges visible.
						edge.gray = (byte)((1 - M3[i, j]) * 255);
						if (edge.gray > 220) edge.gray = 220;
						vedges.Add(edge);
					}
				}
			}

			visgraph = new VisGraph(vnodes, vedges);
			#endregion

			#region filter irrelevant nodes
			// A node is kept when any entry in its row passes the edge threshold; M3n counts the
			// kept nodes.
			bool[] keeporidel = new bool[M3N];
			int M3n = 0;
			for (int i = 0; i < M3N; ++i)
			{
				keeporidel[i] = false;
				for (int j = 0; j < M3N; ++j)
					if ((int)(param * M3[i, j]) > 0)
					{
						M3n++;
						keeporidel[i] = true;
						break;
					}
			}

			List<ComponentGraphNode> keepnodes = new List<ComponentGraphNode>();
			// Kept rows and columns are copied in their original order. Row r of smat,
			// keepnodes[r] and line r of the graclus output therefore refer to the same node.
			double[,] smat = new double[M3n, M3n];
			int row = 0;
			for (int i = 0; i < M3N; ++i)
			{
				if (keeporidel[i])
				{
					keepnodes.Add(graphNodes[i]);
					int col = 0;
					for (int j = 0; j < M3N; ++j)
						if (keeporidel[j])
						{
							smat[row, col++] = M3[i, j];
						}

					row++;
				}
			}

			M3N = M3n;
			graphNodes = keepnodes;
			M3 = smat;

			// c1 counts undirected edges for the graph file header.
			int c1 = 0;
			for (int i = 0; i < M3N - 1; ++i)
			{
				for (int j = i + 1; j < M3N; ++j)
				{
					if ((int)(param * M3[i, j]) > 0)
						c1++;
				}
			}
			#endregion

			#region kmeans
			double bestScore = double.MaxValue;
			int[] bestLables = null;
			int[] besthead = null;
			int foundK = opt.ClusterNumber;
			int maxSimilarity = -1;
			foreach (ComponentGraph graph in graphs)
			{
				if (maxSimilarity < graph.nodes.Count) maxSimilarity = graph.nodes.Count;
			}


			int Kmin = -1;
			int Kmax = -1;
			// With OptimizeK, K runs from 2 up to one less than the largest node count of any
			// graph, because Kmax is exclusive. Otherwise only ClusterNumber is tried.
			if (opt.OptimizeK) { Kmin = 2; Kmax = maxSimilarity; }
			else { Kmin = foundK; Kmax = foundK + 1; }

			// Paths are relative to the working directory.
			StreamWriter sw = new StreamWriter(".\\data\\_mygraph");
			timer.Start();

			#region export graph
			// The header gives the node count, the edge count and the format flag 1. Each
			// following line lists the node's 1-based neighbours, each followed by its integer
			// weight.
			sw.WriteLine(M3N + " " + c1 + " 1");
			for (int i = 0; i < M3N; ++i)
			{
				for (int j = 0; j < M3N; ++j)
				{
					int w = (int)(param * M3[i, j]);
					if (w > 0)
					{
						sw.Write((j + 1) + " " + w + " ");
					}
				}
				sw.WriteLine();
			}
			sw.Close();
			#endregion

			// M1 goes through Convert2SimilarityMat and normalization here, after the node graph
			// no longer needs its distances, before the MRF reads it as SPA similarity.
			Convert2SimilarityMat(M1, opt.Sigma2);
			HelperFunction.NormalizeData(M1);

			numFinalColors = -1;

			for (int k = Kmin; k < Kmax; ++k)
			{
				StreamReader sr = null;
				ExecuteCommand(".\\data\\graclus.exe", " -o ncut .\\data\\_mygraph " + k);
				// graclus writes its result into the working directory as _mygraph.part.K. A K
				// with no such file is skipped.
				string fileform = ".\\_mygraph.part." + k;
				if (!File.Exists(fileform)) continue;
				sr = new StreamReader(fileform);

				string ss = "";
				char[] s = new char[] { ' ', '\t' };
				List<int> nids = new List<int>();
				int qq = 0;
				// Line qq holds the cluster id of graphNodes[qq], which is the filtered node list.
				// Nodes are colored by raw id for now.
				while (sr.Peek() > -1)
				{
					ss = sr.ReadLine();
					string[] ss2 = ss.Split(s);
					int nid = int.Parse(ss2[0]);
					nids.Add(nid);
					AssignColor2Node(graphNodes[qq++], nid);
				}

				sr.Close();
				// Deleting the file keeps a later run from reading an old partition.
				File.Delete(fileform);
				
				double anyscore = -1;
				int[] anyfinallabels = null;

				if (opt.DoMRF)
				{
					this.MRFExtractConsistentPA(graphs, allpas, M1, k, out anyfinallabels, out anyscore);
				}

				// Without DoMRF, anyscore stays -1. The first K that produced a file is kept,
				// because no later -1 is strictly lower.
				if (bestScore > anyscore)
				{
					numFinalColors = k;
					bestLables = nids.ToArray();
					bestScore = anyscore;
					besthead = anyfinallabels;
				}
			}

			Program.OutputText(" - min mrf cost = , " + bestScore + " - final K = " + numFinalColors, true);
			#endregion

			timer.Stop();
			Program.OutputText("time = " + timer.Duration, true);

			if(bestLables != null)
			{
				finalConsistentArrangements = new List<PA>();
				finalPAs = new List<PA>();
				
				int ii = 0;
				foreach (int colorid in bestLables)
				{
					// Final colors and class ids are offset by iCOLORINDEX.
					AssignColor2Node(graphNodes[ii], colorid + MeshView.iCOLORINDEX);
					AssignClassId2Node(graphNodes[ii], colorid + MeshView.iCOLORINDEX);
					ii++;
				}

				// besthead holds the MRF label of each graph, which is an index into allpas.
				if(besthead != null)
				{
					for (int q = 0; q < besthead.Length; ++q)
					{
						int qcurr = besthead[q];
						PA cpa1 = allpas[qcurr];
						ComponentGraph graph = cpa1.hostgraph;

						finalPAs.Add(cpa1);

						foreach (ComponentGraphNode gnode in graph.nodes)
						{
							// Nodes of the graph outside the chosen PA are reset to the default
							// color.
							if (!cpa1.nodes.Contains(gnode)) AssignColor2Node(gnode, MeshView.DEFAULTCOLORINDEX);
						}

						PA colorConsistentPA1 = GetConsistentColoredPA(cpa1);
						finalConsistentArrangements.Add(colorConsistentPA1);
					}
				}

			}

			FindMeanArrangement();

			M1 = null;
			M2 = null;
			M3 = null;

			// The large matrices have just been released, so a collection frees their memory
			// before returning.
			GC.Collect();
			return bestScore;
		}

		/// <summary>
		/// Sets up the MRF with graphs as sites and PAs as labels, so each graph is meant to pick
		/// one PA. The layouts match ComputeMRFCost: unary costs are indexed [site * part_num +
		/// label] and label distances [label1 * part_num + label2].
		/// </summary>
		public void MRFExtractConsistentPA(List<ComponentGraph> graphs, List<PA> _allPAs, double[,] matSPASimilarity, int kcluster, out int[] outlabels, out double _mrf_cost)
		{
			int part_num = _allPAs.Count;

			double[] labelDist = new double[part_num * part_num];

			#region  labelDist
			int index = 0;
			for (int i = 0; i < part_num - 1; ++i)
			{
				PA pa1 = _allPAs[i];
				for (int j = i + 1; j < part_num; ++j)
				{
					PA pa2 = _allPAs[j];
					int q1 = i * part_num + j;
					int q2 = j * part_num + i;

					if (pa1.hostgraph == pa2.hostgraph)
					{
						// Two PAs of the same graph get MRFBIGCONSTANT so they are not chosen
						// together. The diagonal stays 0.
						labelDist[q2] = labelDist[q1] = MRFBIGCONSTANT;
					}
					else
					{
						labelDist[q2] = labelDist[q1] = ComputeColoredPADistance(pa1, pa2, matSPASimilarity, kcluster);
					}

				}
			}
			#endregion

			int node_num = graphs.Count;
			double[] labelsmooth = new double[part_num * node_num];
			#region labelsmooth
			for (int i = 0; i < node_num; ++i)
			{
				ComponentGraph g = graphs[i];
				for (int n = 0; n < part_num; ++n)
				{
					PA pa = _allPAs[n];
					if (pa.hostgraph == g)
					{
						// Unary cost is 1 for the graph's own PAs and MRFBIGCONSTANT for any other
						// graph's PA.
						labelsmooth[i * part_num + n] = 1;
					}
					else
					{
						labelsmooth[i * part_num + n] = MRFBIGCONSTANT;
					}
				}
			}
			#endregion

			// Every pair of graphs is connected. For example, 3 graphs give the pairs (0,1), (0,2)
			// and (1,2).
			int npairs = node_num * (node_num - 1) / 2;
			int[] pairs = new int[npairs * 2];
			#region pairs
			index = 0;
			for (int i = 0; i < node_num - 1; ++i)
			{
				for (int j = i + 1; j < node_num; ++j)
				{
					pairs[index] = i;
					pairs[index + 1] = j;
					index += 2;
				}
			}
			#endregion

			double[] datacost = new double[npairs];
			#region datacost
			for (int i = 0; i < npairs; ++i)
			{
				datacost[i] = 1;
			}
			#endregion

			#region set up MarkovRandomField

			int[] result = new int[node_num];
			
			int niters = 100;
            int[] numLabelForEachNode = new int[node_num];

			// Each entry is the last allpas index belonging to graph i, because PAs were
			// concatenated in graph order. For example, graphs with 3 and 4 PAs give [2, 6].
			int allcount = 0;
			for (int i = 0; i < node_num; ++i)
			{
				allcount += graphs[i].allPAs.Count;
				numLabelForEachNode[i] = allcount - 1;
			}
			MRFWrapper.MarkovRandomField mrf = new MRFWrapper.MarkovRandomField();
			double min = 0;

			unsafe
			{
				// fixed pins the managed arrays so the wrapper gets stable pointers during run.
				// result is read back as the label per graph and min as the cost.
				fixed (int* a = pairs, c = numLabelForEachNode, d = result)
				{
					fixed (double* b = labelsmooth, e = labelDist, f = datacost)
					{
						min = mrf.run(node_num, part_num,
							b, npairs,
							a,
							e,
							niters,
							f,
							c,
							d);
					}
				}
			}

			#endregion

			outlabels = result;
			_mrf_cost = min;
		}

		/// <summary>
		/// Averages bounding box centre and scale per color over the final arrangements and builds
		/// one cuboid per used color. Node colorIndex is used as an array index, so every node's
		/// colorIndex must be below numFinalColors.
		/// </summary>
		public void FindMeanArrangement()
		{
			if (this.finalConsistentArrangements == null || this.numFinalColors < 0) return;
			
			int k = this.numFinalColors;
			Vector3d[] qs = new Vector3d[k];
			Vector3d[] ss = new Vector3d[k];
			int[] counter = new int[k];

			for (int i = 0; i < k; ++i)
			{
				qs[i] = new Vector3d();
				ss[i] = new Vector3d();

			}

			foreach (PA pa in this.finalConsistentArrangements)
			{
				foreach (ComponentGraphNode node in pa.nodes)
				{
					int color = node.colorIndex;
					qs[color] += node.boundingBox.center.pos;
					ss[color] += node.boundingBox.scale;
					counter[color]++;
				}
			}
			this.meanConsistentArrangement = new List<PolyProxy>();
			for (int i = 0; i < k; ++i)
			{
				if (counter[i] > 0)
				{
					qs[i] /= counter[i];
					ss[i] /= counter[i];
					// The cuboid is built from half the mean scale.
					PolyProxy mp = PolyProxy.CreateCuboid(qs[i], ss[i] / 2);
					this.meanConsistentArrangement.Add(mp);
				}
			}
		}

		/// <summary>
		/// Rebuilds a PA so that each color appears once. Same-colored nodes are merged into one
		/// new node, and symmetry-merged nodes are replaced by their leaf nodes. For example,
		/// colors [2, 3, 2] with no symmetry nodes give two nodes: one grouping nodes 0 and 2, and
		/// one wrapping node 1.
		/// </summary>
		public PA GetConsistentColoredPA(PA pr)
		{
			List<ComponentGraphNode> newgrouppartlist = new List<ComponentGraphNode>();
			int n = pr.nodes.Count;
			bool[] flaghandled = new bool[n];

			for (int i = 0; i < n; ++i)
			{
				if (flaghandled[i]) continue;
				int color = pr.nodes[i].colorIndex;
				List<ComponentGraphNode> samecolorlist = new List<ComponentGraphNode>();

				samecolorlist.Add(pr.nodes[i]);
				flaghandled[i] = true;

				for (int j = i + 1; j < n; ++j)
				{
					int color2 = pr.nodes[j].colorIndex;
					if (color2 == color)
					{
						samecolorlist.Add(pr.nodes[j]);
						flaghandled[j] = true;
					}
				}

				List<ComponentGraphNode> symmergenodes = new List<ComponentGraphNode>();
				for (int j = 0; j < samecolorlist.Count; ++j)
				{
					ComponentGraphNode node = samecolorlist[j];
					if (node.issymmetrymerge)
					{
						symmergenodes.Add(node);
						samecolorlist.Remove(node);
						// Stepping back after Remove keeps j on the element that moved into this
						// slot.
						j--;
					}
				}

				foreach (ComponentGraphNode node in symmergenodes)
				{
					ComponentGraphNode optimizedsymnode = node;
					List<ComponentGraphNode> ll = optimizedsymnode.GetLeafNodes();
					newgrouppartlist.AddRange(ll);
				}

				if (samecolorlist.Count > 0)
				{
					ComponentGraphNode np = new ComponentGraphNode(samecolorlist);

					newgrouppartlist.Add(np);
				}
			}

			PA colorConsistentPR = new PA(pr.hostgraph, newgrouppartlist);
			return colorConsistentPR;
		}

		/// <summary>
		/// Returns double.MaxValue when the SPAs, or any PA pair at the same position, are
		/// functionally incompatible. Otherwise it returns the descriptor distance.
		/// </summary>
		public double MatchSPAs(SPA p1, SPA p2, bool userFuncFilter)
		{
			int npart = p1.parrs.Count;
			int[] _perm1 = DefaultCorrespondence(npart);
			
			double minD = double.MaxValue;
			bool bfilter = true;
			
			
			if (userFuncFilter)
			{
				if(!this.IsFunctionalCompatible(p1.functionalities, p2.functionalities))
					return double.MaxValue;

				for (int j = 0; j < npart; ++j)
				{
					PA _pa1 = p1.parrs[j];
					PA _pa2 = p2.parrs[j];
					if (!this.IsFunctionalCompatible(_pa1.functionalities, _pa2.functionalities))
					{
						bfilter = false;
						break;
					}
				}
			}

			if (!bfilter)
			{
				return double.MaxValue;
			}
			else
			{
				double[] q1 = p1.idescriptor;
				double[] q2 = p2.idescriptor;

				{
					double desc1 = ComputeDistance(q1, q2);
					if (desc1 < minD )
					{
						minD = desc1;
					}
				}
	
				return minD;
			}
		}

		/// <summary>
		/// Tries every ordering of p1's PAs. For each ordering, it collects distances between
		/// bounding-box points of consecutive PAs on both sides, normalizes the two lists and
		/// compares them. The lowest distance and its ordering are returned. When every ordering is
		/// filtered out, the result is double.MaxValue with _perm left at the default
		/// correspondence.
		/// </summary>
		public double MatchSPAs(SPA p1, SPA p2, bool userFuncFilter, out int[] _perm)
		{
			int npart = p1.parrs.Count;
			int[] decorres = DefaultCorrespondence(npart);
			_perm = decorres;
			
			List<int[]> corres = new List<int[]>();
			HelperFunction.permutation(decorres, 0, corres);

			double minD = double.MaxValue;
			foreach (int[] _perm1 in corres)
			{
				bool bfilter = true;

				if (userFuncFilter)
				{
					// This check does not depend on the ordering, so failing it ends the whole
					// search.
					if (!this.IsFunctionalCompatible(p1.functionalities, p2.functionalities))
						return double.MaxValue;

					for (int j = 0; j < npart; ++j)
					{
						PA _pa1 = p1.parrs[_perm1[j]];
						PA _pa2 = p2.parrs[j];
						if (!this.IsFunctionalCompatible(_pa1.functionalities, _pa2.functionalities))
						{
							bfilter = false;
							break;
						}
					}
				}

				if (!bfilter)
				{
					continue;
				}
				else
				{
					List<double> dtlist = new List<double>();
					List<double> dtlist2 = new List<double>();

					for (int j = 0; j < npart - 1; ++j)
					{
						PA _pa1i = p1.parrs[_perm1[j]];
						PA _pa2i = p2.parrs[j];

						PA _pa1j = p1.parrs[_perm1[j + 1]];
						PA _pa2j = p2.parrs[j + 1];

						foreach (Point3 p11 in _pa1i.boundingBox.points3)
						{
							Point3 v1 = p11;
							foreach (Point3 p22 in _pa1j.boundingBox.points3)
							{
								Point3 v2 = p22;
								double lll = (v2.pos - v1.pos).Length();
								dtlist.Add(lll);
							}

						}

						foreach (Point3 p11 in _pa2i.boundingBox.points3)
						{
							Point3 v1 = p11;
							foreach (Point3 p22 in _pa2j.boundingBox.points3)
							{
								Point3 v2 = p22;
								double lll = (v2.pos - v1.pos).Length();
								dtlist2.Add(lll);
							}

						}
					}

					double[] q1qq = dtlist.ToArray();
					double[] q2qq = dtlist2.ToArray();

					// The two lists are normalized before comparison.
					double q1 = HelperFunction.NormalizeData(q1qq);
					double q2 = HelperFunction.NormalizeData(q2qq);
					double f2 = Math.Abs(q1 - q2) / Math.Abs(q1 + q2);
					double d1 = ComputeDistance(q1qq, q2qq);

					if (d1 < minD)
					{
						_perm = _perm1;
						minD = d1;
					}

					// When useBestCorrespondence is off, only the first ordering that passes the
					// filter is scored.
					if (!useBestCorrespondence) break;
				}

			}
			return minD;
		}

		/// <summary>
		/// Snapshots the final arrangements and every node's color into oldColorIndex, so
		/// AssignRecordedBestArrangement can restore them. The list reference is stored, not
		/// copied.
		/// </summary>
		public void MakeRecordofBestArrangements()
		{
			if (this.currGraphs2Process == null) return;

			this.tmpConsistentArrangements = this.finalConsistentArrangements;

			int gcount = this.currGraphs2Process.Count;
			
			foreach (ComponentGraph g1 in this.currGraphs2Process)
			{
				foreach (ComponentGraphNode node1 in g1.nodes)
				{
					node1.oldColorIndex = node1.colorIndex;
				}
			}
		}

		public void AssignRecordedBestArrangement()
		{
			if (this.currGraphs2Process == null) return;

			this.finalConsistentArrangements = this.tmpConsistentArrangements;

			int gcount = this.currGraphs2Process.Count;
			foreach (ComponentGraph g1 in this.currGraphs2Process)
			{
				foreach (ComponentGraphNode node1 in g1.nodes)
				{
					this.AssignColor2Node(node1, node1.oldColorIndex);
				}
			}
		}

		/// <summary>
		/// A score of exactly 0 does not count as good.
		/// </summary>
		public bool IsAGoodSPAMatchScore(double score)
		{
			return score > 0 && score < this.opt.DescriptorDistanceThreshold;
		}
		
		/// <summary>
		/// Gaussian weight exp(-s²/(2·Sigma2)). It is 1 at s = 0 and decreases as s grows.
		/// </summary>
		public double GetConvolveScore(double s)
		{	
			return Math.Exp(
				-s * s / (2 * opt.Sigma2)
			   );
		}

		public void SaveMatrix2File(double[,] mat, string file)
		{
			int n1 = mat.GetLength(0);
			int n2 = mat.GetLength(1);
			StreamWriter sw = new StreamWriter(file);
			for (int i = 0; i < n1; ++i)
			{
				for (int j = 0; j < n2; ++j)
				{
					sw.Write(mat[i, j] + " ");
				}
				sw.WriteLine();
			}

			sw.Close();
		}

		public void PrintMatrix(double[,] mat)
		{
			int n1 = mat.GetLength(0);
			int n2 = mat.GetLength(1);

			Program.OutputText("---------------------------------mat[" + n1 + ", " + n2 + "]---------------------", true);
			for (int i = 0; i < n1; ++i)
			{
				for (int j = 0; j < n2; ++j)
				{
					Program.OutputText(mat[i, j].ToString("#0.00") + " ", false);
				}
				Program.OutputText("", true);
			}
		}
		/// <summary>
		/// For each SPA, counts SPAs from other graphs whose embedding point lies within
		/// DensityWindowSize on both axes. The first SPA with the highest count wins. If every
		/// count is 0, nothing is selected or redrawn.
		/// </summary>
		public void FindSPASpaceCentriod(List<SPA> spas)
		{
			int window = this.opt.DensityWindowSize;
			int maxdensity = 0;
			SPA center = null;
			foreach (SPA p in spas)
			{
				Vector2d tpv1 = p.embeddingPoint;
				int density = 0;

				foreach (SPA pp in spas)
				{
					if (pp == p || pp.hostgraph == p.hostgraph) continue;
					
					Vector2d tpv2 = pp.embeddingPoint;
					Vector2d v = tpv2 - tpv1;
					if (Math.Abs(v.x) < window && Math.Abs(v.y) < window)
					{
						density++;
					}
				}

				if (density > maxdensity)
				{
					maxdensity = density;
					center = p;
				}
			}

			if (center != null)
			{
				Program.OutputText("spa space center = " + center.hostgraph.objfilename, true);
				Program.OutputText("- density = " + maxdensity, true);
				this.currentComponentGraph = center.hostgraph;
				Refresh();
			}
		}

		/// <summary>
		/// Pairs the first PA with each of the others. parrValues[0] is not used.
		/// </summary>
		public void DistributeScore(List<PA> parrs, List<double> parrValues, double weight, double[,] mat)
		{
			int n = parrs.Count;
			PA rp = parrs[0];
			for (int i = 1; i < n; ++i)
			{
				PA _node = parrs[i];
				double curval = parrValues[i] * weight;
				FillMatrixEntry(rp, _node, curval, mat);
			}
		}

		/// <summary>
		/// Adds val between the nodes of two PAs in mat. If either PA has a single node, val is
		/// split over the other PA's nodes by ComputeVolumeRatios. For example, val 0.6 with ratios
		/// [0.5, 0.3, 0.2] adds 0.3, 0.18 and 0.12.
		/// </summary>
		public void FillMatrixEntry(PA pa1, PA pa2, double val, double[,] mat)
		{
			if (pa1.nodes.Count == 1 || pa2.nodes.Count == 1)
			{
				PA fixedp = pa2;
				int fixedindex = pa1.nodes[0].index;
				// When both PAs have one node, this branch wins, the ratios are [1], and val is
				// added to both symmetric entries.
				if (pa2.nodes.Count == 1)
				{
					fixedp = pa1;
					fixedindex = pa2.nodes[0].index;
				}

				double[] nvs = this.ComputeVolumeRatios(fixedp);
				int count = 0;
				foreach (ComponentGraphNode subnode in fixedp.nodes)
				{
					double curval = val * nvs[count++];
					mat[fixedindex, subnode.index] += curval;
					mat[subnode.index, fixedindex] += curval;
				}

				return;
			}
			else
			{
				double mminD = double.MaxValue;
				SPA mind_s1 = null;
				SPA mind_s2 = null;
				// Finds the pair of child SPAs with the smallest positive M1 distance. If there is
				// none, nothing is added.
				foreach (SPA s1 in pa1.kidSPAs)
				{
					foreach (SPA s2 in pa2.kidSPAs)
					{
						double temp_d = M1[s1.index, s2.index];
						if (mminD > temp_d && temp_d > 0)
						{
							mind_s1 = s1;
							mind_s2 = s2;
							mminD = temp_d;
						}
					}
				}

				if (mind_s1 != null && mind_s2 != null)
				{
					int cc = mind_s1.parrs.Count;
					for (int i = 0; i < cc; ++i)
					{
						// val is split evenly across the aligned PAs of the best child pair, and
						// each pair is handled recursively.
						FillMatrixEntry(mind_s1.parrs[i], mind_s2.parrs[i], val / cc, mat);
					}
				}
			}
		}

		/// <summary>
		/// Weights each node by how much the PA's bounding volume shrinks without it, as 1 -
		/// vol(others)/vol(all), normalized to sum to 1. For example, a volume of 10 that drops to
		/// 6 and 8 gives 0.4 and 0.2, which become about 0.67 and 0.33.
		/// </summary>
		public double[] ComputeVolumeRatios(PA parr)
		{
			int n = parr.nodes.Count;
			if (n < 2) return new double[] { 1 };

			double[] nv = new double[n];
			double totalV_recip = parr.boundingBox.GetVolume();
			double validV = 0;

			for (int i = 0; i < n; ++i)
			{
				List<PolyProxy> tl = new List<PolyProxy>();
				for (int j = 0; j < n; ++j)
				{
					if (j != i) tl.Add(parr.nodes[j].boundingBox);
				}

				double tv = HelperFunction.FindBoundingBox(tl).GetVolume();
				nv[i] = 1 - tv / totalV_recip;
				validV += nv[i];
			}

			// When no node's removal shrinks the box, every weight falls back to 1, without
			// normalization.
			if (Math.Abs(validV) < 1e-12)
			{
				Program.OutputText("error might happen: sum_of_volume close to 0!!!!!", true);
				for (int i = 0; i < n; ++i)
				{
					nv[i] = 1;
				}
			}
			else
			{
				for (int i = 0; i < n; ++i)
				{
					nv[i] /= validV;
				}
			}

			return nv;
		}

		/// <summary>
		/// Weights each node by its own box volume as a share of the total. It throws when the
		/// total is near 0.
		/// </summary>
		public double[] ComputeVolumeRatios2(PA parr)
		{
			int n = parr.nodes.Count;
			if (n < 2) return new double[] { 1 };

			double[] nv = new double[n];
			double totalV = 0;

			for (int i = 0; i < n; ++i)
			{
				double tv = parr.nodes[i].boundingBox.GetVolume();
				nv[i] = tv;
				totalV += tv;
			}

			if (Math.Abs(totalV) < 1e-6) throw new ArgumentException("volume sum = 0!");
			for (int i = 0; i < n; ++i)
			{
				nv[i] /= totalV;
			}

			return nv;
		}

		/// <summary>
		/// colorIndex must be a valid index into colorMall. A composite node passes its color to
		/// all its leaves and their cuboids. A leaf with a reference node colors that node instead
		/// of its own cuboid. The return value is false only for a composite node with no leaves.
		/// </summary>
		public bool AssignColor2Node(ComponentGraphNode node, int colorIndex)
		{
			Color color = MeshView.colorMall[colorIndex];
			node.colorIndex = colorIndex;
			node.color = color;

			bool em = false;
			if (node.kids != null)
			{
				List<ComponentGraphNode> pts = node.GetLeafNodes();


				foreach (ComponentGraphNode leafnode in pts)
				{
					leafnode.cuboidMeshComponent.color = color;
					leafnode.colorIndex = colorIndex;
					leafnode.color = color;
					em = true;
				}
			}
			else
			{
				if (node.referencenode != null)
				{
					node.referencenode.color = color;
					node.referencenode.colorIndex = colorIndex;
					node.referencenode.tag = true;
					em = true;
				}
				else
				{
					node.cuboidMeshComponent.color = color;
					node.tag = true;
					em = true;
				}
			}

			return em;
		}

		/// <summary>
		/// Sets the cluster id on the node, its reference node and all its leaves.
		/// </summary>
		public void AssignClassId2Node(ComponentGraphNode node, int classId)
		{
			node.clusterId = classId;

			if (node.referencenode != null) node.referencenode.clusterId = classId;

			List<ComponentGraphNode> pts = node.GetLeafNodes();
			foreach (ComponentGraphNode leafnode in pts)
			{
				leafnode.clusterId = classId;
			}
		}
		
		/// <summary>
		/// Total cost is the sum of each site's unary cost plus the label distance of every pair.
		/// For example, with labels [0, 3] and 4 labels: labelCost[0] + labelCost[1*4+3] +
		/// labelDist[0*4+3].
		/// </summary>
		public double ComputeMRFCost(int[] labels, double[] labelCost, double[] labelDist, int[] pairs, int npairs, int numlabels, int numnodes)
		{
			double cost = 0;
			int pos = 0;
			for (pos = 0; pos < numnodes; pos++) {
				int labelp = labels[pos];
				cost += labelCost[pos * numlabels + labelp];
			}

			pos = 0;
			for (int pos2 = 0; pos2 < npairs; pos2++, pos += 2) {
				int p1 = labels[pairs[pos]];
				int p2 = labels[pairs[pos + 1]];
				double label_dist = labelDist[p1 * numlabels + p2];
				cost += label_dist;
			}
			return cost;
		}
	}
}
