/*
 * Builds closed outlines in the xy plane as fixed arrays of sample points. The circle is radius 1
 * and the square is 2 by 2, and both are walked counterclockwise. Each subclass fills points
 * through its Create method, which its constructors call. Transform then maps those points in
 * place through a 4x4 matrix, so it must run after Create and only touches the first nSamples
 * entries.
 */
using System;

namespace MyGeometry
{
    /// <summary>
    /// 2D的元素，比如圆形，正方形
    /// </summary>
    public class Element2D
    {
        public Element2D() { }
        //在xy平面的所有离散点
        public Vector3d[] points;
        //离散点的个数，离散精度
        public int nSamples = 16;

        /// <summary>
        /// xy平面内的线性变换
        /// </summary>
        /// <param name="T">4*4的变换矩阵</param>
        public void Transform(Matrix4d T)
        {
            // Each point is lifted to homogeneous form with w = 1 so the matrix's translation
            // column applies, and the fourth component is then dropped. points must hold at least
            // nSamples entries.
            for (int i = 0; i < nSamples; i++)
            {
                Vector3d p = points[i];
                points[i] = (T * new Vector4d(p, 1)).XYZ();
            }
        }
    }

    /// <summary>
    /// 圆形
    /// </summary>
    public class Circle : Element2D
    {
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
        /// The initializer runs before the constructor body, so Create always sees radius 1. A
        /// radius set later has no effect until Create is called again.
        /// </summary>
        public double radius = 1;

        public void Create()
        {
            points = new Vector3d[nSamples];
            // Angular step between samples. With 16 samples it is π/8, so sample 4 sits at π/2,
            // which is about (0, radius, 0).
            double level = 2 * Math.PI / nSamples;
            for (int i = 0; i < nSamples; i++)
            {
                double angle = level * i;
                //从0°开始逆时针构造
                double px = radius * Math.Cos(angle);
                double py = radius * Math.Sin(angle);
                points[i] = new Vector3d(px, py, 0);
            }
        }
    }

    /// <summary>
    /// 矩形(rectangle)
    /// </summary>
    public class MyRectangle : Element2D
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MyRectangle()
        {
            Create();
        }
        /// <summary>
        /// 每条边上的离散点的个数
        /// </summary>
        public int level = 8;
        public double width = 1;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="nPointsPerEdge">需要离散的点的个数</param>
        public MyRectangle(int nPointsPerEdge)
        {
            this.level = nPointsPerEdge;
            Create();
        }
        /// <summary>
        /// 创建矩形
        /// </summary>
        public void Create()
        {
            // Create resets width to 1, so the corners are always at ±1 and each side spans 2
            // units whatever width held before.
            nSamples = level * 4;
            width = 1;
            points = new Vector3d[nSamples];
            //p0,p1,p2,p3
            Vector2d[] conner = new Vector2d[4];//rectangle 的4个角
            {
                conner[0] = new Vector2d(-width, -width);
                conner[1] = new Vector2d(width, -width);
                conner[2] = new Vector2d(width, width);
                conner[3] = new Vector2d(-width, width);
            }

            //导出矩形四条边上的点
            double[] d = new double[level];//由0到1的等分 e.g. 4: 0,0.25,0.5,0.75
            for (int i = 0; i < level; i++)
            {
                // The fractions stop short of 1, so each edge leaves out its end corner. That
                // corner starts the next edge, so no corner appears twice.
                d[i] = (double)i / (double)level;
            }

            Vector2d[][] edges = new Vector2d[4][];
            for (int i = 0; i < 4; i++)
            {
                edges[i] = new Vector2d[level];
            }
            //先计算出每条边上的点
            for (int ii = 0; ii < nSamples; ii++)
            {
                // Sample ii belongs to edge k, which runs from corner k to corner k+1, and edge 3
                // wraps back to corner 0. With level 2 the samples are (-1,-1), (0,-1), (1,-1),
                // (1,0) and so on.
                int k = ii / level;//第几个循环,取值为0,1,2,3
                int d_index = ii % level;//取值为0,1,...level-1
                int k1 = (k + 1) % 4;
                edges[k][d_index] = conner[k] * (1 - d[d_index]) + conner[k1] * d[d_index];
            }
            //然后把值填写到离散点数组中
            for (int i = 0; i < nSamples; i++)
            {
                int k = i / level;
                int d_index = i % level;
                points[i] = new Vector3d(edges[k][d_index].x, edges[k][d_index].y, 0);
            }
        }

    }
}
