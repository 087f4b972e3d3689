namespace MyGeometry
{
    /// <summary>
    /// A proxy's enclosing texture quad; nothing fills it yet.
    /// </summary>
    public class Quad
    {
    }
}
