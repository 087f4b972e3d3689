/*
 * Vertex layout of a position, a normal and a color, each stored as a Vector3 of three floats,
 * which XNA reads through one shared static VertexDeclaration.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JitterDemo.Primitives3D
{
    public struct VertexPositionNormalColor: IVertexType
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector3 Color;

        public VertexPositionNormalColor (Vector3 position, Vector3 normal, Vector3 color)
        {
            Position = position;
            Normal = normal;
            Color = color;
        }

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }

        /// <summary>
        /// Each Vector3 takes 12 bytes, giving offsets 0, 12 and 24 in field order and a 36-byte
        /// stride per vertex.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement (0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector3, VertexElementUsage.Color, 0)
        );     
    }
}
