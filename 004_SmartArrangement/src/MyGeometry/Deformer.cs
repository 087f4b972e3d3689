namespace MyGeometry
{
    /// <summary>
    /// Base type of the deformers that DeformerConverter shows in a property grid.
    /// </summary>
    public class Deformer
    {
    }
}
