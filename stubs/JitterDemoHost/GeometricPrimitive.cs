// Stand-in for the Jitter demo's JitterDemo.Primitives3D.GeometricPrimitive, the base of the primitive files
// (sphere, capsule, cone, terrain) that no file of the tree holds: it collects the vertices and triangle
// indices a primitive builds and checks them in InitializePrimitive. Nothing is drawn.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JitterDemo.Primitives3D
{
    public abstract class GeometricPrimitive
    {
        readonly List<Vector3> positions = new List<Vector3>();
        readonly List<Vector3> normals = new List<Vector3>();
        readonly List<int> indices = new List<int>();
        readonly List<Matrix> worldMatrices = new List<Matrix>();

        protected void AddVertex(Vector3 position, Vector3 normal)
        {
            positions.Add(position);
            normals.Add(normal);
        }

        protected void AddIndex(int index)
        {
            if (index < 0 || index > ushort.MaxValue) throw new ArgumentOutOfRangeException("index");
            indices.Add(index);
        }

        /// <summary>The index the next added vertex gets.</summary>
        protected int CurrentVertex { get { return positions.Count; } }

        /// <summary>Ends building: the indices must make whole triangles of added vertices.</summary>
        protected void InitializePrimitive(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            if (indices.Count % 3 != 0) throw new InvalidOperationException("The indices do not make whole triangles.");
            foreach (int index in indices)
                if (index >= positions.Count) throw new InvalidOperationException("An index names a vertex that was not added.");
        }

        /// <summary>Queues one instance to draw at the next Draw.</summary>
        public void AddWorldMatrix(Matrix matrix)
        {
            worldMatrices.Add(matrix);
        }

        /// <summary>Draws the queued instances: here nothing is drawn and the queue is emptied.</summary>
        public void Draw(BasicEffect effect)
        {
            worldMatrices.Clear();
        }
    }
}
