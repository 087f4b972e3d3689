// Stand-in for Emgu.CV (2.x API): Matrix<TDepth>, holding only the members this program calls (reading elements).
namespace Emgu.CV
{
    /// <summary>A dense matrix of numbers.</summary>
    public class Matrix<TDepth> where TDepth : struct
    {
        private readonly TDepth[,] _data;

        internal Matrix(TDepth[,] data)
        {
            _data = data;
        }

        /// <summary>The element at the given row and column.</summary>
        public TDepth this[int row, int col]
        {
            get { return _data[row, col]; }
        }
    }
}
