using System;
using System.Collections.Generic;

namespace MyGeometry
{
    /// <summary>
    /// Convex hull of a mesh's vertices (quickhull: each face keeps the points outside it, and the
    /// farthest of them is added next), giving the volume the hull encloses. Flat or collinear
    /// input has volume 0.
    /// </summary>
    public class ConvexHull
    {
        public double Volume { get; private set; }

        private Vector3d[] pts;
        private double eps;

        // Faces: corner indices (counter-clockwise seen from outside), unit outward normal, plane
        // offset, alive flag and the points outside the face.
        private List<int[]> faces = new List<int[]>();
        private List<Vector3d> normals = new List<Vector3d>();
        private List<double> offsets = new List<double>();
        private List<bool> alive = new List<bool>();
        private List<List<int>> outside = new List<List<int>>();
        // Directed edge (a, b) -> the face that has it.
        private Dictionary<long, int> edges = new Dictionary<long, int>();

        public ConvexHull(Mesh mesh)
        {
            int n = mesh.VertexCount;
            pts = new Vector3d[n];
            for (int i = 0; i < n; i++) pts[i] = new Vector3d(mesh.VertexPos, i * 3);
            Volume = Build();
        }

        private double Build()
        {
            int n = pts.Length;
            if (n < 4) return 0;

            Vector3d min = pts[0], max = pts[0];
            foreach (Vector3d p in pts)
            {
                min = Vector3d.Min(min, p);
                max = Vector3d.Max(max, p);
            }
            double diag = (max - min).Length();
            if (diag == 0) return 0;
            eps = 1e-10 * diag;

            // Initial tetrahedron: the lowest x, the point farthest from it, the point farthest
            // from their line, the point farthest from their plane.
            int i0 = 0;
            for (int i = 1; i < n; i++) if (pts[i].x < pts[i0].x) i0 = i;
            int i1 = Farthest(i => (pts[i] - pts[i0]).Length());
            Vector3d dir = (pts[i1] - pts[i0]).Normalize();
            int i2 = Farthest(i => (pts[i] - pts[i0]).Cross(dir).Length());
            Vector3d pn = (pts[i1] - pts[i0]).Cross(pts[i2] - pts[i0]);
            if (pn.Length() <= eps * diag) return 0;
            pn = pn.Normalize();
            int i3 = Farthest(i => Math.Abs((pts[i] - pts[i0]).Dot(pn)));
            if (Math.Abs((pts[i3] - pts[i0]).Dot(pn)) <= eps) return 0;

            Vector3d inside = (pts[i0] + pts[i1] + pts[i2] + pts[i3]) / 4.0;
            List<int> start = new List<int>();
            start.Add(AddFace(i0, i1, i2, inside));
            start.Add(AddFace(i0, i1, i3, inside));
            start.Add(AddFace(i0, i2, i3, inside));
            start.Add(AddFace(i1, i2, i3, inside));

            List<int> rest = new List<int>();
            for (int i = 0; i < n; i++)
                if (i != i0 && i != i1 && i != i2 && i != i3) rest.Add(i);
            Assign(rest, start);

            Stack<int> pending = new Stack<int>(start);
            while (pending.Count > 0)
            {
                int f = pending.Pop();
                if (!alive[f] || outside[f].Count == 0) continue;
                foreach (int nf in AddPoint(f))
                    if (outside[nf].Count > 0) pending.Push(nf);
            }

            double vol = 0;
            for (int f = 0; f < faces.Count; f++)
            {
                if (!alive[f]) continue;
                Vector3d a = pts[faces[f][0]] - inside;
                Vector3d b = pts[faces[f][1]] - inside;
                Vector3d c = pts[faces[f][2]] - inside;
                vol += a.Dot(b.Cross(c)) / 6.0;
            }
            return vol;
        }

        private int Farthest(Func<int, double> dist)
        {
            int best = 0;
            double bestd = -1;
            for (int i = 0; i < pts.Length; i++)
            {
                double d = dist(i);
                if (d > bestd) { bestd = d; best = i; }
            }
            return best;
        }

        private double Distance(int f, Vector3d p)
        {
            return normals[f].Dot(p) - offsets[f];
        }

        private static long Key(int a, int b)
        {
            return ((long)a << 32) | (uint)b;
        }

        /// <summary>
        /// Adds face (a, b, c), flipped if needed so that its normal points away from inside.
        /// </summary>
        private int AddFace(int a, int b, int c, Vector3d inside)
        {
            Vector3d nrm = (pts[b] - pts[a]).Cross(pts[c] - pts[a]);
            if (nrm.Dot(inside - pts[a]) > 0) { int t = b; b = c; c = t; }
            return AddFace(a, b, c);
        }

        private int AddFace(int a, int b, int c)
        {
            Vector3d nrm = (pts[b] - pts[a]).Cross(pts[c] - pts[a]);
            double len = nrm.Length();
            // A sliver face gets a zero normal: no point is ever outside it.
            nrm = len > 0 ? nrm / len : new Vector3d();
            int f = faces.Count;
            faces.Add(new int[] { a, b, c });
            normals.Add(nrm);
            offsets.Add(nrm.Dot(pts[a]));
            alive.Add(true);
            outside.Add(new List<int>());
            edges[Key(a, b)] = f;
            edges[Key(b, c)] = f;
            edges[Key(c, a)] = f;
            return f;
        }

        /// <summary>
        /// Gives each point to the first face it lies outside of; points inside all are dropped.
        /// </summary>
        private void Assign(List<int> points, List<int> candidates)
        {
            foreach (int i in points)
            {
                foreach (int f in candidates)
                {
                    if (Distance(f, pts[i]) > eps)
                    {
                        outside[f].Add(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the farthest outside point of face f: removes the faces it sees, joins it to the
        /// horizon edges, and hands their outside points on to the new faces.
        /// </summary>
        private List<int> AddPoint(int f)
        {
            int p = outside[f][0];
            foreach (int i in outside[f])
                if (Distance(f, pts[i]) > Distance(f, pts[p])) p = i;
            Vector3d pp = pts[p];

            // Visible faces: those reachable from f across edges that p lies outside of.
            List<int> visible = new List<int>();
            HashSet<int> seen = new HashSet<int>();
            List<int[]> horizon = new List<int[]>();
            Stack<int> stack = new Stack<int>();
            stack.Push(f);
            seen.Add(f);
            while (stack.Count > 0)
            {
                int g = stack.Pop();
                visible.Add(g);
                int[] v = faces[g];
                for (int k = 0; k < 3; k++)
                {
                    int a = v[k], b = v[(k + 1) % 3];
                    int h;
                    if (!edges.TryGetValue(Key(b, a), out h) || !alive[h]) continue;
                    if (Distance(h, pp) > eps)
                    {
                        if (seen.Add(h)) stack.Push(h);
                    }
                    else horizon.Add(new int[] { a, b });
                }
            }

            List<int> orphans = new List<int>();
            foreach (int g in visible)
            {
                alive[g] = false;
                int[] v = faces[g];
                for (int k = 0; k < 3; k++)
                {
                    long key = Key(v[k], v[(k + 1) % 3]);
                    int h;
                    if (edges.TryGetValue(key, out h) && h == g) edges.Remove(key);
                }
                foreach (int i in outside[g])
                    if (i != p) orphans.Add(i);
                outside[g] = null;
            }

            List<int> created = new List<int>();
            foreach (int[] e in horizon)
                created.Add(AddFace(e[0], e[1], p));
            Assign(orphans, created);
            return created;
        }
    }
}
