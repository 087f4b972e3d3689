using System;
using MyGeometry;

namespace SmartArrangement
{
    public class Circle3D
    {
		public Vector3d center;
		public Vector3d normal;
		public double radius;
		public Polygon plg;
        public Circle3D(Vector3d c, Vector3d n, double r)
		{
			center = c;
			normal = n;
			radius = r;
			CreatePolygon();
		}

        public Polygon CreatePolygon()
        {
			// Rotates the unit z-facing circle onto the normal, scales it by the radius and moves
			// it to center. A normal along ±z uses the x axis as the rotation axis.
			Polygon ret = Polygon.CreateCircle(16, 0);
			Matrix4d t = Matrix4d.TranslationMatrix(center);
			Matrix4d s = Matrix4d.ScalingMatrix(radius, radius, radius);
			Vector3d ZAxis = new Vector3d(0, 0, 1);
			Vector3d cross = ZAxis.Cross(normal);
			Vector3d rot_axis = cross.Dot(cross) > 0 ? cross.Normalize() : new Vector3d(1, 0, 0);
			double rot_angle = ZAxis.Dot(normal);
			double rot_angle2 = Math.Acos(rot_angle);
			Matrix4d r = Matrix4d.RotationMatrix(rot_axis, rot_angle2);
			ret.Transform(t * r * s);
			plg = ret;
			return ret;
        }
    }
}
