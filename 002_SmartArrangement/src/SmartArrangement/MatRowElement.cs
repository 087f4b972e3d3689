/*
 * Holds one matrix row as its index, a row sum and parallel lists of column indices and values,
 * ordered by row sum for priority queue use.
 */
using System;
using System.Collections.Generic;

namespace SmartArrangement
{
    public class MatRowElement : PriorityQueueElement, IComparable<PriorityQueueElement>
    {
        public int rowIndex = -1;
        public double rowsum = 0;
        public List<int> colIndices = null;
        public List<double> colValues = null;

        /// <summary>
        /// Starts at -1 and is read and written only through PQIndex.
        /// </summary>
        int pqIndex = -1;
        public int PQIndex { get { return this.pqIndex; } set { this.pqIndex = value; } }

        public MatRowElement(int _rowindex, double _rowsum, List<int> _colIndices, List<double> _colValues)
        {
            this.rowIndex = _rowindex;
            this.rowsum = _rowsum;
            this.colIndices = _colIndices;
            this.colValues = _colValues;
        }
        public int CompareTo(PriorityQueueElement obj)
        {
            // The argument must be a MatRowElement; any other type makes gc null, and the
            // comparison on the next line throws.
            MatRowElement gc = obj as MatRowElement;
            if (this.rowsum < gc.rowsum) return -1;
            else if (this.rowsum > gc.rowsum) return 1;
            else return 0;
        }
    }
}
