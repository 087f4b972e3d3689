/*
 * Loads, builds and saves the component spatial graphs and their contact slots, and also holds a
 * few GUI helpers. LoadSpatialGraphs parses a text file into the static spatialgraphs list and the
 * lookup maps. The other static methods use that shared state and return early while spatialgraphs
 * is null, so it must run first. LocateComponentSlotPoints loads each node's mesh, marks
 * components that touch the ground, and for each Contact or Underneath edge picks a bounding-box
 * face and gathers the mesh vertices near its plane into a Slot. The save and load methods write
 * and read these slots, ground flags and symmetry triplets as space-separated text records that
 * start with a "#" header per graph.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MyGeometry;

namespace IsolineSegmentation
{
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        /// <summary>
        /// Mesh that RectifyModel rotates in place before it redraws the view.
        /// </summary>
        MeshRecord meshRecord;
        /// <summary>
        /// Graph last shown by LoadComponentGraph2Mesh; stays null until that method runs.
        /// </summary>
        public ComponentGraph currgraph = null;
        /// <summary>
        /// Components of the current model. SaveCurrGraphSlots pairs the i-th entry with
        /// componentGraph.nodes[i], so the two lists must be in the same order.
        /// </summary>
        List<MeshComponent> meshComponents;
        /// <summary>
        /// Graph of the current model, paired with meshComponents; the SaveCurr* methods refuse to
        /// run while it is null.
        /// </summary>
        ComponentGraph componentGraph;

        //for surface classification
        public static int[][] vocabulary;
        /// <summary>
        /// One float row per line of the k-means centre file, filled by LoadKMeansCenters.
        /// </summary>
        public static float[][] kmeanscntrs;
        /// <summary>
        /// Holds only the first vocabulary row index seen for each name; later rows with the same
        /// name do not replace it.
        /// </summary>
        public static Dictionary<String, int> objfile2vocindexlookupmap; //for training obj file (without suffix "_*.off")
        /// <summary>
        /// Maps each vocabulary row index to the first token of that row, as read by
        /// LoadVocabulary.
        /// </summary>
        public static Dictionary<int, String> index2imgfilelookupmap;
        //for scene graph
        public static Dictionary<String, int> graphlookupmap;
        /// <summary>
        /// Maps a node's mesh file path to its node across all graphs; a path repeated anywhere in
        /// the graph file makes Dictionary.Add throw.
        /// </summary>
        public static Dictionary<String, ComponentGraphNode> graphnodelookupmap;
        /// <summary>
        /// Null until LoadSpatialGraphs finds its file. The list position of a graph equals the
        /// value graphlookupmap stores for its name.
        /// </summary>
        public static List<ComponentGraph> spatialgraphs; //component spatial graphs

        //for synthesized models
        List<MeshComponent> selectedMeshComponents;
        /// <summary>
        /// Holds at most one model after LoadComponentGraph2Mesh or the per-graph
        /// LocateComponentSlotPoints, which both clear it and add one list.
        /// </summary>
        List<List<CuboidMeshComponent>> synthesizedCuboidMeshComponents; //model --> component

        //for gui operations
        public void LoadComponentGraph2Mesh(ComponentGraph g)
        {
            // Builds one CuboidMeshComponent per node in g.nodes order, reading each mesh from the
            // file path stored on the node.
            List<CuboidMeshComponent> cuboids = new List<CuboidMeshComponent>();
            foreach (ComponentGraphNode n in g.nodes)
            {
                StreamReader meshFile = new StreamReader(n.meshfile);
                MyGeometry.Mesh mesh = new MyGeometry.Mesh(meshFile, false);
                CuboidMeshComponent cbcomponent = new CuboidMeshComponent(n, mesh);
                cuboids.Add(cbcomponent);
                meshFile.Close();
            }
            // Clearing first means only this graph's components are kept as the single synthesized
            // model.
            synthesizedCuboidMeshComponents.Clear();
            synthesizedCuboidMeshComponents.Add(cuboids);

            this.currgraph = g;
        }
        /// <summary>
        /// Rotates the displayed mesh using the centroids of the first two selected components. The
        /// direction from the first centroid to the second is turned toward +x by the angle between
        /// them, about their cross product.
        /// </summary>
        public void RectifyModel()
        {
            // Needs two selected components; with fewer it does nothing.
            if (selectedMeshComponents.Count < 2)
                return;
            MeshComponent base1, base2;
            double x = 0, y = 0, z = 0;
            base1 = selectedMeshComponents[0];
            base2 = selectedMeshComponents[1];

            // cnter1 counts vertices while cnter2 steps through the flat vertexPos array three
            // values (x, y, z) at a time.
            int cnter1 = 0, cnter2 = 0;
            while (cnter1 < base1.vertexCount)
            {
                x += base1.vertexPos[cnter2];
                y += base1.vertexPos[cnter2 + 1];
                z += base1.vertexPos[cnter2 + 2];
                cnter1++;
                cnter2 += 3;
            }
            // The sums become the plain average of the vertex positions, with no area weighting.
            x /= base1.vertexCount;
            y /= base1.vertexCount;
            z /= base1.vertexCount;
            Vector3d g_center = new Vector3d(x, y, z);

            x = y = z = 0;
            cnter1 = 0; cnter2 = 0;
            while (cnter1 < base2.vertexCount)
            {
                x += base2.vertexPos[cnter2];
                y += base2.vertexPos[cnter2 + 1];
                z += base2.vertexPos[cnter2 + 2];
                cnter1++;
                cnter2 += 3;
            }
            x /= base2.vertexCount;
            y /= base2.vertexCount;
            z /= base2.vertexCount;
            Vector3d modl_center = new Vector3d(x, y, z);

            // Points from the first selected component's centroid toward the second's.
            Vector3d A = modl_center - g_center;
            Vector3d facedir = A.Normalize();
            Vector3d currdirc = new Vector3d(1, 0, 0);
            // Flipping into the +x half-space keeps cos_theta non-negative, so the angle is at
            // most 90 degrees. For example, facedir (-1,0,0) becomes (1,0,0), giving angle 0.
            if (facedir.Dot(currdirc) < 0)
                facedir = new Vector3d(0, 0, 0) - facedir;

            // With facedir (0,0,1): cos_theta = 0, angle = pi/2, and rotAxis = (0,0,1) x (1,0,0) =
            // (0,1,0).
            double cos_theta = facedir.Dot(currdirc);
            double angle = Math.Acos(cos_theta);
            Vector3d rotAxis = facedir.Cross(currdirc);
            Matrix4d kkk = Matrix4d.RotationMatrix(rotAxis, angle);

            // Only meshRecord's mesh is transformed; the selected components are left as they are.
            // Refresh redraws the view.
            this.meshRecord.Mesh.Transform(kkk);
            this.Refresh();
        }
        /// <summary>
        /// Prints every index tuple Perms builds for three digits that each run 0..2, one tuple per
        /// line, then the count, which is 3*3*3 = 27.
        /// </summary>
        public void Test()
        {
            int nBase = 3;
            int[] ind = new int[nBase];
            int[] bArray ={ 3, 3, 3 };
            int n = 3;
            List<int[]> perms = new List<int[]>();
            Perms(ind, bArray, n, 0, perms);
            foreach (int[] item in perms)
            {
                foreach (int i in item)
                    Program.OutputText(i + " ", false);
                Program.OutputText("", true);
            }
            Program.OutputText("total permutations = " + perms.Count, true);
        }
        /// <summary>
        /// Prints every ordering of lsArray[begin..end] by recursive swapping, giving n! lines for
        /// n elements. The list comes back in its original order.
        /// </summary>
        static void Permutation(List<string> lsArray, int begin, int end)
        {
            if (begin == end)//前缀只有一个元素,则说明找到一组
            {
                for (int i = 0; i <= end; i++)
                {
                    Program.OutputText(lsArray[i] + " ", false);
                }
                Program.OutputText("", true);
            }
            // Each element in turn is swapped into position begin, the rest is permuted, and the
            // swap is undone so the next iteration starts from the same order.
            for (int i = begin; i <= end; i++)
            {
                Swap(lsArray, begin, i);
                Permutation(lsArray, begin + 1, end);
                Swap(lsArray, begin, i);
            }
        }
        static void Swap(List<string> lsArray, int x, int y)
        {
            string Temp = lsArray[x];
            lsArray[x] = lsArray[y];
            lsArray[y] = Temp;
        }

        /// <summary>
        /// Mixed-radix counter: ind[k] runs over 0..bArray[k]-1, with the last position changing
        /// fastest. A snapshot is stored for each full tuple, so perms gets the product of
        /// bArray[0..n-1] entries. For bArray {2,3} the tuples are 00,01,02,10,11,12. ind must
        /// start all zero and hold at least n entries.
        /// </summary>
        public static void Perms(int[] ind, int[] bArray, int n, int temp, List<int[]> perms)
        {
            if (temp < n)
            {
                for (int j = 0; j < bArray[temp]; )
                {
                    Perms(ind, bArray, n, temp + 1, perms);
                    // After the last value the digit wraps to 0, so the digit is back at 0 when
                    // the outer level moves on, ready for the next outer value's pass.
                    ind[temp] = ++j;
                    if (ind[temp] == bArray[temp])
                        ind[temp] = 0;
                }
            }
            else
            {
                // Cloning is required because ind keeps changing after this call; storing ind
                // itself would leave every entry equal to its final state.
                perms.Add(ind.Clone() as int[]);
            }
        }

        /// <summary>
        /// Reads the vocabulary file line by line. Each line's first token is stored under its row
        /// index, and the integer tokens after it become that row of vocabulary.
        /// </summary>
        public static void LoadVocabulary()
        {
            string filename = "d:\\vocabulary.txt";
            char[] delimiters = { ' ', '\t' };
            string line = "";
            List<int[]> workingindices = new List<int[]>();
            index2imgfilelookupmap = new Dictionary<int, string>();
            objfile2vocindexlookupmap = new Dictionary<string, int>();
            StreamReader r = new StreamReader(filename);
            int vocindex = 0;
            while (r.Peek() > -1)
            {
                line = r.ReadLine();
                string[] splitStrings = line.Split(delimiters);

                index2imgfilelookupmap.Add(vocindex, splitStrings[0]);
                // The key is the token up to its last '_' plus ".obj", e.g. "a_2.off" gives
                // "a.obj". A token without '_' makes Substring(0, -1) throw.
                String objfilename = splitStrings[0].Substring(0, splitStrings[0].LastIndexOf('_'));
                objfilename = objfilename + ".obj";
                if (!objfile2vocindexlookupmap.ContainsKey(objfilename))
                    objfile2vocindexlookupmap.Add(objfilename, vocindex);
                vocindex++;

                // Only tokens 1 through Length-2 are parsed, so the final token is left out. The
                // line "x 4 7 9" gives labels {4, 7}.
                int[] labels = new int[splitStrings.Length - 2];
                for (int i = 1; i < splitStrings.Length - 1; i++)
                {
                    labels[i - 1] = int.Parse(splitStrings[i]);
                }
                workingindices.Add(labels);
            }

            // Row i of vocabulary matches key i of index2imgfilelookupmap, since both follow
            // vocindex in file order.
            vocabulary = workingindices.ToArray();
            r.Close();
        }

        /// <summary>
        /// Each line becomes one float row made from all of its tokens except the last. For
        /// example, "1.5 2 3" gives {1.5, 2}.
        /// </summary>
        public static void LoadKMeansCenters()
        {
            string filename = "d:\\featurecenters.txt";
            char[] delimiters = { ' ', '\t' };
            string line = "";
            List<float[]> workingcenters = new List<float[]>();
            StreamReader r = new StreamReader(filename);
            while (r.Peek() > -1)
            {
                line = r.ReadLine();
                string[] splitStrings = line.Split(delimiters);
                float[] svmprob = new float[splitStrings.Length - 1];
                for (int i = 0; i < splitStrings.Length - 1; i++)
                {
                    svmprob[i] = float.Parse(splitStrings[i]);
                }
                workingcenters.Add(svmprob);
            }
            kmeanscntrs = workingcenters.ToArray();
            r.Close();
        }
        /// <summary>
        /// Parses the spatial graph file. A "#" line opens a graph named by token 1, "n" lines add
        /// its nodes, and "e" lines add edges between node positions. Each graph's edges are
        /// attached to their nodes only when the graph is closed by the next "#" or by the end of
        /// the file. If the file is missing, nothing changes and spatialgraphs keeps its old value.
        /// </summary>
        public static void LoadSpatialGraphs()
        {
            string filename = "d:\\spatialGraphs.txt";
            if (!File.Exists(filename))
                return;
            char[] delimiters = { ' ', '\t' };
            string line = "";
            spatialgraphs = new List<ComponentGraph>();
            graphlookupmap = new Dictionary<string, int>();
            graphnodelookupmap = new Dictionary<string, ComponentGraphNode>();
            StreamReader r = new StreamReader(filename);

            ComponentGraph graph = null;
            int classcnt = 0;
            int nodecount = 0;
            while (r.Peek() > -1)
            {
                line = r.ReadLine();
                // nodecount is reset in the "#" case, so each "n" line gets its index within
                // its graph.
                string[] splitStrings = line.Split(delimiters);
                // Lower-casing accepts "N" and "E" as well. Any other first token, including an
                // empty line, falls through the switch and is ignored.
                switch (splitStrings[0].ToLower())
                {
                    case "#":
                        {
                            // The counter given here equals the graph's later position in
                            // spatialgraphs, because every opened graph is appended in file order.
                            // A repeated graph name throws.
                            graphlookupmap.Add(splitStrings[1], classcnt++);
                            if (graph != null)
                            {
                                // Underneath and Upon edges are added only to their start node;
                                // every other type is added to both ends.
                                foreach (ComponentGraphEdge rel in graph.edges)
                                {
                                    if (rel.type != ComponentEdgeType.Underneath &&
                                        rel.type != ComponentEdgeType.Upon)
                                    {
                                        rel.start.edges.Add(rel);
                                        rel.end.edges.Add(rel);
                                    }
                                    else
                                        rel.start.edges.Add(rel);
                                }

                                // The class name is the first node's name, so each graph needs at
                                // least one "n" line.
                                graph.classname = graph.nodes[0].name;
                                spatialgraphs.Add(graph);
                            }
                            graph = new ComponentGraph();
                            graph.meshfile = splitStrings[1];
                            nodecount = 0;
                            break;
                        }
                    case "n":
                        {
                            // The node id is its position within the current graph, which is the
                            // index "e" lines use.
                            ComponentGraphNode node = new ComponentGraphNode(nodecount++);
                            node.meshfile = splitStrings[1];
                            graphnodelookupmap.Add(node.meshfile, node);
                            node.name = splitStrings[2];
                            // The slot methods use componentIndex to index a cuboid list built in
                            // node order, so it has to equal the node's position.
                            node.componentIndex = int.Parse(splitStrings[3]);
                            node.pos = new Vector3d(
                                double.Parse(splitStrings[4]),
                                double.Parse(splitStrings[5]),
                                double.Parse(splitStrings[6]));
                            node.scale = new Vector3d(
                                double.Parse(splitStrings[7]),
                                double.Parse(splitStrings[8]),
                                double.Parse(splitStrings[9]));

                            graph.nodes.Add(node);
                            break;
                        }
                    case "e":
                        {
                            // The format is "e start end type flag". start and end are positions
                            // in the current graph's nodes, so the "n" lines they refer to must
                            // come first.
                            int sindex = int.Parse(splitStrings[1]);
                            int eindex = int.Parse(splitStrings[2]);
                            // bool.Parse accepts "True" or "False" in any letter case and throws
                            // on anything else.
                            bool isnormalpositive = bool.Parse(splitStrings[4]);
                            ComponentGraphEdge rel = new ComponentGraphEdge(graph.nodes[sindex], graph.nodes[eindex], isnormalpositive);
                            // A type string not listed here leaves whatever type the
                            // ComponentGraphEdge constructor set.
                            switch (splitStrings[3])
                            {
                                case "Contact":
                                    rel.type = ComponentEdgeType.Contact;
                                    break;
                                case "Symmetry":
                                    rel.type = ComponentEdgeType.Symmetry;
                                    break;
                                case "Underneath":
                                    rel.type = ComponentEdgeType.Underneath;
                                    break;
                                case "Upon":
                                    rel.type = ComponentEdgeType.Upon;
                                    break;
                            }

                            graph.edges.Add(rel);
                            break;
                        }
                }
            }
            // The last graph has no following "#" line, so it is closed here with the same edge
            // attachment.
            if (graph != null)
            {
                foreach (ComponentGraphEdge rel in graph.edges)
                {
                    if (rel.type != ComponentEdgeType.Underneath &&
                        rel.type != ComponentEdgeType.Upon)
                    {
                        rel.start.edges.Add(rel);
                        rel.end.edges.Add(rel);
                    }
                    else
                        rel.start.edges.Add(rel);
                }

                graph.classname = graph.nodes[0].name;
                spatialgraphs.Add(graph);
            }
            // Symmetry is resolved only after every graph and edge list is complete.
            foreach (ComponentGraph g in spatialgraphs)
            {
                foreach (ComponentGraphNode node in g.nodes)
                {
                    node.getSymmetry();
                }
            }
            r.Close();
        }

        /// <summary>
        /// For every graph, loads the node meshes, marks ground-touching nodes and builds one
        /// contact Slot per Contact or Underneath edge. Meshes are reloaded from their files on
        /// each call.
        /// </summary>
        public static void LocateComponentSlotPoints()
        {
            if (spatialgraphs == null)
                return;
            Program.OutputText("compute contacts points ...", true);
            foreach (ComponentGraph g in spatialgraphs)
            {
                List<CuboidMeshComponent> cuboids = new List<CuboidMeshComponent>();
                foreach (ComponentGraphNode n in g.nodes)
                {
                    StreamReader meshFile = new StreamReader(n.meshfile);
                    MyGeometry.Mesh mesh = new MyGeometry.Mesh(meshFile, false);
                    CuboidMeshComponent cbcomponent = new CuboidMeshComponent(n, mesh);
                    cuboids.Add(cbcomponent);
                    meshFile.Close();
                }


                //update ground contacts
                double ymin = double.MaxValue;
                // The ground height is the lowest bounding-box face centre over all components of
                // the graph.
                foreach (CuboidMeshComponent cn in cuboids)
                {
                    foreach (Polygon polygon in cn.boundingBox.polygons)
                    {
                        double y = polygon.center.pos.y;
                        if (y < ymin)
                        {
                            ymin = y;
                        }
                    }
                }
                // The value 1/64 is compared directly with the absolute height difference. With
                // ymin 0, a face centre at y 0.01 marks its node, but one at 0.02 does not. Flags
                // are only ever set to true here.
                double oksqrderr = 0.015625;
                foreach (CuboidMeshComponent cn in cuboids)
                {
                    foreach (Polygon polygon in cn.boundingBox.polygons)
                    {
                        double y = polygon.center.pos.y;
                        if (Math.Abs(y - ymin) < oksqrderr)
                        {
                            cn.node.isgroundcontact = true;
                        }
                    }
                }
                //update contact points info
                int slotIndex = 0;
                foreach (ComponentGraphEdge rel in g.edges)
                {
                    // Only Contact and Underneath edges get slots; Symmetry and Upon edges are
                    // skipped.
                    if (rel.type == ComponentEdgeType.Underneath ||
                        rel.type == ComponentEdgeType.Contact)
                    {
                        //locate contact area
                        CuboidMeshComponent scbcomp = cuboids[rel.start.componentIndex];
                        // Indexing by componentIndex relies on it matching the node's position in
                        // g.nodes.
                        CuboidMeshComponent ecbcomp = cuboids[rel.end.componentIndex];

                        Polygon representPolygon = null;
                        MyGeometry.Mesh representMesh = null;

                        Polygon sp = null, ep = null;
                        double d0 = double.MaxValue;
                        // Tries every pair of faces from the two boxes. A pair is skipped when the
                        // normals are far from parallel (|cos| below 0.3, about 72.5 degrees
                        // apart). Of the pairs where either centre projects inside the other face,
                        // it keeps the one whose centres are closest along the start face's
                        // normal.
                        foreach (Polygon spolygon in scbcomp.boundingBox.polygons)
                        {
                            Vector3d scenter = spolygon.center.pos;
                            Vector3d snorm = spolygon.normal;
                            foreach (Polygon epolygon in ecbcomp.boundingBox.polygons)
                            {
                                Vector3d ecenter = epolygon.center.pos;
                                Vector3d enorm = epolygon.normal;
                                if (Math.Abs(snorm.Dot(enorm)) < 0.3)
                                    continue;

                                if (PointProjectionInPolygon(scenter, epolygon) ||
                                    PointProjectionInPolygon(ecenter, spolygon))
                                {
                                    Vector3d delt_e = ecenter - scenter;
                                    double d = Math.Abs(delt_e.Dot(snorm));
                                    if (d < d0)
                                    {
                                        d0 = d;
                                        sp = spolygon;
                                        ep = epolygon;
                                    }
                                }
                            }
                        }
                        // When no face pair qualified, the face (from either box) whose centre
                        // lies nearest to a corner of the other box is used, together with its
                        // owner's mesh.
                        if (sp == null && ep == null)
                        {
                            #region -----------------
                            double dtp = double.MaxValue;
                            foreach (Polygon spolygon in scbcomp.boundingBox.polygons)
                            {
                                Vector3d scenter = spolygon.center.pos;
                                foreach (Point3 epoint in ecbcomp.boundingBox.points3)
                                {
                                    double d = (epoint.pos - scenter).Length();
                                    if (d < dtp)
                                    {
                                        representMesh = scbcomp.mesh;
                                        representPolygon = spolygon;
                                        dtp = d;
                                    }
                                }
                            }
                            foreach (Polygon epolygon in ecbcomp.boundingBox.polygons)
                            {
                                Vector3d ecenter = epolygon.center.pos;
                                foreach (Point3 spoint in scbcomp.boundingBox.points3)
                                {
                                    Vector3d ecn = spoint.pos - ecenter;
                                    double d = ecn.Length();
                                    if (d < dtp)
                                    {
                                        representMesh = ecbcomp.mesh;
                                        representPolygon = epolygon;
                                        dtp = d;
                                    }
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            // Face area is estimated as the product of two consecutive edge
                            // lengths from its first three points. The smaller face is chosen, and
                            // a tie goes to the end face. For example, sp at 1x2 = 2 against ep at
                            // 2x2 = 4 picks sp.
                            double area0, area1;
                            Vector3d a1, b1;
                            a1 = sp.points3[1].pos - sp.points3[0].pos;
                            b1 = sp.points3[2].pos - sp.points3[1].pos;
                            area0 = a1.Length() * b1.Length();
                            a1 = ep.points3[1].pos - ep.points3[0].pos;
                            b1 = ep.points3[2].pos - ep.points3[1].pos;
                            area1 = a1.Length() * b1.Length();
                            if (area0 < area1)
                            {
                                representPolygon = sp;
                                representMesh = scbcomp.mesh;
                            }
                            else
                            {
                                representPolygon = ep;
                                representMesh = ecbcomp.mesh;
                            }
                        }

                        // Collects the chosen mesh's vertices whose offset along the face normal
                        // is under dsqr. The band starts at 1/64 and doubles until some vertex
                        // falls inside. If the nearest vertex is 0.05 away, passes at 0.015625 and
                        // 0.03125 find nothing, and the 0.0625 pass keeps every vertex within
                        // 0.0625.
                        List<Vector3d> contactPoints = new List<Vector3d>();
                        double dsqr = 0.015625;
                        while (contactPoints.Count == 0)
                        {
                            int cnt1 = 0, cnt2 = 0;
                            while (cnt1 < representMesh.VertexCount)
                            {
                                // Reads the three consecutive coordinates starting at offset cnt2
                                // of the flat VertexPos array.
                                Vector3d point = new Vector3d(representMesh.VertexPos, cnt2);
                                Vector3d delt = point - representPolygon.center.pos;
                                double dist = Math.Abs(delt.Dot(representPolygon.normal));
                                if (dist < dsqr)
                                {
                                    contactPoints.Add(point);
                                }
                                cnt1++;
                                cnt2 += 3;
                            }
                            dsqr *= 2;
                        }

                        // The slot index counts slots within this graph in edge order. The same
                        // Slot object goes onto both end nodes.
                        Slot slot = new Slot(rel.start, rel.end, contactPoints, slotIndex++);

                        rel.start.contactSlots.Add(slot);
                        rel.end.contactSlots.Add(slot);
                    }
                }
                // Forces a collection after each graph, when that graph's loaded meshes are no
                // longer referenced.
                System.GC.Collect();
            }
            Program.OutputText("finished ...", true);
        }

        /// <summary>
        /// Runs ComputeTopplity on every spatial graph, then rewrites the triplet file with one "#
        /// meshfile graphIndex count" header per graph. Each header is followed by lines giving
        /// three component indices, the functionality, the ground-touching flag and the topple
        /// value.
        /// </summary>
        public void ComputeSymmetryTripletTopplity()
        {
            if (spatialgraphs == null)
                return;
            Program.OutputText("compute topplity for symmetry triplets, all graphs ...", true);
            foreach (ComponentGraph g in spatialgraphs)
            {
                List<CuboidMeshComponent> cuboids = new List<CuboidMeshComponent>();
                foreach (ComponentGraphNode n in g.nodes)
                {
                    StreamReader meshFile = new StreamReader(n.meshfile);
                    MyGeometry.Mesh mesh = new MyGeometry.Mesh(meshFile, false);
                    CuboidMeshComponent cbcomponent = new CuboidMeshComponent(n, mesh);
                    cuboids.Add(cbcomponent);
                    meshFile.Close();
                }
                this.ComputeTopplity(g);
                System.GC.Collect();
            }//--spatialgraphs
            //save symmetry triplets
            string filename = "d:\\symmetryTriplets.txt";
            // This constructor overwrites the file, whereas SaveCurrSymmetryTriplets appends one
            // record to it.
            StreamWriter writer = new StreamWriter(filename);
            int cnt = 0;
            foreach (ComponentGraph g in spatialgraphs)
            {
                writer.WriteLine("# " + g.meshfile + " " + cnt + " " + g.symmtryTriplets.Count);
                foreach (SymmetryTriplet st in g.symmtryTriplets)
                {
                    writer.Write(st.nodes[0].componentIndex + " " + st.nodes[1].componentIndex + " " + st.nodes[2].componentIndex + " "
                        + st.functionality + " " + st.isgroundtouching + " ");
                    writer.WriteLine(st.topple);
                }
                cnt++;
            }
            writer.Close();
            Program.OutputText("saved file to " + filename, true);
        }
        /// <summary>
        /// Does the same ground and slot computation as the static version, but for a single graph.
        /// It keeps the built cuboids as the synthesized model and does not force a collection. The
        /// progress text prints -1 when g is not in spatialgraphs.
        /// </summary>
        public void LocateComponentSlotPoints(ComponentGraph g)
        {
            if (spatialgraphs == null)
                return;
            Program.OutputText("compute contacts points ... " + spatialgraphs.IndexOf(g), true);

            List<CuboidMeshComponent> cuboids = new List<CuboidMeshComponent>();
            foreach (ComponentGraphNode n in g.nodes)
            {
                StreamReader meshFile = new StreamReader(n.meshfile);
                MyGeometry.Mesh mesh = new MyGeometry.Mesh(meshFile, false);
                CuboidMeshComponent cbcomponent = new CuboidMeshComponent(n, mesh);
                cuboids.Add(cbcomponent);
                meshFile.Close();
            }


            //update ground contacts
            double ymin = double.MaxValue;
            foreach (CuboidMeshComponent cn in cuboids)
            {
                foreach (Polygon polygon in cn.boundingBox.polygons)
                {
                    double y = polygon.center.pos.y;
                    if (y < ymin)
                    {
                        ymin = y;
                    }
                }
            }
            double oksqrderr = 0.015625;
            foreach (CuboidMeshComponent cn in cuboids)
            {
                foreach (Polygon polygon in cn.boundingBox.polygons)
                {
                    double y = polygon.center.pos.y;
                    if (Math.Abs(y - ymin) < oksqrderr)
                    {
                        cn.node.isgroundcontact = true;
                    }
                }
            }
            //update contact points info
            int slotIndex = 0;
            foreach (ComponentGraphEdge rel in g.edges)
            {
                // Slot selection follows the static version: a face pair where a centre projects
                // into the other face, else the nearest face centre to a corner, then vertices
                // within a doubling band of that face's plane.
                if (rel.type == ComponentEdgeType.Underneath ||
                    rel.type == ComponentEdgeType.Contact)
                {
                    //locate contact area
                    CuboidMeshComponent scbcomp = cuboids[rel.start.componentIndex];
                    CuboidMeshComponent ecbcomp = cuboids[rel.end.componentIndex];

                    Polygon representPolygon = null;
                    MyGeometry.Mesh representMesh = null;

                    Polygon sp = null, ep = null;
                    double d0 = double.MaxValue;
                    foreach (Polygon spolygon in scbcomp.boundingBox.polygons)
                    {
                        Vector3d scenter = spolygon.center.pos;
                        Vector3d snorm = spolygon.normal;
                        foreach (Polygon epolygon in ecbcomp.boundingBox.polygons)
                        {
                            Vector3d ecenter = epolygon.center.pos;
                            Vector3d enorm = epolygon.normal;
                            if (Math.Abs(snorm.Dot(enorm)) < 0.3)
                                continue;

                            if (PointProjectionInPolygon(scenter, epolygon) ||
                                PointProjectionInPolygon(ecenter, spolygon))
                            {
                                Vector3d delt_e = ecenter - scenter;
                                double d = Math.Abs(delt_e.Dot(snorm));
                                if (d < d0)
                                {
                                    d0 = d;
                                    sp = spolygon;
                                    ep = epolygon;
                                }
                            }
                        }
                    }
                    if (sp == null && ep == null)
                    {
                        #region -----------------
                        double dtp = double.MaxValue;
                        foreach (Polygon spolygon in scbcomp.boundingBox.polygons)
                        {
                            Vector3d scenter = spolygon.center.pos;
                            foreach (Point3 epoint in ecbcomp.boundingBox.points3)
                            {
                                double d = (epoint.pos - scenter).Length();
                                if (d < dtp)
                                {
                                    representMesh = scbcomp.mesh;
                                    representPolygon = spolygon;
                                    dtp = d;
                                }
                            }
                        }
                        foreach (Polygon epolygon in ecbcomp.boundingBox.polygons)
                        {
                            Vector3d ecenter = epolygon.center.pos;
                            foreach (Point3 spoint in scbcomp.boundingBox.points3)
                            {
                                Vector3d ecn = spoint.pos - ecenter;
                                double d = ecn.Length();
                                if (d < dtp)
                                {
                                    representMesh = ecbcomp.mesh;
                                    representPolygon = epolygon;
                                    dtp = d;
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        double area0, area1;
                        Vector3d a1, b1;
                        a1 = sp.points3[1].pos - sp.points3[0].pos;
                        b1 = sp.points3[2].pos - sp.points3[1].pos;
                        area0 = a1.Length() * b1.Length();
                        a1 = ep.points3[1].pos - ep.points3[0].pos;
                        b1 = ep.points3[2].pos - ep.points3[1].pos;
                        area1 = a1.Length() * b1.Length();
                        if (area0 < area1)
                        {
                            representPolygon = sp;
                            representMesh = scbcomp.mesh;
                        }
                        else
                        {
                            representPolygon = ep;
                            representMesh = ecbcomp.mesh;
                        }
                    }

                    List<Vector3d> contactPoints = new List<Vector3d>();
                    double dsqr = 0.015625;
                    while (contactPoints.Count == 0)
                    {
                        int cnt1 = 0, cnt2 = 0;
                        while (cnt1 < representMesh.VertexCount)
                        {
                            Vector3d point = new Vector3d(representMesh.VertexPos, cnt2);
                            Vector3d delt = point - representPolygon.center.pos;
                            double dist = Math.Abs(delt.Dot(representPolygon.normal));
                            if (dist < dsqr)
                            {
                                contactPoints.Add(point);
                            }
                            cnt1++;
                            cnt2 += 3;
                        }
                        dsqr *= 2;
                    }

                    Slot slot = new Slot(rel.start, rel.end, contactPoints, slotIndex++);

                    rel.start.contactSlots.Add(slot);
                    rel.end.contactSlots.Add(slot);
                }
            }
            // Keeping the cuboids here lets the displayed model show the graph whose slots were
            // just computed.
            synthesizedCuboidMeshComponents.Clear();
            synthesizedCuboidMeshComponents.Add(cuboids);
            Program.OutputText("finished ...", true);
        }
        /// <summary>
        /// Replaces every slot's current and old contact points with the slot's centre. A slot
        /// shared by two nodes is reset twice, with the same result.
        /// </summary>
        public static void ResetAllContactPoints()
        {
            if (spatialgraphs == null)
                return;
            foreach (ComponentGraph g in spatialgraphs)
            {
                foreach (ComponentGraphNode n in g.nodes)
                {
                    foreach (Slot slot in n.contactSlots)
                    {
                        slot.contactPoints.Clear();
                        slot.oldContactPoints.Clear();
                        slot.contactPoints.Add(slot.center);
                        slot.oldContactPoints.Add(slot.center);
                    }
                }
            }
        }
        /// <summary>
        /// Overwrites the slot file with one "# meshfile slotCount graphIndex" header per graph.
        /// Each header is followed by lines of the form "index startComponent endComponent x y z x
        /// y z ...". Every point is followed by a space, which LoadComponentSlots tolerates by
        /// skipping empty tokens.
        /// </summary>
        public static void SaveComponentSlots()
        {
            if (spatialgraphs == null)
                return;
            string filename = "d:\\slotcontacts.txt";

            StreamWriter writer = new StreamWriter(filename);
            int cnter = 0;
            foreach (ComponentGraph g in spatialgraphs)
            {
                List<Slot> slots = new List<Slot>();
                foreach (ComponentGraphNode n in g.nodes)
                {
                    foreach (Slot slot in n.contactSlots)
                    {
                        // A slot shared by both end nodes, or its clonned twin from
                        // LoadComponentSlots, is listed only once, so each edge is written a
                        // single time.
                        if (!slots.Contains(slot) && !slots.Contains(slot.clonned))
                            slots.Add(slot);
                    }
                }

                writer.WriteLine("# " + g.meshfile + " " + slots.Count + " " + cnter);
                foreach (Slot slot in slots)
                {
                    writer.Write(slot.index + " " + slot.start.componentIndex + " " + slot.end.componentIndex + " ");
                    foreach (Vector3d point in slot.contactPoints)
                    {
                        writer.Write(point.x + " " + point.y + " " + point.z + " ");
                    }
                    writer.WriteLine();
                }
                cnter++;
            }
            writer.Close();
            Program.OutputText("saved file to " + filename, true);
        }
        /// <summary>
        /// Reads the slot file back into the loaded graphs, so LoadSpatialGraphs must have run
        /// first. Afterwards, slots on symmetric nodes are paired through their symmetry fields.
        /// </summary>
        public static void LoadComponentSlots()
        {
            if (spatialgraphs == null)
                return;
            string filename = "d:\\slotcontacts.txt";
            if (!File.Exists(filename))
                return;
            char[] delimiters = { ' ', '\t' };
            string line = "";
            StreamReader r = new StreamReader(filename);

            while (r.Peek() > -1)
            {
                line = r.ReadLine();
                string[] splitStrings = line.Split(delimiters);
                if (splitStrings[0] == "#")
                {
                    int cnter = int.Parse(splitStrings[3]);
                    // The graph is looked up by its name instead of the stored counter, so records
                    // keep working if graph order changes. A name absent from graphlookupmap
                    // throws.
                    cnter = graphlookupmap[splitStrings[1]];
                    ComponentGraph g = spatialgraphs[cnter];
                    int slotCnt = int.Parse(splitStrings[2]);
                    // Exactly slotCnt lines are read after each header.
                    for (int i = 0;i<slotCnt;i++)
                    {
                        line = r.ReadLine();
                        splitStrings = line.Split(delimiters);
                        int index = int.Parse(splitStrings[0]);
                        int cnt = int.Parse(splitStrings[1]);
                        int par = int.Parse(splitStrings[2]);
                        ComponentGraphNode node0 = g.nodes[cnt];
                        ComponentGraphNode node1 = g.nodes[par];
                        List<double> points = new List<double>();
                        for (int j = 3; j < splitStrings.Length; j++)
                        {
                            // Empty tokens from trailing or doubled spaces are skipped before the
                            // values are grouped into points.
                            if (splitStrings[j] != "")
                                points.Add(double.Parse(splitStrings[j]));
                        }
                        List<Vector3d> contacts = new List<Vector3d>();
                        double[] cps = points.ToArray();
                        // Every three values become one point, so "0 1 2 3 4 5" gives (0,1,2) and
                        // (3,4,5).
                        for (int j = 0; j < cps.Length; j += 3)
                        {
                            Vector3d p = new Vector3d(cps, j);
                            contacts.Add(p);
                        }
                        List<Vector3d> cps_clone = new List<Vector3d>();
                        cps_clone.AddRange(contacts);
                        // The start and end nodes each get their own Slot object and point list,
                        // with the same index and points. The two objects are linked to each other
                        // through clonned.
                        Slot tmp0 = new Slot(node0, node1, contacts, index);
                        Slot tmp1 = new Slot(node0, node1, cps_clone, index);
                        tmp0.clonned = tmp1;
                        tmp1.clonned = tmp0;

                        node0.contactSlots.Add(tmp0);
                        node1.contactSlots.Add(tmp1);
                    }
                }
            }
            // For each node with a symmetric partner, an unpaired slot is linked to an unpaired
            // slot on the partner whose end nodes correspond under symmetry. The link is made in
            // both directions and is mirrored on the two clonned copies.
            foreach (ComponentGraph g in spatialgraphs)
            {
                foreach (ComponentGraphNode n in g.nodes)
                {
                    if (n.symmetry != null)
                    {
                        foreach (Slot s0 in n.contactSlots)
                        {
                            if (s0.symmetry != null)
                                continue;

                            #region --count
                            foreach (Slot s1 in n.symmetry.contactSlots)
                            {
                                if (s1.symmetry != null)
                                    continue;
                                // A match means that one or both ends of s0 map through symmetry
                                // onto the ends of s1, in either order, with any end that is not
                                // mapped being the same node.
                                if ((s0.start.symmetry == s1.start && s0.end.symmetry == s1.end) ||
                                    (s0.start.symmetry == s1.start && s0.end == s1.end) ||
                                    (s0.start.symmetry == s1.end && s0.end.symmetry == s1.start) ||
                                    (s0.start.symmetry == s1.end && s0.end == s1.start) ||
                                    (s0.start == s1.start && s0.end.symmetry == s1.end) ||
                                    (s0.start == s1.end && s0.end.symmetry == s1.start))
                                {
                                    s0.symmetry = s1;
                                    s1.symmetry = s0;

                                    s0.clonned.symmetry = s1.clonned;
                                    s1.clonned.symmetry = s0.clonned;
                                }
                            }
                            #endregion
                        }
                    }
                }
            }
            r.Close();
        }
        /// <summary>
        /// Overwrites the ground file with one "# meshfile graphIndex nodeCount" header per graph.
        /// Each header is followed by one True/False line per node, in node order.
        /// </summary>
        public static void SaveAllGroundContactSlots()
        {
            if (spatialgraphs == null)
                return;
            string filename = "d:\\slotgroundcontacts.txt";

            StreamWriter writer = new StreamWriter(filename);

            int cnter = 0;
            foreach (ComponentGraph g in spatialgraphs)
            {
                writer.WriteLine("# " + g.meshfile + " " + cnter++ + " " + g.nodes.Count);
                foreach (ComponentGraphNode n in g.nodes)
                {
                    writer.WriteLine(n.isgroundcontact);
                }
            }
            writer.Close();
            Program.OutputText("saved file to " + filename, true);
        }
        /// <summary>
        /// Adds the current model's ground flags and slots to the ground and slot files. The record
        /// index is spatialgraphs.Count, the position the model would take when it follows the
        /// existing graphs. The slots hold only a placeholder point.
        /// </summary>
        public void SaveCurrGraphSlots()
        {
            if (this.componentGraph == null || meshComponents == null)
            {
                Program.OutputText("cannot save ground slots, no component graph exist!", true);
                return;
            }
            //check ground contact
            double ymin = double.MaxValue;
            // The ground height comes from the bounding boxes of meshComponents rather than from
            // reloaded meshes.
            foreach (MeshComponent cn in meshComponents)
            {
                foreach (Polygon polygon in cn.boundingBox.polygons)
                {
                    double y = polygon.center.pos.y;
                    if (y < ymin)
                    {
                        ymin = y;
                    }
                }
            }
            double oksqrderr = 0.015625;
            int index = 0;
            ComponentGraphNode nn = null;
            foreach (MeshComponent cn in meshComponents)
            {
                // Pairs meshComponents[i] with componentGraph.nodes[i], so meshComponents must not
                // have more entries than the graph has nodes.
                nn = componentGraph.nodes[index++];
                foreach (Polygon polygon in cn.boundingBox.polygons)
                {
                    double y = polygon.center.pos.y;
                    if (Math.Abs(y - ymin) < oksqrderr)
                    {
                        nn.isgroundcontact = true;
                    }
                }
            }

            string filename = "d:\\slotgroundcontacts.txt";

            // The true argument opens the file for appending, so earlier records stay in place.
            StreamWriter writer = new StreamWriter(filename, true);

            int cnter = spatialgraphs == null ? 0 : spatialgraphs.Count;
            ComponentGraph g = componentGraph;
            writer.WriteLine("# " + g.meshfile + " " + cnter + " " + g.nodes.Count);
            foreach (ComponentGraphNode n in g.nodes)
            {
                writer.WriteLine(n.isgroundcontact);
            }
            writer.Close();
            Program.OutputText("saved file to " + filename, true);

            int slotIndex = 0;
            List<Slot> slots = new List<Slot>();
            foreach (ComponentGraphEdge rel in g.edges)
            {
                if (rel.type == ComponentEdgeType.Underneath ||
                    rel.type == ComponentEdgeType.Contact)
                {
                    //locate contact area
                    List<Vector3d> contactPoints = new List<Vector3d>();
                    // Each slot starts with the single point (0,0,0) instead of vertices found
                    // near a face.
                    contactPoints.Add(new Vector3d(0, 0, 0));

                    Slot slot = new Slot(rel.start, rel.end, contactPoints, slotIndex++);

                    // The same Slot object is added to both end nodes, as in
                    // LocateComponentSlotPoints.
                    rel.start.contactSlots.Add(slot);
                    rel.end.contactSlots.Add(slot);
                    slots.Add(slot);
                }
            }
            string filename1 = "d:\\slotcontacts.txt";

            StreamWriter writer1 = new StreamWriter(filename1, true);
            // When this record is loaded, LoadComponentSlots finds the graph through
            // graphlookupmap by this mesh file name.
            writer1.WriteLine("# " + g.meshfile + " " + slots.Count + " " + cnter);
            foreach (Slot slot in slots)
            {
                writer1.Write(slot.index + " " + slot.start.componentIndex + " " + slot.end.componentIndex + " ");
                foreach (Vector3d point in slot.contactPoints)
                {
                    writer1.Write(point.x + " " + point.y + " " + point.z + " ");
                }
                writer1.WriteLine();
            }
            writer1.Close();
            Program.OutputText("saved to " + filename1, true);
        }
        /// <summary>
        /// Runs ComputeTopplity on the current graph and appends one record to the triplet file.
        /// The record uses the format of ComputeSymmetryTripletTopplity, with spatialgraphs.Count
        /// as its index.
        /// </summary>
        public void SaveCurrSymmetryTriplets()
        {
            if (this.componentGraph == null || meshComponents == null)
            {
                Program.OutputText("cannot save symmetry triplets, no component graph exist!", true);
                return;
            }
            ComponentGraph g = componentGraph;
            this.ComputeTopplity(g);
            //save symmetry triplets
            string filename = "d:\\symmetryTriplets.txt";
            StreamWriter writer = new StreamWriter(filename, true);

            int cnter = spatialgraphs == null ? 0 : spatialgraphs.Count;
            writer.WriteLine("# " + g.meshfile + " " + cnter + " " + g.symmtryTriplets.Count);
            foreach (SymmetryTriplet st in g.symmtryTriplets)
            {
                writer.Write(st.nodes[0].componentIndex + " " + st.nodes[1].componentIndex + " " + st.nodes[2].componentIndex + " "
                    + st.functionality + " " + st.isgroundtouching + " ");
                writer.WriteLine(st.topple);
            }
            writer.Close();
            Program.OutputText("saved file to " + filename, true);
        }
    }
}
