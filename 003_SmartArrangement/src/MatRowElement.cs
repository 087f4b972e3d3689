/*
 * Wraps one matrix row (its index, a sum, and parallel column-index and value lists) as a
 * priority-queue element. Elements compare by rowsum alone, so a queue built from these elements
 * orders rows by that sum; the queue code tracks each element's slot through PQIndex.
 */
using System;
using System.Collections.Generic;
using MyGeometry;

namespace SmartArrangement
{
    public class MatRowElement : PriorityQueueElement, IComparable<PriorityQueueElement>
    {
        public int rowIndex= -1;
        public double rowsum = 0;
        /// <summary>
        /// colIndices and colValues are taken as given, without copying, and are read as parallel
        /// lists: entry k of one goes with entry k of the other.
        /// </summary>
        public List<int> colIndices = null;
        public List<double> colValues = null;

        public MatRowElement(int _rowindex, double _rowsum, List<int> _colIndices, List<double> _colValues)
        {
            rowIndex = _rowindex;
            rowsum = _rowsum;
            colIndices = _colIndices;
            colValues = _colValues;
        }

        /// <summary>
        /// Starts at -1; only the queue code that uses this element sets it.
        /// </summary>
        private int pqIndex = -1;
        public int PQIndex
        {
            get { return pqIndex; }
            set { pqIndex = value; }
        }

        /// <summary>
        /// Orders by rowsum only, so rows with equal sums compare as 0 whatever their index. The
        /// argument is cast with "as", so passing any element that is not a MatRowElement leaves
        /// arrang null and the next line throws NullReferenceException.
        /// </summary>
        public int CompareTo(PriorityQueueElement obj)
        {
            MatRowElement arrang = obj as MatRowElement;

            if(rowsum < arrang.rowsum)
                return -1;
            else if (rowsum > arrang.rowsum)
                return 1;
            return 0;
        }
    }
}
