/*
 * Mirrors mesh components in a Jitter physics world and writes the simulated motion back onto
 * their meshes. The constructor runs Initialize to create the world, and AddGround can add a
 * static floor. BuildScene then makes one rigid body per component whose proxy is a cuboid or
 * cylinder, records it in ComponentBodyMap and pins touching bodies together at each contact. Each
 * Step advances the world and then calls UpdateComponent, which moves every mapped component by
 * its body's motion, so BuildScene must run before the first Step. BuildRagdoll builds a jointed
 * figure in whichever world it is given and ties it to no component.
 */
using System;
using System.Collections.Generic;
using Jitter;
using Jitter.Dynamics;
using Jitter.LinearMath;
using Jitter.Collision;
using Jitter.Collision.Shapes;
using MyGeometry;
namespace SmartArrangement
{
    public class PhysicsSimulator
    {
        public World World { get; private set; }
        public List<MeshComponent> meshComponents;
        /// <summary>
        /// Filled by BuildScene. Components that got no body are absent, so UpdateComponent moves
        /// only components that have one.
        /// </summary>
        public Dictionary<MeshComponent,RigidBody> ComponentBodyMap;
        /// <summary>
        /// Passed to World.Step so Jitter may spread a step's work across threads.
        /// </summary>
        bool multithread = true;

        /// <summary>
        /// Not in ComponentBodyMap, so UpdateComponent never moves a component on its behalf.
        /// </summary>
        protected RigidBody ground;


        public PhysicsSimulator()
        {
            Initialize();
        }

        public void Initialize()
        {
            // Sweep-and-prune broadphase. AllowDeactivation lets bodies at rest go to sleep.
            // Calling Initialize again replaces World, leaving earlier bodies and constraints with
            // the old world.
            CollisionSystem collision = new CollisionSystemPersistentSAP();
            World = new World(collision);
            World.AllowDeactivation = true;
        }

        public void AddGround(Vector3d v)
        {
            // A 200 by 200 slab only 1e-4 thick along y, centred at v, static and with zero
            // kinetic friction.
            ground = new RigidBody(new BoxShape(new JVector(200, 1e-4f, 200)));
            ground.Position = ZConversion.ToJitterVector(v);            
            ground.IsStatic = true;
            ground.Material.KineticFriction = 0f;
            World.AddBody(ground);
        }

        public void BuildScene(List<MeshComponent> meshcomponents, List<Contact> contacts)
        {
            meshComponents = meshcomponents;
            // A fresh map on each call; a component listed twice in meshcomponents makes Add
            // throw.
            ComponentBodyMap = new Dictionary<MeshComponent, RigidBody>();
            Shape shape;
            foreach (MeshComponent component in meshcomponents)
            {
                shape = null;
                PolyProxy proxy = component.proxy;
                if (proxy != null)
                {
                    Matrix3d orientation = proxy.frame.XYZFrame;
                    if (proxy.type == ProxyType.CUBOID)
                    {
                        // Any other proxy type leaves shape null, and that component gets no
                        // RigidBody. The box takes the full lengths between opposite faces, which
                        // Compute3DInfo measures along the frame's axes whether or not the part moved.
                        shape = new BoxShape((float)proxy.xlen, (float)proxy.ylen, (float)proxy.zlen);
                    }
                    else if (proxy.type == ProxyType.CYLINDER)
                    {
                        // Jitter's cylinder lies along its body's y axis: the proxy's axis joins its
                        // cap centres, and a radius of the bottom cap gives the body's x axis.
                        Vector3d h = proxy.polygons[1].center.pos - proxy.polygons[0].center.pos;
                        Vector3d r = proxy.polygons[0].points3[0].pos - proxy.polygons[0].center.pos;
                        shape = new CylinderShape((float)h.Length(), (float)r.Length());
                        orientation = new Matrix3d(r.Normalize(), h.Normalize(), r.Cross(h).Normalize());
                    }
                    if (shape == null)
                        continue;
                    RigidBody body = new RigidBody(shape);
                    body.Position = ZConversion.ToJitterVector(proxy.center.pos);
                    body.Orientation = ZConversion.ToJitterMatrix(orientation);
                    // The starting orientation, from which UpdateComponent measures the turn.
                    body.Tag = orientation;
                    World.AddBody(body);
                    ComponentBodyMap.Add(component, body);
                                        
                }                
            }

            // PointOnPoint keeps both bodies' copies of contact.pos together, so touching parts
            // move as one assembly. TryGetValue leaves body1 or body2 null for a component without
            // a body, and such contacts are skipped.
            foreach (Contact contact in contacts)
            {
                MeshComponent comp1 = contact.conntectingComponents[0];
                MeshComponent comp2 = contact.conntectingComponents[1];
                RigidBody body1;
                RigidBody body2;
                ComponentBodyMap.TryGetValue(comp1, out body1);
                ComponentBodyMap.TryGetValue(comp2, out body2);
                if (body1 != null && body2 != null)
                {
                    Jitter.Dynamics.Constraints.PointOnPoint pcon = new Jitter.Dynamics.Constraints.PointOnPoint(body1, body2, ZConversion.ToJitterVector(contact.pos));
                    World.AddConstraint(pcon);
                }             
            }
        }
        /// <summary>
        /// Builds ten bodies around position in the world passed in, which need not be World.
        /// Hinges join the knees and ankles, point constraints join legs and feet to the trunk, and
        /// a distance constraint holds the head. Each body starts inactive, so it stays still until
        /// something wakes it.
        /// </summary>
        public void BuildRagdoll(World world, JVector position)
        {
            RigidBody trunk = new RigidBody(new BoxShape(1.5f, 3.0f, 0.5f));
            trunk.Position = position;

            RigidBody head = new RigidBody(new SphereShape(0.5f));
            head.Position = position + new JVector(0, 2.1f, 0);

            // Keeps the head and trunk anchors, 0.1 apart at the start, at that distance.
            var c1 = new Jitter.Dynamics.Constraints.PointPointDistance(head, trunk,
                position + new JVector(0, 1.6f, 0),
                position + new JVector(0, 1.5f, 0));

            RigidBody leftUpLeg = new RigidBody(new CapsuleShape(0.8f, 0.2f));
            leftUpLeg.Position = position + new JVector(1, 0.75f, 0);

            RigidBody rightUpLeg = new RigidBody(new CapsuleShape(0.8f, 0.2f));
            rightUpLeg.Position = position + new JVector(-1, 0.75f, 0);

            RigidBody leftDownLeg = new RigidBody(new CapsuleShape(0.6f, 0.2f));
            leftDownLeg.Position = position + new JVector(1, -0.45f, 0);

            RigidBody rightDownLeg = new RigidBody(new CapsuleShape(0.6f, 0.2f));
            rightDownLeg.Position = position + new JVector(-1, -0.45f, 0);

            Jitter.Dynamics.Constraints.PointOnPoint pc0 = new Jitter.Dynamics.Constraints.PointOnPoint(leftUpLeg, trunk,
                    position + new JVector(0.9f, 1.4f, 0));

            Jitter.Dynamics.Constraints.PointOnPoint pc1 = new Jitter.Dynamics.Constraints.PointOnPoint(rightUpLeg, trunk,
                position + new JVector(-0.9f, 1.4f, 0));

            Jitter.Dynamics.Joints.HingeJoint j0 = new Jitter.Dynamics.Joints.HingeJoint(world, leftUpLeg, leftDownLeg,
                position + new JVector(1, 0.05f, 0), JVector.Right);

            Jitter.Dynamics.Joints.HingeJoint j1 = new Jitter.Dynamics.Joints.HingeJoint(world, rightUpLeg, rightDownLeg,
                position + new JVector(-1, 0.05f, 0), JVector.Right);

            // create 2 bodies for the feet
            RigidBody leftFeet = new RigidBody(new CapsuleShape(1.0f, 0.3f));
            leftFeet.Position = position + new JVector(-0.5f, -2.4f, 0.0f);

            RigidBody rightFeet = new RigidBody(new CapsuleShape(1.0f, 0.3f));
            rightFeet.Position = position + new JVector(0.5f, -2.4f, 0.0f);

            Jitter.Dynamics.Constraints.PointOnPoint pc4 = new Jitter.Dynamics.Constraints.PointOnPoint(leftFeet, trunk,
                position + new JVector(-0.5f, -1.6f, 0.0f));

            Jitter.Dynamics.Constraints.PointOnPoint pc5 = new Jitter.Dynamics.Constraints.PointOnPoint(rightFeet, trunk,
                position + new JVector(0.5f, -1.6f, 0.0f));

            // create 2 bodies for the shoes

            RigidBody leftShoe = new RigidBody(new CapsuleShape(0.8f, 0.3f));
            leftShoe.Position = position + new JVector(-0.5f, -4.00f, 0.0f);

            RigidBody rightShoe = new RigidBody(new CapsuleShape(0.8f, 0.3f));
            rightShoe.Position = position + new JVector(0.5f, -4.00f, 0.0f);

            Jitter.Dynamics.Joints.HingeJoint j2 = new Jitter.Dynamics.Joints.HingeJoint(world, leftFeet, leftShoe,
                position + new JVector(-0.5f, -3.35f, 0.0f), JVector.Right);

            Jitter.Dynamics.Joints.HingeJoint j3 = new Jitter.Dynamics.Joints.HingeJoint(world, rightFeet, rightShoe,
                position + new JVector(0.5f, -3.35f, 0.0f), JVector.Right);

            rightShoe.IsActive = false;
            leftShoe.IsActive = false;
            rightFeet.IsActive = false;
            leftFeet.IsActive = false;
            head.IsActive = false;
            trunk.IsActive = false;
            leftUpLeg.IsActive = false;
            rightUpLeg.IsActive = false;
            leftDownLeg.IsActive = false;
            rightDownLeg.IsActive = false;

            // add the bodies to the world
            world.AddBody(head);
            world.AddBody(trunk);
            world.AddBody(leftUpLeg);
            world.AddBody(rightUpLeg);
            world.AddBody(leftDownLeg);
            world.AddBody(rightDownLeg);
            world.AddBody(leftFeet);
            world.AddBody(rightFeet);
            world.AddBody(leftShoe);
            world.AddBody(rightShoe);


            // add the constraints to the world
            j0.Activate();
            j1.Activate();
            j2.Activate();
            j3.Activate();


            world.AddConstraint(c1);
            world.AddConstraint(pc0);
            world.AddConstraint(pc1);
            world.AddConstraint(pc4);
            world.AddConstraint(pc5);

        }

        public void Step(float timestep)
        {
            // UpdateComponent runs after World.Step so the meshes show the state just computed.
            World.Step(timestep, multithread);
            UpdateComponent();
        }

        /// <summary>
        /// The mesh is turned about its old centre by the body's turn since BuildScene (m1 times
        /// the inverse of the starting orientation m3), then moved to the body position.
        /// </summary>
        public void UpdateComponent()
        {
            foreach(KeyValuePair<MeshComponent,RigidBody> pair in ComponentBodyMap)
            {
                MeshComponent comp = pair.Key;
                RigidBody rb = pair.Value;
                // Read right to left, transM moves center.oldpos to the origin, undoes the
                // starting orientation, applies the current one and moves to the body position.
                // Example: a body that has not turned makes m1*m3.Inverse() about identity,
                // leaving a pure translation by rb.Position minus center.oldpos.
                Matrix4d m1 = ZConversion.JMatrixToMatrix4d(rb.Orientation);
                Matrix4d m2 = Matrix4d.TranslationMatrix(ZConversion.JVectorToVector3d(rb.Position));
                Matrix4d m3 = new Matrix4d((Matrix3d)rb.Tag);
                // Sets the homogeneous corner to 1 so m3 is the rotation alone and can be
                // inverted.
                m3[3, 3] = 1.0;

                Matrix4d orgm = Matrix4d.TranslationMatrix(comp.proxy.center.oldpos);
                Matrix4d reversem = orgm.Inverse();
                Matrix4d transM = m2*m1*m3.Inverse()*reversem;
                comp.TransFromOld(transM);
            }
        }

    }
}
