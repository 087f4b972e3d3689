// Stand-in for Accord.NET's Accord.Statistics.Analysis.PrincipalComponentAnalysis: only the members this
// program calls. The covariance eigen-decomposition is done by MathNet.Numerics.
using System;
using System.Collections.ObjectModel;
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Statistics.Analysis
{
    /// <summary>How the data is prepared before the analysis; the program uses Center (subtract column means).</summary>
    public enum AnalysisMethod
    {
        Center,
    }

    /// <summary>One principal direction.</summary>
    public class PrincipalComponent
    {
        internal PrincipalComponent(double[] eigenvector) { Eigenvector = eigenvector; }

        /// <summary>Unit direction, one entry per data column.</summary>
        public double[] Eigenvector { get; }
    }

    /// <summary>PCA of the rows (samples) of a matrix with one column per variable.</summary>
    public class PrincipalComponentAnalysis
    {
        readonly double[,] source;
        double[] means;
        double[,] vectors;   // column c: component c

        public PrincipalComponentAnalysis(double[,] data, AnalysisMethod method)
        {
            source = data ?? throw new ArgumentNullException(nameof(data));
            // Center is the only method: the data is always centred on its column means.
            Components = new ReadOnlyCollection<PrincipalComponent>(new PrincipalComponent[0]);
        }

        /// <summary>Components ordered by decreasing variance. There are min(rows, columns) of them,
        /// so fewer than the column count when there are fewer samples than columns.</summary>
        public ReadOnlyCollection<PrincipalComponent> Components { get; private set; }

        /// <summary>Centres the data and eigen-decomposes its covariance matrix.</summary>
        public void Compute()
        {
            int n = source.GetLength(0), p = source.GetLength(1);
            means = new double[p];
            for (int j = 0; j < p; j++)
            {
                double s = 0;
                for (int i = 0; i < n; i++) s += source[i, j];
                means[j] = n > 0 ? s / n : 0;
            }

            var cov = Matrix<double>.Build.Dense(p, p);
            for (int a = 0; a < p; a++)
                for (int b = a; b < p; b++)
                {
                    double s = 0;
                    for (int i = 0; i < n; i++) s += (source[i, a] - means[a]) * (source[i, b] - means[b]);
                    s /= Math.Max(n - 1, 1);
                    cov[a, b] = s;
                    cov[b, a] = s;
                }

            int count = Math.Min(n, p);
            vectors = new double[p, count];
            var list = new PrincipalComponent[count];
            if (count > 0)
            {
                var evd = cov.Evd(Symmetricity.Symmetric);
                var order = new int[p];
                var vals = new double[p];
                for (int i = 0; i < p; i++) { order[i] = i; vals[i] = evd.EigenValues[i].Real; }
                Array.Sort(order, (x, y) => vals[x] != vals[y] ? vals[y].CompareTo(vals[x]) : x.CompareTo(y));
                for (int c = 0; c < count; c++)
                {
                    var v = new double[p];
                    int biggest = 0;
                    for (int r = 0; r < p; r++)
                    {
                        v[r] = evd.EigenVectors[r, order[c]];
                        if (Math.Abs(v[r]) > Math.Abs(v[biggest])) biggest = r;
                    }
                    if (v[biggest] < 0)   // fixed sign: largest entry positive
                        for (int r = 0; r < p; r++) v[r] = -v[r];
                    for (int r = 0; r < p; r++) vectors[r, c] = v[r];
                    list[c] = new PrincipalComponent(v);
                }
            }
            Components = new ReadOnlyCollection<PrincipalComponent>(list);
        }

        /// <summary>Projects the rows of data, centred by the analysed data's means, onto the first
        /// `dimensions` components (at most Components.Count).</summary>
        public double[,] Transform(double[,] data, int dimensions)
        {
            if (vectors == null) throw new InvalidOperationException("Compute() has not been called.");
            int n = data.GetLength(0), p = means.Length;
            if (data.GetLength(1) != p) throw new ArgumentException("data has a different number of columns");
            int k = Math.Min(dimensions, vectors.GetLength(1));
            var result = new double[n, k];
            for (int i = 0; i < n; i++)
                for (int c = 0; c < k; c++)
                {
                    double s = 0;
                    for (int r = 0; r < p; r++) s += (data[i, r] - means[r]) * vectors[r, c];
                    result[i, c] = s;
                }
            return result;
        }
    }
}
