// Stand-in for the Jitter physics engine (v1 API): Jitter.Dynamics.RigidBody and Material, only the members
// this program's callers use. A body keeps its orientation (no rotational dynamics); its position moves under
// gravity and contacts (see World.Step). Mass is the shape's volume at density 1.
using System;
using Jitter.Collision.Shapes;
using Jitter.LinearMath;

namespace Jitter.Dynamics
{
    public class Material
    {
        /// <summary>Bounce: 0 none, 1 full. Two touching bodies bounce with the smaller of their values.</summary>
        public float Restitution { get; set; }
        /// <summary>Friction that holds a resting contact; combined as the geometric mean of the two bodies'.</summary>
        public float StaticFriction { get; set; }
        /// <summary>Friction that slows a sliding contact; combined as the geometric mean of the two bodies'.</summary>
        public float KineticFriction { get; set; }

        public Material()
        {
            Restitution = 0f;
            StaticFriction = 0.6f;
            KineticFriction = 0.3f;
        }
    }

    public class RigidBody
    {
        readonly Shape shape;
        bool isActive = true;

        internal JVector LinearVelocity;
        internal JVector PreviousPosition;
        internal JVector BoundsMin, BoundsMax;
        internal float SleepTime;
        internal float StartSpeed;

        public RigidBody(Shape shape)
        {
            if (shape == null) throw new ArgumentNullException("shape");
            this.shape = shape;
            Material = new Material();
            Orientation = JMatrix.Identity;
        }

        public JVector Position { get; set; }
        public JMatrix Orientation { get; set; }
        public Material Material { get; set; }
        public object Tag { get; set; }

        /// <summary>A static body never moves and has infinite mass.</summary>
        public bool IsStatic { get; set; }

        /// <summary>An inactive (sleeping) body is not integrated until an active body pushes it.</summary>
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                isActive = value;
                SleepTime = 0f;
                if (!value) LinearVelocity = new JVector();
            }
        }

        internal Shape Shape { get { return shape; } }

        internal bool Movable { get { return !IsStatic && isActive; } }

        internal float InverseMass
        {
            get { return IsStatic ? 0f : 1f / Math.Max(shape.Volume, 1e-9f); }
        }

        /// <summary>Recomputes the world axis-aligned bounding box from the shape, orientation and position (a cylinder's exactly).</summary>
        internal void UpdateBounds()
        {
            JVector lmin = shape.LocalMin, lmax = shape.LocalMax;
            JVector centre = JVector.Scale(lmin + lmax, 0.5f);
            JVector half = JVector.Scale(JVector.Sub(lmax, lmin), 0.5f);
            JMatrix r = Orientation;
            JVector c = Position + JVector.Transform(centre, r);
            JVector e = new JVector();
            CylinderShape cylinder = shape as CylinderShape;
            for (int col = 0; col < 3; col++)
                e[col] = cylinder != null ? cylinder.HalfExtent(r.AbsAt(1, col))
                    : half.X * r.AbsAt(0, col) + half.Y * r.AbsAt(1, col) + half.Z * r.AbsAt(2, col);
            BoundsMin = JVector.Sub(c, e);
            BoundsMax = c + e;
        }
    }
}
