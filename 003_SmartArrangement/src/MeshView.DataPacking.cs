/*
 * Builds cross-model similarity graphs of component graphs, exports graph drawings as PostScript,
 * packs a class's meshes and graphs into one binary file and reads it back, and saves mesh
 * components as OBJ files. VisualizePatterns chains three matrices: spatial-arrangement matches
 * fill M1, M1 is spread onto part arrangements in M2, and M2 is spread onto graph nodes in M3,
 * which becomes a circular VisGraph. PackData2Binary must prepare cuboid components, mesh
 * components and group info before PackData can write them. UnpackData reads the file back in the
 * same field order and leaves the rebuilt graphs in currGraphs2Process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

using Tao.Platform.Windows;
using Tao.OpenGl;

using System.IO;
using System.Xml.Serialization;

using MyGeometry;


namespace SmartArrangement
{
    public partial class MeshView: SimpleOpenGlControl
    {
        /// <summary>
        /// Every PA, SPA and node gets a global index across all graphs, and these indices address
        /// the rows and columns of M1, M1Similarity, M2 and M3. The method rebuilds all three
        /// matrices and the permutation table from scratch, then replaces visgraph.
        /// </summary>
        public void VisualizePatterns(List<ComponentGraph> graphs)
        {
            //first compute spatial graphs correspondence
            M1 = null;
            // All three matrices and the permutation table are cleared first. If a later step
            // throws, no stale matrix from an earlier call remains.
            M2 = null;
            M3 = null;
            matSPACorrespndence = null;

            //first enumerate all PAs in the graphs, including spatial graphs
            List<PA> allPAs = new List<PA>();
            // Indices are assigned in the same order the PAs are appended, so pa.index always
            // equals the PA's position in allPAs. M2 relies on this when it maps M2[i1, i2] back
            // to allPAs[i1] and allPAs[i2].
            int i = 0;
            foreach (ComponentGraph g in graphs)
            {
                // Part arrangements are computed lazily, once per graph.
                if (g.allPAs == null) g.GetAllPartArrangements();
                allPAs.AddRange(g.allPAs);
                foreach (PA pa in g.allPAs)
                {
                    pa.index = i++;
                }
            }

            //all SPA
            List<SPA> allSPAs = new List<SPA>();
            // SPA indices restart at zero and match positions in allSPAs. Because of this,
            // M1[g1.index, g2.index] and M1[i1, i2] address the same cell.
            i = 0;
            foreach (ComponentGraph g in graphs)
            {
                if (g.allSPAs == null) g.GetAllSpatialPartArrangements();
                allSPAs.AddRange(g.allSPAs);
                foreach (SPA pa in g.allSPAs)
                {
                    pa.index = i++;
                }
            }

            // Node tags are reset on every graph before nodes are renumbered.
            foreach (ComponentGraph g in graphs)
                g.ResetNodesTags();

            // Node indices run across all graphs in order, so node.index equals its position in
            // allNodes and in visnodes.
            List<ComponentGraphNode> allNodes = new List<ComponentGraphNode>();
            int nodeIdx = 0;
            foreach (ComponentGraph g in graphs)
            {
                foreach (ComponentGraphNode n in g.nodes)
                {
                    allNodes.Add(n);
                    n.index = nodeIdx++;
                }
            }

            int numSPAs = allSPAs.Count;

            Program.OutputText("# of SPAs = " + numSPAs, true);

            //compute correspondence of graphs
            M1 = new double[numSPAs, numSPAs];

            // Entry [a, b] holds the permutation returned when SPA a was matched with SPA b. Entry
            // [b, a] holds its inverse.
            int[,][] correspondencePermutations = new int[numSPAs, numSPAs][];

            // numGraphs is the SPA count, so both pair loops visit every unordered pair of SPAs
            // exactly once.
            int numGraphs = allSPAs.Count;
            for (int i1 = 0; i1 < numGraphs - 1; i1++)
            {
                SPA g1 = allSPAs[i1];
                for (int i2 = i1 + 1; i2 < numGraphs; i2++)
                {
                    SPA g2 = allSPAs[i2];

                    // SPAs from the same host graph are never compared. Their M1 entry stays zero
                    // and their permutation entries stay null.
                    if (g1.hostgraph == g2.hostgraph) continue;

                    int[] permutation = null;
                    double match = MatchSPAs(g1, g2, true, out permutation);

                    // Only match values below 1e6 are stored. Larger results leave the M1 cell at
                    // zero, which every later loop treats as "no correspondence".
                    if (match < 1e6)
                    {
                        M1[g1.index, g2.index] = match;
                        M1[g2.index, g1.index] = match;
                    }

                    // The permutation is stored even when the match was rejected. The M2 loop
                    // never reads such entries, because it skips pairs whose M1 value is near
                    // zero.
                    correspondencePermutations[i1, i2] = permutation;
                    correspondencePermutations[i2, i1] = InverseCorrespodence(permutation);
                }
            }//end i1
            matSPACorrespndence = correspondencePermutations;

            // Only positive match values are converted to a similarity score, so pairs without a
            // correspondence keep a similarity of zero.
            M1Similarity = new double[numSPAs, numSPAs];
            for (int i1 = 0; i1 < numSPAs; i1++)
            {
                for (int i2 = 0; i2 < numSPAs; i2++)
                {
                    double res = M1[i1, i2];
                    if (res > 0)
                    {
                        double sim = GetConvolveScore(res);
                        M1Similarity[i1, i2] = sim;
                    }
                }
            }
            HelperFunction.NormalizeData(M1Similarity);

            // The diagonal is set to 1 after normalization, so each SPA counts as fully similar to
            // itself whatever the normalization produced.
            for (int i1 = 0; i1 < numSPAs; i1++)
                M1Similarity[i1, i1] = 1;//the max one

            //we currently match PA one by one...
            int numPAs = allPAs.Count;
            M2 = new double[numPAs, numPAs];

            // For each matched SPA pair, the converted score is added to every pair of
            // corresponding part arrangements. A PA pair that corresponds under several SPA
            // matches accumulates several contributions.
            for (int i1 = 0; i1 < numGraphs - 1; i1++)
            {
                SPA spa1 = allSPAs[i1];
                for (int i2 = i1 + 1; i2 < numGraphs; i2++)
                {
                    SPA spa2 = allSPAs[i2];

                    double match = M1[i1, i2];
                    // The test against 1e-6 skips pairs that were never matched, were rejected, or
                    // belong to the same host graph. This also keeps the null permutations out of
                    // the loop below.
                    if (Math.Abs(match) < 1e-6) continue;

                    double res = GetConvolveScore(match);

                    int[] permutation = correspondencePermutations[i1, i2];
                    // Part k of spa2 corresponds to part permutation[k] of spa1. This indexing
                    // assumes both SPAs hold the same number of part arrangements and that the
                    // permutation covers all of them.
                    for (int k = 0; k < spa1.parrs.Count; k++)
                    {
                        int iIdx = spa1.parrs[permutation[k]].index;
                        int jIdx = spa2.parrs[k].index;
                        M2[iIdx, jIdx] += res;
                        M2[jIdx, iIdx] += res;
                    }
                }
            }

            HelperFunction.NormalizeData(M2);

            //construct the graph
            int numNodes = nodeIdx;
            // M3 is sized by the global node count from the numbering loop above, so
            // FillMatrixEntry can address nodes of every graph in one matrix.
            M3 = new double[numNodes, numNodes];

            for (int i1 = 0; i1 < numPAs - 1; i1++)
            {
                PA pa1 = allPAs[i1];
                for (int i2 = i1 + 1; i2 < numPAs; i2++)
                {
                    PA pa2 = allPAs[i2];
                    double match = M2[i1, i2];
                    // Only PA pairs with a positive accumulated score contribute node-to-node
                    // weights.
                    if (match > 0)
                    {
                        FillMatrixEntry(pa1, pa2, match, M3);
                    }
                }
            }//end i1

            HelperFunction.NormalizeData(M3);
            double[,] M3backup = M3.Clone() as double[,];

            int num = numNodes;
            System.Random rand = new Random();

            List<VisGraphNode> visnodes = new List<VisGraphNode>();
            List<VisGraphEdge> visedges = new List<VisGraphEdge>();

            // Nodes are placed evenly on a circle of radius 250 centred at (270, 270). With 4
            // nodes, the angles 0, π/2, π and 3π/2 give positions (520, 270), (270, 520), (20,
            // 270) and (270, 20).
            double r = 250;
            double anglestep = 2 * Math.PI / num;
            // Colors are chosen relative to the first node's graph index, so the first graph gets
            // colorMall[0]. The modulo makes colors repeat once there are more graphs than entries
            // in colorMall.
            int baseColorIndex = allNodes[0].hostgraph.graphIndex;
            for (int i1 = 0; i1 < num; i1++)
            {
                double currangle = i1 * anglestep;
                double x = r * Math.Cos(currangle) + r + 20;
                double y = r * Math.Sin(currangle) + r + 20;

                VisGraphNode gnode = new VisGraphNode(allNodes[i1], new MyGeometry.Vector2d(x, y));
                gnode.color = colorMall[(allNodes[i1].hostgraph.graphIndex - baseColorIndex) % colorMall.Length];
                visnodes.Add(gnode);
            }

            // An edge is created only for node pairs with a positive normalized M3 weight. Each
            // unordered pair is visited once.
            for (int i1 = 0; i1 < num - 1; i1++)
            {
                for (int i2 = i1 + 1; i2 < num; i2++)
                {
                    if (M3[i1, i2] > 0)
                    {
                        VisGraphEdge cedge = new VisGraphEdge(visnodes[i1], visnodes[i2]);
                        // Stronger weights draw darker edges. A weight of 1 gives gray 0 (black),
                        // while a weight of 0.1 gives 229.5, which becomes byte 229 and is then
                        // capped to 220 so weak edges stay visible.
                        cedge.gray = (byte)((1 - M3[i1, i2]) * 255);
                        if (cedge.gray > 220) cedge.gray = 220;
                        visedges.Add(cedge);
                    }
                }
            }

            visgraph = new VisGraph(visnodes, visedges);
        }

        //保存顶视图
        public void SaveCurrentGraph2PSFile()
        {
            // Two drawings are produced: the graph kept as originalGraph, with the file prefix
            // "original_graph", and the current graph, with the prefix "graph".
            if (currgraph != null)
            {
                SaveGraph2PSFile(currgraph.originalGraph, "original_graph");
                SaveGraph2PSFile(currgraph, "graph");
            }
        }

        /// <summary>
        /// Writes three PostScript pages per graph to fixed files: one for node circles, one for
        /// contact-type edges and one for symmetry links. Every page carries the same border
        /// square. All positions come from the current OpenGL projection.
        /// </summary>
        public void SaveGraph2PSFile(ComponentGraph g, string head)
        {
            if (g == null) return;

            // The projector is refreshed first, so the drawings follow the view as it is at the
            // time of saving.
            ObtainGLProjector();
            OpenGLProjector projector = glProjector;
            string filenamePositions = @"d:\" + head + "_circle.ps";
            string filenameSymmetry = @"d:\" + head + "_symmetry_edges.ps";
            string filenameContacts = @"d:\" + head + "_contact_edges.ps";

            // Each node is drawn as a circle of radius 6. Subtracting basepoint shifts every
            // projected point 400 units to the left.
            double cirradius = 6;
            MyGeometry.Vector2d basepoint = new MyGeometry.Vector2d(400, 0);

            //positions
            System.IO.StreamWriter sw = new System.IO.StreamWriter(filenamePositions);
            sw.WriteLine("newpath ");
            sw.WriteLine("0 0 0 setrgbcolor");
            sw.WriteLine(".5 setlinewidth");
            DrawRect(sw);

            foreach (ComponentGraphNode n in g.nodes)
            {
                // Each node's 3D position is projected to window coordinates and reduced to 2D
                // before the shift is applied.
                MyGeometry.Vector2d pos = projector.Project(n.pos).ToVector2d() - basepoint;
                sw.WriteLine(pos.x + " " + pos.y + " " + cirradius + " 0 360 arc 0 0 0 setrgbcolor stroke");
            }
            sw.WriteLine("showpage ");
            sw.Close();

            //contact
            sw = new System.IO.StreamWriter(filenameContacts);
            sw.WriteLine("newpath ");
            sw.WriteLine("1 0 0 setrgbcolor");
            sw.WriteLine("1.5 setlinewidth");
            DrawRect(sw);

            foreach (ComponentGraphEdge e in g.edges)
            {
                // Contact, Underneath and Upon edges all go onto the red contact page. Edges of
                // any other type are left out of this page.
                if (e.type == ComponentEdgeType.Contact || 
                    e.type == ComponentEdgeType.Underneath ||
                    e.type == ComponentEdgeType.Upon)
                {
                    MyGeometry.Vector2d pos1 = projector.Project(e.start.pos).ToVector2d() - basepoint;
                    MyGeometry.Vector2d pos2 = projector.Project(e.end.pos).ToVector2d() - basepoint;
                    sw.WriteLine(pos1.x + " " + pos1.y + " moveto " + pos2.x + " " + pos2.y + " lineto stroke ");
                }
            }
            sw.WriteLine("showpage ");
            sw.Close();

            //symmetry
            sw = new System.IO.StreamWriter(filenameSymmetry);
            sw.WriteLine("newpath ");
            sw.WriteLine("0 0 1 setrgbcolor");
            sw.WriteLine("1.5 setlinewidth");
            DrawRect(sw);

            // Node tags mark which nodes have already been drawn as part of a symmetry pair.
            // Without this, each pair would be drawn twice, once from each end.
            foreach (ComponentGraphNode n in g.nodes)
                n.tag = false;

            foreach (ComponentGraphNode n in g.nodes)
            {
                if (n.tag) continue;
                if (n.symmetry != null)
                {
                    MyGeometry.Vector2d pos = projector.Project(n.pos).ToVector2d() - basepoint;
                    MyGeometry.Vector2d pos1 = projector.Project(n.symmetry.pos).ToVector2d() - basepoint;
                    sw.WriteLine(pos.x + " " + pos.y + " moveto " + pos1.x + " " + pos1.y + " lineto stroke ");
                    // Both ends are tagged, so the partner node is skipped when the loop reaches
                    // it.
                    n.tag = n.symmetry.tag = true;
                }
            }
            sw.WriteLine("showpage ");
            // Tags are cleared again afterwards, so other code that uses node tags starts from
            // false.
            foreach (ComponentGraphNode n in g.nodes)
                n.tag = false;

            sw.Close();

            Program.OutputText("saved file to " + filenamePositions, true);
            Program.OutputText("saved file to " + filenameContacts, true);
            Program.OutputText("saved file to " + filenameSymmetry, true);
        }

        /// <summary>
        /// Draws the square from (100, 100) to (600, 600) as four separate stroked sides.
        /// </summary>
        private void DrawRect(StreamWriter sw)
        {
            sw.WriteLine("100 100 moveto 100 600 lineto stroke ");
            sw.WriteLine("100 600 moveto 600 600 lineto stroke ");
            sw.WriteLine("600 600 moveto 600 100 lineto stroke ");
            sw.WriteLine("600 100 moveto 100 100 lineto stroke ");
        }

        /// <summary>
        /// For each class listed, selects the matching spatial graphs, prepares their components
        /// and writes them with PackData. As written, the list holds only CAR.
        /// </summary>
        public void PackData2Binary()
        {
            List<ClassName> classnames = new List<ClassName>();
            classnames.Add(ClassName.CAR);

            foreach (ClassName cname in classnames)
            {
                List<ComponentGraph> selectedgraphs = new List<ComponentGraph>();
                foreach (ComponentGraph g in spatialgraphs)
                {
                    // A graph's classname must equal the lowercased enum name, for example "car"
                    // for ClassName.CAR.
                    if (g.classname == cname.ToString().ToLower())
                    {
                        selectedgraphs.Add(g);
                    }
                }

                // When NumModels2Test is positive, the list is cut from the end to that many
                // graphs. Zero or a negative value keeps all of them.
                if (opt.NumModels2Test > 0)
                    while (selectedgraphs.Count > opt.NumModels2Test)
                        selectedgraphs.RemoveAt(selectedgraphs.Count - 1);

                // For BIKE, only the graphs at positions 0, 6, 8 and 10 are kept. This needs at
                // least 11 selected graphs.
                if (cname == ClassName.BIKE)
                    selectedgraphs = new List<ComponentGraph>() { selectedgraphs[0], selectedgraphs[6], selectedgraphs[8], selectedgraphs[10] };

                // processingIndex numbers the selected graphs from 0 in list order.
                int count = 0;
                foreach (ComponentGraph sg in selectedgraphs)
                    sg.processingIndex = count++;

                // These three loading steps must run before PackData. PackData reads each node's
                // cuboidMeshComponent.mesh and each graph's meshComponents.
                GetCuboidComponents(selectedgraphs);

                LoadOriginalMeshComponents(selectedgraphs);

                LoadComponentGroupInfo();

                PackData(selectedgraphs, cname.ToString());
            }//end for cname
        }

        /// <summary>
        /// Writes one binary file for the class. The file holds: the cuboid meshes, the full
        /// meshes, the graphs with their nodes and typed edges, and finally each graph's component
        /// color indices. Every count is written before the items it covers. UnpackData reads the
        /// fields back in exactly this order.
        /// </summary>
        public void PackData(List<ComponentGraph> graphs, string classname)
        {
            if (graphs == null) return;
            // Symmetry relations are first added as edges, so they are saved with type code 2.
            // UnpackData turns them back into node symmetry links.
            foreach (ComponentGraph g in graphs) g.AddSymmetryEdges();

            List<MyGeometry.Mesh> allcuboidmeshes = new List<MyGeometry.Mesh>();
            List<MyGeometry.Mesh> allmeshes = new List<MyGeometry.Mesh>();

            // These tables map mesh file names to their position in the lists written below.
            // Dictionary.Add throws on a repeated key, so every graph's meshfile and every node's
            // meshfile must be unique across all graphs being packed.
            Dictionary<string, int> cuboidmesheIdxTable = new Dictionary<string, int>();
            Dictionary<string, int> meshIdxTable = new Dictionary<string, int>();
            int count = 0;
            int count_mesh = 0;
            foreach (ComponentGraph g in graphs)
            {
                allmeshes.Add(g.mesh);
                meshIdxTable.Add(g.meshfile, count_mesh++);

                foreach (ComponentGraphNode n in g.nodes)
                {
                    allcuboidmeshes.Add(n.cuboidMeshComponent.mesh);
                    cuboidmesheIdxTable.Add(n.meshfile, count++);
                }
            }

            string filename = @".\data\" + classname + ".dat";
            BinaryWriter bw = new BinaryWriter(File.Open(filename, FileMode.Create));

            // The whole file is assembled in memory as a byte list and written with a single call
            // at the end.
            List<byte> buff = new List<byte>();
            //num of meshes;
            buff.AddRange(BitConverter.GetBytes(allcuboidmeshes.Count));
            // Each mesh is written as its vertex count and face count, then every entry of
            // VertexPos as a double, then every entry of FaceIndex as an int. UnpackData
            // multiplies both counts by 3, so it expects three doubles per vertex and three
            // indices per face.
            foreach (MyGeometry.Mesh m in allcuboidmeshes)
            {
                //#vertices, #faces;
                buff.AddRange(BitConverter.GetBytes(m.VertexCount));
                buff.AddRange(BitConverter.GetBytes(m.FaceCount));
                //vertex pos
                foreach (double pos in m.VertexPos)
                {
                    double val = pos;
                    buff.AddRange(BitConverter.GetBytes(val));
                }
                //face index
                foreach (int idx in m.FaceIndex)
                {
                    int val = idx;
                    buff.AddRange(BitConverter.GetBytes(val));
                }
            }

            buff.AddRange(BitConverter.GetBytes(allmeshes.Count));
            foreach (MyGeometry.Mesh m in allmeshes)
            {
                //#vertices, #faces;
                buff.AddRange(BitConverter.GetBytes(m.VertexCount));
                buff.AddRange(BitConverter.GetBytes(m.FaceCount));
                //vertex pos
                foreach (double pos in m.VertexPos)
                {
                    double val = pos;
                    buff.AddRange(BitConverter.GetBytes(val));
                }
                //face index
                foreach (int idx in m.FaceIndex)
                {
                    int val = idx;
                    buff.AddRange(BitConverter.GetBytes(val));
                }
            }

            //graph
            buff.AddRange(BitConverter.GetBytes(graphs.Count));
            foreach (ComponentGraph g in graphs)
            {
                // Instead of the mesh itself, each graph stores the position of its mesh in the
                // full-mesh block.
                buff.AddRange(BitConverter.GetBytes(meshIdxTable[g.meshfile]));
                //#nodes, #edges;
                buff.AddRange(BitConverter.GetBytes(g.nodes.Count));
                // A node is written as seven values: the index of its cuboid mesh, then position
                // x, y, z, then scale x, y, z.
                foreach (ComponentGraphNode n in g.nodes)
                {
                    buff.AddRange(BitConverter.GetBytes(cuboidmesheIdxTable[n.meshfile]));

                    buff.AddRange(BitConverter.GetBytes(n.pos.x));
                    buff.AddRange(BitConverter.GetBytes(n.pos.y));
                    buff.AddRange(BitConverter.GetBytes(n.pos.z));

                    buff.AddRange(BitConverter.GetBytes(n.scale.x));
                    buff.AddRange(BitConverter.GetBytes(n.scale.y));
                    buff.AddRange(BitConverter.GetBytes(n.scale.z));
                }

                buff.AddRange(BitConverter.GetBytes(g.edges.Count));
                foreach (ComponentGraphEdge e in g.edges)
                {
                    // Edge endpoints are written as ingraphIndex values. The reader uses them as
                    // positions in the node list, so they must equal each node's position in
                    // g.nodes.
                    buff.AddRange(BitConverter.GetBytes(e.start.ingraphIndex));
                    buff.AddRange(BitConverter.GetBytes(e.end.ingraphIndex));

                    //0: contact, 1: underneath, 2: symmtry
                    int t = 0;
                    // Only Underneath and Symmetry get their own codes. Contact, Upon and any
                    // other type are all written as 0 and read back as Contact.
                    if (e.type == ComponentEdgeType.Underneath)
                        t = 1;
                    else if (e.type == ComponentEdgeType.Symmetry)
                        t = 2;
                    buff.AddRange(BitConverter.GetBytes(t));
                }
            }//end graphs

            // The color indices come after all graphs. UnpackData reads them only after it has
            // split each mesh into components again.
            foreach (ComponentGraph g in graphs)
            {
                buff.AddRange(BitConverter.GetBytes(g.meshComponents.Count));
                foreach (MeshComponent c in g.meshComponents)
                {
                    buff.AddRange(BitConverter.GetBytes(c.colorIdx));
                }
            }

            bw.Write(buff.ToArray());
            bw.Close();

            Program.OutputText("saved data to " + filename, true);
        }

        /// <summary>
        /// Rebuilds graphs from the file named after opt.ClassName. If the file is absent, it only
        /// reports this and returns, leaving currGraphs2Process unchanged.
        /// </summary>
        public void UnpackData()
        {
            string filename = @".\data\" + opt.ClassName + ".dat";
            if (!File.Exists(filename))
            {
                Program.OutputText("no dat file available @" + filename, true);
                return;
            }

            BinaryReader br = new BinaryReader(File.Open(filename, FileMode.Open));

            //cuboid meshes
            List<MyGeometry.Mesh> allcuboidmeshes = new List<MyGeometry.Mesh>();
            // The counts read here are per-vertex and per-face. The reader expands them to three
            // doubles per vertex and three ints per face.
            int numMesses = br.ReadInt32();
            for (int i = 0; i < numMesses; i++)
            {
                //#vertices, #faces; 
                int vnum = br.ReadInt32() * 3;
                int fnum = br.ReadInt32() * 3;
                //vertex position
                List<double> verticesPos = new List<double>();
                for (int j = 0; j < vnum; j++)
                {
                    double pos = br.ReadDouble();
                    verticesPos.Add(pos);
                }

                //face index
                List<int> faceIndex = new List<int>();
                for (int j = 0; j < fnum; j++)
                {
                    int idx = br.ReadInt32();
                    faceIndex.Add(idx);
                }

                // Cuboid meshes are kept in file order, so a node's meshIndex read below selects
                // its cuboid mesh from this list.
                MyGeometry.Mesh m = new MyGeometry.Mesh(verticesPos, faceIndex, true);
                allcuboidmeshes.Add(m);
            }

            List<MyGeometry.Mesh> allmeshes = new List<MyGeometry.Mesh>();
            numMesses = br.ReadInt32();
            for (int i = 0; i < numMesses; i++)
            {
                //#vertices, #faces; 
                int vnum = br.ReadInt32() * 3;
                int fnum = br.ReadInt32() * 3;
                //vertex position
                List<double> verticesPos = new List<double>();
                for (int j = 0; j < vnum; j++)
                {
                    double pos = br.ReadDouble();
                    verticesPos.Add(pos);
                }

                //face index
                List<int> faceIndex = new List<int>();
                for (int j = 0; j < fnum; j++)
                {
                    int idx = br.ReadInt32();
                    faceIndex.Add(idx);
                }

                MyGeometry.Mesh m = new MyGeometry.Mesh(verticesPos, faceIndex, true);
                allmeshes.Add(m);
            }

            List<ComponentGraph> graphs = new List<ComponentGraph>();
            // Graph records are read in the same field order as PackData wrote them: mesh index,
            // nodes, then edges.
            int num = br.ReadInt32();
            for (int i = 0; i < num; i++)
            {
                ComponentGraph g = new ComponentGraph();
                int midx = br.ReadInt32();
                g.mesh = allmeshes[midx];
                int numNodes = br.ReadInt32();
                for (int j = 0; j < numNodes; j++)
                {
                    int idx = br.ReadInt32();
                    double posx = br.ReadDouble();
                    double posy = br.ReadDouble();
                    double posz = br.ReadDouble();

                    double sclx = br.ReadDouble();
                    double scly = br.ReadDouble();
                    double sclz = br.ReadDouble();

                    MyGeometry.Vector3d pos = new MyGeometry.Vector3d(posx, posy, posz);
                    MyGeometry.Vector3d scale = new MyGeometry.Vector3d(sclx, scly, sclz);

                    // Each node's index in the graph is its read position j. Edge endpoints read
                    // below are used as positions in g.nodes.
                    ComponentGraphNode n = new ComponentGraphNode(j);
                    n.pos = pos; n.scale = scale;
                    n.colorIndex = DEFAULTCOLORINDEX;

                    // Only the cuboid mesh index is kept for now. The cuboid component is built
                    // from it after all graphs are read.
                    n.meshIndex = idx;
                    g.nodes.Add(n);
                }

                int numEdges = br.ReadInt32();
                for (int j = 0; j < numEdges; j++)
                {
                    int s = br.ReadInt32();
                    int e = br.ReadInt32();
                    int et = br.ReadInt32();
                    ComponentGraphEdge edge = new ComponentGraphEdge(g.nodes[s], g.nodes[e], false);
                    #region
                    // Codes outside 0 to 2 leave the edge with whatever type its constructor set.
                    switch (et)
                    {
                        case 0:
                            edge.type = ComponentEdgeType.Contact;
                            break;
                        case 1:
                            edge.type = ComponentEdgeType.Underneath;
                            break;
                        case 2:
                            edge.type = ComponentEdgeType.Symmetry;
                            break;
                    }
                    #endregion

                    // An edge that the list's Contains already finds is not added a second time.
                    if (!g.edges.Contains(edge)) g.edges.Add(edge);
                }
                // Adjacency is built only after all edges of the graph have been read.
                g.BuildAdjacency();
                graphs.Add(g);
            }

            Program.OutputText("get components ...", true);
            // Components are rebuilt from each full mesh while the reader is still open. The color
            // indices stored at the end of the file are applied to them next.
            foreach (ComponentGraph g in graphs)
                g.meshComponents = DividMeshIntoCompnents(g.mesh);

            // This loop assumes the split above yields, for each graph, at least as many
            // components as were saved, and in the same order. Color j is assigned to component j.
            for (int i = 0; i < num; i++)
            {
                ComponentGraph g = graphs[i];
                int cnum = br.ReadInt32();
                for (int j = 0; j < cnum; j++)
                {
                    int colorIdx = br.ReadInt32();
                    g.meshComponents[j].colorIdx = colorIdx;
                }
            }

            br.Close();

            // Graphs are numbered from 0 in file order. Each node's hostgraph is set before
            // getSymmetry runs on it.
            int graphIdx = 0;
            foreach (ComponentGraph g in graphs)
            {
                g.graphIndex = graphIdx++;

                foreach (ComponentGraphNode n in g.nodes)
                {
                    n.hostgraph = g;
                    n.getSymmetry();
                }
                // Once nodes have their symmetry links, the symmetry edges added during packing
                // are taken out of the edge lists again.
                g.RemoveSymmetryEdges();
            }

            foreach (ComponentGraph g in graphs)
            {
                foreach (ComponentGraphNode n in g.nodes)
                    n.cuboidMeshComponent = new CuboidMeshComponent(n, allcuboidmeshes[n.meshIndex], false);
                // Original nodes are stored only after every node has its cuboid component.
                g.StoreOriginalNodes();
            }
            currGraphs2Process = graphs;
        }

        /// <summary>
        /// Reads a text point cloud into the flat arrays points and pointsoclor, with three values
        /// per point in each. Lines are split on spaces or tabs.
        /// </summary>
        public void LoadPointCloud(string file)
        {
            char[] seperator = { ' ', '\t' };

            string line = "";
            List<double> pts = new List<double>();
            List<double> colors = new List<double>();

            StreamReader sr = new StreamReader(file);
            while (sr.Peek() > -1)
            {
                line = sr.ReadLine();

                string[] segs = line.Split(seperator);
                // Lines with fewer than three fields are skipped. Neither array grows for them, so
                // points and colors stay aligned.
                if (segs.Length < 3) continue;
                double x = double.Parse(segs[0]);
                double y = double.Parse(segs[1]);
                double z = double.Parse(segs[2]);

                // An optional fourth field is an index into colorMall. Without it,
                // DEFAULTCOLORINDEX is used.
                int colorindex = segs.Length > 3 ? int.Parse(segs[3]) : DEFAULTCOLORINDEX;

                pts.Add(x);
                pts.Add(y);
                pts.Add(z);

                Color color = colorMall[colorindex];

                // Color channels are scaled to the range 0 to 1. For example, RGB (255, 128, 0)
                // becomes 1, about 0.502, and 0.
                double r = color.R / 255.0;
                double g = color.G / 255.0;
                double b = color.B / 255.0;

                colors.Add(r); colors.Add(g); colors.Add(b);
            }

            points = pts.ToArray();
            pointsoclor = colors.ToArray();

            sr.Close();
        }

        /// <summary>
        /// For each spatial graph, symmetry triplets are computed if missing, and then node
        /// functionalities are computed. It does nothing when spatialgraphs is null.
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

        /// <summary>
        /// Treats the polygon as a rectangle whose first three corners give two adjacent edges. It
        /// tests whether p, projected into that rectangle's frame around the center, falls strictly
        /// inside both half-extents. For a 2 by 4 rectangle, an offset of (0.5, 1.9) along the
        /// edges is inside, while (1, 0) lies on the boundary and returns false.
        /// </summary>
        public static bool PointProjectionInPolygon(MyGeometry.Vector3d p, Polygon plg)
        {
            MyGeometry.Vector3d center = plg.center.pos;
            MyGeometry.Vector3d normal = plg.normal;

            MyGeometry.Vector3d e1 = plg.points3[1].pos - plg.points3[0].pos;
            MyGeometry.Vector3d e2 = plg.points3[2].pos - plg.points3[1].pos;

            // Half of each edge length is the largest allowed offset from the center along that
            // edge's direction.
            double halfe1 = e1.Length() / 2;
            double halfe2 = e2.Length() / 2;

            MyGeometry.Vector3d vp = p - center;

            if (Math.Abs(vp.Dot(e1.Normalize())) < halfe1 && Math.Abs(vp.Dot(e2.Normalize())) < halfe2)
                return true;
            return false;
        }

        /// <summary>
        /// Returns true when the three cross products of the vectors from p to each corner all
        /// point the same way, which marks a point inside or on a triangle that it shares a plane
        /// with. For a=(0,0,0), b=(1,0,0), c=(0,1,0) and p=(0.25,0.25,0), the three products have z
        /// values 0.25, 0.5 and 0.25, so all dot products are positive and the result is true.
        /// </summary>
        public static bool PointInTriangle(MyGeometry.Vector3d p, MyGeometry.Vector3d a, MyGeometry.Vector3d b, MyGeometry.Vector3d c)
        {
            MyGeometry.Vector3d pa = p - a;
            MyGeometry.Vector3d pb = p - b;
            MyGeometry.Vector3d pc = p - c;

            MyGeometry.Vector3d nab = pa.Cross(pb);
            MyGeometry.Vector3d nbc = pb.Cross(pc);
            MyGeometry.Vector3d nca = pc.Cross(pa);

            double d1 = nab.Dot(nbc);
            double d2 = nbc.Dot(nca);
            double d3 = nca.Dot(nab);

            // Both sign cases are accepted, so a triangle with either winding direction works.
            // Zero products from a point on an edge also return true.
            if (d1 <= 0 && d2 <= 0 && d3 <= 0)
                return true;
            return d1 >= 0 && d2 >= 0 && d3 >= 0;
        }

        /// <summary>
        /// Writes each component of the loaded mesh to its own OBJ file. The file holds a name
        /// comment, the component's own vertices and its faces, re-indexed to those vertices.
        /// </summary>
        public void SaveComponents_old()
        {
            if (meshComponents == null || meshRecord == null)
            {
                Program.OutputText("not saving components ...", true);
                return;
            }

            //regularize mesh, move it on top of the ground ...
            MoveMesh2Ground();

            // The base name drops the directory and the last four characters. For
            // "C:\m\chair.obj", the last backslash is at index 4, so Substring(5, 14 - 4 - 5)
            // gives "chair", and the files become .\data\components\chair_0.obj and so on.
            string orifilename = meshRecord.Filename;
            int idx = orifilename.LastIndexOf('\\');

            orifilename = orifilename.Substring(idx+1, orifilename.Length - idx - 5);
            orifilename = @".\data\components\" + orifilename;

            int count = 0;
            foreach (MeshComponent m in meshComponents)
            {

                string filename = orifilename + "_" + count + ".obj";
                StreamWriter sw = new StreamWriter(filename);

                sw.WriteLine("#" + m.name);

                int index = 0;
                // Maps each global vertex index of the component to its position in vertexIndex.
                // Vertices are written from vertexPos in that same order, so both arrays must list
                // the vertices in matching order.
                Dictionary<int, int> vIdxRewrited = new Dictionary<int, int>();
                foreach (int i in m.vertexIndex)
                {
                    vIdxRewrited.Add(i, index++);
                }

                // m.faceIndex holds face numbers in the full mesh. Each face number is multiplied
                // by 3 to reach its three corner indices in meshRecord.Mesh.FaceIndex.
                int[] findarray = new int[m.faceIndex.Length * 3];
                int faceIdx = 0;
                foreach (int i in m.faceIndex)
                {
                    int fullIdx = i * 3;
                    findarray[faceIdx + 0] = vIdxRewrited[meshRecord.Mesh.FaceIndex[fullIdx + 0]];
                    findarray[faceIdx + 1] = vIdxRewrited[meshRecord.Mesh.FaceIndex[fullIdx + 1]];
                    findarray[faceIdx + 2] = vIdxRewrited[meshRecord.Mesh.FaceIndex[fullIdx + 2]];

                    faceIdx += 3;
                }

                int vertexCount = m.vertexPos.Length / 3;
                MyGeometry.Vector3d center = m.boundingBox.center.pos;
                // A copy of the vertices is shifted so the component's bounding-box centre sits at
                // the origin; the loaded component keeps its position.
                double[] savedPos = (double[])m.vertexPos.Clone();
                for (int i = 0, j = 0; i < vertexCount; i++, j += 3)
                {
                    savedPos[j] -= center.x;
                    savedPos[j + 1] -= center.y;
                    savedPos[j + 2] -= center.z;
                }

                //write vertices
                int faceIdxCount = m.faceIndex.Length;

                for (int i = 0, j = 0; i < vertexCount; i++, j += 3)
                {
                    sw.Write("v ");

                    sw.Write(savedPos[j].ToString() + " ");
                    sw.Write(savedPos[j+1].ToString() + " ");
                    sw.Write(savedPos[j+2].ToString());
                    sw.WriteLine();
                }

                // OBJ indices start at 1, so every local index is written plus one.
                for (int i = 0, j = 0; i < faceIdxCount; i++, j += 3)
                {
                    sw.Write("f ");
                    sw.Write((findarray[j] + 1).ToString() + " ");
                    sw.Write((findarray[j + 1] + 1).ToString() + " ");
                    sw.Write((findarray[j + 2] + 1).ToString());
                    sw.WriteLine();
                }

                sw.Close();

                count++;

                Program.OutputText("saved mesh component to " + filename, true);
            }//end foreach
        }

        /// <summary>
        /// Saves each component as its own OBJ file, using the same file naming as
        /// SaveComponents_old. The mesh is written through the Mesh class instead of by hand.
        /// </summary>
        public void SaveComponents()
        {
            if (meshComponents == null || meshRecord == null)
            {
                Program.OutputText("not saving components ...", true);
                return;
            }

            //regularize mesh, move it on top of the ground ...
            MoveMesh2Ground();

            string orifilename = meshRecord.Filename;
            int idx = orifilename.LastIndexOf('\\');

            orifilename = orifilename.Substring(idx + 1, orifilename.Length - idx - 5);
            orifilename = @".\data\components\" + orifilename;

            int count = 0;
            foreach (MeshComponent m in meshComponents)
            {

                string filename = orifilename + "_" + count + ".obj";
                StreamWriter sw = new StreamWriter(filename);

                // A component's mesh is built from the full mesh only when it does not exist yet.
                // After that it is reused.
                if (m.mesh == null)
                    m.CreateMesh(meshRecord.Mesh);
                // A centred copy of each component is written, so the part on screen stays where it
                // is. SaveMeshInGroups skips this step and keeps the mesh's own coordinates.
                Mesh centred = new Mesh(m.mesh);
                centred.MoveToCenter();
                centred.Write(sw);

                sw.Close();

                count++;

                Program.OutputText("saved mesh component to " + filename, true);
            }//end foreach
        }

        public void SaveMeshInGroups()
        {
            if (meshComponents == null || meshRecord == null)
            {
                Program.OutputText("not saving components ...", true);
                return;
            }

            // The user picks the output name. Each component file appends "_k.obj" to the full
            // chosen path, so choosing parts.obj produces parts.obj_0.obj, parts.obj_1.obj and so
            // on.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = "";
            dialog.Filter = "Obj File (*.obj;)|*.obj;";
            DialogResult r = dialog.ShowDialog(this);
            if (r == DialogResult.OK)
            {
                string orifilename = dialog.FileName;
                int idx = orifilename.LastIndexOf('\\');

                int count = 0;
                foreach (MeshComponent m in meshComponents)
                {
                    string filename = orifilename + "_" + count + ".obj";
                    StreamWriter sw = new StreamWriter(filename);
                    // As in SaveComponents, a missing component mesh is created from the full mesh
                    // before it is written.
                    if (m.mesh == null)
                        m.CreateMesh(meshRecord.Mesh);
                    m.mesh.Write(sw);

                    sw.Close();

                    count++;

                    Program.OutputText("saved mesh component to " + filename, true);
                }//end foreach
            }
        }
    }
}
