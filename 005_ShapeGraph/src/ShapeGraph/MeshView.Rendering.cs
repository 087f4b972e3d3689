/*
 * Draws meshes, overlays and marker geometry into the OpenGL control, picks vertices and faces by
 * projecting them to window coordinates, and splits the mesh into connected components that can be
 * grouped and ungrouped. The draw routines pin the mesh's flat arrays with fixed, issue
 * immediate-mode or indexed-array draws, and then switch off or restore the GL state they changed.
 * The picking routines write their result into the mesh's per-vertex Flag bytes, into
 * selectedboxVertices or into selectedFace, and DrawSelectedVertice_ByPoint later draws the
 * flagged vertices. The component routines share the meshComponents, selectedMeshComponents and
 * lastSelectedMeshComponents lists. GroupComponents appends the merged component last and records
 * its sources, so WithdrawlGrouping can undo only the most recent grouping.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using MyGeometry;
using Tao.OpenGl;

using System.Windows.Forms;

namespace ShapeGraph
{
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        #region help funcs

        /// <summary>
        /// Flat shading with one lit material color and one normal per face. VertexPos holds 3
        /// doubles per vertex, FaceIndex 3 ints per face and FaceNormal 3 doubles per face. For
        /// example, face 2 uses k = 6: its normal is FaceNormal[6..8] and its first corner is at
        /// VertexPos[FaceIndex[6] * 3].
        /// </summary>
        unsafe private void DrawFlatShaded(Mesh m, Color c)
        {
            // A null mesh returns before any GL state is touched.
            if ( m == null ) return;

            // Byte channels are scaled to the 0..1 range GL expects, so R = 255 gives 1.0 and 128
            // gives about 0.502; alpha is fixed at 1.
            float[] mcolor = new float[] { (float)c.R / 255,
                                              (float)c.G / 255,
                                              (float)c.B / 255,
                                              1.0f};

            Gl.glMaterialfv(
               Gl.GL_FRONT_AND_BACK,
               Gl.GL_AMBIENT_AND_DIFFUSE,
               mcolor);
            // Culling, lighting and normalization are on only for this draw and are switched off
            // unconditionally at the end, whatever they were before the call.
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            // Draw indexed triangles.
            fixed (double* pPoints = m.VertexPos)
            fixed (double* pNormal = m.FaceNormal)
            fixed (int* pIndices = m.FaceIndex)
            {
                Gl.glBegin(Gl.GL_TRIANGLES);
                for (int i = 0, k = 0; i < m.FaceCount; i++, k += 3)
                {
                    // Because k = 3i, pNormal + k points at face i's normal; it is set once before
                    // the three vertices, so the whole triangle shares it.
                    Gl.glNormal3dv(new IntPtr(pNormal + k));
                    // The stored vertex index is multiplied by 3 to get the offset of that
                    // vertex's x coordinate in the flat position array.
                    Gl.glVertex3dv(new IntPtr(pPoints + pIndices[k] * 3));
                    Gl.glVertex3dv(new IntPtr(pPoints + pIndices[k + 1] * 3));
                    Gl.glVertex3dv(new IntPtr(pPoints + pIndices[k + 2] * 3));
                }
                Gl.glEnd();
            }
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_CULL_FACE);
        }

        /// <summary>
        /// Per-face coloring: each triangle takes the color from colorMall at its cluster id in
        /// faceClusterIndex. Only lighting is switched off afterwards, so flat shading, fill mode
        /// and GL_NORMALIZE stay set after the call.
        /// </summary>
        unsafe private void DrawFlatShaded_Color(Mesh m)
        {
            // Cluster ids are indexed by face, so the array must have exactly FaceCount entries;
            // for a missing or mismatched array nothing is drawn.
            if (m == null || this.faceClusterIndex == null || this.faceClusterIndex.Length != m.FaceCount)
                return;
            
            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            // Draw indexed triangles.
            fixed (double* pPoints = m.VertexPos)
            fixed (double* pNormal = m.FaceNormal)
            fixed (int* pIndices = m.FaceIndex)
            {
                Gl.glBegin(Gl.GL_TRIANGLES);
                for (int i = 0, k = 0; i < m.FaceCount; i++, k += 3)
                {
                    // Every cluster id must be a valid index into colorMall.
                    Color color = colorMall[faceClusterIndex[i]];
                    Gl.glColor3ub(color.R, color.G, color.B);
                    Gl.glNormal3dv(new IntPtr(pNormal + k));
                    Gl.glVertex3dv(new IntPtr(pPoints + pIndices[k] * 3));
                    Gl.glVertex3dv(new IntPtr(pPoints + pIndices[k + 1] * 3));
                    Gl.glVertex3dv(new IntPtr(pPoints + pIndices[k + 2] * 3));
                }
                Gl.glEnd();
            }
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Smooth shading: vertex positions and per-vertex normals go to GL as client arrays, and
        /// one glDrawElements call draws every triangle. Normals are then interpolated across faces
        /// instead of one per face.
        /// </summary>
        unsafe private void DrawSmoothShaded(Mesh m, Color c)
        {
            if (m == null ) return;

            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glColor3ub(c.R, c.G, c.B);

          
            // Client arrays must be enabled before the pointers are used by the draw, and they are
            // disabled again once the draw has returned.
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
           
            // Pinning covers the glDrawElements call, which reads the arrays while the pointers
            // are still fixed.
            fixed (double* pPoints = m.VertexPos)
            fixed (double* pNormal = m.VertexNormal)
            fixed (int* pIndices = m.FaceIndex)
            {
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(pPoints));
                Gl.glNormalPointer(Gl.GL_DOUBLE, 0, new IntPtr(pNormal));

                // The count is in indices, not triangles: 100 faces give 300 indices.
                Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr(pIndices));
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY); 
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws the mesh as a see-through overlay in one flat color. Every attribute and the
        /// client vertex array state are pushed first and popped at the end, so all state changes
        /// below are undone on return.
        /// </summary>
        unsafe private void DrawTransparent(Mesh m, Color c)
        {
            if (m == null) return;
            // An alpha of 60 of 255 gives about 0.235 opacity.
            byte alpha = 60;

            Gl.glPushClientAttrib(Gl.GL_CLIENT_VERTEX_ARRAY_BIT);
            Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
            Gl.glShadeModel(Gl.GL_FLAT);
           
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_BLEND);
            // With this blend function the result is 0.235 * c + 0.765 * existing pixel, using the
            // alpha set below.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_CULL_FACE);

            // With depth testing off, every front face is blended in, even where other geometry
            // would hide it. Culling still drops back faces.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_MULTISAMPLE);

            // Lighting is off, so this color with its alpha is used directly for every fragment.
            Gl.glColor4ub(c.R, c.G, c.B, alpha);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
         

            fixed (double* pPointArray = m.VertexPos)
            fixed (double* pNormalArray = m.VertexNormal)
            fixed (int* pIndices = m.FaceIndex)
            {
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)pPointArray);
                Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)pNormalArray);

                Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, (IntPtr)pIndices);
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);

            // The pops run in reverse order of the pushes.
            Gl.glPopAttrib();
            Gl.glPopClientAttrib();

        }

        /// <summary>
        /// Draws every vertex with a nonzero Flag as a point 4 pixels larger than pointSize. The
        /// color comes from Flag % 12: Flag 1 and Flag 13 are both red, and Flag 12 gives case 0,
        /// magenta.
        /// </summary>
        unsafe private void DrawSelectedVertice_ByPoint()
        {
            Mesh m = meshRecord.Mesh;
            Gl.glColor3f(1.0f, 0.4f, 0.4f);
            Gl.glPointSize(pointSize + 4);

            fixed (double* pPoints = m.VertexPos)
            {
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(pPoints));
                Gl.glBegin(Gl.GL_POINTS);
                for (int i = 0; i < m.VertexCount; i++)
                {
                    // A flag of 0 means the vertex is not selected.
                    if (m.Flag[i] == 0) continue;
                    // Flag is a byte, so the remainder is always 0..11 and one of the twelve cases
                    // always sets the color.
                    switch (m.Flag[i] % 12)
                    {
                        case 0: Gl.glColor3f(1.0f, 0, 1.0f); break;
                        case 1: Gl.glColor3f(1.0f, 0, 0); break;
                        case 2: Gl.glColor3f(0, 1.0f, 0); break;
                        case 3: Gl.glColor3f(0, 0, 1.0f); break;
                        case 4: Gl.glColor3f(1.0f, 1.0f, 0); break;
                        case 5: Gl.glColor3f(0, 1.0f, 1.0f); break;

                        case 6: Gl.glColor3f(0.5f, 0.0f, 0); break;
                        case 7: Gl.glColor3f(0.0f, 0.5f, 0); break;
                        case 8: Gl.glColor3f(0.0f, 0, 0.5f); break;
                        case 9: Gl.glColor3f(0.5f, 0.5f, 0); break;
                        case 10: Gl.glColor3f(0, 0.5f, 0.5f); break;
                        case 11: Gl.glColor3f(0.5f, 0, 0.5f); break;
                    }
                    // Vertex i starts at offset i * 3 in the flat position array.
                    Gl.glVertex3dv(new IntPtr(pPoints + i * 3));
                }
                Gl.glEnd();
                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            }
        }

        /// <summary>
        /// Outlines screenCapRect in red as a 2D overlay. Both matrices are pushed, replaced with a
        /// pixel-space projection and popped afterwards. Culling and depth testing are turned back
        /// on unconditionally, and polygon mode is left as GL_LINE.
        /// </summary>
        private void DrawScreenCapRect()
        {
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            // Maps x 0..Width and y 0..Height to the window, with y measured up from the bottom
            // edge.
            Glu.gluOrtho2D(0.0, Width, 0.0, Height);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glColor3f(1, 0, 0);
            // glRectd takes opposite corners (X, Y) and (X + Width, Y + Height).
            Gl.glRectd(screenCapRect.X, screenCapRect.Y,
                       screenCapRect.X + screenCapRect.Width, screenCapRect.Height + screenCapRect.Y);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Fills the rubber-band rectangle between the mouse-down point and the current mouse point
        /// in red. Both points are used as they are in the bottom-left pixel frame. glRectd accepts
        /// the corners in any order, so the drag direction does not matter.
        /// </summary>
        private void DrawSelectionRect()
        {
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0.0, Width, 0.0, Height);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glColor3f(1, 0, 0);
            Gl.glRectd(mouseDownPosition.x, mouseDownPosition.y,
                        currMousePosition.x, currMousePosition.y);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Adds to selectedboxVertices every bounding-box corner of every mesh component whose
        /// projection falls inside the drag rectangle. The list is not cleared first, so repeated
        /// drags can add the same point again.
        /// </summary>
        private void SelectBoxVertexByRect()
        {
            // Normalizes the drag into origin plus size. With down (50,80) and current (20,30): s1
            // = (20,30), s2 = (30,50), which gives a rectangle at 20,30 of size 30x50.
            Vector2d s1 = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d s2 = Vector2d.Max(mouseDownPosition, currMousePosition) - s1;
            Rectangle RectSelection = new Rectangle((int)s1.x, (int)s1.y, (int)s2.x, (int)s2.y);
            Rectangle ViewPort = new Rectangle(0, 0, Width, Height);

            ObtainGLProjector();
            OpenGLProjector proj = new OpenGLProjector();
            // Because frontOnly is false, the || short-circuits: GetDepthValue is never called and
            // occluded points are selected too.
            bool frontOnly = false;
            double DepthTolerance = depthTolerance;
            foreach (MeshComponent m in modelGraph.meshComponents)
            {
                foreach (Point3 pt in m.boundingBox.points3)
                {
                    Vector3d projected = proj.Project(pt.pos);
                    // Points that project outside the window are skipped. Rectangle.Contains
                    // includes the left and top edges but not the right and bottom, so a
                    // zero-width drag selects nothing.
                    if (ViewPort.Contains((int)projected.x, (int)projected.y))
                    {
                        bool flag =
                            RectSelection.Contains((int)projected.x, (int)projected.y);
                        flag &= (!frontOnly
                            || proj.GetDepthValue((int)projected.x, (int)projected.y) - projected.z >= DepthTolerance);
                        if (flag) selectedboxVertices.Add(pt.pos);
                    }
                }
            }
        }

        /// <summary>
        /// Rectangle selection on the mesh vertices. With Shift held, vertices inside the rectangle
        /// are set to 1 and all others are left alone. With Control held, vertices inside are
        /// cleared. With neither key, every on-screen vertex is set to 1 or 0 depending on whether
        /// it is inside. Off-screen vertices always keep their old flag. Shift is tested first, so
        /// Shift+Control acts as add.
        /// </summary>
        private void SelectVertexByRect()
        {
            Vector2d s1 = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d s2 = Vector2d.Max(mouseDownPosition, currMousePosition) - s1;
            Rectangle RectSelection = new Rectangle((int)s1.x, (int)s1.y, (int)s2.x, (int)s2.y);
            Rectangle ViewPort = new Rectangle(0, 0, Width, Height);

            OpenGLProjector proj = new OpenGLProjector();

            Mesh m = meshRecord.Mesh;


            bool frontOnly = false;
            double DepthTolerance = depthTolerance;
           
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                for (int i=0,j = 0; i < m.VertexCount; i++,j+=3)
                {
                    // j = 3i is the offset of vertex i's coordinates, and the projector reads them
                    // from the flat array.
                    Vector3d projected = proj.Project( m.VertexPos,j );
                    if (ViewPort.Contains((int)projected.x, (int)projected.y))
                    {
                        bool flag =
                            RectSelection.Contains((int)projected.x, (int)projected.y);
                        flag &= (!frontOnly
                            || proj.GetDepthValue((int)projected.x, (int)projected.y) - projected.z >= DepthTolerance);
                        if (flag) m.Flag[i] = 1;
                    }
                } 
            }
            else if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                for (int i=0,j = 0; i < m.VertexCount; i++,j+=3)
                {
                    Vector3d projected = proj.Project( m.VertexPos,j );
                    if (ViewPort.Contains((int)projected.x, (int)projected.y))
                    {
                        bool flag =
                            RectSelection.Contains((int)projected.x, (int)projected.y);
                        flag &= (!frontOnly
                            || proj.GetDepthValue((int)projected.x, (int)projected.y) - projected.z >= DepthTolerance);
                        if (flag) m.Flag[i] = 0;
                    }
                }
            }
            else
            {
                 for (int i=0,j = 0; i < m.VertexCount; i++,j+=3)
                {
                    Vector3d projected = proj.Project( m.VertexPos,j );
                    if (ViewPort.Contains((int)projected.x, (int)projected.y))
                    {
                        bool flag =
                            RectSelection.Contains((int)projected.x, (int)projected.y);
                        flag &= (!frontOnly
                            || proj.GetDepthValue((int)projected.x, (int)projected.y) - projected.z >= DepthTolerance);
                        // Replace mode overwrites the flag in both directions, but only for
                        // vertices that are inside the viewport.
                        m.Flag[i] = (byte)(flag ? 1 : 0);
                    }
                }
            }
        }

        /// <summary>
        /// Lighting is disabled so the point shows its plain color. Afterwards the point size is
        /// reset to 1 and lighting is re-enabled, whatever they were before.
        /// </summary>
        private void DrawUserPoint(Vector3d p, Color c, float size)
        {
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
        /// Same state handling as DrawUserPoint. An empty list draws nothing but still toggles
        /// lighting and point size.
        /// </summary>
        private void DrawUserPoints(List<Vector3d> pts, Color c, float size)
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glPointSize(size);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (Vector3d v in pts)
                Gl.glVertex3d(v.x, v.y, v.z);

            Gl.glEnd();
            Gl.glPointSize(1.0f);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws a rod from u to v with the given radius, plus a sphere of half that radius at each
        /// end. The sphere at u is always SkyBlue, while the rod and the sphere at v use c.
        /// </summary>
        public void DrawCylinder(Vector3d u, Vector3d v, double radius, Color c)
        {
            double length = (u - v).Length();

            Vector3d direct = (v - u).Normalize();
            double r = radius;
            double r2 = r / 2;
            // gluCylinder extends along +z, so the angle between +z and the direction is needed in
            // degrees for glRotated. The axis (-dy, dx, 0) is z × direction. Example: direction
            // (1,0,0) gives acos(0) = 90° about (0,1,0), which turns +z onto +x.
            double angle = Math.Acos(direct.z / direct.Length()) * 180 / Math.PI;

            // One quadric object serves all three shapes and is freed at the end.
            Glu.GLUquadric p = Glu.gluNewQuadric();

            Color cSphere = Color.SkyBlue;
            Gl.glColor3ub(cSphere.R, cSphere.G, cSphere.B);
            Gl.glPushMatrix();
            Gl.glTranslated(u.x, u.y, u.z);
            Glu.gluSphere(p, r2, 40, 40);
            Gl.glPopMatrix();

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPushMatrix();
            Gl.glTranslated(u.x, u.y, u.z);
            Gl.glRotated(angle, -direct.y, direct.x, 0);
            Glu.gluCylinder(p, r, r, length, 40, 40);
            Gl.glPopMatrix();

            Gl.glPushMatrix();
            Gl.glTranslated(v.x, v.y, v.z);
            // The rotation does not change the sphere's shape; it only orients its tessellation
            // the same way as the rod.
            Gl.glRotated(angle, -direct.y, direct.x, 0);
            Glu.gluSphere(p, r2, 40, 40);
            Gl.glPopMatrix();

            Glu.gluDeleteQuadric(p);
        }

        /// <summary>
        /// Draws one lit sphere, with c set as ambient and diffuse material in the same way as
        /// DrawFlatShaded. Lighting and normalization are switched off afterwards, whatever they
        /// were before.
        /// </summary>
        public void DrawSphere(Vector3d u, double radius, Color c)
        {
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Glu.GLUquadric p = Glu.gluNewQuadric();

            float[] mcolor = new float[] { (float)c.R / 255,
                                              (float)c.G / 255,
                                              (float)c.B / 255,
                                              1.0f};
            Gl.glMaterialfv(
                Gl.GL_FRONT_AND_BACK,
                Gl.GL_AMBIENT_AND_DIFFUSE,
                mcolor);

            Gl.glPushMatrix();
            Gl.glTranslated(u.x, u.y, u.z);
            Glu.gluSphere(p, radius, 40, 40 );
            Gl.glPopMatrix();

            Glu.gluDeleteQuadric(p);

            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_NORMALIZE);

        }

        /// <summary>
        /// Clears every vertex flag, then sets Flag to 1 only on the vertex whose projection is
        /// nearest to the screen point u. Only vertices inside the window that pass the depth check
        /// can win. If none qualifies, all flags stay 0.
        /// </summary>
        private void SelectVertexByPoint(Vector2d u)
        {
            Mesh m = meshRecord.Mesh;

            double DepthTolerance = depthTolerance;

            ObtainGLProjector();
            OpenGLProjector proj = glProjector;

            Rectangle ViewPort = new Rectangle(0, 0, Width, Height);

            double distMin = double.MaxValue;
            int nMin = -1;

            for (int i = 0, k = 0; i < m.VertexCount; i++, k += 3)
            {
               
                Vector3d projected = proj.Project(m.VertexPos, k );
                m.Flag[i] = 0;
                // The depth check passes when the depth-buffer value at the vertex's pixel minus
                // the vertex's own depth is at least DepthTolerance. For example, buffer 0.50 and
                // vertex 0.49 pass for any tolerance up to 0.01.
                if (ViewPort.Contains((int)projected.x, (int)projected.y) 
                  && proj.GetDepthValue((int)projected.x, (int)projected.y) - projected.z >= DepthTolerance)
                {
                    double dx = u.x - projected.x;
                    double dy = u.y - projected.y;
                    // Squared distance ranks candidates in the same order as true distance without
                    // a square root. Because the comparison is strict, a tie keeps the earlier
                    // vertex.
                    double d2 = dx * dx + dy * dy;
                    if (d2 < distMin)
                    {
                        distMin = d2;
                        nMin = i;
                    }
                }
            }
            if (nMin != -1)
                m.Flag[nMin] = 1;
        }

        /// <summary>
        /// Picks the face whose dual point (one 3D point per face, at offset 3i of DualVertexPos)
        /// projects nearest to the current mouse position, using the same viewport and depth checks
        /// as vertex picking. The index goes to selectedFace, or -1 when no face qualifies, and it
        /// is printed. Vertex flags are not touched.
        /// </summary>
        private void SelectFaceByPoint()
        {
            Mesh m = meshRecord.Mesh;

            double DepthTolerance = depthTolerance;

            OpenGLProjector proj = new OpenGLProjector();

            Rectangle ViewPort = new Rectangle(0, 0, Width, Height);

            double distMin = double.MaxValue;
            int nMin = -1;

            Vector2d u = this.currMousePosition;

            for (int i = 0, k = 0; i < m.FaceCount; i++, k += 3)
            {
               
                Vector3d projected = proj.Project(m.DualVertexPos, k );
                if (ViewPort.Contains((int)projected.x, (int)projected.y)
                  && proj.GetDepthValue((int)projected.x, (int)projected.y) - projected.z >= DepthTolerance)
                {
                    double dx = u.x - projected.x;
                    double dy = u.y - projected.y;
                    double d2 = dx * dx + dy * dy;
                    if (d2 < distMin)
                    {
                        distMin = d2;
                        nMin = i;
                    }
                }
            }

            selectedFace = nMin;
            Program.OutputText("Selected face: " + nMin, true);
        }
         

        /// <summary>
        /// Same search and flag update as SelectVertexByPoint, but the chosen vertex index is also
        /// returned, or -1 when no vertex is on screen and passes the depth check.
        /// </summary>
        private int PickSelectedVertexByPoint(Vector2d u)
        {
            Mesh m = meshRecord.Mesh;

            double DepthTolerance = depthTolerance;

            ObtainGLProjector();
            OpenGLProjector proj = this.glProjector;

            Rectangle ViewPort = new Rectangle(0, 0, Width, Height);

            double distMin = double.MaxValue;
            int nMin = -1;

            for (int i = 0, k = 0; i < m.VertexCount; i++, k += 3)
            {
                Vector3d projected = proj.Project(m.VertexPos, k );
                m.Flag[i] = 0;
                if (ViewPort.Contains((int)projected.x, (int)projected.y)
                  && proj.GetDepthValue((int)projected.x, (int)projected.y) - projected.z >= DepthTolerance)
                {
                    double dx = u.x - projected.x;
                    double dy = u.y - projected.y;
                    double d2 = dx * dx + dy * dy;
                    if (d2 < distMin)
                    {
                        distMin = d2;
                        nMin = i;
                    }
                }
            }
            if (nMin != -1)
                m.Flag[nMin] = 1;

            return nMin;
        }

        #endregion

        #region mesh components

        /// <summary>
        /// Writes the 16 entries of currTransformation one per line in row-major order, which is
        /// the order LoadCamera reads back.
        /// </summary>
        public void SaveCamera( System.IO.StreamWriter sw )
        {
            for ( int i = 0; i < 4; i++ )
            {
                for ( int j = 0; j < 4; j++ )
                    sw.WriteLine( currTransformation[i, j] );
            }
        }

        /// <summary>
        /// Reads 16 lines back in the order SaveCamera wrote them. Entry i goes to row i / 4 and
        /// column i % 4, so i = 6 lands at row 1, column 2. Both methods use the current culture's
        /// number format. A missing line makes double.Parse throw.
        /// </summary>
        public void LoadCamera( System.IO.StreamReader sr )
        {
            // The matrix is replaced before reading, so a parse failure partway leaves
            // currTransformation partly filled.
            currTransformation = new Matrix4d();
            for ( int i = 0; i < 16; i++ )
            {
                string line = sr.ReadLine();
                int row = i / 4;
                int col = i % 4;
                currTransformation[row, col] = double.Parse( line );
            }
        }

        #region partition mesh into components

        /// <summary>
        /// Splits the mesh into connected pieces by running a breadth-first search over vertex
        /// adjacency. Each piece with at least two vertices becomes a MeshComponent built from its
        /// vertex ids, copied positions and every face touching those vertices. Ids and colors are
        /// assigned once all pieces exist. The list is returned and meshComponents is not modified
        /// here.
        /// </summary>
        public List<MeshComponent> DividMeshIntoCompnents( Mesh m )
        {
            List<MeshComponent> comps = new List<MeshComponent>();

            Mesh mesh = m;
            int vertCount = mesh.VertexCount;
            bool[] visited = new bool[vertCount];
            double[] vertPos = mesh.VertexPos;

            for ( int i = 0; i < vertCount; i++ )
            {
                if ( visited[i] ) continue;
                // A vertex is marked visited when it is enqueued, not when it is dequeued, so it
                // can never enter the queue twice.
                visited[i] = true;

                List<int> componentVertIndex = new List<int>();
                Queue<int> vertQueue = new Queue<int>();
                vertQueue.Enqueue( i );
                while ( vertQueue.Count > 0 )
                {
                    int p = vertQueue.Dequeue();
                    componentVertIndex.Add( p );
                    foreach ( int q in mesh.AdjVV[p] )
                    {
                        if ( visited[q] ) continue;
                        visited[q] = true;
                        vertQueue.Enqueue( q );
                    }
                }

                // faces used by components
                Set<int> componentFaces = new Set<int>();
                // An isolated vertex still counts as visited but produces no component. For
                // example, vertex 7 with no neighbours is dropped.
                if ( componentVertIndex.Count < 2 ) continue;

                // A face shared by several vertices of the piece is collected only once, because
                // the set removes duplicates.
                foreach ( int p in componentVertIndex )
                    foreach ( int f in mesh.AdjVF[p] )
                        componentFaces.Add( f );

                // subset of vertice
                List<double> componentVert = new List<double>();
                // Positions are copied in BFS order, so componentVert[3j..3j+2] belongs to
                // componentVertIndex[j].
                foreach ( int p in componentVertIndex )
                {
                    int start = p * 3;
                    componentVert.Add( vertPos[start] );
                    componentVert.Add( vertPos[start + 1] );
                    componentVert.Add( vertPos[start + 2] );
                }
                MeshComponent meshComp =
                    new MeshComponent(
                        componentVertIndex.ToArray(),
                        componentVert.ToArray(),
                        componentFaces.ToArray() );

                meshComp.CreateMesh( m );
                meshComp.FindBoundingBox();

                comps.Add( meshComp );
            }

            AssignMeshComponnetIndex( comps );
            AssignMeshComponnetColor( comps );

            foreach ( MeshComponent cp in comps )
            {
                cp.InitComponentGroupIndices();
            }

            return comps;
        }

        #endregion

        #region region grow
        /// <summary>
        /// Repeatedly finds two different components that have vertices within 1e-6 of each other
        /// and merges them through GroupComponents, until a full pass finds no such pair. Each
        /// merge replaces two components with one, so there are at most Count - 1 merges. The
        /// kd-tree is built once over all vertex positions, with each point tagged by its vertex
        /// index.
        /// </summary>
        public void MergeCoherentPatches()
        {
            if ( meshRecord.Mesh == null || meshComponents == null ) return;
            Mesh mesh = meshRecord.Mesh;

            // alglib takes points as an n×3 matrix, so the flat position array is unpacked row by
            // row.
            double[,] verts = new double[mesh.VertexCount, 3];
            int i = 0;
            int k = 0;
            while ( i < mesh.VertexCount )
            {
                verts[i, 0] = mesh.VertexPos[k];
                verts[i, 1] = mesh.VertexPos[k + 1];
                verts[i, 2] = mesh.VertexPos[k + 2];
                i++;
                k += 3;
            }

            int[] tags = new int[mesh.VertexCount];
            for ( i = 0; i < mesh.VertexCount; i++ )
                tags[i] = i;

            // Three coordinates per point, no extra values, and norm type 2, which is Euclidean
            // distance in alglib.
            int nx = 3;
            int ny = 0;
            // tag == position 
            int normtype = 2;

            alglib.kdtree tt;
            double[,] xrs = new double[0, 0];
            int[] tags1 = new int[0];

            Program.OutputText( "building kd tree ... ", true );
            alglib.kdtreebuildtagged( verts, tags, nx, ny, normtype, out tt );
            Program.OutputText( "looking for coherent patches ... ", true );

            // groupid is rebuilt on each pass because every merge changes which component holds
            // each vertex and its position in the list.
            while ( true )
            {
                // keep track of the membership of each vertex
                // it belongs to which component
                int[] groupid = new int[mesh.VertexCount];
                int count = 0;
                foreach ( MeshComponent m in meshComponents )
                {
                    foreach ( int ind in m.vertexIndex )
                    {
                        groupid[ind] = count;
                    }
                    count++;
                }

                MeshComponent componentMin = null;
                MeshComponent componentMax = null;

                bool flag = false;

                // The query includes the point itself (self-match true), so at most four of the
                // five results can be other vertices.
                int knn = 5;
                foreach ( MeshComponent m in meshComponents )
                {
                    flag = false;
                    foreach ( int ind in m.vertexIndex )
                    {
                        double[] y = new double[] { verts[ind, 0], verts[ind, 1], verts[ind, 2] };
                        int kcount = alglib.kdtreequeryknn( tt, y, knn, true );
                        alglib.kdtreequeryresultsx( tt, ref xrs );
                        alglib.kdtreequeryresultstags( tt, ref tags1 ); 



                        // Neighbours from the same component are skipped, so only a
                        // near-coincident vertex owned by a different component triggers a merge.
                        for ( k = 0; k < knn; k++ )
                        {
                            
                            MeshComponent mm = this.meshComponents[groupid[tags1[k]]];
                            if ( mm == m ) continue;

                            double dx = xrs[k, 0] - y[0];
                            double dy = xrs[k, 1] - y[1];
                            double dz = xrs[k, 2] - y[2];

                            double dist = Math.Sqrt( dx*dx+dy*dy+dz*dz );

                            // For example, two vertices that differ only by 1e-7 in x are 1e-7
                            // apart and cause their components to be merged.
                            if ( dist < 0.000001 )
                            {
                                componentMin = m;
                                componentMax = mm;
                                flag = true;
                                break;
                            }
                        }
                        if ( flag ) break;
                    }
                    if ( flag ) break;
                }

                // merge the two components
                if ( componentMin != null && componentMax != null )
                {
                    List<MeshComponent> comps = new List<MeshComponent>();
                    comps.Add( componentMin );
                    comps.Add( componentMax );
                    // Each merge overwrites lastSelectedMeshComponents and selectedMeshComponents,
                    // so after this loop only the final merge can be withdrawn.
                    GroupComponents( comps, meshRecord.Mesh );
                }
                else break;
            }

            Program.OutputText( "done ... # components = " + meshComponents.Count, true );
        }

        #endregion

        /// <summary>
        /// Draws every component's bounding box in blue, then draws the selected components' boxes
        /// in lime over them.
        /// </summary>
        private void DrawMeshComponentsBoxes()
        {
            if ( meshComponents != null )
            {
                foreach ( MeshComponent c in meshComponents )
                    DrawProxy3D( c.boundingBox, Color.CornflowerBlue, 1 );
            }

            foreach ( MeshComponent c in selectedMeshComponents )
                DrawProxy3D( c.boundingBox, Color.Lime, 1 );
        }

        /// <summary>
        /// Uses a plain glColor and no material, and does not change lighting state.
        /// </summary>
        private void RenderSolidSphere( Vector3d p, double radius, Color c )
        {
            Glu.GLUquadric sph = Glu.gluNewQuadric();
            Gl.glColor3ub( c.R, c.G, c.B );
            Gl.glPushMatrix();
            Gl.glTranslated( p.x, p.y, p.z );
            Glu.gluSphere( sph, radius, 30, 30 );
            Gl.glPopMatrix();

            Glu.gluDeleteQuadric( sph );
        }

        /// <summary>
        /// Replaces the given components with one merged component. The sources are recorded in
        /// lastSelectedMeshComponents and removed, and the merged component is appended last, which
        /// is where WithdrawlGrouping looks for it. The selection is reduced to the merged
        /// component and ids are reassigned. An empty list returns null and changes nothing.
        /// </summary>
        public MeshComponent GroupComponents( List<MeshComponent> components, Mesh mesh )
        {
            if ( components.Count < 1 ) return null;

            lastSelectedMeshComponents = new List<MeshComponent>();

            MeshComponent newComp = MergeComponents( components, mesh );
            foreach ( MeshComponent c in components )
            {
                lastSelectedMeshComponents.Add( c );
                meshComponents.Remove( c );
            }
            meshComponents.Add( newComp );

            selectedMeshComponents.Clear();
            selectedMeshComponents.Add( newComp );

            AssignMeshComponnetIndex( meshComponents );
            return newComp;
        }

        /// <summary>
        /// withdrawl the last grouping action
        /// </summary>
        public void WithdrawlGrouping()
        {
            // Removes the last component, relying on it being the group GroupComponents appended,
            // and then appends the recorded sources again. Because the buffer is cleared at the
            // end, a second call does nothing.
            if ( lastSelectedMeshComponents.Count == 0 ) return;
            meshComponents.RemoveAt( meshComponents.Count - 1 );
            // retrieve the last components
            foreach ( MeshComponent c in lastSelectedMeshComponents )
            {
                meshComponents.Add( c );
            }

            AssignMeshComponnetIndex( meshComponents );
            foreach ( MeshComponent c in meshComponents )
                c.InitComponentGroupIndices();

            // empty last selection buffer
            lastSelectedMeshComponents.Clear();
        }


        /// <summary>
        /// all the current components are demoved into atomic components
        /// called by renewMeshComponent    groudComponent
        /// </summary>
        /// <param name="components"></param>
        public void DeGroupComponents( List<MeshComponent> components )
        {
            // unvisited vertices
            Mesh mesh = meshRecord.Mesh;
            // Runs the same BFS as DividMeshIntoCompnents, limited to the given components'
            // vertices. Every vertex starts as visited, and only the given components' vertices
            // are unmarked, so the search cannot step outside them. The new pieces are appended to
            // meshComponents. The given components themselves are not removed here, and no colors
            // are assigned.
            int vertCount = mesh.VertexCount;
            bool[] visited = new bool[vertCount];

            // assume all visited
            int i = 0;
            for ( ; i < vertCount; i++ )
                visited[i] = true;

            // invalidate selected components
            foreach ( MeshComponent c in components )
            {
                i = 0;
                for ( ; i < c.vertexIndex.Length; i++ )
                    visited[c.vertexIndex[i]] = false;
            }

            double[] vertPos = meshRecord.Mesh.VertexPos;

            i = 0;
            for ( ; i < vertCount; i++ )
            {
                if ( !visited[i] )
                {
                    visited[i] = true;

                    List<int> componentVertIndex = new List<int>();
                    Queue<int> vertQueue = new Queue<int>();

                    vertQueue.Enqueue( i );
                    while ( vertQueue.Count > 0 )
                    {
                        int p = vertQueue.Dequeue();
                        componentVertIndex.Add( p );
                        foreach ( int q in mesh.AdjVV[p] )
                        {
                            if ( visited[q] )
                                continue;
                            visited[q] = true;
                            vertQueue.Enqueue( q );
                        }
                    }

                    // faces used by components
                    Set<int> componentFaces = new Set<int>();
                    foreach ( int p in componentVertIndex )
                        foreach ( int f in mesh.AdjVF[p] )
                            componentFaces.Add( f );

                    // subset of vertice
                    List<double> componentVert = new List<double>();
                    foreach ( int p in componentVertIndex )
                    {
                        int start = p * 3;
                        componentVert.Add( vertPos[start] );
                        componentVert.Add( vertPos[start + 1] );
                        componentVert.Add( vertPos[start + 2] );
                    }

                    MeshComponent meshComp = new MeshComponent(
                                                    componentVertIndex.ToArray(),
                                                    componentVert.ToArray(),
                                                    componentFaces.ToArray() );

                    meshComp.CreateMesh( mesh );
                    meshComp.FindBoundingBox();
                    // Unlike in DividMeshIntoCompnents, pieces with a single vertex are kept here.
                    meshComponents.Add( meshComp );
                }
            }

            AssignMeshComponnetIndex( meshComponents );
            foreach ( MeshComponent c in meshComponents )
                c.InitComponentGroupIndices();

            // The selection is cleared because the selected components no longer match the
            // regrouped list.
            selectedMeshComponents.Clear();
        }

        #endregion
    }
}
