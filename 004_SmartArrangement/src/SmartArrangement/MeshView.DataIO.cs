/*
 * Handles the data side of the arrangement view. It unpacks a binary class file into component
 * graphs, and reads and writes the text files spatialGraphs.txt and contacts.txt that hold the
 * shared graphs. It also loads labelled point clouds, answers a stability question and a few
 * point-in-shape tests, and draws the ground grid. LoadSpatialGraphs fills the static
 * spatialgraphs, graphlookupmap and graphnodelookupmap, and gives each node a mesh component;
 * LoadContacts depends on all of these, so it must run afterwards. SetModel sets the grid corners
 * and gridAxis, which DrawGroundGrid then reads on every paint.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using MyGeometry;
using ContactMech;
using GraphTools;
using AIVisualizationTool;
using GraphMatch;
using TDDComBinatorics3D;
using HeuristicLab.Algorithms.GraphMatchingEA;
using Tao.OpenGl;

namespace SmartArrangement
{
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        public interface IMeshDisplay
        {
            void Display();
            void SetData();
        }

        public delegate void OnPickingHandler(object sender, int index);

        public enum EnumOperationMode { Viewing, MoveHumanBody, FitCircle3D, SpecifyContacts, EditHumanBody, SelectPATripletEmbedPt
            , ComponentGrouping, Picking, Sketching, AddRelationGraphEdge , AddEraseSlotPoints , SelectCuboidMeshComponent  , SplitCuboidComponent };

        /// <summary>
        /// Colour index given to every node created by UnpackData and LoadSpatialGraphs.
        /// </summary>
        static public int DEFAULTCOLORINDEX = 10;

        /// <summary>
        /// LoadPointCloud indexes this array by each point's label, so it must be filled, with an
        /// entry for every label in the file, before a point cloud is loaded.
        /// </summary>
        static public System.Drawing.Color[] colorMall = null;
        static public float[][] materialMall = null;
        static private int iCOLORINDEX = 0;

        static public int[][] vocabulary = null;
        static public float[][] kmeanscntrs = null;

        static public Dictionary<string, int> objfile2vocindexlookupmap = null;
        static public Dictionary<int, string > index2imgfilelookupmap = null;

        /// <summary>
        /// Maps the mesh path on each "#" line of spatialGraphs.txt to that graph's position in
        /// spatialgraphs. The graphs are appended in the same order as the "#" lines, so the stored
        /// number is a valid list index. A repeated path makes Dictionary.Add throw while loading.
        /// </summary>
        static public Dictionary<string, int> graphlookupmap = null;
        /// <summary>
        /// Keyed by node mesh path across all loaded graphs, so the same node mesh path appearing
        /// twice anywhere in the file makes the load throw.
        /// </summary>
        static public Dictionary<string, ComponentGraphNode> graphnodelookupmap = null;
        static public int[] topmatches = null;

        /// <summary>
        /// Stays null until LoadSpatialGraphs finds its file; ComputeGraphNodeFunctionalities and
        /// the two save methods skip the stored graphs while it is null.
        /// </summary>
        static public List<ComponentGraph> spatialgraphs = null;

        static double gridWidth = 2;//grid width = 2*gridWidth

        /// <summary>
        /// Reads .\data\&lt;ClassName&gt;.dat in a fixed order: a list of meshes, a second list of
        /// whole meshes with the same layout, the graphs that refer to that second list, and then
        /// one colour block per graph. The graphs are assigned to currGraphs2Process only at the
        /// very end, so a missing file leaves the current graphs untouched.
        /// </summary>
        public void UnpackData()
        {
            String filename;
            filename = ".\\data\\" + opt.ClassName + ".dat";
            if (!File.Exists(filename))
            {
                Program.OutputText("no dat file available @" + filename, true);
                return;
            }
            BinaryReader br = new BinaryReader(File.Open(filename, FileMode.Open));
            List<Mesh> meshes = new List<Mesh>();
            int meshnum = br.ReadInt32();
            for (int idx = 0; idx < meshnum; idx++)
            {
                // The file stores counts of vertices and triangles; multiplying by 3 gives the
                // number of values to read. For example, 100 vertices means 300 doubles, and 50
                // triangles means 150 ints.
                int vertexnum = br.ReadInt32() * 3;
                int facenum = br.ReadInt32() * 3;
                List<double> verts = new List<double>();
                for (int vidx = 0; vidx < vertexnum; vidx++)
                {
                    double v = br.ReadDouble();
                    verts.Add(v);
                }
                List<int> faces = new List<int>();
                for (int fidx = 0; fidx < facenum; fidx++)
                {
                    faces.Add(br.ReadInt32());
                }
                // This first list is indexed later by node.meshIndex to build each node's cuboid.
                Mesh m = new Mesh(verts, faces, true);
                meshes.Add(m);
            }
            List<Mesh> meshcomponents = new List<Mesh>();
            meshnum = br.ReadInt32();
            for (int idx = 0; idx < meshnum; idx++)
            {
                int vertexnum = br.ReadInt32() * 3;
                int facenum = br.ReadInt32() * 3;
                List<double> verts = new List<double>();
                for (int vidx = 0; vidx < vertexnum; vidx++)
                {
                    double v = br.ReadDouble();
                    verts.Add(v);
                }
                List<int> faces = new List<int>();
                for (int fidx = 0; fidx < facenum; fidx++)
                {
                    faces.Add(br.ReadInt32());
                }
                Mesh m = new Mesh(verts, faces, true);
                meshcomponents.Add(m);
            }

            // Graph records follow the second mesh list and must come before the colour blocks,
            // because those blocks are read after the graphs have been split into components.
            List<ComponentGraph> graphs = new List<ComponentGraph>();
            int graphnum = br.ReadInt32();
            for (int idx = 0; idx < graphnum; idx++)
            {
                ComponentGraph graph = new ComponentGraph();
                // An index into meshcomponents, the second list, so it must be below that list's
                // count.
                int meshindex = br.ReadInt32();
                graph.mesh = meshcomponents[meshindex];
                int nodenum = br.ReadInt32();
                for (int nidx = 0; nidx < nodenum; nidx++)
                {
                    // Each node record is one int mesh index followed by six doubles, position
                    // then scale; the node's own index is its order within the file.
                    int meshidx = br.ReadInt32();
                    double x = br.ReadDouble();
                    double y = br.ReadDouble();
                    double z = br.ReadDouble();
                    double sx = br.ReadDouble();
                    double sy = br.ReadDouble();
                    double sz = br.ReadDouble();
                    ComponentGraphNode node = new ComponentGraphNode(nidx);
                    node.pos = new Vector3d(x, y, z);
                    node.scale = new Vector3d(sx, sy, sz);
                    node.colorIndex = DEFAULTCOLORINDEX;
                    node.meshIndex = meshidx;
                    graph.nodes.Add(node);
                }
                int edgenum = br.ReadInt32();
                for (int eidx = 0; eidx < edgenum; eidx++)
                {
                    // Edge endpoints are positions in graph.nodes, which is why every node of the
                    // graph is read before its edges.
                    int sidx = br.ReadInt32();
                    int eidx1 = br.ReadInt32();
                    int etype = br.ReadInt32();
                    ComponentGraphEdge edge;
                    edge = new ComponentGraphEdge(graph.nodes[sidx], graph.nodes[eidx1], false);
                    // Only codes 0, 1 and 2 are mapped; any other code leaves the type the edge
                    // constructor set.
                    switch (etype)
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
                    // An edge that the list's Contains already reports is added only once.
                    if (!graph.edges.Contains(edge)) { graph.edges.Add(edge); }
                }
                // Runs once per graph, after all of its edges are in place.
                graph.BuildAdjacency();
                graphs.Add(graph);
            }
            Program.OutputText("get components ...", true);
            foreach (ComponentGraph graph in graphs)
            {
                // Splitting happens before the colour blocks are read, because each colour is
                // stored by component position. A stored count larger than the number of
                // components produced would index past the list.
                graph.meshComponents = DividMeshIntoCompnents(graph.mesh);
            }
            for (int gidx = 0; gidx < graphnum; gidx++)
            {
                ComponentGraph graph = graphs[gidx];
                int cpnum = br.ReadInt32();
                for (int cpidx = 0; cpidx < cpnum; cpidx++)
                {
                    int colorindex = br.ReadInt32();
                    graph.meshComponents[cpidx].colorIdx = colorindex;
                }
            }
            br.Close();
            //graph analysis
            int iii = 0;
            foreach (ComponentGraph graph in graphs)
            {
                // Graphs are numbered from 0 in list order. hostgraph is set on a node before
                // getSymmetry runs on it, and RemoveSymmetryEdges runs only after every node in
                // the graph has done so.
                graph.graphIndex = iii++;
                foreach (ComponentGraphNode node in graph.nodes)
                {
                    node.hostgraph = graph;
                    node.getSymmetry();
                }
                graph.RemoveSymmetryEdges();
            }

            //get cuboid
            foreach (ComponentGraph graph in graphs)
            {
                foreach (ComponentGraphNode node in graph.nodes)
                {
                    // Each cuboid is built from the first mesh list via node.meshIndex;
                    // StoreOriginalNodes runs after every node in the graph has its cuboid.
                    node.cuboidMeshComponent = new CuboidMeshComponent(node, meshes[node.meshIndex], false);
                }
                graph.StoreOriginalNodes();
            }
            this.currGraphs2Process = graphs;
        }

        /// <summary>
        /// Each line is split on spaces and tabs as "x y z label", and lines with fewer than four
        /// fields are skipped. Two fields joined by more than one separator produce an empty field,
        /// which Parse rejects. The result is two parallel flat arrays with three values per point:
        /// positions, and colours scaled from 0–255 to 0–1 (an R of 255 becomes 1.0).
        /// </summary>
        public void LoadPointCloud(string file)
        {
            char[] spliteor = { ' ', '\t' };
            string line = "";
            List<double> points = new List<double>();
            List<double> colors = new List<double>();
            StreamReader sr = new StreamReader(file);
            while (sr.Peek() > -1)
            {
                line = sr.ReadLine();
                string[] parastrs = line.Split(spliteor);
                if (parastrs.Length >= 4)
                {   
                    double x = double.Parse(parastrs[0]);
                    double y = double.Parse(parastrs[1]);
                    double z = double.Parse(parastrs[2]);
                    int label= int.Parse(parastrs[3]);
                    points.Add(x);
                    points.Add(y);
                    points.Add(z);
                    System.Drawing.Color c = MeshView.colorMall[label];
                    colors.Add(c.R/255.0); colors.Add(c.G/255.0); colors.Add(c.B/255.0);
                }
            }
            this.points = points.ToArray();
            this.pointsoclor = colors.ToArray();
            sr.Close();
        }

        /// <summary>
        /// Takes the centre of mass as the mean x and z of every node's sample points. For the
        /// support region, it keeps each cuboid's vertices lying within 1/64 of that cuboid's own
        /// lowest y, projects them onto the x–z plane and forms their convex hull. The result is
        /// true when the centre lies inside that hull.
        /// </summary>
        public bool IsStable(List<ComponentGraphNode> nodes)
        {
            List<MyGeometry.Vector3d> cloud = new List<MyGeometry.Vector3d>();
            foreach (ComponentGraphNode node in nodes)
            {
                cloud.AddRange(node.samplepoints);
            }
            int ptnum = cloud.Count;
            double sumx = 0;
            double sumz = 0;
            for (int pidx = 0; pidx < ptnum; pidx++)
            {
                sumx += cloud[pidx].x;
                sumz += cloud[pidx].z;
            }
            Vector2d center = new Vector2d(sumx / ptnum, sumz / ptnum);

            // The tolerance is 0.015625. A vertex at miny + 0.01 counts as touching the bottom,
            // while one at miny + 0.02 does not. Because miny is taken per cuboid, a part resting
            // on another part still adds its own bottom face.
            double scale = 1.0 / 64;
            List<double[]> verticeslist = new List<double[]>();
            foreach (ComponentGraphNode node in nodes)
            {
                verticeslist.Add(node.cuboidMeshComponent.mesh.VertexPos);
            }
            List<System.Drawing.PointF> vertexs = new List<System.Drawing.PointF>();
            foreach (double[] verts in verticeslist)
            {
                ptnum = verts.Length / 3;
                double miny = double.MaxValue;
                for (int vidx = 0, vpos = 0; vidx < ptnum; vidx++, vpos += 3)
                {
                    double ty = verts[vpos + 1];
                    if (ty < miny) { miny = ty; }
                }
                for (int vidx = 0, vpos = 0; vidx < ptnum; vidx++, vpos += 3)
                {
                    double ty = verts[vpos + 1];
                    if (ty - miny < scale)
                    {
                        vertexs.Add(new System.Drawing.PointF((float)verts[vpos], (float)verts[vpos + 2]));
                    }
                }
            }
            // Emgu's sequence needs a MemStorage, and the using block releases it once the hull
            // has been copied out.
            using (MemStorage storage = new MemStorage())
            {
                Seq<System.Drawing.PointF> seq = new Seq<System.Drawing.PointF>(storage);
                foreach (System.Drawing.PointF pt in vertexs) { seq.Push(pt); }
                System.Drawing.PointF[] pts = seq.GetConvexHull(ORIENTATION.CV_COUNTER_CLOCKWISE).ToArray();
                MyGeometry.Vector2d[] polypts = new Vector2d[pts.Length];
                for (int pidx = 0; pidx < pts.Length; pidx++)
                {
                    polypts[pidx] = HelperFunction.PointF2Vecter2d(pts[pidx]);
                }
                bool status = Shape2D.PointInPoly(center, polypts);
                return status;
            }
        }

        /// <summary>
        /// Symmetry triplets are computed only for graphs that have none yet; functionalities are
        /// recomputed for every loaded graph on each call.
        /// </summary>
        public static void ComputeGraphNodeFunctionalities()
        {
            if (spatialgraphs == null) { return; }
            foreach (ComponentGraph graph in spatialgraphs)
            {
                if (graph.symmtryTriplets == null) { graph.GetSymmetryTriplets(); }
                graph.ComputeNodeFunctionalities();            
            }
        }

        /// <summary>
        /// Treats the polygon as a rectangle centred at plg.center with sides a = p1 − p0 and b =
        /// p2 − p1. The offset from the centre is projected onto each side's direction and compared
        /// with half that side's length. For example, with |a| = 2 and |b| = 4, projections of 0.9
        /// and 1.5 give true, while 1.0 along a gives false because the test is strict.
        /// </summary>
        public static bool PointProjectionInPolygon(MyGeometry.Vector3d p, Polygon plg)
        {
            MyGeometry.Vector3d center = plg.center.pos;
            MyGeometry.Vector3d n = plg.normal;
            MyGeometry.Vector3d a = plg.points3[1].pos - plg.points3[0].pos;
            MyGeometry.Vector3d b = plg.points3[2].pos - plg.points3[1].pos;
            double al = a.Length() / 2;
            double bl = b.Length() / 2;
            MyGeometry.Vector3d v = p - center;
            double projec_a = Math.Abs(v.Dot(a.Normalize()));
            double projec_b = Math.Abs(v.Dot(b.Normalize()));
            if (projec_a < al && projec_b < bl)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Crosses the vectors from the vertices to p in cyclic order. The point is inside when all
        /// three pairwise dot products share a sign, and zeros are accepted, so points on an edge
        /// count as inside.
        /// </summary>
        public static bool PointInTriangle(MyGeometry.Vector3d p, MyGeometry.Vector3d a, MyGeometry.Vector3d b, MyGeometry.Vector3d c)
        {
            MyGeometry.Vector3d v1 = p - a;
            MyGeometry.Vector3d v2 = p - b;
            MyGeometry.Vector3d v3 = p - c;
            MyGeometry.Vector3d c1 = v1.Cross(v2);
            MyGeometry.Vector3d c2 = v2.Cross(v3);
            MyGeometry.Vector3d c3 = v3.Cross(v1);
            double dot12 = c1.Dot(c2);
            double dot23 = c2.Dot(c3);
            double dot31 = c3.Dot(c1);
            return (dot12 <= 0 && dot23 <= 0 && dot31 <= 0) || (dot12 >= 0 && dot23 >= 0 && dot31 >= 0);
        }

        /// <summary>
        /// Writes each component as its own OBJ, rebuilt from the record's mesh. The name keeps the
        /// text after the last backslash and drops its last four characters, so "..\m\chair.obj"
        /// becomes ".\data\components\chair_0.obj", "chair_1.obj" and so on. LocateMesh2Ground runs
        /// first, so the saved positions follow its placement.
        /// </summary>
        public void SaveComponents_old()
        {
            if (meshComponents == null)
            {
                Program.OutputText("not saving components ...", true);
                return;
            }
            if (meshRecord == null)
            {
                Program.OutputText("not saving components ...", true);
                return;
            }
            LocateMesh2Ground();
            string meshdir = meshRecord.Filename;
            int i = meshdir.LastIndexOf('\\');
            meshdir = meshdir.Substring(i + 1, meshdir.Length - i - 5);
            meshdir = ".\\data\\components\\" + meshdir;
            int componentindex = 0;
            foreach (MeshComponent component in meshComponents)
            {
                string componentdir = meshdir + "_" + componentindex + ".obj";
                System.IO.StreamWriter sw = new System.IO.StreamWriter(componentdir);
                sw.WriteLine("#" + component.name);
                int vertexcount = 0;

                // Maps each global vertex index to its position in the component's vertexIndex
                // order. A duplicate in vertexIndex makes Add throw, and a face corner outside the
                // component throws on lookup.
                Dictionary<int, int> vertexindexlookupmap = new Dictionary<int, int>();
                foreach (int faceidx in component.vertexIndex)
                {
                    vertexindexlookupmap.Add(faceidx, vertexcount++);
                }

                int[] faces = new int[component.faceIndex.Length * 3];
                int idx = 0;
                foreach (int faceidx in component.faceIndex)
                {
                    int findex = faceidx * 3;
                    faces[idx] = vertexindexlookupmap[meshRecord.Mesh.FaceIndex[findex]];
                    faces[idx + 1] = vertexindexlookupmap[meshRecord.Mesh.FaceIndex[findex + 1]];
                    faces[idx + 2] = vertexindexlookupmap[meshRecord.Mesh.FaceIndex[findex + 2]];
                    idx += 3;
                }
                // Face corners refer to positions in vertexIndex order while the v lines follow
                // vertexPos, so the two must list the vertices in the same order.
                int N = component.vertexPos.Length / 3;
                MyGeometry.Vector3d center = component.boundingBox.center.pos;
                double[] savedPos = (double[])component.vertexPos.Clone();
                for (int i1 = 0, i3 = 0; i1 < N; i1++)
                {
                    // A copy of the vertices is moved so that the component's bounding-box center
                    // becomes the origin in the file; the component keeps its stored positions.
                    savedPos[i3] = savedPos[i3] - center.x;
                    savedPos[i3 + 1] = savedPos[i3 + 1] - center.y;
                    savedPos[i3 + 2] = savedPos[i3 + 2] - center.z;
                    i3 += 3;
                }
                int N2 = component.faceIndex.Length;
                for (int i1 = 0, i3 = 0; i1 < N; i1++)
                {
                    sw.Write("v ");
                    sw.Write(savedPos[i3].ToString() + " ");
                    sw.Write(savedPos[i3 + 1].ToString() + " ");
                    sw.Write(savedPos[i3 + 2].ToString());
                    sw.WriteLine();
                    i3 += 3;
                }
                for (int i1 = 0, i3 = 0; i1 < N2; i1++)
                {
                    sw.Write("f ");
                    // OBJ face indices start at 1, hence the +1 on the 0-based local indices.
                    sw.Write((faces[i3] + 1).ToString() + " ");
                    sw.Write((faces[i3 + 1] + 1).ToString() + " ");
                    sw.Write((faces[i3 + 2] + 1).ToString());
                    sw.WriteLine();
                    i3 += 3;
                }
                sw.Close();
                ++componentindex;
                Program.OutputText("saved mesh component to " + componentdir, true);
            }

        }

        /// <summary>
        /// Uses the same file naming and ground placement as SaveComponents_old, but writes through
        /// Mesh.Write, one file per component in list order.
        /// </summary>
        public void SaveComponents()
        {
            if (meshComponents == null)
            {
                Program.OutputText("not saving components ...", true);
                return;
            }
            if (meshRecord == null)
            {
                Program.OutputText("not saving components ...", true);
                return;
            }
            LocateMesh2Ground();
            string meshdir = meshRecord.Filename;
            int i = meshdir.LastIndexOf('\\');
            meshdir = meshdir.Substring(i + 1, meshdir.Length - i - 5);
            meshdir = ".\\data\\components\\" + meshdir;
            int componentindex = 0;
            foreach (MeshComponent component in meshComponents)
            {
                string componentdir = meshdir + "_" + componentindex + ".obj";
                System.IO.StreamWriter sw = new System.IO.StreamWriter(componentdir);

                // A component's mesh is built from the record's mesh only when it has none, so an
                // existing component mesh is written as it is.
                if (component.mesh == null) { component.CreateMesh(meshRecord.Mesh); }

                // A recentred copy of the component mesh is written, so the part on screen stays
                // where it is. The placement is kept separately as node.pos in the graph file, and
                // LoadSpatialGraphs restores it by translating the loaded mesh by node.pos.
                Mesh centred = new Mesh(component.mesh);
                centred.MoveToCenter();

                centred.Write(sw);
                //close writter
                sw.Close();
                ++componentindex;
                Program.OutputText("saved mesh component to " + componentdir, true);
            }
        }

        /// <summary>
        /// Rewrites .\data\spatialGraphs.txt in full. It first writes every loaded graph except one
        /// whose meshfile equals the current mesh path, then writes the current graph last, so on
        /// reload that graph gets the highest index. The lines are "# meshfile classname", "n
        /// meshfile name index px py pz sx sy sz" and "e start end type directional".
        /// </summary>
        public void SaveComponentsGraph(string classname)
        {
            if (componentGraph == null)
            {
                Program.OutputText("not saving component graph...", true);
                return;
            }
            string spatialgraphsfilepath = ".\\data\\spatialGraphs.txt";

            StreamWriter sw = new System.IO.StreamWriter(spatialgraphsfilepath);


            string meshdir = meshRecord.Filename;
            int i = meshdir.LastIndexOf('\\');
            meshdir = meshdir.Substring(i + 1, meshdir.Length - i - 1);
            meshdir = ".\\data\\components\\" + meshdir;
            if (spatialgraphs != null)
            {
                foreach (ComponentGraph graph in spatialgraphs)
                {
                    if (graph.meshfile == meshdir) { continue; }
                    sw.WriteLine("# " + graph.meshfile + " " + graph.classname);
                    foreach (ComponentGraphNode node in graph.nodes)
                    {
                        sw.Write("n " + node.meshfile + " " + node.name + " ");
                        sw.Write(node.index + " " + node.pos.x + " " + node.pos.y + " " + node.pos.z + " " + node.scale.x + " "
                            + node.scale.y + " " + node.scale.z + "\n");
                    }
                    foreach (ComponentGraphEdge edge in graph.edges)
                    {
                        sw.Write("e ");
                        sw.Write(edge.start.index + " " + edge.end.index + " " + edge.type.ToString() + " " + edge.directional.ToString() + "\n");
                    }
                    // Loaded graphs have had their symmetry edges removed, so symmetric pairs are
                    // written again from node.symmetry. Tagging both partners means a pair such as
                    // nodes 2 and 5 produces the single line "e 2 5 Symmetry False". Tags are
                    // cleared before and after so the flag does not carry into other code.
                    foreach(ComponentGraphNode node in graph.nodes)
                    {
                        node.tag = false;
                    }
                    //symmetry
                    foreach (ComponentGraphNode node in graph.nodes)
                    {
                        if (!node.tag  && node.symmetry != null)
                        {
                            node.tag = node.symmetry.tag = true;
                            sw.Write("e ");
                            sw.Write(node.index + " " + node.symmetry.index + " Symmetry False\n");
                        }
                    }
                    foreach (ComponentGraphNode node in graph.nodes)
                    {
                        node.tag = false;
                    }
                }
            }

            // For the current graph, only the edges in its edge list are written; no separate
            // symmetry lines are emitted.
            sw.WriteLine("# " + meshdir + " " + classname);
            foreach (ComponentGraphNode node in componentGraph.nodes)
            {
                sw.Write("n " + node.meshfile + " " + node.name + " ");
                sw.Write(node.index + " " + node.pos.x + " " + node.pos.y + " " + node.pos.z + " " + node.scale.x + " "
                    + node.scale.y + " " + node.scale.z + "\n");
            }

            foreach (ComponentGraphEdge edge in componentGraph.edges)
            {
                sw.Write("e ");
                sw.Write(edge.start.index + " " + edge.end.index + " " + edge.type.ToString() + " " + edge.directional.ToString() + "\n");
            }
            sw.Close();
            Program.OutputText("saved mesh component graph to " + spatialgraphsfilepath, true);
        }

        /// <summary>
        /// Rewrites .\data\contacts.txt as blocks headed "# meshfile count", with one line per
        /// contact: "x y z i j", where i and j are the node indices of the two connected
        /// components. Other graphs that have contacts come first and the current graph last.
        /// </summary>
        public void SaveCurrGraphContacts()
        {
            if (currgraph == null || currgraph.contacts == null)
            {
                Program.OutputText("not saving contacts ...", true);
                return;
            }
            string path = ".\\data\\contacts.txt";
            StreamWriter sw = new System.IO.StreamWriter(path);
            string meshdir = currgraph.meshfile;

            if (spatialgraphs != null)
            {
                foreach (ComponentGraph graph in spatialgraphs)
                {
                    if (graph == currgraph) { continue; }
                    if (graph.contacts == null) { continue; }
                    sw.WriteLine("# " + graph.meshfile + " " + graph.contacts.Count);
                    foreach (Contact contact in graph.contacts)
                    {
                        sw.Write(contact.pos.x + " " + contact.pos.y + " " + contact.pos.z + " ");
                        sw.Write(contact.conntectingComponents[0].node.index + " ");
                        sw.WriteLine(contact.conntectingComponents[1].node.index);
                    }
                }
            }

            sw.WriteLine("# " + meshdir + " " + currgraph.contacts.Count);
            foreach (Contact contact in currgraph.contacts)
            {
                sw.Write(contact.pos.x + " " + contact.pos.y + " " + contact.pos.z + " ");
                sw.Write(contact.conntectingComponents[0].node.index + " ");
                sw.WriteLine(contact.conntectingComponents[1].node.index);
            }
            sw.Close();
            Program.OutputText("saved contacts to " + path, true);
        }

        /// <summary>
        /// Needs LoadSpatialGraphs to have run, since it resolves each block's path through
        /// graphlookupmap and attaches contacts to node.meshComponent. An unknown path throws, and
        /// lines outside a "#" block are ignored. The two indices are used as positions in
        /// graph.nodes while the writer emits node.index, so those must agree.
        /// </summary>
        public void LoadContacts()
        {
            string path = ".\\data\\contacts.txt";
            if (!File.Exists(path))
            {
                return;
            }
            char[] spliteor = { ' ', '\t' };
            string line = "";
            StreamReader sr = new StreamReader(@path);
            while (sr.Peek() > -1)
            {
                line = sr.ReadLine();
                string[] parastrs = line.Split(spliteor);
                switch (parastrs[0].ToLower())
                {
                    case "#":
                        int graphidx = MeshView.graphlookupmap[parastrs[1]];
                        ComponentGraph graph = MeshView.spatialgraphs[graphidx];
                        // The header count controls how many following lines are consumed as
                        // contacts, so it must match the block exactly.
                        int num = int.Parse(parastrs[2]);
                        for (int idx = 0; idx < num; idx++)
                        {
                            line = sr.ReadLine();
                            parastrs = line.Split(spliteor);
                            double x = double.Parse(parastrs[0]);
                            double y = double.Parse(parastrs[1]);
                            double z = double.Parse(parastrs[2]);
                            int index1 = int.Parse(parastrs[3]);
                            int index2 = int.Parse(parastrs[4]);
                            Contact contact = new Contact(new Vector3d(x, y, z));
                            contact.AddComponent(graph.nodes[index1].meshComponent);
                            contact.AddComponent(graph.nodes[index2].meshComponent);
                            graph.AddContact(contact);
                        }
                        break;
                }
            }
            sr.Close();
        }

        /// <summary>
        /// Parses spatialGraphs.txt line by line. A "#" line finishes the previous graph (building
        /// its adjacency) and starts a new one, and "n" and "e" lines belong to the most recent
        /// graph. After the file ends, graphs are numbered, their symmetry is resolved and copied,
        /// and each node's OBJ is loaded and placed.
        /// </summary>
        public static void LoadSpatialGraphs()
        {
            string path = ".\\data\\spatialGraphs.txt";
            if (!File.Exists(path))
            {
                return;
            }
            char[] spliteor = { ' ', '\t' };
            string line = "";
            spatialgraphs = new List<ComponentGraph>();
            graphlookupmap = new Dictionary<string, int>();
            graphnodelookupmap = new Dictionary<string, ComponentGraphNode>();
            StreamReader sr = new StreamReader(@path);
            ComponentGraph tempgraph = null;
            int graphindex = 0;
            while (sr.Peek() > -1)
            {
                line = sr.ReadLine();
                int nodeIdx = 0;
                string[] parastrs = line.Split(spliteor);
                switch (parastrs[0].ToLower())
                {
                    case "#":
                        // The key is added before the graph is stored, but its number still equals
                        // the graph's list position, because graphs are appended in the same order
                        // as the "#" lines.
                        graphlookupmap.Add(parastrs[1], graphindex++);
                        if (tempgraph != null)
                        {
                            tempgraph.BuildAdjacency();
                            spatialgraphs.Add(tempgraph);
                        }
                        tempgraph = new ComponentGraph();
                        tempgraph.meshfile = parastrs[1];
                        int i = tempgraph.meshfile.LastIndexOf('\\');
                        // objfilename is the text after the last backslash, for example
                        // "chair.obj" from ".\data\components\chair.obj".
                        tempgraph.objfilename = tempgraph.meshfile.Substring(i + 1, tempgraph.meshfile.Length - i - 1);
                        if (parastrs.Length > 2) { tempgraph.classname = parastrs[2]; }
                        nodeIdx = 0;
                        break;
                    case "n":
                        ComponentGraphNode node = new ComponentGraphNode(nodeIdx++);
                        node.meshfile = parastrs[1];
                        graphnodelookupmap.Add(node.meshfile, node);
                        node.name = parastrs[2];
                        node.index = int.Parse(parastrs[3]);
                        node.colorIndex = DEFAULTCOLORINDEX;
                        node.pos = new Vector3d(double.Parse(parastrs[4]), double.Parse(parastrs[5]), double.Parse(parastrs[6]));
                        node.scale = new Vector3d(double.Parse(parastrs[7]), double.Parse(parastrs[8]), double.Parse(parastrs[9]));
                        tempgraph.nodes.Add(node);
                        break;
                    case "e":
                        // Edge endpoints are positions among the graph's "n" lines in file order,
                        // so a graph's nodes must appear before its edges.
                        int nodeidx1 = int.Parse(parastrs[1]);
                        int nodeidx2 = int.Parse(parastrs[2]);
                        // bool.Parse accepts "True" or "False" regardless of case; edge type names
                        // other than the four listed leave the constructor's default type.
                        bool directional = bool.Parse(parastrs[4]);
                        ComponentGraphEdge edge;
                        edge = new ComponentGraphEdge(tempgraph.nodes[nodeidx1], tempgraph.nodes[nodeidx2], directional);
                        switch (parastrs[3])
                        {
                            case "Contact":
                                edge.type = ComponentEdgeType.Contact;
                                break;
                            case "Symmetry":
                                edge.type = ComponentEdgeType.Symmetry;
                                break;
                            case "Underneath":
                                edge.type = ComponentEdgeType.Underneath;
                                break;
                            case "Upon":
                                edge.type = ComponentEdgeType.Upon;
                                break;
                        }
                        if (!tempgraph.edges.Contains(edge)) { tempgraph.edges.Add(edge); }
                        break;
                }
            }
            if (tempgraph != null)
            {
                tempgraph.BuildAdjacency();
                spatialgraphs.Add(tempgraph);
            }
            int graphidx1 = 0;
            // This is the same symmetry pass as in UnpackData, followed by SetNodeIndex.
            // MakeSelfCopy runs in a separate loop, only after every graph has finished this pass.
            foreach (ComponentGraph sgraph in spatialgraphs)
            {
                sgraph.graphIndex = graphidx1++;
                foreach (ComponentGraphNode snode in sgraph.nodes)
                {
                    snode.hostgraph = sgraph;
                    snode.getSymmetry();

                }
                sgraph.RemoveSymmetryEdges();
                sgraph.SetNodeIndex();
            }

            foreach (ComponentGraph sgraph in spatialgraphs)
            {
                sgraph.MakeSelfCopy();
            }
            sr.Close();
            //load all the mesh into the mesh components;
            foreach (ComponentGraph sgraph in spatialgraphs)
            {
                sgraph.meshComponents = new List<MeshComponent>();
                foreach (ComponentGraphNode node in sgraph.nodes)
                {
                    // Each node mesh path is opened relative to the working directory. The loaded
                    // mesh is moved by node.pos, which undoes the recentring done by
                    // SaveComponents. For example, a part centred at the origin with pos (0.5, 0,
                    // 0) ends up centred at x = 0.5.
                    StreamReader ssr = new StreamReader(node.meshfile);
                    Mesh mesh = new Mesh(ssr, false);
                    ssr.Close();
                    Matrix4d m = Matrix4d.TranslationMatrix(node.pos);
                    mesh.Transform(m);
                    node.meshComponent = new MeshComponent(mesh);
                    node.meshComponent.node = node;
                    node.meshComponent.name = node.name;
                    sgraph.meshComponents.Add(node.meshComponent);
                }
            }
        }

        /// <summary>
        /// whichAxis is fixed at 1, so the grid always lies in the plane y = lowest y of the mesh.
        /// </summary>
        private void AdjustGridOrientation()
        {
            if (meshRecord == null)
                return;
            bottomPoint = meshRecord.Mesh.MinCoord();
            Vector3d coordRange = meshRecord.Mesh.MaxCoord() - bottomPoint;
            int whichAxis;
            whichAxis = 1;
            SetGridOrientation(whichAxis);
        }

        /// <summary>
        /// Sets three corners of a square of side 2·gridWidth = 4, centred on the chosen axis at
        /// the bottom coordinate. For axis 1, p0 = (−2, ymin, 2), p1 = (2, ymin, 2) and p2 = (−2,
        /// ymin, −2). Any other axis value leaves the corners as they were but still stores
        /// gridAxis.
        /// </summary>
        private void SetGridOrientation(int whichAxis)
        {
            switch (whichAxis)
            {
                case 0:
                    grid_p0 = new Vector3d(bottomPoint.x, -gridWidth, gridWidth);
                    grid_p1 = new Vector3d(bottomPoint.x, gridWidth, gridWidth);
                    grid_p2 = new Vector3d(bottomPoint.x, -gridWidth, -gridWidth);
                    break;
                case 1:
                    grid_p0 = new Vector3d(-gridWidth, bottomPoint.y, gridWidth);
                    grid_p1 = new Vector3d(gridWidth, bottomPoint.y, gridWidth);
                    grid_p2 = new Vector3d(-gridWidth, bottomPoint.y, -gridWidth);
                    break;
                case 2:
                    grid_p0 = new Vector3d(-gridWidth, gridWidth, bottomPoint.z);
                    grid_p1 = new Vector3d(gridWidth, gridWidth, bottomPoint.z);
                    grid_p2 = new Vector3d(-gridWidth, -gridWidth, bottomPoint.z);
                    break;
            }
            gridAxis = whichAxis;
        }

        /// <summary>
        /// The record becomes the current mesh and is appended to the mesh list; the grid is then
        /// fitted to it before the control repaints.
        /// </summary>
        public void SetModel(MeshRecord rec)
        {
            this.meshRecord = rec;
            meshes.Add(rec);
            AdjustGridOrientation();
            this.Refresh();
        }

        /// <summary>
        /// With step = 4 / 16 = 0.25, each loop draws 17 lines. For axis 1, the first set runs from
        /// x = −2 to 2 at z = 2, 1.75, …, −2, and the second runs from z = 2 to −2 at x = −2,
        /// −1.75, …, 2.
        /// </summary>
        private void DrawGroundGrid()
        {
            int gridnum = 16;
            double step = 2 * gridWidth / gridnum;
            double step2 = step;
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glColor3ub(192, 192, 192);
            Gl.glLineWidth(1);
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i <= gridnum; i++)
            {
                switch (gridAxis)
                {
                    case 0:
                        Gl.glVertex3d(grid_p0.x, grid_p0.y, grid_p0.z - step2 * i);
                        Gl.glVertex3d(grid_p1.x, grid_p1.y, grid_p1.z - step2 * i);
                        break;
                    case 1:
                        Gl.glVertex3d(grid_p0.x, grid_p0.y, grid_p0.z - step2 * i);
                        Gl.glVertex3d(grid_p1.x, grid_p1.y, grid_p1.z - step2 * i);
                        break;
                    case 2:
                        Gl.glVertex3d(grid_p0.x, grid_p0.y - step2 * i, grid_p0.z);
                        Gl.glVertex3d(grid_p1.x, grid_p1.y - step2 * i, grid_p1.z);
                        break;
                }
            }
            Gl.glEnd();
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i <= gridnum; ++i)
            {
                switch (gridAxis)
                {
                    case 0:
                        Gl.glVertex3d(grid_p0.x, grid_p0.y + step * i, grid_p0.z);
                        Gl.glVertex3d(grid_p2.x, grid_p2.y + step * i, grid_p2.z);
                        break;
                    case 1:
                        Gl.glVertex3d(grid_p0.x + step * i, grid_p0.y, grid_p0.z);
                        Gl.glVertex3d(grid_p2.x + step * i, grid_p2.y, grid_p2.z);
                        break;
                    case 2:
                        Gl.glVertex3d(grid_p0.x + step * i, grid_p0.y, grid_p0.z);
                        Gl.glVertex3d(grid_p2.x + step * i, grid_p2.y, grid_p2.z);
                        break;
                }
            }
            Gl.glEnd();
            Gl.glLineWidth(1);
            // When a texture image is present, it is drawn as one quad over the corners p0, p1, p3
            // and p2, with texture coordinates from 0 to 1 and lighting turned off.
            if (txtureImage != null)
            {
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_NORMALIZE);
                Gl.glEnable(Gl.GL_TEXTURE_3D);
                Gl.glTexEnvi(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_MODE, Gl.GL_BLEND);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, txtureImage.textureid[0]);
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2d(0, 0);
                Gl.glVertex3d(grid_p0.x, grid_p0.y, grid_p0.z);
                Gl.glTexCoord2d(1, 0);
                Gl.glVertex3d(grid_p1.x, grid_p1.y, grid_p1.z);
                Gl.glTexCoord2d(1, 1);
                Gl.glVertex3d(grid_p3.x, grid_p3.y, grid_p3.z);
                Gl.glTexCoord2d(0, 1);
                Gl.glVertex3d(grid_p2.x, grid_p2.y, grid_p2.z);
                Gl.glEnd();
                Gl.glDisable(Gl.GL_TEXTURE_3D);
            }
        }
    }
}
