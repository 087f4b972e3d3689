/*
 * Two data holders for proxy arrangement. ProxyPair links two proxies with a distance and can live
 * in a priority queue that orders pairs by that distance. ProxyGroup collects proxies that share a
 * GroupStyle, with a treated flag and a center.
 */
using System;
using System.Collections.Generic;

using MyGeometry;
using HeuristicLab.Data;
using MRF;

namespace SmartArrangement
{
    public class ProxyPair : PriorityQueueElement, IComparable<PriorityQueueElement>
    {
        public Proxy p;
        public Proxy q;
        public double distance;
        
        public ProxyPair(Proxy i, Proxy j, double dis)
        {
            p = i;
            q = j;
            distance = dis;
        }
        
        /// <summary>
        /// Holds this pair's slot in the priority queue; it starts at -1 before insertion.
        /// </summary>
        private int pqIndex = -1;
        public int PQIndex
        {
            get { return pqIndex; }
            set { pqIndex = value; }
        }

        /// <summary>
        /// Orders by distance alone, smaller first, and equal distances compare as 0.
        /// </summary>
        public int CompareTo(PriorityQueueElement obj)
        {
            var compare = obj as ProxyPair;
            if (distance < compare.distance)
                return -1;
            else if (distance > compare.distance)
                return 1;

            return 0;
        }
    }

    /// <summary>
    /// Each member list starts empty and center starts at the zero vector.
    /// </summary>
    public class ProxyGroup
    {
        public GroupStyle property = GroupStyle.None;
        public bool treated = false;
        public List<Proxy> members = new List<Proxy>();
        public Vector3d center = new Vector3d();


        public ProxyGroup(GroupStyle prop)
        {
            this.property = prop;
        }

        public ProxyGroup()
        {
        }
    }
}
