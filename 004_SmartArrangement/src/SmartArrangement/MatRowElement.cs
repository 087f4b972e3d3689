using System;
using System.Collections.Generic;


namespace SmartArrangement
{
    /// <summary>
    /// Definition of priority queue element, such as, the type of content
    /// </summary>
    public class MatRowElement : PriorityQueueElement, IComparable<PriorityQueueElement>
    {
        private int pqIndex = -1; //for priority queue
        public int rowIndex = -1;
        public double rowsum;
        public List<int> colIndices;
        public List<double> colValues;

        /// <summary>
        /// The lists are stored as given, not copied.
        /// </summary>
        public MatRowElement(int _rowindex, double _rowsum, List<int> _colIndices, List<double> _colValues)
        {
            rowIndex = _rowindex;
            rowsum = _rowsum;
            colIndices = _colIndices; colValues = _colValues;
        }

        /// <summary>
        /// Index in the priority queue's storage, updated by the queue.
        /// </summary>
        public int PQIndex
        {
            get { return pqIndex; }
            set { pqIndex = value; }
        }

        //the smaller the sum of the row, the higher the prioirty the row is to be processed
        public int CompareTo(PriorityQueueElement obj)
        {
            MatRowElement melmt = obj as MatRowElement;
            if (this.rowsum < melmt.rowsum)
            {
                return -1;
            }
            else if (this.rowsum > melmt.rowsum)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
       

    }

}
