using SmartArrangement;

namespace MyGeometry
{
    /// <summary>
    /// A 2D segment from point u to point v.
    /// </summary>
    public class LineSegment
    {
        public Point2 u;
        public Point2 v;
    }
}
