/*
 * Renders a triangle mesh with OpenGL and handles mouse picking on it. InitOpenGL sets the fixed
 * lighting and blending state, and InitMatrix chooses an orthographic or perspective projection
 * from useGLOrthoProjection. The Draw methods read meshRecord.Mesh's flat arrays (three doubles
 * per vertex, three indices per face) through pinned pointers, or draw pixel-space overlays such
 * as strokes and the selection rectangle. The Select and Pick methods project each vertex or face
 * centre to window pixels and compare it with the mouse positions, writing results into the mesh's
 * Flag array or selectedFace. The remaining methods save and load the 4x4 transformation, clear
 * stroke and component state, and split the mesh into connected components whose bounding boxes
 * are drawn later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

using Tao.Platform;
using Tao.OpenGl;
using Tao.Platform.Windows;


using MyGeometry;

namespace IsolineSegmentation {
    public partial class MeshView:SimpleOpenGlControl {
        /// <summary>
        /// Sets the global GL state once per context. The clear colour taken from the system
        /// control colour is replaced by black near the end, so black is what glClear uses. The
        /// projection set at the end is a unit square that InitMatrix later overwrites.
        /// </summary>
        private void InitOpenGL() {
            Color bgColor = System.Drawing.SystemColors.Control;
            Gl.glClearColor((float)(bgColor.R) / 255f, (float)(bgColor.G) / 255f, (float)(bgColor.B) / 255f, 0.0f);
            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glClearDepth(1.0f);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthFunc(Gl.GL_LEQUAL);
            Gl.glHint(Gl.GL_PERSPECTIVE_CORRECTION_HINT, Gl.GL_NICEST);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glPolygonOffset(1.0f, 1.0f);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_POINT_SMOOTH);
            Gl.glEnable(Gl.GL_BLEND);

            // Light 0 takes the array named mat_Ambient (white) as its diffuse colour and
            // mat_Diffuse (0.7 grey) as its specular colour. Only mat_Specular goes to the
            // material.
            float[] mat_Ambient ={ 1f, 1f, 1f, 0.0f };
            float[] mat_Diffuse ={ 0.7f, 0.7f, 0.7f, 1.0f };
            float[] mat_Specular ={ 0.5f, 0.5f, 0.5f, 1.0f };
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, mat_Ambient);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, mat_Diffuse);
            Gl.glEnable(Gl.GL_LIGHT0);
            Gl.glEnable(Gl.GL_NORMALIZE);
            // With colour material on the diffuse channel, each later glColor call sets the
            // diffuse reflectance, so the colours passed by the Draw methods tint lit surfaces.
            Gl.glEnable(Gl.GL_COLOR_MATERIAL);
            Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SPECULAR, mat_Specular);
            Gl.glMateriali(Gl.GL_FRONT_AND_BACK, Gl.GL_SHININESS, 128);

            Gl.glClearColor(0f, 0f, 0f, 0f);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Gl.glOrtho(0.0, 1.0, 0.0, 1.0, -1.0, 1.0);
        }

        /// <summary>
        /// Keeps the shorter window side at one unit so pixels stay square. For example, an 800x600
        /// view gives orthox = 800/600/2 ≈ 0.667, so x spans -0.667..0.667 and y spans -0.5..0.5.
        /// The large ±100 depth range keeps rotated models from being clipped.
        /// </summary>
        private void InitMatrix_Ortho() {
            Size vSize = Size;
            double width = vSize.Width;
            double height = vSize.Height;

            Gl.glViewport(0, 0, vSize.Width, vSize.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();

            if (width > height) {
                double orthox = width / height / 2;
                Gl.glOrtho(-orthox, orthox, -0.5, 0.5, -100.0, 100.0);
            }
            else {
                double orthoy = height / width / 2;
                Gl.glOrtho(-0.5, 0.5, -orthoy, orthoy, -100.0, 100.0);
            }
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
        }

        /// <summary>
        /// Uses a 60° vertical field of view with the window aspect ratio. Near and far planes are
        /// 0.01 and 100, and the camera sits at z=1 looking at the origin with +y up. The modelview
        /// is reset here, so any model transformation must be applied after this call.
        /// </summary>
        private void InitMatrix() {
            if (useGLOrthoProjection) {
                InitMatrix_Ortho();
                return;
            }
            double width, height;
            width = this.Size.Width;
            height = this.Size.Height;
            Gl.glViewport(0, 0, this.Size.Width, this.Size.Height);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Glu.gluPerspective(60.0, width / height, 0.01, 100.0);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Glu.gluLookAt(0, 0, 1, 0, 0, 0, 0, 1, 0);
        }

        /// <summary>
        /// Draws every vertex as a point. MakeCurrent binds this control's context before any GL
        /// call. The fixed block pins VertexPos so the pointer handed to glVertexPointer stays
        /// valid while glDrawArrays reads it.
        /// </summary>
        private void DrawPoints() {
            Mesh m = meshRecord.Mesh;

            this.MakeCurrent();
            Gl.glPointSize(pointSize);
            Color color = pointColor;
            Gl.glColor3ub(color.R, color.G, color.B);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            unsafe {
                fixed(double* pVertexPos = m.VertexPos) {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new System.IntPtr(pVertexPos));
                    Gl.glDrawArrays(Gl.GL_POINTS, 0, m.VertexCount);
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
        }

        /// <summary>
        /// Draws triangle edges by switching the polygon mode to lines. Culling is turned off so
        /// back-facing edges also show. Culling and lighting are re-enabled at the end whatever
        /// they were before, and the polygon mode is left at GL_LINE for the next draw to reset.
        /// </summary>
        private void DrawWireframe(Mesh m, Color c) {
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(1);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            unsafe {
                fixed(double* pVertexPos = m.VertexPos) {
                    fixed(int* pFaceIndex = m.FaceIndex) {
                        Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new System.IntPtr(pVertexPos));
                        // FaceIndex holds three vertex indices per triangle, so FaceCount*3
                        // indices cover every face.
                        Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, new System.IntPtr(pFaceIndex));
                    }
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Uses immediate mode so each triangle gets one normal from FaceNormal, giving flat facets
        /// in meshRecord.ModelColor. For face i=2, j=6: the normal is read from FaceNormal[6..8],
        /// and the corners start at VertexPos[FaceIndex[6]*3], VertexPos[FaceIndex[7]*3] and
        /// VertexPos[FaceIndex[8]*3].
        /// </summary>
        private void DrawFlatShaded() {
            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Mesh m = meshRecord.Mesh;
            Color c = meshRecord.ModelColor;
            Gl.glColor3ub(c.R, c.G, c.B);
            unsafe {
                fixed(double* pVertexPos = m.VertexPos)
                fixed(double* pFaceNormal = m.FaceNormal)
                fixed(int* pFaceIndex = m.FaceIndex) {
                    Gl.glBegin(Gl.GL_TRIANGLES);
                    for(int i=0,j=0;i<m.FaceCount;i++,j+=3) {
                        Gl.glNormal3dv(new IntPtr(pFaceNormal+j));
                        Gl.glVertex3dv(new IntPtr(pVertexPos+pFaceIndex[j]*3));
                        Gl.glVertex3dv(new IntPtr(pVertexPos+pFaceIndex[j+1]*3));
                        Gl.glVertex3dv(new IntPtr(pVertexPos+pFaceIndex[j+2]*3));
                    }
                    Gl.glEnd();
                }
            }
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Smooth shading comes from per-vertex normals in the VertexNormal array, indexed in
        /// parallel with VertexPos. The colour is always pink, whatever the record's model colour.
        /// </summary>
        private void DrawSmoothShaded(Mesh m) {
            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Color c = Color.Pink;
            Gl.glColor3ub(c.R, c.G, c.B);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            unsafe {
                fixed(double* pVertexPos = m.VertexPos)
                fixed(double* pVertexNormal = m.VertexNormal)
                fixed(int* pFaceIndex = m.FaceIndex) {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new System.IntPtr(pVertexPos));
                    // A stride of 0 means the normals are tightly packed, three doubles per
                    // vertex, matching the vertex layout.
                    Gl.glNormalPointer(Gl.GL_DOUBLE, 0, new System.IntPtr(pVertexNormal));
                    Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, new System.IntPtr(pFaceIndex));
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);

            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws the mesh in two blended passes at alpha 60/255 (about 24%). Both GL stacks are
        /// pushed first, so every state change and light/material value set here is undone by the
        /// pops at the end.
        /// </summary>
        private void DrawTransparent(Mesh m, Color c) {
            byte alpha = 60;
            Gl.glPushClientAttrib(Gl.GL_CLIENT_VERTEX_ARRAY_BIT);
            Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);

            // First pass: an unlit, depth-test-free fill. Every front face blends over the scene
            // regardless of draw order, and cull face stays on so back faces are skipped.
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glColor4ub(c.R, c.G, c.B, alpha);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            unsafe {
                fixed(double* pVertexPos = m.VertexPos)
                fixed(double* pVertexNormal = m.VertexNormal)
                fixed(int* pFaceIndex = m.FaceIndex) {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (new IntPtr(pVertexPos)));
                    Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (new IntPtr(pVertexNormal)));
                    Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, (new IntPtr(pFaceIndex)));
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);

            Gl.glEnable(Gl.GL_LIGHTING);

            // Second pass: lit, with black ambient and diffuse material and white specular at
            // shininess 128, aiming at a highlight layer. While GL_COLOR_MATERIAL stays enabled as
            // InitOpenGL leaves it, the glColor4ub below overrides this black diffuse with the
            // mesh colour.
            Gl.glDepthFunc(Gl.GL_EQUAL);
            {
            {
            float[] mat_Ambient ={ 1f, 1f, 1f, 1.0f };
            float[] mat_Diffuse ={ 1f, 1f, 1f, 1.0f };
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_AMBIENT, mat_Ambient);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, mat_Diffuse);
            Gl.glEnable(Gl.GL_LIGHT0);
            {
                float[] mat_Ambient2 ={ 0, 0, 0, 1 };
                float[] mat_Diffuse2 ={ 0, 0, 0, 1 };
                float[] mat_Specular ={ 1, 1, 1, 1 };

                Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE);
                Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, mat_Diffuse2);
                Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT, mat_Ambient2);
                Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SPECULAR, mat_Specular);
                Gl.glMateriali(Gl.GL_FRONT_AND_BACK, Gl.GL_SHININESS, 128);
                Gl.glColor4ub(c.R, c.G, c.B, alpha);
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
                unsafe {
                    fixed (double* pVertexPos = m.VertexPos)
                    fixed (double* pVertexNormal = m.VertexNormal)
                    fixed (int* pFaceIndex = m.FaceIndex) {
                        Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)(pVertexPos));
                        Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)(pVertexNormal));
                        Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, (IntPtr)(pFaceIndex));
                    }
                }
                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);
                Gl.glDisable(Gl.GL_NORMALIZE);
                Gl.glDisable(Gl.GL_LIGHTING);

                Gl.glDisable(Gl.GL_BLEND);
                Gl.glDisable(Gl.GL_CULL_FACE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                // The two attribute stacks are independent, so the order of these pops does not
                // matter. Together they also undo the enable/disable calls just above.
                Gl.glPopClientAttrib();
                Gl.glPopAttrib();
            }
            }
            }
        }

        /// <summary>
        /// Draws only vertices whose Flag is non-zero, 4 pixels larger than normal points. The
        /// colour is chosen by Flag % 12, so labels cycle through twelve colours: flag 1 and flag
        /// 13 are both red, and flag 12 is magenta. Every residue has a case, so the colour set
        /// before the loop is always replaced for each drawn vertex.
        /// </summary>
        private void DrawSelectedVertice_ByPoint() {
            Mesh m = meshRecord.Mesh;
            Gl.glColor3f(1.0f, 0.4f, 0.4f);
            Gl.glPointSize(pointSize + 4);
            unsafe {
                fixed(double* pVertexPos = m.VertexPos) {
                    Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new System.IntPtr(pVertexPos));
                    Gl.glBegin(Gl.GL_POINTS);
                    for(int i = 0; i < m.VertexCount; i++) {
                        if(m.Flag[i] != 0) {
                            switch(m.Flag[i] % 12) {
                                case 0: Gl.glColor3f(1.0f, 0f, 1.0f); break;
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
                            Gl.glVertex3dv(new IntPtr(pVertexPos + i * 3));
                        }
                    }
                    Gl.glEnd();
                    Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
                }
            }
        }

        /// <summary>
        /// Temporarily replaces both matrices with a pixel-space mapping, 0..Width by 0..Height
        /// with y growing upward, and pops them afterwards so the 3D view is untouched. The mouse
        /// positions are read as pixels in that space. The rectangle is filled green with depth
        /// testing off so it is never hidden by the mesh.
        /// </summary>
        private void DrawSelectionRect() {
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, Width, 0, Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glColor3f(0f, 1f, 0f);
            Gl.glRectd(mouseDownPosition.x, mouseDownPosition.y, currMousePosition.x, currMousePosition.y);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }
        /// <summary>
        /// Normalises the drag into a top-left corner s and a size t. A drag from (300,50) to
        /// (100,200) gives s=(100,50) and t=(200,150). Shift adds hits (Flag=1), Control removes
        /// them (Flag=0), and a plain drag overwrites the flag of every vertex that projects inside
        /// the window. Vertices projecting outside the window keep their flags in all three modes.
        /// </summary>
        private void SelectVertexByRect() {
            Vector2d s = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d t = Vector2d.Max(mouseDownPosition, currMousePosition) - s;
            Rectangle rect = new Rectangle((int)s.x, (int)s.y, (int)t.x, (int)t.y);
            Rectangle rect2 = new Rectangle(0, 0, Width, Height);
            OpenGLProjector glproj = new OpenGLProjector();
            Mesh m = meshRecord.Mesh;
            Boolean dTesting = true;
            double dTolerance = depthTolerance;
            if((Control.ModifierKeys & Keys.Shift) == Keys.Shift) {
                for(int i = 0, j = 0; i < m.VertexCount; i++, j += 3) {
                    Vector3d p = glproj.Project(m.VertexPos, j);
                    if(rect2.Contains((int)p.x, (int)p.y)) {
                        Boolean t2 = rect.Contains((int)p.x, (int)p.y);
                        // dTesting is always true here, so the short-circuit skips the depth
                        // comparison and vertices hidden behind the surface are selected too.
                        t2 &= (dTesting == true || (glproj.GetDepthValue((int)p.x, (int)p.y) - p.z) >= dTolerance);
                        if(t2) {
                            m.Flag[i] = 1;
                        }
                    }
                }
            }
            else if((Control.ModifierKeys & Keys.Control) == Keys.Control) {
                for(int i = 0, j = 0; i < m.VertexCount; i++, j += 3) {
                    Vector3d p = glproj.Project(m.VertexPos, j);
                    if(rect2.Contains((int)p.x, (int)p.y)) {
                        Boolean t2 = rect.Contains((int)p.x, (int)p.y);
                        t2 &= (dTesting == true || (glproj.GetDepthValue((int)p.x, (int)p.y) - p.z) >= dTolerance);
                        if(t2) {
                            m.Flag[i] = 0;
                        }
                    }
                }
            }
            else {
                for(int i = 0, j = 0; i < m.VertexCount; i++, j += 3) {
                    Vector3d p = glproj.Project(m.VertexPos, j);
                    if(rect2.Contains((int)p.x, (int)p.y)) {
                        Boolean t2 = rect.Contains((int)p.x, (int)p.y);
                        t2 &= (dTesting == true || (glproj.GetDepthValue((int)p.x, (int)p.y) - p.z) >= dTolerance);
                        m.Flag[i] = (t2 ? (byte)1 : (byte)0);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one point at a world position with lighting off. Afterwards the point size is 1
        /// and lighting is enabled, whatever they were before.
        /// </summary>
        private void DrawUserPoint(Vector3d p, Color c, float size) {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glPointSize(size);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glBegin(Gl.GL_POINTS);
            Gl.glVertex3d(p.x, p.y, p.z);
            Gl.glEnd();
            Gl.glPointSize(1);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Same as DrawUserPoint for a list, inside a single glBegin/glEnd. An empty list draws
        /// nothing but still leaves point size 1 and lighting enabled.
        /// </summary>
        private void DrawUserPoints(List<Vector3d> pts, Color c, float size) {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glPointSize(size);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glBegin(Gl.GL_POINTS);
            foreach(Vector3d p in pts) {
                 Gl.glVertex3d(p.x, p.y, p.z);
            }
            Gl.glEnd();
            Gl.glPointSize(1);
            Gl.glEnable(Gl.GL_LIGHTING);
        }
        /// <summary>
        /// Draws graph nodes as 10-pixel green points and each edge as a red segment between its
        /// start and end node positions. Lighting is off while drawing and re-enabled at the end.
        /// </summary>
        private void DrawGraph(ComponentGraph g) {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glColor3ub((byte)(0), (byte)(255), (byte)(0));
            Gl.glPointSize(10);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (ComponentGraphNode node in g.nodes) {
                Gl.glVertex3d(node.pos.x, node.pos.y, node.pos.z);
            }
            Gl.glEnd();
            Gl.glPointSize(1);
            Gl.glColor3ub((byte)(255), (byte)(0), (byte)(0));

            Gl.glLineWidth(1f);
            Gl.glBegin(Gl.GL_LINES);
            foreach (ComponentGraphEdge edge in g.edges) {
                Gl.glVertex3d(edge.start.pos.x, edge.start.pos.y, edge.start.pos.z);
                Gl.glVertex3d(edge.end.pos.x, edge.end.pos.y, edge.end.pos.z);
            }
            Gl.glEnd();
            Gl.glLineWidth(1f);
            Gl.glEnable(Gl.GL_LIGHTING);
        }



        /// <summary>
        /// Clears every vertex flag, then sets Flag=1 on the one visible vertex nearest to u in
        /// window pixels. Squared distance is compared because it orders candidates the same way as
        /// true distance without a square root. If no vertex qualifies, minDistIndex stays -1 and
        /// all flags remain 0. The projector cached by ObtainGLProjector is used instead of a fresh
        /// one.
        /// </summary>
        private void SelectVertexByPoint(Vector2d u) {
            Mesh m = meshRecord.Mesh;
            double dTolerance = depthTolerance;
            ObtainGLProjector();
            OpenGLProjector glproj = glProjector;
            Rectangle rect2 = new Rectangle(0, 0, Width, Height);
            double minDist = Double.MaxValue;
            int minDistIndex = -1;
            for(int i = 0, j = 0; i < m.VertexCount; i++, j += 3) {
                m.Flag[i] = 0;
                Vector3d p = glproj.Project(m.VertexPos, j);
                // A vertex counts as visible when its projected depth p.z is at most the
                // depth-buffer value at its truncated pixel minus depthTolerance. This filters out
                // vertices occluded by nearer surfaces.
                if(rect2.Contains((int)p.x, (int)p.y) && (glproj.GetDepthValue((int)p.x, (int)p.y) - p.z) >= dTolerance) {
                    double a = u.x - p.x;
                    double b = u.y - p.y;
                    double d = a * a + b * b;
                    if(d < minDist) {
                        minDist = d;
                        minDistIndex = i;
                    }
                }
            }
            if(minDistIndex != -1) {
                m.Flag[minDistIndex] = 1;
            }
        }

        /// <summary>
        /// Picks the face whose DualVertexPos entry (three doubles per face) projects nearest to
        /// currMousePosition, using the same window and depth checks as vertex picking. Vertex
        /// flags are left alone. selectedFace becomes -1 when nothing qualifies, and that value is
        /// printed as well.
        /// </summary>
        private void SelectFaceByPoint() {
            Mesh m = meshRecord.Mesh;
            double dTolerance = depthTolerance;
            OpenGLProjector glproj = new OpenGLProjector();
            Rectangle rect2 = new Rectangle(0, 0, Width, Height);
            double minDist = Double.MaxValue;
            int minDistIndex = -1;
            Vector2d u = currMousePosition;
            for(int i = 0, j = 0; i < m.FaceCount; i++, j += 3) {
                Vector3d p = glproj.Project(m.DualVertexPos, j);
                if(rect2.Contains((int)p.x, (int)p.y) && (glproj.GetDepthValue((int)p.x, (int)p.y) - p.z) >= dTolerance) {
                    double a = u.x - p.x;
                    double b = u.y - p.y;
                    double d = a * a + b * b;
                    if(d < minDist) {
                        minDist = d;
                        minDistIndex = i;
                    }
                }
            }
            selectedFace = minDistIndex;
            Program.OutputText("Selected face: " + minDistIndex, true); 
        }

        /// <summary>
        /// Applies the same nearest-visible-vertex rule as SelectVertexByPoint, including clearing
        /// all flags and marking the winner. It also returns the chosen index, or -1 when no vertex
        /// passes the checks.
        /// </summary>
        private int PickSelectedVertexByPoint(Vector2d u) {
            Mesh m = meshRecord.Mesh;
            double dTolerance = depthTolerance;
            ObtainGLProjector();
            OpenGLProjector glproj = this.glProjector;
            Rectangle rect2 = new Rectangle(0, 0, Width, Height);
            double minDist = Double.MaxValue;
            int minDistIndex = -1;
            for(int i = 0, j = 0; i < m.VertexCount; i++, j += 3) {
                m.Flag[i] = 0;
                Vector3d p = glproj.Project(m.VertexPos, j);
                if(rect2.Contains((int)p.x, (int)p.y) && (glproj.GetDepthValue((int)p.x, (int)p.y) - p.z) >= dTolerance) {
                    double a = u.x - p.x;
                    double b = u.y - p.y;
                    double d = a * a + b * b;
                    if(d < minDist) {
                        minDist = d;
                        minDistIndex = i;
                    }
                }
            }
            if(minDistIndex != -1) {
                m.Flag[minDistIndex] = 1;
            }
            return minDistIndex;
        }

        /// <summary>
        /// Writes the 4x4 matrix row by row, one value per line, 16 lines in all. The text uses the
        /// current culture's number format.
        /// </summary>
        public void SaveTransformationMatrix(StreamWriter sw) {
            for(int i = 0; i < 4; i++) {
                for(int j = 0; j < 4; j++) {
                    sw.WriteLine(currTransformation[i, j]);
                }
            }
        }

        /// <summary>
        /// Reads back the 16 lines in the order SaveTransformationMatrix writes them. Index i maps
        /// to row i/4 and column i%4, so i=6 fills [1,2]. A short file makes ReadLine return null
        /// and Double.Parse throw. Text in another culture's format can also fail to parse.
        /// </summary>
        public void LoadTransformationMatrix(StreamReader sw) {
            currTransformation = new Matrix4d();
            for(int i = 0; i < 16; i++) {
                String t = sw.ReadLine();
                int j = i / 4;
                int k = i % 4;
                currTransformation[j, k] = Double.Parse(t);
            }
        }

        public void SetMainStrokeColor(Color c){
            strokeColor = c;
        }
        /// <summary>
        /// Resets the user's session state: strokes, the selected component, the component graph,
        /// cuboid components and reference contact points. The two lists are null-checked because
        /// they may not exist yet. Refresh triggers a redraw without them.
        /// </summary>
        public void Clear(){
            ClearStrokes();
            selectcomponent = null;
            componentGraph = null;
            if(cuboidMeshComponents!=null)
                cuboidMeshComponents.Clear();
            if (referenceContactPoints != null)
                referenceContactPoints.Clear();
            this.Refresh();
        }
        /// <summary>
        /// Empties both the in-progress and the finished stroke and annotation lists, then redraws.
        /// </summary>
        public void ClearStrokes() {
            screenAnnotatePoints.Clear();
            allScreenAnnotatePoints.Clear();
            allScreenStrokePoints.Clear();
            screenStrokePoints.Clear();
            this.Refresh();
        }
        /// <summary>
        /// Draws the stroke currently being drawn plus every finished stroke, all in black at width
        /// 2.
        /// </summary>
        private void DrawObjectStrokes() {
            DrawStroke(screenStrokePoints, Color.Black, 2f);
            foreach (var stroke in allScreenStrokePoints) {
                DrawStroke(stroke, Color.Black, 2f);
            }
        }

        /// <summary>
        /// Annotation strokes use the same layout as object strokes but are orange and 7 pixels
        /// wide, so they stand out.
        /// </summary>
        private void DrawAnnotateStrokes() {
            Color annotationColor = Color.Orange;
            DrawStroke(screenAnnotatePoints, annotationColor, 7f);
            foreach (var stroke in allScreenAnnotatePoints) {
                DrawStroke(stroke, annotationColor, 7f);
            }
        }
        /// <summary>
        /// Draws a screen-space polyline in the same pushed pixel projection as the selection
        /// rectangle. Null or empty strokes return before any GL change. A dot of the line width is
        /// drawn at every sample to round the joins, and a one-sample stroke, which a line strip
        /// cannot show, appears as a single dot. Lighting is left disabled afterwards.
        /// </summary>
        private void DrawStroke(List<Vector2d> stroke, Color c, float width) {
            if (stroke == null || stroke.Count < 1) return;
            {
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPushMatrix();
                Gl.glLoadIdentity();
                Glu.gluOrtho2D(0, Width, 0, Height);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPushMatrix();
                Gl.glLoadIdentity();

                Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);
                Gl.glDisable(Gl.GL_CULL_FACE);
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDisable(Gl.GL_LIGHTING);

                Gl.glColor3ub(c.R, c.G, c.B);
                Gl.glLineWidth(width);
                {
                    Gl.glEnable(Gl.GL_LINE_SMOOTH);
                    Gl.glBegin(Gl.GL_LINE_STRIP);
                    foreach (Vector2d p in stroke) {
                        Gl.glVertex2d(p.x, p.y);
                    }
                    Gl.glEnd();

                    Gl.glPointSize(width);
                    Gl.glBegin(Gl.GL_POINTS);
                    foreach (Vector2d p in stroke) {
                        Gl.glVertex2d(p.x, p.y);
                    }
                    Gl.glEnd();
                    Gl.glLineWidth(1f);
                    Gl.glDisable(Gl.GL_LINE_SMOOTH);
                }
                Gl.glEnable(Gl.GL_CULL_FACE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);

                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPopMatrix();
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPopMatrix();
            }
        }
        /// <summary>
        /// Splits the mesh into connected components with a breadth-first search over AdjVV.
        /// Vertices are marked visited when enqueued, so each vertex joins exactly one component
        /// once. Nothing happens when there is no mesh, and an empty mesh yields an empty list that
        /// replaces the old one.
        /// </summary>
        public void DividMeshIntoCompnents() {
            if (meshRecord == null || meshRecord.Mesh == null){
                return;
            }
            List<MeshComponent> meshComponents = new List<MeshComponent>();
            Mesh m = meshRecord.Mesh;
            int numVertices = m.VertexCount;
            bool[] visitedVertices = new bool[numVertices];
            double[] vertexDisplacement = m.VertexPos;

            for (int v = 0; v < numVertices; v++) {
                if (!visitedVertices[v]) {
                    visitedVertices[v] = true;
                    List<int> vValues = new List<int>();
                    Queue<int> queue = new Queue<int>();
                    queue.Enqueue(v);
                    while (queue.Count > 0) {
                        int vindex = queue.Dequeue();
                        vValues.Add(vindex);
                        foreach (int vthNeighbor in m.AdjVV[vindex]) {
                            if (!visitedVertices[vthNeighbor]) {
                                visitedVertices[vthNeighbor] = true;
                                queue.Enqueue(vthNeighbor);
                            }
                        }
                    }
                    // Faces are gathered from AdjVF into a set, so a face touching several of the
                    // component's vertices is stored once. A vertex with no adjacent faces forms a
                    // component with no faces.
                    Set<int> fValues = new Set<int>();
                    foreach (int vindex in vValues) {
                        foreach (int faceindex in m.AdjVF[vindex]) {
                            fValues.Add(faceindex);
                        }
                    }
                    // Copies positions in BFS order, so entry k of vertexPos (three doubles)
                    // belongs to global vertex vValues[k].
                    List<double> vertexPos = new List<double>();
                    foreach (int vindex in vValues) {
                        int vindex3 = vindex * 3;
                        vertexPos.Add(vertexDisplacement[vindex3]);
                        vertexPos.Add(vertexDisplacement[vindex3 + 1]);
                        vertexPos.Add(vertexDisplacement[vindex3 + 2]);
                    }

                    MeshComponent c = new MeshComponent(vValues.ToArray(), vertexPos.ToArray(), fValues.ToArray());
                    c.FindBoundingBox();
                    meshComponents.Add(c);
                }
            }
            // The new list replaces any earlier components before AssignComponnetIndex runs on it.
            this.meshComponents = meshComponents;
            AssignComponnetIndex();
        }

        /// <summary>
        /// Draws component bounding boxes in layers: every component in cornflower blue, then
        /// selected components and selectcomponent in lime, the source in yellow and the target in
        /// rosy brown. A box in several roles is drawn once per role, in this order.
        /// </summary>
        private void DrawMeshComponentsBoxes() {
            if (meshComponents != null)
            foreach (MeshComponent mc in meshComponents) {
                DrawCuboid3D(mc.boundingBox, Color.CornflowerBlue, 1f);
            }

            foreach(var mc in selectedMeshComponents) {
                DrawCuboid3D(mc.boundingBox, Color.Lime, 1f);
            }
            if (selectcomponent != null) {
                DrawCuboid3D(selectcomponent.boundingBox, Color.Lime, 1f);
            }

            if (sourcecomponent != null) {
                DrawCuboid3D(sourcecomponent.boundingBox, Color.Yellow, 1f);
            }
            if (targetcomponent != null) {
                DrawCuboid3D(targetcomponent.boundingBox, Color.RosyBrown, 1f);
            }
        }
    }

}
