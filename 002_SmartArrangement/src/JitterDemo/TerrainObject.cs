/*
 * Builds a static physics terrain from a height field and draws it in red. Initialize creates the
 * render primitive, wraps its heights in a TerrainShape for a static RigidBody, adds that body to
 * the demo's physics world, and then sets World. The World setter copies the matrix into the body,
 * so it needs Initialize to have created terrainBody first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Jitter.Collision;
using Jitter.Collision.Shapes;
using Jitter.Dynamics;

namespace JitterDemo
{
    public class TerrainObject : DrawableGameComponent
    {
        Primitives3D.TerrainPrimitive primitive;
        BasicEffect effect;

        private RigidBody terrainBody;

        public Matrix World
        {
            get { return worldMatrix; }
            set
            {
                worldMatrix = value; 
                terrainBody.Orientation = Conversion.ToJitterMatrix(worldMatrix);
                terrainBody.Position = Conversion.ToJitterVector(worldMatrix.Translation);
            }
        }

        private Matrix worldMatrix = Matrix.Identity;
        
        public TerrainObject(Game game, BasicEffect effect)
            : base(game)
        {
            this.effect = effect;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Heights follow sin(0.1a)·cos(0.1b)·3, so they stay within -3 to 3; at a = b = 0 the
            // height is 0.
            primitive = new Primitives3D.TerrainPrimitive(GraphicsDevice, 
                delegate(int a, int b) { return (float)(System.Math.Sin(a * 0.1f) * System.Math.Cos(b * 0.1f)) * 3.0f; }
                );

            JitterDemo demo = Game as JitterDemo;

            TerrainShape shape = new TerrainShape(primitive.heights, 1.0f, 1.0f);

            this.terrainBody = new RigidBody(shape);
            this.terrainBody.IsStatic = true;
            this.terrainBody.Tag = true;
            
            demo.World.AddBody(terrainBody);
            // Setting World after AddBody moves the drawn mesh and the physics body together,
            // shifting both by -50 on x and z.
            World = Matrix.CreateTranslation(-50.0f, 0.0f, -50.0f);

        }

        public override void Draw(GameTime gameTime)
        {
            effect.DiffuseColor = Color.Red.ToVector3();

                primitive.AddWorldMatrix(worldMatrix);
                primitive.Draw(effect);
        }
    }
}
