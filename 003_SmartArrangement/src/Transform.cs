/*
 * Pairs a 4x4 transform matrix T with a TransformStyle value.
 */
using MyGeometry;

namespace SmartArrangement
{
    public struct Transform
    {
        public Matrix4d T;
        public TransformStyle style;
        public Transform(Matrix4d t, TransformStyle s)
        {
            this.T = t;
            this.style = s;
        }
    };
}
