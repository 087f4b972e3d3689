// Stand-in for Emgu.CV (2.x API): MemStorage and Seq<T> (convex hull of 2D points), holding only the members
// this program calls. The sequence keeps its points in managed memory; MemStorage only marks their lifetime.
using System;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV.CvEnum;

namespace Emgu.CV
{
    /// <summary>Storage that sequences are made in. Nothing native is held; Dispose is for the callers' using/finally.</summary>
    public class MemStorage : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>A growable sequence of points made in a <see cref="MemStorage"/>.</summary>
    public class Seq<T> where T : struct
    {
        private readonly List<T> _items = new List<T>();
        private readonly MemStorage _storage;

        public Seq(MemStorage storage)
        {
            if (storage == null) throw new ArgumentNullException("storage");
            _storage = storage;
        }

        /// <summary>Adds an element at the end.</summary>
        public void Push(T data)
        {
            _items.Add(data);
        }

        /// <summary>The elements, in order.</summary>
        public T[] ToArray()
        {
            return _items.ToArray();
        }

        /// <summary>
        /// The convex hull of the points (Seq of PointF only), as a new sequence in the same storage:
        /// hull vertices only (repeated and collinear points dropped), counter-clockwise with x to the
        /// right and y upwards, starting from the point of least x (then least y).
        /// Fewer than three distinct points come back as they are (distinct, sorted).
        /// </summary>
        public Seq<T> GetConvexHull(ORIENTATION orientation)
        {
            if (typeof(T) != typeof(PointF))
                throw new NotSupportedException("Convex hull of a Seq<" + typeof(T).Name + ">");
            var pts = new List<PointF>(_items.Count);
            foreach (T item in _items) pts.Add((PointF)(object)item);
            var result = new Seq<T>(_storage);
            foreach (PointF p in MonotoneChain(pts)) result._items.Add((T)(object)p);
            return result;
        }

        // Andrew's monotone chain: lower hull left to right, then upper hull right to left (counter-clockwise).
        private static List<PointF> MonotoneChain(List<PointF> pts)
        {
            pts.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
            var unique = new List<PointF>(pts.Count);
            foreach (PointF p in pts)
                if (unique.Count == 0 || unique[unique.Count - 1] != p) unique.Add(p);
            if (unique.Count < 3) return unique;

            var hull = new List<PointF>(2 * unique.Count);
            for (int i = 0; i < unique.Count; i++)
            {
                while (hull.Count >= 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], unique[i]) <= 0)
                    hull.RemoveAt(hull.Count - 1);
                hull.Add(unique[i]);
            }
            int lower = hull.Count + 1;
            for (int i = unique.Count - 2; i >= 0; i--)
            {
                while (hull.Count >= lower && Cross(hull[hull.Count - 2], hull[hull.Count - 1], unique[i]) <= 0)
                    hull.RemoveAt(hull.Count - 1);
                hull.Add(unique[i]);
            }
            hull.RemoveAt(hull.Count - 1); // the first point again
            return hull;
        }

        private static double Cross(PointF o, PointF a, PointF b)
        {
            return ((double)a.X - o.X) * ((double)b.Y - o.Y) - ((double)a.Y - o.Y) * ((double)b.X - o.X);
        }
    }
}
