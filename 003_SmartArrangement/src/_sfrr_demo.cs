/*
 * Declares enums for 2D shape kinds, proxy kinds and transform styles, plus an interface for
 * comparable priority-queue elements that carry a settable index.
 */
using System;
using System.Windows.Forms;

namespace SmartArrangement
{
    /// <summary>
    /// Unassigned members continue counting from QUAD, so POLYGON is 2, CIRCLLE 3 and NONE 4.
    /// </summary>
    public enum ShapeType2D { TRIANGLE = 0, QUAD = 1, POLYGON, CIRCLLE, NONE }
    public enum ProxyType { CUBOID = 0, CYLINDER, GC, POLY };
    public enum TransformStyle { Translation = 0, Rotation, Scaling, None };
}

namespace System.Collections.Generic
{
    public interface PriorityQueueElement : IComparable<PriorityQueueElement>
    {
        int PQIndex
        {
            get;
            set;
        }
    }
}
