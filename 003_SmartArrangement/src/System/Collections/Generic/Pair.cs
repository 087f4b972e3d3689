/*
 * Mutable two-item pair whose Equals ignores order, so (a, b) equals both (a, b) and (b, a).
 */
using System;

namespace System.Collections.Generic
{
    class Pair<T1, T2> 
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }
        public Pair(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
        public override bool Equals(object obj)
        {
            Pair<T1, T2> pair = obj as Pair<T1, T2>;
            if (pair == null)
                return false;
            // Items are compared with their own Equals, so a null item in the other pair throws
            // NullReferenceException.
            if (pair.Item1.Equals(Item1) && pair.Item2.Equals(Item2))
                return true;
            if (pair.Item1.Equals(Item2) && pair.Item2.Equals(Item1))
                return true;

            return false;
        }
    }
}
