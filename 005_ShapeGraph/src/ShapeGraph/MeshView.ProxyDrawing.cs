/*
 * Splits a loaded mesh into components by a per-face cluster label, then indexes, colours, merges
 * and saves those components. It also draws proxy polygons and the ground grid with OpenGL,
 * selects components with the mouse, lowers the mesh to a ground height and estimates a transform
 * from paired points. The methods share the fields meshRecord, meshComponents,
 * selectedMeshComponents, glProjector and the grid corner points. DecomposeBySeg needs
 * faceClusterIndex and meshRecord.Mesh to be set, and it replaces meshComponents. The selection
 * methods read the bounding boxes that decomposition builds. SetModel and ChangeCurrentModel set
 * bottomPoint through AdjustGridOrientation before the grid corners are computed from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

using Tao.Platform;
using Tao.OpenGl;

using MyGeometry;

namespace ShapeGraph
{
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        #region methods

        /// <summary>
        /// Drops the current record, its components and its graph, resets the view transformation
        /// to identity and repaints. The meshes list that SetModel appends to is left as it is.
        /// </summary>
        public void Clear()
        {
            meshComponents = null;
            meshRecord = null;
            modelGraph = null;
            currTransformation = Matrix4d.IdentityMatrix();
            Refresh();
        }

        /// <summary>
        /// Concatenates the components' vertex positions, face indices, vertex indices and group
        /// indices in list order into one new component. No deduplication is done, so merging
        /// components with 4 and 6 vertices gives 10 vertex indices and 30 position values. Colour
        /// comes from the first component.
        /// </summary>
        public MeshComponent MergeComponents(List<MeshComponent> components, Mesh mesh)
        {
            // Returns null for an empty list or a single component, so callers must handle null.
            if (components.Count <= 1) return null;

            List<double> vertexPosList =new List<double>();
            List<int> faceIndices = new List<int>();
            List<int> vertexIndices = new List<int>();
            List<int> componetsGroupIndices = new List<int>();

            foreach (MeshComponent com in components)
            {
                vertexPosList.AddRange(com.vertexPos);
                faceIndices.AddRange(com.faceIndex);
                vertexIndices.AddRange(com.vertexIndex);
                componetsGroupIndices.AddRange(com.componentsGroupIndices);
            }

            MeshComponent mergedComponent = new MeshComponent(vertexIndices, vertexPosList, faceIndices);
            // The box is computed from the concatenated positions, so it encloses every merged
            // component.
            mergedComponent.FindBoundingBox();
            mergedComponent.colorIdx = components[0].colorIdx;
            mergedComponent.componentsGroupIndices = componetsGroupIndices;
            // A mesh is built only when the current record holds a mesh; otherwise the merged
            // component has none.
            if(meshRecord.Mesh != null)
                mergedComponent.CreateMesh(mesh);
            return mergedComponent;
        }

        /// <summary>
        /// Appends to the text file rather than overwriting it, so repeated calls add one block
        /// each. A block is a header line with the object name and component count, then one line
        /// per component with its group indices separated by spaces.
        /// </summary>
        public void SaveComponentGroupInfo()
        {
            if (meshComponents == null) return;

            // The path is relative to the working directory, and StreamWriter throws if the data
            // folder does not exist.
            String fileName = @".\data\componentGroupInfo.txt";
            StreamWriter sw = new StreamWriter(fileName, true);

            // Example header for 3 components: "# .\data\components\<objName> 3", where objName
            // comes from meshRecord.
            sw.WriteLine("# .\\data\\components\\" + meshRecord.objName + " " + meshComponents.Count);
            foreach (MeshComponent name in meshComponents)
            {
                foreach (int idx in name.componentsGroupIndices)
                {
                    sw.Write(idx.ToString() + " ");
                }
                sw.WriteLine();
            }
            sw.Close();

            Program.OutputText("saved file to " + fileName, true);
            return;
        }

        #endregion

        #region Decomposition

        /// <summary>
        /// faceClusterIndex holds one cluster id per face in face order, and every id must lie
        /// between 0 and the largest id, or the array index below throws. One component is built
        /// per id from 0 to the maximum, so an id that labels no face still yields a component with
        /// no faces and no vertices. Example: labels [0,2,2,0] give faces {0,3}, {} and {1,2},
        /// three components, the middle one empty.
        /// </summary>
        public void DecomposeBySeg()
        {
            if (faceClusterIndex == null || meshRecord.Mesh == null)
                return;

            Mesh mesh = meshRecord.Mesh;

            // Starts at 0, so the cluster array always has at least one slot.
            int nCluster = 0;
            foreach(int v in faceClusterIndex)
            {
                int value = v;
                if(nCluster < value)
                {
                    nCluster = value;
                }
            }

            //construct faceCluster
            List<int>[] faceCluster = new List<int>[nCluster + 1];
            int ii = 0; 
            for(;ii < nCluster +1;ii++)
            {
                faceCluster[ii] = new List<int>();
            }
            int iFace = 0;
            foreach (int segID in faceClusterIndex)
            {
                int v = segID;
                // iFace counts faces in the same order as the labels, so the label at position k
                // sends face k to its cluster.
                faceCluster[v].Add(iFace++);
            }

            //Construct mesh component
            double[] vertexPos = mesh.VertexPos;
            // Three vertex indices per face, so face f uses entries 3f, 3f+1 and 3f+2.
            int[] faceIndex = mesh.FaceIndex;
            List<MeshComponent> decomposeComponents = new List<MeshComponent>();
            foreach (List<int> cluster in faceCluster)
            {

                List<int> faceIdx = new List<int>();

                // The set keeps each vertex once even when several faces in the cluster share it.
                HashSet<int> vertexSet = new HashSet<int>();
                List<double> vertexPosList = new List<double>();

                foreach (int faceNum in cluster)
                {
                    faceIdx.Add(faceNum);
                    int faceIndexInd = faceNum * 3;
                    int vertexIdx0 = faceIndex[faceIndexInd + 0];
                    int vertexIdx1 = faceIndex[faceIndexInd + 1];
                    int vertexIdx2 = faceIndex[faceIndexInd + 2];
                    vertexSet.Add(vertexIdx0);
                    vertexSet.Add(vertexIdx1);
                    vertexSet.Add(vertexIdx2);
                }
                // The positions are written in the set's enumeration order, and vertexSet.ToList()
                // below enumerates the same unmodified set. This keeps vertex index k paired with
                // the k-th xyz triple.
                foreach (int o in vertexSet)
                {
                    int vertexIdx = o;
                    vertexPosList.Add(vertexPos[vertexIdx * 3]);
                    vertexPosList.Add(vertexPos[vertexIdx * 3 + 1]);
                    vertexPosList.Add(vertexPos[vertexIdx * 3 + 2]);
                }

                MeshComponent component = new MeshComponent(vertexSet.ToList(),
                    vertexPosList, faceIdx);
                component.CreateMesh(mesh);
                component.FindBoundingBox();
                // Bounding-box point sampling is done only when modelType is 0.
                if(modelType == 0)
                    component.SamplePointsOnBbox();
                decomposeComponents.Add(component);
            }
            // Indices and colours are assigned before InitComponentGroupIndices runs on each
            // component.
            AssignMeshComponnetIndex(decomposeComponents);
            AssignMeshComponnetColor(decomposeComponents);
            foreach (MeshComponent component in decomposeComponents)
            {
                component.InitComponentGroupIndices();
            }

            // The new list replaces the previous components wholesale; selectedMeshComponents is
            // not touched here.
            meshComponents = decomposeComponents;

        }

        /// <summary>
        /// Numbers components 0 to n-1 in list order, overwriting any earlier index.
        /// </summary>
        public void AssignMeshComponnetIndex(List<MeshComponent> components)
        {
            int componentIndex = 0;
            foreach (MeshComponent comp in components)
            {
                comp.componentIndex = componentIndex++;
            }
        }

        /// <summary>
        /// Cycles through the palette: with 5 colours, 7 components get indices 0,1,2,3,4,0,1. An
        /// empty colorMall makes the modulo throw DivideByZeroException.
        /// </summary>
        public void AssignMeshComponnetColor(List<MeshComponent> components)
        {
            int colorIdx = 0;
            foreach (MeshComponent comp in components)
            {
                comp.colorIdx = (colorIdx++)%colorMall.Length;
            }
        }
        #endregion

        #region draw methods

        /// <summary>
        /// glColor3ub ignores the colour's alpha. The width is set to 2 only for this segment and
        /// put back to 1 afterwards.
        /// </summary>
        private void DrawLine(Vector3d u, Vector3d v, System.Drawing.Color c)
        {
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(2.0f);
            Gl.glBegin(Gl.GL_LINES);
            {
                Gl.glVertex3d(u.x, u.y, u.z);
                Gl.glVertex3d(v.x, v.y, v.z);
            }
            Gl.glEnd();
            Gl.glLineWidth(1.0f);
        }

        /// <summary>
        /// First fills every polygon with depth testing and culling off. Then it outlines every
        /// edge with depth testing disabled, so the borders show even where the fill is hidden. On
        /// return, depth testing is still off and lighting is switched on, and callers that draw
        /// afterwards see that state.
        /// </summary>
        private void DrawProxy3D_Flat(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null) return;
            Gl.glDisable(Gl.GL_NORMALIZE);

            Gl.glDisable(Gl.GL_CULL_FACE);

            // draw filled shape
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glColor3ub(c.R, c.G, c.B);
            // Polygons are filled from last to first, each as its own GL_POLYGON, which assumes
            // convex faces.
            for (int i = cuboid.polygons.Count - 1; i >= 0; --i)
            {
                Gl.glBegin(Gl.GL_POLYGON);
                Polygon plg = cuboid.polygons[i];
                foreach (Point3 p in plg.points3)
                {
                    Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                }
                Gl.glEnd();
            }

            // draw border
            Gl.glEnable(Gl.GL_CULL_FACE);

            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);//启动线段的光滑模式
            
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(width);
            Gl.glBegin(Gl.GL_LINES);
            {
                foreach (Polygon plg in cuboid.polygons)
                {
                    // The modulo closes each loop: a 4-point polygon gives edges 0-1, 1-2, 2-3 and
                    // 3-0. Edges shared by two polygons are drawn twice.
                    for (int i = 0; i < plg.points3.Count; ++i)
                    {
                        Point3 p = plg.points3[i];
                        Point3 q = plg.points3[(i + 1) % plg.points3.Count];

                        Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                        Gl.glVertex3d(q.pos.x, q.pos.y, q.pos.z);
                    }
                }
            }
            Gl.glEnd();

            Gl.glLineWidth(1.0f);

            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Wireframe only. Lighting is turned off so that glColor sets the line colour directly,
        /// and it is turned back on at the end. Line smoothing stays enabled after return.
        /// </summary>
        private void DrawProxy3D(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null) return;
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);//启动线段的光滑模式
            Gl.glLineWidth(width);
            Gl.glBegin(Gl.GL_LINES);
            {
                foreach (Polygon plg in cuboid.polygons)
                {
                    for (int i = 0; i < plg.points3.Count; ++i)
                    {
                        Point3 p = plg.points3[i];
                        Point3 q = plg.points3[(i + 1) % plg.points3.Count];

                        Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                        Gl.glVertex3d(q.pos.x, q.pos.y, q.pos.z);
                    }
                }
            }
            Gl.glEnd();

            Gl.glLineWidth(1.0f);

            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws one polygon as a faint see-through fill with a thin grey border, on top of
        /// everything because depth testing is off. The border always uses width 1 and grey 92.
        /// Before returning it restores culling and depth testing, but it leaves blending on and
        /// lighting off.
        /// </summary>
        private void DrawPolygon_Transparent(Polygon plg, Color c, float width)
        {
            if (plg == null) return;
            Gl.glShadeModel(Gl.GL_FLAT);

            // draw filled shape
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_CULL_FACE);

            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);

            // FromArgb(40, c) keeps the RGB of c and sets alpha to 40 of 255, about 16% opacity
            // under the SRC_ALPHA blend set above.
            System.Drawing.Color c1 = Color.FromArgb(40, c);
            Gl.glColor4ub(c1.R, c1.G, c1.B, c1.A);
            Gl.glBegin(Gl.GL_POLYGON);
            foreach (Point3 p in plg.points3)
            {
                Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                
            }
            Gl.glEnd();

            // draw border

            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);
            Gl.glColor3ub(92, 92, 92);
            Gl.glLineWidth(1.0f);
            Gl.glBegin(Gl.GL_LINES);
            {
                for( int i=0; i<plg.points3.Count; ++i ){
                    Point3 p = plg.points3[i];
                    Point3 q = plg.points3[(i+1)%plg.points3.Count];

                    Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                    Gl.glVertex3d(q.pos.x, q.pos.y, q.pos.z);
                }
            }
            Gl.glEnd();

            Gl.glLineWidth(1.0f);

            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
        }

        /// <summary>
        /// Same style as DrawPolygon_Transparent, applied to every polygon of the proxy. This one
        /// also turns blending off before returning, while lighting stays off.
        /// </summary>
        private void DrawProxy_Transparent(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null) return;
            Gl.glShadeModel(Gl.GL_FLAT);

            // draw filled shape
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_CULL_FACE);
            
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);

            System.Drawing.Color c1 = Color.FromArgb(40, c);
            Gl.glColor4ub(c1.R, c1.G, c1.B, c1.A);
            // Every face is filled with depth testing off, so overlapping faces blend together and
            // their order changes the result.
            for (int i = cuboid.polygons.Count - 1; i >= 0; --i)
            {
                Gl.glBegin(Gl.GL_POLYGON);
                Polygon plg = cuboid.polygons[i];
                foreach (Point3 p in plg.points3)
                {
                    Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                    
                }
                Gl.glEnd();
            }

            // draw border
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);
            Gl.glColor3ub(92, 92, 92);
            Gl.glLineWidth(1.0f);
            Gl.glBegin(Gl.GL_LINES);
            {
                foreach (Polygon plg in cuboid.polygons)
                {
                    for (int i = 0; i < plg.points3.Count; ++i)
                    {
                        Point3 p = plg.points3[i];
                        Point3 q = plg.points3[(i + 1) % plg.points3.Count];

                        Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                        Gl.glVertex3d(q.pos.x, q.pos.y, q.pos.z);
                    }
                }
            }
            Gl.glEnd();

            Gl.glLineWidth(1.0f);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            Gl.glEnable(Gl.GL_CULL_FACE);

            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glDisable(Gl.GL_BLEND);

        }

        /// <summary>
        /// Fills a single face of the proxy at alpha 200: green when tag is 2, red for any other
        /// tag. polyIndex must be a valid index into cuboid.polygons, or the indexer throws.
        /// Lighting is left off on return.
        /// </summary>
        private void DrawProxy_Highlight(PolyProxy cuboid, int polyIndex, int tag)
        {
            if (cuboid == null) return;

            Color c = (tag == 2) ? Color.Green : Color.Red;
            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_CULL_FACE);

            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);

            System.Drawing.Color c1 = Color.FromArgb(200, c);
            Gl.glColor4ub(c1.R, c1.G, c1.B, c1.A);

            Gl.glBegin(Gl.GL_POLYGON);
            Polygon plg = cuboid.polygons[polyIndex];
            foreach (Point3 p in plg.points3)
            {
                Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);

            }
            Gl.glEnd();

            Gl.glEnable(Gl.GL_CULL_FACE);

            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glDisable(Gl.GL_BLEND);
        }

        #endregion

        #region select

        /// <summary>
        /// Selects components whose projected bounding-box corners fall inside the drag rectangle.
        /// A component counts as hit at its first corner that is inside the window, inside the
        /// rectangle and passes the depth check. Shift adds hits to the selection and Control
        /// removes them, with Shift checked first so Shift+Control adds. With no modifier the
        /// selection is replaced.
        /// </summary>
        private void SelectComponentsByRect()
        {
            if (meshComponents == null)
                return;
            
            // Min and Max normalise the rectangle, so a drag in any direction yields a positive
            // width and height.
            Vector2d min = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d delta = Vector2d.Max(mouseDownPosition, currMousePosition) - min;
            // Rectangle.Contains includes the left and top edges and excludes the right and
            // bottom. A click without a drag gives a zero-size rectangle that contains no point.
            Rectangle drawRect = new Rectangle((int)min.x, (int)min.y, 
                (int)delta.x, (int)delta.y);
            // Corners projected outside the window are skipped before the depth buffer is read at
            // their pixel.
            Rectangle windowRect = new Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector glProjector = this.glProjector;
            List<MeshComponent> components = meshComponents;

            // Stays false here, so the depth check always decides.
            bool with_alt_down = false;
            double depthTolerance = this.depthTolerance;

            if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                foreach (MeshComponent component in components)
                {
                    if (selectedMeshComponents.Contains(component))
                        continue;
                    foreach (Point3 p in component.boundingBox.points3)
                    {
                        Vector3d screenPoint = glProjector.Project(p.pos);
                        if (!windowRect.Contains((int)screenPoint.x, (int)screenPoint.y))
                        {
                            continue;
                        }

                        if (drawRect.Contains((int)screenPoint.x, (int)screenPoint.y)) 
                        {
                            // A corner passes when the stored depth at its pixel minus the
                            // corner's own projected depth is at least depthTolerance. The break
                            // stops at the first passing corner, so a component is added once.
                            if (with_alt_down || glProjector.GetDepthValue((int)screenPoint.x, (int)screenPoint.y) - screenPoint.z >= depthTolerance)
                            {
                                selectedMeshComponents.Add(component);
                                break;
                            }
                        }
                    }
                }
            }
            else if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                foreach (MeshComponent component in components)
                {
                    if (!selectedMeshComponents.Contains(component))
                        continue;
                    foreach (Point3 p in component.boundingBox.points3)
                    {
                        Vector3d screenPoint = glProjector.Project(p.pos);
                        if (!windowRect.Contains((int)screenPoint.x, (int)screenPoint.y))
                        {
                            continue;
                        }

                        if (drawRect.Contains((int)screenPoint.x, (int)screenPoint.y))
                        {
                            // Same corner and depth test as the add path, applied only to
                            // components that are already selected.
                            if (with_alt_down || glProjector.GetDepthValue((int)screenPoint.x, (int)screenPoint.y) - screenPoint.z >= depthTolerance)
                            {
                                selectedMeshComponents.Remove(component);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Plain drag: the old selection is cleared first, so only this rectangle's hits
                // remain.
                selectedMeshComponents.Clear();
                
                foreach (MeshComponent component in components)
                {
                    foreach (Point3 p in component.boundingBox.points3)
                    {
                        Vector3d screenPoint = glProjector.Project(p.pos);
                        if (!windowRect.Contains((int)screenPoint.x, (int)screenPoint.y))
                            continue;
                        if (drawRect.Contains((int)screenPoint.x, (int)screenPoint.y))
                        {
                            if (with_alt_down || glProjector.GetDepthValue((int)screenPoint.x, (int)screenPoint.y) - screenPoint.z >= depthTolerance)
                            {
                                selectedMeshComponents.Add(component);
                                break;
                            }
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Returns the component with the projected bounding-box corner nearest to mousepos in
        /// screen space, with no depth check. Corners 500 or more away are ignored, and a best
        /// distance above 200 returns null. For example, a nearest corner 150 away is chosen, and
        /// one 250 away gives null.
        /// </summary>
        private MeshComponent SelectComponentsByPoint(Vector2d mousepos)
        {
            if (meshComponents == null)
                return null;

            Rectangle windowRect = new Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector glProjector = this.glProjector;
            List<MeshComponent> components = meshComponents;

            double depthTolerance = this.depthTolerance;

            double dist = double.MaxValue;
            MeshComponent optComponent = null;
            foreach (MeshComponent component in components)
            {
                foreach (Point3 p in component.boundingBox.points3)
                {
                    Vector2d screenPoint = glProjector.Project(p.pos).XY();
                    double d = (screenPoint - mousepos).Length();
                    // Strict less-than keeps the first component found when two corners are
                    // equally near.
                    if (d < dist && d < 500)
                    {
                        optComponent = component;
                        dist = d;
                    }
                }
            }

            if (dist > 200)
                optComponent = null;

            return optComponent;
        }

        #endregion

        #region Transformation
        /// <summary>
        /// Finds the lowest vertex y, adds 0.5 and subtracts the result from every y. The lowest
        /// vertex therefore ends at y = -0.5: with a minimum of 2.0 the shift is 2.5. The same
        /// shift is applied to each component's vertex copy and box, so boxes stay aligned for
        /// selection. It does nothing when MeshRecord is null, requires MeshRecord.Mesh to be set,
        /// and does not repaint.
        /// </summary>
        public void MoveMesh2Ground()
        {
            if (this.MeshRecord != null)
            {
                Mesh mesh = this.MeshRecord.Mesh;
                double minCoord = double.MaxValue;
                int i = 0;
                int j=0;
                for (; i < mesh.VertexCount; ++i, j+=3)
                {
                    // VertexPos stores xyz triples, so j + 1 is the y of vertex i.
                    double y = mesh.VertexPos[j + 1];
                    if (y < minCoord)
                    {
                        minCoord = y;
                    }
                }

                minCoord += 0.5;

                i = 0;
                j = 0;
                for (; i < mesh.VertexCount; ++i, j += 3)
                {
                    mesh.VertexPos[j + 1] -= minCoord;
                }

                if (meshComponents != null)
                {
                    foreach (MeshComponent com in meshComponents)
                    {
                        i = 0;
                        j = 0;
                        // Components hold their own position arrays, so they must be shifted
                        // separately from the mesh.
                        for (; i < com.vertexCount; ++i, j += 3)
                        {
                            com.vertexPos[j + 1] -= minCoord;
                        }

                        // The box centre and the box corner points are moved as well.
                        com.boundingBox.center.pos.y -= minCoord;
                        foreach (Point3 p in com.boundingBox.points3)
                        {
                            p.pos.y -= minCoord;
                        }
                    }
                }
                
            }
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Writes four PostScript stroke commands that outline a square with corners at (100,100)
        /// and (600,600).
        /// </summary>
        private void DrawRect(System.IO.StreamWriter sw)
        {
            sw.WriteLine("100 100 moveto 100 600 lineto stroke ");
            sw.WriteLine("100 600 moveto 600 600 lineto stroke ");
            sw.WriteLine("600 600 moveto 600 100 lineto stroke ");
            sw.WriteLine("600 100 moveto 100 100 lineto stroke ");
        }

        /// <summary>
        /// Treats the polygon as a rectangle whose first three points are consecutive corners,
        /// giving edge vectors u and v with half-lengths r and s. The point's offset from the
        /// polygon centre, projected on both edge directions, must be strictly under those
        /// half-lengths. Any offset along the normal is ignored. Example: for a 2-by-4 rectangle, r
        /// = 1 and s = 2. An offset of (0.5, 1.5) is inside, and (1, 0) on the border is outside.
        /// The polygon needs at least three points.
        /// </summary>
        public static bool PointProjectionInPolygon(Vector3d p, Polygon plg)
        {
            Vector3d refPoint = plg.center.pos;
            Vector3d n = plg.normal;
            Vector3d u = plg.points3[1].pos - plg.points3[0].pos;
            Vector3d v = plg.points3[2].pos - plg.points3[1].pos;
            double r = u.Length()/2;
            double s = v.Length()/2;

            Vector3d v03d = p - refPoint;
            return Math.Abs(v03d.Dot(u.Normalize())) < r && Math.Abs(v03d.Dot(v.Normalize())) < s;
        }

        /// <summary>
        /// Takes the cross products of the vectors from p to each corner in turn. When p lies
        /// inside the triangle, all three cross products point the same way, so their pairwise dot
        /// products share a sign. The non-strict comparisons count points on an edge, and a p equal
        /// to a corner gives zero vectors and returns true.
        /// </summary>
        public static bool PointInTriangle(Vector3d p, Vector3d a, Vector3d b, Vector3d c)
        {
            Vector3d v0 = p - a;
            Vector3d v1 = p - b;
            Vector3d v2 = p - c;
            Vector3d d0 = v0.Cross(v1);
            Vector3d d1 = v1.Cross(v2);
            Vector3d d2 = v2.Cross(v0);
            double s0 = d0.Dot(d1);
            double s1 = d1.Dot(d2);
            double s2 = d2.Dot(d0);

            return (s0 <= 0 && s1 <= 0 && s2 <= 0) || (s0 >= 0 && s1 >= 0 && s2 >= 0);
        }
        #endregion

        #region Set/Change model

        /// <summary>
        /// Sets bottomPoint to the mesh's minimum corner and always places the grid on axis 1, the
        /// y axis. It needs meshRecord.Mesh to be non-null.
        /// </summary>
        private void AdjustGridOrientation()
        {
            if (meshRecord == null)
                return;

            bottomPoint = meshRecord.Mesh.MinCoord();
            Vector3d size = meshRecord.Mesh.MaxCoord() - bottomPoint;

            int whichAxis = 1;

            SetGridOrientation(whichAxis);
        }

        /// <summary>
        /// Computes three corners of a square of side 2 * gridWidth, centred on the origin, lying
        /// in the plane through bottomPoint perpendicular to the chosen axis. p0-p1 and p0-p2 are
        /// its two edges. Example: gridWidth 10 and bottom y -1 give p0 (-10,-1,10), p1 (10,-1,10)
        /// and p2 (-10,-1,-10). An axis other than 0, 1 or 2 leaves the points unchanged but still
        /// sets gridAxis.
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
        /// Appends the record to meshes and makes it current. ChangeCurrentModel only switches, so
        /// calling SetModel twice with one record lists it twice.
        /// </summary>
        public void SetModel(MeshRecord rec)
        {
            meshRecord = rec;
            meshes.Add(rec);
            AdjustGridOrientation();
            Refresh();
        }

        public void ChangeCurrentModel(MeshRecord rec)
        {
            meshRecord = rec;
            AdjustGridOrientation();            
            Refresh();
        }
        #endregion

        #region Draw grid

        /// <summary>
        /// Draws 17 lines in each direction, 16 cells of size 2 * gridWidth / 16; gridWidth 8 gives
        /// a spacing of 1. The first batch repeats edge p0-p1 stepped along the grid's remaining
        /// axis. The second repeats edge p0-p2 stepped along p1's direction. Lighting is restored
        /// afterwards and line smoothing is left on.
        /// </summary>
        private void DrawGroundGrid()
        {
            int gridNum = 16;
            double d1 = 2.0 * gridWidth / gridNum;
            double d2 = d1;

            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glColor3ub(192, 192, 192);
            Gl.glLineWidth(1.0f);
            Gl.glBegin(Gl.GL_LINES);
            {
                for (int i = 0; i <= gridNum; ++i)
                {
                    switch (gridAxis)
                    {
                        case 0:
                            Gl.glVertex3d(grid_p0.x, grid_p0.y, grid_p0.z - d2 * i);
                            Gl.glVertex3d(grid_p1.x, grid_p1.y, grid_p1.z - d2 * i);
                            break;
                        case 1:
                            Gl.glVertex3d(grid_p0.x, grid_p0.y, grid_p0.z - d2 * i);
                            Gl.glVertex3d(grid_p1.x, grid_p1.y, grid_p1.z - d2 * i);
                            break;
                        case 2:
                            Gl.glVertex3d(grid_p0.x, grid_p0.y - d2 * i, grid_p0.z);
                            Gl.glVertex3d(grid_p1.x, grid_p1.y - d2 * i, grid_p1.z);
                            break;
                    }
                }
            }
            Gl.glEnd();

            Gl.glBegin(Gl.GL_LINES);
            {
                for (int i = 0; i <= gridNum; ++i)
                {
                    switch (gridAxis)
                    {
                        case 0:
                            Gl.glVertex3d(grid_p0.x, grid_p0.y + d1 * i, grid_p0.z);
                            Gl.glVertex3d(grid_p2.x, grid_p2.y + d1 * i, grid_p2.z);
                            break;
                        case 1:
                            Gl.glVertex3d(grid_p0.x + d1 * i, grid_p0.y, grid_p0.z);
                            Gl.glVertex3d(grid_p2.x + d1 * i, grid_p2.y, grid_p2.z);
                            break;
                        case 2:
                            Gl.glVertex3d(grid_p0.x + d1 * i, grid_p0.y, grid_p0.z);
                            Gl.glVertex3d(grid_p2.x + d1 * i, grid_p2.y, grid_p2.z);
                            break;
                    }
                }
            }
            Gl.glEnd();

            Gl.glEnable(Gl.GL_LIGHTING);
        }
        #endregion

        #region Find transform

        /// <summary>
        /// Estimates, from paired source and target points, a scale S, a translation T and a
        /// combined transform Q. It branches on the pair count. With 0 pairs all three are
        /// identity, and with 1 pair only Q is set, to the translation between the two points. With
        /// 3 or more pairs the work passes to FindBestTransform2. tarpts must have at least as many
        /// points as srcpts.
        /// </summary>
        public void FindBestTransform(List<Vector3d> srcpts, List<Vector3d> tarpts,
            out Matrix4d S, out Matrix4d T, out Matrix4d Q)
        {
            T = S = Q = Matrix4d.IdentityMatrix();

            int setSize = srcpts.Count;
            if (setSize < 1)
            {
                Q = Matrix4d.IdentityMatrix();
                return;
            }
            else if (setSize == 1)
            {
                Q = Matrix4d.TranslationMatrix(tarpts[0] - srcpts[0]);
                return;
            }
            else if (setSize == 2)
            {
                // Two pairs: both segments' midpoints anchor the transform.
                Vector3d x0 = (srcpts[0] + srcpts[1]) / 2;
                Vector3d x1 = (tarpts[0] + tarpts[1]) / 2;

                Vector3d u0 = srcpts[1] - srcpts[0];
                Vector3d u1 = tarpts[1] - tarpts[0];
                // Flips u0 when it points away from u1, so the rotation below stays within 90
                // degrees and the scale is a length ratio.
                if (u0.Dot(u1) < 0)
                    u0 = new Vector3d() - u0;

                // The scale is the target length over the source length; a zero-length source
                // segment divides by zero.
                double scale = u1.Length() / u0.Length();
                S = Matrix4d.ScalingMatrix(1, 1, scale);
                
                Vector3d x = u0.Normalize();
                Vector3d y = new Vector3d(u0.y, -u0.x, 0).Normalize();
                // When u0 has no x or y part, the vector (u0.y, -u0.x, 0) is zero, so a fixed x
                // axis is used instead.
                if (u0.x == 0 && u0.y == 0)
                {
                    y = new Vector3d(1, 0, 0);
                }
                Vector3d z = x.Cross(y).Normalize();
                // x, the unit direction of u0, goes into the third slot of the basis. In the
                // example below u0 lies on z, the basis is the identity and S scales z.
                Matrix3d b2l = new Matrix3d(y, z, x);
                Matrix4d b2l4 = new Matrix4d(b2l);
                b2l4[3, 3] = 1;
                S = b2l4 * S * b2l4.Inverse();
                
                Matrix4d rot = Matrix4d.IdentityMatrix();
                Vector3d axis;
                double cosAngle = (u0.Normalize()).Dot(u1.Normalize());
                // cos(10 degrees) is about 0.985, so rotation is applied only when the directions
                // differ by more than 10 degrees.
                if (cosAngle < Math.Cos(10 * Math.PI / 180))
                {
                    axis = u0.Cross(u1).Normalize();
                    double angle = Math.Acos(cosAngle);
                    rot = Matrix4d.RotationMatrix(axis, angle);
                }
               
                T = Matrix4d.TranslationMatrix(x1 - x0);

                // Q moves the source midpoint to the origin, scales, rotates and moves to the
                // target midpoint. Example: source (0,0,0),(0,0,2) and target (1,0,0),(1,0,4) give
                // a scale of 2 and no rotation. Q maps (0,0,0) via (0,0,-1) and (0,0,-2) to
                // (1,0,0).
                Q = Matrix4d.TranslationMatrix(x1) * rot * S * Matrix4d.TranslationMatrix(new Vector3d() - x0);
            }
            else
            {
                FindBestTransform2(srcpts, tarpts, out S, out T, out Q);
            }
            
        }

        /// <summary>
        /// Handles three or more pairs. It takes both point sets' centroids and bounding extents,
        /// builds the rotation from the first two pairs alone (as in the two-pair case) and returns
        /// Q as a move between centroids. S is reset to identity, so Q carries only rotation and
        /// translation. It needs at least two points in each list and at least as many targets as
        /// sources.
        /// </summary>
        public void FindBestTransform2(List<Vector3d> srcpts, List<Vector3d> tarpts,
            out Matrix4d S, out Matrix4d T, out Matrix4d Q)
        {
            

            int n = srcpts.Count;
            Vector3d center = new Vector3d();
            Vector3d contactP = new Vector3d();
            Vector3d maxP = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            Vector3d maxT = new Vector3d(double.MinValue, double.MinValue, double.MinValue);
            Vector3d minP = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            Vector3d minT = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);
            foreach (Vector3d pt in srcpts)
            {
                center += pt;
                maxP = Vector3d.Max(maxP, pt);
                minP = Vector3d.Min(minP, pt);
            }

            foreach (Vector3d pt in tarpts)
            {
                contactP += pt;
                maxT = Vector3d.Max(maxT, pt);
                minT = Vector3d.Min(minT, pt);
            }

            // The centroids: T moves the source centroid onto the target centroid.
            center /= srcpts.Count;
            contactP /= tarpts.Count;

            Vector3d translation = contactP - center;
            T = Matrix4d.TranslationMatrix(translation);

            int setSize = srcpts.Count;
            double scaleX = 0.0;
            double scaleY = 0.0;
            double scaleZ = 0.0;
            // Averages per-point ratios of offsets from the centroids on each axis. A point
            // sharing the centroid's coordinate on an axis divides by zero there.
            for (int i = 0; i < n; i++)
            {
                Vector3d u = srcpts[i] - center;
                Vector3d v = tarpts[i] - contactP;
                scaleX += v.x / u.x;
                scaleY += v.y / u.y;
                scaleZ += v.z / u.z;
            }

            scaleX /= setSize;
            scaleY /= setSize;
            scaleZ /= setSize;

            // A NaN or infinite average falls back to a scale of 1.
            if (double.IsNaN(scaleX) || double.IsInfinity(scaleX))
                scaleX = 1;

            if (double.IsNaN(scaleY) || double.IsInfinity(scaleY))
                scaleY = 1;

            if (double.IsNaN(scaleZ) || double.IsInfinity(scaleZ))
                scaleZ = 1;

            // Ratios of bounding extents per axis: a source box 2 wide in x and a target 4 wide
            // give scaleX 2.
            Vector3d u1 = maxP - minP;
            Vector3d v2 = maxT - minT;
            scaleX = v2.x/ u1.x;
            scaleY = v2.y / u1.y;
            scaleZ = v2.z / u1.z;
            Vector3d scales = new Vector3d(scaleX, scaleY, scaleZ);
            // A NaN here comes from empty point sets. It is reported by
            // throwing instead of returning a broken matrix.
            if (double.IsNaN(translation.x))
                throw new Exception();

            S = Matrix4d.IdentityMatrix();

            Vector3d u0 = srcpts[1] - srcpts[0];
            u1 = tarpts[1] - tarpts[0];

            Matrix4d rot = Matrix4d.IdentityMatrix();
            Vector3d axis;
            double cosAngle = (u0.Normalize()).Dot(u1.Normalize());
            // Same 10-degree threshold as the two-pair case.
            if (cosAngle < Math.Cos(10 * Math.PI / 180))
            {
                axis = u0.Cross(u1).Normalize();
                double angle = Math.Acos(cosAngle);
                rot = Matrix4d.RotationMatrix(axis, angle);
            }

            T = Matrix4d.TranslationMatrix(contactP - center);

            // Q moves the source centroid to the origin, applies the rotation and moves the result
            // to the target centroid.
            Q = Matrix4d.TranslationMatrix(contactP) * rot * S * Matrix4d.TranslationMatrix(new Vector3d() - center);
            
        }

        
        #endregion

        /// <summary>
        /// Builds a mesh from the current record's mesh for each component that has none;
        /// components that already hold a mesh keep it.
        /// </summary>
        public void GetComponentMeshes()
        {
            if (meshComponents == null)
                return;

            foreach (MeshComponent com in meshComponents){
                if (com.mesh == null)
                    com.CreateMesh(meshRecord.Mesh);
            }
        }
    }
}
