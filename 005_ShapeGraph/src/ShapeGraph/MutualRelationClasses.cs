/*
 * Bundles a Matrix4d with a TransformStyle tag and declares the MutualRelation and TransformStyle
 * enums.
 */
using MyGeometry;
using MyMathLib;

namespace ShapeGraph
{
    public struct Transform
    {
        public Matrix4d T;
        public TransformStyle style;

        /// <summary>
        /// Stores both values as given; nothing checks that style matches the matrix.
        /// </summary>
        public Transform(Matrix4d t, TransformStyle s)
        {
            T = t; style = s;
        }
    }

    public enum MutualRelation { PARALLEL, COPLANAR, CONTAINER, ONOBJECT, REPETITION, SYMMETRY, JOINT, HEIGHTPRESERVE, NONE };
    public enum TransformStyle { Translation, Rotation, Scaling, None };
}
