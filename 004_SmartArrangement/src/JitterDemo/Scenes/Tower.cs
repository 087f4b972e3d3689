/*
 * Builds a round tower of 40 layers, each a ring of 12 boxes measuring 2 by 1 by 1. Every box is
 * turned about the vertical axis and pushed out to radius 6.5. The friction of the ground body is
 * raised to 1 once all boxes are added.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Jitter;
using Jitter.Collision.Shapes;

using Jitter.LinearMath;
using Jitter.Dynamics;



namespace JitterDemo.Scenes
{
    internal class Tower : Scene
    {
        public Tower(JitterDemo demo) : base(demo)
        {

        }

        public override void Build()
        {
            AddGround();

            World world = Demo.World;
            
            // Each layer starts 15 degrees further round. Each box within a layer moves on by 30
            // degrees, twice that step.
            Matrix stepRotation = Matrix.CreateRotationY(15.0f * (float)Math.PI/180f);
            Matrix stepWidening = stepRotation * stepRotation;

            Matrix orientation = Matrix.Identity;
            
            BoxShape shape = new BoxShape(2, 1, 1);

            for (int i = 0; i < 40; i++)
            {
                // After twelve 30-degree steps a layer ends a full turn past its start. So each
                // new layer sits 15 degrees round from the one below and its joints are staggered.
                orientation = orientation * stepRotation;

                for (int j = 0; j < 12; j++)
                {
                    // The same matrix turns both position and box, so the long side stays tangent
                    // to the ring; height i + 0.5 centres a unit-high box on layer i.
                    Microsoft.Xna.Framework.Vector3 pos = Microsoft.Xna.Framework.Vector3.Transform(new Microsoft.Xna.Framework.Vector3(0, ((float)i + 0.5f), 6.5f), orientation);

                    RigidBody b = new RigidBody(shape);
                    b.Orientation = Conversion.ToJitterMatrix(orientation);
                    b.Position = Conversion.ToJitterVector(pos);

                    world.AddBody(b);

                    orientation = orientation * stepWidening;
                }
            }

            ground.Material.StaticFriction = 1.0f;
            ground.Material.KineticFriction = 1.0f;
        }
    }
}
