/*
 * Converts points between world space and a frame with origin o and axes x, y, z.
 * GetPointLocalCoord projects p−o onto each axis, while GetPointSpaceCoord and PointAtCoord map
 * back through R_inv·local + o, so round trips match only for orthonormal axes.
 */
using MyGeometry;

namespace SmartArrangement
{
    public class CoordinateFrame
    {
        public Vector3d o, x, y, z;
        public Matrix3d R_inv = null;

        // The rotation whose columns are the axes x, y and z.
        public Matrix3d XYZFrame { get { return R_inv; } }

        public CoordinateFrame(Vector3d o_, Vector3d x_, Vector3d y_, Vector3d z_)
        {
            o = o_; x = x_; y = y_; z = z_;
            R_inv = new Matrix3d(x_, y_, z_);
        }

        public Vector3d GetPointLocalCoord(Vector3d p)
        {
            Vector3d op = p - o;
            return new Vector3d(op.Dot(x), op.Dot(y), op.Dot(z));
        }

        public Vector3d GetPointSpaceCoord(Vector3d p)
        {
            return R_inv * p + o;
        }

        public Vector3d PointAtCoord(Vector2d coord)
        {
            // The local z coordinate is taken as zero, so the point lies in the frame's x–y plane.
            return R_inv * new Vector3d(coord, 0) + o;
        }
    }
}
