/*
 * Reads and writes per-model data for the component graphs and decides the topple flag of symmetry
 * triplets. ComputeTopplity projects a triplet's vertices onto the x–z plane. It then tests
 * whether their mean falls inside the convex hull of the lowest vertices of the chosen nodes. The
 * two static loaders parse '#'-headed blocks from text files into the spatialgraphs entry found
 * through graphlookupmap, and ComputeGraphNodeFunctionalities builds triplets on demand before
 * deriving node functionality. SaveComponents writes each mesh component as an OBJ file, and
 * SaveComponentsGraph appends the graph's nodes and edges to a text file.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Tao.Platform.Windows;
using Tao.OpenGl;
using Emgu.CV;
using Emgu.CV.Structure;
using MyGeometry;
using MyCholmodSolver;

namespace IsolineSegmentation
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /**************************************************************************
        * 31 03 2014
        * Compute topple property automatically
        **************************************************************************/
        public void ComputeTopplity(ComponentGraph g)
        {
            // Triplets are built from the graph only when none exist yet, so triplets read by
            // LoadSymmetryTriplets are kept as they are.
            if (g.symmtryTriplets == null)
            {
                g.GetSymmetryTriplets();
            }

            // Height tolerance: a vertex counts as touching the ground if it lies less than 1/64
            // above the lowest vertex of its own component.
            double d = 1.0 / (64);
            foreach (var triplet in g.symmtryTriplets)
            {
                List<ComponentGraphNode> nodes = new List<ComponentGraphNode>();
                // Supportive and contacting triplets are tested on the footprint of their first
                // two nodes, anti-supportive ones on the third; any other functionality leaves the
                // list empty.
                switch (triplet.functionality)
                {
                    case Functionality.supportive:
                    case Functionality.contacting:
                        nodes.Add(triplet.nodes[0]);
                        nodes.Add(triplet.nodes[1]);
                        break;
                    case Functionality.anti_supportive:
                        nodes.Add(triplet.nodes[2]);
                        break;
                }
                double minz = double.MaxValue;
                List<double> pts = new List<double>();
                // Gathers the flat xyz arrays of all three nodes, preferring a node's cuboid mesh
                // over its entry in meshComponents.
                foreach (var node in triplet.nodes)
                {
                    if (node.cuboidMeshComponent != null)
                    {
                        pts.AddRange(node.cuboidMeshComponent.mesh.VertexPos);
                    }
                    else
                    {
                        if (meshComponents != null)
                        {
                            pts.AddRange(meshComponents[node.componentIndex].vertexPos);
                        }
                        else
                        {
                            // Returning here ends the whole method, so later triplets keep
                            // whatever topple value they already had.
                            Program.OutputText("no mesh loaded!!!", true);
                            return;
                        }
                    }
                }
                // Vertices are stored as consecutive x, y, z triples; only x and z are summed, so
                // p2 is the mean vertex projected onto the ground plane with y as the up axis. For
                // vertices (0,5,2) and (4,1,6), p2 = (2, 4).
                int count = pts.Count/3;
                double px = 0;
                double pz = 0;
                int pi = 0, pj = 0;
                while (pi < count)
                {
                    px += pts[pj];
                    pz += pts[pj + 2];

                    pi++;
                    pj += 3;
                }
                Vector2d p2 = new Vector2d(px / count, pz / count);

                List<double[]> comp_pts = new List<double[]>();
                foreach (var node in nodes)
                {
                    if (node.cuboidMeshComponent != null)
                    {
                        comp_pts.Add(node.cuboidMeshComponent.mesh.VertexPos);
                    }
                    else
                    {
                        if (meshComponents != null)
                        {
                            comp_pts.Add(meshComponents[node.componentIndex].vertexPos);
                        }
                    }
                }
                List<PointF> pointFs = new List<PointF>();
                foreach (var item in comp_pts)
                {
                    count = item.Length/3;

                    // minz is reset per component, so each chosen node contributes its own lowest
                    // slice even when the nodes stand at different heights.
                    minz = double.MaxValue;
                    int i= 0, j = 0;
                    while (i < count)
                    {
                        double y = item[j + 1];
                        if (y < minz)
                        {
                            minz = y;
                        }

                        i++;
                        j += 3;
                    }

                    // Second pass keeps the near-bottom vertices as 2D points (x, z); with minz =
                    // 0.30, a vertex at y = 0.31 is kept and one at y = 0.32 is not, since 0.02 is
                    // not below 1/64 ≈ 0.0156.
                    int k = 0, l = 0;
                    while(k < count)
                    {
                        double ty = item[l + 1];
                        if (ty - minz < d)
                        {
                            pointFs.Add(new PointF((float)item[l], (float)item[l + 2]));
                        }
                        k++;
                        l += 3;
                    }
                }
                bool istopple = false;
                // The Emgu sequence lives in this MemStorage, so the hull is copied into an array
                // before the storage is disposed.
                using (MemStorage storage = new MemStorage())
                {
                    Seq<PointF> convexHull = new Seq<PointF>(storage);
                    foreach(var pt in pointFs)
                    {
                        convexHull.Push(pt);
                    }
                    var pts2 = convexHull.GetConvexHull(Emgu.CV.CvEnum.ORIENTATION.CV_COUNTER_CLOCKWISE).ToArray();

                    Vector2d[] pts3 = new Vector2d[pts2.Length];
                    for (int i = 0; i < pts2.Length; i++)
                    {
                        pts3[i] = HelperFunction.PointF2Vecter2d(pts2[i]);
                    }

                    // The triplet topples when the projected mean lies outside the
                    // counter-clockwise hull of the contact points.
                    istopple =  !Shape2D.PointInPoly(p2, pts3);
                }
                triplet.topple = istopple;

            }
        }

        public enum EnumOperationMode
        {
            Viewing = 0,
            CuboidTool,
            CuboidExtruding,
            CuboidTranslation,
            CuboidFaceTranslation,
            Selection,
            ComponentGrouping,
            Picking,
            Sketching,
            AddRelationGraphEdge,
            AddEraseSlotPoints,
            SelectCuboidMeshComponent
        }
        public interface IMeshDisplay
        {
            void Display();
            void SetData();
        }

        public delegate void OnPickingHandler(object sender, int index);

        /// <summary>
        /// Reads blocks that start with a line "# key idx num" followed by num lines "start mid end
        /// functionality groundtouching topple", where the first three fields are node indices in
        /// the graph. Fields must be split by single spaces or tabs, because empty tokens are kept.
        /// Lines outside a block that do not start with "#" are skipped.
        /// </summary>
        public static void LoadSymmetryTriplets()
        {
            if (spatialgraphs == null)
            {
                return;
            }

            string path = "d:\\symmetryTriplets.txt";
            if (!File.Exists(path))
            {
                return;
            }
            char[] delimiterChars = { ' ', '\t' };

            string text = "";
            StreamReader sr = new StreamReader(path);
            while (sr.Peek() > -1)
            {
                text = sr.ReadLine();
                string[] words = text.Split(delimiterChars);
                if (words[0] == "#")
                {
                    // obtain the spatial graph to perform this task.
                    int graphIdx = int.Parse(words[2]);
                    // The graph is chosen by looking up the key words[1] in graphlookupmap.
                    graphIdx = graphlookupmap[words[1]];

                    var g = spatialgraphs[graphIdx];
                    // Any triplets already on the graph are replaced, not merged.
                    g.symmtryTriplets = new List<SymmetryTriplet>();

                    // process the symmetry triples
                    int num = int.Parse(words[3]);

                    for (int i = 0; i < num; i++)
                    {
                        text = sr.ReadLine();
                        words = text.Split(delimiterChars);
                        int startidx = int.Parse(words[0]);
                        int midx = int.Parse(words[1]);
                        int endidx = int.Parse(words[2]);

                        var n1 = g.nodes[startidx];
                        var n2 = g.nodes[midx];
                        var n3 = g.nodes[endidx];

                        // An unrecognised functionality word leaves none, which selects no
                        // footprint nodes in ComputeTopplity.
                        Functionality f = Functionality.none;
                        switch (words[3].ToLower())
                        {
                            case "contacting":
                                f = Functionality.contacting;
                                break;
                            case "supportive":
                                f = Functionality.supportive;
                                break;
                            case "anti_supportive":
                                f = Functionality.anti_supportive;
                                break;
                        }
                        SymmetryTriplet t = new SymmetryTriplet(n1, n2, n3, f);
                        // Words other than true or false leave the flag at whatever value the
                        // SymmetryTriplet constructor set.
                        switch (words[4].ToLower())
                        {
                            case "true":
                                t.isgroundtouching = true;
                                break;
                            case "false":
                                t.isgroundtouching = false;
                                break;
                        }
                        switch (words[5].ToLower())
                        {
                            case "true":
                                t.topple = true;
                                break;
                            case "false":
                                t.topple = false;
                                break;
                        }
                        g.symmtryTriplets.Add(t);
                    }
                }
            }
            sr.Close();
        }
        public static void ComputeGraphNodeFunctionalities()
        {
            if (spatialgraphs == null)
            {
                return;
            }
            foreach (var g in spatialgraphs)
            {
                // Triplets must exist before ComputeNodeFunctionalities runs, so they are built
                // first when the graph has none.
                if (g.symmtryTriplets == null)
                {
                    g.GetSymmetryTriplets();
                }

                g.ComputeNodeFunctionalities();
            }
        }

        /// <summary>
        /// Uses the same block layout as the triplet file, but each of the num lines holds one
        /// true/false word. The i-th line sets isgroundcontact on g.nodes[i], so the lines must
        /// follow node order.
        /// </summary>
        public static void LoadGroundContactSlots()
        {
            if(spatialgraphs == null)
            {
                return;
            }
            string path = "d:\\slotgroundcontacts.txt";
            if(!File.Exists(path))
            {
                return;
            }
            char[] delimiterChars = {' ', '\t'};

            string text = "";
            StreamReader sr = new StreamReader(path);
            while (sr.Peek() > -1)
            {
                text = sr.ReadLine();
                string[] words = text.Split(delimiterChars);
                if (words[0] == "#")
                {
                    // obtain the spatial graph to perform this task.
                    int graphIdx = int.Parse(words[2]);
                    graphIdx = graphlookupmap[words[1]];
                    var g = spatialgraphs[graphIdx];

                    // process the components with grounding slots
                    int num = int.Parse(words[3]);

                    for (int i = 0; i < num; i++)
                    {
                        var n = g.nodes[i];
                        text = sr.ReadLine();
                        words = text.Split(delimiterChars);

                        switch (words[0].ToLower())
                        {
                            case "true":
                                n.isgroundcontact = true;
                                break;
                            case "false":
                                n.isgroundcontact = false;
                                break;
                        }
                    }
                }
            }
            sr.Close();
        }

        /// <summary>
        /// Treats plg as a rectangle centred at its center whose sides run from points3[0] to
        /// points3[1] and from points3[1] to points3[2]. p passes when its offset from the centre,
        /// projected on each side direction, is strictly below half that side. With sides of length
        /// 4 and 2, an offset of (1.5, 0.9) passes while (2, 0) fails. Distance along the normal is
        /// not checked.
        /// </summary>
        public static bool PointProjectionInPolygon(Vector3d p, Polygon plg)
        {
            Vector3d c = plg.center.pos;
            Vector3d n = plg.normal;
            
            Vector3d e1 = plg.points3[1].pos - plg.points3[0].pos;
            Vector3d e2 = plg.points3[2].pos - plg.points3[1].pos;
            double w = e1.Length() / 2;
            double h = e2.Length() / 2;

            Vector3d v = p - c;
            if (Math.Abs(v.Dot(e1.Normalize())) < w)
            {
                if (Math.Abs(v.Dot(e2.Normalize())) < h)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The three cross products are normals of the triangles that p forms with each edge; p is
        /// inside when they all point the same way, which the pairwise dot products test by sharing
        /// a sign. Zero counts for both signs, so a point on an edge or vertex is reported inside:
        /// p = a makes d1 zero and all three dots zero.
        /// </summary>
        public static bool PointInTriangle(Vector3d p, Vector3d a, Vector3d b, Vector3d c)
        {
            Vector3d d1 = p - a;
            Vector3d d2 = p - b;
            Vector3d d3 = p - c;

            Vector3d d1xd2 = d1.Cross(d2);
            Vector3d d2xd3 = d2.Cross(d3);
            Vector3d d3xd1 = d3.Cross(d1);

            double s12 = d1xd2.Dot(d2xd3);
            double s23 = d2xd3.Dot(d3xd1);
            double s31 = d3xd1.Dot(d1xd2);

            return (s12 <= 0 && s23 <= 0 && s31 <= 0) ||
                   (s12 >= 0 && s23 >= 0 && s31 >= 0);
            
        }

      
     
        /// <summary>
        /// Writes every component to its own OBJ file, named after the loaded mesh plus a running
        /// index in the output folder: loading chair.obj gives chair_0.obj, chair_1.obj and so on.
        /// </summary>
        public void SaveComponents()
        {
            if (meshComponents == null)
            {
                return;
            }

            // Move the bottom plane to the ground plane
            LocateMesh2Ground();
            
            string path = meshRecord.Filename;
            int index = path.LastIndexOf('\\');
            // Keeps the file name without its last four characters: for "dir\chair.obj", index is
            // 3 and the substring takes 13 − 3 − 5 = 5 characters, giving "chair".
            path = path.Substring(index + 1, path.Length - index - 5);

            path = "D:\\Model_Mehses\\man_made\\components_base\\" + path;
            int count = 0;

            string newpath;
            StreamWriter newsw;

            foreach (MeshComponent c in meshComponents)
            {
                newpath = path + "_" + count + ".obj";
                newsw =  new StreamWriter(newpath);
                newsw.WriteLine("#" + c.name);

                // the new global face index array
                int vertexindex = 0;
                // A vertex's local number is its position in c.vertexIndex, so c.vertexPos is
                // taken to list positions in that same order; a repeated index makes Add throw.
                Dictionary<int, int> vertexIndexMapping = new Dictionary<int, int>();
                foreach (int i in c.vertexIndex)
                {
                    vertexIndexMapping.Add(i, vertexindex++);
                }
                int[] newFaceIndex = new int[c.faceIndex.Length * 3];
                int faceindex = 0;
                // c.faceIndex holds face numbers, and the global vertex ids of face f sit at
                // meshRecord.Mesh.FaceIndex[3f..3f+2] before being remapped to local ids. A face
                // that uses a vertex outside the component throws KeyNotFoundException.
                foreach (int i in c.faceIndex)
                {
                    int j = i*3;
                    newFaceIndex[faceindex] = vertexIndexMapping[meshRecord.Mesh.FaceIndex[j]];
                    newFaceIndex[faceindex + 1] = vertexIndexMapping[meshRecord.Mesh.FaceIndex[j + 1]];
                    newFaceIndex[faceindex + 2] = vertexIndexMapping[meshRecord.Mesh.FaceIndex[j + 2]];
                    faceindex += 3;
                }

                // move the local mesh to the postion of its global transform
                int numVertices = c.vertexPos.Length / 3;
                // The bounding-box center is subtracted from a copy of c.vertexPos, so the loaded
                // component keeps its position.
                var center = c.boundingBox.center.pos;
                double[] savedPos = (double[])c.vertexPos.Clone();
                int i1 = 0, j1 = 0;
                while (i1 < numVertices)
                {
                    savedPos[j1] -= center.x;
                    savedPos[j1 + 1] -= center.y;
                    savedPos[j1 + 2] -= center.z;
                  
                    i1++;
                    j1 += 3;
                }

                // Save the Buffer
                string temp;

                // Save Vertex Buffer
                int numFace = c.faceIndex.Length;
                int ii = 0, jj = 0;
                while (ii < numVertices)
                {
                    newsw.Write("v ");
                    temp = savedPos[jj].ToString();
                    newsw.Write(temp + " ");
                    temp = savedPos[jj + 1].ToString();
                    newsw.Write(temp + " ");
                    temp = savedPos[jj + 2].ToString();
                    newsw.Write(temp);
                    newsw.WriteLine();

                    ii++;
                    jj += 3;
                }
                // save face buffer
                int iii = 0, jjj = 0;
                while (iii < numFace)
                {
                    newsw.Write("f ");
                    // OBJ face indices start at 1, hence the +1 on the zero-based local ids.
                    temp = (newFaceIndex[jjj] + 1).ToString();
                    newsw.Write(temp + " ");
                    temp = (newFaceIndex[jjj + 1] + 1).ToString();
                    newsw.Write(temp + " ");
                    temp = (newFaceIndex[jjj + 2] + 1).ToString();
                    newsw.Write(temp);
                    newsw.WriteLine();

                    iii++;
                    jjj += 3;
                }

                // normal not used       
                newsw.Close();
                count++;
                Program.OutputText("saved mesh component to " + newpath, true);
            }
        }

        /// <summary>
        /// Appends one block per call, since the writer opens in append mode. The block has a "#
        /// path" header with the model file name kept with its extension, then "n meshfile name
        /// componentIndex px py pz sx sy sz" for each node and "e start end type directional" for
        /// each edge.
        /// </summary>
        public void SaveComponentsGraph()
        {
            if (componentGraph == null)
            {
                return;
            }

            string path = "D:\\spatialGraphs.txt";
            StreamWriter sw = new StreamWriter(path, true);

            string meshname = meshRecord.Filename;
            int index = meshname.LastIndexOf('\\');
            meshname = meshname.Substring(index + 1, meshname.Length - index - 1);

            meshname = "D:\\Model_Mehses\\man_made\\components_base\\" + meshname;
            sw.WriteLine("# " + meshname);

            // write the nodes
            foreach (ComponentGraphNode node in componentGraph.nodes)
            {
                sw.Write("n " + node.meshfile + " " + node.name + " ");
                sw.Write(node.componentIndex + " " + node.pos.x + " " + node.pos.y + " " + node.pos.z + " " + node.scale.x + " " + node.scale.y + " " +  node.scale.z + "\n");
            }
            foreach(ComponentGraphEdge edge in componentGraph.edges)
            {
                sw.Write("e ");
                // Edges refer to their end nodes by componentIndex, not by position in
                // componentGraph.nodes.
                sw.Write(edge.start.componentIndex + " " + edge.end.componentIndex + " " + edge.type + " " + edge.directional +"\n");
            }
            sw.Close();

            Program.OutputText("saved mesh component graph to " + path, true);
        }
    }

    public enum TransformStyle
    {
        Translation = 0,
        Rotation,
        Scaling,
        None
    }
    public enum ShapeType2D
    {
        TRIANGLE = 0,
        QUAD,
        POLYGON,
        CIRCLLE,
        NONE
    }

    public enum ProxyType
    {
        BOX = 0,
        QUAD,
        POLY,
        CYLINDER,
        CONE
    }

    public enum ComponentEdgeType
    {
        Symmetry = 0,
        Underneath,
        Upon,
        Contact
    }

    /// <summary>
    /// none is the value LoadSymmetryTriplets assigns when the functionality word is not
    /// recognised.
    /// </summary>
    public enum Functionality
    {
        supportive = 0, 
        contacting, 
        anti_supportive,
        none
    }
}
