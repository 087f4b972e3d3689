// Stand-in for HeuristicLab's HeuristicLab.Analysis.MultidimensionalScaling: only the members this program calls.
// Classical (Torgerson) scaling for a start, then stress majorisation (SMACOF); eigenpairs via MathNet.Numerics.
using System;
using HeuristicLab.Data;
using MathNet.Numerics.LinearAlgebra;

namespace HeuristicLab.Analysis
{
    public static class MultidimensionalScaling
    {
        /// <summary>Lays out one 2D point per row of the n x n dissimilarity matrix so that the
        /// points' Euclidean distances match the dissimilarities (least raw stress). Returns an
        /// n x 2 matrix. Deterministic.</summary>
        public static DoubleMatrix KruskalShepard(DoubleMatrix dissimilarities)
        {
            var src = dissimilarities.values;
            int n = src.GetLength(0);
            if (src.GetLength(1) != n) throw new ArgumentException("The dissimilarity matrix must be square.");
            const int dims = 2;
            var x = new double[n, dims];
            if (n < 2) return new DoubleMatrix(x);

            var delta = new double[n, n];   // symmetric, zero diagonal
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    delta[i, j] = i == j ? 0 : 0.5 * (src[i, j] + src[j, i]);

            ClassicalScaling(delta, x);
            Smacof(delta, x, 500, 1e-10);
            return new DoubleMatrix(x);
        }

        static void ClassicalScaling(double[,] delta, double[,] x)
        {
            int n = delta.GetLength(0);
            // B = -1/2 J D^2 J, J the centring matrix
            var sq = new double[n, n];
            var rowMean = new double[n];
            double mean = 0;
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    sq[i, j] = delta[i, j] * delta[i, j];
                    rowMean[i] += sq[i, j] / n;
                    mean += sq[i, j] / ((double)n * n);
                }
            var b = Matrix<double>.Build.Dense(n, n, (i, j) => -0.5 * (sq[i, j] - rowMean[i] - rowMean[j] + mean));
            var evd = b.Evd(Symmetricity.Symmetric);
            var order = new int[n];
            var vals = new double[n];
            for (int i = 0; i < n; i++) { order[i] = i; vals[i] = evd.EigenValues[i].Real; }
            Array.Sort(order, (p, q) => vals[p] != vals[q] ? vals[q].CompareTo(vals[p]) : p.CompareTo(q));
            for (int c = 0; c < x.GetLength(1) && c < n; c++)
            {
                double scale = Math.Sqrt(Math.Max(vals[order[c]], 0));
                int biggest = 0;
                for (int i = 0; i < n; i++)
                    if (Math.Abs(evd.EigenVectors[i, order[c]]) > Math.Abs(evd.EigenVectors[biggest, order[c]])) biggest = i;
                double sign = evd.EigenVectors[biggest, order[c]] < 0 ? -1 : 1;   // fixed orientation
                for (int i = 0; i < n; i++) x[i, c] = sign * scale * evd.EigenVectors[i, order[c]];
            }
        }

        static double Dist(double[,] x, int i, int j)
        {
            double s = 0;
            for (int d = 0; d < x.GetLength(1); d++) { double v = x[i, d] - x[j, d]; s += v * v; }
            return Math.Sqrt(s);
        }

        static double Stress(double[,] delta, double[,] x)
        {
            int n = delta.GetLength(0);
            double s = 0;
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++) { double e = Dist(x, i, j) - delta[i, j]; s += e * e; }
            return s;
        }

        // Guttman transform with unit weights: x <- (1/n) B(x) x, which never increases the stress.
        static void Smacof(double[,] delta, double[,] x, int maxIterations, double tolerance)
        {
            int n = delta.GetLength(0), dims = x.GetLength(1);
            double stress = Stress(delta, x);
            var next = new double[n, dims];
            for (int it = 0; it < maxIterations && stress > 0; it++)
            {
                for (int i = 0; i < n; i++)
                {
                    for (int d = 0; d < dims; d++) next[i, d] = 0;
                    for (int j = 0; j < n; j++)
                    {
                        if (j == i) continue;
                        double dij = Dist(x, i, j);
                        double bij = dij > 0 ? delta[i, j] / dij : 0;
                        for (int d = 0; d < dims; d++) next[i, d] += bij * (x[i, d] - x[j, d]);
                    }
                    for (int d = 0; d < dims; d++) next[i, d] /= n;
                }
                // next = (1/n) B x  (B's diagonal is minus its row sum), add back the mean of x
                var meanX = new double[dims];
                for (int i = 0; i < n; i++) for (int d = 0; d < dims; d++) meanX[d] += x[i, d] / n;
                for (int i = 0; i < n; i++) for (int d = 0; d < dims; d++) next[i, d] += meanX[d];
                double newStress = Stress(delta, next);
                if (newStress > stress) break;   // numerical noise only; keep the better layout
                Array.Copy(next, x, next.Length);
                bool done = stress - newStress <= tolerance * Math.Max(stress, 1e-300);
                stress = newStress;
                if (done) break;
            }
        }
    }
}
