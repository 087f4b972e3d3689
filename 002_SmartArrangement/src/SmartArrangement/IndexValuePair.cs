/*
 * Pairs an integer index with a double value and orders pairs by value alone, so sorting arranges
 * them by ascending value.
 */
using System;

namespace SmartArrangement
{
    public struct IndexValuePair : IComparable<IndexValuePair>
    {
        public int index;
        public double value;
        public IndexValuePair(int idx, double value)
        {
            this.index = idx;
            this.value = value;
        }
        public int CompareTo(IndexValuePair other)
        {
            return Math.Sign(this.value - other.value);
        }
    }
}
