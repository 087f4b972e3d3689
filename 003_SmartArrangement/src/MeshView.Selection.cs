/*
 * Splits a loaded triangle mesh into per-segment components, draws proxies and polygons with
 * immediate-mode OpenGL, and turns mouse rectangles or clicks into selections of contacts,
 * components and arrangement nodes. Picking always goes through glProjector: each method calls
 * ObtainGLProjector, projects candidate 3D points such as bounding-box corners, polygon centers or
 * vertices to screen pixels, then tests them against the drag rectangle or measures pixel distance
 * to the mouse. The methods share the view's state: mouseDownPosition and currMousePosition, the
 * selection lists, meshComponents, componentGraph, currgraph and gindex. DecomposeBySeg fills
 * meshComponents, which the component-based picking and CreateComponentGraph read; graph helpers
 * then add edges, reset node state and write merged results to disk.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Tao.Platform.Windows;
using Tao.OpenGl;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MyGeometry;

namespace SmartArrangement
{
    public partial class MeshView  : SimpleOpenGlControl
    {
        /// <summary>
        /// Groups faces by the cluster id stored per face in faceClusterIndex and builds one
        /// MeshComponent per id from 0 to the largest id. Ids act as array indices, so ids that
        /// never occur still get a component with no faces. Example: ids {0,2,2} give three groups
        /// [0], [] and [1,2], so three components are created.
        /// </summary>
        public void DecomposeBySeg()
        {
            // Both the per-face cluster ids and the mesh are needed; without either,
            // meshComponents keeps its previous value.
            if (faceClusterIndex == null || meshRecord.Mesh == null) return;
            
            Mesh mesh = meshRecord.Mesh;
            //obtain mesh data for raw & segmented mesh
            int numSegs = 0;
            // Finds the largest cluster id, which sets how many face lists are needed. With no
            // faces numSegs stays 0 and one empty list is made.
            foreach (int c in faceClusterIndex)
            {
                int cidx = (int)c;
                if (numSegs < cidx)
                {
                    numSegs = cidx;
                }
            }

            //init faceindices for each segment
            List<int>[] segFaceIndices = new List<int>[numSegs + 1];
            for(int i = 0;i < numSegs + 1;i ++)
            {
                segFaceIndices[i] = new List<int>();
            }

            int faceIdx = 0;
            // faceIdx counts in step with the enumeration, so position k in faceClusterIndex is
            // taken as face k of the mesh.
            foreach (int c in faceClusterIndex)
            {
                int cidx = (int)c;
                segFaceIndices[cidx].Add(faceIdx);

                faceIdx++;
            }

            //assign faces to each segment and create mesh components
            double[] vertpos = mesh.VertexPos;
            int[] findices = mesh.FaceIndex;

            List<MeshComponent> components = new List<MeshComponent>();
            // Each segment collects its faces, the distinct vertices those faces use, and the xyz
            // positions of those vertices.
            foreach (List<int> f in segFaceIndices)
            {
                List<int> selectedFaceIndices = new List<int>();
                HashSet<int> selectedVerticesIndices = new HashSet<int>();
                List<double> selectedVertices = new List<double>();
                
                foreach (int fidx in f)
                {
                    selectedFaceIndices.Add(fidx);
                    // FaceIndex stores three vertex indices per triangle, so face fidx starts at
                    // 3*fidx.
                    int j = fidx * 3;
                    int idx0 = findices[j];
                    int idx1 = findices[j + 1];
                    int idx2 = findices[j + 2];

                    //store vertex indices
                    selectedVerticesIndices.Add(idx0);
                    // The HashSet keeps a vertex shared by several faces only once.
                    selectedVerticesIndices.Add(idx1);
                    selectedVerticesIndices.Add(idx2);
                }

                //generate selected vertices
                foreach (int i in selectedVerticesIndices)
                {
                    // Positions are appended in the set's enumeration order; ToList below
                    // enumerates the same unchanged set, so entry k of the index list matches the
                    // kth xyz triple here.
                    int vidx = (int)i;
                    selectedVertices.Add(vertpos[vidx * 3]);
                    selectedVertices.Add(vertpos[vidx * 3 + 1]);
                    selectedVertices.Add(vertpos[vidx * 3 + 2]);
                }
                
                // The component receives global vertex and face indices; CreateMesh is given the
                // whole mesh, and the bounding box must exist before points are sampled on it.
                MeshComponent mc = new MeshComponent(selectedVerticesIndices.ToList(), selectedVertices, selectedFaceIndices);
                mc.CreateMesh(mesh);
                mc.FindBoundingBox();
                // Box sampling is done only when modelType is 0.
                if (modelType == 0) mc.SamplePointsOnBbox();
                components.Add(mc);
            }

            // Index and color are assigned after every component exists, so they follow list
            // order; meshComponents is replaced only at the end.
            AssignMeshComponnetIndex(components);
            AssignMeshComponnetColor(components);
            meshComponents = components;
        }

        #region Visualization        
        /// <summary>
        /// Draws one colored segment at width 2 and restores the line width to 1 so later drawing
        /// is not thickened.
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

        //remove according face first
        private void DrawProxy3D_Flat(PolyProxy cuboid, Color c, float width)
        {
            // A null proxy draws nothing and leaves GL state untouched.
            if (cuboid == null) return;
            
            // Fill pass: culling is off so faces of either winding show, and depth testing is on
            // so nearer faces hide farther ones.
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glColor3ub(c.R, c.G, c.B);
            // Polygons are sent in reverse list order, so the first polygon in the list is drawn
            // last.
            for (int pidx = cuboid.polygons.Count - 1; pidx >= 0; pidx--)
            {
                //last polygon first
                Gl.glBegin(Gl.GL_POLYGON);
                Polygon plg = cuboid.polygons[pidx];
                foreach (Point3 p in plg.points3)
                {
                    Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                }
                Gl.glEnd();
            }

            // Depth testing is turned off before the border pass, so edges show even where the
            // filled faces would hide them.
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glEnable(Gl.GL_NORMALIZE);

            //draw border
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(width);
            Gl.glBegin(Gl.GL_LINES);
            foreach (Polygon plg in cuboid.polygons)
            {
                // The modulo closes each outline: for four points the segments are 0-1, 1-2, 2-3
                // and 3-0.
                for (int i = 0; i < plg.points3.Count; i++)
                {
                    Point3 p = plg.points3[i];
                    Point3 q = plg.points3[(i + 1) % plg.points3.Count];
                    Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                    Gl.glVertex3d(q.pos.x, q.pos.y, q.pos.z);
                }
            }
            Gl.glEnd();
            Gl.glLineWidth(1);
            // Lighting is left enabled when this method returns.
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Wireframe only: every polygon edge is drawn as a line at the given width with lighting
        /// off, and lighting is turned back on afterward.
        /// </summary>
        private void DrawProxy3D(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null) return;
            
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glLineWidth(width);
            Gl.glBegin(Gl.GL_LINES);
            foreach (Polygon plg in cuboid.polygons)
            {
                for (int i = 0; i < plg.points3.Count; i++)
                {
                    Point3 p = plg.points3[i];
                    Point3 q = plg.points3[(i + 1) % plg.points3.Count];
                    Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                    Gl.glVertex3d(q.pos.x, q.pos.y, q.pos.z);
                }
            }
            Gl.glEnd();
            Gl.glLineWidth(1);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws one polygon as a faint fill with a thin grey outline, for overlays that should not
        /// hide what is behind them.
        /// </summary>
        private void DrawPolygon_Transparent(Polygon plg, Color c, float width)
        {
            if (plg == null) return;

            //polygon with color
            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            // Standard alpha blending; with alpha 40 of 255 the fill covers roughly 16 percent and
            // the background shows through.
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_CULL_FACE);
            // Depth testing is off so the translucent fill neither hides nor is hidden by other
            // geometry.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Color cc = Color.FromArgb(40, c.R, c.G, c.B);
            Gl.glColor4ub(cc.R, cc.G, cc.B, cc.A);
            Gl.glBegin(Gl.GL_POLYGON);
            foreach (Point3 p in plg.points3)
            {
                Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
            }
            Gl.glEnd();

            //draw outline
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH, Gl.GL_NICEST);
            // The outline uses a fixed grey at width 1, not the polygon color or the width
            // argument.
            Gl.glColor3ub(92, 92, 92);
            Gl.glLineWidth(1);
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i < plg.points3.Count; i++)
            {
                Point3 p = plg.points3[i];
                Point3 q = plg.points3[(i + 1) % plg.points3.Count];
                Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                Gl.glVertex3d(q.pos.x, q.pos.y, q.pos.z);
            }
            Gl.glEnd();

            // Culling and depth testing are restored; blending stays enabled and lighting stays
            // disabled after return.
            Gl.glLineWidth(1);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
        }

        //transparent polygon mesh representation
        private void DrawProxy_Transparent(PolyProxy cuboid, Color c, float width)
        {
            if (cuboid == null) return;

            //polygon with color
            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Color cc = Color.FromArgb(40, c.R, c.G, c.B);
            Gl.glColor4ub(cc.R, cc.G, cc.B, cc.A);
            for (int pidx = cuboid.polygons.Count - 1; pidx >= 0; pidx--)
            {
                //last polygon first
                Gl.glBegin(Gl.GL_POLYGON);
                Polygon plg = cuboid.polygons[pidx];
                foreach (Point3 p in plg.points3)
                {
                    Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                }
                Gl.glEnd();
            }

            
            
            //draw outline
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH, Gl.GL_NICEST);
            Gl.glColor3ub(92, 92, 92);
            Gl.glLineWidth(1);
            Gl.glBegin(Gl.GL_LINES);
            foreach (Polygon plg in cuboid.polygons)
            {
                for (int i = 0; i < plg.points3.Count; i++)
                {
                    Point3 p = plg.points3[i];
                    Point3 q = plg.points3[(i + 1) % plg.points3.Count];
                    Gl.glVertex3d(p.pos.x, p.pos.y, p.pos.z);
                    Gl.glVertex3d(q.pos.x, q.pos.y, q.pos.z);
                }
            }
            Gl.glEnd();

            Gl.glLineWidth(1);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            // Contact points are drawn last, after depth testing has been re-enabled.
            DrawPoints(contactPnts, Color.DarkBlue);
        }
        #endregion

        #region Selection

        /// <summary>
        /// Picks the first contact whose projected position lies inside the drag rectangle, then
        /// replaces the component selection with that contact's connecting components.
        /// </summary>
        private void SelectContactByRect()
        {
            if (currgraph == null || currgraph.contacts == null) return;

            //use the rectangle to cut points on screen
            Vector2d pMin = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d pMax = Vector2d.Max(mouseDownPosition, currMousePosition);
            Vector2d dp = pMax - pMin;
            Rectangle r = new Rectangle((int)pMin.x, (int)pMin.y, (int)dp.x, (int)dp.y);
            Rectangle screenr = new Rectangle(0, 0, Width, Height);

            // Refreshes glProjector from the current GL matrices, so projections match what is on
            // screen now.
            ObtainGLProjector();
            OpenGLProjector projector = glProjector;

            this.selectedContact = null;
            // With ignoreDepth true the depth term short-circuits and hidden contacts can be
            // picked too.
            bool ignoreDepth = true;
            double tol = depthTolerance;
            foreach (Contact c in currgraph.contacts)
            {
                Vector3d pScreen = projector.Project(c.pos);
                // Points that project off the viewport are skipped before the rectangle test.
                if (!screenr.Contains((int)pScreen.x, (int)pScreen.y)) continue;

                bool within = r.Contains((int)pScreen.x, (int)pScreen.y);
                // When depth is not ignored, a point passes only if the depth buffer value at its
                // pixel minus its projected depth is at least tol.
                within = within && (ignoreDepth || projector.GetDepthValue((int)pScreen.x, (int)pScreen.y) - pScreen.z >= tol);
                if (within)
                {
                    this.selectedContact = c;
                    // Only one contact is taken, the first in list order, even if several fall
                    // inside the rectangle.
                    break;
                }
            }

            // The component selection is cleared even when no contact is hit.
            selectedMeshComponents.Clear();
            if (selectedContact != null)
            {
                selectedMeshComponents.AddRange(this.selectedContact.conntectingComponents);
            }
        }

        /// <summary>
        /// Moves the selected contact to the average position of the connecting components'
        /// vertices that project inside the drag rectangle. Example: hits at (0,0,0) and (2,0,0)
        /// put the contact at (1,0,0).
        /// </summary>
        private void AssignContactByRect()
        {
            if (selectedContact == null) return;

            //use the rectangle to cut points on screen
            Vector2d pMin = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d pMax = Vector2d.Max(mouseDownPosition, currMousePosition);
            Vector2d dp = pMax - pMin;
            Rectangle r = new Rectangle((int)pMin.x, (int)pMin.y, (int)dp.x, (int)dp.y);
            Rectangle screenr = new Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector projector = glProjector;

            bool ignoreDepth = true;
            double tol = depthTolerance;
            Vector3d newPos = new Vector3d();
            int cnt = 0;
            foreach (MeshComponent c in selectedContact.conntectingComponents)
            {
                // VertexPos is a flat xyz array, so vertex vidx starts at 3*vidx.
                for (int vidx = 0; vidx < c.mesh.VertexCount; vidx++)
                {
                    Vector3d v = new Vector3d(c.mesh.VertexPos, vidx * 3);
                    Vector3d pScreen = projector.Project(v);
                    if (!screenr.Contains((int)pScreen.x, (int)pScreen.y)) continue;

                    bool within = r.Contains((int)pScreen.x, (int)pScreen.y);
                    within = within && (ignoreDepth || projector.GetDepthValue((int)pScreen.x, (int)pScreen.y) - pScreen.z >= tol);
                    if (within)
                    {
                        newPos += v;
                        cnt++;
                    }
                }
            }

            // With no vertex inside the rectangle the position is unchanged.
            if (cnt > 0)
            {
                selectedContact.pos = newPos / (double)cnt;
            }
            // The selection is dropped in either case, so the next assignment needs a contact
            // picked again.
            selectedContact = null;
        }

        /// <summary>
        /// Splits the single graph node under the selected arrangement node into two nodes, one
        /// built from the sub-components caught by the drag rectangle and one from the rest, and
        /// swaps them into the current arrangement.
        /// </summary>
        private void SplitPANodeByRect()
        {
            if (this.selectedPANode == null) return;
            // Only a node wrapping exactly one graph node can be split; a message is shown
            // otherwise.
            if (selectedPANode.kids.Count > 1)
            {
                Program.OutputText("can not split -- multiple nodes", true);
                return;
            }

            ComponentGraphNode gnode = selectedPANode.kids[0];
            // The split works on the cuboid mesh of that graph node, so a node without one is
            // rejected.
            if (gnode.cuboidMeshComponent == null)
            {
                Program.OutputText("can not split -- the node has no cuboidComponent", true);
                return;
            }

            Mesh mesh = gnode.cuboidMeshComponent.mesh;

            //use the rectangle to cut points on screen
            Vector2d pMin = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d pMax = Vector2d.Max(mouseDownPosition, currMousePosition);
            Vector2d dp = pMax - pMin;
            Rectangle r = new Rectangle((int)pMin.x, (int)pMin.y, (int)dp.x, (int)dp.y);
            Rectangle screenr = new Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector projector = glProjector;
            // The cuboid mesh is divided into components by DividMeshIntoCompnents; each one is
            // then tested by its bounding-box corners.
            List<MeshComponent> components = DividMeshIntoCompnents(mesh);

            bool ignoreDepth = true;
            double tol = depthTolerance;
            selectedMeshComponents.Clear();
            
            // A component is selected as soon as any one of its box corners passes; the break
            // stops testing its remaining corners.
            foreach (MeshComponent c in components)
            {
                foreach (Point3 p in c.boundingBox.points3)
                {
                    Vector3d pScreen = projector.Project(p.pos);
                    if (!screenr.Contains((int)pScreen.x, (int)pScreen.y)) continue;

                    bool within = r.Contains((int)pScreen.x, (int)pScreen.y);
                    within = within && (ignoreDepth || projector.GetDepthValue((int)pScreen.x, (int)pScreen.y) - pScreen.z >= tol);
                    if (within)
                    {
                        selectedMeshComponents.Add(c);
                        break;
                    }
                }
            }

            // Nothing changes unless at least one component was caught.
            if (selectedMeshComponents.Count > 0)
            {
                foreach (MeshComponent c in selectedMeshComponents)
                {
                    // After removal, components holds only the unselected parts, so cm1 is the
                    // remainder and cm2 the selection.
                    components.Remove(c);
                }
                MeshComponent cm1 = MergeComponents(components);
                MeshComponent cm2 = MergeComponents(selectedMeshComponents);

                //create new nodes
                ComponentGraphNode newg1 = new ComponentGraphNode(gnode.index);
                ComponentGraphNode newg2 = new ComponentGraphNode(gnode.index);

                newg1.pos = cm1.boundingBox.center.pos;
                newg1.scale = cm1.boundingBox.scale;
                newg1.name = cm1.name;
                newg1.colorIndex = gnode.colorIndex;
                newg1.color = gnode.color;
                newg1.clusterId = gnode.clusterId;

                newg2.pos = cm2.boundingBox.center.pos;
                newg2.scale = cm2.boundingBox.scale;
                newg2.name = cm2.name;
                newg2.colorIndex = gnode.colorIndex;
                newg2.color = gnode.color;
                newg2.clusterId = gnode.clusterId;

                cm1.node = newg1;
                cm2.node = newg2;

                newg1.boundingBox = cm1.boundingBox;
                newg2.boundingBox = cm2.boundingBox;

                //direct modification
                PA pa = finalConsistentArrangements[gindex];
                pa.nodes.Add(newg1);
                pa.nodes.Add(newg2);
                pa.nodes.Remove(selectedPANode);

                // Clearing the selection and fixselection leaves no reference to the removed node.
                selectedPANode = null;
                fixselection = false;
            }
        }

        /// <summary>
        /// Rectangle selection of mesh components: Shift adds hits, Ctrl removes hits from the
        /// current selection, and no modifier replaces the selection with the hits. Without mesh
        /// components it falls back to selecting graph nodes.
        /// </summary>
        private void SelectComponentsByRect()
        {
            if (this.meshComponents == null)  
            {
                SelectCuboidComponentsByRect();
                return;
            }

            //use the rectangle to cut points on screen
            Vector2d pMin = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d pMax = Vector2d.Max(mouseDownPosition, currMousePosition);
            Vector2d dp = pMax - pMin;
            Rectangle r = new Rectangle((int)pMin.x, (int)pMin.y, (int)dp.x, (int)dp.y);
            Rectangle screenr = new Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector projector = glProjector;

            List<MeshComponent> components = this.meshComponents;

            // Here depth is checked, so a box corner hidden behind drawn geometry does not count.
            bool ignoreDepth = false;
            double tol = depthTolerance;
            // Shift is tested first, so holding Shift and Ctrl together adds.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                foreach (MeshComponent pc in components)
                {
                    MeshComponent c = pc;
                    // Components already selected are skipped so none is added twice.
                    if (selectedMeshComponents.Contains(c)) continue;

                    foreach (Point3 p in c.boundingBox.points3)
                    {
                        Vector3d pScreen = projector.Project(p.pos);
                        if (!screenr.Contains((int)pScreen.x, (int)pScreen.y)) continue;

                        bool within = r.Contains((int)pScreen.x, (int)pScreen.y);
                        within = within && (ignoreDepth || projector.GetDepthValue((int)pScreen.x, (int)pScreen.y) - pScreen.z >= tol);
                        if (within)
                        {
                            selectedMeshComponents.Add(c);
                            break;
                        }
                    }
                }
            }
            else if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                foreach (MeshComponent pc in components)
                {
                    MeshComponent c = pc;
                    // Only already-selected components are tested for removal.
                    if (!selectedMeshComponents.Contains(c)) continue;

                    foreach (Point3 p in c.boundingBox.points3)
                    {
                        Vector3d pScreen = projector.Project(p.pos);
                        if (!screenr.Contains((int)pScreen.x, (int)pScreen.y)) continue;

                        bool within = r.Contains((int)pScreen.x, (int)pScreen.y);
                        within = within && (ignoreDepth || projector.GetDepthValue((int)pScreen.x, (int)pScreen.y) - pScreen.z >= tol);
                        if (within)
                        {
                            selectedMeshComponents.Remove(c);
                            break;
                        }
                    }
                }
            }
            else
            {
                this.selectedMeshComponents.Clear();
                foreach (MeshComponent c in components)
                {
                    foreach (Point3 p in c.boundingBox.points3)
                    {
                        Vector3d pScreen = projector.Project(p.pos);
                        if (!screenr.Contains((int)pScreen.x, (int)pScreen.y)) continue;

                        bool within = r.Contains((int)pScreen.x, (int)pScreen.y);
                        within = within && (ignoreDepth || projector.GetDepthValue((int)pScreen.x, (int)pScreen.y) - pScreen.z >= tol);
                        if (within)
                        {
                            this.selectedMeshComponents.Add(c);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same add, remove and replace scheme as SelectComponentsByRect, applied to nodes of
        /// currentComponentGraph and stored in selectedPANodes. Depth is ignored here.
        /// </summary>
        private void SelectCuboidComponentsByRect()
        {
            if (currentComponentGraph == null) return;

            //use the rectangle to cut points on screen
            Vector2d pMin = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d pMax = Vector2d.Max(mouseDownPosition, currMousePosition);
            Vector2d dp = pMax - pMin;
            Rectangle r = new Rectangle((int)pMin.x, (int)pMin.y, (int)dp.x, (int)dp.y);
            Rectangle screenr = new Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector projector = glProjector;

            bool ignoreDepth = true;
            double tol = depthTolerance;
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                foreach (ComponentGraphNode c in currentComponentGraph.nodes)
                {
                    if (selectedPANodes.Contains(c)) continue;

                    foreach (Point3 p in c.boundingBox.points3)
                    {
                        Vector3d pScreen = projector.Project(p.pos);
                        if (!screenr.Contains((int)pScreen.x, (int)pScreen.y)) continue;

                        bool within = r.Contains((int)pScreen.x, (int)pScreen.y);
                        within = within && (ignoreDepth || projector.GetDepthValue((int)pScreen.x, (int)pScreen.y) - pScreen.z >= tol);
                        if (within)
                        {
                            selectedPANodes.Add(c);
                            break;
                        }
                    }
                }
            }
            else if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                foreach (ComponentGraphNode c in currentComponentGraph.nodes)
                {
                    if (!selectedPANodes.Contains(c)) continue;

                    foreach (Point3 p in c.boundingBox.points3)
                    {
                        Vector3d pScreen = projector.Project(p.pos);
                        if (!screenr.Contains((int)pScreen.x, (int)pScreen.y)) continue;

                        bool within = r.Contains((int)pScreen.x, (int)pScreen.y);
                        within = within && (ignoreDepth || projector.GetDepthValue((int)pScreen.x, (int)pScreen.y) - pScreen.z >= tol);
                        if (within)
                        {
                            selectedPANodes.Remove(c);
                            break;
                        }
                    }
                }
            }
            else
            {
                this.selectedPANodes.Clear();
                foreach (ComponentGraphNode c in currentComponentGraph.nodes)
                {
                    foreach (Point3 p in c.boundingBox.points3)
                    {
                        Vector3d pScreen = projector.Project(p.pos);
                        if (!screenr.Contains((int)pScreen.x, (int)pScreen.y)) continue;

                        bool within = r.Contains((int)pScreen.x, (int)pScreen.y);
                        within = within && (ignoreDepth || projector.GetDepthValue((int)pScreen.x, (int)pScreen.y) - pScreen.z >= tol);
                        if (within)
                        {
                            this.selectedPANodes.Add(c);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the node of arrangement gindex whose nearest bounding-box corner is closest to
        /// the mouse on screen, provided that corner is under 300 pixels away; otherwise
        /// selectedPANode becomes null.
        /// </summary>
        private void SelectPANode(Vector2d mousepos)
        {
            if (finalConsistentArrangements == null) return;
            PA visPA = finalConsistentArrangements[gindex];

            ObtainGLProjector();
            OpenGLProjector projector = glProjector;
            List<MeshComponent> components = this.meshComponents;

            double tol = depthTolerance;
            double minDist = Double.MaxValue;

            ComponentGraphNode minNode = null;
            
            foreach (ComponentGraphNode n in visPA.nodes)
            {
                foreach (Point3 p in n.boundingBox.points3)
                {
                    // XY drops the projected depth, so distance is measured in screen pixels only.
                    Vector2d pScreen = projector.Project(p.pos).XY();
                    double d = (pScreen - mousepos).Length();
                    if (d < minDist && d < 300)
                    {
                        minNode = n;
                        minDist = d;
                    }
                }
            }

            this.selectedPANode = minNode;
        }

        /// <summary>
        /// Returns the component whose nearest bounding-box corner is closest on screen to the
        /// mouse, or null if none is within 200 pixels.
        /// </summary>
        private MeshComponent SelectComponentsByPoint(Vector2d mousepos)
        {
            if (this.meshComponents == null) return null;

            ObtainGLProjector();
            OpenGLProjector projector = glProjector;
            List<MeshComponent> components = this.meshComponents;

            double tol = depthTolerance;
            double minDist = Double.MaxValue;
            MeshComponent minMC = null;
            foreach (MeshComponent c in components)
            {
                foreach (Point3 p in c.boundingBox.points3)
                {
                    Vector2d pScreen = projector.Project(p.pos).XY();
                    double d = (pScreen - mousepos).Length();
                    // Candidates must be under 500 pixels, but the check below discards any best
                    // match over 200. Example: a nearest corner at 250 pixels is first accepted
                    // and then cleared, giving null.
                    if (d < minDist && d < 500)
                    {
                        minMC = c;
                        minDist = d;
                    }
                }
            }

            if (minDist > 200) minMC = null;
            return minMC;
        }

        /// <summary>
        /// Finds the proxy polygon whose projected center is closest to the mouse, with the same
        /// 500 and 200 pixel limits, and stores it in selectedPolyFace as well as returning it.
        /// </summary>
        private Polygon SelectPolygonByPoint(Vector2d mousepos)
        {
            if (this.meshComponents == null) return null;

            ObtainGLProjector();
            OpenGLProjector projector = glProjector;
            List<MeshComponent> components = this.meshComponents;

            double tol = depthTolerance;
            double minDist = Double.MaxValue;
            
            // Cleared first so a miss leaves no earlier polygon selected.
            selectedPolyFace = null;
            foreach (MeshComponent c in components)
            {
                PolyProxy p = c.proxy;
                if (p == null) continue;
                List<Polygon> plgs = null;
                // For a cylinder proxy only its first two polygons are candidates; every other
                // proxy offers all its polygons.
                if (p.type == ProxyType.CYLINDER)
                {
                    plgs = new List<Polygon>();
                    plgs.Add(p.polygons[0]);
                    plgs.Add(p.polygons[1]);
                }
                else
                {
                    plgs = p.polygons;
                }
                
                foreach (Polygon plg in plgs)
                {
                    Vector2d pScreen = projector.Project(plg.center.pos).XY();
                    double d = (pScreen - mousepos).Length();
                    if (d < minDist && d < 500)
                    {
                        selectedPolyFace = plg;
                        minDist = d;
                    }
                }
            }

            if (minDist > 200) selectedPolyFace = null;
            return selectedPolyFace;
        }

        #endregion

        

        #region Main

        /// <summary>
        /// Shifts the mesh along y so its lowest vertex sits 0.5 below zero, and shifts the derived
        /// data by the same amount. Example: lowest y of 3.2 gives minBot 3.7, and that vertex ends
        /// at -0.5.
        /// </summary>
        public void MoveMesh2Ground()
        {
            if (this.MeshRecord == null) return;

            Mesh mesh = this.MeshRecord.Mesh;
            double minBot = Double.MaxValue;
            int i = 0;
            int j = 0;
            for (; i < mesh.VertexCount; i++, j+= 3)
            {
                // Offset 1 inside each xyz triple is the y coordinate.
                double botz = mesh.VertexPos[j + 1];
                if (botz < minBot)
                {
                    minBot = botz;
                }
            }

            //ground sink 0.5 to avoid undetectable z-fighting
            minBot += 0.5;

            // The same counters are reset and reused for the second pass.
            i = 0; j = 0;
            for (; i < mesh.VertexCount; i++, j += 3)
            {
                mesh.VertexPos[j + 1] -= minBot;
            }

            // The component vertex copies, their box centers and corners and the graph node positions are
            // shifted by the same amount, so picking and drawing stay aligned with the moved mesh.
            if (meshComponents != null)
            {
                foreach (MeshComponent mc in meshComponents)
                {
                    i = 0;
                    j = 0;
                    for (; i < mc.vertexCount; i++, j+= 3)
                    {
                        mc.vertexPos[j + 1] -= minBot;
                    }

                    mc.boundingBox.center.pos.y -= minBot;
                    foreach (Point3 p in mc.boundingBox.points3)
                    {
                        p.pos.y -= minBot;
                    }
                }
            }

            // Graph node positions are shifted as well; with no graph this step is skipped.
            if (componentGraph != null)
            {
                i = 0;
                for (; i < componentGraph.nodes.Count; i++)
                {
                    componentGraph.nodes[i].pos.y -= minBot;
                }
            }
        }

        /// <summary>
        /// Toggles between showing the graph at gindex and showing none: calling twice on the same
        /// index hides it again.
        /// </summary>
        public void ShowGraph()
        {
            if (currGraphs2Process == null) return;
            ComponentGraph g = currGraphs2Process[this.gindex];
            
            if (this.currgraph != g)
            {
                currgraph = g;
            }
            else currgraph = null;
        }

        //for final arrangement
        public void ShowOriginalGraph()
        {
            if (currGraphs2Process == null) return;
            ComponentGraph g = currGraphs2Process[this.gindex].originalGraph;

            if (this.currgraph != g)
            {
                currgraph = g;
            }
            else currgraph = null;
        }

        /// <summary>
        /// Numbers components 0 to n-1 in list order.
        /// </summary>
        public void AssignMeshComponnetIndex(List<MeshComponent> components)
        {
            int startIdx = 0;
            foreach (MeshComponent c in components)
            {
                c.componentIndex = startIdx;
                startIdx++;
            }
        }

        /// <summary>
        /// Cycles through the palette; with 5 colors the sixth component gets color index 0 again.
        /// </summary>
        public void AssignMeshComponnetColor(List<MeshComponent> components)
        {
            int startIdx = 0;
            foreach (MeshComponent c in components)
            {
                c.colorIdx = (startIdx++) % colorMall.Length;
            }
        }
        #endregion

        #region SpatialRep
        
        /// <summary>
        /// Builds a fresh graph with one node per mesh component, in meshComponents order, copying
        /// box center, scale, name and color, and links each component to its node. Per-node file
        /// names are derived from the mesh file name.
        /// </summary>
        public void CreateComponentGraph()
        {
            componentGraph = new ComponentGraph();

            string meshfn = meshRecord.Filename;
            // Everything after the last backslash is the file name; with no backslash, the index
            // is -1 and the whole name is used.
            int lastSepIdx = meshfn.LastIndexOf('\\');
            string name = meshfn.Substring(lastSepIdx + 1, meshfn.Length - lastSepIdx - 1);
            componentGraph.meshfile = @".\data\components\" + name;

            // Drops the last four characters, the extension. Example: a name ending in
            // "\chair.obj" gives "chair", so nodes get "chair_0.obj", "chair_1.obj" and so on
            // under the components folder.
            meshfn = meshfn.Substring(lastSepIdx + 1, meshfn.Length - lastSepIdx - 5);

            meshfn = @".\data\components\" + meshfn;

            int i = 0;
            int idx = 0;
            foreach (MeshComponent c in this.meshComponents)
            {
                string mfn = meshfn + "_" + (i++) + ".obj";
                // Node index equals the component's position in meshComponents, which
                // AddComponentEdge relies on when it looks nodes up by position.
                ComponentGraphNode cn = new ComponentGraphNode(idx++);
                cn.pos = c.boundingBox.center.pos;
                cn.scale = c.boundingBox.scale;
                cn.meshfile = mfn;
                cn.name = c.name;
                cn.colorIndex = c.colorIdx;
                c.node = cn;
                componentGraph.nodes.Add(cn);
            }
        }

        /// <summary>
        /// Links nodes at positions s and t of componentGraph. An Underneath edge becomes two
        /// directional edges, s to t as Underneath and t to s as Upon; any other type is one
        /// non-directional edge shared by both nodes' edge lists.
        /// </summary>
        public void AddComponentEdge(int s, int t, ComponentEdgeType type)
        {
            // Self-links are ignored.
            if (s == t) return;
            // The graph is built on demand from meshComponents, so those must exist before the
            // first edge.
            if (componentGraph == null) CreateComponentGraph();
            ComponentGraphNode sourceNode = componentGraph.nodes[s];
            ComponentGraphNode targetNode = componentGraph.nodes[t];

            ComponentGraphEdge e = new ComponentGraphEdge(sourceNode, targetNode, false);
            ComponentGraphEdge ee = null;//duplicate edge
            e.type = type;

            sourceNode.edges.Add(e);
            if (type == ComponentEdgeType.Underneath)
            {
                e.directional = true;
                ee = new ComponentGraphEdge(targetNode, sourceNode, true);
                ee.type = ComponentEdgeType.Upon;
                targetNode.edges.Add(ee);
            }
            else
            {
                targetNode.edges.Add(e);
            }

            // The graph keeps one entry per edge object: one for a shared edge, two for the
            // Underneath and Upon pair.
            componentGraph.edges.Add(e);
            if (ee != null) componentGraph.edges.Add(ee);
        }

        /// <summary>
        /// Clears per-node matching state in every graph of spatialgraphs: tag, replacement, cuboid
        /// component, compatible nodes and parent.
        /// </summary>
        public void ResetNodes()
        {
            foreach (ComponentGraph g in spatialgraphs)
            {
                foreach (ComponentGraphNode n in g.nodes)
                {
                    n.tag = false;
                    n.replace = null;
                    n.cuboidMeshComponent = null;
                    n.compatibleNodes.Clear();
                    n.parent = null;
                }
            }
        }

        /// <summary>
        /// Clears only the parent links, leaving the other node state intact.
        /// </summary>
        public void ResetNodesParent()
        {
            foreach (ComponentGraph g in spatialgraphs)
            {
                foreach (ComponentGraphNode n in g.nodes)
                {
                    n.parent = null;
                }
            }
        }

        /// <summary>
        /// Resets every contact slot on every node of every graph in spatialgraphs.
        /// </summary>
        public void ResetNodesSlots()
        {
            foreach (ComponentGraph g in spatialgraphs)
            {
                foreach (ComponentGraphNode n in g.nodes)
                {
                    foreach (Slot s in n.contactSlots)
                    {
                        s.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates the cuboid component meshes into one mesh and writes it to a new .obj file
        /// whose name comes from the first component's node file and targetMeshFile. Returns false
        /// only when a sampled coordinate is NaN; a null list writes nothing and returns true.
        /// </summary>
        public bool SaveCuboidComponents2Mesh(List<CuboidMeshComponent> mesh, string targetMeshFile)
        {
            if (mesh != null)
            {
                List<double> verts = new List<double>();
                List<int> faceindices = new List<int>();
                Dictionary<int, int> meshComponentFaceStartIndex = new Dictionary<int, int>();//face index of each mesh component

                int vstart = 0;
                foreach (CuboidMeshComponent cmc in mesh)
                {
                    verts.AddRange(cmc.mesh.VertexPos);
                    foreach (int i in cmc.mesh.FaceIndex)
                    {
                        // Face indices are offset by the vertices already appended. Example: if
                        // the first mesh has 8 vertices, index 0 of the second mesh becomes 8.
                        faceindices.Add(i + vstart);
                    }
                    vstart += cmc.mesh.VertexCount;
                }

                //check if an invalid mesh produced
                for (int vi = 0; vi < verts.Count; vi += 100)
                {
                    if (Double.IsNaN(verts[vi]))
                    {
                        Program.OutputText("invalid mesh", true);
                        return false;
                    }
                }

                Mesh m = new Mesh(verts, faceindices);

                // The output stem is the first node's file name from its last backslash through
                // its last underscore, so a name ending in "\chair_0.obj" gives "\chair_".
                string outfn = mesh[0].node.meshfile;
                int lastSepIdx = outfn.LastIndexOf('_');
                int lastSepIdx2 = outfn.LastIndexOf('\\');
                outfn = @"D:\Model_Mehses\man_made\res" + outfn.Substring(lastSepIdx2, lastSepIdx - lastSepIdx2 + 1);
                int oi = 0;
                string outfile = "";
                // Counts up from 0 until the name is free, so earlier results are never
                // overwritten.
                while (true)
                {
                    outfile = outfn + oi + "_res_" + targetMeshFile + ".obj";
                    if (!File.Exists(outfile))
                    {
                        break;
                    }

                    oi++;
                }

                StreamWriter sw = new StreamWriter(outfile);
                m.Write(sw);
                sw.Close();
                Program.OutputText("saved file to " + outfile, true);
            }

            return true;
        }
        
        /// <summary>
        /// Loads each node's mesh file into a Mesh, wraps it in a CuboidMeshComponent for that
        /// node, and then makes g the current graph.
        /// </summary>
        public void LoadComponentGraph2Mesh(ComponentGraph g)
        {
            List<CuboidMeshComponent> mesh = new List<CuboidMeshComponent>();
            foreach (ComponentGraphNode cn in g.nodes)
            {
                StreamReader sr = new StreamReader(cn.meshfile);
                Mesh m = new Mesh(sr, false);
                CuboidMeshComponent cmc = new CuboidMeshComponent(cn, m);
                mesh.Add(cmc);  
                // Each reader is closed right after its mesh is parsed.
                sr.Close();
            }

            currgraph = g;
        }
        #endregion

    }
}
