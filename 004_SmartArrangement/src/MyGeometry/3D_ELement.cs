/*
 * Builds triangle meshes for an open square tube and a capped cylinder, each made of stacked rings
 * of Vertex objects joined by three-vertex Face objects. Constructors collect vertices and faces
 * in ArrayLists, set each vertex's Index to its list position, stitch neighbouring rings into
 * triangle pairs, and then copy both lists into the Polyhedron arrays. GetMesh flattens those
 * arrays into coordinate and index lists for Mesh, which needs every Index to match the vertex's
 * slot in vList. The cylinder takes its ring size and ring shape from the shared static circle and
 * also fills keyPoints and a separate set of outline segments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace MyGeometry
{
    /// <summary>
    /// 存放共用的二维截面元素：圆形和矩形
    /// </summary>
    public class MyElement
    {
        public MyElement()
        {

        }
        /// <summary>
        /// These static instances are shared by every user. Cylinder reads myCircle's nSamples and
        /// points, so transforming or rebuilding this circle changes the cylinders built
        /// afterwards.
        /// </summary>
        public static Circle myCircle = new Circle();
        public static MyRectangle myRect = new MyRectangle();
    }
    /// <summary>
    /// 顶点
    /// </summary>
    public class Vertex
    {
        public Vertex()
        {
            Pos = new MyGeometry.Vector3d();
            AdjV = new ArrayList();
        }

        public Vertex(double x, double y, double z)
        {
            Pos = new Vector3d(x, y, z);
            AdjV = new ArrayList();
        }

        public Vertex(Vector3d v)
        {
            Pos = new Vector3d(v);
            AdjV = new ArrayList();
        }

        public int Index
        {
            get;
            set;
        }
        public Vector3d Pos
        {
            get;
            set;
        }

        public ArrayList AdjV
        {
            get;
            set;
        }

    }

    /// <summary>
    /// 面片
    /// </summary>
    public class Face
    {
        public Face()
        {
            // Each face is a triangle. Its slots start null and are filled by the constructor that
            // builds the solid.
            vList = new Vertex[3];
        }
        public int Index
        {
            get;
            set;
        }
        public Vertex[] vList
        {
            get;
            set;
        }
    }
    /// <summary>
    /// 多面体,由多个面片构成
    /// </summary>
    public class Polyhedron
    {
        public Vertex[] vList;

        public Face[] fList;

        /// <summary>
        /// Vertex indices picked out by subclasses. Cylinder stores its bottom and top rings here.
        /// </summary>
        public List<int> keyPoints = new List<int>();

        /// <summary>
        /// Flat list of segment endpoints, where entries 2k and 2k+1 are the two ends of segment k.
        /// </summary>
        public Vector3d[] lines = new Vector3d[] { };
        public Polyhedron()
        {
            vList = new Vertex[] { };
            fList = new Face[] { };
        }
        public Mesh GetMesh()
        {
            ArrayList temp_v = new ArrayList();
            ArrayList temp_f = new ArrayList();
            // Coordinates go in as x, y, z triples in vList order, so vertex n lands at offsets 3n
            // to 3n+2. Face entries are vertex Index values, and they only line up when Index
            // equals the vertex's position in vList.
            for (int i = 0; i < vList.Count(); i++)
                for (int j = 0; j < 3; j++)
                {
                    temp_v.Add(vList[i].Pos[j]);
                }

            for (int i = 0; i < fList.Count(); i++)
                for (int j = 0; j < 3; j++)
                    temp_f.Add(fList[i].vList[j].Index);

            Mesh myMesh = new Mesh(temp_v, temp_f);
            return myMesh;
        }

        public Vector3d[] GetLines()
        {
            // Returns a new array holding the same elements, so replacing entries in the result
            // leaves this.lines unchanged.
            Vector3d[] lines = new Vector3d[this.lines.Count()];
            for (int i = 0; i < this.lines.Count(); i++)
            { lines[i] = this.lines[i]; } return lines;
        }


    }
    /// <summary>
    /// 长方体
    /// 只构造四个侧面，每个面需要离散
    /// </summary>
    public class Bar : Polyhedron
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="level">离散精度</param>
        public Bar(int level)
        {
            ArrayList temp_v = new ArrayList();
            ArrayList temp_f = new ArrayList();
            int numrow, numsec;
            // These are the rows of quads up the side and the vertices per ring. Level 1 gives 3
            // rows of 4, so 4 rings of 4 vertices (16 in all) and 3 × 4 × 2 = 24 triangles.
            numrow = 3 * level;
            numsec = 4 * level;
            double zLevel = 1.0 / numrow;//纵向的离散
            double mLevel = 1.0 / level;//横向的离散
            // Each ring at height i/numrow, from 0 to 1, walks the four sides of a unit square
            // around the z axis. It starts at (0.5, 0.5) and goes along y = 0.5, then x = -0.5,
            // then y = -0.5 and then x = 0.5. Each side omits its end corner, which begins the
            // next side. No top or bottom faces are made.
            for (int i = 0; i < numrow + 1; i++)//纵向
            {
                //以下四个循环避免了重复的点
                for (int j = 0; j < level; j++)
                {
                    temp_v.Add(new Vertex(0.5 - j * mLevel, 0.5, i * zLevel));
                }
                for (int j = 0; j < level; j++)
                {
                    temp_v.Add(new Vertex(-0.5, 0.5 - j * mLevel, i * zLevel));
                }
                for (int j = 0; j < level; j++)
                {
                    temp_v.Add(new Vertex(-0.5 + j * mLevel, -0.5, i * zLevel));
                }
                for (int j = 0; j < level; j++)
                {
                    temp_v.Add(new Vertex(0.5, -0.5 + j * mLevel, i * zLevel));
                }
            }
            // Index must equal the list position because the faces and GetMesh refer to vertices
            // by it.
            for (int i = 0; i < temp_v.Count; i++)
            {
                ((Vertex)temp_v[i]).Index = i;
            }

            for (int i = 0; i < numrow; i++) //纵向
            {
                for (int j = 0; j < numsec; j++)//横向
                {
                    // Two faces are appended per cell, so cell (i, j) owns face 2(i·numsec + j)
                    // and the one after it. (j + 1) % numsec joins the last column back to column
                    // 0, which closes the tube.
                    temp_f.Add(new Face());
                    temp_f.Add(new Face());
                    //侧面上的两个三角面片
                    ((Face)temp_f[2 * (i * numsec + j)]).vList[0] = (Vertex)temp_v[i * numsec + j];
                    ((Face)temp_f[2 * (i * numsec + j)]).vList[1] = (Vertex)temp_v[(i + 1) * numsec + ((j + 1) % numsec)];
                    ((Face)temp_f[2 * (i * numsec + j)]).vList[2] = (Vertex)temp_v[(i + 1) * numsec + j];
                    ((Face)temp_f[2 * (i * numsec + j) + 1]).vList[0] = (Vertex)temp_v[i * numsec + j];
                    ((Face)temp_f[2 * (i * numsec + j) + 1]).vList[1] = (Vertex)temp_v[i * numsec + ((j + 1) % numsec)];
                    ((Face)temp_f[2 * (i * numsec + j) + 1]).vList[2] = (Vertex)temp_v[(i + 1) * numsec + ((j + 1) % numsec)];
                }
            }


            this.vList = new MyGeometry.Vertex[temp_v.Count];
            this.fList = new MyGeometry.Face[temp_f.Count];

            for (int i = 0; i < temp_v.Count; i++)
            {
                this.vList[i] = (Vertex)temp_v[i];
            }

            for (int i = 0; i < temp_f.Count; i++)
            {
                this.fList[i] = (Face)temp_f[i];
            }
        }
    }
    /// <summary>
    /// 圆柱，比如胳膊
    /// 由两种面片组成，侧面和上下面，需要离散
    /// </summary>
    public class Cylinder : Polyhedron
    {
        public int numrow, numsec;//通过多边形近似的精度控制参数
        public Cylinder(int level)
        {
            ArrayList temp_v = new ArrayList();
            ArrayList temp_f = new ArrayList();

            this.numrow = 3 * level;
            // Ring size follows the shared circle, 16 by default. Its radius-1 points give a
            // cylinder of diameter 2 and height 1, with z running from -0.5 to 0.5.
            this.numsec = MyElement.myCircle.nSamples;

            double hLevel = 1.0 / this.numrow;
            double hStart = -0.5;


            int cnt = 0;

            for (int i = 0, k = this.numrow + 1; i < k; i++)
            {
                for (int j = 0; j < this.numsec; j++)
                {
                    double x = MyElement.myCircle.points[j].x;
                    double y = MyElement.myCircle.points[j].y;

                    temp_v.Add(new Vertex(x, y, hStart + i * hLevel));
                    cnt++;
                }
                // After the first and last rings, cnt - numsec is that ring's first vertex index.
                // With level 1 and 16 samples the key points are 0–15 and 48–63.
                if (i == 0 || i == this.numrow)
                {
                    int pp = cnt - this.numsec;
                    {
                        for (int t = 0; t < this.numsec; t++)
                        {
                            this.keyPoints.Add(pp++);
                        }
                    }
                }
            }
            // Cap centres are appended after all rings, so the bottom centre is at Count - 2 and
            // the top centre at Count - 1. Their indices are set by the loop that follows.
            temp_v.Add(new Vertex(0, 0, hStart));
            temp_v.Add(new Vertex(0, 0, hStart + 1));
            for (int i = 0; i < temp_v.Count; i++)
            {
                ((Vertex)temp_v[i]).Index = i;
            }

            //侧面
            for (int i = 0; i < this.numrow; i++) //纵向
            {
                for (int j = 0; j < this.numsec; j++)//横向
                {//为每一个离散的多边形的坐标点分配一个面片index
                    temp_f.Add(new Face());
                    temp_f.Add(new Face());
                    ((Face)temp_f[2 * (i * this.numsec + j)]).vList[0] = (Vertex)temp_v[i * this.numsec + j];
                    ((Face)temp_f[2 * (i * this.numsec + j)]).vList[1] = (Vertex)temp_v[(i + 1) * this.numsec + ((j + 1) % this.numsec)];
                    ((Face)temp_f[2 * (i * this.numsec + j)]).vList[2] = (Vertex)temp_v[(i + 1) * this.numsec + j];
                    ((Face)temp_f[2 * (i * this.numsec + j) + 1]).vList[0] = (Vertex)temp_v[i * this.numsec + j];
                    ((Face)temp_f[2 * (i * this.numsec + j) + 1]).vList[1] = (Vertex)temp_v[i * this.numsec + ((j + 1) % this.numsec)];
                    ((Face)temp_f[2 * (i * this.numsec + j) + 1]).vList[2] = (Vertex)temp_v[(i + 1) * this.numsec + ((j + 1) % this.numsec)];
                }
            }

            //底部
            for (int i = 0; i < this.numsec; i++)
            {
                // The bottom fan lists ring points as (i + 1, i), while the top fan uses (i, i +
                // 1) after the centre, so the two caps wind in opposite directions around z. (i +
                // 1) % numsec closes each fan.
                temp_f.Add(new Face());
                ((Face)temp_f[(int)(temp_f.Count) - 1]).vList[0] =
                    (Vertex)temp_v[(i + 1) % this.numsec];
                ((Face)temp_f[(int)(temp_f.Count) - 1]).vList[1] = (Vertex)temp_v[i];
                ((Face)temp_f[(int)(temp_f.Count) - 1]).vList[2] = (Vertex)temp_v[(int)(temp_v.Count) - 2];
            }
            //顶部
            for (int i = 0; i < this.numsec; i++)
            {
                temp_f.Add(new Face());
                ((Face)temp_f[(int)(temp_f.Count) - 1]).vList[0] = (Vertex)temp_v[(int)(temp_v.Count) - 1];
                ((Face)temp_f[(int)(temp_f.Count) - 1]).vList[1] = (Vertex)temp_v[this.numrow * this.numsec + i];
                ((Face)temp_f[(int)(temp_f.Count) - 1]).vList[2] = (Vertex)temp_v[this.numrow * this.numsec + (i + 1) % this.numsec];
            }

            this.vList = new MyGeometry.Vertex[temp_v.Count];
            this.fList = new MyGeometry.Face[temp_f.Count];

            for (int i = 0; i < temp_v.Count; i++)
            {
                this.vList[i] = (Vertex)temp_v[i];
            }

            for (int i = 0; i < temp_f.Count; i++)
            {
                this.fList[i] = (Face)temp_f[i];
            }


            // The outline has 32 segments per circle, three circles and four vertical segments, so
            // it needs (32 × 3 + 4) × 2 = 200 endpoints.
            int Num = 32;

            this.lines = new MyGeometry.Vector3d[(Num * (3) + 4) * 2];
            double LEnd = 1.0 / Num;
            //绘制模型外轮廓
            for (int i = 0; i < Num; i++)
            {
                //x,y坐标参数方程,下
                this.lines[2 * (i)] = new Vector3d(Math.Cos(i * LEnd * 2 * (Math.PI)), Math.Sin(i * LEnd * 2 * (Math.PI)), 0);
                // (i + 1) % Num makes the last segment end at angle 0, which closes the circle.
                // These radius-1 circles sit at z = 0, 0.5 and 1.
                this.lines[2 * (i) + 1] = new Vector3d(Math.Cos(((i + 1) % Num) * LEnd * 2 * (Math.PI)), Math.Sin(((i + 1) % Num) * LEnd * 2 * (Math.PI)), 0);

            }

            for (int i = 0; i < Num; i++)
            {
                this.lines[2 * (Num + i)] = new Vector3d(Math.Cos(i * LEnd * 2 * (Math.PI)), Math.Sin(i * LEnd * 2 * (Math.PI)), 0.5);
                this.lines[2 * (Num + i) + 1] = new Vector3d(Math.Cos(((i + 1) % Num) * LEnd * 2 * (Math.PI)), Math.Sin(((i + 1) % Num) * LEnd * 2 * (Math.PI)), 0.5);

            }

            for (int i = 0; i < Num; i++)
            {
                this.lines[2 * (2 * Num + i)] = new Vector3d(Math.Cos(i * LEnd * 2 * (Math.PI)), Math.Sin(i * LEnd * 2 * (Math.PI)), 1);
                this.lines[2 * (2 * Num + i) + 1] = new Vector3d(Math.Cos(((i + 1) % Num) * LEnd * 2 * (Math.PI)), Math.Sin(((i + 1) % Num) * LEnd * 2 * (Math.PI)), 1);

            }

            // The vertical segments start at entry 6 · Num = 192 and run from z = 0 to z = 1 at
            // (±1, 0) and (0, ±1).
            this.lines[2 * (3 * Num) + 0] = new Vector3d(1, 0, 0);
            this.lines[2 * (3 * Num) + 1] = new Vector3d(1, 0, 1);

            this.lines[2 * (3 * Num) + 2] = new Vector3d(0, 1, 0);
            this.lines[2 * (3 * Num) + 3] = new Vector3d(0, 1, 1);

            this.lines[2 * (3 * Num) + 4] = new Vector3d(-1, 0, 0);
            this.lines[2 * (3 * Num) + 5] = new Vector3d(-1, 0, 1);

            this.lines[2 * (3 * Num) + 6] = new Vector3d(0, -1, 0);
            this.lines[2 * (3 * Num) + 7] = new Vector3d(0, -1, 1);
        }

    }
}
