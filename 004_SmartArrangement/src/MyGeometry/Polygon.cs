using System;
using System.Collections.Generic;
using SmartArrangement;

namespace MyGeometry
{
    /// <summary>
    /// A planar face: its 3D corners (points3, Point3 objects shared with the proxy that owns the
    /// face), an optional 2D outline (points), and derived data: center, unit normal, local frame
    /// and edge list, refreshed by the Compute methods after the corners move.
    /// </summary>
    public class Polygon : ICloneable
    {
        public List<Point3> points3 = new List<Point3>();
        public List<Point2> points = new List<Point2>();
        public Point3 center = null;
        public Vector3d normal;
        /// <summary>
        /// Origin at the center, z along the normal, x along the first edge.
        /// </summary>
        public CoordinateFrame localframe = null;
        /// <summary>
        /// The closed outline's edges as {from, to} pairs of points3.
        /// </summary>
        public List<Point3[]> linesegments3 = null;
        public Polygon opposite = null;
        public PolyProxy hostproxy = null;
        public int textureindex = -1;
        public int textid = -1;

        public Polygon()
        {
        }

        /// <summary>
        /// Keeps the given Point3 objects (not copies) and computes the derived data.
        /// </summary>
        public Polygon(Point3[] pts)
        {
            points3.AddRange(pts);
            Compute();
        }

        /// <summary>
        /// 2D outline only; the array is copied into points, and points3 starts empty.
        /// </summary>
        public Polygon(Point2[] pts)
        {
            points.AddRange(pts);
        }

        /// <summary>
        /// 2D outline only; the list itself becomes points, and points3 starts empty.
        /// </summary>
        public Polygon(List<Point2> pts)
        {
            points = pts;
        }

        /// <summary>
        /// Unit circle of n corners at height z, counter-clockwise around +z.
        /// </summary>
        public static Polygon CreateCircle(int n, double z)
        {
            Point3[] pts = new Point3[n];
            for (int i = 0; i < n; i++)
            {
                double a = 2 * Math.PI * i / n;
                pts[i] = new Point3(new Vector3d(Math.Cos(a), Math.Sin(a), z));
            }
            return new Polygon(pts);
        }

        /// <summary>
        /// Copies the corners and the 2D points (new objects), the center and the normal; links to
        /// other objects (opposite, hostproxy) and texture ids are not copied.
        /// </summary>
        public object Clone()
        {
            Point3[] pts3 = new Point3[points3.Count];
            for (int i = 0; i < pts3.Length; i++) pts3[i] = points3[i].Clone() as Point3;
            Polygon p = new Polygon(pts3);
            foreach (Point2 p2 in points) p.points.Add(p2.Clone() as Point2);
            if (center != null && p.center == null) p.center = new Point3(center.pos);
            p.normal = normal;
            p.ComputeLocalFrame();
            return p;
        }

        /// <summary>
        /// Applies tran to the corners (as points, w = 1) and refreshes the derived data.
        /// </summary>
        public void Transform(Matrix4d tran)
        {
            foreach (Point3 p in points3)
                p.pos = (tran * new Vector4d(p.pos, 1)).XYZ();
            Compute();
        }

        public void Compute()
        {
            ComputeCenter3();
            ComputeNormal();
            ComputeLocalFrame();
            ComputeLinesegmentsP3();
        }

        /// <summary>
        /// Center = average of the corners; an existing center object is moved, not replaced.
        /// </summary>
        public void ComputeCenter3()
        {
            if (points3.Count == 0) return;
            Vector3d sum = new Vector3d();
            foreach (Point3 p in points3) sum += p.pos;
            sum /= (double)points3.Count;
            if (center == null) center = new Point3(sum);
            else center.pos = sum;
        }

        /// <summary>
        /// Unit normal by Newell's method (right-hand rule over the corner order); left unchanged
        /// when the corners span no area.
        /// </summary>
        public void ComputeNormal()
        {
            Vector3d n = new Vector3d();
            int cnt = points3.Count;
            for (int i = 0; i < cnt; i++)
            {
                Vector3d a = points3[i].pos;
                Vector3d b = points3[(i + 1) % cnt].pos;
                n.x += (a.y - b.y) * (a.z + b.z);
                n.y += (a.z - b.z) * (a.x + b.x);
                n.z += (a.x - b.x) * (a.y + b.y);
            }
            double len = n.Length();
            if (len > 0) normal = n / len;
        }

        /// <summary>
        /// Frame at the center: z = normal, x = first edge projected into the plane, y = z x x.
        /// Needs the center and normal computed; skipped when the first edge is degenerate.
        /// </summary>
        public void ComputeLocalFrame()
        {
            if (points3.Count < 2 || center == null) return;
            Vector3d e = points3[1].pos - points3[0].pos;
            Vector3d x = e - e.Dot(normal) * normal;
            double len = x.Length();
            if (len == 0) return;
            x = x / len;
            Vector3d y = normal.Cross(x);
            localframe = new CoordinateFrame(center.pos, x, y, normal);
        }

        /// <summary>
        /// Edges of the closed outline: (points3[i], points3[i+1]), the last one back to the first.
        /// </summary>
        public void ComputeLinesegmentsP3()
        {
            linesegments3 = new List<Point3[]>();
            int cnt = points3.Count;
            for (int i = 0; i < cnt; i++)
                linesegments3.Add(new Point3[] { points3[i], points3[(i + 1) % cnt] });
        }

        /// <summary>
        /// Makes the current 2D outline the texture coordinates of its points, so the texture is
        /// taken from where the outline now lies.
        /// </summary>
        public void CreatePropagatingPoints()
        {
            foreach (Point2 p in points) p.texcoord = p.pos;
        }
    }
}
