// Stand-in for HeuristicLab's HeuristicLab.Data.DoubleMatrix: only the members this program calls.
using System;

namespace HeuristicLab.Data
{
    /// <summary>A matrix of doubles (a copy of the array it is made from).</summary>
    public class DoubleMatrix
    {
        internal readonly double[,] values;

        public DoubleMatrix(double[,] elements)
        {
            if (elements == null) throw new ArgumentNullException(nameof(elements));
            values = (double[,])elements.Clone();
        }

        public int Rows => values.GetLength(0);

        public double this[int row, int column]
        {
            get => values[row, column];
            set => values[row, column] = value;
        }
    }
}
