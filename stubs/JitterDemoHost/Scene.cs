// Stand-in for the Jitter demo's scene base class JitterDemo.Scenes.Scene, which the JitterDemo scene files
// derive from but no file of the tree holds: a scene builds its bodies into Demo.World; AddGround adds a
// static ground box whose top face is the plane y = 0.
using Jitter.Dynamics;
using Jitter.Collision.Shapes;
using Jitter.LinearMath;

namespace JitterDemo.Scenes
{
    public abstract class Scene
    {
        protected RigidBody ground;

        protected Scene(JitterDemo demo)
        {
            Demo = demo;
        }

        public JitterDemo Demo { get; private set; }

        public abstract void Build();

        protected void AddGround()
        {
            ground = new RigidBody(new BoxShape(new JVector(200f, 20f, 200f)));
            ground.Position = new JVector(0f, -10f, 0f);
            ground.IsStatic = true;
            Demo.World.AddBody(ground);
        }
    }
}
