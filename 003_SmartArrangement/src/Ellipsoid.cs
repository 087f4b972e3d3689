/*
 * Samples an ellipsoid surface into a grid of points, keeps an untouched copy in basePointMatrix,
 * and fits the ellipsoid between two points. Build places the semi-axis rx along x. Orient derives
 * the scale, rotation and translation that stretch that axis to span u to v, and TransformBase
 * rewrites pointMatrix from the base copy. draw joins neighbouring grid points into quadrilateral
 * line loops.
 */
using MyGeometry;
using System;
using Tao.OpenGl;

namespace SmartArrangement
{
    public class Ellipsoid
    {
        public int w, h;
        public double length, width, thickness;
        public Vector3d[] pointMatrix = null;
        public Vector3d[] basePointMatrix = null;
        public Ellipsoid()
        {
        }

        public void Build(double rx, double ry, double rz, int slices)
        {
            length = rx;
            width = ry;
            thickness = rz;
            pointMatrix = getPointMatrix(rx, ry, rz, slices);
            // The clone is the fixed reference that TransformBase reads, so each orientation
            // starts from the untransformed shape.
            basePointMatrix = pointMatrix.Clone() as Vector3d[];
        }
        /// <summary>
        /// Orientate the ellipsoid along direction u-v
        /// </summary>
        /// <param name="u"></param>
        /// <param name="v"></param>
        public void Orient(Vector3d u, Vector3d v)
        {
            Vector3d o = (u + v) / 2;
            Vector3d n = (v - u).Normalize();
            Vector3d x = new Vector3d(1, 0, 0);
            // The rotation carries the x axis, along which Build placed rx, onto the u-v
            // direction.
            Vector3d axisofrot = x.Cross(n).Normalize();     
            Matrix4d translationMat = Matrix4d.TranslationMatrix(o);          
            Matrix4d rotMat = null;

            // When the normalized axis comes out NaN, the ellipsoid is left unrotated.
            if (double.IsNaN(axisofrot.x) || double.IsNaN(axisofrot.y) || double.IsNaN(axisofrot.z))
            {
                rotMat = Matrix4d.IdentityMatrix();
            }
            else
            {
                
                double anglecos =x.Dot(n);
                // Rounding can push the dot product just outside [-1, 1], where Math.Acos returns
                // NaN.
                if (anglecos < -1) anglecos = -1;
                else if (anglecos > 1) anglecos = 1;
                double angle = Math.Acos(anglecos);
                rotMat = Matrix4d.RotationMatrix(axisofrot, angle);
            }

            // The x scale is the current span divided by twice the stored semi-axis. For example,
            // a 0.4 bone is built with length 0.2; if its ends are now 0.6 apart, t = 0.6 / 0.2 /
            // 2 = 1.5, giving a 0.3 semi-axis that reaches both ends.
            double t = (v - u).Length() / length/2;
            Matrix4d scalMat = Matrix4d.ScalingMatrix(t, 1, 1);

            // Because the point is multiplied on the right, scaling applies first, then rotation,
            // then translation to the midpoint o.
            Matrix4d mat = translationMat * rotMat * scalMat;
            this.TransformBase(mat);
        }
      //  Transform this ellipsoid's point matrix to world coordinate with matrix T
        public void TransformBase(Matrix4d T)
        {
            int num = pointMatrix.Length;
            for (int i = 0; i < num; i++)
            {
                Vector3d p = basePointMatrix[i];

                pointMatrix[i] = (T * new Vector4d(p, 1)).XYZ();
            }
        }
        /// <summary>
        /// Works on the current points, so successive calls compound; the next Orient replaces the
        /// result by rebuilding from the base copy.
        /// </summary>
        public void Transform(Matrix4d T)
        {
            int num = pointMatrix.Length;
            for (int i = 0; i < num; i++)
            {
                Vector3d p = pointMatrix[i];
                pointMatrix[i] = (T * new Vector4d(p, 1)).XYZ();
            }
        }

        /// <summary>
        /// a is the polar angle in degrees from +z, and b is the azimuth in degrees around z.
        /// </summary>
        private Vector3d getPoint(double rx, double ry, double rz, double a, double b)
        {
            Vector3d p = new Vector3d();
            double pi = Math.PI;
            // This is the parametrized formuale of an ellipsoid.
            p.x = rx * Math.Sin(a * pi / 180) * Math.Cos(b * pi / 180);
            p.y = ry * Math.Sin(a * pi / 180) * Math.Sin(b * pi / 180);
            p.z = rz * Math.Cos(a * pi / 180);

            return p;
        }

        private Vector3d[] getPointMatrix(double rx, double ry, double rz, int slices)
        {
            //In each slice direction, there are w points.
            w = 2 * slices;

            //In the height direction, there are h points
            h = slices;

            int i, j;
            double a = 0.0;
            double b = 0.0;
            // Dividing by h - 1 makes both poles rows of their own, so a runs from 0 to 180
            // inclusive. b stops one step short of 360, so no seam column is repeated. With slices
            // 20 the grid is 20 rows of 40 points, 9 degrees apart around.
            double hstep = 180.0 / (h - 1);
            double lstep = 360.0 / w;
            int count = w * h;
            Vector3d[] points = new Vector3d[w * h];

            a = 0.0;
            for (i = 0; i < h; a += hstep, i++)
            {
                b = 0.0;
                for (j = 0; j < w; b += lstep, j++)
                    points[i * w + j] = getPoint(rx, ry, rz, a, b);
            }

            return points;
        }

        private void drawSlice(Vector3d p1, Vector3d p2, Vector3d p3, Vector3d p4)
        {
            Gl.glBegin(Gl.GL_LINE_LOOP);
            Gl.glColor3f(0.6f, 0.6f, 0.1f);
            Gl.glVertex3d(p1.x, p1.y, p1.z);
            Gl.glVertex3d(p2.x, p2.y, p2.z);
            Gl.glVertex3d(p3.x, p3.y, p3.z);
            Gl.glVertex3d(p4.x, p4.y, p4.z);
            Gl.glEnd();
        }
        private void drawSliceSolid(Vector3d p1, Vector3d p2, Vector3d p3, Vector3d p4)
        {
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glBegin(Gl.GL_POLYGON);
            Gl.glColor3f(0, 1, 0);
            Gl.glVertex3d(p1.x, p1.y, p1.z);
            Gl.glVertex3d(p2.x, p2.y, p2.z);
            Gl.glVertex3d(p3.x, p3.y, p3.z);
            Gl.glVertex3d(p4.x, p4.y, p4.z);
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_NORMALIZE);
        }

        public void draw()
        {
            if (pointMatrix == null) return;

            int i = 0, j = 0;
            Vector3d[] p = pointMatrix;
            // Each cell between rows i and i + 1 is drawn as one line loop. After the inner loop j
            // equals w - 1, so the extra loop closes the seam from the last column back to column
            // 0.
            for (i = 0; i < h - 1; i++)
            {
                for (j = 0; j < w - 1; j++)
                {
                    drawSlice(p[i * w + j], p[i * w + j + 1], p[(i + 1) * w + j + 1], p[(i + 1) * w + j]);

                }
                drawSlice(p[i * w + j], p[i * w], p[(i + 1) * w], p[(i + 1) * w + j]);

            }
        }

    }
}
