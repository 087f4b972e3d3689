namespace MyGeometry
{
    /// <summary>
    /// A proxy's 2D convex hull; nothing fills it yet.
    /// </summary>
    public class Hull
    {
    }
}
