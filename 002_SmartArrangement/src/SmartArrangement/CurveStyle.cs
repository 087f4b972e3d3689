/*
 * Five curve styles, numbered from circle at 0 to cubicspline at 4.
 */
namespace SmartArrangement
{
    public enum CurveStyle
    {
        circle = 0,
        ellipse,
        rectangle,
        polyline,
        cubicspline
    }
}
