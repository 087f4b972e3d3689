/*
 * Pairs two proxies with a distance as a priority-queue element. CompareTo orders pairs by
 * distance, smaller first, equal distances comparing as 0, so 1.5 sorts before 2.0. pqIndex starts
 * at -1 and is reached only through PQIndex.
 */
using System;
using System.Collections.Generic;

namespace SmartArrangement
{
    public class ProxyPair : PriorityQueueElement, IComparable<PriorityQueueElement>
    {
        public Proxy p = null;
        public Proxy q = null;
        public double distance = 0;
        private int pqIndex = -1;
        public ProxyPair(Proxy i, Proxy j, double dis)
        {
            p = i;
            q = j;
            distance = dis;
        }
        public int PQIndex
        {
            get { return pqIndex; }
            set { pqIndex = value; }
        }
        public int CompareTo(PriorityQueueElement obj)
        {
            ProxyPair elem = obj as ProxyPair;
            if (this.distance < elem.distance)
                return -1;
            else if (this.distance > elem.distance)
                return 1;
            else
                return 0;
        }
    }
}
