using Jitter;
using Jitter.Dynamics;
using Jitter.LinearMath;
using Jitter.Collision.Shapes;

namespace JitterDemo.Scenes
{
    /// <summary>
    /// Building a wall of bricks.
    /// </summary>
    class Wall : Scene
    {
        /// <summary>
        /// Initializes a new instance of the Wall class.
        /// </summary>
        /// <param name="demo">The demo.</param>
        public Wall(JitterDemo demo) : base(demo) { }

        /// <summary>
        /// Builds 20 rows of 20 bricks at z=0; the outer loop runs once.
        /// </summary>
        public override void Build()
        {
            AddGround();
            for (int k = 0; k < 1; k++)
            {
                for (int j = 0; j < 20; j++)
                {
                    for (int i = 0; i < 20; i++)
                    {
                        RigidBody body = new RigidBody(new BoxShape(2f, 1f, 1f));
                        // Spacing of 2.01 leaves a 0.01 gap between 2-wide bricks, and even rows
                        // shift by 1 for a staggered bond; y = 0.5 + j puts the first row's bottom
                        // at 0.
                        body.Position = new JVector(i * 2.01f + ((j % 2 == 0) ? 1.0f : 0.0f), 0.5f + j * 1f, k*5);
                        Demo.World.AddBody(body);
                    }
                }
            }
        }
    }
}
