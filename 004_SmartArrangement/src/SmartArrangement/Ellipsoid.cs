/*
 * Samples points on an ellipsoid surface over a latitude–longitude grid, places that shape between
 * two 3D points and draws it as an OpenGL wireframe. Build fills pointMatrix and keeps a second
 * array in basePointMatrix; Orient and TransformBase always rebuild pointMatrix from that base,
 * while Transform compounds onto whatever pointMatrix holds. The grid size w by h, set during
 * Build, is what draw uses to find neighbours, so Build must run before any transform. draw
 * returns quietly while pointMatrix is null.
 */
using System;
using MyGeometry;
using Tao.OpenGl;

namespace SmartArrangement
{
    public class Ellipsoid
    {
        /// <summary>
        /// Grid columns and rows; the point in row i, column j is stored at index i * w + j.
        /// </summary>
        public int w, h;
        public double length, width, thickness;
        public Vector3d[] pointMatrix;
        /// <summary>
        /// Rest pose: TransformBase reads only from here, so repeated Orient calls replace each
        /// other instead of piling up.
        /// </summary>
        public Vector3d[] basePointMatrix;
        public Ellipsoid()
        {
        }
        public void Build(double rx, double ry, double rz, int slices)
        {
            this.length = rx;
            this.width = ry;
            this.thickness = rz;
            this.pointMatrix = getPointMatrix(rx, ry, rz, slices);
            // A separate array, so assigning into pointMatrix slots leaves the base array as it
            // was.
            this.basePointMatrix = pointMatrix.Clone() as Vector3d[];
        }

        public void Orient(Vector3d u, Vector3d v)
        {
            Vector3d center = (u + v) / 2;
            // dir is the unit direction from u to v; the ellipsoid's local x axis is turned onto
            // it.
            Vector3d dir = (v - u).Normalize();
            Vector3d axis = new Vector3d(1, 0, 0);
            // When dir is parallel or antiparallel to x, the cross product is zero and the NaN
            // test catches that case. Identity is enough for both, because the ellipsoid is
            // symmetric about its center.
            Vector3d n = axis.Cross(dir).Normalize();
            Matrix4d T = Matrix4d.TranslationMatrix(center);
            Matrix4d R = null;
            if (Double.IsNaN(n.x) || Double.IsNaN(n.y) || Double.IsNaN(n.z))
            {
                R = Matrix4d.IdentityMatrix();
            }
            else
            {
                // Dot of two unit vectors is the cosine; rounding can push it just past ±1, where
                // Acos returns NaN, hence the clamp.
                double theta = axis.Dot(dir);
                if (theta < -1) theta = -1;
                else if (theta > 1) theta = 1; //Sloving floating pointer error
                theta = Math.Acos(theta);
                R = Matrix4d.RotationMatrix(n, theta);
            }
            // The untransformed x extent is 2 * length, so this stretch makes it span |v - u|.
            // Example: length 1 and |v - u| = 4 give sx = 2, ends at ±2 around the midpoint,
            // exactly at u and v.
            double sx = (v - u).Length() / length / 2;
            Matrix4d S = Matrix4d.ScalingMatrix(sx, 1, 1);
            // Applied to column vectors, S acts first (stretch along local x), then R turns x onto
            // dir, then T moves the center to the midpoint.
            Matrix4d M = T * R * S;
            this.TransformBase(M);
        }

        public void TransformBase(Matrix4d T) 
        {
            int n = pointMatrix.Length;
            for (int i = 0; i < n; i++)
            {
                Vector3d p = basePointMatrix[i];
                pointMatrix[i] = (T * new Vector4d(p, 1)).XYZ();
            }
        }

        /// <summary>
        /// Compounds on the current points; a later Orient or TransformBase discards this result.
        /// </summary>
        public void Transform(Matrix4d T)
        {
            int n = pointMatrix.Length;
            for (int i = 0; i < n; i++)
            {
                Vector3d p = pointMatrix[i];
                pointMatrix[i] = (T * new Vector4d(p, 1)).XYZ();
            }
        }

        /// <summary>
        /// a is the polar angle from +z and b the azimuth, both in degrees. Example: a = 90, b = 0
        /// gives (rx, 0, 0); a = 0 gives (0, 0, rz).
        /// </summary>
        private Vector3d getPoint(double rx, double ry, double rz, double a, double b)
        {
            Vector3d v = new Vector3d();
            double N = Math.PI;
            v.x = (rx) * Math.Sin(a * N / 180) * Math.Cos(b * N / 180);
            v.y = (ry) * Math.Sin(a * N / 180) * Math.Sin(b * N / 180);
            v.z = (rz) * Math.Cos(a * N / 180);
            return v;
        }

        private Vector3d[] getPointMatrix(double rx, double ry, double rz, int slices)
        {
            w = 2 * slices;
            h = slices;
            double A = 0, B = 0;
            // Rows run from a = 0 to a = 180 inclusive, so each pole is a whole row of identical
            // points. Example: slices = 10 gives h = 10, step1 = 20, w = 20, step2 = 18. slices
            // must be at least 2 for this step to be finite.
            double step1 = 180.0 / (h - 1);
            // Columns stop one step short of 360 so no column repeats; draw closes the seam
            // instead.
            double step2 = 360.0 / (w);
            Vector3d[] pm = new Vector3d[h * w];
            A = 0;
            for (int i = 0; i < h; i++)
            {
                B = 0;
                for (int j = 0; j < w; j++)
                {
                    pm[i * w + j] = getPoint(rx, ry, rz, A, B);
                    B += step2;
                }
                A += step1;
            }
            return pm;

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
            Gl.glColor3f(0f, 1f, 0f);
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
            if (pointMatrix == null)
            {
                return;
            }
            int i = 0, j = 0;
            Vector3d[] pm = this.pointMatrix;
            // Each pass draws the quads between row i and row i + 1.
            for (i = 0; i < h - 1; i++)
            {
                for (j = 0; j < w - 1; j++)
                {
                    drawSlice(pm[i * w + j], pm[i * w + j + 1], pm[(i + 1) * w + j + 1], pm[(i + 1) * w + j]);
                }
                // After the inner loop j equals w - 1, so this quad joins the last column back to
                // column 0 and closes the seam.
                drawSlice(pm[i * w + j], pm[i * w], pm[(i + 1) * w], pm[(i + 1) * w + j]);
            }
         
        }
    }
}
