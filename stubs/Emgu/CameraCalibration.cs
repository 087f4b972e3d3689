// Stand-in for Emgu.CV (2.x API): CameraCalibration.FindHomography, the only member of it this program calls.
// The fit is the normalized direct linear transform, solved by SVD through MathNet.Numerics.
using System;
using System.Drawing;
using Emgu.CV.CvEnum;
using DenseMatrix = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix;

namespace Emgu.CV
{
    public static class CameraCalibration
    {
        /// <summary>
        /// The 3x3 homography H with dst ~ H * src (homogeneous points), scaled so that H[2,2] = 1.
        /// Fitted by least squares over all point pairs (normalized DLT: points moved to their centroid
        /// and scaled to mean distance sqrt(2), H from the right singular vector of the smallest singular
        /// value). The stand-in does no RANSAC outlier rejection: method and threshold are not used, so
        /// every pair counts; for pairs that a homography fits exactly the result is the same.
        /// </summary>
        public static Matrix<double> FindHomography(PointF[] srcPoints, PointF[] dstPoints,
                                                    HOMOGRAPHY_METHOD method, double ransacReprojThreshold)
        {
            if (srcPoints == null) throw new ArgumentNullException("srcPoints");
            if (dstPoints == null) throw new ArgumentNullException("dstPoints");
            if (srcPoints.Length != dstPoints.Length)
                throw new ArgumentException("srcPoints and dstPoints differ in length");
            int n = srcPoints.Length;
            if (n < 4)
                throw new ArgumentException("A homography needs at least 4 point pairs, got " + n);

            double[,] t1 = Normalization(srcPoints);
            double[,] t2 = Normalization(dstPoints);

            var a = new DenseMatrix(Math.Max(2 * n, 9), 9); // extra zero rows keep the SVD square for n = 4
            for (int i = 0; i < n; i++)
            {
                double x, y, u, v;
                Apply(t1, srcPoints[i], out x, out y);
                Apply(t2, dstPoints[i], out u, out v);
                int r = 2 * i;
                // u = (h0 x + h1 y + h2) / (h6 x + h7 y + h8), v likewise with h3..h5.
                a[r, 0] = x; a[r, 1] = y; a[r, 2] = 1;
                a[r, 6] = -u * x; a[r, 7] = -u * y; a[r, 8] = -u;
                a[r + 1, 3] = x; a[r + 1, 4] = y; a[r + 1, 5] = 1;
                a[r + 1, 6] = -v * x; a[r + 1, 7] = -v * y; a[r + 1, 8] = -v;
            }
            var h = a.Svd(true).VT.Row(8);
            var hn = new DenseMatrix(3, 3);
            for (int k = 0; k < 9; k++) hn[k / 3, k % 3] = h[k];

            // Undo the normalizations: H = T2^-1 * Hn * T1.
            var full = DenseMatrix.OfArray(t2).Inverse() * hn * DenseMatrix.OfArray(t1);
            double s = full[2, 2];
            if (Math.Abs(s) < 1e-300) s = 1;
            var result = new double[3, 3];
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    result[r, c] = full[r, c] / s;
            return new Matrix<double>(result);
        }

        // Similarity taking the points' centroid to the origin and their mean distance from it to sqrt(2).
        private static double[,] Normalization(PointF[] pts)
        {
            double cx = 0, cy = 0;
            foreach (PointF p in pts) { cx += p.X; cy += p.Y; }
            cx /= pts.Length; cy /= pts.Length;
            double d = 0;
            foreach (PointF p in pts) d += Math.Sqrt((p.X - cx) * (p.X - cx) + (p.Y - cy) * (p.Y - cy));
            d /= pts.Length;
            double s = d > 0 ? Math.Sqrt(2) / d : 1;
            return new double[,] { { s, 0, -s * cx }, { 0, s, -s * cy }, { 0, 0, 1 } };
        }

        private static void Apply(double[,] t, PointF p, out double x, out double y)
        {
            x = t[0, 0] * p.X + t[0, 2];
            y = t[1, 1] * p.Y + t[1, 2];
        }
    }
}
