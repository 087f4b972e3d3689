// Stand-in for XNA's Microsoft.Xna.Framework (Vector3, Matrix, MathHelper, Color, Game, GameTime,
// DrawableGameComponent): only the members the JitterDemo files call. XNA is not served for net48; nothing
// here draws. Matrices use XNA's row-vector convention: a point v becomes v * M.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x; Y = y; Z = z;
        }

        public static Vector3 Zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 Up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 Down { get { return new Vector3(0f, -1f, 0f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator *(Vector3 v, float s) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        public static Vector3 operator *(float s, Vector3 v) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>Scales this vector to length 1 (a zero vector becomes NaN, as 0/0).</summary>
        public void Normalize()
        {
            float length = (float)Math.Sqrt(X * X + Y * Y + Z * Z);
            X /= length; Y /= length; Z /= length;
        }

        /// <summary>The point v transformed by m (v * m, with the translation row).</summary>
        public static Vector3 Transform(Vector3 v, Matrix m)
        {
            return new Vector3(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { Matrix m = new Matrix(); m.M11 = m.M22 = m.M33 = m.M44 = 1f; return m; }
        }

        /// <summary>The translation row (M41, M42, M43).</summary>
        public Vector3 Translation { get { return new Vector3(M41, M42, M43); } }

        /// <summary>Rotation by radians about y (right-handed: x turns towards -z).</summary>
        public static Matrix CreateRotationY(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M11 = c; m.M13 = -s;
            m.M31 = s; m.M33 = c;
            return m;
        }

        public static Matrix CreateTranslation(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M41 = x; m.M42 = y; m.M43 = z;
            return m;
        }

        /// <summary>a then b: v * (a * b) = (v * a) * b.</summary>
        public static Matrix operator *(Matrix a, Matrix b)
        {
            float[] x = a.ToArray(), y = b.ToArray(), r = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return new Matrix
            {
                M11 = r[0], M12 = r[1], M13 = r[2], M14 = r[3],
                M21 = r[4], M22 = r[5], M23 = r[6], M24 = r[7],
                M31 = r[8], M32 = r[9], M33 = r[10], M34 = r[11],
                M41 = r[12], M42 = r[13], M43 = r[14], M44 = r[15]
            };
        }

        float[] ToArray()
        {
            return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }
    }

    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float PiOver2 = (float)(Math.PI / 2.0);
        public const float TwoPi = (float)(Math.PI * 2.0);
    }

    public struct Color
    {
        readonly byte r, g, b;

        Color(byte r, byte g, byte b) { this.r = r; this.g = g; this.b = b; }

        public static Color Red { get { return new Color(255, 0, 0); } }

        /// <summary>The red, green and blue channels in 0..1.</summary>
        public Vector3 ToVector3() { return new Vector3(r / 255f, g / 255f, b / 255f); }
    }

    /// <summary>The game: here only the holder of its graphics device (which draws nothing).</summary>
    public class Game
    {
        readonly GraphicsDevice graphicsDevice = new GraphicsDevice();

        public GraphicsDevice GraphicsDevice { get { return graphicsDevice; } }
    }

    public class GameTime
    {
    }

    public class DrawableGameComponent
    {
        readonly Game game;

        public DrawableGameComponent(Game game)
        {
            if (game == null) throw new ArgumentNullException("game");
            this.game = game;
        }

        public Game Game { get { return game; } }

        public GraphicsDevice GraphicsDevice { get { return game.GraphicsDevice; } }

        public virtual void Initialize() { }

        public virtual void Draw(GameTime gameTime) { }
    }
}
