/*
 * Builds cross-model similarity matrices and a circular similarity graph from component graphs. It
 * also exports graph projections to PostScript, packs graphs and meshes to a binary .dat file and
 * reads them back, loads coloured point clouds, tests whether a set of parts stands stably, and
 * writes components as OBJ files. VisualizePatterns chains three matrices: SPA-to-SPA match costs
 * (M1) are spread onto PA pairs (M2), which FillMatrixEntry spreads onto node pairs (M3). The node
 * matrix then drives the VisGraph. PackData2Binary prepares graphs and hands them to PackData,
 * whose byte layout UnpackData reads back field by field in the same order before setting
 * currGraphs2Process.
 */
using System;
using System.IO;
using System.Text;
using Tao.OpenGl;
using Tao.Platform.Windows;
using MyGeometry;
using System.Collections.Generic;
using Jitter.Collision;
using Jitter.Dynamics;
using Jitter.LinearMath;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Serialization;
using HeuristicLab.Data;
using HeuristicLab.Analysis;
using MathNet.Numerics;
using Emgu.CV;
using System.Numerics;
using MRFWrapper;

namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Builds M1 (SPA costs), M1Similarity, M2 (PA similarity) and M3 (node similarity), then
        /// lays out every node of every graph on a circle with an edge for each positive M3 entry
        /// and stores the result in visgraph.
        /// </summary>
        public void VisualizePatterns(List<ComponentGraph> graphs)
        {
            // Earlier matrices and correspondences are dropped first, so a call never mixes
            // results from a previous graph set.
            M3 = M2 = M1 = null;
            matSPACorrespndence = null;

            //get all the PAs and set the index for it.
            List<PA> pas = new List<PA>();
            // PA indices run across all graphs, not per graph, so pas[i].index == i and each PA
            // owns row i of M2.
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

            //get all the SPAs and set the index for it.
            List<SPA> spas = new List<SPA>();
            // SPA indices also run globally from zero, so spas[i].index == i; the M2 loop reads
            // M1[i, j] by list position and relies on this.
            index = 0;
            foreach (ComponentGraph g in graphs)
            {
                if (g.allSPAs == null) g.GetAllSpatialPartArrangements();
                spas.AddRange(g.allSPAs);
                foreach (SPA spa in g.allSPAs) spa.index = index++;
            }

            // The node index below is global across graphs and becomes the row and column of M3.
            foreach (ComponentGraph g in graphs) g.ResetNodesTags();
            //get all the nodes in all the graphs and set the index of it
            List<ComponentGraphNode> nodes = new List<ComponentGraphNode>();
            index = 0;
            foreach (ComponentGraph g in graphs)
            {
                foreach (ComponentGraphNode n in g.nodes)
                {
                    nodes.Add(n);
                    n.index = index++;
                }
            }

            ////M 1 Store the result between two matching Spatial part arrangements
            int s = spas.Count;
            Program.OutputText("# of SPAs = " + s, true);
            // M1 starts at zero; entries stay zero for SPA pairs from the same graph and for pairs
            // whose cost is 1e6 or more, and later loops treat zero as "no match".
            M1 = new double[s, s];
            //usded to store the correspondence
            int[,][] correspndence = new int[s, s][];
            int count = spas.Count;
            for (int i = 0; i < count - 1; i++)
            {
                SPA spa1 = spas[i];
                for (int j = i + 1; j < count; j++)
                {
                    SPA spa2 = spas[j];
                    // SPAs from the same model are never compared, so within-graph pairs get no
                    // cost and no correspondence.
                    if (spa1.hostgraph == spa2.hostgraph) continue;

                    int[] Sij = null;
                    double cost = MatchSPAs(spa1, spa2, true, out Sij);

                    // Costs of 1e6 or more are taken as failed matches and not stored, although
                    // their correspondence is still kept below.
                    if (cost < 1e6)
                    {
                        M1[spa1.index, spa2.index] = cost;
                        M1[spa2.index, spa1.index] = cost;
                    }
                    // Both directions are stored: [i, j] maps spa2's parts to spa1's, and [j, i]
                    // holds the inverse mapping.
                    correspndence[i, j] = Sij;
                    correspndence[j, i] = InverseCorrespodence(Sij);

                }
            }

            matSPACorrespndence = correspndence;

            M1Similarity = new double[s, s];
            for (int i = 0; i < s; i++)
            {
                for (int j = 0; j < s; j++)
                {
                    double cost = M1[i, j];

                    // Skips zero cells, which include the diagonal, same-graph pairs and rejected
                    // matches, so they keep similarity 0 before normalisation.
                    if (cost <= 0) continue;
                    double similarity = GetConvolveScore(cost);
                    M1Similarity[i, j] = similarity;
                }
            }
            HelperFunction.NormalizeData(M1Similarity);
            // The diagonal is set to 1 after NormalizeData, so self-similarity is not rescaled
            // with the other entries.
            for (int i = 0; i < s; i++)
            {
                M1Similarity[i, i] = 1;
            }

            //////M 2 store the correspondence between pattern arrangements.
            int pas_count = pas.Count;
            M2 = new double[pas_count, pas_count];
            // The loop runs over SPA pairs, not PA pairs, and each matched SPA pair adds its
            // similarity to every pair of corresponding PAs inside it.
            for (int i = 0; i < count - 1; i++)
            {
                SPA spa1 = spas[i];
                for (int j = i + 1; j < count; j++)
                {
                    SPA spa2 = spas[j];

                    double cost = M1[i, j];
                    // A zero cost here means the pair was never matched (same graph or cost ≥
                    // 1e6), so it adds nothing to M2.
                    if (Math.Abs(cost) < 1e-6) continue;

                    double similarity = GetConvolveScore(cost);

                    //set the correspondence
                    int[] corres = correspndence[i, j];
                    // Part k of spa2 corresponds to part corres[k] of spa1. Contributions
                    // accumulate with +=, so PAs matched through several SPA pairs end up with
                    // larger values before NormalizeData.
                    for (int k = 0; k < spa1.parrs.Count; k++)
                    {
                        int idx = spa1.parrs[corres[k]].index;
                        int idy = spa2.parrs[k].index;

                        M2[idx, idy] += similarity;
                        M2[idy, idx] += similarity;
                    }
                }
            }
            HelperFunction.NormalizeData(M2);


            /////M3  merging pattern arrangement nodes
            M3 = new double[nodes.Count, nodes.Count];
            // pas[i].index == i, so M2[i, j] is the similarity of pa1 and pa2; only positive
            // entries are passed on to node level.
            for (int i = 0; i < pas_count - 1; i++)
            {
                PA pa1 = pas[i];
                for (int j = i + 1; j < pas_count; j++)
                {
                    PA pa2 = pas[j];

                    double val = M2[i, j];
                    if (val > 0) FillMatrixEntry(pa1, pa2, val, M3);
                }
            }

            HelperFunction.NormalizeData(M3);

            #region visualize the graph
            //Begin to visualize all the nodes
            double[,] matrix = M3.Clone() as double[,];
            int count_node = nodes.Count;
            Random r = new Random();

            //setup the idxoffset
            List<VisGraphNode> vgnodes = new List<VisGraphNode>();
            List<VisGraphEdge> vgedges = new List<VisGraphEdge>();
            // Nodes sit on a circle of radius 250 whose centre is shifted to (270, 270), keeping
            // all positions positive. With 4 nodes the step is π/2, so node 1 is at (270, 520).
            double R = 250;
            double theat = Math.PI * 2.0 / count_node;
            // Colours are chosen by graph index relative to the first node's graph, wrapped by the
            // palette length, so nodes of one model share a colour.
            int idxoffset = nodes[0].hostgraph.graphIndex;
            for (int i = 0; i < count_node; i++)
            {
                double sita = i * theat;
                double xpos = R * Math.Cos(sita) + R + 20;
                double ypos = R * Math.Sin(sita) + R + 20;
                VisGraphNode tmpNode = new VisGraphNode(nodes[i], new Vector2d(xpos, ypos));


                tmpNode.color = colorMall[(nodes[i].hostgraph.graphIndex - idxoffset) % colorMall.Length];
                vgnodes.Add(tmpNode);
            }

            for (int i = 0; i < count_node - 1; i++)
            {
                for (int j = i + 1; j < count_node; j++)
                {
                    if (M3[i, j] > 0)
                    {
                        VisGraphEdge edge = new VisGraphEdge(vgnodes[i], vgnodes[j]);
                        // Stronger similarity gives a darker edge: weight 0.5 gives gray 127. The
                        // 220 cap keeps weak edges visible; weight 0.1 gives 229, which is clamped
                        // to 220.
                        edge.gray = (byte)((1.0 - M3[i, j]) * 255);
                        if (edge.gray > 220) edge.gray = 220;

                        vgedges.Add(edge);
                    }
                }
            }

            visgraph = new VisGraph(vgnodes, vgedges);

            #endregion
        }

        /// <summary>
        /// Exports the current graph and its original graph; the two sets of files differ only in
        /// the name prefix.
        /// </summary>
        public void SaveCurrentGraph2PSFile()
        {
            if (currgraph != null)
            {
                SaveGraph2PSFile(currgraph.originalGraph, "original_graph");
                SaveGraph2PSFile(currgraph, "graph");
            }
        }

        /// <summary>
        /// Writes three PostScript files: node circles, contact/support edges and symmetry edges.
        /// Each is projected to 2D through the current OpenGL projector, shifted 400 units left,
        /// and framed by DrawRect.
        /// </summary>
        public void SaveGraph2PSFile(ComponentGraph g, string head)
        {
            if (g == null) return;

            // The projector has to be refreshed before any projection so the files match the
            // current view.
            ObtainGLProjector(); //obtain projector
            OpenGLProjector projector = glProjector;

            string filename = "d:\\" + head + "_circle.ps";
            string filename_sym_edge = "d:\\" + head + "_symmetry_edges.ps";
            string filename_contact_edge = "d:\\" + head + "_contact_edges.ps";

            double circle_radius = 6;
            Vector2d offset_translate = new Vector2d(400, 0);
            StreamWriter sw = new StreamWriter(filename);
            sw.WriteLine("newpath ");
            sw.WriteLine("0 0 0 setrgbcolor");
            sw.WriteLine(".5 setlinewidth");
            DrawRect(sw);
            //we first draw the vertex
            foreach (ComponentGraphNode node in g.nodes)
            {
                Vector2d p2d = glProjector.Project(node.pos).ToVector2d() - offset_translate;
                sw.WriteLine(p2d.x + " " + p2d.y + " " + circle_radius + " 0 360 arc 0 0 0 setrgbcolor stroke");

            }
            sw.WriteLine("showpage ");
            sw.Close();

            //contact and support edge
            StreamWriter sw2 = new StreamWriter(filename_contact_edge);
            sw2.WriteLine("newpath ");
            sw2.WriteLine("1 0 0 setrgbcolor");
            sw2.WriteLine("1.5 setlinewidth");
            DrawRect(sw2);
            foreach (ComponentGraphEdge edge in g.edges)
            {
                // Contact, Underneath and Upon edges count as contact/support edges and are drawn
                // in red; symmetry edges go to their own file.
                if (edge.type == ComponentEdgeType.Contact ||
                    edge.type == ComponentEdgeType.Underneath ||
                    edge.type == ComponentEdgeType.Upon)
                {
                    Vector2d p2d_start = glProjector.Project(edge.start.pos).ToVector2d() - offset_translate;
                    Vector2d p2d_end = glProjector.Project(edge.end.pos).ToVector2d() - offset_translate;
                    sw2.WriteLine(p2d_start.x + " " +
                              p2d_start.y + " moveto " +
                              p2d_end.x + " " +
                              p2d_end.y + " lineto stroke ");
                }

            }
            sw2.WriteLine("showpage ");
            sw2.Close();

            //symmetry edge
            StreamWriter sw1 = new StreamWriter(filename_sym_edge);
            sw1.WriteLine("newpath ");
            sw1.WriteLine("0 0 1 setrgbcolor");
            sw1.WriteLine("1.5 setlinewidth");
            DrawRect(sw1);

            // Tags mark nodes whose symmetry pair has already been drawn, so each pair gives one
            // line, not two; they are cleared again after the loop.
            foreach (ComponentGraphNode n in g.nodes) n.tag = false;
            foreach (ComponentGraphNode n in g.nodes)
            {
                if (n.tag) continue;
                if (n.symmetry != null)
                {
                    Vector2d p2dn = glProjector.Project(n.pos).ToVector2d() - offset_translate;
                    Vector2d p2dm = glProjector.Project(n.symmetry.pos).ToVector2d() - offset_translate;

                    sw1.WriteLine(p2dn.x + " " +
                                  p2dn.y + " moveto " +
                                  p2dm.x + " " +
                                  p2dm.y + " lineto stroke ");
                    // Both ends are tagged so the partner node does not draw the same line in
                    // reverse.
                    n.tag = n.symmetry.tag = true;
                }
            }
            sw1.WriteLine("showpage ");

            foreach (ComponentGraphNode n in g.nodes) n.tag = false;
            sw1.Close();

            Program.OutputText("saved file to " + filename, true);
            Program.OutputText("saved file to " + filename_sym_edge, true);
            Program.OutputText("saved file to " + filename_contact_edge, true);
        }

        /// <summary>
        /// Draws the square frame from (100, 100) to (600, 600) in page units, giving every
        /// exported file the same reference box.
        /// </summary>
        void DrawRect(StreamWriter sw)
        {
            sw.WriteLine("100 100 moveto 100 600 lineto stroke ");
            sw.WriteLine("100 600 moveto 600 600 lineto stroke ");
            sw.WriteLine("600 600 moveto 600 100 lineto stroke ");
            sw.WriteLine("600 100 moveto 100 100 lineto stroke ");
        }

        /// <summary>
        /// For each class in the list, picks the loaded spatial graphs whose classname matches the
        /// lower-cased enum name, trims them to opt.NumModels2Test when that is positive, then
        /// prepares components and packs them to .\data\&lt;CLASS&gt;.dat.
        /// </summary>
        public void PackData2Binary()
        {
            List<ClassName> classnames = new List<ClassName>();
            classnames.Add(ClassName.CAR);

            foreach (ClassName cn in classnames)
            {
                List<ComponentGraph> graphs = new List<ComponentGraph>();
                foreach (ComponentGraph g in spatialgraphs)
                {
                    if (g.classname == cn.ToString().ToLower())
                    {
                        graphs.Add(g);
                    }
                }

                // Trimming removes graphs from the end, so the first graphs in spatialgraphs are
                // the ones kept.
                if (opt.NumModels2Test > 0)
                    while (graphs.Count > opt.NumModels2Test) graphs.RemoveAt(graphs.Count - 1);

                if (cn == ClassName.BIKE)
                {
                    graphs = new List<ComponentGraph>() { graphs[0],
                                                      graphs[6],
                                                      graphs[8],
                                                      graphs[10]};
                }

                int idx = 0;
                // processingIndex follows the order of the filtered list, which is also the order
                // in which PackData writes the graphs.
                foreach (ComponentGraph g in graphs) g.processingIndex = idx++;

                // Cuboid components, original mesh components and group info are loaded before
                // PackData, which reads node.cuboidMeshComponent and g.meshComponents.
                GetCuboidComponents(graphs);
                LoadOriginalMeshComponents(graphs);
                LoadComponentGroupInfo();
                PackData(graphs, cn.ToString());
            }
        }

        /// <summary>
        /// Writes a single binary buffer. It holds the cuboid mesh count and each mesh's vertex
        /// count, face count, vertex doubles and face ints; then the original meshes in the same
        /// form; then each graph's original-mesh index, its nodes (cuboid mesh index, pos and scale
        /// as six doubles) and its edges (start, end, type code); and finally each graph's
        /// component colour indices.
        /// </summary>
        public void PackData(List<ComponentGraph> graphs, string classname)
        {
            if (graphs == null) return;
            // Symmetry links are added as edges so they are written with type 2; UnpackData turns
            // them back into node symmetry and removes them.
            foreach (ComponentGraph g in graphs) g.AddSymmetryEdges();
            List<Mesh> meshes = new List<Mesh>();
            List<Mesh> originalMeshes = new List<Mesh>();
            Dictionary<string, int> d = new Dictionary<string, int>();
            Dictionary<string, int> d2 = new Dictionary<string, int>();
            int index = 0;
            int index2 = 0;
            foreach (ComponentGraph g in graphs)
            {
                originalMeshes.Add(g.mesh);
                // Dictionary.Add throws on a repeated key, so each graph's meshfile and each
                // node's meshfile must be unique across all graphs packed together.
                d2.Add(g.meshfile, index2++);
                foreach (ComponentGraphNode node in g.nodes)
                {
                    meshes.Add(node.cuboidMeshComponent.mesh);
                    // Cuboid mesh indices are global across graphs; the node record stores this
                    // index into the first mesh block.
                    d.Add(node.meshfile, index++);
                }
            }

            string outfilename = ".\\data\\" + classname + ".dat";

            BinaryWriter sw = new BinaryWriter(
                     File.Open(outfilename, FileMode.Create));

            //first we store all the graphs, then all the models              
            List<byte> vecBytes = new List<byte>();
            vecBytes.AddRange(BitConverter.GetBytes(meshes.Count));
            foreach (Mesh m in meshes)
            {
                vecBytes.AddRange(BitConverter.GetBytes(m.VertexCount));
                vecBytes.AddRange(BitConverter.GetBytes(m.FaceCount));

                foreach (double vPos in m.VertexPos)
                {
                    double value = vPos;
                    vecBytes.AddRange(BitConverter.GetBytes(value));
                }

                foreach (int fIndex in m.FaceIndex)
                {
                    int value = fIndex;
                    vecBytes.AddRange(BitConverter.GetBytes(value));
                }
            }

            //store the orginal meshes
            vecBytes.AddRange(BitConverter.GetBytes(originalMeshes.Count));
            foreach (Mesh m in originalMeshes)
            {
                vecBytes.AddRange(BitConverter.GetBytes(m.VertexCount));
                vecBytes.AddRange(BitConverter.GetBytes(m.FaceCount));

                foreach (double vPos in m.VertexPos)
                {
                    double value = vPos;
                    vecBytes.AddRange(BitConverter.GetBytes(value));
                }

                foreach (int fIndex in m.FaceIndex)
                {
                    int value = fIndex;
                    vecBytes.AddRange(BitConverter.GetBytes(value));
                }
            }

            vecBytes.AddRange(BitConverter.GetBytes(graphs.Count));
            foreach (ComponentGraph g in graphs)
            {
                vecBytes.AddRange(BitConverter.GetBytes(d2[g.meshfile]));
                vecBytes.AddRange(BitConverter.GetBytes(g.nodes.Count));

                foreach (ComponentGraphNode n in g.nodes)
                {
                    vecBytes.AddRange(BitConverter.GetBytes(d[n.meshfile]));
                    vecBytes.AddRange(BitConverter.GetBytes(n.pos.x));
                    vecBytes.AddRange(BitConverter.GetBytes(n.pos.y));
                    vecBytes.AddRange(BitConverter.GetBytes(n.pos.z));

                    vecBytes.AddRange(BitConverter.GetBytes(n.scale.x));
                    vecBytes.AddRange(BitConverter.GetBytes(n.scale.y));
                    vecBytes.AddRange(BitConverter.GetBytes(n.scale.z));
                }

                vecBytes.AddRange(BitConverter.GetBytes(g.edges.Count));
                foreach (ComponentGraphEdge edge in g.edges)
                {
                    // ingraphIndex values are later used as positions in g.nodes, so they need to
                    // match the node order written above.
                    vecBytes.AddRange(BitConverter.GetBytes(edge.start.ingraphIndex));
                    vecBytes.AddRange(BitConverter.GetBytes(edge.end.ingraphIndex));

                    // Only Underneath (1) and Symmetry (2) get their own codes; every other type,
                    // Upon included, is written as 0 and read back as Contact.
                    int type = 0;
                    if (edge.type == ComponentEdgeType.Underneath) type = 1;
                    if (edge.type == ComponentEdgeType.Symmetry) type = 2;
                    vecBytes.AddRange(BitConverter.GetBytes(type));
                }
            }

            //2015-03-16 added to pack the color of each component
            foreach (ComponentGraph g in graphs)
            {
                // Colour indices are appended after all graphs, one block per graph in graph
                // order, and UnpackData reads them in that order.
                vecBytes.AddRange(BitConverter.GetBytes(g.meshComponents.Count));
                foreach (MeshComponent mc in g.meshComponents)
                {
                    vecBytes.AddRange(BitConverter.GetBytes(mc.colorIdx));
                }
            }


            sw.Write(vecBytes.ToArray());
            sw.Close();

            Program.OutputText("saved data to " + outfilename, true);
        }

        /// <summary>
        /// Reads the file written by PackData for opt.ClassName, rebuilds graphs, nodes, edges,
        /// mesh components and colours, and stores the graphs in currGraphs2Process. If the file is
        /// missing it only logs a message.
        /// </summary>
        public void UnpackData()
        {
            string application_path = ".\\data\\" + opt.ClassName + ".dat";
            if (!File.Exists(application_path))
            {
                Program.OutputText("no dat file available @" + application_path, true);
                return;
            }
            BinaryReader br = new BinaryReader(
                     File.Open(application_path, FileMode.Open));

            List<Mesh> meshes = new List<Mesh>();
            int size = br.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                // The file stores vertex and face counts, while the arrays hold three doubles per
                // vertex and three indices per face, hence the factor 3.
                int vertexnum = br.ReadInt32() * 3;
                int facenum = br.ReadInt32() * 3;
                List<double> pos = new List<double>();
                for (int j = 0; j < vertexnum; j++)
                {
                    pos.Add(br.ReadDouble());
                }

                List<int> index = new List<int>();
                for (int j = 0; j < facenum; j++)
                {
                    index.Add(br.ReadInt32());
                }

                Mesh m = new Mesh(pos, index, true);
                meshes.Add(m);
            }

            List<Mesh> originalMeshes = new List<Mesh>();
            size = br.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                int vertexnum = br.ReadInt32() * 3;
                int facenum = br.ReadInt32() * 3;
                List<double> pos = new List<double>();
                for (int j = 0; j < vertexnum; j++)
                {
                    pos.Add(br.ReadDouble());
                }

                List<int> index = new List<int>();
                for (int j = 0; j < facenum; j++)
                {
                    index.Add(br.ReadInt32());
                }

                Mesh m = new Mesh(pos, index, true);
                originalMeshes.Add(m);
            }

            List<ComponentGraph> graphs = new List<ComponentGraph>();
            int graphsize = br.ReadInt32();
            for (int i = 0; i < graphsize; i++)
            {
                ComponentGraph g = new ComponentGraph();
                // The stored value indexes originalMeshes, which was fully read above, so the mesh
                // blocks have to come before the graph block.
                g.mesh = originalMeshes[br.ReadInt32()];

                int nodesize = br.ReadInt32();
                for (int j = 0; j < nodesize; j++)
                {
                    int meshIdx = br.ReadInt32();
                    double x = br.ReadDouble();
                    double y = br.ReadDouble();
                    double z = br.ReadDouble();
                    double xscale = br.ReadDouble();
                    double yscale = br.ReadDouble();
                    double zscale = br.ReadDouble();

                    // Nodes are created in file order with their position j, and edges below refer
                    // to nodes by that position.
                    ComponentGraphNode node = new ComponentGraphNode(j);
                    node.pos = new Vector3d(x, y, z);
                    node.scale = new Vector3d(xscale, yscale, zscale);
                    // Colours are reset to the default; the packed colour data belongs to mesh
                    // components, not nodes.
                    node.colorIndex = DEFAULTCOLORINDEX;

                    node.meshIndex = meshIdx;
                    g.nodes.Add(node);
                }

                int edgesize = br.ReadInt32();
                for (int j = 0; j < edgesize; j++)
                {
                    int start = br.ReadInt32();
                    int end = br.ReadInt32();
                    int type = br.ReadInt32();

                    ComponentGraphEdge edge = new ComponentGraphEdge(g.nodes[start], g.nodes[end], false);

                    // Unknown codes leave the edge type as set by the constructor.
                    switch (type)
                    {
                        case 0: edge.type = ComponentEdgeType.Contact; break;
                        case 1: edge.type = ComponentEdgeType.Underneath; break;
                        case 2: edge.type = ComponentEdgeType.Symmetry; break;
                    }

                    // Duplicate edges, judged by ComponentGraphEdge's own equality, are added only
                    // once.
                    if (!g.edges.Contains(edge))
                        g.edges.Add(edge);
                }

                // Adjacency is built only after all of this graph's edges are in place.
                g.BuildAdjacency();

                graphs.Add(g);
            }

            Program.OutputText("get components ...", true);
            // Components are rebuilt from each original mesh before the colour block is read,
            // because the colours are assigned by component position.
            foreach (ComponentGraph g in graphs)
            {
                //generate the corresponding mesh components
                g.meshComponents = DividMeshIntoCompnents(g.mesh);
            }

            //2015-03-16 added to unpack the color of each component
            for (int i = 0; i < graphsize; i++)
            {
                ComponentGraph g = graphs[i];
                int csize = br.ReadInt32();
                for (int j = 0; j < csize; j++)
                {
                    int cidx = br.ReadInt32();
                    g.meshComponents[j].colorIdx = cidx;
                }
            }

            br.Close();

            //build the mesh
            int graphIdx = 0;
            // hostgraph must be set before getSymmetry. Symmetry edges are removed only after
            // every node has taken its partner from them.
            foreach (ComponentGraph g in graphs)
            {
                g.graphIndex = graphIdx++;
                foreach (ComponentGraphNode n in g.nodes)
                {
                    n.hostgraph = g;
                    n.getSymmetry();
                }

                g.RemoveSymmetryEdges();
            }

            foreach (ComponentGraph g in graphs)
            {
                foreach (ComponentGraphNode n in g.nodes)
                {
                    // Cuboid meshes are attached after hostgraph is set; n.meshIndex points into
                    // the first mesh block of the file.
                    n.cuboidMeshComponent = new CuboidMeshComponent(n, meshes[n.meshIndex], false);
                }

                // The node state is stored only once nodes, edges and cuboid components are
                // complete.
                g.StoreOriginalNodes();
            }

            // The graph list is replaced only after the whole file has been read.
            currGraphs2Process = graphs;
        }

        /// <summary>
        /// Reads whitespace-separated lines of x y z colourIndex into flat arrays: points holds xyz
        /// triples, and pointsoclor holds the matching RGB triples scaled to 0–1 from
        /// colorMall[colourIndex].
        /// </summary>
        public void LoadPointCloud(string file)
        {
            char[] d = { ' ', '\t' };
            string line = "";
            List<double> points = new List<double>();
            List<double> colors = new List<double>();

            StreamReader sr = new StreamReader(file);

            while (sr.Peek() > -1)
            {
                line = sr.ReadLine();
                string[] items = line.Split(d);
                // Lines with fewer than four fields, such as headers or blank lines, are skipped;
                // extra fields are ignored.
                if (items.Length < 4) continue;
                double x = double.Parse(items[0]);
                double y = double.Parse(items[1]);
                double z = double.Parse(items[2]);
                int c = int.Parse(items[3]);

                points.Add(x);
                points.Add(y);
                points.Add(z);

                Color cc = colorMall[c];

                colors.Add(cc.R / 255.0);
                colors.Add(cc.G / 255.0);
                colors.Add(cc.B / 255.0);
            }

            this.points = points.ToArray();
            this.pointsoclor = colors.ToArray();
            sr.Close();
        }


        /// <summary>
        /// Treats a part set as stable when the centre of all sample points, projected onto the x–z
        /// ground plane, falls inside the convex hull of the parts' lowest vertices. Every sample
        /// point has equal weight, and y is taken as up.
        /// </summary>
        public bool IsStable(List<ComponentGraphNode> nodes)
        {
            List<Vector3d> points = new List<Vector3d>();
            foreach (ComponentGraphNode node in nodes)
            {
                points.AddRange(node.samplepoints);
            }

            int count = points.Count;
            double sumx = 0;
            double sumz = 0;
            for (int i = 0; i < count; i++)
            {
                sumx += points[i].x;
                sumz += points[i].z;
            }

            // With no sample points, count is 0 and both coordinates are 0/0, which is NaN.
            Vector2d cm = new Vector2d(sumx / count, sumz / count);

            // Vertices within 1/64 of a component's lowest y count as touching the ground. For a
            // component whose lowest y is 0, a vertex at y = 0.01 counts and one at y = 0.02 does
            // not.
            double thresh = 1.0 / 64;

            List<double[]> meshset = new List<double[]>();
            foreach (ComponentGraphNode node in nodes)
            {
                meshset.Add(node.cuboidMeshComponent.mesh.VertexPos);
            }

            //find bottom part for each component
            List<System.Drawing.PointF> closepart = new List<PointF>();
            foreach (double[] m in meshset)
            {
                count = m.Length / 3;
                double height = double.MaxValue;
                // Each component is measured from its own lowest point, not from one shared ground
                // height.
                for (int i = 0, j = 0; i < count; i++, j += 3)
                {
                    double y = m[j + 1];
                    if (y < height) height = y;
                }

                for (int i = 0, j = 0; i < count; i++, j += 3)
                {
                    double y = m[j + 1];
                    if (y - height < thresh)
                	{
                        closepart.Add(new PointF((float)m[j], (float)m[j + 2]));
                	}
                }
            }

            bool isstable = false;

            // The MemStorage behind the Emgu sequence is disposed in finally, so it is released
            // even if the hull or polygon test throws.
            MemStorage storage = new MemStorage();

            try
            {
                Seq<System.Drawing.PointF> points2D = new Seq<PointF>(storage);

                foreach (PointF p2 in closepart) points2D.Push(p2);

                PointF[] hull = points2D.GetConvexHull(Emgu.CV.CvEnum.ORIENTATION.CV_COUNTER_CLOCKWISE).ToArray();


                Vector2d[] hull2 = new Vector2d[hull.Length];
                for (int i = 0; i < hull.Length; i++)
                {
                    hull2[i] = HelperFunction.PointF2Vecter2d(hull[i]);
                }

                isstable = Shape2D.PointInPoly(cm, hull2);
            }
            finally
            {
                if (storage != null) storage.Dispose();
            }
            return isstable;
        }

        /// <summary>
        /// Computes symmetry triplets for each spatial graph that lacks them, since node
        /// functionalities are computed right after and expect them.
        /// </summary>
        public static void ComputeGraphNodeFunctionalities()
        {
            if (spatialgraphs == null) return;

            foreach (ComponentGraph g in spatialgraphs)
            {
                if (g.symmtryTriplets == null) g.GetSymmetryTriplets();
                g.ComputeNodeFunctionalities();
            }
        }

        #region tools
        /// <summary>
        /// Treats the polygon as a rectangle whose sides are its first two edges. p passes when its
        /// offset from the centre, projected onto each side direction, is strictly less than half
        /// that side's length. For a 2×2 square centred at the origin, (0.5, 0, 0.9) passes and (1,
        /// 0, 0) does not.
        /// </summary>
        public static bool PointProjectionInPolygon(Vector3d p, Polygon plg)
        {
            Vector3d center = plg.center.pos;
            Vector3d normal = plg.normal;
            Vector3d e1 = plg.points3[1].pos - plg.points3[0].pos;
            Vector3d e2 = plg.points3[2].pos - plg.points3[1].pos;

            double le1 = e1.Length() / 2.0;
            double le2 = e2.Length() / 2.0;

            Vector3d v = p - center;

            return (System.Math.Abs(v.Dot(e1.Normalize())) < le1 &&
                    System.Math.Abs(v.Dot(e2.Normalize())) < le2);
        }

        /// <summary>
        /// For a point in the triangle's plane, the cross products of the vectors from p to each
        /// pair of vertices all point the same way when p is inside, so their pairwise dot products
        /// share one sign. Zero products, as on an edge, count as inside.
        /// </summary>
        public static bool PointInTriangle(Vector3d p, Vector3d a, Vector3d b, Vector3d c)
        {
            Vector3d v1 = p - a;
            Vector3d v2 = p - b;
            Vector3d v3 = p - c;

            Vector3d v12 = v1.Cross(v2);
            Vector3d v23 = v2.Cross(v3);
            Vector3d v31 = v3.Cross(v1);

            double sign1 = v12.Dot(v23);
            double sign2 = v23.Dot(v31);
            double sign3 = v31.Dot(v12);

            return ((sign1 <= 0 && sign2 <= 0 && sign3 <= 0) ||
                    (sign1 >= 0 && sign2 >= 0 && sign3 >= 0));
        }

        /// <summary>
        /// Writes each component as OBJ, with vertices shifted to its bounding-box centre. The
        /// shift is made on a copy of mc.vertexPos, so the loaded component keeps its position.
        /// </summary>
        public void SaveComponents_old()
        {
            // Components are only saved when a mesh and its segmentation are both loaded.
            if (meshComponents == null || meshRecord == null)
            {
                Program.OutputText("not saving components ...", true);
                return;
            }

            // The mesh is placed on the ground before export.
            LocateMesh2Ground();

            string filename = meshRecord.Filename;
            int index = filename.LastIndexOf('\\');
            // Keeps the file name without its directory and its last four characters.
            // "C:\m\chair.obj" gives index 4, length 14 - 4 - 4 - 1 = 5, so "chair". Only '\\'
            // counts as a directory separator here.
            filename = filename.Substring(index + 1, filename.Length - index - 4 - 1);
            filename = ".\\data\\components\\" + filename;

            int count = 0;
            foreach (MeshComponent mc in meshComponents)
            {
                string output = filename + "_" + count + ".obj";
                StreamWriter sw = new StreamWriter(output);
                sw.WriteLine("#" + mc.name);
                //store all the vertex index belonged to the mesh components

                //build hash from original index to index
                int idx = 0;
                // Maps each full-mesh vertex index to the component's 0-based local index in
                // mc.vertexIndex order; a repeated vertex index would make Add throw.
                Dictionary<int, int> d = new Dictionary<int, int>();
                foreach (int vi in mc.vertexIndex)
                {
                    d.Add(vi, idx++);
                }

                int[] faceIndex = new int[mc.faceIndex.Length * 3];
                idx = 0;
                foreach (int fi in mc.faceIndex)
                {
                    // mc.faceIndex holds face numbers in the full mesh, so each is multiplied by 3
                    // to find its three corner indices, which are then remapped to local ones.
                    int index_face = fi * 3;
                    faceIndex[idx] = d[meshRecord.Mesh.FaceIndex[index_face]];
                    faceIndex[idx + 1] = d[meshRecord.Mesh.FaceIndex[index_face + 1]];
                    faceIndex[idx + 2] = d[meshRecord.Mesh.FaceIndex[index_face + 2]];
                    idx += 3;
                }

                //move mesh to mesh components center
                int vectexnum = mc.vertexPos.Length / 3;
                Vector3d ccc = mc.boundingBox.center.pos;
                double[] savedPos = (double[])mc.vertexPos.Clone();
                for (int i = 0, j = 0; i < vectexnum; i++, j += 3)
                {
                    savedPos[j] -= ccc.x;
                    savedPos[j + 1] -= ccc.y;
                    savedPos[j + 2] -= ccc.z;
                }

                int facenum = mc.faceIndex.Length;

                for (int i = 0, j = 0; i < vectexnum; i++, j += 3)
                {
                    sw.Write("v ");
                    sw.Write(savedPos[j].ToString() + " ");
                    sw.Write(savedPos[j + 1].ToString() + " ");
                    sw.Write(savedPos[j + 2].ToString());
                    sw.WriteLine();
                }

                for (int i = 0, j = 0; i < facenum; i++, j += 3)
                {
                    sw.Write("f ");
                    // OBJ vertex references start at 1, so the local 0-based indices are shifted
                    // up by one.
                    sw.Write((faceIndex[j] + 1).ToString() + " ");
                    sw.Write((faceIndex[j + 1] + 1).ToString() + " ");
                    sw.Write((faceIndex[j + 2] + 1).ToString());
                    sw.WriteLine();
                }

                //write the components
                sw.Close();
                count++;
                Program.OutputText("saved mesh component to " + output, true);
            }
        }

        /// <summary>
        /// Writes each component to .\data\components\&lt;name&gt;_&lt;n&gt;.obj, numbered by its
        /// position in meshComponents, after placing the mesh on the ground.
        /// </summary>
        public void SaveComponents()
        {
            if (meshComponents == null || meshRecord == null)
            {
                Program.OutputText("not saving components ...", true);
                return;
            }

            LocateMesh2Ground();

            string filename = meshRecord.Filename;
            // Both '\\' and '/' are accepted as separators. With neither, index is -1 and the
            // whole name minus its last four characters is kept.
            int index = filename.LastIndexOfAny(new char[] { '\\', '/' });
            filename = filename.Substring(index + 1, filename.Length - index - 4 - 1);
            filename = ".\\data\\components\\" + filename;

            int count = 0;
            foreach (MeshComponent mc in meshComponents)
            {
                string output = filename + "_" + count + ".obj";
                StreamWriter sw = new StreamWriter(output);
                // The component mesh is built on demand from the full mesh; a centred copy of it is
                // written, so the part on screen stays where it is.
                if (mc.mesh == null) mc.CreateMesh(meshRecord.Mesh);
                Mesh centred = new Mesh(mc.mesh);
                centred.MoveToCenter();
                centred.Write(sw);

                //write the components
                sw.Close();
                count++;
                Program.OutputText("saved mesh component to " + output, true);
            }
        }
        #endregion
    }
}
