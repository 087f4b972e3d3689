// Stand-in for the Jitter physics engine (v1 API): the constraints of Jitter.Dynamics.Constraints and the
// HingeJoint of Jitter.Dynamics.Joints that this program's callers build. Bodies keep their orientation in
// the stand-in engine, so a constraint keeps world anchor points together by moving the bodies' positions;
// a hinge is a point joint at its position (its axis has nothing to turn). Bodies joined by a constraint do
// not collide with each other.
using System;
using Jitter.LinearMath;

namespace Jitter.Dynamics.Constraints
{
    public abstract class Constraint
    {
        internal readonly RigidBody Body1, Body2;

        protected Constraint(RigidBody body1, RigidBody body2)
        {
            if (body1 == null) throw new ArgumentNullException("body1");
            if (body2 == null) throw new ArgumentNullException("body2");
            Body1 = body1;
            Body2 = body2;
        }

        /// <summary>One projection pass: moves the bodies so the constraint holds.</summary>
        internal abstract void Solve();

        /// <summary>Moves body1 by -error and body2 by +error, split by inverse mass among the movable bodies.</summary>
        internal void Correct(JVector error)
        {
            float w1 = Body1.Movable ? Body1.InverseMass : 0f;
            float w2 = Body2.Movable ? Body2.InverseMass : 0f;
            float sum = w1 + w2;
            if (sum <= 0f) return;
            Body1.Position = JVector.Sub(Body1.Position, JVector.Scale(error, w1 / sum));
            Body2.Position = Body2.Position + JVector.Scale(error, w2 / sum);
        }
    }

    /// <summary>Keeps one world point fixed on both bodies (a ball joint).</summary>
    public class PointOnPoint : Constraint
    {
        readonly JVector offset1, offset2;

        public PointOnPoint(RigidBody body1, RigidBody body2, JVector anchor) : base(body1, body2)
        {
            offset1 = JVector.Sub(anchor, body1.Position);
            offset2 = JVector.Sub(anchor, body2.Position);
        }

        internal override void Solve()
        {
            JVector a1 = Body1.Position + offset1;
            JVector a2 = Body2.Position + offset2;
            Correct(JVector.Sub(a1, a2));
        }
    }

    /// <summary>Keeps the distance between an anchor on each body at its initial value.</summary>
    public class PointPointDistance : Constraint
    {
        readonly JVector offset1, offset2;
        readonly float distance;

        public PointPointDistance(RigidBody body1, RigidBody body2, JVector anchor1, JVector anchor2) : base(body1, body2)
        {
            offset1 = JVector.Sub(anchor1, body1.Position);
            offset2 = JVector.Sub(anchor2, body2.Position);
            distance = JVector.Sub(anchor2, anchor1).Length();
        }

        internal override void Solve()
        {
            JVector d = JVector.Sub(Body2.Position + offset2, Body1.Position + offset1);
            float len = d.Length();
            if (len < 1e-9f) return;
            // Too far apart: body2 moves towards body1 and body1 towards body2.
            Correct(JVector.Scale(d, (distance - len) / len));
        }
    }
}

namespace Jitter.Dynamics.Joints
{
    using Jitter.Dynamics.Constraints;

    /// <summary>Joins two bodies at a point; Activate adds its constraint to the world.</summary>
    public class HingeJoint
    {
        readonly World world;
        readonly PointOnPoint point;

        public HingeJoint(World world, RigidBody body1, RigidBody body2, JVector position, JVector hingeAxis)
        {
            if (world == null) throw new ArgumentNullException("world");
            this.world = world;
            point = new PointOnPoint(body1, body2, position);
        }

        public void Activate()
        {
            world.AddConstraint(point);
        }
    }
}
