using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Jitter;
using Jitter.LinearMath;
using Jitter.Dynamics;
using Jitter.Collision;
using Jitter.Collision.Shapes;
using Jitter.Dynamics.Constraints; 

namespace JitterDemo.Scenes
{
    /// <summary>
    /// This scene shows a chain of dominos.
    /// </summary>
    public class Domino : Scene
    {
        public Domino(JitterDemo demo)
            : base(demo)
        {
        }

        /// <summary>
        /// The boxes stand 2 units apart with 1.5-unit gaps. Each box is 4 tall, so a falling box
        /// reaches the next one. A center at y = 2 puts each bottom at y = 0.
        /// </summary>
        public override void Build()
        {
            // add a ground big enough to contain all the dominos, so that they dont fall off it
            this.AddGround();

            //  creates a BoxShape
            BoxShape shape = new BoxShape(0.5f, 4.0f, 2.0f);

            // creates a list of RigidBodies
            for (int i = 0; i < 10; i++)
            {
                // creates a body with the shape defined earlier
                RigidBody body = new RigidBody(shape);
                // Positions the newly created body along the x-axis
                body.Position = new JVector(i * 2f, 2, 0);
                // adds the body to the world
                this.Demo.World.AddBody(body);
            }

            // low restitution so that the body doesn't bounce around when it falls over
            ground.Material.Restitution = 0.0f;
            // a little friction for a nice effect
            ground.Material.StaticFriction = 0.4f;
        }
    }
}
