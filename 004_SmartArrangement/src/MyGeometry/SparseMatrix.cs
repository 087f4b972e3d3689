using System.Collections.Generic;

namespace MyGeometry
{
    /// <summary>
    /// Sparse matrix of RowSize x ColumnSize kept twice: Rows holds one list of elements per row,
    /// Columns one list per column, both naming the same Element objects.
    /// </summary>
    public class SparseMatrix
    {
        /// <summary>
        /// The entry value at row i, column j.
        /// </summary>
        public class Element
        {
            public int i;
            public int j;
            public double value;
        }

        public int RowSize = 0;
        public int ColumnSize = 0;
        public List<List<Element>> Rows = new List<List<Element>>();
        public List<List<Element>> Columns = new List<List<Element>>();
    }
}
