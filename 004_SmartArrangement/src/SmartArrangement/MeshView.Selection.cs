/*
 * Splits a loaded mesh into per-cluster components, draws proxies and polygons in immediate-mode
 * OpenGL, and turns mouse input into selections of contacts, mesh components, graph nodes and body
 * nodes. Picking methods build a rectangle from mouseDownPosition and currMousePosition, call
 * ObtainGLProjector, project 3D points to screen space through glProjector, and test them against
 * the rectangle and the window. Results go into shared selection state (selectedContact,
 * selectedMeshComponents, selectedPANodes, selectedPANode, selectedBodyNode) that other methods
 * such as AssignContactByRect and SplitPANodeByRect later read. The remaining methods move the
 * mesh to the ground, build the component graph and its edges, clear per-node search state in the
 * static spatialgraphs, and write combined cuboid meshes to OBJ files.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows;
using MyGeometry;
using System.Collections.Generic;
using System.Linq;

namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        // FUNCTIONS
        // transform from the segmentation index to meshcomponents we need.
        public void DecomposeBySeg()
        {
            // Needs per-face cluster labels and a loaded mesh; if either is null, meshComponents
            // keeps its previous value.
            if (faceClusterIndex == null || meshRecord.Mesh == null)
            {
                return;   
            }

            Mesh mesh = meshRecord.Mesh;

            // The largest label, not the number of distinct labels, sets the array size, so labels
            // must be non-negative. For example, labels {0,2,2} give three clusters, and the one
            // for label 1 is empty.
            int clusterCount = 0;
            foreach (int i in faceClusterIndex)
            {
                if (clusterCount < i)
                {
                    clusterCount = i;
                }
            }

            // One face list for each label from 0 through clusterCount, all created up front so
            // the grouping loop can add to any label directly.
            List<int>[] faceClusters = new List<int>[clusterCount + 1];
            for (int i = 0; i < clusterCount + 1; i++) { faceClusters[i] = new List<int>();}
            // Face f goes under its own label, so face numbers inside each list rise in ascending
            // order.
            for (int f = 0; f < faceClusterIndex.Length; f++)
            {
                faceClusters[faceClusterIndex[f]].Add(f);
            }

            double[] vert = mesh.VertexPos;
            int[] ind = mesh.FaceIndex;
            List<MeshComponent> comps = new List<MeshComponent>();

            // Every label produces a component, including labels with no faces, so component
            // positions in comps match label values.
            foreach (List<int> cluster in faceClusters)
            {
                // Holds original face numbers from the full mesh, not indices remapped to the
                // cluster's own vertices.
                List<int> indexList = new List<int>();
                // The set drops vertices shared by several faces. newvert and the ToList call
                // below both enumerate this same unmodified set, which pairs each global vertex id
                // with its three coordinates.
                Set<int> verticesInCluster = new Set<int>();
                List<double> newvert = new List<double>();

                // compute vertices that have to be added in this cluster 
                // (and the position in the index array)
                foreach (int face in cluster)
                {
                    indexList.Add(face);

                    // Faces are triangles stored as three consecutive vertex indices; for example,
                    // face 5 reads ind[15], ind[16] and ind[17].
                    int indstart = face * 3;
                    int indx = ind[indstart];
                    int indy = ind[indstart + 1];
                    int indz = ind[indstart + 2];
                    verticesInCluster.Add(indx);
                    verticesInCluster.Add(indy);
                    verticesInCluster.Add(indz);
                }
                foreach (int v in verticesInCluster)
                {
                    // Vertex v keeps its x, y, z at v*3, v*3+1 and v*3+2 in the flat position
                    // array.
                    newvert.Add(vert[v * 3]);
                    newvert.Add(vert[v * 3 + 1]);
                    newvert.Add(vert[v * 3 + 2]);
                }
                MeshComponent subMesh =
                    new MeshComponent(verticesInCluster.ToList(),
                                      newvert, indexList);
                // The full mesh is passed in alongside the face list. The bounding box is computed
                // afterwards, and the rectangle and point pickers below test its corner points.
                subMesh.CreateMesh(mesh);
                subMesh.FindBoundingBox();
                comps.Add(subMesh);
            }
            // Indices and colors come from list order, and each component's group indices are
            // initialized before the list is published to meshComponents.
            AssignMeshComponnetIndex(comps);
            AssignMeshComponnetColor(comps);
            foreach (MeshComponent cp in comps) { cp.InitComponentGroupIndices(); }
            this.meshComponents = comps;
        }

        /// <summary>
        /// Draws a single segment at width 2 and then sets the line width back to 1 so later lines
        /// are not thickened.
        /// </summary>
        void DrawLine(Vector3d u, Vector3d v, Color c)
        {
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(2.0f);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex3d(u.x, u.y, u.z);
            Gl.glVertex3d(v.x, v.y, v.z);
            Gl.glEnd();
            Gl.glLineWidth(1.0f);
        }

        /// <summary>
        /// First fills every polygon with culling off and depth testing on, so faces show from both
        /// sides. Then it outlines every edge with depth testing off so edges draw over the fill.
        /// It exits with culling, normalization and lighting enabled and depth testing disabled.
        /// </summary>
        void DrawProxy3D_Flat(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null) { return; }

            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glColor3ub(c.R, c.G, c.B);

            // Polygons are filled in reverse list order, each as its own GL_POLYGON, so every face
            // must be planar and convex to render correctly.
            for (int i = cuboid.polygons.Count - 1; i >= 0; i--) 
            {
                Gl.glBegin(Gl.GL_POLYGON);
                Polygon current_plg = cuboid.polygons[i];
                foreach (MyGeometry.Point3 pts in current_plg.points3)
                {
                    Gl.glVertex3d(pts.pos.x, pts.pos.y, pts.pos.z);
                }
                Gl.glEnd();
            }

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(width);
            Gl.glBegin(Gl.GL_LINES);
            foreach (MyGeometry.Polygon plg in cuboid.polygons)
            {
                // The modulo closes each outline loop; a four-point polygon yields edges 0-1, 1-2,
                // 2-3 and 3-0.
                for (int i = 0; i < plg.points3.Count; i++)
                {
                    Point3 s3 = plg.points3[i];
                    Point3 e3 = plg.points3[(i + 1) % plg.points3.Count];
                    Gl.glVertex3d(s3.pos.x, s3.pos.y, s3.pos.z);
                    Gl.glVertex3d(e3.pos.x, e3.pos.y, e3.pos.z);
                }
            }
            Gl.glEnd();
            Gl.glLineWidth(1.0f);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Wireframe only. Lighting is turned off so glColor3ub sets the line color directly, and
        /// it is enabled again afterwards whatever its earlier state was. Line smoothing is left
        /// enabled.
        /// </summary>
        void DrawProxy3D(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null)
            {
                return;
            }

            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(width);
            Gl.glBegin(Gl.GL_LINES);
            foreach (Polygon plg in cuboid.polygons)
            {
                for (int i = 0; i < plg.points3.Count; i++)
                {
                    Point3 s3 = plg.points3[i];
                    Point3 e3 = plg.points3[(i + 1) % plg.points3.Count];
                    Gl.glVertex3d(s3.pos.x, s3.pos.y, s3.pos.z);
                    Gl.glVertex3d(e3.pos.x, e3.pos.y, e3.pos.z);
                }
            }
            Gl.glEnd();
            Gl.glLineWidth(1.0f);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Fills the polygon with a faint translucent version of the color and outlines it in dark
        /// grey. Depth testing and culling are off during drawing, so the fill shows through
        /// geometry and from either side. Afterwards culling and depth testing are on again, while
        /// blending stays enabled and lighting stays disabled.
        /// </summary>
        void DrawPolygon_Transparent(Polygon plg, Color c, float width)
        {
            if (plg == null) { return; }

            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            // Keeps the RGB of c with alpha 40 of 255, roughly 16% opacity under the SRC_ALPHA,
            // ONE_MINUS_SRC_ALPHA blend set above.
            Color c4 = Color.FromArgb(40, c);
            Gl.glColor4ub(c4.R, c4.G, c4.B, c4.A);
            Gl.glBegin(Gl.GL_POLYGON);
            foreach (Point3 p in plg.points3)
            {
                Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
            }
            Gl.glEnd();
            {
                Gl.glEnable(Gl.GL_LINE_SMOOTH);
                Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);

                Gl.glColor3ub(92, 92, 92);
                Gl.glLineWidth(1.0f);
                Gl.glBegin(Gl.GL_LINES);
                {
                    for (int i = 0; i < plg.points3.Count; i++)
                    {
                        Point3 pnt = plg.points3[i];
                        Point3 nextpnt = plg.points3[(i + 1) % plg.points3.Count];

                        Gl.glVertex3d(pnt.pos.x, pnt.pos.y, pnt.pos.z);
                        Gl.glVertex3d(nextpnt.pos.x, nextpnt.pos.y, nextpnt.pos.z);
                    }
                }
                Gl.glEnd();
                Gl.glLineWidth(1.0f);
                Gl.glDisable(Gl.GL_LINE_SMOOTH);
                Gl.glEnable(Gl.GL_CULL_FACE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }

        /// <summary>
        /// Same translucent fill and grey outline as DrawPolygon_Transparent, applied to every
        /// polygon of the proxy, with the same GL state left behind.
        /// </summary>
        void DrawProxy_Transparent(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null)
            {
                return;
            }

            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Color c4 = Color.FromArgb(40, c);
            Gl.glColor4ub(c4.R, c4.G, c4.B, c4.A);
            for (int i = cuboid.polygons.Count - 1; i >= 0; i--)
            {
                Gl.glBegin(Gl.GL_POLYGON);
                Polygon current_plg = cuboid.polygons[i];
                foreach (MyGeometry.Point3 pts in current_plg.points3)
                {
                    Gl.glVertex3d(pts.pos.x, pts.pos.y, pts.pos.z);
                }
                Gl.glEnd();
            }
            {
                Gl.glEnable(Gl.GL_LINE_SMOOTH);
                Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);

                Gl.glColor3ub(92, 92, 92);
                Gl.glLineWidth(1.0f);
                Gl.glBegin(Gl.GL_LINES);
                {
                    foreach(Polygon plg in cuboid.polygons)
                    {
                        for (int i = 0; i < plg.points3.Count; i++)
                        {
                            Point3 pnt = plg.points3[i];
                            Point3 nextpnt = plg.points3[(i + 1) % plg.points3.Count];

                            Gl.glVertex3d(pnt.pos.x, pnt.pos.y, pnt.pos.z);
                            Gl.glVertex3d(nextpnt.pos.x, nextpnt.pos.y, nextpnt.pos.z);
                        }
                    }
                }
                Gl.glEnd();
                Gl.glLineWidth(1.0f);
                Gl.glDisable(Gl.GL_LINE_SMOOTH);
                Gl.glEnable(Gl.GL_CULL_FACE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
            }
        }

        // SELECTION
        private void SelectContactByRect()
        {
            // Without a current graph or its contact list, nothing changes, including the
            // component selection.
            if (currgraph == null || currgraph.contacts == null)
            {
                return;
            }

            // Min and Max make the rectangle valid for a drag in any direction; for example, down
            // at (100,50) and current at (40,80) give corner (40,50) and size (60,30).
            Vector2d p = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d s = Vector2d.Max(mouseDownPosition, currMousePosition) - p;
            Rectangle mousePickRect = new Rectangle((int)p.x, (int)p.y, (int)s.x, (int)s.y);

            // Points that project outside the control are skipped before the rectangle test, which
            // also keeps any depth lookup within the window.
            Rectangle window = new Rectangle(0, 0, this.Width, this.Height);
            // Every picking method here calls ObtainGLProjector before it copies glProjector and
            // projects points.
            ObtainGLProjector();

            OpenGLProjector mvp = glProjector;

            selectedContact = null;
            // Because ignoreDepth is true, the depth clause short-circuits: GetDepthValue is never
            // called, and hidden points can be picked.
            bool ignoreDepth = true;
            double depthT = depthTolerance;
            // The first contact in list order that falls inside the rectangle wins, not the
            // nearest one; any earlier selection is dropped first.
            foreach (var contact in currgraph.contacts)
            {
                Vector3d c3 = mvp.Project(contact.pos);
                if (window.Contains((int)c3.x, (int)c3.y))
                {
                    bool added = mousePickRect.Contains((int)c3.x, (int)c3.y);
                    added &= ignoreDepth || mvp.GetDepthValue((int)c3.x, (int)c3.y) - c3.z >= depthT;

                    if (added)
                    {
                        selectedContact = contact;
                        break;
                    }
                }
            }
            // The component selection is replaced by the picked contact's connecting components,
            // or left empty when no contact was hit.
            selectedMeshComponents.Clear();
            if (selectedContact != null)
                selectedMeshComponents.AddRange(selectedContact.conntectingComponents);
        }

        /// <summary>
        /// Moves the selected contact to the mean of the vertices from its connecting components
        /// that project inside the drag rectangle. For example, picked vertices (0,0,0) and (2,0,0)
        /// put it at (1,0,0). If no vertex is inside, the position stays the same, but the contact
        /// is deselected either way.
        /// </summary>
        private void AssignContactByRect()
        {
            if (selectedContact == null)
            {
                return;
            }
            Vector2d p = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d s = Vector2d.Max(mouseDownPosition, currMousePosition) - p;
            Rectangle mousePickRect = new Rectangle((int)p.x, (int)p.y, (int)s.x, (int)s.y);
            Rectangle window = new Rectangle(0, 0, this.Width, this.Height);
            ObtainGLProjector();
            OpenGLProjector mvp = glProjector;
            bool ignoreDepth = true;
            double depthT = depthTolerance;
            Vector3d pos = new Vector3d();
            int posCount = 0;
            foreach (var mc in selectedContact.conntectingComponents)
            {
                for (int i = 0; i < mc.mesh.VertexCount; i++)
                {
                    // Reads vertex i from the flat position array starting at offset i*3.
                    Vector3d v3 = new Vector3d(mc.mesh.VertexPos, i * 3);
                    Vector3d c3 = mvp.Project(v3);
                    if (window.Contains((int)c3.x, (int)c3.y))
                    {
                        bool added = mousePickRect.Contains((int)c3.x, (int)c3.y);
                        added &= ignoreDepth || mvp.GetDepthValue((int)c3.x, (int)c3.y) - c3.z >= depthT;
                        if (added)
                        {
                            pos += v3;
                            posCount++;
                        }
                    }
                }
            }
            if (posCount > 0)
            {
                selectedContact.pos = pos / posCount;
            }
            selectedContact = null;
        }

        /// <summary>
        /// A component is picked when any corner of its bounding box projects into the rectangle.
        /// Shift adds to the selection, Control removes from it, and no modifier replaces it. Shift
        /// is tested first, so Shift+Control adds. Without mesh components, the same logic runs on
        /// component-graph nodes instead.
        /// </summary>
        private void SelectComponentsByRect()
        {
            if (meshComponents == null)
            {
                SelectCuboidComponentsByRect();
                return;
            }
            Vector2d p = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d s = Vector2d.Max(mouseDownPosition, currMousePosition) - p;
            Rectangle mousePickRect = new Rectangle((int)p.x, (int)p.y,
                (int)s.x, (int)s.y);
            Rectangle window = new Rectangle(0, 0, this.Width, this.Height);
            ObtainGLProjector();

            OpenGLProjector mvp = glProjector;

            List<MeshComponent> components = meshComponents;

            bool ignoreDepth = true;
            double depthT = depthTolerance;
            if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                // appenging selecting

                foreach (MeshComponent ec in components)
                {
                    // Already-selected components are skipped, so appending never adds a
                    // duplicate.
                    if (selectedMeshComponents.Contains(ec))
                    {
                        continue;
                    }

                    foreach (Point3 pnt in ec.boundingBox.points3)
                    {
                        Vector3d v3 = mvp.Project(pnt.pos);
                        if (window.Contains((int)v3.x, (int)v3.y))
                        {
                            bool added = mousePickRect.Contains((int)v3.x, (int)v3.y);
                            added &= ignoreDepth ||
                                mvp.GetDepthValue((int)v3.x, (int)v3.y) - v3.z >= depthT;
                            if (added)
                            {
                                selectedMeshComponents.Add(ec);
                                // One corner inside the rectangle is enough, so the remaining
                                // corners are not tested.
                                break;
                            }
                        }
                    }
                }
            }
            else if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                // deselecting
                foreach (MeshComponent ec in components)
                {
                    // Only components already selected can be removed.
                    if (!selectedMeshComponents.Contains(ec))
                    {
                        continue;
                    }
                    foreach (Point3 pnt in ec.boundingBox.points3)
                    {
                        Vector3d v3 = mvp.Project(pnt.pos);
                        if (window.Contains((int)v3.x, (int)v3.y))
                        {
                            bool added = mousePickRect.Contains((int)v3.x, (int)v3.y);
                            added &= ignoreDepth ||
                                mvp.GetDepthValue((int)v3.x, (int)v3.y) - v3.z >= depthT;
                            if (added)
                            {
                                selectedMeshComponents.Remove(ec);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // rebuilding
                selectedMeshComponents.Clear();
                // The selection was cleared above, so it ends up holding exactly the components
                // hit by this rectangle.
                foreach (MeshComponent ec in components)
                {
                    foreach (Point3 pnt in ec.boundingBox.points3)
                    {
                        Vector3d v3 = mvp.Project(pnt.pos);
                        if (window.Contains((int)v3.x, (int)v3.y))
                        {
                            bool added = mousePickRect.Contains((int)v3.x, (int)v3.y);
                            added &= ignoreDepth ||
                                mvp.GetDepthValue((int)v3.x, (int)v3.y) - v3.z >= depthT;
                            if (added)
                            {
                                selectedMeshComponents.Add(ec);
                                break;
                            }
                        }
                    }
                }
            }
        }

        // select single components if we have graph
        private void SelectCuboidComponentsByRect()
        {
            // Mirrors SelectComponentsByRect for the nodes of currentComponentGraph and stores the
            // result in selectedPANodes. The same rules apply: Shift appends, Control removes, and
            // no modifier rebuilds the selection.
            if (currentComponentGraph == null)
            {
                return;
            }

            Vector2d p = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d s = Vector2d.Max(mouseDownPosition, currMousePosition) - p;
            Rectangle mousePickRect = new Rectangle((int)p.x, (int)p.y,
                (int)s.x, (int)s.y);
            Rectangle window = new Rectangle(0, 0, this.Width, this.Height);
            ObtainGLProjector();
            OpenGLProjector mvp = glProjector;

            bool ignoreDepth = true;
            double depthT = depthTolerance;
            if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                // appenging selecting
                foreach (ComponentGraphNode ec in currentComponentGraph.nodes)
                {
                    if (selectedPANodes.Contains(ec))
                    {
                        continue;
                    }

                    foreach (Point3 pnt in ec.boundingBox.points3)
                    {
                        Vector3d v3 = mvp.Project(pnt.pos);
                        if (window.Contains((int)v3.x, (int)v3.y))
                        {
                            bool added = mousePickRect.Contains((int)v3.x, (int)v3.y);
                            added &= ignoreDepth ||
                                mvp.GetDepthValue((int)v3.x, (int)v3.y) - v3.z >= depthT;
                            if (added)
                            {
                                selectedPANodes.Add(ec);
                                break;
                            }
                        }
                    }
                }
            }
            else if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                // deselecting
                foreach (ComponentGraphNode ec in currentComponentGraph.nodes)
                {
                    if (!selectedPANodes.Contains(ec))
                    {
                        continue;
                    }
                    foreach (Point3 pnt in ec.boundingBox.points3)
                    {
                        Vector3d v3 = mvp.Project(pnt.pos);
                        if (window.Contains((int)v3.x, (int)v3.y))
                        {
                            bool added = mousePickRect.Contains((int)v3.x, (int)v3.y);
                            added &= ignoreDepth ||
                                mvp.GetDepthValue((int)v3.x, (int)v3.y) - v3.z >= depthT;
                            if (added)
                            {
                                selectedPANodes.Remove(ec);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // rebuilding
                selectedPANodes.Clear();
                foreach (ComponentGraphNode ec in currentComponentGraph.nodes)
                {
                    foreach (Point3 pnt in ec.boundingBox.points3)
                    {
                        Vector3d v3 = mvp.Project(pnt.pos);
                        if (window.Contains((int)v3.x, (int)v3.y))
                        {
                            bool added = mousePickRect.Contains((int)v3.x, (int)v3.y);
                            added &= ignoreDepth ||
                                mvp.GetDepthValue((int)v3.x, (int)v3.y) - v3.z >= depthT;
                            if (added)
                            {
                                selectedPANodes.Add(ec);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the first human-body node in list order whose projected position lies inside the
        /// rectangle. The previous selection is cleared first, so a miss leaves no node selected.
        /// </summary>
        private void SelectBodyNodeByRect()
        {
            if (humanbody == null)
            {
                return;
            }

            Vector2d p = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d s = Vector2d.Max(mouseDownPosition, currMousePosition) - p;
            Rectangle mousePickRect = new Rectangle((int)p.x, (int)p.y, (int)s.x, (int)s.y);

            Rectangle window = new Rectangle(0, 0, this.Width, this.Height);
            ObtainGLProjector();

            OpenGLProjector mvp = glProjector;

            bool ignoreDepth = true;
            double depthT = depthTolerance;

            selectedBodyNode = null;
            foreach (var node in humanbody.nodes)
            {
                Vector3d c3 = mvp.Project(node.pos);
                if (window.Contains((int)c3.x, (int)c3.y))
                {
                    bool added = mousePickRect.Contains((int)c3.x, (int)c3.y);
                    added &= ignoreDepth || mvp.GetDepthValue((int)c3.x, (int)c3.y) - c3.z >= depthT;

                    if (added)
                    {
                        selectedBodyNode = node;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the body node whose projection is closest to the cursor, within 200 pixels. For
        /// example, distances 150 and 250 pick the first node, and if both are over 200, nothing is
        /// selected.
        /// </summary>
        private void SelectBodyNodeByPoint()
        {
            if (humanbody == null)
            {
                return;
            }

            ObtainGLProjector();

            OpenGLProjector mvp = glProjector;

            selectedBodyNode = null;
            {
                double minD = double.MaxValue;
                foreach (var node in humanbody.nodes)
                {
                    Vector3d c3 = mvp.Project(node.pos);
                    // ToVector2d drops the depth coordinate, so distance is measured in screen
                    // pixels only.
                    double newD = (c3.ToVector2d() - currMousePosition).Length();
                    if (minD > newD && newD < 200.0f)
                    {
                        selectedBodyNode = node; minD = newD;
                    }
                }
            }
        }

        // SELECTION OF PA variations
        private void SelectPANode(Vector2d mousepos)
        {
            // Searches the arrangement at gindex, which must be a valid index into
            // finalConsistentArrangements. The node owning the bounding-box corner nearest to
            // mousepos, within 300 pixels, becomes selectedPANode. If no corner is that close, the
            // selection becomes null.
            if (finalConsistentArrangements == null) { return; }
            PA arrangement4opt = finalConsistentArrangements[this.gindex];
            ObtainGLProjector();

            OpenGLProjector mvp = glProjector;
            double minD = double.MaxValue;
            ComponentGraphNode temp = null;
            foreach (var v in arrangement4opt.nodes)
            {
                foreach (Point3 pnt in v.boundingBox.points3)
                {
                    Vector3d v3 = mvp.Project(pnt.pos);
                    Vector2d v2 = v3.XY();
                    double d = (v2 - mousepos).Length();
                    if (d < minD && d < 300)
                    {
                        temp = v;
                        minD = d;
                    }
                }
            }
            selectedPANode = temp;
        }

        /// <summary>
        /// Splits the selected arrangement node's single child into two nodes: pieces of its cuboid
        /// mesh that fall in the drag rectangle go to one node, and the rest go to the other.
        /// </summary>
        private void SplitPANodeByRect()
        {
            if (selectedPANode == null) { return; }
            // More than one kid is rejected, so only nodes with a single kid reach the split.
            if (selectedPANode.kids.Count > 1) 
            {
                Program.OutputText("can not split -- multiple nodes", true);
                return; 
            }
            ComponentGraphNode childNode = selectedPANode.kids[0];
            if (childNode.cuboidMeshComponent == null) 
            {
                Program.OutputText("can not split -- the node has no cuboidComponent", true);
                return; 
            }

            Mesh mesh = childNode.cuboidMeshComponent.mesh;

            Vector2d p = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d s = Vector2d.Max(mouseDownPosition, currMousePosition) - p;
            Rectangle mousePickRect = new Rectangle((int)p.x, (int)p.y, (int)s.x, (int)s.y);
            Rectangle window = new Rectangle(0, 0, this.Width, this.Height);
            ObtainGLProjector();

            OpenGLProjector mvp = glProjector;

            // The child's mesh is broken into separate pieces here; each piece's bounding box is
            // then tested against the rectangle.
            List<MeshComponent> components = DividMeshIntoCompnents(mesh);
            bool ignoreDepth = true;
            double depthT = depthTolerance;
            {
                // selectedMeshComponents is reused as scratch space, so any earlier component
                // selection is lost.
                selectedMeshComponents.Clear();
                foreach (MeshComponent ec in components)
                {
                    foreach (Point3 pnt in ec.boundingBox.points3)
                    {
                        Vector3d v3 = mvp.Project(pnt.pos);
                        if (window.Contains((int)v3.x, (int)v3.y))
                        {
                            bool added = mousePickRect.Contains((int)v3.x, (int)v3.y);
                            added &= ignoreDepth ||
                                mvp.GetDepthValue((int)v3.x, (int)v3.y) - v3.z >= depthT;
                            if (added)
                            {
                                selectedMeshComponents.Add(ec);
                                break;
                            }
                        }
                    }
                }
            }
            // If nothing was picked, the arrangement and selectedPANode stay as they were.
            if (selectedMeshComponents.Count > 0)
            {
                foreach(MeshComponent mc in selectedMeshComponents)
                {
                    // After removal, components holds only the unpicked pieces; each group is
                    // merged into one component for its new node.
                    components.Remove(mc);
                }
                MeshComponent mc0 = MergeComponents(components);
                MeshComponent mc1 = MergeComponents(selectedMeshComponents);
                // Both new nodes reuse the child's index and take its color and cluster id; their
                // position, scale and bounding box come from the merged pieces.
                ComponentGraphNode node0 = new ComponentGraphNode(childNode.index);
                ComponentGraphNode node1 = new ComponentGraphNode(childNode.index);
                node0.pos = mc0.boundingBox.center.pos;
                node0.scale = mc0.boundingBox.scale;
                node0.name = mc0.name;
                node0.colorIndex = childNode.colorIndex;
                node0.color = childNode.color;
                node0.clusterId = childNode.clusterId;

                node1.pos = mc1.boundingBox.center.pos;
                node1.scale = mc1.boundingBox.scale;
                node1.name = mc1.name;
                node1.colorIndex = childNode.colorIndex;
                node1.color = childNode.color;
                node1.clusterId = childNode.clusterId;
                
                mc0.node = node0;
                mc1.node = node1;

                node0.boundingBox = mc0.boundingBox;
                node1.boundingBox = mc1.boundingBox;
                // The two new nodes replace the selected node in the arrangement at gindex, and
                // the selection is cleared.
                PA arrangement4opt = finalConsistentArrangements[this.gindex];
                arrangement4opt.nodes.Add(node0);
                arrangement4opt.nodes.Add(node1);
                arrangement4opt.nodes.Remove(this.selectedPANode);
                selectedPANode = null;
                fixselection = false;
            }
        }

        /// <summary>
        /// Returns the component whose bounding-box corner is nearest to mousepos. The effective
        /// cutoff is 200 pixels: a nearest corner at 350 passes the 500 test but is then rejected.
        /// Returns null when no components exist.
        /// </summary>
        private MeshComponent SelectComponentsByPoint(Vector2d mousepos)
        {
            if (meshComponents == null)
            {
                return null;
            }

            Rectangle window = new Rectangle(0, 0, this.Width, this.Height);
            ObtainGLProjector();

            OpenGLProjector mvp = glProjector;

            List<MeshComponent> components = meshComponents;

            double minD = double.MaxValue;
            MeshComponent temp = null;
            {
                foreach (MeshComponent ec in components)
                {
                    foreach (Point3 pnt in ec.boundingBox.points3)
                    {
                        Vector3d v3 = mvp.Project(pnt.pos);
                        Vector2d v2 = v3.XY();
                        double d = (v2 - mousepos).Length();
                        if (d < minD && d < 500)
                        {
                            temp = ec;
                            minD = d;
                        }
                    }
                }
                if (minD > 200.0) { temp = null; }
            }
            return temp;
        }

        // TRANSFORM
        public void LocateMesh2Ground()
        {
            // Treats y (offset v+1) as the vertical axis. The lowest vertex ends at y = -0.5; for
            // example, a lowest y of 2.0 makes the shift 2.5.
            if (this.MeshRecord == null) { return; }

            Mesh mesh = this.MeshRecord.Mesh;
            double minz = double.MaxValue;
            for (int i = 0, v = 0; i < mesh.VertexCount; i++, v += 3)
            {
                double curz = mesh.VertexPos[v + 1];
                if (curz < minz) { minz = curz; }
            }
            minz += 0.5;
            for (int i = 0, v = 0; i < mesh.VertexCount; i++, v += 3)
            {
                mesh.VertexPos[v + 1] -= minz;
            }

            // Components, their bounding boxes and graph nodes are shifted by the same offset, so
            // they stay aligned with the mesh.
            if (meshComponents != null)
            {
                foreach (var mc in meshComponents)
                {
                    for (int i = 0, v = 0; i < mc.vertexCount; i++, v += 3)
                    {
                        // Each component holds its own vertex array, so it is shifted separately
                        // from the mesh.
                        mc.vertexPos[v + 1] -= minz;
                    }
                    // The box center and its corner points are moved too, because picking projects
                    // those corners.
                    mc.boundingBox.center.pos.y -= minz;
                    foreach (Point3 p in mc.boundingBox.points3)
                        p.pos.y -= minz;
                }
            }
            if (componentGraph != null)
            {
                for (int i = 0; i < componentGraph.nodes.Count; i++)
                {
                    // Only node positions move here.
                    componentGraph.nodes[i].pos.y -= minz;
                }
            }
        }

        // display
        public void ShowGraph()
        {
            // Toggles display of the graph at gindex: calling again with the same gindex hides it,
            // and choosing a different graph replaces the current one.
            if (this.currGraphs2Process == null) { return; }
            ComponentGraph cp = this.currGraphs2Process[this.gindex];
            if (currgraph != cp)
            {currgraph = cp;}
            else  {currgraph = null; }
        }

        public void ShowOriginalGraph()
        {
            if (this.currGraphs2Process == null) { return; }
            // Same toggle for the original graph stored on the graph at gindex; it also replaces
            // whichever graph is currently shown.
            ComponentGraph cp = this.currGraphs2Process[this.gindex].originalGraph;
            if (currgraph != cp)
            { currgraph = cp; }
            else { currgraph = null; }
        }

        /// <summary>
        /// Numbers components 0 to n-1 in list order; CreateComponentGraph numbers its nodes in the
        /// same order.
        /// </summary>
        public void AssignMeshComponnetIndex(List<MeshComponent> components)
        {
            int index = 0;
            foreach (MeshComponent mc in components)
            {
                mc.componentIndex = index++;
            }
        }

        public void AssignMeshComponnetColor(List<MeshComponent> components)
        {
            int index = 0;
            foreach (MeshComponent mc in components)
            {
                // Colors cycle through colorMall; with 10 entries, the component at position 11
                // gets color 1.
                mc.colorIdx = index++ % MeshView.colorMall.Length;
            }
        }

        // create a component graph of a surface mesh
        public void CreateComponentGraph()
        {
            // Replaces any existing graph and needs meshRecord and meshComponents to be set. The
            // graph keeps the mesh's file name with its extension; node files drop the last four
            // characters and add a counter. For example, a mesh file named chair.obj gives
            // chair.obj for the graph and chair_0.obj, chair_1.obj and so on for the nodes, all
            // under the components folder.
            componentGraph = new ComponentGraph();

            string filename = meshRecord.Filename;
            int begIndex = filename.LastIndexOf('\\');
            string tempname = filename.Substring(begIndex + 1, filename.Length - begIndex - 1);
            componentGraph.meshfile = ".\\data\\components\\" + tempname;
            filename = filename.Substring(begIndex + 1, filename.Length - begIndex - 5);
            filename = ".\\data\\components\\" + filename;
            int nameIndex = 0;
            int nodeIndex = 0;
            // Node i is built from meshComponents[i], so node indices follow list order and each
            // component is linked back to its node.
            foreach (MeshComponent mc in meshComponents)
            {
                string meshname = filename + "_" + (nameIndex++) + ".obj";
                ComponentGraphNode node = new ComponentGraphNode(nodeIndex++);
                node.pos = mc.boundingBox.center.pos;
                node.scale = mc.boundingBox.scale;
                node.meshfile = meshname;
                node.name = mc.name;
                node.colorIndex = mc.colorIdx;
                mc.node = node;
                componentGraph.nodes.Add(node);
            }
        }

        // adding edge to component graph
        public void AddComponentEdge(int s, int t, ComponentEdgeType type)
        {
            // Self-loops are ignored, s and t index componentGraph.nodes, and the graph is created
            // on first use. An existing edge is not checked for, so repeating a call adds another
            // edge.
            if (s == t) { return; }
            if (componentGraph == null)
            {
                CreateComponentGraph();
            }
            ComponentGraphNode snode = componentGraph.nodes[s];
            ComponentGraphNode tnode = componentGraph.nodes[t];
            // For Underneath, the edge is marked directional and an opposite Upon edge is added,
            // with each node holding its outgoing edge. Any other type stores one shared edge
            // object in both nodes' lists.
            ComponentGraphEdge edge = new ComponentGraphEdge(snode, tnode, false);
            ComponentGraphEdge edge1 = null;
            edge.type = type;

            snode.edges.Add(edge);
            if (type == ComponentEdgeType.Underneath)
            {
                edge.directional = true;

                edge1 = new ComponentGraphEdge(tnode, snode, true);
                edge1.type = ComponentEdgeType.Upon;
                tnode.edges.Add(edge1);
            }
            else
            {
                tnode.edges.Add(edge);
            }
            componentGraph.edges.Add(edge);
            if (edge1 != null)
            {
                componentGraph.edges.Add(edge1);
            }
        }

        // cleaning up the graphs
        public void ResetNodes()
        {
            // Clears the per-node search state (tag, replacement, cuboid component, compatible
            // nodes, parent) for every node in every static spatial graph.
            foreach (var graph in MeshView.spatialgraphs)
            {
                foreach (var node in graph.nodes)
                {
                    node.tag = false;
                    node.replace = null;
                    node.cuboidMeshComponent = null;
                    node.compatibleNodes.Clear();
                    node.parent = null;
                }
            }
        }
        // after greedy search
        public void ResetNodesParent()
        {
            // Clears only parent links, leaving the other node state as it is.
            foreach (var graph in MeshView.spatialgraphs)
            {
                foreach (var node in graph.nodes)
                {
                    node.parent = null;
                }
            }
        }

        // after MCMC search
        public void ResetNodesSlots()
        {
            // Resets every contact slot on every node, leaving the other node fields unchanged.
            foreach (var graph in MeshView.spatialgraphs)
            {
                foreach (var node in graph.nodes)
                {
                    foreach (var slot in node.contactSlots)
                    {
                        slot.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates all component meshes into one mesh and writes it as a new OBJ file. A null
        /// list writes nothing and still returns true; false is returned only when the NaN check
        /// below fails.
        /// </summary>
        public bool SaveCuboidComponents2Mesh(List<CuboidMeshComponent> mesh, string targetMeshFile)
        {
            if (mesh != null)
            {
                List<double> vertices = new List<double>();
                List<int> indices = new List<int>();

                // Face indices are offset by the number of vertices already added; if the first
                // mesh has 8 vertices, index 0 of the second becomes 8.
                int vstart = 0;
                foreach (var v in mesh)
                {
                    vertices.AddRange(v.mesh.VertexPos);
                    foreach (var ind in v.mesh.FaceIndex)
                    {
                        indices.Add(ind + vstart);
                    }
                    vstart += v.mesh.VertexCount;
                }

                // Checks only every hundredth coordinate (0, 100, 200, ...) for NaN before
                // building the mesh.
                for (int i = 0; i < vertices.Count; i += 100)
                {
                    if (double.IsNaN(vertices[i])) 
                    {
                        Program.OutputText("invalid mesh", true);
                        return false;
                    }
                }

                Mesh tm = new Mesh(vertices, indices);

                // The output name comes from the first component's node file: the part from its
                // last backslash through its last underscore, placed under a fixed output folder.
                // For example, a node file named chair_3.obj yields chair_ followed by a counter
                // and the target name.
                string fn = mesh[0].node.meshfile;
                int last_ = fn.LastIndexOf('_');
                int last_1 = fn.LastIndexOf('\\');
                fn = "D:\\Model_Mehses\\man_made\\res" + fn.Substring(last_1, last_ - last_1 + 1);
                int c = 0;
                string new_fn = "";
                // The counter starts at 0 and rises until the file name is unused, so existing
                // results are never overwritten.
                do
                { 
                    new_fn = fn + (c++) +"_res_"+targetMeshFile+".obj"; 
                }while (System.IO.File.Exists(new_fn));
                System.IO.StreamWriter sw = new System.IO.StreamWriter(new_fn);
                tm.Write(sw);
                sw.Close();
                Program.OutputText("saved file to " + new_fn, true);
            }
            return true;
        }
    }
}
