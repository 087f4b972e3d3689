/*
 * Lets an element record its own slot index inside a priority queue.
 */
using System;

namespace System.Collections.Generic
{
    public interface PriorityQueueElement : IComparable<PriorityQueueElement>
    {
        int PQIndex { get; set;}
    }
}
