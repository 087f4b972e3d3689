/*
 * Produces closed outlines as rings of points in the z = 0 plane and moves them with a 4x4 matrix.
 * Circle and MyRectangle fill points in Create from nSamples, and MyElement holds one shared
 * instance of each.
 */
using System;

namespace MyGeometry
{
    public class Element2D
    {
        public int nSamples = 16;
        public Vector3d[] points = null;

        public Element2D() { }

        /// <summary>
        /// Each point is treated as (x, y, z, 1) and multiplied by T, and the XYZ part is kept.
        /// Because the loop runs to nSamples, points needs at least that many entries.
        /// </summary>
        public void Transform(Matrix4d T)
        {
            for (int i = 0, k = 0; i < nSamples; i++, k = k + 3)
            {
                Vector3d p = points[i];
                points[i] = (T * new Vector4d(p, 1)).XYZ();
            }
        }
    }

    public class Circle : Element2D
    {
        public double radius = 1;
        public Circle()
        {
            nSamples = 16;
            Create();
        }


        public Circle(int n)
        {
            nSamples = n;
            Create();
        }
        

        /// <summary>
        /// Places points at equal angle steps, counterclockwise from (radius, 0, 0). Changing
        /// radius or nSamples afterwards takes another Create call.
        /// </summary>
        public void Create()
        {
            points = new Vector3d[nSamples];
            double theta = 2.0 * Math.PI / nSamples;
            for (int i = 0; i < nSamples; i++)
            {
                double alpha_i = theta * i;
                double x = radius * (double)Math.Cos(alpha_i);
                double y = radius * (double)Math.Sin(alpha_i);

                points[i] = new Vector3d(x, y, 0.0);
            }
        }

    }

    public class MyRectangle : Element2D
    {
        public int level = 8;
        public double width = 1;

        public MyRectangle()
        {
            Create();
        }

        public MyRectangle(int nPointsPerEdge)
        {
            level = nPointsPerEdge;
            Create();
        }

        /// <summary>
        /// Resets width to 1, so the square spans -1 to 1. Each side starts at its corner and stops
        /// before the next one; for level = 2: (-1,-1), (0,-1), (1,-1), (1,0), (1,1), (0,1),
        /// (-1,1), (-1,0).
        /// </summary>
        public void Create()
        {
            nSamples = level * 4;
            width = 1;

            points = new Vector3d[nSamples];
            Vector2d[] ver = new Vector2d[]
            {
                new Vector2d(-width, -width),
                new Vector2d( width, -width),
                new Vector2d( width,  width),
                new Vector2d(-width,  width)
            };

            double[] ratio = new double[level];
            for (int i = 0; i < level; i++)
            {
                ratio[i] = (double)i / level;
            }

            //interpolate
            Vector2d[][] vertex = new Vector2d[4][];
            for (int i = 0; i < 4; i++)
            {
                vertex[i] = new Vector2d[level];
            }
            for (int i = 0; i < nSamples; i++)
            {
                int a = i / level;
                int b = i % level;
                // Wraps so that the fourth edge runs back to the first corner.
                int index = (a + 1) % 4;
                vertex[a][b] = ver[a] * (1 - ratio[b]) + ver[index] * ratio[b];
            }
            
            for (int i = 0; i < nSamples; i++)
            {
                int a = i / level;
                int b = i % level; 
                points[i] = new Vector3d(vertex[a][b].x, vertex[a][b].y, 0);
            }
        }


    }

    public class MyElement
    { 
        public MyElement() { }
        /// <summary>
        /// Cylinder reads this shared circle.
        /// </summary>
        public static Circle myCircle = new Circle();
        public static MyRectangle myRect = new MyRectangle();
    }
}
