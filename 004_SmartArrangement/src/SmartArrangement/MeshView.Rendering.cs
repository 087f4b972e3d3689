/*
 * Renders a mesh and its overlays with the fixed-function OpenGL pipeline, and picks vertices or
 * faces under the mouse. Setup methods fix the lights, the material and the projection. Drawing
 * methods pin the mesh's flat vertex, normal and index arrays and pass them to GL, either as
 * client arrays or through immediate-mode calls. Selection methods project each vertex to window
 * coordinates and write meshRecord.Mesh.Flag, which DrawSelectedVertice_ByPoint then reads to
 * colour the picks. Most draw methods toggle lighting, culling, depth test or polygon mode without
 * restoring the earlier value, so whatever state one call leaves behind shapes the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Tao.OpenGl;
using Tao.Platform.Windows;
using MyGeometry;
using MyPointCloud;

using System.Windows.Forms;
using System.IO;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.GPU;
using HeuristicLab.Optimization;
using HeuristicLab.Problems.Programmable;
using HeuristicLab.Data;
using HeuristicLab.Core;
using HeuristicLab.Analysis;
using HeuristicLab.Parameters;
using HeuristicLab.Operators;
using HeuristicLab.Encodings.LinearLinkageEncoding;
using HeuristicLab.Random;
using HeuristicLab.Algorithms.GeneticAlgorithm;



namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        #region set for light and material related

        /// <summary>
        /// Sets up three directional lights (fourth component 0), so only their direction matters,
        /// not their distance to the mesh. GL transforms these positions by the modelview matrix
        /// that is current at this call, so calling it before or after the view transform decides
        /// whether the lights move with the camera.
        /// </summary>
        private void SetDefaultLight()
        {
            float[] position0 = { 0.1f, 0.1f, -0.02f, 0.0f };
            float[] position1 = { -0.1f, 0.1f, -0.02f, 0.0f };
            float[] position2 = { 0.0f, 0.0f, 0.1f, 0.0f };


            // Uses a slightly cool light, a slightly warm light and a white light along +z; each
            // colour serves as both the diffuse and the specular term of its light.
            float[] color0 = { 0.7f, 0.7f, 0.8f, 1.0f };
            float[] color1 = { 0.8f, 0.7f, 0.7f, 1.0f };
            float[] color2 = { 1.0f, 1.0f, 1.0f, 1.0f };


            Gl.glEnable(Gl.GL_LIGHT0);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, position0);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, color0);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, color0);


            Gl.glEnable(Gl.GL_LIGHT1);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_POSITION, position1);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_DIFFUSE, color1);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_SPECULAR, color1);


            Gl.glEnable(Gl.GL_LIGHT2);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_POSITION, position2);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_DIFFUSE, color2);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_SPECULAR, color2);
        }

        /// <summary>
        /// Sets one material for front and back faces, so back faces shown while culling is off are
        /// lit the same way. Shininess 120 lies inside GL's allowed range of 0 to 128.
        /// DrawFlatShaded and DrawSphere overwrite the diffuse term, so this diffuse only holds
        /// until one of them runs.
        /// </summary>
        private void SetDefaultMaterial()
        {
            float[] ambient = { 0.1f, 0.1f, 0.1f, 1.0f };
            float[] diffuse = { 0.7f, 0.7f, 0.5f, 1.0f };
            float[] specular = { 1.0f, 1.0f, 1.0f, 1.0f };
            float[] shininess = { 120 };

            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT, ambient);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, diffuse);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SPECULAR, specular);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SHININESS, shininess);
        }

        #endregion

        #region set matrix

        /// <summary>
        /// Sets an orthographic projection whose shorter window side spans exactly one unit, which
        /// keeps the aspect ratio. Example: an 800 by 600 control gives p = 800 / 600 / 2 ≈ 0.667,
        /// so x runs from -0.667 to 0.667 and y from -0.5 to 0.5. The near/far range of ±100 keeps
        /// deep models inside the clip volume. The modelview is reset to identity, so any view
        /// transform must be applied after this call.
        /// </summary>
        private void InitMatrix_Ortho()
        {
            double w = base.Size.Width, h = base.Size.Height;
            Gl.glViewport(0, 0, base.Size.Width, base.Size.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();

            if (w > h)
            {
                double p = w / h / 2.0;
                Gl.glOrtho(-p, p, -0.5, 0.5, -100, 100);
            }
            else
            {
                double p = h / w / 2.0;
                Gl.glOrtho(-0.5, 0.5, -p, p, -100, 100);
            }

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
        }

        /// <summary>
        /// Sets a perspective projection: a 60 degree vertical field of view at the window's
        /// aspect, near plane 0.01, far plane 100, and a camera at (0,0,1) looking at the origin
        /// with +y up. Like the ortho version it resets the modelview, so the current
        /// transformation has to be multiplied in afterwards.
        /// </summary>
        private void InitMatrix()
        {
            double w = base.Size.Width, h = base.Size.Height;
            Gl.glViewport(0, 0, base.Size.Width, base.Size.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Glu.gluPerspective(60, w / h, 0.01, 100);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Glu.gluLookAt(0, 0, 1, 0, 0, 0, 0, 1, 0);
        }

        #endregion

        #region point drawing

        /// <summary>
        /// Draws the points in immediate mode at a fixed 5-pixel size. The point size is reset to 1
        /// afterwards, but the current colour stays at c.
        /// </summary>
        private void DrawPoints(List<Vector3d> points, Color c)
        {
            Gl.glPointSize(5.0f);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (var v in points)
            {
                Gl.glVertex3d(v.x, v.y, v.z);
            }
            Gl.glEnd();
            Gl.glPointSize(1.0f);
        }


        /// <summary>
        /// vpos and color hold packed xyz and rgb triples, with colour components as doubles in
        /// GL's 0-to-1 range. The point count is vpos.Length / 3, so color must hold at least that
        /// many triples; for example, 12 doubles in vpos draw 4 points and read 12 colour values.
        /// </summary>
        private void DrawPoints(double[] vpos, double[] color)
        {
            // Binds this control's rendering context before any GL call is issued.
            base.MakeCurrent();

            // The enlarged point size is not reset here, so later point drawing inherits it unless
            // it sets its own size.
            Gl.glPointSize(pointSize + 5);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);
            unsafe
            {
                // fixed pins both arrays so the garbage collector cannot move them while
                // glDrawArrays reads through the raw pointers. The pointers are valid only inside
                // this block, which is why the client arrays are disabled right after it.
                fixed (double* vp = vpos)
                fixed (double* cp = color)
                {
                    Gl.glColorPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(cp));
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vp));
                    Gl.glDrawArrays(Gl.GL_POINTS, 0, vpos.Length / 3);
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
        }


        /// <summary>
        /// Draws every vertex of the current mesh as a point, in pointColor at pointSize.
        /// meshRecord must be non-null, which is not the case after Clear.
        /// </summary>
        private void DrawPoints()
        {
            var m = meshRecord.Mesh;

            base.MakeCurrent();

            Gl.glPointSize(pointSize);

            var c = pointColor;
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            unsafe
            {
                // VertexPos is a flat array of xyz triples, hence stride 0 and m.VertexCount
                // points.
                fixed (double* vp = m.VertexPos) 
                {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vp));
                    Gl.glDrawArrays(Gl.GL_POINTS, 0, m.VertexCount);
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);

        }

        #endregion



        #region mesh drawing


        /// <summary>
        /// Draws indexed triangles as outlines. FaceIndex holds three vertex indices per face, so
        /// FaceCount * 3 indices are read. Lighting is turned off so the lines show the flat colour
        /// c.
        /// </summary>
        private unsafe void DrawWireframe(Mesh m, Color c)
        {
            if (m == null)
            {
                return;
            }

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);
            
            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(1.0f);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);


            fixed (double* vp = m.VertexPos)
            fixed (int* ip = m.FaceIndex)
            {
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vp));
                Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr(ip));
                
            }

            // Culling and lighting are re-enabled whatever their earlier state, and polygon mode
            // stays GL_LINE. Code that fills polygons afterwards has to set GL_FILL itself, as
            // DrawSmoothShaded and DrawFlatShaded_Color do.
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_LIGHTING);
            
        }

        /// <summary>
        /// Flat shading with one normal per face. Because lighting is on, the colour is given as
        /// the material's diffuse term, and it stays the material diffuse for later lit drawing.
        /// Polygon mode is not set here, so after DrawWireframe this draws outlines.
        /// </summary>
        private unsafe void DrawFlatShaded(Mesh m, Color c)
        {
            if (m == null)
            {
                return;
            }

             float[] cc ={c.R/255.0f, c.G/255.0f, c.B/255.0f,1};
              Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, cc);
       
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            fixed (double* vp = m.VertexPos)
            fixed (double* np = m.FaceNormal)
            fixed (int* ip = m.FaceIndex)
            {
                Gl.glBegin(Gl.GL_TRIANGLES);
                // i counts faces and j = 3 * i indexes both FaceNormal and FaceIndex. Example:
                // face 2 gives j = 6, so its normal is FaceNormal[6..8] and its corners start at
                // VertexPos[ip[6] * 3], VertexPos[ip[7] * 3] and VertexPos[ip[8] * 3].
                for (int i = 0, j = 0; i < m.FaceCount; i++, j += 3)
                {
                    Gl.glNormal3dv(new IntPtr(np + j));
                    Gl.glVertex3dv(new IntPtr(vp + ip[j] * 3));
                    Gl.glVertex3dv(new IntPtr(vp + ip[j + 1] * 3));
                    Gl.glVertex3dv(new IntPtr(vp + ip[j + 2] * 3));
                }
                Gl.glEnd();
            }


            Gl.glDisable(Gl.GL_LIGHTING);
   
        }

        /// <summary>
        /// Colours each face by its cluster. faceClusterIndex must hold exactly one entry per face,
        /// and each entry must be a valid index into colorMall. A missing mesh, a missing cluster
        /// array or a length mismatch makes it draw nothing.
        /// </summary>
        private unsafe void DrawFlatShaded_Color(Mesh m)
        {
            if (m == null || faceClusterIndex == null || faceClusterIndex.Length != m.FaceCount)
            {
                return;
            }

            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);


            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            fixed (double* vp = m.VertexPos)
            fixed (double* np = m.FaceNormal)
            fixed (int* ip = m.FaceIndex)
            {
                Gl.glBegin(Gl.GL_TRIANGLES);

                for (int i = 0, j = 0; i < m.FaceCount; i++, j += 3)
                {
                    // With lighting enabled, glColor changes the shaded result only while
                    // GL_COLOR_MATERIAL is on, and that state is not set in this method.
                    Color c = colorMall[faceClusterIndex[i]];
                    Gl.glColor3ub(c.R, c.G, c.B);
                    Gl.glNormal3dv(new IntPtr(np + j));
                    Gl.glVertex3dv(new IntPtr(vp + ip[j] * 3));
                    Gl.glVertex3dv(new IntPtr(vp + ip[j + 1] * 3));
                    Gl.glVertex3dv(new IntPtr(vp + ip[j + 2] * 3));
                }

                Gl.glEnd();
            }

            Gl.glDisable(Gl.GL_LIGHTING);

        }

        /// <summary>
        /// Gouraud shading from per-vertex normals. VertexNormal must hold one xyz triple per
        /// vertex, parallel to VertexPos, because both arrays are fetched with the same element
        /// indices. GL_NORMALIZE rescales normals that any scaling in the modelview would otherwise
        /// stretch.
        /// </summary>
        private unsafe void DrawSmoothShaded(Mesh m, Color c)
        {
            if (m == null)
            {
                return;
            }

            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);


            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glColor3ub(c.R, c.G, c.B);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            fixed (double* vp = m.VertexPos)
            fixed (double* np = m.VertexNormal)
            fixed (int* ip = m.FaceIndex)
            {
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vp));
                Gl.glNormalPointer(Gl.GL_DOUBLE, 0, new IntPtr(np));
                Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr(ip));
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);
            Gl.glDisable(Gl.GL_LIGHTING);

        }


        /// <summary>
        /// Draws a see-through overlay at alpha 60 of 255 (about 24 percent opacity) with standard
        /// over-blending. Depth testing is off, so the mesh blends over everything already drawn
        /// without hiding itself or later geometry. Culling drops faces of the culled side (back
        /// faces under GL defaults), so overlapping layers are not blended twice.
        /// </summary>
        private unsafe void DrawTransparent(Mesh m, Color c)
        {
            if (m == null)
            {
                return;
            }

            byte alpha = 60;

            // Both the server and client attribute stacks are pushed first, so the pops at the end
            // restore every state this method changes, including blending, culling and depth test.
            Gl.glPushClientAttrib(Gl.GL_CLIENT_VERTEX_ARRAY_BIT);
            Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
            Gl.glShadeModel(Gl.GL_FLAT);


            
            Gl.glEnable(Gl.GL_NORMALIZE);
            // Lighting is off, so the alpha passed to glColor4ub reaches blending directly.
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);


            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);


            
            Gl.glColor4ub(c.R, c.G, c.B, alpha);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            fixed (double* vp = m.VertexPos)
            fixed (double* np = m.VertexNormal)
            fixed (int* ip = m.FaceIndex)
            {
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)vp);
                Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)np);
                Gl.glDrawElements(Gl.GL_TRIANGLES, 3 * m.FaceCount, Gl.GL_UNSIGNED_INT, (IntPtr)ip);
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


        #endregion


        #region selection-related

        /// <summary>
        /// Highlights flagged vertices. Each vertex with a non-zero Flag gets a colour from a
        /// 12-entry cycle keyed by Flag % 12, so Flag 1 and Flag 13 are both red and Flag 12 is
        /// magenta. Vertices with Flag 0 are skipped.
        /// </summary>
        private unsafe void DrawSelectedVertice_ByPoint()
        {
            Mesh m = meshRecord.Mesh;

            // This colour is replaced by the switch below for every vertex that is drawn.
            Gl.glColor3f(1, 0.4f, 0.4f);
            Gl.glPointSize(pointSize + 4);
            fixed (double* vp = m.VertexPos)
            {
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vp));
                Gl.glBegin(Gl.GL_POINTS);

                for (int i = 0; i < m.VertexCount; i++)
                {              
                    if (m.Flag[i] != 0)
                    {
                        switch (m.Flag[i] % 12)
                        {
                            case 0:
                                Gl.glColor3f(1, 0, 1);
                                break;
                            case 1:
                                Gl.glColor3f(1, 0, 0);
                                break;
                            case 2:
                                Gl.glColor3f(0, 1, 0);
                                break;
                            case 3:
                                Gl.glColor3f(0, 0, 1);
                                break;
                            case 4:
                                Gl.glColor3f(1, 1, 0);
                                break;
                            case 5:
                                Gl.glColor3f(0, 1, 1);
                                break;
                            case 6:
                                Gl.glColor3f(0.5f, 0, 0);
                                break;
                            case 7:
                                Gl.glColor3f(0, 0.5f, 0);
                                break;
                            case 8:
                                Gl.glColor3f(0, 0, 0.5f);
                                break;
                            case 9:
                                Gl.glColor3f(0.5f, 0.5f, 0);
                                break;
                            case 10:
                                Gl.glColor3f(0, 0.5f, 0.5f);
                                break;
                            case 11:
                                Gl.glColor3f(0.5f, 0, 0.5f);
                                break;

                        }
                        // Reads the position straight from the pinned array at offset 3 * i.
                        Gl.glVertex3dv(new IntPtr(vp + i * 3));
                    }
                }

                Gl.glEnd();
                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            }
        }


        /// <summary>
        /// Draws the screen-capture rectangle as a red outline in pixel coordinates. The projection
        /// is replaced by a window-sized 2D ortho with its origin at the bottom-left, so
        /// screenCapRect must be given in that system. Both matrices are pushed and popped, so the
        /// 3D view survives. Polygon mode is left at GL_LINE, and culling and depth test are
        /// re-enabled whatever their earlier state.
        /// </summary>
        private void DrawScreenCapRect()
        {
            //here we use a trick to ensure exact 1d by 1d stroke
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, base.Width, 0, base.Height);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glColor3f(1, 0, 0);
            Gl.glRectd(screenCapRect.X, screenCapRect.Y, screenCapRect.X + screenCapRect.Width, screenCapRect.Height + screenCapRect.Y);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }


        /// <summary>
        /// Uses the same pixel-space setup as DrawScreenCapRect, but fills the rectangle between
        /// the drag start and the current mouse position. glRectd accepts the two corners in any
        /// order, so dragging up-left works too. Polygon mode is left at GL_FILL.
        /// </summary>
        private void DrawSelectionRect()
        {
            //here we use a trick to ensure exact 1d by 1d stroke
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, base.Width, 0, base.Height);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glColor3f(1, 0, 0);
            Gl.glRectd(mouseDownPosition.x, mouseDownPosition.y, currMousePosition.x, currMousePosition.y);

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Selects vertices whose window projection falls in the dragged rectangle. Min and Max
        /// normalise the drag corners; for example, a drag from (200, 50) to (100, 150) gives
        /// corner (100, 50) and a size of 100 by 100. Rectangle.Contains includes the left and top
        /// edges but excludes the right and bottom ones, so a zero-size rectangle contains nothing.
        /// </summary>
        private void SelectVertexByRect()
        {
            Vector2d topleft = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d botright = Vector2d.Max(mouseDownPosition, currMousePosition);
            Vector2d rectsize = botright - topleft;
            Rectangle selectionrect = new Rectangle((int)topleft.x, (int)topleft.y, (int)rectsize.x, (int)rectsize.y);
            Rectangle screenrect = new Rectangle(0, 0, base.Width, base.Height);

            OpenGLProjector projector = new OpenGLProjector();
            Mesh m = meshRecord.Mesh;
            // With neglectdepthvalue true the depth comparison short-circuits, so GetDepthValue is
            // never called and vertices hidden behind other surfaces are selected as well.
            bool neglectdepthvalue = true;
  
            double depthTolerance = this.depthTolerance;

            // Shift adds to the selection by setting Flag to 1. Control removes by setting it to
            // 0. With neither key, the on-screen vertices are reset to exactly the rectangle's
            // contents. Shift is tested first, so Shift plus Control adds.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift) //add selection
            {

                for (int i = 0, j = 0; i < m.VertexCount; i++, j += 3)
                {
                    // The projector reads the vertex at offset j = 3 * i of the flat VertexPos
                    // array.
                    Vector3d winpos = projector.Project(m.VertexPos, j);
                    // Vertices that project outside the window are skipped, so their Flag keeps
                    // its previous value in every mode.
                    if (screenrect.Contains((int)winpos.x, (int)winpos.y))
                    {
                        bool isInselectionrect = selectionrect.Contains((int)winpos.x, (int)winpos.y);
                        isInselectionrect &= neglectdepthvalue || projector.GetDepthValue((int)winpos.x, (int)winpos.y) - winpos.z >= depthTolerance;
                        if (isInselectionrect)
                        {
                            m.Flag[i] = 1;
                        }
                    }
                }


            }
            else if ((Control.ModifierKeys & Keys.Control) == Keys.Control) //deletion selection
            {

                for (int i = 0, j = 0; i < m.VertexCount; i++, j += 3)
                {
                    Vector3d winpos = projector.Project(m.VertexPos, j);
                    if (screenrect.Contains((int)winpos.x, (int)winpos.y))
                    {
                        bool isInselectionrect = selectionrect.Contains((int)winpos.x, (int)winpos.y);
                        isInselectionrect &= neglectdepthvalue || projector.GetDepthValue((int)winpos.x, (int)winpos.y) - winpos.z >= depthTolerance;
                        if (isInselectionrect)
                        {
                            m.Flag[i] = 0;
                        }
                    }
                }
            }
            else // new selection
            {
                for (int i = 0, j = 0; i < m.VertexCount; i++, j += 3)
                {
                    Vector3d winpos = projector.Project(m.VertexPos, j);
                    if (screenrect.Contains((int)winpos.x, (int)winpos.y))
                    {
                        bool flag = selectionrect.Contains((int)winpos.x, (int)winpos.y);
                        flag &= neglectdepthvalue || projector.GetDepthValue((int)winpos.x, (int)winpos.y) - winpos.z >= depthTolerance;

                        // Every in-window vertex is overwritten, so a click without a drag clears
                        // them all.
                        m.Flag[i] = (byte)(flag ? 1 : 0);
                    }

                }
            }
        }

        /// <summary>
        /// Draws one marker point at the given pixel size with lighting off. It then resets the
        /// size to 1 and turns lighting back on, whether or not lighting was on before.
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
        /// List version of DrawUserPoint with the same state changes. An empty list draws nothing
        /// but still toggles lighting.
        /// </summary>
        private void DrawUserPoints(List<Vector3d> pts, Color c, float size)
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glPointSize(size);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (var v in pts)
            {
                Gl.glVertex3d(v.x, v.y, v.z);
            }
            Gl.glEnd();
            Gl.glPointSize(1.0f);

            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws a ComponentGraph. Edges become 3-pixel dark-grey lines from each edge's start node
        /// to its end node. Nodes become 30-pixel points coloured from colorMall by colorIndex,
        /// which must lie within colorMall. Lighting is on when the method returns.
        /// </summary>
        private void DrawGraph(ComponentGraph g)
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            Color closecolor = Color.DimGray;
            Gl.glColor3ub(closecolor.R, closecolor.G, closecolor.B);
            Gl.glLineWidth(3);
            Gl.glBegin(Gl.GL_LINES);
            foreach (var e in g.edges)
            {
                Gl.glVertex3d(e.start.pos.x, e.start.pos.y, e.start.pos.z);
                Gl.glVertex3d(e.end.pos.x, e.end.pos.y, e.end.pos.z);
            }
            Gl.glEnd();
            Gl.glLineWidth(1.0f);


            Gl.glPointSize(30);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (var v in g.nodes)
            {
                Color c = colorMall[v.colorIndex];
                Gl.glColor3ub(c.R, c.G, c.B);
                Gl.glVertex3d(v.pos.x, v.pos.y, v.pos.z);
            }
            Gl.glEnd();
            Gl.glPointSize(1.0f);

            Gl.glEnable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws the same edges as DrawGraph, but nodes become lit spheres of radius 0.04 in each
        /// node's own colour. DrawSphere switches lighting on and off around each sphere, so this
        /// method ends with lighting and normalisation disabled.
        /// </summary>
        private void DrawGraphSolid(ComponentGraph g)
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            Color closecolor = Color.DimGray;
            Gl.glColor3ub(closecolor.R, closecolor.G, closecolor.B);
            Gl.glLineWidth(3);
            Gl.glBegin(Gl.GL_LINES);
             foreach (var e in g.edges)
            {
                Gl.glVertex3d(e.start.pos.x, e.start.pos.y, e.start.pos.z);
                Gl.glVertex3d(e.end.pos.x, e.end.pos.y, e.end.pos.z);
            }
            Gl.glEnd();
            Gl.glLineWidth(1.0f);


            Gl.glEnable(Gl.GL_LIGHTING);

            #region draw nodes

           
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            {
                double nodeSphereSize = 0.04;
                foreach (var v in g.nodes)
                {
                    Color c = v.color;
                    DrawSphere(v.pos, nodeSphereSize, c);
                }
            }

            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_NORMALIZE);

            #endregion

        }

        /// <summary>
        /// Draws a tube from u to v with the given radius, plus a SkyBlue sphere at u and a sphere
        /// in colour c at v, both of half the radius. gluCylinder extends along +z, so the model is
        /// rotated by ro (the angle in degrees between +z and the u-to-v axis) about (-axis.y,
        /// axis.x, 0), which is +z crossed with the axis. Example: u = (0,0,0) and v = (1,0,0) give
        /// height 1 and ro = 90 about +y, turning +z onto +x.
        /// </summary>
        public void DrawCylinder(Vector3d u, Vector3d v, double radius, Color c)
        {
            double height = (u - v).Length();

            Vector3d orientAxis = (v - u).Normalize();
            double radius1 = radius;
            double radius0 = radius1 / 2.0;

            double ro = Math.Acos(orientAxis.z / orientAxis.Length()) * 180.0 / Math.PI;
            // One quadric object is reused for all three shapes and freed at the end.
            Glu.GLUquadric cylind = Glu.gluNewQuadric();

            Color sphereColor = Color.SkyBlue;
            Gl.glColor3ub(sphereColor.R, sphereColor.G, sphereColor.B);

            Gl.glPushMatrix();
            Gl.glTranslated(u.x, u.y, u.z);
            Glu.gluSphere(cylind, radius0, 40, 40);
            Gl.glPopMatrix();

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPushMatrix();
            Gl.glTranslated(u.x, u.y, u.z);
            Gl.glRotated(ro, -orientAxis.y, orientAxis.x, 0);
            Glu.gluCylinder(cylind, radius1, radius1, height, 40, 40);
            Gl.glPopMatrix();

            // The end sphere keeps colour c, because the colour is not changed after the cylinder;
            // the rotation does not alter a sphere's shape.
            Gl.glPushMatrix();
            Gl.glTranslated(v.x, v.y, v.z);
            Gl.glRotated(ro, -orientAxis.y, orientAxis.x, 0);
            Glu.gluSphere(cylind, radius0, 40, 40);
            Gl.glPopMatrix();

            Glu.gluDeleteQuadric(cylind);
     
        }

        /// <summary>
        /// Draws a lit sphere with 40 slices and 40 stacks. The colour is set as the material's
        /// diffuse term, which stays in effect for later lit drawing. Lighting and normalisation
        /// are left disabled on return.
        /// </summary>
        public void DrawSphere(Vector3d u, double radius, Color c)
        {
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Glu.GLUquadric spherequad = Glu.gluNewQuadric();


               float[] cc ={c.R/255.0f, c.G/255.0f, c.B/255.0f,1};
               Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, cc);
       


            Gl.glPushMatrix();
            Gl.glTranslated(u.x, u.y, u.z);
            Glu.gluSphere(spherequad, radius, 40, 40);
            Gl.glPopMatrix();

            Glu.gluDeleteQuadric(spherequad);

            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_NORMALIZE);
        }

        /// <summary>
        /// Picks one vertex from a click. Every Flag is cleared during the scan, and the visible
        /// on-screen vertex nearest to u gets Flag 1. A vertex counts as visible when the stored
        /// depth at its pixel minus its own window depth is at least depthTolerance; for example,
        /// with a tolerance of -0.001, a buffer depth of 0.5000 and a vertex depth of 0.5005 give
        /// -0.0005, which passes. Comparing squared distances picks the same vertex as true
        /// distances, without a square root.
        /// </summary>
        private void SelectVertexByPoint(Vector2d u)
        {
            Mesh m = meshRecord.Mesh;

            double depthTolerance = this.depthTolerance;


            // Called before glProjector is read; SelectFaceByPoint and SelectVertexByRect create a
            // fresh projector instead.
            ObtainGLProjector();

            OpenGLProjector projector = glProjector;
            Rectangle screenrect = new Rectangle(0, 0, base.Width, base.Height);

            double loosestscreendist = double.MaxValue;
            int candidateindex = -1;
            for (int i = 0, j = 0; i < m.VertexCount; i++, j += 3)
            {
                m.Flag[i] = 0;
                Vector3d winpos = projector.Project(m.VertexPos, j);
                if (screenrect.Contains((int)winpos.x, (int)winpos.y) && projector.GetDepthValue((int)winpos.x, (int)winpos.y) - winpos.z >= depthTolerance)
                {
                    double dx = u.x - winpos.x;
                    double dy = u.y - winpos.y;

                    double loosestscreendist2 = dx * dx + dy * dy;
                    // Strict less-than keeps the lowest index on ties. If nothing qualifies,
                    // candidateindex stays -1 and all flags remain cleared.
                    if (loosestscreendist2 < loosestscreendist)
                    {
                        loosestscreendist = loosestscreendist2;
                        candidateindex = i;
                    }
                }
            }

            if (candidateindex != -1)
            {
                m.Flag[candidateindex] = 1;
            }
        }

        /// <summary>
        /// Picks the face whose DualVertexPos point (three doubles per face, at offset 3 * i)
        /// projects closest to the current mouse position and passes the same depth check as vertex
        /// picking. selectedFace becomes -1 when no face qualifies, and the result is printed
        /// either way. Mesh flags are left untouched.
        /// </summary>
        private void SelectFaceByPoint()
        {
            Mesh m = meshRecord.Mesh;

            double depthTolerance = this.depthTolerance;

            OpenGLProjector projector = new OpenGLProjector();

            Rectangle screenrect = new Rectangle(0, 0, base.Width, base.Height);

            double loosestscreendist = double.MaxValue;
            int candidateindex = -1;

            Vector2d u = new Vector2d(currMousePosition.x, currMousePosition.y);

            //select the minimum face number 
            for (int i = 0, j = 0; i < m.FaceCount; i++, j += 3)
            {
                Vector3d winpos = projector.Project(m.DualVertexPos, j);
                if (screenrect.Contains((int)winpos.x, (int)winpos.y) && projector.GetDepthValue((int)winpos.x, (int)winpos.y) - winpos.z >= depthTolerance)
                {
                    double dx = u.x - winpos.x;
                    double dy = u.y - winpos.y;

                    double loosestscreendist2 = dx * dx + dy * dy;
                    if (loosestscreendist2 < loosestscreendist)
                    {
                        loosestscreendist = loosestscreendist2;
                        candidateindex = i;
                    }
                }
            }

            selectedFace = candidateindex;

            Program.OutputText("Selected face: " + candidateindex, true);
        }


        /// <summary>
        /// Runs the same pick as SelectVertexByPoint, including clearing every Flag and flagging
        /// the winner. It also returns the chosen vertex index, or -1 when no visible vertex lies
        /// inside the window.
        /// </summary>
        private int PickSelectedVertexByPoint(Vector2d u)
        {
            Mesh m = meshRecord.Mesh;

            double depthTolerance = this.depthTolerance;

             

            ObtainGLProjector();

            OpenGLProjector projector = glProjector;
            Rectangle screenrect = new Rectangle(0, 0, base.Width, base.Height);

            double loosestscreendist = double.MaxValue;
            int candidateindex = -1;
            for (int i = 0, j = 0; i < m.VertexCount; i++, j += 3)
            {
                 m.Flag[i] = 0;
                Vector3d winpos = projector.Project(m.VertexPos, j);
                if (screenrect.Contains((int)winpos.x, (int)winpos.y) && projector.GetDepthValue((int)winpos.x, (int)winpos.y) - winpos.z >= depthTolerance)
                {
                    double dx = u.x - winpos.x;
                    double dy = u.y - winpos.y;

                    double loosestscreendist2 = dx * dx + dy * dy;
                    if (loosestscreendist2 < loosestscreendist)
                    {
                        loosestscreendist = loosestscreendist2;
                        candidateindex = i;
                    }
                }
            }

            if (candidateindex != -1 ) 
            {
                m.Flag[candidateindex] = 1;
            }


            return candidateindex;
        }

        #endregion


        #region file operation

        /// <summary>
        /// Writes the 4x4 matrix as 16 lines in row-major order, one value per line, formatted by
        /// the writer's culture. LoadTransformationMatrix reads the same layout back.
        /// </summary>
        public void SaveTransformationMatrix(StreamWriter sw)
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                    sw.WriteLine(currTransformation[i, j]);
            }
        }


        /// <summary>
        /// Reads 16 lines in row-major order: i / 4 is the row and i % 4 the column, so the seventh
        /// line (i = 6) lands at row 1, column 2. double.Parse uses the current culture and throws
        /// on a missing or malformed line. Because currTransformation was replaced before reading,
        /// a failure leaves it partly filled.
        /// </summary>
        public void LoadTransformationMatrix(StreamReader sw)
        {
            currTransformation = new Matrix4d();

            for (int i = 0; i < 16; i++)
            {
                string line = sw.ReadLine();
                int r = i / 4;
                int c = i % 4;
                currTransformation[r, c] = double.Parse(line);
            }
        }
        #endregion


        #region drawing 
        public void SetMainStrokeColor(Color c)
        {
            strokeColor = c;
        }
        #endregion

        /// <summary>
        /// Resets the view. Strokes are cleared; the selection, graph, component list and mesh
        /// record are dropped; and the transformation returns to identity. cuboidMeshComponents is
        /// emptied rather than set to null, so holders of it keep a valid, empty collection.
        /// Methods that read meshRecord.Mesh must not run until a new record is set.
        /// </summary>
        public void Clear()
        {
            ClearStrokes();
            selectcomponent = null;
            componentGraph = null;
            meshComponents = null;
            meshRecord = null;

            currTransformation = Matrix4d.IdentityMatrix();

            if (cuboidMeshComponents != null)
                cuboidMeshComponents.Clear();



            // Refresh forces an immediate repaint of the emptied view.
            Refresh();
        }
    }
}
