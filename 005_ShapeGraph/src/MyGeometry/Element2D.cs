using System;

namespace MyGeometry
{
    // Base class for all 2d elements on a plane
    // It is usually in the xy plane
    public class Element2D
    {
        /// <summary>
        /// Subclasses set nSamples and fill points in Create. On a bare Element2D, points stays
        /// null, so Transform throws.
        /// </summary>
        public int nSamples = 16;
        public Vector3d[] points = null;

        public Element2D()
        {

        }

        // Apply a 4x4 transformation to the element
        public void Transform(Matrix4d T)
        {
            // Each point is taken with w = 1, so the translation part of T applies. points must
            // hold at least nSamples entries.
            for (int i = 0, j = 0; i < nSamples; i++, j += 3)
            {
                Vector3d temp = points[i];
                points[i] = (T * new Vector4d(temp, 1)).XYZ();
            }
        }

    }

    // A simple Circle on the XY plane
    public class Circle : Element2D
    {
        /// <summary>
        /// Create reads radius once, so changing it later moves no points until Create runs again.
        /// </summary>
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

        public void Create()
        {
            points = new Vector3d[nSamples];

            // Samples start at (radius, 0, 0) and run counter-clockwise. 16 samples give a step of
            // pi / 8.
            double step = 2 * Math.PI / nSamples;

            for (int i = 0; i < nSamples; i++)
            {
                double angle = step * i;
                double x = radius * Math.Cos(angle);
                double y = radius * Math.Sin(angle);
                points[i] = new Vector3d(x, y, 0.0);
            }
        }
    }

    // A simple rectangle centered at the origin on the XY plane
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

        // Create the rectangle points
        public void Create()
        {
            // width is reset to 1 here, so the corners always sit at (+-1, +-1) and any width set
            // beforehand is ignored.
            nSamples = level * 4;
            width = 1;
            points = new Vector3d[nSamples];

            // 4 corners of the square, counter-clockwise
            Vector2d[] vertices =
            {
            new Vector2d(-width, -width),
            new Vector2d(width, -width),
            new Vector2d(width, width),
            new Vector2d(-width, width),
            };

            // percentage for local interpolation between 2 vertices
            double[] weights = new double[level];
            // Weights run from 0 to (level - 1) / level and never reach 1, so each corner appears
            // once, as the first point of its edge. Level 8 gives 0, 0.125 ... 0.875.
            for (int i = 0; i < level; i++)
            {
                weights[i] = (double)i / level;
            }

            // 2D array to store all points on the rectangle
            Vector2d[][] pnts2d = new Vector2d[4][];
            for (int i = 0; i < 4; i++)
            {
                pnts2d[i] = new Vector2d[level];
            }

            // Interpolation for all points
            for (int p = 0; p < nSamples; p++)
            {
                // Sample p lies on edge p / level at weight p % level. With level 8, p = 10 is
                // edge 1 at 0.25, which is (1, -0.5).
                int i = p / level;
                int j = p % level;
                // Edge 3 wraps back to corner 0, which closes the square.
                int next = (i + 1) % 4;
                pnts2d[i][j] = vertices[i] * (1 - weights[j]) + vertices[next] * weights[j];
            }

            // points keeps the same order, starting at (-width, -width).
            for (int p = 0; p < nSamples; p++)
            {
                int i = p / level;
                int j = p % level;
                points[p] = new Vector3d(pnts2d[i][j].x, pnts2d[i][j].y, 0.0);
            }
        }
    }

    // Global class for basic circle and rectangle on XY plane
    public class MyElement
    {
        public MyElement()
        {

        }

        // n = 16 sample points on the circle
        public static Circle myCircle = new Circle();
        /// <summary>
        /// These are shared instances. Cylinder and the byte Cuboid constructor read their points,
        /// so changing them alters every mesh built afterwards.
        /// </summary>
        public static MyRectangle myRect = new MyRectangle();
    }
}
