/*
 * Click fixes the motion type and sets start and end to the press point, Drag moves only end, and
 * GetMatrix rebuilds the transform from those two points on every call. After End the type is
 * None, and GetMatrix yields the identity until the next Click.
 */
using System;

namespace MyGeometry
{
    /// <summary>
    /// Turns mouse drags into a rotation (virtual sphere), a pan or a scale. Positions are window
    /// coordinates with a bottom-left origin; GetMatrix gives the motion since Click.
    /// </summary>
    public class Trackball
    {
        public enum MotionType { None, Rotation, Pan, Scale }

        private double width, height;
        private MotionType type = MotionType.None;
        private Vector2d start, end;

        public Trackball(int width, int height)
        {
            SetBounds(width, height);
        }

        public void SetBounds(double width, double height)
        {
            this.width = width;
            this.height = height;
        }

        public void Click(Vector2d pos, MotionType type)
        {
            this.type = type;
            start = end = pos;
        }

        public void Drag(Vector2d pos)
        {
            end = pos;
        }

        public void End()
        {
            type = MotionType.None;
        }

        public Matrix4d GetMatrix()
        {
            switch (type)
            {
                case MotionType.Rotation:
                    {
                        Vector3d a = MapToSphere(start), b = MapToSphere(end);
                        Vector3d axis = a.Cross(b);
                        double len = axis.Length();
                        // Equal or parallel sphere points give a near-zero axis, and breaking out
                        // returns the identity instead of dividing by zero.
                        if (len < 1e-12)
                            break;
                        // Both points are unit vectors, so len is the sine and the dot product the
                        // cosine of the angle between them; Atan2 gives that angle in [0, pi].
                        double angle = Math.Atan2(len, a.Dot(b));
                        return Matrix4d.RotationMatrix(axis / len, angle);
                    }
                case MotionType.Pan:
                    {
                        Vector2d d = end - start;
                        return Matrix4d.TranslationMatrix(new Vector3d(d.x, d.y, 0));
                    }
                case MotionType.Scale:
                    {
                        // Dragging up enlarges and dragging down shrinks: with height 400, a
                        // 400-pixel drag up gives s = e ≈ 2.72 and the same drag down gives 1/e.
                        // Max keeps a zero height from dividing by zero.
                        double s = Math.Exp((end.y - start.y) / Math.Max(height, 1));
                        return Matrix4d.ScalingMatrix(s, s, s);
                    }
            }
            return Matrix4d.IdentityMatrix();
        }

        /// <summary>
        /// Window point onto the unit sphere centred in the window (outside it, onto its rim).
        /// </summary>
        private Vector3d MapToSphere(Vector2d p)
        {
            // In an 800 x 600 window r is 300, so the centre (400, 300) maps to (0, 0, 1) and
            // (700, 300) maps to the rim point (1, 0, 0).
            double r = Math.Max(Math.Min(width, height) / 2, 1);
            double x = (p.x - width / 2) / r, y = (p.y - height / 2) / r;
            double d = x * x + y * y;
            if (d > 1)
                return new Vector3d(x, y, 0) / Math.Sqrt(d);
            return new Vector3d(x, y, Math.Sqrt(1 - d));
        }
    }
}
