/*
 * Static OpenGL helpers, through Tao, that draw lit diffuse primitives: a sphere at a point, or a
 * cylinder between two points with a smaller sphere at each end. Each call enables lighting and
 * normal rescaling, draws with a fresh GLU quadric inside push/pop pairs, and then disables both,
 * whatever state the caller had before.
 */
using System;

namespace SmartArrangement
{
    public sealed class GLUtil
    {
        public static void drawSphere(MyGeometry.Vector3d p, double radius, float[] material)
        {
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_LIGHTING);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_NORMALIZE);
            // The material array is read as RGBA, so it needs four floats.
            Tao.OpenGl.Gl.glMaterialfv(Tao.OpenGl.Gl.GL_FRONT_AND_BACK, Tao.OpenGl.Gl.GL_DIFFUSE, material);
            Tao.OpenGl.Glu.GLUquadric glu = Tao.OpenGl.Glu.gluNewQuadric();
            // The push/pop pair keeps the translation out of the caller's modelview matrix.
            Tao.OpenGl.Gl.glPushMatrix();
            Tao.OpenGl.Gl.glTranslated(p.x, p.y, p.z);
            Tao.OpenGl.Glu.gluSphere(glu, radius, 40, 40);
            Tao.OpenGl.Gl.glPopMatrix();
            Tao.OpenGl.Glu.gluDeleteQuadric(glu);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_LIGHTING);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_NORMALIZE);
        }

        public static void drawCylinder(MyGeometry.Vector3d u, MyGeometry.Vector3d v, double radius, float[] material)
        {
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_LIGHTING);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_NORMALIZE);

            double dist = (v - u).Length();
            MyGeometry.Vector3d windvec = (v - u).Normalize();
            // The end spheres use half the cylinder's radius.
            double r = radius, rr = r / 2;
            // Theta is the angle in degrees between +z and the direction from u to v.
            double theta = Math.Acos(windvec.z / windvec.Length()) * 180 / Math.PI;
            Tao.OpenGl.Gl.glMaterialfv(Tao.OpenGl.Gl.GL_FRONT_AND_BACK, Tao.OpenGl.Gl.GL_DIFFUSE, material);
            Tao.OpenGl.Glu.GLUquadric qd = Tao.OpenGl.Glu.gluNewQuadric();
            Tao.OpenGl.Gl.glPushMatrix(); // sphere 1
            Tao.OpenGl.Gl.glTranslated(u.x, u.y, u.z);
            Tao.OpenGl.Glu.gluSphere(qd, rr, 40, 40);
            Tao.OpenGl.Gl.glPopMatrix();
            Tao.OpenGl.Gl.glPushMatrix(); // cylinder
            Tao.OpenGl.Gl.glTranslated(u.x, u.y, u.z);
            // The axis (-y, x, 0) is z × dir, which turns gluCylinder's +z axis onto u→v. For
            // example, u=(0,0,0) and v=(1,0,0) give theta 90 and axis (0,1,0), which maps z onto
            // x.
            Tao.OpenGl.Gl.glRotated(theta, -windvec.y, windvec.x, 0);
            Tao.OpenGl.Glu.gluCylinder(qd, r, r, dist, 40, 40);
            Tao.OpenGl.Gl.glPopMatrix();
            Tao.OpenGl.Gl.glPushMatrix(); // sphere 2
            Tao.OpenGl.Gl.glTranslated(v.x, v.y, v.z);
            Tao.OpenGl.Gl.glRotated(theta, -windvec.y, windvec.x, 0);
            Tao.OpenGl.Glu.gluSphere(qd, rr, 40, 40);
            Tao.OpenGl.Gl.glPopMatrix();
            Tao.OpenGl.Glu.gluDeleteQuadric(qd);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_LIGHTING);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_NORMALIZE);
        }
    }
}
