// Stand-in for ALGLIB (the global class `alglib`): only the members this program calls.
// kd-tree: an exact kd-tree (median splits, pruned search); linear algebra through MathNet.Numerics.
using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

public static class alglib
{
    // ------------------------------------------------------------------ kd-tree

    /// <summary>A kd-tree over the rows of the matrix given to kdtreebuildtagged, with the
    /// results of the last query kept for the kdtreequeryresults* calls.</summary>
    public class kdtree
    {
        internal double[][] points;   // row i: the nx coordinates of point i
        internal int[] tags;
        internal int normtype;        // 0: max norm, 1: sum norm, 2: Euclidean
        internal int[] order;         // point indices, arranged by the tree
        internal Node root;
        internal int[] lastResult = new int[0];   // point indices, nearest first

        internal sealed class Node
        {
            public int lo, hi;        // range in order[] (leaf) or whole subtree
            public int dim = -1;      // split dimension; -1 for a leaf
            public double split;
            public Node left, right;
        }
    }

    /// <summary>Builds a kd-tree over the first nx columns of the n rows of xy; each row keeps
    /// its tag. ny (extra columns) is accepted and not searched. normtype: 0 max, 1 sum, 2 Euclidean.</summary>
    public static void kdtreebuildtagged(double[,] xy, int[] tags, int nx, int ny, int normtype, out kdtree kdt)
    {
        if (nx < 1) throw new ArgumentException("nx < 1");
        if (normtype < 0 || normtype > 2) throw new ArgumentException("normtype must be 0, 1 or 2");
        int n = xy.GetLength(0);
        if (xy.GetLength(1) < nx + ny) throw new ArgumentException("xy has fewer than nx+ny columns");
        if (tags.Length < n) throw new ArgumentException("tags shorter than the number of rows");

        kdt = new kdtree();
        kdt.normtype = normtype;
        kdt.points = new double[n][];
        kdt.tags = new int[n];
        kdt.order = new int[n];
        for (int i = 0; i < n; i++)
        {
            var p = new double[nx];
            for (int d = 0; d < nx; d++) p[d] = xy[i, d];
            kdt.points[i] = p;
            kdt.tags[i] = tags[i];
            kdt.order[i] = i;
        }
        kdt.root = n > 0 ? Build(kdt, 0, n) : null;
    }

    const int LeafSize = 8;

    static kdtree.Node Build(kdtree t, int lo, int hi)
    {
        var node = new kdtree.Node { lo = lo, hi = hi };
        if (hi - lo <= LeafSize) return node;

        // split along the dimension of widest spread, at the median
        int nx = t.points[t.order[lo]].Length, best = 0;
        double bestSpread = -1;
        for (int d = 0; d < nx; d++)
        {
            double mn = double.MaxValue, mx = double.MinValue;
            for (int i = lo; i < hi; i++)
            {
                double v = t.points[t.order[i]][d];
                if (v < mn) mn = v;
                if (v > mx) mx = v;
            }
            if (mx - mn > bestSpread) { bestSpread = mx - mn; best = d; }
        }
        if (bestSpread <= 0) return node;   // all points equal: keep as one leaf

        int dim = best;
        Array.Sort(t.order, lo, hi - lo, Comparer<int>.Create((a, b) =>
        {
            int c = t.points[a][dim].CompareTo(t.points[b][dim]);
            return c != 0 ? c : a.CompareTo(b);
        }));
        int mid = (lo + hi) / 2;
        node.dim = dim;
        node.split = t.points[t.order[mid]][dim];
        node.left = Build(t, lo, mid);      // coordinates <= split
        node.right = Build(t, mid, hi);     // coordinates >= split
        return node;
    }

    static double Distance(kdtree t, double[] p, double[] x)
    {
        double s = 0;
        for (int d = 0; d < p.Length; d++)
        {
            double v = Math.Abs(p[d] - x[d]);
            if (t.normtype == 0) { if (v > s) s = v; }
            else if (t.normtype == 1) s += v;
            else s += v * v;
        }
        return t.normtype == 2 ? Math.Sqrt(s) : s;
    }

    static void CheckQuery(kdtree kdt, double[] x)
    {
        if (kdt == null) throw new ArgumentNullException(nameof(kdt));
        int nx = kdt.points.Length > 0 ? kdt.points[0].Length : 0;
        if (x.Length < nx) throw new ArgumentException("query point has fewer than nx coordinates");
    }

    // Candidate list ordered by (distance, point index), so equal distances resolve the same way every time.
    static int Insert(List<KeyValuePair<double, int>> list, double dist, int index)
    {
        int pos = list.Count;
        while (pos > 0 && (list[pos - 1].Key > dist || (list[pos - 1].Key == dist && list[pos - 1].Value > index))) pos--;
        list.Insert(pos, new KeyValuePair<double, int>(dist, index));
        return pos;
    }

    /// <summary>The k nearest points to x (fewer if the tree holds fewer). With selfmatch false,
    /// points at distance zero from x are left out. Returns the number found; the results, nearest
    /// first, are read with kdtreequeryresultsx / kdtreequeryresultstags.</summary>
    public static int kdtreequeryknn(kdtree kdt, double[] x, int k, bool selfmatch)
    {
        CheckQuery(kdt, x);
        if (k < 1) throw new ArgumentException("k < 1");
        var best = new List<KeyValuePair<double, int>>(k + 1);
        if (kdt.root != null) Knn(kdt, kdt.root, x, k, selfmatch, best);
        kdt.lastResult = new int[best.Count];
        for (int i = 0; i < best.Count; i++) kdt.lastResult[i] = best[i].Value;
        return best.Count;
    }

    static void Knn(kdtree t, kdtree.Node node, double[] x, int k, bool selfmatch, List<KeyValuePair<double, int>> best)
    {
        if (node.dim < 0)
        {
            for (int i = node.lo; i < node.hi; i++)
            {
                int p = t.order[i];
                double dist = Distance(t, t.points[p], x);
                if (!selfmatch && dist == 0) continue;
                if (best.Count < k || dist < best[best.Count - 1].Key ||
                    (dist == best[best.Count - 1].Key && p < best[best.Count - 1].Value))
                {
                    Insert(best, dist, p);
                    if (best.Count > k) best.RemoveAt(best.Count - 1);
                }
            }
            return;
        }
        double diff = x[node.dim] - node.split;
        var near = diff <= 0 ? node.left : node.right;
        var far = diff <= 0 ? node.right : node.left;
        Knn(t, near, x, k, selfmatch, best);
        // the distance to the split plane bounds every point on the far side, in all three norms
        if (best.Count < k || Math.Abs(diff) <= best[best.Count - 1].Key)
            Knn(t, far, x, k, selfmatch, best);
    }

    /// <summary>All points within distance r of x (distance &lt;= r). With selfmatch false, points at
    /// distance zero are left out. Returns the number found; results are ordered nearest first.</summary>
    public static int kdtreequeryrnn(kdtree kdt, double[] x, double r, bool selfmatch)
    {
        CheckQuery(kdt, x);
        if (!(r > 0)) throw new ArgumentException("r must be positive");
        var found = new List<KeyValuePair<double, int>>();
        if (kdt.root != null) Rnn(kdt, kdt.root, x, r, selfmatch, found);
        found.Sort((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : a.Value.CompareTo(b.Value));
        kdt.lastResult = new int[found.Count];
        for (int i = 0; i < found.Count; i++) kdt.lastResult[i] = found[i].Value;
        return found.Count;
    }

    static void Rnn(kdtree t, kdtree.Node node, double[] x, double r, bool selfmatch, List<KeyValuePair<double, int>> found)
    {
        if (node.dim < 0)
        {
            for (int i = node.lo; i < node.hi; i++)
            {
                int p = t.order[i];
                double dist = Distance(t, t.points[p], x);
                if (dist > r || (!selfmatch && dist == 0)) continue;
                found.Add(new KeyValuePair<double, int>(dist, p));
            }
            return;
        }
        double diff = x[node.dim] - node.split;
        if (diff <= r) Rnn(t, node.left, x, r, selfmatch, found);
        if (diff >= -r) Rnn(t, node.right, x, r, selfmatch, found);
    }

    /// <summary>Coordinates (nx columns) of the last query's results, nearest first. The array is
    /// replaced by one of exactly (number found) rows, so its length is always the result count.</summary>
    public static void kdtreequeryresultsx(kdtree kdt, ref double[,] x)
    {
        int nx = kdt.points.Length > 0 ? kdt.points[0].Length : 0;
        var res = kdt.lastResult;
        x = new double[res.Length, nx];
        for (int i = 0; i < res.Length; i++)
            for (int d = 0; d < nx; d++)
                x[i, d] = kdt.points[res[i]][d];
    }

    /// <summary>Tags of the last query's results, nearest first; the array has exactly the result count.</summary>
    public static void kdtreequeryresultstags(kdtree kdt, ref int[] tags)
    {
        var res = kdt.lastResult;
        tags = new int[res.Length];
        for (int i = 0; i < res.Length; i++) tags[i] = kdt.tags[res[i]];
    }

    // ------------------------------------------------------------------ symmetric eigenproblem

    /// <summary>Eigenvalues (ascending, in d) and, when zneeded is 1, eigenvectors (columns of z)
    /// of the symmetric n x n matrix a, of which only the upper (isupper) or lower triangle is read.</summary>
    public static bool smatrixevd(double[,] a, int n, int zneeded, bool isupper, out double[] d, out double[,] z)
    {
        if (zneeded != 0 && zneeded != 1) throw new ArgumentException("zneeded must be 0 or 1");
        var m = Matrix<double>.Build.Dense(n, n);
        for (int i = 0; i < n; i++)
            for (int j = i; j < n; j++)
            {
                double v = isupper ? a[i, j] : a[j, i];
                m[i, j] = v;
                m[j, i] = v;
            }
        d = new double[n];
        z = new double[0, 0];
        if (n == 0) return true;

        var evd = m.Evd(Symmetricity.Symmetric);
        var idx = new int[n];
        var vals = new double[n];
        for (int i = 0; i < n; i++) { idx[i] = i; vals[i] = evd.EigenValues[i].Real; }
        Array.Sort(idx, (p, q) => vals[p] != vals[q] ? vals[p].CompareTo(vals[q]) : p.CompareTo(q));
        for (int i = 0; i < n; i++) d[i] = vals[idx[i]];
        if (zneeded == 1)
        {
            z = new double[n, n];
            for (int c = 0; c < n; c++)
                for (int r = 0; r < n; r++)
                    z[r, c] = evd.EigenVectors[r, idx[c]];
        }
        return true;
    }

    // ------------------------------------------------------------------ dense linear solver

    /// <summary>Report of rmatrixsolve; the program does not read it.</summary>
    public class densesolverreport
    {
    }

    /// <summary>Solves a x = b for the n x n matrix a. info is 1 on success and -3 when a is
    /// singular or too near singular (x then all zeros).</summary>
    public static void rmatrixsolve(double[,] a, int n, double[] b, out int info, out densesolverreport rep, out double[] x)
    {
        rep = new densesolverreport();
        x = new double[n];
        if (n <= 0) { info = -1; return; }

        var m = Matrix<double>.Build.Dense(n, n, (i, j) => a[i, j]);
        var rhs = Vector<double>.Build.Dense(n, i => b[i]);

        // reciprocal condition number from the singular values
        Vector<double> s;
        try { s = m.Svd(false).S; }
        catch (Exception) { info = -3; return; }   // e.g. NaN entries
        double smax = s[0], smin = s[n - 1];
        bool finite = true;
        for (int i = 0; i < n; i++) if (double.IsNaN(s[i]) || double.IsInfinity(s[i])) finite = false;
        if (!finite || smax == 0 || smin / smax < n * 1e-15)
        {
            info = -3;
            return;
        }
        var sol = m.LU().Solve(rhs);
        for (int i = 0; i < n; i++) x[i] = sol[i];
        info = 1;
    }
}
