using System;

namespace MyGeometry
{
    /// <summary>
    /// Least-squares circle fit in 2D by Levenberg-Marquardt: minimises the sum over the points of
    /// (distance to the centre - radius)^2 over the parameters {cx, cy, r}.
    /// </summary>
    public class CircleLMOptimizer
    {
        private double[] param;
        private double[] pts;

        /// <summary>
        /// start = {cx, cy, r}, the initial guess; points = x0, y0, x1, y1, ...
        /// </summary>
        public void Init(double[] start, double[] points)
        {
            param = (double[])start.Clone();
            pts = points;
        }

        /// <summary>
        /// Returns the fitted {cx, cy, r}. With fewer than three points the start is returned.
        /// </summary>
        public double[] LMOptimize()
        {
            double[] x = (double[])param.Clone();
            if (pts.Length / 2 < 3) return x;

            double lambda = 1e-3;
            double cost = Cost(x);
            for (int iter = 0; iter < 200 && lambda < 1e16; iter++)
            {
                // Normal equations J^T J and J^T r of the residuals r_i = d_i - r.
                double[,] a = new double[3, 3];
                double[] g = new double[3];
                for (int i = 0; i + 1 < pts.Length; i += 2)
                {
                    double dx = pts[i] - x[0], dy = pts[i + 1] - x[1];
                    double d = Math.Sqrt(dx * dx + dy * dy);
                    double[] j = d > 0 ? new double[] { -dx / d, -dy / d, -1 } : new double[] { 0, 0, -1 };
                    double res = d - x[2];
                    for (int r = 0; r < 3; r++)
                    {
                        g[r] += j[r] * res;
                        for (int c = 0; c < 3; c++) a[r, c] += j[r] * j[c];
                    }
                }

                // Damped step; a rejected step raises the damping and tries again.
                double[,] m = (double[,])a.Clone();
                for (int r = 0; r < 3; r++) m[r, r] += lambda * (a[r, r] > 0 ? a[r, r] : 1);
                double[] step = Solve(m, new double[] { -g[0], -g[1], -g[2] });
                if (step == null) { lambda *= 10; continue; }
                double[] y = { x[0] + step[0], x[1] + step[1], x[2] + step[2] };
                double ycost = Cost(y);
                if (ycost < cost)
                {
                    double size = Math.Abs(step[0]) + Math.Abs(step[1]) + Math.Abs(step[2]);
                    double scale = Math.Abs(x[0]) + Math.Abs(x[1]) + Math.Abs(x[2]);
                    bool converged = size <= 1e-12 * (1 + scale) || cost - ycost <= 1e-15 * cost;
                    x = y;
                    cost = ycost;
                    lambda /= 10;
                    if (converged) break;
                }
                else lambda *= 10;
            }
            x[2] = Math.Abs(x[2]);
            return x;
        }

        private double Cost(double[] x)
        {
            double sum = 0;
            for (int i = 0; i + 1 < pts.Length; i += 2)
            {
                double dx = pts[i] - x[0], dy = pts[i + 1] - x[1];
                double res = Math.Sqrt(dx * dx + dy * dy) - x[2];
                sum += res * res;
            }
            return sum;
        }

        /// <summary>
        /// Solves the 3x3 system m * s = b by Cramer's rule; null when m is singular.
        /// </summary>
        private static double[] Solve(double[,] m, double[] b)
        {
            double det = Det(m);
            if (det == 0 || double.IsNaN(det) || double.IsInfinity(det)) return null;
            double[] s = new double[3];
            for (int k = 0; k < 3; k++)
            {
                double[,] mk = (double[,])m.Clone();
                for (int r = 0; r < 3; r++) mk[r, k] = b[r];
                s[k] = Det(mk) / det;
            }
            return s;
        }

        private static double Det(double[,] m)
        {
            return m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                 - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                 + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
        }
    }
}
