// Stand-in for the Jitter demo's game class JitterDemo.JitterDemo, which the JitterDemo scene files name but no
// file of the tree holds: here only the holder of the physics World the scenes build into. Nothing is drawn.
using Jitter;
using Jitter.Collision;

namespace JitterDemo
{
    public class JitterDemo : Microsoft.Xna.Framework.Game
    {
        readonly World world = new World(new CollisionSystemPersistentSAP());

        public World World { get { return world; } }
    }
}
