using Jitter.Collision.Shapes;
using Jitter.Dynamics.Constraints;
using Jitter.LinearMath;
using Jitter.Dynamics;

namespace JitterDemo.Scenes
{
    class Jenga : Scene
    {
        public Jenga(JitterDemo demo)
            : base(demo)
        {

        }

        public override void Build()
        {
            //Creates the ground
            this.AddGround();

            // 15 layers of three 3×1×1 blocks. Even and odd layers lie crosswise, so each layer
            // crosses the one below.
            for (int i = 0; i < 15; i++)
            {
                bool orientation = i % 2 == 0;
                for (int j = 0; j < 3; j++)
                {
                    // create the box shape
                    JVector size = (orientation) ? new JVector(1.0f, 1.0f, 3.0f) : new JVector(3.0f, 1.0f, 1.0f);

                    // create a rigid body with that shape
                    RigidBody body = new RigidBody(new BoxShape(size));

                    // adjust its position... (0.5f is the height of the bodies position relative to the ground)
                    body.Position = new JVector(3.0f + (orientation ? j : 1.0f), i + 0.5f, -13.0f + (orientation ? 1.0f : j));

                    // finally add the body to the world
                    Demo.World.AddBody(body);
                }
            }

        }
    }
}
