/*
 * Builds a stepped pyramid of unit boxes on the ground, thirty rows high, with no bounce so the
 * stack can settle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Jitter;
using Jitter.Dynamics;
using Jitter.LinearMath;
using Jitter.Collision.Shapes;

namespace JitterDemo.Scenes
{
    internal class Pyramid : Scene
    {
        public Pyramid(JitterDemo demo) : base(demo){}
        public override void Build()
        {
            AddGround();

            float distanceFloor = 7f;
            float distance = 3f;
            // Row i holds 30 - i boxes, 465 in all. Each row shifts half a box so its boxes sit
            // over the joints below, and the 1.01 spacing leaves a small gap between neighbours.
            for (int i = 0; i < 30; i++)
            {
                for (int j = i; j < 30; j++)
                {
                    RigidBody body = new RigidBody(new BoxShape(new JVector(1f,1f,1f)));
                    body.Position = new JVector((j-i*0.5f) * 1.01f + distanceFloor, 0.5f + i * 1.0f, distance);
                    Demo.World.AddBody(body);
                    body.Material.Restitution = 0.0f;

                }
            }
        }
    }

}
