// Stand-in for XNA's Microsoft.Xna.Framework.Graphics: only the types the JitterDemo files name (device, basic
// effect, vertex declarations). XNA is not served for net48; nothing here draws.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>A graphics device that draws nothing.</summary>
    public class GraphicsDevice
    {
    }

    public class BasicEffect
    {
        public BasicEffect(GraphicsDevice device)
        {
            if (device == null) throw new ArgumentNullException("device");
        }

        public Vector3 DiffuseColor { get; set; }
    }

    public interface IVertexType
    {
        VertexDeclaration VertexDeclaration { get; }
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(params VertexElement[] elements)
        {
            if (elements == null) throw new ArgumentNullException("elements");
        }
    }

    public struct VertexElement
    {
        public VertexElement(int offset, VertexElementFormat elementFormat, VertexElementUsage elementUsage, int usageIndex)
        {
        }
    }

    public enum VertexElementFormat
    {
        Vector3
    }

    public enum VertexElementUsage
    {
        Position,
        Normal,
        Color
    }
}
