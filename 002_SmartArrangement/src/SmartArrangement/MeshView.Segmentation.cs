/*
 * Analyses the components of a loaded mesh and handles user interaction with them. It marks the
 * components that touch the ground, groups components by proxy type and scale, and merges
 * same-named components under new parents. It reads and writes per-face segmentation files and
 * splits the mesh into components from them. It steps a physics simulator and draws proxies,
 * polygons and lines with OpenGL. It also handles rectangle and nearest-point selection. The
 * methods share the view's fields: LoadSeg or LoadSeg_old fills faceClusterIndex, DecomposeBySeg
 * turns it into meshComponents, and SaveSeg, SaveComponentGroupInfo and SelectComponentsByRect
 * then read that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using Tao.Platform.Windows;
using Tao.OpenGl;
using Emgu.CV.Structure;
using Drawing = System.Drawing;
using MyGeometry;
namespace SmartArrangement
{
    /// <summary>
    /// Implements SimpleOpengGlControl. This component provides an area for drawing OpenGL scenes. 
    /// </summary>
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Finds the lowest bounding-box face center among all components of the graph, then flags
        /// each component that has a face center within a small tolerance of that height. It
        /// returns at once when the graph or its component list is null.
        /// </summary>
        public void FindGroundTouching(ComponentGraph g)
        {
            if (g == null || g.meshComponents == null) return;
            List<MeshComponent> components = g.meshComponents;

            // Starts at double.MaxValue, so with no components or no polygons nothing is flagged
            // and MaxValue itself is stored as the ground height at the end.
            double minY = double.MaxValue;
            Polygon minPlg = null;
            foreach (MeshComponent c in components)
            {
                foreach (Polygon plg in c.boundingBox.polygons)
                {
                    double val = plg.center.pos.y;
                    if (val < minY)
                    {
                        minY = val; 
                        minPlg = plg;
                    }
                }
            }
            // Tolerance of 1/64. For example, with minY = -0.5 a face center at -0.49 differs by
            // 0.01 and counts as touching, while one at -0.48 differs by 0.02 and does not.
            double threshold = 0.015625;
            foreach (MeshComponent c in components)
            {
                foreach (Polygon plg in c.boundingBox.polygons)
                {
                    double val = plg.center.pos.y;
                    if (Math.Abs(val - minY) < threshold)
                    {
                        // The flag is only ever set to true here, so a component flagged by an
                        // earlier call stays flagged; the break stops after the first matching
                        // face.
                        c.isgroundcontact = true;
                        break;
                    }
                }
            }
            // The stored height is the lowest face center, not the threshold band.
            g.ground_touch_ycoord = minY;
        }

        //find repreated and symmetric components
        public void FindRepetitions(ComponentGraph g)
        {
            // Greedily groups components whose proxies match by type and scale. Each group is
            // stored in the graph's list and on every member's symmetryGroup.
            if (g == null || g.meshComponents == null) return;
            // Makes the graph's list the view's current component list before FitComponents runs.
            meshComponents = g.meshComponents;
            FitComponents();
            g.symmetry_components_groups = new List<List<MeshComponent>>();
            int n = g.meshComponents.Count;
            bool[] flag = new bool[n];
            // Each unflagged component seeds a group, and only later unflagged components can join
            // it, so every component ends up in at most one group. This costs O(n²) IsSymmetry
            // calls.
            for (int i = 0; i < n; i++)
            {
                if (flag[i]) continue;
                MeshComponent c = g.meshComponents[i];
                flag[i] = true;
                List<MeshComponent> cSet = new List<MeshComponent>();
                for (int j = i + 1; j < n; j++)
                {
                    if (flag[j]) continue;
                    MeshComponent d = g.meshComponents[j];
                    // Each candidate is compared only with the seed c, not with members already
                    // added. If A matches B and B matches C but A does not match C, then A and B
                    // group together and C is left to seed its own group.
                    if (IsSymmetry(c, d))
                    {

                        cSet.Add(d);
                        flag[j] = true;
                    }
                }
                // A component with no match forms no group and keeps whatever symmetryGroup it
                // already had.
                if (cSet.Count > 0)
                {
                    // The seed is appended last, so it is the final element of its group list.
                    cSet.Add(c);
                    foreach (MeshComponent m in cSet)
                    {
                        // All members share one list instance, so changing the group through any
                        // member changes it for all of them.
                        m.symmetryGroup = cSet;
                    }
                    g.symmetry_components_groups.Add(cSet);
                }

            }
        }
        /// <summary>
        /// Treats two components as repetitions when both have a proxy, the proxy types are equal
        /// and the scale vectors differ by at most 0.01 in Euclidean length.
        /// </summary>
        private bool IsSymmetry(MeshComponent c1, MeshComponent c2)
        {
            if (c1.proxy == null || c2.proxy == null || c1.proxy.type != c2.proxy.type)
                return false;
           
           
            // For example, scales (1, 2, 3) and (1.005, 2, 3) differ by 0.005 and pass; (1, 2, 3)
            // and (1.02, 2, 3) differ by 0.02 and fail.
            double diff = (c1.proxy.scale - c2.proxy.scale).Length();
            if (diff > 0.01) return false;

            return true;

        }

      

        /// <summary>
        /// Collects components that share a name and wraps each collection in a new parent
        /// component whose kids are the leaf parts. The results go to g.metaComponents, and ground
        /// contact is then propagated upward.
        /// </summary>
        public void BuildMetaComponents(ComponentGraph g)
        {
            if (g.meshComponents == null) return;
            g.metaComponents = new List<MeshComponent>();
            int n = g.meshComponents.Count;
            bool[] flag = new bool[n];
            for(int i = 0; i < n; i++)
            {
                if (flag[i]) continue;
                List<MeshComponent> node=new List<MeshComponent>();

                node.Add(g.meshComponents[i]);
                flag[i] = true;
                // String == compares by value, so the same name anywhere later in the list joins
                // this node; components whose names are both null also match each other.
                String name = g.meshComponents[i].name;
                int j;
                for (j = i + 1; j < n; j++)
                {
                    if (!flag[j] && g.meshComponents[j].name == name)
                    {
                        node.Add(g.meshComponents[j]);
                        flag[j] = true;
                    }
                }

                // The new parent is built with a null argument and gets its geometry only through
                // CreateMesh after its kids are set.
                MeshComponent metaComponent = new MeshComponent(null);
                List<MeshComponent> kids=new List<MeshComponent>();
                 foreach (MeshComponent c in node)
                {
                    // Flattens one level. A component without kids contributes itself, and one
                    // with kids contributes those kids, so the meta component never holds a
                    // component that already has children.
                    if (c.kids == null) kids.Add(c);
                    else kids.AddRange(c.kids);
                }
                metaComponent.kids = kids;
                foreach (MeshComponent k in kids)
                {
                    // Reassigns the parent of every kid, replacing any parent it had before.
                    k.parent = metaComponent;
                }
                metaComponent.CreateMesh();
                g.metaComponents.Add(metaComponent);
            }
            // A meta component counts as touching the ground if at least one of its kids does, so
            // FindGroundTouching has to run first for this to carry over.
            foreach (MeshComponent mc in g.metaComponents)
            {
                foreach (MeshComponent c in mc.kids)
                {
                    if (c.isgroundcontact)
                    {
                        mc.isgroundcontact = true;
                        break;
                    }
                }
            }
         }

        /// <summary>
        /// Builds one component from the concatenated vertex positions, face indices, vertex
        /// indices and group indices of the inputs. An empty list gives null.
        /// </summary>
        public MeshComponent MergeComponents(List<MeshComponent> components)
        {
            if (components.Count < 1) return null;

            List<double> vertexPos = new List<double>();
            List<int> faceIndex = new List<int>();
            List<int> vertexIndex = new List<int>();
            List<int> colorGroup = new List<int>();
            // Index lists are appended unchanged, not offset, so every entry keeps the numbering
            // its source component used.
            foreach (MeshComponent c in components)
            {
                vertexPos.AddRange(c.vertexPos);
                faceIndex.AddRange(c.faceIndex);
                vertexIndex.AddRange(c.vertexIndex);
                colorGroup.AddRange(c.componentsGroupIndices);
            }
            MeshComponent cnew = new MeshComponent(vertexIndex, vertexPos, faceIndex);
            cnew.FindBoundingBox();
            // The color comes from the first component only, and the bounding box is computed from
            // the merged positions.
            cnew.colorIdx = components[0].colorIdx;
            cnew.componentsGroupIndices = colorGroup;
            // The render mesh is built from the loaded mesh only when one exists; otherwise the
            // result has no mesh.
            if (meshRecord.Mesh != null)
                cnew.CreateMesh(meshRecord.Mesh);
            return cnew;
        }

       

        /// <summary>
        /// Advances the physics scene by one fixed step of 0.01 and redraws. It does nothing
        /// without a current graph.
        /// </summary>
        public void StartSimulation()
        {
            if (currgraph == null)
            {
                return;
            }
            // The simulator and its scene are built only once, from the graph's components and
            // contacts as they are at the first call. Later calls only step that scene, even if
            // currgraph changes.
            if (simulator == null)
            {
                simulator = new PhysicsSimulator();
                // The constructor has made the world; the ground goes in before BuildScene.
                simulator.AddGround(new Vector3d(0, -0.5, 0));
                simulator.BuildScene(currgraph.meshComponents,currgraph.contacts);
            }
            // Each call is exactly one step, so continuous motion depends on this method being
            // called repeatedly.
            simulator.Step(0.01f);
            Refresh();
        }


        /// <summary>
        /// Appends one record per save to a shared text file: a header line, then one line per
        /// component listing its group indices.
        /// </summary>
        public void SaveComponentGroupInfo()
        {
            if (meshComponents == null)
                return;
            String filename = @".\data\componentGroupInfo.txt";
            // The true argument opens the file for appending, so repeated saves accumulate records
            // for the same or different objects.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(filename, true);
            // The header reads "# <path prefix + object name> <component count>".
            // LoadComponentGroupInfo uses the second token as the lookup key and the third as the
            // number of lines that follow.
            sw.WriteLine("# .\\data\\components\\" + meshRecord.objName + " "+meshComponents.Count);
            foreach (MeshComponent c in meshComponents)
            {
                foreach (int idx in c.componentsGroupIndices)
                {
                    // Each index is followed by a space, which leaves a trailing empty token when
                    // the line is split on reading.
                    sw.Write(idx.ToString() + " ");
                }
                sw.WriteLine();
            }
            sw.Close();
            Program.OutputText("saved file to " + filename, true);

        }

        //read and assign group indices

        public void LoadComponentGroupInfo()
        {
            // Reads every record of the group file and colors the components of the matching
            // graph. Components listed on the k-th line of a record get colorIdx k.
            String filename = @".\data\componentGroupInfo.txt";
            if (!System.IO.File.Exists(filename))
                return;
            char[] delimiter = new char[] { '\t', ' ' };
            String line = "";
            System.IO.StreamReader sr = new System.IO.StreamReader(filename);
            // Only lines starting with "#" open a record; any other line reached here is skipped.
            while (sr.Peek() != -1)
            {
                line = sr.ReadLine();
                String[] split = line.Split(delimiter);
                if (split[0] == "#")
                {
                    //begin a new dataset
                    List<List<int>> components=new List<List<int>>();
                    // The key is the full path-prefixed token written by SaveComponentGroupInfo,
                    // so graphlookupmap must be keyed the same way.
                    String name = split[1];
                    int size = int.Parse(split[2]);
                    for (int i = 0; i < size; i++)
                    {
                        line = sr.ReadLine();
                        split = line.Split(delimiter);
                        List<int> c=new List<int>();
                        for (int j = 0; j < split.Length; j++)
                        {
                            // Skips empty tokens, such as the one left by the trailing space or by
                            // doubled separators.
                            if (split[j] == "")
                                continue;
                            c.Add(int.Parse(split[j]));
                        }
                        components.Add(c);
                    }
                    // When the file holds several records for one name, later records overwrite
                    // the colors set by earlier ones.
                    ComponentGraph graph=spatialgraphs[graphlookupmap[name]];
                    if (graph!=null && graph.meshComponents!=null)
                    {
                        int count=0;
                        foreach(List<int> c in components)
                        {
                            foreach(int idx in c)
                            {
                                // For example, lines "0 3" and "1" give components 0 and 3
                                // colorIdx 0 and component 1 colorIdx 1. Each index must be a
                                // valid position in the graph's component list.
                                graph.meshComponents[idx].colorIdx = count;
                            }
                            count++;
                        }
                    }

                }
            }
            sr.Close();
            Program.OutputText("loaded file "+filename, true);



        }
       
        /// <summary>
        /// Writes a .seg file next to the mesh file: the mesh's face count, then one "face
        /// component" line for each face listed in each component.
        /// </summary>
        public void SaveSeg()
        {
            if (meshRecord == null || meshComponents == null)
                return;
            String oldname = meshRecord.Filename;
            // Drops the last four characters, which assumes a three-letter extension with a dot;
            // "chair.obj" becomes "chair.seg".
            String filename = oldname.Substring(0, oldname.Length-4);
            filename += ".seg";
            System.IO.StreamWriter sw = new System.IO.StreamWriter(filename);
            // The header is the mesh's total face count, not the number of pair lines written
            // after it.
            sw.WriteLine(meshRecord.Mesh.FaceCount);
            int colorIdx = 0;
            foreach (MeshComponent c in meshComponents)
            {
                foreach (int idx in c.faceIndex)
                {
                    // The component number is the position in meshComponents, so reloading
                    // reproduces the clusters in the same order.
                    sw.WriteLine(idx + " " + colorIdx);
                }
                colorIdx += 1;
            }
            sw.Close();
            Program.OutputText("saved file to" + filename, true);
        }

        /// <summary>
        /// Reads the layout SaveSeg writes: a count line, then that many "face component" pairs,
        /// stored into faceClusterIndex. It returns false when there is no mesh record or no file.
        /// </summary>
        public bool LoadSeg_old()
        {
            if (meshRecord == null) return false;
            String name = meshRecord.Filename;
            String filename = name.Substring(0, name.Length - 4);
            filename += ".seg";

            char[] delimiter = new char[] { '\t', ' '};
            String line = "";
            
            if (!System.IO.File.Exists(filename))
            {
                return false;
            }

            // Sized by the loaded mesh's face count; faces the file never lists keep cluster 0.
            int[] ClusterIndex = new int[meshRecord.Mesh.FaceCount];

            {

                System.IO.StreamReader sr = new System.IO.StreamReader(filename);
                line = sr.ReadLine();
                String[] split = line.Split(delimiter);
                int count = int.Parse(split[0]);
                for (int i = 0; i < count; i++)
                {
                    line = sr.ReadLine();
                    split = line.Split(delimiter);
                    int faceIdx = int.Parse(split[0]);
                    int compIdx = int.Parse(split[1]);
                    // A face index outside the mesh's face range throws here.
                    ClusterIndex[faceIdx] = compIdx;
                }
                sr.Close();
                faceClusterIndex = ClusterIndex;
                Program.OutputText("loaded seg file", true);
                return true;
            }
        }

        /// <summary>
        /// Reads a .seg file with no header where line i holds the cluster of face i, for exactly
        /// FaceCount lines, and stores the result in faceClusterIndex.
        /// </summary>
        public bool LoadSeg()
        {
            if (meshRecord == null) return false;
            String name = meshRecord.Filename;
            String filename = name.Substring(0, name.Length - 4);
            filename += ".seg";

            char[] delimiter = new char[] { '\t', ' ' };
            String line = "";

            if (!System.IO.File.Exists(filename))
            {
                return false;
            }

            int[] ClusterIndex = new int[meshRecord.Mesh.FaceCount];

            {
                int count = meshRecord.Mesh.FaceCount;
                System.IO.StreamReader sr = new System.IO.StreamReader(filename);
                for (int i = 0; i < count; i++)
                {
                    line = sr.ReadLine();
                    String[] split = line.Split(delimiter);
                    // Only the first token is used, so any extra columns on a line are ignored; a
                    // file with fewer lines than faces ends reading with a null line.
                    int compIdx = int.Parse(split[0]);
                    ClusterIndex[i] = compIdx;
                }
                sr.Close();
                faceClusterIndex = ClusterIndex;
                Program.OutputText("loaded seg file", true);
                return true;
            }
        }

        /// <summary>
        /// Splits the loaded mesh into one component per cluster index from faceClusterIndex,
        /// gathering each cluster's faces and unique vertices, and then replaces meshComponents.
        /// </summary>
        public void DecomposeBySeg()
        {
            if (faceClusterIndex == null || meshRecord.Mesh == null) return;
            Mesh loadedMesh = meshRecord.Mesh;
            int maxColor=0;int faceIdx;

            // Finds the largest cluster index. For example, {0, 2, 2, 0} gives maxColor 2, so
            // three cluster lists are made.
            foreach (int c in faceClusterIndex)
            {
                faceIdx = c;
                if (maxColor < faceIdx)
                {
                    maxColor = faceIdx;
                }
            }


            List<int>[] clusters;
            clusters = new List<int>[maxColor + 1];
            for (faceIdx = 0; faceIdx < maxColor + 1; faceIdx++)
            {
                clusters[faceIdx] = new List<int>();
            }
            faceIdx = 0;
            // Face numbers are assigned in order, so {0, 2, 2, 0} yields clusters[0] = {0, 3},
            // clusters[1] = {} and clusters[2] = {1, 2}. An index with no faces still yields a
            // component with no faces.
            foreach (int c in faceClusterIndex)
            {
                clusters[c].Add(faceIdx++);
            }


            double[] loadedVertexPos = loadedMesh.VertexPos;
            int[] loadedFaceIdx = loadedMesh.FaceIndex;
            List<MeshComponent> components = new List<MeshComponent>();
            foreach (List<int> cluster in clusters)
            {
                List<int> component = new List<int>();
                // The set removes vertices shared by several triangles of the cluster, so each
                // vertex is listed once.
                Set<int> index1 = new Set<int>();
                List<double> vertexList = new List<double>();
                foreach (int f in cluster)
                {
                    component.Add(f);
                    // Faces are stored as flat triangles: face f uses vertex indices at positions
                    // 3f, 3f+1 and 3f+2.
                    int i = f * 3;
                    int idx0 = loadedFaceIdx[i];
                    int idx1 = loadedFaceIdx[i + 1];
                    int idx2 = loadedFaceIdx[i + 2];
                    index1.Add(idx0);
                    index1.Add(idx1);
                    index1.Add(idx2);
                }
                // Positions are appended in the set's iteration order, as xyz triples at offset
                // 3·vertex, and the index list given to the constructor comes from the same set.
                foreach (int i in index1)
                {
                    faceIdx = i; 
                    vertexList.Add(loadedVertexPos[faceIdx * 3]);
                    vertexList.Add(loadedVertexPos[faceIdx * 3 + 1]);
                    vertexList.Add(loadedVertexPos[faceIdx * 3 + 2]);
                }
                // The component keeps original vertex and face numbers, which CreateMesh resolves
                // against the loaded mesh.
                MeshComponent c = new MeshComponent(index1.ToList(), vertexList, component);
                c.CreateMesh(loadedMesh);

                c.FindBoundingBox();
                components.Add(c);
            }
            //assign index
            AssignMeshComponnetIndex(components);
            AssignMeshComponnetColor(components);
            foreach (MeshComponent c in components)
            {
                c.InitComponentGroupIndices();
            }
            // The field is replaced only after indices, colors and group indices are assigned, so
            // readers of meshComponents see finished components.
            meshComponents = components;
           
        }

       
      

        #region rendering

       


        /// <summary>
        /// Draws one segment in the given color at width 2, then resets the width to 1 for later
        /// drawing.
        /// </summary>
        private void DrawLine(Vector3d u, Vector3d v, Color c)
        {
            Gl.glColor3ub(c.R, c.G, c.B);

            Gl.glLineWidth(2);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex3d(u.x, u.y, u.z);
            Gl.glVertex3d(v.x, v.y, v.z);
            Gl.glEnd();
            Gl.glLineWidth(1);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="cuboid"></param>
        /// <param name="c">color</param>
        private void DrawProxy3D_Flat(PolyProxy cuboid, Color c,float width)
        {
            // Fills each proxy face in the given color with depth testing, then draws every face
            // edge on top with depth testing off so the outline stays visible through other
            // geometry.
            if (cuboid == null) return;

            Gl.glDisable(Gl.GL_NORMALIZE);
            // Culling is off so faces show from both sides whatever their winding.
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glColor3ub(c.R, c.G, c.B);
            for (int j = cuboid.polygons.Count - 1; j >= 0; j--)
            {
                Gl.glBegin(Gl.GL_POLYGON);
                Polygon p = cuboid.polygons[j];
                foreach (Point3 v in p.points3)
                {
                    Gl.glVertex3d(v.pos.x, v.pos.y, v.pos.z);
                }
                Gl.glEnd();
            }
            //Draw the outline of the rectangles
            Gl.glEnable(Gl.GL_CULL_FACE);
            // This method returns with depth testing disabled and culling enabled, so callers that
            // need depth testing afterward must enable it again.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glColor3ub(c.R, c.G, c.B);

            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(width);
            Gl.glBegin(Gl.GL_LINES);
            foreach (Polygon p in cuboid.polygons)
            {
                for (int j = 0; j < p.points3.Count; j++)
                {
                    Point3 from = p.points3[j];
                    // The modulo joins the last vertex back to the first; a 4-point face gives
                    // edges 0-1, 1-2, 2-3 and 3-0.
                    Point3 to = p.points3[(j + 1) % p.points3.Count];
                    Gl.glVertex3d(from.pos.x, from.pos.y, from.pos.z);
                    Gl.glVertex3d(to.pos.x, to.pos.y, to.pos.z);
                }
            }

            Gl.glEnd();
            Gl.glLineWidth(1);

            Gl.glEnable(Gl.GL_LIGHTING);
        }


        /// <summary>
        /// Draws only the edges of every proxy face at the given width and color, with lighting off
        /// so the color is used as given, and turns lighting back on at the end.
        /// </summary>
        private void DrawProxy3D(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null)
                return;

            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glColor3ub(c.R, c.G, c.B);

            //Draw the outline of the rectangles
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(width);
            Gl.glBegin(Gl.GL_LINES);
            foreach(Polygon plg in cuboid.polygons)
            {
                for (int j = 0; j < plg.points3.Count; j++)
                {
                    Point3 from = plg.points3[j];
                    Point3 to = plg.points3[(j + 1) % plg.points3.Count];
                    Gl.glVertex3d(from.pos.x, from.pos.y, from.pos.z);
                    Gl.glVertex3d(to.pos.x, to.pos.y, to.pos.z);
                }
            }
            
            Gl.glEnd();
            Gl.glLineWidth(1);

            Gl.glEnable(Gl.GL_LIGHTING);
        }


        /// <summary>
        /// Fills one polygon with a faint version of the color and outlines it in fixed grey at
        /// width 1.
        /// </summary>
        private void DrawPolygon_Transparent(Polygon plg, Color c,float width)
        {
            if (plg == null) return;
            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            // With depth testing off the fill neither hides nor is hidden by other geometry; it
            // only blends over what is already drawn.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            // Alpha 40 of 255 leaves the fill about 16% opaque under the SRC_ALPHA blend set
            // above.
            Color c1 = Color.FromArgb(40, c);
            Gl.glColor4ub(c1.R, c1.G, c1.B, c1.A);
            Gl.glBegin(Gl.GL_POLYGON);
            {
                foreach (Point3 p in plg.points3)
                {
                    Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                }
            }
            Gl.glEnd();
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);
            Gl.glColor3ub(92, 92, 92);
            Gl.glLineWidth(1);//set outline thickness
            Gl.glBegin(Gl.GL_LINES);
            for (int j = 0; j < plg.points3.Count; j++)
            {
                Point3 from = plg.points3[j];
                Point3 to = plg.points3[(j + 1) % plg.points3.Count];
                Gl.glVertex3d(from.pos.x, from.pos.y, from.pos.z);
                Gl.glVertex3d(to.pos.x, to.pos.y, to.pos.z);
            }
            Gl.glEnd();
            Gl.glLineWidth(1);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_CULL_FACE);
            // Culling and depth testing are restored on exit, while blending stays enabled and
            // lighting stays disabled.
            Gl.glEnable(Gl.GL_DEPTH_TEST);
        }


        /// <summary>
        /// Does the same as DrawPolygon_Transparent for every face of a proxy: translucent fills,
        /// then grey outlines, with the same GL state on exit.
        /// </summary>
        private void DrawProxy_Transparent(PolyProxy cuboid, Color c,float width)
        {
            if (cuboid == null)
                return;
            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Color c1 = Color.FromArgb(40, c);
            Gl.glColor4ub(c1.R, c1.G, c1.B, c1.A);
            for (int j = cuboid.polygons.Count - 1; j >= 0; j--)
            {
                Gl.glBegin(Gl.GL_POLYGON);
                Polygon p = cuboid.polygons[j];
                foreach (Point3 v in p.points3)
                {
                    Gl.glVertex3d(v.pos.x, v.pos.y, v.pos.z);
                }
                Gl.glEnd();
            }
            //Draw the outline of the rectangles
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);
            Gl.glColor3ub(92, 92, 92);
            Gl.glLineWidth(1);//set outline thickness
            Gl.glBegin(Gl.GL_LINES);
            foreach (Polygon p in cuboid.polygons)
            {
                for (int j=0; j < p.points3.Count; j++)
                {
                    Point3 from = p.points3[j];
                    Point3 to = p.points3[(j + 1) % p.points3.Count];
                    Gl.glVertex3d(from.pos.x, from.pos.y, from.pos.z);
                    Gl.glVertex3d(to.pos.x, to.pos.y, to.pos.z);
                }
            }

            Gl.glEnd();
            Gl.glLineWidth(1);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
        }


        /// <summary>
        /// Selects the first contact whose projected position lies inside the dragged rectangle,
        /// then replaces the highlighted components with that contact's connecting components.
        /// </summary>
        private void SelectContactByRect()
        {
            if (currgraph == null || currgraph.contacts==null)
                return;
            // Normalizes the drag corners. For example, a drag from (120, 80) to (40, 200) gives
            // min (40, 80) and size (80, 120), which covers x 40 to 120 and y 80 to 200.
            Vector2d min = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d delta = Vector2d.Max(mouseDownPosition, currMousePosition) - min;
            Drawing.Rectangle r = new Drawing.Rectangle((int)min.x, (int)min.y, (int)delta.x, (int)delta.y);
            // Points projecting outside the control are skipped before the rectangle test.
            Drawing.Rectangle screen = new Drawing.Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector proj = glProjector;
            selectedContact = null;
            // Because this is true, the depth comparison is short-circuited and hidden contacts
            // can be picked as well as visible ones.
            bool IGNORE_DEPTH = true;
            double depthTolerance = this.depthTolerance;
           
            foreach(Contact c in currgraph.contacts)
            {
                Vector3d p = proj.Project(c.pos);
                if (!screen.Contains((int)p.x, (int)p.y))
                    continue;
                bool containsAndClosest = r.Contains((int)p.x, (int)p.y);
                containsAndClosest &= IGNORE_DEPTH
                                     || proj.GetDepthValue((int)p.x, (int)p.y) - p.z >= depthTolerance;
                //the selection includes the point and the point is the closest to the viewer
                if (containsAndClosest)
                {
                    // The first hit in list order wins, not the one closest to the viewer.
                    selectedContact = c;
                    break;
                }
               
               
            }
            //hightlight clusters for the selected contact
            selectedMeshComponents.Clear();
            // With no hit, the highlight is simply cleared.
            if(selectedContact!=null)
                selectedMeshComponents.AddRange(selectedContact.conntectingComponents);
        }

        //select vertices
        private void AssignContactByRect()
        {
            // Moves the selected contact to the average of all vertices of its connecting
            // components that project into the rectangle, then ends the selection.
            if (selectedContact == null)
                return;
            Vector2d min = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d delta = Vector2d.Max(mouseDownPosition, currMousePosition) - min;
            Drawing.Rectangle r = new Drawing.Rectangle((int)min.x, (int)min.y, (int)delta.x, (int)delta.y);
            Drawing.Rectangle screen = new Drawing.Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector proj = glProjector;
            bool IGNORE_DEPTH = true;
            double depthTolerance = this.depthTolerance;

            Vector3d pos = new Vector3d();
            int count = 0;
            foreach (MeshComponent c in selectedContact.conntectingComponents)
            {
                for (int i = 0; i < c.mesh.VertexCount; i++)
                {
                    // Reads vertex i as the xyz triple starting at offset 3i of the mesh's
                    // position array.
                    Vector3d k = new Vector3d(c.mesh.VertexPos, i * 3);
                    Vector3d p = proj.Project(k);
                    if (!screen.Contains((int)p.x, (int)p.y))
                        continue;
                    bool containsAndClosest = r.Contains((int)p.x, (int)p.y);
                    containsAndClosest &= IGNORE_DEPTH
                        || proj.GetDepthValue((int)p.x, (int)p.y) - p.z >= depthTolerance;
                    //the selection includes the point and the point is the closest to the viewer
                    if (containsAndClosest)
                    {
                        pos += k;
                        count++;
                    }
                }
            }
            // For example, hits at (0,0,0) and (2,0,0) move the contact to (1,0,0). With no hits
            // the position stays as it was.
            if (count > 0)
                selectedContact.pos = pos / count;
            // The selection is cleared whether or not the contact moved, so a new contact must be
            // picked before the next assignment.
            selectedContact = null;
        }



        /// <summary>
        /// Rectangle selection of components by their bounding-box corners. Shift adds to the
        /// selection, Control removes from it, and no modifier replaces it.
        /// </summary>
        private void SelectComponentsByRect()
        {

            // Without mesh components it falls back to selecting graph nodes instead.
            if (meshComponents == null)
            {
                SelectCuboidComponentsByRect();
                return;
            }

            Vector2d min = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d delta = Vector2d.Max(mouseDownPosition, currMousePosition) - min;
            Drawing.Rectangle r = new Drawing.Rectangle((int)min.x, (int)min.y, (int)delta.x, (int)delta.y);
            Drawing.Rectangle screen = new Drawing.Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector proj = glProjector;
            List<MeshComponent> components = meshComponents;
            bool IGNORE_DEPTH = true;
            double depthTolerance = this.depthTolerance;


            //highlight cuboids
            if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                // Shift: only unselected components are tested, and any corner inside the
                // rectangle adds the component.
                foreach (MeshComponent c in components)
                {
                    if (selectedMeshComponents.Contains(c)) continue;
                    foreach (Point3 p in c.boundingBox.points3)
                    {
                        Vector3d screenPoint = proj.Project(p.pos);
                        if (screen.Contains((int)screenPoint.x, (int)screenPoint.y))
                        {
                            bool containsAndClosest = r.Contains((int)screenPoint.x, (int)screenPoint.y);
                            containsAndClosest &= IGNORE_DEPTH
                            || proj.GetDepthValue((int)screenPoint.x, (int)screenPoint.y) - screenPoint.z >= depthTolerance;
                            //the selection includes the point and the point is the closest to the viewer
                            if (containsAndClosest)
                            {
                                selectedMeshComponents.Add(c);
                                break;
                            }
                        }
                    }
                }
            }
            else if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                foreach (MeshComponent c in components)
                {
                    // Control: only selected components are tested, and any corner inside the
                    // rectangle removes the component.
                    if (!selectedMeshComponents.Contains(c)) continue;
                    foreach (Point3 p in c.boundingBox.points3)
                    {
                        Vector3d screenPoint = proj.Project(p.pos);
                        if (screen.Contains((int)screenPoint.x, (int)screenPoint.y))
                        {
                            bool containsAndClosest = r.Contains((int)screenPoint.x, (int)screenPoint.y);
                            containsAndClosest &= IGNORE_DEPTH
                            || proj.GetDepthValue((int)screenPoint.x, (int)screenPoint.y) - screenPoint.z >= depthTolerance;
                            //the selection includes the point and the point is the closest to the viewer
                            if (containsAndClosest)
                            {
                                selectedMeshComponents.Remove(c);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // No modifier: the selection is rebuilt from scratch, so a drag over empty space
                // clears it.
                selectedMeshComponents.Clear();
                foreach (MeshComponent c in components)
                {
                    foreach (Point3 p in c.boundingBox.points3)
                    {
                        Vector3d screenPoint = proj.Project(p.pos);
                        if (screen.Contains((int)screenPoint.x, (int)screenPoint.y))
                        {
                            bool containsAndClosest = r.Contains((int)screenPoint.x, (int)screenPoint.y);
                            containsAndClosest &= IGNORE_DEPTH
                            || proj.GetDepthValue((int)screenPoint.x, (int)screenPoint.y) - screenPoint.z >= depthTolerance;
                            //the selection includes the point and the point is the closest to the viewer
                            if (containsAndClosest)
                            {
                                selectedMeshComponents.Add(c);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same Shift/Control/replace rules to the nodes of currentComponentGraph,
        /// storing them in selectedPANodes.
        /// </summary>
        private void SelectCuboidComponentsByRect()
        {

            if (currentComponentGraph == null)
                return;

            Vector2d min = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d delta = Vector2d.Max(mouseDownPosition, currMousePosition) - min;
            Drawing.Rectangle r = new Drawing.Rectangle((int)min.x, (int)min.y, (int)delta.x, (int)delta.y);
            Drawing.Rectangle screen = new Drawing.Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector proj = glProjector;
            bool IGNORE_DEPTH = true;
            double depthTolerance = this.depthTolerance;


           
            //highlight cuboids
            if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                // A node is added as soon as one of its bounding-box corners projects into the
                // rectangle.
                foreach (ComponentGraphNode n in currentComponentGraph.nodes)
                {
                    if (selectedPANodes.Contains(n)) continue;
                    foreach (Point3 p in n.boundingBox.points3)
                    {
                        Vector3d screenPoint = proj.Project(p.pos);
                        if (screen.Contains((int)screenPoint.x, (int)screenPoint.y))
                        {
                            bool containsAndClosest = r.Contains((int)screenPoint.x, (int)screenPoint.y);
                            containsAndClosest &= IGNORE_DEPTH
                            || proj.GetDepthValue((int)screenPoint.x, (int)screenPoint.y) - screenPoint.z >= depthTolerance;
                            //the selection includes the point and the point is the closest to the viewer
                            if (containsAndClosest)
                            {
                                selectedPANodes.Add(n);
                                break;
                            }
                        }
                    }
                }
            }
            else if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                foreach (ComponentGraphNode n in currentComponentGraph.nodes)
                {
                    if (!selectedPANodes.Contains(n)) continue;
                    foreach (Point3 p in n.boundingBox.points3)
                    {
                        Vector3d screenPoint = proj.Project(p.pos);
                        if (screen.Contains((int)screenPoint.x, (int)screenPoint.y))
                        {
                            bool containsAndClosest = r.Contains((int)screenPoint.x, (int)screenPoint.y);
                            containsAndClosest &= IGNORE_DEPTH
                            || proj.GetDepthValue((int)screenPoint.x, (int)screenPoint.y) - screenPoint.z >= depthTolerance;
                            //the selection includes the point and the point is the closest to the viewer
                            if (containsAndClosest)
                            {
                                // Removal follows the same any-corner rule as adding.
                                selectedPANodes.Remove(n);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Cleared first, so the result holds exactly the nodes with a corner inside the
                // rectangle.
                selectedPANodes.Clear();
                foreach (ComponentGraphNode n in currentComponentGraph.nodes)
                {
                    foreach (Point3 p in n.boundingBox.points3)
                    {
                        Vector3d screenPoint = proj.Project(p.pos);
                        if (screen.Contains((int)screenPoint.x, (int)screenPoint.y))
                        {
                            bool containsAndClosest = r.Contains((int)screenPoint.x, (int)screenPoint.y);
                            containsAndClosest &= IGNORE_DEPTH
                            || proj.GetDepthValue((int)screenPoint.x, (int)screenPoint.y) - screenPoint.z >= depthTolerance;
                            //the selection includes the point and the point is the closest to the viewer
                            if (containsAndClosest)
                            {
                                selectedPANodes.Add(n);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the node of the current arrangement whose nearest bounding-box corner projects
        /// closest to the mouse, within 300 pixels.
        /// </summary>
        private void SelectPANode(Vector2d mousepos)
        {
            if (finalConsistentArrangements == null)
                return;

            // gindex selects which arrangement is searched and must be a valid index into the
            // list.
            PA graph = finalConsistentArrangements[gindex];

            ObtainGLProjector();
            OpenGLProjector proj = glProjector;
            List<MeshComponent> components = meshComponents;
            double depthTolerance = this.depthTolerance;

            double minD = double.MaxValue;
            ComponentGraphNode candidate = null;
            foreach (ComponentGraphNode n in graph.nodes )
            {
                foreach (Point3 p in n.boundingBox.points3)
                {
                    Vector2d screenPoint = proj.Project(p.pos).XY();
                    double d = (screenPoint - mousepos).Length();
                    // For example, corners at 120 and 350 pixels pick the node with the 120-pixel
                    // corner. When every corner is 300 pixels or more away, the candidate stays
                    // null and the selection is cleared.
                    if (d < minD && d < 300)
                    {
                        candidate = n;
                        minD = d;
                    }
                }
            }
            selectedPANode = candidate;
           
        }
        #endregion
    }
}
