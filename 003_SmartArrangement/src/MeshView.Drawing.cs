/*
 * Draws and picks for the MeshView OpenGL control. It renders a mesh as wireframe, flat,
 * cluster-coloured, smooth or transparent, and draws the component graph, user points, strokes and
 * pixel-space overlays. Selection methods project mesh vertices, face dual vertices or
 * bounding-box corners to window pixels through OpenGLProjector and compare them with the mouse
 * rectangle or point. They write the result into meshRecord.Mesh.Flag, selectedFace or
 * selectedboxVertices, and DrawSelectedVertice_ByPoint later reads Flag to paint the chosen
 * vertices. Most draw methods switch GL state such as lighting, culling or polygon mode and then
 * set it to fixed values rather than restoring what was there before, so the order of calls
 * affects how later draws look.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;


using Tao.OpenGl;
using Tao.Platform.Windows;
using MyGeometry;

namespace SmartArrangement {
    /// <summary>
    /// Summary description for MeshView.
    /// </summary>
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl {

        #region Drawing
       /// <summary>
       /// Draws every triangle's edges in colour c. Culling and lighting are turned off so
       /// back-facing edges also show in the flat colour. Afterwards culling and lighting are
       /// turned back on, but the polygon mode is left at GL_LINE.
       /// </summary>
       private void DrawWireframe(Mesh m, Color c) {
            if (m == null)
                return;
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(1);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            unsafe {
                // fixed pins both arrays so the garbage collector cannot move them while
                // glDrawElements reads them. The pointers are only valid inside this block, so the
                // draw call has to stay here.
                fixed(void* vertexPosPtr = m.VertexPos, faceIndex = m.FaceIndex) {
                    // VertexPos is read as packed xyz doubles (stride 0), and FaceIndex as three
                    // uint indices per face, which gives FaceCount * 3 elements.
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vertexPosPtr));
                    Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr(faceIndex));
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws triangles one at a time with one normal per face, so each face is lit evenly. The
        /// colour is set as a diffuse material rather than with glColor, so it takes effect under
        /// lighting.
        /// </summary>
        private void DrawFlatShaded(Mesh m, Color c) {
            if (m == null) return;
            float[] color = new float[4] { c.R / 255.0f, c.G / 255.0f, c.B / 255.0f, 1.0f };
            // When showcomponentColor is false, the fixed RGB 235/62/83 replaces c.
            if(showcomponentColor==false)
                color = new float[4] { 235f / 255.0f, 62f / 255.0f, 83f / 255.0f, 1.0f };
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, color);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            unsafe {
                fixed (void* vertexPosPtr = m.VertexPos, faceNormalPtr = m.FaceNormal, faceIndex = m.FaceIndex) {
                    Gl.glBegin(Gl.GL_TRIANGLES);
                    // base3 steps by 3 per face and indexes both FaceNormal (three doubles per
                    // face) and FaceIndex (three ints per face). For example, face 2 has base3 =
                    // 6. If FaceIndex[6] is 5, that vertex starts at double offset 5 * 3 = 15 in
                    // VertexPos.
                    for (int fid = 0, base3 = 0; fid < m.FaceCount; fid++, base3 += 3) {
                        Gl.glNormal3dv(new IntPtr((double*)faceNormalPtr + base3));
                        Gl.glVertex3dv(new IntPtr((double*)vertexPosPtr + ((int*)faceIndex)[base3] * 3));
                        Gl.glVertex3dv(new IntPtr((double*)vertexPosPtr + ((int*)faceIndex)[base3 + 1] * 3));
                        Gl.glVertex3dv(new IntPtr((double*)vertexPosPtr + ((int*)faceIndex)[base3 + 2] * 3));
                    }
                    Gl.glEnd();
                }
            }
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Same per-face drawing as DrawFlatShaded, but each face gets the colorMall entry chosen
        /// by its cluster number. It returns without drawing unless faceClusterIndex has exactly
        /// one entry per face.
        /// </summary>
        private void DrawFlatShaded_Color(Mesh m) {
            if (m == null || faceClusterIndex == null || faceClusterIndex.Length != m.FaceCount) return;
            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            unsafe {
                fixed (void* vertexPosPtr = m.VertexPos, faceNormalPtr = m.FaceNormal, faceIndex = m.FaceIndex) {
                    Gl.glBegin(Gl.GL_TRIANGLES);
                    for (int fid = 0, base3 = 0; fid < m.FaceCount; fid++, base3 += 3) {
                        // faceClusterIndex[fid] is used as an index into colorMall, so every
                        // cluster number must be a valid colorMall index.
                        Color c = colorMall[faceClusterIndex[fid]];
                        Gl.glColor3ub(c.R, c.G, c.B);
                        Gl.glNormal3dv(new IntPtr((double*)faceNormalPtr + base3));
                        Gl.glVertex3dv(new IntPtr((double*)vertexPosPtr + ((int*)faceIndex)[base3] * 3));
                        Gl.glVertex3dv(new IntPtr((double*)vertexPosPtr + ((int*)faceIndex)[base3 + 1] * 3));
                        Gl.glVertex3dv(new IntPtr((double*)vertexPosPtr + ((int*)faceIndex)[base3 + 2] * 3));
                    }
                    Gl.glEnd();
                }
            }
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws with per-vertex normals through vertex and normal arrays, so lighting is
        /// interpolated across faces.
        /// </summary>
        private void DrawSmoothShaded(Mesh m, Color c) {
            if (m == null) return;
 
            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            unsafe {
                // Despite its name, faceNormalPtr points at VertexNormal here, which holds one
                // normal per vertex to match the shared vertex indices.
                fixed(void* vertexPosPtr = m.VertexPos, faceNormalPtr = m.VertexNormal, faceIndex = m.FaceIndex) {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vertexPosPtr));
                    Gl.glNormalPointer(Gl.GL_DOUBLE, 0, new IntPtr(faceNormalPtr));
                    Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr(faceIndex));
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws the mesh in colour c with alpha 60 out of 255 (about 0.24) over what is already in
        /// the framebuffer. All GL and client-array state is pushed first and popped at the end, so
        /// the caller's state comes back unchanged.
        /// </summary>
        private void DrawTransparent(Mesh m, Color c) {
            if (m == null) return;
            byte alpha = 60;
            Gl.glPushClientAttrib(Gl.GL_CLIENT_VERTEX_ARRAY_BIT);
            Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            // Culling keeps only the front faces. With the depth test off, every front face is
            // blended in whatever order it is submitted, regardless of what is in front of it.
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glColor4ub(c.R, c.G, c.B, alpha);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            unsafe {
                fixed(void* vertexPosPtr = m.VertexPos, vertexNormalPtr = m.VertexNormal, faceIndex = m.FaceIndex) {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vertexPosPtr));
                    Gl.glNormalPointer(Gl.GL_DOUBLE, 0, new IntPtr(vertexNormalPtr));
                    Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr(faceIndex));
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_BLEND);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glPopAttrib();
            Gl.glPopClientAttrib();
        }

        /// <summary>
        /// Draws a point for every vertex whose Flag is non-zero, 4 pixels larger than pointSize.
        /// The colour is chosen by Flag % 12, so flags 1 and 13 draw the same red and 12 draws
        /// magenta.
        /// </summary>
        private void DrawSelectedVertice_ByPoint() {
            Mesh m = meshRecord.Mesh;
            Gl.glColor3f(1.0f, 0.4f, 0.4f);
            Gl.glPointSize(pointSize + 4);
            unsafe {
                fixed(void* vertexPosPtr = m.VertexPos) {
                    Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vertexPosPtr));
                    Gl.glBegin(Gl.GL_POINTS);
                    for (int vid = 0; vid < m.VertexCount; vid++) {
                        if (m.Flag[vid] == 0) continue;
                        // Every remainder from 0 to 11 has a case, so for non-negative flags the
                        // colour set before the loop is always replaced before a vertex is drawn.
                        switch (m.Flag[vid] % 12) {
                            case 0: Gl.glColor3f(1.0f, 0.0f, 1.0f); break;
                            case 1: Gl.glColor3f(1.0f, 0.0f, 0.0f); break;
                            case 2: Gl.glColor3f(0.0f, 1.0f, 0.0f); break;
                            case 3: Gl.glColor3f(0.0f, 0.0f, 1.0f); break;
                            case 4: Gl.glColor3f(1.0f, 1.0f, 0.0f); break;
                            case 5: Gl.glColor3f(0.0f, 1.0f, 1.0f); break;
                            case 6: Gl.glColor3f(0.5f, 0.0f, 0.0f); break;
                            case 7: Gl.glColor3f(0.0f, 0.5f, 0.0f); break;
                            case 8: Gl.glColor3f(0.0f, 0.0f, 0.5f); break;
                            case 9: Gl.glColor3f(0.5f, 0.5f, 0.0f); break;
                            case 10: Gl.glColor3f(0.0f, 0.5f, 0.5f); break;
                            case 11: Gl.glColor3f(0.5f, 0.0f, 0.5f); break;
                        }
                        // The vertex is read directly from VertexPos at offset 3 * vid doubles.
                        // For example, vertex 4 starts at double 12.
                        Gl.glVertex3dv(new IntPtr((double*)vertexPosPtr + 3 * vid));
                    }
                    Gl.glEnd();
                    Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
                }
            }
        }

        /// <summary>
        /// Draws the outline of screenCapRect in red in window pixels. Both matrices are replaced
        /// by a pixel orthographic projection (origin at the bottom left) and then popped, so the
        /// 3D view is left as it was.
        /// </summary>
        private void DrawScreenCapRect() {
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0.0, (double)this.Width, 0.0, (double)this.Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            // Line polygon mode makes glRectd draw only the outline. The depth test is turned off
            // so the rectangle is never hidden behind the mesh.
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glColor3f(1.0f, 0.0f, 0.0f);
            Gl.glRectd(screenCapRect.X, screenCapRect.Y, screenCapRect.X + screenCapRect.Width, screenCapRect.Height + screenCapRect.Y);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Fills a red rectangle between mouseDownPosition and currMousePosition, using them
        /// directly as coordinates in the bottom-left-origin pixel space set up below. glRectd
        /// accepts the two corners in either order.
        /// </summary>
        private void DrawSelectionRect() {
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0.0, (double)this.Width, 0.0, (double)this.Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glColor3f(1.0f, 0.0f, 0.0f);
            Gl.glRectd(mouseDownPosition.x, mouseDownPosition.y, currMousePosition.x, currMousePosition.y);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }
        #endregion

        #region 选中模型局部
        /// <summary>
        /// Collects the world positions of component bounding-box corners whose projection falls
        /// inside the drag rectangle. It appends to selectedboxVertices without clearing it, so
        /// repeated calls accumulate and can repeat points.
        /// </summary>
        private void SelectBoxVertexByRect()
        {
            // Min and Max turn any drag direction into a top-left corner plus size. For example, a
            // drag from (100,50) to (40,80) gives p2 = (40,50) and v2 = (60,30).
            Vector2d p2 = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d v2 = Vector2d.Max(mouseDownPosition, currMousePosition) - p2;
            Rectangle rect2 = new Rectangle((int)p2.x, (int)p2.y, (int)v2.x, (int)v2.y);

            Rectangle screenRect2 = new Rectangle(0, 0, this.Width, this.Height);

            ObtainGLProjector();
            OpenGLProjector glProjector2 = new OpenGLProjector();

            // Because checkNaturalView2 is true, the || short-circuits and the depth comparison is
            // never evaluated, so corners hidden behind geometry are selected too.
            bool checkNaturalView2 = true;
            double dpTol2 = depthTolerance;
            
            foreach (MeshComponent mc in modelGraph.meshComponents)
            {
                foreach (Point3 p in mc.boundingBox.points3)
                {
                    Vector3d q2 = glProjector2.Project(p.pos);
                    // Points projected outside the window are skipped before the rectangle test
                    // and never added.
                    if (!screenRect2.Contains((int)q2.x, (int)q2.y)) continue;
                    bool bSelected2 = rect2.Contains((int)q2.x, (int)q2.y);
                    bSelected2 = bSelected2 && (checkNaturalView2 || glProjector2.GetDepthValue((int)q2.x, (int)q2.y) - q2.z >= dpTol2);

                    if (bSelected2)
                    {
                        selectedboxVertices.Add(p.pos);
                    }
                }
            }

        }
        /// <summary>
        /// Rectangle selection of mesh vertices into Flag. Shift sets the flag of each vertex
        /// inside the rectangle to 1 (add to the selection). Control sets it to 0 (remove). With
        /// neither key, every on-screen vertex is set to 1 if inside and 0 if outside, which
        /// replaces the selection. Shift is checked first, so Shift+Control acts as add.
        /// </summary>
        private void SelectVertexByRect() {
            Vector2d p = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d v = Vector2d.Max(mouseDownPosition, currMousePosition) - p;
            Rectangle rect = new Rectangle((int)p.x, (int)p.y, (int)v.x, (int)v.y);

            Rectangle screenRect = new Rectangle(0, 0, this.Width, this.Height);

            OpenGLProjector glProjector = new OpenGLProjector();
            Mesh mesh = meshRecord.Mesh;

            // With checkNaturalView true, the depth clause in each branch is short-circuited, so
            // occluded vertices inside the rectangle are selected as well.
            bool checkNaturalView = true;
            double dpTol = depthTolerance;
            if ((ModifierKeys & Keys.Shift) == Keys.Shift) {
                for (int vid = 0, base3 = 0; vid < mesh.VertexCount; vid++, base3 += 3) {
                    Vector3d q = glProjector.Project(mesh.VertexPos, base3);
                    if (!screenRect.Contains((int)q.x, (int)q.y)) continue;
                    bool bSelected = rect.Contains((int)q.x, (int)q.y);
                    bSelected = bSelected && (checkNaturalView || glProjector.GetDepthValue((int)q.x, (int)q.y) - q.z >= dpTol);
                    if (bSelected)
                        mesh.Flag[vid] = 1;
                }
            } else if ((ModifierKeys & Keys.Control) == Keys.Control) {
                for (int vid = 0, base3 = 0; vid < mesh.VertexCount; vid++, base3 += 3) {
                    Vector3d q = glProjector.Project(mesh.VertexPos, base3);
                    if (!screenRect.Contains((int)q.x, (int)q.y)) continue;
                    bool bSelected = rect.Contains((int)q.x, (int)q.y);
                    bSelected = bSelected && (checkNaturalView || glProjector.GetDepthValue((int)q.x, (int)q.y) - q.z >= dpTol);
                    if (bSelected)
                        mesh.Flag[vid] = 0;
                }
            } else {
                for (int vid = 0, base3 = 0; vid < mesh.VertexCount; vid++, base3 += 3) {
                    Vector3d q = glProjector.Project(mesh.VertexPos, base3);
                    // In all three modes the continue comes before any assignment, so vertices
                    // projected outside the window keep their previous flag.
                    if (!screenRect.Contains((int)q.x, (int)q.y)) continue;
                    bool bSelected = rect.Contains((int)q.x, (int)q.y);
                    bSelected = bSelected && (checkNaturalView || glProjector.GetDepthValue((int)q.x, (int)q.y) - q.z >= dpTol);
                    mesh.Flag[vid] = bSelected ? (byte)1 : (byte)0;
                }
            }
        }
        #endregion

        #region 绘制部件
        /// <summary>
        /// Draws a single point of the given size and colour. Afterwards the point size is reset to
        /// 1 and lighting is turned on, whatever their state was before the call.
        /// </summary>
        private void DrawUserPoint(Vector3d p, Color c, float size) {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glPointSize(size);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glBegin(Gl.GL_POINTS);
            Gl.glVertex3d(p.x, p.y, p.z);
            Gl.glEnd();
            Gl.glPointSize(1.0f);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Same as DrawUserPoint for a list of points in one GL_POINTS batch. An empty list draws
        /// nothing but still resets the point size and lighting.
        /// </summary>
        private void DrawUserPoints(List<Vector3d> pts, Color c, float size)
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glPointSize(size);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (var p in pts)
                Gl.glVertex3d(p.x, p.y, p.z);
            Gl.glEnd();
            Gl.glPointSize(1.0f);
            Gl.glEnable(Gl.GL_LIGHTING);
        }
        #endregion

        #region selected
        /// <summary>
        /// Selects the visible vertex whose projection is nearest the screen point u. Every flag is
        /// cleared first, then only that vertex is set to 1. If no vertex qualifies, all flags end
        /// at 0.
        /// </summary>
        private void SelectVertexByPoint(Vector2d u) {
            Mesh mesh = meshRecord.Mesh;
            double dpTol = depthTolerance;
            ObtainGLProjector();
            OpenGLProjector glProjector = this.glProjector;
            Rectangle screenRect = new Rectangle(0, 0, this.Width, this.Height);
            double minDist = double.MaxValue;
            int selectedVid = -1;
            for (int vid = 0, base3 = 0; vid < mesh.VertexCount; vid++, base3 += 3) {
                // The flag is cleared before the visibility checks, so off-screen and hidden
                // vertices are cleared too.
                mesh.Flag[vid] = 0;
                Vector3d q = glProjector.Project(mesh.VertexPos, base3);
                if (!screenRect.Contains((int)q.x, (int)q.y)) continue;
                // A vertex counts as hidden when the depth buffer at its pixel is closer than its
                // own depth by more than depthTolerance. Hidden vertices are skipped.
                if (glProjector.GetDepthValue((int)q.x, (int)q.y) - q.z < dpTol) continue;
                double dx = u.x - q.x;
                double dy = u.y - q.y;
                double tmpd = dx * dx + dy * dy;
                // Squared pixel distance is enough to compare distances. The strict < keeps the
                // lower vertex index when two vertices are equally close.
                if (tmpd < minDist) {
                    minDist = tmpd;
                    selectedVid = vid;
                }
            }
            if (selectedVid != -1)
                mesh.Flag[selectedVid] = 1;
        }

        /// <summary>
        /// Picks the visible face whose dual vertex (three doubles per face in DualVertexPos)
        /// projects nearest currMousePosition. The result goes into selectedFace, or -1 if none is
        /// visible. Vertex flags are not changed.
        /// </summary>
        private void SelectFaceByPoint()
        {
            Mesh mesh = meshRecord.Mesh;
            double dpTol = depthTolerance;
            OpenGLProjector glProjector = new OpenGLProjector();
            Rectangle screenRect = new Rectangle(0, 0, this.Width, this.Height);
            double minDist = double.MaxValue;
            int selectedfId = -1;
            // select dual vertex
            Vector2d u = currMousePosition;
            for (int fid = 0, base3 = 0; fid < mesh.FaceCount; fid++, base3 += 3)
            {
                Vector3d q = glProjector.Project(mesh.DualVertexPos, base3);
                if (!screenRect.Contains((int)q.x, (int)q.y)) continue;
                if (glProjector.GetDepthValue((int)q.x, (int)q.y) - q.z < dpTol) continue;
                double dx = u.x - q.x;
                double dy = u.y - q.y;
                double tmpd = dx * dx + dy * dy;
                if (tmpd < minDist)
                {
                    minDist = tmpd;
                    selectedfId = fid;
                }
            }
            this.selectedFace = selectedfId;
            // The chosen index, including -1, is reported through Program.OutputText.
            Program.OutputText("Selected face: "+selectedfId.ToString(),true);
        }
        #endregion

       

        #region graph

        private void DrawGraph(ComponentGraph g) {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Color c = Color.DimGray;
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(3);
            Gl.glBegin(Gl.GL_LINES);
            foreach (ComponentGraphEdge e in g.edges) {
                Gl.glVertex3d(e.start.pos.x, e.start.pos.y, e.start.pos.z);
                Gl.glVertex3d(e.end.pos.x, e.end.pos.y, e.end.pos.z);
            }
            Gl.glEnd();
            Gl.glLineWidth(1);
            Gl.glPointSize(30.0f);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (ComponentGraphNode c2 in g.nodes) {
                Color nodeColor = colorMall[c2.colorIndex];
                Gl.glColor3ub(nodeColor.R, nodeColor.G, nodeColor.B);
                Gl.glVertex3d(c2.pos.x, c2.pos.y, c2.pos.z);
            }
            Gl.glEnd();
            Gl.glPointSize(1.0f);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws the same edges as DrawGraph, but draws each node as a lit sphere of radius 0.04 in
        /// the node's own color instead of a colorMall entry.
        /// </summary>
        private void DrawGraphSolid(ComponentGraph g) {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Color c = Color.DimGray;
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(3);
            Gl.glBegin(Gl.GL_LINES);
            foreach (ComponentGraphEdge e in g.edges)
            {
                Gl.glVertex3d(e.start.pos.x, e.start.pos.y, e.start.pos.z);
                Gl.glVertex3d(e.end.pos.x, e.end.pos.y, e.end.pos.z);
            }
            Gl.glEnd();
            Gl.glLineWidth(1);
            Gl.glEnable(Gl.GL_LIGHTING);

            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            double radius = 0.04;
            foreach (ComponentGraphNode c2 in g.nodes)
            {
                Color nodeColor = c2.color;
                // DrawSphere turns lighting and normalize off on return, so each later sphere
                // relies on DrawSphere turning them back on itself.
                DrawSphere(c2.pos, radius, nodeColor);  
            }
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_NORMALIZE);

        }

        /// <summary>
        /// Draws a cylinder of the given radius from u to v, with spheres of half that radius at
        /// both ends. The sphere at u is sky blue. The cylinder and the sphere at v use colour c,
        /// because the current colour is not changed after the cylinder.
        /// </summary>
        public void DrawCylinder(Vector3d u, Vector3d v, double radius, Color c) {
            double GLUT_PI = (Math.PI);
            double height = (u - v).Length();
            Vector3d d = (v - u).Normalize();
            double glutRadius = radius;
            double r = glutRadius / 2;
            // gluCylinder builds along +z, so the frame is rotated by the angle between +z and d,
            // about the axis z × d = (-d.y, d.x, 0). For example, d = (1,0,0) gives acos(0) = 90°
            // about (0,1,0), which turns +z onto +x.
            double rotateAngle = Math.Acos(d.z / d.Length()) * 180 / GLUT_PI;
            // One quadric is shared by all three shapes and deleted at the end, so a new one is
            // made on every call.
            Glu.GLUquadric quad = Glu.gluNewQuadric();
            Color sc = Color.SkyBlue;
            Gl.glColor3ub(sc.R, sc.G, sc.B);
            Gl.glPushMatrix();
            Gl.glTranslated(u.x, u.y, u.z);
            Glu.gluSphere(quad, r, 40, 40);
            Gl.glPopMatrix();
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPushMatrix();
            Gl.glTranslated(u.x, u.y, u.z);
            Gl.glRotated(rotateAngle, -(d.y), d.x, 0);
            Glu.gluCylinder(quad, glutRadius, glutRadius, height, 40, 40);
            Gl.glPopMatrix();
            Gl.glPushMatrix();
            Gl.glTranslated(v.x, v.y, v.z);
            Gl.glRotated(rotateAngle, -(d.y), d.x, 0);
            Glu.gluSphere(quad, r, 40, 40);
            Gl.glPopMatrix();
            Glu.gluDeleteQuadric(quad);
        }

        /// <summary>
        /// Draws a lit sphere of the given radius at u, using c as the diffuse material. Lighting
        /// and normalize are turned off on return, whatever their state was before the call.
        /// </summary>
        public void DrawSphere(Vector3d u, double radius, Color c) {
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Glu.GLUquadric sphere = Glu.gluNewQuadric();
            float[] color = new float[4] { c.R / 255.0f, c.G / 255.0f, c.B / 255.0f, 1.0f };
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, color);
            Gl.glPushMatrix();
            Gl.glTranslated(u.x, u.y, u.z);
            Glu.gluSphere(sphere, radius, 40, 40);
            Gl.glPopMatrix();
            Glu.gluDeleteQuadric(sphere);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_NORMALIZE);
        }
        #endregion

        #region 添加部件局部接口

        /// <summary>
        /// Same nearest-visible-vertex search as SelectVertexByPoint: every flag is cleared and the
        /// chosen one is set to 1. It also returns the chosen index, or -1 when no vertex is on
        /// screen and unoccluded.
        /// </summary>
        private int PickSelectedVertexByPoint(Vector2d u) {
            Mesh mesh = meshRecord.Mesh;
            double dpTol = depthTolerance;
            ObtainGLProjector();
            OpenGLProjector glProjector = this.glProjector;
            Rectangle screenRect = new Rectangle(0, 0, this.Width, this.Height);
            double minDist = double.MaxValue;
            int selectedVid = -1;
            for (int vid = 0, base3 = 0; vid < mesh.VertexCount; vid++, base3 += 3) {
                mesh.Flag[vid] = 0;
                Vector3d q = glProjector.Project(mesh.VertexPos, base3);
                if (!screenRect.Contains((int)q.x, (int)q.y)) continue;
                if (glProjector.GetDepthValue((int)q.x, (int)q.y) - q.z < dpTol) continue;
                double dx = u.x - q.x;
                double dy = u.y - q.y;
                double tmpd = dx * dx + dy * dy;
                if (tmpd < minDist) {
                    minDist = tmpd;
                    selectedVid = vid;
                }
            }
            if (selectedVid != -1)
                mesh.Flag[selectedVid] = 1;
            return selectedVid;
        }
        #endregion

        #region other functions

        /// <summary>
        /// Writes currTransformation as 16 lines, one value per line, in row-major order (row 0
        /// columns 0 to 3, then row 1, and so on).
        /// </summary>
        public void SaveTransformationMatrix(System.IO.StreamWriter sw)
        {
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                    sw.WriteLine(currTransformation[row, col]);// save a matrix
            }
        }

        /// <summary>
        /// Reads the 16 lines written by SaveTransformationMatrix back in the same row-major order,
        /// using i / 4 and i % 4. For example, i = 6 goes to row 1, column 2. A stream with fewer
        /// than 16 lines makes ReadLine return null, and double.Parse then throws.
        /// </summary>
        public void LoadTransformationMatrix(System.IO.StreamReader sw)
        {
            currTransformation = new Matrix4d();
            for (int i = 0; i < 16; i++)
            {
                string str = sw.ReadLine();
                int row = i / 4;
                int col = i % 4;
                currTransformation[row, col] = double.Parse(str);
            }
        }

        public void SetMainStrokeColor(Color c){ strokeColor = c; }

        #endregion

        /// <summary>
        /// Drops the mesh, components, graph and strokes and resets the transformation to identity.
        /// cuboidMeshComponents is emptied rather than set to null. The control repaints once in
        /// ClearStrokes and again at the end.
        /// </summary>
        public void Clear() {
            ClearStrokes();
            selectcomponent = null;
            componentGraph = null;
            meshComponents = null;
            meshRecord = null;
            currTransformation = Matrix4d.IdentityMatrix();
            if( cuboidMeshComponents != null )
                cuboidMeshComponents.Clear();
            this.Refresh();
        }

        /// <summary>
        /// Empties both the stroke being drawn and the finished strokes, for object strokes and
        /// annotation strokes alike, then repaints.
        /// </summary>
        public void ClearStrokes() {
            screenAnnotatePoints.Clear();
            allScreenAnnotatePoints.Clear();
            allScreenStrokePoints.Clear();
            screenStrokePoints.Clear();
            this.Refresh();
        }

        #region .

        /// <summary>
        /// Draws the current object stroke and every finished one in black, with width 2.
        /// </summary>
        private void DrawObjectStrokes() {
            DrawPoints2D(screenStrokePoints, Color.Black, 2);
            foreach (List<Vector2d> pts in allScreenStrokePoints) {
                DrawPoints2D(pts, Color.Black, 2);
            }
        }

        /// <summary>
        /// Draws annotation strokes the same way, in orange with width 7.
        /// </summary>
        private void DrawAnnotateStrokes() {
            DrawPoints2D(screenAnnotatePoints, Color.Orange, 7);
            foreach (List<Vector2d> pts in allScreenAnnotatePoints) {
                DrawPoints2D(pts, Color.Orange, 7);
            }
        }

        /// <summary>
        /// Plots each part pair's two descriptor points in window pixels. The draw runs in three
        /// passes: all pairs in c, then pairs belonging to currentComponentGraph in salmon and 2
        /// pixels larger, then currPair in blue. With the depth test off, later passes draw over
        /// earlier ones. currentComponentGraph must be non-null whenever allPartPairs is.
        /// </summary>
        private void DrawPartPairDescriptors(Color c,float width) {
            if (allPartPairs == null) return;
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0.0, (double)this.Width, 0.0, (double)this.Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPointSize(width);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (var pair in allPartPairs) {
                PartPair metricPair = pair as PartPair;
                Gl.glVertex2d(metricPair.descp_theta1_phi.x, metricPair.descp_theta1_phi.y);
                Gl.glVertex2d(metricPair.descp_theta2_phi.x, metricPair.descp_theta2_phi.y);
            }
            Gl.glEnd();
            Color c2 = Color.Salmon;
            Gl.glColor3ub(c2.R, c2.G, c2.B);
            Gl.glPointSize(width +2 );
            Gl.glBegin(Gl.GL_POINTS);
            foreach (var pair in allPartPairs)
            {
                PartPair metricPair = pair as PartPair;
                // Only pairs whose graphIndex matches the current graph are drawn in this
                // highlight pass.
                if (metricPair.graphIndex == this.currentComponentGraph.graphIndex)
                {
                    Gl.glVertex2d(metricPair.descp_theta1_phi.x, metricPair.descp_theta1_phi.y);
                    Gl.glVertex2d(metricPair.descp_theta2_phi.x, metricPair.descp_theta2_phi.y);
                }
            }
            Gl.glEnd();
            if (currPair != null)
            {
                Color c3 = Color.Blue;
                Gl.glColor3ub(c3.R, c3.G, c3.B);
                Gl.glPointSize(width + 2);
                Gl.glBegin(Gl.GL_POINTS);
                Gl.glVertex2d(currPair.descp_theta1_phi.x, currPair.descp_theta1_phi.y);
                Gl.glVertex2d(currPair.descp_theta2_phi.x, currPair.descp_theta2_phi.y);
                Gl.glEnd();

            }
            // Line width and point size are reset to 1 and the pixel projection is popped, so the
            // 3D view matrices come back as they were.
            Gl.glLineWidth(1);
            Gl.glPointSize(1);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        #endregion

    }
}
