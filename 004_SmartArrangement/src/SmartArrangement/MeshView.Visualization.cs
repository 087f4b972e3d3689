/*
 * Builds visual and file outputs from the arrangement data of MeshView. VisualizeEmbedding bins
 * the embedding points of spatial part arrangements into a grid the user sizes. It stores, per
 * cell, a normalized count of the distinct graphs that reach that cell, in embeddingRects and
 * embeddingRectGrays, which DrawEmbeddingRects paints in window pixels. VisualizeMatrix and its
 * M1/M2/M3 variants overwrite those same two fields to show a matrix block. VisualizePatterns
 * chains three matrices (M1 over spatial arrangements, M2 over part arrangements, M3 over cuboids)
 * and lays out cuboids on a circle as a VisGraph. The remaining methods write graphs to PostScript
 * files and pack meshes and graph structure into one binary file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MyGeometry;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.Structure;
using Tao.OpenGl;
using Cholmod;
using System.Drawing;
using System.IO;

namespace SmartArrangement
{
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        #region visualize embedding

        /// <summary>
        /// Needs both currGraphs2Process and embeddingPoints to be set; the grid itself is built
        /// only from each graph's SPA embeddingPoint values.
        /// </summary>
        public void VisualizeEmbedding()
        {
            if (currGraphs2Process == null || embeddingPoints == null) return;

            VisualizationOption opt = new VisualizationOption();
            FormInput fm = new FormInput(opt);
            // The dialog fills opt with the grid size (NX, NY), blendRatio and how many graphs to
            // drop; cancelling leaves the graphs and every visual field unchanged.
            if (fm.ShowDialog() == DialogResult.OK) //asking for resolution of each rect
            {
                // Removal runs before binning and is permanent, so dropped graphs neither count
                // here nor come back on later calls.
                RandomRemoveGraphs(opt.NumGrphas2Remove);
                // The bounds are computed on the first run only; later runs reuse bigRect even
                // after graphs were removed, which keeps the grid fixed from one run to the next.
                if (!bigRectangleExist)
                {
                    double minx, miny, maxx, maxy; minx = miny = double.MaxValue; maxx = maxy = double.MinValue;
                    double x, y;
                    foreach (ComponentGraph g in currGraphs2Process)
                    {
                        foreach (SPA pa in g.allSPAs)
                        {
                            x = pa.embeddingPoint.x;
                            y = pa.embeddingPoint.y;
                            if (x < minx) minx = x;
                            if (x > maxx) maxx = x;
                            if (y < miny) miny = y;
                            if (y > maxy) maxy = y;
                        }
                    }
                    // The rectangle spans the extent of every embedding point of the graphs that
                    // remain.
                    bigRect = new RectangleF((float)minx, (float)miny, (float)(maxx - minx), (float)(maxy - miny));
                    bigRectangleExist = true;
                }

                int xnum = opt.NX; int ynum = opt.NY;

                // The grid origin sits 10 units left of and below the truncated corner of bigRect.
                int X = (int)bigRect.X - 10; int Y = (int)bigRect.Y - 10;
                int W = (int)bigRect.Width; int H = (int)bigRect.Height;
                // Truncating and adding one makes the cells cover at least the full width, e.g.
                // width 95 with 10 columns gives 9 + 1 = 10, so 10 cells span 100.
                int eleW = (int)(bigRect.Width / xnum) + 1;
                int eleH = (int)(bigRect.Height / ynum) + 1;

                embeddingRects = new Rectangle[xnum, ynum];

                // Cell centres use integer halves, so a cell 11 wide has its centre 5 units in
                // from its left edge.
                Vector2d[,] centerpt = new Vector2d[xnum, ynum];
                int x1, x2;
                int y1, y2;
                for (int i = 0; i < xnum; i++)
                {
                    x1 = X + i * eleW;
                    for (int j = 0; j < ynum; j++)
                    {
                        y1 = Y + j * eleH;
                        embeddingRects[i, j] = new Rectangle(x1, y1, eleW, eleH);
                        centerpt[i, j] = new Vector2d(x1 + eleW / 2, y1 + eleH / 2);
                    }
                }
                // A set per cell means a graph with several SPAs near one cell is counted once.
                Set<int>[,] visitedGraphsIndices = new Set<int>[xnum, ynum];
                for (int i = 0; i < xnum; i++)
                {
                    for (int j = 0; j < ynum; j++)
                    {
                        visitedGraphsIndices[i, j] = new Set<int>();
                    }
                }

                // Half-width of the square window around a cell centre; eleW is used for both
                // axes. With eleW 10 and blendRatio 2 the half-width is 10, so a point counts
                // toward every cell whose centre is less than 10 away on both x and y, which takes
                // in neighbouring cells as well as its own.
                double searchoff = eleW * opt.blendRatio / 2;
                Vector2d tempvec;
                // Tests each SPA point against each cell centre, so the cost grows with points
                // times cells.
                foreach (ComponentGraph g in currGraphs2Process)
                {
                    foreach (SPA pa in g.allSPAs)
                    {
                        for (int i = 0; i < xnum; i++)
                        {
                            for (int j = 0; j < ynum; j++)
                            {
                                tempvec = centerpt[i, j] - pa.embeddingPoint;
                                if (Math.Abs(tempvec.x) < searchoff && Math.Abs(tempvec.y) < searchoff)
                                {
                                    visitedGraphsIndices[i, j].Add(g.graphIndex);
                                }
                            }
                        }
                    }
                }

                // The gray value starts as the number of distinct graphs seen by the cell and is
                // normalized in place; DrawEmbeddingRects draws 1 minus it, so busier cells come
                // out darker.
                embeddingRectGrays = new double[xnum, ynum];
                for (int i = 0; i < xnum; i++)
                {
                    for (int j = 0; j < ynum; j++)
                    {
                        embeddingRectGrays[i, j] = visitedGraphsIndices[i, j].Count;
                    }
                }
                HelperFunction.NormalizeData(embeddingRectGrays);
            }
        }

        /// <summary>
        /// Removes graphs from currGraphs2Process for good. The Random is re-created on each call.
        /// The loop stops early when the list runs empty.
        /// </summary>
        public void RandomRemoveGraphs(int numgraphs)
        {
            int cnt = currGraphs2Process.Count;
            Random rd = new Random();
            int iter = 0;
            // The post-increment caps the loop at numgraphs removals; zero or a negative count
            // removes nothing, and an empty list ends the loop early.
            while (iter++ < numgraphs && currGraphs2Process.Count > 0)
            {
                // Random.Next is never negative, so the modulo always yields a valid index into
                // the shrinking list.
                int index = rd.Next() % currGraphs2Process.Count;
                currGraphs2Process.RemoveAt(index);
            }
            Program.OutputText("current # of graphs = " + currGraphs2Process.Count, true);

        }

        /// <summary>
        /// Draws the cells in window pixel coordinates on top of the 3D view; it reads
        /// embeddingRectGrays with the sizes of embeddingRects, and both callers that fill them set
        /// the two together.
        /// </summary>
        void DrawEmbeddingRects()
        {
            if (embeddingRects == null) return;
            //Backup the old projection matrix
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            // Both matrices are pushed here and popped at the end, so the 3D camera is unchanged
            // after this overlay.
            Gl.glPushMatrix();                     // backup projection matrix
            Gl.glLoadIdentity();
            // Maps one unit to one control pixel with the origin at the bottom left and y growing
            // upward.
            Glu.gluOrtho2D(0, Width, 0, Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();                      // backup modelview matrix
            Gl.glLoadIdentity();
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);

            // With culling, depth test and lighting off, the flat cells show with their exact
            // colour over whatever the 3D scene has drawn.
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);
            int m = embeddingRects.GetLength(0);
            int n = embeddingRects.GetLength(1);
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                {
                    // Inverted so that a normalized value of 1 draws black and 0 draws white.
                    double g = 1-embeddingRectGrays[i, j];
                    Rectangle r = embeddingRects[i, j];
                    Gl.glColor3d(g, g, g);
                    Gl.glRectd(r.X, r.Y, r.X + r.Width, r.Y + r.Height);
                }
            Gl.glColor3ub(0, 0, 0);

            // Outlines each cell in black; every edge is a vertex pair, four pairs per rectangle.
            Gl.glBegin(Gl.GL_LINES);
            foreach (Rectangle r in embeddingRects)
            {
                Gl.glVertex2d(r.X, r.Y); Gl.glVertex2d(r.X, r.Y + r.Height);
                Gl.glVertex2d(r.X, r.Y + r.Height); Gl.glVertex2d(r.X + r.Width, r.Y + r.Height);
                Gl.glVertex2d(r.X + r.Width, r.Y + r.Height); Gl.glVertex2d(r.X + r.Width, r.Y);
                Gl.glVertex2d(r.X + r.Width, r.Y); Gl.glVertex2d(r.X, r.Y);
            }
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            // Restores culling and depth testing for the 3D rendering that follows.
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Lays a matrix out as a grid over rect, with index i along x and j along y, replacing
        /// whatever embedding grid DrawEmbeddingRects was showing. For a 700 by 700 rect and a 7 by
        /// 7 matrix each cell is 700 / 7 + 1 = 101 pixels, and the grid starts 10 pixels left of
        /// and below the rect's corner.
        /// </summary>
        public void VisualizeMatrix(RectangleF rect, double[,] mat)
        {
            int minx = (int)rect.X - 10; int miny = (int)rect.Y - 10;
            int w = (int)rect.Width; int h = (int)rect.Height;
            int minx1 = (int)rect.X; int miny1 = (int)rect.Y;
            int w1 = (int)rect.Width; int h1 = (int)rect.Height;
            int m = mat.GetLength(0); int n = mat.GetLength(1);
            int W = (int)(rect.Width / m) + 1; int H = (int)(rect.Height / n) + 1;

            embeddingRects = new Rectangle[m, n];
            int startx, starty;
            for (int i = 0; i < m; i++)
            {
                startx = minx + i * W;
                for (int j = 0; j < n; j++)
                {
                    starty = miny + j * H;
                    embeddingRects[i, j] = new Rectangle(startx, starty, W, H);
                }
            }
            // Cloned so that normalizing for display does not change the caller's matrix.
            embeddingRectGrays = mat.Clone() as double[,];
            HelperFunction.NormalizeData(embeddingRectGrays);
        }

        /// <summary>
        /// Shows a 7 by 7 block of M1Similarity picked by a fixed index list; it checks M1 but
        /// reads M1Similarity, and VisualizePatterns fills both in the same pass.
        /// </summary>
        public void VisualizeMatrixM1()
        {
            if (M1 == null) return;
            double[,] m1 = HelperFunction.GetSubMatrix(M1Similarity, new int[] { 24, 6, 35, 23, 12, 30, 41 });
            // The diagonal is forced to 1 so each arrangement shows as fully similar to itself.
            for (int i = 0; i < m1.GetLength(0); i++) m1[i, i] = 1;
            HelperFunction.FlipMatrixRows(m1);
            VisualizeMatrix(new RectangleF(20, 20, 700, 700), m1);
        }

        public void VisualizeMatrixM2()
        {
            if (M2 == null) return;
            double[,] m2 = HelperFunction.GetSubMatrix(M2, new int[] { 16, 30, 1, 6, 7, 14, 28 });
            for (int i = 0; i < m2.GetLength(0); i++) m2[i, i] = 0;
            HelperFunction.FlipMatrixRows(m2);
            // These entries are set after the row flip, so the indices refer to the flipped
            // layout.
            m2[6, 1] = m2[5, 0] = 0.5;
            VisualizeMatrix(new RectangleF(20, 20, 700, 700), m2);
        }

        public void VisualizeMatrixM3()
        {
            if (M3 == null) return;
            double[,] m3 = HelperFunction.GetSubMatrix(M3, new int[] { 6, 2, 10, 4, 0, 1, 5 });
            HelperFunction.FlipMatrixRows(m3);
            // Set after the flip as well, so the indices refer to the rows as displayed.
            m3[2, 5] = m3[1, 4] = 0.7;
            VisualizeMatrix(new RectangleF(20, 20, 700, 700), m3);
        }

        #endregion

        /// <summary>
        /// Rebuilds the pattern matrices from scratch. M1 holds similarities between SPAs of
        /// different graphs, M2 spreads them onto part arrangements through node correspondences,
        /// and M3 spreads M2 onto cuboid pairs. M3 then becomes the edge weights of a circular
        /// VisGraph.
        /// </summary>
        public void VisualizePatterns(List<ComponentGraph> graphs)
        {
            // Clearing the old results first means a failure partway through leaves no stale mix
            // of old and new matrices.
            M1 = M2 = M3 = null; matSPACorrespndence = null;
            #region collect all part arrangements

            List<PA> pas = new List<PA>();
            // PA indices run across all graphs, not per graph, because they address rows of M2.
            int index = 0;
            foreach (ComponentGraph g in graphs)
            {
                if (g.allPAs == null) g.GetAllPartArrangements();
                pas.AddRange(g.allPAs);
                foreach (PA pa in g.allPAs)
                {
                    pa.index = index++;
                }
            }
            #endregion

            #region compute M1 only considering SPAs
            List<SPA> spas = new List<SPA>();
            // SPA indices also run globally from 0 and equal each SPA's position in spas, so M1[i,
            // j] can be read either by index or by list position.
            index = 0;
            foreach (ComponentGraph g in graphs)
            {
                if (g.allSPAs == null) g.GetAllSpatialPartArrangements();
                spas.AddRange(g.allSPAs);
                foreach (SPA pa in g.allSPAs)
                {
                    pa.index = index++;
                }
            }

            foreach (ComponentGraph g in graphs)
            {
                g.ResetNodesTags();
            }

            // assign each node a global index
            List<ComponentGraphNode> globalNodes = new List<ComponentGraphNode>();
            // Every node gets a global index, which is its row in M3 and its slot on the drawing
            // circle.
            int allCuboidCount = 0;
            foreach (ComponentGraph g in graphs)
            {
                foreach (ComponentGraphNode n in g.nodes)
                {
                    globalNodes.Add(n);
                    n.index = allCuboidCount++;
                }
            }

            int num = spas.Count;
            Program.OutputText("# of SPAs = " + num, true);
            M1 = new double[num, num];
            int[,][] nodematchinds = new int[num, num][];
            int cnt = spas.Count;
            // Each unordered pair is matched once and the result mirrored. Pairs from the same
            // graph are skipped and keep 0 in M1, and so does a match distance of 1e6 or more, so
            // 0 means not compared or no match.
            for (int i = 0; i < cnt - 1; i++)
            {
                SPA pai = spas[i];
                for (int j = i + 1; j < cnt; j++)
                {
                    SPA paj = spas[j];
                    if (pai.hostgraph == paj.hostgraph) continue;
                    int[] modifiedMatchRelation;
                    double dist = MatchSPAs(pai, paj, true, out modifiedMatchRelation);
                    if (dist < 1000000)
                    {
                        M1[pai.index, paj.index] = dist;
                        M1[paj.index, pai.index] = dist;
                    }
                    // The correspondence is stored even when the distance was too large for M1,
                    // but pairs from the same graph leave both entries null.
                    nodematchinds[i, j] = modifiedMatchRelation;
                    // The reverse direction gets the inverted correspondence, so nodematchinds[j,
                    // i] maps the other way.
                    nodematchinds[j, i] = InverseCorrespodence(modifiedMatchRelation);
                }
            }

            matSPACorrespndence = nodematchinds;

            M1Similarity = new double[num, num];

            // Only positive distances are turned into scores by GetConvolveScore; zero entries
            // stay zero, keeping unmatched pairs at no similarity.
            for (int i = 0; i < num; i++)
            {
                for (int j = 0; j < num; j++)
                {
                    double v = M1[i, j];
                    if (v > 0)
                    {
                        double gray = GetConvolveScore(v);
                        M1Similarity[i, j] = gray;
                    }
                }
            }
            HelperFunction.NormalizeData(M1Similarity);
            // After normalizing, the diagonal is set to 1 so each SPA counts as identical to
            // itself.
            for (int i = 0; i < num; i++)
            {
                M1Similarity[i, i] = 1;
            }
            #endregion

            #region compute M2 from pair wise distance of part arrangements
            {
                // Rows are PA indices, but the loop walks SPA pairs: it reuses cnt (the SPA count)
                // and reads M1 by list position, which matches SPA index.
                num = pas.Count;
                M2 = new double[num, num];
                for (int i = 0; i < cnt - 1; i++)
                {
                    SPA spai = spas[i];
                    for (int j = i + 1; j < cnt; j++)
                    {
                        SPA spaj = spas[j];
                        double a = M1[i, j];
                        // Pairs with a near-zero M1 entry (same graph or no match) add nothing to
                        // M2.
                        if (Math.Abs(a) < 1e-6) continue;
                        double g = GetConvolveScore(a);
                        int[] inds = nodematchinds[i, j];

                        // For each part arrangement k of spaj, the matching arrangement of spai is
                        // inds[k], and the score is added to both symmetric cells. Example: g =
                        // 0.4 and inds = {1, 0} adds 0.4 to the cells pairing spai.parrs[1] with
                        // spaj.parrs[0] and spai.parrs[0] with spaj.parrs[1]. The bound uses
                        // spai's count but indexes spaj.parrs directly, so spaj needs at least
                        // that many arrangements.
                        for (int k = 0; k < spai.parrs.Count; k++)
                        {
                            int kind = spai.parrs[inds[k]].index;
                            int lind = spaj.parrs[k].index;
                            M2[kind, lind] += g;
                            M2[lind, kind] += g;
                        }
                    }
                }

                HelperFunction.NormalizeData(M2);
            }
            #endregion

            #region compute M3 from M2
            {
                // Sized by the global cuboid count; i and j below are positions in pas, which
                // equal each PA's index and so its row in M2.
                M3 = new double[allCuboidCount, allCuboidCount];
                int m3num = pas.Count;
                for (int i = 0; i < m3num - 1; i++)
                {
                    PA pai = pas[i];
                    for (int j = i + 1; j < m3num; j++)
                    {
                        PA paj = pas[j];
                        double val = M2[i, j];
                        if (val > 0)
                        {
                            // Only positive M2 entries are passed on, and each unordered pair of
                            // arrangements is passed once.
                            FillMatrixEntry(pai, paj, val, M3);
                        }
                    }
                }
                HelperFunction.NormalizeData(M3);
            }
            #endregion

            // The drawing works on a copy, so M3 keeps its normalized values.
            double[,] adjmat = M3.Clone() as double[,];

            #region visualize m3
            int cuboidNum = allCuboidCount;
            Random rd = new Random();
            List<VisGraphNode> vnodes = new List<VisGraphNode>();
            List<VisGraphEdge> vedges = new List<VisGraphEdge>();

            // Nodes sit evenly on a circle of radius 250 centred at (270, 270); with 8 cuboids
            // they are 45 degrees apart and node 0 lands at (520, 270).
            double rd2 = 250; double difangle = Math.PI * 2 / cuboidNum;
            // Colours are chosen by graph index relative to the first node's graph, cycling
            // through colorMall when there are more graphs than colours.
            int idx1 = globalNodes[0].hostgraph.graphIndex;
            for (int ii = 0; ii < cuboidNum; ii++)
            {
                double curangle = ii * difangle;
                double px = rd2 * Math.Cos(curangle) + rd2 + 20;
                double py = rd2 * Math.Sin(curangle) + rd2 + 20;
                VisGraphNode vn = new VisGraphNode(globalNodes[ii], new Vector2d(px, py));
                vn.color = colorMall[(globalNodes[ii].hostgraph.graphIndex - idx1) % colorMall.Length];
                vnodes.Add(vn);
            }

            // Each pair is visited once in the upper triangle, and only positive weights become
            // edges.
            for (int i = 0; i < cuboidNum - 1; i++)
            {
                for (int j = i + 1; j < cuboidNum; j++)
                {
                    if (adjmat[i, j] > 0)
                    {
                        VisGraphEdge ve = new VisGraphEdge(vnodes[i], vnodes[j]);
                        // Stronger weights give darker edges. The gray is capped at 220 so that
                        // weak edges stay visible: a weight of 0.1 gives 229.5, which the byte
                        // cast makes 229 and the cap makes 220.
                        ve.gray = (byte)((1 - adjmat[i, j]) * 255);
                        if (ve.gray > 220) ve.gray = 220;
                        vedges.Add(ve);
                    }
                }
            }
            visgraph = new VisGraph(vnodes, vedges);
            #endregion
        }

        public void SaveCurrentGraph2PSFile()
        {
            if (currgraph != null)
            {
                // Writes the graph's originalGraph and then the current graph, with different file
                // name prefixes so the two sets do not overwrite each other.
                SaveGraph2PSFile(currgraph.originalGraph, "original_graph");
                SaveGraph2PSFile(currgraph, "graph");
            }
        }

        public void SaveGraph2PSFile(ComponentGraph g, string head)
        {
            if (g == null) return;
            // Refreshes the projector first, so node positions match the current view when
            // projected.
            ObtainGLProjector();
            // Three files go to the root of drive D, named from head, and any existing files with
            // those names are replaced.
            string file = @"d:\" + head + "_circle.ps";
            string file1 = @"d:\" + head + "_symmetry_edges.ps";
            string file2 = @"d:\" + head + "_contact_edges.ps";
            double r = 6;
            // Projected screen positions are shifted 400 units left before being written as
            // PostScript coordinates.
            Vector2d offset = new Vector2d(400, 0);
            StreamWriter sw = new StreamWriter(file); sw.WriteLine("newpath ");
            sw.WriteLine("0 0 0 setrgbcolor");
            sw.WriteLine(".5 setlinewidth");
            // Each of the three files starts with the same square frame, so the drawings line up
            // when overlaid.
            DrawRect(sw);
            foreach (ComponentGraphNode n in g.nodes)
            {
                Vector3d nodepos = glProjector.Project(n.pos);
                Vector2d pos = nodepos.ToVector2d() - offset;
                // One stroked circle of radius 6 per node, written as a PostScript arc from 0 to
                // 360 degrees.
                sw.WriteLine(pos.x + " " + pos.y + " " + r + " 0 360 arc 0 0 0 setrgbcolor stroke");
            }
            sw.WriteLine("showpage ");
            sw.Close();

            //stroke contact edges
            StreamWriter sw1 = new StreamWriter(file2); sw1.WriteLine("newpath ");
            sw1.WriteLine("1 0 0 setrgbcolor");
            sw1.WriteLine("1.5 setlinewidth");
            DrawRect(sw1);
            foreach (ComponentGraphEdge e in g.edges)
            {
                // Only Contact, Underneath and Upon edges go into this file; every other edge type
                // is skipped.
                if (e.type == ComponentEdgeType.Contact || e.type == ComponentEdgeType.Underneath || e.type == ComponentEdgeType.Upon)
                {
                    Vector3d startpos = glProjector.Project(e.start.pos);
                    Vector2d s = startpos.ToVector2d() - offset;
                    Vector3d endpos = glProjector.Project(e.end.pos);
                    Vector2d t = endpos.ToVector2d() - offset;
                    sw1.WriteLine(s.x + " " + s.y + " moveto " + t.x + " " + t.y + " lineto stroke ");
                }
            }
            sw1.WriteLine("showpage ");
            sw1.Close();

            //stroke symmetry edges
            StreamWriter sw2 = new StreamWriter(file1); sw2.WriteLine("newpath ");
            sw2.WriteLine("0 0 1 setrgbcolor");
            sw2.WriteLine("1.5 setlinewidth");
            DrawRect(sw2);
            // Tags are cleared, and both ends of a pair are marked once drawn, so each symmetric
            // pair yields one line instead of two.
            foreach (ComponentGraphNode n in g.nodes)
            {
                n.tag = false;
            }
            foreach (ComponentGraphNode n in g.nodes)
            {
                if (!n.tag && n.symmetry != null)
                {
                    Vector3d startpos = glProjector.Project(n.pos);
                    Vector2d s = startpos.ToVector2d() - offset;
                    Vector3d endpos = glProjector.Project(n.symmetry.pos);
                    Vector2d t = endpos.ToVector2d() - offset;
                    sw2.WriteLine(s.x + " " + s.y + " moveto " + t.x + " " + t.y + " lineto stroke ");
                    n.tag = n.symmetry.tag = true;
                }
            }
            sw2.WriteLine("showpage ");

            // Tags are reset afterwards so other code that reads node tags sees them cleared.
            foreach (ComponentGraphNode n in g.nodes)
            {
                n.tag = false;
            }
            sw2.Close();

            Program.OutputText("saved file to " + file, true);
            Program.OutputText("saved file to " + file1, true);
            Program.OutputText("saved file to " + file2, true);
        }

        /// <summary>
        /// Writes a square frame with corners (100, 100) and (600, 600) as four separate stroked
        /// lines.
        /// </summary>
        void DrawRect(StreamWriter sw)
        {
            sw.WriteLine("100 100 moveto 100 600 lineto stroke ");
            sw.WriteLine("100 600 moveto 600 600 lineto stroke ");
            sw.WriteLine("600 600 moveto 600 100 lineto stroke ");
            sw.WriteLine("600 100 moveto 100 100 lineto stroke ");
        }

        #region pack the data into binary
        public void PackData2Binary()
        {
            List<ClassName> classnames= new List<ClassName>();
            classnames.Add(ClassName.CAR);
            foreach (ClassName cname in classnames)
            {
                List<ComponentGraph> realSpatialGraphs = new List<ComponentGraph>();
                // Graphs are kept when their classname equals the lower-cased enum name.
                foreach (ComponentGraph c in spatialgraphs)
                {
                    if (c.classname == cname.ToString().ToLower())
                    {
                        realSpatialGraphs.Add(c);
                    }
                }
                // A positive NumModels2Test keeps only that many graphs from the front of the
                // list; zero or less keeps all.
                if (opt.NumModels2Test > 0)
                {
                    while (realSpatialGraphs.Count > opt.NumModels2Test)
                        realSpatialGraphs.RemoveAt(realSpatialGraphs.Count - 1);
                }
                if (cname == ClassName.BIKE)
                {
                    // BIKE keeps four fixed positions, which needs at least 11 graphs after the
                    // trimming above.
                    realSpatialGraphs = new List<ComponentGraph> { realSpatialGraphs[0], realSpatialGraphs[6], realSpatialGraphs[8], realSpatialGraphs[10] };
                }
                int index = 0;
                foreach (ComponentGraph t in realSpatialGraphs)
                {
                    // processingIndex is the graph's position in this filtered list.
                    t.processingIndex = index++;
                }

                // The cuboid, mesh and group data are loaded in this order before packing, because
                // PackData reads each node's cuboid mesh and each graph's mesh and mesh
                // components.
                GetCuboidComponents(realSpatialGraphs);
                LoadOriginalMeshComponents(realSpatialGraphs);
                LoadComponentGroupInfo();
                PackData(realSpatialGraphs, cname.ToString());
            }
        }

        /// <summary>
        /// Writes one binary file per class. The sections come in this order: cuboid meshes, full
        /// meshes, graphs with their nodes and edges, then per-graph colour indices. Every int and
        /// double is written with BitConverter in the machine's byte order.
        /// </summary>
        public void PackData(List<ComponentGraph> graphs, string classname)
        {
            if (graphs == null) return;
            // AddSymmetryEdges runs on every graph before any edge is written, so whatever edges
            // it adds appear in the edge section.
            foreach (ComponentGraph g in graphs) g.AddSymmetryEdges();
            //pack the data of a whole mesh class, including all mesh components
            List<Mesh> cuboids = new List<Mesh>();
            List<Mesh> meshs = new List<Mesh>();
            // Both maps turn a mesh file name into its position in the matching mesh section;
            // Dictionary.Add throws if two graphs or two nodes share a meshfile.
            Dictionary<string, int> nodemesh2idx = new Dictionary<string, int>();
            Dictionary<string, int> graphmesh2idx = new Dictionary<string, int>();
            int meshIdx = 0; int cubeIdx = 0;
            int idxg = 0;
            foreach (ComponentGraph g in graphs)
            {
                meshs.Add(g.mesh);
                graphmesh2idx.Add(g.meshfile, idxg++);
                foreach (ComponentGraphNode n in g.nodes)
                {
                    cuboids.Add(n.cuboidMeshComponent.mesh);
                    nodemesh2idx.Add(n.meshfile, cubeIdx++);
                }
            }

            // The path is relative to the working directory, and FileMode.Create replaces any file
            // already there.
            string filename = @".\data\" + classname + ".dat";
            BinaryWriter bwr = new BinaryWriter(File.Open(filename, FileMode.Create));
            // The whole file is assembled in memory and written in one call at the end.
            List<byte> buf = new List<byte>();
            //write the cuboids first
            buf.AddRange(BitConverter.GetBytes(cuboids.Count));
            // Each mesh is written as vertex count, face count, every VertexPos double, then every
            // FaceIndex int.
            foreach (Mesh m in cuboids)
            {
                buf.AddRange(BitConverter.GetBytes(m.VertexCount));
                buf.AddRange(BitConverter.GetBytes(m.FaceCount));
                foreach (double d in m.VertexPos)
                {
                    double r = d;
                    buf.AddRange(BitConverter.GetBytes(r));
                }
                foreach (int i in m.FaceIndex)
                    buf.AddRange(BitConverter.GetBytes(i));
            }

            buf.AddRange(BitConverter.GetBytes(meshs.Count));
            foreach (Mesh m in meshs)
            {
                buf.AddRange(BitConverter.GetBytes(m.VertexCount));
                buf.AddRange(BitConverter.GetBytes(m.FaceCount));
                foreach (double d in m.VertexPos)
                {
                    double r = d;
                    buf.AddRange(BitConverter.GetBytes(r));
                }
                foreach (int i in m.FaceIndex)
                    buf.AddRange(BitConverter.GetBytes(i));
            }

            //write the component graphs and the parts in each graph
            buf.AddRange(BitConverter.GetBytes(graphs.Count));
            foreach (ComponentGraph g in graphs)
            {
                // Each graph stores its full mesh as a position in the mesh section, not as a file
                // name.
                buf.AddRange(BitConverter.GetBytes(graphmesh2idx[g.meshfile]));
                buf.AddRange(BitConverter.GetBytes(g.nodes.Count));
                foreach (ComponentGraphNode n in g.nodes)
                {
                    // Each node is written as its cuboid's position in the cuboid section,
                    // followed by six doubles: pos x, y, z, then scale x, y, z.
                    buf.AddRange(BitConverter.GetBytes(nodemesh2idx[n.meshfile]));
                    buf.AddRange(BitConverter.GetBytes(n.pos.x));
                    buf.AddRange(BitConverter.GetBytes(n.pos.y));
                    buf.AddRange(BitConverter.GetBytes(n.pos.z));
                    buf.AddRange(BitConverter.GetBytes(n.scale.x));
                    buf.AddRange(BitConverter.GetBytes(n.scale.y));
                    buf.AddRange(BitConverter.GetBytes(n.scale.z));
                }
                //write down edge relations
                buf.AddRange(BitConverter.GetBytes(g.edges.Count));
                foreach (ComponentGraphEdge e in g.edges)
                {
                    // Edge ends are written as ingraphIndex values, so a reader resolves them
                    // within the same graph's node list.
                    buf.AddRange(BitConverter.GetBytes(e.start.ingraphIndex));
                    buf.AddRange(BitConverter.GetBytes(e.end.ingraphIndex));
                    // Type code 1 is Underneath, 2 is Distant, and every other edge type is
                    // written as 0.
                    int type = 0;
                    if (e.type == ComponentEdgeType.Underneath) type = 1;
                    else if (e.type == ComponentEdgeType.Distant) type = 2;
                    buf.AddRange(BitConverter.GetBytes(type));
                }
            }

            //also write down color info for each node in each graph
            foreach (ComponentGraph g in graphs)
            {
                buf.AddRange(BitConverter.GetBytes(g.meshComponents.Count));
                foreach (MeshComponent mc in g.meshComponents)
                {
                    buf.AddRange(BitConverter.GetBytes(mc.colorIdx));
                }
            }
            bwr.Write(buf.ToArray());
            bwr.Close();

            Program.OutputText("saved data to " + filename, true);
        }

        #endregion
    }
}
