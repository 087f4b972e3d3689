using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MyGeometry;
using Tao.OpenGl;
using Tao.Platform.Windows;

namespace SmartArrangement
{
    public partial class MeshView : SimpleOpenGlControl
    {
        //-------------------------------Draw----------------------
        #region Draw

        void DrawPoints(List<Vector3d> points, System.Drawing.Color c)
        {
            Gl.glPointSize(5);
            Gl.glColor3ub(c.R, c.G, c.B);

            Gl.glBegin(Gl.GL_POINTS);
            foreach (var p in points)
            {
                Gl.glVertex3d(p.x, p.y, p.z);
            }
            Gl.glEnd();
            Gl.glPointSize(1);
        }

        unsafe void DrawPoints(double[] vpos, double[] color)
        {
            this.MakeCurrent();
            Gl.glPointSize(pointSize + 5);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);
            fixed (double* pp = vpos, cc = color)
            {
                Gl.glColorPointer(3, Gl.GL_DOUBLE, 0, new IntPtr((void*)cc));
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr((void*)pp));
                Gl.glDrawArrays(Gl.GL_POINTS, 0, vpos.Length / 3);
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
        }

        unsafe void DrawPoints()
        {
            Mesh m = meshRecord.Mesh;
            this.MakeCurrent();
            Gl.glPointSize(pointSize);
            System.Drawing.Color c = pointColor;
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            fixed (double* pp = m.VertexPos)
            {
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr((void*)pp));
                Gl.glDrawArrays(Gl.GL_POINTS, 0, m.VertexCount);
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
        }

        unsafe void DrawWireframe(Mesh m, System.Drawing.Color c)
        {
            if (m == null) return;

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glLineWidth(1);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            fixed (double* pp = m.VertexPos)
            fixed (int* ff = m.FaceIndex)
            {
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr((void*)pp));
                Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr((void*)ff));
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_LIGHTING);
        }

        unsafe void DrawFlatShaded(Mesh m, System.Drawing.Color c)
        {
            if (m == null) return;

            float[] matColor = { c.R / 255.0f, c.G / 255.0f, c.B / 255.0f, 1.0f };
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, matColor);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            fixed (double* pv = m.VertexPos, pn = m.FaceNormal)
            fixed (int* pf = m.FaceIndex)
            {
                Gl.glBegin(Gl.GL_TRIANGLES);
                for (int iF = 0, ind = 0; iF < m.FaceCount; ++iF, ind += 3)
                {
                    Gl.glNormal3dv(new IntPtr(pn + ind));
                    Gl.glVertex3dv(new IntPtr(pv + pf[ind] * 3));
                    Gl.glVertex3dv(new IntPtr(pv + pf[ind + 1] * 3));
                    Gl.glVertex3dv(new IntPtr(pv + pf[ind + 2] * 3));
                }
                Gl.glEnd();
            }
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        unsafe void DrawFlatShaded_Color(Mesh m)
        {
            if (m == null || faceClusterIndex == null || faceClusterIndex.Length != m.FaceCount) return;

            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glEnable(Gl.GL_COLOR_MATERIAL);
            fixed (double* pv = m.VertexPos, pn = m.FaceNormal)
            fixed (int* pf = m.FaceIndex)
            {
                Gl.glBegin(Gl.GL_TRIANGLES);
                for (int iF = 0, ind = 0; iF < m.FaceCount; ++iF, ind += 3)
                {
                    System.Drawing.Color c = colorMall[faceClusterIndex[iF]];
                    Gl.glColor3ub(c.R, c.G, c.B);

                    Gl.glNormal3dv(new IntPtr(pn + ind));

                    Gl.glVertex3dv(new IntPtr(pv + pf[ind] * 3));
                    Gl.glVertex3dv(new IntPtr(pv + pf[ind + 1] * 3));
                    Gl.glVertex3dv(new IntPtr(pv + pf[ind + 2] * 3));
                }
                Gl.glEnd();
            }
            Gl.glDisable(Gl.GL_COLOR_MATERIAL);
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        unsafe void DrawSmoothShaded(Mesh m, System.Drawing.Color c)
        {
            if (m == null) return;

            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            fixed (double* pp = m.VertexPos, pn = m.VertexNormal)
            fixed (int* pf = m.FaceIndex)
            {
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr((void*)pp));
                Gl.glNormalPointer(Gl.GL_DOUBLE, 0, new IntPtr((void*)pn));
                Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr((void*)pf));
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        unsafe void DrawTransparent(Mesh m, System.Drawing.Color c)
        {
            if (m == null) return;
            byte alpha = 60;
            Gl.glPushClientAttrib(Gl.GL_CLIENT_VERTEX_ARRAY_BIT);
            Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);

            Gl.glShadeModel(Gl.GL_FLAT);

            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glColor4ub(c.R, c.G, c.B, alpha);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);

            fixed (double* pp = m.VertexPos, pn = m.VertexNormal)
            fixed (int* pf = m.FaceIndex)
            {
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, (IntPtr)pp);
                Gl.glNormalPointer(Gl.GL_DOUBLE, 0, (IntPtr)pn);
                Gl.glDrawElements(Gl.GL_TRIANGLES, m.FaceCount * 3, Gl.GL_UNSIGNED_INT, (IntPtr)pf);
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

        unsafe void DrawSelectedVertice_ByPoint()
        {
            //Draw Selected Points
            Mesh m = meshRecord.Mesh;
            Gl.glColor3f(1.0f, 0.4f, 0.4f);
            Gl.glPointSize(pointSize + 4);
            fixed (double* pp = m.VertexPos)
            {
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr((void*)pp));
                Gl.glBegin(Gl.GL_POINTS);
                for (int i = 0; i < m.VertexCount; ++i)
                {
                    if (m.Flag[i] == 0) continue;

                    switch (m.Flag[i] % 12)
                    {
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
                    Gl.glVertex3dv(new IntPtr(pp + i * 3));
                }
                Gl.glEnd();
                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            }
        }

        void DrawScreenCapRect()
        {
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, Width, 0, Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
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

        void DrawSelectionRect()
        {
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
            Gl.glColor3f(1.0f, 0.0f, 0.0f);
            Gl.glRectd(mouseDownPosition.x, mouseDownPosition.y, currMousePosition.x, currMousePosition.y);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        void SelectVertexByRect()
        {
            Vector2d minCorner = Vector2d.Min(mouseDownPosition, currMousePosition);
            Vector2d size = Vector2d.Max(mouseDownPosition, currMousePosition) - minCorner;

            System.Drawing.Rectangle r = new System.Drawing.Rectangle((int)minCorner.x, (int)minCorner.y, (int)size.x, (int)size.y);

            System.Drawing.Rectangle viewport = new System.Drawing.Rectangle(0, 0, Width, Height);

            OpenGLProjector projector = new OpenGLProjector();


            Mesh m = meshRecord.Mesh;

            bool skipDepthTest = true;
            double tolerance = depthTolerance;

            if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                for (int i = 0, ind = 0; i < m.VertexCount; ++i, ind += 3)
                {
                    Vector3d v = projector.Project(m.VertexPos, ind);

                    if (!viewport.Contains((int)v.x, (int)v.y)) continue;

                    bool insideRect = r.Contains((int)v.x, (int)v.y);
                    insideRect = insideRect ? (skipDepthTest || projector.GetDepthValue((int)v.x, (int)v.y) - v.z >= tolerance) : false;

                    if (insideRect) m.Flag[i] = 1;
                }
            }
            else if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                for (int i = 0, ind = 0; i < m.VertexCount; ++i, ind += 3)
                {
                    Vector3d v = projector.Project(m.VertexPos, ind);

                    if (!viewport.Contains((int)v.x, (int)v.y)) continue;

                    bool insideRect = r.Contains((int)v.x, (int)v.y);
                    insideRect = insideRect ? (skipDepthTest || projector.GetDepthValue((int)v.x, (int)v.y) - v.z >= tolerance) : false;

                    if (insideRect) m.Flag[i] = 0;
                }
            }
            else
            {
                for (int i = 0, ind = 0; i < m.VertexCount; ++i, ind += 3)
                {
                    Vector3d v = projector.Project(m.VertexPos, ind);
                    if (!viewport.Contains((int)v.x, (int)v.y)) continue;

                    bool insideRect = r.Contains((int)v.x, (int)v.y);
                    insideRect = insideRect ? (skipDepthTest || projector.GetDepthValue((int)v.x, (int)v.y) - v.z >= tolerance) : false;

                    m.Flag[i] = (byte)(insideRect ? 1 : 0);
                }
            }
        }

        void DrawUserPoint(Vector3d p, System.Drawing.Color c, float size)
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

        void DrawUserPoints(List<Vector3d> pts, System.Drawing.Color c, float size)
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

        void DrawGraph(ComponentGraph g)
        {
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            System.Drawing.Color edgecolor = System.Drawing.Color.DimGray;
            Gl.glColor3ub(edgecolor.R, edgecolor.G, edgecolor.B);
            Gl.glLineWidth(3.0f);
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
            foreach (var n in g.nodes)
            {
                var col = colorMall[n.colorIndex];
                Gl.glColor3ub(col.R, col.G, col.B);
                Gl.glVertex3d(n.pos.x, n.pos.y, n.pos.z);
            }
            Gl.glEnd();
            Gl.glPointSize(1);

            Gl.glEnable(Gl.GL_LIGHTING);

        }

        //Display pair descriptor for user to select the reference.
        void DrawPartPairDescriptors(System.Drawing.Color c, float width)
        {
            if (allPartPairs == null) return;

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
            Gl.glPointSize(width);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (var e in allPartPairs)
            {
                PartPair ppair = e;
                Gl.glVertex2d(ppair.descp_theta1_phi.x, ppair.descp_theta1_phi.y);
                Gl.glVertex2d(ppair.descp_theta2_phi.x, ppair.descp_theta2_phi.y);
            }
            Gl.glEnd();

            System.Drawing.Color colOfAlignedPair = System.Drawing.Color.Salmon;
            Gl.glColor3ub(colOfAlignedPair.R, colOfAlignedPair.G,colOfAlignedPair.B);
            Gl.glPointSize(width + 2);
            Gl.glBegin(Gl.GL_POINTS);
            foreach (var e in allPartPairs)
            {
                PartPair ppair = e;
                if(ppair.graphIndex == currentComponentGraph.graphIndex)
                {
                    Gl.glVertex2d(ppair.descp_theta1_phi.x, ppair.descp_theta1_phi.y);
                    Gl.glVertex2d(ppair.descp_theta2_phi.x, ppair.descp_theta2_phi.y);
                }
            }
            Gl.glEnd();

            if (currPair != null)
            {
                System.Drawing.Color highlightColour = System.Drawing.Color.Blue;
                Gl.glColor3ub(highlightColour.R, highlightColour.G, highlightColour.B);
                Gl.glPointSize(width + 2);
                Gl.glBegin(Gl.GL_POINTS);
                Gl.glVertex2d(currPair.descp_theta1_phi.x, currPair.descp_theta1_phi.y);
                Gl.glVertex2d(currPair.descp_theta2_phi.x, currPair.descp_theta2_phi.y);
                Gl.glEnd();
            }


            Gl.glLineWidth(1.0f);
            Gl.glPointSize(1);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_CULL_FACE);

            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();
        }

        //the Graph for templates needs the node's color to differentiate which graph it belongs
        void DrawGraphSolid(ComponentGraph g)
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            System.Drawing.Color edgecolor = System.Drawing.Color.DimGray;
            Gl.glColor3ub(edgecolor.R, edgecolor.G, edgecolor.B);
            Gl.glLineWidth(3.0f);
            Gl.glBegin(Gl.GL_LINES);
            foreach (var e in g.edges)
            {
                Gl.glVertex3d(e.start.pos.x, e.start.pos.y, e.start.pos.z);
                Gl.glVertex3d(e.end.pos.x, e.end.pos.y, e.end.pos.z);
            }
            Gl.glEnd();
            Gl.glLineWidth(1.0f);
            Gl.glEnable(Gl.GL_LIGHTING);

            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            double ballsize = 0.04;
            foreach (var n in g.nodes)
            {
                System.Drawing.Color nodeCol = n.color;
                DrawSphere(n.pos, ballsize, nodeCol);
            }
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_NORMALIZE);
        }

        public void DrawCylinder(Vector3d u, Vector3d v, double radius, System.Drawing.Color c)
        {
            double height = (u - v).Length();
            Vector3d axis = (v - u).Normalize();
            double coner_radius = radius;
            double sphere_radius = coner_radius / 2;
            double angle = Math.Acos(axis.z / axis.Length()) * 180 / Math.PI;
            Glu.GLUquadric quad = Glu.gluNewQuadric();

            System.Drawing.Color ct =  System.Drawing.Color.SkyBlue;
            Gl.glColor3ub(ct.R, ct.G, ct.B);

            Gl.glPushMatrix(); //Save
            Gl.glTranslated(u.x, u.y, u.z);
            Glu.gluSphere(quad, sphere_radius, 40, 40);
            Gl.glPopMatrix();

            Gl.glColor3ub(c.R, c.G, c.B);
            Gl.glPushMatrix();
            Gl.glTranslated(u.x, u.y, u.z);
            Gl.glRotated(angle, -axis.y, axis.x, 0);
            Glu.gluCylinder(quad, radius, coner_radius, height, 40, 40);
            Gl.glPopMatrix();


            Gl.glPushMatrix();
            Gl.glTranslated(v.x, v.y, v.z);
            Gl.glRotated(angle, -axis.y, axis.x, 0);
            Glu.gluSphere(quad, sphere_radius, 40, 40);
            Gl.glPopMatrix();
            Glu.gluDeleteQuadric(quad);
        }

        public void DrawSphere(Vector3d u, double radius, System.Drawing.Color c)
        {
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Glu.GLUquadric quad = Glu.gluNewQuadric();

            float[] sthColor = { c.R / 255.0f, c.G / 255.0f, c.B / 255.0f, 1.0f };
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, sthColor);

            Gl.glPushMatrix(); //Save
            Gl.glTranslated(u.x, u.y, u.z);
            Glu.gluSphere(quad, radius, 40, 40);
            Gl.glPopMatrix();

            Glu.gluDeleteQuadric(quad);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_NORMALIZE);
        }
        #endregion
        //-------------------------------Select

        #region Select
        void SelectVertexByPoint(Vector2d u)
        {
            Mesh m = meshRecord.Mesh;
            double tolerance = depthTolerance;
            ObtainGLProjector();
            OpenGLProjector projector = glProjector;
            System.Drawing.Rectangle viewport = new System.Drawing.Rectangle(0, 0, Width, Height);

            //Project all vertices to screen
            double min = double.MaxValue;
            int sel = -1;
            for (int i = 0, j = 0; i < m.VertexCount; ++i, j += 3)
            {
                m.Flag[i] = 0;
                Vector3d v = projector.Project(m.VertexPos, j);
                if (viewport.Contains((int)v.x, (int)v.y) && (projector.GetDepthValue((int)v.x, (int)v.y) - v.z >= tolerance))
                {
                    double dx = u.x - v.x;
                    double dy = u.y - v.y;
                    double d = dx * dx + dy * dy;
                    if (d < min)
                    {
                        min = d;
                        sel = i;
                    }
                }
            }
            if (sel != -1) m.Flag[sel] = 1;
        }

        void SelectFaceByPoint()
        {
            Mesh m = meshRecord.Mesh;
            double tolerance = depthTolerance;
            OpenGLProjector projector = new OpenGLProjector();
            System.Drawing.Rectangle viewport = new System.Drawing.Rectangle(0, 0, Width, Height);

            //Project all vertices to screen
            double min = double.MaxValue;
            int sel = -1;
            Vector2d pickLocation = currMousePosition;
            for (int i = 0, j = 0; i < m.FaceCount; ++i, j += 3)
            {
                Vector3d v = projector.Project(m.DualVertexPos, j);
                if (viewport.Contains((int)v.x, (int)v.y) && (projector.GetDepthValue((int)v.x, (int)v.y) - v.z >= tolerance))
                {
                    double dx = pickLocation.x - v.x;
                    double dy = pickLocation.y - v.y;
                    double d = dx * dx + dy * dy;
                    if (d < min)
                    {
                        min = d;
                        sel = i;
                    }
                }
            }

            selectedFace = sel;

            Program.OutputText("Selected face: " + sel.ToString(), true);
        }


        int PickSelectedVertexByPoint(Vector2d u)
        {
            Mesh m = meshRecord.Mesh;
            double tolerance = depthTolerance;
            ObtainGLProjector();
            OpenGLProjector projector = glProjector;
            System.Drawing.Rectangle viewport = new System.Drawing.Rectangle(0, 0, Width, Height);

            //Project all vertices to screen
            double min = double.MaxValue;
            int sel = -1;
            for (int i = 0, j = 0; i < m.VertexCount; ++i, j += 3)
            {
                m.Flag[i] = 0;
                Vector3d v = projector.Project(m.VertexPos, j);
                if (viewport.Contains((int)v.x, (int)v.y) && (projector.GetDepthValue((int)v.x, (int)v.y) - v.z >= tolerance))
                {
                    double dx = u.x - v.x;
                    double dy = u.y - v.y;
                    double d = dx * dx + dy * dy;
                    if (d < min)
                    {
                        min = d;
                        sel = i;
                    }
                }
            }
            if (sel != -1) m.Flag[sel] = 1;
            return sel;
        }
        #endregion

        #region Transformation
        public void SaveTransformationMatrix(System.IO.StreamWriter sw)
        {
            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < 4; ++j)
                    sw.WriteLine(currTransformation[i, j]);
            }
        }

        public void LoadTransformationMatrix(System.IO.StreamReader sw)
        {
            currTransformation = new Matrix4d();
            for (int i = 0; i < 16; ++i)
            {
                string s = sw.ReadLine();
                int a = i / 4;
                int b = i % 4;
                currTransformation[a, b] = double.Parse(s);
            }
        }
        #endregion

        public void SetMainStrokeColor(System.Drawing.Color c)
        {
            this.strokeColor = c;
        }
        #region ClearStrokes
        public void ClearStrokes()
        {
            screenAnnotatePoints.Clear();
            allScreenAnnotatePoints.Clear();
            allScreenStrokePoints.Clear();
            screenStrokePoints.Clear();
            this.Refresh();
        }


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
            this.Refresh();
        }
        #endregion


        #region Strokes Related
        private void DrawObjectStrokes()
        {
            DrawPoints2D(screenStrokePoints, System.Drawing.Color.Black, 2);
            foreach (var seg in allScreenStrokePoints)
            {
                DrawPoints2D(seg, System.Drawing.Color.Black, 2);
            }
        }

        private void DrawAnnotateStrokes()
        {
            DrawPoints2D(screenAnnotatePoints, System.Drawing.Color.Orange, 7);
            foreach (var seg in allScreenAnnotatePoints)
            {
                DrawPoints2D(seg, System.Drawing.Color.Orange, 7);
            }
        }
        #endregion
    }
}
