// Stand-in for the Jitter physics engine (v1 API): Jitter.World, only the members this program's callers use.
// Step is a small position-based solver: gravity moves the active non-static bodies, then contacts (between
// world bounding boxes, or a box over a TerrainShape height field) and constraints are projected a few times,
// bottom contacts first, a body resting on another being pushed up alone so stacks settle in one step;
// velocities come from the motion, then restitution and Coulomb friction act on them. Bodies keep their
// orientation. With AllowDeactivation, a body that stays slow for half a second goes to sleep until a moving
// body touches it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jitter.Collision;
using Jitter.Collision.Shapes;
using Jitter.Dynamics;
using Jitter.Dynamics.Constraints;
using Jitter.LinearMath;

namespace Jitter
{
    public class World
    {
        static readonly JVector Gravity = new JVector(0f, -9.81f, 0f);
        const int Iterations = 8;
        const float Slop = 1e-4f;            // penetration left in a resting contact
        const float PairMargin = 0.05f;      // broad-phase growth for the corrections within a step
        const float BounceThreshold = 1f;    // slower impacts do not bounce
        const float SleepSpeed = 0.05f;
        const float SleepDelay = 0.5f;

        readonly CollisionSystem collisionSystem;
        readonly List<RigidBody> bodies = new List<RigidBody>();
        readonly List<Constraint> constraints = new List<Constraint>();
        readonly HashSet<long> linked = new HashSet<long>();
        readonly HashSet<RigidBody> members = new HashSet<RigidBody>();
        readonly Dictionary<RigidBody, int> ids = new Dictionary<RigidBody, int>();

        public World(CollisionSystem collision)
        {
            if (collision == null) throw new ArgumentNullException("collision");
            collisionSystem = collision;
            RigidBodies = new ReadOnlyCollection<RigidBody>(bodies);
        }

        public bool AllowDeactivation { get; set; }

        public ReadOnlyCollection<RigidBody> RigidBodies { get; private set; }

        public void AddBody(RigidBody body)
        {
            if (body == null) throw new ArgumentNullException("body");
            if (!members.Add(body)) throw new ArgumentException("The body was already added to the world.", "body");
            bodies.Add(body);
        }

        public void AddConstraint(Constraint constraint)
        {
            if (constraint == null) throw new ArgumentNullException("constraint");
            constraints.Add(constraint);
            linked.Add(PairKey(constraint.Body1, constraint.Body2));
        }

        /// <summary>Advances the world by timestep seconds. The stand-in always runs on one thread.</summary>
        public void Step(float timestep, bool multithread)
        {
            if (timestep < 0f) throw new ArgumentException("The timestep must not be negative.", "timestep");
            if (timestep == 0f) return;

            foreach (RigidBody b in bodies)
            {
                b.PreviousPosition = b.Position;
                b.StartSpeed = b.Movable ? b.LinearVelocity.Length() : 0f;
                if (b.Movable)
                {
                    b.LinearVelocity = b.LinearVelocity + JVector.Scale(Gravity, timestep);
                    b.Position = b.Position + JVector.Scale(b.LinearVelocity, timestep);
                }
                b.UpdateBounds();
            }

            var pairs = collisionSystem.FindPairs(bodies, PairMargin);
            pairs.RemoveAll(p => linked.Contains(PairKey(p.Key, p.Value)));
            pairs.Sort((p, q) => Math.Min(p.Key.BoundsMin.Y, p.Value.BoundsMin.Y)
                .CompareTo(Math.Min(q.Key.BoundsMin.Y, q.Value.BoundsMin.Y)));

            var contacts = new Dictionary<int, Contact>();
            for (int iteration = 0; iteration < Iterations; iteration++)
            {
                for (int i = 0; i < pairs.Count; i++)
                {
                    RigidBody a = pairs[i].Key, b = pairs[i].Value;
                    JVector n; float depth;
                    if (!Touch(a, b, out n, out depth)) continue;
                    Wake(a, b);
                    float wa, wb;
                    if (!Shares(a, b, n, out wa, out wb)) continue;

                    Contact c;
                    if (!contacts.TryGetValue(i, out c))
                    {
                        c = new Contact { A = a, B = b, Normal = n };
                        c.ApproachSpeed = -JVector.Dot(JVector.Sub(b.LinearVelocity, a.LinearVelocity), n);
                        contacts.Add(i, c);
                    }
                    float push = depth - Slop;
                    if (push <= 0f) continue;
                    c.Normal = n;
                    c.Pushed += push;
                    a.Position = JVector.Sub(a.Position, JVector.Scale(n, push * wa));
                    b.Position = b.Position + JVector.Scale(n, push * wb);
                    a.UpdateBounds();
                    b.UpdateBounds();
                }
                foreach (Constraint con in constraints)
                {
                    con.Solve();
                    con.Body1.UpdateBounds();
                    con.Body2.UpdateBounds();
                }
            }

            foreach (RigidBody b in bodies)
                if (b.Movable)
                    b.LinearVelocity = JVector.Scale(JVector.Sub(b.Position, b.PreviousPosition), 1f / timestep);

            var ordered = new List<int>(contacts.Keys);
            ordered.Sort();
            foreach (int key in ordered) ApplyVelocity(contacts[key], timestep);

            if (AllowDeactivation)
            {
                foreach (RigidBody b in bodies)
                {
                    if (!b.Movable) continue;
                    if (b.LinearVelocity.Length() < SleepSpeed)
                    {
                        b.SleepTime += timestep;
                        if (b.SleepTime > SleepDelay) b.IsActive = false;
                    }
                    else b.SleepTime = 0f;
                }
            }
        }

        class Contact
        {
            public RigidBody A, B;
            public JVector Normal;        // unit, from A towards B
            public float ApproachSpeed;   // closing speed when first found in this step
            public float Pushed;          // total separation applied in this step
        }

        /// <summary>Restitution along the normal, then Coulomb friction across it, on the bodies' velocities.</summary>
        void ApplyVelocity(Contact c, float timestep)
        {
            float wa, wb;
            if (!Shares(c.A, c.B, c.Normal, out wa, out wb)) return;
            JVector n = c.Normal;

            float restitution = Math.Min(c.A.Material.Restitution, c.B.Material.Restitution);
            float target = c.ApproachSpeed > BounceThreshold ? restitution * c.ApproachSpeed : 0f;
            float vn = JVector.Dot(JVector.Sub(c.B.LinearVelocity, c.A.LinearVelocity), n);
            if (vn < target)
            {
                float dv = target - vn;
                c.A.LinearVelocity = JVector.Sub(c.A.LinearVelocity, JVector.Scale(n, dv * wa));
                c.B.LinearVelocity = c.B.LinearVelocity + JVector.Scale(n, dv * wb);
            }

            // The normal speed the contact took away this step bounds the friction it can give.
            float normalSpeed = c.Pushed / timestep;
            if (normalSpeed <= 0f) return;
            JVector vrel = JVector.Sub(c.B.LinearVelocity, c.A.LinearVelocity);
            JVector vt = JVector.Sub(vrel, JVector.Scale(n, JVector.Dot(vrel, n)));
            float speed = vt.Length();
            if (speed < 1e-9f) return;
            float staticFriction = (float)Math.Sqrt(c.A.Material.StaticFriction * c.B.Material.StaticFriction);
            float kineticFriction = (float)Math.Sqrt(c.A.Material.KineticFriction * c.B.Material.KineticFriction);
            float removed = speed <= staticFriction * normalSpeed ? speed : Math.Min(speed, kineticFriction * normalSpeed);
            JVector change = JVector.Scale(vt, removed / speed);
            c.A.LinearVelocity = c.A.LinearVelocity + JVector.Scale(change, wa);
            c.B.LinearVelocity = JVector.Sub(c.B.LinearVelocity, JVector.Scale(change, wb));
        }

        /// <summary>
        /// Whether a and b overlap; n is the unit normal from a towards b and depth how far b must move along it
        /// (relative to a) to stop touching. Boxes use their world bounding boxes and the axis of least depth;
        /// a terrain pushes the other body up above the highest terrain point under its footprint.
        /// </summary>
        static bool Touch(RigidBody a, RigidBody b, out JVector n, out float depth)
        {
            n = new JVector(); depth = 0f;
            bool ta = a.Shape is TerrainShape, tb = b.Shape is TerrainShape;
            if (ta && tb) return false;
            if (ta || tb)
            {
                RigidBody terrain = ta ? a : b, other = ta ? b : a;
                float height;
                if (!HeightUnder((TerrainShape)terrain.Shape, terrain.Position, other, out height)) return false;
                depth = height - other.BoundsMin.Y;
                if (depth <= 0f || other.BoundsMax.Y < terrain.BoundsMin.Y) return false;
                n = new JVector(0f, ta ? 1f : -1f, 0f);
                return true;
            }

            depth = float.MaxValue;
            int axis = -1; float sign = 1f;
            for (int k = 0; k < 3; k++)
            {
                float ca = a.BoundsMin[k] + a.BoundsMax[k], cb = b.BoundsMin[k] + b.BoundsMax[k];
                float d = cb >= ca ? a.BoundsMax[k] - b.BoundsMin[k] : b.BoundsMax[k] - a.BoundsMin[k];
                if (d <= 0f) return false;
                if (d < depth) { depth = d; axis = k; sign = cb >= ca ? 1f : -1f; }
            }
            n[axis] = sign;
            return true;
        }

        /// <summary>Highest terrain height under the corners and centre of the body's footprint.</summary>
        static bool HeightUnder(TerrainShape shape, JVector origin, RigidBody body, out float height)
        {
            height = float.MinValue;
            bool any = false;
            float x0 = body.BoundsMin.X - origin.X, x1 = body.BoundsMax.X - origin.X;
            float z0 = body.BoundsMin.Z - origin.Z, z1 = body.BoundsMax.Z - origin.Z;
            float[] xs = { x0, x1, 0.5f * (x0 + x1) }, zs = { z0, z1, 0.5f * (z0 + z1) };
            foreach (float x in xs)
                foreach (float z in zs)
                {
                    float h;
                    if (!shape.TryGetHeight(x, z, out h)) continue;
                    height = Math.Max(height, h + origin.Y);
                    any = true;
                }
            return any;
        }

        /// <summary>
        /// How a correction along n (a towards b) is shared: only movable bodies move; a body resting on another
        /// movable body is moved alone (so stacks settle bottom-up), side contacts are shared by inverse mass.
        /// </summary>
        static bool Shares(RigidBody a, RigidBody b, JVector n, out float wa, out float wb)
        {
            wa = 0f; wb = 0f;
            if (a.Movable && b.Movable)
            {
                if (n.Y > 0.5f) wb = 1f;
                else if (n.Y < -0.5f) wa = 1f;
                else
                {
                    float ia = a.InverseMass, ib = b.InverseMass;
                    wa = ia / (ia + ib);
                    wb = 1f - wa;
                }
            }
            else if (a.Movable) wa = 1f;
            else if (b.Movable) wb = 1f;
            return wa + wb > 0f;
        }

        /// <summary>A sleeping body touched by an active body that was moving at the start of the step wakes up.</summary>
        static void Wake(RigidBody a, RigidBody b)
        {
            if (a.Movable && a.StartSpeed >= SleepSpeed && !b.IsStatic && !b.IsActive) b.IsActive = true;
            else if (b.Movable && b.StartSpeed >= SleepSpeed && !a.IsStatic && !a.IsActive) a.IsActive = true;
        }

        long PairKey(RigidBody a, RigidBody b)
        {
            int ia = Id(a), ib = Id(b);
            return ia < ib ? ((long)ia << 32) | (uint)ib : ((long)ib << 32) | (uint)ia;
        }

        int Id(RigidBody body)
        {
            int id;
            if (!ids.TryGetValue(body, out id))
            {
                // A constraint may name a body before it is added (BuildRagdoll does so): give it its id now.
                id = ids.Count;
                ids.Add(body, id);
            }
            return id;
        }
    }
}
