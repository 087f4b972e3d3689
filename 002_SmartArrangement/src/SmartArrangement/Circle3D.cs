/*
 * Holds a circle in space as center, normal and radius, and keeps a 16-sided polygon approximation
 * in plg, which the constructor builds through CreatePolygon. The polygon starts as a unit circle
 * and is scaled by the radius, rotated so the z-axis lands on the normal, then translated to the
 * center.
 */
using System;
using MyGeometry;

namespace SmartArrangement
{
    public class Circle3D
    {
        public Vector3d center;
        public Vector3d normal;
        public double radius;
        public Polygon plg = null;
        public Circle3D(Vector3d c, Vector3d n, double r)
        {
            center = c;
            normal = n;
            radius = r;
            CreatePolygon();
        }

        public Polygon CreatePolygon()
        {
            Polygon p = Polygon.CreateCircle(16, 0);
            Matrix4d T = Matrix4d.TranslationMatrix(center);
            Matrix4d S = Matrix4d.ScalingMatrix(radius, radius, radius);
            Vector3d n1 = new Vector3d(0, 0, 1);
            // When normal is parallel to z the cross product is zero, so the x-axis is used
            // instead.
            Vector3d axis = n1.Cross(normal);
            if (axis.Dot(axis) == 0) axis = new Vector3d(1, 0, 0);
            axis = axis.Normalize();
            double dot = n1.Dot(normal);
            // Acos of the dot product is the angle only when normal has unit length. Example:
            // normal (0,0,−1) gives axis x and angle π, which flips the circle.
            double angle = Math.Acos(dot);
            Matrix4d R = Matrix4d.RotationMatrix(axis, angle);
            p.Transform(T * R * S);
            plg = p;
            return p;
        }
    }
}
